using IXVEVO.SecurityDashboard.Sdk.Modules;
using Microsoft.Win32;
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.QuickActions
{
    /// <summary>
    ///     ViewModel for ActivateView
    /// </summary>
    internal class ActivateViewModel : Screen
    {
        private readonly ISureClickService mService;
        /// <summary>
        /// Stays empty until OnActivate calls UpdateLogo, so no logo path is set before the view is
        /// activated.
        /// </summary>
        private string mSureClickLogo = "";

        /// <summary>
        ///     Constructor. No priority action.
        /// </summary>
        public ActivateViewModel(ISureClickService service)
        {
            mService = service;
        }

        /// <summary>
        ///     Actions to take when the View is created.
        /// </summary>
        protected override void OnActivate()
        {
            // The logo is set before subscribing, so the view shows the right image even if no
            // preference change ever arrives.
            UpdateLogo();
            // SystemEvents is static and holds this handler until OnDeactivate removes it; the two
            // must stay paired or the view model keeps getting theme updates after it is closed.
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
        }

        /// <summary>
        ///     Actions to take when the View is destroyed.
        /// </summary>
        protected override void OnDeactivate()
        {
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }

        /// <summary>
        ///     Actions to take when the user's preferences change.  Such as a theme change.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only categories that ThemeHelper treats as theme-relevant swap the logo; other
            // preference changes are ignored.
            if (ThemeHelper.RequiresThemeChange(e.Category))
            {
                UpdateLogo();
            }
        }

        /// <summary>
        ///     Called to update the graphics based on if HC mode is enabled.
        /// </summary>
        private void UpdateLogo()
        {
            // Both are pack URIs into the same assembly. The _HC image is used only under the
            // high-contrast dark theme, so renaming either image file means changing this string
            // too.
            SureClickLogo = ThemeHelper.UseHighContrastDarkTheme() ?
                "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureClick_HC.png" :
                "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureClick.png";
        }

        /// <summary>
        ///     URI for the Sure Click logo being displayed
        ///     Value changes when HC mode is toggled
        ///     Need to update both the logo in the XAML and the logo in here
        /// </summary>
        public string SureClickLogo
        {
            get { return mSureClickLogo; }
            set { SetAndNotify(ref mSureClickLogo, value); }
        }

        /// <summary>
        ///     Utilized when the Activate View "Activate" button is pressed.
        /// </summary>
        public void WakeFromPassive()
        {
            ValneMex.Log.Event("Activate button clicked");
            mService.WakeFromPassive();
        }
    }
}
