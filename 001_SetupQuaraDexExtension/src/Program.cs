/*
 * Command-line entry point that parses flags, loads the config for every browser and runs the
 * requested setup steps for one browser. ParseArguments turns bare words and key=value arguments
 * into Options and rejects forbidden combinations before any work starts. Main then sets BRS for
 * path resolution, reads the config and settles the extension ID: it is hashed from the install
 * path in development and taken from extensionId in release. It then optionally copies or
 * unregisters the extension, builds the allowed-ID list, and writes the native manifest and
 * registers or unregisters the host as requested. Any exception is logged, printed and ends the
 * process with exit code 1.
 */
using System.Linq;
using Utils;
using System;
using System.Collections.Generic;

namespace SetupQuaraDexExtension
{
    class Program
    {
        /// <summary>
        /// Name of the environment variable that the brs option falls back to, and the key Main
        /// sets in EnvVars before reading the config.
        /// </summary>
        const string BRSEnvVarName = "BRS";

        /// <summary>
        /// Parsed command line: the bool fields are bare-word flags and the string fields come from
        /// key=value options.
        /// </summary>
        struct Options
        {
            public bool CopyExtension;
            public bool WriteNativeManifest;
            public bool Register;
            public bool Unregister;
            public bool RegisterNativeMessagingHost;
            public bool UnregisterNativeMessagingHost;
            public bool Development;
            public bool Release;
            public string BRS;
            public string ExtensionId;
            public ExtensionUtils.Browser Browser;
            public bool MachineLevelNativeManifest;
            public string[] AllowedExtensionIds;

            public override string ToString()
            {
                return string.Format("CopyExtension={0}, WriteNativeManifest={1}, Register={2}, Unregister={3}, RegisterNativeMessagingHost={4}, UnregisterNativeMessagingHost={5}, BRS={6}, ExtensionId={7}, MachineLevelNativeManifest={8}, AllowedExtensionIds={9}",
                                     CopyExtension, WriteNativeManifest, Register, Unregister, RegisterNativeMessagingHost, UnregisterNativeMessagingHost, BRS, ExtensionId, MachineLevelNativeManifest, string.Join(",", AllowedExtensionIds));
            }
        }

        /// <summary>
        /// Matches whole arguments only, so "register-native" does not also turn on "register".
        /// </summary>
        private static bool HasOption(string[] args, string option)
        {
            return args.Any(arg => arg == option);
        }

        private static string ReadKeyValueOption(string[] args, string option, string defaultValue)
        {
            return ReadKeyValueOption(args, option, () => defaultValue);
        }

        /// <summary>
        /// Uses the first argument that starts with the option name plus '=', and the value is
        /// everything after the first '='. For example, brs=C:\a=b yields C:\a=b, while brs= or no
        /// brs argument at all falls back to the default. The default is a function so that a
        /// fallback that logs, such as ReadBRSEnvVar, runs only when no value was given.
        /// </summary>
        private static string ReadKeyValueOption(string[] args, string option, Func<string> defaultValue)
        {
            var keyValueOption = args.Where(arg => arg.StartsWith(string.Format("{0}{1}", option, "="))).FirstOrDefault();
            if (keyValueOption == null)
            {
                return defaultValue();
            }
            var separatorIndex = keyValueOption.IndexOf("=");
            if (separatorIndex == -1)
            {
                return defaultValue();
            }
            var valueStartIndex = separatorIndex + "=".Length;
            if (valueStartIndex >= keyValueOption.Length)
            {
                return defaultValue();
            }
            return keyValueOption.Substring(valueStartIndex);
        }

        /// <summary>
        /// A missing BRS variable is logged and turned into an empty string rather than stopping
        /// the run.
        /// </summary>
        private static string ReadBRSEnvVar()
        {
            try
            {
                return EnvVars.ResolveEnvVar(BRSEnvVarName);
            }
            catch (KeyNotFoundException e)
            {
                LogUtils.LogError(string.Format("Failed to resolve env var: {0}", BRSEnvVarName), e, "SetupQuaraDexExtension");
                return string.Empty;
            }
        }

        private static Options ParseArguments(string[] args)
        {
            var copyExtension = "copy";
            var writeNativeManifest = "write";
            var register = "register";
            var unregister = "unregister";
            var registerNativeMessagingHost = "register-native";
            var unregisterNativeMessagingHost = "unregister-native";
            var development = "development";
            var release = "release";
            var brsOption = "brs";
            var extensionId = "extensionId";
            var browser = "browser";
            var machineLevelNativeManifest = "machine-level-native-manifest";
            var allowedExtensionIds = "allowed-extension-ids";

            // The browser is required: if BrowserStringToEnum yields no value for the given name,
            // including the empty default, parsing stops here before the other options are read.
            var browserValue = ReadKeyValueOption(args, browser, "");
            var browserEnum = ExtensionUtils.BrowserStringToEnum(browserValue);
            if (!browserEnum.HasValue)
            {
                throw new System.InvalidOperationException(
                    string.Format("Invalid browser {0}", browserValue));
            }
            // When allowed-extension-ids is absent, splitting the empty default gives a
            // one-element array holding "", which Main filters out later.
            var options = new Options
            {
                CopyExtension = HasOption(args, copyExtension),
                WriteNativeManifest = HasOption(args, writeNativeManifest),
                Register = HasOption(args, register),
                Unregister = HasOption(args, unregister),
                RegisterNativeMessagingHost = HasOption(args, registerNativeMessagingHost),
                UnregisterNativeMessagingHost = HasOption(args, unregisterNativeMessagingHost),
                Development = HasOption(args, development),
                Release = HasOption(args, release),
                BRS = ReadKeyValueOption(args, brsOption, ReadBRSEnvVar),
                ExtensionId = ReadKeyValueOption(args, extensionId, ""),
                Browser = browserEnum.Value,
                MachineLevelNativeManifest = HasOption(args, machineLevelNativeManifest),
                AllowedExtensionIds = ReadKeyValueOption(args, allowedExtensionIds, "").Split(',')
            };

            // The checks run in order, and the first broken rule is the one reported. Legacy Edge
            // and register are always rejected. Exactly one of development or release must be
            // given, and release needs extensionId. Copy needs development, while development,
            // write, register-native and secureBrowser each need machine-level-native-manifest.
            // Unregister cannot be combined with development, machine-level-native-manifest or
            // secureBrowser, and unregister-native cannot be combined with
            // machine-level-native-manifest.
            if (options.Browser == ExtensionUtils.Browser.Edge)
            {
                throw new InvalidOperationException(
                    "Legacy Edge is no longer supported");
            }
            else if (options.Development == options.Release)
            {
                throw new InvalidOperationException(
                    string.Format("Specify exactly one of {0} or {1}", development, release));
            }
            else if (options.Register)
            {
                throw new InvalidOperationException(
                    string.Format("{0} is no longer supported", register));
            }
            else if (options.UnregisterNativeMessagingHost && options.MachineLevelNativeManifest)
            {
                throw new InvalidOperationException(
                    string.Format("Cannot specify {0} with {1}", unregisterNativeMessagingHost, machineLevelNativeManifest));
            }
            else if (options.RegisterNativeMessagingHost && !options.MachineLevelNativeManifest)
            {
                throw new InvalidOperationException(
                    string.Format("Cannot specify {0} without {1}", registerNativeMessagingHost, machineLevelNativeManifest));
            }
            else if (options.Release && options.ExtensionId == "")
            {
                throw new InvalidOperationException(
                    string.Format("{0} requires {1}", release, extensionId));
            }
            else if (options.CopyExtension && !options.Development)
            {
                throw new System.InvalidOperationException(
                    string.Format("{0} requires {1}", copyExtension, development));
            }
            else if (options.Development && options.Unregister)
            {
                throw new System.InvalidOperationException(
                    string.Format("Cannot specify {0} with {1}", development, unregister));
            }
            else if (options.MachineLevelNativeManifest && options.Unregister)
            {
                throw new System.InvalidOperationException(
                    string.Format("Cannot specify {0} with {1}", machineLevelNativeManifest, unregister));
            }
            else if (options.Development && !options.MachineLevelNativeManifest)
            {
                throw new System.InvalidOperationException(
                    string.Format("Cannot specify {0} without {1}", development, machineLevelNativeManifest));
            }
            else if (options.WriteNativeManifest && !options.MachineLevelNativeManifest)
            {
                throw new System.InvalidOperationException(
                    string.Format("Cannot specify {0} without {1}", writeNativeManifest, machineLevelNativeManifest));
            }
            else if (options.Browser == ExtensionUtils.Browser.SecureBrowser && options.Unregister)
            {
                throw new System.InvalidOperationException(
                    string.Format("Cannot specify {0} with browser {1}", unregister, "secureBrowser"));
            }
            else if (options.Browser == ExtensionUtils.Browser.SecureBrowser && !options.MachineLevelNativeManifest)
            {
                throw new System.InvalidOperationException(
                    string.Format("Must specify {0} with browser {1}", machineLevelNativeManifest, "secureBrowser"));
            }

            return options;
        }

        /// <summary>
        /// Development install: copies the tree into DevExtensionPath, then writes the ID into the
        /// manifest at DevManifestPath. The manifest write runs after the copy, which has just
        /// replaced the destination folder.
        /// </summary>
        private static void CopyExtension(
            ExtensionUtils.Browser browser,
            Config config,
            string extensionId)
        {
            ExtensionCopierFactory.Get(browser).CopyExtension(
                config.ExtensionPath,
                config.DevExtensionPath,
                extensionId);

            ManifestWriterFactory.Get(browser).WriteManifest(
                config.DevManifestPath,
                extensionId);
        }

        private static void WriteNativeManifest(
            ExtensionUtils.Browser browser,
            Config config,
            string[] allowedExtensionIds)
        {
            NativeManifestWriterFactory.Get(browser).WriteNativeManifest(
                config,
                allowedExtensionIds);
        }

        /// <summary>
        /// The ID is derived from DevExtensionPath, where CopyExtension places the files, not from
        /// the source path.
        /// </summary>
        private static string GenerateExtensionId(ExtensionUtils.Browser browser, Config config)
        {
            return ExtensionIdGeneratorFactory.Get(browser)
                                              .GenerateExtensionId(config.DevExtensionPath);
        }

        static void Main(string[] args)
        {
            try
            {
                LogUtils.Initialize("SetupQuaraDexExtension");
                // Runs before the arguments are parsed and before the config file is read.
                ProcessUtils.RemoveCurrentDirFromDllSearchOrder();
                var options = ParseArguments(args);
                // Log lines written from here on carry the browser name, now that it is known.
                LogUtils.Logger.Browser = ExtensionUtils.BrowserEnumToString(options.Browser);
                LogUtils.Log(options.ToString(), "SetupQuaraDexExtension");

                var envVars = new EnvVars();
                // Set before the config is read so that the path fields resolved through envVars
                // see the chosen BRS value.
                envVars[BRSEnvVarName] = options.BRS;

                var configDict = Config.ReadForAllBrowsers(envVars);

                string resolvedExtensionId;
                // Development derives the ID and may copy; release uses the supplied extensionId
                // and may unregister it. ParseArguments guarantees that exactly one of the two
                // branches applies.
                if (options.Development)
                {
                    resolvedExtensionId = GenerateExtensionId(options.Browser, configDict[options.Browser]);
                    if (options.CopyExtension)
                    {
                        CopyExtension(options.Browser, configDict[options.Browser], resolvedExtensionId);
                    }
                }
                else
                {
                    resolvedExtensionId = options.ExtensionId;
                    if (options.Unregister)
                    {
                        ExtensionRegistrarFactory.Get(options.Browser).UnregisterExtension(resolvedExtensionId);
                    }
                }

                // Empty entries are dropped, and the placeholder "<chromium-development-id>" is
                // replaced by the Chrome development ID computed from the Chrome config.
                // Duplicates are then removed, and an empty result falls back to the resolved ID
                // alone. For example, with no allowed-extension-ids the list [""] filters to
                // nothing, so it becomes just the resolved ID; "x,,x" gives ["x"].
                var allowedIds = options.AllowedExtensionIds
                    .Where(id => id.Length > 0)
                    .Select(id => (id != "<chromium-development-id>") ? id : GenerateExtensionId(
                        ExtensionUtils.Browser.Chrome
                        , configDict[ExtensionUtils.Browser.Chrome]))
                    .Distinct()
                    .DefaultIfEmpty(resolvedExtensionId)
                    .ToArray();
                // Whatever the list holds, it must include the ID this run resolved, so a written
                // manifest never leaves out the extension being set up.
                if (!allowedIds.Contains(resolvedExtensionId))
                {
                    throw new InvalidOperationException("If specified, allowed-extension-ids must include " + resolvedExtensionId);
                }

                // Manifest writing, host registration and host removal are independent flags, and
                // they run in this order when several are given.
                if (options.WriteNativeManifest)
                {
                    WriteNativeManifest(options.Browser, configDict[options.Browser], allowedIds);
                }

                if (options.RegisterNativeMessagingHost)
                {
                    NativeMessagingHostsFactory.Get(options.Browser).RegisterNativeMessagingHost(configDict[options.Browser]);
                }

                if (options.UnregisterNativeMessagingHost)
                {
                    // Important! this is current user, not machine-level.
                    NativeMessagingHostsFactory.GetUser(options.Browser).UnregisterNativeMessagingHost(configDict[options.Browser]);
                }
            }
            catch (Exception e)
            {
                // Every failure ends here, including option errors from ParseArguments: it is
                // logged, printed with the full exception, and the process exits with code 1.
                LogUtils.LogError("Error in Main: ", e, "SetupQuaraDexExtension");
                Console.WriteLine("Error: {0}", e);
                Environment.Exit(1);
            }
        }
    }
}
