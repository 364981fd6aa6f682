/*
 * Exposes Sure Access settings and statistics to the view by copying values from the shared
 * service into notifying properties. While the screen is active it listens to the service's two
 * change events. Because those events fire only when a value changes, it also refreshes once on
 * activation.
 */
using System;
using IXVEVO.Honeycomb.Sdk.Win10.Logging;
using Stylet;
using System.Windows;
using ValneMex;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess.Views
{
    public class SettingsViewModel : Screen
    {
        private readonly ISureAccessService mService;

        public SettingsViewModel(ISureAccessService service)
        {
            mService = service;
        }

        /// <summary>
        /// Calling both handlers right after subscribing fills the properties with current values,
        /// even if the service raises nothing more.
        /// </summary>
        protected override void OnActivate()
        {
            mService.OnSettingChanged += OnSettingChanged;
            mService.OnStatisticChanged += OnStatisticChanged;

            OnSettingChanged(null, null);
            OnStatisticChanged(null, null);
        }

        /// <summary>
        /// Unsubscribing stops the single shared service from updating this view model, or keeping
        /// it reachable through its events, while it is inactive.
        /// </summary>
        protected override void OnDeactivate()
        {
            mService.OnSettingChanged -= OnSettingChanged;
            mService.OnStatisticChanged -= OnStatisticChanged;
        }

        private void OnSettingChanged(object sender, EventArgs args)
        {
            AppPackSummary = mService.AppPackSummary();
            // For example, an empty summary collapses the app pack area, and a non-empty one shows
            // it.
            AppPackVisibility = AppPackSummary.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            LiveViewVisibility = mService.ShowLiveViewControl() ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnStatisticChanged(object sender, EventArgs args)
        {
            ProtectedApplications = String.Format(
                Resources.Resources.Settings_SureAccess_ProtectedApplicationsDescription,
                mService.ProtectedApplications());
        }

        private String mProtectedApplications = "";

        public String ProtectedApplications
        {
            get => mProtectedApplications;
            set => SetAndNotify(ref mProtectedApplications, value);
        }

        /// <summary>
        /// Until the first activation this holds the enum default, Visible.
        /// </summary>
        private Visibility mLiveViewVisibility;

        public Visibility LiveViewVisibility
        {
            get => mLiveViewVisibility;
            set => SetAndNotify(ref mLiveViewVisibility, value);
        }

        /// <summary>
        /// The returned task is not awaited here; the service shows its own error dialog if the
        /// launch fails.
        /// </summary>
        public void OpenLiveView()
        {
            Log.Event("Open Live View button clicked");
            mService.OpenLiveView();
        }

        private String mAppPackSummary = "";

        public String AppPackSummary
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
