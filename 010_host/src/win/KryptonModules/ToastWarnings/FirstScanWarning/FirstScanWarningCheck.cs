/*
 * Decides on each call whether to show the first scan reminder toast and, if so, queues it on the
 * UI thread. Check passes through a chain of CppLibs property, activation, console and SureSense
 * gates. It then applies two timing gates based on UserInteraction.FirstCheckTime and the last
 * shown time, followed by Do Not Disturb and user presence checks. After showing, it stores the
 * current Unix time so the next reminder waits a full interval.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.FirstScanWarning
{
    public class FirstScanWarningCheck
    {
        private readonly IToastNotificationService mToastNotificationService;
        private readonly INavigationService mNavigationService;
        private readonly ISureSenseService mSureSenseService;
        private readonly ITimerService mTimerService;

        private bool mFinished;

        public FirstScanWarningCheck(IToastNotificationService toastNotificationService, INavigationService navigationService, ISureSenseService sureSenseService, ITimerService timerService)
        {
            mToastNotificationService = toastNotificationService;
            mNavigationService = navigationService;
            mSureSenseService = sureSenseService;
            mTimerService = timerService;

            // Retail demo mode disables the check for the life of the object; nothing else sets
            // mFinished.
            mFinished = CppLibs.IsRetailDemoMode();
        }

        public void Check()
        {
            if (mFinished)
                return;

            try
            {
                if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowFirstScanWarnings"))
                    return;

                if (!CppLibs.GetPropertyBoolean("UserInteraction.EligibleForFirstScanWarnings"))
                    return;

                if (CppLibs.GetPropertyBoolean("UserInteraction.FirstScanWarningDontRemindAgain"))
                    return;

                if (!CppLibs.IsProductActivated())
                    return;

                if (!CppLibs.AllowDesktopConsole())
                    return;

                // Reminds only while SureSense still reports that a full scan is pending.
                if (!mSureSenseService.AwaitingFullScan())
                    return;
                
                long currentUnixTime = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
                int firstCheckTime = CppLibs.GetPropertyInteger("UserInteraction.FirstCheckTime");
                // Converts days to seconds, so 7 days gives 604800; the first reminder uses the
                // same interval unless the delay flag below is set.
                int intervalSeconds = CppLibs.GetPropertyInteger("UserInteraction.FirstScanWarningIntervalDays") * 24 * 60 * 60;
                int firstReminderSeconds = intervalSeconds;
                bool firstReminder = CppLibs.GetPropertyBoolean("UserInteraction.DelayNotificationsAfterActivation");
                // With the delay flag, the first reminder waits 31 days (2678400 s) after
                // FirstCheckTime; for example, a FirstCheckTime of 1000000 means nothing is shown
                // before 3678400.
                if (firstReminder)
                    firstReminderSeconds = 31 * 24 * 60 * 60; // one month in seconds 
                if (currentUnixTime < firstCheckTime + firstReminderSeconds)
                    return;

                // LastShownTime reads 0 before any toast, so this gate passes the first time;
                // after a toast at time T, the next can come at T + intervalSeconds.
                int lastNotificationTime = CppLibs.GetPropertyInteger("UserInteraction.FirstScanWarningLastShownTime");
                if (currentUnixTime < lastNotificationTime + intervalSeconds)
                    return;

                if (!CppLibs.IsToastNotificationAllowed())
                {
                    Log.Debug("Not showing popup because of Do Not Disturb state");
                    return;
                }

                if (!mTimerService.IsUserPresent())
                {
                    Log.Debug("Not showing popup because user is not present");
                    return;
                }

                ShowFirstScanWarning();

                // Written after ShowFirstScanWarning returns, including when AllowReminderPopups
                // made it skip the toast, so the interval restarts either way.
                CppLibs.SetProperty("UserInteraction.FirstScanWarningLastShownTime", (int)currentUnixTime, CppLibs.PropertyType.VOLATILE);
            }
            catch (Exception e)
            {
                Log.Error("Exception updating first scan warning state: " + e.Message);
            }
        }

        private void ShowFirstScanWarning()
        {
            if (!CppLibs.AllowReminderPopups())
                return;

            Log.Event("Showing first scan warning toast");

            // BeginInvoke queues the view creation on the WPF dispatcher thread, where controls
            // must be created, and returns at once; exceptions inside the lambda are not caught by
            // Check's try block.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                FirstScanWarningToastView toastView = new FirstScanWarningToastView(mNavigationService);
                mToastNotificationService.ShowToastNotificationAsync(ValneMex.Properties.Resources.DisplayName_SureSense, toastView);
            }));
        }
    }
}
