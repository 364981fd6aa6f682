/*
 * Toast shown for a Sure Sense alert, with an optional source line, a View Details button and an
 * optional Restart button. The constructor fills in the text and decides which parts are visible.
 * View Details opens the console home page and Restart reboots the machine, and each one logs the
 * click first.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Services.Types;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Toast
{
    /// <summary>
    /// Interaction logic for AlertToastView.xaml
    /// </summary>
    public partial class AlertToastView : CustomToastControl
    {
        private readonly INavigationService mNavigationService;
        private readonly bool mShowRestart;

        public AlertToastView(string description, string source, bool showRestart, INavigationService navigationService)
        {
            this.mNavigationService = navigationService;
            this.mShowRestart = showRestart;

            this.InitializeComponent();

            // Fill in the parameters
            AlertText.Text = description;
            AlertSource.Text = source;
            // The source line is hidden when the source is null or empty.
            AlertSource.Visibility = Helpers.BoolToVisiblity(string.IsNullOrEmpty(source) == false);

            // Setup the buttons
            bool show_view_details = CppLibs.AllowDesktopConsole() && CppLibs.GetPropertyBoolean("UserInteraction.ShowLAVA");
            // View Details needs the desktop console to be allowed and the ShowLAVA property to be
            // set.
            ViewDetailsButton.Visibility = Helpers.BoolToVisiblity(show_view_details);

            RestartButton.Visibility = Helpers.BoolToVisiblity(showRestart);
        }

        private void ViewDetails_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("View Details button clicked");

            // Show the Krypton console
            mNavigationService.ShowConsoleWindowPage(ConsoleWindowPage.Home);
            
            // A toast that offers a restart stays open after View Details, so the Restart button
            // can still be reached; any other toast closes.
            if (mShowRestart == false)
            {
                // Close the toast
                Close();
            }
        }

        private void Restart_Click(object sender, RoutedEventArgs e)
        {
            Log.Event("Restart Now button clicked");

            // Restart the machine now
            Helpers.RebootMachine();

            // Close the toast
            Close();
        }
    }
}
