using ValneMex;
using ControlzEx;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;


namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
            ManageExclusionsButtonIcon.Source = IconHelper.LoadIconBitmapSource(IconHelper.IconType.Notification);
        }

        /// <summary>
        /// IsInitializingEnableDisable is set while the view model writes the service state into
        /// the toggle. Skipping at that point keeps the programmatic change from being sent back as
        /// a user request.
        /// </summary>
        void OnEnableDisableToggle(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SettingsViewModel;
            if (viewModel is not null && !viewModel.IsInitializingEnableDisable)
            {
                // If the user is disabling, move focus before doing so - otherwise the toggle
                // control will get "stuck" in a weird state where its visuals don't match its state
                KryptonUtils.MoveFocusBeforeDisable(sender as ToggleSwitch);
                viewModel.EnableDisable();
            }
        }

        /// <summary>
        /// Same guard as above, for the behavioural protection toggle.
        /// </summary>
        void OnEnableDisableBehaviouralProtectionToggle(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SettingsViewModel;
            if (viewModel is not null && !viewModel.IsInitializingEnableDisableBehaviouralProtection)
            {
                // If the user is disabling, move focus before doing so - otherwise the toggle
                // control will get "stuck" in a weird state where its visuals don't match its state
                KryptonUtils.MoveFocusBeforeDisable(sender as ToggleSwitch);
                viewModel.EnableDisableBehaviouralProtection();
            }
        }

        /// <summary>
        /// The view model disables the button while the dialog is open, so focus is put back on it
        /// once the dialog has closed.
        /// </summary>
        async void OnManageExclusionsClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as SettingsViewModel;
            if (viewModel is not null)
            {
                await viewModel.ManageExclusions().ConfigureAwait(true);
                KeyboardNavigationEx.Focus(ManageExclusionsButton);
            }
        }
        /// <summary>
        /// SelectionChanged bubbles, so marking it handled keeps it from reaching handlers on
        /// enclosing controls.
        /// </summary>
        void IgnoreSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
