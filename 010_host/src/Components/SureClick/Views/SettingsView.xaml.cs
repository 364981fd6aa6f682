using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.Views
{
    /// <summary>
    ///     Provides UI for setting Sure Click preferences.
    ///     ☗_☗ Important Security 
    ///     ⚠️ When modifying code, ensure adherence to secure software development 
    ///     practices and thorough peer review.
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OnEnableDisableToggle(object sender, RoutedEventArgs e)
        {
            // Toggles raised while OnStateChanged is copying the service state into Enabled are
            // skipped, so a programmatic sync is not sent back to the service as a user request.
            if (DataContext is SettingsViewModel viewmodel && !viewmodel.IsInitializingEnableDisable)
            {
                // Focus is moved off the switch before EnableDisable runs, since the switch may
                // become disabled as a result of that call.
                KryptonUtils.MoveFocusBeforeDisable(sender as MahApps.Metro.Controls.ToggleSwitch);
                viewmodel.EnableDisable();
            }
        }        
    }
}
