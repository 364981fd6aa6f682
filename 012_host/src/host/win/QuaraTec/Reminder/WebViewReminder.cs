using ValneMex;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Web;

namespace QuaraTec
{
    /// <summary>
    /// Base for popups shown as web pages; builds and checks the page URL.
    /// </summary>
    public abstract class WebViewReminder : IWebViewReminder
    {
        /// <summary>
        /// Only hex digits and hyphens are allowed, which keeps ids plain in a URL path. An empty
        /// string never matches because of +.
        /// </summary>
        private static Regex ValidIdChars = new Regex("^[a-fA-F0-9-]+$");

        public static bool CheckIdValid(string id)
        {
            return ValidIdChars.IsMatch(id);
        }

        public static string EncodeForUrl(string str)
        {
            // For some reason HttpUtility.UrlEncode() replaces %20 with + - so change it back
            return HttpUtility.UrlEncode(str).Replace("+", "%20");
        }

        /// <summary>
        /// Sends a HEAD request. Any non-2xx status, network error or other exception is logged and
        /// gives false.
        /// </summary>
        public static async Task<bool> CheckSiteFound(Uri uri)
        {
            try
            {
                using (HttpClient http = new HttpClient()) {

                    var httpResponse = await http.SendAsync(new HttpRequestMessage(HttpMethod.Head, uri));
                    httpResponse.EnsureSuccessStatusCode();

                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get " + uri.ToString() + " - " + e.Message);
            }

            return false;
        }

        // The popup's page on the popup site, or null when its URL is not valid or the site cannot be reached
        protected static async Task<Uri> GetReachablePopupUri(string id)
        {
            // Language
            string language = Properties.Resources.CustomPopupLanguage;

            // Should we use the staging site
            bool useStaging = CppLibs.GetPropertyBoolean("UserInteraction.CustomPopupUseStagingSite");

            // Target site
            string urlStr = useStaging ? "https://popup-help.staging.example" : "https://popup-help.example";

            // Add popup details
            urlStr += "/popups/v1/" + EncodeForUrl(id) + "/" + EncodeForUrl(language) + "/page.html";

            // Fails only if the assembled string is not an absolute URI; reachability is checked
            // separately below.
            if (!Uri.TryCreate(urlStr, UriKind.Absolute, out Uri uri))
            {
                Log.Error("Custom popup URL is not valid: '" + urlStr + "'");
                return null;
            }

            // Check site is reachable
            if (!await CheckSiteFound(uri))
            {
                Log.Error("Custom popup URL is not accessible: '" + urlStr + "'");
                return null;
            }

            return uri;
        }

        public abstract void RememberPopupShown(string id);
        public abstract void RememberPopupClosed(string id, bool remindLater);
    }
}
