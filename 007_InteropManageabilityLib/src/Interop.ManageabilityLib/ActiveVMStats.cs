/*
 * Holds four 32-bit VM counts in sequential layout for passing across COM; with Pack=4 the struct
 * takes 16 bytes and has no padding.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("6F47D458-C41E-481C-8DD3-B5913AA13C09"), StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack=4)]
    public struct ActiveVMStats
    {
        public int browserVMs;
        public int documentVMs;
        public int previewVMs;
        public int protectedVMs;
    }
}
