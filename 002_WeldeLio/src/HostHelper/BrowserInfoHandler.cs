using System;

using Utils;

namespace WeldeLio
{
    /// <summary>
    /// Records which browser the extension reports and checks the extension ID it reports against
    /// the ID held in config.
    /// </summary>
    public class BrowserInfoHandler : IBrowserInfo
    {
        public ExtensionUtils.Browser? Browser { get; private set; }

        private IConfigObserverLib ConfigObsLib { get; }

        private bool StartedBySecureBrowser { get; }

        private const string ChromeUrlConfig = "Browser.SBX.Chrome.ExtensionID";
        private const string FirefoxUrlConfig = "Browser.SBX.State.FirefoxURLUUID";
        private const string EdgeChromiumUrlConfig = "Browser.SBX.EdgeChromium.ExtensionID";

        public BrowserInfoHandler(IConfigObserverLib configObsLib, bool startedBySecureBrowser)
        {
            ConfigObsLib = configObsLib;
            StartedBySecureBrowser = startedBySecureBrowser;
        }

        public void Handle(Utils.BrowserInfo browserInfo)
        {
            // If the helper (which was called by the secure browser) reports that the browser is not the secure browser, that is an error.
            string browser = browserInfo.Browser;
            if (StartedBySecureBrowser)
            {
                // Only "chrome" is rewritten. Any other value is logged as an error and kept as
                // reported.
                if (browser == "chrome")
                {
                    // The extension cannot tell the secure browser apart from chrome, so it reports chrome and it is corrected here.
                    browser = "secureBrowser";
                }
                else
                {
                    LogUtils.LogError($"The extension reports that it is in browser '{browser}' but the helper reports that it was started by the Secure Browser");
                }
            }
            // These are set before the empty-hostname return, so the browser is recorded even when
            // the ID check is skipped.
            LogUtils.Logger.Browser = browser;
            Browser = ExtensionUtils.BrowserStringToEnum(browser);
            // Only an exactly empty string returns early. A null hostname continues to the checks
            // below.
            if (browserInfo.URLHostname == "")
            {
                LogUtils.LogError("The extension has reported an empty extension ID, this might stop links from external applications opening in Firefox");
                return;
            }

            // Check the URL Hostname matches the Host Svr's expectation.
            Action chromeAndSecureBrowserConfigCheck = () =>
            {
                var configUrl = ConfigObsLib.GetStringProperty(ChromeUrlConfig);
                // An unset config value skips the comparison. Only a set value that differs is
                // logged.
                if (configUrl.HasValue && browserInfo.URLHostname != configUrl.Value)
                {
                    LogUtils.LogError($"The chrome extension ID reported by the extension is different from the value in config, links from external applications may not open correctly");
                }
            };
            Action edgeChromiumConfigCheck = () =>
            {
                var configUrl = ConfigObsLib.GetStringProperty(EdgeChromiumUrlConfig);
                if (!configUrl.HasValue)
                {
                    // Use the chrome one if the edge one is not set
                    configUrl = ConfigObsLib.GetStringProperty(ChromeUrlConfig);
                }
                if (configUrl.HasValue && browserInfo.URLHostname != configUrl.Value)
                {
                    LogUtils.LogError($"The Edge (Chromium) extension ID reported by the extension is different from the value in config, links from external applications may not open correctly");
                }
            };
            // The switch uses the corrected name, so a chrome report from the Secure Browser takes
            // the "secureBrowser" case.
            switch (browser)
            {
                case "chrome":
                    chromeAndSecureBrowserConfigCheck();        // Chrome
                    break;
                case "edgeChromium":
                    edgeChromiumConfigCheck();                  // Edge(Chromium)
                    break;
                case "secureBrowser":
                    chromeAndSecureBrowserConfigCheck();        // Secure Browser
                    break;
                // Every firefox report overwrites the stored value with the hostname just
                // received.
                case "firefox":
                    // Firefox extension ID is set dynamically and stored in config.
                    ConfigObsLib.SetStringProperty(FirefoxUrlConfig, browserInfo.URLHostname);
                    break;
                default:
                    LogUtils.LogError($"The extension has reported an unsupported browser to the helper: {browser}");
                    break;
            }
        }
    }
}
