/*
 * Translates between the string or enum values used elsewhere and the identifiers used in
 * identity-protection messages. A list-category string becomes a page category, and a browser enum
 * becomes a short application name. Both methods are stateless static helpers, and each falls back
 * to a catch-all value for anything it does not match.
 */
using WeldeLio;
using ChromeHostManager;
using ConfigNamespace;

namespace WeldeLio
{
    public class BEAIdentityProtectionUtils
    {
        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including an empty or null one,
        /// reaches the default case and yields Unknown.
        /// </summary>
        public static PhishingCategoryResponseV22Message.IPPageCategory ParseCategoryString(string category)
        {
            switch (category)
            {
                case "whiteList":
                    {
                        return PhishingCategoryResponseV22Message.IPPageCategory.Allowed;
                    }
                case "blackList":
                    {
                        return PhishingCategoryResponseV22Message.IPPageCategory.Blocked;
                    }
                case "userAllowed":
                    {
                        return PhishingCategoryResponseV22Message.IPPageCategory.UserAllowed;
                    }
                default:
                    {
                        return PhishingCategoryResponseV22Message.IPPageCategory.Unknown;
                    }
            }
        }

        /// <summary>
        /// A null browser and any enum value without a case both fall through to "unknown". Note
        /// that Edge maps to "msedge", not "edge".
        /// </summary>
        public static string GetAppType(Utils.ExtensionUtils.Browser? browser)
        {
            if (browser != null)
            {
                switch (browser)
                {
					case Utils.ExtensionUtils.Browser.Chrome:
					{
						return "chrome";
					}
					case Utils.ExtensionUtils.Browser.Firefox:
					{
						return "firefox";
					}
					case Utils.ExtensionUtils.Browser.Edge:
					{
						return "msedge";
					}
					case Utils.ExtensionUtils.Browser.BrowserRouterChrome:
					{
						return "brchrome";
					}
                }
            }
            
            return "unknown";
        }
    }
}
