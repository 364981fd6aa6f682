/*
 * Declares managed views of a per-user COM service interface and the structs it fills, so C# code
 * can call the native service through runtime interop. Results come back through out parameters,
 * with 32-bit ints standing in for booleans. Struct layouts and method order must match the native
 * definitions, because the marshaler copies data by position.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace ManageabilityLib
{
    /// <summary>
    /// Calls go through the vtable by slot, so the order of these methods must match the native
    /// interface; reordering or inserting one would call the wrong native function. Without
    /// PreserveSig, a failing HRESULT is raised as a COMException rather than returned.
    /// </summary>
    [ComImport]
    [Guid("519397AC-BF12-48E3-A90C-1D0B465200C5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IBrDeviceServicePerUser
    {
        void IsvSentryRunning([MarshalAs(UnmanagedType.I4)] out int isRunning);
        void IsUserProtected([MarshalAs(UnmanagedType.I4)] out int isProtected);
        void GetActiveVMStats([MarshalAs(UnmanagedType.Struct)] out  ActiveVMStats stats);
        void GetCumulativeVMStats([MarshalAs(UnmanagedType.Struct)] out  CumulativeVMStats stats);
        void Enable();
        void Activate([In] ActivationRequestType requestType);
        void WakeFromPassiveState();
        void Disable([In, MarshalAs(UnmanagedType.BStr)] string reason);
        void GetCurrentUserDirectory([MarshalAs(UnmanagedType.Struct)] out UserDirectoryRecordCOM user_dir);
        void GetPropertyBoolean([In, MarshalAs(UnmanagedType.BStr)] string name, [MarshalAs(UnmanagedType.I4)] out int value);
        void GetPropertyInteger([In, MarshalAs(UnmanagedType.BStr)] string name, [MarshalAs(UnmanagedType.I4)] out int value);
        void GetIsProDaasProduct([MarshalAs(UnmanagedType.I4)] out int value);
        void GetIsIsolationPassive([MarshalAs(UnmanagedType.I4)] out int value);
        /// <summary>
        /// The last int is a flag passed to the native side, nonzero meaning administrator-only, as
        /// with the boolean value itself.
        /// </summary>
        void SetPropertyBoolean([In, MarshalAs(UnmanagedType.BStr)] string name, [In, MarshalAs(UnmanagedType.I4)] int value, [In, MarshalAs(UnmanagedType.I4)] int is_administrator_only);
        void SetPropertyInteger([In, MarshalAs(UnmanagedType.BStr)] string name, [In, MarshalAs(UnmanagedType.I4)] int value, [In, MarshalAs(UnmanagedType.I4)] int is_administrator_only);
        /// <summary>
        /// The SAFEARRAY of VT_UI1 is converted into a managed byte array.
        /// </summary>
        void ReadScrambledFile([In, MarshalAs(UnmanagedType.BStr)] string filename, [Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] out byte[] contents);
    }

    /// <summary>
    /// Three 8-byte fields give a 24-byte layout, with no padding at Pack 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [Guid("C5E2F985-4EC4-464C-99BE-A82507AC52CC")]
    [TypeIdentifier("508B1B45-FADE-4709-B4B7-0AD9BFBDFCC1", "ManageabilityLib.CumulativeVMStats")]
    public struct CumulativeVMStats
    {
        public Int64 vmsCreated;
        public Int64 documentsOpened;
        public Int64 pagesOpened;
    }

    /// <summary>
    /// Four 4-byte counters give a 16-byte layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    [Guid("6F47D458-C41E-481C-8DD3-B5913AA13C09")]
    [TypeIdentifier("508B1B45-FADE-4709-B4B7-0AD9BFBDFCC1", "ManageabilityLib.ActiveVMStats")]
    public struct ActiveVMStats
    {
        public Int32 browserVMs;
        public Int32 documentVMs;
        public Int32 previewVMs;
        public Int32 protectedVMs;
    }

    /// <summary>
    /// Each BSTR field is converted to a managed string when the struct is marshaled back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    [TypeIdentifier("508B1B45-FADE-4709-B4B7-0AD9BFBDFCC1", "ManageabilityLib.UserDirectoryRecordCOM")]
    public struct UserDirectoryRecordCOM
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string user_name;
        [MarshalAs(UnmanagedType.BStr)]
        public string domain_name;
        [MarshalAs(UnmanagedType.BStr)]
        public string local_appdata;
        [MarshalAs(UnmanagedType.BStr)]
        public string locallow_appdata;
        [MarshalAs(UnmanagedType.BStr)]
        public string local_br_appdata;
        [MarshalAs(UnmanagedType.BStr)]
        public string locallow_br_appdata;
    }
}
