/*
 * Asks the user to confirm uninstalling and optionally type a reason. Continue sets DialogResult
 * to true and closes the window. It then passes any non-blank, trimmed reason to a native export
 * loaded through P/Invoke, logging either way.
 */
using ValneMex;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace QuaraTec
{
    public partial class UninstallDialog : Window
    {
        public UninstallDialog()
        {
            ChangeWindowStyle();
            InitializeComponent();

            Utils.SetWindowFlowDirection(this);
            Title = "IXVEVO Wolf Security";
            // Converts the system question-mark HICON into a WPF BitmapSource at its native size,
            // since the Image control cannot use an icon handle directly.
            QuestionIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                System.Drawing.SystemIcons.Question.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }

        private void ChangeWindowStyle()
        {
            // Hide icon (to match other dialogs).
            SourceInitialized += (e, o) =>
            {
                Utils.RemoveWindowIconAndCloseButton(new WindowInteropHelper(this).Handle);
            };
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();

            // The controls still hold their values after Close, so the reason can be read after
            // the window is closed.
            string reason = ReasonBox.Text.Trim();
            // Whitespace-only input counts as no reason. Input "  too slow " is reported as "too
            // slow", while the log line records the untrimmed text.
            if (reason != "")
            {
                Log.Event("User entered uninstall reason: " + ReasonBox.Text);
                ReportUninstallReason(reason);
            }
            else
            {
                Log.Event("User entered no uninstall reason");
            }
        }

        /// <summary>
        /// The string is marshaled as a pointer to UTF-16 characters with the stdcall convention.
        /// The int this returns is ignored by Continue_Click.
        /// </summary>
        [DllImport("SoldaTo.dll", CallingConvention = CallingConvention.StdCall)]
        protected static extern int ReportUninstallReason([MarshalAs(UnmanagedType.LPWStr)] string message);
    }
}
