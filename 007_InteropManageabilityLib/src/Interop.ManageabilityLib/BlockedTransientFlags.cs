/*
 * Gives bit flags for passing blocking reasons, combined with OR and tested with AND, with 0
 * meaning none. Each bit belongs to one reason, except one alias that reuses a bit.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("81573C45-038F-4FFA-A03F-E5A97452B470")]
    public enum BlockedTransientFlags
    {
        BlockedTransientFlagNone = 0x00000000,
        InternalError = 0x00000001,
        NotEnoughDisk = 0x00000002,
        Unlicensed = 0x00000004,
        WindowsUpdateInProgress = 0x00000010,
        ActiveinAnotherSession = 0x00000040,
        NotEnoughFreeMemory = 0x00000080,
        MicroVMLoadError = 0x00000100,
        vSentryRebootPending = 0x00000200,
        VBAMissing = 0x00000400,
        WindowsUpdatesMissing = 0x00000800,
        WindowsLangPackMissing = 0x00001000,
        UnsupportedUserLanguage = 0x00004000,
        GladinetAlreadyInstalled = 0x00008000,
        OfficeUiLangPackMissing = 0x00010000,
        OfficeNotActivated = 0x00020000,
        WindowsOsIncompatible = 0x00040000,
        AXInstallError = 0x00080000,
        AXBlockingUxen = 0x00100000,
        AXSuspendBitLocker = 0x00200000,
        AXFastBootBug = 0x00800000,
        AXBcdBootFail = 0x01000000,
        UnsupportedConfiguration = 0x02000000,
        HyperVArm64SupportMissing = 0x04000000,
        /// <summary>
        /// PendingReboot shares bit 0x200 with vSentryRebootPending, so testing either name checks
        /// the same bit.
        /// </summary>
        PendingReboot = vSentryRebootPending,
        /// <summary>
        /// FirewallOff fills bit 0x20 even though it is listed last; the values come from the
        /// initializers, not from member order.
        /// </summary>
        FirewallOff = 0x00000020
    }
}
