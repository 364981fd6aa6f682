/*
 * Wraps a hidden native window that subscribes to Windows session user-presence power
 * notifications. It passes them to an IUserPresenceHandler as true for active and false for idle.
 * The constructor creates the window handle, RegisterForNotifications ties that handle to the
 * presence setting, and WndProc turns WM_POWERBROADCAST messages into handler calls. Unregistering
 * happens on an explicit call, on WM_DESTROY while a handler is set, and on Dispose or
 * finalization, which also release the handle. A handler must be set before notifications reach
 * anyone, since WndProc ignores messages while it is null.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ValneMex
{
    public class UserPresenceObserver : NativeWindow, IDisposable
    {
        public UserPresenceObserver()
        {
            // The handle must exist before registering, because it is the recipient passed to
            // RegisterPowerSettingNotification and the target of WM_POWERBROADCAST.
            CreateHandle(new CreateParams());
        }

        ~UserPresenceObserver()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            UnregisterForNotifications();
            // Unregistering first can still use the handle in its log messages, and ReleaseHandle
            // then detaches this object from the window handle.
            ReleaseHandle();
        }

        public void SetHandler(IUserPresenceHandler userPresenceHandler)
        {
            mUserPresenceHandler = userPresenceHandler;
        }

        public void RegisterForNotifications()
        {
            // A non-zero handle means a registration is live, so repeated calls do not register
            // twice.
            if (mPowerNotificationHandle == IntPtr.Zero)
            {
                mPowerNotificationHandle = RegisterPowerSettingNotification(Handle, ref GUID_SESSION_USER_PRESENCE, DEVICE_NOTIFY_WINDOW_HANDLE);
                if (mPowerNotificationHandle != IntPtr.Zero)
                {
                    Log.Debug("Registered for session user presence events on handle " + Handle.ToString());
                }
                else
                {
                    // The error code means something here because the import sets SetLastError =
                    // true.
                    int iLastWin32Error = Marshal.GetLastWin32Error();
                    Log.Warn("Failed to register session user presence events on handle " + Handle.ToString() + ": " + iLastWin32Error.ToString());
                }
            }
        }

        public void UnregisterForNotifications()
        {
            if (mPowerNotificationHandle != IntPtr.Zero)
            {
                if (UnregisterPowerSettingNotification(mPowerNotificationHandle))
                {
                    Log.Debug("Unregistered for session user presence events on handle " + Handle.ToString());
                }
                else
                {
                    int iLastWin32Error = Marshal.GetLastWin32Error();
                    Log.Warn("Failed to unregister session user presence events on handle " + Handle.ToString() + ": " + iLastWin32Error.ToString());
                }
                // This is cleared even when unregistering fails, so the next
                // RegisterForNotifications makes a new registration.
                mPowerNotificationHandle = IntPtr.Zero;
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (mUserPresenceHandler != null)
            {
                if (m.Msg == WM_DESTROY)
                {
                    UnregisterForNotifications();
                }
                else if (m.Msg == WM_POWERBROADCAST)
                {
                    // Only PBT_POWERSETTINGCHANGE carries a POWERBROADCAST_SETTING in LParam, and
                    // other power broadcasts pass straight to the base.
                    if (m.WParam.ToInt32() == PBT_POWERSETTINGCHANGE)
                    {
                        POWERBROADCAST_SETTING setting = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(m.LParam, typeof(POWERBROADCAST_SETTING));
                        // Data 0 is reported as active and 2 as idle, and any other value is only
                        // logged.
                        switch (setting.Data)
                        {
                            case 0:
                                Log.Debug("User active for " + mUserPresenceHandler?.ToString() + " via handle " + Handle.ToString());
                                mUserPresenceHandler.OnUserPresenceEvent(true);
                                break;
                            case 2:
                                Log.Debug("User idle for " + mUserPresenceHandler?.ToString() + " via handle " + Handle.ToString());
                                mUserPresenceHandler.OnUserPresenceEvent(false);
                                break;
                            default:
                                Log.Warn("Unknown data for " + mUserPresenceHandler?.ToString() + ": " + setting.Data.ToString() + " via handle " + Handle.ToString());
                                break;
                        }
                    }
                }
            }

            // Every message, handled or not, still goes to the default window procedure.
            base.WndProc(ref m);
        }

        [DllImport("user32", EntryPoint = "RegisterPowerSettingNotification", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

        [DllImport("user32", EntryPoint = "UnregisterPowerSettingNotification", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        private const int WM_DESTROY = 0x0002;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        private static Guid GUID_SESSION_USER_PRESENCE = new Guid(0x3c0f4548, 0xc03f, 0x4c4d, 0xb9, 0xf2, 0x23, 0x7e, 0xde, 0x68, 0x63, 0x76);

        private IntPtr mPowerNotificationHandle = IntPtr.Zero;

        IUserPresenceHandler mUserPresenceHandler = null;

        /// <summary>
        /// Mirrors the native layout of a GUID, then a DWORD length, then the data. Data is a
        /// single byte, so only the first byte of the payload is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }
    }
}
