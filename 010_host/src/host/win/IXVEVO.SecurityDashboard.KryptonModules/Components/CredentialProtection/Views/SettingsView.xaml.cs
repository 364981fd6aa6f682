/*
 * Code-behind that turns a toggle event into an enable or disable request on the bound
 * SettingsViewModel, unless the view model is only syncing the toggle to the service state.
 */
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection;
using MahApps.Metro.Controls;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OnEnableDisableToggle(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SettingsViewModel;
            // The flag check stops toggle events caused by OnStateChanged setting Enabled from
            // starting a request; MoveFocusBeforeDisable runs before the request begins.
            if (viewModel != null && viewModel.IsInitializingEnableDisable == false)
            {
                KryptonUtils.MoveFocusBeforeDisable(sender as ToggleSwitch);
                viewModel.EnableDisable();
            }
        }
    }
}
