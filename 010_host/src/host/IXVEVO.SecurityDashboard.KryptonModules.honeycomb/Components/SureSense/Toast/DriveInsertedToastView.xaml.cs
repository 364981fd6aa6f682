using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Toast
{
    /// <summary>
    /// Interaction logic for DriveInsertedToastView.xaml
    /// </summary>
    public partial class DriveInsertedToastView : CustomToastControl
    {
        private readonly ISureSenseService mSureSenseService;
        private readonly INavigationService mNavigationService;
        /// <summary>
        /// Kept so the scan this toast was raised for can be started later.
        /// </summary>
        private readonly int mScanId;

        public DriveInsertedToastView(int scanId, string driveText, ISureSenseService sureSenseService, INavigationService navigationService)
        {
            this.mScanId = scanId;
            this.mSureSenseService = sureSenseService;
            this.mNavigationService = navigationService;

            this.InitializeComponent();

            // Fill in the parameters
            DriveText.Text = driveText;
        }

        /// <summary>
        /// Close(true) marks success, as opposed to Cancel's plain Close().
        /// </summary>
        private void Scan_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Scan drive button clicked");

            // Start the requested scan
            mSureSenseService.LaunchInsertionScan(mScanId);

            // Close the toast with success
            Close(true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Cancel scan button clicked");

            // Close the toast
            Close();
        }

        private void ViewSettings_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("View settings button clicked");

            mNavigationService.ShowSettingsTab(SureSenseModuleInfo.Instance.SdkIdentifier);

            // Do not close the toast, so that the view settings doesn't hide the toast
        }
    }
}
