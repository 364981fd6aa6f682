/*
 * Decides on a timer whether to show a statistics popup in a web view, and gathers the figures it
 * displays. The constructor starts a timer only when the product is activated, not an enterprise
 * product, not in demo mode, enabled by configuration and given a positive interval. Each tick
 * runs CheckReminder, which waits until the configured interval has passed since the last show,
 * collects current totals through GetCurrentOverallStats and compares them with the snapshot saved
 * at the previous show. If there is something to report and the runtime, Do Not Disturb state and
 * user presence allow it, ShowPopup writes the snapshot to the registry, resolves the popup page
 * URI and calls the show delegate. The host's later RememberPopupShown call persists the show time
 * and snapshot, which become the baseline for the next comparison.
 */
using ValneMex;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace QuaraTec
{
    /// <summary>
    /// Builds on WebViewReminder for CheckIdValid and GetReachablePopupUri. The host must call
    /// RememberPopupShown after it displays the popup, because only that call moves the schedule
    /// and the saved baseline forward.
    /// </summary>
    public class StatsReminder : WebViewReminder
    {
        /// <summary>
        /// Receives the validated popup id and the reachable page URI; ShowPopup invokes it from
        /// the thread running the check, after mCurrentStats has been set.
        /// </summary>
        public delegate void OnReminderShow(string id, Uri uri);

        /// <summary>
        /// One set of six counters, used both for running totals and for changes since the previous
        /// popup; ToJson and FromJson round-trip it through a dictionary keyed by the property
        /// names.
        /// </summary>
        private class StatsPopupData
        {
            public int SureClickAppsOpened { get; set; }
            public long SureSenseFilesScanned { get; set; }
            public int CredentialProtectionWebsitesOpened { get; set; }
            public int SureClickAlerts { get; set; }
            public int SureSenseAlerts { get; set; }
            public int CredentialProtectionAlerts { get; set; }

            /// <summary>
            /// True when any counter is above zero; an all-zero set, such as the one FromJson
            /// builds from null, counts as no data.
            /// </summary>
            public bool HasData()
            {
                return (SureClickAppsOpened > 0 || 
                    SureSenseFilesScanned > 0 || 
                    CredentialProtectionWebsitesOpened > 0 || 
                    SureClickAlerts > 0 || 
                    SureSenseAlerts > 0 ||
                    CredentialProtectionAlerts > 0);
            }

            public override string ToString()
            {
                return string.Format("SC Apps {0}, SS Files {1}, CP Sites {2}, SC Alerts {3}, SS Alerts {4}, CP Alerts {5}",
                    SureClickAppsOpened, SureSenseFilesScanned, CredentialProtectionWebsitesOpened, SureClickAlerts, SureSenseAlerts, CredentialProtectionAlerts );
            }

            /// <summary>
            /// Key strings shared by ToJson and FromJson, so renaming one changes both the saved
            /// format and which keys saved data is read from.
            /// </summary>
            private static string SureClickAppsOpenedName = "SureClickAppsOpened";
            private static string SureSenseFilesScannedName = "SureSenseFilesScanned";
            private static string CredentialProtectionWebsitesOpenedName = "CredentialProtectionWebsitesOpened";
            private static string SureClickAlertsName = "SureClickAlerts";
            private static string SureSenseAlertsName = "SureSenseAlerts";
            private static string CredentialProtectionAlertsName = "CredentialProtectionAlerts";

            public object ToJson()
            {
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj[SureClickAppsOpenedName] = SureClickAppsOpened;
                obj[SureSenseFilesScannedName] = SureSenseFilesScanned;
                obj[CredentialProtectionWebsitesOpenedName] = CredentialProtectionWebsitesOpened;
                obj[SureClickAlertsName] = SureClickAlerts;
                obj[SureSenseAlertsName] = SureSenseAlerts;
                obj[CredentialProtectionAlertsName] = CredentialProtectionAlerts;
                return obj;
            }

            /// <summary>
            /// Null input yields an all-zero set; otherwise each counter is read from its key, with
            /// only the file count kept as a long.
            /// </summary>
            public static StatsPopupData FromJson(Dictionary<string, object> dict)
            {
                if (dict == null) { return new StatsPopupData(); }

                StatsPopupData obj = new StatsPopupData();
                obj.SureClickAppsOpened = Value.AsInt(Value.Get(dict, SureClickAppsOpenedName));
                obj.SureSenseFilesScanned = Value.AsLong(Value.Get(dict, SureSenseFilesScannedName));
                obj.CredentialProtectionWebsitesOpened = Value.AsInt(Value.Get(dict, CredentialProtectionWebsitesOpenedName));
                obj.SureClickAlerts = Value.AsInt(Value.Get(dict, SureClickAlertsName));
                obj.SureSenseAlerts = Value.AsInt(Value.Get(dict, SureSenseAlertsName));
                obj.CredentialProtectionAlerts = Value.AsInt(Value.Get(dict, CredentialProtectionAlertsName));

                return obj;
            }
        }

        /// <summary>
        /// Snapshot taken at one check: the Unix time it was collected, which features were active,
        /// and the Recent and Total counters. It is saved as JSON in
        /// UserInteraction.LastStatsPopupData and read back as the baseline.
        /// </summary>
        private class OverallStatsPopupData
        {
            public int TimeCollected { get; set; }
            public bool SureClickActive { get; set; }
            public bool SureSenseActive { get; set; }
            public bool CredentialProtectionActive { get; set; }
            public StatsPopupData Recent { get; set; }
            public StatsPopupData Total { get; set; }

            /// <summary>
            /// Recent and Total start as empty sets so HasData and ToJson never meet a null.
            /// </summary>
            public OverallStatsPopupData()
            {
                Recent = new StatsPopupData();
                Total = new StatsPopupData();
            }

            public bool HasData()
            {
                return Recent.HasData() || Total.HasData();
            }

            public override string ToString()
            {
                return string.Format("TimeCollected: {0}\r\nSCActive: {1}\r\nSSActive: {2}\r\nCPActive: {3}\r\nRecent: {4}\r\nTotal: {5}",
                    TimeCollected, SureClickActive, SureSenseActive, CredentialProtectionActive, Recent, Total);
            }

            private static string TimeCollectedName = "TimeCollected";
            private static string SureClickActiveName = "SureClickActive";
            private static string SureSenseActiveName = "SureSenseActive";
            private static string CredentialProtectionActiveName = "CredentialProtectionActive";
            private static string RecentName = "Recent";
            private static string TotalName = "Total";

            public object ToJson()
            {
                Dictionary<string, object> obj = new Dictionary<string, object>();
                obj[TimeCollectedName] = TimeCollected;
                obj[SureClickActiveName] = SureClickActive;
                obj[SureSenseActiveName] = SureSenseActive;
                obj[CredentialProtectionActiveName] = CredentialProtectionActive;
                obj[RecentName] = Recent.ToJson();
                obj[TotalName] = Total.ToJson();
                return obj;
            }

            /// <summary>
            /// An empty string, a non-dictionary root, a missing Recent or Total dictionary, or any
            /// exception yields a default snapshot with TimeCollected 0 and no data, which
            /// GetCurrentOverallStats treats as having no baseline.
            /// </summary>
            public static OverallStatsPopupData FromJson(string jsonStr)
            {
                if (string.IsNullOrEmpty(jsonStr)) { return new OverallStatsPopupData();  }

                try
                {
                    Dictionary<string, object> dict = new JsonParser(jsonStr).Parse() as Dictionary<string, object>;
                    if (dict == null) { Log.Error("Overall stats data is not a dictionary"); return new OverallStatsPopupData(); }

                    int timeCollected = Value.AsInt(Value.Get(dict, TimeCollectedName));
                    bool sureClickActive = Value.AsBool(Value.Get(dict, SureClickActiveName));
                    bool sureSenseActive = Value.AsBool(Value.Get(dict, SureSenseActiveName));
                    bool credentialProtectionActive = Value.AsBool(Value.Get(dict, CredentialProtectionActiveName));

                    Dictionary<string, object> recentDict = Value.Get(dict, RecentName) as Dictionary<string, object>;
                    if (recentDict == null) { Log.Error("Recent stats data is not a dictionary"); return new OverallStatsPopupData(); }
                    StatsPopupData recent = StatsPopupData.FromJson(recentDict);

                    Dictionary<string, object> totalDict = Value.Get(dict, TotalName) as Dictionary<string, object>;
                    if (totalDict == null) { Log.Error("Total stats data is not a dictionary"); return new OverallStatsPopupData(); }
                    StatsPopupData total = StatsPopupData.FromJson(totalDict);

                    return new OverallStatsPopupData()
                    {
                        TimeCollected = timeCollected,
                        SureClickActive = sureClickActive,
                        SureSenseActive = sureSenseActive,
                        CredentialProtectionActive = credentialProtectionActive,
                        Recent = recent,
                        Total = total
                    };
                }
                catch (Exception e)
                {
                    Log.Error("Exception parsing stats popup data: " + e.Message);
                }

                return new OverallStatsPopupData();
            }
        }

        /// <summary>
        /// Created only when every constructor check passes; otherwise it stays null and no timed
        /// checks run.
        /// </summary>
        private Timer mTimer;
        /// <summary>
        /// Snapshot handed from ShowPopup to RememberPopupShown, which saves it as the next
        /// baseline; it stays null until ShowPopup reaches the show delegate.
        /// </summary>
        private OverallStatsPopupData mCurrentStats;
        private OnReminderShow mShowReminder;
        private IUserPresenceTracker mUserPresenceTracker;

        public StatsReminder(OnReminderShow showReminder, IUserPresenceTracker userPresenceTracker)
        {
            mShowReminder = showReminder;
            mUserPresenceTracker = userPresenceTracker;

            // Each early return below leaves mTimer unset, so the reminder stays off for the life
            // of this object.
            if (!CppLibs.IsProductActivated())
            {
                Log.Debug("Product is not activated");
                return;
            }

            if (CppLibs.IsEnterpriseProduct())
            {
                Log.Debug("Disabled for enterprise product");
                return;
            }

            if (CppLibs.IsRetailDemoMode())
            {
                Log.Debug("Disabled in demo mode");
                return;
            }

            bool enableStatsPopup = CppLibs.GetPropertyBoolean("UserInteraction.EnableStatsPopup");
            if (!enableStatsPopup)
            {
                Log.Debug("Disabled by config");
                return;
            }

            // config value is in minutes
            int checkInterval = CppLibs.GetPropertyInteger("UserInteraction.StatsPopupCheckInterval") * 60;
            // A zero or negative interval setting turns the popup off.
            if (checkInterval <= 0)
            {
                Log.Debug("Disabled by check interval");
                return;
            }

            int checkDelay = CppLibs.GetPropertyInteger("UserInteraction.StatsPopupCheckDelay") * 60;
            long periodSecs = 15 * 60; // Repeat every 15 minutes

            // The delay is also in minutes: a delay setting of 10 gives 600 s, so the first check
            // fires 600000 ms after construction and later checks every 900000 ms. The checked
            // products throw OverflowException rather than wrap.
            mTimer = new Timer(CheckReminderCallback, null, checked(checkDelay * 1000), checked(periodSecs * 1000));
        }

        /// <summary>
        /// Timer entry point; it starts the async check without waiting for it.
        /// </summary>
        public void CheckReminderCallback(object o)
        {
            CheckReminder();
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its exceptions; the catch below logs
        /// every failure, including OverflowException from the checked conversions.
        /// </summary>
        private async void CheckReminder()
        {
            try
            {
                // Skips this tick while a web view popup is already open; a later tick tries
                // again.
                if (WebViewDialog.IsPopupOpen()) { return; }

                // Unix seconds as an int, the same form in which the show times are stored as
                // integer properties.
                int timeNow = checked((int)Helpers.DateTimeToUnixTime(DateTime.UtcNow));

                int lastTimeShown = CppLibs.GetPropertyInteger("UserInteraction.LastStatsPopupShownTime");
                // Re-read on every tick, so a changed interval setting applies without restarting.
                int checkInterval = CppLibs.GetPropertyInteger("UserInteraction.StatsPopupCheckInterval") * 60;

                // A stored show time of 0 means none is recorded. With an interval of 1440 minutes
                // (86400 s) and a first-check time 3600 s ago, 3600 < 86400, so now is stored as
                // the last show time and the first popup waits a further 86400 s; a first-check
                // time older than the interval lets the popup show on this tick.
                if (lastTimeShown == 0)
                {
                    int firstTime = CppLibs.GetPropertyInteger("UserInteraction.FirstCustomPopupCheckTime");
                    if (firstTime == 0 || timeNow - firstTime < checkInterval)
                    {
                        Log.Debug("Delaying initial stats popup for new install");
                        CppLibs.SetProperty("UserInteraction.LastStatsPopupShownTime", timeNow, CppLibs.PropertyType.LOCAL);
                        lastTimeShown = timeNow;
                    }
                }
                
                // Until the interval has passed since the last show, real or recorded above,
                // nothing else is read or collected.
                if (timeNow - lastTimeShown < checkInterval) { return; }

                // The baseline is the snapshot saved when the previous popup was shown; with none
                // saved it is an empty snapshot.
                OverallStatsPopupData prevData = OverallStatsPopupData.FromJson(CppLibs.GetPropertyString("UserInteraction.LastStatsPopupData"));
                OverallStatsPopupData currentData = GetCurrentOverallStats(timeNow, prevData);

                Log.Debug("Prev stats: " + prevData.ToString());
                Log.Debug("Current stats: " + currentData.ToString());

                // With nothing to report, the show time is still moved to now, so the next attempt
                // waits a full interval instead of collecting statistics every 15 minutes.
                if (!prevData.HasData() && !currentData.HasData())
                {
                    CppLibs.SetProperty("UserInteraction.LastStatsPopupShownTime", timeNow, CppLibs.PropertyType.LOCAL);
                    return;
                }

                // These three gates return without touching the show time, so a missing runtime,
                // Do Not Disturb or an absent user only defers the popup to a later tick.
                if (!CppLibs.HasRequiredWebView2Runtime())
                {
                    Log.Error("Failed to find webview runtime installation");
                    return;
                }

                if (!CppLibs.IsToastNotificationAllowed())
                {
                    Log.Debug("Not showing popup because of Do Not Disturb state");
                    return;
                }

                if (!mUserPresenceTracker.IsUserPresent())
                {
                    Log.Debug("Not showing popup because user is not present");
                    return;
                }

                // The bool result is not used; when ShowPopup fails the show time is unchanged and
                // the next tick retries.
                await ShowPopup(currentData);
            }
            catch (Exception e)
            {
                Log.Error("Exception from CheckReminder(): " + e.Message);
            }
        }

        /// <summary>
        /// Reads current totals from the device and scanning services, a property and the alert
        /// list. It then derives Recent against prevData: counters as clamped differences from the
        /// previous totals, alerts as those stamped after the previous collection time.
        /// </summary>
        private static OverallStatsPopupData GetCurrentOverallStats(int timeCollected, OverallStatsPopupData prevData)
        {
            // Alerts whose Unix time is strictly greater than this count as recent; 0 makes every
            // alert recent.
            int prevTime = prevData != null ? prevData.TimeCollected : 0;

            // Determine which products are active
            bool sureClickActive = !CppLibs.IsIsolationPassive();
            bool sureSenseActive = Utils.ShowSureSenseIntegration();
            bool credentialProtectionActive = Utils.ShowCredentialProtectionIntegration(CppLibs.IsProProduct());

            // Gather all the statistics
            int sureClickAppsOpened = 0;
            using (DeviceServiceSM ssm = new DeviceServiceSM(DeviceServiceSM.PollThread.BrowserMonitor))
            {
                ssm.Fetch();
                BrCumulativeVMStats cumulativeVMStats = ssm.BrGetCumulativeVMStats();
                // Documents plus pages opened, as cumulative counts from the service; the checked
                // cast throws if the sum exceeds int, and CheckReminder logs that.
                sureClickAppsOpened = checked((int)(cumulativeVMStats.DocsOpened + cumulativeVMStats.PagesOpened));
            }

            long sureSenseFilesScanned = 0;
            int sureSenseAlerts = 0;
            int sureSenseAlertsRecent = 0;
            using (SureSenseInterfaceService sureSense = new SureSenseInterfaceService())
            {
                sureSense.Fetch();
                sureSenseFilesScanned = sureSense.TotalFilesScanned();
                var quarantineInfo = sureSense.GetQuarantineInfo();
                var behProtectionInfo = sureSense.GetBehaviouralProtectionInfo();
                // Total scanning alerts are the quarantine entries plus the behavioural-protection
                // entries. Their timestamps are Windows file times, converted to Unix seconds for
                // comparison with prevTime.
                sureSenseAlerts = quarantineInfo.Count + behProtectionInfo.Count;
                foreach( var x in quarantineInfo)
                {
                    long time = Helpers.DateTimeToUnixTime(DateTime.FromFileTimeUtc(x.Timestamp));
                    if (time > prevTime) { sureSenseAlertsRecent++; }
                }
                foreach (var x in behProtectionInfo)
                {
                    long time = Helpers.DateTimeToUnixTime(DateTime.FromFileTimeUtc(x.Timestamp));
                    if (time > prevTime) { sureSenseAlertsRecent++; }
                }
            }

            // A cumulative count read directly from a property rather than from a service.
            int credentialProtectionWebsitesOpened = CppLibs.GetPropertyInteger("Phishing.Report.Stats.Total");

            int sureClickAlerts = 0;
            int sureClickAlertsRecent = 0;
            int credentialProtectionAlerts = 0;
            int credentialProtectionAlertsRecent = 0;
            ValneMex.Alerts.XevtsAlerts alerts = new ValneMex.Alerts.XevtsAlerts();
            alerts.Refresh();
            // Hidden alerts are skipped. Because of the else-if, an alert flagged with both icons
            // counts only under SureClickAlerts.
            foreach(var x in alerts.List())
            {
                if (x.Hidden) { continue; }
                long time = Helpers.DateTimeToUnixTime(DateTime.FromFileTimeUtc(x.AlertTime));
                if (x.ShowSureClickIcon)
                {
                    ++sureClickAlerts;
                    if (time > prevTime) { ++sureClickAlertsRecent; }
                }
                else if (x.ShowCredentialProtectionIcon) 
                {
                    ++credentialProtectionAlerts;
                    if (time > prevTime) { ++credentialProtectionAlertsRecent; }
                }
            }

            // Totals start as the current counts; the three alert totals are replaced below when a
            // baseline exists.
            StatsPopupData currentTotal = new StatsPopupData()
            {
                SureClickAppsOpened = sureClickAppsOpened,
                SureSenseFilesScanned = sureSenseFilesScanned,
                CredentialProtectionWebsitesOpened = credentialProtectionWebsitesOpened,
                SureClickAlerts = sureClickAlerts,
                SureSenseAlerts = sureSenseAlerts,
                CredentialProtectionAlerts = credentialProtectionAlerts
            };

            StatsPopupData currentRecent = null;
            // Without a baseline Recent is all zeros, so the first popup shows only totals.
            if (prevData == null || !prevData.HasData())
            {
                currentRecent = new StatsPopupData();
            }
            else
            {
                // Counters are differences from the previous totals, floored at zero: a previous
                // 120 apps and a current 40, as after a counter restart, gives 0 rather than -80.
                currentRecent = new StatsPopupData()
                {
                    SureClickAppsOpened = Math.Max(0, sureClickAppsOpened - prevData.Total.SureClickAppsOpened),
                    SureSenseFilesScanned = Math.Max(0, sureSenseFilesScanned - prevData.Total.SureSenseFilesScanned),
                    CredentialProtectionWebsitesOpened = Math.Max(0, credentialProtectionWebsitesOpened - prevData.Total.CredentialProtectionWebsitesOpened),

                    SureClickAlerts = sureClickAlertsRecent,
                    SureSenseAlerts = sureSenseAlertsRecent,
                    CredentialProtectionAlerts = credentialProtectionAlertsRecent
                };

                // Alert totals grow by the recent count instead of taking the current list size,
                // so alerts that have since left the list stay counted: a previous total of 5 with
                // 2 new alerts gives 7 even if the list now holds 3.
                currentTotal.SureClickAlerts = checked(prevData.Total.SureClickAlerts + sureClickAlertsRecent);
                currentTotal.SureSenseAlerts = checked(prevData.Total.SureSenseAlerts + sureSenseAlertsRecent);
                currentTotal.CredentialProtectionAlerts = checked(prevData.Total.CredentialProtectionAlerts + credentialProtectionAlertsRecent);
            }
  
            return new OverallStatsPopupData() { TimeCollected = timeCollected,SureClickActive = sureClickActive, SureSenseActive = sureSenseActive, CredentialProtectionActive = credentialProtectionActive, Recent = currentRecent, Total = currentTotal };
        }

        /// <summary>
        /// Publishes the snapshot as JSON in a per-user registry value, checks the configured popup
        /// id, confirms the page is reachable, then hands id and URI to the show delegate. It
        /// returns false at the first step that fails.
        /// </summary>
        private async Task<bool> ShowPopup(OverallStatsPopupData currentStats)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\Local Settings\\Software\\Bralara\\vSentry\\State\\PopupData"))
                {
                    // CreateSubKey opens the key or creates it; the null check covers the case
                    // where no key comes back.
                    if (key != null)
                    {
                        key.SetValue("MonthlyStats", JsonSerialiser.Serialise(currentStats.ToJson()));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to write registry value for stats popup - " + e.Message);
                return false; 
            }

            string statsId = CppLibs.GetPropertyString("UserInteraction.StatsPopupId");
            // The id must be non-empty and made only of hex digits and hyphens, as CheckIdValid
            // requires, because it is placed in the page URL path.
            if(string.IsNullOrEmpty(statsId) || !CheckIdValid(statsId))
            {
                Log.Error("Stats popup has invalid id: " + statsId);
                return false;
            }

            // Null when the URL cannot be built or a HEAD request to it does not succeed; the
            // popup is then skipped for this tick.
            Uri uri = await GetReachablePopupUri(statsId);
            if (uri == null)
            {
                return false;
            }

            // Stored before the delegate runs, so a RememberPopupShown call made during or after
            // it saves these numbers.
            mCurrentStats = currentStats;

            mShowReminder(statsId, uri);

            return true;
        }


        /// <summary>
        /// Called by the host once the popup is displayed. It restarts the interval and saves
        /// mCurrentStats as the baseline, so the next Recent figures cover only what happened after
        /// this snapshot was collected.
        /// </summary>
        public override void RememberPopupShown(string id)
        {
            try
            {
                long timeNow = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
                CppLibs.SetProperty("UserInteraction.LastStatsPopupShownTime", checked((int)timeNow), CppLibs.PropertyType.LOCAL);

                // Skipped when no snapshot has been prepared, leaving the earlier baseline in
                // place.
                if (mCurrentStats != null)
                {
                    CppLibs.SetProperty("UserInteraction.LastStatsPopupData", JsonSerialiser.Serialise(mCurrentStats.ToJson()), CppLibs.PropertyType.LOCAL);
                }
            }
            catch (Exception e)
            {
                // Failures, including an OverflowException from the checked cast, are logged and
                // leave the stored values unchanged.
                Log.Error("Failed to write registry value for popup '" + id + "' - " + e.Message);
            }
        }

        /// <summary>
        /// Closing the popup does not affect the schedule, which depends only on
        /// RememberPopupShown.
        /// </summary>
        public override void RememberPopupClosed(string id, bool remindAgain)
        {
        }
    }
}
