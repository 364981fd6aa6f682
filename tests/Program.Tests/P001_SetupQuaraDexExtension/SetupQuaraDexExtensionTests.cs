using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using SetupQuaraDexExtension;
using Utils;
using Xunit;

namespace Program.Tests.P001_SetupQuaraDexExtension
{
    // Runs the built SetupQuaraDexExtension.exe under Mono with a private registry: HKLM in MONO_REGISTRY_PATH,
    // HKCU in $HOME/.mono/registry.
    public class SetupQuaraDexExtensionTests : IDisposable
    {
        private const string Id = "abcdefghijklmnopabcdefghijklmnop";
        private readonly string root = Path.Combine(Path.GetTempPath(), "p001-" + Guid.NewGuid().ToString("N"));
        private string Brs => Path.Combine(root, "brs");
        private string Hklm => Path.Combine(root, "reg", "LocalMachine", "software");
        private string Hkcu => Path.Combine(root, "home", ".mono", "registry", "CurrentUser", "software");

        public SetupQuaraDexExtensionTests()
        {
            var extension = Path.Combine(Brs, "extensions", "QuaraDex");
            Directory.CreateDirectory(Path.Combine(extension, "chrome"));
            Directory.CreateDirectory(Path.Combine(extension, "firefox"));
            File.WriteAllText(Path.Combine(extension, "background.js"), "");
            File.WriteAllText(Path.Combine(extension, "chrome", "manifest.json"), "{\"manifest_version\": 3}");
        }

        public void Dispose() => Directory.Delete(root, true);

        private (int Code, string Output) Run(string args)
        {
            // The exe beside the tests (xunit shadow-copies the loaded assemblies elsewhere).
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetupQuaraDexExtension.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\" {args} brs={Brs}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "reg");
            start.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        private JObject NativeManifest(string browser) =>
            JObject.Parse(File.ReadAllText(Path.Combine(Brs, "servers", "WeldeLio", "NativeMessagingHosts", browser + ".json")));

        private string RegisteredManifest(string keyPath) =>
            File.ReadAllText(Path.Combine(Hklm, keyPath, "nativemessaginghosts", "com.bralara.weldelio", "values.xml"));

        [Fact]
        public void DeveloperSetupCopiesExtensionWritesDevIdManifestAndRegistersHost()
        {
            var result = Run("browser=chrome development machine-level-native-manifest copy write register-native");

            Assert.True(result.Code == 0, result.Output);
            var dev = Path.Combine(Brs, "extensions", "dev", "chrome");
            Assert.True(File.Exists(Path.Combine(dev, "background.js")) && File.Exists(Path.Combine(dev, "manifest.json")));
            Assert.False(Directory.Exists(Path.Combine(dev, "chrome")));
            var devId = new ChromeExtensionIdGenerator().GenerateExtensionId(dev);
            Assert.Equal($"chrome-extension://{devId}/", (string)NativeManifest("chrome")["allowed_origins"][0]);
            Assert.Contains("chrome.json", RegisteredManifest(Path.Combine("google", "chrome")));
        }

        [Fact]
        public void ReleaseInstallWritesManifestForGivenIdAndRegistersHost()
        {
            var result = Run($"browser=edgeChromium release extensionId={Id} machine-level-native-manifest write register-native");

            Assert.True(result.Code == 0, result.Output);
            Assert.Equal($"chrome-extension://{Id}/", (string)NativeManifest("edgeChromium")["allowed_origins"][0]);
            Assert.Contains("edgeChromium.json", RegisteredManifest(Path.Combine("microsoft", "edge")));
        }

        [Fact]
        public void ReleaseCleanUpRemovesCurrentUserExtensionAndHost()
        {
            var extensionKey = Path.Combine(Hkcu, "google", "chrome", "extensions", Id);
            var hostKey = Path.Combine(Hkcu, "google", "chrome", "nativemessaginghosts", "com.bralara.weldelio");
            Directory.CreateDirectory(extensionKey);
            Directory.CreateDirectory(hostKey);

            var result = Run($"browser=chrome release extensionId={Id} unregister unregister-native");

            Assert.True(result.Code == 0, result.Output);
            Assert.False(Directory.Exists(extensionKey));
            Assert.False(Directory.Exists(hostKey));
        }

        [Theory]
        [InlineData("browser=opera release extensionId=x", "Invalid browser opera")]
        [InlineData("browser=edge release extensionId=x", "Legacy Edge is no longer supported")]
        [InlineData("browser=chrome development release", "Specify exactly one of development or release")]
        [InlineData("browser=chrome release extensionId=x register", "register is no longer supported")]
        [InlineData("browser=chrome release extensionId=x unregister-native machine-level-native-manifest", "Cannot specify unregister-native with machine-level-native-manifest")]
        [InlineData("browser=chrome release extensionId=x register-native", "Cannot specify register-native without machine-level-native-manifest")]
        [InlineData("browser=chrome release write register-native machine-level-native-manifest", "release requires extensionId")]
        [InlineData("browser=chrome release extensionId=x copy", "copy requires development")]
        [InlineData("browser=chrome development unregister", "Cannot specify development with unregister")]
        [InlineData("browser=chrome release extensionId=x machine-level-native-manifest unregister", "Cannot specify machine-level-native-manifest with unregister")]
        [InlineData("browser=chrome development copy", "Cannot specify development without machine-level-native-manifest")]
        [InlineData("browser=chrome release extensionId=x write", "Cannot specify write without machine-level-native-manifest")]
        [InlineData("browser=secureBrowser release extensionId=x unregister", "Cannot specify unregister with browser secureBrowser")]
        [InlineData("browser=secureBrowser release extensionId=x", "Must specify machine-level-native-manifest with browser secureBrowser")]
        [InlineData("browser=chrome release extensionId=x allowed-extension-ids=y machine-level-native-manifest write", "allowed-extension-ids must include x")]
        public void WrongOptionsEndInTheirErrorAndExitCodeOne(string args, string error)
        {
            var result = Run(args);

            Assert.Equal(1, result.Code);
            Assert.Contains(error, result.Output);
            Assert.False(Directory.Exists(Path.Combine(Brs, "servers")));
        }

        [Theory]
        [InlineData("chrome", @"C:\BRS\extensions\dev\chrome", "eppgldekpejijcnmjdopfajpghfkhnpb")]
        [InlineData("firefox", @"C:\BRS\extensions\dev\firefox", "DEV.firefoxsecurebrowsing@bralara.com")]
        public void DevIdIsChromesUnpackedIdOfThePathOrFirefoxsFixedId(string browser, string path, string id)
        {
            var generator = ExtensionIdGeneratorFactory.Get(ExtensionUtils.BrowserStringToEnum(browser).Value);

            Assert.Equal(id, generator.GenerateExtensionId(path));
        }

        [Theory]
        [InlineData(2, "applications")]
        [InlineData(3, "browser_specific_settings")]
        public void FirefoxDevManifestGetsTheIdInTheFieldOfItsVersion(int version, string field)
        {
            var manifest = Path.Combine(root, "manifest.json");
            File.WriteAllText(manifest, $"{{\"manifest_version\": {version}, \"{field}\": {{\"gecko\": {{\"id\": \"release@x\"}}}}}}");

            new FirefoxManifestWriter().WriteManifest(manifest, "dev@x");

            Assert.Equal("dev@x", (string)JObject.Parse(File.ReadAllText(manifest))[field]["gecko"]["id"]);
        }
    }
}
