/*
 * Entry point of a Windows tray helper that either runs one task chosen by its first command-line
 * argument and exits, or starts a single-instance tray application. The one-shot tasks show a
 * modal dialog (only if a native check allows it), show a toast notification built from a resource
 * string and the remaining arguments, or unregister toast notifications. The tray path takes a
 * named mutex so that a second instance exits at once, subscribes to toast activations, and runs
 * the Forms message loop until the tray context ends. While the loop runs, toast clicks come back
 * as type and action values, which open the console, turn off a reminder property or disable
 * logging.
 */
namespace QuaraTec {
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;
    using ValneMex;
    using Microsoft.Toolkit.Uwp.Notifications;

    static class Program {

        /// <summary>
        /// The "Local\" prefix puts the mutex in the session namespace, so single-instance
        /// enforcement is per user session, not machine-wide.
        /// </summary>
        const string kMutexName = "Local\\A409AAEC-E31C-40A9-BF18-EB86A71D74DE";

        /// <summary>
        /// Values matched against args[0]; the notification ones also serve as toast type tags, so
        /// a click on a toast can be routed back to the handler for that same notification.
        /// </summary>
        const string kWelcomeArg = "welcome";
        const string kUserOptInArg = "userOptIn";
        const string kUninstallFeedbackArg = "uninstallFeedback";
        const string kUninstallNotificationsArg = "uninstallNotifications";
        const string kNetworkPathNotify = "networkPathNotify";
        const string kCloudDriveNotify = "cloudDriveNotify";
        /// <summary>
        /// Type tags for the cloud drive toasts append the drive name, so each drive gets its own
        /// toast tag and its own dont-remind handler.
        /// </summary>
        const string kCloudDriveNotifyOneDrive = kCloudDriveNotify + "OneDrive";
        const string kCloudDriveNotifyGoogleDriveFS = kCloudDriveNotify + "GoogleDriveFS";
        /// <summary>
        /// The only second-argument values accepted for the cloud drive notification; any other
        /// value matches no branch and falls through to the tray start-up.
        /// </summary>
        const string kOneDrive = "OneDrive";
        const string kGoogleDriveFS = "Google Drive File Stream";
        const string kSecureDocumentsIntroDialog = "secureDocumentsIntro";

        const string kAttachmentCheckPending = "attachmentCheckPending";
        const string kAttachmentCheckClean = "attachmentCheckClean";
        const string kAttachmentCheckMalicious = "attachmentCheckMalicious";

        const string kMaliciousFileAccessDeniedNotification = "maliciousFileAccessDeniedNotification";
        const string kFileOperationBlockedNotification = "fileOperationBlockedNotification";

        /// <summary>
        /// Main's catch only covers its own thread, so this logs exceptions that reach the top of
        /// any other thread.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            Log.Exception("Unhandled exception on thread in current domain", e.ExceptionObject);
       }

        [STAThread]
        static void Main(string[] args) {
            Utils.RemoveCurrentDirFromDllSearchOrder();
            // Registered before the try block, so it is in place even if log initialisation or the
            // later steps throw.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            try {
                Log.Initialise();
                // Only Idle and BelowNormal are raised to Normal; a higher priority class is left
                // unchanged. The using block disposes the process handle.
                using (System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess()) {
                    if ((process.PriorityClass == System.Diagnostics.ProcessPriorityClass.Idle) ||
                            (process.PriorityClass == System.Diagnostics.ProcessPriorityClass.BelowNormal)) {
                        process.PriorityClass = System.Diagnostics.ProcessPriorityClass.Normal;
                    }
                }
                Utils.CheckInstallAndVersionAndEnabled(false);
                // Each recognised branch returns after its one task. An unknown argument, or a
                // known name with the wrong argument count (for example attachmentCheckClean with
                // two arguments), falls through to the single-instance tray start-up below.
                if (0 < args.Length) {
                    if (args[0] == kUninstallNotificationsArg) {
                        Log.Event("Unregister Windows notifications");
                        ToastNotificationManagerCompat.Uninstall();
                        return;
                    } else if (args[0] == kWelcomeArg) {
                        // When the native check returns false, the process exits without showing
                        // anything and without starting the tray.
                        if (CppLibs.ShouldShowWelcomeDialog()) {
                            Log.Event("Showing welcome dialog");
                            // Attempting to switch between windows when activated are 
                            // disallowed (https://msdn.microsoft.com/en-gb/library/ms686125.aspx).  
                            // Therefore, when we start the dialog we pass it the handle of the parent 
                            // (normally the browser) window that we will try to activate via SetForegroundWindow 
                            // once the dialog has fully loaded
                            var parentWindowArg = args.Length > 1 ? args[1] : "";
                            // A missing second argument becomes an empty string, which ShowDialog
                            // treats as no parent, so the dialog is shown topmost instead.
                            ShowDialog(new WelcomeDialog(), parentWindowArg);
                        }
                        return;
                    } else if (args[0] == kUserOptInArg) {
                        if (CppLibs.ShouldShowUserOptIn()) {
                            Log.Event("Showing user opt in dialog");
                            // Attempting to switch between windows when activated are 
                            // disallowed (https://msdn.microsoft.com/en-gb/library/ms686125.aspx).  
                            // Therefore, when we start the dialog we pass it the handle of the parent 
                            // (normally the browser) window that we will try to activate via SetForegroundWindow 
                            // once the dialog has fully loaded
                            var parentWindowArg = args.Length > 1 ? args[1] : "";
                            ShowDialog(new UserOptInDialog(), parentWindowArg);
                        }
                        return;
                    } else if (args[0] == kUninstallFeedbackArg) {
                        Log.Event("Showing uninstall reason dialog");
                        // Do not use ShowDialog(...) which will set the Topmost property to True -
                        // in this case the dialog shows up in the taskbar and did not seem to 
                        // receive mouse input when browser set as Topmost window albiet temporarily 
                        var win = new UninstallDialog();
                        // This is the window's own ShowDialog, so Topmost keeps its default value.
                        win.ShowDialog();
                        return;
                    } else if (args[0] == kNetworkPathNotify) {
                        Log.Event("Showing network path notification");
                        // The same tag goes to both the toast builder and ShowUpdatedToast;
                        // ToastNotification_OnActivated matches this tag to route a
                        // dontRemindAgain click to the right setting.
                        WindowsNotification.ShowUpdatedToast(WindowsNotification.MakeTemporaryOptionalToast(kNetworkPathNotify, Properties.Resources.NotifyNetworkPathWarn), kNetworkPathNotify, true);
                        return;
                    } else if (args.Length == 2 && args[0] == kCloudDriveNotify) {
                        // OneDrive passthrough
                        if (args[1] == kOneDrive) {
                            Log.Event("Showing OneDrive notification");
                            // The drive name from args[1] fills the placeholder in the shared
                            // warning text, so both drives reuse one resource string.
                            var message = string.Format(Properties.Resources.NotifyCloudDriveSyncWarn, args[1]);
                            WindowsNotification.ShowUpdatedToast(WindowsNotification.MakeTemporaryOptionalToast(kCloudDriveNotifyOneDrive, message), kCloudDriveNotifyOneDrive, true);
                            return;
                        }
                        // Google DriveFS passthrough
                        else if (args[1] == kGoogleDriveFS) {
                            Log.Event("Showing GoogleDrive notification");
                            var message = string.Format(Properties.Resources.NotifyCloudDriveSyncWarn, args[1]);
                            WindowsNotification.ShowUpdatedToast(WindowsNotification.MakeTemporaryOptionalToast(kCloudDriveNotifyGoogleDriveFS, message), kCloudDriveNotifyGoogleDriveFS, true);
                            return;
                        }
                    } else if (args.Length == 2 && args[0] == kSecureDocumentsIntroDialog) {
                        // Unlike the welcome and opt-in branches, this one needs exactly two
                        // arguments, so the parent window value is always present here.
                        if (CppLibs.ShouldShowSecureDocumentsIntro()) {
                            Log.Event("Showing Secure Documents Intro dialog");
                            // Attempting to switch between windows when activated are 
                            // disallowed (https://msdn.microsoft.com/en-gb/library/ms686125.aspx).  
                            // Therefore, when we start the dialog we pass it the handle of the parent 
                            // (normally the browser) window that we will try to activate via SetForegroundWindow 
                            // once the dialog has fully loaded
                            var parentWindowArg = args[1];
                            ShowDialog(new SecureDocumentsIntroDialog(), parentWindowArg);
                        }
                        return;
                    } else if (args.Length == 2 && args[0] == kAttachmentCheckPending) {
                        Log.Event("Showing attachment check pending notification");
                        // args[1] is inserted into the message text; the pending and clean
                        // notifications have separate tags, so each is updated on its own.
                        var message = string.Format(Properties.Resources.NotifyCheckPending, args[1]);
                        WindowsNotification.ShowUpdatedToast(WindowsNotification.MakeTemporaryToast(kAttachmentCheckPending, message), kAttachmentCheckPending, true);
                        return;
                    } else if (args.Length == 3 && args[0] == kAttachmentCheckClean) {
                        Log.Event("Showing attachment check pending notification");
                        var message = string.Format(Properties.Resources.NotifyCheckComplete, args[1]);
                        // Only the exact string "1" gives true; "0", "true" or "yes" all give
                        // false, which is passed as the third argument when the clean toast is
                        // built.
                        var show = (args[2] == "1");
                        WindowsNotification.ShowUpdatedToast(WindowsNotification.MakeTemporaryToast(kAttachmentCheckClean, message, show), kAttachmentCheckClean, true);
                        return;
                    } else if (args.Length == 2 && args[0] == kAttachmentCheckMalicious) {
                        Log.Event("Showing attachment check malicious notification");
                        var message = string.Format(Properties.Resources.NotifyCheckMalicious, args[1]);
                        // The malicious-file and blocked-operation notifications call
                        // ShowNewToast, whereas the pending and clean notifications above call
                        // ShowUpdatedToast.
                        WindowsNotification.ShowNewToast(WindowsNotification.MakeTemporaryToast(kAttachmentCheckMalicious, message), kAttachmentCheckMalicious, true);
                        return;
                    } else if (args.Length == 3 && args[0] == kMaliciousFileAccessDeniedNotification) {
                        Log.Event("Showing malicious file access denied notification");
                        // The format string takes two placeholders, filled from args[1] and
                        // args[2] in that order.
                        var message = string.Format(Properties.Resources.NotifyMaliciousFileAccessDenied, args[1], args[2]);
                        WindowsNotification.ShowNewToast(WindowsNotification.MakeTemporaryToast(kMaliciousFileAccessDeniedNotification, message), kMaliciousFileAccessDeniedNotification, true);
                        return;
                    } else if (args.Length == 2 && args[0] == kFileOperationBlockedNotification) {
                        Log.Event("Showing file operation blocked notification");
                        var message = string.Format(Properties.Resources.NotifyFileOperationBlocked, args[1]);
                        WindowsNotification.ShowNewToast(WindowsNotification.MakeTemporaryToast(kFileOperationBlockedNotification, message), kFileOperationBlockedNotification, true);
                        return;
                    }
                }

                // The using block encloses Application.Run, so this process keeps the mutex open
                // for as long as the tray app runs.
                using (Mutex mutex = new Mutex(false, kMutexName)) {
                    // A zero timeout tests ownership without waiting: if another process holds the
                    // mutex, WaitOne returns false at once and this instance exits.
                    if (!mutex.WaitOne(0, false)) {
                        Log.Info("Another QuaraTec instance is running. This will exit!");
                        return;
                    } else {
                        Log.Debug("QuaraTec will start Tray app");

                        // Forms requires both settings to be made before any control is created,
                        // so they come before the tray context is constructed.
                        System.Windows.Forms.Application.EnableVisualStyles();
                        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                        // Subscribed before the message loop starts, so toast clicks made while
                        // the tray runs are routed to ToastNotification_OnActivated.
                        ToastNotificationManagerCompat.OnActivated += ToastNotification_OnActivated;

                        using (Tray context = new Tray()) {
                            // Blocks until the tray context ends the message loop; the using block
                            // then disposes the tray before the mutex is disposed.
                            System.Windows.Forms.Application.Run(context);
                        }
                        Log.Debug("Tray app terminated");
                    }
                }
            } catch (Exception e) {
                // Catches exceptions from this thread, including those from the message loop;
                // after logging, Main returns and the process ends normally.
                Log.Error("Unhandled exception: " + e);
            }
        }

        /// <summary>
        /// When parentWindowArg parses as a long, the dialog is shown modal to that window through
        /// Utils.ShowModal and is not topmost. Otherwise the dialog is shown topmost on its own.
        /// For example, "12345" becomes IntPtr 12345, while "" or "abc" take the topmost path.
        /// </summary>
        static void ShowDialog(Window dialog, string parentWindowArg) {
            long hwnd;
            if (!string.IsNullOrEmpty(parentWindowArg) && long.TryParse(parentWindowArg, out hwnd)) {
                dialog.Topmost = false;
                Utils.ShowModal(dialog, new System.IntPtr(hwnd));
            } else {
                dialog.Topmost = true;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Each dont-remind helper sets one local boolean property to false. Any exception is
        /// logged and swallowed, so a failed write cannot end the tray app from inside a toast
        /// handler.
        /// </summary>
        static void NetworkPassThroughNotificationDontRemind() {
            try {
                CppLibs.SetProperty("Untrusted.NetworkPassthroughAlert", false, CppLibs.PropertyType.Local);
            } catch (Exception e) {
                Log.Error("Failed to set configuration: " + e);
            }
        }

        static void OneDrivePassThroughNotificationDontRemind() {
            try {
                CppLibs.SetProperty("Untrusted.OneDrivePassthroughAlert", false, CppLibs.PropertyType.Local);
            } catch (Exception e) {
                Log.Error("Failed to set configuration: " + e);
            }
        }

        static void GoogleDriveFSPassThroughNotificationDontRemind() {
            try {
                CppLibs.SetProperty("Untrusted.GoogleDriveFSPassthroughAlert", false, CppLibs.PropertyType.Local);
            } catch (Exception e) {
                Log.Error("Failed to set configuration: " + e);
            }
        }

        /// <summary>
        /// Turns off the attachment-check-complete reminder, which is the property behind the
        /// clean-attachment toast's dontRemindAgain action.
        /// </summary>
        static void AttachmentCheckCleanNotificationDontRemind() {
            try {
                CppLibs.SetProperty("Untrusted.AttachmentCheckCompleteAlert", false, CppLibs.PropertyType.Local);
            } catch (Exception e) {
                Log.Error("Failed to set configuration: " + e);
            }
        }

        /// <summary>
        /// Parses the activation argument into key/value pairs and acts only when both type and
        /// action are non-empty. The openConsole action is checked apart from the type, so it opens
        /// the console for any notification type. A dontRemindAgain action is then routed by type
        /// to one of the property helpers, and loggingReminder with disableLogging turns off
        /// logging. Any other combination is ignored.
        /// </summary>
        static void ToastNotification_OnActivated(ToastNotificationActivatedEventArgsCompat e) {
            Log.Debug("ToastNotification_OnActivated - " + e.Argument);

            ToastArguments args = ToastArguments.Parse(e.Argument);
            // TryGetValue leaves the value null when the key is missing, which the IsNullOrEmpty
            // checks below then reject.
            args.TryGetValue("type", out string type);
            args.TryGetValue("action", out string action);
            if (!string.IsNullOrEmpty(type) && !string.IsNullOrEmpty(action)) {
                // Action taken when anywhere on the notification is clicked or the circle '+' clicked (extended notification) 
                if (action == "openConsole") {
                    Utils.OpenDesktopConsole();
                }

                if (type == kNetworkPathNotify) {

                    if (action == "dontRemindAgain") {
                        NetworkPassThroughNotificationDontRemind();
                    } 
                    
                } else if (type == kCloudDriveNotifyOneDrive) {

                    if (action == "dontRemindAgain") {
                        OneDrivePassThroughNotificationDontRemind();
                    } 
                    

                } else if (type == kCloudDriveNotifyGoogleDriveFS) {

                    if (action == "dontRemindAgain") {
                        GoogleDriveFSPassThroughNotificationDontRemind();
                    } 

                } else if (type == kAttachmentCheckClean) {

                    if (action == "dontRemindAgain") {
                        AttachmentCheckCleanNotificationDontRemind();
                    }

                } else if (type == "loggingReminder") {

                    // Only the disableLogging action is handled for the logging reminder type;
                    // other actions on it do nothing beyond the openConsole check above.
                    if (action == "disableLogging") {
                        CppLibs.DisableLogging();
                    }
                }
            }
        }
    }
}
