/*
 * Shared enums for policy and status settings. Many of them give a second name to an existing
 * value, so two names compare equal, and ToString on such a value may return either name.
 * BMSConnectivityStatus is a bit set; the others hold single values.
 */
using ValneMex.Alerts;
using System;

namespace ValneMex {
    /// <summary>
    /// The aliases map onto the four values: Forced is 0, AdminCanEnable is 1, UserOptional and
    /// UserCanEnableAndDisable are 2, and UserAndAdmin and AdminCanEnableAndDisable are 3.
    /// </summary>
    public enum EnableDisableMode {
        None            = 0,
        Admins          = 1,
        UsersWithReason = 2,
        AdminsWithReason = 3,
        Forced = None,
        UserOptional = UsersWithReason,
        UserAndAdmin = AdminsWithReason,
        AdminCanEnable = Admins,
        UserCanEnableAndDisable = UsersWithReason,
        AdminCanEnableAndDisable = AdminsWithReason,
    }

    public enum RetiredAppType {
        Adobe,
        Office,
    }

    public enum UnsupportedAppType {
        NewOutlook,
    }

    public enum BrowserChromeSupport {
        /// <summary>
        /// -1 marks host auto-detection. Uninitialized shares that value, so an unset setting reads
        /// as auto-detect; BrowserFirefoxSupport follows the same scheme.
        /// </summary>
        BrowserChromeHostAutoDetect = -1,
        BrowserChromeDisabled       = 0,
        BrowserChromeEnabled        = 1,
        BrowserChromeInstallInGuest = 2,
        ChromeHostOrNative = BrowserChromeEnabled,
        Uninitialized = BrowserChromeHostAutoDetect,
    }

    public enum BrowserFirefoxSupport {
        BrowserFirefoxHostAutoDetect = -1,
        BrowserFirefoxDisabled       = 0,
        BrowserFirefoxEnabled        = 1,     
        BrowserFirefoxInstallInGuest = 2,
        NativeHost = BrowserFirefoxEnabled,
        Uninitialized = BrowserFirefoxHostAutoDetect,
    }

    public enum CredentialProtectionState {
        Disabled = 0,
        Enabled = 1,
        FeatureDisabled = 5,
        UserDisabled = 9,
        /// <summary>
        /// 0x100 is 256, which lies well outside the small numeric states above.
        /// </summary>
        UnsupportedBrowser = 0x100
    }

    /// <summary>
    /// Each nonzero member is a distinct bit, so one status can combine failures. For example,
    /// InvalidCertCA | InvalidCertDate is 0x8 | 0x20 = 0x28. Unknown is 0, so
    /// HasFlag(BMSConnectUnknown) is true for every value.
    /// </summary>
    [Flags]
    public enum BMSConnectivityStatus {
        BMSConnectUnknown          = 0,
        BMSConnectSuccess          = 0x1,
        BMSConnectCertRevFailed    = 0x2,
        BMSConnectCertRevoked      = 0x4,
        BMSConnectInvalidCertCA    = 0x8,
        BMSConnectInvalidCertCN    = 0x10,
        BMSConnectInvalidCertDate  = 0x20,
        BMSConnectWrongCertUsage   = 0x40,
        BMSConnectChannelErr       = 0x80,
        BMSConnectAborted          = 0x100,
        BMSConnectDnsError         = 0x200,
        BMSConnectInvalidCert      = 0x400,
        BMSConnectBadStatus        = 0x800,
        BMSConnectBadContent       = 0x1000,
        BMSConnectUnregistered     = 0x2000,
        BMSConnectOutdated         = 0x4000,
        BMSConnectClientCert       = 0x8000,
        BMSConnectDevApiAuthFail   = 0x10000
    }

    /// <summary>
    /// The values are grouped by tens: 10 to 13 are connection results, 20 to 26 app results and 30
    /// to 35 token results. For example, TokenExpired is 33, and 33 / 10 gives 3, the token group.
    /// </summary>
    public enum IdMActivationStatusValues {
        Unknown          = 0,
        Disabled         = 1,
        Success          = 2,
        ConnectionError  = 10,
        ConnectionDns    = 11,
        ConnectionTls    = 12,
        ConnectionServer = 13,
        AppError         = 20,
        AppUnavailable   = 21,
        AppUnrecognised  = 22,
        AppExhausted     = 23,
        AppBlocked       = 24,
        AppDelayed       = 25,
        AppUnlicensed    = 26,
        TokenError       = 30,
        TokenUntrusted   = 31,
        TokenInauthentic = 32,
        TokenExpired     = 33,
        TokenExpiring    = 34,
        TokenConditions  = 35
    }

    public enum InitializationState {
        Unknown,
        NotInitializing,
        InitializingCurrentUser,
        InitializingOtherUser,
    }

    public enum ServerURLCheckResult {
        Ok,
        Invalid,
    }

    public enum SureSenseCancelScanMode {
        Admins,
        Users,
        AdminOnly = Admins,
    }

    public enum SureSenseEnabledMode {
        Disabled,
        Enabled,
        UserOverride,
    }

    public enum SureSenseOnDemandScanType {
        Unknown,
        ContextMenuScan,
        DriveInsertionScan,
        /// <summary>
        /// Quick shares value 1 with ContextMenuScan, so the two names are interchangeable.
        /// </summary>
        Quick = ContextMenuScan,
    }

    public enum SureSenseProperty {
        ExcludedPaths,
        ExcludedProcesses,
        RestoredFiles,
        Logging,
        WriterExcludedFolders = ExcludedPaths,
        WriterExcludedProcesses = ExcludedProcesses,
        LocalRestores = RestoredFiles,
    }

    public enum TrayStateType {
        SystemConfiguring,
        Running,
        ActionRequired,
    }
}
