/*
 * Drives the Sure Access card from a background poll. Start creates a device service, and each
 * poll runs a chain that pushes module state, health, status text, statistics, settings and
 * logging status to the host only when a value differs from its cached copy. The first poll, and
 * any poll while the console is open, runs the whole chain; other polls refresh only health.
 * Console open and close events are forwarded to the device service, and the view model reads the
 * cached values and listens to the two change events.
 */
using ValneMex;
using IXVEVO.Honeycomb.Sdk.Win10.Logging.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;

using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess
{
    public sealed class SureAccessService : IStartWhenHostReady, ISureAccessService
    {
        private readonly IModuleLogger<SureAccessModule> mModuleLogger;
        private readonly IModuleUpdateState mModuleUpdateState;
        private readonly IModuleUpdateHealth mModuleUpdateHealth;
        private readonly IChildWindowManager mChildWindowManager;
        private readonly IConsoleWindowService mConsoleWindowService;

        /// <summary>
        /// Stays null until Start passes both gates, which is why the console handlers use
        /// null-conditional calls.
        /// </summary>
        private DeviceServiceSM mDeviceService;

        /// <summary>
        /// Null until the first push, so the first comparison always differs and the host receives
        /// an initial value.
        /// </summary>
        private ModuleState? mPrevModuleState;
        private ApplicationHealth? mPrevAppHealth;
        private string mPrevHealthDetail = "";

        public event EventHandler OnSettingChanged;
        public event EventHandler OnStatisticChanged;

        /// <summary>
        /// -1 means no statistic has been read yet, so the first successful read always raises
        /// OnStatisticChanged, even when the count is zero.
        /// </summary>
        private long mActiveProtectedVMs = -1;
        /// <summary>
        /// Starts at 0, so if there are no apps on the first poll, no status text is sent.
        /// </summary>
        private int mNumApps = 0;
        private string mAppPackSummary = "";
        private LoggingStatus mLoggingStatus;
        /// <summary>
        /// Cleared only after a full update completes, so a poll that throws partway leaves the
        /// next poll a full one.
        /// </summary>
        private bool mFirstUpdate = true;
        
        public SureAccessService(
            IModuleLogger<SureAccessModule> moduleLogger,
            IModuleUpdateState moduleUpdateState,
            IModuleUpdateHealth moduleUpdateHealth,
            IModuleLoggingStatus moduleLoggingStatus,
            IChildWindowManager childWindowManager,
            IConsoleWindowService consoleWindowService,
            ILoggingService loggingService,
            IConsoleWindowState consoleWindowState
        )
        {
            mModuleLogger = moduleLogger;
            mModuleUpdateState = moduleUpdateState;
            mModuleUpdateHealth = moduleUpdateHealth;
            mChildWindowManager = childWindowManager;
            mConsoleWindowService = consoleWindowService;
            // The logging status helper is built before the run check, so it exists even when the
            // module may not run.
            mLoggingStatus = new LoggingStatus(moduleLoggingStatus, loggingService, SureAccessModuleInfo.Instance.SdkIdentifier);

            // When the module may not run, the constructor returns before subscribing, and console
            // events are never forwarded.
            if (!KryptonUtils.AllowModuleToRun())
            {
                return;
            }

            consoleWindowState.ConsoleActivated += OnConsoleActivated;
            consoleWindowState.ConsoleDeactivated += OnConsoleDeactivated;
        }

        /// <summary>
        /// Called by the host when it is ready. The device service starts only if the module may
        /// run and the product is an enterprise one; otherwise no poll ever occurs.
        /// </summary>
        public void Start()
        {
            if (!KryptonUtils.AllowModuleToRun())
            {
                return;
            }

            if (!CppLibs.IsEnterpriseProduct())
            {
                return;
            }

            StartDeviceService();
        }

        /// <summary>
        /// Does nothing before Start has created the device service, or when Start returned early.
        /// </summary>
        public void OnConsoleActivated()
        {
            mDeviceService?.OnConsoleOpen(true);
        }

        public void OnConsoleDeactivated()
        {
            mDeviceService?.OnConsoleOpen(false);
        }

        private void NotifySettingChanged()
        {
            OnSettingChanged?.Invoke(this, null);
        }

        private void NotifyStatisticChanged()
        {
            OnStatisticChanged?.Invoke(this, null);
        }

        ///
        /// Device service
        ///

        private void StartDeviceService()
        {
            // Handlers are attached before BeginFetch, so events raised once fetching starts reach
            // them.
            mDeviceService = new DeviceServiceSM(DeviceServiceSM.PollThread.Non_UI);
            mDeviceService.OnServiceReady += DeviceService_OnServiceReady;
            mDeviceService.OnPoll += DeviceService_OnPoll;
            mDeviceService.BeginFetch();
        }

        private void StopDeviceService()
        {
            mDeviceService.StopAll();
        }
        
        private void DeviceService_OnServiceReady(object sender, EventArgs e)
        {
            Log.Info("Service ready");
        }

        /// <summary>
        /// Visibility is settled first, and a hidden module stops there. Health runs on every poll
        /// but pushes its message only on a full update, and the remaining steps run only on full
        /// updates. Any exception is logged by its message only and is not passed back to the
        /// device service.
        /// </summary>
        private void DeviceService_OnPoll(object sender, EventArgs e)
        {
            try
            {
                Log.Verbose("DeviceService_OnPoll");

                bool show = ShouldShowModule();
                UpdateModuleVisibility(show);

                if (!show)
                {
                    return;
                }

                // For example, after the first poll, with the console closed, fullUpdate is false
                // and only the health value can change.
                bool fullUpdate = mFirstUpdate || mConsoleWindowService.ConsoleOpen();

                UpdateHealth(fullUpdate);

                if (!fullUpdate)
                {
                    return;
                }

                UpdateStatus();
                UpdateStatistics();
                UpdateSettings();
                UpdateLogging();

                mFirstUpdate = false;
            }
            catch (Exception ex)
            {
                Log.Error("Exception updating Sure Access state: " + ex.Message);
            }
        }

        ///
        /// Module updates
        ///

        public static bool ShouldShowModule()
        {
            return KryptonUtils.AllowModuleToRun()
                && Utils.ShowSureAccessIntegration()
                && CppLibs.IsEnterpriseProduct();
        }

        private void UpdateModuleVisibility(bool show)
        {
            ModuleState state = show ? ModuleState.Active : ModuleState.Disabled;

            // For example, two consecutive polls that both show the module send Active only once.
            if (state != mPrevModuleState)
            {
                mModuleUpdateState.UpdateState(SureAccessModuleInfo.Instance.SdkIdentifier, state);
                mPrevModuleState = state;
            }
        }

        /// <summary>
        /// Health defaults to Running with empty texts, and a pending product reboot changes only
        /// the health to Normal. The registry and library checks below then override it in priority
        /// order, and the first match wins.
        /// </summary>
        private void UpdateHealth(bool fullUpdate)
        {
            ApplicationHealth appHealth = ApplicationHealth.Running;
            String healthSummary = "";
            String healthDetail = "";
            bool healthLink = false;

            // Check if reboot is needed

            if (Utils.IsProductRebootPending())
            {
                appHealth = ApplicationHealth.Normal;
            }

            // Any value present under RebootRequired counts, whatever its type or content.
            object val = Utils.GetHKLMValue(@"Software\Bralara\ApplicationSupport\pvm\Volatile", "RebootRequired");

            // The as cast yields null for a missing or non-integer value, and null never equals 0,
            // so only an integer 0 selects the incompatible branch.
            int? uxenCompatible = Utils.GetHKLMValue(@"Software\Bralara\ApplicationSupport\pvm", "UxenCompatible") as int?;

            if (val != null)
            {
                appHealth = ApplicationHealth.Normal;
                healthSummary = Resources.Resources.SureAccess_RebootRequired_Text;
                healthDetail = Resources.Resources.SureAccess_RebootRequired_Help;
                healthLink = false;
            }
            else if (uxenCompatible == 0)
            {
                appHealth = ApplicationHealth.Error;
                healthSummary = Resources.Resources.SureAccess_NotCompatible_Text;
                healthDetail = Resources.Resources.SureAccess_NotCompatible_Help;
                healthLink = true;
            }
            else if (CppLibs.IsAXEspWriteFailed())
            {
                appHealth = ApplicationHealth.Error;
                healthSummary = Resources.Resources.SureAccess_EspWriteFailed_Text;
                healthDetail = Resources.Resources.SureAccess_EspWriteFailed_Help;
                healthLink = true;
            }
            else if (CppLibs.IsAXSecureBootRequired())
            {
                appHealth = ApplicationHealth.Error;
                healthSummary = Resources.Resources.SureAccess_SecureBootRequired_Text;
                healthDetail = Resources.Resources.SureAccess_SecureBootRequired_Help;
                healthLink = true;
            }
            else if (CppLibs.IsAXBIncompatible())
            {
                appHealth = ApplicationHealth.Error;
                healthSummary = Resources.Resources.SureAccess_AXBIncompatible_Text;
                healthDetail = Resources.Resources.SureAccess_AXBIncompatible_Help;
                healthLink = true;
            }

            // Update health

            if (appHealth != mPrevAppHealth)
            {
                // The health value is sent only when it changes. On a full update the message is
                // sent every time, while the log entry is written only when the summary text
                // changes.
                mModuleUpdateHealth.UpdateHealth(SureAccessModuleInfo.Instance.SdkIdentifier, appHealth);
                mPrevAppHealth = appHealth;
            }

            if (fullUpdate)
            {
                mModuleUpdateHealth.UpdateModuleMessage(
                    SureAccessModuleInfo.Instance.SdkIdentifier, healthSummary, healthDetail, healthLink);

                // mPrevHealthDetail starts empty, so an empty summary on the first full update
                // logs nothing.
                if (healthSummary != mPrevHealthDetail)
                {
                    Log.Info("Sure Access status changed: " + healthSummary);
                    mPrevHealthDetail = healthSummary;
                }
            }
        }

        /// <summary>
        /// Counts values, not subkeys, under the AppDef key; a missing key gives 0.
        /// </summary>
        private void UpdateStatus()
        {
            int numApps = 0;

            using (RegistryKey appDefKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IXVEVO\Security Update Service\Components\ProtectedApp\AppDef"))
            {
                if (appDefKey != null)
                {
                    numApps = appDefKey.ValueCount;
                }
            }

            // For example, 3 apps are formatted as <b>3</b> inside the resource text, and a drop
            // back to 0 sends an empty status text.
            if (numApps != mNumApps)
            {
                mNumApps = numApps;

                String statusText = "";

                if (numApps != 0)
                {
                    String numAppsText = String.Format("<b>{0}</b>", numApps);
                    statusText = String.Format(Resources.Resources.Statistic_SureAccess_AppCount, numAppsText);
                }

                mModuleUpdateHealth.UpdateModuleStatusText(SureAccessModuleInfo.Instance.SdkIdentifier, statusText);
            }
        }

        private void UpdateStatistics()
        {
            bool changed = false;

            // The count is read only when the device service is ready and the product is
            // activated. Otherwise, or when the stats come back null, the cached count stays as it
            // is and no event is raised.
            if (mDeviceService != null && mDeviceService.IsReady() && CppLibs.IsProductActivated())
            {
                BrActiveVMStats stats = mDeviceService.BrGetActiveVMStats();

                if (stats != null)
                {
                    long vmCount = stats.ProtectedVMs;
                    changed |= vmCount != mActiveProtectedVMs;
                    mActiveProtectedVMs = vmCount;
                }
            }

            if (changed)
            {
                NotifyStatisticChanged();
            }
        }

        private void UpdateSettings()
        {
            String appPackSummary = Utils.GetAppPackSummary(Utils.AppPackSummaryType.ProtectedApp);
            // Only a changed summary raises OnSettingChanged; an empty summary on the first poll
            // matches the initial empty value and raises nothing.
            bool changed = appPackSummary != mAppPackSummary;

            mAppPackSummary = appPackSummary;

            if (changed)
            {
                NotifySettingChanged();
            }
        }

        public long ProtectedApplications()
        {
            return Math.Max(0, mActiveProtectedVMs);
        }

        public bool ShowLiveViewControl()
        {
            return CppLibs.ShowStatusMonitor();
        }

        /// <summary>
        /// The spawn runs on the thread pool. The continuation is scheduled on the synchronization
        /// context that is current when this method is called, and it shows the error box there
        /// when Spawn returns false.
        /// </summary>
        public async Task OpenLiveView()
        {
            Log.Debug("Open Live View request");
            await Task.Run(() =>
                Utils.Spawn(Utils.InstallLaunchDir() + @"servers\BellaLia.exe", "", true)
            ).ContinueWith(previous =>
            {
                if (!previous.Result)
                {
                    MessageBox.Show(Resources.Resources.FailedToOpen_LiveView, ValneMex.Properties.Resources.DisplayName_SureAccess,
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
        }


        public string AppPackSummary()
        {
            return mAppPackSummary;
        }

        private void UpdateLogging()
        {
            mLoggingStatus.Update();
        }

        /// <summary>
        /// Static so the module can call it without a service instance. It reads the summary afresh
        /// rather than using the cached field, and returns empty when the summary is null or empty.
        /// </summary>
        public static String AboutText()
        {
            String appPackSummary = Utils.GetAppPackSummary(Utils.AppPackSummaryType.ProtectedApp);

            if (String.IsNullOrEmpty(appPackSummary))
            {
                return "";
            }

            return "App packs: " + appPackSummary;
        }
    }
}
