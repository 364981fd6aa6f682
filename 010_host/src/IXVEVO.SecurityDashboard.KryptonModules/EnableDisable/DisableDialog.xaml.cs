/*
 * Shows a confirmation window before a feature is disabled and collects an optional or required
 * reason. The constructor starts from the caller's requireReason. When the
 * UserInteraction.ShowDisableReasonBox property is false, it hides the reason panel and drops the
 * requirement. OK accepts only when any requirement is met, then closes with DialogResult true;
 * Cancel closes with false. Callers read Reason after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using ThemeHelper = IXVEVO.SecurityDashboard.Sdk.Modules.ThemeHelper;

namespace IXVEVO.SecurityDashboard.KryptonModules.EnableDisable
{
    public partial class DisableDialog : Window
    {
        public string Reason
        {
            get { return ReasonBox.Text; }
        }

        protected bool mRequireReason;

        public DisableDialog(string title, bool requireReason)
        {
            mRequireReason = requireReason;
            // Only subscribes to SourceInitialized, so calling it before InitializeComponent is
            // fine; the window handle exists only once that event fires.
            ChangeWindowStyle();
            InitializeComponent();
            Utils.SetWindowFlowDirection(this);
            Title = title;
            string imagepath = (ThemeHelper.UseHighContrastDarkTheme() || ThemeHelper.UseDarkTheme())
                ? "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning_HC.png" 
                : "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning.png";
            WarnIcon.Source = new BitmapImage(new Uri(imagepath));

            // Hiding the panel also clears mRequireReason, otherwise OK could demand text the user
            // has no box to enter.
            if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowDisableReasonBox"))
            {
                mRequireReason = false;
                ReasonPanel.Visibility = Visibility.Collapsed;
            }

            // Runs after the property check, so the message matches the final value of
            // mRequireReason.
            ReasonMsg.Text = mRequireReason ? ValneMex.Properties.Resources.DisableReasonRequiredMsg : ValneMex.Properties.Resources.DisableReasonOptionalMsg;
        }


        private void ChangeWindowStyle()
        {
            this.SourceInitialized += (a, e) =>
            {
                IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                Utils.RemoveWindowIcon(handle);
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.SetDarkModeTitleBar(this);

            // Gives focus to the reason box when it is shown, otherwise to OK.
            if (ReasonPanel.Visibility == Visibility.Visible)
            {
                ReasonBox.Focus();
            }
            else
            {
                OkButton.Focus();
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as empty; the error box appears and the dialog stays
            // open with no DialogResult set.
            if (mRequireReason && Reason.Trim().Length == 0)
            {
                MessageBox.Show(ValneMex.Properties.Resources.DisableReasonInvalidMsg, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
