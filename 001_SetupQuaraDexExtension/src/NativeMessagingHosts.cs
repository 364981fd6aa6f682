/*
 * Registers and removes the native messaging host entry in the registry for the selected browser.
 * Registration writes under the local machine hive and removal works under the current user hive,
 * both across each registry view RegistryUtils supplies; the subclasses only supply the key path.
 * The factory's Get and GetUser return the same classes typed as two different interfaces, so a
 * caller asking for removal sees only the current-user operation.
 */
using Microsoft.Win32;
using Utils;

namespace SetupQuaraDexExtension
{
    public class NativeMessagingHostsFactory
    {
        public static INativeMessagingHosts Get(ExtensionUtils.Browser browser)
        {
            return ExtensionUtils.BrowserSwitch<INativeMessagingHosts>(
                browser,
                new ChromeNativeMessagingHosts(),
                new FirefoxNativeMessagingHosts(),
                new EdgeNativeMessagingHosts());
        }

        public static IUserNativeMessagingHosts GetUser(ExtensionUtils.Browser browser)
        {
            return ExtensionUtils.BrowserSwitch<IUserNativeMessagingHosts>(
                browser,
                new ChromeNativeMessagingHosts(),
                new FirefoxNativeMessagingHosts(),
                new EdgeNativeMessagingHosts());
        }
    }

    public abstract class NativeMessagingHosts : INativeMessagingHosts, IUserNativeMessagingHosts
    {
        public void RegisterNativeMessagingHost(Config config)
        {
            RegistryUtils.ForAllRegistryViews(RegistryHive.LocalMachine, baseKey =>
            {
                // CreateSubKey opens the key when it already exists, so running registration again
                // overwrites the default value instead of failing.
                using (var key = baseKey.CreateSubKey(NativeMessagingHostsKeyPath))
                {
                    using (var hostKey = key.CreateSubKey(config.NativeMessagingHostName))
                    {
                        // The empty value name sets the key's default value, which holds the path
                        // of the manifest that the native manifest writer produces.
                        hostKey.SetValue(string.Empty, config.MachineLevelNativeManifestPath);
                    }
                }
            });
        }

        public void UnregisterNativeMessagingHost(Config config)
        {
            RegistryUtils.ForAllRegistryViews(RegistryHive.CurrentUser, baseKey =>
            {
                using (var subKey = baseKey.OpenSubKey(NativeMessagingHostsKeyPath, true))
                {
                    if (subKey == null)
                    {
                        return;
                    }
                    // Passing false lets a missing host key pass silently.
                    subKey.DeleteSubKey(config.NativeMessagingHostName, false);
                }
            });
        }

        protected abstract string NativeMessagingHostsKeyPath { get; }
    }

    public class ChromeNativeMessagingHosts : NativeMessagingHosts
    {
        protected override string NativeMessagingHostsKeyPath =>
            PathUtils.JoinPaths("Software", "Google", "Chrome", "NativeMessagingHosts");
    }

    public class FirefoxNativeMessagingHosts : NativeMessagingHosts
    {
        /// <summary>
        /// Unlike the other two paths, this one has no browser-name segment under the vendor key.
        /// </summary>
        protected override string NativeMessagingHostsKeyPath =>
            PathUtils.JoinPaths("Software", "Mozilla", "NativeMessagingHosts");
    }

    public class EdgeNativeMessagingHosts : NativeMessagingHosts
    {
        protected override string NativeMessagingHostsKeyPath =>
            PathUtils.JoinPaths("Software", "Microsoft", "Edge", "NativeMessagingHosts");
    }
}
