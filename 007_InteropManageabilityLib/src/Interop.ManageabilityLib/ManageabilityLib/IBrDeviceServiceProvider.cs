/*
 * Declares the native COM interface that hands out per-user service objects, for the current user
 * or a given session ID, each returned as an interface pointer the runtime wraps.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ManageabilityLib
{
  [ComImport]
  [Guid("FA9D0260-8A68-4963-89B5-D35CC745B384")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  public interface IBrDeviceServiceProvider
  {
    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetCurrentUserService([MarshalAs(UnmanagedType.Interface)] out BrDeviceServicePerUser perUserService);

    [MethodImpl(MethodImplOptions.InternalCall)]
    void GetUserServiceForSession([In] uint session_id, [MarshalAs(UnmanagedType.Interface)] out BrDeviceServicePerUser perUserService);
  }
}
