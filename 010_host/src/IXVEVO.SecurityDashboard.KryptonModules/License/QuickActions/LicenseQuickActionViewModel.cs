/*
 * Builds the content of a license reminder notification. The constructor fixes the severity, the
 * heading and description text, and which action buttons are visible, from the days left, the
 * grace period and an agent-state warning threshold; none of these change afterwards. The severity
 * then picks the notification area severity and a theme-dependent icon. While the screen is
 * active, the icon is refreshed whenever a system preference change calls for a theme change.
 * Button commands only log and forward to the license service.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.License.Dialogs;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using ThemeHelper = IXVEVO.SecurityDashboard.Sdk.Modules.ThemeHelper;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using Microsoft.Win32;
using Stylet;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.License.QuickActions
{
    class LicenseQuickActionViewModel : Screen
    {
        /// <summary>
        /// When showExpiryDate is true, the admin, renew and enter-key buttons are hidden whatever
        /// their flags say; the downgrade button follows its own flag only.
        /// </summary>
        public LicenseQuickActionViewModel(ILicenseService service, int daysUntilExpiry, int gracePeriodDays, bool showExpiryDate, bool showAdmin, bool showRenew, bool showEnterKey, bool showDowngrade)
        {
            mService = service;
            mAdminVisible = showAdmin && !showExpiryDate;
            mRenewVisible = showRenew && !showExpiryDate;
            mEnterKeyVisible = showEnterKey && !showExpiryDate;
            mDowngradeVisible = showDowngrade;

            // Warning threshold in days, read from agent state; any value outside 0 to 365 becomes
            // 15.
            int threshold = Utils.ReadAgentStateInteger("IdM.LicenseWarningThreshold");

            // fallback to default
            if ( threshold < 0 || threshold > 365)
            {
                threshold = 15;
            }

            // Branches are checked in order. With threshold 15, 20 days left gives Info, while
            // exactly 15 or 10 days gives Warning with the count in the heading. At -3 days with a
            // 7-day grace period the result is Error with 4 grace days left, and -8 days with that
            // grace period falls through to fully expired.
            if (showExpiryDate)
            {
                mLicenseReminderSeverity = LicenseReminderSeverity.Info;
                mHeadingText = "";
                // Here daysUntilExpiry becomes a calendar date, today plus the days, shown in the
                // culture's short date format; no heading is used.
                DateTime expiryDate = DateTime.Today.AddDays(daysUntilExpiry);
                mDescriptionText = string.Format(Resources.Resources.QuickAction_License_ExpiryDate_Fmt, expiryDate.ToString("d"));
            }
            else if (daysUntilExpiry > threshold)
            {
                mLicenseReminderSeverity = LicenseReminderSeverity.Info;
                mHeadingText = Resources.Resources.QuickAction_License_Expiring_Info_Heading;
                if (daysUntilExpiry == 0) mDescriptionText = Resources.Resources.QuickAction_License_Expiring_Info_Description_0Day;
                else if (daysUntilExpiry == 1) mDescriptionText = Resources.Resources.QuickAction_License_Expiring_Info_Description_1Day;
                else mDescriptionText = string.Format(Resources.Resources.QuickAction_License_Expiring_Info_Description_Fmt, daysUntilExpiry);
            }
            else if (daysUntilExpiry >= 0)
            {
                mLicenseReminderSeverity = LicenseReminderSeverity.Warning;
                if (daysUntilExpiry == 0) mHeadingText = Resources.Resources.QuickAction_License_Expiring_Soon_Heading_0Day;
                else if (daysUntilExpiry == 1) mHeadingText = Resources.Resources.QuickAction_License_Expiring_Soon_Heading_1Day;
                else mHeadingText = string.Format(Resources.Resources.QuickAction_License_Expiring_Soon_Heading_Fmt, daysUntilExpiry);
                mDescriptionText = Resources.Resources.QuickAction_License_Expiring_Soon_Description;
            }
            else if (daysUntilExpiry >= -gracePeriodDays)
            {
                mLicenseReminderSeverity = LicenseReminderSeverity.Error;
                mHeadingText = Resources.Resources.QuickAction_License_Expired_Heading;
                // Since daysUntilExpiry is at least -gracePeriodDays here, this is 0 or more; for
                // example, -7 with a 7-day grace period gives 0 and the last-day text.
                int remainingDays = daysUntilExpiry + gracePeriodDays; // remaining days of grace period
                if (remainingDays == 0) mDescriptionText = Resources.Resources.QuickAction_License_Expired_GracePeriod_Description_0Day;
                else if (remainingDays == 1) mDescriptionText = Resources.Resources.QuickAction_License_Expired_GracePeriod_Description_1Day;
                else mDescriptionText = string.Format(Resources.Resources.QuickAction_License_Expired_GracePeriod_Description_Fmt, remainingDays);
            }
            else // fully expired
            {
                mLicenseReminderSeverity = LicenseReminderSeverity.Error;
                mHeadingText = Resources.Resources.QuickAction_License_Expired_Heading;
                mDescriptionText = Resources.Resources.QuickAction_License_Expired_Disabled_Description;
            }
        }

        #region Public Methods

        /// <summary>
        /// Maps the internal severity one to one onto the notification area type, falling back to
        /// Information.
        /// </summary>
        public NotificationAreaSeverityType NotificationSeverity()
        {
            switch (mLicenseReminderSeverity)
            {
                case LicenseReminderSeverity.Info:
                    return NotificationAreaSeverityType.Information;
                case LicenseReminderSeverity.Warning:
                    return NotificationAreaSeverityType.Warning;
                case LicenseReminderSeverity.Error:
                    return NotificationAreaSeverityType.Error;
            }
            return NotificationAreaSeverityType.Information;
	    }
        #endregion

        /// <summary>
        /// Refreshes the icon on activation, then subscribes. OnDeactivate removes the same
        /// handler, which matters because SystemEvents is static and would otherwise keep this view
        /// model referenced.
        /// </summary>
        protected override void OnActivate()
        {
            UpdateIcon();
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        protected override void OnDeactivate()
        {
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (ThemeHelper.RequiresThemeChange(e.Category))
            {
                UpdateIcon();
            }
        }

        /// <summary>
        /// Info icons switch only under high-contrast dark, while warning and error icons switch
        /// under any dark theme. The result is a component path inside the assembly named in the
        /// path, and setting Icon raises a change notification for the bound view.
        /// </summary>
        private void UpdateIcon()
        {
            // update the icon based on the theme
            bool useHighContrast = ThemeHelper.UseHighContrastDarkTheme();
            bool useDarkTheme = useHighContrast || ThemeHelper.UseDarkTheme();

            string iconFile = "";

            switch (mLicenseReminderSeverity)
            {
                case LicenseReminderSeverity.Info:
                    iconFile = useHighContrast ? "License_HC.png" : "License.png";
                    break;
                case LicenseReminderSeverity.Warning:
                    iconFile = useDarkTheme ? "Modal_warning_HC.png" : "Modal_warning.png";
                    break;
                case LicenseReminderSeverity.Error:
                    iconFile = useDarkTheme ? "Modal_error_HC.png" : "Modal_error.png";
                    break;
            }

            Icon = "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/" + iconFile;
        }

        #region Properties

        public string Icon
        {
            get => mIcon;
            set => SetAndNotify(ref mIcon, value);
        }
        public string HeadingText => mHeadingText;
        public string DescriptionText => mDescriptionText;
        public bool AdminVisible => mAdminVisible;
        public bool RenewVisible => mRenewVisible;
        public bool EnterKeyVisible => mEnterKeyVisible;
        public bool DowngradeVisible => mDowngradeVisible;

        #endregion Properties


        #region Commands

        /// <summary>
        /// Each command logs the click and hands the action to the license service.
        /// </summary>
        public void Renew_Click()
        {
            Log.Event("Renew button clicked");
            mService.Renew();
        }


        public void EnterKey_Click()
        {
            Log.Event("Enter key button clicked");
            mService.EnterKey();
        }


        public void Downgrade_Click()
        {
            Log.Event("Downgrade button clicked");
            mService.Downgrade();
        }


        /// <summary>
        /// Close is reached through Stylet's IScreenState interface on this Screen.
        /// </summary>
        public void CloseCommand()
        {
            Log.Event("Notification closed");
            ((IScreenState)this).Close();
        }

        #endregion Commands

        #region Fields
        enum LicenseReminderSeverity { Info, Warning, Error };

        private readonly ILicenseService mService;
        /// <summary>
        /// Fixed in the constructor; it drives both the notification severity and the icon choice.
        /// </summary>
        private LicenseReminderSeverity mLicenseReminderSeverity;
        private string mIcon = "";
        private string mHeadingText = "";
        private string mDescriptionText = "";
        private bool mAdminVisible = false;
        private bool mRenewVisible = false;
        private bool mEnterKeyVisible = false;
        private bool mDowngradeVisible = false;
        #endregion Fields

    }
}
