/*
 * Copies URL, file path and hash details from an alert for binding, and looks up the threat name
 * for its hash.
 */
using ValneMex.Alerts;
using IXVEVO.SecurityDashboard.Sdk.Services.Alerts;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;

namespace IXVEVO.SecurityDashboard.KryptonModules.Alerts
{
    internal class KryptonAlertViewModel
    {
        public string URL { get; set; }
        public List<string> URLs { get; set; }
        public string FilePath { get; set; }
        public string FileHash { get; set; }
        public string ThreatName { get; set; }

        public KryptonAlertViewModel(KryptonAlert alert, IKryptonAlertService kryptonAlertService)
        {
            URLs = alert.Details.AlertURLs;
            // FirstOrDefault gives null when the URL list is empty.
            URL = URLs.FirstOrDefault();
            FilePath = alert.Details.AlertFilePath;
            FileHash = alert.Details.AlertFileHash;
            // GetThreatName can block this constructor for up to ten seconds while the device
            // service is not ready.
            ThreatName = kryptonAlertService.GetThreatName(FileHash);
        }
    }
}
