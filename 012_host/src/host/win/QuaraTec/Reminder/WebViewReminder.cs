using ValneMex;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Web;

namespace QuaraTec
{
    public abstract class WebViewReminder : IWebViewReminder
    {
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

        public abstract void RememberPopupShown(string id);
        public abstract void RememberPopupClosed(string id, bool remindLater);
    }
}
