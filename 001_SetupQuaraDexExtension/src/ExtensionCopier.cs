/*
 * Copies the extension source tree into the development install folder for one browser.
 * ExtensionCopierFactory picks the copier by browser. The shared base method clears the
 * destination, copies the common tree and strips the per-browser subfolders, then lets the
 * subclass copy its own subfolder on top. Edge Chromium reuses the Chrome layout.
 */
using System;
using Utils;

namespace SetupQuaraDexExtension
{
    public class ExtensionCopierFactory
    {
        public static IExtensionCopier Get(ExtensionUtils.Browser browser)
        {
            return ExtensionUtils.BrowserSwitch<IExtensionCopier>(
                browser,
                new ChromeExtensionCopier(),
                new FirefoxExtensionCopier(),
                new EdgeChromiumExtensionCopier());
        }
    }

    public abstract class ExtensionCopier : IExtensionCopier
    {
        public void CopyExtension(string srcExtensionPath, string dstExtensionPath, string extensionId)
        {
            try
            {
                // Clearing first means no files from an earlier copy survive. Both browser
                // subfolders are then removed from the copy, so only the selected browser's files,
                // copied next into the root, remain.
                FileUtils.DeleteDirectoryIfExists(dstExtensionPath);
                FileUtils.CopyDirectory(srcExtensionPath, dstExtensionPath);
                FileUtils.DeleteDirectoryIfExists(PathUtils.JoinPaths(dstExtensionPath, "chrome"));
                FileUtils.DeleteDirectoryIfExists(PathUtils.JoinPaths(dstExtensionPath, "firefox"));
                CopyBrowserSpecificFiles(srcExtensionPath, dstExtensionPath);
            }
            catch (Exception e)
            {
                LogUtils.LogError(
                    string.Format(
                        "Failed to copy extension id: {0} from {1} -> {2}",
                        extensionId,
                        srcExtensionPath,
                        dstExtensionPath),
                    e,
                    "SetupQuaraDexExtension");
                
                // The failure is logged with the ID and both paths, then rethrown unchanged so
                // that Main's handler exits with code 1.
                throw;
            }
        }

        protected abstract void CopyBrowserSpecificFiles(
            string srcExtensionPath,
            string dstExtensionPath);
    }

    public class ChromeExtensionCopier : ExtensionCopier
    {
        protected override void CopyBrowserSpecificFiles(string srcExtensionPath, string dstExtensionPath)
        {
            FileUtils.CopyDirectory(PathUtils.JoinPaths(srcExtensionPath, "chrome"), dstExtensionPath);
        }
    }

    public class FirefoxExtensionCopier : ExtensionCopier
    {
        protected override void CopyBrowserSpecificFiles(string srcExtensionPath, string dstExtensionPath)
        {
            FileUtils.CopyDirectory(PathUtils.JoinPaths(srcExtensionPath, "firefox"), dstExtensionPath);
        }
    }

    public class EdgeChromiumExtensionCopier : ChromeExtensionCopier
    {
    }
}
