using System.Runtime.InteropServices;    // Interop types
using System.Windows.Interop;            // WindowInteropHelper

namespace QuaraTec
{
    public static class WindowHelper
    {
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        internal static extern long DwmSetWindowAttribute(System.IntPtr window, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE buffer, uint bufferSize);

        internal enum DWMWINDOWATTRIBUTE : uint
        {
            /// <summary>
            /// [set] Specify the kind of rounded corners the window should have
            /// </summary>
            DWMWA_WINDOW_CORNER_PREFERENCE = 33
        }

        internal enum DWM_WINDOW_CORNER_PREFERENCE : uint
        {
            /// <summary>
            /// Round the corners, if appropriate.
            /// </summary>
            DWMWCP_ROUND = 2
        }

        /// <summary>
        /// Rounded window corners in Windows 11
        /// </summary>
        internal static void SetRoundedCorners(System.Windows.Window w)
        {
            // The handle is zero until the window's source is initialized, so call this from
            // SourceInitialized or later.
            var hWnd = new WindowInteropHelper(w).Handle;
            var value = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;
            // sizeof(uint) matches the uint-backed enum passed by reference.
            DwmSetWindowAttribute(hWnd, DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE, ref value, sizeof(uint));
        }

    }

}
