using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using IXVEVO.SecurityDashboard.KryptonModules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views;
using IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;
using IXVEVO.SecurityDashboard.KryptonModules.License;
using IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi;
using Program.Tests.P009_ValneMex;
using Xunit;
using ViewsGuardableBool = IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views.GuardableBool;

namespace Program.Tests.P010_KryptonModules
{
    public class P010ValueTests
    {
        [Fact]
        public void GuardsHoldAValueAndGiveTheOldOneBack()
        {
            var guarded = new IXVEVO.SecurityDashboard.KryptonModules.GuardableBool(false);
            using (guarded.Guard(true))
            {
                Assert.True(guarded.Value);
            }
            Assert.False(guarded.Value);

            var viewGuarded = new ViewsGuardableBool(true);
            using (viewGuarded.Guard(false))
            {
                Assert.False(viewGuarded.Value);
            }
            Assert.True(viewGuarded.Value);
        }

        [Fact]
        public void EditableValueKeepsTheUsersValueWhileEditing()
        {
            int updates = 0;
            var value = new EditableValue<int>(1, () => updates++);
            using (value.Guard())
            {
                Assert.True(value.UserIsEditingValue);
                value.Reset(2);
                Assert.Equal(1, value.Value);
            }
            Assert.False(value.UserIsEditingValue);
            Assert.Equal(2, updates);
            value.Reset(3);
            Assert.Equal(3, value.Value);
        }
    }

    public class P010ExclusionValidatorTests
    {
        [Theory]
        [InlineData(@"C:\Data\", @"c:\data")]
        [InlineData(@"  C:\Data/ ", @"c:\data")]
        [InlineData(@"C:\", @"c:\")]
        [InlineData(@"\", @"\")]
        public void FolderIsComparedLowerCaseWithoutItsTrailingSeparator(string input, string normalized)
        {
            Assert.Equal(normalized, new FolderListValidator("", "", "", "", null).Normalize(input));
        }

        [Theory]
        [InlineData(@"c:\data\sub", -1, true)]
        [InlineData(@"C:\DATA", -1, true)]
        [InlineData(@"c:\data", 0, false)]
        [InlineData(@"c:\database", -1, false)]
        public void FolderInsideOrEqualToAnExcludedOneIsADuplicate(string path, int index, bool duplicate)
        {
            var validator = new FolderListValidator("", "", "", "", null);
            string[] values = { @"c:\data", @"d:\other" };
            Assert.Equal(duplicate, validator.IsDuplicate(path, values, index) || validator.HasAncestor(validator.Normalize(path), values, index));
        }

        [Fact]
        public async Task ProcessListComparesCaseInsensitivelyAndAcceptsAnExistingFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("n") + ".exe");
            File.WriteAllText(file, "");
            var validator = new FileListValidator("", "", "", "", null);
            Assert.True(validator.IsDuplicate(@"C:\Tools\App.EXE", new[] { @"c:\tools\app.exe" }, -1));
            Assert.False(new StringListValidator().IsDuplicate("A", new[] { "a" }, -1));
            Assert.True(await validator.Validate(file, new[] { @"c:\tools\app.exe" }, -1));
            File.Delete(file);
        }
    }

    // The elevated API as the dashboard runs it: a module's *ElevatedApis sends its request to the API of the
    // ElevatedApiModule (ElevatedApiImpl) and reads the JSON answer.
    [Collection("P009 device service and registry")]
    public class P010ElevatedApiTests
    {
        public sealed class Invoker : IModuleApiInvoker
        {
            public Func<BaseApiDataIn, string> Answer;
            public string LastRequest;

            public Task<string> Invoke(BaseApiDataIn dataIn)
            {
                LastRequest = dataIn.GetData();
                return Task.FromResult(Answer(dataIn));
            }
        }

        private static Invoker Elevated() =>
            new Invoker { Answer = d => new ElevatedApiModule().GetModuleApi().GetApi(d.ApiId)(d.GetData()) };

        [Fact]
        public void UnknownApiIsNotOffered()
        {
            Assert.Null(new ElevatedApiModule().GetModuleApi().GetApi(Guid.NewGuid()));
        }

        [Fact]
        public void RequestThatTheElevatedSideAcceptsSucceeds()
        {
            FakeDeviceService.Install();
            new CredentialProtectionElevatedApis(Elevated()).Enable();
        }

        public static IEnumerable<object[]> RefusedRequests()
        {
            yield return new object[] { (Action<Invoker>)(i => new SureClickElevatedApis(i).Disable(null)), "{\"Data\":null}" };
            yield return new object[] { (Action<Invoker>)(i => new SureSenseElevatedApis(i).Delete(@"c:\x.exe", "")), "{\"Path\":\"c:\\\\x.exe\",\"Hash\":\"\"}" };
            yield return new object[] { (Action<Invoker>)(i => new SureSenseElevatedApis(i).AddProcessExclusion("", true)), "{\"Path\":\"\",\"CheckExisting\":true}" };
            yield return new object[] { (Action<Invoker>)(i => new SureSenseElevatedApis(i).StopQuickScan()), "" };
        }

        [Theory]
        [MemberData(nameof(RefusedRequests))]
        public void RequestThatTheElevatedSideRefusesThrows(Action<Invoker> call, string request)
        {
            var invoker = Elevated();
            var error = Assert.Throws<Exception>(() => call(invoker));
            Assert.Equal("Elevated operation failed", error.Message);
            Assert.Equal(request, invoker.LastRequest);
        }

        [Theory]
        [InlineData(true, "{\"Success\":true,\"Existing\":true}", false)]
        [InlineData(true, "{\"Success\":true,\"Existing\":false}", true)]
        [InlineData(false, "{\"Success\":true,\"Existing\":true}", true)]
        public void AddProcessExclusionTellsAnExistingExclusionFromANewOne(bool checkExisting, string answer, bool added)
        {
            var invoker = new Invoker { Answer = _ => answer };
            Assert.Equal(added, new SureSenseElevatedApis(invoker).AddProcessExclusion(@"c:\a.exe", checkExisting));
        }

        [Fact]
        public void ExclusionListWithoutItsListIsAnError()
        {
            var invoker = new Invoker { Answer = _ => "{\"Success\":true}" };
            Assert.Throws<Exception>(() => new SureSenseElevatedApis(invoker).GetFolderExclusions());
            // Sure Sense (SoldaTo.dll) is not here: the elevated side answers an empty list
            Assert.Empty(new SureSenseElevatedApis(Elevated()).GetFolderExclusions());
        }
    }

    public class P010LicenceTests
    {
        // The agent stand-in refuses every licence: the job's outcome is read from its legacy fields.
        [Theory]
        [InlineData("", AgentInterface.ApplyLicenseOutcome.InvalidRequest)]
        [InlineData("0123456789ABCDEF01", AgentInterface.ApplyLicenseOutcome.NoLicense)]
        public async Task LicenceKeyIsNeverApplied(string key, AgentInterface.ApplyLicenseOutcome outcome)
        {
            Assert.Equal(outcome, await AgentInterface.ApplyLicense(key));
        }

        private static bool Call(string method, params object[] args) =>
            (bool)typeof(LicenseService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new LicenseService(null, null, null, null, null), args);

        // Grace period: a toast every `interval` days counted from the expiry (days are days to expiry + 1).
        [Theory]
        [InlineData(10, 7, 3, true)]
        [InlineData(9, 7, 3, false)]
        [InlineData(-2, -4, 3, true)]
        [InlineData(-3, -4, 3, false)]
        [InlineData(100, 7, 0, false)]
        public void GraceToastComesOncePerInterval(int lastToastDays, int days, int interval, bool toast)
        {
            Assert.Equal(toast, Call("HasIntervalPassed", lastToastDays, days, interval));
        }

        // Expiring: a toast when a threshold (thresholds come largest first) is crossed since the last toast.
        [Theory]
        [InlineData(1000000, 10, true)]
        [InlineData(14, 10, false)]
        [InlineData(14, 7, true)]
        [InlineData(1000000, 40, false)]
        public void ExpiringToastComesOncePerThreshold(int lastToastDays, int days, bool toast)
        {
            Assert.Equal(toast, Call("HasThresholdPassed", lastToastDays, days, new List<int> { 30, 14, 7 }));
        }
    }
}
