/*
 * Once the host is ready, shows up to two fixed entries in the notification area. A critical build
 * warning appears when the kBuildWarning text is not blank, and an attention-required demo warning
 * appears when the native layer reports retail demo mode. The conditions are checked on the
 * calling thread. Each view model and notification is then built and added on the WPF dispatcher,
 * under this module's SDK identifier with a fixed id. The whole service does nothing when
 * KryptonUtils.AllowModuleToRun returns false.
 */
using System;
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings.QuickActions;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;

namespace IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings;

internal class StaticWarningsService : IStartWhenHostReady
{
    /// <summary>
    /// The build warning is shown only when this text has characters other than whitespace.
    /// </summary>
    private const string kBuildWarning = "";

    private readonly INotificationAreaProvider mNotificationAreaProvider;

    public StaticWarningsService(INotificationAreaProvider notificationAreaProvider)
    {
        mNotificationAreaProvider = notificationAreaProvider;
    }

    public void Start()
    {
        // When the module is not allowed to run, neither warning is evaluated or shown.
        if (!KryptonUtils.AllowModuleToRun())
            return;

        // An exception in the build-warning step also skips the demo-warning step, because both
        // share this one handler. Only the message is logged.
        try
        {
            UpdateBuildWarningQuickAction();
            UpdateDemoWarningQuickAction();
        }
        catch (Exception e)
        {
            Log.Error("Exception updating quick actions: " + e.Message);
        }
    }

    private void UpdateBuildWarningQuickAction()
    {
        // Trim makes whitespace-only text count as no warning, so no quick action is queued.
        if (kBuildWarning.Trim() == string.Empty)
            return;

        Log.Debug("Show quick action build-warning");
        // BeginInvoke only queues the work, so Start returns before the notification exists. An
        // exception thrown inside the lambda surfaces on the dispatcher, not in Start's catch.
        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Action(() =>
            {
                var buildWarningViewModel = new BuildWarningViewModel();
                
                // The id is what the notification area keys this entry on, paired with the module
                // identifier passed to AddOrUpdate.
                var quickAction = CustomNotification.CreateFromViewModel("build-warning", buildWarningViewModel)
                    .WithSeverity(NotificationAreaSeverityType.Critical);
                    
                mNotificationAreaProvider.AddOrUpdate(StaticWarningsModuleInfo.Instance.SdkIdentifier, quickAction);
            }));
    }

    private void UpdateDemoWarningQuickAction()
    {
        // Outside retail demo mode, no demo warning is queued.
        if (!CppLibs.IsRetailDemoMode())
            return;

        Log.Debug("Show quick action demo-warning");
        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Action(() =>
            {
                var demoWarningViewModel = new DemoWarningViewModel();
                
                var quickAction = CustomNotification.CreateFromViewModel("demo-warning", demoWarningViewModel)
                    .WithSeverity(NotificationAreaSeverityType.AttentionRequired);
                    
                mNotificationAreaProvider.AddOrUpdate(StaticWarningsModuleInfo.Instance.SdkIdentifier, quickAction);
            }));
    }
}
