/*
 * Removes an extension's registration from the current user's registry hive for the chosen
 * browser. The factory selects a registrar whose two properties supply the registry path and say
 * whether entries are stored as subkeys or as values. UnregisterExtension applies that to each
 * registry view that RegistryUtils.ForAllRegistryViews supplies.
 */
using Microsoft.Win32;
using Utils;

namespace SetupQuaraDexExtension
{
    public class ExtensionRegistrarFactory
    {
        public static IExtensionRegistrar Get(ExtensionUtils.Browser browser)
        {
            return ExtensionUtils.BrowserSwitch<IExtensionRegistrar>(
                browser,
                new ChromeExtensionRegistrar(),
                new FirefoxExtensionRegistrar(),
                new EdgeChromiumExtensionRegistrar());
        }
    }

    public abstract class BaseExtensionRegistrar : IExtensionRegistrar
    {
        public void UnregisterExtension(string extensionId)
        {
            RegistryUtils.ForAllRegistryViews(RegistryHive.CurrentUser, baseKey =>
            {
                // The key is opened writable because deletion needs it. When the key does not
                // exist in a view, there is nothing to remove and that view is skipped.
                using (var subKey = baseKey.OpenSubKey(ExtensionsKeyPath, true))
                {
                    if (RegisterWithKey)
                    {
                        if (subKey == null)
                        {
                            return;
                        }
                        // Passing false makes a missing entry a no-op rather than an error, so
                        // repeating the unregister step does not fail.
                        subKey.DeleteSubKey(extensionId, false);
                    }
                    else
                    {
                        if (subKey == null)
                        {
                            return;
                        }
                        subKey.DeleteValue(extensionId, false);
                    }
                }
            });
        }

        protected abstract string ExtensionsKeyPath { get; }
        /// <summary>
        /// True means each extension is a subkey named by its ID; false means a value named by its
        /// ID directly under the Extensions key.
        /// </summary>
        protected abstract bool RegisterWithKey { get; }
    }

    public class ChromeExtensionRegistrar : BaseExtensionRegistrar
    {
        protected override string ExtensionsKeyPath =>
            PathUtils.JoinPaths("Software", "Google", "Chrome", "Extensions");

        protected override bool RegisterWithKey => true;
    }

    public class FirefoxExtensionRegistrar : BaseExtensionRegistrar
    {
        protected override string ExtensionsKeyPath =>
            PathUtils.JoinPaths("Software", "Mozilla", "Firefox", "Extensions");

        protected override bool RegisterWithKey => false;
    }

    public class EdgeChromiumExtensionRegistrar : BaseExtensionRegistrar
    {
        protected override string ExtensionsKeyPath =>
            PathUtils.JoinPaths("Software", "Microsoft", "Edge", "Extensions");

        protected override bool RegisterWithKey => true;
    }
}
