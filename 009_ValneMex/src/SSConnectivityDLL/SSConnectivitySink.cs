namespace SureSenseLib {
    using System.Runtime.InteropServices;

    // Callback interface that ISureSenseInterface.Register takes: Sure Sense calls it when something happens.
    // The type library's IID for it is not in the sources, so none is fixed here.
    public interface ISureSenseInterfaceSink {

        void OnFileQuarantined([In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        void OnBehaviouralProtection([In()] int NeedReboot);

        void OnFileDeletedFromQuarantine([In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        void OnFileRestoredFromQuarantine([In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        void OnDriveInserted([In()] [MarshalAs(UnmanagedType.BStr)] string ScanPath, [In()] [MarshalAs(UnmanagedType.BStr)] string VolumeName, [In()] int ScanID, [In()] int ShowPopUp);

        void OnDriveInsertionScanComplete([In()] [MarshalAs(UnmanagedType.BStr)] string ScanPath, [In()] [MarshalAs(UnmanagedType.BStr)] string VolumeName, [In()] int ScanID);

        void OnSignaturesUpdated();

        void OnOnDemandScanCompleted([In()] int ScanType, [In()] int NumScannedItems, [In()] int HasInfectedItems);
    }
}
