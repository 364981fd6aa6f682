using System;
using System.Linq;

namespace ValneMex
{
    // See ComponentAPI.md -- Preference Listing for details
    public class BrConfigNames
    {
        /// <summary>
        /// Each constant is the exact key other components use to read and write a preference, so a
        /// changed string silently stops matching. As const values they are compiled into every
        /// caller, and every caller must be rebuilt after an edit.
        /// </summary>
        public const string LogLevel = "LogLevel"; //Int value. 0 = Error, 1 = Warning, 2 = Status, 3 = Verbose
        public const string CloudUploadEnabled = "CloudUploadEnabled"; //bool. Default false until user opt-in.
        public const string UserOptInShown = "UserOptInShown"; //bool. obsolete, no longer used

        // ==== GVM Config ====
        public const string LAVA_Enabled = "LAVA.Enabled"; //Bool, whether VM creation is enabled.  Real control is on the server side, this just controls UI.
        public const string LCM_UserCanCreateTemplate = "LCM.UserCanCreateTemplate"; //Bool, whether VM creation is enabled.  Real control is on the server side, this just controls UI.

        // ==== Behavior Monitor - Accessibility Hooks ====
        public const string Accessibility_Enable = "Accessibility.Enable";

        // ==== WinTrust Configs ====
        public const string SureSense_Enabled = "SureSense.Enabled"; //Bool.  Whether the Scanner is enabled.  NOT Behaviour Monitor
        public const string SureSense_AdvancedThreatEnabled = "SureSense.AdvancedThreat.Enabled"; //Bool.  Whether the Scanner should use Advanced threat scanning.
        /// <summary>
        /// The constant name is spelled Suresense, while the key string keeps the SureSense prefix;
        /// search for it under that spelling.
        /// </summary>
        public const string Suresense_ScanDriveInsertionEnabled = "SureSense.Scan.Drive.Insertion.Enabled"; //Bool.  Whether the Scanner should scan USB and CD on drive insertion
        public const string SureSense_AppPack_Enabled = "SureSense.AppPack.Enabled";
        public const string SureSense_Exclusions_AllowLocal = "SureSense.Exclusions.AllowLocal";
        public const string SureSense_Restore_AllowLocal = "SureSense.Restore.AllowLocal";

        // ==== Shell and Context Menu Configs ====
        public const string SureSense_Shellextension_Enabled = "SureSense.Shellextension.Enabled"; //Bool.  Whether the ShellExtension should be registered and enabled
        public const string SureSense_AllowCancelScanFromConsole = "SureSense.AllowCancelScanFromConsole"; //Bool.  Whether the ShellExtension Cancel Scan Menu should be enabled

        // ==== Browser Monitoring Configs ====
        public const string Browser_Chrome = "Browser.Chrome"; //MC/LAVA should block Chrome.  Default true;
        /// <summary>
        /// The defaults noted on these keys are not applied in this file; each reader must supply
        /// its own value when a key is absent.
        /// </summary>
        public const string Browser_ChromeRedirect = "Browser.ChromeRedirect"; //Chrome downloads should redirect to SecureBrowser.  Default true;
        public const string Browser_ChromeShouldExtractIcon = "Browser.ChromeShouldExtractIcon"; //Chrome downloads should redirect be given the favicon of the originating site.  Default true;
        public const string Browser_Firefox = "Browser.Firefox"; //MC/LAVA should block Firefox.  Default true;

        // ==== Untrusted App Configs ====
        public const string Untrusted_Enabled = "Untrusted.Enabled";
        public const string Untrusted_UserWantsSecureViewButton = "Untrusted.UserWantsSecureViewButton";
        public const string Untrusted_NetworkPassthroughAlert = "Untrusted.NetworkPassthroughAlert";
        public const string Untrusted_OneDrivePassthroughAlert = "Untrusted.OneDrivePassthroughAlert";
        public const string Untrusted_GoogleDriveFSPassthroughAlert = "Untrusted.GoogleDriveFSPassthroughAlert";
        public const string Untrusted_SecureDocumentsIntroDialogCheckboxState = "Untrusted.SecureDocumentsIntroDialogCheckboxState";
        public const string Untrusted_AttachmentCheckCompleteAlert = "Untrusted.AttachmentCheckCompleteAlert";
        public const string Untrusted_SecureViewButtonPosition = "Untrusted.SecureViewButtonPosition";
        public const string Untrusted_UseSecureBrowserAsPdfViewer = "Untrusted.UseSecureBrowserAsPdfViewer";

        // ==== Desktop Console ====
        public const string vSentryAllowConsole = "vSentry.AllowConsole"; //bool, default true
        public const string vSentryAllowStatusMonitor = "vSentry.AllowStatusMonitor"; //bool, default true
        public const string vSentryDesktopConsoleShowChangeSettingsPage = "vSentry.DesktopConsoleShowChangeSettingsPage"; //bool, default false

        // ==== vSentry file watcher config keys - One for each major piece of vSentry.  ====

        public const string vSentryHardDisabled = "vSentry.HardDisabled"; // Bool.  This is the hard stop for MI/vSentry. Supercedes vSentryEnabled and vSentryExplicitlyDisabled. Controlled by MC
        public const string vSentryEnabled = "vSentry.Enabled"; //Bool, whether vSentry is enabled. True activates vSentry, False deactivates vSentry.
                                                                //NOTE: vSentry will upgrade to HardDisabled if it receives the following gses:
                                                                // 0x80413F17 (Product is incompatible), 0x80413F17 (Not a supported operating system)

        public const string vSentryExplicitlyDisabled = "vSentry.ExplicitlyDisabled"; //Bool, whether the user explicitly disabled vSentry (manually.)
        public const string vSentryAllowDisableFromConsole = "vSentry.AllowDisableFromConsole";

        public const string vSentryCheckUserLanguagesPeriod = "vSentry.CheckUserLanguagesPeriod"; 

        public const string vSentryQuarantineOnly = "vSentry.QuarantineOnly"; //Uint, the didCollect is set to false if this is enable (corresponds to vsentry name key 'vSentry.QuarantineOnly')
        /// <summary>
        /// The stored value that means enabled for vSentryQuarantineOnly. The key holds a uint
        /// rather than a bool, so readers compare against this constant; keep it equal to what the
        /// writer stores.
        /// </summary>
        public const int vSentryQuarantineOnly_Enabled = 1;                   
        public const string vSentryAllowIncompatibleProducts = "vSentry.AllowIncompatibleProducts"; //Bool, set by MC, overrides IdM.LicenseAbleToRunIncompatibleProducts to force incompatible products check regardless of configured Idm Licensing

        public const string StatusMonitorDebugMode = "StatusMonitor.DebugMode"; //Bool.  Whether the diags page should be shown in the Status Monitor.
        public const string StatusMonitorAlwaysOnTop = "StatusMonitor.AlwaysOnTop";
        public const string StatusMonitorAllowLAVATrace = "StatusMonitor.AllowLAVATrace"; //Bool.  Whether the ability to LAVA trace an application should be shown

        // ==== Phishing Detector Configs ====
        public const string Phishing_Enable = "Phishing.Enable"; //Bool.  Whether the MC Platform Policy is allowing Phishing.
        public const string Phishing_UserEnabled = "Phishing.UserEnabled"; //Bool. Whether the User Is Allowing Phishing.
        public const string Phishing_ReportStatsTotal = "Phishing.Report.Stats.Total"; // Int. The total number of phishing URLs blocked (or at least indicated as blocked).
        public const string Phishing_StateExtensionDefaultBrowser = "Phishing.State.Extension.DefaultBrowser"; // Int.  The user's current HKCU default browser ProgID is one of the browsers for which the SureClick extension has been installed.

        // ==== Console/Monitor Configurations ====

        public const string UserInteraction_AllowReminderPopups = "UserInteraction.AllowReminderPopups"; // bool, combined with other settings below for GPO control, ALLOW a timer to check for conditions to remind/notify the user. can be used to disable all popups from one setting.
        public const string UserInteraction_ShowAlertNotifications = "UserInteraction.ShowAlertNotifications"; // bool for GPO control, allow toasts on specific alert notifications (block/redirect/etc), default true (in WinTrust, not here)
        public const string UserInteraction_ShowLicenseNotifications = "UserInteraction.ShowLicenseNotifications"; // bool for GPO control, allow license expiry/renew notifications
        public const string UserInteraction_ShowIncompatibleProductNotifications = "UserInteraction.ShowIncompatibleProductNotifications"; // bool for GPO control, allow toasts on specific alert notifications (block/redirect/etc), default true (in WinTrust, not here)
        public const string UserInteraction_ShowUnsupportedOutlookNotifications = "UserInteraction.ShowUnsupportedOutlookNotifications";
        public const string UserInteraction_ShowOfficeRetiredSKUNotifications = "UserInteraction.ShowOfficeRetiredSKUNotifications";
        public const string UserInteraction_ShowAdobeRetiredSKUNotifications = "UserInteraction.ShowAdobeRetiredSKUNotifications";
        public const string UserInteraction_ShowContextMenuScanNotifications = "UserInteraction.ShowContextMenuScanNotifications";
        public const string UserInteraction_ShowCancelInitButton = "UserInteraction.ShowCancelInitButton";
        public const string UserInteraction_ShowDisableReasonBox = "UserInteraction.ShowDisableReasonBox";
        public const string UserInteraction_ShowLAVA = "UserInteraction.ShowLAVA";
        public const string UserInteraction_ShowRestartButton = "UserInteraction.ShowRestartButton";
        public const string UserInteraction_ShowSaveReportButton = "UserInteraction.ShowSaveReportButton";
        public const string UserInteraction_ShowSendReportButton = "UserInteraction.ShowSendReportButton";
        public const string UserInteraction_ShowSecureBrowserTile = "UserInteraction.ShowSecureBrowserTile";
        public const string UserInteraction_ShowSecureBrowserTrayIconMenuItem = "UserInteraction.ShowSecureBrowserTrayIconMenuItem";
        public const string UserInteraction_ShowStatusMonitor = "UserInteraction.ShowStatusMonitor";
        public const string UserInteraction_ShowTrayIcon = "UserInteraction.ShowTrayIcon";
        public const string UserInteraction_ShowUpdatePolicyMenuItem = "UserInteraction.ShowUpdatePolicyMenuItem";
        public const string UserInteraction_AllowOverrideIncompatibleProducts = "UserInteraction.AllowOverrideIncompatibleProducts";
        public const string UserInteraction_ShowScheduledScan = "UserInteraction.ShowScheduledScan"; // unused. BFCL corded as not to be added during VBT4.0
        public const string UserInteraction_ShowDriveInsertionScan = "UserInteraction.ShowDriveInsertionScan"; // unused. BFCL corded as not to be added during VBT4.0
        public const string UserInteraction_ShowBehaviouralProtection = "UserInteraction.ShowBehaviouralProtection";

        public const string UserInteraction_AllowAIPolicyLink = "UserInteraction.AllowAIPolicyLink";
        public const string UserInteraction_AllowFeedbackSurveyLink = "UserInteraction.AllowFeedbackSurveyLink";

        public const string UserInteraction_ReadyForKodiakWelcome = "UserInteraction.ReadyForKodiakWelcome"; // Bool, Has the user been idle for the minimum time period and activated?
        public const string UserInteraction_HaveShownKodiakWelcome = "UserInteraction.HaveShownKodiakWelcome"; // Bool, Has the user seen the welcome message after upgrading to Kodiak on the next time this system becomes active?

        /// <summary>
        /// From here the keys come mostly in pairs: a Show* switch and a matching *Shown flag. Add
        /// both when introducing a new message of this kind.
        /// </summary>
        public const string UserInteraction_ShowEulaWelcomeMessage = "UserInteraction.ShowEulaWelcomeMessage";
        public const string UserInteraction_EulaWelcomeMessageShown = "UserInteraction.EulaWelcomeMessageShown";
        public const string UserInteraction_ShowIncompatibleProductsMessage = "UserInteraction.ShowIncompatibleProductsMessage";
        public const string UserInteraction_IncompatibleProductsMessageShown = "UserInteraction.IncompatibleProductsMessageShown";
        public const string UserInteraction_ShowUnsupportedOutlookWarnings = "UserInteraction.ShowUnsupportedOutlookWarnings";
        public const string UserInteraction_UnsupportedOutlookMessageShown = "UserInteraction.UnsupportedOutlookMessageShown";
        public const string UserInteraction_ShowOfficeRetiredSKUWarnings = "UserInteraction.ShowOfficeRetiredSKUWarnings";
        public const string UserInteraction_OfficeRetiredSKUMessageShown = "UserInteraction.OfficeRetiredSKUMessageShown";
        public const string UserInteraction_ShowAdobeRetiredSKUWarnings = "UserInteraction.ShowAdobeRetiredSKUWarnings";
        public const string UserInteraction_AdobeRetiredSKUMessageShown = "UserInteraction.AdobeRetiredSKUMessageShown";
        public const string UserInteraction_DelayNotificationsAfterActivation = "UserInteraction.DelayNotificationsAfterActivation";
        public const string UserInteraction_ShowFirstScanWarnings = "UserInteraction.ShowFirstScanWarnings";
        public const string UserInteraction_EligibleForFirstScanWarnings = "UserInteraction.EligibleForFirstScanWarnings";
        /// <summary>
        /// FirstScanWarningIntervalDays counts days, unlike the second-based intervals further
        /// down; check each key's unit before mixing them.
        /// </summary>
        public const string UserInteraction_FirstScanWarningIntervalDays = "UserInteraction.FirstScanWarningIntervalDays";
        public const string UserInteraction_FirstScanWarningDontRemindAgain = "UserInteraction.FirstScanWarningDontRemindAgain";
        public const string UserInteraction_FirstScanWarningLastShownTime = "UserInteraction.FirstScanWarningLastShownTime";

        /// <summary>
        /// The reminder intervals and delays below are in seconds. Zero means never remind only for
        /// the keys that say so.
        /// </summary>
        public const string UserInteraction_RebootReminderInterval = "UserInteraction.RebootReminderInterval"; // int, how often to remind user that reboot is required after initial notify, seconds
        public const string UserInteraction_BlockedRebootReminderInterval = "UserInteraction.BlockedRebootReminderInterval"; // int, how often to remind user that they were blocked by the system after initial notify, seconds 
        public const string UserInteraction_CloudRegistrationReminderDelay = "UserInteraction.CloudRegistrationReminderDelay"; // int, how often to remind user that registration is required after initial notify, seconds (0 to never remind)
        public const string UserInteraction_CloudRegistrationReminderInterval = "UserInteraction.CloudRegistrationReminderInterval"; // int, how often to remind user that registration is required after initial notify, seconds (0 to never remind)

        public const string UserInteraction_CustomPopupCheckDelay = "UserInteraction.CustomPopupCheckDelay"; // int, the delay between starting the agent and checking the file in QueryCustomPopup, seconds
        public const string UserInteraction_CustomPopupCheckInterval = "UserInteraction.CustomPopupCheckInterval"; // int, how often to check the file for the QueryCustomPopup, seconds
        public const string UserInteraction_StatsPopupCheckDelay = "UserInteraction.StatsPopupCheckDelay"; // int, how often to check if stats popup needs to be shown after agent start-up, seconds
        public const string UserInteraction_StatsPopupCheckInterval = "UserInteraction.StatsPopupCheckInterval"; // int, unix timestamp of the next check to show the stat popup, seconds
        public const string UserInteraction_EnableStatsPopup = "UserInteraction.EnableStatsPopup"; // bool, whether the user has elected to show the stats popup
        public const string UserInteraction_StatsPopupId = "UserInteraction.StatsPopupId"; // int, the id of the stat popup to show, 1 is default x
        public const string UserInteraction_CustomPopupData = "UserInteraction.CustomPopupData"; // dictionary, which contains all the data of the custom popup parsed from the custom popup FILE
        public const string UserInteraction_CustomPopupUseStagingSite = "UserInteraction.CustomPopupUseStagingSite"; // bool, if to configured custom popups pull from staging

        public const string UserInteraction_CustomPopupUseTextScalingValue = "UserInteraction.CustomPopupUseTextScalingValue"; //bool, if to configured custom popups consider DPI and textScalingValue value in .jsonconfig file for huge text

        public const string UserInteraction_AvoidWebViewIfMultipleScreens = "UserInteraction.AvoidWebViewIfMultipleScreens";

        public const string UserInteraction_CloudRegistrationButtonDelay = "UserInteraction.CloudRegistrationButtonDelay"; //int, seconds after displaying cloud registration dialog II that OK button becomes enabled.
        public const string UserInteraction_CloudRegistrationMaximumReminders = "UserInteraction.CloudRegistrationMaximumReminders"; //int, maximum number times to remind a consumer user to activate before giving up (for 360 SKU.)
        public const string UserInteraction_ShowPreExpiryLicenseUI = "UserInteraction.ShowPreExpiryLicenseUI"; // bool, show pre expiry toast and login screen changes in VBT4

        public const string UserInteraction_ShowLicenseRenewButton = "UserInteraction.ShowLicenseRenewButton";
        public const string UserInteraction_LicenseExpiringToastThresholdDays = "UserInteraction.LicenseExpiringToastThresholdDays";
        public const string UserInteraction_LicenseGraceToastIntervalDays = "UserInteraction.LicenseGraceToastIntervalDays"; 
        public const string UserInteraction_LicenseExpiredToastIntervalDays = "UserInteraction.LicenseExpiredToastIntervalDays";// New int values for VBT4.0 to control license expiry behaviors
        public const string UserInteraction_BlockedRebootDontRemindAgain = "UserInteraction.BlockedRebootDontRemindAgain";
        public const string UserInteraction_CloudRegistrationDontRemindAgain = "UserInteraction.CloudRegistrationDontRemindAgain";
        public const string UserInteraction_CloudRegistrationReminderCount = "UserInteraction.CloudRegistrationReminderCount"; //int, number of times the machine has been prompted for registration

        public const string UserInteraction_LastLicenseReminderToastDays = "UserInteraction.LastLicenseReminderToastDays"; //int, seconds to last expired/grace license notification
        public const string UserInteraction_LastLicenseReminderDisabledToastUnixDay = "UserInteraction.LastLicenseReminderDisabledToastUnixDay";  //int, seconds to last disabled notification

        public const string UserInteraction_SVButtonLicenseRenewLastClickedUnixDay = "UserInteraction.SVButtonLicenseRenewLastClickedUnixDay"; // unix day timestamp of when the SVButton Renew button was clicked - for VBT4 
        public const string UserInteraction_SVButtonDaysToNotShowAlertState = "UserInteraction.SVButtonDaysToNotShowAlertState"; // int, number of days to not show alert state, ("dirty" state) after clicking renew button - for VBT4
        public const string UserInteraction_SVButtonLicenseRenewButtonVisibilityPreExpiryWindow = "UserInteraction.SVButtonLicenseRenewButtonVisibilityPreExpiryWindow"; // int int days before licence expiry and license expired date where the renew button should be visible on SV button - for VBT4

        /// <summary>
        /// These timestamps are epoch seconds; BMS.ExpectNextStatusAt below uses milliseconds.
        /// </summary>
        public const string UserInteraction_LastBlockedRebootReminderTime = "UserInteraction.LastBlockedRebootReminderTime"; // int, time in epoch seconds of last blocked reboot reminder
        public const string UserInteraction_LastUpgradeRebootReminderTime = "UserInteraction.LastUpgradeRebootReminderTime"; // int, time in epoch seconds of last upgrade reboot reminder
        public const string UserInteraction_LastCloudRegistrationReminderTime = "UserInteraction.LastCloudRegistrationReminderTime"; // int, time in epoch seconds of last cloud registration reminder
        public const string UserInteraction_LastCloudRegistrationAttemptTime = "UserInteraction.LastCloudRegistrationAttemptTime"; // int, time in epoch seconds of last cloud registration attempt
        public const string UserInteraction_FirstCheckTime = "UserInteraction.FirstCheckTime"; // int, time in epoch seconds of first check after activation
        public const string UserInteraction_FirstCustomPopupCheckTime = "UserInteraction.FirstCustomPopupCheckTime"; // int, time in epoch seconds of first check after Agent start up
        public const string UserInteraction_LastStatsPopupShownTime = "UserInteraction.LastStatsPopupShownTime"; // int, time in epoch seconds of the stats popup
        public const string UserInteraction_LastStatsPopupData = "UserInteraction.LastStatsPopupData";
        // ==== UI Backend Configs ====

        public const string UIBackend_UseEvents = "UIBackend.UseEvents"; //Bool, Whether the Anomaly Scoring Backend should generate UI Events.  Default true, but can be disabled for debug sessions.
        public const string UIBackend_IdleFactor = "UIBackend.IdleFactor"; //Bool, Whether the Anomaly Scoring Backend should generate System Idle events when the machine is unattened.  Default true;

        // ==== BMS Configs ====
        public const string BMS_ServerUrl = "BMS.ServerUrl"; //String, Base URL of the HPX sever.
        /// <summary>
        /// Milliseconds, not seconds: StateProperties.ExpectNextStatusAt adds this value with
        /// AddMilliseconds and clamps the result so it is never earlier than now.
        /// </summary>
        public const string BMS_ExpectNextStatusAt = "BMS.ExpectNextStatusAt"; //DWord, Unix epoch (in milliseconds) of when the server is expecting the next status message.
        public const string BMS_DeleteThreatsAfterUpload = "BMS.DeleteThreatsAfterUpload"; //Boolean, Whether threat databases should be deleted from the client.

        // ==== BMS State Storage ====
        public const string BMS_LastServerUrl = "BMS.LastServerUrl"; //String, The Server URL from the last successful server transaction
        /// <summary>
        /// StateProperties.ConnectionStatus maps a missing or non-integer value to 0 before casting
        /// it to BMSConnectivityStatus.
        /// </summary>
        public const string BMS_ConnectionStatus = "BMS.ConnectionStatus"; //DWord, Set of flags for from BMSConnectSuccess to BMSConnectClientCert
        public const string BMS_OEMFingerprint = "BMS.OEMFingerprint"; //String, Our OEM fingerprint as returned from the server \ "NOT FOUND" \ "ERROR"

        // ==== IdM State Storage ==== 
        public const string IdMActivationStatus = "IdM.ActivationStatus";
        public const string IdMJsonWebToken = "IdM.JsonWebToken";
        /// <summary>
        /// A bit set, not an enumeration: test each bit with a mask, since more than one may be
        /// set.
        /// </summary>
        public const string IdMLicenseNag = "IdM.LicenseNag"; // uint where bit 1 -> within 14 days of expiry, bit 2 -> Perpetually licensed but out of updates
        public const string IdMLicensePreExpiryNag = "IdM.LicensePreExpiryNag"; // boolean telling the UI if license is within update window
        public const string IdMTenantAffiliationUrl = "IdM.TenantAffiliationUrl";
        public const string IdMTenantName = "IdM.TenantName";
        public const string IdMTenantId = "IdM.TenantId";
        public const string IdMIsDefaultWPSETenant = "IdM.IsDefaultWPSETenant";
        // ==== IdM Licensing Configs ====
        public const string IdMLicenseReminderThresholds = "IdM.LicenseReminderThresholds"; //Json string defining license expiry reminder thresholds and intervals
        /// <summary>
        /// Unix seconds, unlike BMS.ExpectNextStatusAt, which is in milliseconds.
        /// </summary>
        public const string IdMLicenseWarningThreshold = "IdM.LicenseWarningThreshold"; //Int, unix timestamp (seconds) indicating when to process license reminders post expiry (in 0 or grace state) 
        public const string IdMAllowLicenseFallback = "IdM.AllowLicenseFallback"; //Bool, Set by MC to enable and disable license fallback functionality

        // ==== Isolation Configs ====
        public const string Isolation_OsIncompatibleExcuse = "Isolation.OsIncompatibleExcuse"; //DWORD. If non-zero, a good reason why the OS is not compatible with isolation.  Maps to 'z', reason_id

        // ==== RegID Configs ====
        public const string RegistrationCode = "Installer.RegistrationCode";
        public const string UnitCode = "Installer.UnitCode";

        /// <summary>
        /// Reduces a set of connectivity flags to one user-facing string. The checks run in a fixed
        /// order: the exact Unknown value first, then the success bit, then the error bits in the
        /// order listed below, but only when withDetail is true. For example, flags holding both
        /// BMSConnectCertRevoked and BMSConnectDnsError with withDetail true give the error format
        /// filled with the revoked-certificate text.
        /// </summary>
        public static string BMSStatusToSingleUserString(BMSConnectivityStatus s, bool withDetail)
        {
            // An equality test, not a bit test: only the exact Unknown value returns here. A value
            // with any other bit set goes on to the checks below.
            if(s == BMSConnectivityStatus.BMSConnectUnknown)
            {
                return Properties.Resources.Unknown;
            }

            // Tested before any error bit, so a status carrying both success and error flags still
            // reads as connected.
            if(ContainsBit(s, BMSConnectivityStatus.BMSConnectSuccess))
            {
                return Properties.Resources.BMSConnection_Connected;
            }

            //Find the most significant detail string.
            string detail = null;
            // The chain is the priority order and the first matching branch wins. Reordering it
            // changes which error a user sees when several bits are set.
            if (withDetail)
            {
                // Revocation is tested before revocation-check failure, so when both bits are set
                // the revoked text is shown.
                if (ContainsBit(s, BMSConnectivityStatus.BMSConnectCertRevoked))
                {
                    detail = Properties.Resources.BMSError_CertRevoked;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectCertRevFailed))
                {
                    detail = Properties.Resources.BMSError_CertRevFailed;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectInvalidCertCA))
                {
                    detail = Properties.Resources.BMSError_InvalidCertCA;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectInvalidCertCN))
                {
                    detail = Properties.Resources.BMSError_InvalidCertCN;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectInvalidCertDate))
                {
                    detail = Properties.Resources.BMSError_InvalidCertDate;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectWrongCertUsage))
                {
                    detail = Properties.Resources.BMSError_WrongCertUsage;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectChannelErr))
                {
                    detail = Properties.Resources.BMSError_ChannelErr;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectDnsError))
                {
                    detail = Properties.Resources.BMSError_DnsError;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectInvalidCert))
                {
                    // Tested after the CA, CN, date and usage bits, so this text shows only when
                    // none of those bits is set.
                    detail = Properties.Resources.BMSError_InvalidCert;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectBadStatus))
                {
                    detail = Properties.Resources.BMSError_BadStatus;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectBadContent))
                {
                    detail = Properties.Resources.BMSError_BadContent;
                }
                else if (ContainsBit(s,BMSConnectivityStatus.BMSConnectUnregistered))
                {
                    detail = Properties.Resources.BMSError_Unregistered;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectOutdated))
                {
                    detail = Properties.Resources.BMSError_Outdated;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectClientCert))
                {
                    detail = Properties.Resources.BMSError_ClientCert;
                }
                else if (ContainsBit(s, BMSConnectivityStatus.BMSConnectDevApiAuthFail))
                {
                    // Last in the chain: shown only when no other listed error bit is set.
                    detail = Properties.Resources.BMSError_DevApiAuthFail;
                }
            }

            // Reached when withDetail is false or no listed error bit is present, so the generic
            // error text is used.
            if(detail == null)
            {
                return Properties.Resources.BMSConnection_Error;
            }

            // The format resource must use {0} for the detail; a {1} or higher placeholder makes
            // string.Format throw FormatException.
            return string.Format(Properties.Resources.BMSConnection_Error_Fmt, detail);
        }

        /// <summary>
        /// True only when every bit of mask is set in value, so a multi-bit mask needs all of its
        /// bits. A zero mask would match every value.
        /// </summary>
        private static bool ContainsBit(BMSConnectivityStatus value, BMSConnectivityStatus mask)
        {
            return (value & mask) == mask;
        }
    }
}
