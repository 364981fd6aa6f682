/*
 * Settings screen for security management that copies service state into bindable properties.
 * Activation selects theme-dependent icons, then subscribes to system preference changes and three
 * service events. It then calls each event handler once to load the current values. Deactivation
 * undoes every subscription. Each handler copies one group of values (connection and policy,
 * policy update progress, or license) into properties whose setters raise change notifications.
 * Several setters also notify a derived row visibility. Five row visibilities are fixed per
 * instance from a static enterprise check.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using ThemeHelper = IXVEVO.SecurityDashboard.Sdk.Modules.ThemeHelper;
using Microsoft.Win32;
using Stylet;
using System;
using System.ComponentModel;
using System.Windows;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement.Views
{
    public class SettingsViewModel : Screen
    {
        #region Constructor
        /// <summary>
        /// Read once per process when the type is first used. Each instance's five fixed row
        /// visibilities are taken from it, so a later change in product type is not seen while the
        /// process runs.
        /// </summary>
        private static bool mEnterpriseProduct = CppLibs.IsEnterpriseProduct();

        public SettingsViewModel(ISecurityManagementService service)
        {
            mService = service;
        }
        #endregion

        #region Protected Methods
        protected override void OnActivate()
        {
            // Icons are set before anything binds to new data, so the first values shown match the
            // current theme.
            UpdateIcons();

            // This is a static event and keeps a reference to this screen until it is removed in
            // OnDeactivate.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;

            mService.OnControllerChanged += OnControllerChanged;
            mService.OnPolicyUpdateProgress += OnPolicyUpdateProgress;
            mService.OnLicenseChanged += OnLicenseChanged;

            // The handlers ignore their arguments, so passing nulls just pulls the current service
            // values into the properties.
            OnControllerChanged(null, null);
            OnPolicyUpdateProgress(null, null);
            OnLicenseChanged(null, null);
        }
        protected override void OnDeactivate()
        {
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;

            mService.OnControllerChanged -= OnControllerChanged;
            mService.OnPolicyUpdateProgress -= OnPolicyUpdateProgress;
            mService.OnLicenseChanged -= OnLicenseChanged;
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only preference categories that ThemeHelper reports as theme-relevant trigger new
            // icon paths.
            if (ThemeHelper.RequiresThemeChange(e.Category))
            {
                UpdateIcons();
            }
        }
        #endregion

        #region Security Management Section

        private readonly ISecurityManagementService mService;

        /// <summary>
        /// Backing fields start empty or Hidden and are filled by the handlers called in
        /// OnActivate.
        /// </summary>
        private string mStatus = "";
        private string mStatusDetail = "";
        private string mServerURL = "";
        private Visibility mSecureIconVisibility = Visibility.Hidden;
        private string mGroupName = "";
        private string mRegistrationCode = "";
        private string mTenantName = "";
        private string mTenantId = "";

        private string mPolicyName = "";
        private string mPolicyLastUpdate = "";
        private string mPolicyLastCheck = "";
        private string mPolicyNextCheck = "";

        private Visibility mPolicyVisibility = Visibility.Hidden;
        private Visibility mPolicyUpdateVisibility = Visibility.Hidden;
        /// <summary>
        /// Starts true so the policy update button is enabled before any progress is reported.
        /// </summary>
        private bool mPolicyUpdateEnabled = true;
        private Visibility mPolicyUpdateProgressVisibility = Visibility.Hidden;
        private Visibility mPolicyUpdateResultVisibility = Visibility.Hidden;
        private Visibility mPolicyUpdateSuccessIconVisibility = Visibility.Hidden;
        private Visibility mPolicyUpdateFailIconVisibility = Visibility.Hidden;
        private string mPolicyUpdateProgressMessage = "";
        private string mPolicyUpdateResultMessage = "";

        private string mLicenseStatus = "";
        private string mLicenseType = "";
        private string mLicenseRemaining = "";

        private Visibility mLicenseVisibility = Visibility.Hidden;

        private Visibility mLicenseRenewButtonVisibility = Visibility.Hidden;

        private string mSecureIcon = "";
        private string mSuccessIcon = "";
        private string mWarningIcon = "";

        /// <summary>
        /// Set at construction from the static flag. The property is get-only, so it never raises a
        /// change.
        /// </summary>
        public Visibility ServerURLRowVisibility { get; } = mEnterpriseProduct ? Visibility.Visible : Visibility.Hidden;

        public Visibility DeviceGroupRowVisibility { get; } = mEnterpriseProduct ? Visibility.Visible : Visibility.Hidden;

        public Visibility PolicyNameRowVisibility { get; } = mEnterpriseProduct ? Visibility.Visible : Visibility.Hidden;

        public Visibility PolicyLastCheckRowVisibility { get; } = mEnterpriseProduct ? Visibility.Visible : Visibility.Hidden;

        public Visibility PolicyNextCheckRowVisibility { get; } = mEnterpriseProduct ? Visibility.Visible : Visibility.Hidden;

        public string Status
        {
            get { return mStatus; }
            // Stylet's SetAndNotify stores the value and raises PropertyChanged when the value
            // differs from the stored one.
            set { SetAndNotify(ref mStatus, value); }
        }
        public string StatusDetail
        {
            get { return mStatusDetail; }
            set { SetAndNotify(ref mStatusDetail, value); }
        }
        public string ServerURL
        {
            get { return mServerURL; }
            set { SetAndNotify(ref mServerURL, value); }
        }
        public Visibility SecureIconVisibility
        {
            get { return mSecureIconVisibility; }
            set { SetAndNotify(ref mSecureIconVisibility, value); }
        }
        public string GroupName
        {
            get { return mGroupName; }
            set { SetAndNotify(ref mGroupName, value); }
        }
        public string RegistrationCode
        {
            get { return mRegistrationCode; }
            set
            {
                SetAndNotify(ref mRegistrationCode, value);
                // RegistrationCodeRowVisibility is computed from this value and has no setter, so
                // its change is raised by name here. It is raised even when the code is unchanged.
                NotifyOfPropertyChange("RegistrationCodeRowVisibility");
            }
        }
        public string TenantName
        {
            get { return mTenantName; }
            set
            {
                SetAndNotify(ref mTenantName, value);
                // The row also depends on Utils.IdmUsingCustomTenant, which is only re-read when
                // this notification fires or a binding reads the property.
                NotifyOfPropertyChange("TenantNameRowVisibility");
            }
        }
        public string TenantId
        {
            get { return mTenantId; }
            set
            {
                SetAndNotify(ref mTenantId, value);
                // Same pairing as TenantName: a new id refreshes TenantIdRowVisibility.
                NotifyOfPropertyChange("TenantIdRowVisibility");
            }
        }
        public string PolicyName
        {
            get { return mPolicyName; }
            set { SetAndNotify(ref mPolicyName, value); }
        }
        public string PolicyLastUpdate
        {
            get { return mPolicyLastUpdate; }
            set { SetAndNotify(ref mPolicyLastUpdate, value); }
        }
        public string PolicyLastCheck
        {
            get { return mPolicyLastCheck; }
            set { SetAndNotify(ref mPolicyLastCheck, value); }
        }
        public string PolicyNextCheck
        {
            get { return mPolicyNextCheck; }
            set { SetAndNotify(ref mPolicyNextCheck, value); }
        }
        public Visibility PolicyVisibility
        {
            get { return mPolicyVisibility; }
            set { SetAndNotify(ref mPolicyVisibility, value); }
        }
        public Visibility PolicyUpdateVisibility
        {
            get { return mPolicyUpdateVisibility; }
            set { SetAndNotify(ref mPolicyUpdateVisibility, value); }
        }
        public bool PolicyUpdateEnabled
        {
            get { return mPolicyUpdateEnabled; }
            set { SetAndNotify(ref mPolicyUpdateEnabled, value); }
        }
        public Visibility PolicyUpdateProgressVisibility
        {
            get { return mPolicyUpdateProgressVisibility; }
            set { SetAndNotify(ref mPolicyUpdateProgressVisibility, value); }
        }
        public Visibility PolicyUpdateResultVisibility
        {
            get { return mPolicyUpdateResultVisibility; }
            set { SetAndNotify(ref mPolicyUpdateResultVisibility, value); }
        }
        public Visibility PolicyUpdateSuccessIconVisibility
        {
            get { return mPolicyUpdateSuccessIconVisibility; }
            set { SetAndNotify(ref mPolicyUpdateSuccessIconVisibility, value); }
        }
        public Visibility PolicyUpdateFailIconVisibility
        {
            get { return mPolicyUpdateFailIconVisibility; }
            set { SetAndNotify(ref mPolicyUpdateFailIconVisibility, value); }
        }
        public string PolicyUpdateProgressMessage
        {
            get { return mPolicyUpdateProgressMessage; }
            set { SetAndNotify(ref mPolicyUpdateProgressMessage, value); }
        }
        public string PolicyUpdateResultMessage
        {
            get { return mPolicyUpdateResultMessage; }
            set { SetAndNotify(ref mPolicyUpdateResultMessage, value); }
        }

        public string LicenseStatus
        {
            get { return mLicenseStatus; }
            set { SetAndNotify(ref mLicenseStatus, value); }
        }
        public string LicenseType
        {
            get { return mLicenseType; }
            set
            {
                SetAndNotify(ref mLicenseType, value);
                // LicenseTypeRowVisibility derives from this value, so it is refreshed on every
                // set.
                NotifyOfPropertyChange("LicenseTypeRowVisibility");
            }
        }
        public string LicenseRemaining
        {
            get { return mLicenseRemaining; }
            set
            {
                SetAndNotify(ref mLicenseRemaining, value);
                // LicenseRemainingRowVisibility derives from this value, so it is refreshed on
                // every set.
                NotifyOfPropertyChange("LicenseRemainingRowVisibility");
            }
        }

        public Visibility LicenseVisibility
        {
            get { return mLicenseVisibility; }
            set { SetAndNotify(ref mLicenseVisibility, value); }
        }

        public Visibility LicenseRenewButtonVisibility
        {
            get { return mLicenseRenewButtonVisibility; }
            set { SetAndNotify(ref mLicenseRenewButtonVisibility, value); }
        }


        public Visibility RegistrationCodeRowVisibility
        {
            get
            {
                // The row is shown only when the code is neither empty nor equal to one fixed
                // literal. For example, "" gives Hidden. A null code passes both checks and gives
                // Visible.
                return (RegistrationCode != String.Empty) && (RegistrationCode != "DAASDAAS") ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility TenantNameRowVisibility
        {
            get
            {
                // Needs both a non-empty tenant name and a true custom-tenant check, which is
                // evaluated on every read.
                return (TenantName != String.Empty) && Utils.IdmUsingCustomTenant() ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility TenantIdRowVisibility
        {
            get
            {
                return (TenantId != String.Empty) && Utils.IdmUsingCustomTenant() ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility LicenseTypeRowVisibility
        {
            get
            {
                // Only the exact empty string hides the row; whitespace or null shows it.
                return (LicenseType != String.Empty) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility LicenseRemainingRowVisibility
        {
            get
            {
                return (LicenseRemaining != String.Empty) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void UpdateIcons()
        {
            // The high-contrast dark theme and the dark theme share the _HC assets; every other
            // theme gets the plain ones.
            bool useDarkIcons = ThemeHelper.UseHighContrastDarkTheme() || ThemeHelper.UseDarkTheme();
            // The secure icon path is assembly-relative, while the other two are absolute pack
            // URIs.
            SecureIcon    = (useDarkIcons ? "/" + ModuleInfo.AssemblyName + ";component/Images/Secure_HC.ico" :                 "/" + ModuleInfo.AssemblyName + ";component/Images/Secure.ico");
            SuccessIcon   = (useDarkIcons ? "pack://application:,,,/" + ModuleInfo.AssemblyName + ";component/Images/Modal_success_HC.png" :  "pack://application:,,,/" + ModuleInfo.AssemblyName + ";component/Images/Modal_success.png");
            WarningIcon   = (useDarkIcons ? "pack://application:,,,/" + ModuleInfo.AssemblyName + ";component/Images/Modal_warning_HC.png" :  "pack://application:,,,/" + ModuleInfo.AssemblyName + ";component/Images/Modal_warning.png");
        }

        public string SecureIcon
        {
            get { return mSecureIcon; }
            set { SetAndNotify(ref mSecureIcon, value); }
        }
        public string SuccessIcon
        {
            get { return mSuccessIcon; }
            set { SetAndNotify(ref mSuccessIcon, value); }
        }
        public string WarningIcon
        {
            get { return mWarningIcon; }
            set { SetAndNotify(ref mWarningIcon, value); }
        }
        private void OnControllerChanged(object sender, EventArgs args)
        {
            Status = mService.Status;
            StatusDetail = mService.StatusDetail;
            ServerURL = mService.ServerURL;
            SecureIconVisibility = Helpers.BoolToVisiblity(mService.ConnectionSecure);
            GroupName = mService.GroupName;
            // Setting RegistrationCode, TenantName and TenantId here also refreshes their row
            // visibilities through the setters.
            RegistrationCode = mService.RegistrationCode;
            TenantName = mService.TenantName;
            TenantId = mService.TenantId;
            PolicyName = mService.PolicyName;
            PolicyLastUpdate = mService.PolicyLastUpdate;
            PolicyLastCheck = mService.PolicyLastCheck;
            PolicyNextCheck = mService.PolicyNextCheck;
            // Hidden keeps the element's layout space in WPF, unlike Collapsed.
            PolicyVisibility = mService.PolicyVisible ? Visibility.Visible : Visibility.Hidden;
            PolicyUpdateVisibility = mService.PolicyCanUpdate ? Visibility.Visible : Visibility.Hidden;
        }
        private void OnPolicyUpdateProgress(object sender, EventArgs args)
        {
            ProcessState state = mService.PolicyUpdateState;
            // At most one of these flags is true. Any other ProcessState value leaves all three
            // false.
            bool updateInProgress = (state == ProcessState.InProgress);
            bool updateSucceeded = (state == ProcessState.Succeeded);
            bool updateFailed = (state == ProcessState.Failed);
            bool updateComplete = (updateSucceeded || updateFailed);

            // Example: InProgress disables the button, puts PolicyUpdateMsg in the progress slot
            // and clears the result. Failed re-enables the button, clears progress and puts the
            // message in the result.
            PolicyUpdateEnabled = !updateInProgress;
            // The same PolicyUpdateMsg text goes to either the progress slot or the result slot
            // depending on state, never both.
            PolicyUpdateProgressMessage = (updateInProgress ? mService.PolicyUpdateMsg : "");
            PolicyUpdateResultMessage = (updateComplete ? mService.PolicyUpdateMsg : "");
            PolicyUpdateProgressVisibility = Helpers.BoolToVisiblity(updateInProgress);
            PolicyUpdateResultVisibility = Helpers.BoolToVisiblity(updateComplete);
            PolicyUpdateSuccessIconVisibility = Helpers.BoolToVisiblity(updateSucceeded);
            PolicyUpdateFailIconVisibility = Helpers.BoolToVisiblity(updateFailed);
        }

        private void OnLicenseChanged(object sender, EventArgs args)
        {
            LicenseStatus = mService.LicenseStatus;
            // The LicenseType and LicenseRemaining setters also refresh their row visibilities.
            LicenseType = mService.LicenseType;
            LicenseRemaining = mService.LicenseRemaining;
            LicenseVisibility = mService.LicenseVisible ? Visibility.Visible : Visibility.Hidden;
            LicenseRenewButtonVisibility = mService.LicenseShowRenewButton ? Visibility.Visible : Visibility.Hidden;
        }

        public void UpdatePolicy()
        {
            Log.Event("Update Policy button clicked");
            // Logs the click and hands the request to the service. This screen's values change
            // only when a subscribed service event fires.
            mService.UpdatePolicy();
        }

        public void RenewLicense()
        {
            Log.Event("Renew license button clicked");
            // Logs the click and delegates the renewal to the service. Any license change shows up
            // only through OnLicenseChanged while the screen is active.
            mService.RenewLicense();
        }

        #endregion
    }
}
