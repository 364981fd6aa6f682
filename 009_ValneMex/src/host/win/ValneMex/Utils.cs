/*
 * Gathers static helpers for a WPF desktop client on Windows: Win32 window-style tweaks and modal
 * hosting, a named-event handshake that lets a second launch bring an existing window forward,
 * DPI-aware bitmap frame selection, and raw and managed registry readers. Most product checks go
 * through GetHKLMValue or the Read*State readers, which turn missing or unreadable values into
 * null, empty strings or zero, and callers pick their defaults from those results. Install
 * directories and the admin and UAC answers are cached in static fields. The license cache is
 * written under a lock and refreshed when the UTC minute or the license fingerprint changes.
 * Process helpers start, call, list and close executables in the current session, and the
 * disabled-reason and license-state methods combine registry, agent-state and CppLibs values into
 * enums and strings for the UI.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ValneMex
{
    public partial class Utils
    {
        /// <summary>
        /// Passing an empty string to this call removes the current working directory from the DLL
        /// search order; SetLastError lets the caller read the Win32 error code afterwards.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true,
                                                CallingConvention = System.Runtime.InteropServices.CallingConvention.Winapi)]
        public static extern bool SetDllDirectory(
          string lpPathName);

        /// <summary>
        /// Set by UnregisterForBringToFront and read on the thread pool by BringToFrontCallback;
        /// once true, every later bring-to-front signal is ignored, though the registered wait
        /// itself stays in place.
        /// </summary>
        static bool mUnregisteredBringToFront = false;

        public static void RemoveCurrentDirFromDllSearchOrder()
        {
            // Failure only logs the Win32 error code from GetLastWin32Error; nothing is thrown, so
            // the process continues with the default search order.
            if (!SetDllDirectory(""))
            {
                int result = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                Log.Error("Unable to remove the current directory from the default DLL search order: " + result);
            }
        }

        /// <summary>
        /// Window-long indexes, style bits, SetWindowPos flags and the WM_SETICON message id used
        /// by the style helpers below; the negative indexes select the style and extended-style
        /// slots.
        /// </summary>
        const int GWL_STYLE = -16,
                GWL_EXSTYLE = -20,
                WS_MAXIMIZEBOX = 0x00010000,
                WS_SYSMENU = 0x80000,
                WS_EX_DLGMODALFRAME = 0x00000001,
                SWP_NOSIZE = 0x0001,
                SWP_NOMOVE = 0x0002,
                SWP_NOZORDER = 0x0004,
                SWP_FRAMECHANGED = 0x0020,
                WM_SETICON = 0x0080;

        /// <summary>
        /// The 32-bit user32 exports only GetWindowLong and SetWindowLong, while the pointer-sized
        /// GetWindowLongPtr and SetWindowLongPtr exports exist in 64-bit user32, so both pairs are
        /// declared and one is chosen at run time.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern IntPtr GetWindowLong32(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLongPtr")]
        private static extern IntPtr GetWindowLong64(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLong64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter,
           int x, int y, int cx, int cy, uint flags);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr windowHandle);


        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process, so the choice follows the process bitness,
        /// not the OS; a 32-bit process on 64-bit Windows uses the 32-bit export.
        /// </summary>
        private static IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex)
        {
            if (IntPtr.Size == 8)
                return GetWindowLong64(hWnd, nIndex);
            else
                return GetWindowLong32(hWnd, nIndex);
        }

        /// <summary>
        /// On 32-bit the new value is narrowed with ToInt32 and the previous int result is widened
        /// back into an IntPtr, so callers see the same return type either way; the callers in this
        /// class ignore the previous value.
        /// </summary>
        public static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            if (IntPtr.Size == 8)
                return SetWindowLong64(hWnd, nIndex, dwNewLong);
            else
                return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        public static void RemoveWindowIcon(IntPtr hwnd)
        {
            // The cast to int keeps the low 32 bits of the extended style, which hold all the
            // flags; ORing in WS_EX_DLGMODALFRAME gives the window a dialog frame with no caption
            // icon.
            int styleEx = (int)GetWindowLongPtr(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME;
            SetWindowLongPtr(hwnd, GWL_EXSTYLE, new IntPtr(styleEx));
            // Style changes reach the non-client area only after SWP_FRAMECHANGED; the zero
            // position and size are ignored because of SWP_NOMOVE and SWP_NOSIZE, and SWP_NOZORDER
            // keeps the stacking order.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
            // wParam 1 targets the large icon and 0 the small one; sending a null icon handle for
            // both leaves the window with no icon.
            SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
            SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Clearing WS_SYSMENU removes the system menu and with it the caption close button; the
        /// extended-style step then repeats what RemoveWindowIcon does, but without the WM_SETICON
        /// messages.
        /// </summary>
        public static void RemoveWindowIconAndCloseButton(IntPtr hwnd)
        {
            int style = (int)GetWindowLongPtr(hwnd, GWL_STYLE) & ~WS_SYSMENU;
            SetWindowLongPtr(hwnd, GWL_STYLE, new IntPtr(style));

            int styleEx = (int)GetWindowLongPtr(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME;
            SetWindowLongPtr(hwnd, GWL_EXSTYLE, new IntPtr(styleEx));
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        public static void RemoveWindowMaximizeButton(IntPtr hwnd)
        {
            // Clearing WS_MAXIMIZEBOX removes the maximize button; the SetWindowPos call that
            // follows makes the caption redraw without it.
            int style = (int)GetWindowLongPtr(hwnd, GWL_STYLE) & ~WS_MAXIMIZEBOX;
            SetWindowLongPtr(hwnd, GWL_STYLE, new IntPtr(style));
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        /// <summary>
        /// Hosts a WPF window modally over a native window; a zero parentHwnd skips all owner
        /// handling and just calls ShowDialog, so the window opens with no owner.
        /// </summary>
        public static void ShowModal(System.Windows.Window window, IntPtr parentHwnd)
        {
            if (parentHwnd != IntPtr.Zero)
            {
                // Disabling the native parent makes it refuse mouse and keyboard input until it is
                // enabled again after ShowDialog returns.
                EnableWindow(parentHwnd, false);

                // Setup the WPF window to be a modal of the Win32 window
                var interopHelper = new System.Windows.Interop.WindowInteropHelper(window);
                // Setting Owner through WindowInteropHelper ties the WPF window to a Win32 handle,
                // which is what lets CenterOwner place it over that native window and keeps it
                // above its owner.
                interopHelper.Owner = parentHwnd;
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }

            // ShowDialog blocks here until the window closes, so the restore step below runs only
            // after the dialog is dismissed.
            window.ShowDialog();

            if (parentHwnd != IntPtr.Zero)
            {
                // Restore app
                EnableWindow(parentHwnd, true);
                // The parent is enabled again before it is brought forward; a false return from
                // SetForegroundWindow is only logged, and the method returns normally.
                if (!SetForegroundWindow(parentHwnd))
                {
                    Log.Error("Failed to bring window " + parentHwnd.ToString() + " to the foreground");
                }
            }
        }

        public static void SetFlowDirection(System.Windows.FrameworkElement element)
        {
            // A null element is ignored; for a right-to-left UI culture the element is switched to
            // RightToLeft, while for left-to-right cultures FlowDirection is left as it is, not
            // reset.
            if (null == element)
            {
                return;
            }
            if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                element.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        public static void SetWindowFlowDirection(System.Windows.Window window)
        {
            // Passes the window on as a FrameworkElement, so the same null and culture rules
            // apply.
            SetFlowDirection(window);
        }

        /// <summary>
        /// Brings the window to the front and activates it
        /// </summary>
        public static void BringToFront(System.Windows.Window w)
        {
            // Must run on the window's UI thread; BringToFrontCallback marshals here through the
            // Dispatcher. InvalidOperationException, which WPF raises for instance when Show is
            // called on a closed window, is logged rather than propagated.
            try
            {
                // show the window if not visible, and open it up if minimized
                if (!w.IsVisible) 
                    w.Show();
                if (w.WindowState == System.Windows.WindowState.Minimized)
                    w.WindowState = System.Windows.WindowState.Normal;

                // move to the front
                w.Activate();

                // now sneakily toggle TopMost to force a brought to front effect
                if (!w.Topmost)
                {
                    // Setting and clearing Topmost in one step makes the window jump above others
                    // once and then return to normal z-order; a window that is already Topmost is
                    // left alone so its setting is kept.
                    w.Topmost = true;
                    w.Topmost = false;
                }

                w.Focus();
            }
            catch (System.InvalidOperationException ex)
            {
                Log.Error("Failed to bring to front: " + ex);
            }
        }

        /// <remarks>
        /// This method is public as it must be invoked by a background thread, rather
        /// than just running on the UI thread.
        /// </remarks>
        public static void BringToFrontCallback(object win, bool timedOut)
        {
            // Matches the WaitOrTimerCallback signature used by RegisterWaitForSingleObject;
            // timedOut is never true here because the wait uses an infinite timeout. The flag is
            // checked on each signal because the wait is never removed.
            if (mUnregisteredBringToFront)
                return;

            // The state object is the window passed at registration; anything else is ignored
            // rather than cast.
            if (!(win is System.Windows.Window))
                return;

            System.Windows.Window w = (System.Windows.Window)win;
            // The callback runs on a thread-pool thread and WPF windows may only be touched from
            // their own thread, so Invoke runs BringToFront on the window's dispatcher and blocks
            // this pool thread until it finishes.
            w.Dispatcher.Invoke( () => BringToFront(w) );
        }

        private static String BringToFrontEventName()
        {
            // Builds a session-local name from the running executable's file name, e.g. an
            // executable named Tool.exe gives Local\Tool.event, so every instance of the same
            // executable in one session uses the same event.
            return "Local\\" + System.IO.Path.ChangeExtension(System.IO.Path.GetFileName(System.Windows.Forms.Application.ExecutablePath), "event");
        }

        /// <summary>
        /// Listener side of the handshake with SendBringToFront. The named auto-reset event is
        /// created or opened, and a thread-pool wait with timeout -1 and executeOnlyOnce false
        /// calls BringToFrontCallback each time the event is set. If the first attempt throws, the
        /// second block opens the existing event instead.
        /// </summary>
        public static void RegisterForBringToFront(System.Windows.Window w)
        {
            try
            {
                // With AutoReset, each Set releases the registered wait once and resets the event,
                // so one SendBringToFront call yields one callback.
                using (System.Threading.EventWaitHandle handle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, BringToFrontEventName()))
                {
                    System.Threading.ThreadPool.RegisterWaitForSingleObject(handle, BringToFrontCallback, w, -1, false);
                }
                // Returning here means the OpenExisting fallback runs only when the first attempt
                // threw.
                return;
            }
            catch (Exception e) { Log.Error("RegisterWaitForSingleObject: " + e); }

            try
            {
                // Synchronize allows waiting on the handle and Modify allows Set, the two
                // operations the handshake performs on this event.
                var rights = System.Security.AccessControl.EventWaitHandleRights.Synchronize | System.Security.AccessControl.EventWaitHandleRights.Modify;
                using (System.Threading.EventWaitHandle handle = System.Threading.EventWaitHandle.OpenExisting(BringToFrontEventName(), rights))
                {
                    System.Threading.ThreadPool.RegisterWaitForSingleObject(handle, BringToFrontCallback, w, -1, false);
                }
            }
            catch (Exception e) { Log.Error("OpenExisting: " + e); }
        }

        public static void UnregisterForBringToFront()
        {
            // Does not cancel the registered wait; it only sets the flag that makes
            // BringToFrontCallback return early from now on.
            mUnregisteredBringToFront = true;
        }

        /// <summary>
        /// Sender side: if a listener already created the event, this constructor opens that event
        /// and the given reset mode and initial state are ignored, so Set wakes the listener. If no
        /// instance is listening, a new event is created, set and closed at the end of the using
        /// block, so the signal has no effect.
        /// </summary>
        public static void SendBringToFront()
        {
            try
            {
                using (System.Threading.EventWaitHandle handle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, BringToFrontEventName()))
                {
                    handle.Set();
                }
            }
            catch (Exception e) { Log.Error("Set: " + e); }
        }

        /// <summary>
        /// Swaps a multi-frame bitmap source, such as an icon holding several sizes, for the frame
        /// whose pixel size best matches the image's size on the device. Sources that are not
        /// decoded BitmapFrames leave the image unchanged.
        /// </summary>
        public static void FixImageResolution(System.Windows.Controls.Image image, System.Windows.Window window)
        {
            var bitmapFrame = image.Source as System.Windows.Media.Imaging.BitmapFrame;
            if (bitmapFrame == null) return;

            var bitmapDecoder = bitmapFrame.Decoder;
            if (bitmapDecoder == null) return;

            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(window);
            // FromVisual returns null when the window is not connected to a presentation source,
            // in which case the image is left as it is.
            if (source == null || source.CompositionTarget == null) return;

            // TransformToDevice converts device-independent units to physical pixels; M11 and M22
            // are the horizontal and vertical scale, for instance 1.5 at 144 DPI.
            System.Windows.Media.Matrix m = source.CompositionTarget.TransformToDevice;
            // An explicit Width takes priority over Height, and when both are NaN (auto-sized)
            // nothing changes. Example: Width 32 at scale 1.5 gives a target of 48 pixels.
            if (!Double.IsNaN(image.Width))
            {
                // checked turns a product too large for Int32 into an OverflowException instead of
                // a wrapped value; the cast truncates, so 32 × 1.25 gives 40 and 33 × 1.25 = 41.25
                // gives 41.
                var width = checked((Int32)(image.Width * m.M11));
                var frame = GetBestWidthBitmapFrame(bitmapDecoder.Frames, width);
                // When the decoder holds no frames, GetBestWidthBitmapFrame returns null and
                // Source is set to null.
                image.Source = frame;
            }
            else if (!Double.IsNaN(image.Height))
            {
                var height = checked((Int32)(image.Height * m.M22));
                var frame = GetBestHeightBitmapFrame(bitmapDecoder.Frames, height);
                image.Source = frame;
            }
        }

        public static void FixImageResolution(System.Windows.Controls.Image image)
        {
            // The application's main window supplies the DPI scale for this overload.
            FixImageResolution(image, System.Windows.Application.Current.MainWindow);
        }

        /// <summary>
        /// Picks a frame by PixelWidth: an exact match returns at once; otherwise the smallest
        /// frame at least as wide as the target wins, and only if none is that wide does the widest
        /// smaller frame win. Example with widths 16, 32, 64 and target 48: 16 starts as best, 32
        /// replaces it as a wider frame below target, then 64 replaces 32 as the first frame at or
        /// above 48, so 64 is returned; with target 100 the result is also 64, as the widest below.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapFrame GetBestWidthBitmapFrame(
                                                        System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Media.Imaging.BitmapFrame> frames,
                                                        Int32 targetWidth)
        {
            if (frames.Count == 0)
            {
                return null;
            }

            var bestMatch = frames[0];
            foreach (var frame in frames)
            {
                if (frame.PixelWidth == targetWidth)
                {
                    return frame;
                }
                // A frame at or above target replaces a best below target, or a larger best also
                // at or above target; a frame below target replaces a narrower best, which can
                // only happen while the best is below target too, since any best at or above
                // target is wider.
                if (((frame.PixelWidth >= targetWidth) && (bestMatch.PixelWidth < targetWidth)) ||
                    ((frame.PixelWidth >= targetWidth) && (frame.PixelWidth < bestMatch.PixelWidth)) ||
                    ((frame.PixelWidth < targetWidth) && (frame.PixelWidth > bestMatch.PixelWidth)))
                {
                    bestMatch = frame;
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Same selection rule as GetBestWidthBitmapFrame, applied to PixelHeight.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapFrame GetBestHeightBitmapFrame(
                                                        System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Media.Imaging.BitmapFrame> frames,
                                                        Int32 targetHeight)
        {
            if (frames.Count == 0)
            {
                return null;
            }

            var bestMatch = frames[0];
            foreach (var frame in frames)
            {
                if (frame.PixelHeight == targetHeight)
                {
                    return frame;
                }
                if (((frame.PixelHeight >= targetHeight) && (bestMatch.PixelHeight < targetHeight)) ||
                    ((frame.PixelHeight >= targetHeight) && (frame.PixelHeight < bestMatch.PixelHeight)) ||
                    ((frame.PixelHeight < targetHeight) && (frame.PixelHeight > bestMatch.PixelHeight)))
                {
                    bestMatch = frame;
                }
            }
            return bestMatch;
        }

        // Install directory
        public static String mInstallDir = null;
        /// <summary>
        /// Read from HKLM once and cached in mInstallDir; a missing value leaves the field null, so
        /// the registry is read again on each call until the value is present.
        /// </summary>
        public static String InstallDir()
        {
            if (mInstallDir == null)
            {
                mInstallDir = (string)GetHKLMValue("Software\\Bralara\\vSentry\\" + BralaraParams.APP_VERSION + "\\State", "InstallDir");
            }
            return mInstallDir;
        }
        public static String mInstallLaunchDir = null;
        /// <summary>
        /// Same lazy caching as InstallDir, reading UnversionedInstallDir from the same State key;
        /// GetNativeBrowserProcessList and OpenEula use the result as a path prefix.
        /// </summary>
        public static String InstallLaunchDir()
        {
            if (mInstallLaunchDir == null)
            {
                mInstallLaunchDir = (string)GetHKLMValue("Software\\Bralara\\vSentry\\" + BralaraParams.APP_VERSION + "\\State", "UnversionedInstallDir");
            }
            return mInstallLaunchDir;
        }
        public static bool IsInstallInProgress()
        {
            // Only presence matters: a String, DWord or QWord value named Installing counts, even
            // one holding 0, while a missing, empty or other-typed value reads as null and means
            // no install in progress.
            return (GetHKLMValue("Software\\Bralara", "Installing") != null);
        }
        public static bool IsProductRebootPending()
        {
            try
            {
                // Checks key existence only; RegKeyExists treats every open result except
                // file-not-found as present, so an access-denied open also reports a pending
                // reboot. The catch falls back to false.
                return RegKeyExistsHKLM("Software\\Bralara\\vSentry\\" + BralaraParams.APP_VERSION + "\\vSentryRebootPending");
            }
            catch (System.Exception e)
            {
                Log.Error("Failed to get reboot key: " + e);
            }
            return false;
        }

        /// <summary>
        /// Makes IsThisVersionCurrent log a missing CurrentVersion only on the first such call in
        /// the process.
        /// </summary>
        private static bool sCurrentVersionMissingWarningLogged = false;
        // Check whether this version is disabled/dormant
        public static bool IsThisVersionDormant()
        {
            // No way to avoid hardwiring this, but just for understanding
            // the entire registry project path is:
            // HKLM\System\CurrentControlSet\services\BrService[\State or \CurrentVersion or \RunningVersion]
            Log.Info("Called for version " + BralaraParams.APP_VERSION);
            object cur_ver = GetHKLMValue("System\\CurrentControlSet\\services\\BrService\\CurrentVersion", "Version");
            object run_ver = GetHKLMValue("System\\CurrentControlSet\\services\\BrService\\RunningVersion", "Version");
            // First check RunningVersion, as it is the most specific
            if (run_ver != null)
            {
                Log.Info("- Found RunningVersion " + (string)run_ver);
                // RunningVersion wins whenever it is readable: with APP_VERSION A, RunningVersion
                // B and CurrentVersion A the result is true. The comparison is an exact,
                // case-sensitive string match.
                return BralaraParams.APP_VERSION != (string)run_ver;
            }
            if (cur_ver != null)
            {
                Log.Info("- Found CurrentVersion " + (string)cur_ver);
                return BralaraParams.APP_VERSION != (string)cur_ver;
            }

            // neither exist, this is unexpected!
            Log.Error("- Unexpected: Could not read System\\CurrentControlSet\\services\\BrService\\CurrentVersion");
            // With neither value readable the version is treated as active, so callers keep
            // running; the case is logged as an error.
            return false;
        }

        public static bool IsThisVersionCurrent()
        {
            // Only CurrentVersion is consulted here, so this can report current while
            // IsThisVersionDormant reports dormant when a different RunningVersion is set.
            object cur_ver = GetHKLMValue("System\\CurrentControlSet\\services\\BrService\\CurrentVersion", "Version");
            // One use case is when your app shoud be disabled unless it is the current version - except when CPP is missing.
            // Otherwise UI language, popups etc. become unavailable/inconsistent.  
            if (cur_ver != null)
            {
                return BralaraParams.APP_VERSION == (string)cur_ver;
            }
            else
            {
                if (!sCurrentVersionMissingWarningLogged)
                {
                    Log.Error("Unexpected: Could not read System\\CurrentControlSet\\services\\BrService\\CurrentVersion");
                    sCurrentVersionMissingWarningLogged = true;
                }
                // A missing CurrentVersion counts as current, so the UI stays enabled; the flag
                // stops the error from being logged on every call.
                return true;
            }
        }

        /// <summary>
        /// Startup gate: a missing install directory shows a warning box and exits, and a dormant
        /// version exits with only a log entry, both with code 0. Environment.Exit ends the
        /// process, so this returns to the caller only when both checks pass.
        /// </summary>
        public static void CheckInstallAndVersion()
        {
            if (InstallDir() == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.InstallationNotFoundMsg,
                        "IXVEVO Wolf Security", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                Log.Error("Product install location not found - terminating");
                System.Environment.Exit(0);
            }
            if (IsThisVersionDormant())
            {
                Log.Warn("Version " + BralaraParams.APP_VERSION + " is dormant - terminating");
                System.Environment.Exit(0);
            }
        }

        public static void CheckInstallAndVersionAndEnabled(bool warnIfHardDisabled=true)
        {
            // The install and version gate runs first, so the hard-disabled flag is only checked
            // for an installed, non-dormant version; passing false suppresses the message box but
            // still exits.
            CheckInstallAndVersion();

            if (CppLibs.GetPropertyBoolean("vSentry.HardDisabled"))
            {
                if (warnIfHardDisabled)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.HardDisabledMessage,
                        "IXVEVO Wolf Security", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }
                Log.Warn("Product is hard disabled - terminating");
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// The same three checks in the same order as the two gate methods, but returning false
        /// instead of showing messages or exiting, so it can be queried at run time.
        /// </summary>
        public static bool IsProductVersionInstalledAndAllowed()
        {
            if (Utils.InstallDir() == null)
            {
                Log.Error("Product install location not found");
                return false;
            }
            if (Utils.IsThisVersionDormant())
            {
                Log.Warn("Version " + BralaraParams.APP_VERSION + " is dormant");
                return false;
            }
            if (CppLibs.GetPropertyBoolean("vSentry.HardDisabled"))
            {
                Log.Warn("Product is hard disabled");
                return false;
            }
            return true;
        }

        private static bool HasAppPackInstance(String appPackRegName)
        {
            // True only when the pack key can be opened and has at least one subkey; an empty or
            // missing key gives false.
            var appPackNames = EnumHKLMSubKeys("Software\\Bralara\\ApplicationSupport\\" + appPackRegName);
            return ((appPackNames != null) && (appPackNames.Count > 0));
        }

        private static String GetAppPackPrettyName(String appPackRegName)
        {
            // A PrettyName value in the pack's key takes priority; otherwise the fixed table
            // supplies a display name, and an unknown pack name is returned unchanged.
            var prettyName = (string)GetHKLMValue("Software\\Bralara\\ApplicationSupport\\" + appPackRegName, "PrettyName");
            if (prettyName != null)
                return prettyName;

            switch (appPackRegName)
            {
                case "adobeacrobat":
                    return "Adobe Acrobat";
                case "adobereader":
                    return "Adobe Reader";
                case "chrome":
                    return "Chrome";
                case "credential_protection":
                    return "Credential Protection AI Support";
                case "firefox":
                    return "Firefox";
                case "ie":
                    return "Internet Explorer";
                case "office":
                    return "Microsoft Office";
                case "other_apps":
                    return "Other";
                case "windows":
                    return "Windows";
                case "wmp":
                    return "Windows Media Player";
                default:
                    return appPackRegName;
            }
        }

        /// <summary>
        /// The last three members reuse the values of earlier members, so an alias cannot be told
        /// apart from its original and GetAppPackSummary filters them identically.
        /// </summary>
        public enum AppPackSummaryType
        {
            All,
            SureClickOnly,
            SureSenseOnly,
            SureAccessOnly,
            CredentialProtectionOnly,
            ConsoleAbout = SureSenseOnly,
            ProtectedApp = SureAccessOnly,
            LineBreakHtml = CredentialProtectionOnly,
        }

        /// <summary>
        /// Builds one line listing each matching pack with its subkey names, e.g. a pack key x with
        /// subkeys a and b and no display name gives x: a, b, and several packs are joined with a
        /// comma. Returns an empty string when the root key cannot be opened or any exception
        /// occurs.
        /// </summary>
        public static String GetAppPackSummary(AppPackSummaryType type)
        {
            try
            {
                var appPackNames = EnumHKLMSubKeys("Software\\Bralara\\ApplicationSupport");
                if (appPackNames == null)
                {
                    return "";
                }

                var summaryParts = new System.Collections.Generic.List<String>();
                foreach (var appPackName in appPackNames)
                {
                    var subAppNames = EnumHKLMSubKeys("Software\\Bralara\\ApplicationSupport\\" + appPackName);
                    // A pack whose key cannot be enumerated is skipped here; one with no subkeys
                    // gives an empty appInfo below and is skipped there.
                    if (subAppNames != null)
                    {
                        var isSureSense = (appPackName == "sure_sense");
                        var isPVM = (appPackName == "pvm");
                        var isCredential = (appPackName == "credential_protection");
                        var matches = false;
                        // The first filter keeps every pack except the three specially named ones,
                        // the next three keep one pack each, and All falls to the default and
                        // keeps every pack.
                        switch (type)
                        {
                            case AppPackSummaryType.SureClickOnly:
                                matches = !isSureSense && !isPVM && !isCredential;
                                break;
                            case AppPackSummaryType.SureSenseOnly:
                                matches = isSureSense;
                                break;
                            case AppPackSummaryType.SureAccessOnly:
                                matches = isPVM;
                                break;
                            case AppPackSummaryType.CredentialProtectionOnly:
                                matches = isCredential;
                                break;
                            default:
                                matches = true;
                                break;
                        }
                        if (!matches)
                        {
                            continue;
                        }

                        // string.Join over an empty array gives an empty string, which is how
                        // packs without subkeys are dropped.
                        var appInfo = string.Join(", ", subAppNames.ToArray());
                        if (appInfo != "")
                        {
                            summaryParts.Add(string.Format("{0}: {1}", GetAppPackPrettyName(appPackName), appInfo));
                        }
                    }
                }
                return string.Join(", ", summaryParts.ToArray());
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected exception fetching app pack info: " + ex);
            }
            return "";
        }

        public static String SuiteName()
        {
            // Enterprise is checked before Pro, so a build reporting both gets the enterprise
            // name; neither gives the base name.
            if (CppLibs.IsEnterpriseProduct())
            {
                return "IXVEVO Wolf Enterprise Security";
            }
            if (CppLibs.IsProProduct())
            {
                return "IXVEVO Wolf Pro Security";
            }
            return "IXVEVO Wolf Security";
        }

        // License info-related
        private static object mLastLicenseLock = new object();
        /// <summary>
        /// Last fingerprint and minute seen, plus the cached result; the -1 minute makes the first
        /// call miss the cache. All three are written only under mLastLicenseLock.
        /// </summary>
        private static string mLastLicenseFingerprint = "";
        private static long mLastLicenseCheckMinute = -1;
        private static BrLicenseInfo mLastLicenseInfo = null;
        /// <summary>
        /// Refreshes the cached license when the fingerprint differs or the whole-minute UTC
        /// counter has moved on. The counter changes at each minute boundary, so two calls a second
        /// apart refresh if they straddle a boundary, while calls almost 60 seconds apart can share
        /// one result.
        /// </summary>
        private static void UpdateLastLicenseInfo()
        {
            // Invalidate last known license details after 60 seconds OR if the license fingerprint changes
            var licenseFingerprint = CppLibs.GetLicenseFingerprint();
            // Integer division by TicksPerMinute drops the seconds, giving a counter that rises by
            // one each minute.
            var currentTimestampMinutes = System.DateTime.UtcNow.Ticks / System.TimeSpan.TicksPerMinute;
            lock(mLastLicenseLock) {

                if( mLastLicenseFingerprint != licenseFingerprint || mLastLicenseCheckMinute != currentTimestampMinutes ) {
                    // The fetch runs inside the lock, so concurrent callers wait for it instead of
                    // fetching again; a null result is cached like any other.
                    mLastLicenseInfo = CppLibs.GetLicenseInformation();
                    mLastLicenseFingerprint = licenseFingerprint;
                    mLastLicenseCheckMinute = currentTimestampMinutes;
                }
            }
        }

        public static bool IsLicenseValid()
        {
            UpdateLastLicenseInfo();
            // A null license counts as invalid; otherwise BaseFeaturesLicensed decides.
            if (mLastLicenseInfo == null)
                return false;
            return mLastLicenseInfo.BaseFeaturesLicensed;
        }

        public static void GetLicenseDays(out bool perpetual, out int daysUntilExpiry, out int gracePeriodDays)
        {
            UpdateLastLicenseInfo();
            // With no license information the outputs are false, 0 and 0 rather than left unset.
            perpetual = (mLastLicenseInfo != null) ? mLastLicenseInfo.Perpetual : false;
            daysUntilExpiry = (mLastLicenseInfo != null) ? mLastLicenseInfo.DaysUntilExpiry : 0;
            gracePeriodDays = (mLastLicenseInfo != null) ? mLastLicenseInfo.GraceDurationDays : 0;
        }

        private static System.Collections.Generic.List<int> ParseIntList(object value)
        {
            // Accepts only a List<object>; any other shape, including null, yields an empty list.
            // Items that are not boxed long are skipped, and longs at or above Int32.MaxValue are
            // dropped.
            var listObj = value as System.Collections.Generic.List<object>;
            if (listObj == null)
                return new System.Collections.Generic.List<int>();

            var out_list = new System.Collections.Generic.List<int>();
            foreach (var item in listObj)
            {
                if (item is long)
                {
                    var asLong = (long)item;
                    if (asLong < Int32.MaxValue)
                        out_list.Add(Convert.ToInt32(asLong));
                }
            }
            return out_list;
        }

        /// <summary>
        /// Turns JSON text into distinct thresholds between 0 and 365, largest first. Example: a
        /// parsed array holding 30, 7, 400, -1 and 7 as long values loses 400 and -1, sorts to 30,
        /// 7, 7 and reduces to 30, 7. Null, empty or unparsable input gives an empty list.
        /// </summary>
        public static System.Collections.Generic.List<int> GetLicenseThresholdDays(String thresholdsStr)
        {
            try
            {
                if (String.IsNullOrEmpty(thresholdsStr))
                    return new System.Collections.Generic.List<int>();

                var JsonParser = new JsonParser(thresholdsStr);
                var dayThresholds = ParseIntList(JsonParser.Parse());
                // Out-of-range values are removed before sorting, and Distinct then removes
                // repeats from the sorted list.
                dayThresholds.RemoveAll((int a) => (a < 0 || a > 365));
                dayThresholds.Sort((a, b) => b.CompareTo(a));
                return System.Linq.Enumerable.Distinct(dayThresholds).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Exception parsing license threshold days: " + ex.Message);
            }
            return new System.Collections.Generic.List<int>();
        }


        /// <summary>
        /// Expiring means non-perpetual, still licensed and within the largest reminder threshold.
        /// Example: thresholds 30 and 7 with 12 days left give true because 12 ≤ 30; with no
        /// thresholds configured the answer is false.
        /// </summary>
        public static bool IsLicenseExpiring()
        {
            UpdateLastLicenseInfo();
            if (mLastLicenseInfo == null)
                return false;
            if (mLastLicenseInfo.Perpetual)
                return false; // Perpetual never expires
            if (!mLastLicenseInfo.BaseFeaturesLicensed)
                return false; // a fully expired license is not "expiring"

            var validDaysToCheckAgainst = GetLicenseThresholdDays(ReadAgentStateString("IdM.LicenseReminderThresholds"));
            if (validDaysToCheckAgainst.Count == 0)
                return false;
            // FirstOrDefault takes the largest threshold because the list is sorted descending, so
            // only the widest window matters here.
            return mLastLicenseInfo.DaysUntilExpiry <= validDaysToCheckAgainst.FirstOrDefault();
        }

        public static bool IsLicenseGracePeriod()
        {
            UpdateLastLicenseInfo();
            if (mLastLicenseInfo == null)
                return false;
            if (mLastLicenseInfo.Perpetual)
                return false; // Perpetual never expires
            if (!mLastLicenseInfo.BaseFeaturesLicensed)
                return false; // a fully expired license is not "expiring"

            // True only inside the grace window after expiry: with GraceDurationDays 14,
            // DaysUntilExpiry -3 gives true, -15 gives false, and 0 or any positive value gives
            // false because expiry has not passed.
            return mLastLicenseInfo.DaysUntilExpiry < 0 && mLastLicenseInfo.DaysUntilExpiry >= (0 - mLastLicenseInfo.GraceDurationDays);
        }

        public static bool AllowLicenseReminders()
        {
            // The agent-state value is parsed from a string; a missing or non-numeric value reads
            // as 0 and disables reminders.
            return Utils.ReadAgentStateInteger("IdM.LicenseNag") != 0;
        }

        public static bool AllowPreExpiryLicenseRemindersForCustomTenants()
        {
            return Utils.ReadAgentStateInteger("IdM.LicensePreExpiryNag") != 0;
        }

        /// <summary>
        /// Immutable snapshot of license facts and derived reminder flags built by
        /// GetLicenseUIState; every property is get-only and set once in the constructor.
        /// </summary>
        public class LicenseUIState
        {
            public bool NoTenant { get; }
            public bool Perpetual { get; }
            public bool CanShowRenew { get; }
            public bool LicenseValid { get; }
            public int DaysUntilExpiry { get; }
            public int GracePeriodDays { get; }
            public bool IsDefaultWpseTenant { get; }
            public bool ShowLicenseExpiredReminders { get; }
            public bool ShowLicenseExpiringReminders { get; }

            public LicenseUIState(bool licenseValid, bool perpetual, int daysUntilExpiry, int gracePeriodDays, bool canShowRenew, bool showLicenseExpiredReminders, bool showLicenseExpiringReminders, bool isDefaultWpseTenant, bool noTenant)
            {
                this.NoTenant = noTenant;
                this.Perpetual = perpetual;
                this.CanShowRenew = canShowRenew;
                this.LicenseValid = licenseValid;
                this.DaysUntilExpiry = daysUntilExpiry;
                this.GracePeriodDays = gracePeriodDays;
                this.IsDefaultWpseTenant = isDefaultWpseTenant;
                this.ShowLicenseExpiredReminders = showLicenseExpiredReminders;
                this.ShowLicenseExpiringReminders = showLicenseExpiringReminders;
            }
        };

        /// <summary>
        /// Gathers license facts, tenant state and configuration flags, then derives which
        /// reminders and whether a renew option may be shown. IsLicenseValid and GetLicenseDays
        /// each go through UpdateLastLicenseInfo, so the cache may refresh between the two reads.
        /// </summary>
        public static LicenseUIState GetLicenseUIState()
        {
            var licenseValid = Utils.IsLicenseValid();
            var perpetual = false;
            var daysUntilExpiry = 0;
            var gracePeriodDays = 0;
            Utils.GetLicenseDays(out perpetual, out daysUntilExpiry, out gracePeriodDays);

            // license is only nag-worthy on default WPSE tenant
            var isDefaultWpseTenant = (Utils.ReadAgentStateInteger("IdM.IsDefaultWPSETenant") != 0);
            // An ActivationStatus of exactly 24 is the only value this code treats as no tenant.
            var noTenant = (Utils.ReadAgentStateInteger("IdM.ActivationStatus") == 24) ? true : false;
            var allowLicenseNagAnyTenant = Utils.AllowLicenseReminders();
            var allowPreExpiryLicenseForCustomTenants = Utils.AllowPreExpiryLicenseRemindersForCustomTenants();
            Log.Verbose(String.Format("LicenseValid={0}, Perpetual={1}, DaysUntilExpiry={2}, GracePeriodDays={3}, DefaultWpseTenant={4}, NoTenant={5}, Nag={6}, PreExpiryNag={7}",
                licenseValid, perpetual, daysUntilExpiry, gracePeriodDays, isDefaultWpseTenant, noTenant, allowLicenseNagAnyTenant, allowPreExpiryLicenseForCustomTenants));

            var customTenantLicenseUiEnabled = CppLibs.GetPropertyBoolean("UserInteraction.ShowPreExpiryLicenseUI");
            var showRenewButton = CppLibs.GetPropertyBoolean("UserInteraction.ShowLicenseRenewButton");
            var isRetailDemoMode = CppLibs.IsRetailDemoMode();

            // Pre-expiry UI for custom tenants needs both the agent-state permission and the
            // configuration property.
            var canShowPreExpiryLicenseUI = allowPreExpiryLicenseForCustomTenants && customTenantLicenseUiEnabled;

            // Expired reminders need a non-perpetual license, the general reminder permission and
            // no retail demo mode; expiring reminders add the tenant condition. Example: a
            // non-perpetual license on a custom tenant with the general permission but without the
            // pre-expiry permission gets expired reminders only.
            var showLicenseExpiredReminders = (!perpetual && allowLicenseNagAnyTenant && !isRetailDemoMode);
            var showLicenseExpiringReminders = (!perpetual && allowLicenseNagAnyTenant && (isDefaultWpseTenant || canShowPreExpiryLicenseUI) && !isRetailDemoMode);
            // Renew may be shown for the default tenant, with no tenant, or when configuration
            // asks for the button, whatever the license state.
            var canShowRenew = (isDefaultWpseTenant || noTenant || showRenewButton);

            LicenseUIState state = new LicenseUIState(licenseValid, perpetual, daysUntilExpiry, gracePeriodDays, canShowRenew, showLicenseExpiredReminders, showLicenseExpiringReminders, isDefaultWpseTenant, noTenant);
            return state;
        }

        // Current thread elevation
        public static bool mKnowIfIsAdmin = false;
        /// <summary>
        /// Cached after the first IsAdmin call; mKnowIfIsAdmin records that the check has run, so a
        /// false result is cached too.
        /// </summary>
        public static bool mIsAdmin = false;
        public static bool IsAdmin()
        {
            if (!mKnowIfIsAdmin)
            {
                // Checks the current process token for the built-in Administrators role.
                var currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                var princ = new System.Security.Principal.WindowsPrincipal(currentIdentity);
                mIsAdmin = princ.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                mKnowIfIsAdmin = true;
            }
            return mIsAdmin;
        }
        /// <summary>
        /// Cache pair for IsUacEnabled, using the same know-then-value pattern as the admin check.
        /// </summary>
        public static bool mKnowIfUacEnabled = false;
        public static bool mIsUacEnabled;

        public static bool IsUacEnabled()
        {
            if (!mKnowIfUacEnabled)
            {
                var enableLUA = GetHKLMValue("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", "EnableLUA");
                // UAC counts as enabled unless EnableLUA is present and reads as 0; a missing
                // value, or one of a type GetRegistryValue returns as null, counts as enabled.
                mIsUacEnabled = (enableLUA == null ||
                                 enableLUA.ToString() != "0");
                mKnowIfUacEnabled = true;
            }
            return mIsUacEnabled;
        }

        public static bool IsSafeMode()
        {
            var bootMode = System.Windows.Forms.SystemInformation.BootMode;
            // True for both safe-mode variants, with or without networking; a normal boot gives
            // false.
            return ((bootMode == System.Windows.Forms.BootMode.FailSafe) || (bootMode == System.Windows.Forms.BootMode.FailSafeWithNetwork));
        }

        // Generic registry access
        public static UIntPtr HKCR { get { return (UIntPtr)0x80000000; } }
        /// <summary>
        /// Predefined root key handle values for the classes, current-user and local-machine hives,
        /// passed to RegOpenKeyEx as hKey.
        /// </summary>
        public static UIntPtr HKCU { get { return (UIntPtr)0x80000001; } }
        public static UIntPtr HKLM { get { return (UIntPtr)0x80000002; } }        

        /// <summary>
        /// Access rights for reading values and listing subkeys.
        /// </summary>
        public const Int32 KEY_QUERY_VALUE = 0x0001;
        public const Int32 KEY_ENUMERATE_SUB_KEYS = 0x0008;

        /// <summary>
        /// Requests the 64-bit registry view, so a 32-bit process reads the same keys as a 64-bit
        /// one instead of the redirected view.
        /// </summary>
        public const Int32 KEY_WOW64_64KEY = 0x0100;

        [System.Runtime.InteropServices.DllImport("advapi32.dll")]
        private static extern UInt32 RegOpenKeyEx(UIntPtr hKey, string lpSubKey, UInt32 ulOptions, Int32 samDesired, out IntPtr phkResult);

        [System.Runtime.InteropServices.DllImport("advapi32.dll")]
        private static extern UInt32 RegCloseKey(IntPtr hKey);

        /// <summary>
        /// The Unicode charset means string data comes back as UTF-16, which GetRegistryValue reads
        /// with PtrToStringUni.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern UInt32 RegQueryValueEx(IntPtr hKey, string lpValueName, Int32 lpReserved, ref RegistryValueKind lpType, IntPtr lpData, ref Int32 lpcbData);

        /// <summary>
        /// RegEnumKeyEx writes the name into the StringBuilder and its length back through
        /// lpcbName, which is why that argument is reset before each call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("advapi32.dll")]
        private static extern Int32 RegEnumKeyEx(IntPtr hkey, UInt32 index, System.Text.StringBuilder lpName, ref UInt32 lpcbName, IntPtr reserved, IntPtr lpClass, IntPtr lpcbClass, out Int64 lpftLastWriteTime);


        public static System.Collections.Generic.List<String> EnumHKLMSubKeys(String key)
        {
            // Returns null when the key cannot be opened and an empty list when it has no subkeys.
            return EnumSubKeys(HKLM, key);
        }

        public static System.Collections.Generic.List<String> EnumHKCUSubKeys(String key)
        {
            return EnumSubKeys(HKCU, key);
        }

        /// <summary>
        /// Enumerates by index until RegEnumKeyEx returns nonzero, which includes the normal
        /// end-of-list result, and returns the names found up to then. Any exception leads to null,
        /// and the key handle is closed in finally on every path.
        /// </summary>
        public static System.Collections.Generic.List<String> EnumSubKeys(UIntPtr hive, String key)
        {
            IntPtr hkey = IntPtr.Zero;
            try
            {
                // Opened without KEY_WOW64_64KEY, so the process's default registry view is used.
                if (RegOpenKeyEx(hive, key, 0, KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS, out hkey) != (int)RegResult.ERROR_SUCCESS)
                    return null;

                System.Text.StringBuilder name = new System.Text.StringBuilder(1024);
                var subKeyNames = new System.Collections.Generic.List<String>();
                for (UInt32 index = 0; ; ++index)
                {
                    Int64 ftLastWriteTime;
                    // lpcbName is in and out, so capacity is reset to the full buffer each time; a
                    // subkey name that does not fit the 1024-character buffer makes the call fail
                    // and ends the enumeration.
                    uint capacity = checked((UInt32)name.Capacity);
                    if (RegEnumKeyEx(hkey, index, name, ref capacity, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out ftLastWriteTime) != 0)
                        return subKeyNames;
                    subKeyNames.Add(name.ToString());
                    // Resets the builder before the next name is written into it.
                    name.Length = 0;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (hkey != IntPtr.Zero)
                {
                    RegCloseKey(hkey);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first subkey whose name starts with prefix, an empty string when none does
        /// or an exception occurs, and null only when the key cannot be opened. An empty prefix
        /// matches the first subkey.
        /// </summary>
        public static string FindSubKey(UIntPtr hive, string key, string prefix)
        {
            IntPtr hkey = IntPtr.Zero;
            try
            {
                if (RegOpenKeyEx(hive, key, 0, KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS, out hkey) != (int)RegResult.ERROR_SUCCESS)
                    return null;

                System.Text.StringBuilder name = new System.Text.StringBuilder(1024);
                for (UInt32 index = 0; ; ++index)
                {
                    Int64 ftLastWriteTime;
                    uint capacity = checked((UInt32)name.Capacity);
                    if (RegEnumKeyEx(hkey, index, name, ref capacity, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out ftLastWriteTime) != 0)
                        return "";
                    var subKeyName = name.ToString();
                    // InvariantCulture makes the match culture-independent but still
                    // case-sensitive.
                    if (subKeyName.StartsWith(prefix, StringComparison.InvariantCulture))
                    {
                        return subKeyName;
                    }
                    name.Length = 0;
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (hkey != IntPtr.Zero)
                {
                    RegCloseKey(hkey);
                }
            }
            return "";
        }


        /// <summary>
        /// Two-step read: the first RegQueryValueEx call, with a null buffer, only reports size and
        /// type, then the value is read into an unmanaged buffer of that size. Only String, DWord
        /// and QWord values come back, as string, int and long; a missing value, zero size, another
        /// type or any failure gives null.
        /// </summary>
        public static object GetRegistryValue(UIntPtr hive, string key, string value)
        {
            IntPtr hkey = IntPtr.Zero;
            IntPtr data = IntPtr.Zero;
            try
            {
                // Values are read from the 64-bit view.
                UInt32 ret = RegOpenKeyEx(hive, key, 0, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out hkey);
                if (ret != (int)RegResult.ERROR_SUCCESS)
                {
                    Log.Verbose("Could not open " + key + " : " + Helpers.GetWinErrorMessage(checked((Int32)ret)));
                    return null;
                }

                Int32 cbData = 0;
                var lpType = RegistryValueKind.Unknown;
                // The size query's return code is not checked; a zero cbData, as for a missing
                // value, is what ends the read.
                RegQueryValueEx(hkey, value, 0, ref lpType, IntPtr.Zero, ref cbData);
                if (cbData == 0)
                    return null;

                // AllocHGlobal memory is outside the GC; the finally block frees it on every path,
                // including the early returns.
                data = System.Runtime.InteropServices.Marshal.AllocHGlobal(cbData);
                if (RegQueryValueEx(hkey, value, 0, ref lpType, data, ref cbData) != (int)RegResult.ERROR_SUCCESS)
                    return null;

                switch (lpType)
                {
                    case RegistryValueKind.String:
                        // PtrToStringUni stops at the first null character, so the terminator
                        // stored with REG_SZ data is not included.
                        return System.Runtime.InteropServices.Marshal.PtrToStringUni(data);
                    case RegistryValueKind.DWord:
                        return System.Runtime.InteropServices.Marshal.ReadInt32(data);
                    case RegistryValueKind.QWord:
                        return System.Runtime.InteropServices.Marshal.ReadInt64(data);
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (hkey != IntPtr.Zero)
                {
                    RegCloseKey(hkey);
                }
                if (data != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(data);
                }
            }
            return null;
        }

        public static object GetHKCRValue(String key, String value)
        {
            // The three wrappers differ only in the hive.
            return GetRegistryValue(HKCR, key, value);
        }

        public static object GetHKLMValue(String key, String value)
        {
            return GetRegistryValue(HKLM, key, value);
        }

        public static object GetHKCUValue(String key, String value)
        {
            return GetRegistryValue(HKCU, key, value);
        }

        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        private static extern Int32 RegDeleteKeyEx(UIntPtr hKey, string lpSubKey, UInt32 samDesired, UInt32 reserved);

        public static bool DeleteHKCUKey(String key)
        {
            // Deletes a key under the current user in the 64-bit view; RegDeleteKeyEx removes only
            // a key without subkeys, and any nonzero result gives false.
            return RegDeleteKeyEx(HKCU, key, (UInt32)KEY_WOW64_64KEY, 0) == (int)RegResult.ERROR_SUCCESS;
        }

        /// <summary>
        /// Existence comes from the RegOpenKeyEx result alone: only ERROR_FILE_NOT_FOUND means
        /// absent, so results such as access denied count as present, and an exception also yields
        /// true. An opened handle is closed in finally.
        /// </summary>
        public static bool RegKeyExists(UIntPtr hive, String key)
        {
            IntPtr hkey = IntPtr.Zero;
            try
            {
                UInt32 ret = RegOpenKeyEx(hive, key, 0, KEY_QUERY_VALUE | KEY_WOW64_64KEY, out hkey);
                return ret != (int)RegResult.ERROR_FILE_NOT_FOUND;
            }
            catch (System.Exception)
            {
            }
            finally
            {
                if (hkey != IntPtr.Zero)
                {
                    RegCloseKey(hkey);
                }
            }
            return true;
        }
        public static bool RegKeyExistsHKLM(String key)
        {
            return RegKeyExists(HKLM, key);
        }
        public static bool RegKeyExistsHKCU(String key)
        {
            return RegKeyExists(HKCU, key);
        }

        public static System.Collections.Generic.List<System.Diagnostics.Process> GetProcessesByNameCurrentSession(string name)
        {
            // The name is a process name without extension, as Process.GetProcessesByName expects;
            // only processes in this process's session are kept, so other sessions' instances are
            // ignored.
            var allProcesses = System.Diagnostics.Process.GetProcessesByName(name);
            int sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;

            return allProcesses.Where(p => p.SessionId == sessionId).ToList();
        }

        public static bool IsProcessRunning(String name)
        {
            // True when at least one process of that name runs in the current session.
            return (GetProcessesByNameCurrentSession(name).Count > 0);
        }

        /// <summary>
        /// Starts the executable directly, without the shell, and returns once it has started;
        /// disposing the Process object releases only the handle, not the child. A missing file or
        /// other start error is logged and gives false.
        /// </summary>
        public static bool Spawn(String executable, String args, bool visible)
        {
            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = executable;
                p.StartInfo.Arguments = args;
                p.StartInfo.CreateNoWindow = !visible;
                p.StartInfo.WindowStyle = visible ? System.Diagnostics.ProcessWindowStyle.Normal : System.Diagnostics.ProcessWindowStyle.Hidden;
                try
                {
                    return p.Start();
                }
                catch (System.Exception ex)
                {
                    Log.Error(string.Format("Error - Exception spawning process {0} with args {1} - {2}", executable, args, ex));
                }
                return false;
            }
        }

        /// <summary>
        /// Runs a program and collects its non-empty standard output lines. With useShellExecute
        /// the arguments are not passed, output cannot be redirected, and exit code 0 is returned
        /// right after a successful start without waiting. A failed start or any exception gives
        /// -1.
        /// </summary>
        public static ProcessResult Call(String executable, String args, bool visible, bool useShellExecute=false)
        {
            System.Collections.Generic.List<string> lines;

            using (System.Diagnostics.Process p = new System.Diagnostics.Process())
            {
                p.StartInfo.UseShellExecute = useShellExecute;
                p.StartInfo.FileName = executable;
                p.StartInfo.CreateNoWindow = !visible;
                p.StartInfo.WindowStyle = visible ? System.Diagnostics.ProcessWindowStyle.Normal : System.Diagnostics.ProcessWindowStyle.Hidden;

                lines = new System.Collections.Generic.List<string>();

                // can't capture output when using ShellExecute
                if (!useShellExecute)
                {
                    // pass arguments and redirect output stream
                    p.StartInfo.Arguments = args;
                    // Redirection requires UseShellExecute false, which is why this block runs
                    // only in non-shell mode.
                    p.StartInfo.RedirectStandardOutput = true;

                    // register hook function to read lines from output stream
                    p.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(
                        (object senderProcess, System.Diagnostics.DataReceivedEventArgs dataRcvEvent) =>
                        {
                            // The handler runs on a background thread; a null Data marks the end
                            // of the stream, and empty or null lines are not stored, only logged
                            // while nothing has been collected yet.
                            if (!string.IsNullOrEmpty(dataRcvEvent.Data))
                            {
                                Log.Debug(args + ": " + dataRcvEvent.Data);
                                lines.Add(dataRcvEvent.Data);
                            }
                            else if (lines.Count == 0)
                            {
                                Log.Debug(args + ": <empty>");
                            }
                        }
                    );
                }

                try
                {
                    if (!p.Start())
                        return new ProcessResult(-1);

                    if (useShellExecute)
                        return new ProcessResult(0);

                    // BeginOutputReadLine must follow Start; the parameterless WaitForExit also
                    // waits for the asynchronous reads to finish, so lines is complete when read
                    // below.
                    p.BeginOutputReadLine();
                    p.WaitForExit();

                    if (lines.Count == 0)
                    {
                        Log.Debug(string.Format("No output for {0} - exit code is {1}", args, p.ExitCode));
                        if (p.ExitCode != 0)
                        {
                            lines.Add(p.ExitCode.ToString());
                        }
                    }

                    return new ProcessResult(p.ExitCode, lines.ToArray());
                }
                catch (System.Exception ex)
                {
                    Log.Error(string.Format("Error - Exception calling process {0} with args {1} - {2}", executable, args, ex));
                }
            }
            return new ProcessResult(-1);
        }

        public static bool IsBrowserProcessInaccessible(String browserName)
        {
            // Touching HasExited and MainModule needs query access to each process; if either
            // throws for any matching process, true is returned at once.
            var procList = GetProcessesByNameCurrentSession(browserName);
            foreach (var proc in procList)
            {
                try
                {
                    var t1 = proc.HasExited;
                    var t2 = proc.MainModule.FileName;
                }
                catch (System.Exception)
                {
                    // our ignorance here is causing this exception
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists live processes of that name in this session whose executable path starts with
        /// neither install directory. Any exception while inspecting a process, including a null
        /// install directory passed to StartsWith, is logged and leaves that process out.
        /// </summary>
        public static System.Collections.Generic.List<System.Diagnostics.Process> GetNativeBrowserProcessList(String browserName)
        {
            var list = new System.Collections.Generic.List<System.Diagnostics.Process>();
            var processArray = GetProcessesByNameCurrentSession(browserName);
            foreach (var proc in processArray)
            {
                try
                {
                    if (!proc.HasExited)
                    {
                        // StartsWith with a plain string compares the full module path with the
                        // current culture, case-sensitively.
                        if (!proc.MainModule.FileName.StartsWith(InstallDir()) &&
                            !proc.MainModule.FileName.StartsWith(InstallLaunchDir()))
                        {
                            list.Add(proc);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error("Error - exception accessing " + browserName + " process: " + ex);
                }
            }
            return list;
        }

        /// <summary>
        /// Two phases: for about one second each listed process is asked to close its main window
        /// and the list is rebuilt, then any process still listed is killed.
        /// </summary>
        public static void KillNativeBrowserProcesses(String browserName)
        {
            var start = DateTime.Now;
            var nativeProcs = GetNativeBrowserProcessList(browserName);
            // we want to allow real processes to close themselves before force-killing them.
            // (horrible things happen if we kill a UI process while its install/uninstall process is updating the registry)
            while (nativeProcs.Count > 0 && DateTime.Now.Subtract(start).TotalSeconds < 1.0)
            {
                // The loop has no pause between passes, so within the one-second budget it repeats
                // CloseMainWindow and the listing as often as it can.
                foreach (var proc in nativeProcs)
                {
                    try
                    {
                        if (!proc.HasExited)
                        {
                            // CloseMainWindow only asks the main window to close; a process
                            // without a main window ignores it and is left for the kill phase.
                            proc.CloseMainWindow();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error("Error - exception closing " + browserName + " window: " + ex);
                    }
                }
                // Rebuilding the list drops processes that have exited, ending the loop early once
                // none remain.
                nativeProcs = GetNativeBrowserProcessList(browserName);
            }

            // Whatever survived the close phase is terminated with Kill; errors per process are
            // logged and the rest are still tried.
            foreach (var proc in nativeProcs)
            {
                try
                {
                    if (!proc.HasExited)
                    {
                        proc.Kill();
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error("Error - exception killing " + browserName + " process: " + ex);
                }
            }
        }

        /// <summary>
        /// Configuration can forbid the console, the executable path comes from two HKLM values and
        /// the file must exist on disk. The process starts on the thread pool without waiting, so
        /// this method returns immediately.
        /// </summary>
        public static void OpenDesktopConsole()
        {
            if (!CppLibs.AllowDesktopConsole())
            {
                Log.Error("Console not allowed by configuration");
                return;
            }
            var exeDir = Utils.GetHKLMValue("Software\\IXVEVO\\IXVEVO Client Security Manager", "exeDir") as string;
            var exeName = Utils.GetHKLMValue("Software\\IXVEVO\\IXVEVO Client Security Manager", "exeName") as string;
            if (String.IsNullOrEmpty(exeDir) || String.IsNullOrEmpty(exeName))
            {
                Log.Error("Failed to get console exe path");
                return;
            }
            // Path.Combine inserts a separator when exeDir lacks one; if exeName is rooted it
            // replaces exeDir entirely.
            var exePath = System.IO.Path.Combine(exeDir, exeName);
            if (!System.IO.File.Exists(exePath))
            {
                Log.Error("Console exe not found: " + exePath);
                return;
            }

            Log.Debug("Opening console");

            System.Threading.Tasks.Task.Run(() => Spawn(exePath, "", true));
        }

        /// <summary>
        /// Rejects null, empty and non-absolute strings, such as a bare relative path, then hands
        /// the parsed URI to CheckAndOpenURI; every failure is logged and none reaches the caller.
        /// </summary>
        public static async System.Threading.Tasks.Task CheckAndOpenURL(String url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    Log.Error("Cannot open null or empty URL");
                    return;
                }
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    Log.Error("Cannot open invalid URL: " + url);
                    return;
                }
                await Utils.CheckAndOpenURI(uri);
            }
            catch (System.Exception ex)
            {
                Log.Error("Unexpected error opening URL: " + ex);
            }
        }

        /// <summary>
        /// Only http and https are opened, so a file or mailto URI is refused. The URI goes to Call
        /// with shell execution on a pool thread, so the system's default handler opens it; the
        /// await only waits for the start, not for the browser.
        /// </summary>
        public static async System.Threading.Tasks.Task CheckAndOpenURI(Uri uri)
        {
            try
            {
                if (uri == null)
                {
                    Log.Error("Cannot open null URI");
                    return;
                }
                if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
                {
                    Log.Error("URI scheme is not supported: " + uri?.ToString());
                    return;
                }
                await System.Threading.Tasks.Task.Run(() =>
                {
                    Log.Debug("Open URI " + uri?.ToString());
                    Utils.Call(uri.ToString(), "", true, true);
                });
            }
            catch (System.Exception ex)
            {
                Log.Error("Unexpected error opening URI: " + ex);
            }
        }

        public static bool ShowSecureBrowserIntegration()
        {
            // All three must hold: the pack has at least one subkey, the browser property equals
            // the enabled value, and redirection is off.
            bool hasApp = Utils.HasAppPackInstance("chrome");
            bool chromeEnabled = (BrowserChromeSupport.BrowserChromeEnabled == (BrowserChromeSupport)CppLibs.GetPropertyInteger("Browser.Chrome"));
            bool chromeRedirect = CppLibs.GetPropertyBoolean("Browser.ChromeRedirect");
            return hasApp && chromeEnabled && !chromeRedirect;
        }

        public static String SureAccessRunningVersion()
        {
            // The as cast gives null both when the value is missing and when it is not stored as a
            // string.
            return Utils.GetHKLMValue("Software\\Bralara\\ApplicationSupport\\pvm", "RunningVersion") as String;
        }

        public static bool ShowSureAccessIntegration()
        {
            // Shown whenever a running version string is registered.
            return (Utils.SureAccessRunningVersion() != null);
        }

        public static String SureSenseRunningVersion()
        {
            return Utils.GetHKLMValue("Software\\Bralara\\ApplicationSupport\\sure_sense", "RunningVersion") as String;
        }

        public static bool ShowSureSenseIntegration()
        {
            // Checks in order: the app pack must be enabled by configuration, the mode must not be
            // Disabled, and a running version string must be registered.
            if (!CppLibs.GetPropertyBoolean("SureSense.AppPack.Enabled"))
            {
                return false;
            }

            if (CppLibs.GetPropertyInteger("SureSense.Enabled") == (int)SureSenseEnabledMode.Disabled)
            {
                return false;
            }

            return Utils.SureSenseRunningVersion() != null;
        }

        // Sure Sense was upgraded and waits for the user to accept or reject its new licence terms (device service)
        public static bool SureSenseEulaDecisionRequired()
        {
            return CppLibs.GetPropertyBoolean("SureSense.EulaDecisionRequired");
        }

        public static bool ExpectOnlineEulaAccessible()
        {
            // Only a successful connection status gives true; any other status, including the
            // default value, gives false.
            return (ComponentApi.AgentState.ConnectionStatus == BMSConnectivityStatus.BMSConnectSuccess);
        }

        public static void OpenEula()
        {
            // Managed users get nothing. Otherwise the local copy under InstallLaunchDir is
            // opened, or the online copy when the connection looks up, both through Call with
            // shell execution; the concatenation needs InstallLaunchDir to end with a path
            // separator.
            if (CppLibs.IsManagedUser())
            {
                return;
            }

            var filename = Utils.InstallLaunchDir() + "servers\\eula.html";
            if (Utils.ExpectOnlineEulaAccessible())
            {
                filename = "https://help.example/EULA/2021/eula.html";
            }
            Utils.Call(filename, "", true, true);
        }

        public static bool ShowCredentialProtectionIntegration(bool isProProduct)
        {
            // Pro products always show it; others show it only when the phishing property is on.
            return (isProProduct || CppLibs.GetPropertyBoolean("Phishing.Enable"));
        }

        public enum OsIncompatibleExcuse
        {
            /// <summary>
            /// The values are fixed explicitly because ChannelUpdateStatus builds this enum
            /// straight from an integer property.
            /// </summary>
            None = 0,
            ChannelPending = 1,
            ChannelFailed = 2,
        }

        public static OsIncompatibleExcuse ChannelUpdateStatus()
        {
            // ok so we're going to violate the UI layer encapsulation and have a direct chat with the BRM side - so we don't have
            // to expose this property through a million layers. 
            return checked((OsIncompatibleExcuse)CppLibs.GetBRMPropertyInteger("Isolation.OsIncompatibleExcuse"));
        }

        // these three handles platform variability
        public static object ReadRegistryObject(RegistryKey rootKey, string keyPath, string valueName)
        {
            // Uses the managed Registry API: a missing key or value gives null, as do security and
            // unauthorized-access exceptions; other exception types reach the caller.
            object retVal = null;

            try
            {
                // Opened read-only; the using block closes the subkey handle once the value is
                // read.
                using (RegistryKey rootDir = rootKey.OpenSubKey(keyPath, false))
                {
                    if (rootDir != null)
                        retVal = rootDir.GetValue(valueName);
                }
            }
            catch (System.Security.SecurityException)
            {
                // just return null
            }
            catch (System.UnauthorizedAccessException)
            {
                // just return null
            }

            return retVal;
        }

        public static String ReadHKCURegistryString(string keyPath, string valueName)
        {
            // Non-string values and missing ones both read as an empty string, never null.
            return (Utils.ReadRegistryObject(Registry.CurrentUser, keyPath, valueName) as string) ?? "";
        }

        public static Int32 ReadHKCURegistryInteger(string keyPath, string valueName)
        {
            // as Int32? accepts only a boxed DWORD; a QWORD (boxed long), a string or a missing
            // value gives 0.
            return (Utils.ReadRegistryObject(Registry.CurrentUser, keyPath, valueName) as Int32?) ?? 0;
        }

        public static String ReadHKLMRegistryString(string keyPath, string valueName)
        {
            return (Utils.ReadRegistryObject(Registry.LocalMachine, keyPath, valueName) as string) ?? "";
        }

        public static Int32 ReadHKLMRegistryInteger(string keyPath, string valueName)
        {
            return (Utils.ReadRegistryObject(Registry.LocalMachine, keyPath, valueName) as Int32?) ?? 0;
        }

        // and these handle access variability

        private static String MakeRegKeyPath(String rootKey, String subKey)
        {
            // Joins with one backslash and skips an empty side, e.g. (State, Sub) gives State\Sub,
            // (State, empty) gives State and (empty, Sub) gives Sub.
            if (String.IsNullOrEmpty(rootKey))
                return subKey;
            if (String.IsNullOrEmpty(subKey))
                return rootKey;
            return rootKey + "\\" + subKey;
        }

        public static String ReadUserStateString(String subkey, String name)
        {
            // User state lives under the current user's Local Settings classes branch and machine
            // state under HKLM; each reader takes an optional subkey below the fixed State key.
            return Utils.ReadHKCURegistryString(MakeRegKeyPath("Software\\Classes\\Local Settings\\Software\\Bralara\\vSentry\\State", subkey), name);
        }

        public static Int32 ReadUserStateInteger(String subkey, String name)
        {
            return Utils.ReadHKCURegistryInteger(MakeRegKeyPath("Software\\Classes\\Local Settings\\Software\\Bralara\\vSentry\\State", subkey), name);
        }

        public static String ReadMachineStateString(String subkey, String name)
        {
            // Machine-state counterpart of the user readers, rooted in HKLM.
            return Utils.ReadHKLMRegistryString(MakeRegKeyPath("Software\\Bralara\\vSentry\\State", subkey), name);
        }

        public static Int32 ReadMachineStateInteger(String subkey, String name)
        {
            return Utils.ReadHKLMRegistryInteger(MakeRegKeyPath("Software\\Bralara\\vSentry\\State", subkey), name);
        }

        public static String ReadAgentStateString(String name)
        {
            // Agent-state values are read as strings from one fixed HKLM key; missing or
            // non-string values give an empty string.
            return Utils.ReadHKLMRegistryString("Software\\IXVEVO\\Security Update Service\\State", name);
        }

        public static Int32 ReadAgentStateInteger(String name)
        {
            // Agent integers are stored as text and parsed here, so a value of 24 as text gives 24
            // while an empty, non-numeric or DWORD-typed value gives 0; TryParse leaves ret at 0
            // on failure.
            Int32 ret = 0;
            Int32.TryParse(Utils.ReadAgentStateString(name), out ret);
            return ret;
        }

        public static String AgentVersion()
        {
            // Empty string when the agent's Version value is missing or not a string.
            return Utils.ReadHKLMRegistryString("Software\\IXVEVO\\Security Update Service", "Version");
        }

        public static System.Uri GetTenantAffiliationUri()
        {
            Uri url = null;
            // An empty or whitespace-only setting gives null without a warning; a non-empty value
            // that is not an absolute URI is logged and also gives null.
            var urlStr = Utils.ReadAgentStateString("IdM.TenantAffiliationUrl").Trim();
            // its okay for us to have NO URL here if we don't have a JWT
            if (urlStr != "" && !System.Uri.TryCreate(urlStr, System.UriKind.Absolute, out url))
            {
                Log.Warn("Failed to parse cloud registration URL: " + urlStr); ;
                url = null;
            }
            return url;
        }

        public static bool IsUsingIdm()
        {
            // Statuses 0 and 1, including the 0 a missing value reads as, mean identity management
            // is not in use; any other value means it is.
            var activationStatus = Utils.ReadAgentStateInteger("IdM.ActivationStatus");
            return activationStatus != 0 && activationStatus != 1;
        }

        public static bool HasJWT()
        {
            return Utils.ReadAgentStateString("IdM.JsonWebToken").Trim() != "";
        }

        public static bool IdmUsingDefaultWPSETenant()
        {
            // Exact string tests: 1 means the default tenant and 0 a custom tenant, so a missing
            // value makes both methods return false.
            return Utils.ReadAgentStateString("IdM.IsDefaultWPSETenant") == "1";
        }

        public static bool IdmUsingCustomTenant()
        {
            return Utils.ReadAgentStateString("IdM.IsDefaultWPSETenant") == "0";
        }

        public static bool AllowFallbackToBrLicense()
        {
            // Fallback is allowed unless the value is exactly 0; a missing value allows it.
            return Utils.ReadAgentStateString("IdM.AllowLicenseFallback") != "0";
        }

        public static bool HasRetrievedPolicy()
        {
            // Policy counts as retrieved once ChangedAt holds any value.
            return ComponentApi.PolicyStatus.ChangedAt != null ? true : false;
        }

        public static bool HasConfiguration()
        {
            // Configuration exists when a policy has arrived or a local license is present.
            return Utils.HasRetrievedPolicy() || CppLibs.HasBrLicensePresent();
        }

        /// <summary>
        /// Uses the most specific signal available: a non-default policy status decides first, then
        /// a non-default connection status, and only with neither does the activation status count,
        /// where values 10 through 19 mean failure.
        /// </summary>
        public static bool FailedToPullPolicy()
        {
            var policyStatus = ComponentApi.PolicyStatus.Status;
            if (policyStatus != default(FeatureStatus.StatusType))
            {
                return policyStatus != FeatureStatus.StatusType.Success;
            }

            var connectionStatus = ComponentApi.AgentState.ConnectionStatus;
            if (connectionStatus != default(BMSConnectivityStatus))
            {
                return connectionStatus != BMSConnectivityStatus.BMSConnectSuccess;
            }

            // We did not have JWT
            var activationStatus = Utils.ReadAgentStateInteger("IdM.ActivationStatus");
            return activationStatus != 0 && activationStatus >= 10 && activationStatus < 20;
        }

        /// <summary>
        /// NotLicensed and IncompatibleProduct are aliases sharing the values of earlier members,
        /// so they hit the same cases in GetDisabledReasonStrings.
        /// </summary>
        public enum DisabledReason
        {
            None,
            UserDisabled,
            InvalidBrLicense,
            InvalidIdmLicense,
            NoControllerAssigned,
            WaitingForPolicy,
            ErrorFetchingPolicy,
            AwaitingReboot,
            IncompatibleSureClickProducts,
            IncompatibleSureSenseProducts,
            DisabledByPolicy,
            NotLicensed = InvalidIdmLicense,
            IncompatibleProduct = IncompatibleSureSenseProducts,
        };

        public enum DisabledReasonType
        {
            SureClick,
            SureSense
        };

        /// <summary>
        /// Decides why protection is off, checking in order. With a valid license and
        /// configuration, only the first DisabledReasonType member can report incompatible products
        /// or policy disabling, and everything else in that branch is UserDisabled. Otherwise
        /// license problems come next, then a missing controller URL, then a policy fetch error,
        /// and the rest is still waiting for policy.
        /// </summary>
        public static DisabledReason GetDisabledReason(DisabledReasonType reasonType, bool validLicense)
        {
            bool hasConfiguration = Utils.HasConfiguration();

            if (validLicense && hasConfiguration)
            {
                // have license, have configuration
                if (reasonType == DisabledReasonType.SureClick && CppLibs.ShouldDisableIsolationForIncompatibleProducts())
                {
                    return DisabledReason.IncompatibleSureClickProducts;
                }
                if (reasonType == DisabledReasonType.SureClick && CppLibs.IsvSentryEnabledByPolicy() == false)
                {
                    return DisabledReason.DisabledByPolicy;
                }
                else
                {
                    return DisabledReason.UserDisabled;
                }
            }

            // Without a valid license, identity management with fallback turned off names the
            // identity-managed license as the cause before the local-license check is reached.
            if (!validLicense && Utils.IsUsingIdm() && !Utils.AllowFallbackToBrLicense())
            {
                return DisabledReason.InvalidIdmLicense;
            }

            // A valid license without configuration matches neither license branch and falls
            // through to the controller and policy checks.
            if (!validLicense && hasConfiguration)
            {
                return DisabledReason.InvalidBrLicense;
            }
            // no JWT and no config (too far gone from old configuration values) - can't really know what they want us to do.
            // they have effectively zero knoweldge of the state of their security posture in this acse :( 

            // Special case when activation status is success, we still wait for valid controller URL

            if (ComponentApi.AgentState.LastServerUrl.Trim().Length == 0)
                return DisabledReason.NoControllerAssigned;

            // We have JWT but no policy config, distinguishing error vs pending has limited practical
            // user value, so we don't bother asking the agent

            if (Utils.FailedToPullPolicy())
            {
                return DisabledReason.ErrorFetchingPolicy;
            }
            return DisabledReason.WaitingForPolicy;
        }

        /// <summary>
        /// Fills displayStr and helpInfo by ref: UserDisabled leaves both unchanged, the
        /// incompatible-products cases leave helpInfo unchanged when withHelp is false, and reasons
        /// without a case (None, AwaitingReboot, DisabledByPolicy) set both to empty strings.
        /// </summary>
        public static void GetDisabledReasonStrings(DisabledReason reason, bool withHelp, ref string displayStr, ref string helpInfo)
        {
            var isEnterprise = CppLibs.IsEnterpriseProduct();
            switch (reason)
            {
                case DisabledReason.InvalidBrLicense:
                    // Enterprise builds describe a bad local license as unlicensed; other builds
                    // describe it as a license not in policy.
                    displayStr = (isEnterprise) ? Properties.Resources.DisabledState_Unlicensed_Text : Properties.Resources.DisabledState_LicenseNotInPolicy_Text;
                    helpInfo = (isEnterprise) ? Properties.Resources.DisabledState_Unlicensed_Help : Properties.Resources.DisabledState_LicenseNotInPolicy_Help;
                    break;
                case DisabledReason.InvalidIdmLicense:
                    displayStr = Properties.Resources.DisabledState_Unlicensed_Text;
                    helpInfo = Properties.Resources.DisabledState_Unlicensed_Help;
                    break;
                case DisabledReason.NoControllerAssigned:
                    displayStr = Properties.Resources.DisabledState_NoController_Text;
                    helpInfo = Properties.Resources.DisabledState_NoController_Help;
                    break;
                case DisabledReason.WaitingForPolicy:
                    displayStr = (isEnterprise ? Properties.Resources.DisabledState_WaitingForPolicyEnterprise_Text : Properties.Resources.DisabledState_WaitingForPolicyConsumer_Text);
                    helpInfo = Properties.Resources.DisabledState_WaitingForPolicy_Help;
                    break;
                case DisabledReason.ErrorFetchingPolicy:
                    displayStr = (isEnterprise ? Properties.Resources.DisabledState_ErrorFetchingPolicyEnterprise_Text : Properties.Resources.DisabledState_ErrorFetchingPolicyConsumer_Text);
                    helpInfo = Properties.Resources.DisabledState_ErrorFetchingPolicy_Help;
                    break;
                case DisabledReason.IncompatibleSureClickProducts:
                    displayStr = Properties.Resources.SureClickStatus_IncompatibleProducts_Text;
                    if (withHelp)
                    {
                        // The help template takes the product list as placeholder {0}, preceded by
                        // two line breaks; the variant depends on whether users may override the
                        // incompatibility.
                        var helpParam = CppLibs.GetPropertyBoolean("UserInteraction.AllowOverrideIncompatibleProducts") ?
                            ValneMex.Properties.Resources.SureClickStatus_IncompatibleProducts_CanEnable_Help : ValneMex.Properties.Resources.SureClickStatus_IncompatibleProducts_CantEnable_Help;
                        var incompatList = System.Environment.NewLine + System.Environment.NewLine + Utils.GetIncompatibleProductText();
                        helpInfo = String.Format(helpParam, incompatList);
                    }
                    break;
                case DisabledReason.IncompatibleSureSenseProducts:
                    displayStr = Properties.Resources.SureSenseStatus_IncompatibleProducts_Text;
                    if (withHelp)
                    {
                        // Same composition as the case above, reading the same
                        // incompatible-products value.
                        var helpParam = CppLibs.GetPropertyBoolean("UserInteraction.AllowOverrideIncompatibleProducts") ?
                            ValneMex.Properties.Resources.SureSenseStatus_IncompatibleProducts_CanEnable_Help : ValneMex.Properties.Resources.SureSenseStatus_IncompatibleProducts_CantEnable_Help;
                        var incompatList = System.Environment.NewLine + System.Environment.NewLine + Utils.GetIncompatibleProductText();
                        helpInfo = String.Format(helpParam, incompatList);
                    }
                    break;
                case DisabledReason.UserDisabled:
                    break;
                default:
                    displayStr = "";
                    helpInfo = "";
                    break;
            }
        }

        /// <summary>
        /// Formats a comma-separated registry list into bulleted lines. An entry ending in :0 loses
        /// that suffix and any other entry gets a space after each colon, e.g. A:0, B:2 becomes • A
        /// and • B: 2; entries that end up empty are dropped. A missing or empty value gives an
        /// empty string.
        /// </summary>
        public static string GetIncompatibleProductText()
        {
            var incompatProduct = Utils.GetHKLMValue("Software\\Bralara\\ApplicationSupport\\sure_sense", "IncompatibleProducts") as string;
            if (string.IsNullOrEmpty(incompatProduct))
            {
                return "";
            }
            var lines = incompatProduct.Split(',');
            var formattedLines = new System.Collections.Generic.List<String>();
            foreach (var line in lines)
            {
                var formattedLine = line.Trim();
                if (formattedLine.EndsWith(":0"))
                {
                    formattedLine = formattedLine.Remove(formattedLine.Length - 2);
                }
                else
                {
                    // Replace acts on every colon in the entry, not just the last one.
                    formattedLine = formattedLine.Replace(":", ": ");
                }
                if (formattedLine != "")
                {
                    formattedLines.Add("• " + formattedLine);
                }

                // The check runs after each entry, so output stops at 11 entries plus the ellipsis
                // line, and the ellipsis is added even when the eleventh entry was the last.
                if (formattedLines.Count() > 10)
                {
                    formattedLines.Add("• ...");
                    break;
                }
            }

            return string.Join(Environment.NewLine, formattedLines.ToArray());
        }
    }
}
