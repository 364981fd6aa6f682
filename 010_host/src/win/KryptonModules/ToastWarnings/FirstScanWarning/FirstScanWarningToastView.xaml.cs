/*
 * Toast content for the first scan reminder, with a button that opens the console dashboard and
 * one that stops future reminders; both close the toast after acting.
 */
using System.Windows;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Services.Types;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.FirstScanWarning
{
    /// <summary>
    /// Interaction logic for FirstScanWarningToastView.xaml
    /// </summary>
    public partial class FirstScanWarningToastView : CustomToastControl
    {
        private readonly INavigationService mNavigationService;

        public FirstScanWarningToastView(INavigationService navigationService)
        {
            mNavigationService = navigationService;
            InitializeComponent();
            // Hides the console button when the desktop console isn't allowed;
            // FirstScanWarningCheck already requires this before showing, but the value is read
            // again here when the view is built.
            OpenConsoleButton.Visibility = Helpers.BoolToVisiblity(CppLibs.AllowDesktopConsole());
        }

        private void OpenConsole_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Open console clicked");
            mNavigationService.ShowConsoleWindowPage(ConsoleWindowPage.DASHBOARD);
            Close();
        }

        private void DontRemind_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Don't remind clicked");

            try
            {
                // FirstScanWarningCheck returns early while this property is true, so no later
                // reminder appears; the toast still closes even if this write throws.
                CppLibs.SetProperty("UserInteraction.FirstScanWarningDontRemindAgain", true, CppLibs.PropertyType.VOLATILE);
            }
            catch (System.Exception ex)
            {
                Log.Error("Exception setting don't remind again state: " + ex.Message);
            }
          
            Close();
        }
    }
}
