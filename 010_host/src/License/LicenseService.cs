/*
 * Watches the license on a slow timer and reminds the user as expiry nears. Each pass reads the
 * license state and the configured thresholds, may show a toast for an expiring, grace-period or
 * disabled license, and keeps one quick-action card in the notification area in step with the days
 * left. The days value and calendar day of the last toasts are stored as persistent properties,
 * and later passes compare against them. The toast, quick-action and key-entry views get this
 * instance and call back into Renew, EnterKey or Downgrade.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.License.Dialogs;
using IXVEVO.SecurityDashboard.KryptonModules.License.QuickActions;
using IXVEVO.SecurityDashboard.KryptonModules.License.Toast;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI.ChildWindow;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;

namespace IXVEVO.SecurityDashboard.KryptonModules.License;

[SuppressMessage("ReSharper", "ConvertClosureToMethodGroup")]
internal class LicenseService : ILicenseService, IStartWhenHostReady
{
    private const string LicenseQuickActionId = "license-reminder";
    /// <summary>
    /// Written when a renewal is detected; it is larger than any threshold, so the next threshold
    /// crossed toasts again.
    /// </summary>
    private const int MaxLicenseReminderToastDays = 1000000;
    /// <summary>
    /// Written on reset, so that curUnixDay &gt;= -1 + interval already holds and the first
    /// disabled-license toast is not delayed.
    /// </summary>
    private const int MinLicenseReminderDisabledToastUnixDay = -1;

    private readonly INotificationAreaProvider mNotificationAreaProvider;
    private readonly IToastNotificationService mToastNotificationService;
    private readonly IChildWindowManager mChildWindowManager;
    private readonly IConsoleWindowService mConsoleWindowService;
    private readonly ITimerService mTimerService;

    /// <summary>
    /// int.MinValue means no quick action is posted; any other value is the daysUntilExpiry last
    /// posted.
    /// </summary>
    private int mLastLicenseQuickActionDaysCurrent = int.MinValue;
    /// <summary>
    /// Makes the first pass post the quick action even with the console closed; it is cleared only
    /// when a pass ends without an exception.
    /// </summary>
    private bool mFirstUpdate = true;
    /// <summary>
    /// Keeps timer ticks and RefreshState calls from interleaving their reads and writes of the
    /// stored reminder state and the quick-action field.
    /// </summary>
    private readonly object mUpdateStateLock = new();

    public LicenseService(
        INotificationAreaProvider notificationAreaProvider,
        IToastNotificationService toastNotificationService,
        IChildWindowManager childWindowManager,
        IConsoleWindowService consoleWindowService,
        ITimerService timerService)
    {
        mNotificationAreaProvider = notificationAreaProvider;
        mToastNotificationService = toastNotificationService;
        mChildWindowManager = childWindowManager;
        mConsoleWindowService = consoleWindowService;
        mTimerService = timerService;
    }

    public void Start()
    {
        if (!KryptonUtils.AllowModuleToRun())
        {
            return;
        }

        // Only pro products get reminders; the first check runs at once instead of waiting for the
        // first slow tick.
        if (CppLibs.IsProProduct())
        {
            Timer_OnTick(null,null);
            mTimerService.OnSlowTick += Timer_OnTick;
        }
    }

    private void Timer_OnTick(object? sender, EventArgs? e)
    {
        UpdateState();
    }

    public void RefreshState()
    {
        UpdateState();
    }

    private void UpdateState()
    {
        lock (mUpdateStateLock)
        {
            try
            {
                var licenseState = Utils.GetLicenseUIState();
                var expireToastThresholdDays =
                    Utils.GetLicenseThresholdDays(CppLibs.GetPropertyString("UserInteraction.LicenseExpiringToastThresholdDays"));
                var graceToastIntervalDays =
                    CppLibs.GetPropertyInteger("UserInteraction.LicenseGraceToastIntervalDays");
                var expiredToastIntervalDays =
                    CppLibs.GetPropertyInteger("UserInteraction.LicenseExpiredToastIntervalDays");
                // Quick-action thresholds come from agent state and toast thresholds from a
                // property, so the two lists can differ.
                var quickActionThresholdDays =
                    Utils.GetLicenseThresholdDays(Utils.ReadAgentStateString("IdM.LicenseReminderThresholds"));
                Log.Verbose(
                    $"ExpiringToastThresholdDays={string.Join(",", expireToastThresholdDays)}, " +
                    $"GraceToastIntervalDays={graceToastIntervalDays}, " +
                    $"ExpiredToastIntervalDays={expiredToastIntervalDays}, " +
                    $"QuickActionThresholdDays={string.Join(",", quickActionThresholdDays)}");

                // The admin option is offered exactly when renew is not.
                var enableAdmin = !licenseState.CanShowRenew;
                var enableWithoutLicense = licenseState.IsDefaultWpseTenant && AgentVersionSupportsEnterKey();
                var enableDowngrade = (licenseState.IsDefaultWpseTenant || licenseState.NoTenant)
                                      && !licenseState.LicenseValid && AgentVersionSupportsDowngrade();
                // Toasts are evaluated on every pass, but the quick action only on the first pass
                // or while the console window is open.
                var shouldUpdateQuickActions = mFirstUpdate || mConsoleWindowService.ConsoleOpen();

                UpdateToast(licenseState.DaysUntilExpiry, licenseState.GracePeriodDays,
                    expireToastThresholdDays, graceToastIntervalDays, expiredToastIntervalDays,
                    licenseState.ShowLicenseExpiringReminders, licenseState.ShowLicenseExpiredReminders,
                    licenseState.CanShowRenew);

                if (!shouldUpdateQuickActions)
                {
                    // Returning here leaves mFirstUpdate as it was.
                    return;
                }

                UpdateQuickAction(licenseState.DaysUntilExpiry, quickActionThresholdDays,
                    licenseState.GracePeriodDays,
                    licenseState.ShowLicenseExpiringReminders, licenseState.ShowLicenseExpiredReminders, enableAdmin,
                    licenseState.CanShowRenew,
                    enableWithoutLicense, enableDowngrade);

                mFirstUpdate = false;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so ticks keep coming; if it happens
                // before the quick action was updated, mFirstUpdate stays true and the next pass
                // retries.
                Log.Error("Exception updating License state: " + e.Message);
            }
        }
    }

    private int GetLastLicenseReminderToastDays()
    {
        return CppLibs.GetPropertyInteger("UserInteraction.LastLicenseReminderToastDays");
    }

    private int GetLastLicenseReminderDisabledToastUnixDay()
    {
        return CppLibs.GetPropertyInteger("UserInteraction.LastLicenseReminderDisabledToastUnixDay");
    }

    private void SetLastLicenseReminderToastDays(int daysToExpiry)
    {
        CppLibs.SetProperty("UserInteraction.LastLicenseReminderToastDays", daysToExpiry,
            CppLibs.PropertyType.Persistent);
    }

    private void SetLastLicenseReminderDisabledToastUnixDay(int unixDay)
    {
        CppLibs.SetProperty("UserInteraction.LastLicenseReminderDisabledToastUnixDay", unixDay,
            CppLibs.PropertyType.Persistent);
    }

    private bool AgentVersionSupportsEnterKey()
    {
        var minimumLocalVersion = new Version(4, 4, 34, 0);
        var minimumProductionVersion = new Version(4, 4, 34, 327);
        return CheckAgentVersion(minimumLocalVersion, minimumProductionVersion);
    }

    private bool AgentVersionSupportsDowngrade()
    {
        var minimumLocalVersion = new Version(4, 4, 2, 0);
        var minimumProductionVersion = new Version(4, 4, 2, 2243);
        return CheckAgentVersion(minimumLocalVersion, minimumProductionVersion);
    }

    private bool CheckAgentVersion(Version requiredLocalVersion, Version requiredProductionVersion)
    {
        var susVersionString = Utils.AgentVersion();

        if (string.IsNullOrEmpty(susVersionString))
        {
            Log.Error("Unable to detect Security Update Service version");
            return false;
        }

        try
        {
            var susVersion = new Version(susVersionString);
            var result = ((susVersion.CompareTo(requiredLocalVersion) == 0) ||
                          (susVersion.CompareTo(requiredProductionVersion) >= 0));
            Log.Verbose(
                $"Checking SUS version {susVersion} against required version {requiredProductionVersion} - result = {result}");
            return result;
        }
        catch (Exception e)
        {
            Log.Error("Exception checking SUS version: " + e);
            return false;
        }
    }

    /// <summary>
    /// Posts, refreshes or removes the single quick-action card. Only a change in daysUntilExpiry
    /// re-posts it; the other flags are read only when that happens.
    /// </summary>
    private void UpdateQuickAction(int daysUntilExpiry, List<int> thresholdDays, int gracePeriodDays,
        bool showLicenseExpiringReminders, bool showLicenseExpiredReminders, bool showAdmin, bool showRenew, bool showEnterKey, bool showDowngrade)
    {
        var showQuickAction = false;
        var showExpiryDate = false;

        if (showLicenseExpiredReminders && daysUntilExpiry < 0)
        {
            // Expired and in grace or disabled
            showQuickAction = true;
        }
        else if (showLicenseExpiringReminders && daysUntilExpiry >= 0)
        {
            // Still expiring, notification enabled
            showQuickAction = true;
            // Show expiry info if threshold length is 0 or if we're outside first expiry threshold
            if (thresholdDays.Count == 0 || daysUntilExpiry > thresholdDays.First())
            {
                // With thresholds [30,7], 45 days left shows the expiry date and 20 days left does
                // not.
                showExpiryDate = true;
            }
        }

        var wasShowing = mLastLicenseQuickActionDaysCurrent != int.MinValue;

        if (showQuickAction && daysUntilExpiry != mLastLicenseQuickActionDaysCurrent)
        {
            Log.Debug(
                $"Showing license reminder quick action: {daysUntilExpiry} days, grace {gracePeriodDays}, showExpiryDate {showExpiryDate}, showAdmin {showAdmin}, showRenew {showRenew}, showEnterKey {showEnterKey}, showDowngrade {showDowngrade}");
            // The card is built on the UI thread, while the tracking field below is set at once on
            // the calling thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, () =>
            {
                var viewModel = new LicenseQuickActionViewModel(this, daysUntilExpiry, gracePeriodDays, showExpiryDate,
                    showAdmin, showRenew, showEnterKey, showDowngrade);
                var notification = CustomNotification
                    .CreateFromViewModel(LicenseQuickActionId, viewModel)
                    .WithSeverity(viewModel.NotificationSeverity());
                mNotificationAreaProvider.AddOrUpdate(LicenseModuleInfo.Instance.SdkIdentifier, notification);
            });

            mLastLicenseQuickActionDaysCurrent = daysUntilExpiry;
        }
        else if (wasShowing && !showQuickAction)
        {
            Log.Debug("Hide license reminder quick action");
            // Removal also resets the field to int.MinValue, so a later show posts again even for
            // the same days value.
            RemoveQuickAction();
        }
    }

    private void RemoveQuickAction()
    {
        mNotificationAreaProvider.Remove(LicenseModuleInfo.Instance.SdkIdentifier, LicenseQuickActionId);
        mLastLicenseQuickActionDaysCurrent = int.MinValue;
    }

    /// <summary>
    /// Snaps currentDays to an interval boundary toward zero and reports whether the last toast
    /// came after that boundary. A non-positive interval never passes.
    /// </summary>
    private bool HasIntervalPassed(int lastToastDays, int currentDays, int interval)
    {
        if (interval <= 0)
        {
            return false;
        }

        if (currentDays < 0)
        {
            // Integer division truncates towards zero, rounding up to the interval boundary
            var result = currentDays / interval * interval;
            // Example: currentDays -5 and interval 3 give -5/3*3 = -3, so this is true when
            // lastToastDays > -3.
            return lastToastDays > result;
        }
        else
        {
            // Round up to the next interval boundary
            var result = (currentDays + interval - 1) / interval * interval;
            // Example: currentDays 5 and interval 3 give (5+2)/3*3 = 6, so this is true when
            // lastToastDays > 6.
            return lastToastDays > result;
        }
    }

    /// <summary>
    /// Takes the last threshold in list order that currentDays has reached, and passes if the last
    /// toast happened before that threshold. With [30,7,1] and 5 days left, the threshold is 7: a
    /// toast at 10 days passes, and after toasting at 5 the check fails until day 1.
    /// </summary>
    private bool HasThresholdPassed(int lastToastDays, int currentDays, List<int> thresholds)
    {
        int? threshold = null;

        foreach (var thresholdDays in thresholds)
        {
            if (currentDays <= thresholdDays)
            {
                threshold = thresholdDays;
            }
        }

        return threshold.HasValue && threshold.Value < lastToastDays;
    }

    private enum LicenseToastType
    {
        None,
        LicenseExpiring,
        LicenseExpiredGrace,
        LicenseExpiredDisabled,
    }

    /// <summary>
    /// Returns early, without touching stored state, when toasts are disallowed or no user is
    /// present, so the check is simply repeated on a later pass.
    /// </summary>
    private void UpdateToast(int daysUntilExpiry, int gracePeriodDays, List<int> expiringToastThresholdDays,
        int graceToastIntervalDays, int expiredToastIntervalDays, 
        bool showLicenseExpiringReminders, bool showLicenseExpiredReminders, bool showRenew)
    {
        if (!CppLibs.IsToastNotificationAllowed() || 
            !mTimerService.IsUserPresent())
        {
            return;
        }

        var shouldToast = false;
        var expiryText = "";
        var renewText = "";

        var lastLicenseReminderToastDays = GetLastLicenseReminderToastDays();
        // Fewer days at the last toast than now means the expiry moved later. Both stored values
        // are reset, so reminders start over.
        if (lastLicenseReminderToastDays < daysUntilExpiry)
        {
            // License renewed since the last toast, reset reminder state
            lastLicenseReminderToastDays = MaxLicenseReminderToastDays;
            SetLastLicenseReminderToastDays(lastLicenseReminderToastDays);
            SetLastLicenseReminderDisabledToastUnixDay(MinLicenseReminderDisabledToastUnixDay);
        }

        if (showLicenseExpiredReminders && daysUntilExpiry < -gracePeriodDays)
        {
            // Expired and grace period reached
            var curUnixDay = ValneMex.Helpers.DateTimeToUnixDay(DateTime.Now);
            var lastDisabledToastUnixDay = GetLastLicenseReminderDisabledToastUnixDay();

            // Disabled-license toasts are spaced by calendar days, not by daysUntilExpiry, once
            // expiredToastIntervalDays have passed since the stored Unix day.
            if (curUnixDay >= lastDisabledToastUnixDay + expiredToastIntervalDays)
            {
                shouldToast = true;
                expiryText = Resources.Resources.Toast_LicenseExpired_Disabled_Text;
                renewText = Resources.Resources.Toast_LicenseExpiry_Unprotected_Text;
                SetLastLicenseReminderDisabledToastUnixDay(curUnixDay);
            }
        }
        else if (showLicenseExpiredReminders && daysUntilExpiry < 0)
        {
            // Expired but grace period not reached
            var daysIntoGrace = gracePeriodDays + daysUntilExpiry;

            // Example: a grace period of 14 with daysUntilExpiry -3 gives 11 for the text. The
            // values 0 and 1 use their own strings.
            if (daysIntoGrace == 0)
            {
                expiryText = Resources.Resources.Toast_LicenseExpired_GracePeriod_Text_0Day;
            }
            else if (daysIntoGrace == 1)
            {
                expiryText = Resources.Resources.Toast_LicenseExpired_GracePeriod_Text_1Day;
            }
            else
            {
                expiryText = string.Format(Resources.Resources.Toast_LicenseExpired_GracePeriod_Text_Fmt,
                    daysIntoGrace);
            }

            // Both values are shifted by one, so the first expired day maps to 0. With interval 3,
            // toasts fall on days -1, -4, -7: after a toast at -1, day -4 gives -3/3*3 = -3 and 0
            // > -3.
            if (HasIntervalPassed(lastLicenseReminderToastDays + 1, daysUntilExpiry + 1, graceToastIntervalDays))
            {
                shouldToast = true;
                renewText = Resources.Resources.Toast_LicenseExpiry_Protected_Text;
            }

            // Clears the disabled-toast day, so reaching the disabled state later toasts at once.
            SetLastLicenseReminderDisabledToastUnixDay(MinLicenseReminderDisabledToastUnixDay);
        }
        else if (showLicenseExpiringReminders && daysUntilExpiry >= 0)
        {
            // Still expiring
            if (daysUntilExpiry == 0)
            {
                expiryText = Resources.Resources.Toast_LicenseExpiring_Text_0Day;
            }
            else if (daysUntilExpiry == 1)
            {
                expiryText = Resources.Resources.Toast_LicenseExpiring_Text_1Day;
            }
            else
            {
                expiryText = string.Format(Resources.Resources.Toast_LicenseExpiring_Text_Fmt, daysUntilExpiry);
            }

            if (HasThresholdPassed(lastLicenseReminderToastDays, daysUntilExpiry, expiringToastThresholdDays))
            {
                shouldToast = true;
                renewText = Resources.Resources.Toast_LicenseExpiry_Protected_Text;
            }

            SetLastLicenseReminderDisabledToastUnixDay(MinLicenseReminderDisabledToastUnixDay);
        }

        // renewText is set only when a toast is due, so the expiry text alone never produces a
        // toast.
        if (shouldToast && expiryText != "" && renewText != "")
        {
            ShowLicenseToast("IXVEVO Wolf Pro Security", expiryText, renewText, showRenew);
            // Recording the days value here is what the threshold and interval checks compare
            // against next time.
            SetLastLicenseReminderToastDays(daysUntilExpiry);
        }
    }

    private void ShowLicenseToast(string title, string expiryText, string renewText, bool showRenew)
    {
        // When this setting is off, nothing is shown, but the caller still records the days value,
        // so the reminder counts as delivered.
        if (!CppLibs.GetPropertyBoolean("UserInteraction.ShowLicenseNotifications"))
        {
            Log.Info("License notification is disabled by configuration");
            return;
        }

        Log.Event("Showing license toast: " + expiryText);
        // The toast view is a UI element, so it is created on the dispatcher thread.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, () =>
        {
            var toast = new LicenseToastView(this, expiryText, renewText, showRenew);
            mToastNotificationService.ShowToastNotificationAsync(title, toast, false);
        });
    }

    /// <summary>
    /// Open renew link
    /// </summary>
    public async Task Renew()
    {
        Log.Debug("License renew request");
        await Utils.CheckAndOpenURL("https://renewal.example/buy/");
    }

    /// <summary>
    /// Starts enter key flow
    /// </summary>
    public async Task EnterKey()
    {
        // ConfigureAwait(true) resumes on the UI context after the dialog closes.
        await mChildWindowManager
            .ShowCustomDialog(Resources.Resources.EnterLicenseKeyDialog_Title, new EnterLicenseKeyDialog(this))
            .ConfigureAwait(true);
    }

    /// <summary>
    /// Starts downgrade flow
    /// </summary>
    public async Task Downgrade()
    {
        var downgrade = await mChildWindowManager
            .ShowCustomDialog("IXVEVO Wolf Pro Security", new DowngradeDialog())
            .ConfigureAwait(true) as bool?;

        // Only an explicit true result from the dialog proceeds; any other result does nothing.
        if (downgrade == true)
        {
            Log.Debug("Downgrade request");
            // The device service calls run off the UI thread; Fetch runs before
            // BrBaseEditionFallback, and the object is disposed afterwards.
            await Task.Run(() =>
            {
                using var deviceServiceSM = new DeviceServiceSM(DeviceServiceSM.PollThread.InProcess);
                deviceServiceSM.Fetch();
                deviceServiceSM.BrBaseEditionFallback();
            });
        }
    }

    /// <summary>
    ///  Check if currently in license expiring toast period
    /// </summary>
    /// <returns></returns>
    public bool InExpiringToastNotificationPeriod()
    {
        bool inGrace;
        int daysUntilExpiry;
        int gracePeriodDays;

        Utils.GetLicenseDays(out inGrace, out daysUntilExpiry, out gracePeriodDays);

        var thresholds =
            Utils.GetLicenseThresholdDays(
                CppLibs.GetPropertyString("UserInteraction.LicenseExpiringToastThresholdDays"));
        // The first entry counts as the farthest threshold; an empty list gives 0, so only days at
        // or below 0 count as expiring.
        int farthermostThresholdDays = thresholds.FirstOrDefault();

        if (inGrace == true || daysUntilExpiry > farthermostThresholdDays) {
            //The license is not Expiring
            return false;
        }
        else{
            //The license is Expiring            
            return true;
        }        
    }
}
