/*
 * Decides on each call whether to show the cloud registration reminder toast, and stops for good
 * once it is no longer needed. It starts finished unless the product is the pro variant, a tenant
 * affiliation URI exists, and retail demo mode is off. Each call walks a chain of gates in this
 * order: URI still present, reminder cap, nonzero interval, welcome already shown, no don't-remind
 * opt-out, enough time since the last reminder and since first check, no license-expiry toast
 * period, toasts allowed, and user present. Gates that return without setting mFinished are
 * retried on the next call. Showing a reminder bumps the stored count and stamps the time.
 * Intervals are stored in minutes and compared in Unix seconds.
 */
using System;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.License;
using IXVEVO.SecurityDashboard.KryptonModules.Registration;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.CloudRegistration;

public class CloudRegistrationCheck
{
    private readonly IToastNotificationService mToastNotificationService;
    private readonly ILicenseService           mLicenseService;
    private readonly IRegistrationService      mRegistrationService;
    private readonly ITimerService             mTimerService;
    /// <summary>
    /// Once true, Check returns at once on every later call.
    /// </summary>
    private bool                               mFinished;

    public CloudRegistrationCheck(IToastNotificationService toastNotificationService, ILicenseService licenseService,
        IRegistrationService registrationService, ITimerService timerService)
    {
        mToastNotificationService = toastNotificationService;
        mLicenseService           = licenseService;
        mRegistrationService      = registrationService;
        mTimerService             = timerService;

        // Not finished only when all three hold: pro product, URI present, not demo mode.
        mFinished = !CppLibs.IsProKodiakProduct() || Utils.GetTenantAffiliationUri() == null || CppLibs.IsRetailDemoMode();
    }

    public void Check()
    {
        if (mFinished)
            return;

        try
        {
            // If the URI has disappeared since construction, reminders stop for good once a JWT
            // exists. Otherwise the check simply waits and tries again later.
            if (Utils.GetTenantAffiliationUri() == null)
            {
                if (Utils.HasJWT())
                    mFinished = true;

                return;
            }

            int maxReminders = CppLibs.GetPropertyInteger("UserInteraction.CloudRegistrationMaximumReminders");
            int reminderCnt  = CppLibs.GetPropertyInteger("UserInteraction.CloudRegistrationReminderCount");
            // A negative maximum means no cap. With a maximum of 3 and a count of 3, the check
            // finishes permanently.
            if (maxReminders >= 0 && reminderCnt >= maxReminders)
            {
                mFinished = true;
                return;
            }

            // The property is in minutes and is turned into seconds. A value of 0 suppresses
            // reminders on this call without finishing, so a later nonzero value re-enables them.
            long reminderInterval = CppLibs.GetPropertyInteger("UserInteraction.CloudRegistrationReminderInterval") * 60;
            if (reminderInterval == 0)
                return;

            // Don't allow reminders until after the welcome popup appears
            if (!CppLibs.GetPropertyBoolean("UserInteraction.HaveShownKodiakWelcome"))
                return;

            if (CppLibs.GetPropertyBoolean("UserInteraction.CloudRegistrationDontRemindAgain"))
                return;

            long now                 = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
            long startupReminderTime = CppLibs.GetPropertyInteger("UserInteraction.CloudRegistrationReminderDelay") * 60;
            long firstCheckTime      = CppLibs.GetPropertyInteger("UserInteraction.FirstCheckTime");
            long lastReminderTime    = CppLibs.GetPropertyInteger("UserInteraction.LastCloudRegistrationReminderTime");
            // Both spacing rules must pass. With an interval of 60 min (3600 s), a last reminder
            // at 1000 and now at 4000, the gap is 3000 < 3600, so nothing is shown.
            if (now - lastReminderTime < reminderInterval || now - firstCheckTime < startupReminderTime)
                return;

            // No reminder is shown while the license service is in its expiring-toast period.
            if (mLicenseService.InExpiringToastNotificationPeriod())
                return;

            // Do Not Disturb is not a finishing condition, so the reminder is retried on a later
            // call.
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

            ShowCloudRegistration();
        }
        catch (Exception e)
        {
            Log.Error("Exception updating cloud registration state: " + e.Message);
        }
    }

    private void ShowCloudRegistration()
    {
        // When reminder popups are disallowed, neither the count nor the last reminder time
        // changes.
        if (!CppLibs.AllowReminderPopups())
        {
            return;
        }

        string title        = "IXVEVO Wolf Pro Security";

        int currentCount           = CppLibs.GetPropertyInteger("UserInteraction.CloudRegistrationReminderCount");
        int newCount               = currentCount + 1;
        // The opt-out checkbox is offered from the third reminder on: a stored count of 2 gives
        // newCount 3, which is greater than 2.
        bool allowDontRemindAgain  = newCount > 2;

        Log.Event("Showing cloud registration toast");
        // The toast is built on the dispatcher asynchronously. The count and timestamp below are
        // written right away, even before the toast appears.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Action(() =>
            {
                CloudRegistrationToastView content = new CloudRegistrationToastView(mRegistrationService, allowDontRemindAgain);
                mToastNotificationService.ShowToastNotificationAsync(title, content, false);
            }));

        CppLibs.SetProperty("UserInteraction.CloudRegistrationReminderCount", newCount);

        long now = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
        // Stored as an int, matching how it is read back through GetPropertyInteger.
        CppLibs.SetProperty("UserInteraction.LastCloudRegistrationReminderTime", (int)now);
    }
}
