/*
 * Drives the Sure Sense quick action tile: a theme-dependent logo, the last full scan text and a
 * count of running scans. While the screen is active, it listens to system preference changes and
 * to the service's scan-changed event, and refreshes the logo or the scan fields from the service.
 * Both handlers are removed on deactivation. ShowScans logs the click and opens the Sure Sense
 * settings tab through the navigation service.
 */
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using ThemeHelper = IXVEVO.SecurityDashboard.Sdk.Modules.ThemeHelper;
using Microsoft.Win32;
using Stylet;
using ValneMex;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions
{
    class RunScanViewModel : Screen
    {
        readonly ISureSenseService mService;
        readonly INavigationService mNavigationService;

        string mSureSenseLogo = "";
        string mLastScan = "";
        bool mShowLastScan = false;
        int mNumScansInProgress = 0;
        bool mShowNumScans = false;

        public string SureSenseLogo
        {
            get => mSureSenseLogo;
            set => SetAndNotify(ref mSureSenseLogo, value);
        }

        public string LastScan
        {
            get => mLastScan;
            set => SetAndNotify(ref mLastScan, value);
        }

        public bool ShowLastScan
        {
            get => mShowLastScan;
            set => SetAndNotify(ref mShowLastScan, value);
        }

        public int NumScansInProgress
        {
            get => mNumScansInProgress;
            set => SetAndNotify(ref mNumScansInProgress, value);
        }

        public bool ShowNumScans
        {
            get => mShowNumScans;
            set => SetAndNotify(ref mShowNumScans, value);
        }

        // Constructor
        public RunScanViewModel(ISureSenseService service, INavigationService navigationService)
        {
            mService = service;
            mNavigationService = navigationService;
        }

        // Active
        protected override void OnActivate()
        {
            UpdateLogo();
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            mService.OnScanChanged += OnScanChanged;
            // Calling the handler directly fills the scan fields at once instead of waiting for
            // the first scan change; the handler does not use its arguments.
            OnScanChanged(null, null);
        }

        // Deactivated
        protected override void OnDeactivate()
        {
            // Removing both handlers here balances the subscriptions made in OnActivate, so
            // repeated activations do not stack duplicate handlers.
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            mService.OnScanChanged -= OnScanChanged;
        }

        // User Preference Changed
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Handle theme changed
            if (ThemeHelper.RequiresThemeChange(e.Category))
            {
                // Only theme-related preference categories redraw the logo; other preference
                // changes are ignored.
                UpdateLogo();
            }
        }

        /// <summary>
        /// Reads both values fresh from the service each time, and the flags follow them: an empty
        /// last-scan string hides that line, a count of 2 shows the in-progress count, and a count
        /// of 0 hides it.
        /// </summary>
        private void OnScanChanged(object sender, EventArgs args)
        {
            // Update the last scan text
            LastScan = mService.LastFullScan();

            // Update the show last scan
            ShowLastScan = LastScan != "";

            // Update the number of scans in progress
            NumScansInProgress = mService.NumScansInProgress();

            // Update the show scans in progress
            ShowNumScans = NumScansInProgress > 0;
        }

        private void UpdateLogo()
        {
            SureSenseLogo = ThemeHelper.UseHighContrastDarkTheme() 
                ? "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSense_HC.png" 
                : "/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSense.png";
        }

        public void ShowScans()
        {
            // Log this event
            Log.Event("Show scans clicked");

            mNavigationService.ShowSettingsTab(SureSenseModuleInfo.Instance.SdkIdentifier);
        }
    }
}
