using System;
using System.Runtime.InteropServices;

namespace SureSenseLib {
    //
    // Summary:
    //     Path of an excluded file and the time its exclusion was created.
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.ExclusionData")]
    public struct ExclusionData {
        //
        // Summary:
        //     Path of the excluded file.
        [MarshalAs(UnmanagedType.BStr)]
        public string Path;

        //
        // Summary:
        //     Time when the exclusion was created.
        public long Timestamp;
    }

    //
    // Summary:
    //     Stores the aggregate list of excluded files as an array.
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [Guid("E335113C-CDBE-4D3F-8A31-A64124384D49")]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.ExclusionList")]
    public struct ExclusionList {
        //
        // Summary:
        //     Size of the exclusion list, in terms of number of elements.
        public int Length;

        //
        // Summary:
        //     Buffer holding the excluded file elements.
        public IntPtr Exclusion;
    }
}
