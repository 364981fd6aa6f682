using ValneMex.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ValneMex.Alerts {
    /// <summary>
    /// Keeps an in-memory alert list in step with the .xevts files under the events folder; each
    /// alert's Id is its file path.
    /// </summary>
    public class XevtsAlerts {
        private const string kStrAttribute = "str";
        private const string kValueAttribute = "value";
        private const string kUrlAttribute = "url";
        private const string kTimeStampTag = "ucVMTimeStamp";
        private const string kAlertTypeTag = "ucVMAlert";
        private const string kAppTypeTag = "ucVMAppType";
        private const string kResponseTag = "ucVMResponse";
        private const string kInitiatedByTag = "InitiatedBy";
        private const string kDocFilePathTag = "ucVMDocFilePath";
        private const string kSHA256Tag = "SHA256";
        private const string kRemoteUrlTag = "ucVMRemoteURL";
        private const string kTriggerEventTag = "TriggerEvent";
        private const string kTypeCredentialProtection = "Credential Theft";

        // Exceptions only need to be shown once per session.
        private static HashSet<string> mLoadFailures = new HashSet<string>();

        private string mSecurityAlertsDir = "";
        private List<SecurityAlert> mAlertList = new List<SecurityAlert>();

        public XevtsAlerts() {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // LocalApplicationData is per user, so each user only sees alerts from their own
            // profile.
            this.mSecurityAlertsDir = Path.Combine(appData, "Bralara\\vSentry\\BrMVData\\Security\\Events");
        }

        /// <summary>
        /// Reads only the first element with this name. Throws when the element or the attribute is
        /// missing, and the caller turns that into a load failure.
        /// </summary>
        private static string GetRequiredAttribute(XmlDocument doc, string elementName, string attributeName) {
            XmlNodeList nodes = doc.GetElementsByTagName(elementName);

            if (nodes.Count == 0) {
                throw new Exception(string.Format("Unable to find attributes on element {0}", elementName));
            }

            XmlAttribute attrib = nodes[0].Attributes[attributeName];

            if (attrib == null) {
                throw new Exception(
                    string.Format("Unable to find attribute {0} on element {1}", attributeName, elementName));
            }

            return (attrib.Value);
        }

        /// <summary>
        /// Returns the default only when the element or the attribute is absent; an attribute that
        /// is present but empty yields "".
        /// </summary>
        private static string GetOptionalAttribute(XmlDocument doc, string elementName, string attributeName,
            string defaultValue) {
            XmlNodeList nodes = doc.GetElementsByTagName(elementName);

            if (nodes.Count == 0) {
                return (defaultValue);
            }

            XmlAttribute attrib = nodes[0].Attributes[attributeName];

            if (attrib == null) {
                return (defaultValue);
            }

            return (attrib.Value);
        }

        /// <summary>
        /// Reads every element with this name and skips missing or empty values; gives an empty
        /// list, never null.
        /// </summary>
        private static List<string> GetAttributeFromElements(XmlDocument doc, string elementName, string attributeName) {
            List<string> attributes = new List<string>();

            foreach (XmlNode node in doc.GetElementsByTagName(elementName)) {
                XmlAttribute attrib = node.Attributes[attributeName];

                if (attrib != null) {
                    string value = attrib.Value;

                    if (!string.IsNullOrEmpty(value)) {
                        attributes.Add(value);
                    }
                }
            }

            return (attributes);
        }

        private static XmlDocument GetXmlDocument(string file) {
            XmlDocument doc = new XmlDocument();

            byte[] fileBytes = CppLibs.ReadScrambledFile(file);

            // Avoid UTF8 decode by loading from memory instead of from file.
            doc.Load(new MemoryStream(fileBytes));

            return (doc);
        }

        private static SecurityAlert FromXevts(string xevtsFile) {
            // throws exception if failed.
            XmlDocument doc = GetXmlDocument(xevtsFile);

            string alertTimeStamp = GetRequiredAttribute(doc, kTimeStampTag, kValueAttribute);
            string alertApplicationType = GetRequiredAttribute(doc, kAppTypeTag, kStrAttribute);
            string alertType = GetRequiredAttribute(doc, kAlertTypeTag, kStrAttribute);
            // A missing response counts as Isolated, which the SecurityAlert constructor then
            // turns into localized text.
            string alertResponse = GetOptionalAttribute(doc, kResponseTag, kStrAttribute, SecurityAlert.kResponseIsolated);

            // AlertInitiatedBy can be null, "" or "USER" -- "USER" and null are for user-initiated alerts (hide_from_ui is false).
            string alertInitiatedBy = GetOptionalAttribute(doc, kInitiatedByTag, kStrAttribute, "");
            string alertFilePath = GetOptionalAttribute(doc, kDocFilePathTag, kStrAttribute, "");

            string alertFileHash = GetOptionalAttribute(doc, kSHA256Tag, kStrAttribute, "");

            // A trigger-event URL replaces the remote URL list; the remote URLs are read only when
            // it is absent or empty.
            string alertTriggerEvent = GetOptionalAttribute(doc, kTriggerEventTag, kUrlAttribute, "");
            List<string> alertUrls = new List<string>();
            if (!String.IsNullOrEmpty(alertTriggerEvent)) {
                alertUrls.Add(alertTriggerEvent);
            }
            else {
                alertUrls = GetAttributeFromElements(doc, kRemoteUrlTag, kStrAttribute);
            }
            List<ProcessInfo> alertProcesses = null; 

            SecurityAlert.DetectionType detectionType = SecurityAlert.DetectionType.SureClick;
            // Substring match: any alert type containing "Credential Theft" is forced to
            // Protected, whatever response the file holds.
            if (alertType.Contains(kTypeCredentialProtection)) {
                alertResponse = SecurityAlert.kResponseProtected;
                detectionType = SecurityAlert.DetectionType.CredentialProtection;
            }

            // The file path doubles as the Id that Refresh uses to match alerts to files. FileTime
            // is the write time that Refresh compares later.
            return (new SecurityAlert(xevtsFile,
                File.GetLastWriteTimeUtc(xevtsFile),
                alertTimeStamp, alertApplicationType, alertType, alertResponse,
                alertFilePath, alertFileHash, alertUrls, alertProcesses,
                detectionType) {
                Hidden = alertInitiatedBy != "" && alertInitiatedBy != "USER"
            });
        }

        // Returns true if a new alert is added.
        public bool Refresh() {
            // Set whenever the list changes, removals included, not only on additions.
            bool newAlertsAdded = false;

            try {
                var securityEventFiles = new List<string>();
                // A missing folder leaves the file list empty, so the pass below drops every
                // existing alert.
                if (!string.IsNullOrEmpty(this.mSecurityAlertsDir) && Directory.Exists(this.mSecurityAlertsDir)) {
                    securityEventFiles.AddRange(Directory.GetFiles(this.mSecurityAlertsDir, "*.xevts", SearchOption.AllDirectories));
                }

                // Go backwards so that we don't skip alert files as we remove.
                for (int iter = securityEventFiles.Count - 1; iter >= 0; iter--) {
                    string filePath = securityEventFiles[iter];

                    // Only do  this for "-info" files.
                    if (filePath.EndsWith("-info.xevts") && securityEventFiles.Contains(filePath.Replace("-info.xevts", ".xevts"))) {
                        securityEventFiles.RemoveAt(iter);

                        // And remove the old alert if it exists.
                        SecurityAlert securityEvent = mAlertList.FirstOrDefault(alert => alert.Id.Equals(filePath));
                        if (securityEvent != null) {
                            newAlertsAdded = true;
                            this.mAlertList.Remove(securityEvent);
                        }
                    }
                }

                // Go through the old alerts and remove the ones that no longer exist.
                // Also remove any that have been modified. We'll recreate them below.
                // Go backwards so that we don't skip alert objects as we remove.
                for (int iter = mAlertList.Count - 1; iter >= 0; iter--) {
                    // Runs after the -info pruning, so alerts from superseded -info files are
                    // already gone.
                    if (!securityEventFiles.Contains(mAlertList[iter].Id)) {
                        newAlertsAdded = true;

                        this.mAlertList.RemoveAt(iter);
                    }
                }

                // Go through the XEVTS files that we have and load new ones.
                // We cannot use the "before" count to see if there is a new one added because we catch exceptions while loading :(
                foreach (string filePath in securityEventFiles) {
                    bool existingAlert = false;

                    SecurityAlert securityEvent = this.mAlertList.FirstOrDefault(alert => alert.Id.Equals(filePath));

                    // Replace if the alert is already present but the file has been modified.
                    if (securityEvent != null) {
                        DateTime alertFileTime = File.GetLastWriteTimeUtc(filePath);

                        // Any difference in UTC write time, earlier or later, forces a reload.
                        if (securityEvent.FileTime != alertFileTime) {
                            this.mAlertList.Remove(securityEvent);

                            newAlertsAdded = true;
                        }
                        else {
                            existingAlert = true;
                        }
                    }

                    if (!existingAlert) {
                        try {
                            // If a modified file no longer parses, its old alert was already
                            // removed above and is not restored.
                            this.mAlertList.Add(FromXevts(filePath));

                            newAlertsAdded = true;
                        } catch (Exception e) {
                            // The set is static, so each path is logged once per process, but it
                            // is still retried on every Refresh.
                            if (!mLoadFailures.Contains(filePath)) {
                                Log.Error("Failed to load " + filePath + "\n" + e);
                                mLoadFailures.Add(filePath);
                            }
                        }
                    }
                }
            } catch (DirectoryNotFoundException) {
                // This is an expected failure: it indicates that there are no alerts.
            } catch (Exception e) {
                // this failure is unexpected but not terrible. Log it and continue.
                Log.Error("Unexpected error when getting security table list: " + e);
            }

            return newAlertsAdded;
        }

        /// <summary>
        /// Returns the live list, which later Refresh calls change in place.
        /// </summary>
        public List<SecurityAlert> List() {
            return (this.mAlertList);
        }
    }
}
