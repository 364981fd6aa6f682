using ValneMex;
using Properties = ValneMex.Properties;
using IXVEVO.Honeycomb.Sdk.Win10.Logging.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;
using IXVEVO.SecurityDashboard.KryptonModules.EnableDisable;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick
{
    /// <summary>
    /// Service for Sure Click module data tracking and display.
    /// </summary>
    public sealed class SureClickService : IStartWhenHostReady, ISureClickService
    {
        #region Members

        /// <summary>
        /// Flag indicating whether this is an enterprise or consumer installation
        /// </summary>
        private readonly bool mIsEnterpriseProduct = CppLibs.IsEnterpriseProduct();

        /// <summary>
        /// Logger for the module.
        /// </summary>
        private readonly IModuleLogger<SureClickModule> mModuleLogger;

        /// <summary>
        /// SDK API for notifying of health state changes.
        /// </summary>
        private readonly IModuleUpdateState mModuleUpdateState;

        /// <summary>
        /// SDK API for notifying application of module health changes.
        /// </summary>
        private readonly IModuleUpdateHealth mModuleUpdateHealth;

        /// <summary>
        /// SDK API for updating logging status
        /// </summary>
        private LoggingStatus mLoggingStatus;

        /// <summary>
        /// SDK API for tray menu updates
        /// </summary>
        private readonly IModuleContextMenu mModuleContextMenu;

        /// <summary>
        /// SDK API for posting quick actions to the notification area.
        /// </summary>
        private readonly INotificationAreaProvider mNotificationAreaProvider;

        /// <summary>
        /// SDK API for displaying message dialogs about status changes, etc.
        /// </summary>
        private readonly IChildWindowManager mChildWindowManager;

        /// <summary>
        /// API for accessing core dashboard configuration
        /// </summary>
        private readonly IConsoleWindowService mConsoleWindowService;

        /// <summary>
        /// Elevated API for accessing protected functionality in service
        /// </summary>
        private readonly ISureClickElevatedApis mElevatedApis;

        /// <summary>
        /// Native device service for querying states and performing actions
        /// </summary>
        private DeviceServiceSM mDeviceService;

        /// <summary>
        /// Current state of the device, updated during polling
        /// </summary>
        private BrUserState mCurrentUserState;

        /// <summary>
        /// Current health of the device (from polling)
        /// </summary>
        private BrHealthStatus mCurrentHealthStatus;

        /// <summary>
        /// Whether Sure Click is currently enabled
        /// </summary>
        private EditableValue<bool> mEnabled;

        /// <summary>
        /// Whether the user is allowed to enable/disable Sure Click
        /// </summary>
        private bool mCanEnable;

        /// <summary>
        /// Previous module state - for tracking changes
        /// </summary>
        private ModuleState? mPrevModuleState;

        /// <summary>
        /// Previous application health - for tracking changes
        /// </summary>
        private ApplicationHealth? mPrevAppHealth;

        /// <summary>
        /// Whether the tray icon should contain the Live View menu item
        /// </summary>
        private bool mLiveViewTrayMenuItemState;

        /// <summary>
        /// Whether the tray icon should contain the enable/disable menu item
        /// </summary>
        private TrayMenuItemState mEnableDisableTrayMenuItemState = TrayMenuItemState.NotShown;

        /// <summary>
        /// Whether the tray icon should contain the restart menu item
        /// </summary>
        private bool mRestartTrayMenuItemState;

        /// <summary>
        /// Cumulative micro VM count (-1 until known)
        /// </summary>
        private long mCumulativeMicroVMs = -1;

        /// <summary>
        /// Active micro VM count (-1 until known)
        /// </summary>
        private long mActiveMicroVMs = -1;

        /// <summary>
        /// Whether the SecureView option should be displayed
        /// </summary>
        private bool mShowSecureViewSettings;

        /// <summary>
        /// Whether the SecureView option is configured.
        /// </summary>
        private bool mUserWantsSecureViewButton;

        /// <summary>
        /// Whether the accessibility option should be displayed
        /// </summary>
        private bool mShowAccessibilitySettings;

        /// <summary>
        /// Whether accessibility is enabled
        /// </summary>
        private bool mAccessibilityEnabled;

        /// <summary>
        /// Whether accessibility can be enabled
        /// </summary>
        private bool mCanEnableAccessibility;

        /// <summary>
        /// Whether to use secure browser to open PDF files.
        /// </summary>
        private bool mUseSecureBrowserForPDF;

        /// <summary>
        /// Whether secure browser for PDF files can be used.
        /// </summary>
        private bool mCanUseSecureBrowserForPDF;

        /// <summary>
        /// Whether we're currently asking for system info
        /// </summary>
        private bool mGettingSystemInfo;

        /// <summary>
        /// Whether the "Activate Sure Click" quick action is visible
        /// </summary>
        private bool mShowingWakeFromPassiveAction;

        /// <summary>
        /// Whether the wake from passive feature is enabled
        /// </summary>
        public bool AllowWakeIsolationFromPassive { get; set; }

        /// <summary>
        /// Whether we're in passive mode
        /// </summary>
        public bool IsolationPassive { get; set; }

        /// <summary>
        /// Whether Sure Click is enabled by policy
        /// </summary>
        public bool IsolationEnabledByPolicy { get; set; }

        /// <summary>
        /// Whether the unsupported Microsoft Outlook quick action to learn more is visible
        /// </summary>
        private bool mShowingUnsupportedOutlookAction;

        /// <summary>
        /// Current app pack summary
        /// </summary>
        private string mAppPackSummary = "";

        /// <summary>
        /// What Incompatible products are currently detected
        /// </summary>
        private string mIncompatibleProductList = "";

        /// <summary>
        /// Used to force a full update the first few polling cycles
        /// </summary>
        private bool mFirstUpdate = true;

        /// <summary>
        /// Context menu item index constants
        /// </summary>
        private const int kMenuItemOrder_EnableDisableSureClick = 1;
        /// <summary>
        /// These are relative orders within this module's tray items: enable/disable first, then
        /// restart, then Live View.
        /// </summary>
        private const int kMenuItemOrder_RestartSureClick = 2;
        private const int kMenuItemOrder_OpenLiveView = 3;
        /// <summary>
        /// Identifier for tray menu item states
        /// </summary>
        private enum TrayMenuItemState
        {
            /// <summary>
            /// The field starts as NotShown. A first evaluation that also gives NotShown therefore
            /// sends no removal.
            /// </summary>
            ShowActivate,
            ShowEnable,
            ShowDisable,
            NotShown
        };
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a SureClickService
        /// </summary>
        /// <param name="moduleLogger">Logger for the module</param>
        /// <param name="moduleUpdateState">Module update API</param>
        /// <param name="moduleUpdateHealth">Module status update API</param>
        /// <param name="moduleLoggingStatus">Module logging status API</param>
        /// <param name="moduleContextMenu">Module context menu API</param>
        /// <param name="notificationAreaProvider">Notification area API</param>
        /// <param name="childWindowManager">Child window API</param>
        /// <param name="consoleWindowService">Console window API</param>
        /// <param name="elevatedApis">Elevated API for service access</param>
        /// <param name="loggingService">Elevated API for logging service</param>
        ///  <param name="consoleWindowState">Window state notification API</param>
        public SureClickService(
            IModuleLogger<SureClickModule> moduleLogger,
            IModuleUpdateState moduleUpdateState,
            IModuleUpdateHealth moduleUpdateHealth,
            IModuleLoggingStatus moduleLoggingStatus,
            IModuleContextMenu moduleContextMenu,
            INotificationAreaProvider notificationAreaProvider,
            IChildWindowManager childWindowManager,
            IConsoleWindowService consoleWindowService,
            ISureClickElevatedApis elevatedApis,
            ILoggingService loggingService,
            IConsoleWindowState consoleWindowState)
        {
            // The fields are assigned before the run check, so the public getters work even when
            // the module is not allowed to run.
            mModuleLogger = moduleLogger;
            mModuleUpdateState = moduleUpdateState;
            mModuleUpdateHealth = moduleUpdateHealth;
            mModuleContextMenu = moduleContextMenu;
            mNotificationAreaProvider = notificationAreaProvider;
            mChildWindowManager = childWindowManager;
            mConsoleWindowService = consoleWindowService;
            mElevatedApis = elevatedApis;
            mLoggingStatus = new LoggingStatus(moduleLoggingStatus, loggingService, SureClickModuleInfo.Instance.SdkIdentifier);

            // The callback forces a state notification whenever mEnabled invokes it, even if no
            // tracked value changed.
            mEnabled = new EditableValue<bool>(false, RefreshEnableDisableUI);

            // Bail out if the module isn't allowed to run
            if (!KryptonUtils.AllowModuleToRun())
            {
                return;
            }

            // Console events are subscribed only when the module may run, so a blocked module
            // never changes polling speed.
            consoleWindowState.ConsoleActivated += OnConsoleActivated;
            consoleWindowState.ConsoleDeactivated += OnConsoleDeactivated;

            IsolationPassive = CppLibs.IsIsolationPassive();
            AllowWakeIsolationFromPassive = CppLibs.AllowWakeIsolationFromPassive();
            IsolationEnabledByPolicy = CppLibs.IsvSentryEnabledByPolicy();

            Log.Info($"IsolationPassive = {IsolationPassive}, AllowWakeIsolationFromPassive = {AllowWakeIsolationFromPassive}, IsolationEnabledByPolicy = {IsolationEnabledByPolicy}");
            // ProcessArchitecture describes this process, not the OS. Accessibility settings are
            // hidden only for ARM and ARM64 processes.
            mShowAccessibilitySettings = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.Arm &&
                                        System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.Arm64;
        }

        /// <summary>
        /// Called when the host is initialized and ready to run. Starts the device service.
        /// </summary>
        public void Start()
        {

            // The run check is repeated here because the constructor returns early without
            // starting anything.
            if(!KryptonUtils.AllowModuleToRun())
            {
                return;
            }

            StartDeviceService();
        }

        /// <summary>
        /// Called by ConsoleWindowState notification to handle console window activation.
        /// </summary>
        public void OnConsoleActivated()
        {
            // Start faster polling
            mDeviceService?.OnConsoleOpen(true);
        }

        /// <summary>
        /// Called by ConsoleWindowState notification to handle console window deactivation.
        /// </summary>
        public void OnConsoleDeactivated()
        {
            // Use normal polling, do an update now
            mDeviceService?.OnConsoleOpen(false);
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised when state information / control type visibility, etc. is changed
        /// </summary>
        public event EventHandler OnStateChanged;

        /// <summary>
        /// Raised when calculation initialization %, enabled/disabled state, running/paused state changes
        /// </summary>
        public event EventHandler OnInitializationChanged;

        /// <summary>
        /// Raised when setting state changes
        /// </summary>
        public event EventHandler OnSettingChanged;

        /// <summary>
        /// Raised when statistic state changes
        /// </summary>
        public event EventHandler OnStatisticChanged;

        /// <summary>
        /// Raised when button states change
        /// </summary>
        public event EventHandler OnButtonsChanged;

        /// <summary>
        /// Notifies the UI that state information / control type visibility, etc. has changed
        /// </summary>
        private void NotifyStateChanged()
        {
            // The handlers receive null instead of EventArgs.Empty.
            OnStateChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Notifies the UI that calculation initialization %, enabled/disabled state, running/paused state has changed
        /// </summary>
        private void NotifyInitializationChanged()
        {
            OnInitializationChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Notifies the UI that setting state has changed
        /// </summary>
        private void NotifySettingChanged()
        {
            OnSettingChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Notifies the UI that statistic state has changed
        /// </summary>
        private void NotifyStatisticChanged()
        {
            OnStatisticChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Notifies the UI that button states have changed
        /// </summary>
        private void NotifyButtonsChanged()
        {
            OnButtonsChanged?.Invoke(this, null);
        }
        #endregion

        #region Device Service
        /// <summary>
        /// Starts the background native device service
        /// </summary>
        private void StartDeviceService()
        {
            // Create the native device service
            mDeviceService = new DeviceServiceSM(DeviceServiceSM.PollThread.DashboardManaged);

            // Register events for service status and polling
            mDeviceService.OnStateChanged += DeviceServiceStateChanged;
            mDeviceService.OnServiceReady += DeviceService_OnServiceReady;
            mDeviceService.OnPoll += DeviceService_OnPoll;

            // Start up
            mDeviceService.BeginFetch();
        }

        /// <summary>
        /// Stops the background native device service
        /// </summary>
        private void StopDeviceService()
        {
            if (mDeviceService != null)
            {
                mDeviceService.StopAll();
                mDeviceService.OnStateChanged -= DeviceServiceStateChanged;
            }
        }

        /// <summary>
        /// Handle service ready notification
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceService_OnServiceReady(object sender, EventArgs e)
        {
            Log.Info("Service ready");
        }

        /// <summary>
        /// Handle periodic polling notification
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceService_OnPoll(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("DeviceService_OnPoll");

                // The passive and policy flags are re-read on every poll.
                // AllowWakeIsolationFromPassive keeps the value set in the constructor unless it
                // is set through its property.
                IsolationPassive = CppLibs.IsIsolationPassive();
                IsolationEnabledByPolicy = CppLibs.IsvSentryEnabledByPolicy();

                // This is the same condition as ShouldShowModule, built from the values just
                // refreshed. A passive install stays visible only when waking from passive is
                // allowed.
                bool showModule = KryptonUtils.AllowModuleToRun() && (!IsolationPassive || AllowWakeIsolationFromPassive) && IsolationEnabledByPolicy;
                UpdateModuleVisibility(showModule);

                // If the module isn't allowed to run, just bail out
                if (!showModule)
                {
                    // The quick-action flags are reset, so when the module becomes visible again
                    // the next full update sees a not-shown to shown transition and posts the
                    // actions again.
                    RemoveTrayIconMenuItems();
                    mShowingWakeFromPassiveAction = false;
                    mShowingUnsupportedOutlookAction = false;
                    return;
                }

                // If we don't have initial values yet, then bail out
                if (mCurrentUserState == null || mCurrentHealthStatus == null)
                {
                    Log.Debug("DeviceService_OnPoll with null states");
                    return;
                }

                // Refresh mutable strings
                mCurrentUserState.RefreshStrings();
                // Mutate returns a health object, and the field must be reassigned to keep it.
                mCurrentHealthStatus = mCurrentHealthStatus.Mutate();

                // A full update runs on every poll until one completes without an exception, and
                // on every poll while the console is open. Otherwise only health and the tray menu
                // are refreshed, because the console does not show the other values.
                bool fullUpdate = mFirstUpdate || mConsoleWindowService.ConsoleOpen();

                UpdateHealth(mCurrentUserState, mCurrentHealthStatus, fullUpdate);
                UpdateTrayIconMenu();

                // If none of the values seen by the console have been changed, no more updating is required
                if (!fullUpdate)
                {
                    return;
                }

                // Update the enable/disable state
                UpdateEnableDisableState();

                // Update initialization state
                UpdateInitializationState();

                // Update any quick actions that are currently applicable
                UpdateQuickActions();

                // Update user UI with new statistics
                UpdateStatistics();

                // Update any new setting values
                UpdateSettings();

                // Update button states
                UpdateButtons();

                // Update logging status
                UpdateLogging();
                // This is cleared only after every update above has succeeded. If any of them
                // throws, the next poll does a full update again.
                mFirstUpdate = false;
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown. The next poll tries again from the
                // stored state.
                Log.Error($"Exception updating Sure Click state: {exception.Message}");
            }
        }

        /// <summary>
        /// Handle device state changed notification
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceServiceStateChanged(object sender, DeviceServiceSM.StateChangedArgs e)
        {
            try
            {
                Log.Info($"State changed to {e.State}");

                // The new state is stored before the Update calls because they all read the
                // fields, not the event arguments.
                mCurrentUserState = e.State;
                mCurrentHealthStatus = e.Health.Mutate();

                UpdateEnableDisableState();
                UpdateInitializationState();
                // A state change always refreshes the module message, whether or not the console
                // is open.
                UpdateHealth(mCurrentUserState, mCurrentHealthStatus, true);
                UpdateTrayIconMenu();
            }
            catch (Exception exception)
            {
                Log.Error($"Exception updating Sure Click state: {exception.Message}");
            }
        }
        #endregion

        #region Module Visibility & Health

        /// <summary>
        /// Returns whether to show the module or not
        /// </summary>
        public static bool ShouldShowModule()
        {
            // This static form queries the native library directly, so it can be used before any
            // instance exists. It is the same rule the poll applies.
            return KryptonUtils.AllowModuleToRun() &&
                CppLibs.IsvSentryEnabledByPolicy() &&
                (!CppLibs.IsIsolationPassive() || CppLibs.AllowWakeIsolationFromPassive());
        }

        /// <summary>
        /// Updates whether the module should be shown or not
        /// </summary>
        /// <param name="show"></param>
        private void UpdateModuleVisibility(bool show)
        {
            // mPrevModuleState starts as null, so the first poll always posts a state. After that,
            // the host is only told about changes.
            ModuleState state = show ? ModuleState.Initialized : ModuleState.Incompatible;
            if (state != mPrevModuleState)
            {
                mModuleUpdateState.UpdateState(SureClickModuleInfo.Instance.SdkIdentifier, state);
                mPrevModuleState = state;
            }
        }
        #endregion  // Module Visibility & Health

        #region Enable/Disable Sure Click

        /// <summary>
        /// Checks the enable/disable state and sets the UI if required, then evaluates whether the state is changed
        /// </summary>
        /// <param name="force">Whether to force a change notification</param>
        private void UpdateEnableDisableState(bool force = false)
        {
            bool changed = force;

            // While a request from EnableDisable holds the guard, the toggle keeps the user's
            // value. Resetting it from mCurrentUserState here would flip the control back before
            // the device reports the new state.
            if (!mEnabled.UserIsEditingValue)
            {
                bool oldEnabled = mEnabled.Value;
                mEnabled.Reset(!mCurrentUserState.IsDisabled);

                // If:
                // * the enabled state has changed, we must change the state
                changed |= (mEnabled.Value != oldEnabled);
            }

            // Evaluate whether we must change the enable/disable control's state
            bool oldCanEnable = mCanEnable;
            // The controls are locked while a request is in progress, even if the device would
            // otherwise allow the change.
            mCanEnable = CanEnableSureClick(mCurrentUserState, mCurrentHealthStatus) && !mEnabled.UserIsEditingValue;

            // If:
            // * whether the user can touch the controls have changed, we must change the state
            changed |= (mCanEnable != oldCanEnable);

            if (changed)
            {
                NotifyStateChanged();
            }
        }

        /// <summary>
        /// This forces a state notification even when neither the value nor CanEnable changed.
        /// </summary>
        private void RefreshEnableDisableUI()
        {
            UpdateEnableDisableState(true);
        }
        #endregion  // Enable/Disable Sure Click

        #region Module Initialization

        /// <summary>
        /// Notifies the UI of initialization state changes
        /// </summary>
        /// <param name="force">Whether to force a change notification</param>
        private void UpdateInitializationState(bool force = false)
        {
            NotifyInitializationChanged();
        }
        #endregion  // Module Initialization

        #region Module Health
        /// <summary>
        /// Updates the module health and message
        /// </summary>
        /// <param name="userState">Current user state</param>
        /// <param name="health">Current health</param>
        /// <param name="fullUpdate">Whether this is a full update of all relevant statuses</param>
        private void UpdateHealth(BrUserState userState, BrHealthStatus health, bool fullUpdate)
        {
            // Update health from calculation state
            ApplicationHealth appHealth = ApplicationHealth.Healthy;
            // Any unlisted BrHealth value falls to default and is reported as Healthy.
            switch (health.Health)
            {
                case BrHealth.Ok:
                case BrHealth.RebootPending:
                default:
                    appHealth = ApplicationHealth.Healthy;
                    break;
                case BrHealth.Initializing:
                case BrHealth.Initialized:
                    appHealth = ApplicationHealth.Initialized;
                    break;
                case BrHealth.Notification:
                case BrHealth.Warning:
                    appHealth = ApplicationHealth.Warning;
                    break;
                case BrHealth.Error:
                case BrHealth.NotExecuting:
                    appHealth = ApplicationHealth.Error;
                    break;
                case BrHealth.NotCompatible:
                    appHealth = ApplicationHealth.Incompatible;
                    break;
            }
            // mPrevAppHealth starts as null, so the first call always posts health. After that,
            // health is posted only when it changes.
            if (appHealth != mPrevAppHealth)
            {
                // Notify the UI of the health change
                mModuleUpdateHealth.UpdateHealth(SureClickModuleInfo.Instance.SdkIdentifier, appHealth);
                mPrevAppHealth = appHealth;
            }

            // Use calculation state's help string if we're doing a full update, use empties if not.
            if (!fullUpdate)
            {
                return;
            }

            string statusString = userState.CurrentStatusString;
            string helpString = userState.CurrentHelpString;
            // The health status may replace either string, for example with a reboot or error
            // message, before it is compared with the running text.
            health.OverrideDisplayString(fullUpdate, ref statusString, ref helpString);

            // While the status equals the plain running text, the message is cleared to empty
            // strings and no icon, so a normal running module shows no banner.
            bool alwaysShow = statusString != Properties.Resources.SureClickStatus_Running_Text;
            // This compares the enum's underlying values. Any ApplicationHealth declared after
            // Initialized, which includes Warning, Error and Incompatible if they are declared in
            // that order, shows the error icon.
            bool showErrorIcon = appHealth > ApplicationHealth.Initialized;

            if (alwaysShow)
            {
                // Notify the UI of the status change
                mModuleUpdateHealth.UpdateModuleMessage(SureClickModuleInfo.Instance.SdkIdentifier, statusString, helpString, showErrorIcon);
            }
            else
            {
                // Notify the UI of the status change
                mModuleUpdateHealth.UpdateModuleMessage(SureClickModuleInfo.Instance.SdkIdentifier, "", "", false);
            }
        }
        #endregion  // Module Health

        #region Quick Actions

        /// <summary>
        /// Updates any relevant quick actions
        /// </summary>
        private void UpdateQuickActions()
        {
            UpdateActivateQuickAction();
            UpdateOutlookQuickAction();
        }

        /// <summary>
        /// Evaluates whether to show or hide the "Activate Sure Click" quick action
        /// </summary>
        private void UpdateActivateQuickAction()
        {
            bool hadAction = mShowingWakeFromPassiveAction;
            // The action is shown only while passive, waking is allowed, and no wake is already
            // under way. Once a wake starts, the action is removed on the next full update.
            bool hasAction = IsolationPassive && AllowWakeIsolationFromPassive && !CppLibs.IsIsolationWakingFromPassive();

            if (!hadAction && hasAction)
            {
                // Show the quick action
                Log.Debug("Show quick action sure-click-wakeup");

                // The add is queued on the UI dispatcher so the view model is built on the UI
                // thread. The flag below is set at once, so a second poll will not queue a
                // duplicate add.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    var viewModel = new QuickActions.ActivateViewModel(this);
                    mNotificationAreaProvider.AddOrUpdate(
                              SureClickModuleInfo.Instance.SdkIdentifier,
                              CustomNotification.CreateFromViewModel("sure-click-wakeup", viewModel));
                }));
            }
            else if (hadAction && !hasAction)
            {
                // Hide the quick action
                Log.Debug("Hide quick action sure-click-wakeup");
                mNotificationAreaProvider.Remove(SureClickModuleInfo.Instance.SdkIdentifier, "sure-click-wakeup");
            }

            mShowingWakeFromPassiveAction = hasAction;
        }

        /// <summary>
        /// Evaluates whether to show or hide the "Unsupported Outlook version" quick action
        /// </summary>
        private void UpdateOutlookQuickAction()
        {
            bool hadAction = mShowingUnsupportedOutlookAction;
            // Only non-enterprise, activated, non-passive installs show this action.
            // IsEnterpriseProduct is queried live here rather than taken from the cached field.
            bool hasAction = !CppLibs.IsEnterpriseProduct() && CppLibs.IsProductActivated() && !IsolationPassive && IsOutlookUnsupported();

            if (!hadAction && hasAction)
            {
                // Show the quick action
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    var viewModel = new QuickActions.OutlookViewModel(this);
                    mNotificationAreaProvider.AddOrUpdate(
                              SureClickModuleInfo.Instance.SdkIdentifier,
                              CustomNotification
                                  .CreateFromViewModel("sure-click-unsupported-outlook", viewModel)
                                  .WithSeverity(NotificationAreaSeverityType.Warning));
                }));
            }
            else if (hadAction && !hasAction)
            {
                // Hide the quick action
                mNotificationAreaProvider.Remove(SureClickModuleInfo.Instance.SdkIdentifier, "sure-click-unsupported-outlook");
            }

            mShowingUnsupportedOutlookAction = hasAction;
        }
        #endregion  // Quick Actions

        #region Tray Icon Menu
        /// <summary>
        /// Updates tray icon menu items as necessary
        /// </summary>
        private void UpdateTrayIconMenu()
        {
            // The enable/disable item applies to both product types. Live View and restart are
            // enterprise-only.
            UpdateEnableDisableTrayIconMenuItem(true);

            if (!mIsEnterpriseProduct)
            {
                return;
            }

            UpdateLiveViewTrayIconMenuItem(true);
            UpdateRestartTrayIconMenuItem(true);
        }

        /// <summary>
        /// Removes any tray icon menu items
        /// </summary>
        private void RemoveTrayIconMenuItems()
        {
            UpdateEnableDisableTrayIconMenuItem(false);

            if (!mIsEnterpriseProduct)
            {
                return;
            }

            UpdateLiveViewTrayIconMenuItem(false);
            UpdateRestartTrayIconMenuItem(false);
        }

        /// <summary>
        /// Evaluates whether to show or hide the live view tray icon menu item
        /// </summary>
        /// <param name="allow">Whether the menu item is allowed to be visible.</param>
        private void UpdateLiveViewTrayIconMenuItem(bool allow)
        {
            bool oldState = mLiveViewTrayMenuItemState;
            // The item needs the caller's permission, an enterprise install and the status-monitor
            // flag. The flag is checked again on each call.
            mLiveViewTrayMenuItemState = allow && mIsEnterpriseProduct && CppLibs.ShowStatusMonitor();

            // The menu is updated only on a change, so the click handler is not added again on
            // every poll.
            if (mLiveViewTrayMenuItemState == oldState)
            {
                // No change - bail out
                return;
            }

            // Configure new context menu item
            var newContextMenuItem = ContextMenuItem.Create("sure-click-live-view", SureClickModuleInfo.Instance.SdkIdentifier)
                .WithRelativeOrder(kMenuItemOrder_OpenLiveView);

            if (mLiveViewTrayMenuItemState)
            {
                EventHandler handler = async (a, e) =>
                {
                    Log.Event($"Open Live View menu clicked");
                    await OpenLiveView();
                };
                newContextMenuItem
                    .WithLabel(Resources.Resources.TrayMenu_SureClick_LiveView)
                    .WithClickEvent(handler);


                // Add new context menu item to the list
                mModuleContextMenu.UpdateModuleContextMenuItem(newContextMenuItem);
            }
            else
            {
                // Remove context menu item from the list
                mModuleContextMenu.RemoveModuleContextMenuItem(newContextMenuItem);
            }
        }

        /// <summary>
        /// Evaluates whether to show or hide the restart tray icon menu item
        /// </summary>
        /// <param name="allow">Whether the menu item is allowed to be visible.</param>
        private void UpdateRestartTrayIconMenuItem(bool allow)
        {
            bool oldState = mRestartTrayMenuItemState;
            // The restart item is shown only when the caller allows it and ShowRestartControl is
            // true. ShowRestartControl is itself enterprise-only.
            mRestartTrayMenuItemState = allow && ShowRestartControl();

            if (mRestartTrayMenuItemState == oldState)
            {
                // No change - bail out
                return;
            }

            // Configure new context menu item
            var newContextMenuItem = ContextMenuItem.Create("sure-click-restart", SureClickModuleInfo.Instance.SdkIdentifier)
                .WithRelativeOrder(kMenuItemOrder_RestartSureClick);

            if (mRestartTrayMenuItemState)
            {
                EventHandler handler = async (a, e) =>
                {
                    Log.Event($"Restart Sure Click menu clicked");
                    await RestartIsolation();
                };
                newContextMenuItem
                    .WithLabel(Resources.Resources.TrayMenu_SureClick_Restart)
                    .WithClickEvent(handler);

                // Add new context menu item to the list
                mModuleContextMenu.UpdateModuleContextMenuItem(newContextMenuItem);
            }
            else
            {
                // Remove context menu item from the list
                mModuleContextMenu.RemoveModuleContextMenuItem(newContextMenuItem);
            }
        }

        private void UpdateEnableDisableTrayIconMenuItem(bool allow)
        {
            var oldState = mEnableDisableTrayMenuItemState;

            // Precedence runs as follows. If the item is not allowed or the product is not
            // activated, it is hidden. If the install is passive and not waking, it shows Activate
            // when waking is allowed and is hidden otherwise. Otherwise it shows Enable or Disable
            // if toggling is permitted now.
            if (!allow || !CppLibs.IsProductActivated())
            {
                mEnableDisableTrayMenuItemState = TrayMenuItemState.NotShown;
            }
            else if (IsolationPassive && !CppLibs.IsIsolationWakingFromPassive())
            {
                mEnableDisableTrayMenuItemState = CppLibs.AllowWakeIsolationFromPassive() ? TrayMenuItemState.ShowActivate : TrayMenuItemState.NotShown;
            }
            else if (CanEnableSureClick(mCurrentUserState, mCurrentHealthStatus) && !mEnabled.UserIsEditingValue)
            {
                mEnableDisableTrayMenuItemState = mCurrentUserState.IsDisabled ? TrayMenuItemState.ShowEnable : TrayMenuItemState.ShowDisable;
            }
            else
            {
                mEnableDisableTrayMenuItemState = TrayMenuItemState.NotShown;
            }

            // The menu is only changed on transitions, so polls do not re-register click handlers
            // every cycle. The elevation setting is read only at that point.
            if (mEnableDisableTrayMenuItemState != oldState)
            {
                var allowDisableState = (EnableDisableMode)CppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole");
                bool requireElevation = allowDisableState == EnableDisableMode.AdminCanEnable ||
                                        allowDisableState == EnableDisableMode.AdminCanEnableAndDisable;

                // The same item identifier is used for every label and for removal, so the three
                // labels take turns in one menu slot.
                var newContextMenuItem = ContextMenuItem.Create("sure-click-enable-disable", SureClickModuleInfo.Instance.SdkIdentifier)
                    .WithRelativeOrder(kMenuItemOrder_EnableDisableSureClick)
                    .WithRequiresUAC(requireElevation);

                switch (mEnableDisableTrayMenuItemState)
                {

                    case TrayMenuItemState.ShowActivate:
                        EventHandler activateHandler = async (a, e) =>
                        {
                            Log.Event($"Activate Sure Click menu clicked");
                            await WakeFromPassive();
                        };
                        newContextMenuItem
                            .WithLabel(Resources.Resources.TrayMenu_SureClick_Activate)
                            .WithClickEvent(activateHandler)
                            .WithRequiresUAC(false);

                        // Add new context menu item to the list
                        mModuleContextMenu.UpdateModuleContextMenuItem(newContextMenuItem);
                        break;

                    case TrayMenuItemState.ShowEnable:
                        EventHandler enableHandler = async (a, e) =>
                        {
                            Log.Event($"Enable Sure Click menu clicked");
                            await EnableDisable(true);
                        };
                        newContextMenuItem
                            .WithLabel(Resources.Resources.TrayMenu_SureClick_Enable)
                            .WithClickEvent(enableHandler);

                        // Add new context menu item to the list
                        mModuleContextMenu.UpdateModuleContextMenuItem(newContextMenuItem);
                        break;

                    case TrayMenuItemState.ShowDisable:
                        EventHandler disableHandler = async (a, e) =>
                        {
                            Log.Event($"Disable Sure Click menu clicked");
                            await EnableDisable(false);
                        };
                        newContextMenuItem
                            .WithLabel(Resources.Resources.TrayMenu_SureClick_Disable)
                            .WithClickEvent(disableHandler);

                        // Add new context menu item to the list
                        mModuleContextMenu.UpdateModuleContextMenuItem(newContextMenuItem);
                        break;

                    case TrayMenuItemState.NotShown:
                        // Remove context menu item from the list
                        mModuleContextMenu.RemoveModuleContextMenuItem(newContextMenuItem);
                        break;
                }
            }
        }
        #endregion  // Tray Icon Menu

        #region Wake from Passive

        /// <summary>
        /// Whether Sure Click is currently in a passive state
        /// </summary>
        /// <returns></returns>
        public bool IsIsolationPassive()
        {
            return IsolationPassive;
        }

        /// <summary>
        /// Wakes Sure Click and requests the user to adjust any needed settings.
        /// </summary>
        public async Task WakeFromPassive()
        {
            Log.Debug("Wake from passive request");

            await Task.Run(() =>
            {
                if (mDeviceService == null)
                {
                    return;
                }

                mDeviceService.BrWakeFromPassive();
            });
        }
        #endregion  // Wake from Passive

        #region Restart Sure Click
        /// <summary>
        /// Gets whether we should show the restart button
        /// </summary>
        /// <returns></returns>
        public bool ShowRestartControl()
        {
            // The restart control is enterprise-only and must also be turned on by property.
            return mIsEnterpriseProduct && CppLibs.GetPropertyBoolean("UserInteraction.ShowRestartButton");
        }

        /// <summary>
        /// Request a restart of Sure Click
        /// </summary>
        public async Task RestartIsolation()
        {
            Log.Debug("Restart request");

            // The confirmation is a modal box on the calling thread, shown before any work is
            // queued. Any answer other than OK cancels.
            if (MessageBox.Show(Properties.Resources.SureClick_RestartConfirmMsg, Properties.Resources.DisplayName_SureClick,
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
            {
                Log.Debug("User cancelled restart request");
                return;
            }

            await Task.Run(() =>
            {
                if (mDeviceService == null)
                {
                    return;
                }

                mDeviceService.BrRestart();
            });
        }
        #endregion  // Restart Sure Click

        #region Enable/Disable Sure Click

        ///  <summary>
        /// Whether the controls for enable/disable Sure Click is being edited, thereby not allowing updates
        /// </summary>
        /// <returns></returns>
        public bool EnableDisableInProgress()
        {
            // While this is true, device polls do not overwrite the toggle value.
            return mEnabled.UserIsEditingValue;
        }

        /// <summary>
        /// Whether Sure Click is enabled or disabled
        /// </summary>
        /// <returns></returns>
        public bool Enabled()
        {
            return mEnabled.Value;
        }

        /// <summary>
        /// Whether the controls for enable/disable Sure Click may be shown
        /// </summary>
        /// <returns></returns>
        public bool CanEnable()
        {
            return mCanEnable;
        }

        /// <summary>
        /// Evaluates whether or not the Sure Click module may be enabled/disabled/cancelled.
        /// </summary>
        /// <param name="userState">Current user state</param>
        /// <param name="health">Current health state</param>
        /// <returns></returns>
        private static bool CanEnableSureClick(BrUserState userState, BrHealthStatus health)
        {
            // Ensure the product is activated
            if (!CppLibs.IsProductActivated())
            {
                return false;
            }

            // Ensure passive mode is not active and not waking from passive
            // Disabling passive during wake-up would corrupt the BrWakeFromPassive state saved at the end of the pipeline
            if (CppLibs.IsIsolationPassive())
            {
                return false;
            }

            // Ensure the product is enabled
            if (!CppLibs.IsvSentryEnabledByPolicy())
            {
                return false;
            }

            // Ensure user is allowed to disable
            if (CppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole") == (int)EnableDisableMode.None)
            {
                return false;
            }

            // Health can veto the change on its own, independent of the user state check below.
            if (!health.CanUserEnable)
            {
                return false;
            }

            // Ensure state of the device supports enable/disable
            if (!userState.AllowEnableDisable())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// On demand command to enable or disable Sure Click
        /// </summary>
        /// <param name="enable">True -> enable, False -> disable</param>
        public async Task EnableDisable(bool enable)
        {
            // The guard keeps UserIsEditingValue true for the whole request, including the dialogs
            // and the closing 5-second delay. While it is held, polls do not reset the toggle from
            // device state, and CanEnable stays false. Every early return below leaves the using
            // block and so releases the guard.
            using (mEnabled.Guard())
            {
                EnableDisableMode allowDisableConfiguration = (EnableDisableMode)CppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole");

                // If the "enable/disable" property doesn't allow this, bail out
                if (allowDisableConfiguration == EnableDisableMode.None)
                {
                    Log.Error("Configuration does not allow user to enable/disable");
                    return;
                }

                bool requireAdmin = allowDisableConfiguration == EnableDisableMode.AdminCanEnable ||
                                    allowDisableConfiguration == EnableDisableMode.AdminCanEnableAndDisable;

                // If admin is required and we're a non-admin user, show a message box and bail out
                if (requireAdmin && !Utils.IsAdmin() && !Utils.IsUacEnabled())
                {
                    Log.Warn("Unable to enable/disable - not admin user and UAC is disabled");

                    MessageBox.Show(Properties.Resources.UacRequiredMsg, Properties.Resources.DisplayName_SureClick,
                                    MessageBoxButton.OK, MessageBoxImage.Error);

                    return;
                }

                string disableReason = "";

                if (enable)
                {
                    // check for native host, native host browsers
                    DoNativeChromeCheck();
                    DoFirefoxCheck();
                }
                else
                {
                    // If disabling, show the reason-prompt dialog
                    // - Only new-CE packages allow entering a reason.
                    bool showOptionalReason = (allowDisableConfiguration == EnableDisableMode.UserCanEnableAndDisable ||
                                               allowDisableConfiguration == EnableDisableMode.AdminCanEnableAndDisable);

                    DisableSureClickDialog dialog = new DisableSureClickDialog(showOptionalReason);
                    bool? result = dialog.ShowDialog();
                    // ShowDialog returns a nullable bool, and both null and false are treated as
                    // cancel.
                    if (result != true)
                    {
                        // If the user cancelled the request the dialog, bail out

                        Log.Event($"User cancelled disable request");
                        return;
                    }

                    disableReason = dialog.Reason;
                }

                Log.Debug($"Starting {((enable) ? "enable" : "disable")} request");

                await Task.Run(() =>
                {
                    // Admin modes always go through the elevated API, even when the current user
                    // is already an admin.
                    if (requireAdmin)
                    {
                        try
                        {
                            if (enable)
                            {
                                // Enable with elevation
                                mElevatedApis.Enable();
                            }
                            else
                            {
                                // Disable with elevation
                                mElevatedApis.Disable(disableReason);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"{((enable) ? "enable" : "disable")} request failed: {ex}");
                            // Failure is only logged. The guard is still held here, so this
                            // recomputes CanEnable but does not reset the toggle value.
                            UpdateEnableDisableState();
                        }
                    }
                    else
                    {
                        // Try to enable/disable with the native calls which don't require elevation
                        if (mDeviceService != null)
                        {
                            if (enable)
                            {
                                Log.Event($"Enable Sure Click (non-admin)");
                                mDeviceService.BrEnable();
                            }
                            else
                            {
                                Log.Event($"Disable Sure Click (non-admin)");
                                mDeviceService.BrDisable(disableReason);
                            }
                        }
                    }
                });

                // The guard is held for 5000 ms after the request is issued. During that time
                // polls keep showing the user's choice instead of the device state from before the
                // request. When the guard is released, the next poll takes the value from the
                // device again.
                await Task.Delay(5000);
            }
        }

        /// <summary>
        /// Checks if native Chrome host or native Chrome host mode is running and will keep Chrome from being
        /// redirected to Sure Click. Asks the user to close the process or processes if it will cause problems.
        /// User can choose to have the processes killed as well.
        /// </summary>
        private void DoNativeChromeCheck()
        {
            var chromeSupport = (BrowserChromeSupport)CppLibs.GetPropertyInteger("Browser.Chrome");

            // The check runs only when redirect is on and the Chrome mode is host-or-native or not
            // yet initialized.
            if (CppLibs.GetPropertyBoolean("Browser.ChromeRedirect")
                && (chromeSupport == BrowserChromeSupport.ChromeHostOrNative || chromeSupport == BrowserChromeSupport.Uninitialized))
            {
                // A process that cannot be accessed can only be reported to the user. Processes
                // that can be listed are offered for termination, and they are ended only on Yes.
                if (Utils.IsBrowserProcessInaccessible("chrome"))
                {
                    MessageBox.Show(Helpers.SplitStringLines(Properties.Resources.CloseChromeUserMsg),
                                    Properties.Resources.DisplayName_SureClick,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
                else if (Utils.GetNativeBrowserProcessList("chrome").Count > 0)
                {
                    var result = MessageBox.Show(Helpers.SplitStringLines(Properties.Resources.CloseChromeAutoMsg),
                                                 Properties.Resources.DisplayName_SureClick,
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Warning);

                    if (result == MessageBoxResult.Yes)
                    {
                        Utils.KillNativeBrowserProcesses("chrome");
                    }
                }
            }
        }

        /// <summary>
        /// Checks if native Firefox host is running and will keep Firefox from being
        /// redirected to Sure Click. Asks the user to close the process if it will cause problems.
        /// User can choose to have the process killed as well.
        /// </summary>
        private void DoFirefoxCheck()
        {
            var firefoxSupport = (BrowserFirefoxSupport)CppLibs.GetPropertyInteger("Browser.Firefox");
            // The check runs only for the native-host or uninitialized Firefox modes. It follows
            // the same inform-or-offer-to-kill pattern as the Chrome check.
            if (firefoxSupport == BrowserFirefoxSupport.NativeHost || firefoxSupport == BrowserFirefoxSupport.Uninitialized)
            {
                if (Utils.IsBrowserProcessInaccessible("firefox"))
                {
                    MessageBox.Show(Helpers.SplitStringLines(Properties.Resources.CloseFirefoxUserMsg),
                                    Properties.Resources.DisplayName_SureClick,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                }
                else if (Utils.GetNativeBrowserProcessList("firefox").Count > 0)
                {
                    var result = MessageBox.Show(Helpers.SplitStringLines(Properties.Resources.CloseFirefoxAutoMsg),
                                                 Properties.Resources.DisplayName_SureClick,
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Warning);

                    if (result == MessageBoxResult.Yes)
                    {
                        Utils.KillNativeBrowserProcesses("firefox");
                    }
                }
            }
        }
        #endregion  // Enable/Disable Sure Click

        #region Template Creation

        /// <summary>
        /// Whether Sure Click initialization controls should be visible or not.
        /// </summary>
        /// <returns>
        /// True - user should be able to see initialization controls
        /// False - user should not be able to see initialization controls
        /// </returns>
        public bool ShowInitializationControls()
        {
            // Template creation controls are hidden while passive, even if the user may create
            // templates.
            return CppLibs.GetPropertyBoolean("LCM.UserCanCreateTemplate") && !IsolationPassive;
        }

        /// <summary>
        /// Returns whether the user is able to interact with the initialization controls visible for user.
        /// (The "Enable" button)
        /// </summary>
        /// <returns>
        /// True - user should be able to enable/disable, call InitializeSureClick
        /// False - anything else: disable the enable button
        /// </returns>
        public bool EnableInitializationControls()
        {
            // If Sure Click doesn't say user can engage initialization, disable the button
            if (mCurrentUserState == null)
            {
                return false;
            }

            // The user state must allow initialization, no run may be in progress, and no product
            // reboot may be pending.
            if (!mCurrentUserState.AllowInitialization())
            {
                return false;
            }

            // If initialization is already running, disable the button (user should use the cancel button through the overlay)
            if (InitializationInProgress())
            {
                return false;
            }

            // check for upward reasons (ex: pending reboot)
            // (If a reboot/other task needs to occur before we allow initialization, don't allow initialization.)
            if (Utils.IsProductRebootPending())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// "Is vmcompute working to create a template?"
        /// </summary>
        /// <returns></returns>
        public bool InitializationInProgress()
        {
            // Only the templating state carries progress and pause data. Every other state counts
            // as not initializing.
            var initializing = mCurrentUserState as BrUserStateTemplating;
            return (initializing != null) && !initializing.IsPaused;
        }

        /// <summary>
        /// Either not signed in or signed in but switched out, "is vmcompute currently creating a template of MY user settings?"
        /// </summary>
        /// <returns></returns>
        public bool InitializingCurrentUser()
        {
            var initializing = mCurrentUserState as BrUserStateTemplating;
            return (initializing != null) && initializing.CurrentUserInProgress;
        }

        /// <summary>
        /// If another user is currently running, "is vmcompute currently creating a template of that user"? 
        /// (another *one of the users' settings)
        /// </summary>
        /// <returns></returns>
        public bool InitializingOtherUser()
        {
            var initializing = mCurrentUserState as BrUserStateTemplating;
            return (initializing != null) && initializing.OtherUserInProgress;
        }

        /// <summary>
        /// Displays the cancel button for the overlay if vmcompute is currently creating a template.
        /// (The "Cancel" button)
        /// </summary>
        /// <returns></returns>
        public bool CanCancelInitialization()
        {
            var initializing = mCurrentUserState as BrUserStateTemplating;

            // must be initializing, and pause button must be enabled
            return (initializing != null) &&
                   !initializing.IsPaused &&
                   (!initializing.IsCancelling) &&
                   CppLibs.GetPropertyBoolean("UserInteraction.ShowCancelInitButton");
        }

        /// <summary>
        /// Templating progress 0-100, or some cancel-template state.
        /// </summary>
        /// <returns></returns>
        public int InitializationProgressPercentage()
        {
            var initializing = mCurrentUserState as BrUserStateTemplating;
            if (initializing != null)
            {
                // The progress value is clamped to 0–100. For example, -5 becomes 0 and 130
                // becomes 100.
                return Math.Max(0, Math.Min(initializing.Progress.Percent, 100));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Initialize Sure Click (start templating)
        /// </summary>
        public async Task InitializeSureClick()
        {
            Log.Debug("Initialize request");

            await Task.Run(() =>
            {
                if (mDeviceService == null)
                {
                    return false;
                }

                // NotifyInitializationChanged is raised on the thread-pool thread here, so its
                // handlers must marshal to the UI themselves.
                bool result = mDeviceService.BrStartTemplateCreation(Resources.Resources.Initialization_TemplateCreateReason);

                // request immediate state update for control update responsiveness
                NotifyInitializationChanged();

                return result;
            }).ContinueWith(previous =>
            {
                if (!previous.Result)
                {
                    // Show a message box with the "you can't create a new template" box
                    mChildWindowManager.ShowMessageDialog(
                        Properties.Resources.DisplayName_SureClick,
                        Resources.Resources.Initialization_FailMsg,
                        MessageDialogParameters.SimpleError());
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Cancel Sure Click (stop templating)
        /// </summary>
        public async Task CancelInitialization()
        {
            // Nothing is sent unless the user confirms.
            bool isCancelConfirmed = await KryptonUtils.ConfirmOkCancel(mChildWindowManager, Properties.Resources.DisplayName_SureClick, Properties.Resources.InitLabel_ConfirmCancel);
            if (isCancelConfirmed)
            {
                await Task.Run(() =>
                {
                    Log.Debug("Cancel initialization request");
                    if (mDeviceService == null)
                    {
                        return;
                    }

                    // This notification is raised from the worker thread as well, straight after
                    // the cancel call, so the overlay updates without waiting for the next poll.
                    mDeviceService.BrCancelTemplate(Resources.Resources.Initialization_TemplateCreateReason);

                    // Show starting... immediately instead of waiting till the next poll.
                    NotifyInitializationChanged();
                });
            }
        }
        #endregion  // Template Creation

        #region Statistics

        /// <summary>
        /// The cumulative microVMs
        /// </summary>
        /// <returns></returns>
        public long TotalApplicationsIsolated()
        {
            // -1 means the count is not known yet, and it is reported as 0 until the first read.
            return Math.Max(0, mCumulativeMicroVMs);
        }

        /// <summary>
        /// Currently running micro VMs
        /// </summary>
        /// <returns></returns>
        public long CurrentApplicationsIsolated()
        {
            // This is clamped the same way, so an unknown active count reads as 0.
            return Math.Max(0, mActiveMicroVMs);
        }

        /// <summary>
        /// Gets whether to display the button to launch Live view
        /// </summary>
        /// <returns></returns>
        public bool ShowLiveViewControl()
        {
            return CppLibs.ShowStatusMonitor();
        }

        /// <summary>
        /// Gets whether to allow the user to open Live View
        /// </summary>
        /// <returns></returns>
        public bool EnableLiveViewControl()
        {
            return CppLibs.IsProductActivated();
        }

        /// <summary>
        /// Opens Live View (the status monitor)
        /// </summary>
        public async Task OpenLiveView()
        {
            Log.Debug("Open Live View request");

            await Task.Run(() =>
            {
                // Spawn returns false when the launch fails, and the continuation then shows an
                // error on the caller's context.
                return Utils.Spawn(Utils.InstallLaunchDir() + "servers\\BellaLia.exe", "", true);
            }).ContinueWith(previous =>
            {
                if (!previous.Result)
                {
                    MessageBox.Show(Resources.Resources.FailedToOpen_LiveView, Properties.Resources.DisplayName_SureClick, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion  // Statistics

        #region Settings
        /// <summary>
        /// Whether the SecureView menu should be shown
        /// </summary>
        /// <returns></returns>
        public bool ShowSecureViewSettings()
        {
            return mShowSecureViewSettings;
        }

        /// <summary>
        /// Whether the user has configured the SecureView button to show
        /// </summary>
        /// <returns></returns>
        public bool UserWantsSecureViewButton()
        {
            return mUserWantsSecureViewButton;
        }

        /// <summary>
        /// Changes the setting for secure view webpage button
        /// </summary>
        /// <param name="display"></param>
        public async Task SetUserWantsSecureViewButton(bool display)
        {
            // The field is set before the property is written, so the UI sees the new value at
            // once. The next full update reads the stored property back into this field.
            mUserWantsSecureViewButton = display;
            await Task.Run(() =>
            {
                CppLibs.SetProperty("Untrusted.UserWantsSecureViewButton", display, CppLibs.PropertyType.BOOL_PREF);
            });
        }

        /// <summary>
        /// Whether the accessibility settings should be shown
        /// </summary>
        /// <returns></returns>
        public bool ShowAccessibilitySettings()
        {
            return mShowAccessibilitySettings;
        }

        /// <summary>
        /// Accessibility setting state
        /// </summary>
        /// <returns></returns>
        public bool AccessibilityEnabled()
        {
            return mAccessibilityEnabled;
        }

        /// <summary>
        /// Whether accessibility settings setting can be changed
        /// </summary>
        /// <returns></returns>
        public bool CanEnableAccessibility()
        {
            return mCanEnableAccessibility;
        }

        /// <summary>
        /// Sets the accessibility flag
        /// </summary>
        /// <param name="enable">Whether to enable accessibility mode</param>
        public async Task SetAccessibilityEnabled(bool enable)
        {
            // The field is updated first, as with the SecureView setting. UpdateSettings later
            // brings it back in line with the stored property.
            mAccessibilityEnabled = enable;
            await Task.Run(() =>
            {
                CppLibs.SetProperty("Accessibility.Enable", enable, CppLibs.PropertyType.BOOL_PREF);
            });
        }

        /// <summary>
        /// Whether to use secure browser mode to open PDFs
        /// </summary>
        /// <returns></returns>
        public bool UseSecureBrowserForPDF()
        {
            return mUseSecureBrowserForPDF;
        }

        /// <summary>
        /// Whether the setting for PDF via secure browser may be configured
        /// </summary>
        /// <returns></returns>
        public bool CanUseSecureBrowserForPDF()
        {
            return mCanUseSecureBrowserForPDF;
        }

        /// <summary>
        /// Sets the use of secure browser mode to open PDFs
        /// </summary>
        /// <param name="enable">Whether to use secure browser to open PDFs</param>
        public async Task SetUseSecureBrowserForPDF(bool enable)
        {
            // The field is updated first. The stored property is written on a worker thread and
            // read back on the next full update.
            mUseSecureBrowserForPDF = enable;
            await Task.Run(() =>
            {
                CppLibs.SetProperty("Untrusted.UseSecureBrowserAsPdfViewer", enable, CppLibs.PropertyType.BOOL_PREF);
            });
        }

        /// <summary>
        /// Gets the current app pack summary
        /// </summary>
        /// <returns></returns>
        public string AppPackSummary()
        {
            return mAppPackSummary;
        }

        /// <summary>
        /// Gets the list of incompatible Sure Click products from the tag system
        /// </summary>
        /// <returns></returns>
        public string IncompatibleProductList()
        {
            return mIncompatibleProductList;
        }

        /// <summary>
        /// Gets whether the installed Outlook version is unsupported
        /// </summary>
        /// <returns></returns>
        public bool IsOutlookUnsupported()
        {
            return CppLibs.IsOutlookUnsupported();
        }

        /// <summary>
        /// Launches the support page for unsupported outlook documentation
        /// </summary>
        /// <returns></returns>
        public async Task LearnMoreAboutUnsupportedOutlook()
        {
            await ValneMex.Utils.CheckAndOpenURL("https://docs.example/console/11.0/index.html#appendix-e");
        }

        /// <summary>
        /// Whether the system info button should be visible
        /// </summary>
        /// <returns></returns>
        public bool ShowSystemInfoButton()
        {
            return mIsEnterpriseProduct;
        }

        /// <summary>
        /// Whether the system info button is disabled waiting for a response from service
        /// </summary>
        /// <returns></returns>
        public bool GettingSystemInfo()
        {
            return mGettingSystemInfo;
        }

        /// <summary>
        /// Fetches system info and shows it in a dialog
        /// </summary>
        /// <returns></returns>
        public async Task ShowSystemInfo()
        {
            Log.Debug("Show System Info request");
            mGettingSystemInfo = true;
            NotifyButtonsChanged();

            // The flag disables the system-info button until the continuation runs on the caller's
            // context.
            await Task.Run<BrKryptonDeviceCapabilities>(() =>
            {
                return mDeviceService.BrFindDeviceCapabilities();
            }).ContinueWith(previous =>
            {
                // The busy flag is cleared and the buttons notified before the result is read, so
                // the button is enabled again even when nothing is found.
                mGettingSystemInfo = false;
                NotifyButtonsChanged();

                // Show any system info we discovered
                var result = previous.Result;
                if (result != null)
                {
                    // Show system info dialog
                    new Dialogs.SystemInfoDialog(result.SystemInfoList).ShowDialog();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion  // Settings

        #region Logging

        /// <summary>
        /// Update logging status
        /// </summary>
        private void UpdateLogging()
        {
            mLoggingStatus.Update();
        }
        #endregion Logging

        #region Statistics
        /// <summary>
        /// Update statistics
        /// </summary>
        private void UpdateStatistics()
        {
            if (mDeviceService == null)
            {
                return;
            }

            bool hasUpdates = false;
            // Statistics are read only while the device service is ready, the product is activated
            // and the install is not passive. Otherwise the old values are kept.
            if (mDeviceService.IsReady() && CppLibs.IsProductActivated() && !IsolationPassive)
            {
                BrCumulativeVMStats cumulativeVMStats = mDeviceService.BrGetCumulativeVMStats();
                if (cumulativeVMStats != null)
                {
                    // The total is documents plus pages. For example, 12 documents and 30 pages
                    // give 42, shown in the status text as "<b>42</b>".
                    long total = cumulativeVMStats.DocsOpened + cumulativeVMStats.PagesOpened;
                    // mCumulativeMicroVMs starts at -1, so the first successful read, even one of
                    // 0, posts the status text.
                    if (total != mCumulativeMicroVMs)
                    {
                        mCumulativeMicroVMs = total;
                        hasUpdates = true;

                        // Notify UI of update to total since install
                        string appsIsolatedBold = $"<b>{mCumulativeMicroVMs}</b>";
                        string statusText = string.Format(Resources.Resources.Statistic_SureClick_ApplicationsIsolated, appsIsolatedBold);
                        mModuleUpdateHealth.UpdateModuleStatusText(SureClickModuleInfo.Instance.SdkIdentifier, statusText);
                    }
                }

                BrActiveVMStats activeVMStats = mDeviceService.BrGetActiveVMStats();
                if (activeVMStats != null)
                {
                    long active = activeVMStats.TotalMicroVMs;
                    // Unlike the cumulative count, the active count changes only the console
                    // statistic, not the module status text.
                    hasUpdates |= (active != mActiveMicroVMs);
                    mActiveMicroVMs = active;
                }
            }

            if (hasUpdates)
            {
                NotifyStatisticChanged();
            }
        }
        #endregion  // Statistics

        #region Settings
        /// <summary>
        /// Import setting updates (called after a state update)
        /// </summary>
        private void UpdateSettings()
        {
            bool hasUpdates = false;

            // Whether secure view settings should be displayed
            bool showSecureViewSettings = !IsolationPassive && CppLibs.GetPropertyBoolean("Untrusted.Enabled") &&
                                          CppLibs.IsSecureViewButtonAllowed();
            if (showSecureViewSettings != mShowSecureViewSettings)
            {
                mShowSecureViewSettings = showSecureViewSettings;
                hasUpdates = true;
            }

            // Whether secure view button is enabled
            bool userWantsSecureViewButton = CppLibs.GetPropertyBoolean("Untrusted.UserWantsSecureViewButton");
            if (userWantsSecureViewButton != mUserWantsSecureViewButton)
            {
                mUserWantsSecureViewButton = userWantsSecureViewButton;
                hasUpdates = true;
            }

            // Whether accessibility setting is enabled
            bool accessibilityEnabled = CppLibs.GetPropertyBoolean("Accessibility.Enable");
            if (accessibilityEnabled != mAccessibilityEnabled)
            {
                mAccessibilityEnabled = accessibilityEnabled;
                hasUpdates = true;
            }

            // Whether accessibility setting can be modified
            bool canEnableAccessibility = !CppLibs.PropertyIsConfiguredByPolicy("Accessibility.Enable");
            if (canEnableAccessibility != mCanEnableAccessibility)
            {
                mCanEnableAccessibility = canEnableAccessibility;
                hasUpdates = true;
            }

            // Whether secure browser should be used to open PDFs
            bool useSecureBrowserForPDF = CppLibs.GetPropertyBoolean("Untrusted.UseSecureBrowserAsPdfViewer");
            if (useSecureBrowserForPDF != mUseSecureBrowserForPDF)
            {
                mUseSecureBrowserForPDF = useSecureBrowserForPDF;
                hasUpdates = true;
            }

            // Whether secure browser flag can be modified
            bool canUseSecureBrowserForPDF = !CppLibs.PropertyIsConfiguredByPolicy("Untrusted.UseSecureBrowserAsPdfViewer");
            if (canUseSecureBrowserForPDF != mCanUseSecureBrowserForPDF)
            {
                mCanUseSecureBrowserForPDF = canUseSecureBrowserForPDF;
                hasUpdates = true;
            }

            // App pack summary
            string appPackSummary = Utils.GetAppPackSummary(Utils.AppPackSummaryType.All);
            if (appPackSummary != mAppPackSummary)
            {
                mAppPackSummary = appPackSummary;
                hasUpdates = true;
            }

            // List of incompatible products (if we are supporting them)
            string incompatibleProductText = CppLibs.GetPropertyBoolean("vSentry.AllowIncompatibleProducts") ? "" : Utils.GetIncompatibleProductText();
            if (incompatibleProductText != mIncompatibleProductList)
            {
                mIncompatibleProductList = incompatibleProductText;
                hasUpdates = true;
            }            

            // All setting changes share one notification per update.
            if (hasUpdates)
            {
                NotifySettingChanged();
            }
        }
        #endregion  // Settings

        #region Buttons
        /// <summary>
        /// Update button states
        /// </summary>
        private void UpdateButtons()
        {
            NotifyButtonsChanged();
        }
        #endregion  // Buttons

        #region SureSense Alert
        /// <summary>
        /// Whether we can open the file in Sure Click or not
        /// </summary>
        public bool CanViewSecurely(string filePath)
        {
            if (mDeviceService == null)
            {
                return false;
            }

            // Path.GetExtension returns the extension with its leading dot, an empty string when
            // there is none, or null for a null path.
            string extension = Path.GetExtension(filePath);
            return mDeviceService.BrCanExtensionBeOpenedInuVM(extension);
        }

        /// <summary>
        /// Asks Sure Click to view the quarantined file in a micro VM
        /// </summary>
        public async Task ViewQuarantinedFile(string filePath, string fileHash)
        {
            // we are running or preparing to run isolation

            if (mCurrentUserState is BrUserStateRunning || mCurrentUserState is BrUserStateBackgroundTemplating)
            {
                Log.Event($"Attempt to view file {filePath} (hash {fileHash})");

                await Task.Run<bool>(() =>
                {
                    if (mDeviceService != null)
                    {
                        return mDeviceService.BrOpenQuarantinedFile(fileHash, filePath);
                    }
                    return false;
                }).ContinueWith(previous =>
                {
                    if (!previous.Result)
                    {
                        Log.Debug($"Unable to view quarantined file: {filePath}");
                        mChildWindowManager.ShowMessageDialog(
                            Properties.Resources.DisplayName_SureSense,
                            Resources.Resources.AlertViewSecurely_Error,
                            MessageDialogParameters.SimpleError());
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            // isolation is not running
            else
            {
                Log.Debug($"Unable to view quarantined file while isolation is not running: {filePath}");

                // The module's display name is placed into the not-running message.
                string message = string.Format(Resources.Resources.AlertViewSecurely_NotRunning, Properties.Resources.DisplayName_SureClick);
                await mChildWindowManager.ShowMessageDialog(
                            Properties.Resources.DisplayName_SureSense,
                            message,
                            MessageDialogParameters.SimpleError());
            }
        }
        #endregion  // SureSense Alert

        #region About Info
        /// <summary>
        /// Returns About text for the Sure Click module.
        /// </summary>
        /// <returns></returns>
        public static string AboutText()
        {
            var appPackSummary = Utils.GetAppPackSummary(Utils.AppPackSummaryType.All);
            // A null or empty summary produces no About text at all rather than a bare label.
            if (string.IsNullOrEmpty(appPackSummary))
            {
                return "";
            }

            // The label is prefixed only when a summary exists.
            return "App packs: " + appPackSummary;
        }
        #endregion  //  About Info
    }
}
