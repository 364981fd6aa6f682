using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrariNor
{
    using ValneMex;
    using Res = Properties.Resources;

    /// <summary>
    /// What the menu of the floating button shows: the trust-file entry, the licence-renew panel and the
    /// cloud-registration panel.
    /// </summary>
    internal class MenuPopupModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private LicenseStates mLicenseState = LicenseStates.Unknown;
        public LicenseStates LicenseState { get => mLicenseState; private set => Set(ref mLicenseState, value); }

        // The document the button floats over (Create/SetPath) and whether the host offers a trust file for it.
        private string mFilePath;
        public string FilePath { get => mFilePath; set => Set(ref mFilePath, value); }
        private bool mShowTrustFileUI;
        public bool ShowTrustFileUI { get => mShowTrustFileUI; set => Set(ref mShowTrustFileUI, value); }

        private bool mShowLicenseRenewPanel;
        public bool ShowLicenseRenewPanel { get => mShowLicenseRenewPanel; private set => Set(ref mShowLicenseRenewPanel, value); }
        private string mLicenseExpiryText = "";
        public string LicenseExpiryText { get => mLicenseExpiryText; private set => Set(ref mLicenseExpiryText, value); }
        private bool mShowRenewButton;
        public bool ShowRenewButton { get => mShowRenewButton; private set => Set(ref mShowRenewButton, value); }
        // No tenant yet: the button activates the licence in the dashboard rather than buying a renewal.
        private bool mActivateInsteadOfRenew;
        public bool ActivateInsteadOfRenew { get => mActivateInsteadOfRenew; private set { Set(ref mActivateInsteadOfRenew, value); OnPropertyChanged(nameof(RenewButtonText)); } }
        public string RenewButtonText => ActivateInsteadOfRenew ? Res.MenuPopupRenewLicenseButton : Res.LicenseExpiry_Button_Renew;

        private Uri mCloudRegistrationUri;
        public Uri CloudRegistrationUri { get => mCloudRegistrationUri; private set { Set(ref mCloudRegistrationUri, value); OnPropertyChanged(nameof(ShowCloudRegistrationPanel)); } }
        public bool ShowCloudRegistrationPanel => CloudRegistrationUri != null;

        public void RefreshLicenseAndCloudRegistrationState()
        {
            var state = LicenseExpiryChecker.GetLicenseState(out Utils.LicenseUIState uiState);
            Uri cloudRegistrationUri = null;
            try
            {
                cloudRegistrationUri = Utils.GetTenantAffiliationUri();
            }
            catch (Exception e)
            {
                Log.Error("Failed to read the cloud registration URL: " + e.Message);
            }
            Update(state, uiState, cloudRegistrationUri);
        }

        internal void Update(LicenseStates state, Utils.LicenseUIState uiState, Uri cloudRegistrationUri)
        {
            // Expiring: the days left; grace period: the grace days left.
            bool expiring = state == LicenseStates.ExpiringSoon && uiState.ShowLicenseExpiringReminders;
            bool inGrace = state == LicenseStates.InGracePeriod && uiState.ShowLicenseExpiredReminders;
            if (expiring)
                LicenseExpiryText = DaysText(uiState.DaysUntilExpiry, Res.LicenseExpiring_Text_0Day, Res.LicenseExpiring_Text_1Day, Res.LicenseExpiring_Text_Fmt);
            else if (inGrace)
                LicenseExpiryText = DaysText(uiState.GracePeriodDays + uiState.DaysUntilExpiry, Res.LicenseExpired_GracePeriod_Text_0Day,
                    Res.LicenseExpired_GracePeriod_Text_1Day, Res.LicenseExpired_GracePeriod_Text_Fmt);
            ShowRenewButton = (expiring || inGrace) && uiState.CanShowRenew;
            ActivateInsteadOfRenew = ShowRenewButton && uiState.NoTenant;
            CloudRegistrationUri = cloudRegistrationUri;
            ShowLicenseRenewPanel = expiring || inGrace;
            LicenseState = state;
        }

        private static string DaysText(int days, string zero, string one, string format)
        {
            return days <= 0 ? zero : days == 1 ? one : string.Format(format, days);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(name);
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
