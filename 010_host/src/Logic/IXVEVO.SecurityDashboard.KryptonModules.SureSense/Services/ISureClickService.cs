/*
 * Describes the isolation component as the UI sees it. Show, Enable and Can queries decide whether
 * a control is visible or usable, and each is paired with the asynchronous action that control
 * triggers. Five events report state, initialization, setting, statistic and button changes.
 * Initialization is tracked separately for the current user and for other users, and progress is
 * given as a percentage.
 */
using System;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick
{
    public interface ISureClickService
    {
        event EventHandler OnStateChanged;
        event EventHandler OnInitializationChanged;
        event EventHandler OnSettingChanged;
        event EventHandler OnStatisticChanged;
        event EventHandler OnButtonsChanged;

        /// <summary>
        /// Passive isolation is left through WakeFromPassive, which is a separate action from
        /// RestartIsolation.
        /// </summary>
        bool IsIsolationPassive();
        Task WakeFromPassive();

        bool ShowRestartControl();
        Task RestartIsolation();

        bool EnableDisableInProgress();
        bool Enabled();
        bool CanEnable();
        Task EnableDisable(bool enable);

        bool ShowInitializationControls();
        bool EnableInitializationControls();

        bool InitializationInProgress();
        bool InitializingCurrentUser();
        bool InitializingOtherUser();
        bool CanCancelInitialization();

        int InitializationProgressPercentage();

        Task InitializeSureClick();
        Task CancelInitialization();

        long TotalApplicationsIsolated();
        long CurrentApplicationsIsolated();

        bool ShowLiveViewControl();
        bool EnableLiveViewControl();
        Task OpenLiveView();

        bool ShowSecureViewSettings();
        bool UserWantsSecureViewButton();
        Task SetUserWantsSecureViewButton(bool display);

        bool ShowAccessibilitySettings();
        bool AccessibilityEnabled();
        bool CanEnableAccessibility();
        Task SetAccessibilityEnabled(bool enable);

        bool UseSecureBrowserForPDF();
        bool CanUseSecureBrowserForPDF();
        Task SetUseSecureBrowserForPDF(bool enable);

        string AppPackSummary();

        string IncompatibleProductList();

        bool IsOutlookUnsupported();
        Task LearnMoreAboutUnsupportedOutlook();

        bool ShowSystemInfoButton();
        bool GettingSystemInfo();
        Task ShowSystemInfo();

        /// <summary>
        /// CanViewSecurely needs only the path, while ViewQuarantinedFile also takes the hash, the
        /// same path-and-hash pair that ISureSenseService.DeleteFile and RestoreFile use.
        /// </summary>
        bool CanViewSecurely(string filePath);
        Task ViewQuarantinedFile(string filePath, string fileHash);
    }
}
