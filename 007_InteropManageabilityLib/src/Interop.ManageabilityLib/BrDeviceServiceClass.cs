/*
 * Exposes a creatable COM class whose two methods each return a per-user service object, one for
 * the calling user and one for a given session id.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("680696D5-034D-4574-BBA2-D966516A446B")]
    [ComImport]
    public class BrDeviceServiceClass : IBrDeviceServiceProvider, BrDeviceService
    {
        /// <summary>
        /// InternalCall with an extern body makes the runtime forward each call to the COM object,
        /// and the result arrives through the out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetCurrentUserService([MarshalAs(UnmanagedType.Interface)] out BrDeviceServicePerUser perUserService);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetUserServiceForSession([In] uint session_id, [MarshalAs(UnmanagedType.Interface)] out BrDeviceServicePerUser perUserService);
    }
}
