/*
 * Shows a one-time welcome toast for the product type that IsProKodiakProduct reports. Check walks
 * a set of gates on each call. Once the HaveShownKodiakWelcome property is true, it marks itself
 * finished so later ticks return immediately. ShowKodiakWelcome queues the toast on the UI thread
 * and records that it was shown.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Registration;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.KodiakWelcome
{
    public class KodiakWelcomeCheck
    {
        private readonly IToastNotificationService mToastNotificationService;
        private readonly IRegistrationService mRegistrationService;
        private readonly ITimerService mTimerService;
        
        private bool mFinished;

        public KodiakWelcomeCheck(IToastNotificationService toastNotificationService, IRegistrationService registrationService, ITimerService timerService)
        {
            mToastNotificationService = toastNotificationService;
            mRegistrationService = registrationService;
            mTimerService = timerService;

            // Finished from the start on other product types and in retail demo mode, so Check
            // never evaluates its gates there.
            mFinished = !CppLibs.IsProKodiakProduct() || CppLibs.IsRetailDemoMode();
        }

        public void Check()
        {
            if (mFinished)
                return;

            try
            {
                // The stored flag ends the check for good; on the call after ShowKodiakWelcome
                // sets it, mFinished becomes true.
                if (CppLibs.GetPropertyBoolean("UserInteraction.HaveShownKodiakWelcome"))
                {
                    mFinished = true;
                    return;
                }

                if (!CppLibs.GetPropertyBoolean("UserInteraction.ReadyForKodiakWelcome"))
                    return;

                if (!CppLibs.IsProductActivated())
                    return;

                if (CppLibs.IsIsolationPassive())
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

                ShowKodiakWelcome();
            }
            catch (Exception e)
            {
                Log.Error("Exception updating Kodiak welcome state: " + e.Message);
            }
        }

        private void ShowKodiakWelcome()
        {
            // When reminder popups are disallowed, nothing is recorded, so the welcome is tried
            // again on later ticks.
            if (!CppLibs.AllowReminderPopups())
                return;

            string windowTitle = "IXVEVO Wolf Pro Security";

            Log.Event("Showing kodiak welcome toast");

            // The view is created on the dispatcher thread; the properties below are written as
            // soon as the work is queued, before the toast is displayed.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                KodiakWelcomeToastView toastView = new KodiakWelcomeToastView(mRegistrationService);
                mToastNotificationService.ShowToastNotificationAsync(windowTitle, toastView);
            }));

            long unixTime = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
            // Stores the show time in the LastCloudRegistrationReminderTime property, in Unix
            // seconds cast to int.
            CppLibs.SetProperty("UserInteraction.LastCloudRegistrationReminderTime", (int)unixTime, CppLibs.PropertyType.VOLATILE);
            // Uses the two-argument SetProperty overload, unlike the VOLATILE writes elsewhere in
            // these checks; once this is true, Check finishes on its next call.
            CppLibs.SetProperty("UserInteraction.HaveShownKodiakWelcome", true);
        }
    }
}
