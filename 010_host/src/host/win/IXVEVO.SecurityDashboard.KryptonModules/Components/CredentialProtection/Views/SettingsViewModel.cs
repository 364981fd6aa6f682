/*
 * View model that mirrors the service's enabled, can-enable and app pack values into bindable
 * properties. It subscribes to the service events only while active and refreshes every value on
 * activation. Toggle changes reach EnableDisable through the view, which sends the current Enabled
 * value to the service. The view reads IsInitializingEnableDisable to tell programmatic toggle
 * updates from user clicks.
 */
using ValneMexLog = ValneMex.Log;
using ValneMexUtils = ValneMex.Utils;
using System;
using System.Windows;
using System.Windows.Threading;
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection.Views
{
    public class SettingsViewModel : Screen
    {
        private readonly ICredentialProtectionService mService;

        public bool IsInitializingEnableDisable { get; private set; }  // We don't want to call EnableDisable for this and trigger state change back to service

        private bool mEnabled = false;
        private bool mCanEnable = false;

        public SettingsViewModel(ICredentialProtectionService service)
        {
            mService = service;
        }

        protected override void OnActivate()
        {
            // Handlers are attached before the initial read, so a change between the two is not
            // missed.
            mService.OnStateChanged += OnStateChanged;
            mService.OnSettingChanged += OnSettingChanged;

            // Setup binding to updates, then init state
            OnStateChanged(null, null);
            OnSettingChanged(null, null);
        }

        protected override void OnDeactivate()
        {
            mService.OnStateChanged -= OnStateChanged;
            mService.OnSettingChanged -= OnSettingChanged;
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            // While a request runs, the toggle keeps the user's choice and only CanEnable is
            // refreshed.
            if (!mService.EnableDisableInProgress())
            {
                // Avoid calling EnableDisable from updating the toggle state. Delay setting IsInitializingEnableDisable = false
                // until the next main thread invocation
                IsInitializingEnableDisable = true;
                Enabled = mService.Enabled();
                // Clearing the flag is queued at Input priority, so the toggle event raised by the
                // Enabled change above still sees the flag set.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { IsInitializingEnableDisable = false; }));
            }
            CanEnable = mService.CanEnable();
        }

        private void OnSettingChanged(object sender, EventArgs args)
        {
            AppPackSummary = mService.AppPackSummary();
            // An empty summary collapses the app pack area; any text makes it visible.
            AppPackVisibility = AppPackSummary.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool Enabled
        {
            get => mEnabled;
            set => SetAndNotify(ref mEnabled, value);
        }

        public bool CanEnable
        {
            get => mCanEnable;
            set => SetAndNotify(ref mCanEnable, value);
        }

        public void EnableDisable()
        {
            ValneMexLog.Event(@"Enable/Disable Credential Protection button clicked");
            // The returned task is not awaited; the service catches and logs failures of the
            // elevated call itself.
            mService.EnableDisable(Enabled);
        }

        private string mAppPackSummary = "";

        public string AppPackSummary
        {
            get => mAppPackSummary;
            set => SetAndNotify(ref mAppPackSummary, value);
        }

        private Visibility mAppPackVisibility = Visibility.Collapsed;

        public Visibility AppPackVisibility
        {
            get => mAppPackVisibility;
            set => SetAndNotify(ref mAppPackVisibility, value);
        }
    }
}
