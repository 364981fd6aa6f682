/*
 * Updates the copied development manifest so that it carries the extension ID. Only the Firefox
 * writer changes the file; the Chrome writer, and Edge Chromium through inheritance, leave it as
 * copied.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utils;

namespace SetupQuaraDexExtension
{
    public class ManifestWriterFactory
    {
        public static IManifestWriter Get(ExtensionUtils.Browser browser)
        {
            return ExtensionUtils.BrowserSwitch<IManifestWriter>(
                browser,
                new ChromeManifestWriter(),
                new FirefoxManifestWriter(),
                new EdgeChromiumManifestWriter());
        }
    }

    public class ChromeManifestWriter : IManifestWriter
    {
        /// <summary>
        /// Writes nothing; the manifest stays exactly as copied.
        /// </summary>
        public void WriteManifest(string manifestPath, string extensionId)
        {
        }
    }

    public class FirefoxManifestWriter : IManifestWriter
    {
        public void WriteManifest(string manifestPath, string extensionId)
        {
            try
            {
                var manifest = JsonUtils.ReadJsonFile(manifestPath);
                
                // Update ID. Field name differs by manifest version.
                var manifestVersion = JsonUtils.ReadIntField(manifest, "manifest_version");
                // Maps manifest_version to the section that holds gecko.id: version 2 uses
                // applications and version 3 uses browser_specific_settings. Any other version
                // makes the indexer throw KeyNotFoundException, which the handler below logs and
                // rethrows.
                var idFieldByManifestVersion = new Dictionary<int, string>
                {
                    {
                        2, "applications"
                    },
                    {
                        3, "browser_specific_settings"
                    }
                };
                
                var applications = JsonUtils.ReadField(manifest, idFieldByManifestVersion[manifestVersion]);
                // For example, a version 3 manifest ends up with
                // browser_specific_settings.gecko.id set to extensionId, and the whole section is
                // written back before the file is saved.
                applications["gecko"]["id"] = extensionId;
                JsonUtils.WriteField(manifest, idFieldByManifestVersion[manifestVersion], applications);
                
                JsonUtils.WriteJsonFile(manifestPath, manifest);
            }
            catch (System.Exception e)
            {
                LogUtils.LogError(
                    string.Format("Failed to write manifest for extension: {0} at path: {1}", extensionId, manifestPath),
                    e,
                    "SetupQuaraDexExtension");

                throw;
            }
        }
    }

    public class EdgeChromiumManifestWriter : ChromeManifestWriter
    {
    }
}
