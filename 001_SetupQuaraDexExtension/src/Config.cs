/*
 * Loads per-browser settings for the setup tool from one JSON file that sits beside the running
 * assembly. ReadForAllBrowsers builds a map from each supported browser to a Config, and
 * ReadBrowserConfig fills each one from that browser's section of the file. One field is read as a
 * plain string. The six path fields are read through JsonUtils.ReadPathField with the caller's
 * EnvVars, so variables set before the call (Main sets BRS) can shape the resulting paths. The
 * Config objects cannot be changed from outside once built, and they are handed to the copier, the
 * manifest writers and the registry helpers.
 */
using System.Collections.Generic;
using Utils;
using System.IO;
using Newtonsoft.Json.Linq;

namespace SetupQuaraDexExtension
{
    public class Config
    {
        /// <summary>
        /// JSON key names inside each browser section, kept in one place so the reader below
        /// matches the file's layout; renaming a constant changes which key is looked up.
        /// </summary>
        private class Fields
        {
            public const string nativeMessagingHostName = "nativeMessagingHostName";
            public const string hostHelperPath = "hostHelperPath";
            public const string setupQuaraDexExtensionPath = "setupQuaraDexExtensionPath";
            public const string extensionPath = "extensionPath";
            public const string devExtensionPath = "devExtensionPath";
            public const string devManifestPath = "devManifestPath";
            public const string machineLevelNativeManifestPath = "machineLevelNativeManifestPath";
        }

        /// <summary>
        /// Resolves the config file from the directory of the assembly that defines Config rather
        /// than the working directory, so the file is found wherever the tool is launched from.
        /// </summary>
        private static string FindDefaultConfigPath()
        {
            return Path.Combine(
                Path.GetDirectoryName(typeof(Config).Assembly.Location),
                "SetupQuaraDexExtensionConfig.json");
        }

        /// <summary>
        /// Builds a Config for all four browser sections, whichever browser this run targets, and
        /// Main also reads the Chrome entry to expand the development ID placeholder. The path is
        /// printed and logged before reading, so a failed read can be traced to the file that was
        /// used.
        /// </summary>
        public static IDictionary<ExtensionUtils.Browser, Config> ReadForAllBrowsers(EnvVars envVars)
        {
            var configPath = FindDefaultConfigPath();
            var message = string.Format("Reading default config at {0}", configPath);
            System.Console.WriteLine(message);
            LogUtils.Log(message, "SetupQuaraDexExtension");

            return new Dictionary<ExtensionUtils.Browser, Config>
                {
                    {
                        ExtensionUtils.Browser.Chrome, ReadBrowserConfig(envVars, configPath, "chrome")
                    },
                    {
                        ExtensionUtils.Browser.Firefox, ReadBrowserConfig(envVars, configPath, "firefox")
                    },
                    {
                        ExtensionUtils.Browser.EdgeChromium, ReadBrowserConfig(envVars, configPath, "edgeChromium")
                    },
                    {
                        ExtensionUtils.Browser.SecureBrowser, ReadBrowserConfig(envVars, configPath, "secureBrowser")
                    }
                };
        }

        private static Config ReadBrowserConfig(
            EnvVars envVars,
            string configPath,
            string browserKey)
        {
            // The file is read and parsed again for each section, so one ReadForAllBrowsers call
            // reads it four times.
            var config = JsonUtils.ReadField(JsonUtils.ReadJsonFile(configPath), browserKey);

            // The host name is taken verbatim; unlike the paths below, it does not pass through
            // envVars.
            var nativeMessagingHostName = JsonUtils.ReadStringField(config, Fields.nativeMessagingHostName);
            var hostHelperPath = JsonUtils.ReadPathField(config, Fields.hostHelperPath, envVars);
            var setupQuaraDexExtensionPath = JsonUtils.ReadPathField(config, Fields.setupQuaraDexExtensionPath, envVars);
            var extensionPath = JsonUtils.ReadPathField(config, Fields.extensionPath, envVars);
            var devExtensionPath = JsonUtils.ReadPathField(config, Fields.devExtensionPath, envVars);
            var devManifestPath = JsonUtils.ReadPathField(config, Fields.devManifestPath, envVars);
            var machineLevelNativeManifestPath = JsonUtils.ReadPathField(config, Fields.machineLevelNativeManifestPath, envVars);

            return new Config(
                nativeMessagingHostName: nativeMessagingHostName,
                hostHelperPath: hostHelperPath,
                setupQuaraDexExtensionPath: setupQuaraDexExtensionPath,
                extensionPath: extensionPath,
                devExtensionPath: devExtensionPath,
                devManifestPath: devManifestPath,
                machineLevelNativeManifestPath: machineLevelNativeManifestPath);
        }

        public Config(
            string nativeMessagingHostName,
            string hostHelperPath,
            string setupQuaraDexExtensionPath,
            string extensionPath,
            string devExtensionPath,
            string devManifestPath,
            string machineLevelNativeManifestPath)
        {
            NativeMessagingHostName = nativeMessagingHostName;
            HostHelperPath = hostHelperPath;
            SetupQuaraDexExtensionPath = setupQuaraDexExtensionPath;
            ExtensionPath = extensionPath;
            DevExtensionPath = devExtensionPath;
            DevManifestPath = devManifestPath;
            MachineLevelNativeManifestPath = machineLevelNativeManifestPath;
        }

        public string NativeMessagingHostName { get; private set; }
        public string HostHelperPath { get; private set; }
        public string SetupQuaraDexExtensionPath { get; private set; }
        public string ExtensionPath { get; private set; }
        public string DevExtensionPath { get; private set; }
        public string DevManifestPath { get; private set; }
        public string MachineLevelNativeManifestPath { get; private set; }
    }
}
