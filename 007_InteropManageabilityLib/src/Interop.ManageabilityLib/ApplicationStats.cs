/*
 * Carries two lists across COM, each as an element count paired with a raw pointer. The pointers
 * are not marshaled automatically, so the entries must be read by hand with Marshal.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("E81C9331-D343-4F8E-9BC2-480566EF483E"), StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack=8), ComConversionLoss]
    public struct ApplicationStats
    {
        public uint appInfoListLength;
        [ComConversionLoss]
        public IntPtr appInfoList;
        public uint vmInfoListLength;
        [ComConversionLoss]
        public IntPtr vmInfoList;
    }
}
