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
        AppTypeLava
    }
}
