/*
 * P/Invoke declarations for the native logging library, loaded by a relative path one directory
 * up. BrLogSink.Create treats a 0 return from BrApiInit as success. Init takes the app id as a
 * UTF-16 string, while BrApiLogMessage marshals its strings as ANSI.
 */
using System;
using System.Runtime.InteropServices;

namespace Utils
{
    internal class LogUtilsNative
    {
        public const UInt32 BR_API_VERSION_2_00 = 0x200;

        [DllImport("../BrApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 BrApiInit(UInt32 minimum_api_version,
            [MarshalAs(UnmanagedType.LPWStr)] String app_identifier,
            UInt32 flags);

        [DllImport("../BrApi.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 BrApiLogMessage(Int32 severity,
            [MarshalAs(UnmanagedType.LPStr)] String file,
            Int32 line,
            [MarshalAs(UnmanagedType.LPStr)] String function,
            [MarshalAs(UnmanagedType.LPStr)] String msg);
    }
}
