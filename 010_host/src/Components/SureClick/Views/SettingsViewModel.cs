/*
 * Keeps the Sure Click settings screen in step with the service and passes the user's actions back
 * to it. Smoother is an attached property for a ProgressBar: each new raw value animates the bar
 * from the previous one, and the first value is applied at once. SettingsViewModel subscribes to
 * five service events when activated, runs every handler once so the screen is filled before any
 * event fires, and unsubscribes when deactivated. Each handler reads the service and turns the
 * answers into bound booleans, strings and Visibility values. The action methods log and forward
 * to the service, and IsInitializingEnableDisable stops SettingsView from reporting the toggle's
 * own state refresh as a user click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using Stylet;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.Views
{
    /// <summary>
    /// ☗_☗ Important Security 
    ///  ⚠️ When modifying code, ensure adherence to secure software development practices and thorough peer review.
    /// </summary>
    public class Smoother
    {
        /// <summary>
        /// The default of NaN means no value has been set yet, so OnChanged can tell the first
        /// assignment from later ones; real progress values are never NaN.
        /// </summary>
        public static readonly DependencyProperty RawValueProperty =
          DependencyProperty.RegisterAttached("RawValue", typeof(double), typeof(Smoother),
            new PropertyMetadata(double.NaN, OnChanged));

        /// <summary>
        /// Standard attached-property accessors, so XAML can set Smoother.RawValue on a
        /// ProgressBar.
        /// </summary>
        public static double GetRawValue(DependencyObject o)
        {
            return (double)o.GetValue(RawValueProperty);
        }

        public static void SetRawValue(DependencyObject o, double value)
        {
            o.SetValue(RawValueProperty, value);
        }

        /// <summary>
        /// The target must be a ProgressBar; on any other element the cast throws
        /// InvalidCastException when the property changes.
        /// </summary>
        private static void OnChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ProgressBar p = (ProgressBar)o;

            double oldValue = (double)e.OldValue;
            double newValue = (double)e.NewValue;

            // The first assignment replaces the default NaN, and there is nothing to animate from,
            // so the bar jumps straight to the value. For example, setting 40 first shows 40 at
            // once.
            if (Double.IsNaN(oldValue))
            {
                p.Value = newValue;
                return;
            }

            // Later changes animate from the previous raw value over one second. For example, 40
            // then 75 makes the bar slide from 40 to 75. The start point is the old raw value, not
            // the bar's current on-screen position.
            var v = new System.Windows.Media.Animation.DoubleAnimation(oldValue, newValue, TimeSpan.FromMilliseconds(1000));
            // BeginAnimation replaces any animation already running on Value. When the animation
            // finishes it keeps holding its end value, so this property, not direct writes to
            // Value, decides what the bar shows.
            p.BeginAnimation(ProgressBar.ValueProperty, v);
        }
    }

    /// <summary>
    ///     ViewModel for SettingsView
    /// </summary>
    public class SettingsViewModel : Screen
    {
        /// <summary>
        /// The service is the only source of state. Every field below is a backing store for a
        /// bound property and is rewritten by one of the On…Changed handlers.
        /// </summary>
        private readonly ISureClickService mService;
        private bool mEnabled;
        private bool mCanEnable;
        private bool mInitializationEnabled;
        private int mInitializationProgressPercentage;
        /// <summary>
        /// This has no initializer, so it starts as default(Visibility), which is Visible. The
        /// other Visibility fields start Collapsed, so their sections stay hidden until the first
        /// refresh.
        /// </summary>
        private Visibility mLiveViewVisibility;
        private bool mLiveViewEnabled;
        private bool mUserWantsSecureViewButton;
        private bool mAccessibilityEnabled;
        private bool mCanEnableAccessibility;
        private bool mUseSecureBrowserForPDF;
        private bool mCanUseSecureBrowserForPDF;
        private bool mSystemInfoEnabled;
        private Visibility mSureClickActiveVisibility = Visibility.Collapsed;
        private Visibility mRestartVisibility = Visibility.Collapsed;
        private Visibility mInitializationVisibility = Visibility.Collapsed;
        private Visibility mCancelInitializationVisibility = Visibility.Collapsed;
        private Visibility mInitializationProgressVisibility = Visibility.Collapsed;
        private Visibility mInitializationInfoVisibility = Visibility.Collapsed;
        private string mInitializationButtonText = "";
        private string mInitializationProgressText = "";
        private string mInitializationInfoText = "";
        private string mApplicationsIsolated = "";
        private Visibility mSecureViewSettingsVisibility = Visibility.Collapsed;
        private Visibility mAccessibilitySettingsVisibility = Visibility.Collapsed;
        private string mAppPackSummary = "";
        private Visibility mAppPackVisibility = Visibility.Collapsed;
        private string mIncompatibleProductList = "";
        private Visibility mIncompatibleProductVisibility = Visibility.Collapsed;
        private Visibility mSystemInfoVisibility = Visibility.Collapsed;
        private string mSystemInfoText = "";

        /// <summary>
        ///     True while the enable/disable toggle is being set from the service state.
        /// </summary>
        public bool IsInitializingEnableDisable { get; private set; }

        /// <summary>
        ///     Constructor. No priority action.
        /// </summary>
        public SettingsViewModel(ISureClickService service)
        {
            mService = service;
        }

        /// <summary>
        ///     Actions to take when the View is created.
        /// </summary>
        protected override void OnActivate()
        {
            // The handlers are subscribed on activation, so an inactive screen receives no service
            // updates.
            mService.OnStateChanged += OnStateChanged;
            mService.OnInitializationChanged += OnInitializationChanged;
            mService.OnSettingChanged += OnSettingChanged;
            mService.OnStatisticChanged += OnStatisticChanged;
            mService.OnButtonsChanged += OnButtonsChanged;

            // Each handler ignores its sender and args, so calling them with nulls fills every
            // property from the current service state before the first event arrives.
            OnStateChanged(null, null);
            OnInitializationChanged(null, null);
            OnSettingChanged(null, null);
            OnStatisticChanged(null, null);
            OnButtonsChanged(null, null);
        }

        /// <summary>
        ///     Actions to take when the View is destroyed.
        /// </summary>
        protected override void OnDeactivate()
        {
            // This removes exactly the handlers added in OnActivate. If they stayed attached, the
            // service would keep this view model alive and keep updating a screen that is not
            // shown.
            mService.OnStateChanged -= OnStateChanged;
            mService.OnInitializationChanged -= OnInitializationChanged;
            mService.OnSettingChanged -= OnSettingChanged;
            mService.OnStatisticChanged -= OnStatisticChanged;
            mService.OnButtonsChanged -= OnButtonsChanged;
        }

        /// <summary>
        /// Called when the isolation state changes, and once on activation.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs args)
        {
            bool passive = mService.IsIsolationPassive();
            // The "active" section is hidden while isolation is passive.
            SureClickActiveVisibility = passive ? Visibility.Collapsed : Visibility.Visible;

            // While an enable or disable request is still being processed, Enabled keeps the value
            // the user just toggled to. This stops the switch from snapping back to the old
            // service state midway.
            if (!mService.EnableDisableInProgress())
            {
                // Setting Enabled moves the bound toggle, which raises SettingsView's toggle
                // event. The flag makes that handler skip EnableDisable, so a refresh is not sent
                // back to the service as a user request.
                IsInitializingEnableDisable = true;
                Enabled = mService.Enabled();
                // The flag is cleared later through the dispatcher at Input priority, not straight
                // away, so that it is still true when the toggle event from this change is
                // handled.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    IsInitializingEnableDisable = false;
                }));
            }

            // CanEnable is updated even while a request is in progress, unlike Enabled.
            CanEnable = mService.CanEnable();
        }

        /// <summary>
        /// All values are read from the service before any property is set, so the properties
        /// written by one call come from one set of readings.
        /// </summary>
        private void OnInitializationChanged(object sender, EventArgs args)
        {
            bool showControls = mService.ShowInitializationControls();
            bool enableControls = mService.EnableInitializationControls();
            bool inProgress = mService.InitializationInProgress();
            bool initializingCurrentUser = mService.InitializingCurrentUser();
            bool initializingOtherUser = mService.InitializingOtherUser();
            bool canCancel = mService.CanCancelInitialization();
            int percentage = mService.InitializationProgressPercentage();

            // If showControls is false, the whole initialization area is hidden, whatever the
            // other flags say.
            InitializationVisibility = showControls ? Visibility.Visible : Visibility.Collapsed;
            InitializationEnabled = enableControls;
            // The button text shows "initializing" whenever initialization is running, for this
            // user or for another.
            InitializationButtonText = inProgress ? Resources.Resources.Settings_SureClick_Initializing : Resources.Resources.Settings_SureClick_InitializeButton;
            // The progress bar is shown only when the current user is the one initializing.
            InitializationProgressVisibility = initializingCurrentUser ? Visibility.Visible : Visibility.Collapsed;
            InitializationProgressPercentage = percentage;
            // The label is just the number with a percent sign; for example, 42 gives "42%".
            InitializationProgressText = string.Format("{0}%", percentage);
            InitializationInfoVisibility = initializingOtherUser ? Visibility.Visible : Visibility.Collapsed;
            // The explanatory text is non-empty only while another user is initializing; otherwise
            // it is cleared, so old text does not remain.
            InitializationInfoText = initializingOtherUser ? ValneMex.Properties.Resources.InitLabel_NotInitialized_OtherUserInitializing : "";
            // Cancel needs both conditions: the controls must be shown and the service must allow
            // cancelling.
            CancelInitializationVisibility = showControls && canCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Called when a setting changes and once on activation. It refreshes each setting's value
        /// together with whether that setting may be changed.
        /// </summary>
        private void OnSettingChanged(object sender, EventArgs args)
        {
            SecureViewSettingsVisibility = mService.ShowSecureViewSettings() ? Visibility.Visible : Visibility.Collapsed;
            UserWantsSecureViewButton = mService.UserWantsSecureViewButton();
            AccessibilitySettingsVisibility = mService.ShowAccessibilitySettings() ? Visibility.Visible : Visibility.Collapsed;
            AccessibilityEnabled = mService.AccessibilityEnabled();
            CanEnableAccessibility = mService.CanEnableAccessibility();
            UseSecureBrowserForPDF = mService.UseSecureBrowserForPDF();
            CanUseSecureBrowserForPDF = mService.CanUseSecureBrowserForPDF();
            AppPackSummary = mService.AppPackSummary();
            // The summary must not be null, because Length is read directly. An empty summary
            // hides the app-pack section.
            AppPackVisibility = AppPackSummary.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            IncompatibleProductList = mService.IncompatibleProductList();
            // This reads the backing field that the line above just set, so it tests the same
            // list. An empty string hides the incompatible-product notice.
            IncompatibleProductVisibility = mIncompatibleProductList.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnStatisticChanged(object sender, EventArgs args)
        {
            // The resource string is a format string: the current count of isolated applications
            // is put in place of {0}.
            ApplicationsIsolated = string.Format(Resources.Resources.Settings_SureClick_ApplicationsIsolatedDescription, mService.CurrentApplicationsIsolated());
        }

        /// <summary>
        /// Called when button state changes and once on activation.
        /// </summary>
        private void OnButtonsChanged(object sender, EventArgs args)
        {
            RestartVisibility = mService.ShowRestartControl() ? Visibility.Visible : Visibility.Collapsed;
            LiveViewVisibility = mService.ShowLiveViewControl() ? Visibility.Visible : Visibility.Collapsed;
            LiveViewEnabled = mService.EnableLiveViewControl();
            SystemInfoVisibility = mService.ShowSystemInfoButton() ? Visibility.Visible : Visibility.Collapsed;
            // While system information is being gathered, the button is disabled and its label
            // changes to the "gathering" text. The service is asked once for each of the two
            // properties.
            SystemInfoEnabled = !mService.GettingSystemInfo();
            SystemInfoText = mService.GettingSystemInfo() ? Resources.Resources.Settings_SureClick_SystemInfo_Gathering : Resources.Resources.Settings_SureClick_SystemInfo;
        }

        public Visibility SureClickActiveVisibility
        {
            get { return mSureClickActiveVisibility; }
            set { SetAndNotify(ref mSureClickActiveVisibility, value); }
        }

        public Visibility RestartVisibility
        {
            get { return mRestartVisibility; }
            set { SetAndNotify(ref mRestartVisibility, value); }
        }

        /// <summary>
        ///     Utilized when the "Restart" button is pressed.
        /// </summary>
        public void RestartIsolation()
        {
            ValneMex.Log.Event("Restart Sure Click button clicked");
            mService.RestartIsolation();
        }

        /// <summary>
        /// OnStateChanged sets this from the service, and the user's toggle changes it too.
        /// EnableDisable sends whatever value it holds.
        /// </summary>
        public bool Enabled
        {
            get { return mEnabled; }
            set { SetAndNotify(ref mEnabled, value); }
        }

        public bool CanEnable
        {
            get { return mCanEnable; }
            set { SetAndNotify(ref mCanEnable, value); }
        }

        /// <summary>
        ///     Utilized when the enable/disable toggle is switched.
        /// </summary>
        public void EnableDisable()
        {
            ValneMex.Log.Event("Enable/Disable Sure Click button clicked");
            // This sends the value Enabled holds now, which is the toggle's new position, not an
            // inverted one. SettingsView calls this only when IsInitializingEnableDisable is
            // false.
            mService.EnableDisable(Enabled);
        }

        public Visibility InitializationVisibility
        {
            get { return mInitializationVisibility; }
            set { SetAndNotify(ref mInitializationVisibility, value); }
        }

        public Visibility CancelInitializationVisibility
        {
            get { return mCancelInitializationVisibility; }
            set { SetAndNotify(ref mCancelInitializationVisibility, value); }
        }

        public Visibility InitializationProgressVisibility
        {
            get { return mInitializationProgressVisibility; }
            set { SetAndNotify(ref mInitializationProgressVisibility, value); }
        }

        /// <summary>
        /// OnInitializationChanged sets this together with InitializationProgressText, so the
        /// number and its "%" label always match.
        /// </summary>
        public int InitializationProgressPercentage
        {
            get { return mInitializationProgressPercentage; }
            set { SetAndNotify(ref mInitializationProgressPercentage, value); }
        }

        public string InitializationProgressText
        {
            get { return mInitializationProgressText; }
            set { SetAndNotify(ref mInitializationProgressText, value); }
        }

        public Visibility InitializationInfoVisibility
        {
            get { return mInitializationInfoVisibility; }
            set { SetAndNotify(ref mInitializationInfoVisibility, value); }
        }

        public string InitializationInfoText
        {
            get { return mInitializationInfoText; }
            set { SetAndNotify(ref mInitializationInfoText, value); }
        }

        public bool InitializationEnabled
        {
            get { return mInitializationEnabled; }
            set { SetAndNotify(ref mInitializationEnabled, value); }
        }

        public string InitializationButtonText
        {
            get { return mInitializationButtonText; }
            set { SetAndNotify(ref mInitializationButtonText, value); }
        }

        /// <summary>
        ///     Utilized when the "Initialize" button is pressed.
        /// </summary>
        public void InitializeSureClick()
        {
            ValneMex.Log.Event("Initialize button clicked");
            // This only asks the service to start. Progress and button text change later, through
            // OnInitializationChanged.
            mService.InitializeSureClick();
        }

        /// <summary>
        ///     Utilized when the "Cancel" initialization button is pressed.
        /// </summary>
        public void CancelInitialization()
        {
            ValneMex.Log.Event("Cancel Initialization button clicked");
            // Whether Cancel is shown depends on CanCancelInitialization, as read in
            // OnInitializationChanged.
            mService.CancelInitialization();
        }

        public string ApplicationsIsolated
        {
            get { return mApplicationsIsolated; }
            set { SetAndNotify(ref mApplicationsIsolated, value); }
        }

        public Visibility LiveViewVisibility
        {
            get { return mLiveViewVisibility; }
            set { SetAndNotify(ref mLiveViewVisibility, value); }
        }

        public bool LiveViewEnabled
        {
            get { return mLiveViewEnabled; }
            set { SetAndNotify(ref mLiveViewEnabled, value); }
        }

        /// <summary>
        ///     Utilized when the "Live View" button is pressed.
        /// </summary>
        public void OpenLiveView()
        {
            ValneMex.Log.Event("Open Live View button clicked");
            mService.OpenLiveView();
        }

        public Visibility SecureViewSettingsVisibility
        {
            get { return mSecureViewSettingsVisibility; }
            set { SetAndNotify(ref mSecureViewSettingsVisibility, value); }
        }

        public bool UserWantsSecureViewButton
        {
            get { return mUserWantsSecureViewButton; }
            set { SetAndNotify(ref mUserWantsSecureViewButton, value); }
        }

        /// <summary>
        ///     Utilized when the "Show Secure View" checkbox changes.
        /// </summary>
        public void SetUserWantsSecureViewButton()
        {
            // This sends the property's current value as it stands; nothing is inverted here, so
            // the checkbox must already have written its new state.
            bool wantsButton = UserWantsSecureViewButton;
            ValneMex.Log.Event("Show Secure View checkbox changed to " + wantsButton.ToString());
            mService.SetUserWantsSecureViewButton(wantsButton);
        }

        public Visibility AccessibilitySettingsVisibility
        {
            get { return mAccessibilitySettingsVisibility; }
            set { SetAndNotify(ref mAccessibilitySettingsVisibility, value); }
        }

        public bool AccessibilityEnabled
        {
            get { return mAccessibilityEnabled; }
            set { SetAndNotify(ref mAccessibilityEnabled, value); }
        }

        public bool CanEnableAccessibility
        {
            get { return mCanEnableAccessibility; }
            set { SetAndNotify(ref mCanEnableAccessibility, value); }
        }

        /// <summary>
        ///     Utilized when the accessibility checkbox changes.
        /// </summary>
        public void SetEnableAccessibility()
        {
            // The same pattern as the Secure View checkbox: the current value is logged and then
            // sent to the service.
            bool enabled = AccessibilityEnabled;
            ValneMex.Log.Event("Accessibility enabled checkbox changed to " + enabled.ToString());
            mService.SetAccessibilityEnabled(enabled);
        }

        public bool UseSecureBrowserForPDF
        {
            get { return mUseSecureBrowserForPDF; }
            set { SetAndNotify(ref mUseSecureBrowserForPDF, value); }
        }

        public bool CanUseSecureBrowserForPDF
        {
            get { return mCanUseSecureBrowserForPDF; }
            set { SetAndNotify(ref mCanUseSecureBrowserForPDF, value); }
        }

        /// <summary>
        ///     Utilized when the "Use Secure Browser for PDF" checkbox changes.
        /// </summary>
        public void SetUseSecureBrowserForPDF()
        {
            // The same pattern again. CanUseSecureBrowserForPDF, set in OnSettingChanged, decides
            // whether this can be changed.
            bool useSecureBrowser = UseSecureBrowserForPDF;
            ValneMex.Log.Event("Use Secure Browser for PDF checkbox changed to " + useSecureBrowser.ToString());
            mService.SetUseSecureBrowserForPDF(useSecureBrowser);
        }

        public string AppPackSummary
        {
            get { return mAppPackSummary; }
            set { SetAndNotify(ref mAppPackSummary, value); }
        }

        public Visibility AppPackVisibility
        {
            get { return mAppPackVisibility; }
            set { SetAndNotify(ref mAppPackVisibility, value); }
        }

        public string IncompatibleProductList
        {
            get { return mIncompatibleProductList; }
            set { SetAndNotify(ref mIncompatibleProductList, value); }
        }

        public Visibility IncompatibleProductVisibility
        {
            get { return mIncompatibleProductVisibility; }
            set { SetAndNotify(ref mIncompatibleProductVisibility, value); }
        }

        public Visibility SystemInfoVisibility
        {
            get { return mSystemInfoVisibility; }
            set { SetAndNotify(ref mSystemInfoVisibility, value); }
        }

        public bool SystemInfoEnabled
        {
            get { return mSystemInfoEnabled; }
            set { SetAndNotify(ref mSystemInfoEnabled, value); }
        }

        public string SystemInfoText
        {
            get { return mSystemInfoText; }
            set { SetAndNotify(ref mSystemInfoText, value); }
        }

        /// <summary>
        ///     Utilized when the "System Info" button is pressed.
        /// </summary>
        public void ShowSystemInfo()
        {
            ValneMex.Log.Event("Show System Info button clicked");
            // While the service gathers the data, OnButtonsChanged disables the button and changes
            // its text, which stops repeated requests from the UI.
            mService.ShowSystemInfo();
        }
    }
}
