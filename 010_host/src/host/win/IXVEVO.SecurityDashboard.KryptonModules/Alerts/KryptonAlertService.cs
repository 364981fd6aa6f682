/*
 * Turns XevtsAlerts records into host alerts, split between the SureClick and
 * credential-protection modules, and resolves threat names from file hashes. Start creates and
 * fetches a DeviceServiceSM, releases the mStarted gate, then subscribes to the fast timer tick.
 * Once the product is activated, each tick refreshes alerts the first time and afterwards only
 * while the console window is open. GetThreatName waits on the gate, so it only uses the device
 * service after Start has fetched it.
 */
using ValneMex;
using ValneMex.Alerts;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services.Alerts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace IXVEVO.SecurityDashboard.KryptonModules.Alerts
{
    public sealed class KryptonAlertService : IStartWhenHostReady, IKryptonAlertService
    {
        private readonly IAlertService mAlertService;
        private readonly IConsoleWindowService mConsoleWindowService;
        private readonly ITimerService mTimerService;
        private DeviceServiceSM mDeviceService;
        private XevtsAlerts mXevtsAlerts;
        /// <summary>
        /// Start signals this once, after the device service is fetched. Nothing resets it, so
        /// later waits return immediately.
        /// </summary>
        private ManualResetEvent mStarted = new ManualResetEvent(false);
        /// <summary>
        /// Lets the first activated tick refresh alerts even when the console is closed.
        /// </summary>
        private bool mFirstUpdate = true;

        public KryptonAlertService(IAlertService alertService, IAlertViewModelManager viewModelManager, IConsoleWindowService consoleWindowService, ITimerService timerService)
        {
            mAlertService = alertService;
            mConsoleWindowService = consoleWindowService;
            mTimerService = timerService;
            viewModelManager.RegisterAlertViewModel<KryptonAlert, KryptonAlertViewModel>();
        }

        public void Start()
        {
            if (KryptonUtils.AllowModuleToRun() == false)
            {
                return;
            }

            // Set is called after Fetch so that callers waiting in GetThreatName find a fetched
            // service. XevtsAlerts and the tick handler are set up only after that.
            mDeviceService = new DeviceServiceSM(DeviceServiceSM.PollThread.PollSMinProcess);
            mDeviceService.Fetch();
            mStarted.Set();
            mXevtsAlerts = new XevtsAlerts();
            mTimerService.OnFastTick += Timer_OnTick;
            Log.Info("KryptonAlertService started");
        }

        private void Timer_OnTick(object sender, EventArgs e)
        {
            // Nothing refreshes until the product is activated, and mFirstUpdate stays true until
            // then, so the first activated tick refreshes whether or not the console is open.
            if (CppLibs.IsProductActivated() == false)
            {
                return;
            }

            if (mFirstUpdate == false && mConsoleWindowService.ConsoleOpen() == false)
            {
                return;
            }

            UpdateXevtsAlerts();
            mFirstUpdate = false;
        }

        public void UpdateAlerts(SdkIdentifier sdkIdentifier, IEnumerable<IAlert> alerts)
        {
            mAlertService.UpdateAlerts(sdkIdentifier, alerts);
        }

        /// <summary>
        /// This cache is static, so every instance shares it and it lasts for the whole process.
        /// Entries are never removed, so a hash already seen is answered without calling the device
        /// service.
        /// </summary>
        private static Dictionary<string,string> mThreatNames = new();
        public string GetThreatName(string hash)
        {
            // Waits up to 10000 ms, which is ten seconds. If Start returned early, the gate is
            // never set, so every call waits the full time and returns an empty string, which is
            // not cached.
            if (mStarted.WaitOne(10000) == false)
            {
                Log.Error("Timed-out waiting for device service");
                return "";
            }

            if (mThreatNames.ContainsKey(hash))
            {
                return mThreatNames[hash];
            }

            var threatName = mDeviceService.BrGetThreatName(hash);
            mThreatNames[hash] = threatName;
            return threatName;
        }

        /// <summary>
        /// Returns without calling UpdateAlerts when Start never created XevtsAlerts or when
        /// Refresh reports false.
        /// </summary>
        public void UpdateXevtsAlerts()
        {
            if (mXevtsAlerts == null)
            {
                return;
            }

            if (mXevtsAlerts.Refresh() == false)
            {
                return;
            }

            var componentIcon1 = "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureClickAlert.png";
            var productIcon1 = "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureClickAlert_HC.png";
            var componentIcon2 = "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPCredentialProtectionAlert.png";
            var productIcon2 = "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPCredentialProtectionAlert_HC.png";
            var threatsPage = Resources.Resources.AlertFilter_Threats;

            var alerts1 = new ObservableCollection<IAlert>();
            var alerts2 = new ObservableCollection<IAlert>();

            var alerts = mXevtsAlerts.List();
            foreach (var securityAlert in alerts)
            {
                // AlertTime is a Windows file time, a count of 100-nanosecond intervals since 1601
                // UTC, and is converted here to a UTC DateTime.
                var alertTime = DateTime.FromFileTimeUtc(securityAlert.AlertTime);
                // Hidden alerts are dropped. A visible alert with both icon flags goes only to the
                // SureClick list, and one with neither flag is not passed on at all.
                if (securityAlert.Hidden == false)
                {
                    if (securityAlert.ShowSureClickIcon)
                    {
                        alerts1.Add(new KryptonAlert(alertTime, new AlertSource(securityAlert.AlertSourceTypeIcon, securityAlert.AlertSource), Resources.Resources.AlertType_SureClick, componentIcon1, productIcon1, threatsPage, securityAlert));
                    }
                    else if (securityAlert.ShowCredentialProtectionIcon)
                    {
                        alerts2.Add(new KryptonAlert(alertTime, new AlertSource(securityAlert.AlertSourceTypeIcon, securityAlert.AlertSource), Resources.Resources.AlertType_CredentialProtection, componentIcon2, productIcon2, threatsPage, securityAlert));
                    }
                }
            }

            // Both lists are sent after every successful refresh, even when empty, each under its
            // own module identifier.
            UpdateAlerts(SureClickModuleInfo.Instance.SdkIdentifier, alerts1);
            UpdateAlerts(CredentialProtectionModuleInfo.Instance.SdkIdentifier, alerts2);

            Log.Info($"Finished updating - {alerts1.Count} sure click alerts, {alerts2.Count} credential protection alerts");
        }
    }
}
