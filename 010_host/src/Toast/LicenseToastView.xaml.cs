/*
 * Code-behind for the license toast: it fills in the expiry and renew texts and shows or hides the
 * renew parts. Its buttons log the click and close the toast; the renew button first asks the
 * license service to open renewal.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules.License.Toast
{
    /// <summary>
    /// Interaction logic for LicenseToastView.xaml
    /// </summary>
    public partial class LicenseToastView : CustomToastControl
    {
        private ILicenseService mLicenseService;

        public LicenseToastView(ILicenseService service, string expiryText, string renewText, bool showRenew)
        {
            InitializeComponent();

            mLicenseService = service;
            ExpiryText.Text = expiryText;
            RenewText.Text = renewText;
            // With showRenew false, both the renew text and the button are hidden, so the toast
            // offers only closing.
            RenewText.Visibility = ValneMex.Helpers.BoolToVisiblity(showRenew);
            RenewLicenseButton.Visibility = ValneMex.Helpers.BoolToVisiblity(showRenew);
        }

        private void RenewLicense_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Renew button clicked");
            // Renew is started and the toast closes right away.
            mLicenseService.Renew();
            Close(null);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Close button clicked");
            Close(null);
        }
    }
}
