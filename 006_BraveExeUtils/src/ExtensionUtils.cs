using System;

namespace Utils
{
    public static class ExtensionUtils
    {
        public enum Browser
        {
            Chrome,
            Firefox,
            Edge,
            EdgeChromium,
            SecureBrowser,
            BrowserRouterChrome,
            // Other spellings used by 002 (IdentityProtectionMessageHandler).
            CHROME = Chrome, FIREFOX = Firefox, EDGE_CHROMIUM = EdgeChromium, SECURE_BROWSER = SecureBrowser
        }

        // The Secure Browser and the Browser Router's Chrome are Chrome builds: they take the Chrome value.
        public static T BrowserSwitch<T>(Browser browser, T chrome, T firefox, T edgeChromium)
        {
            switch (browser)
            {
                case Browser.Chrome:
                case Browser.SecureBrowser:
                case Browser.BrowserRouterChrome:
                    return chrome;
                case Browser.Firefox:
                    return firefox;
                case Browser.EdgeChromium:
                    return edgeChromium;
                default:
                    throw new InvalidOperationException($"Unsupported browser: {BrowserEnumToString(browser)}");
            }
        }

        public static Browser? BrowserStringToEnum(String browser)
        {
            switch (browser)
            {
                case "chrome": return Browser.Chrome;
                case "firefox": return Browser.Firefox;
                case "edge": return Browser.Edge;
                case "edgeChromium": return Browser.EdgeChromium;
                case "secureBrowser": return Browser.SecureBrowser;
                default: return null;
            }
        }

        public static String BrowserEnumToString(Browser browser)
        {
            switch (browser)
            {
                case Browser.Chrome: return "chrome";
                case Browser.Firefox: return "firefox";
                case Browser.Edge: return "edge";
                case Browser.EdgeChromium: return "edgeChromium";
                case Browser.SecureBrowser: return "secureBrowser";
                default: return "browserRouterChrome";
            }
        }

        public static String MakeChromeExtensionUrl(String extensionId)
        {
            return $"chrome-extension://{extensionId}/";
        }
    }
}
