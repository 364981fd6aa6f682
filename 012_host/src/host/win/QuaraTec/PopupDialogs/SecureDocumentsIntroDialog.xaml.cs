/*
 * Shows a modal intro dialog whose text comes from a resource string split into lines, with an OK
 * button, a learn-more link and a checkbox. The constructor hooks native window styling before the
 * XAML loads. Loading applies the dark title bar and dialog theme. Closing writes a system-config
 * flag only if the checkbox is ticked.
 */
using ValneMex;
using System;
using System.Windows;
using System.Windows.Interop;

namespace QuaraTec
{
    public partial class SecureDocumentsIntroDialog : Window
    {
        public SecureDocumentsIntroDialog()
        {
            // The SourceInitialized handler must be attached before the window gets its native
            // handle, which is why this runs ahead of InitializeComponent.
            ChangeWindowStyle();
            InitializeComponent();

            Utils.SetWindowFlowDirection(this);
            Title = "IXVEVO Wolf Security";
            SecureDocumentsIntroText.Text = Helpers.SplitStringLines(Properties.Resources.SecureDocumentsIntroText);
        }

        private void ChangeWindowStyle()
        {
            // Disable close button on this dialog.  User can just click OK button instead.
            SourceInitialized += (e, o) =>
            {
                // The HWND only exists from SourceInitialized onward, so the native style change
                // cannot be made in the constructor itself.
                Utils.RemoveWindowIconAndCloseButton(new WindowInteropHelper(this).Handle);
            };
        }

        private void CheckTheme()
        {
            WindowHelper.SetDarkModeTitleBar(this);
            ThemeHelper.SetWindowsDialogStyles(Resources);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Log.Event("Showing secure documents intro dialog");
            CheckTheme();
            Utils.FixImageResolution(ProductIcon, this);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("OK clicked");
            Close();
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // IsChecked is a bool?, so null or false both skip the write. The flag is only ever
            // set to true here, never cleared.
            if(DontRemindAgain.IsChecked == true)
            {
                CppLibs.SetProperty(
                    "Untrusted.SecureDocumentsIntroDialogCheckboxState",
                    true,
                    CppLibs.PropertyType.SystemConfig);
            }
        }

        /// <summary>
        /// async void is the required shape for a WPF click handler. Awaiting keeps the UI thread
        /// free while the URL is checked and opened.
        /// </summary>
        private async void LearnMore_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("Learn More clicked");
            await Utils.CheckAndOpenURL("https://security-help.example/console/11.0/index.html");
        }
    }
}
