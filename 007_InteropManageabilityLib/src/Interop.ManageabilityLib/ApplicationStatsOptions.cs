/*
 * Holds three 32-bit int option fields in sequential layout, 12 bytes with Pack=4, for passing
 * across COM.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("283C0A30-EE4B-4276-8BF9-A36068CBE7F8"), StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack=4)]
    public struct ApplicationStatsOptions
    {
        public int captureScreenImage;
        public int includeStandBy;
        public int includeVMRuntimeStats;
    }
}
