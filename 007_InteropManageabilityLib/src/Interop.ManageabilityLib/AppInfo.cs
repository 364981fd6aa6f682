/*
 * Describes one application as it crosses COM: ids, names, a state and a thumbnail. The strings
 * are marshaled as BSTRs and the thumbnail as an IUnknown object.
 */
namespace ManageabilityLib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("22EC19C2-7939-4859-9301-23EE8FD198EA"), StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack=8)]
    public struct AppInfo
    {
        public AppType AppType;
        /// <summary>
        /// With Pack=8 this long starts at offset 8, after four padding bytes that follow the
        /// 4-byte AppType, so reordering fields changes the layout.
        /// </summary>
        public long appId;
        [MarshalAs(UnmanagedType.BStr)]
        public string appDisplayName;
        public long proxyId;
        public long vmId;
        public ProxyState ProxyState;
        [MarshalAs(UnmanagedType.BStr)]
        public string appIconPath;
        [MarshalAs(UnmanagedType.BStr)]
        public string appName;
        [MarshalAs(UnmanagedType.IUnknown)]
        public object thumbnailImage;
        public uint proxyStateFlags;
        [MarshalAs(UnmanagedType.BStr)]
        public string url;
    }
}
