/*
 * Decides on each call whether to show a one-time toast about incompatible products. The toast is
 * shown when configuration asks for it, it has not been shown yet, SureClick isolation is off, and
 * the native layer says isolation should be disabled for incompatible products. Do Not Disturb and
 * an absent user postpone it to a later call. After ShowDisabledWarning runs, the shown flag is
 * set, even if that method returned without posting a toast. When configuration stops asking while
 * the flag is set, the flag is cleared so the message can appear again later.
 */
using System;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.DisabledWarning;

public class DisabledWarningCheck
{
    private readonly IToastNotificationService mToastNotificationService;
    private readonly INavigationService mNavigationService;
    private readonly ISureClickService mSureClickService;
    private readonly ITimerService mTimerService;
    private bool                      mFinished;

    public DisabledWarningCheck(IToastNotificationService toastNotificationService, INavigationService navigationService,
        ISureClickService sureClickService, ITimerService timerService)
    {
        mToastNotificationService = toastNotificationService;
        mNavigationService        = navigationService;
        mSureClickService         = sureClickService;
        mTimerService             = timerService;

        // Only retail demo mode finishes this check. Otherwise every call re-reads the properties.
        mFinished = CppLibs.IsRetailDemoMode();
    }

    public void Check()
    {
        if (mFinished)
            return;

        try
        {
            bool showIncompatibleMessage = CppLibs.GetPropertyBoolean("UserInteraction.ShowIncompatibleProductsMessage");
            bool alreadyShownMessage     = CppLibs.GetPropertyBoolean("UserInteraction.IncompatibleProductsMessageShown");
            // Both flags are read once per call, so the reset check below sees the values from
            // before any update in this call.
            if (showIncompatibleMessage && !alreadyShownMessage && !mSureClickService.Enabled() &&
                CppLibs.ShouldDisableIsolationForIncompatibleProducts())
            {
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

                ShowDisabledWarning();
                CppLibs.SetProperty("UserInteraction.IncompatibleProductsMessageShown", true);
            }

            // The non-short-circuit & gives the same result here as &&. The flag is cleared only
            // when a message is no longer requested but is still marked shown.
            if (!showIncompatibleMessage & alreadyShownMessage)
            {
                CppLibs.SetProperty("UserInteraction.IncompatibleProductsMessageShown", false);
            }
        }
        catch (Exception e)
        {
            Log.Error("Exception updating disabled warning state: " + e.Message);
        }
    }

    private void ShowDisabledWarning()
    {
        // Returns silently; the caller still marks the message as shown.
        if (!CppLibs.AllowReminderPopups())
        {
            return;
        }

        if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowIncompatibleProductNotifications"))
        {
            Log.Info("Incompatible products notification is disabled by configuration");
            return;
        }

        string title                   = "IXVEVO Wolf Security";
        // The text is fetched on the calling thread, and only the string is captured for the
        // dispatcher lambda.
        string incompatibleProductText = Utils.GetIncompatibleProductText();

        Log.Event("Show incompatible products toast");
        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Action(() =>
            {
                DisabledWarningToastView content = new DisabledWarningToastView(incompatibleProductText, mNavigationService);
                mToastNotificationService.ShowToastNotificationAsync(title, content, false);
            }));
    }
}
