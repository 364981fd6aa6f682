/*
 * Gives bit flags for lasting blocking reasons. Each named reason has its own bit, so several can
 * be combined with OR and tested with AND, and 0 means none.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("E64780C2-D999-4350-A3E7-F3ED944F8CE9")]
    public enum BlockedPermanentFlags
    {
        /// <summary>
        /// Without a Flags attribute, a combined value such as VTxDisabled | NotEnoughMemory, which
        /// is 0x14, prints as the number 20 rather than as names.
        /// </summary>
        BlockedPermanentFlagNone = 0x00000000,
        UnsupportedAMDCPU = 0x00000001,
        VTxNotCapable = 0x00000002,
        VTxDisabled = 0x00000004,
        EPTDisabled = 0x00000008,
        NotEnoughMemory = 0x00000010,
        NoKB3033929 = 0x00000100,
        AXNotSupported = 0x00000200,
        AXMissingEFI = 0x00000400,
        AXMissingWin10 = 0x00000800,
        AXMissingSupportedCpu = 0x00001000,
        AXMissingSecureBootSignature = 0x00002000,
        AXMissingVMCSShadow = 0x00004000,
        HvProfileNotSupported = 0x00008000,
        CorruptInstallation = 0x00010000,
        UnsupportedSureClickCPU = 0x00020000,
        LegacyWindowsOsIncompatible = 0x00040000
    }
}
