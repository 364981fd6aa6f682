/*
 * Shows a "cloud-registration" warning in the notification area under three conditions: a tenant
 * affiliation URI exists, the device is not in retail demo mode, and the configured delay since
 * the last registration attempt has passed. It removes the warning when those conditions stop
 * holding. Start checks its gates once, evaluates the state right away, and then re-evaluates on
 * each slow timer tick, but only while the console is open. Register opens the URI in a browser
 * and stores the attempt time, which hides the warning until the delay passes again.
 * UpdateQuickAction is reached both from the timer and from Register's pool thread, and both paths
 * share mShowingRegistrationAction.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using ValneMex;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.SecurityDashboard.KryptonModules.Registration.QuickActions;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Services.Browser;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;

namespace IXVEVO.SecurityDashboard.KryptonModules.Registration
{
    /// <summary>
    /// Class used to start and monitor registration state
    /// </summary>
    internal class RegistrationService : IRegistrationService, IStartWhenHostReady
    {
        private readonly INotificationAreaProvider mNotificationAreaProvider;
        private readonly IBrowserNavigate mBrowserNavigate;
        private readonly IConsoleWindowService mConsoleWindowService;
        private readonly ITimerService mTimerService;
        /// <summary>
        /// Holds the state from the last evaluation, so the notification is added or removed only
        /// when that state changes.
        /// </summary>
        private bool mShowingRegistrationAction;
        /// <summary>
        /// Read once, at construction, so a change to demo mode later on is not seen.
        /// </summary>
        private bool mIsRetailDemoMode = CppLibs.IsRetailDemoMode();
        /// <summary>
        /// Makes the first evaluation run even when the console is closed.
        /// </summary>
        private bool mFirstUpdate = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public RegistrationService(
            INotificationAreaProvider notificationAreaProvider,
            IBrowserNavigate browserNavigate,
            IConsoleWindowService consoleWindowService,
            ITimerService timerService)
        {
            mNotificationAreaProvider = notificationAreaProvider;
            mBrowserNavigate = browserNavigate;
            mConsoleWindowService = consoleWindowService;
            mTimerService = timerService;
        }

        /// <summary>
        /// Start the service
        /// </summary>
        public void Start()
        {
            // Each early return leaves the service idle: no timer subscription is made and this
            // service never shows the notification.
            if (!KryptonUtils.AllowModuleToRun())
            {
                return;
            }

            if (!CppLibs.IsProKodiakProduct())
            {
                return;
            }

            if (NeoVersionHasRegisterQuickAction())
            {
                return;
            }

            // The null sender and args are never read. This call evaluates the state once before
            // the first slow tick.
            Timer_OnTick(null, null);
            // Check registration status whenever the console is shown. This picks up if the user uses right click debug to force check-in.
            mTimerService.OnSlowTick += Timer_OnTick;
        }

        /// <summary>
        /// Check that neo is a version that has register quick action
        /// </summary>
        /// <returns></returns>
        static private bool NeoVersionHasRegisterQuickAction()
        {
            // Any failure while reading the version gives false, so Start goes on and subscribes
            // to the timer.
            try
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly == null) { return false; }
                Version version = entryAssembly.GetName().Version;
                if (version == null) { return false; }
                Version minRequiredVersion = new Version(11, 1, 3, 0);
                bool neoHasQuickActionRegisterCall = version.CompareTo(minRequiredVersion) < 0;
                Log.Info($"Checking Neo version {version} against required version {minRequiredVersion} - Neo has register quick action = {neoHasQuickActionRegisterCall}");
                return neoHasQuickActionRegisterCall;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception checking Neo version: {ex}");
                return false;
            }
        }

        private void Timer_OnTick(object sender, EventArgs e)
        {
            // Exceptions are logged and swallowed here, so they never propagate out of the timer
            // event handler.
            try
            {
                // start out immediately after first timer tick
                if (mFirstUpdate || mConsoleWindowService.ConsoleOpen())
                {
                    UpdateQuickAction();
                    // The flag is cleared only after a successful update. If UpdateQuickAction
                    // throws, the next tick tries again even with the console closed.
                    mFirstUpdate = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception updating Registration state: {ex.Message}");
            }
        }

        private void UpdateQuickAction()
        {
            bool wasShowingRegistrationAction = mShowingRegistrationAction;
            // If we haven't yet registered the AJS with a tenant, then we want to show a warning.
            // This state can happen if the initial silent tenant registration attempt failed.
            bool showRegistrationAction = false;
            if (Utils.GetTenantAffiliationUri() != null && !mIsRetailDemoMode)
            {
                // The delay property is in minutes and is converted to seconds to match Unix time.
                // For example, a delay of 30 gives 1800, so an attempt made 1900 seconds ago shows
                // the warning and one made 1000 seconds ago does not.
                long button_delay_seconds = CppLibs.GetPropertyInteger("UserInteraction.CloudRegistrationButtonDelay") * 60;
                long last_registration_attempt_time = CppLibs.GetPropertyInteger("UserInteraction.LastCloudRegistrationAttemptTime");
                showRegistrationAction = (Helpers.DateTimeToUnixTime(DateTime.UtcNow) - last_registration_attempt_time) > button_delay_seconds;
            }

            // Only a change from hidden to shown adds the notification, so later ticks that still
            // want it shown do nothing.
            if (!wasShowingRegistrationAction && showRegistrationAction)
            {
                Log.Debug("Show quick action cloud-registration");
                // The view model is built on the UI thread because this method can run on a pool
                // thread from Register. BeginInvoke queues that work, so
                // mShowingRegistrationAction becomes true before the notification actually
                // appears.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    var viewModel = new RegistrationViewModel(this);
                    mNotificationAreaProvider.AddOrUpdate(
                        RegistrationModuleInfo.Instance.SdkIdentifier,
                        CustomNotification.CreateFromViewModel("cloud-registration", viewModel).WithSeverity(NotificationAreaSeverityType.Warning));
                }));
            }
            else if (wasShowingRegistrationAction && !showRegistrationAction)
            {
                Log.Debug("Hide quick action cloud-registration");
                // Remove is called directly on whichever thread is running this method, without
                // going through the dispatcher.
                mNotificationAreaProvider.Remove(RegistrationModuleInfo.Instance.SdkIdentifier, "cloud-registration");
            }

            mShowingRegistrationAction = showRegistrationAction;
        }


        /// <summary>
        /// Attempt real-time registration with the CCS
        /// </summary>
        public async Task Register()
        {
            Log.Debug("Register request");
            // The browser launch and the property writes run on a pool thread. The view model
            // discards the returned task.
            await Task.Run(() =>
            {
                // Only allow registration in pro kodiak.
                // We don't need to double check IsProKodiakProduct() here because the tenant affiliation URI will be null on any other product
                Uri TenantAffiliationUri = Utils.GetTenantAffiliationUri();
                if (TenantAffiliationUri != null && !mIsRetailDemoMode)
                {
                    mBrowserNavigate.OpenUrl(TenantAffiliationUri);
                    long time_now = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
                    // Storing the time now makes the next evaluation see about 0 seconds elapsed,
                    // which is below any positive delay. The UpdateQuickAction call below
                    // therefore removes the warning.
                    CppLibs.SetProperty("UserInteraction.LastCloudRegistrationAttemptTime", (int)time_now);
                    UpdateQuickAction();
                }
            });
        }
    }
}
