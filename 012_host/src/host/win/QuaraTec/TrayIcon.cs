/*
 * Runs the tray side of the client as a WinForms ApplicationContext: a TrayController created in
 * the constructor fetches state in the background and calls back into ApplyState, HandleAction and
 * LoggingEnabled. Management-agent actions are turned into TrayAction descriptions, filtered by
 * the effective UI level and shown as a single WarningDialog. User-state changes are compared with
 * the previous state to start or stop the blocked-reboot reminder, while helper reminder objects
 * drive the welcome, kodiak, reboot and Sure Sense EULA popups through the show and hide delegates
 * passed to them. Dialog fields are read and written inside lambdas passed to mThreads, and each
 * is cleared to null when its popup closes so the next request builds a fresh one.
 */
using ValneMex;
using ManageabilityLib;
using System;
using System.Windows;
using System.Threading;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Forms;
using Properties = QuaraTec.Properties;
using Point = System.Windows.Point;
using Timer = System.Threading.Timer;

namespace QuaraTec
{
    public enum SureSenseStatus
    {
        None,
        Unprotected,
        NeedsAttention,
        Protected
    }

    public enum TrayIconType
    {
        Protected,
        Unprotected
    };

    public class TrayIcon : ApplicationContext, ITray
    {
        /// <summary>
        /// Dispatcher shared by every method that touches dialog fields; it is initialised in the
        /// constructor before the controller receives it, so controller callbacks can already queue
        /// work onto the UI thread.
        /// </summary>
        private Threads mThreads = new Threads();

        // IMPORTANT: Changes to the order of these variables may require changes
        //            in the Dispose() method. Explicitly disposing of objects 
        //            within this class has caused problems since multiple objects
        //            try to dispose of the same object (in disposed state) 
        //            causing an unhandled exception. 
        private ITrayController mController;

        /// <summary>
        /// The one warning popup shown for management-agent actions; null means no popup is open,
        /// and HandleAction replaces it only when a different action arrives.
        /// </summary>
        private WarningDialog mWarningDialog = null;

        private ReminderDialog mLoggingReminderDialog = null;

        private ReminderDialog mWelcomeReminderDialog = null;
        private ReminderDialog mKodiakReminderDialog = null;

        private ReminderDialog mBlockedRebootReminderDialog = null;
        private ReminderDialog mUpgradeRebootReminderDialog = null;
        private SureSenseUpgradeEulaDialog mSureSenseUpgradeEulaDialog = null;

        /// <summary>
        /// Both product flags are read once, when the TrayIcon is constructed.
        /// </summary>
        private bool mEnterpriseProduct = CppLibs.IsEnterpriseProduct();
        private bool mProProduct = CppLibs.IsProProduct();

        // Last state received from controller
        private BrUserState mLastUserState = null;
        /// <summary>
        /// Kept together with mLastUserState so that RefreshState can replay the last pair through
        /// UpdateState.
        /// </summary>
        private BrHealthStatus mLastHealthStatus = null;

        // Used to check when show welcome dialog changes from true to false and
        // close the dialog if needed
        private Timer mWelcomeCheckTimer;

        // class to help with the welcome reminder popup window
        private WelcomeReminder mWelcomeReminder;

        // class to help with the kodiak welcome
        private KodiakReminder mKodiakReminder;

        // class to help with the blocked reboot popup window
        private BlockedRebootReminder mBlockedRebootReminder;

        // class to help with the upgrade reboot popup window
        private UpgradeRebootReminder mUpgradeRebootReminder;

        // class to help with the Sure Sense upgrade EULA popup window
        private SureSenseUpgradeEulaReminder mSureSenseUpgradeEulaReminder;

        private UserLanguageChecker mUserLanguageChecker;

        /// <summary>
        /// Construction order matters: the threads helper must be initialised with a control before
        /// the controller starts fetching, because StartFetchingState is given mThreads.
        /// </summary>
        public TrayIcon()
        {
            // The control handed to Init is created on the thread running this constructor.
            mThreads.Init(new System.Windows.Forms.Control());

            mController = new TrayController(this);

            mController.StartFetchingState(mThreads);

            // The timer is created disabled (both due time and period infinite);
            // ShowWelcomeReminder arms it and HideWelcomeReminder disarms it again.
            mWelcomeCheckTimer = new Timer(WelcomeCheckCallback, null, Timeout.Infinite, Timeout.Infinite);
            // Each reminder helper receives this class's show and hide methods as delegates, so it
            // decides when to call them while this class owns the actual dialogs.
            mWelcomeReminder = new WelcomeReminder(ShowWelcomeReminder);
            mKodiakReminder = new KodiakReminder(ShowKodiakReminder);
            mBlockedRebootReminder = new BlockedRebootReminder(ShowBlockedRebootReminder, HideBlockedRebootReminder);
            mUpgradeRebootReminder = new UpgradeRebootReminder(ShowUpgradeRebootReminder, HideUpgradeRebootReminder);
            mSureSenseUpgradeEulaReminder = new SureSenseUpgradeEulaReminder(ShowSureSenseUpgradeEulaReminder, HideSureSenseUpgradeEulaReminder);

            mUserLanguageChecker = new UserLanguageChecker();
        }

        /// <summary>
        /// Converts the integer returned by the native library straight into the UILevel enum used
        /// by ShouldShowPopup.
        /// </summary>
        private static UILevel GetUILevel()
        {
            return (UILevel)CppLibs.GetEffectiveUILevel();
        }

        /// <summary>
        /// Every reminder Show method returns early when this is false, so no reminder dialog is
        /// created at all.
        /// </summary>
        private static bool ShowReminderPopups()
        {
            return CppLibs.AllowReminderPopups();
        }

        /// <summary>
        /// Shutdown first stops the controller's state fetching so no further callbacks arrive,
        /// then releases the language checker, then lets ApplicationContext finish its own
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // NOTE: Do not explicitly dispose of member objects

            mController.StopFetchingState();

            mUserLanguageChecker.Dispose();

            base.Dispose(disposing);
        }

        public void OnReady()
        {
        }

        /// <summary>
        /// Used as the welcome reminder's action button; when the desktop console is not allowed
        /// the click does nothing.
        /// </summary>
        private void OpenDesktopConsole()
        {
            if (CppLibs.AllowDesktopConsole()) mController.OpenDesktopConsole();
        }

        public void LoggingReminderClicked()
        {
            mController.DisableLogging();
        }

        public void RebootReminderClicked()
        {
            mController.RebootMachine();
        }

        /// <summary>
        /// Builds the popup for MAAT_InitBlocked: null when the user was already initialized, a
        /// plain informational warning when this version is current, otherwise a prompt offering a
        /// restart or close.
        /// </summary>
        private TrayAction CreateInitFailedBlockedTrayAction(BrManagementAgentAction action)
        {
            // If the user has been initialized previously then we don't show the init-failed dialog.
            if (mLastUserState != null && mLastUserState.CurrentUserInitialized) return null;

            // A version that is not current gets the restart prompt, whose Confirm reboots through
            // the controller and whose Cancel only logs.
            if (Utils.IsThisVersionCurrent())
            {
                return new TrayAction(action)
                {
                    Confirm = OnWarningPopupConfirmed,
                    Caption = Properties.Resources.DialogInitFailedHeader,
                    Text = Properties.Resources.DialogInitFailedDesc
                };
            }
            else
            {
                return new TrayAction(action)
                {
                    Confirm = OnRestartPressed,
                    Cancel = OnPostponePressed,
                    ConfirmButtonText = Properties.Resources.ReminderRestartButton,
                    CancelButtonText = Properties.Resources.ReminderCloseButton,
                    Caption = Properties.Resources.DialogInitRebootHeader,
                    Text = Properties.Resources.DialogInitRebootDesc
                };
            }
        }

        /// <summary>
        /// Builds the popup for MAAT_TemplateCreateBlocked from the first permanent reason or, when
        /// there is none, the first transient reason, formatted into the initial or
        /// re-initialisation template; some reasons suppress the popup by returning null.
        /// </summary>
        private TrayAction CreateTemplateCreateBlockedTrayAction(BrManagementAgentAction action)
        {
            string header = Properties.Resources.DialogInitBlockedHeader;
            string template = Properties.Resources.DialogInitBlockedDesc_Fmt;

            // A user who was initialized before gets the re-initialisation header and template
            // instead of the first-time ones.
            if (mLastUserState != null && mLastUserState.CurrentUserInitialized)
            {
                header = Properties.Resources.DialogReInitBlockedHeader;
                template = Properties.Resources.DialogReInitBlockedDesc_Fmt;
            }

            // This fallback text is used when the action carries no blocked reasons at all.
            string desc = Properties.Resources.OpenDesktopConsoleForDetails;

            bool transientReason = false;
            bool upgradeBasedTransientReason = false;

            // Permanent reasons take priority; only index 0 of either list is formatted, so any
            // further reasons are ignored.
            if (action.TemplateBlockedPermanentReasons.Count > 0)
            {
                BlockedPermanentFlags reason = action.TemplateBlockedPermanentReasons[0];
                desc = String.Format(template, BlockedFlags.GetBlockedPermanentString(reason));
                // A permanent NotCompatible reason sets this flag, which makes the method return
                // null below.
                transientReason = (reason == BlockedPermanentFlags.NotCompatible);
            }
            else if (action.TemplateBlockedTransientReasons.Count > 0)
            {
                BlockedTransientFlags reason = action.TemplateBlockedTransientReasons[0];
                desc = String.Format(template, BlockedFlags.GetBlockedTransientString(reason));
                upgradeBasedTransientReason =
                    (reason == BlockedTransientFlags.SogSigningUpgradeRequired);
            }


            // Outcomes: NotCompatible gives null; SogSigningUpgradeRequired gives a restart prompt
            // on a non-current version, a network-problem warning when the channel update check
            // reports NetworkProblem, and null otherwise; every other reason falls through to the
            // generic warning.
            if (transientReason)
            {
                return null;
            }
            else if (upgradeBasedTransientReason)
            {
                if (!Utils.IsThisVersionCurrent())
                {
                    return new TrayAction(action)
                    {
                        Confirm = OnRestartPressed,
                        Cancel = OnPostponePressed,
                        ConfirmButtonText = Properties.Resources.ReminderRestartButton,
                        CancelButtonText = Properties.Resources.ReminderCloseButton,
                        Caption = Properties.Resources.DialogIncompatibleOsNeedsRebootHeader,
                        Text = Properties.Resources.DialogIncompatibleOsNeedsRebootDesc
                    };
                }
                else
                {
                    // Only a NetworkProblem result from the channel update check keeps the popup,
                    // replacing both header and description with the network-problem texts.
                    var updateStatus = Utils.ChannelUpdateStatus();
                    if (updateStatus == Utils.OsIncompatibleExcuse.NetworkProblem)
                    {
                        header = Properties.Resources.DialogIncompatibleOsNetworkProblemHeader;
                        desc = Properties.Resources.DialogIncompatibleOsNetworkProblemDesc;
                    }
                    else
                        return null;
                }
            }

            // The generic warning only logs when confirmed and has no cancel handler.
            return new TrayAction(action)
            {
                Confirm = OnWarningPopupConfirmed,
                Caption = header,
                Text = desc
            };
        }

        /// <summary>
        /// Entry point for controller actions; the work of deciding and showing runs on the UI
        /// thread, and a null TrayAction there means any open warning popup is closed.
        /// </summary>
        public void HandleAction(BrManagementAgentAction action)
        {
            TrayAction trayAction = null;

            // A null action leaves trayAction null, so the lambda below closes the current warning
            // popup.
            if (action != null)
            {
                switch (action.Action)
                {
                    case ManagementAgentActionType.MAAT_InitBlocked:
                        // If we didn't get an initialization error, then we're blocked
                        trayAction = CreateInitFailedBlockedTrayAction(action);
                        break;
                    case ManagementAgentActionType.MAAT_TemplateCreateBlocked:
                        // If we got any blocked reasons, don't show most dialogs
                        trayAction = CreateTemplateCreateBlockedTrayAction(action);
                        break;
                    default:
                        // Action types other than the two handled ones return immediately and
                        // leave any open warning popup as it is.
                        return;
                }
            }

            // The explicit System.Action cast picks the Action overload of InvokeOnUIThread for
            // the lambda.
            mThreads.InvokeOnUIThread((System.Action)(() =>
            {
                // A null result, either from a null action or from a create method that suppressed
                // the popup, closes whatever warning is open.
                if (trayAction == null)
                {
                    HideWarningPopup();
                    return;
                }

                // Nothing is shown while the product is not activated or isolation is passive, but
                // an existing popup stays open.
                if (!CppLibs.IsProductActivated() || CppLibs.IsIsolationPassive()) return;

                if (ShouldShowPopup(trayAction))
                {
                    // An open popup for the same action is left in place so it does not flicker;
                    // an open popup for a different action is closed before the new one is
                    // created.
                    if (ShowingWarningPopup())
                    {
                        if (!mWarningDialog.IsShowing(trayAction))
                        {
                            HideWarningPopup();
                        }
                        else
                        {
                            return; // just skip showing the popup
                        }

                    }
                    // Create is safe since our own on-close method will set the local 
                    // variable to null.
                    Log.Event(string.Format("Showing dialog for trayAction: {0} - {1}", trayAction.Caption, trayAction.Text));
                    mWarningDialog = new WarningDialog(trayAction);
                    mWarningDialog.Popup();
                }
            }));

        }

        private void OnWarningPopupConfirmed()
        {
            Log.Debug("User confirmed warning dialog");
        }

        private void OnRestartPressed()
        {
            Log.Debug("User pressed restart");
            mController.RebootMachine();
        }

        private void OnPostponePressed()
        {
            Log.Debug("User pressed postpone");
        }

        /// <summary>
        /// Reports whether a warning popup is open and not already closing, reading mWarningDialog
        /// synchronously through the UI thread and returning its bool result to the caller.
        /// </summary>
        public bool ShowingWarningPopup()
        {
            return mThreads.SyncInvokeOnUIThread<bool>((() =>
            {
                // NOTE: We access the member var of an interactive/notification dialog
                // from the UI thread
                if (mWarningDialog == null || mWarningDialog.PopupClosing) return false;
                return true;
            }));
        }

        /// <summary>
        /// The field is cleared even when Close does nothing, so a later HandleAction always
        /// creates a new dialog.
        /// </summary>
        private void HideWarningPopup()
        {
            // Close is safe since the on-close event will set the local
            // variable to null.
            if (mWarningDialog != null) mWarningDialog.Close();
            mWarningDialog = null;
        }

        /// <summary>
        /// Maps the effective UI level to a yes or no for the action's importance; for example at
        /// WarningsOnly an ERROR or WARNING action shows and any other importance does not, while
        /// None shows nothing and unknown levels show everything.
        /// </summary>
        private bool ShouldShowPopup(TrayAction action)
        {
            BrManagementAgentAction.Importance importance = action.GetImportance();

            switch (GetUILevel())
            {
                case UILevel.None:
                    return false;
                case UILevel.ErrorsOnly:
                    return (importance == BrManagementAgentAction.Importance.ERROR);
                case UILevel.WarningsOnly:
                    return (importance == BrManagementAgentAction.Importance.ERROR ||
                            importance == BrManagementAgentAction.Importance.WARNING);

                case UILevel.DefaultAllEvents:
                case UILevel.All:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Acts only on edges: the reminder starts when RestartRequired appears in a
        /// BlockedTransient state's reasons and stops when it disappears, so repeated identical
        /// states neither restart nor stop it.
        /// </summary>
        private void CheckBlockedRebootReminderRequired(BrUserState prevState, BrUserState state)
        {
            // detect changes between states that show/hide the reboot reminder popup

            bool transientReason = false;
            if (state is BrUserStateBlockedTransient)
            {
                // A null Reasons list compares as not equal to true, so it counts as no restart
                // reason.
                transientReason = (state as BrUserStateBlockedTransient).Reasons
                    ?.Contains(BlockedTransientFlags.RestartRequired) == true;
            }

            // On the first state prevState is null, so prevReason is false and a first state that
            // already needs a restart starts the reminder.
            bool prevReason = false;
            if (prevState is BrUserStateBlockedTransient)
            {
                prevReason = (prevState as BrUserStateBlockedTransient).Reasons
                    ?.Contains(BlockedTransientFlags.RestartRequired) == true;
            }

            if (prevReason && !transientReason)
            {
                // remove blocked reboot reminder
                mBlockedRebootReminder.Stop();
            }
            else if (!prevReason && transientReason)
            {
                // show blocked reboot reminder
                mBlockedRebootReminder.Start();
            }
        }

        /// <summary>
        /// Called by the controller with fresh state; the update itself is queued onto the UI
        /// thread.
        /// </summary>
        public void ApplyState(BrUserState state, BrHealthStatus health)
        {
            mThreads.InvokeOnUIThread(() =>
            {
                UpdateState(state, health);
            });
        }

        /// <summary>
        /// Replays the last stored state; before any ApplyState both values are null and
        /// UpdateState ignores them.
        /// </summary>
        public void RefreshState()
        {
            mThreads.InvokeOnUIThread(() =>
            {
                UpdateState(mLastUserState, mLastHealthStatus);
            });
        }

        /// <summary>
        /// Stores the new state and health and then compares the new state with the one it replaces
        /// to drive the blocked-reboot reminder.
        /// </summary>
        private void UpdateState(BrUserState state, BrHealthStatus health)
        {
            mThreads.InvokeOnUIThread((() =>
            {
                // A null state or null health is dropped entirely and leaves the stored values
                // unchanged.
                if (state == null || health == null) return;

                BrUserState prevState = mLastUserState;
                mLastUserState = state;
                mLastHealthStatus = health;

                lock (this)
                {
                    CheckBlockedRebootReminderRequired(prevState, state);
                }
            }));
        }

        /// <summary>
        /// Called by the controller with the logging state; true shows the reminder and false
        /// closes it.
        /// </summary>
        public void LoggingEnabled(bool enabled)
        {
            if (enabled)
            {
                ShowLoggingReminder();
            }
            else
            {
                HideLoggingReminder();
            }
        }

        private void ShowLoggingReminder()
        {
            mThreads.InvokeOnUIThread((() =>
            {
                if (!CppLibs.IsProductActivated()) return;
                if (!ShowReminderPopups()) return;

                // Only one logging reminder exists at a time; a second request while it is open
                // only logs.
                if (mLoggingReminderDialog == null)
                {
                    Log.Event("Showing logging reminder");

                    // The disable button's label is inserted into the reminder text, so the text
                    // names the button that calls LoggingReminderClicked.
                    var text = String.Format(Properties.Resources.LoggingReminder, Properties.Resources.LoggingReminderDisableButton);
                    mLoggingReminderDialog = new WolfSecurityReminderDialog(text);
                    mLoggingReminderDialog.SetAction(Properties.Resources.LoggingReminderDisableButton, LoggingReminderClicked);
                    mLoggingReminderDialog.SetClose(ValneMex.Properties.Resources.Response_Close, CloseLoggingReminder);
                    mLoggingReminderDialog.ShowBottomRight();

                }
                else
                {
                    Log.Event("Previous logging reminder has not been closed");
                }
            }));
        }

        private void HideLoggingReminder()
        {
            mThreads.InvokeOnUIThread((() =>
            {
                if (mLoggingReminderDialog != null) mLoggingReminderDialog.ClosePopup();
                mLoggingReminderDialog = null;
            }));
        }

        /// <summary>
        /// The dontRemindAgain value is not used here; closing simply hides the reminder.
        /// </summary>
        private void CloseLoggingReminder(bool? dontRemindAgain)
        {
            HideLoggingReminder();
        }

        /// <summary>
        /// Runs from the System.Threading.Timer, so it is not on the UI thread; HideWelcomeReminder
        /// queues its work onto the UI thread.
        /// </summary>
        public void WelcomeCheckCallback(object o)
        {
            if (!CppLibs.ShouldShowWelcomeDialog())
                HideWelcomeReminder();
        }

        /// <summary>
        /// Unlike the other reminders, the welcome reminder checks neither activation nor
        /// isolation, only whether reminder popups are allowed.
        /// </summary>
        private void ShowWelcomeReminder()
        {
            mThreads.InvokeOnUIThread((() =>
            {
                if (!ShowReminderPopups()) return;

                if (mWelcomeReminderDialog == null)
                {
                    Log.Event("Showing welcome reminder");

                    mWelcomeReminderDialog = new WolfSecurityReminderDialog(Properties.Resources.WelcomePopup_Text);
                    mWelcomeReminderDialog.SetAction(Properties.Resources.WelcomePopup_OpenConsole, OpenDesktopConsole);
                    mWelcomeReminderDialog.SetClose("", CloseWelcomeReminder);
                    mWelcomeReminderDialog.ShowBottomRight();
                }
                else
                {
                    Log.Event("Previous welcome reminder has not been closed");
                }

                // Arms the check every 10000 ms (first after 10 s), so the dialog closes once the
                // native library stops asking for the welcome dialog; this runs even when a
                // previous dialog is still open.
                mWelcomeCheckTimer.Change(10000, 10000);
            }));
        }

        /// <summary>
        /// Closes the dialog, clears the field and disarms the timer so the callback stops running.
        /// </summary>
        private void HideWelcomeReminder()
        {
            mThreads.InvokeOnUIThread((() =>
            {
                if (mWelcomeReminderDialog != null) mWelcomeReminderDialog.ClosePopup();
                mWelcomeReminderDialog = null;
                mWelcomeCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }));
        }

        private void CloseWelcomeReminder(bool? dontRemindAgain)
        {
            HideWelcomeReminder();
        }

        /// <summary>
        /// Shown only when the product is activated, isolation is not passive and reminder popups
        /// are allowed.
        /// </summary>
        private void ShowKodiakReminder()
        {
            mThreads.InvokeOnUIThread(() =>
            {
                if (!CppLibs.IsProductActivated() || CppLibs.IsIsolationPassive()) return;
                if (!ShowReminderPopups()) return;

                if (mKodiakReminderDialog == null)
                {
                    Log.Event("Showing kodiak welcome");

                    mKodiakReminderDialog = new WolfSecurityReminderDialog(Helpers.SplitStringLines(Properties.Resources.KodiakDialogText));
                    mKodiakReminderDialog.SetClose(ValneMex.Properties.Resources.Response_OK, CloseKodiakReminder);
                    mKodiakReminderDialog.ShowBottomRight();
                }
                else
                {
                    Log.Event("Previous kodiak reminder has not been closed");
                }
            });
        }

        /// <summary>
        /// The helper's UpdateState is called on the calling thread before the dialog is closed on
        /// the UI thread.
        /// </summary>
        private void CloseKodiakReminder(bool? dontRemindAgain)
        {
            if (mKodiakReminder != null) mKodiakReminder.UpdateState();
            mThreads.InvokeOnUIThread(() =>
            {
                if (mKodiakReminderDialog != null) mKodiakReminderDialog.ClosePopup();
                mKodiakReminderDialog = null;
            });
        }

        /// <summary>
        /// Started by BlockedRebootReminder when CheckBlockedRebootReminderRequired sees the
        /// restart reason appear; the action button reboots the machine through the controller.
        /// </summary>
        private void ShowBlockedRebootReminder()
        {
            mThreads.InvokeOnUIThread(() =>
            {
                if (!CppLibs.IsProductActivated() || CppLibs.IsIsolationPassive()) return;
                if (!ShowReminderPopups()) return;

                if (mBlockedRebootReminderDialog == null)
                {
                    Log.Event("Showing blocked reboot reminder");

                    mBlockedRebootReminderDialog = new WolfSecurityReminderDialog(Properties.Resources.RebootReminderDescBlocked);
                    mBlockedRebootReminderDialog.SetAction(Properties.Resources.ReminderRestartButton, RebootReminderClicked);
                    mBlockedRebootReminderDialog.SetClose(ValneMex.Properties.Resources.Response_Close, HideBlockedRebootReminder);
                    // This is the only reminder here that offers the don't-remind-again option,
                    // and its choice reaches HideBlockedRebootReminder when the popup closes.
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
        /// Serves as both the close callback and the helper's hide delegate; the dontRemindAgain
        /// value goes to the helper before the popup is closed on the UI thread.
        /// </summary>
        private void HideBlockedRebootReminder(bool? dontRemindAgain)
        {
            if (mBlockedRebootReminder != null) mBlockedRebootReminder.UpdateState(dontRemindAgain);
            mThreads.InvokeOnUIThread(() =>
            {
                if (mBlockedRebootReminderDialog != null)
                {
                    mBlockedRebootReminderDialog.ClosePopup();
                    mBlockedRebootReminderDialog = null;
                }
            });
        }

        /// <summary>
        /// Driven by UpgradeRebootReminder; it needs only activation and allowed reminder popups,
        /// and its action button reboots the machine.
        /// </summary>
        private void ShowUpgradeRebootReminder()
        {
            mThreads.InvokeOnUIThread(() =>
            {
                if (!CppLibs.IsProductActivated()) return;
                if (!ShowReminderPopups()) return;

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
        /// Updates the helper state first, then closes and clears the dialog on the UI thread.
        /// </summary>
        private void HideUpgradeRebootReminder()
        {
            if (mUpgradeRebootReminder != null) mUpgradeRebootReminder.UpdateState();
            mThreads.InvokeOnUIThread(() =>
            {
                if (mUpgradeRebootReminderDialog != null)
                {
                    mUpgradeRebootReminderDialog.ClosePopup();
                    mUpgradeRebootReminderDialog = null;
                }
            });
        }

        /// <summary>
        /// Adapts the close callback signature, which carries dontRemindAgain, to the parameterless
        /// hide path; the value is discarded.
        /// </summary>
        private void CloseUpgradeRebootReminder(bool? dontRemindAgain)
        {
            CloseUpgradeRebootReminder();
        }

        private void CloseUpgradeRebootReminder()
        {
            HideUpgradeRebootReminder();
        }


        /// <summary>
        /// The EULA dialog is given the controller and its own hide callback instead of the
        /// SetAction and SetClose calls used by the other reminders.
        /// </summary>
        private void ShowSureSenseUpgradeEulaReminder()
        {
            mThreads.InvokeOnUIThread(() =>
            {
                if (!CppLibs.IsProductActivated()) return;
                if (!ShowReminderPopups()) return;

                if (mSureSenseUpgradeEulaDialog == null)
                {
                    Log.Event("Showing Sure Sense upgrade EULA reminder");

                    mSureSenseUpgradeEulaDialog = new SureSenseUpgradeEulaDialog(mController, HideSureSenseUpgradeEulaReminder);
                    mSureSenseUpgradeEulaDialog.Show();
                }
                else
                {
                    Log.Event("Previous Sure Sense upgrade EULA reminder has not been closed");
                }
            });
        }

        /// <summary>
        /// Same pattern as the other hide methods: the helper is updated before the dialog is
        /// closed and the field cleared on the UI thread.
        /// </summary>
        private void HideSureSenseUpgradeEulaReminder()
        {
            if (mSureSenseUpgradeEulaReminder != null) mSureSenseUpgradeEulaReminder.UpdateState();
            mThreads.InvokeOnUIThread(() =>
            {
                if (mSureSenseUpgradeEulaDialog != null)
                {
                    mSureSenseUpgradeEulaDialog.Close();
                    mSureSenseUpgradeEulaDialog = null;
                }
            });
        }

        /// <summary>
        /// Returns the bottom-right corner of the primary screen's working area, which leaves out
        /// the taskbar.
        /// </summary>
        public static System.Windows.Point GetPrimaryScreenBottomRight()
        {
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            return new Point(workingArea.Right, workingArea.Bottom);
        }

        /// <summary>
        /// Takes the largest Right and largest Bottom over all screens, e.g. a 1920x1080 screen at
        /// (0,0) and a 2560x1440 screen at (1920,0) give (4480,1440); a window placed there starts
        /// outside every screen.
        /// </summary>
        public static Point GetOffscreenBottomRight()
        {
            double resultX = 0;
            double resultY = 0;

            foreach (var screen in Screen.AllScreens)
            {
                var location = screen.Bounds;
                if (resultX < location.Right) resultX = location.Right;
                if (resultY < location.Bottom) resultY = location.Bottom;
            }

            return new Point(resultX, resultY);
        }

        /// <summary>
        /// Shows the window off screen first so WPF lays it out and gives it a presentation source,
        /// then moves it to the primary working area's bottom-right corner, gap units in from both
        /// edges.
        /// </summary>
        public static void ShowWindowBottomRight(System.Windows.Window window, int gap)
        {
            Point offscreen = GetOffscreenBottomRight();
            window.Left = offscreen.X;
            window.Top = offscreen.Y;
            // Show must come before the measurements below, because ActualWidth, ActualHeight and
            // the composition target are only available once the window is shown.
            window.Show();
            window.WindowState = System.Windows.WindowState.Normal;
            // Without a presentation source or composition target the window stays at the
            // off-screen position.
            PresentationSource source = PresentationSource.FromVisual(window);
            if (source != null && source.CompositionTarget != null)
            {
                // The working area is treated as device pixels and converted to WPF
                // device-independent units, e.g. at 150% scaling a 1920x1040 corner becomes (1280,
                // 693.33).
                Matrix transform = source.CompositionTarget.TransformFromDevice;
                Point pixelResult = transform.Transform(GetPrimaryScreenBottomRight());
                // Continuing the example, a 300x100 window with a gap of 10 gets Left 970 and Top
                // 583.33.
                window.Left = pixelResult.X - window.ActualWidth - gap;
                window.Top = pixelResult.Y - window.ActualHeight - gap;
            }
            // Topmost is set last, after positioning, keeping the popup above other windows.
            window.Topmost = true;
        }
        
    }

}
