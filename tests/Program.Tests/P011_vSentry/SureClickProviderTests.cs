using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using com.hp.provider.sureclick;
using ManageabilityLib;
using Microsoft.Win32;
using ValneMex;
using Xunit;

namespace Program.Tests.P011_vSentry
{
    // The providers as SiamHost binds them (the service's constructor, the user's Instance(SessionID)), reaching
    // the device-service stand-in (BrDeviceServiceComm.dll is missing here) with a store file of each test's own.
    [Collection("P009 device service and registry")]
    public class SureClickProviderTests : IDisposable
    {
        private const string StateKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Bralara\vSentry\State", AgentKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\HP\Security Update Service\State";
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p011-" + Guid.NewGuid())).FullName;
        private string Store => Path.Combine(dir, "store.txt");
        private string Events => Path.Combine(dir, @"Bralara\vSentry\BrMVData\Security\Events");

        static SureClickProviderTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "p011-registry-" + Guid.NewGuid()));
        }

        public SureClickProviderTests()
        {
            File.WriteAllLines(Store, new[] { "vSentry.Enabled=1", "Isolation.Passive=1", "CloudUploadEnabled=0", "vSentry.AllowDisableFromConsole=1", "LogLevel=10", "User.LocalAppData=" + dir });
            Environment.SetEnvironmentVariable("DEVICE_SERVICE_STORE", Store);
            Registry.SetValue(StateKey, "Installer.IsProductActivated", "0");
            Registry.SetValue(AgentKey, "BMS.OEMFingerprint", "FP-1");
        }

        public void Dispose()
        {
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Bralara\vSentry\State", true)?.DeleteValue("Installer.IsProductActivated", false);
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HP\Security Update Service\State", true)?.DeleteValue("BMS.OEMFingerprint", false);
            Directory.Delete(dir, true);
        }

        private static XElement[] Machine(string verb, string items)
        {
            new SW_ManagedSureClickService();
            string xml = "<siam>" + items + "</siam>", answer;
            int rc = verb == "get" ? SW_ManagedSureClickService.get(xml, out answer)
                : verb == "put" ? SW_ManagedSureClickService.put(xml, out answer) : SW_ManagedSureClickService.exec(xml, out answer);
            Assert.Equal(0, rc);
            return XElement.Parse(answer).Elements().ToArray();
        }

        private static string[] Get(params string[] names) =>
            Machine("get", string.Concat(names.Select(n => $"<get name=\"{n}\"/>"))).Select(e => (string)e.Attribute("code") + ":" + (string)e.Attribute("value")).ToArray();

        private static string UserGet(string name)
        {
            Assert.Equal(0, SW_ManagedSureClickUser.Instance(1).get($"<siam><get name=\"{name}\"/></siam>", out string answer));
            XElement item = XElement.Parse(answer).Element("get");
            Assert.Equal("0", (string)item.Attribute("code"));
            return (string)item.Attribute("value");
        }

        private void Threat(string file, long time, string alert) =>
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Events, file))).FullName, Path.GetFileName(file)),
                $"<e><ucVMTimeStamp value=\"{time}\"/><ucVMSeverity str=\"High\"/><ucVMAlert str=\"{alert}\"/></e>");

        private static string Csv(long time) =>
            DateTime.FromFileTimeUtc(time).ToLocalTime().ToString("yyyy'-'MM'-'dd HH':'mm':'sszzz", System.Globalization.CultureInfo.InvariantCulture);

        [Fact]
        public void MachineGetOfEachValue() =>
            Assert.Equal(new[] { "0:True", "0:True", "0:False", "0:False", "0:True", "0:False", "0:FP-1" },
                Get("isenabled", "ispassive", "isactivated", "cloudupload", "showdisablebutton", "logging", "fingerprint"));

        [Fact]
        public void PutIsSeenByALaterGet()
        {
            Machine("put", "<put name=\"cloudupload\" value=\"true\"/><put name=\"showdisablebutton\" value=\"false\"/><put name=\"logging\" value=\"TRUE\"/>");
            Assert.Equal(new[] { "0:True", "0:False", "0:True" }, Get("cloudupload", "showdisablebutton", "logging"));
            Assert.Contains("LogLevel=0", File.ReadAllLines(Store));
        }

        [Fact]
        public void ExecChangesTheStoredState()
        {
            Assert.All(Machine("exec", "<exec method=\"disable\"/><exec method=\"wakefrompassive\"/>"), e => Assert.Equal("0", (string)e.Attribute("code")));
            Assert.Equal(new[] { "0:False", "0:False" }, Get("isenabled", "ispassive"));
            Assert.Contains("vSentry.DisableReason=Disabled via WMI", File.ReadAllLines(Store));
            Machine("exec", "<exec method=\"ENABLE\"/>");
            Assert.Equal(new[] { "0:True" }, Get("isenabled"));
        }

        [Fact]
        public void ActivationIsRefused()
        {
            XElement item = Machine("exec", "<exec method=\"activate\"/>").Single();
            Assert.Equal("999", (string)item.Attribute("code"));
            Assert.Contains("Activation refused", (string)item.Attribute("info"));
            Assert.Equal(1, SW_ManagedSureClickService.Activate());
            Assert.Equal(new[] { "0:False" }, Get("isactivated"));
        }

        [Theory]
        [InlineData("get", "<get name=\"trustedsites\"/>", "1")]
        [InlineData("put", "<put name=\"isenabled\" value=\"false\"/>", "1")]
        [InlineData("exec", "<exec method=\"addtrustedsite\"/>", "1")]
        [InlineData("get", "<get name=\"logging\"/>", "999")]  // LogLevel is not in the store
        public void ResultCodes(string verb, string item, string code)
        {
            File.WriteAllLines(Store, File.ReadAllLines(Store).Where(l => !l.StartsWith("LogLevel")));
            Assert.Equal(code, (string)Machine(verb, item).Single().Attribute("code"));
        }

        [Fact]
        public void UserGetOfEachValue()
        {
            Assert.Equal(new[] { "False", "False", "0", "0", "0", "" },
                new[] { "isrunning", "isprotected", "activemicrovms", "cumulativewebpages", "cumulativedocuments", "threats" }.Select(UserGet));
        }

        [Fact]
        public void ThreatsFromXevtsFiles()
        {
            Threat("a.xevts", 133500000000000000, "Phishing, &quot;login&quot;");
            Threat(Path.Combine("sub", "b.xevts"), 133400000000000000, "Script");
            Threat(Path.Combine("sub", "b-info.xevts"), 133600000000000000, "not an event");
            File.WriteAllText(Path.Combine(Events, "bad.xevts"), "garbage");
            string a = $"{Csv(133500000000000000)},High,\"Phishing, \"\"login\"\"\"", b = $"{Csv(133400000000000000)},High,Script";
            Assert.Equal($"\"{b}\",\"{a.Replace("\"", "\"\"")}\"", UserGet("threats"));
        }

        [Fact]
        public void ThreatsAreTheNewest100OldestFirst()
        {
            var times = Enumerable.Range(0, 105).Select(i => 133000000000000000 + i * 36000000000L).ToArray();
            for (int i = 0; i < 105; i++)
                Threat($"f{i * 37 % 105}.xevts", times[i], "t" + i);  // file names out of time order
            Assert.Equal(Enumerable.Range(5, 100).Select(i => Csv(times[i]) + ",High,t" + i), SW_ManagedSureClickUser.Instance(2).Threats);
        }

        [Fact]
        public void UserCountsAreBuiltFromTheVMStats()
        {
            Assert.Equal(6, new BrActiveVMStats(new ActiveVMStats { browserVMs = 1, documentVMs = 2, previewVMs = 3, protectedVMs = 4 }).TotalMicroVMs);
            var cumulative = new BrCumulativeVMStats(new CumulativeVMStats { vmsCreated = 9, documentsOpened = 7, pagesOpened = 5 });
            Assert.Equal((7L, 5L), (cumulative.DocsOpened, cumulative.PagesOpened));
        }
    }
}
