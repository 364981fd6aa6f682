/*
 * Names application kinds numbered 0 through 8. The second group adds no new values: each alias
 * maps onto one of those same numbers.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("3F8EF2D5-213C-497B-9CDB-5505001B3984")]
    public enum AppType
    {
        AppTypeUnknown,
        AppTypeBrowserChrome,
        AppTypeBrowserFirefox,
        AppTypeUntrustedDoc,
        AppTypeUntrustedPreview,
        AppTypeDownload,
        AppTypeUntrustedExecutable,
        AppTypeExternal,
        AppTypeLava,
        // the names 005 (BellaLia) uses
        APP_TYPE_DOCUMENT = AppTypeUntrustedDoc,
        APP_TYPE_PREVIEW = AppTypeUntrustedPreview,
        APP_TYPE_EXTERNAL = AppTypeUntrustedExecutable,
        APP_TYPE_SYS_FIREFOX = AppTypeBrowserFirefox,
        APP_TYPE_SYS_BRIST = AppTypeBrowserChrome,
        APP_TYPE_ETRUST_DOWNLOAD_WINDOW = AppTypeDownload,
        APP_TYPE_POOR_MANS_TERMINAL = AppTypeExternal,
        APP_TYPE_BIGFOOT_LAUNCHER = AppTypeLava,
    }
}
