using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ValneMex.Native;

namespace ValneMex
{
    /// <summary>
    /// Shell icons as frozen WPF bitmaps (frozen, so that any thread may build them): stock icons, the icon and
    /// application of a file type, the browsers' icons and icons from executables or "path,index" icon paths.
    /// Null where the shell has no icon.
    /// </summary>
    public static class IconHelper
    {
        // Values are the shell's SHSTOCKICONID.
        public enum IconType
        {
            ExeFile = 2,
            VISTA = 77,
            Report = 78,
            Notification = 79
        }

        // Values are pixel sizes.
        public enum IconSize
        {
            SmallIcon = 16,
            _16x16 = 16,
            Medium = 32,
            Large = 48
        }

        public enum BrowserIconType
        {
            InternetExplorer,
            Chrome,
            EdgeChromium,
            Firefox,
            SecureBrowser
        }

        public static BitmapSource LoadIconBitmapSource(IconType type, IconSize size = IconSize.Large)
        {
            var info = new NativeMethods.SHSTOCKICONINFO { cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SHSTOCKICONINFO)) };
            uint flags = NativeMethods.SHGSI_ICON | (size <= IconSize.SmallIcon ? NativeMethods.SHGSI_SMALLICON : NativeMethods.SHGSI_LARGEICON);
            if (NativeMethods.SHGetStockIconInfo((uint)type, flags, ref info) != 0)
            {
                Log.Warn("No stock icon " + type);
                return null;
            }
            return FromIcon(info.hIcon, (int)size);
        }

        public static BitmapSource GetAppIconForExtension(string extension, bool large)
        {
            var info = new NativeMethods.SHFILEINFO();
            uint flags = NativeMethods.SHGFI_ICON | NativeMethods.SHGFI_USEFILEATTRIBUTES | (large ? NativeMethods.SHGFI_LARGEICON : NativeMethods.SHGFI_SMALLICON);
            NativeMethods.SHGetFileInfo("file" + extension, NativeMethods.FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);
            return FromIcon(info.hIcon, 0);
        }

        public static string GetAppNameForExtension(string extension)
        {
            uint length = 0;
            NativeMethods.AssocQueryString(0, NativeMethods.ASSOCSTR_FRIENDLYAPPNAME, extension, null, null, ref length);
            if (length == 0)
            {
                return "";
            }
            var name = new StringBuilder((int)length);
            return NativeMethods.AssocQueryString(0, NativeMethods.ASSOCSTR_FRIENDLYAPPNAME, extension, null, name, ref length) == 0 ? name.ToString() : "";
        }

        // The browser's own icon: the DefaultIcon of its registered HTML class, or the Secure Browser's executable.
        public static BitmapSource GetBrowserIcon(BrowserIconType type, bool large)
        {
            string key;
            switch (type)
            {
                case BrowserIconType.InternetExplorer: key = InternalStrings.InternetExplorerIconPathLocation; break;
                case BrowserIconType.Chrome: key = InternalStrings.ChromeIconPathLocation; break;
                case BrowserIconType.EdgeChromium: key = InternalStrings.EdgeChromiumIconPathLocation; break;
                case BrowserIconType.Firefox:
                    key = Utils.FindSubKey(Utils.HKCR, "", InternalStrings.FirefoxIconKeyPrefix) + "\\" + InternalStrings.FirefoxIconSubKey;
                    break;
                default:
                    return GetApplicationIcon(Utils.InstallLaunchDir() + InternalStrings.BrSecureBrowserPath, large);
            }
            return GetIconFromIconPath(Utils.GetHKCRValue(key, "") as string, large);
        }

        public static BitmapSource GetApplicationIcon(string path, bool large)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var info = new NativeMethods.SHFILEINFO();
            uint flags = NativeMethods.SHGFI_ICON | (large ? NativeMethods.SHGFI_LARGEICON : NativeMethods.SHGFI_SMALLICON);
            NativeMethods.SHGetFileInfo(Environment.ExpandEnvironmentVariables(path), 0, ref info, (uint)Marshal.SizeOf(info), flags);
            return FromIcon(info.hIcon, 0);
        }

        // An icon path is "file[,index]", the file possibly quoted; a negative index is a resource id.
        public static BitmapSource GetIconFromIconPath(string iconPath, bool large)
        {
            if (string.IsNullOrEmpty(iconPath))
            {
                return null;
            }
            int index = 0;
            string file = iconPath;
            int comma = iconPath.LastIndexOf(',');
            if (comma > 0 && int.TryParse(iconPath.Substring(comma + 1).Trim(), out index))
            {
                file = iconPath.Substring(0, comma);
            }
            file = Environment.ExpandEnvironmentVariables(file.Trim().Trim('"'));
            IntPtr[] largeIcon = new IntPtr[1], smallIcon = new IntPtr[1];
            if (NativeMethods.ExtractIconEx(file, index, largeIcon, smallIcon, 1) == 0)
            {
                return null;
            }
            NativeMethods.DestroyIcon(large ? smallIcon[0] : largeIcon[0]);
            return FromIcon(large ? largeIcon[0] : smallIcon[0], 0);
        }

        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                var source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            }
            finally
            {
                NativeMethods.DeleteObject(hBitmap);
            }
        }

        // Takes ownership of the icon handle; size 0 keeps the icon's own size.
        private static BitmapSource FromIcon(IntPtr hIcon, int size)
        {
            if (hIcon == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                var options = size > 0 ? BitmapSizeOptions.FromWidthAndHeight(size, size) : BitmapSizeOptions.FromEmptyOptions();
                var source = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, options);
                source.Freeze();
                return source;
            }
            finally
            {
                NativeMethods.DestroyIcon(hIcon);
            }
        }
    }
}

namespace ValneMex.Native
{
    internal static class NativeMethods
    {
        public const uint SHGSI_ICON = 0x100, SHGSI_LARGEICON = 0x0, SHGSI_SMALLICON = 0x1;
        public const uint SHGFI_ICON = 0x100, SHGFI_LARGEICON = 0x0, SHGFI_SMALLICON = 0x1, SHGFI_USEFILEATTRIBUTES = 0x10;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        public const int ASSOCSTR_FRIENDLYAPPNAME = 4;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll")]
        public static extern int SHGetStockIconInfo(uint siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int AssocQueryString(int flags, int str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
