using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ManageabilityLib;
using Microsoft.Win32;
using ValneMex;
using Xunit;
using Resources = ValneMex.Properties.Resources;

namespace Program.Tests.P009_ValneMex
{
    using Utils = ValneMex.Utils; // the test project also references 006's namespace Utils

    public class P009JsonAndFlagsTests
    {
        [Fact]
        public void JsonParserGivesPlainValues()
        {
            var dict = (Dictionary<string, object>)new JsonParser(
                "{\"n\": 7, \"f\": 2.5, \"t\": \"2022-12-12T18:26:07-08:00\", \"a\": [1, \"x\", true, null], \"o\": {\"k\": -3}}").Parse();
            Assert.Equal(7L, dict["n"]);
            Assert.Equal(2.5, dict["f"]);
            Assert.Equal("2022-12-12T18:26:07-08:00", dict["t"]);
            Assert.Equal(new List<object> { 1L, "x", true, null }, dict["a"]);
            Assert.Equal(-3, Value.AsInt(Value.Get((Dictionary<string, object>)dict["o"], "k")));
            Assert.Equal("", Value.AsString(Value.Get(dict, "missing")));
            Assert.Equal(dict["a"], ((Dictionary<string, object>)new JsonParser(JsonSerialiser.Serialise(dict)).Parse())["a"]);
        }

        [Theory]
        [InlineData("")]
        [InlineData("{")]
        [InlineData("{} x")]
        [InlineData("nope")]
        [InlineData("123456789012345678901")]
        public void JsonParserThrowsFormatExceptionOnBadInput(string text)
        {
            Assert.Throws<FormatException>(() => new JsonParser(text).Parse());
        }

        [Theory]
        [InlineData("[30, 7, 400, -1, 7, \"x\", 1, 365]", new[] { 365, 30, 7, 1 })]
        [InlineData("{\"a\": 1}", new int[0])]
        [InlineData("not json", new int[0])]
        public void LicenceReminderThresholdsAreParsedFromJson(string text, int[] expected)
        {
            Assert.Equal(expected, Utils.GetLicenseThresholdDays(text));
        }

        [Fact]
        public void BlockedReasonsComeInDisplayOrder()
        {
            int transient = (int)(BlockedTransientFlags.FirewallOff | BlockedTransientFlags.Unlicensed | BlockedTransientFlags.vSentryRebootPending) | 0x40000000;
            Assert.Equal(new List<BlockedTransientFlags> { BlockedTransientFlags.vSentryRebootPending, BlockedTransientFlags.Unlicensed, BlockedTransientFlags.FirewallOff, (BlockedTransientFlags)0x40000000 },
                BlockedFlags.GetOrderedBlockedTransientReasons(transient));
            Assert.Equal(new List<BlockedPermanentFlags> { BlockedPermanentFlags.CorruptInstallation, BlockedPermanentFlags.VTxDisabled },
                BlockedFlags.GetOrderedBlockedPermanentReasons((int)(BlockedPermanentFlags.VTxDisabled | BlockedPermanentFlags.CorruptInstallation)));
            Assert.Empty(BlockedFlags.GetOrderedBlockedTransientReasons(0));
            Assert.Equal(Resources.SureClickStatus_BlockedGeneric_Help, BlockedFlags.GetBlockedTransientHelpString((BlockedTransientFlags)0x40000000));
        }

        [Theory]
        [InlineData(0, 0, false)]
        [InlineData(0, (int)BlockedTransientFlags.vSentryRebootPending, true)]
        [InlineData(0, (int)(BlockedTransientFlags.NotEnoughDisk | BlockedTransientFlags.AXBcdBootFail), true)]
        [InlineData((int)BlockedPermanentFlags.VTxDisabled, 0, true)]
        [InlineData((int)BlockedPermanentFlags.NotEnoughMemory, (int)BlockedTransientFlags.Unlicensed, false)]
        public void BlockedReasonsThatNeedARestart(int permanent, int transient, bool needsReboot)
        {
            Assert.Equal(needsReboot, BlockedFlags.NeedsRebootFor(permanent, transient));
        }
    }

    // Shares the device service (per thread), its stand-in's store (DEVICE_SERVICE_STORE) and the file-backed machine
    // registry of Mono.
    [Collection("P009 device service and registry")]
    public class P009StateAndLicenceTests
    {
        private const string kAgentKey = @"SOFTWARE\IXVEVO\Security Update Service\";

        static P009StateAndLicenceTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "P009-registry-" + Guid.NewGuid()));
        }

        private static void SetAgentValue(string subkey, string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(kAgentKey + subkey))
            {
                if (value == null)
                    key.DeleteValue(name, false);
                else
                    key.SetValue(name, value);
            }
        }

        // BrDeviceServiceComm.dll is missing here: CppLibs and DeviceServiceSM fall back to the device-service stand-in,
        // over a store file with these lines.
        private static string UseDeviceServiceStandIn(params string[] lines)
        {
            string store = Path.Combine(Path.GetTempPath(), "P009-store-" + Guid.NewGuid() + ".txt");
            File.WriteAllLines(store, lines);
            Environment.SetEnvironmentVariable("DEVICE_SERVICE_STORE", store);
            typeof(CppLibs).GetField("mLocalDS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            return store;
        }

        [Fact]
        public void DeviceServiceSMReadsTheStateAndRunsRestartAndDowngradeOnTheStandIn()
        {
            string store = UseDeviceServiceStandIn("vSentry.Enabled=1", "vSentry.QuarantineOnly=0");
            using (var sm = new DeviceServiceSM(DeviceServiceSM.PollThread.InProcess))
            {
                var seen = new List<BrUserState>();
                sm.OnStateChanged += (s, e) => seen.Add(e.State);
                Assert.True(sm.Fetch());
                // One step of the poll thread (which needs a window for user presence).
                typeof(DeviceServiceSM).GetMethod("UpdateActionsAndState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(sm, null);
                Assert.IsType<BrUserStateBlockedTransient>(Assert.Single(seen));
                Assert.True(sm.BrRestart());
                Assert.True(sm.BrBaseEditionFallback());
            }
            Assert.Contains("Edition.BaseFallback=1", File.ReadAllLines(store));
        }

        private static UserState State(UserStateType type)
        {
            return new UserState
            {
                state = type,
                ProtectedState = new ProtectedState { ieBrowsing = ProtectionMode.Protected, documents = ProtectionMode.Unsafe, vSentryEnabled = 1 }
            };
        }

        private static IntPtr Native<T>(T value)
        {
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(value, ptr, false);
            return ptr;
        }

        // (Mono cannot marshal the BSTRs of the running qualifier: the state is built without it.)
        [Fact]
        public void RunningStateTakesItsProtectionFromTheNativeState()
        {
            var state = (BrUserStateRunning)BrUserState.MarshalState(State(UserStateType.Running));
            Assert.Null(state.CurrentlyRunningSysImg);
            Assert.Equal(TrayStateType.Running, state.TrayUIState);
            Assert.True(state.AllSafe);
            Assert.False(state.AllProtected);
            Assert.Equal(ProtectionMode.Unsafe, state.ProtectionModeCombined);
            Assert.Null(BrUserState.MarshalState(State((UserStateType)99)));
        }

        [Theory]
        [InlineData(0, BlockedTransientFlags.Unlicensed | BlockedTransientFlags.vSentryRebootPending, true, false, false)]
        [InlineData(0, BlockedTransientFlags.FirewallOff, false, true, false)]
        [InlineData(1, BlockedTransientFlags.FirewallOff, false, true, true)]
        public void BlockedTransientStateTakesItsReasonsFromTheQualifier(int quarantineOnly, BlockedTransientFlags reason, bool needsReboot, bool expected, bool irrelevant)
        {
            FakeDeviceService.Install(new Dictionary<string, object> { { "vSentry.QuarantineOnly", quarantineOnly } });
            UserState native = State(UserStateType.BlockedTransient);
            native.qualifier.blockedTransient = Native(new UserStateBlockedTransientQualifier { reason = reason });
            var state = (BrUserStateBlockedTransient)BrUserState.MarshalState(native);
            Assert.Equal(needsReboot, state.NeedsReboot);
            Assert.Equal(expected, state.IsExpected);
            Assert.Equal(irrelevant, state.IsIrrelevant);
            Assert.Equal(irrelevant ? Resources.SureClickStatus_BlockedGeneric_Text : BlockedFlags.GetBlockedTransientString(state.Reasons[0]), state.StatusString);
            Assert.Equal(!needsReboot, state.AllowInitialization());
        }

        // The state poll logs every new state: one whose qualifier cannot be read has no reasons to list.
        [Theory]
        [InlineData(UserStateType.BlockedPermanent)]
        [InlineData(UserStateType.BlockedTransient)]
        public void BlockedStateWithoutQualifierDescribesItself(UserStateType type) =>
            Assert.EndsWith("[Reasons: ]", BrUserState.MarshalState(State(type)).ToString());

        [Fact]
        public void NoTemplateStateKeepsTheLastFailure()
        {
            UserState native = State(UserStateType.NoTemplate);
            native.qualifier.noTemplate = Native(new UserStateNoTemplateQualifier
            {
                lastTemplateCreateState = new OverallTemplateCreateData
                {
                    state = OverallTemplateCreateStateFlags.OverallTemplateCreateStateErrored,
                    error = new TemplateCreationExtendedError { BlockedTransientFlags = (int)BlockedTransientFlags.AXInstallError }
                }
            });
            var state = (BrUserStateNoTemplate)BrUserState.MarshalState(native);
            Assert.True(state.Status.Failed);
            Assert.False(state.Status.Cancelled);
            Assert.True(state.NeedsReboot);
            Assert.Equal(TrayStateType.ActionRequired, state.TrayUIState);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void HealthStatusComparesAndDescribesItsReason(int enterprise, bool withSuffix)
        {
            FakeDeviceService.Install(new Dictionary<string, object> { { "GetIsEnterpriseProduct", enterprise } });
            var failed = new BrHealthStatus(BrHealthWarningReason.InitFailed);
            Assert.True(failed.Matches(new BrHealthStatus(BrHealthWarningReason.InitFailed)));
            Assert.False(failed.Matches(new BrHealthStatus(BrHealthWarningReason.ReinitFailed)));
            Assert.True(failed.HasReason);
            Assert.False(new BrHealthStatus(BrHealth.Functional).HasReason);
            Assert.True(new BrHealthStatus(Utils.DisabledReason.UserDisabled).CanUserEnable);
            Assert.False(new BrHealthStatus(Utils.DisabledReason.InvalidIdmLicense).CanUserEnable);

            string text = null, help = null;
            new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUseRequireReboot).OverrideDisplayString(true, ref text, ref help);
            Assert.Equal(Resources.SureClickStatus_RebootPending_Text, text);

            var office = new BrHealthStatus(new HashSet<UnsupportedAppType>(), new HashSet<RetiredAppType> { RetiredAppType.Office });
            Assert.False(office.Matches(new BrHealthStatus(new HashSet<UnsupportedAppType>(), new HashSet<RetiredAppType> { RetiredAppType.Adobe })));
            office.OverrideDisplayString(true, ref text, ref help);
            Assert.Equal(string.Format(Resources.SureClickStatus_RetiredApp_TextPlural, Resources.RetiredAppVersions_Office), text);
            Assert.StartsWith(string.Format(Resources.SureClickStatus_RetiredApp_Help, Resources.RetiredAppName_Office), help);
            Assert.Equal(withSuffix, help.EndsWith(string.Format(Resources.SureClickStatus_RetiredApp_HelpNonEnterpriseSuffix, Resources.RetiredAppName_Office)));
        }

        // Columns: default WPSE tenant, activation status, nag, pre-expiry nag (registry); pre-expiry UI, renew button,
        // retail demo (device service) -> expired reminders, expiring reminders, can renew, no tenant.
        [Theory]
        [InlineData("1", "2", "1", "0", false, false, 0, true, true, true, false)]
        [InlineData("0", "24", "1", "1", true, false, 0, true, true, true, true)]
        [InlineData("0", "2", "1", "1", false, true, 0, true, false, true, false)]
        [InlineData("0", "2", "1", "0", true, false, 0, true, false, false, false)]
        [InlineData("1", "2", "0", "1", true, false, 0, false, false, true, false)]
        [InlineData("1", "2", "1", "1", true, false, 1, false, false, true, false)]
        public void LicenceUIStateFollowsTheAgentsRegistryValues(string defaultWpse, string activation, string nag, string preExpiryNag,
            bool preExpiryUI, bool renewButton, int retailDemo, bool expired, bool expiring, bool canRenew, bool noTenant)
        {
            SetAgentValue("State", "IdM.IsDefaultWPSETenant", defaultWpse);
            SetAgentValue("State", "IdM.ActivationStatus", activation);
            SetAgentValue("State", "IdM.LicenseNag", nag);
            SetAgentValue("State", "IdM.LicensePreExpiryNag", preExpiryNag);
            // The licence as the program reads it, from the stand-in, which is never licensed.
            UseDeviceServiceStandIn("UserInteraction.ShowPreExpiryLicenseUI=" + (preExpiryUI ? 1 : 0),
                "UserInteraction.ShowLicenseRenewButton=" + (renewButton ? 1 : 0), "IsRetailDemoMode=" + retailDemo);
            Utils.LicenseUIState state = Utils.GetLicenseUIState();
            Assert.False(state.LicenseValid);
            Assert.Equal(-1, state.DaysUntilExpiry);
            Assert.Equal(expired, state.ShowLicenseExpiredReminders);
            Assert.Equal(expiring, state.ShowLicenseExpiringReminders);
            Assert.Equal(canRenew, state.CanShowRenew);
            Assert.Equal(noTenant, state.NoTenant);
        }

        // Columns: the agent's policy status JSON (null: none), connection status, activation status -> policy failed to pull.
        [Theory]
        [InlineData("{\"status\": 1, \"changed_at\": 1600000000000}", "0", "0", false)]
        [InlineData("{\"status\": 2, \"changed_at\": 1.6e12}", "1", "0", true)]
        [InlineData(null, "1", "0", false)]
        [InlineData("{\"status\": ", "4", "0", true)]
        [InlineData(null, "0", "12", true)]
        [InlineData(null, "0", "2", false)]
        public void PolicyStatusIsReadFromTheAgentsRegistryJson(string status, string connection, string activation, bool failedToPull)
        {
            SetAgentValue(@"Components\Agent\FeatureStatus", "Policy", status);
            SetAgentValue("State", "BMS.ConnectionStatus", connection);
            SetAgentValue("State", "IdM.ActivationStatus", activation);
            Assert.Equal(failedToPull, Utils.FailedToPullPolicy());
            bool changed = status != null && status.Contains("changed_at");
            Assert.Equal(changed, Utils.HasRetrievedPolicy());
            if (changed)
                Assert.Equal(new DateTime(2020, 9, 13, 12, 26, 40, DateTimeKind.Utc), ComponentApi.PolicyStatus.ChangedAt);
        }
    }
}
