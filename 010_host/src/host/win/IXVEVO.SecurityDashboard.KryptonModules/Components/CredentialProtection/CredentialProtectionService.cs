/*
 * Polls credential protection state on each fast timer tick and pushes visibility, health, status
 * messages, statistics, a tray menu entry and logging status to the host. It caches the last value
 * sent for most of these so the host is called only on change. Start runs one tick synchronously
 * and then subscribes to ITimerService.OnFastTick. Visibility and the tray entry are refreshed on
 * every tick; health is refreshed while the integration is allowed; messages, enable state,
 * settings, statistics and logging are refreshed only on the first tick and while the console
 * window is open. The settings view model reads Enabled, CanEnable and AppPackSummary when
 * OnStateChanged or OnSettingChanged fire, and EnableDisable applies a change through the elevated
 * APIs and then writes the extension state property that later ticks read.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.Honeycomb.Sdk.Win10.Logging.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using ValneMexCppLibs = ValneMex.CppLibs;
using ValneMexLog = ValneMex.Log;
using ValneMexUtils = ValneMex.Utils;
using Res = ValneMex.Properties.Resources;
using System.Windows;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using Resources = IXVEVO.SecurityDashboard.KryptonModules.Resources.Resources;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection
{
    /// <summary>
    /// Implementation of service.
    /// </summary>
    internal class CredentialProtectionService : IStartWhenHostReady, ICredentialProtectionService
    {
        /// <summary>
        /// Raised synchronously by the tick or by the edit callback; the settings view model
        /// listens to both events only while it is active.
        /// </summary>
        public event EventHandler OnStateChanged;
        public event EventHandler OnSettingChanged;
        /// <summary>
        /// Read once per service instance and reused on every tick, whereas the static
        /// ShouldShowModule queries it again on each call.
        /// </summary>
        private readonly bool IsProProduct = ValneMexCppLibs.IsProProduct();

        // Extension state values
        private const int ExtensionStateDisabled = 0;
        private const int ExtensionStateEnabled = 1;
        /// <summary>
        /// State 5 has no case of its own in UpdateHealth, so it falls to the default Unknown
        /// warning; IsCredentialProtectionEnabled treats it, like 9, as not enabled.
        /// </summary>
        private const int ExtensionStateDisabledReasonUnknown = 5;
        private const int ExtensionStateUserDisabled = 9;
        private const int ExtensionStateNotSupported = 256;

        // Injected
        private readonly IModuleLogger<CredentialProtectionModule> mModuleLogger;
        private readonly IModuleUpdateState mModuleUpdateState;
        private readonly IModuleUpdateHealth mModuleUpdateHealth;
        private readonly IModuleContextMenu mModuleContextMenu;
        private readonly IChildWindowManager mChildWindowManager;
        private readonly IConsoleWindowService mConsoleWindowService;
        private readonly ICredentialProtectionElevatedApis mElevatedApis;
        private readonly ITimerService mTimerService;

        /// <summary>
        /// While UserIsEditingValue is true, polled values are not written into this field; its
        /// callback forces a state-changed notification.
        /// </summary>
        private EditableValue<bool> mEnabled;
        private bool mCanEnable = false;
        /// <summary>
        /// Both of these are null until the first push, so the first UpdateModuleVisibility and the
        /// first UpdateHealth always report to the host.
        /// </summary>
        private ModuleState? mPrevModuleState = null;
        private ApplicationHealth? mPrevAppHealth = null;
        /// <summary>
        /// Starts at -1 so that the first read normally differs and the statistics text is sent; if
        /// the property itself reads -1, nothing is sent.
        /// </summary>
        private int mSitesProtected = -1;
        private string mLastStatusStr = "";

        private enum TrayMenuItemState
        {
            ShowEnable,
            ShowDisable,
            NotShown,
        }

        /// <summary>
        /// Starts as NotShown, so when the first tick also computes NotShown, no removal call is
        /// made.
        /// </summary>
        private TrayMenuItemState mTrayMenuItemState = TrayMenuItemState.NotShown;
        private string mAppPackSummary = "";

        private LoggingStatus mLoggingStatus;

        /// <summary>
        /// Forces one full update on the first tick even when the console is closed. It stays true
        /// until a tick completes every update, so a tick that throws before then is retried in
        /// full.
        /// </summary>
        private bool mFirstUpdate = true;

        /// <summary>
        /// Instantiates a Credential Protection service object.
        /// </summary>
        /// <param name="moduleLogger">Module logger.</param>
        /// <param name="moduleUpdateState">Updates module state.</param>
        /// <param name="moduleUpdateHealth">Updates module health.</param>
        /// <param name="moduleLoggingStatus">Updates module logging status.</param>
        /// <param name="moduleContextMenu">Interface for adding tray menu item.</param>
        /// <param name="childWindowManager">Manages child windows.</param>
        /// <param name="consoleWindowService">Interface to access console window.</param>
        /// <param name="elevatedApis">Interface implenentation for making elevated API calls.</param>
        /// <param name="loggingService">Interface for logging service.</param>
        /// <param name="timerService">Interface for timer service.</param>
        public CredentialProtectionService(
            IModuleLogger<CredentialProtectionModule> moduleLogger,
            IModuleUpdateState moduleUpdateState,
            IModuleUpdateHealth moduleUpdateHealth,
            IModuleLoggingStatus moduleLoggingStatus,
            IModuleContextMenu moduleContextMenu,
            IChildWindowManager childWindowManager,
            IConsoleWindowService consoleWindowService,
            ICredentialProtectionElevatedApis elevatedApis,
            ILoggingService loggingService,
            ITimerService timerService)
        {
            mModuleLogger = moduleLogger;
            mModuleUpdateState = moduleUpdateState;
            mModuleUpdateHealth = moduleUpdateHealth;
            mModuleContextMenu = moduleContextMenu;
            mChildWindowManager = childWindowManager;
            mConsoleWindowService = consoleWindowService;
            mElevatedApis = elevatedApis;
            mTimerService = timerService;

            // Logging status object
            mLoggingStatus = new LoggingStatus(moduleLoggingStatus, loggingService, CredentialProtectionModuleInfo.Instance.SdkIdentifier);

            // Enable/Disable state, with a callback that helps cover any apply delay.
            mEnabled = new EditableValue<bool>(false, RefreshEnableDisableUI);
        }

        /// <summary>
        /// Starts the service. Will only begin processing once per instance. Call this method once to begin processing when the host is ready.
        /// </summary>
        public void Start()
        {
            // When the module may not run, the timer is never subscribed and nothing is ever
            // pushed to the host.
            if (!KryptonUtils.AllowModuleToRun())
            {
                return;
            }
            // Init all settings values
            Timer_OnTick(null, null);
            // The direct call just before this fills every cached value before timer ticks start
            // arriving.
            mTimerService.OnFastTick += Timer_OnTick;
        }

        private void NotifyStateChanged()
        {
            OnStateChanged?.Invoke(this, null);
        }

        private void NotifySettingChanged()
        {
            OnSettingChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Handles timer tick event.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Timer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // This single check drives visibility and the tray entry, and decides whether the
                // rest of the tick runs.
                bool allow = ValneMexUtils.ShowCredentialProtectionIntegration(IsProProduct);

                UpdateModuleVisibility(allow);

                // Always update/remove tray icon
                UpdateTrayIcon(allow);

                if (!allow)
                {
                    return;
                }

                // Update full status/health only when console window open
                bool doUpdate = mFirstUpdate || mConsoleWindowService.ConsoleOpen();

                // Health is pushed on every allowed tick even when doUpdate is false; in that case
                // UpdateHealth skips the message and logging steps.
                UpdateHealth(doUpdate);

                if (!doUpdate)
                {
                    return;
                }

                UpdateEnableDisableState();
                UpdateSettings();
                UpdateStatistics();
                UpdateLogging();

                // Reached only when all four updates finish without throwing.
                mFirstUpdate = false;
            }
            catch (Exception ex)
            {
                // The exception ends only this tick; the timer subscription stays in place, so the
                // next tick runs as usual.
                ValneMexLog.Error("Exception updating Credential Protection state: " + ex.Message);
            }
        }

        /// <summary>
        /// Static so the module can choose its initial State before any service exists; it also
        /// gates CanEnableCredentialProtection.
        /// </summary>
        public static bool ShouldShowModule()
        {
            return KryptonUtils.AllowModuleToRun() && ValneMexUtils.ShowCredentialProtectionIntegration(ValneMexCppLibs.IsProProduct());
        }

        private void UpdateModuleVisibility(bool show)
        {
            ModuleState visibilityState = show ? ModuleState.Normal : ModuleState.Hidden;

            // Comparing against the nullable previous value makes the first call always send, and
            // later calls send only on a change.
            if (visibilityState != mPrevModuleState)
            {
                mModuleUpdateState.UpdateState(CredentialProtectionModuleInfo.Instance.SdkIdentifier, visibilityState);
                mPrevModuleState = visibilityState;
            }
        }

        /// <summary>
        /// Full ticks call this with force false; the edit callback calls it with true. It notifies
        /// when the enabled value or the can-enable value changed, or when force is set.
        /// </summary>
        private void UpdateEnableDisableState(bool force = false)
        {
            bool valueChanged = force;
            // During an enable or disable request the polled value is not written into mEnabled,
            // so the toggle keeps the user's choice.
            if (!mEnabled.UserIsEditingValue)
            {
                var prevEnabled = mEnabled.Value;
                mEnabled.Reset(IsCredentialProtectionEnabled());
                valueChanged |= (mEnabled.Value != prevEnabled);
            }

            var prevCanEnable = mCanEnable;
            // CanEnable is also false while a request is in progress, which gives the UI a value
            // to lock the control with.
            mCanEnable = CanEnableCredentialProtection() && !mEnabled.UserIsEditingValue;
            valueChanged |= (mCanEnable != prevCanEnable);

            if (valueChanged)
            {
                NotifyStateChanged();
            }
        }

        /// <summary>
        /// Passing force makes OnStateChanged fire even when neither value changed.
        /// </summary>
        private void RefreshEnableDisableUI()
        {
            UpdateEnableDisableState(true);
        }

        private void UpdateHealth(bool fullUpdate)
        {
            var appHealth = ApplicationHealth.Healthy;
            var statusText = "";
            var statusHelp = "";

            // An unactivated product reports Healthy with the unknown text, but hasStatusMsg below
            // stays false, so no message is shown; the text then reaches only the status log.
            bool activated = ValneMexCppLibs.IsProductActivated();
            if (!activated)
            {
                appHealth = ApplicationHealth.Healthy;
                statusText = Res.CredentialProtectionStatus_Unknown_Text;
                statusHelp = Res.CredentialProtectionStatus_Unknown_Help;
            }
            else
            {
                // Each value maps to a health and a message; for example, 1 gives Running with no
                // message, and 9 gives Warning with the user-disabled text.
                int state = ValneMexCppLibs.GetPropertyInteger("Phishing.State.Extension.DefaultBrowser");

                switch (state)
                {
                    case ExtensionStateEnabled:
                        appHealth = ApplicationHealth.Running;
                        statusText = ""; statusHelp = "";
                        break;
                    case ExtensionStateDisabled:
                        appHealth = ApplicationHealth.Warning;
                        statusText = Res.CredentialProtectionStatus_ExtensionDisabled_Text;
                        statusHelp = Res.CredentialProtectionStatus_ExtensionDisabled_Help;
                        break;
                    case ExtensionStateUserDisabled:
                        appHealth = ApplicationHealth.Warning;
                        statusText = Res.CredentialProtectionStatus_UserDisabled_Text;
                        statusHelp = Res.CredentialProtectionStatus_UserDisabled_Help;
                        break;
                    case ExtensionStateNotSupported:
                        appHealth = ApplicationHealth.Warning;
                        statusText = Res.CredentialProtectionStatus_DefaultBrowserUnsupported_Text;
                        statusHelp = Res.CredentialProtectionStatus_DefaultBrowserUnsupported_Help;
                        break;
                    default:                       
                        appHealth = ApplicationHealth.Warning;
                        statusText = Res.CredentialProtectionStatus_Unknown_Text;
                        statusHelp = Res.CredentialProtectionStatus_Unknown_Help;
                        break;
                }
            }

            // The host health call is skipped when the value equals the last one sent.
            if (appHealth != mPrevAppHealth)
            {
                mModuleUpdateHealth.UpdateHealth(CredentialProtectionModuleInfo.Instance.SdkIdentifier, appHealth);
                mPrevAppHealth = appHealth;
            }

            if (!fullUpdate)
            {
                return;
            }

            // For example, state 0 yields Warning with text, so the message is shown with the
            // error icon; state 1 yields empty text, so the message is cleared.
            bool hasStatusMsg = (activated && statusText != "");
            bool hasErrorIcon = (appHealth > ApplicationHealth.Running); // Warning and above
            if (hasStatusMsg)
            {
                mModuleUpdateHealth.UpdateModuleMessage(CredentialProtectionModuleInfo.Instance.SdkIdentifier, statusText, statusHelp, hasErrorIcon);
            }
            else
            {
                mModuleUpdateHealth.UpdateModuleMessage(CredentialProtectionModuleInfo.Instance.SdkIdentifier, "", "", false);
            }

            // Logging
            if (statusText != mLastStatusStr)
            {
                // Logged only when the text changes, including a change to empty when the
                // extension becomes enabled.
                ValneMexLog.Info("Credential Protection status changed: " + statusText);
                mLastStatusStr = statusText;
            }
        }

        private void UpdateSettings()
        {
            var prevAppPackSummary = mAppPackSummary;
            mAppPackSummary = ValneMexUtils.GetAppPackSummary(ValneMexUtils.AppPackSummaryType.LineBreakHtml);
            // The summary is re-read on each full update, and the settings event fires only when
            // the new string differs from the old one.
            bool bChanged = (mAppPackSummary != prevAppPackSummary);

            if (bChanged)
            {
                NotifySettingChanged();
            }
        }

        private void UpdateStatistics()
        {
            var sitesProtectedOld = mSitesProtected;
            mSitesProtected = ValneMexCppLibs.GetPropertyInteger("Phishing.Report.Stats.Total");

            // For example, a total of 12 becomes <b>12</b> inside the resource sentence; an
            // unchanged total sends nothing.
            if (mSitesProtected != sitesProtectedOld)
            {
                string boldText = string.Format("<b>{0}</b>", mSitesProtected);
                string statisticsMsg = string.Format(Resources.Resources.Statistic_CredentialProtection_SitesProtected, boldText);

                mModuleUpdateHealth.UpdateModuleStatusText(CredentialProtectionModuleInfo.Instance.SdkIdentifier, statisticsMsg);
            }
        }

        /// <summary>
        /// Adds or removes tray icon.
        /// </summary>
        /// <param name="allow">Whether to allow base module decision.</param>
        private void UpdateTrayIcon(bool allow)
        {
            var prevState = mTrayMenuItemState;

            // Any one of these conditions hides the entry; this includes a request in progress, so
            // the entry is removed on the next tick while a request runs.
            if (!allow || !ValneMexCppLibs.IsProductActivated() || !CanEnableCredentialProtection() || mEnabled.UserIsEditingValue)
            {
                mTrayMenuItemState = TrayMenuItemState.NotShown;
            }
            else
            {
                mTrayMenuItemState = IsCredentialProtectionEnabled() ? TrayMenuItemState.ShowDisable : TrayMenuItemState.ShowEnable;
            }

            // Nothing is sent to the context menu unless the computed state changed.
            if (mTrayMenuItemState != prevState)
            {
                // Single instance tray item to add/remove
                bool requiresUac = true;
                // Every branch uses the same item id, so an update replaces the label and click
                // handler of that one entry, and removal targets the same entry.
                var menuItem = ContextMenuItem.Create("identity-protection-enable-disable", CredentialProtectionModuleInfo.Instance.SdkIdentifier).WithRequiresUAC(requiresUac);

                switch (mTrayMenuItemState)
                {
                    case TrayMenuItemState.ShowEnable:
                        {
                            // The async lambda runs as an event handler; failures of the elevated
                            // call are caught and logged inside EnableDisable.
                            EventHandler onMenuClick = new EventHandler(async (a, e) => { ValneMexLog.Event(@"Enable Credential Protection menu clicked"); await EnableDisable(true); });
                            menuItem.WithLabel(Resources.Resources.TrayMenu_CredentialProtection_Enable).WithClickEvent(onMenuClick);
                            mModuleContextMenu.UpdateModuleContextMenuItem(menuItem);
                            break;
                        }
                    case TrayMenuItemState.ShowDisable:
                        {
                            EventHandler onMenuClick = new EventHandler(async (a, e) => { ValneMexLog.Event(@"Disable Credential Protection menu clicked"); await EnableDisable(false); });
                            menuItem.WithLabel(Resources.Resources.TrayMenu_CredentialProtection_Disable).WithClickEvent(onMenuClick);
                            mModuleContextMenu.UpdateModuleContextMenuItem(menuItem);
                            break;
                        }
                    case TrayMenuItemState.NotShown:
                        {
                            mModuleContextMenu.RemoveModuleContextMenuItem(menuItem);
                            break;
                        }
                }
            }
        }

        public bool EnableDisableInProgress()
        {
            // True while a request is being applied; the view model then leaves its toggle
            // unchanged.
            return mEnabled.UserIsEditingValue;
        }

        public bool Enabled()
        {
            return mEnabled.Value;
        }

        public bool CanEnable()
        {
            return mCanEnable;
        }

        private bool IsCredentialProtectionEnabled()
        {
            int state = ValneMexCppLibs.GetPropertyInteger("Phishing.State.Extension.DefaultBrowser");

            // Any value other than 5 and 9 counts as enabled, including 0 and 256, so for those
            // values the tray entry offers Disable.
            return state != ExtensionStateDisabledReasonUnknown && state != ExtensionStateUserDisabled;
        }

        private bool CanEnableCredentialProtection()
        {
            // Ensure we're activated (affects settings UI only - console commands will still work)
            if (!ValneMexCppLibs.IsProductActivated())
            {
                return false;
            }

            // Applies the same run and integration gating here, so callers outside the tick get
            // the same answer.
            if (!ShouldShowModule())
            {
                return false;
            }

            // Get latest MII value for whether enable/disable is allowed from the console, indirectly
            // reduces constant polling while modal window is visible (is dependent on the regular
            // Timer_OnTick updates)
            if (ValneMexCppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole") == (int)ValneMex.EnableDisableMode.None)
            {
                return false;
            }

            return true;
        }

        public async Task EnableDisable(bool enable)
        {
            // The using scope spans the whole request, including the awaited background work, so
            // the guard is disposed only after the elevated call and property write finish or
            // fail.
            using (mEnabled.Guard())
            {
                // Check setting again
                if (ValneMexCppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole") == (int)ValneMex.EnableDisableMode.None)
                {
                    // The permission is read again here because it may have changed since the menu
                    // entry or toggle was offered.
                    ValneMexLog.Error("Configuration does not allow user to enable/disable");
                    return;
                }

                // Stops early when elevation is impossible; the message box is shown before any
                // await, on the caller's thread.
                if (!ValneMexUtils.IsAdmin() && !ValneMexUtils.IsUacEnabled())
                {
                    ValneMexLog.Warn("Unable to enable/disable - not admin user and UAC is disabled");
                    MessageBox.Show(Res.UacRequiredMsg, Res.DisplayName_CredentialProtection, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Clear the disable reason text by default til we have UI for this
                var disableReason = "";

                ValneMexLog.Debug($"Starting {(enable ? "enable" : "disable")} request");

                // The elevated call runs on a thread-pool thread, so the caller's thread is not
                // blocked while it waits.
                await System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            if (enable)
                            {
                                mElevatedApis.Enable();
                            }
                            else
                            {
                                mElevatedApis.Disable(disableReason);
                            }

                            int state = enable ? ExtensionStateEnabled : ExtensionStateUserDisabled;

                            // Written only after the elevated call returns without throwing, using
                            // the values that IsCredentialProtectionEnabled and UpdateHealth read
                            // on later ticks.
                            ValneMexCppLibs.SetProperty("Phishing.State.Extension.DefaultBrowser", state, ValneMex.CppLibs.PropertyType.Local);
                        }
                        catch (Exception e)
                        {
                            // Failures are logged and swallowed, so the returned task completes
                            // without error and the property keeps its previous value.
                            ValneMexLog.Error($"{(enable ? "enable" : "disable")} request failed: {e}");
                        }
                    });

            }
        }

        public string AppPackSummary()
        {
            return mAppPackSummary;
        }

        private void UpdateLogging()
        {
            mLoggingStatus.Update();
        }

        public static string AboutText()
        {
            string appPack = ValneMexUtils.GetAppPackSummary(ValneMexUtils.AppPackSummaryType.LineBreakHtml);
            // A null or empty summary gives an empty about text rather than a bare prefix.
            if (string.IsNullOrEmpty(appPack))
            {
                return "";
            }
            return "App packs: " + appPack;
        }
    }
}
