/*
 * Owns the tray's popups: toasts for the logging and welcome reminders, reminder dialogs for
 * pending reboots, and one web view dialog for custom and stats popups. The constructor creates a
 * TrayController that polls the device service. Its callbacks (ApplyState, RefreshState,
 * LoggingEnabled) reach this class on other threads and are moved to the UI thread through the
 * shared Threads instance. There the last user state and health are stored, and the blocked-reboot
 * reminder is started or stopped when the state changes. Each reminder object gets Show/Hide
 * callbacks from this class plus the shared presence tracker, and the static helpers place WPF
 * windows against the primary screen's working area.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;

using ValneMex;

namespace QuaraTec
{
    public class Tray : ApplicationContext, ITray
    {
        /// <summary>
        /// Created with this instance as its ITray, so state, poll and logging events come back
        /// into ApplyState, RefreshState, OnReady and LoggingEnabled.
        /// </summary>
        ITrayController mController;
        /// <summary>
        /// Null while no blocked-reboot dialog is open. The show path refuses to open a second one
        /// until the hide path clears this field.
        /// </summary>
        ReminderDialog mBlockedRebootReminderDialog;
        /// <summary>
        /// Null while no upgrade-reboot dialog is open. It is used the same way as the
        /// blocked-reboot field, with its own show and hide pair.
        /// </summary>
        ReminderDialog mUpgradeRebootReminderDialog;
        /// <summary>
        /// One slot shared by custom and stats popups, so only one web view popup of either kind
        /// can be open at once. It is cleared only in HideWebViewReminder or Dispose.
        /// </summary>
        WebViewDialog mWebViewDialog;
        /// <summary>
        /// Set when a show attempt aborts, so the following HideWebViewReminder neither records the
        /// popup as closed nor reports a close event.
        /// </summary>
        bool mFailedToShowWebViewDialog;
        /// <summary>
        /// Together with mLastHealthStatus, this stays null until the first ApplyState. UpdateState
        /// ignores nulls, so a RefreshState before then does nothing.
        /// </summary>
        BrUserState mLastUserState;
        BrHealthStatus mLastHealthStatus;
        /// <summary>
        /// Shared with the controller, which uses it for its own marshalling. It must be
        /// initialised before StartFetchingState, because state callbacks go through it.
        /// </summary>
        Threads mThreads = new Threads();
        /// <summary>
        /// Created stopped. ShowWelcomeReminder starts it, and HideWelcomeReminder stops it again.
        /// </summary>
        System.Threading.Timer mWelcomeCheckTimer;
        WelcomeReminder mWelcomeReminder;
        BlockedRebootReminder mBlockedRebootReminder;
        UpgradeRebootReminder mUpgradeRebootReminder;
        CustomReminder mCustomReminder;
        StatsReminder mStatsReminder;
        /// <summary>
        /// One tracker is shared by all presence-aware reminders and is unregistered in Dispose.
        /// </summary>
        UserPresenceTracker mUserPresenceTracker = new UserPresenceTracker();
        UserLanguageChecker mUserLanguageChecker;

        /// <summary>
        /// Native report of a popup event, called with the popup id and "popup_shown" or
        /// "popup_closed". Its return value is not examined.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("BrDeviceServiceComm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        protected static extern
        int ReportCustomPopupDisplay([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string id, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string param);

        public Tray()
        {
            // The Control is created on the thread that constructs the tray, before anything else
            // calls InvokeOnUIThread.
            mThreads.Init(new Control());
            mController = new TrayController(this);
            mController.StartFetchingState(mThreads);
            // Infinite due time and infinite period create the timer without firing it.
            mWelcomeCheckTimer = new System.Threading.Timer(WelcomeCheckCallback, null, Timeout.Infinite, Timeout.Infinite);
            // The property holds Unix seconds. Zero means no value has been recorded yet, so the
            // current UTC time is written once and kept on later starts.
            int firstCheckTimeSeconds = CppLibs.GetPropertyInteger("UserInteraction.FirstCustomPopupCheckTime");
            if (firstCheckTimeSeconds == 0)
            {
                long nowUnixSeconds = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
                firstCheckTimeSeconds = (int) nowUnixSeconds;
                CppLibs.SetProperty("UserInteraction.FirstCustomPopupCheckTime", firstCheckTimeSeconds);
            }
            mWelcomeReminder = new WelcomeReminder(ShowWelcomeReminder);
            mBlockedRebootReminder = new BlockedRebootReminder(ShowBlockedRebootReminder, HideBlockedRebootReminder, mUserPresenceTracker);
            mUpgradeRebootReminder = new UpgradeRebootReminder(ShowUpgradeRebootReminder, HideUpgradeRebootReminder, mUserPresenceTracker);
            mCustomReminder = new CustomReminder(ShowCustomReminder, mUserPresenceTracker);
            mStatsReminder = new StatsReminder(ShowStatsReminder, mUserPresenceTracker);
            mUserLanguageChecker = new UserLanguageChecker();
        }

        /// <summary>
        /// Every show path checks this native setting after its activation checks, so turning it
        /// off suppresses all reminder popups.
        /// </summary>
        static bool ShowReminderPopups()
        {
            return CppLibs.AllowReminderPopups();
        }

        /// <summary>
        /// Fetching stops first, so no more state callbacks arrive while the language checker, the
        /// presence observer and any open web view are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            mController.StopFetchingState();
            mUserLanguageChecker.Dispose();
            mUserPresenceTracker.Unregister();
            if (mWebViewDialog != null)
            {
                mWebViewDialog.Dispose();
                mWebViewDialog = null;
            }
            base.Dispose(disposing);
        }

        public void OnReady()
        {

        }

        /// <summary>
        /// Acts only on transitions of the PendingReboot flag in a transient block. For example,
        /// unblocked to blocked-for-reboot calls Start, and blocked-for-reboot to anything else
        /// calls Stop. Two blocked states in a row do nothing. A null previous state or null
        /// Reasons counts as not blocked for reboot.
        /// </summary>
        private void CheckBlockedRebootReminderRequired(BrUserState prevState, BrUserState state)
        {
            bool blockedForPendingReboot = false;
            if (state is BrUserStateBlockedTransient)
            {
                blockedForPendingReboot = (state as BrUserStateBlockedTransient).Reasons?.Contains(ManageabilityLib.BlockedTransientFlags.PendingReboot) == true;
            }
            bool prevBlockedForPendingReboot = false;
            if (prevState is BrUserStateBlockedTransient)
            {
                prevBlockedForPendingReboot = (prevState as BrUserStateBlockedTransient).Reasons?.Contains(ManageabilityLib.BlockedTransientFlags.PendingReboot) == true;
            }
            if (prevBlockedForPendingReboot && (!blockedForPendingReboot))
            {
                mBlockedRebootReminder.Stop();
            }
            else if ((!prevBlockedForPendingReboot) && blockedForPendingReboot)
            {
                mBlockedRebootReminder.Start();
            }
        }

        /// <summary>
        /// Called by the controller from the device service's poll thread when the state changes.
        /// </summary>
        public void ApplyState(BrUserState state, BrHealthStatus health)
        {
            mThreads.InvokeOnUIThread(() => {
                UpdateState(state, health);
            });
        }

        /// <summary>
        /// Replays the stored values. Because prevState then equals state, the transition check
        /// finds no change and the reminder is neither started nor stopped.
        /// </summary>
        public void RefreshState()
        {
            mThreads.InvokeOnUIThread(() => {
                UpdateState(mLastUserState, mLastHealthStatus);
            });
        }

        /// <summary>
        /// Stores the new state and health only when both are non-null, then compares the previous
        /// state with the new one to drive the blocked-reboot reminder.
        /// </summary>
        private void UpdateState(BrUserState state, BrHealthStatus health)
        {
            mThreads.InvokeOnUIThread(() => {
                if ((state == null) || (health == null))
                {
                    return;
                }
                BrUserState prevState = mLastUserState;
                mLastUserState = state;
                mLastHealthStatus = health;
                lock (this)
                {
                    CheckBlockedRebootReminderRequired(prevState, state);
                }
            });
        }

        /// <summary>
        /// Reached from the controller only when the logging setting changes or on its first check.
        /// </summary>
        public void LoggingEnabled(bool enabled, bool fromPolicy)
        {
            if (enabled)
            {
                ShowLoggingReminder(fromPolicy);
            }
            else
            {
                HideLoggingReminder();
            }
        }

        /// <summary>
        /// The toast is shown only for an activated product with reminder popups allowed.
        /// </summary>
        private void ShowLoggingReminder(bool fromPolicy)
        {
            mThreads.InvokeOnUIThread(() => {
                if (!CppLibs.IsProductActivated())
                {
                    return;
                }
                if (!ShowReminderPopups())
                {
                    return;
                }
                Log.Event("Showing logging reminder");

                // A policy-set level gets its own text with no disable button, because the user
                // cannot change it. Otherwise the disable button's label is formatted into the
                // text and the action is added below.
                string reminderText = fromPolicy ? Properties.Resources.LoggingEnabledByPolicyReminder : String.Format(Properties.Resources.LoggingReminder, Properties.Resources.LoggingReminderDisableButton);
                // The fixed tag "loggingReminder" lets ShowUpdatedToast replace an earlier copy
                // and lets HideLoggingReminder remove it by tag.
                ToastContentBuilder toastBuilder = WindowsNotification.MakeTemporaryToast("loggingReminder", reminderText);

                if (!fromPolicy)
                {
                    toastBuilder = WindowsNotification.AddSpecificAction(toastBuilder, "disableLogging", Properties.Resources.LoggingReminderDisableButton);
                }
                toastBuilder = WindowsNotification.AddCloseAction(toastBuilder);
                WindowsNotification.ShowUpdatedToast(toastBuilder, "loggingReminder", false);
            });
        }

        private void HideLoggingReminder()
        {
            WindowsNotification.RemoveToast("loggingReminder");
        }

        /// <summary>
        /// Runs on a thread-pool thread every 30 seconds once the welcome toast is shown. When the
        /// native side no longer wants the welcome dialog, it removes the toast and stops the
        /// timer.
        /// </summary>
        public void WelcomeCheckCallback(object o)
        {
            if (!CppLibs.ShouldShowWelcomeDialog())
            {
                HideWelcomeReminder();
            }
        }

        /// <summary>
        /// The welcome toast is permanent and offers an open-console action. Showing it arms the
        /// check timer with a 30 000 ms first delay and a 30 000 ms period.
        /// </summary>
        private void ShowWelcomeReminder()
        {
            mThreads.InvokeOnUIThread(() => {
                if (!ShowReminderPopups())
                {
                    return;
                }
                Log.Event("Showing welcome reminder");
                ToastContentBuilder toastBuilder = WindowsNotification.MakePermanentToast("welcomeReminder", Properties.Resources.WelcomePopup_Text);
                WindowsNotification.AddSpecificAction(toastBuilder, "openConsole", Properties.Resources.WelcomePopup_OpenConsole);
                WindowsNotification.ShowUpdatedToast(toastBuilder, "welcomeReminder", false);
                mWelcomeCheckTimer.Change(30000, 30000);
            });
        }

        private void HideWelcomeReminder()
        {
            WindowsNotification.RemoveToast("welcomeReminder");
            mWelcomeCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Restart action shared by the blocked and upgrade reboot dialogs.
        /// </summary>
        public void RebootReminderClicked()
        {
            Helpers.RebootMachine();
        }

        /// <summary>
        /// Unlike the upgrade reminder, this one is also suppressed in passive isolation and offers
        /// a don't-remind-again option. Its close button passes that choice to
        /// HideBlockedRebootReminder.
        /// </summary>
        private void ShowBlockedRebootReminder()
        {
            mThreads.InvokeOnUIThread(() => {
                if (!CppLibs.IsProductActivated() || CppLibs.IsIsolationPassive())
                {
                    return;
                }
                if (!ShowReminderPopups())
                {
                    return;
                }
                if (mBlockedRebootReminderDialog == null)
                {
                    Log.Event("Showing blocked reboot reminder");
                    mBlockedRebootReminderDialog = new WolfSecurityReminderDialog(Properties.Resources.RebootReminderDescBlocked);
                    mBlockedRebootReminderDialog.SetAction(Properties.Resources.ReminderRestartButton, RebootReminderClicked);
                    mBlockedRebootReminderDialog.SetClose(ValneMex.Properties.Resources.Response_Close, HideBlockedRebootReminder);
                    mBlockedRebootReminderDialog.SetShowDontRemindAgain();
                    mBlockedRebootReminderDialog.ShowBottomRight();
                }
                else
                {
                    Log.Event("Previous blocked reboot reminder has not been closed");
                }
            });
        }

        /// <summary>
        /// Passes the don't-remind-again value, which may be null, to the reminder object on the
        /// caller's thread first. It then closes and clears the dialog on the UI thread.
        /// </summary>
        private void HideBlockedRebootReminder(Nullable<bool> dontRemindAgain)
        {
            if (mBlockedRebootReminder != null)
            {
                mBlockedRebootReminder.UpdateState(dontRemindAgain);
            }
            mThreads.InvokeOnUIThread(() => {
                if (mBlockedRebootReminderDialog != null)
                {
                    Log.Event("Hiding blocked reboot reminder");
                    mBlockedRebootReminderDialog.ClosePopup();
                    mBlockedRebootReminderDialog = null;
                }
            });
        }

        /// <summary>
        /// The dialog is shown only for an activated product with reminder popups allowed, and only
        /// when no earlier upgrade dialog is still open.
        /// </summary>
        private void ShowUpgradeRebootReminder()
        {
            mThreads.InvokeOnUIThread(() => {
                if (!CppLibs.IsProductActivated())
                {
                    return;
                }
                if (!ShowReminderPopups())
                {
                    return;
                }
                if (mUpgradeRebootReminderDialog == null)
                {
                    Log.Event("Showing upgrade reboot reminder");
                    mUpgradeRebootReminderDialog = new WolfSecurityReminderDialog(Properties.Resources.RebootReminderDescUpgrade);
                    mUpgradeRebootReminderDialog.SetAction(Properties.Resources.ReminderRestartButton, RebootReminderClicked);
                    mUpgradeRebootReminderDialog.SetClose(ValneMex.Properties.Resources.Response_Close, CloseUpgradeRebootReminder);
                    mUpgradeRebootReminderDialog.ShowBottomRight();
                }
                else
                {
                    Log.Event("Previous upgrade reboot reminder has not been closed");
                }
            });
        }

        /// <summary>
        /// Updates the reminder object's state on the caller's thread, then closes and clears the
        /// dialog on the UI thread.
        /// </summary>
        private void HideUpgradeRebootReminder()
        {
            if (mUpgradeRebootReminder != null)
            {
                mUpgradeRebootReminder.UpdateState();
            }
            mThreads.InvokeOnUIThread(() => {
                if (mUpgradeRebootReminderDialog != null)
                {
                    Log.Event("Hiding upgrade reboot reminder");
                    mUpgradeRebootReminderDialog.ClosePopup();
                    mUpgradeRebootReminderDialog = null;
                }
            });
        }

        /// <summary>
        /// Adapter matching the close-callback signature. The upgrade dialog has no don't-remind
        /// option, so the argument is dropped.
        /// </summary>
        private void CloseUpgradeRebootReminder(Nullable<bool> dontRemindAgain)
        {
            CloseUpgradeRebootReminder();
        }

        private void CloseUpgradeRebootReminder()
        {
            HideUpgradeRebootReminder();
        }

        /// <summary>
        /// Shared by the custom and stats popups: onDialogClose is the matching Hide method, and
        /// eventParam is reported once the popup is visible. The dialog loads its page where the
        /// user cannot see it, sizes itself to the content, and only then moves to the bottom-right
        /// corner and becomes visible.
        /// </summary>
        private void ShowWebViewReminder(string id, Uri uri, WebViewDialog.OnDialogClose onDialogClose, IWebViewReminder reminder, string eventParam)
        {
            // An async void local function cannot pass exceptions to its caller, so the whole body
            // sits in the try block below.
            async void showDialogCoreAsync()
            {
                try
                {
                    if (!CppLibs.IsProductActivated())
                    {
                        return;
                    }
                    if (!ShowReminderPopups())
                    {
                        return;
                    }
                    if (mWebViewDialog != null)
                    {
                        Log.Event("Previous web view has not been closed");
                        return;
                    }

                    // With several screens, a property can skip the popup entirely. In that case
                    // no dialog is created and the failure flag keeps its previous value.
                    bool multipleScreens = System.Windows.Forms.Screen.AllScreens.Length > 1;
                    if (multipleScreens && CppLibs.GetPropertyBoolean("UserInteraction.AvoidWebViewIfMultipleScreens"))
                    {
                        Log.Event("Not showing WebView due to multiple screens");
                        return;
                    }

                    // Cleared before each attempt, so an earlier failure does not suppress the
                    // close report for this popup.
                    mFailedToShowWebViewDialog = false;
                    Log.Event($"Showing web view: {id} - {uri.ToString()}");
                    mWebViewDialog = new WebViewDialog(id, uri, onDialogClose);

                    // On several screens the dialog starts at the primary working area's top-left
                    // with zero size and manual sizing. On one screen it is shown off-screen
                    // beyond the bottom-right of all screens.
                    if (multipleScreens)
                    {
                        foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                        {
                            Log.Debug($"Screen working area:{screen.WorkingArea.ToString()}{(screen.Primary ? " (primary)" : "")}");
                        }
                        mWebViewDialog.SizeToContent = SizeToContent.Manual;
                        mWebViewDialog.Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
                        mWebViewDialog.Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
                        mWebViewDialog.Width = 0;
                        mWebViewDialog.Height = 0;
                        mWebViewDialog.Show();
                    }
                    else
                    {
                        Tray.ShowWindowOffScreen(mWebViewDialog);
                    }

                    // Wait for the dialog to load the page
                    bool readyForSnapping = await mWebViewDialog.WaitForPageToLoad();
                    if (!readyForSnapping)
                    {
                        mFailedToShowWebViewDialog = true;
                        mWebViewDialog.Close();
                        return;
                    }

                    // A failed resize aborts in the same way as a failed page load: the flag is
                    // set and the dialog is closed.
                    bool readyForResizing = await mWebViewDialog.SetSizeToContent();
                    if (!readyForResizing)
                    {
                        mFailedToShowWebViewDialog = true;
                        mWebViewDialog.Close();
                        return;
                    }

                    // Multi-screen dialogs switch to automatic sizing and wait 100 ms.
                    // Single-screen dialogs wait 3 s for the page's own sizing to settle.
                    if (multipleScreens)
                    {
                        mWebViewDialog.SizeToContent = SizeToContent.WidthAndHeight;
                        await System.Threading.Tasks.Task.Delay(100);
                    }
                    else
                    {
                        // This assumes that the js ui will update correctly if we
                        // wait until we're confident that all initial sizing operations
                        // are complete.
                        await System.Threading.Tasks.Task.Delay(3000);
                    }

                    // The dialog is placed 8 units from the corner once its final size is known.
                    // The hide and show that follow redisplay it at that position.
                    Tray.MoveWindowBottomRight(mWebViewDialog, 8);
                    mWebViewDialog.Hide();
                    mWebViewDialog.Show();

                    // The reminder records and reports the popup as shown only after it is on
                    // screen.
                    if (reminder != null)
                    {
                        reminder.RememberPopupShown(id);
                    }
                    ReportCustomPopupDisplay(id, eventParam);
                }
                catch (Exception e)
                {
                    Log.Error($"Exception showing web reminder: {e}");
                    mFailedToShowWebViewDialog = true;
                    if (mWebViewDialog != null) {
                        mWebViewDialog.Close();
                    }
                }
            }
            mThreads.InvokeOnUIThread(showDialogCoreAsync);
        }

        /// <summary>
        /// The popup is recorded and reported as closed only if it was actually shown. The dialog
        /// is always closed, disposed and cleared on the UI thread, which frees the shared slot for
        /// the next popup.
        /// </summary>
        private void HideWebViewReminder(string id, bool remindLater, IWebViewReminder reminder, string eventParam)
        {
            if (!mFailedToShowWebViewDialog)
            {
                if (reminder != null)
                {
                    reminder.RememberPopupClosed(id, remindLater);
                }
                ReportCustomPopupDisplay(id, eventParam);
            }

            mThreads.InvokeOnUIThread(() => {
                if (mWebViewDialog != null)
                {
                    mWebViewDialog.Close();
                    mWebViewDialog.Dispose();
                    mWebViewDialog = null;
                }
            });
        }

        /// <summary>
        /// Pairs the custom reminder with its own hide callback. Show reports "popup_shown" and
        /// hide reports "popup_closed".
        /// </summary>
        public void ShowCustomReminder(string id, Uri uri)
        {
            ShowWebViewReminder(id, uri, HideCustomReminder, mCustomReminder, "popup_shown");
        }

        public void HideCustomReminder(string id, bool remindLater)
        {
            HideWebViewReminder(id, remindLater, mCustomReminder, "popup_closed");
        }

        /// <summary>
        /// Same pairing for the stats reminder, which shares the single web view slot with custom
        /// popups.
        /// </summary>
        public void ShowStatsReminder(string id, Uri uri)
        {
            ShowWebViewReminder(id, uri, HideStatsReminder, mStatsReminder, "popup_shown");
        }

        public void HideStatsReminder(string id, bool remindLater)
        {
            HideWebViewReminder(id, remindLater, mStatsReminder, "popup_closed");
        }

        /// <summary>
        /// Returns the working area's corner in screen device pixels. MoveWindowBottomRight
        /// converts it to WPF units.
        /// </summary>
        public static System.Windows.Point GetPrimaryScreenBottomLeft()
        {
            System.Drawing.Rectangle primaryWorkingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            return new System.Windows.Point(primaryWorkingArea.Left, primaryWorkingArea.Bottom);
        }

        public static System.Windows.Point GetPrimaryScreenBottomRight()
        {
            System.Drawing.Rectangle primaryWorkingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            return new System.Windows.Point(primaryWorkingArea.Right, primaryWorkingArea.Bottom);
        }

        /// <summary>
        /// Takes the largest right and bottom edges over all screens. For example, two 1920x1080
        /// screens side by side give (3840, 1080), so a window whose top-left is there lies outside
        /// every screen. Because it starts at 0, screens left of or above the origin do not lower
        /// the result.
        /// </summary>
        public static System.Windows.Point GetOffscreenBottomRight()
        {
            double maxRight = 0.0;
            double maxBottom = 0.0;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (maxRight < screen.Bounds.Right)
                {
                    maxRight = screen.Bounds.Right;
                }
                if (maxBottom < screen.Bounds.Bottom)
                {
                    maxBottom = screen.Bounds.Bottom;
                }
            }
            return new System.Windows.Point(maxRight, maxBottom);
        }

        /// <summary>
        /// The window is shown after moving, so it gets a presentation source and a layout while
        /// staying invisible to the user.
        /// </summary>
        public static void ShowWindowOffScreen(System.Windows.Window window)
        {
            System.Windows.Point offScreenBottomRight = GetOffscreenBottomRight();
            window.Left = offScreenBottomRight.X;
            window.Top = offScreenBottomRight.Y;
            window.Show();
            window.WindowState = System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Converts the device-pixel corner into WPF units with the window's transform. For
        /// example, at 150% scale a working area ending at (1920, 1040) becomes (1280, 693.3), and
        /// a 400x300 window with gap 8 gets Left 872 and Top 385.3. Right-to-left UI cultures use
        /// the bottom-left corner instead. Without a presentation source the position stays
        /// unchanged, but the window is still made topmost.
        /// </summary>
        public static void MoveWindowBottomRight(System.Windows.Window window, int gap)
        {
            PresentationSource ps = PresentationSource.FromVisual(window);
            if ((ps != null) && (ps.CompositionTarget != null))
            {
                System.Windows.Media.Matrix matrix2d = ps.CompositionTarget.TransformFromDevice;
                if (System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
                {
                    System.Windows.Point bottomLeftDevice = matrix2d.Transform(Tray.GetPrimaryScreenBottomLeft());
                    Log.Debug($"Bottom Left is {bottomLeftDevice.ToString()}");
                    window.Left = bottomLeftDevice.X + gap;
                    window.Top = bottomLeftDevice.Y - window.ActualHeight - gap;
                }
                else
                {
                    System.Windows.Point bottomRightDevice = matrix2d.Transform(Tray.GetPrimaryScreenBottomRight());
                    Log.Debug($"Bottom Right is {bottomRightDevice.ToString()}");
                    window.Left = bottomRightDevice.X - window.ActualWidth - gap;
                    window.Top = bottomRightDevice.Y - window.ActualHeight - gap;
                }
            }
            window.Topmost = true;
        }

        /// <summary>
        /// Showing off-screen first gives the window a presentation source and real ActualWidth and
        /// ActualHeight, which the move needs.
        /// </summary>
        public static void ShowWindowBottomRight(System.Windows.Window window, int gap)
        {
            ShowWindowOffScreen(window);
            MoveWindowBottomRight(window, gap);
        }
    }
}
