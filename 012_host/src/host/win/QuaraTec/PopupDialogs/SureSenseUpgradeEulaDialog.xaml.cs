/*
 * Window asking the user to accept or reject the SureSense EULA, which passes the decision to the
 * tray controller. The description resource is split into the text before a link, the link text
 * and the text after it. Accepting records true and may chain into the opt-in dialog. Rejecting
 * first asks for confirmation. Closing by any path fires the close callback.
 */
using ValneMex;
using System.Windows;
using System.Windows.Media.Imaging;

namespace QuaraTec
{
    public partial class SureSenseUpgradeEulaDialog : Window
    {
        public delegate void OnDialogClose();

        ITrayController mController;
        OnDialogClose mOnDialogClose;

        public SureSenseUpgradeEulaDialog(ITrayController controller, OnDialogClose onDialogClose)
        {
            mController = controller;
            mOnDialogClose = onDialogClose;
            // Subscribes before the native window exists, so the icon and close button are removed
            // as soon as its handle is created.
            ChangeWindowStyle();
            InitializeComponent();
            Utils.SetWindowFlowDirection(this);

            // Indexes 0 to 2 are read directly, so the resource must yield all three parts.
            string[] descriptionSplitString = Helpers.SplitStringContainingHyperlink(ValneMex.Properties.Resources.SureSenseUpgradeEula_Description);
            DescriptionPrefix.Text = descriptionSplitString[0];
            DescriptionHyperlink.Text = descriptionSplitString[1];
            DescriptionSuffix.Text = descriptionSplitString[2];
        }

        private void ChangeWindowStyle()
        {
            this.SourceInitialized += (s, e) =>
            {
                Utils.RemoveWindowIconAndCloseButton(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            };
        }

        private void CheckTheme()
        {
            WindowHelper.SetDarkModeTitleBar(this);
            ThemeHelper.SetWindowsDialogStyles(Resources);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "IXVEVO Wolf Security";
            ProductIcon.Source = new BitmapImage(new System.Uri("/Images/LogoWolfSecurity.png", System.UriKind.Relative));
            Utils.FixImageResolution(ProductIcon, this);
            CheckTheme();
            Utils.BringToFront(this);
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            if (mOnDialogClose != null)
            {
                mOnDialogClose();
            }
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("Accept clicked");

            mController.SetSureSenseLicenseResult(true);

            // Close raises Window_Closed, so the close callback runs before any opt-in dialog
            // appears.
            Close();
            
            // Opt-in only asked after user has accepted SureSense EULA
            if (CppLibs.ShouldShowUserOptIn())
            {
                Log.Debug("Show opt-in");
                var optInDialog = new UserOptInDialog();
                optInDialog.ShowDialog();
            }
        }

        private void Reject_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("Reject clicked");

            Close();
            
            var rejectConfirmDialog = new ValneMex.Controls.ConfirmRejectEulaDialog();
            rejectConfirmDialog.ShowDialog();
            // The license result stays unset when the confirmation ends without a choice; a true
            // value lets the user accept from the confirmation itself.
            if (rejectConfirmDialog.AcceptedNotRejected.HasValue)
            {
                mController.SetSureSenseLicenseResult(rejectConfirmDialog.AcceptedNotRejected.Value);
            }

        }

        private void ViewLicense_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("License terms clicked");
            // Opens the license terms without closing this dialog, so the user can still decide
            // afterwards.
            mController.LaunchEula();
        }

    }
}
