/*
 * Writes the native messaging host manifest JSON for one browser to the configured machine-level
 * path. The base class fills in name, path and type from Config. Each subclass picks the allowlist
 * key and how an extension ID becomes an entry, and Edge reuses the Chrome form.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Utils;

namespace SetupQuaraDexExtension
{
    public class NativeManifestWriterFactory
    {
        public static INativeManifestWriter Get(ExtensionUtils.Browser browser)
        {
            return ExtensionUtils.BrowserSwitch<INativeManifestWriter>(
                browser,
                new ChromeNativeManifestWriter(),
                new FirefoxNativeManifestWriter(),
                new EdgeNativeManifestWriter());
        }
    }

    public abstract class NativeManifestWriter : INativeManifestWriter
    {
        public void WriteNativeManifest(Config config, string[] allowedExtensionIds)
        {
            var manifestPath = config.MachineLevelNativeManifestPath;
            // Creates the parent directory first so the write below does not fail on a fresh
            // install.
            PathUtils.MaybeCreateDirectoryForFile(manifestPath);
            // JArray's initializer flattens the projected sequence, so each allowed ID becomes its
            // own array element.
            var manifest = new JObject
                {
                    { "name", config.NativeMessagingHostName },
                    { "description", "Bralara Host Extension Helper"},
                    { "path", config.HostHelperPath },
                    { "type", "stdio"},
                    { AllowlistFieldName, new JArray {allowedExtensionIds.Select(ToAllowlistEntry)} }
                };

            JsonUtils.WriteJsonFile(manifestPath, manifest);
        }

        protected abstract string AllowlistFieldName { get; }
        protected abstract string ToAllowlistEntry(string id);
    }

    public class ChromeNativeManifestWriter : NativeManifestWriter
    {
        protected override string AllowlistFieldName => "allowed_origins";
        /// <summary>
        /// Chrome-family hosts list origin URLs built from each ID, while the Firefox subclass
        /// lists the raw IDs.
        /// </summary>
        protected override string ToAllowlistEntry(string id) => ExtensionUtils.MakeChromeExtensionUrl(id);
    }

    public class FirefoxNativeManifestWriter : NativeManifestWriter
    {
        protected override string AllowlistFieldName => "allowed_extensions";
        protected override string ToAllowlistEntry(string id) => id;
    }

    public class EdgeNativeManifestWriter : ChromeNativeManifestWriter
    {
    }
}
