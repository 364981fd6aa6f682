using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.License;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement
{
    /// <summary>
    /// Security management: the agent's connection to its management server (ComponentApi's agent state),
    /// its policy (ComponentApi's policy status, updated by the agent's forced-policy status job) and the licence
    /// (Utils.GetLicenseUIState).
    /// </summary>
    public sealed class SecurityManagementService : ISecurityManagementService, IStartWhenHostReady
    {
        private const string kUpdatePolicyMenuItemId = "security-management-update-policy";
        private const int kPolicyJobTimeoutMs = 60 * 1000;

        private readonly IModuleUpdateState mModuleUpdateState;
        private readonly IModuleUpdateHealth mModuleUpdateHealth;
        private readonly IModuleContextMenu mModuleContextMenu;
        private readonly ITimerService mTimerService;
        private readonly ILicenseService mLicenseService;
        private readonly object mLock = new object();

        private ModuleState? mPrevModuleState;
        private string mPrevStatistic;
        private string mPrevController;
        private string mPrevLicense;
        private bool? mPrevMenuItemShown;

        public event EventHandler OnControllerChanged;
        public event EventHandler OnPolicyUpdateProgress;
        public event EventHandler OnLicenseChanged;

        public SecurityManagementService(
            IModuleUpdateState moduleUpdateState,
            IModuleUpdateHealth moduleUpdateHealth,
            IModuleContextMenu moduleContextMenu,
            ITimerService timerService,
            ILicenseService licenseService)
        {
            mModuleUpdateState = moduleUpdateState;
            mModuleUpdateHealth = moduleUpdateHealth;
            mModuleContextMenu = moduleContextMenu;
            mTimerService = timerService;
            mLicenseService = licenseService;
        }

        public string Status { get; private set; } = "";
        public string StatusDetail { get; private set; } = "";
        public string ServerURL { get; private set; } = "";
        public bool ConnectionSecure { get; private set; }
        public string GroupName { get; private set; } = "";
        public string RegistrationCode { get; private set; } = "";
        public string TenantName { get; private set; } = "";
        public string TenantId { get; private set; } = "";

        public string PolicyName { get; private set; } = "";
        public string PolicyLastUpdate { get; private set; } = "";
        public string PolicyLastCheck { get; private set; } = "";
        public string PolicyNextCheck { get; private set; } = "";
        public bool PolicyVisible { get; private set; }
        public bool PolicyCanUpdate { get; private set; }
        public ProcessState PolicyUpdateState { get; private set; } = ProcessState.None;
        public string PolicyUpdateMsg { get; private set; } = "";

        public string LicenseStatus { get; private set; } = "";
        public string LicenseType { get; private set; } = "";
        public string LicenseRemaining { get; private set; } = "";
        public bool LicenseVisible { get; private set; }
        public bool LicenseShowRenewButton { get; private set; }

        public void Start()
        {
            if (!KryptonUtils.AllowModuleToRun())
            {
                return;
            }

            Timer_OnTick(null, null);
            mTimerService.OnSlowTick += Timer_OnTick;
        }

        public static bool ShouldShowModule()
        {
            return KryptonUtils.AllowModuleToRun() && (CppLibs.IsEnterpriseProduct() || CppLibs.IsProProduct());
        }

        public static string AboutText()
        {
            var lines = new List<string>();
            string server = ComponentApi.AgentState.LastServerUrl;
            string policy = ComponentApi.PolicyStatus.Name;
            if (server != "")
            {
                lines.Add(Resources.Resources.Settings_SecurityManagement_ServerURL + ": " + server);
            }
            if (policy != "")
            {
                lines.Add(Resources.Resources.Settings_SecurityManagement_Policy + ": " + policy);
            }
            return string.Join(Environment.NewLine, lines);
        }

        private void Timer_OnTick(object sender, EventArgs e)
        {
            try
            {
                bool show = ShouldShowModule();
                ModuleState state = show ? ModuleState.Active : ModuleState.Disabled;
                if (state != mPrevModuleState)
                {
                    mModuleUpdateState.UpdateState(SecurityManagementModuleInfo.Instance.SdkIdentifier, state);
                    mPrevModuleState = state;
                }

                if (show)
                {
                    UpdateController();
                    UpdateLicense();
                    UpdateMenuItem();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception updating Security Management state: " + ex.Message);
            }
        }

        private void UpdateController()
        {
            StateProperties agent = ComponentApi.AgentState;
            FeatureStatus policy = ComponentApi.PolicyStatus;
            BMSConnectivityStatus connection = agent.ConnectionStatus;
            bool connected = (connection & BMSConnectivityStatus.BMSConnectSuccess) != 0;

            Status = BrConfigNames.BMSStatusToSingleUserString(connection, false);
            StatusDetail = connected ? "" : BrConfigNames.BMSStatusToSingleUserString(connection, true);
            ServerURL = agent.LastServerUrl;
            ConnectionSecure = connected && ServerURL.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            GroupName = ComponentApi.GroupName;
            RegistrationCode = agent.RegistrationCode;
            TenantName = Utils.ReadAgentStateString("IdM.TenantName");
            TenantId = Utils.ReadAgentStateString("IdM.TenantId");

            PolicyName = policy.Name;
            PolicyLastUpdate = FormatTime(policy.ChangedAt);
            PolicyLastCheck = FormatTime(policy.CheckedAt);
            PolicyNextCheck = ServerURL != "" ? FormatTime(agent.ExpectNextStatusAt) : "";
            PolicyVisible = policy.Status != FeatureStatus.StatusType.Unknown;
            PolicyCanUpdate = ServerURL != "";

            // The tile's status text: connected, offline (never reached a server) or disconnected
            string statistic = connected ? Resources.Resources.Statistic_SecurityManagement_Connected
                : connection == BMSConnectivityStatus.BMSConnectUnknown ? Resources.Resources.Statistic_SecurityManagement_Offline
                : Resources.Resources.Statistic_SecurityManagement_Disconnected;
            if (statistic != mPrevStatistic)
            {
                mModuleUpdateHealth.UpdateHealth(SecurityManagementModuleInfo.Instance.SdkIdentifier,
                    connected || connection == BMSConnectivityStatus.BMSConnectUnknown ? ApplicationHealth.Running : ApplicationHealth.Warning);
                mModuleUpdateHealth.UpdateModuleStatusText(SecurityManagementModuleInfo.Instance.SdkIdentifier, statistic);
                mPrevStatistic = statistic;
            }

            string controller = string.Join("|", Status, StatusDetail, ServerURL, ConnectionSecure, GroupName, RegistrationCode, TenantName, TenantId,
                PolicyName, PolicyLastUpdate, PolicyLastCheck, PolicyNextCheck, PolicyVisible, PolicyCanUpdate);
            if (controller != mPrevController)
            {
                mPrevController = controller;
                OnControllerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateLicense()
        {
            Utils.LicenseUIState state = Utils.GetLicenseUIState();
            BrLicenseInfo info = CppLibs.GetLicenseInformation();

            LicenseStatus = state.LicenseValid ? Resources.Resources.LicenseStatus_Licensed : Resources.Resources.LicenseStatus_Unlicensed;
            LicenseType = info?.LicenseType ?? "";
            LicenseRemaining = state.Perpetual ? ""
                : state.DaysUntilExpiry < 0 ? Resources.Resources.LicenseRemaining_Expired_Text
                : state.DaysUntilExpiry == 0 ? Resources.Resources.LicenseRemaining_ExpiringToday
                : string.Format(Resources.Resources.LicenseRemaining_ExpiringDate_Fmt, DateTime.Today.AddDays(state.DaysUntilExpiry).ToString("d"));
            LicenseVisible = info != null && !info.Hidden;
            LicenseShowRenewButton = state.CanShowRenew && !state.Perpetual;

            string license = string.Join("|", LicenseStatus, LicenseType, LicenseRemaining, LicenseVisible, LicenseShowRenewButton);
            if (license != mPrevLicense)
            {
                mPrevLicense = license;
                OnLicenseChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void UpdateMenuItem()
        {
            bool show = PolicyCanUpdate && CppLibs.GetPropertyBoolean(BrConfigNames.UserInteraction_ShowUpdatePolicyMenuItem);
            if (show == mPrevMenuItemShown)
            {
                return;
            }

            var menuItem = ContextMenuItem.Create(kUpdatePolicyMenuItemId, SecurityManagementModuleInfo.Instance.SdkIdentifier);
            if (show)
            {
                mModuleContextMenu.UpdateModuleContextMenuItem(menuItem
                    .WithLabel(Resources.Resources.TrayMenu_SecurityManagement_UpdatePolicy)
                    .WithClickEvent(async (s, e) => { Log.Event("Update policy menu clicked"); await UpdatePolicy(); }));
            }
            else
            {
                mModuleContextMenu.RemoveModuleContextMenuItem(menuItem);
            }
            mPrevMenuItemShown = show;
        }

        private static string FormatTime(DateTime? utc)
        {
            return utc.HasValue ? utc.Value.ToLocalTime().ToString("g") : "";
        }

        private void SetPolicyUpdateState(ProcessState state, string message)
        {
            PolicyUpdateState = state;
            PolicyUpdateMsg = message;
            OnPolicyUpdateProgress?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Asks the agent for its status with a forced policy fetch, then reports whether the policy changed.
        /// </summary>
        public async Task UpdatePolicy()
        {
            lock (mLock)
            {
                if (PolicyUpdateState == ProcessState.InProgress)
                {
                    return;
                }
                SetPolicyUpdateState(ProcessState.InProgress, Resources.Resources.Settings_SecurityManagement_PolicyUpdateInProgress);
            }

            DateTime? changedBefore = ComponentApi.PolicyStatus.ChangedAt;
            Outcome outcome = await Task.Run(() => new Job { type = Job.Type.StatusWithForcedPolicy, message = "" }.Run(kPolicyJobTimeoutMs));
            FeatureStatus policy = ComponentApi.PolicyStatus;
            Log.Info($"Policy update job finished: error {outcome.error}, policy status {policy.Status}");

            if (outcome.error != 0 || policy.Status == FeatureStatus.StatusType.FetchFailed || policy.Status == FeatureStatus.StatusType.ApplyFailed)
            {
                SetPolicyUpdateState(ProcessState.Failed, Resources.Resources.Settings_SecurityManagement_PolicyUpdateFailed);
            }
            else if (policy.Name == "")
            {
                SetPolicyUpdateState(ProcessState.Succeeded, Resources.Resources.Settings_SecurityManagement_PolicyUpdateNoPolicy);
            }
            else
            {
                SetPolicyUpdateState(ProcessState.Succeeded, policy.ChangedAt != changedBefore
                    ? Resources.Resources.Settings_SecurityManagement_PolicyUpdateSuccess
                    : Resources.Resources.Settings_SecurityManagement_PolicyUpdateSamePolicy);
            }

            Timer_OnTick(null, null);
        }

        public async Task RenewLicense()
        {
            await mLicenseService.Renew();
        }
    }
}
