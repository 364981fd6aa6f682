// Stand-in for the device service: the product's per-user COM service (ManageabilityLib.BrDeviceServicePerUser)
// that the native BrDeviceServiceComm.dll hands out. Only the members 009 and 011 call do work; the rest throw
// NotImplementedException. It keeps its properties in a store file, one "name=value" line each (string lists
// separated by ';', lines starting with '#' ignored, rewritten without comments on every change). The file is
// named by the environment variable DEVICE_SERVICE_STORE (default LocalApplicationData/BrDeviceService/store.txt)
// and is read again on every call, so a seeded file and the changes of other processes are seen at once.
// Keys of its own besides the product properties (vSentry.Enabled, LogLevel, CloudUploadEnabled, ...):
// Isolation.Passive, State.Since (FILETIME of the last state change), Machine.ReinitReason (a pending restart),
// Edition.BaseFallback (a fallback to the base edition was asked for), Policy.Properties (names configured by
// policy), User.Sid, User.LocalAppData, ThreatName.<sha256>, uVM.Extensions, the product flags (IsProProduct,
// IsProDaasProduct, ...; default 0) and the first-use dialogs due (ShouldShowWelcomeDialog, ShouldShowUserOptIn,
// ShouldShowSecureDocumentsIntro).
// Licences stay in force: the product is never activated, there is no licence, AddLicenseKey and Activate are
// refused, and so the user's state is never Running (BlockedTransient/Unlicensed while enabled and awake).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using ManageabilityLib;

namespace DeviceServiceStandIn
{
    public class DeviceServicePerUser : BrDeviceServicePerUser
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490), E_ACCESSDENIED = unchecked((int)0x80070005), E_INVALIDARG = unchecked((int)0x80070057);
        private static readonly object StoreLock = new object();
        public event IBrDevicePerUserNotificationEvents_StateChangedEventHandler StateChanged;
        public event IBrDevicePerUserNotificationEvents_DoActionsEventHandler DoActions;
        public event IBrDevicePerUserNotificationEvents_ReconnectedEventHandler Reconnected;
        public event IBrDevicePerUserNotificationEvents_DisconnectedEventHandler Disconnected;

        public static string StorePath => Environment.GetEnvironmentVariable("DEVICE_SERVICE_STORE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrDeviceService", "store.txt");

        private static Dictionary<string, string> Load()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(StorePath))
                foreach (string line in File.ReadAllLines(StorePath))
                {
                    int i = line.IndexOf('=');
                    if (i > 0 && !line.StartsWith("#")) d[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            return d;
        }

        private static string Get(string name, string dflt = null)
        {
            string v;
            lock (StoreLock)
            {
                if (Load().TryGetValue(name, out v)) return v;
            }
            if (dflt == null) throw new DeviceServiceException("Property not found: " + name, E_NOTFOUND);
            return dflt;
        }

        private static void Set(string name, string value)
        {
            lock (StoreLock)
            {
                var d = Load();
                d[name] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StorePath)));
                File.WriteAllLines(StorePath, d.Select(kv => kv.Key + "=" + kv.Value));
            }
        }

        private static int Bool(string v) => v.Equals("true", StringComparison.OrdinalIgnoreCase) || (int.TryParse(v, out int n) && n != 0) ? 1 : 0;
        private static int Flag(string name) => Bool(Get(name, "0"));
        private static string[] List(string name) => Get(name, "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        private static IntPtr Alloc<T>(T value)
        {
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));  // freed by the caller through Comm.Free
            Marshal.StructureToPtr(value, p, false);
            return p;
        }

        private UserStateType CurrentState()
        {
            if (Flag("vSentry.Enabled") == 0) return UserStateType.UserStateDisabled;
            if (Flag("Isolation.Passive") != 0) return UserStateType.UserStateStopped;
            return UserStateType.UserStateBlockedTransient;  // never activated: unlicensed
        }

        private void ChangeState(string name, string value)
        {
            Set(name, value);
            Set("State.Since", DateTime.UtcNow.ToFileTimeUtc().ToString());
            StateChanged?.Invoke(CurrentState());
        }

        public void GetStatus(out UserState UserState)
        {
            UserStateType type = CurrentState();
            long since = long.Parse(Get("State.Since", "0"));
            bool enabled = type != UserStateType.UserStateDisabled;
            UserState = new UserState { state = type };
            UserState.ProtectedState = new ProtectedState
            {
                vSentryEnabled = enabled ? 1 : 0,
                ieBrowsing = enabled ? ProtectionMode.BlockedMode : ProtectionMode.UnProtectedModeDisabled,
                documents = enabled ? ProtectionMode.BlockedMode : ProtectionMode.UnProtectedModeDisabled,
            };
            if (type == UserStateType.UserStateDisabled)
                UserState.qualifier.disabled = Alloc(new UserStateDisabledQualifier { startDateTime = since });
            else if (type == UserStateType.UserStateStopped)
                UserState.qualifier.stopped = Alloc(new UserStateStoppedQualifier { startDateTime = since });
            else
                UserState.qualifier.blockedTransient = Alloc(new UserStateBlockedTransientQualifier
                {
                    startDateTime = since,
                    reason = BlockedTransientFlags.Unlicensed | (Get("Machine.ReinitReason", "") != "" ? BlockedTransientFlags.vSentryRebootPending : 0),
                });
        }

        public void GetCurrentActions(out ManagementAgentActionsList actionsLength)
        {
            actionsLength = new ManagementAgentActionsList();
            if (Get("Machine.ReinitReason", "") == "") return;
            actionsLength.length = 1;
            actionsLength.actions = Alloc(new ManagementAgentAction { action = ManagementAgentActionType.RequestRestart });
        }

        public void RequestReinitMachine(int force, string reason, uint categories) => Set("Machine.ReinitReason", reason);
        public void GetUserSid(out string userSid) => userSid = Get("User.Sid", Environment.UserName);  // Mono has no SIDs
        public void IsvSentryRunning(out int isRunning) => isRunning = CurrentState() == UserStateType.UserStateRunning ? 1 : 0;
        public void IsUserProtected(out int isProtected) => isProtected = CurrentState() == UserStateType.UserStateRunning ? 1 : 0;
        public void GetApplicationStats(ApplicationStatsOptions options, out ApplicationStats stats) => stats = new ApplicationStats();
        public void GetActiveVMStats(out ActiveVMStats stats) => stats = new ActiveVMStats();
        public void GetCumulativeVMStats(out CumulativeVMStats stats) => stats = new CumulativeVMStats();
        public void GetOverallUserTemplateCreateState(string userSid, out OverallTemplateCreateData templateCreateData) => templateCreateData = new OverallTemplateCreateData();
        public void IsUsableTemplateAvailable(out int usableTemplateAvailable) => usableTemplateAvailable = 0;
        public void CancelAllTemplateRequests(string reason) { }  // there are no template requests to cancel
        public void FindDeviceCapabilities(KryptonDeviceCapabilitiesType type, out KryptonDeviceCapabilities device_capabilities) => device_capabilities = new KryptonDeviceCapabilities { caps = new object[0] };
        public void CreateLavaTrace(int vmId) => throw new DeviceServiceException("No micro-VM " + vmId, E_NOTFOUND);
        public void OpenSureSenseQuarantineFileInUCVM(string Hash, string OriginalFilePath) => throw new DeviceServiceException("Micro-VMs are not running", E_ACCESSDENIED);
        public void CanExtensionBeOpenedInuVM(string file_ext, out int can_open_in_ucvm) => can_open_in_ucvm = List("uVM.Extensions").Contains(file_ext, StringComparer.OrdinalIgnoreCase) ? 1 : 0;
        public void GetThreatName(string hash_sha256, int reason, out string name) => name = Get("ThreatName." + hash_sha256);

        // Licence and activation: never licensed, never activated.
        public void GetLicenseInformation(out LicenseInformation result) => result = new LicenseInformation { mainLicenseKey = "" };
        public void AddLicenseKey(string key) => throw new DeviceServiceException("Licence key refused", E_ACCESSDENIED);
        public void HasBrLicensePresent(out int has_br_license_present) => has_br_license_present = 0;
        public void GetIsProductActivated(out int value) => value = 0;
        public void GetIsProductActivatedAndFirstInitDone(out int value) => value = 0;
        public void Activate(ActivationRequestType requestType) => throw new DeviceServiceException("Activation refused: no licence", E_ACCESSDENIED);
        public void GetLicenseFingerprint(out string fingerprint)
        {
            using (var sha = SHA256.Create())
                fingerprint = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").Substring(0, 32);
        }

        // Commands that change the stored state.
        public void Enable() => ChangeState("vSentry.Enabled", "1");
        public void Disable(string reason) { Set("vSentry.DisableReason", reason); ChangeState("vSentry.Enabled", "0"); }
        public void WakeFromPassiveState() => ChangeState("Isolation.Passive", "0");
        public void SetLogLevelConfig(int level) => Set("LogLevel", level.ToString());
        public void Restart() => ChangeState("vSentry.Enabled", Flag("vSentry.Enabled").ToString());  // re-applies the current state
        public void BaseEditionFallback() => Set("Edition.BaseFallback", "1");  // recorded only: no licence changes

        // The property store.
        public void GetPropertyString(string name, out string value) => value = Get(name);
        public void GetPropertyBoolean(string name, out int value) => value = Bool(Get(name));
        public void GetPropertyInteger(string name, out int value) => value = int.TryParse(Get(name), out int n) ? n : throw new DeviceServiceException("Not an integer: " + name, E_INVALIDARG);
        public void GetPropertyStringList(string name, out string[] value) { Get(name); value = List(name); }
        public void SetPropertyString(string name, string value, int is_administrator_only) => Set(name, value);
        public void SetPropertyBoolean(string name, int value, int is_administrator_only) => Set(name, value != 0 ? "1" : "0");
        public void SetPropertyInteger(string name, int value, int is_administrator_only) => Set(name, value.ToString());
        public void SetPropertyStringList(string name, string[] value, int is_administrator_only) => Set(name, string.Join(";", value));
        public void PropertyIsConfiguredByPolicy(string name, out int is_policy) => is_policy = List("Policy.Properties").Contains(name, StringComparer.OrdinalIgnoreCase) ? 1 : 0;
        public void HasRetrievedPolicy(out int has_retrieved_policy) => has_retrieved_policy = List("Policy.Properties").Length > 0 ? 1 : 0;
        public void GetIsvSentryEnabledByPolicy(out int value) { PropertyIsConfiguredByPolicy("vSentry.Enabled", out value); value &= Flag("vSentry.Enabled"); }
        public void GetBRMProperty(string name, out string value) => value = Get("BRM." + name);
        public void GetSecureBrowserVersion(out string version) => version = Get("SecureBrowser.Version");
        public void GetServerUrlValidity(string url, out int value) => value = Uri.TryCreate(url, UriKind.Absolute, out Uri u) && u.Scheme == Uri.UriSchemeHttps ? 1 : 0;
        public void GetIsIsolationPassive(out int value) => value = Flag("Isolation.Passive");
        public void GetIsIsolationWakingFromPassive(out int value) => value = 0;  // waking is done at once
        public void GetAllowWakeIsolationFromPassive(out int value) => value = Flag("AllowWakeIsolationFromPassive");
        public void GetCurrentUserDirectory(out UserDirectoryRecordCOM user_dir)
        {
            string local = Get("User.LocalAppData", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            user_dir = new UserDirectoryRecordCOM
            {
                user_name = Environment.UserName, domain_name = Environment.UserDomainName,
                local_appdata = local, locallow_appdata = local + "Low",
                local_br_appdata = Path.Combine(local, "Bralara"), locallow_br_appdata = Path.Combine(local + "Low", "Bralara"),
            };
        }
        public void ReadScrambledFile(string filename, out byte[] contents) => contents = File.ReadAllBytes(filename);  // the stand-in's files are plain

        // The product flags: plain answers from the store, 0 unless seeded.
        public void GetIsEnterpriseProduct(out int value) => value = Flag("IsEnterpriseProduct");
        public void GetIsProProduct(out int value) => value = Flag("IsProProduct");
        public void GetIsProTrialProduct(out int value) => value = Flag("IsProTrialProduct");
        public void GetIsProKodiakProduct(out int value) => value = Flag("IsProKodiakProduct");
        public void GetIsProDaasProduct(out int value) => value = Flag("IsProDaasProduct");
        public void GetIsManagedUser(out int value) => value = Flag("IsManagedUser");
        public void GetIsCommonController(out int value) => value = Flag("IsCommonController");
        public void GetIsHPTestMachine(out int value) => value = Flag("IsHPTestMachine");
        public void GetIsHPConsumerMachine(out int value) => value = Flag("IsHPConsumerMachine");
        public void GetIsSecureViewButtonAllowed(out int value) => value = Flag("IsSecureViewButtonAllowed");
        public void GetIsSecureViewButtonEnabled(out int value) => value = Flag("IsSecureViewButtonEnabled");
        // A first-use dialog is due while seeded and until 012's dialog records that it was shown.
        public void GetShouldShowWelcomeDialog(out int value) => value = Flag("ShouldShowWelcomeDialog") & (1 - Flag("UserInteraction.EulaWelcomeMessageShown"));
        public void GetShouldShowUserOptIn(out int value) => value = Flag("ShouldShowUserOptIn") & (1 - Flag("UserOptInShown"));
        public void GetShouldShowSecureDocumentsIntro(out int value) => value = Flag("ShouldShowSecureDocumentsIntro") & (1 - Flag("Untrusted.SecureDocumentsIntroDialogCheckboxState"));
        public void ShouldDisableIsolationForIncompatibleProducts(out int Disable) => Disable = Flag("ShouldDisableIsolationForIncompatibleProducts");
        public void GetIsAXSecureBootRequired(out int value) => value = Flag("IsAXSecureBootRequired");
        public void GetIsAXBIncompatible(out int value) => value = Flag("IsAXBIncompatible");
        public void GetIsAXEspWriteFailed(out int value) => value = Flag("IsAXEspWriteFailed");
        public void HasRequiredWebView2Runtime(out int value) => value = Flag("HasRequiredWebView2Runtime");
        public void GetIsRetailDemoMode(out int value) => value = Flag("IsRetailDemoMode");
        public void GetIsToastNotificationAllowed(out int value) => value = Flag("IsToastNotificationAllowed");
        public void IsOutlookUnsupported(out int unsupported) => unsupported = Flag("IsOutlookUnsupported");
        public void IsOfficeRetired(out int retired) => retired = Flag("IsOfficeRetired");
        public void IsAdobeRetired(out int retired) => retired = Flag("IsAdobeRetired");

        // Members nothing calls.
        public void SetActionResult(ManagementAgentActionResult result) => throw new NotImplementedException();
        public void Stop() => throw new NotImplementedException();
        public void Start() => throw new NotImplementedException();
        public void RequestReinitUser(string reason, uint categories) => throw new NotImplementedException();
        public void GetOverallTemplateCreateState(out OverallTemplateCreateData templateCreateData) => throw new NotImplementedException();
        public void GetOverallAndUserTemplateCreateState(out OverallTemplateCreateData templateCreateData, out TemplateDataForUsers usersData) => throw new NotImplementedException();
        public void GiveOverallTemplateProgress(out TemplateCreateStateList templateRequests) => throw new NotImplementedException();
        public void EnableAndStart() => throw new NotImplementedException();
        public void DisableWithoutEvent() => throw new NotImplementedException();
        public void IsvSentryEnabled(out int enabled) => throw new NotImplementedException();
        public void LaunchSecureBrowser(string url) => throw new NotImplementedException();
        public void BrowserDownloadCreated(string url, string file) => throw new NotImplementedException();
        public void BrowserDownloadComplete(string url, string file) => throw new NotImplementedException();
        public void FindMultipleDeviceCapabilities(int types, out KryptonDeviceCapabilities device_capabilities) => throw new NotImplementedException();
        public void ExecCommandInUCVM(string vm_name, string executable, bool hidden_process, bool asSystemUser) => throw new NotImplementedException();
        public void GetReadDeniedRecordList(ACCESS_DENIED_LIST_FILTER filterType, string filter, int num_records, out FileAccessDeniedRecordList record_list) => throw new NotImplementedException();
        public void SetVMPoolState(VMPOOL_STATE state) => throw new NotImplementedException();
        public void RequestDeveloperTool(int vmId, int requestid) => throw new NotImplementedException();
        public void HardEnable() => throw new NotImplementedException();
        public void HardDisable() => throw new NotImplementedException();
        public void EnableHostComponents() => throw new NotImplementedException();
        public void DisableHostComponents() => throw new NotImplementedException();
        public void AddOverridePausedTemplateRequestCategories(uint categories) => throw new NotImplementedException();
        public void RemoveOverridePausedTemplateRequestCategories(uint categories) => throw new NotImplementedException();
        public void ResumePausedTemplateCreateRequests() => throw new NotImplementedException();
        public void ReopenVMLogForAll() => throw new NotImplementedException();
        public void RescanMachineSpec() => throw new NotImplementedException();
        public void UninstallOldVersionsNow() => throw new NotImplementedException();
        public void GetAppInstallPath(string app, string guest_app, out string app_install_path) => throw new NotImplementedException();
        public void GetAppPackPath(string app, string guest_app, out string app_pack_path) => throw new NotImplementedException();
        public void AddToPropertyStringList(string name, string value, int ignore_duplicates) => throw new NotImplementedException();
        public void RemoveFromPropertyStringList(string name, string value) => throw new NotImplementedException();
        public void ReportThreatFromFiles(string xevts_path, int opted_only) => throw new NotImplementedException();
        public void PruneRetainedThreats(string dir_path) => throw new NotImplementedException();
        public void IsFileURLTrusted(string file_url_spec, out int is_trusted) => throw new NotImplementedException();
        public void GetUsableGpuLuids(out long[] luids) => throw new NotImplementedException();
        public void GetCurrentGpuLuid(out long luid) => throw new NotImplementedException();
    }

    // An error of the service as COM hands it over: the HRESULT and its text. (Its text has no managed stack trace:
    // Mono cannot write one through the 011 provider classes, whose WMI attributes its System.Core lacks.)
    public class DeviceServiceException : COMException
    {
        public DeviceServiceException(string message, int hresult) : base(message, hresult) { }
        public override string ToString() => GetType().FullName + " (0x" + HResult.ToString("X8") + "): " + Message;
    }

    // Stand-in for the two entry points of BrDeviceServiceComm.dll: the caller passes its own DllImport; where the
    // DLL (or the entry point) cannot be loaded, the answer is a DeviceServicePerUser and a line goes to the log.
    // Free stands in for the DLL's Free* entry points: it frees what the stand-in allocated (the blocks named) and
    // calls the caller's own Free* DllImport for what the real service handed out.
    public static class Comm
    {
        public static void Free(object service, Action native, params IntPtr[] blocks)
        {
            if (!(service is DeviceServicePerUser))
            {
                native();
                return;
            }
            foreach (IntPtr block in blocks)
                Marshal.FreeHGlobal(block);
        }

        public delegate int CurrentUserService(out IBrDeviceServicePerUser s);
        public delegate int UserServiceForSession(int sessionId, out IBrDeviceServicePerUser s);

        public static int GetCurrentUserService(CurrentUserService native, out IBrDeviceServicePerUser s, Action<string> log)
        {
            try { return native(out s); }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                log("BrDeviceServiceComm.dll cannot be loaded (" + e.GetType().Name + "): using the device-service stand-in, store " + DeviceServicePerUser.StorePath);
                s = new DeviceServicePerUser();
                return 0;
            }
        }

        public static int GetUserServiceForSession(UserServiceForSession native, int sessionId, out IBrDeviceServicePerUser s, Action<string> log)
        {
            try { return native(sessionId, out s); }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                log("BrDeviceServiceComm.dll cannot be loaded (" + e.GetType().Name + "): using the device-service stand-in for session " + sessionId + ", store " + DeviceServicePerUser.StorePath);
                s = new DeviceServicePerUser();  // one user here: every session is served by the same store
                return 0;
            }
        }
    }
}
