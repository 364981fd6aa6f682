using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ValneMex;
using Properties = ValneMex.Properties;
using IXVEVO.Honeycomb.Sdk.Win10.Logging.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.Alerts;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Alerts;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Toast;
using IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;
using IXVEVO.SecurityDashboard.KryptonModules.EnableDisable;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Services.Alerts;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using Microsoft.Toolkit.Uwp.Notifications;
using SecurityAlert = ValneMex.Alerts.SecurityAlert;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense
{
    /// <summary>
    /// Polls the interface service on the host's fast tick, caches its state for the console, and
    /// raises change events only when a cached value moves. User actions go through the elevated
    /// API when policy requires admin rights, or through the interface service otherwise.
    /// </summary>
    internal class SureSenseService : IStartWhenHostReady, ISureSenseService
    {
        private readonly IModuleLogger<SureSenseModule> mModuleLogger;
        private readonly IModuleUpdateState mModuleUpdateState;
        private readonly IModuleUpdateHealth mModuleUpdateHealth;
        private readonly IModuleContextMenu mModuleContextMenu;
        private readonly INotificationAreaProvider mNotificationAreaProvider;
        private readonly IToastNotificationService mToastNotificationService;
        private readonly INavigationService mNavigationService;
        private readonly IChildWindowManager mChildWindowManager;
        private readonly IConsoleWindowService mConsoleWindowService;
        private readonly ISureSenseElevatedApis mElevatedApis;
        private readonly IKryptonAlertService mKryptonAlertService;
        private readonly ITimerService mTimerService;

        /// <summary>
        /// Sure Sense service API
        /// </summary>
        private SureSenseInterfaceService mSureSenseService;
        
        /// <summary>
        /// A list of file paths to files that have been restored in this session
        /// </summary>
        private List<string> mRestoredFiles { get; set; } = new List<string>();

        /// <summary>
        /// Last time Sure Sense updated in current session
        /// </summary>
        private string mLastUpdated = "";

        /// <summary>
        /// If Sure Sense update is in progress
        /// </summary>
        private bool mUpdateInProgress = false;
        
        /// <summary>
        /// Can start full scan
        /// </summary>
        private bool mCanStartFullScan = false;
        
        /// <summary>
        /// If Sure Sense full scan is in progress
        /// </summary>
        private bool mFullScanInProgress = false;

        /// <summary>
        /// Cached total number of files scanned for efficient population of infobox. Initialise to -1 so first population will happen
        /// </summary>
        private long mTotalFilesScanned = -1;

        /// <summary>
        /// Cached number of files scanned in current or last full scan for efficient population of UI
        /// </summary>
        private long mFullScanFilesScanned = 0;

        /// <summary>
        /// Cached duration of current or last full scan for efficient population of UI
        /// </summary>
        private string mFullScanDuration = "";

        /// <summary>
        /// Cached last scan date for efficient population of UI
        /// </summary>
        private string mLastFullScan = "";

        /// <summary>
        /// Cached enable state for efficient population of UI
        /// </summary>
        private EditableValue<bool> mEnabled;

        /// <summary>
        /// Can currently enable
        /// </summary>
        private bool mCanEnable = false;

        /// <summary>
        /// Indicates whether behavioural protection is licensed and shown
        /// </summary>
        private bool mShowBehaviouralProtection = false;

        /// <summary>
        /// Indicates whether behavioural protection currently can be enabled
        /// </summary>
        private bool mCanEnableBehaviouralProtection = false;

        /// <summary>
        /// Cached behavioural protection enable state for efficient population of UI
        /// </summary>
        private EditableValue<bool> mBehaviouralProtectionEnabled;


        /// <summary>
        /// Indicates whether scheduled scan is shown
        /// </summary>
        private bool mShowScheduledScan = false;

        /// <summary>
        /// Indicates whether scheduled scan can be edited
        /// </summary>
        private bool mCanEditScheduledScan = false;

        /// <summary>
        /// Cached scheduled scan enable state for efficient population of UI
        /// </summary>
        private EditableValue<bool> mScheduledScanEnabled;

        /// <summary>
        /// Cached scheduled scan daily?/weekly? for efficient population of UI (only when in enabled state)
        /// </summary>
        private EditableValue<bool> mScheduledScanDailyNotWeekly;

        /// <summary>
        /// Cached scheduled scan time for efficient population of UI (only when in enabled state)
        /// </summary>
        private EditableValue<DateTime> mScheduledScanTime;

        /// <summary>
        /// Cached scheduled scan day for efficient population of UI (only when in enabled state)
        /// </summary>
        private EditableValue<DayOfWeek> mScheduledScanDay;

        /// <summary>
        /// Cached scheduled scan reduced speed for efficient population of UI (only when in enabled state)
        /// </summary>
        private EditableValue<bool> mScheduledScanReducedSpeed;

        /// <summary>
        /// Cached scheduled scan plugged in for efficient population of UI (only when in enabled state)
        /// </summary>
        private EditableValue<bool> mScheduledScanPluggedInOnly;

        /// <summary>
        /// Indicates whether drive insertion scan is shown
        /// </summary>
        private bool mShowDriveInsertionScan = false;

        /// <summary>
        /// Indicates whether drive insertion scan can be edited
        /// </summary>
        private bool mCanEditDriveInsertionScan = false;

        /// <summary>
        /// Cached drive insertion scan enable state for efficient population of UI
        /// </summary>
        private EditableValue<bool> mDriveInsertionScanEnabled;

        /// <summary>
        /// Cached drive insertion scan auto or user mode for efficient population of UI (only when in enabled state)
        /// </summary>
        private EditableValue<bool> mDriveInsertionAutoScan;

        /// <summary>
        /// Cache of drive insertion scanner's known about drives and their scanning state
        /// </summary>
        private List<VolumeScanInformation> mDriveInsertionScans = new List<VolumeScanInformation>();

        /// <summary>
        /// Cached count of drive insertion scans currently in progress
        /// </summary>
        private int mDriveInsertionScansInProgress = 0;

        
        /// <summary>
        /// Cache the last shown module state so we can detect changes
        /// </summary>
        private ModuleState? mPrevModuleState = null;
        
        /// <summary>
        /// Cache the last shown application health state so we can detect changes
        /// </summary>
        private ApplicationHealth? mPrevAppHealth = null;
        
        /// <summary>
        /// Cached last status string for logging purposes
        /// </summary>
        private string mLastStatusStr = "";

        /// <summary>
        /// Cached if the Sure Sense product is considered a Demo 
        /// </summary>
        private bool mIsRetailDemoMode = CppLibs.IsRetailDemoMode();

        /// <summary>
        /// Cached if we're currently showing the Scan and Update quick actions 
        /// </summary>
        private bool mShowingScanAction = false;
        
        /// <summary>
        /// Cached if we're currently waiting for Sure Sense to complete it's first full scan
        /// </summary>
        private bool mAwaitingFirstScan = false;

        /// <summary>
        /// Timestamp of when last alert notification was shown
        /// </summary>
        private long mLastAlertTime = 0;
        
        /// <summary>
        /// Timestamp of when last drive inserted transition occurred
        /// </summary>
        private long mLastDriveInsertedTime = 0;

        /// <summary>
        /// Logging state management
        /// </summary>
        private LoggingStatus mLoggingStatus;

        /// <summary>
        /// Menu item state tracking
        /// </summary>
        private enum TrayMenuItemState
        {
            ShowEnable,
            ShowDisable,
            NotShown
        }
        
        /// <summary>
        /// Cached UI state for tray icon menu item
        /// </summary>
        private TrayMenuItemState mTrayMenuItemState = TrayMenuItemState.NotShown;

        /// <summary>
        /// Cached malware definition version number. Note this only updates at startup and when signatures change
        /// </summary>
        private string mMalwareDefinitionsVersion = "";

        /// <summary>
        /// Cached app pack summary string.
        /// </summary>
        private string mAppPackSummary = "";

        /// <summary>
        /// Cached incompatible products detected
        /// </summary>
        private string mIncompatibleProductList = "";

        /// <summary>
        /// Indicates if this is the firt UI update. We want at least one UI tick to occur on app start even if no console window requested in order to initialise settings
        /// </summary>
        private bool mFirstUpdate = true;

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="moduleLogger"></param>
        /// <param name="moduleUpdateState"></param>
        /// <param name="moduleUpdateHealth"></param>
        /// <param name="moduleLoggingStatus"></param>
        /// <param name="moduleContextMenu"></param>
        /// <param name="alertViewModelManager"></param>
        /// <param name="notificationAreaProvider"></param>
        /// <param name="toastNotificationService"></param>
        /// <param name="navigationService"></param>
        /// <param name="childWindowManager"></param>
        /// <param name="consoleWindowService"></param>
        /// <param name="elevatedApis"></param>
        /// <param name="kryptonAlertService"></param>
        /// <param name="loggingService"></param>
        /// <param name="timerService"></param>
        public SureSenseService(IModuleLogger<SureSenseModule> moduleLogger, IModuleUpdateState moduleUpdateState,
            IModuleUpdateHealth moduleUpdateHealth, IModuleLoggingStatus moduleLoggingStatus, IModuleContextMenu moduleContextMenu,
            IAlertViewModelManager alertViewModelManager, INotificationAreaProvider notificationAreaProvider, IToastNotificationService toastNotificationService,
            INavigationService navigationService, IChildWindowManager childWindowManager, IConsoleWindowService consoleWindowService, ISureSenseElevatedApis elevatedApis, IKryptonAlertService kryptonAlertService,
            ILoggingService loggingService, ITimerService timerService)
        {
            mModuleLogger = moduleLogger;
            mModuleUpdateState = moduleUpdateState;
            mModuleUpdateHealth = moduleUpdateHealth;
            mModuleContextMenu = moduleContextMenu;
            mNotificationAreaProvider = notificationAreaProvider;
            mToastNotificationService = toastNotificationService;
            mNavigationService = navigationService;
            mChildWindowManager = childWindowManager;
            mConsoleWindowService = consoleWindowService;
            mElevatedApis = elevatedApis;
            mKryptonAlertService = kryptonAlertService; 
            mTimerService = timerService;
            // The alert view model registration below must happen in the constructor, before any
            // alert is produced.
            mLoggingStatus = new LoggingStatus(moduleLoggingStatus, loggingService, SureSenseModuleInfo.Instance.SdkIdentifier);

            // Alert Manager must be initialised before it is used here
            alertViewModelManager.RegisterAlertViewModel<SureSenseAlert, SureSenseAlertViewModel>();
            
            // Each EditableValue gets a refresh method that calls the matching Update* with force
            // set. That way a change in edit state always reaches the UI even if the engine value
            // is unchanged.
            mEnabled = new EditableValue<bool>(false, RefreshEnableDisableUI);

            mBehaviouralProtectionEnabled = new EditableValue<bool>(false, RefreshBehaviouralProtectionUI);
            mScheduledScanEnabled = new EditableValue<bool>(false, RefreshScheduledScanUI);
            mScheduledScanDailyNotWeekly = new EditableValue<bool>(false, RefreshScheduledScanUI);
            mScheduledScanTime = new EditableValue<DateTime>(new DateTime(), RefreshScheduledScanUI);
            // Saturday matches the fallback used by BitMaskToDayOfWeek and by UpdateSettings when
            // no schedule info is returned.
            mScheduledScanDay = new EditableValue<DayOfWeek>(DayOfWeek.Saturday, RefreshScheduledScanUI);
            mScheduledScanReducedSpeed = new EditableValue<bool>(false, RefreshScheduledScanUI);
            mScheduledScanPluggedInOnly = new EditableValue<bool>(false, RefreshScheduledScanUI);

            mDriveInsertionScanEnabled = new EditableValue<bool>(false, RefreshDriveInsertionScanUI);
            mDriveInsertionAutoScan = new EditableValue<bool>(false, RefreshDriveInsertionScanUI);
        }

        /// <summary>
        /// Service start
        /// </summary>
        public void Start()
        {
            // The initial tick runs before OnFastTick is subscribed and before the interface
            // service exists. Only visibility is published at that point. BeginFetch is
            // asynchronous, and the rest of the state arrives through OnServiceReady.
            if (!KryptonUtils.AllowModuleToRun())
            {
                return;
            }

            // Determine initial state. Can be read now.
            Timer_OnTick(null, null);

            // Watch for tick events
            mTimerService.OnFastTick += Timer_OnTick;

            // Begin fetching Sure Sense service
            StartSureSenseService();
        }

        /// <summary>
        /// Notify something related to scanning state has changed
        /// </summary>
        private void NotifyScanChanged()
        {
            // These events are raised with null arguments, sometimes from thread-pool threads
            // inside Task.Run.
            OnScanChanged?.Invoke(this, null);
        }
        public event EventHandler OnScanChanged;

        /// <summary>
        /// Notify something related to enabled/disabled state has changed
        /// </summary>
        private void NotifyStateChanged()
        {
            OnStateChanged?.Invoke(this, null);
        }
        public event EventHandler OnStateChanged;

        /// <summary>
        /// Notify something related to settings has changed
        /// </summary>
        private void NotifySettingChanged()
        {
            OnSettingChanged?.Invoke(this, null);
        }
        public event EventHandler OnSettingChanged;

        /// <summary>
        /// Create and start the Sure Sense service
        /// </summary>
        protected void StartSureSenseService()
        {
            // Create service
            mSureSenseService = new SureSenseInterfaceService();
            mSureSenseService.OnServiceReady += SureSenseService_OnServiceReady;
            mSureSenseService.OnFileQuarantined += SureSenseService_OnFileQuarantined;
            mSureSenseService.OnBehaviouralProtection += SureSenseService_OnBehaviouralProtection;
            mSureSenseService.OnFileDeletedFromQuarantine += SureSenseService_OnQuarantineChanged;
            mSureSenseService.OnFileRestoredFromQuarantine += SureSenseService_OnQuarantineChanged;
            mSureSenseService.OnDriveInserted += SureSenseService_OnDriveInserted;
            mSureSenseService.OnDriveInsertionScanComplete += SureSenseService_OnDriveInsertionScanComplete;
            mSureSenseService.OnSignaturesUpdated += SureSenseService_OnSignaturesUpdated;
            mSureSenseService.OnOnDemandScanCompleted += SureSenseService_OnOnDemandScanCompleted;

            // Starts async fetching Sure Sense State service
            mSureSenseService.BeginFetch();
        }

        /// <summary>
        /// Stop the Sure Sense service
        /// </summary>
        public void StopSureSenseService()
        {
            // The handlers removed here must match those added in StartSureSenseService one for
            // one. A missed one would keep this object receiving engine events after StopAll.
            if (mSureSenseService != null)
            {
                // Unregister events
                mSureSenseService.OnServiceReady -= SureSenseService_OnServiceReady;
                mSureSenseService.OnFileQuarantined -= SureSenseService_OnFileQuarantined;
                mSureSenseService.OnBehaviouralProtection -= SureSenseService_OnBehaviouralProtection;
                mSureSenseService.OnFileDeletedFromQuarantine -= SureSenseService_OnQuarantineChanged;
                mSureSenseService.OnFileRestoredFromQuarantine -= SureSenseService_OnQuarantineChanged;
                mSureSenseService.OnDriveInserted -= SureSenseService_OnDriveInserted;
                mSureSenseService.OnDriveInsertionScanComplete -= SureSenseService_OnDriveInsertionScanComplete;
                mSureSenseService.OnSignaturesUpdated -= SureSenseService_OnSignaturesUpdated;
                mSureSenseService.OnOnDemandScanCompleted -= SureSenseService_OnOnDemandScanCompleted;

                mSureSenseService.StopAll();
            }
        }

        /// <summary>
        /// React to service becoming ready
        /// </summary>
        protected void SureSenseService_OnServiceReady(object sender, EventArgs e)
        {
            // Readiness triggers one immediate tick, then the cached definitions version is
            // refreshed, then alerts are rebuilt. The null arguments are ignored by the signatures
            // handler.
            Log.Info("Service ready");
            Timer_OnTick(null, null);

            // Update signatures version string
            SureSenseService_OnSignaturesUpdated(null, null);

            UpdateAlerts();
        }

        /// <summary>
        /// Show an alert notification - note toast notification is constrained to 3 lines of text
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="source"></param>
        /// <param name="showRestart"></param>
        private void ShowAlertNotification(string title, string description, string source, bool showRestart)
        {
            if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowAlertNotifications"))
            {
                Log.Info("Sure Sense alert notification is disabled by configuration");
                return;
            }

            long currentTime = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
            // Times are whole Unix seconds, so this gate is coarse. A first alert at 10.9 s and a
            // second at 13.0 s truncate to 10 and 13, a difference of 3, so both are shown only
            // 2.1 s apart. mLastAlertTime starts at 0, so the first alert of a session is never
            // suppressed. Alerts dropped here do not move the timestamp.
            if (currentTime - mLastAlertTime < 3)
            {
                // We don't want too many notifications from 1 user action
                return;
            }

            mLastAlertTime = currentTime;

            // The toast view is a WPF element, so it is built on the application dispatcher
            // thread. Quarantine and behavioural events from the interface service are not assumed
            // to arrive there.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                AlertToastView toast = new AlertToastView(description, source, showRestart, mNavigationService);

                mToastNotificationService.ShowToastNotificationAsync(title, toast);
            }));
        }

        /// <summary>
        /// React to file being quarantined by Sure Sense
        /// </summary>
        protected void SureSenseService_OnFileQuarantined(object sender, SureSenseInterfaceService.FileQuarantineArgs args)
        {
            Log.Event("On file quarantined - " + args.Path);

            ShowAlertNotification(Properties.Resources.DisplayName_SureSense,
                Resources.Resources.Toast_SureSenseThreatQuarantinedDetail, args.Path, false);


            UpdateAlerts();
        }

        /// <summary>
        /// React to behavioural protection execution
        /// </summary>
        protected void SureSenseService_OnBehaviouralProtection(object sender, SureSenseInterfaceService.BehaviouralProtectionArgs args)
        {
            Log.Event("On behavioral protection - need reboot = " + args.NeedReboot.ToString());

            var needsReboot = args.NeedReboot;
            var detail = string.Format(needsReboot ? Resources.Resources.Toast_SureSenseProtectionRebootDetail : Resources.Resources.Toast_SureSenseProtectionDetail, Utils.SuiteName());
            ShowAlertNotification(Properties.Resources.DisplayName_SureSense, detail, "", needsReboot);


            UpdateAlerts();
        }

        /// <summary>
        /// React to quarantine change
        /// </summary>
        protected void SureSenseService_OnQuarantineChanged(object sender, EventArgs e)
        {
            Log.Info("On quarantine changed");
            UpdateAlerts();
        }

        /// <summary>
        /// If enabled, show a removable drive inserted notification with option to start the insertion scan
        /// </summary>
        private void ShowDriveInsertedNotification(string title, SureSenseInterfaceService.DriveInsertionScanArgs args)
        {
            // The configuration check comes before the throttle, so suppressed notifications do
            // not start a quiet period.
            if (!ShowDriveInsertionScan())
            {
                Log.Info("Sure Sense drive inserted notification is disabled by configuration");
                return;
            }


            // A separate timestamp from alerts, so a drive insertion is not suppressed by a recent
            // threat toast. The three-second window is meant to collapse several events for one
            // physical drive, such as multiple volumes, into one toast.
            long currentTime = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
            if (currentTime - mLastDriveInsertedTime < 3)
            {
                // We don't want to show more than one drive inserted notification for a single drive being inserted
                return;
            }

            mLastDriveInsertedTime = currentTime;


            // Shown as "VolumeName (ScanPath)", for example "USB (E:\)".
            string driveText = args.VolumeName + " (" + args.ScanPath + ")";

            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
            {
                DriveInsertedToastView toast = new DriveInsertedToastView(args.ScanID, driveText, this, mNavigationService);

                // A null result from the toast service is taken to mean the toast was closed
                // without a choice. That cancels the pending insertion scan for that drive.
                if (await mToastNotificationService.ShowToastNotificationAsync(title, toast) == null)
                {
                    // Close button was clicked
                    Log.Event("Cancelling scan when toast was closed");
                    await CancelInsertionScan(args.ScanID);
                }
            }));
        }

        /// <summary>
        /// React to removable drive being inserted
        /// </summary>
        protected void SureSenseService_OnDriveInserted(object sender, SureSenseInterfaceService.DriveInsertionScanArgs args)
        {
            Log.Event("On drive inserted - " + args.ScanPath + " " + args.VolumeName + " ID=" + args.ScanID + " popup=" + args.ShowPopUp);

            if (args.ShowPopUp)
            {
                // This notification title is overridden in a custom notification view
                ShowDriveInsertedNotification(Properties.Resources.DisplayName_SureSense, args);
            }
        }
        
        /// <summary>
        /// If enabled, show a drive insertion scan complete notification
        /// </summary>
        private void ShowDriveInsertionScanCompleteNotification(string title, SureSenseInterfaceService.DriveInsertionScanCompleteArgs args)
        {
            if (!ShowDriveInsertionScan())
            {
                Log.Info("Sure Sense drive insertion scan complete notification is disabled by configuration");
                return;
            }

            string driveText = args.VolumeName + " (" + args.ScanPath + ")";

            ToastContentBuilder toast = WindowsNotification.MakeTemporaryToast("driveInsertionScanComplete", title);
            toast.AddText(driveText);

            // Show
            WindowsNotification.ShowToast(toast, "driveInsertionScanComplete");
        }

        /// <summary>
        /// React to removable drive insertion scan completing
        /// </summary>
        protected void SureSenseService_OnDriveInsertionScanComplete(object sender, SureSenseInterfaceService.DriveInsertionScanCompleteArgs args)
        {
            Log.Event("On drive insertion scan complete - " + args.ScanPath + " " + args.VolumeName + " ID=" + args.ScanID);

            ShowDriveInsertionScanCompleteNotification(Resources.Resources.Toast_SureSenseDriveInsertionScanComplete_Text, args);
        }

        /// <summary>
        /// React to signature updates
        /// </summary>
        protected void SureSenseService_OnSignaturesUpdated(object sender, EventArgs e)
        {
            Log.Event("On signatures updated");

            // Only a real version change raises a settings notification, because the about page
            // shows this string.
            string oldVersion = mMalwareDefinitionsVersion;

            // Update string
            mMalwareDefinitionsVersion = GetMalwareDefinitionsVersion();

            if (mMalwareDefinitionsVersion != oldVersion)
            {
                // Our about page has changed
                NotifySettingChanged();
            }
        }

        /// <summary>
        /// React to on demand scan completing.
        /// Events for quick drive/all drives/inserted ade handled elsewhere
        /// </summary>
        protected void SureSenseService_OnOnDemandScanCompleted(object sender, SureSenseInterfaceService.OnDemandScanCompletedArgs args)
        {
            Log.Event("OnDemand scan complete - type=" + args.ScanType + " scanned=" + args.NumScannedItems + " infected=" + args.HasInfectedItems);

            // Only quick-type completions raise a toast here.
            if (args.ScanType == SureSenseOnDemandScanType.Quick)
            {
                ShowOnDemandScanCompletion(args.NumScannedItems, args.HasInfectedItems);
            }
        }

        /// <summary>
        /// Show toast notification for manual full scan completion (shell context menu)
        /// </summary>
        /// <param name="numScannedItems">Items scanned</param>
        /// <param name="hasInfectedItems">If threats were found</param>
        private void ShowOnDemandScanCompletion(int numScannedItems, bool hasInfectedItems)
        {
            // We don't want these notifications showing if OOBE/Modern Standby is active
            if (!CppLibs.AllowReminderPopups())
            {
                // Both the reminder-popup check and the configuration flag must allow it before
                // anything is shown.
                return;
            }

            if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowContextMenuScanNotifications"))
            {
                return;
            }

            try
            {
                // Exactly one item uses the singular text; zero and any other count use the plural
                // format with the number.
                string itemsStr = numScannedItems == 1 ? Resources.Resources.Toast_SureSenseScanComplete_ItemsOne : string.Format(Resources.Resources.Toast_SureSenseScanComplete_ItemsMany, numScannedItems);
                string threatsStr = !hasInfectedItems
                    ? Resources.Resources.Toast_SureSenseScanComplete_InfectedItemsNotFound
                    : Resources.Resources.Toast_SureSenseScanComplete_InfectedItemsFound;
                
                Log.Event("Showing context menu scan complete windows notification");

                ToastContentBuilder toast = WindowsNotification.MakeTemporaryToast("contextMenuScanComplete", Resources.Resources.Toast_SureSenseScanComplete_Title);
                toast.AddText(itemsStr);
                toast.AddText(threatsStr);

                // Failure to show the system toast is logged and swallowed, so a notification
                // problem never reaches the event source.
                WindowsNotification.ShowToast(toast, "contextMenuScanComplete");
            }
            catch (Exception e)
            {
                Log.Error("Failed to show windows notification: " + e.Message);
            }
        }

        /// <summary>
        /// Window update period
        /// </summary>
        private void Timer_OnTick(object sender, EventArgs e)
        {
            try
            {
                // Visibility and the tray menu are updated before the early return, so hiding the
                // module also hides its menu item.
                bool show = ShouldShowModule();
                UpdateModuleVisibility(show);
                UpdateTrayIconMenu(show);
                if (!show)
                {
                    // Flags are cleared while hidden so the quick action and first-scan prompt are
                    // re-evaluated from scratch when the module shows again.
                    mShowingScanAction = false;
                    mAwaitingFirstScan = false;
                    return;
                }

                // We should always run the fast code on first update in order to initialise things.
                // UI code should be skipped until we know that the user has opened the console, in order to save CPU
                bool uiUpdate = mFirstUpdate || mConsoleWindowService.ConsoleOpen();

                UpdateHealth(uiUpdate);
                if (!uiUpdate)
                {
                    return;
                }

                UpdateEnableDisableState();
                UpdateSettings();
                UpdateLogging();
                UpdateScanStatus();
                UpdateQuickActions();

                // mFirstUpdate stays true until the interface service exists and reports ready.
                // Until then every tick takes the full UI path, even with the console closed, so
                // the cached settings and scan values are filled in as soon as the engine comes
                // up. After that, full updates only run while the console is open.
                mFirstUpdate = mSureSenseService == null || !mSureSenseService.IsReady();
            }
            catch (Exception exception)
            {
                // An exception from any step ends this tick only. The timer keeps running and the
                // next tick retries.
                Log.Error("Exception updating Sure Sense state: " + exception.Message);
            }
        }

        /// <summary>
        /// If the app should be shown - exposed for other modules to use so they can avoid cross-module dependancies
        /// </summary>
        public static bool ShouldShowModule()
        {
            return KryptonUtils.AllowModuleToRun() && Utils.ShowSureSenseIntegration();
        }

        /// <summary>
        /// Update UI to reflect module visibility
        /// </summary>
        /// <param name="show">True to show</param>
        private void UpdateModuleVisibility(bool show)
        {
            // The host is only told about a change, and the first call always fires because
            // mPrevModuleState starts null.
            ModuleState state = show ? ModuleState.Visible : ModuleState.Hidden;

            if (state != mPrevModuleState)
            {
                mModuleUpdateState.UpdateState(SureSenseModuleInfo.Instance.SdkIdentifier, state);
                mPrevModuleState = state;
            }
        }
        
        /// <summary>
        /// Query and update enable/disable UI
        /// </summary>
        /// <param name="force">True to do update regardless</param>
        private void UpdateEnableDisableState(bool force = false)
        {
            if (mSureSenseService == null)
            {
                return;
            }

            // When force is true (a refresh callback from mEnabled) listeners are notified even if
            // neither the enabled value nor mCanEnable changed.
            bool changed = force;

            if (!mEnabled.UserIsEditingValue)
            {
                // Do not update this while in edit state otherwise UI could spontaneously revert. Final decision is decided from direct client interaction
                bool oldEnabled = mEnabled.Value;
                mEnabled.Reset(mSureSenseService.IsEnabled());

                changed |= (oldEnabled != mEnabled.Value);
            }

            bool oldCanEnable = mCanEnable;
            // Enabling is never offered while an enable or disable request is still in flight.
            mCanEnable = DoCanEnableCheck() && !mEnabled.UserIsEditingValue;
            changed |= (oldCanEnable != mCanEnable);

            // Both events are raised because the enable state is shown on the status view and on
            // the settings page.
            if (changed)
            {
                NotifyStateChanged();
                NotifySettingChanged();
            }
        }

        /// <summary>
        /// Refresh from user interacting with UI
        /// </summary>
        private void RefreshEnableDisableUI()
        {
            UpdateEnableDisableState(true);
        }

        /// <summary>
        /// Update UI based on application state
        /// </summary>
        /// <param name="fullUpdate">Also update UI strings</param>
        private void UpdateHealth(bool fullUpdate)
        {
            if (mSureSenseService == null)
            {
                return;
            }

            var ready = mSureSenseService.IsReady();
            var licensed = mSureSenseService.IsLicensed();
            var disabledForIncompatible = mSureSenseService.DisabledForIncompatibleProducts();
            var disabledForCriticalIncompatible = mSureSenseService.DisabledForCriticalIncompatibleProducts();
            var enabled = mSureSenseService.IsEnabled();
            var inErrorState = mSureSenseService.IsErrorState();
            var needReboot = mSureSenseService.IsRebootRequiredForCleanup();
            var haveDatabase = mSureSenseService.HasDatabase();
            var updateInProgress = mSureSenseService.IsUpdateInProgress();
            // A download failure is not reported while unlicensed or while an update is running.
            // This avoids a failure message during the retry itself.
            var failedToDownloadUpdate = mSureSenseService.FailedToDownloadDatabase() && licensed && !updateInProgress;

            ApplicationHealth newState = ApplicationHealth.Good;
            string statusMessage = "";
            string statusHelp = "";

            // The checks run in priority order and the first match sets both health and message.
            // Moving a branch changes which problem the user sees when several apply at once: an
            // unlicensed engine that also lacks a database reports only the licence problem.
            if (!ready)
            {
                // Not ready yet - might never become ready
                var capResult = new SureSenseGetCapsResult();
                // Before the service is ready, health comes from the capability flags in the
                // registry. With none of them set it stays Good but still carries the inaccessible
                // message.
                newState = capResult.AppHealth;
                statusMessage = capResult.Detail;
                statusHelp = capResult.HelpInfo;
            }
            else if (!licensed)
            {
                // Unlicensed - click me to obtain license
                newState = ApplicationHealth.Disabled;
                Utils.GetDisabledReasonStrings(Utils.DisabledReason.NotLicensed, fullUpdate, ref statusMessage, ref statusHelp);
            }
            else if (disabledForCriticalIncompatible)
            {
                // Incompatible product - application will not work
                newState = ApplicationHealth.Critical;
                Utils.GetDisabledReasonStrings(Utils.DisabledReason.IncompatibleProduct, fullUpdate, ref statusMessage, ref statusHelp);
            }
            else if (disabledForIncompatible)
            {
                // Overrideable incompatible product - application can be enabled, but user might want to disable
                newState = ApplicationHealth.Disabled;
                Utils.GetDisabledReasonStrings(Utils.DisabledReason.IncompatibleProduct, fullUpdate, ref statusMessage, ref statusHelp);
            }
            else if (!enabled)
            {
                // Disabled - click me to enable
                newState = ApplicationHealth.Disabled;
                statusMessage = Properties.Resources.SureSenseStatus_Disabled_Text;
                statusHelp = Properties.Resources.SureSenseStatus_Disabled_Help;
            }
            else if (needReboot)
            {
                // Cleanup after upgrade or plug-in upgrade
                newState = ApplicationHealth.Disabled;
                statusMessage = Properties.Resources.SureSenseStatus_RebootRequiredForCleanUp_Text;
                statusHelp = Properties.Resources.SureSenseStatus_RebootRequiredForCleanUp_Help;
            }
            else if (failedToDownloadUpdate)
            {
                // Failed to download database since installation
                newState = ApplicationHealth.Disabled;
                statusMessage = Properties.Resources.SureSenseStatus_FailedToDownloadUpdates_Text;
                statusHelp = Properties.Resources.SureSenseStatus_FailedToDownloadUpdates_Help;
            }
            else if (inErrorState)
            {
                // Generic Error
                newState = ApplicationHealth.Critical;
                statusMessage = Properties.Resources.SureSenseStatus_UnknownError_Text;
                statusHelp = Properties.Resources.SureSenseStatus_UnknownError_Help;
            }
            else if (!haveDatabase)
            {
                // No signature database - engine will not run
                newState = ApplicationHealth.Good;
                statusMessage = Properties.Resources.SureSenseStatus_PreparingForFirstUse_Text;
                statusHelp = Properties.Resources.SureSenseStatus_PreparingForFirstUse_Help;
            }
            else if (!Utils.IsThisVersionCurrent() && !mIsRetailDemoMode)
            {
                // Current installed version is not current
                newState = ApplicationHealth.Disabled;
                statusMessage = Properties.Resources.UpgradeAwaitingReboot_Text;
                statusHelp = Properties.Resources.UpgradeAwaitingReboot_Help;
            }
            else
            {
                // Everything is good!
                newState = ApplicationHealth.Good;
                statusMessage = "";
                statusHelp = "";
            }

            string newStr = statusMessage;
            // The status string is logged only when it changes, not once per tick.
            if (newStr != mLastStatusStr)
            {
                Log.Info("Sure Sense status changed: " + newStr);
                mLastStatusStr = newStr;
            }

            // Update window icon
            if (newState != mPrevAppHealth)
            {
                mModuleUpdateHealth.UpdateHealth(SureSenseModuleInfo.Instance.SdkIdentifier, newState);
                mPrevAppHealth = newState;
            }

            // A scan is awaiting if we need to prompt the user to run the first scan
            mAwaitingFirstScan = (newState == ApplicationHealth.Good) && !mSureSenseService.HasFullScanCompleted() && !mSureSenseService.IsFullScanInProgress();

            // mAwaitingFirstScan and the health icon above are refreshed on every tick. The
            // message strings below are only pushed on full updates, so with the console closed
            // the message can lag behind the icon.
            if (!fullUpdate)
            {
                // Nothing more to do for fast updates
                return;
            }

            // Update message
            bool hasMessage = statusMessage != "";
            // Any health value above Disabled in ApplicationHealth is shown as a critical message.
            // Good and Disabled messages are shown as non-critical.
            bool isCritical = newState > ApplicationHealth.Disabled;

            if (hasMessage)
            {
                mModuleUpdateHealth.UpdateModuleMessage(SureSenseModuleInfo.Instance.SdkIdentifier, statusMessage, statusHelp, isCritical);
            }
            else
            {
                mModuleUpdateHealth.UpdateModuleMessage(SureSenseModuleInfo.Instance.SdkIdentifier, "", "", false);
            }
        }

        /// <summary>
        /// Update UI for tray icon context menu
        /// </summary>
        private void UpdateTrayIconMenu(bool allow)
        {
            if (mSureSenseService == null)
            {
                return;
            }

            var oldMenuItemState = mTrayMenuItemState;

            // The enable/disable item is hidden when the module is hidden, when the product is not
            // activated, when policy forbids the change, and while a request is in progress.
            if (false == allow
             || false == CppLibs.IsProductActivated() 
             || false == DoCanEnableCheck()
             || true == mEnabled.UserIsEditingValue)
            {
                mTrayMenuItemState = TrayMenuItemState.NotShown;
            }
            else
            {
                mTrayMenuItemState = mSureSenseService.IsEnabled()
                                          ? TrayMenuItemState.ShowDisable
                                          : TrayMenuItemState.ShowEnable;
            }

            // The menu item is only rebuilt when the state changes, so a click handler is not
            // re-registered on every tick.
            if (mTrayMenuItemState != oldMenuItemState)
            {
                // Admins and UserAndAdmin modes route the click through UAC.
                EnableDisableMode mode = (EnableDisableMode)CppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole");
                bool requireAdmin = mode == EnableDisableMode.Admins ||
                                    mode == EnableDisableMode.UserAndAdmin;

                // Update and remove use the same item id, so removing in the NotShown case takes
                // out whichever label was last shown.
                ContextMenuItem menuItem = ContextMenuItem.Create("sure-sense-enable-disable", SureSenseModuleInfo.Instance.SdkIdentifier)
                        .WithRequiresUAC(requireAdmin);
                switch (mTrayMenuItemState)
                {
                    case TrayMenuItemState.ShowEnable:
                        EventHandler enableMenuClickEvent = async (a, e) =>
                        {
                            Log.Event("Enable Sure Sense menu clicked");
                            await EnableDisable(true);
                        };
                        menuItem.WithLabel(Resources.Resources.TrayMenu_SureSense_Enable)
                            .WithClickEvent(enableMenuClickEvent);
                        mModuleContextMenu.UpdateModuleContextMenuItem(menuItem);
                        break;

                    case TrayMenuItemState.ShowDisable:
                        EventHandler disableMenuClickEvent = async (a, e) =>
                        {
                            Log.Event("Disable Sure Sense menu clicked");
                            await EnableDisable(false);
                        };
                        menuItem.WithLabel(Resources.Resources.TrayMenu_SureSense_Disable)
                            .WithClickEvent(disableMenuClickEvent);
                        mModuleContextMenu.UpdateModuleContextMenuItem(menuItem);
                        break;

                    case TrayMenuItemState.NotShown:
                        mModuleContextMenu.RemoveModuleContextMenuItem(menuItem);
                        break;
                }
            }
        }

        /// <summary>
        /// Convert a number of minutes into a time
        /// </summary>
        private DateTime MinutesToTime(int minutes)
        {
            // The minutes become the time of day on DateTime's first day. For example, 90 becomes
            // 01:30. Values of 1440 or more spill into the following day, which TimeToMinutes
            // later drops: 1500 reads back as 60. A negative value throws
            // ArgumentOutOfRangeException from the DateTime constructor.
            return new DateTime(TimeSpan.FromMinutes(minutes).Ticks);
        }

        /// <summary>
        /// Convert a time into a number of minutes past midnight
        /// </summary>
        private int TimeToMinutes(DateTime dateTime)
        {
            // Seconds and smaller are truncated, so 13:45:59 gives 825. Only the time of day is
            // used, so the date part of the picked value never reaches the engine.
            return (int)dateTime.TimeOfDay.TotalMinutes;
        }

        /// <summary>
        /// Convert a bit-masked number into a day of the week
        /// </summary>
        private DayOfWeek BitMaskToDayOfWeek(int bits)
        {
            // The lowest set bit wins. For example, 20 (4|16) gives Tuesday, not Thursday. A mask
            // with none of the bits 1 to 32 set, including 0 or 64, gives Saturday. This matches
            // the Saturday default used when no schedule info is returned.
            if ((bits & 1) != 0)
            {
                return DayOfWeek.Sunday;
            }
            if ((bits & 2) != 0)
            {
                return DayOfWeek.Monday;
            }
            if ((bits & 4) != 0)
            {
                return DayOfWeek.Tuesday;
            }
            if ((bits & 8) != 0)
            {
                return DayOfWeek.Wednesday;
            }
            if ((bits & 16) != 0)
            {
                return DayOfWeek.Thursday;
            }
            if ((bits & 32) != 0)
            {
                return DayOfWeek.Friday;
            }
            return DayOfWeek.Saturday;
        }

        /// <summary>
        /// Convert a day of a weel into a bit-mask
        /// </summary>
        private int DayOfWeekToBitMask(DayOfWeek day)
        {
            // This is the inverse of BitMaskToDayOfWeek for single days: Sunday gives 1 and
            // Saturday gives 64, each converting back to the same day. A value outside the seven
            // defined days gives 0, which BitMaskToDayOfWeek would read back as Saturday.
            switch (day)
            {
                case DayOfWeek.Sunday:
                    return 1;
                case DayOfWeek.Monday:
                    return 2;
                case DayOfWeek.Tuesday:
                    return 4;
                case DayOfWeek.Wednesday:
                    return 8;
                case DayOfWeek.Thursday:
                    return 16;
                case DayOfWeek.Friday:
                    return 32;
                case DayOfWeek.Saturday:
                    return 64;
            }

            return 0;
        }

        /// <summary>
        /// Query and update general settings and about UI
        /// </summary>
        /// <param name="force">True to do update regardless</param>
        private void UpdateSettings(bool force = false)
        {
            if (mSureSenseService == null)
            {
                return;
            }

            bool changed = force;

            // Every "can edit" flag below is gated on the engine being enabled on an activated
            // product. So sub-settings become read-only while protection is off, even if policy
            // would allow the user to change them.
            bool wasEnabled = CppLibs.IsProductActivated() && mSureSenseService != null ? mSureSenseService.IsEnabled() : false;

            // Behavioural protection

            bool oldShowBehaviouralProtection = mShowBehaviouralProtection;
            mShowBehaviouralProtection = ShowBehaviouralProtection();
            changed |= (mShowBehaviouralProtection != oldShowBehaviouralProtection);

            if (mShowBehaviouralProtection)
            {
                bool oldCanEnableBehaviouralProtection = mCanEnableBehaviouralProtection;
                mCanEnableBehaviouralProtection = wasEnabled && DoCanEnableBehaviouralProtectionCheck() && !mBehaviouralProtectionEnabled.UserIsEditingValue;
                changed |= (mCanEnableBehaviouralProtection != oldCanEnableBehaviouralProtection);

                // Values the user is currently changing are never overwritten from the engine.
                // Otherwise the control could jump back to the old value before the elevated call
                // has been applied.
                if (!mBehaviouralProtectionEnabled.UserIsEditingValue)
                {
                    bool oldBehaviouralProtectionEnabled = mBehaviouralProtectionEnabled.Value;
                    mBehaviouralProtectionEnabled.Reset(mSureSenseService.IsBehaviouralProtectionEnabled());

                    changed |= (mBehaviouralProtectionEnabled.Value != oldBehaviouralProtectionEnabled);
                }
            }


            // Scheduled scan

            bool oldShowScheduledScan = mShowScheduledScan;
            mShowScheduledScan = ShowScheduledScan();
            changed |= (mShowScheduledScan != oldShowScheduledScan);

            if (mShowScheduledScan)
            {
                // A null schedule info resets every cached field to false, midnight and Saturday,
                // and makes the schedule non-editable.
                ScheduledScanInfo scanInfo = mSureSenseService.GetScheduledScanInfo();

                bool oldCanEditScheduledScan = mCanEditScheduledScan;
                mCanEditScheduledScan = wasEnabled && scanInfo != null && scanInfo.Editable;
                changed |= (mCanEditScheduledScan != oldCanEditScheduledScan);

                if (!mScheduledScanEnabled.UserIsEditingValue)
                {
                    bool oldScheduledScanEnabled = mScheduledScanEnabled.Value;
                    mScheduledScanEnabled.Reset(scanInfo != null && scanInfo.Enabled);

                    changed |= (mScheduledScanEnabled.Value != oldScheduledScanEnabled);
                }

                if (!mScheduledScanDailyNotWeekly.UserIsEditingValue)
                {
                    bool oldScheduledScanDailyNotWeekly = mScheduledScanDailyNotWeekly.Value;
                    mScheduledScanDailyNotWeekly.Reset(scanInfo != null && scanInfo.DailyNotWeekly);

                    changed |= (mScheduledScanDailyNotWeekly.Value != oldScheduledScanDailyNotWeekly);
                }

                if (!mScheduledScanTime.UserIsEditingValue)
                {
                    DateTime oldScheduledScanTime = mScheduledScanTime.Value;
                    mScheduledScanTime.Reset(scanInfo != null ? MinutesToTime(scanInfo.Time) : MinutesToTime(0));

                    changed |= !KryptonUtils.DateTimeMatches(mScheduledScanTime.Value, oldScheduledScanTime);
                }

                if (!mScheduledScanDay.UserIsEditingValue)
                {
                    DayOfWeek oldScheduledScanDay = mScheduledScanDay.Value;
                    mScheduledScanDay.Reset(scanInfo != null ? BitMaskToDayOfWeek(scanInfo.Day) : DayOfWeek.Saturday);

                    changed |= (mScheduledScanDay.Value != oldScheduledScanDay);
                }

                if (!mScheduledScanReducedSpeed.UserIsEditingValue)
                {
                    bool oldScheduledScanReducedSpeed = mScheduledScanReducedSpeed.Value;
                    mScheduledScanReducedSpeed.Reset(scanInfo != null && scanInfo.ReducedSpeed);

                    changed |= (mScheduledScanReducedSpeed.Value != oldScheduledScanReducedSpeed);
                }

                if (!mScheduledScanPluggedInOnly.UserIsEditingValue)
                {
                    bool oldScheduledScanPluggedInOnly = mScheduledScanPluggedInOnly.Value;
                    mScheduledScanPluggedInOnly.Reset(scanInfo != null && scanInfo.PluggedInOnly);

                    changed |= (mScheduledScanPluggedInOnly.Value != oldScheduledScanPluggedInOnly);
                }
            }


            // Drive insertion scan

            bool oldShowDriveInsertionScan = mShowDriveInsertionScan;
            mShowDriveInsertionScan = ShowDriveInsertionScan();
            changed |= (mShowDriveInsertionScan != oldShowDriveInsertionScan);

            if (mShowDriveInsertionScan)
            {
                DriveInsertionScanSettings settings = mSureSenseService.GetDriveInsertionScanSettings();

                bool oldCanEditDriveInsertionScan = mCanEditDriveInsertionScan;
                mCanEditDriveInsertionScan = wasEnabled && DoCanEnableDriveInsertionScanCheck();
                changed |= (mCanEditDriveInsertionScan != oldCanEditDriveInsertionScan);

                List<VolumeScanInformation> oldDriveInsertionScans = mDriveInsertionScans;
                mDriveInsertionScans = mSureSenseService.GetDriveInsertionScanInfo();
                // SequenceEqual compares element by element with the element type's Equals. A
                // fresh list from the engine therefore counts as a change only if that comparison
                // says the contents differ.
                changed |= !mDriveInsertionScans.SequenceEqual(oldDriveInsertionScans);

                if (!mDriveInsertionScanEnabled.UserIsEditingValue)
                {
                    bool oldDriveInsertionScanEnabled = mDriveInsertionScanEnabled.Value;
                    mDriveInsertionScanEnabled.Reset(settings != null && settings.Enabled);

                    changed |= (mDriveInsertionScanEnabled.Value != oldDriveInsertionScanEnabled);
                }

                if (!mDriveInsertionAutoScan.UserIsEditingValue)
                {
                    bool oldDriveInsertionAutoScan = mDriveInsertionAutoScan.Value;
                    mDriveInsertionAutoScan.Reset(settings != null && settings.AutoScan);

                    changed |= (mDriveInsertionAutoScan.Value != oldDriveInsertionAutoScan);
                }
            }

            // Drive insertion scans in progress state
            int oldDriveInsertionScansInProgress = mDriveInsertionScansInProgress;
            // This count is taken even when the drive insertion section is hidden. In that case it
            // uses whatever list was last cached, empty at startup. It raises a scan notification
            // rather than a settings one because NumScansInProgress depends on it.
            mDriveInsertionScansInProgress = mDriveInsertionScans.Count(x => x.Scanning);
            if (mDriveInsertionScansInProgress != oldDriveInsertionScansInProgress)
            {
                NotifyScanChanged();
            }


            // Files restored this session

            List<string> oldRestoredFiles = mRestoredFiles;
            // ToList takes a copy, so the cached list compared on the next tick is never the
            // engine's own collection.
            mRestoredFiles = mSureSenseService.GetStringListProperty(SureSenseProperty.LocalRestores).ToList();
            changed |= !mRestoredFiles.SequenceEqual(oldRestoredFiles);


            // Update state

            bool oldUpdating = mUpdateInProgress;
            mUpdateInProgress = mSureSenseService.IsUpdateInProgress();
            changed |= (mUpdateInProgress != oldUpdating);


            // Last update

            string oldUpdated = mLastUpdated;
            mLastUpdated = mSureSenseService.LastUpdateTime();
            changed |= (mLastUpdated != oldUpdated);


            
            // App Pack

            string oldAppPackSummary = mAppPackSummary;
            mAppPackSummary = Utils.GetAppPackSummary(Utils.AppPackSummaryType.ConsoleAbout);
            changed |= (mAppPackSummary != oldAppPackSummary);


            // Incompatible installed products

            string oldIncompatibleProductList = mIncompatibleProductList;
            var hasIncompatible = mSureSenseService.IncompatibleProductsInstalled();
            mIncompatibleProductList = hasIncompatible ? Utils.GetIncompatibleProductText() : "";
            changed |= (oldIncompatibleProductList != mIncompatibleProductList);


            // All section changes collapse into one notification per tick. A forced call from an
            // EditableValue refresh always notifies, even if no cached value moved.
            if (changed)
            {
                NotifySettingChanged();
            }
        }

        /// <summary>
        /// Refresh from user interacting with UI
        /// </summary>
        private void RefreshBehaviouralProtectionUI()
        {
            UpdateSettings(true);
        }

        /// <summary>
        /// Refresh from user interacting with UI
        /// </summary>
        private void RefreshScheduledScanUI()
        {
            UpdateSettings(true);
        }

        /// <summary>
        /// Refresh from user interacting with UI
        /// </summary>
        private void RefreshDriveInsertionScanUI()
        {
            UpdateSettings(true);
        }

        /// <summary>
        /// Query and update scan UI
        /// </summary>
        private void UpdateScanStatus()
        {
            if (mSureSenseService == null)
            {
                return;
            }


            // Total files scanned

            long totalFilesScanned = mSureSenseService.TotalFilesScanned();
            // mTotalFilesScanned starts at -1, so the first real count, even 0, always differs and
            // the status text is set once.
            if (totalFilesScanned != mTotalFilesScanned)
            {
                mTotalFilesScanned = totalFilesScanned;

                // The count is wrapped in bold markup before being inserted into the localised
                // sentence, for example "<b>1200</b>".
                string filesCountStr = string.Format("<b>{0}</b>", mTotalFilesScanned);
                string filesScannedStr = string.Format(Resources.Resources.Statistic_SureSense_FilesScanned, filesCountStr);
                
                // Unlicensed engines keep the count cached but do not publish it as module status
                // text.
                if (mSureSenseService.IsLicensed())
                {
                    mModuleUpdateHealth.UpdateModuleStatusText(SureSenseModuleInfo.Instance.SdkIdentifier, filesScannedStr);
                }
            }


            bool changed = false;

            // Scan can now be started and full scan state

            bool oldCanStartFullScan = mCanStartFullScan;
            // A scan can only start once signatures exist and protection is on.
            mCanStartFullScan = mSureSenseService.HasDatabase() && mSureSenseService.IsEnabled();
            changed |= (mCanStartFullScan != oldCanStartFullScan);

            bool oldRunning = mFullScanInProgress;
            mFullScanInProgress = mSureSenseService.IsFullScanInProgress();
            changed |= (mFullScanInProgress != oldRunning);

            long oldFilesScanned = mFullScanFilesScanned;
            mFullScanFilesScanned = mSureSenseService.FullScanFilesScanned();
            changed |= (mFullScanFilesScanned != oldFilesScanned);

            string oldDuration = mFullScanDuration;
            mFullScanDuration = mSureSenseService.FullScanDuration();
            changed |= (mFullScanDuration != oldDuration);

            string oldLast = mLastFullScan;
            mLastFullScan = mSureSenseService.LastFullScanTime();
            changed |= (mLastFullScan != oldLast);


            if (changed)
            {
                NotifyScanChanged();
            }
        }

        /// <summary>
        /// Update alerts
        /// </summary>
        private void UpdateAlerts()
        {
            if (mSureSenseService == null)
            {
                return;
            }

            // The whole alert set is rebuilt from the engine's quarantine and behavioural lists on
            // each call and handed over in one update. Removed entries disappear because they are
            // simply not re-added.
            string alertFilterType = Resources.Resources.AlertFilter_Threats;
            ObservableCollection<IAlert> alerts = new ObservableCollection<IAlert>();

            var quarantineInfo = mSureSenseService.GetQuarantineInfo();
            foreach (var qi in quarantineInfo)
            {
                long filetime = qi.Timestamp;
                // Timestamps are Windows FILETIME values in 100 ns units since the FILETIME epoch,
                // so 10,000,000 equals one second. A negative value would make FromFileTimeUtc
                // throw. The raw number as a string is also passed as the alert's file time.
                DateTime timestamp = DateTime.FromFileTimeUtc(filetime);
                List<string> reasons = null;
                List<ProcessInfo> processes = null;

                SecurityAlert.DetectionType detectionType = SecurityAlert.DetectionType.FileScanner;
                SecurityAlert securityAlert = new SecurityAlert("", timestamp, filetime.ToString(), "", "", "Quarantined", qi.Path, qi.Hash, reasons, processes, detectionType);

                alerts.Add(new SureSenseAlert(securityAlert.FileTime,
                    new AlertSource(securityAlert.AlertSourceTypeIcon, securityAlert.AlertSource),
                    Resources.Resources.AlertType_SureSenseFile,
                    "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSenseAlert.png",
                    "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSenseAlert_HC.png",
                    alertFilterType,
                    securityAlert));
            }

            var behaviouralInfo = mSureSenseService.GetBehaviouralProtectionInfo();
            foreach (var bi in behaviouralInfo)
            {
                long filetime = bi.Timestamp;
                DateTime timestamp = DateTime.FromFileTimeUtc(filetime);
                List<string> reasons = null;

                // Behavioural entries carry no path or hash. Their status depends on whether the
                // user was protected.
                string status = bi.UserWasProtected ? "Protected" : "Detected";
                List<ProcessInfo> processes = bi.Processes;

                SecurityAlert.DetectionType detectionType = SecurityAlert.DetectionType.ProtectionEngine;
                SecurityAlert securityAlert = new SecurityAlert("", timestamp, filetime.ToString(), "", "", status, "", "", reasons, processes, detectionType);

                alerts.Add(new SureSenseAlert(securityAlert.FileTime,
                    new AlertSource(securityAlert.AlertSourceTypeIcon, securityAlert.AlertSource),
                    Resources.Resources.AlertType_SureSenseProcess,
                    "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSenseAlert.png",
                    "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSenseAlert_HC.png",
                    alertFilterType,
                    securityAlert));
            }


            mKryptonAlertService.UpdateAlerts(SureSenseModuleInfo.Instance.SdkIdentifier, alerts);
            Log.Info($"Finished updating - {alerts.Count} alerts");
        }

        /// <summary>
        /// Request a file delete
        /// </summary>
        /// <param name="path">File to delete</param>
        /// <param name="hash">File hash</param>
        public async Task DeleteFile(string path, string hash)
        {
            string confirmMessage = string.Format(Resources.Resources.AlertActions_DeleteFile_Confirm, Path.GetFileName(path));
            if (await KryptonUtils.ConfirmYesNo(mChildWindowManager, Properties.Resources.DisplayName_SureSense, confirmMessage))
            {
                // The elevated call runs off the UI thread after confirmation. Errors are only
                // logged, and the alert list updates through the quarantine-changed event.
                await Task.Run(() =>
                {
                    try
                    {
                        Log.Event($"Attempt to delete file {path} (hash {hash})");
                        mElevatedApis.Delete(path, hash);
                        // Alert will show next update cycle - no need to do manual update here
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Delete file request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Request a file restore
        /// </summary>
        /// <param name="path">File to restore</param>
        /// <param name="hash">File hash</param>
        public async Task RestoreFile(string path, string hash)
        {
            string filename = Path.GetFileName(path);
            string confirmMessage = string.Format(Resources.Resources.AlertActions_RestoreFile_Confirm, filename);

            bool success = false;

            if (await KryptonUtils.ConfirmYesNo(mChildWindowManager, Properties.Resources.DisplayName_SureSense, confirmMessage))
            {
                await Task.Run(() =>
                {
                    try
                    {
                        Log.Event($"Attempt to restore file {path} (hash {hash})");
                        // Restore is addressed by hash alone; the path is used only for the
                        // confirmation and error text.
                        mElevatedApis.Restore(hash);
                        success = true;
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Restore file request failed: " + exception);
                    }
                });

                // success is set inside the worker and read after the await, so the failure dialog
                // appears on the caller's context after the background call has finished.
                if (!success)
                {
                    string failedMessage = string.Format(Resources.Resources.AlertActions_RestoreFile_Failed, filename);
                    await mChildWindowManager.ShowMessageDialog(Properties.Resources.DisplayName_SureSense, failedMessage, MessageDialogParameters.SimpleError());
                }
            }
        }

        /// <summary>
        /// If update being downloaded - to update UI
        /// </summary>
        public bool UpdateInProgress()
        {
            return mUpdateInProgress;
        }

        /// <summary>
        /// Time that the database was last updated - in current session
        /// </summary>
        public string LastUpdated()
        {
            return mLastUpdated;
        }

        /// <summary>
        /// Start a database update
        /// </summary>
        public async Task StartUpdate()
        {
            Log.Debug("Update request");

            await Task.Run(() =>
            {
                // This null check runs on the worker thread, so StartUpdate is a no-op until
                // StartSureSenseService has created the interface service. NotifySettingChanged is
                // raised on that worker thread too, so OnSettingChanged handlers must not assume
                // they are on the UI dispatcher.
                if (mSureSenseService == null)
                {
                    return;
                }

                mSureSenseService.StartUpdate();

                NotifySettingChanged();
            });
        }

        /// <summary>
        /// Total files scanned from all scans ever
        /// </summary>
        public long TotalFilesScanned()
        {
            // Until the engine returns a real valid counter until after the first full scan, show that we've scanned 0 as opposed to -1
            return Math.Max(0, mTotalFilesScanned);
        }

        /// <summary>
        /// Number of scans in progress
        /// </summary>
        public int NumScansInProgress()
        {
            // A running full scan counts as one, added to the drive scans in progress. For
            // example, a full scan plus two drive scans gives 3.
            return (mFullScanInProgress ? 1 : 0) + mDriveInsertionScansInProgress;
        }

        /// <summary>
        /// If a scan can be launched now
        /// </summary>
        public bool CanStartFullScan()
        {
            return mCanStartFullScan;
        }

        /// <summary>
        /// If a full scan is in progress
        /// </summary>
        public bool FullScanInProgress()
        {
            return mFullScanInProgress;
        }

        /// <summary>
        /// Number of files scanned in current or last scan
        /// </summary>
        public long FullScanFilesScanned()
        {
            return mFullScanFilesScanned;
        }


        /// <summary>
        /// Duration of last scan
        /// </summary>
        public string FullScanDuration()
        {
            return mFullScanDuration;
        }
        
        /// <summary>
        /// Time of last scan
        /// </summary>
        public string LastFullScan()
        {
            return mLastFullScan;
        }

        /// <summary>
        /// If we have not completed a first full scan and we should prompt the user to run one
        /// </summary>
        public bool AwaitingFullScan()
        {
            return mAwaitingFirstScan;
        }

        /// <summary>
        /// Start or stop a full scan
        /// </summary>
        public async Task StartStopFullScan()
        {
            // The branch follows the cached scan state from the last full tick, not a fresh query.
            // Stopping asks for no confirmation; starting does.
            if (FullScanInProgress())
            {
                // Stop
                SureSenseCancelScanMode allowCancelMode = (SureSenseCancelScanMode)CppLibs.GetPropertyInteger("SureSense.AllowCancelScanFromConsole");
                // Only AdminOnly routes the stop through the elevated API. Every other mode stops
                // the scan directly through the interface service.
                bool requireAdmin = allowCancelMode == SureSenseCancelScanMode.AdminOnly;

                // Blocking happens here, before any background work. A non-admin user with UAC off
                // could not satisfy the elevated call anyway.
                if (requireAdmin && !Utils.IsAdmin() && !Utils.IsUacEnabled())
                {
                    // We are not allowed to run elevated, settings had not been the way they are and UAC is disabled
                    // Blocking the request is the only reasonable thing to do here
                    Log.Warn("Unable to stop full scan - not admin user and UAC is disabled");
                    MessageBox.Show(Properties.Resources.UacRequiredMsg, Properties.Resources.DisplayName_SureSense, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                Log.Debug("Starting stop full scan request");
                await Task.Run(() =>
                {
                    if (requireAdmin)
                    {
                        try
                        {
                            mElevatedApis.StopFullScan();
                        }
                        catch (Exception exception)
                        {
                            Log.Error("Stop full scan request failed: " + exception);
                        }
                    }
                    else if (mSureSenseService != null)
                    {
                        Log.Event("Stop Sure Sense full scan");
                        mSureSenseService.StopFullScan();
                    }
                    
                    // Raised on the worker thread after the stop request, whether or not the
                    // request succeeded.
                    NotifyScanChanged();
                });
            }
            else
            {
                // Cancelling the confirmation leaves everything unchanged.
                if (!await KryptonUtils.ConfirmOkCancel(mChildWindowManager, Properties.Resources.DisplayName_SureSense, Resources.Resources.Settings_SureSense_FullScan_ConfirmScan))
                {
                    return;
                }

                // Start
                Log.Debug("Start full scan request");

                await Task.Run(() =>
                {
                    if (mSureSenseService == null)
                    {
                        return;
                    }

                    // The start request is sent without waiting for the engine; the new state
                    // appears on a later tick.
                    mSureSenseService.StartFullScan();
                    NotifyScanChanged();
                });
            }
        }


        /// <summary>
        /// If enabling/disabling is in progress - for local protection
        /// </summary>
        public bool EnableDisableInProgress()
        {
            return mEnabled.UserIsEditingValue;
        }

        /// <summary>
        /// If to show that the engine is Enabled
        /// </summary>
        public bool Enabled()
        {
            return mEnabled.Value;
        }

        /// <summary>
        /// If enabling/disabling can happen now - for local protection
        /// </summary>
        public bool CanEnable()
        {
            return mCanEnable;
        }

        /// <summary>
        /// Check if enabling and disabling can be allowed now at all
        /// </summary>
        private bool DoCanEnableCheck()
        {
            // Each check returns false on the first failing condition. Only an explicit AllowUser
            // value of SureSense.Enabled lets the user change protection. Any other policy value,
            // unset or unknown, denies it.
            if (mSureSenseService == null)
            {
                return false;
            }

            if (false == CppLibs.IsProductActivated())
            {
                return false;
            }

            if (false == Utils.ShowSureSenseIntegration()) 
            {
                return false;
            }

            if (false == mSureSenseService.IsReady())
            {
                return false;
            }

            if (false == mSureSenseService.IsLicensed())
            {
                return false;
            }

            // Blocking incompatible products still allow enabling if configuration permits an
            // override.
            if (mSureSenseService.DisabledForIncompatibleProducts() &&
                false == CppLibs.GetPropertyBoolean("UserInteraction.AllowOverrideIncompatibleProducts"))
            {
                return false;
            }

            // Forced means policy fixes the state, so the console must not offer a change.
            if (CppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole") ==
                (int)EnableDisableMode.Forced)
            {
                // Administrator using policy
                return false;
            }

            if (CppLibs.GetPropertyInteger("SureSense.Enabled") == (int)PolicyValues.SureSenseEnabled.AllowUser)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Enable/disable scanning and threat identification
        /// </summary>
        /// <param name="enable">True to enable</param>
        public async Task EnableDisable(bool enable)
        {
            // The guard spans the Forced and UAC checks, the reason dialog and the background
            // call. For that whole time the tick skips mEnabled.Reset, reports mCanEnable as false
            // and hides the tray item. This stops the toggle from reverting or being clicked twice
            // while a request is pending. Once the guard is released, the next tick reads back the
            // engine's real state, so a failed request shows up as the old value.
            using (mEnabled.Guard())
            {
                // Forced mode is re-checked here because the tray click handler can fire after the
                // policy value changed.
                EnableDisableMode mode = (EnableDisableMode)CppLibs.GetPropertyInteger("vSentry.AllowDisableFromConsole");
                if (mode == EnableDisableMode.Forced)
                {
                    // I don't think there actually should be any way of running this method when Forced mode is set
                    Log.Error("Configuration does not allow user to enable/disable");
                    return;
                }

                // These two modes send the request through the elevated API. The other modes call
                // the interface service directly in the user's context.
                bool requireAdmin = mode == EnableDisableMode.Admins ||
                                    mode == EnableDisableMode.UserAndAdmin;

                // A non-admin user with UAC disabled cannot elevate, so the request is refused
                // with a message instead of failing silently.
                if (requireAdmin && !Utils.IsAdmin() && !Utils.IsUacEnabled())
                {
                    // We are not allowed to run elevated, settings had not been the way they are and UAC is disabled
                    // Blocking the request is the only reasonable thing to do here
                    Log.Warn("Unable to enable/disable - not admin user and UAC is disabled");
                    MessageBox.Show(Properties.Resources.UacRequiredMsg, Properties.Resources.DisplayName_SureSense, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string disableReason = "";
                if (!enable)
                {
                    // Show dialog asking for reason - in the case of Sure Sense config the engine prefers sending a message rather than not having one
                    bool showOptional = (mode == EnableDisableMode.UserOptional || mode == EnableDisableMode.UserAndAdmin);
                    // The reason dialog is only shown for disabling. A DialogResult of false or
                    // null (closed) both count as cancel, and nothing is sent.
                    var reasonDialog = new DisableSureSenseDialog(showOptional);
                    var result = reasonDialog.ShowDialog();
                    if (result != true)
                    {
                        // Cancelled
                        Log.Event("User cancelled disable request");
                        return;
                    }

                    disableReason = reasonDialog.Reason;
                }

                Log.Debug($"Starting {(enable ? "enable" : "disable")} request");
            
                // Block UI until complete
                await Task.Run(() =>
                {
                    // Failures of the elevated call are only logged. The next tick after the guard
                    // ends shows whatever state the engine actually has.
                    if (requireAdmin)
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
                        }
                        catch (Exception exception)
                        {
                            Log.Error($"{(enable ? "enable" : "disable")} request failed: {exception}");
                        }
                    }
                    else
                    {
                        // No elevated privileges necessary, just turning protection off
                        if (mSureSenseService == null)
                        {
                            return;
                        }

                        if (enable)
                        {
                            Log.Event("Enable Sure Sense (non-admin)");
                            mSureSenseService.EnableProtection();
                        }
                        else
                        {
                            Log.Event("Disable Sure Sense (non-admin)");
                            mSureSenseService.DisableProtection(disableReason);
                        }
                    }
                });
            }
        }


        /// <summary>
        /// If to show behavioural protection UI
        /// </summary>
        public bool ShowBehaviouralProtection()
        {
            return mSureSenseService != null && mSureSenseService.IsBehaviouralProtectionLicensed() &&
                   CppLibs.GetPropertyBoolean("UserInteraction.ShowBehaviouralProtection");
        }

        /// <summary>
        /// If enabling/disabling behavioural protection is in progress - for local protection
        /// </summary>
        public bool EnableDisableBehaviouralProtectionInProgress()
        {
            return mBehaviouralProtectionEnabled.UserIsEditingValue;
        }

        /// <summary>
        /// If to show that behavioural protection is Enabled
        /// </summary>
        public bool BehaviouralProtectionEnabled()
        {
            return mBehaviouralProtectionEnabled.Value;
        }

        /// <summary>
        /// If enabling/disabling behavioural protection can happen now - for local protection
        /// </summary>
        public bool CanEnableBehaviouralProtection()
        {
            return mCanEnableBehaviouralProtection;
        }

        /// <summary>
        /// Check if user can enable/disable behavioural protection
        /// </summary>
        private bool DoCanEnableBehaviouralProtectionCheck()
        {
            return (CppLibs.GetPropertyInteger("SureSense.AdvancedThreat.Enabled") == (int)PolicyValues.SureSenseAdvancedThreatEnabled.AllowUser);
        }

        /// <summary>
        /// Enable/disable behavioural protection
        /// </summary>
        public async Task EnableDisableBehaviouralProtection(bool value)
        {
            // All these setters use the cached "can edit" flags from the last full tick. A request
            // made while the flag is false is silently dropped.
            if (!mCanEnableBehaviouralProtection)
            {
                return;
            }

            Log.Event($"Enable behavioural protection: {value}");
            using (mBehaviouralProtectionEnabled.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetBehaviouralProtectionEnable(value);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Enable Behavioural Protection request failed: " + exception);
                    }
                });
            }
        }


        /// <summary>
        /// If to show scheduled scan UI
        /// </summary>
        public bool ShowScheduledScan()
        {
            return CppLibs.GetPropertyBoolean("UserInteraction.ShowScheduledScan");
        }

        /// <summary>
        /// If scheduled scan enabling/disabling can happen now - for local protection
        /// </summary>
        public bool CanEditScheduledScan()
        {
            return mCanEditScheduledScan;
        }

        /// <summary>
        /// If to show that scheduled scan is Enabled
        /// </summary>
        public bool ScheduledScanEnabled()
        {
            return mScheduledScanEnabled.Value;
        }

        /// <summary>
        /// Enable/disable scheduled scan
        /// </summary>
        public async Task EnableScheduledScan(bool value)
        {
            if (!mCanEditScheduledScan)
            {
                return;
            }

            Log.Event($"Enable scheduled scan: {value}");
            using (mScheduledScanEnabled.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetScheduledScanEnable(value);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Enable Scheduled Scan request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Scheduled scan daily or weekly
        /// </summary>
        public bool ScheduledScanDailyNotWeekly()
        {
            return mScheduledScanDailyNotWeekly.Value;
        }

        /// <summary>
        /// Set scheduled scan daily or weekly
        /// </summary>
        public async Task SetScheduledScanDailyNotWeekly(bool value)
        {
            if (!mCanEditScheduledScan)
            {
                return;
            }

            Log.Event($"Set scheduled scan daily not weekly: {value}");
            using (mScheduledScanDailyNotWeekly.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetScheduledScanDailyNotWeekly(value);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Set Scheduled Scan Frequency request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Scheduled scan time - will only be HH:mm 
        /// </summary>
        public DateTime ScheduledScanTime()
        {
            return mScheduledScanTime.Value;
        }

        /// <summary>
        /// Set scheduled scan time - will only be HH:mm 
        /// </summary>
        public async Task SetScheduledScanTime(DateTime value)
        {
            if (!mCanEditScheduledScan)
            {
                return;
            }

            Log.Event($"Set scheduled scan time: {value.ToString("t")}");

            // The picker value is reduced to minutes past midnight before it is sent, for example
            // 02:30 becomes 150.
            int mins = TimeToMinutes(value);
            using (mScheduledScanTime.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetScheduledScanTime(mins);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Set Scheduled Scan Time request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Scheduled scan day - will only be in range 0-6
        /// </summary>
        public DayOfWeek ScheduledScanDay()
        {
            return mScheduledScanDay.Value;
        }

        /// <summary>
        /// Set scheduled scan day - will only be in range 0-6
        /// </summary>
        public async Task SetScheduledScanDay(DayOfWeek value)
        {
            if (!mCanEditScheduledScan)
            {
                return;
            }

            Log.Event($"Set scheduled scan day: {value}");
            using (mScheduledScanDay.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // The engine stores the day as a single-bit mask, for example Wednesday
                        // becomes 8.
                        mElevatedApis.SetScheduledScanDay(DayOfWeekToBitMask(value));
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Set Scheduled Scan Day request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Scheduled scan reduced speed
        /// </summary>
        public bool ScheduledScanReducedSpeed()
        {
            return mScheduledScanReducedSpeed.Value;
        }

        /// <summary>
        /// Set scheduled scan reduced speed
        /// </summary>
        public async Task SetScheduledScanReducedSpeed(bool value)
        {
            if (!mCanEditScheduledScan)
            {
                return;
            }

            Log.Event($"Set scheduled scan reduced speed: {value}");
            using (mScheduledScanReducedSpeed.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetScheduledScanReducedSpeed(value);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Set Scheduled Scan Reduced Speed request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Scheduled scan plugged in only
        /// </summary>
        public bool ScheduledScanPluggedInOnly()
        {
            return mScheduledScanPluggedInOnly.Value;
        }

        /// <summary>
        /// Set scheduled scan plugged in only
        /// </summary>
        public async Task SetScheduledScanPluggedInOnly(bool value)
        {
            if (!mCanEditScheduledScan)
            {
                return;
            }

            Log.Event($"Set scheduled scan plugged in only: {value}");
            using (mScheduledScanPluggedInOnly.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetScheduledScanPluggedInOnly(value);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Set Scheduled Scan Plugged In Only request failed: " + exception);
                    }
                });
            }
        }


        /// <summary>
        /// If to show drive insertion scan UI
        /// </summary>
        public bool ShowDriveInsertionScan()
        {
            return CppLibs.GetPropertyBoolean("UserInteraction.ShowDriveInsertionScan");
        }

        /// <summary>
        /// If drive insertion scan enabling/disabling can happen now - for local protection
        /// </summary>
        public bool CanEditDriveInsertionScan()
        {
            return mCanEditDriveInsertionScan;
        }

        /// <summary>
        /// If to show that drive insertion scan is Enabled
        /// </summary>
        public bool DriveInsertionScanEnabled()
        {
            return mDriveInsertionScanEnabled.Value;
        }

        /// <summary>
        /// Check if user can enable/disable drive insertion scan
        /// </summary>
        private bool DoCanEnableDriveInsertionScanCheck()
        {
            return CppLibs.GetPropertyInteger("SureSense.Scan.Drive.Insertion.Enabled") == (int)PolicyValues.SureSenseDriveInsertionScanEnabled.AllowUser;
        }

        /// <summary>
        /// Enable/disable drive insertion scan
        /// </summary>
        public async Task EnableDriveInsertionScan(bool value)
        {
            if (!mCanEditDriveInsertionScan)
            {
                return;
            }

            Log.Event($"Enable drive insertion scan: {value}");
            using (mDriveInsertionScanEnabled.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetDriveInsertionScanEnable(value);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Enable Drive Insertion Scan request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Drive insertion auto or prompt mode
        /// </summary>
        public bool DriveInsertionAutoScan()
        {
            return mDriveInsertionAutoScan.Value;
        }

        /// <summary>
        /// Set drive insertion scan auto or prompt mode
        /// </summary>
        public async Task SetDriveInsertionAutoScan(bool value)
        {
            if (!mCanEditDriveInsertionScan)
            {
                return;
            }

            Log.Event($"Set driver insertion auto scan: {value}");
            using (mDriveInsertionAutoScan.Guard())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        mElevatedApis.SetDriveInsertionAutoScan(value);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Set Drive Insertion Auto Scan request failed: " + exception);
                    }
                });
            }
        }

        /// <summary>
        /// Details of known drives that can be scanned and their present scanning status
        /// </summary>
        public List<VolumeScanInformation> DriveInsertionScans()
        {
            return mDriveInsertionScans;
        }

        /// <summary>
        /// Start an insertion scan without user interaction
        /// </summary>
        /// <param name="scanId">Scan to start</param>
        public async Task LaunchInsertionScan(int scanId)
        {
            Log.Debug("Launch insertion scan request: " + scanId);

            VolumeScanInformation scan = mSureSenseService.GetDriveInsertionScanInfo().FirstOrDefault(v => v.ID == scanId);
            // If the drive has been removed since the scan was offered, the user gets a message
            // naming its root, for example E:\, and no scan is launched. An ID that is no longer
            // known skips this check and is still passed to the engine.
            if (scan != null && !Directory.Exists(scan.ScanPath))
            {
                Log.Warn("Removable drive is no longer accessible: " + scan.ScanPath);
                string root = Path.GetPathRoot(scan.ScanPath);
                MessageBox.Show(string.Format(Resources.Resources.Toast_SureSenseDriveInserted_NotAccessible, root), Properties.Resources.DisplayName_SureSense, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            await Task.Run(() =>
            {
                if (mSureSenseService == null)
                {
                    return;
                }

                // Scan progress is picked up by a later tick, not reported from here.
                mSureSenseService.LaunchInsertionScan(scanId);

                // Scan change detected next update cycle - AutoScan will launch the scan immediately, upon user prompt there will be a delay
            });
        }

        /// <summary>
        /// Cancel an insertion scan
        /// </summary>
        public async Task CancelInsertionScan(int scanId)
        {
            Log.Debug("Cancel insertion scan request: " + scanId);

            // Whether the cancel goes through the elevated API follows the auto-scan setting, not
            // who started the scan. In auto mode cancelling needs elevation; in prompt mode it is
            // done directly.
            bool requireAdmin = DriveInsertionAutoScan();

            // Same rule as enable/disable: a non-admin user with UAC off is refused up front with
            // a message.
            if (requireAdmin && !Utils.IsAdmin() && !Utils.IsUacEnabled())
            {
                // We are not allowed to run elevated, settings had not been the way they are and UAC is disabled
                // Blocking the request is the only reasonable thing to do here
                Log.Warn("Unable to stop scan - not admin user and UAC is disabled");
                MessageBox.Show(Properties.Resources.UacRequiredMsg, Properties.Resources.DisplayName_SureSense, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            } 
            
            await Task.Run(() =>
            {
                if (requireAdmin)
                {
                    try
                    {
                        mElevatedApis.StopDriveInsertionScan(scanId);
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Stop drive insertion scan request failed: " + exception);
                    }
                }
                else
                {
                    if (mSureSenseService == null)
                    {
                        return;
                    }

                    mSureSenseService.CancelInsertionScan(scanId);
                }

                // Scan change detected next update cycle
            });
        }

        /// <summary>
        /// Cancel all insertion scans
        /// </summary>
        public async Task CancelAllInsertionScans()
        {
            Log.Debug("Cancel all insertion scans request");

            bool requireAdmin = DriveInsertionAutoScan();

            if (requireAdmin && !Utils.IsAdmin() && !Utils.IsUacEnabled())
            {
                // We are not allowed to run elevated, settings had not been the way they are and UAC is disabled
                // Blocking the request is the only reasonable thing to do here
                Log.Warn("Unable to stop scan - not admin user and UAC is disabled");
                MessageBox.Show(Properties.Resources.UacRequiredMsg, Properties.Resources.DisplayName_SureSense, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            } 
            
            await Task.Run(() =>
            {
                if (requireAdmin)
                {
                    try
                    {
                        mElevatedApis.StopDriveInsertionScans();
                    }
                    catch (Exception exception)
                    {
                        Log.Error("Stop drive insertion scans request failed: " + exception);
                    }
                }
                else
                {
                    if (mSureSenseService == null)
                    {
                        return;
                    }

                    mSureSenseService.CancelAllInsertionScans();
                }

                // Scan change detected next update cycle
            });
        }


        /// <summary>
        /// If to show exclusions UI
        /// </summary>
        public bool ShowExclusions()
        {
            return CppLibs.GetPropertyBoolean("vSentry.DesktopConsoleShowChangeSettingsPage") && CppLibs.GetPropertyBoolean("SureSense.Exclusions.AllowLocal");
        }

        /// <summary>
        /// If to exclusions buttons can be enabled
        /// </summary>
        public bool CanManageExclusions()
        {
            return mSureSenseService != null && mSureSenseService.IsReady();
        }

        /// <summary>
        /// Get list of folder exclusions
        /// </summary>
        public async Task<List<string>> ExcludedFolders()
        {
            Log.Debug("Get folder exclusions");

            // A failed read returns null rather than an empty list, so callers can tell "no
            // exclusions" from "could not read".
            return await Task.Run(() =>
            {
                try
                {
                    return mElevatedApis.GetFolderExclusions();
                }
                catch (Exception exception)
                {
                    Log.Error("Get folder exclusions failed: " + exception);
                }

                return null;
            });
        }

        /// <summary>
        /// Add a folder exclusion
        /// </summary>
        /// <param name="path">Path to add into exclusion</param>
        public async Task<bool> AddFolderExclusion(string path)
        {
            Log.Event($"Add folder exclusion {path}");

            return await Task.Run(() =>
            {
                try
                {
                    mElevatedApis.AddFolderExclusion(path);
                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error("Add exclusion request failed: " + exception);
                    return false;
                }
            });
        }

        /// <summary>
        /// Remove a folder exclusion
        /// </summary>
        /// <param name="path">Path to remove from exclusion</param>
        public async Task<bool> RemoveFolderExclusion(string path)
        {
            Log.Event($"Remove folder exclusion {path}");

            return await Task.Run(() =>
            {
                try
                {
                    mElevatedApis.RemoveFolderExclusion(path);
                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error("Remove exclusion request failed: " + exception);
                    return false;
                }
            });
        }

        /// <summary>
        /// Get list of process exclusions
        /// </summary>
        public async Task<List<string>> ExcludedProcesses()
        {
            Log.Debug("Get process exclusions");

            return await Task.Run(() =>
            {
                try
                {
                    return mElevatedApis.GetProcessExclusions();
                }
                catch (Exception exception)
                {
                    Log.Error("Get process exclusions failed: " + exception);
                }

                return null;
            });
        }

        /// <summary>
        /// Add a process file exclusion
        /// </summary>
        /// <param name="path">Path to add into exclusion</param>
        public async Task<bool> AddProcessExclusion(string path)
        {
            Log.Event($"Add process exclusion {path}");

            return await Task.Run(() =>
            {
                try
                {
                    return mElevatedApis.AddProcessExclusion(path, false);
                }
                catch (Exception exception)
                {
                    Log.Error("Add exclusion request failed: " + exception);
                    return false;
                }
            });
        }
        
        /// <summary>
        /// Add a process file exclusion for known threat (optional)
        /// </summary>
        /// <param name="path">Path to add into exclusion</param>
        public async Task<ISureSenseService.AddExclusionResult> AddProcessExclusionIfRequired(string path)
        {
            Log.Event($"Add process exclusion if required {path}");

            return await Task.Run(() =>
            {
                try
                {
                    // With the second argument true the elevated call reports whether it added an
                    // entry. false is taken to mean the exclusion already existed, and only an
                    // exception counts as failure.
                    return mElevatedApis.AddProcessExclusion(path, true) 
                        ? ISureSenseService.AddExclusionResult.Added 
                        : ISureSenseService.AddExclusionResult.Exists;
                }
                catch (Exception exception)
                {
                    Log.Error("Add exclusion request failed: " + exception);
                    return ISureSenseService.AddExclusionResult.Failed;
                }
            });
        }

        /// <summary>
        /// Remove a process file exclusion
        /// </summary>
        /// <param name="path">Path to remove from exclusion</param>
        public async Task<bool> RemoveProcessExclusion(string path)
        {
            Log.Event($"Remove process exclusion {path}");

            return await Task.Run(() =>
            {
                try
                {
                    mElevatedApis.RemoveProcessExclusion(path);
                    return true;
                }
                catch (Exception exception)
                {
                    Log.Error("Remove exclusion request failed: " + exception);
                    return false;
                }
            });
        }


        /// <summary>
        /// If to show file restore UI
        /// </summary>
        public bool ShowRestoredFiles()
        {
            // Both flags must be set for the restored files section to show.
            return CppLibs.GetPropertyBoolean("UserInteraction.ShowLAVA") && CppLibs.GetPropertyBoolean("SureSense.Restore.AllowLocal");
        }

        /// <summary>
        /// Get list of restored paths - cached for efficient UI update
        /// </summary>
        public List<string> RestoredFiles()
        {
            return mRestoredFiles;
        }

        /// <summary>
        /// Request a file be quarantined
        /// </summary>
        /// <param name="path">File to quarantine</param>
        public async Task QuarantineFile(string path)
        {
            string confirmMessage = string.Format(Resources.Resources.AlertActions_QuarantineFile_Confirm, Path.GetFileName(path));
            if (await KryptonUtils.ConfirmYesNo(mChildWindowManager, Properties.Resources.DisplayName_SureSense, confirmMessage))
            {
                await Task.Run(() =>
                {
                    if (mSureSenseService == null)
                    {
                        return;
                    }
                    
                    Log.Event($"Attempt to quarantine file {path}");
                    // This sends a request to quarantine a file that was previously restored. The
                    // alert appears once the engine raises its quarantine event.
                    mSureSenseService.QuarantinedRestoredFile(path);
                    // Alert will show next update cycle - no need to do manual update here
                });
            }
        }

        /// <summary>
        /// Query and update logging state
        /// </summary>
        private void UpdateLogging()
        {
            mLoggingStatus.Update();
        }

        /// <summary>
        /// Query and update quick actions
        /// </summary>
        public void UpdateQuickActions()
        {
            UpdateScanQuickAction();
        }

        /// <summary>
        /// Query and update scan quick actions
        /// </summary>
        private void UpdateScanQuickAction()
        {
            if (mSureSenseService == null)
            {
                return;
            }

            // The flag is set straight away, although adding is queued on the dispatcher and
            // removing is not. Only transitions touch the notification area, so a steady state
            // makes no calls.
            bool wasShown = mShowingScanAction;
            bool shouldShow = mSureSenseService.HasDatabase() && mSureSenseService.IsEnabled();

            if (!wasShown && shouldShow)
            {
                Log.Debug("Show quick action sure-sense-scan-action");

                // The view model is created on the dispatcher thread because it is bound to WPF
                // content.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    RunScanViewModel viewModel = new RunScanViewModel(this, mNavigationService);
                    mNotificationAreaProvider.AddOrUpdate(
                        SureSenseModuleInfo.Instance.SdkIdentifier,
                        CustomNotification.CreateFromViewModel("sure-sense-scan-action", viewModel));
                }));
            }
            else if (wasShown && !shouldShow)
            {
                Log.Debug("Hide quick action sure-sense-scan-action");
                mNotificationAreaProvider.Remove(SureSenseModuleInfo.Instance.SdkIdentifier, "sure-sense-scan-action");
            }

            mShowingScanAction = shouldShow;
        }

        /// <summary>
        /// If to show UI for update definitions
        /// </summary>
        public bool CanUpdateDefinitions()
        {
            // Updating definitions needs both a licence and protection turned on.
            return mSureSenseService != null && mSureSenseService.IsLicensed() && mSureSenseService.IsEnabled();
        }

        /// <summary>
        /// If we should show definitions are out of date
        /// </summary>
        public bool ShowDefinitionsUpdateFailure()
        {
            // The same conditions as the health failure branch, so the banner and the health
            // message agree.
            return mSureSenseService != null && mSureSenseService.FailedToDownloadDatabase() && mSureSenseService.IsLicensed() && !mSureSenseService.IsUpdateInProgress();
        }

        /// <summary>
        /// Get a JSON value from the object
        /// </summary>
        private static string GetSignatureVersionStr(string name, object jsonObj)
        {
            // A missing entry gives an empty string. Both "version" and "time_gmt" must be present
            // and non-empty, and the time must parse to non-zero Unix seconds.
            if (jsonObj == null)
            {
                return "";
            }

            // After a more effecient approach for specific case of Simple JSON, using native deserialiser is just fine here since we know the expected format
            if (!(jsonObj is Dictionary<string, object> dict))
            {
                Log.Error("Expected signature version string to be dictionary");
                return "";
            }

            string version = Value.AsString(Value.Get(dict, "version"));
            string timestamp = Value.AsString(Value.Get(dict, "time_gmt"));

            if (version == "" || timestamp == "")
            {
                return "";
            }

            long timestampInt = 0;
            // An unparsable time leaves timestampInt at 0 and takes the same path as an explicit
            // zero.
            long.TryParse(timestamp, out timestampInt);
            if (timestampInt == 0)
            {
                Log.Error("Time not valid");
                return "";
            }

            // From unix date from current timezone into locale format - will be the local time on client machine
            string dates;
            DateTime dateTime = Helpers.ParseUnixTime(timestampInt);
            dateTime = dateTime.ToLocalTime();
            // "G" uses the current culture, so the date layout follows the user's locale. Output
            // has the form "AV: 1.2 (<local date and time>)".
            dates = dateTime.ToString("G");
            
            return string.Format("{0}: {1} ({2})", name, version, dates);
        }

        /// <summary>
        /// Parse the string that CPC prepares for us - E.g. "{"atc":{"release":"2022-12-12T18:26:07-08:00","time_gmt":"1670898557","version":"252.29333"},"scansp":{"release":"2022-12-12T18:26:08-08:00","time_gmt":"1670898568","version":"252.162844"}}"
        /// </summary>
        private static string GetMalwareDefinitionsVersion()
        {
            try
            {
                // A missing or empty registry value gives an empty string; no error is logged.
                string versionInfo = Utils.GetHKLMValue(@"Software\Bralara\vSentry\State", "SureSenseCSTSDKSignaturesVersion") as string;
                if (string.IsNullOrEmpty(versionInfo))
                {
                    return "";
                }

                JsonParser parser = new JsonParser(versionInfo);
                if (!(parser.Parse() is Dictionary<string, object> dict))
                {
                    Log.Error("Expected signatures version string to contain dictionary");
                    return "";
                }

                List<string> signatures = new List<string>();

                // AV is listed before ATC. Entries that fail to parse are left out, and the rest
                // are joined with ", ". Any exception yields an empty string, so the about page
                // shows nothing instead of failing.
                string scansp = GetSignatureVersionStr("AV", Value.Get(dict, "scansp"));
                if (!string.IsNullOrEmpty(scansp))
                {
                    signatures.Add(scansp);
                }

                // Techincally you might mix in other types of signatures too in future
                string atc = GetSignatureVersionStr("ATC", Value.Get(dict, "atc"));
                if (!string.IsNullOrEmpty(atc))
                {
                    signatures.Add(atc);
                }

                return string.Join(", ", signatures);
            }
            catch (Exception exception)
            {
                Log.Error("Unexpected exception fetching malware definition info: " + exception);
            }

            return "";
        }

        /// <summary>
        /// Signatures version
        /// </summary>
        public string MalwareDefinitionsVersion()
        {
            return mMalwareDefinitionsVersion;
        }
        
        /// <summary>
        /// Get installed app packs for about box
        /// </summary>
        public string AppPackSummary()
        {
            return mAppPackSummary;
        }

        /// <summary>
        /// Get list of incompatible products
        /// </summary>
        public string IncompatibleProductList()
        {
            return mIncompatibleProductList;
        }

        /// <summary>
        /// About dialog text - malware signatures and app packs
        /// </summary>
        public static string AboutText()
        {
            StringBuilder sb = new StringBuilder();

            // This static version re-reads the registry and app packs on every call instead of
            // using the cached values, so it works without a service instance.
            string malware = GetMalwareDefinitionsVersion();
            if (!string.IsNullOrEmpty(malware))
            {
                sb.AppendLine("Malware definitions: " + malware);
            }

            string appPacks = Utils.GetAppPackSummary(Utils.AppPackSummaryType.ConsoleAbout);
            if (!string.IsNullOrEmpty(appPacks))
            {
                sb.AppendLine("App packs: " + appPacks);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get boolean registry value
        /// </summary>
        private static bool ReadRegBool(string key, string value)
        {
            // Only the string "1" counts as true. A missing value, any other string or a
            // non-string object all give false.
            return (Utils.GetHKLMValue(key, value) as string) == "1";
        }
        
        /// <summary>
        /// Helper class for get caps query
        /// </summary>
        public class SureSenseGetCapsResult
        {
            public ApplicationHealth AppHealth { get; }
            public string Detail { get; }
            public string HelpInfo { get; }

            /// <summary>
            /// Constructor
            /// </summary>
            public SureSenseGetCapsResult()
            {
                // Checks run in priority order: disk, then memory, then OS version. Only the first
                // failing one is reported.
                var failDiskSpace = ReadRegBool(@"Software\Bralara\vSentry\State", @"SureSenseGetCapsFailDiskFree");
                var failFreeRam = ReadRegBool(@"Software\Bralara\vSentry\State", @"SureSenseGetCapsFailRAM");
                var failOsVer = ReadRegBool(@"Software\Bralara\vSentry\State", @"SureSenseGetCapsFailWinVersion");

                if (failDiskSpace) {
                    AppHealth = ApplicationHealth.Critical;
                    Detail = Properties.Resources.SureSenseStatus_NotEnoughDisk_Text;
                    HelpInfo = Properties.Resources.SureSenseStatus_NotEnoughDisk_Help;
                }
                else if (failFreeRam) {
                    AppHealth = ApplicationHealth.Critical;
                    Detail = Properties.Resources.SureSenseStatus_NotEnoughFreeMemory_Text;
                    HelpInfo = Properties.Resources.SureSenseStatus_NotEnoughFreeMemory_Help;
                }
                else if (failOsVer) {
                    AppHealth = ApplicationHealth.Critical;
                    Detail = Properties.Resources.SureSenseStatus_WindowsOsIncompatible_Text;
                    HelpInfo = Properties.Resources.SureSenseStatus_WindowsOsIncompatible_Help;
                }
                else {
                    // With no capability failure recorded, health stays Good but the message still
                    // says the engine is not reachable.
                    AppHealth = ApplicationHealth.Good;
                    Detail = Properties.Resources.SureSenseStatus_Inaccessible_Text;
                    HelpInfo = Properties.Resources.SureSenseStatus_Inaccessible_Help;
                }
            }
        }

    }
}
