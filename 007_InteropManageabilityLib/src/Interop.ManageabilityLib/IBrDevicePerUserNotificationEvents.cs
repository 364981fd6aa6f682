/*
 * Declares the managed shapes that match a COM type library, so values and callbacks can pass
 * between .NET and native code. An enum and three sequential structs give the wire layout of the
 * data. A dispatch-only interface lists the notifications the native side raises. Each
 * notification's call is routed by its DispId, and each method has a matching delegate type for
 * handlers.
 */
namespace ManageabilityLib
{
    [System.Runtime.InteropServices.GuidAttribute("5680D62B-F54C-4E57-B500-0925C9EDCAA5")]
    public enum BralaraNetworkContainmentType
    {
        /// <summary>
        /// The members have no explicit values, so they are numbered 0 to 5 in declaration order.
        /// Reordering or inserting a member changes the numbers the native side sees.
        /// </summary>
        BrCTMT_VM_NOT_RUNNING,
        BrCTMT_NETWORK_DENIED,
        BrCTMT_LOW_VALUE,
        BrCTMT_HIGH_VALUE,
        BrCTMT_INTRANET,
        BrCTMT_NETWORK_UNLIMITED,
    }

    [System.Runtime.InteropServices.GuidAttribute("C5E2F985-4EC4-464C-99BE-A82507AC52CC")]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct CumulativeVMStats
    {
        /// <summary>
        /// Three 64-bit fields in sequential layout put the fields at offsets 0, 8 and 16, which
        /// the native struct must match.
        /// </summary>
        public long vmsCreated;
        public long documentsOpened;
        public long pagesOpened;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    public struct FileAccessDeniedRecord
    {
        /// <summary>
        /// The marshaler passes these strings as BSTRs and converts them to and from managed
        /// strings.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string exe_path;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public string file_path;
        public int denied_count;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    [System.Runtime.InteropServices.ComConversionLoss()]
    public struct FileAccessDeniedRecordList
    {
        /// <summary>
        /// The marshaler does not follow the records pointer, so the entries behind it must be read
        /// from unmanaged memory by hand.
        /// </summary>
        public int reclength;
        [System.Runtime.InteropServices.ComConversionLoss()]
        public System.IntPtr records;
    }

    /// <summary>
    /// Because the interface is IDispatch-only, calls arrive by DispId rather than by vtable slot.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("AC35C297-0A70-4BB6-BB02-706EBBB77388")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IBrDevicePerUserNotificationEvents
    {
        /// <summary>
        /// The numbers in DispIdAttribute must match the dispatch ids the native source uses, or
        /// the call reaches the wrong method or none.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void StateChanged([System.Runtime.InteropServices.In()] ManageabilityLib.UserStateType state);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        void DoActions([System.Runtime.InteropServices.In()] ManageabilityLib.ManagementAgentActionType action);
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        void Reconnected();
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        void Disconnected();
    }

    /// <summary>
    /// These delegates copy the signatures of the interface methods for handlers. ComVisible(false)
    /// keeps them out of what COM can see.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IBrDevicePerUserNotificationEvents_StateChangedEventHandler([System.Runtime.InteropServices.In()] ManageabilityLib.UserStateType state);

    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IBrDevicePerUserNotificationEvents_DoActionsEventHandler([System.Runtime.InteropServices.In()] ManageabilityLib.ManagementAgentActionType action);

    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IBrDevicePerUserNotificationEvents_ReconnectedEventHandler();

    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void IBrDevicePerUserNotificationEvents_DisconnectedEventHandler();
}
