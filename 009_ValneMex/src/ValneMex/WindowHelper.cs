/*
 * Sets Desktop Window Manager attributes on WPF windows through a P/Invoke to
 * DwmSetWindowAttribute: one method switches the title bar's dark mode to match
 * ThemeHelper.IsWindowsDarkMode, and the other requests rounded corners. Each reads the native
 * handle from WindowInteropHelper, which is zero until the window's native source exists, so calls
 * belong after that point.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ValneMex
{
    public static class WindowHelper
    {
        internal enum DWMWINDOWATTRIBUTE : uint
        {
            DWMWA_WINDOW_CORNER_PREFERENCE = 33u,
            DWMWA_USE_IMMERSIVE_DARK_MODE = 20u
        }

        internal enum DWM_WINDOW_CORNER_PREFERENCE : uint
        {
            DWMWCP_ROUND = 2u
        }

        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        internal static extern long DwmSetWindowAttribute(nint window, DWMWINDOWATTRIBUTE attribute, ref uint buffer, uint bufferSize);

        public static void SetDarkModeTitleBar(Window w)
        {
            var platformWindow = new WindowInteropHelper(w).Handle;

            DWMWINDOWATTRIBUTE attribute = DWMWINDOWATTRIBUTE.DWMWA_USE_IMMERSIVE_DARK_MODE;
            uint attributeData = ThemeHelper.IsWindowsDarkMode() ? 1u : 0u;

            // The 4 is the byte size of the uint passed by reference, which holds 1 for dark and 0
            // for light.
            DwmSetWindowAttribute(platformWindow, attribute, ref attributeData, 4);
        }

        public static void SetRoundedCorners(Window w)
        {
            var platformWindow = new WindowInteropHelper(w).Handle;

            DWMWINDOWATTRIBUTE attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            uint attributeData = (uint)DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUND;

            DwmSetWindowAttribute(platformWindow, attribute, ref attributeData, 4);
        }
    }
}
