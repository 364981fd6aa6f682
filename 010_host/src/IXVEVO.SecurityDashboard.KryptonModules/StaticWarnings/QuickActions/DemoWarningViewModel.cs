/*
 * View model for a demo warning notification whose only state is a theme-dependent warning icon.
 * The icon is chosen in OnActivate. While the screen is active, a system user-preference handler
 * updates the icon. The handler is removed in OnDeactivate so the static event does not keep this
 * view model alive.
 */
using IXVEVO.SecurityDashboard.Sdk.Modules;
using Microsoft.Win32;
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings.QuickActions
{
    /// <summary>
    /// DemoWarningViewModel
    /// </summary>
    internal class DemoWarningViewModel : Screen
    {
        private string mWarningIcon = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DemoWarningViewModel()
        {
        }

        /// <summary>
        /// Activate Event
        /// </summary>
        protected override void OnActivate()
        {
            // The icon is chosen before subscribing, so the first display already uses the current
            // theme.
            UpdateIcon();
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        /// <summary>
        /// Deactivate Event
        /// </summary>
        protected override void OnDeactivate()
        {
            // This must match the subscription in OnActivate. Activating twice without
            // deactivating would attach the handler twice.
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only categories that ThemeHelper reports as needing a theme change cause the icon to
            // be recomputed.
            if (ThemeHelper.RequiresThemeChange(e.Category))
            {
                UpdateIcon();
            }
        }

        private void UpdateIcon()
        {
            // Dark or high-contrast dark themes select Modal_warning_HC.png. All other themes
            // select Modal_warning.png.
            bool useDarkTheme = ThemeHelper.UseHighContrastDarkTheme() || ThemeHelper.UseDarkTheme();
            WarningIcon = useDarkTheme
                ? "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning_HC.png"
                : "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning.png";
        }
        
        /// <summary>
        /// WarningIcon property
        /// </summary>
        public string WarningIcon
        {
            get => mWarningIcon;
            set => SetAndNotify(ref mWarningIcon, value);
        }
    }
}
