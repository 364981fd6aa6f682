/*
 * Backs the SureSense settings page. Each displayed value is a notifying property filled from
 * ISureSenseService, and user actions are passed back to the service. While the screen is active,
 * it subscribes to the service's state, setting and scan events and to system theme changes.
 * Activation also runs each handler once so the page starts current. Values pushed from the
 * service are marked with initializing flags or a guard, so the bound controls that show them
 * don't send the change back as a user action. Exclusions are edited in a separate dialog built
 * from ManageExclusionsViewModel.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using ThemeHelper = IXVEVO.SecurityDashboard.Sdk.Modules.ThemeHelper;
using IXVEVO.SecurityDashboard.Sdk.UI;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using Stylet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views
{
    public class SettingsViewModel : Screen
    {
        private readonly ISureSenseService mService;
        private readonly IChildWindowManager mChildWindowManager;
        private readonly IViewManager mViewManager;

        /// <summary>
        /// True from the moment Enabled is set from the service until queued Input-priority
        /// dispatcher work clears it. SettingsView skips its toggle handler while this is true.
        /// </summary>
        public bool IsInitializingEnableDisable { get; private set; }
        private bool mEnabled;
        private bool mCanEnable;

        /// <summary>
        /// Starting label for the scan button; OnScanChanged replaces it with the start or cancel
        /// text to match the service.
        /// </summary>
        private string mFullScanButtonContent = Resources.Resources.Settings_SureSense_FullScan_StartScan;
        private bool mFullScanIsScanning;
        private bool mFullScanButtonEnabled;
        private string mFullScanProgressInfo = "";

        /// <summary>
        /// Does the same job as IsInitializingEnableDisable, for the behavioural protection toggle.
        /// </summary>
        public bool IsInitializingEnableDisableBehaviouralProtection { get; private set; }
        private Visibility mBehaviouralProtectionVisibility;
        private bool mBehaviouralProtectionEnabled;
        private bool mCanEnableBehaviouralProtection;

        private Visibility mScheduledScanVisibility = Visibility.Visible;
        private bool mCanEditScheduledScan;
        private bool mScheduledScanEnabled;
        private bool mScheduledScanEditableAndEnabled;
        /// <summary>
        /// One Day for each DayOfWeek value, seven in all, in enum order starting at Sunday. The
        /// list is fixed; only the selected day changes.
        /// </summary>
        private readonly BindingList<Day> mScheduledScanDays = new BindingList<Day>(Enum.GetValues(typeof(System.DayOfWeek))
            .Cast<System.DayOfWeek>()
            .Select(day => new Day(day))
            .ToArray());
        private bool mScheduledScanDaily;
        private bool mScheduledScanWeekly;
        private Visibility mScheduledScanDayVisibility;
        private DayOfWeek mScheduledScanDay;
        /// <summary>
        /// While guarded, the day and time setters store values from the service without sending
        /// them back to it.
        /// </summary>
        private GuardableBool mInitializingScheduledScanDateTime = new GuardableBool(false);
        private DateTime mScheduledScanTime;
        private bool mScheduledScanReducedSpeed;
        private bool mScheduledScanPluggedInOnly;

        /// <summary>
        /// Most optional sections start collapsed and become visible only when OnSettingChanged
        /// finds the service offers them; scheduled scan starts visible.
        /// </summary>
        private Visibility mDriveInsertionScanVisibility = Visibility.Collapsed;
        private bool mCanEditDriveInsertionScan;
        private bool mDriveInsertionScanEnabled;
        private bool mDriveInsertionScanEditableAndEnabled;
        private bool mDriveInsertionAutoScan;
        /// <summary>
        /// Starts empty so bindings see a list before OnSettingChanged replaces it.
        /// </summary>
        private List<VolumeScanInformation> mDriveInsertionScans = new List<VolumeScanInformation>();
        private Visibility mDriveInsertionScanProgressVisibility = Visibility.Collapsed;
        private string mDriveInsertionScanProgressText;

        private bool mCanManageExclusions;
        private Visibility mExclusionsVisibility = Visibility.Collapsed;

        private List<string> mRestoredFiles;
        private Visibility mRestoredFilesVisibility = Visibility.Collapsed;
        private string mSelectedRestoredFile;
        private bool mQuarantineButtonEnabled = false;

        private string mLastUpdated = "";
        private bool mShowLastUpdated = false;
        private bool mIsUpdating = false;
        private bool mUpdateButtonEnabled = false;
        private Visibility mDefinitionsUpdateResultVisibility = Visibility.Collapsed;
        private string mMalwareDefinitionsVersion = "";
        private Visibility mMalwareDefinitionsVisibility = Visibility.Collapsed;

        private string mAppPackSummary = "";
        private Visibility mAppPackVisibility = Visibility.Collapsed;

        private string mIncompatibleProductList = "";
        private Visibility mIncompatibleProductVisibility = Visibility.Collapsed;

        private string mWarningIcon = "";

        /// <summary>
        /// Only stores dependencies; all loading happens in OnActivate.
        /// </summary>
        public SettingsViewModel(ISureSenseService service, IChildWindowManager childWindowManager, IViewManager viewManager)
        {
            mService = service;
            mChildWindowManager = childWindowManager;
            mViewManager = viewManager;
        }

        /// <summary>
        /// UpdateIcons picks the warning icon for the current theme. Each service handler is then
        /// called once with null arguments, which they ignore, so every property is filled before
        /// any event arrives.
        /// </summary>
        protected override void OnActivate()
        {
            UpdateIcons();
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            mService.OnStateChanged += OnStateChanged;
            mService.OnSettingChanged += OnSettingChanged;
            mService.OnScanChanged += OnScanChanged;
            OnStateChanged(null, null);
            OnSettingChanged(null, null);
            OnScanChanged(null, null);
            // Restored files visibility is read only on activation, not in OnSettingChanged.
            this.RestoredFilesVisibility = mService.ShowRestoredFiles() ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnDeactivate()
        {
            // SystemEvents is static, so leaving this subscribed would keep the view model
            // reachable and updating after the screen is deactivated.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;

            mService.OnStateChanged -= OnStateChanged;
            mService.OnSettingChanged -= OnSettingChanged;
            mService.OnScanChanged -= OnScanChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // Only theme-related preference categories change the icon.
            if (ThemeHelper.RequiresThemeChange(e.Category))
            {
                UpdateIcons();
            }
        }

        private void UpdateIcons()
        {
            // The high-contrast dark and the normal dark themes both use the high-contrast warning
            // image; every other theme uses the standard one.
            bool darkMode = ThemeHelper.UseHighContrastDarkTheme() || ThemeHelper.UseDarkTheme();
            this.WarningIcon = darkMode ? "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning_HC.png" : "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/Modal_warning.png";
        }

        /// <summary>
        /// Holds a pack URI to an image resource, chosen by UpdateIcons.
        /// </summary>
        public string WarningIcon { get => mWarningIcon; set => SetAndNotify(ref mWarningIcon, value); }


        private void OnScanChanged(object sender, EventArgs args)
        {
            // The button label follows the scanning state: cancel text during a full scan, start
            // text otherwise. Whether the button is enabled comes separately from
            // CanStartFullScan.
            this.FullScanIsScanning = mService.FullScanInProgress();
            this.FullScanButtonContent = this.FullScanIsScanning ? Resources.Resources.Settings_SureSense_FullScan_CancelScan : Resources.Resources.Settings_SureSense_FullScan_StartScan;
            this.FullScanButtonEnabled = mService.CanStartFullScan();
            // The progress text takes the files-scanned count as a string and the scan duration as
            // format arguments.
            this.FullScanProgressInfo = string.Format(Resources.Resources.Settings_SureSense_FullScan_ProgressInfo, mService.FullScanFilesScanned().ToString(), mService.FullScanDuration());
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // While an enable or disable is in progress, the toggle is left as the user set it
            // rather than overwritten with the service's value.
            if (!mService.EnableDisableInProgress())
            {
                this.IsInitializingEnableDisable = true;
                Enabled = mService.Enabled();
                // Clearing the flag is queued at Input priority, so a toggle event raised through
                // the binding by the assignment above still sees the flag set, and SettingsView
                // does not call EnableDisable for it.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => { this.IsInitializingEnableDisable = false; }));
            }
            // CanEnable is refreshed even while an enable or disable is in progress.
            CanEnable = mService.CanEnable();
        }

        private void OnSettingChanged(object sender, EventArgs args)
        {
            // Each optional section is shown or collapsed from its Show flag, and its values are
            // read only when it is shown, so a hidden section keeps its last values.
            bool behaviouralProtectionOption = mService.ShowBehaviouralProtection();
            this.BehaviouralProtectionVisibility = behaviouralProtectionOption ? Visibility.Visible : Visibility.Collapsed;
            if (behaviouralProtectionOption)
            {
                if (!mService.EnableDisableBehaviouralProtectionInProgress())
                {
                    this.IsInitializingEnableDisableBehaviouralProtection = true;
                    BehaviouralProtectionEnabled = mService.BehaviouralProtectionEnabled();
                    // Cleared the same deferred way as in OnStateChanged, for the behavioural
                    // protection toggle.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() => { this.IsInitializingEnableDisableBehaviouralProtection = false; }));
                }
                // Read only when behavioural protection is shown, like the enabled value above.
                CanEnableBehaviouralProtection = mService.CanEnableBehaviouralProtection();
            }

            bool scheduledScanOption = mService.ShowScheduledScan();
            this.ScheduledScanVisibility = scheduledScanOption ? Visibility.Visible : Visibility.Collapsed;
            if (scheduledScanOption)
            {
                // CanEditScheduledScan must be set before ScheduledScanEnabled, because that
                // setter works out ScheduledScanEditableAndEnabled from it.
                CanEditScheduledScan = mService.CanEditScheduledScan();
                ScheduledScanEnabled = mService.ScheduledScanEnabled();
                ScheduledScanDaily = mService.ScheduledScanDailyNotWeekly();
                // Daily and weekly are set as opposites here; ScheduledScanWeekly's setter also
                // updates the day picker's visibility.
                ScheduledScanWeekly = !ScheduledScanDaily;
                UpdateScheduledScanDayVisibility();
                // Day and time come from the service, so the guard stops their setters from
                // writing them straight back through SetScheduledScanDay and SetScheduledScanTime.
                using (mInitializingScheduledScanDateTime.Guard(true))
                {
                    ScheduledScanDay = mService.ScheduledScanDay();
                    ScheduledScanTime = mService.ScheduledScanTime();
                }
                // The reduced-speed and plugged-in-only setters do not call the service, so they
                // need no guard.
                ScheduledScanReducedSpeed = mService.ScheduledScanReducedSpeed();
                ScheduledScanPluggedInOnly = mService.ScheduledScanPluggedInOnly();
            }

            bool driveInsertionScanOption = mService.ShowDriveInsertionScan();
            DriveInsertionScanVisibility = driveInsertionScanOption ? Visibility.Visible : Visibility.Collapsed;
            if (driveInsertionScanOption)
            {
                // As with scheduled scan, edit permission is set before the enabled flag that the
                // derived property depends on.
                CanEditDriveInsertionScan = mService.CanEditDriveInsertionScan();
                DriveInsertionScanEnabled = mService.DriveInsertionScanEnabled();
                DriveInsertionAutoScan = mService.DriveInsertionAutoScan();
                DriveInsertionScans = mService.DriveInsertionScans();

                // Progress is shown when at least one drive is scanning. For 3 drives the text is
                // ProgressMany formatted with 3, while 1 uses ProgressOne. With 0 the text is
                // still set to ProgressOne but hidden.
                int drivesScanningCount = DriveInsertionScans.Count(x => x.Scanning);
                DriveInsertionScanProgressVisibility = drivesScanningCount > 0 ? Visibility.Visible : Visibility.Collapsed;
                DriveInsertionScanProgressText = drivesScanningCount > 1 ? string.Format(Resources.Resources.Settings_SureSense_DriveInsertionScan_ProgressMany, drivesScanningCount) : Resources.Resources.Settings_SureSense_DriveInsertionScan_ProgressOne;
            }
            else
            {
                // Collapsing progress here hides it even if it was visible when the section was
                // last shown.
                DriveInsertionScanProgressVisibility = Visibility.Collapsed;
            }

            // Exclusions visibility and the ability to manage them are read on every setting
            // change, unlike the optional sections above.
            ExclusionsVisibility = mService.ShowExclusions() ? Visibility.Visible : Visibility.Collapsed;
            CanManageExclusions = mService.CanManageExclusions();

            // The restored file list is refreshed here, but its visibility is set only in
            // OnActivate.
            RestoredFiles = mService.RestoredFiles();

            LastUpdated = mService.LastUpdated();
            // An empty string from the service hides the last-updated line.
            ShowLastUpdated = LastUpdated != "";
            IsUpdating = mService.UpdateInProgress();
            // Update is disabled while an update runs, even if the service would allow one.
            UpdateButtonEnabled = mService.CanUpdateDefinitions() && !IsUpdating;
            DefinitionsUpdateResultVisibility = mService.ShowDefinitionsUpdateFailure() ? Visibility.Visible : Visibility.Collapsed;
            MalwareDefinitionsVersion = mService.MalwareDefinitionsVersion();
            // Visibility follows the text length; for example, an empty version string hides the
            // definitions line.
            MalwareDefinitionsVisibility = MalwareDefinitionsVersion.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            AppPackSummary = mService.AppPackSummary();
            // The same rule applies to the app pack summary and, below, to the incompatible
            // product list.
            AppPackVisibility = AppPackSummary.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

            IncompatibleProductList = mService.IncompatibleProductList();
            IncompatibleProductVisibility = mIncompatibleProductList.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Weekly schedules show the day picker; daily ones hide it.
        /// </summary>
        private void UpdateScheduledScanDayVisibility()
        {
            ScheduledScanDayVisibility = ScheduledScanWeekly ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// EnableDisable passes this value to the service, so it must hold the user's choice when
        /// that is called.
        /// </summary>
        public bool Enabled
        {
            get => this.mEnabled;
            set => SetAndNotify(ref mEnabled, value);
        }
        public bool CanEnable
        {
            get => this.mCanEnable;
            set => SetAndNotify(ref mCanEnable, value);
        }
        /// <summary>
        /// The page is not updated here; its values change only when the service raises its events.
        /// </summary>
        public void EnableDisable()
        {
            Log.Event("Enable/Disable Sure Sense button clicked");
            mService.EnableDisable(Enabled);
        }

        public bool FullScanIsScanning
        {
            get => mFullScanIsScanning;
            set => SetAndNotify(ref mFullScanIsScanning, value);
        }
        public string FullScanButtonContent
        {
            get => this.mFullScanButtonContent;
            set => SetAndNotify(ref mFullScanButtonContent, value);
        }
        public bool FullScanButtonEnabled
        {
            get => mFullScanButtonEnabled;
            set => SetAndNotify(ref mFullScanButtonEnabled, value);
        }
        public string FullScanProgressInfo
        {
            get => this.mFullScanProgressInfo;
            set => SetAndNotify(ref mFullScanProgressInfo, value);
        }
        /// <summary>
        /// Whether this starts or cancels a scan is left to the service; OnScanChanged refreshes
        /// the label.
        /// </summary>
        public void StartStopFullScan()
        {
            Log.Event("Start/stop full scan button clicked");
            mService.StartStopFullScan();
        }

        public Visibility BehaviouralProtectionVisibility
        {
            get => mBehaviouralProtectionVisibility;
            set => SetAndNotify(ref mBehaviouralProtectionVisibility, value);
        }
        public bool CanEnableBehaviouralProtection
        {
            get => this.mCanEnableBehaviouralProtection;
            set => SetAndNotify(ref mCanEnableBehaviouralProtection, value);
        }
        public bool BehaviouralProtectionEnabled
        {
            get => this.mBehaviouralProtectionEnabled;
            set => SetAndNotify(ref mBehaviouralProtectionEnabled, value);
        }
        /// <summary>
        /// Passes the toggle's bound value on; SettingsView calls this only when
        /// IsInitializingEnableDisableBehaviouralProtection is false.
        /// </summary>
        public void EnableDisableBehaviouralProtection()
        {
            Log.Event("Enable/Disable Behavioural Protection button clicked");
            mService.EnableDisableBehaviouralProtection(BehaviouralProtectionEnabled);
        }

        public Visibility ScheduledScanVisibility
        {
            get => mScheduledScanVisibility;
            set => SetAndNotify(ref mScheduledScanVisibility, value);
        }
        public bool CanEditScheduledScan
        {
            get => this.mCanEditScheduledScan;
            set => SetAndNotify(ref mCanEditScheduledScan, value);
        }
        /// <summary>
        /// Also sets ScheduledScanEditableAndEnabled: editable and enabled gives true, and a
        /// schedule that can't be edited stays false even when enabled. Changing
        /// CanEditScheduledScan alone does not recompute it.
        /// </summary>
        public bool ScheduledScanEnabled
        {
            get => this.mScheduledScanEnabled;
            set
            {
                SetAndNotify(ref mScheduledScanEnabled, value);
                ScheduledScanEditableAndEnabled = CanEditScheduledScan && mScheduledScanEnabled;
            }
        }
        public void EnableDisableScheduledScan()
        {
            Log.Event("Enable/Disable Scheduled Scan button clicked");
            mService.EnableScheduledScan(ScheduledScanEnabled);
        }
        public bool ScheduledScanEditableAndEnabled
        {
            get => this.mScheduledScanEditableAndEnabled;
            set => SetAndNotify(ref mScheduledScanEditableAndEnabled, value);
        }
        public bool ScheduledScanDaily
        {
            get => mScheduledScanDaily;
            set => SetAndNotify(ref mScheduledScanDaily, value);
        }
        /// <summary>
        /// The daily and weekly flags are not set here; they follow from the service's next setting
        /// change.
        /// </summary>
        public void SetScheduledScanDaily()
        {
            Log.Event("Set Scheduled Scan Daily button clicked");
            mService.SetScheduledScanDailyNotWeekly(true);
        }
        public bool ScheduledScanWeekly
        {
            get => mScheduledScanWeekly;
            set
            {
                SetAndNotify(ref mScheduledScanWeekly, value);
                UpdateScheduledScanDayVisibility();
            }
        }
        public void SetScheduledScanWeekly()
        {
            Log.Event("Set Scheduled Scan Weekly button clicked");
            mService.SetScheduledScanDailyNotWeekly(false);
        }
        public Visibility ScheduledScanDayVisibility
        {
            get => mScheduledScanDayVisibility;
            set => SetAndNotify(ref mScheduledScanDayVisibility, value);
        }
        /// <summary>
        /// Exposed as an ICollection so the fixed day list is bound as it is; the selection goes
        /// through ScheduledScanDay.
        /// </summary>
        public ICollection<Day> ScheduledScanDays => mScheduledScanDays;
        /// <summary>
        /// Writes only on a real change, and sends the new day to the service unless it is being
        /// loaded from the service under the guard.
        /// </summary>
        public DayOfWeek ScheduledScanDay
        {
            get => mScheduledScanDay;
            set
            {
                if (mScheduledScanDay != value)
                {
                    SetAndNotify(ref mScheduledScanDay, value);
                    if (!mInitializingScheduledScanDateTime.Value)
                    {
                        SetScheduledScanDay();
                    }
                }
            }
        }
        public void SetScheduledScanDay()
        {
            Log.Event("Scheduled Scan Day set");
            mService.SetScheduledScanDay(ScheduledScanDay);
        }
        /// <summary>
        /// Same pattern as ScheduledScanDay, but KryptonUtils.DateTimeMatches decides whether the
        /// value changed instead of plain equality.
        /// </summary>
        public DateTime ScheduledScanTime
        {
            get => mScheduledScanTime;
            set
            {
                if (!KryptonUtils.DateTimeMatches(mScheduledScanTime, value))
                {
                    SetAndNotify(ref mScheduledScanTime, value);
                    if (!mInitializingScheduledScanDateTime.Value)
                    {
                        SetScheduledScanTime();
                    }
                }
            }
        }
        public void SetScheduledScanTime()
        {
            Log.Event("Scheduled Scan Time set");
            mService.SetScheduledScanTime(ScheduledScanTime);
        }
        public bool ScheduledScanReducedSpeed
        {
            get => this.mScheduledScanReducedSpeed;
            set => SetAndNotify(ref mScheduledScanReducedSpeed, value);
        }
        /// <summary>
        /// Like the plugged-in-only handler below, this sends the bound value to the service as it
        /// stands.
        /// </summary>
        public void SetScheduledScanReducedSpeed()
        {
            Log.Event("Scheduled Scan Reduced Speed checkbox clicked");
            mService.SetScheduledScanReducedSpeed(ScheduledScanReducedSpeed);
        }
        public bool ScheduledScanPluggedInOnly
        {
            get => this.mScheduledScanPluggedInOnly;
            set => SetAndNotify(ref mScheduledScanPluggedInOnly, value);
        }
        public void SetScheduledScanPluggedInOnly()
        {
            Log.Event("Scheduled Scan Plugged In Only checkbox clicked");
            mService.SetScheduledScanPluggedInOnly(ScheduledScanPluggedInOnly);
        }

        public Visibility DriveInsertionScanVisibility
        {
            get => mDriveInsertionScanVisibility;
            set => SetAndNotify(ref mDriveInsertionScanVisibility, value);
        }
        public bool CanEditDriveInsertionScan
        {
            get => this.mCanEditDriveInsertionScan;
            set => SetAndNotify(ref mCanEditDriveInsertionScan, value);
        }
        /// <summary>
        /// Sets DriveInsertionScanEditableAndEnabled the same way as the scheduled scan pair.
        /// </summary>
        public bool DriveInsertionScanEnabled
        {
            get => this.mDriveInsertionScanEnabled;
            set
            {
                SetAndNotify(ref mDriveInsertionScanEnabled, value);
                DriveInsertionScanEditableAndEnabled = CanEditDriveInsertionScan && mDriveInsertionScanEnabled;
            }
        }
        public void EnableDisableDriveInsertionScan()
        {
            Log.Event("Enable/Disable Drive Insertion Scan button clicked");
            mService.EnableDriveInsertionScan(DriveInsertionScanEnabled);
        }
        public bool DriveInsertionScanEditableAndEnabled
        {
            get => this.mDriveInsertionScanEditableAndEnabled;
            set => SetAndNotify(ref mDriveInsertionScanEditableAndEnabled, value);
        }
        public bool DriveInsertionAutoScan
        {
            get => this.mDriveInsertionAutoScan;
            set => SetAndNotify(ref mDriveInsertionAutoScan, value);
        }
        /// <summary>
        /// Sends the bound auto-scan value; no guard is needed, because its setter does not call
        /// the service.
        /// </summary>
        public void SetDriveInsertionAutoScan()
        {
            Log.Event("Drive Insertion Auto Scan changed");
            mService.SetDriveInsertionAutoScan(DriveInsertionAutoScan);
        }
        /// <summary>
        /// Replaced as a whole on each setting change, so the property notification refreshes the
        /// drive list bindings.
        /// </summary>
        public List<VolumeScanInformation> DriveInsertionScans
        {
            get => this.mDriveInsertionScans;
            set => SetAndNotify(ref mDriveInsertionScans, value);
        }
        public Visibility DriveInsertionScanProgressVisibility
        {
            get => mDriveInsertionScanProgressVisibility;
            set => SetAndNotify(ref mDriveInsertionScanProgressVisibility, value);
        }
        public string DriveInsertionScanProgressText
        {
            get => this.mDriveInsertionScanProgressText;
            set => SetAndNotify(ref mDriveInsertionScanProgressText, value);
        }
        /// <summary>
        /// The caller cannot await this; the page's progress values change only through the
        /// service's events.
        /// </summary>
        public async void CancelDriveInsertionScans()
        {
            await mService.CancelAllInsertionScans();
        }

        public Visibility ExclusionsVisibility
        {
            get => mExclusionsVisibility;
            set => SetAndNotify(ref mExclusionsVisibility, value);
        }
        public bool CanManageExclusions
        {
            get => this.mCanManageExclusions;
            set => SetAndNotify(ref mCanManageExclusions, value);
        }
        /// <summary>
        /// CanManageExclusions is false while the lists load and the dialog is open.
        /// </summary>
        public async Task ManageExclusions()
        {
            CanManageExclusions = false;
            try
            {
                // Both lists are fetched before the dialog is built; if either comes back null,
                // the dialog is skipped without a message.
                List<string> folders = await mService.ExcludedFolders();
                if (folders != null)
                {
                    List<string> processes = await mService.ExcludedProcesses();
                    if (processes != null)
                    {
                        ManageExclusionsViewModel model = new ManageExclusionsViewModel(mService, folders, processes, mChildWindowManager);
                        // The view comes from the view manager. The dialog is shown only if that
                        // view is a CustomDialogControl, as ManageExclusionsView is.
                        if (mViewManager.CreateAndBindViewForModelIfNecessary(model) is CustomDialogControl customDlgControl)
                        {
                            await mChildWindowManager.ShowCustomDialog(Resources.Resources.Exclusions_Title, customDlgControl).ConfigureAwait(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception showing exclusions dialog: {ex}");
            }
            // Runs after success, a skipped dialog or an exception alike, and reads the enable
            // state again from the service rather than just setting true.
            CanManageExclusions = mService.CanManageExclusions();
        }
        public List<string> RestoredFiles
        {
            get => this.mRestoredFiles;
            set => SetAndNotify(ref mRestoredFiles, value);
        }
        public string SelectedRestoredFile
        {
            get => this.mSelectedRestoredFile;
            // Quarantine is enabled only while a non-empty restored file is selected.
            set
            {
                SetAndNotify(ref mSelectedRestoredFile, value);
                QuarantineButtonEnabled = !string.IsNullOrEmpty(mSelectedRestoredFile);
            }
        }
        public bool QuarantineButtonEnabled
        {
            get => this.mQuarantineButtonEnabled;
            set => SetAndNotify(ref mQuarantineButtonEnabled, value);
        }
        /// <summary>
        /// Checks the selection again, so a call with nothing selected does nothing.
        /// </summary>
        public async void QuarantineFile()
        {
            if (!string.IsNullOrEmpty(SelectedRestoredFile))
            {
                Log.Event("Quarantine File button clicked - " + SelectedRestoredFile);
                await mService.QuarantineFile(SelectedRestoredFile);
            }
        }
        public Visibility RestoredFilesVisibility
        {
            get => mRestoredFilesVisibility;
            set => SetAndNotify(ref mRestoredFilesVisibility, value);
        }

        public string LastUpdated
        {
            get => this.mLastUpdated;
            set => SetAndNotify(ref mLastUpdated, value);
        }
        public bool ShowLastUpdated
        {
            get => this.mShowLastUpdated;
            set => SetAndNotify(ref mShowLastUpdated, value);
        }
        public bool IsUpdating
        {
            get => this.mIsUpdating;
            set => SetAndNotify(ref mIsUpdating, value);
        }
        public bool UpdateButtonEnabled
        {
            get => this.mUpdateButtonEnabled;
            set => SetAndNotify(ref mUpdateButtonEnabled, value);
        }
        /// <summary>
        /// Logs and passes the request on; IsUpdating and the button state change only when the
        /// service raises OnSettingChanged.
        /// </summary>
        public void StartUpdate()
        {
            Log.Event("Update button clicked");
            mService.StartUpdate();
        }
        public Visibility DefinitionsUpdateResultVisibility
        {
            get => mDefinitionsUpdateResultVisibility;
            set => SetAndNotify(ref mDefinitionsUpdateResultVisibility, value);
        }
        public string MalwareDefinitionsVersion
        {
            get => this.mMalwareDefinitionsVersion;
            set => SetAndNotify(ref mMalwareDefinitionsVersion, value);
        }
        public Visibility MalwareDefinitionsVisibility
        {
            get => mMalwareDefinitionsVisibility;
            set => SetAndNotify(ref mMalwareDefinitionsVisibility, value);
        }

        public string AppPackSummary
        {
            get => this.mAppPackSummary;
            set => SetAndNotify(ref mAppPackSummary, value);
        }
        public Visibility AppPackVisibility
        {
            get => mAppPackVisibility;
            set => SetAndNotify(ref mAppPackVisibility, value);
        }

        public string IncompatibleProductList
        {
            get => this.mIncompatibleProductList;
            set => SetAndNotify(ref mIncompatibleProductList, value);
        }
        public Visibility IncompatibleProductVisibility
        {
            get => mIncompatibleProductVisibility;
            set => SetAndNotify(ref mIncompatibleProductVisibility, value);
        }
    }
}
