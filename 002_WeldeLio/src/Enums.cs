/*
 * Two explicitly numbered error codes, for browser-launch and trust-download failures.
 */
using Utils;
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public enum ChragError
    {
        LaunchBrowserFailed = 2,
        TrustDownloadFailed = 3
    }
}
