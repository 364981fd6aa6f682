/*
 * Turns the raw fields of one security event into an alert ready for display. The constructor
 * parses the numeric timestamp, swaps known response codes for localized resource text, and picks
 * a source label and small icon by precedence: attached processes first, then a file name, then
 * the application type. The XEVTS loader in this document builds one alert per event file, using
 * the file path as Id and its last write time as FileTime. It sets Hidden after construction
 * through an object initializer.
 */
using ValneMex.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ValneMex.Alerts {
    public class SecurityAlert {
        public Int64 AlertTime { get; set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// The XEVTS loader stores the event file path here and finds existing alerts by exact
        /// match on it during a refresh.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// A refresh compares this with the file's current last write time; any difference causes
        /// the alert to be dropped and rebuilt.
        /// </summary>
        public DateTime FileTime { get; set; }

        public string AppType { get; set; }
        public string AlertType { get; set; }
        public string AlertResponse { get; set; }
        public List<string> AlertURLs { get; set; }
        public List<ProcessInfo> AlertProcesses { get; set; }
        public string AlertFilePath { get; set; }
        public string AlertFileName { get; set; }
        public string AlertFileHash { get; set; }
        public string AlertSource { get; set; }
        public string AlertSourceTooltip { get; set; }
        public BitmapSource AlertSourceTypeIcon { get; set; }
        public bool ShowSureClickIcon { get; set; }
        public bool ShowSureSenseIcon { get; set; }
        public bool ShowCredentialProtectionIcon { get; set; }
        public DetectionType AlertDetectionType { get; set; }

        public const string kResponseIsolated = "Isolated";
        public const string kResponseProtected = "Protected";
        public const string kResponseQuarantined = "Quarantined";
        public const string kResponseDetected = "Detected";

        /// <summary>
        /// The aliases share values with the first four members. For example, File and FileScanner
        /// both equal SureSenseFile, so the icon flags at the end of the constructor treat them the
        /// same.
        /// </summary>
        public enum DetectionType {
            SureClick,
            SureSenseFile,
            SureSenseProcess,
            CredentialProtection,
            FileScanner = SureSenseFile,
            File = SureSenseFile,
            ProtectionEngine = SureSenseProcess,
            Behavior = SureSenseProcess,
        }

        public SecurityAlert(string id, DateTime filetime, string timestamp, string appType, string alertType, string alertResponse,
                             string filePath, string fileHash, List<string> urls, List<ProcessInfo> processes, DetectionType detectionType) {
            Hidden = false;
            this.Id = id;
            this.FileTime = filetime;
            // Int64.Parse throws on a timestamp that is empty, not numeric or out of range, so no
            // alert is created for such input.
            this.AlertTime = Int64.Parse(timestamp);
            this.AlertType = alertType;
            this.AlertResponse = alertResponse;
            // Matching is exact and case-sensitive. A code outside the four constants, such as
            // "isolated" in lower case, is kept verbatim instead of being localized.
            if (alertResponse == kResponseIsolated) {
                this.AlertResponse = Properties.Resources.AlertResponse_Isolated;
            } else if (alertResponse == kResponseQuarantined) {
                this.AlertResponse = Properties.Resources.AlertResponse_Quarantined;
            } else if (alertResponse == kResponseDetected) {
                this.AlertResponse = Resources.AlertResponse_Detected;
            } else if (alertResponse == kResponseProtected) {
                this.AlertResponse = Resources.AlertResponse_Protected;
            } else {
                this.AlertResponse = alertResponse;
            }

            this.AlertFilePath = filePath;
            // For "C:\docs\a.pdf" this gives "a.pdf"; for an empty path it gives "", which steers
            // the source choice below to the app-type branch.
            this.AlertFileName = System.IO.Path.GetFileName(this.AlertFilePath);
            this.AlertFileHash = fileHash;
            // Null lists become empty ones so that the Count check below and any consumer can read
            // them without a null test.
            this.AlertURLs = urls ?? new List<string>();
            this.AlertProcesses = processes ?? new List<ProcessInfo>();
            this.AlertDetectionType = detectionType;

            // to reduce UX distraction, grab any normal-size file icon from the system
            Boolean kDoNotUseLargeIcon = false;

            // An alert with both processes and a file path takes this branch, so it shows the
            // behavioural label and exe icon and leaves AlertSourceTooltip unset.
            if (this.AlertProcesses.Count > 0) {
                this.AlertSource = Resources.AlertSource_BehaviouralProtection;
                this.AlertSourceTypeIcon = IconHelper.LoadIconBitmapSource(
                    IconHelper.IconType.ExeFile,
                    IconHelper.IconSize.SmallIcon);
            }
            else if (AlertFileName != "") {
                this.AlertSource = AlertFileName;
                this.AlertSourceTooltip = this.AlertFilePath;
                // For "a.pdf" the extension is ".pdf", and the icon comes from the app registered
                // for that extension.
                string ext = System.IO.Path.GetExtension(this.AlertFilePath);
                this.AlertSourceTypeIcon = IconHelper.GetAppIconForExtension(ext, kDoNotUseLargeIcon);
            }
            else {
                // The app type is matched exactly. Any other value gets the localized unknown
                // label and leaves AlertSourceTypeIcon unset.
                switch (appType) {
                    case "IE":
                        this.AlertSource = "Internet Explorer";
                        this.AlertSourceTypeIcon = IconHelper.GetBrowserIcon(
                            IconHelper.BrowserIconType.InternetExplorer,
                            kDoNotUseLargeIcon);

                        break;
                    case "CHROME":
                        this.AlertSource = "Google Chrome";
                        this.AlertSourceTypeIcon = IconHelper.GetBrowserIcon(
                            IconHelper.BrowserIconType.Chrome,
                            kDoNotUseLargeIcon);

                        break;
                    case "BR_CHROMIUM":
                        // The label and icon for this type depend on a boolean runtime property
                        // read through CppLibs each time an alert is constructed.
                        if (CppLibs.GetPropertyBoolean("Browser.ChromeShouldExtractIcon")) {
                            this.AlertSource = "Google Chrome";
                            this.AlertSourceTypeIcon = IconHelper.GetBrowserIcon(IconHelper.BrowserIconType.Chrome, kDoNotUseLargeIcon);
                        }
                        else {
                            this.AlertSource = "IXVEVO Sure Click Secure Browser";
                            this.AlertSourceTypeIcon = IconHelper.GetBrowserIcon(IconHelper.BrowserIconType.SecureBrowser, kDoNotUseLargeIcon);
                        }
                        break;

                    case "EDGE_CHROMIUM":
                        this.AlertSource = "Microsoft Edge";
                        this.AlertSourceTypeIcon = IconHelper.GetBrowserIcon(IconHelper.BrowserIconType.EdgeChromium, kDoNotUseLargeIcon);
                        break;

                    case "FIREFOX":
                        this.AlertSource = "Mozilla Firefox";
                        this.AlertSourceTypeIcon = IconHelper.GetBrowserIcon(IconHelper.BrowserIconType.Firefox, kDoNotUseLargeIcon);
                        break;

                    default:
                        this.AlertSource = Resources.Unknown;
                        break;
                }

                // The credential protection label replaces only the text chosen above; the browser
                // icon stays. It applies only when there are no processes and the file name is
                // empty.
                if (AlertDetectionType == DetectionType.CredentialProtection) {
                    this.AlertSource = Resources.AlertSource_CredentialProtection;
                }
            }
            // At most one flag is true. Aliases resolve to their base value, so Behavior sets
            // ShowSureSenseIcon.
            ShowSureClickIcon = (AlertDetectionType == DetectionType.SureClick);
            ShowSureSenseIcon = (AlertDetectionType == DetectionType.SureSenseFile || AlertDetectionType == DetectionType.SureSenseProcess);
            ShowCredentialProtectionIcon = (AlertDetectionType == DetectionType.CredentialProtection);
        }
    }
}
