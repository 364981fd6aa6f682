using System.Collections.Generic;
using ManageabilityLib;

namespace ValneMex
{
    /// <summary>
    /// The reasons the device service gives for blocking Sure Click: their display order, their texts
    /// (resources SureClickStatus_&lt;Name&gt;_Text/_Help) and whether they need a reboot.
    /// </summary>
    public static class BlockedFlags
    {
        // Most important first: the first reason is the one shown. Each with the stem of its resource names.
        private static readonly KeyValuePair<BlockedPermanentFlags, string>[] kPermanent =
        {
            Pair(BlockedPermanentFlags.CorruptInstallation, "CorruptInstallation"),
            Pair(BlockedPermanentFlags.LegacyWindowsOsIncompatible, "LegacyWindowsOsIncompatible"),
            Pair(BlockedPermanentFlags.UnsupportedAMDCPU, "UnsupportedAMDCPU"),
            Pair(BlockedPermanentFlags.UnsupportedSureClickCPU, "UnsupportedSureClickCPU"),
            Pair(BlockedPermanentFlags.VTxNotCapable, "VTxMissing"),
            Pair(BlockedPermanentFlags.VTxDisabled, "VTxDisabled"),
            Pair(BlockedPermanentFlags.EPTDisabled, "EPTDisabled"),
            Pair(BlockedPermanentFlags.NotEnoughMemory, "NotEnoughMem"),
            Pair(BlockedPermanentFlags.HvProfileNotSupported, "HvProfileNotSupported"),
            Pair(BlockedPermanentFlags.NoKB3033929, "NoKB3033929"),
            Pair(BlockedPermanentFlags.AXMissingWin10, "AXMissingRequirement_Win10"),
            Pair(BlockedPermanentFlags.AXMissingEFI, "AXMissingRequirement_EFI"),
            Pair(BlockedPermanentFlags.AXMissingSupportedCpu, "AXMissingRequirement_SupportedCPU"),
            Pair(BlockedPermanentFlags.AXMissingSecureBootSignature, "AXMissingRequirement_SecureBootSignature"),
            Pair(BlockedPermanentFlags.AXMissingVMCSShadow, "AXMissingRequirement_VMCSShadow"),
            Pair(BlockedPermanentFlags.AXNotSupported, "AXMissingRequirement_Default"),
        };

        private static readonly KeyValuePair<BlockedTransientFlags, string>[] kTransient =
        {
            Pair(BlockedTransientFlags.vSentryRebootPending, "RebootPending"),
            Pair(BlockedTransientFlags.InternalError, "InternalError"),
            Pair(BlockedTransientFlags.Unlicensed, "Unlicensed"),
            Pair(BlockedTransientFlags.WindowsOsIncompatible, "WindowsOsIncompatible_Default"),
            Pair(BlockedTransientFlags.AXInstallError, "AXInstallError_Default"),
            Pair(BlockedTransientFlags.AXBcdBootFail, "AXInstallError_BcdBootFail"),
            Pair(BlockedTransientFlags.AXFastBootBug, "AXInstallError_FastBootBug"),
            Pair(BlockedTransientFlags.AXSuspendBitLocker, "AXSuspendBitLocker"),
            Pair(BlockedTransientFlags.AXBlockingUxen, "AXBlockingUxen"),
            Pair(BlockedTransientFlags.HyperVArm64SupportMissing, "Arm64WhpSupportMissing"),
            Pair(BlockedTransientFlags.UnsupportedConfiguration, "UnsupportedConfiguration"),
            Pair(BlockedTransientFlags.WindowsUpdateInProgress, "WinUpdateInProgress"),
            Pair(BlockedTransientFlags.WindowsUpdatesMissing, "WindowsUpdatesMissing"),
            Pair(BlockedTransientFlags.NotEnoughDisk, "NotEnoughDisk"),
            Pair(BlockedTransientFlags.NotEnoughFreeMemory, "NotEnoughFreeMemory"),
            Pair(BlockedTransientFlags.MicroVMLoadError, "MicroVMLoadError"),
            Pair(BlockedTransientFlags.ActiveinAnotherSession, "ActiveinAnotherSession"),
            Pair(BlockedTransientFlags.GladinetAlreadyInstalled, "GladinetInstalled"),
            Pair(BlockedTransientFlags.VBAMissing, "VBAMissing"),
            Pair(BlockedTransientFlags.WindowsLangPackMissing, "LangPackMissing"),
            Pair(BlockedTransientFlags.UnsupportedUserLanguage, "UnsupportedUserLanguage"),
            Pair(BlockedTransientFlags.OfficeUiLangPackMissing, "OfficeUiLangPackMissing"),
            Pair(BlockedTransientFlags.OfficeNotActivated, "OfficeNotActivated"),
            Pair(BlockedTransientFlags.FirewallOff, "BlockedGeneric"),
        };

        // Reasons that only a restart clears: a pending product reboot, the AX install failures, and the
        // firmware settings (VT-x, EPT) that take effect at the next boot.
        private const int kRebootPermanent = (int)(BlockedPermanentFlags.VTxDisabled | BlockedPermanentFlags.EPTDisabled);
        private const int kRebootTransient = (int)(BlockedTransientFlags.vSentryRebootPending | BlockedTransientFlags.AXInstallError |
            BlockedTransientFlags.AXBcdBootFail | BlockedTransientFlags.AXFastBootBug);

        private static KeyValuePair<T, string> Pair<T>(T flag, string name) => new KeyValuePair<T, string>(flag, name);

        public static bool NeedsRebootFor(int permanent, int transient)
        {
            return (permanent & kRebootPermanent) != 0 || (transient & kRebootTransient) != 0;
        }

        public static List<BlockedPermanentFlags> GetOrderedBlockedPermanentReasons(int reasons) => Ordered(kPermanent, reasons);

        public static List<BlockedTransientFlags> GetOrderedBlockedTransientReasons(int reasons) => Ordered(kTransient, reasons);

        // The set bits in display order; bits without a known reason follow, lowest first.
        private static List<T> Ordered<T>(KeyValuePair<T, string>[] known, int reasons)
        {
            var list = new List<T>();
            foreach (var pair in known)
            {
                int bit = System.Convert.ToInt32(pair.Key);
                if ((reasons & bit) != 0)
                {
                    list.Add(pair.Key);
                    reasons &= ~bit;
                }
            }
            for (int bit = 1; reasons != 0; bit <<= 1)
            {
                if ((reasons & bit) != 0)
                {
                    list.Add((T)System.Enum.ToObject(typeof(T), bit));
                    reasons &= ~bit;
                }
            }
            return list;
        }

        public static string GetBlockedPermanentString(BlockedPermanentFlags flag) => Text(kPermanent, flag, "_Text");
        public static string GetBlockedPermanentHelpString(BlockedPermanentFlags flag) => Text(kPermanent, flag, "_Help");
        public static string GetBlockedTransientString(BlockedTransientFlags flag) => Text(kTransient, flag, "_Text");
        public static string GetBlockedTransientHelpString(BlockedTransientFlags flag) => Text(kTransient, flag, "_Help");

        private static string Text<T>(KeyValuePair<T, string>[] known, T flag, string suffix)
        {
            string name = "BlockedGeneric";
            foreach (var pair in known)
            {
                if (pair.Key.Equals(flag))
                {
                    name = pair.Value;
                }
            }
            return Properties.Resources.ResourceManager.GetString("SureClickStatus_" + name + suffix, Properties.Resources.Culture);
        }
    }
}
