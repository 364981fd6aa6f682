namespace SureSenseLib {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The runtime matches this embedded type to the server's interface by this GUID, not by name,
    /// so the GUID must stay as it is. Early-bound calls go through the vtable in declaration
    /// order, so do not reorder, insert or remove members.
    /// </summary>
    [Guid("47DD66C1-F080-45C7-8D16-D32CBAC5D2CE")]
    [ComImport()]
    [TypeIdentifier()]
    public interface ISureSenseInterface {

        /// <summary>
        /// Late-bound callers find each member by its DispId, so each value has to match the
        /// server's and stay with its method.
        /// </summary>
        [DispId(1610743809)]
        void GetClientVersion([MarshalAs(UnmanagedType.BStr)] out string ClientVersion);

        [DispId(1610743810)]
        void IsProtectionEnabled(out int IsEnabled);

        [DispId(1610743812)]
        void EnableProtection();

        [DispId(1610743813)]
        void DisableProtection([In()] [MarshalAs(UnmanagedType.BStr)] string Reason);

        [DispId(1610743814)]
        void IsLicensed(out int IsLicensed);

        [DispId(1610743815)]
        void IsErrorState(out int IsError);

        [DispId(1610743816)]
        void IncompatibleProductsInstalled(out int IsIncompatible);

        [DispId(1610743817)]
        void GetOverrideIncompatibleProducts(out int Override);

        [DispId(1610743818)]
        void OverrideIncompatibleProducts(int Override);

        [DispId(1610743819)]
        void CriticalIncompatibleProductsInstalled(out int IsIncompatible);

        [DispId(1610743822)]
        void IsRebootRequiredForCleanup(out int NeedReboot);

        [DispId(1610743825)]
        void GetFileScannedCount(out long ScannedCount);

        [DispId(1610743827)]
        void GetFullScanFileScannedCount(out long ScannedCount);

        [DispId(1610743828)]
        void GetFullScanDuration(out long ScanDuration);

        [DispId(1610743829)]
        void IsFullScanRunning(out int IsRunning);

        [DispId(1610743832)]
        void GetFullScanEndTime(out long EndTime);

        [DispId(1610743833)]
        void TriggerFullScan();

        [DispId(1610743834)]
        void StopFullScan();

        [DispId(1610743844)]
        void CancelAllOnDemandScansOfType([In()] int ScanType);

        /// <summary>
        /// The seven values come back positionally in this order, so callers must list their
        /// variables in the same order.
        /// </summary>
        [DispId(1610743845)]
        void GetScheduledScan(out int Editable, out int enabled, out int Frequency, out int Time, out uint Day, out int ReducedSpeed, out int PluggedInOnly);

        [DispId(1610743846)]
        void SetScheduledScanEnabled([In()] int enabled);

        [DispId(1610743847)]
        void SetScheduledScanFrequency([In()] int Frequency);

        [DispId(1610743848)]
        void SetScheduledScanTime([In()] int Time);

        [DispId(1610743849)]
        void SetScheduledScanDay([In()] uint Day);

        [DispId(1610743850)]
        void SetScheduledScanReducedSpeed([In()] int ReducedSpeed);

        [DispId(1610743851)]
        void SetScheduledScanPluggedInOnly([In()] int PluggedInOnly);

        [DispId(1610743852)]
        void GetDriveInsertionScanSettings(out int enabled, out int AutoScan);

        [DispId(1610743853)]
        void SetDriveInsertionScanEnabled([In()] int enabled);

        [DispId(1610743854)]
        void SetDriveInsertionScanAutoScanEnabled([In()] int enabled);

        [DispId(1610743855)]
        void GetDriveInsertionScanInfo(out VolumeScanInfoList VolumeScanInfo);

        [DispId(1610743856)]
        void LaunchInsertionScan([In()] int ScanID);

        [DispId(1610743857)]
        void CancelInsertionScan([In()] int ScanID);

        [DispId(1610743858)]
        void CancelAllInsertionScans();

        [DispId(1610743859)]
        void GetPathExclusionList(out ExclusionList PathExclusions);

        [DispId(1610743860)]
        void AddStaticPathExclusion([In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(1610743861)]
        void RemoveStaticPathExclusion([In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(1610743862)]
        void GetProcessExclusionList(out ExclusionList ProcExclusions);

        [DispId(1610743863)]
        void AddStaticProcessExclusion([In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(1610743864)]
        void RemoveStaticProcessExclusion([In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(1610743865)]
        void AddHashToAllowList([In()] [MarshalAs(UnmanagedType.BStr)] string Hash);

        [DispId(1610743866)]
        void DeleteHashFromAllowList([In()] [MarshalAs(UnmanagedType.BStr)] string Hash);

        [DispId(1610743867)]
        void GetQuarantineList(out QuarantineList QuarantineList);

        [DispId(1610743868)]
        void DeleteFileFromQuarantine([In()] [MarshalAs(UnmanagedType.BStr)] string Hash, [In()] [MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(1610743869)]
        void GetRestoredList(out RestoredList RestoredItemList);

        [DispId(1610743870)]
        void IsBehaviouralProtectionLicensed(out int IsLicensed);

        [DispId(1610743871)]
        void IsBehaviouralProtectionEnabled(out int IsEnabled);

        [DispId(1610743872)]
        void SetBehaviouralProtectionEnabled([In()] int enabled);

        [DispId(1610743873)]
        void GetBehaviouralProtectionList(out ProtectionList ProtectionList);

        [DispId(1610743874)]
        void HasDatabase(out int DatabaseExists);

        [DispId(1610743875)]
        void FailedToDownloadDatabase(out int FailedDownload);

        [DispId(1610743876)]
        void IsUpdateInProgress(out int InProgress);

        [DispId(1610743877)]
        void LastUpdateTime(out long Timestamp);

        [DispId(1610743878)]
        void DownloadUpdateDatabase();

        /// <summary>
        /// The Token returned here is what UnRegister takes to detach this Sink.
        /// </summary>
        [DispId(1610743882)]
        void Register([In()] [MarshalAs(UnmanagedType.Interface)] ISureSenseInterfaceSink Sink, [MarshalAs(UnmanagedType.BStr)] out string Token);

        [DispId(1610743883)]
        void UnRegister([In()] [MarshalAs(UnmanagedType.BStr)] string Token);
    }

    /// <summary>
    /// Field order, field types and Pack=8 must match the native layout. The scope GUID and name in
    /// TypeIdentifier tie this type to the library's type for equivalence.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.ProcessData")]
    public struct ProcessData {

        [MarshalAs(UnmanagedType.BStr)]
        public string Name;

        public int IsCulprit;
    }

    /// <summary>
    /// With Pack=8 on 64-bit, the layout is int (4) plus padding (4), IntPtr (8), int (4) plus
    /// padding (4), then long (8), for 32 bytes. On 32-bit, the pointer takes 4 bytes and the size
    /// is 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.ProtectionData")]
    public struct ProtectionData {

        public int ProcessesLength;

        /// <summary>
        /// The marshaler copies only the pointer value. Whatever it points to is not read by the
        /// marshaler and has to be read by the caller.
        /// </summary>
        public IntPtr Processes;

        public int UserWasProtected;

        public long Timestamp;
    }

    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [Guid("F984E378-292D-416C-AA48-FA1E7C58D4A5")]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.ProtectionList")]
    public struct ProtectionList {

        /// <summary>
        /// Length is a separate field from the pointer, so the marshaler never uses it to bound or
        /// copy the data at ProtectionInfo.
        /// </summary>
        public int Length;

        public IntPtr ProtectionInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.QuarantineData")]
    public struct QuarantineData {

        [MarshalAs(UnmanagedType.BStr)]
        public string FilePath;

        [MarshalAs(UnmanagedType.BStr)]
        public string FileHash;

        [MarshalAs(UnmanagedType.BStr)]
        public string CertificateSigner;

        [MarshalAs(UnmanagedType.BStr)]
        public string Thumbprint;

        public long Timestamp;

        public long FileSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [Guid("8E623FBB-49AB-4515-85FA-C9F0A93DAB8F")]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.QuarantineList")]
    public struct QuarantineList {

        public int Length;

        public IntPtr QuarantineInfo;
    }

    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.RestoredData")]
    public struct RestoredData {

        [MarshalAs(UnmanagedType.BStr)]
        public string Hash;

        [MarshalAs(UnmanagedType.BStr)]
        public string Path;
    }

    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [Guid("4A5BF32E-538B-469B-BF56-2E649A1FF7FA")]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.RestoredList")]
    public struct RestoredList {

        public int Length;

        public IntPtr RestoredItem;
    }

    /// <summary>
    /// With Pack=8 on 64-bit, the fields sit at offsets 0, 8, 16, 20, 24, 32 and 40. Padding
    /// follows Cancelled so the long is aligned, and the total size is 48 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.VolumeScanInfo")]
    public struct VolumeScanInfo {

        [MarshalAs(UnmanagedType.BStr)]
        public string ScanPath;

        [MarshalAs(UnmanagedType.BStr)]
        public string VolumeName;

        public int ID;

        public int Scanning;

        public int Cancelled;

        public long ElapsedTime;

        public int ScannedCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack=8)]
    [Guid("4A5BF32A-538A-469B-BF36-1E649A1FF7FA")]
    [TypeIdentifier("AB82201D-6D60-4A39-9BCE-66005B30DE53", "SureSenseLib.VolumeScanInfoList")]
    public struct VolumeScanInfoList {

        public int Length;

        public IntPtr Info;
    }
}
