/*
 * View model for a build warning notification that shows fixed build text beside a warning icon.
 * The icon has a dark-theme or high-contrast variant and a normal one, chosen from the current
 * theme settings. While the screen is active, it listens to system user-preference changes and
 * swaps the icon when the theme changes. The subscription is added in OnActivate and removed in
 * OnDeactivate, so those two calls must stay paired.
 */
using IXVEVO.SecurityDashboard.Sdk.Modules;
using Microsoft.Win32;
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings.QuickActions
{
    /// <summary>
    /// BuildWarningViewModel
    /// </summary>
    internal class BuildWarningViewModel : Screen
    {
        private string mWarningIcon = string.Empty;
        private string mBuildText = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public BuildWarningViewModel()
        {
            mBuildText = "IXVEVO Wolf Security" + " " + "4.4.34.927" + " - " + "".Trim();
        }

        /// <summary>
        /// Activate Event
        /// </summary>
        protected override void OnActivate()
        {
            // The icon is set before subscribing, so the view has a path to show as soon as the
            // screen activates.
            UpdateIcon();
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        /// <summary>
        /// Deactivate Event
        /// </summary>
        protected override void OnDeactivate()
        {
            // SystemEvents is static. Without this removal, the static event would keep this view
            // model alive after it deactivates.
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Preference changes that ThemeHelper does not treat as theme-related leave the icon
            // unchanged.
            if (ThemeHelper.RequiresThemeChange(e.Category))
            {
                UpdateIcon();
            }
        }

        private void UpdateIcon()
        {
            // Either the high-contrast dark check or the dark check selects the _HC image.
            bool useDarkTheme = ThemeHelper.UseHighContrastDarkTheme() || ThemeHelper.UseDarkTheme();
            WarningIcon = useDarkTheme
                ? "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_error_triangle_HC.png"
                : "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_error_triangle.png";
        }
        
        /// <summary>
        /// WarningIcon property
        /// </summary>
        public string WarningIcon
        {
            get => mWarningIcon;
            // SetAndNotify raises a change notification only when the new path differs from the
            // current one.
            set => SetAndNotify(ref mWarningIcon, value);
        }

        /// <summary>
        /// BuildText property
        /// </summary>
        public string BuildText => mBuildText;
    }
}
