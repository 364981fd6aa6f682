/*
 * Defines the Sure Click status module that the dashboard hosts. It passes the shared module
 * identity and version from SureClickModuleInfo.Instance, an about-box name, the injected settings
 * view model and a default card image to the StatusModule base. OnLoad then registers a normal and
 * an "_HC" card image for each of four health states, so the base can pick the image that matches
 * the current status. Visibility, about text and the Active/Inactive decision come from static
 * SureClickService calls, while the logging switches go to the injected logging service.
 */
using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.QuickActions;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.Views;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.KryptonModules.Resources;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick
{
    public sealed class SureClickModule : StatusModule<SettingsViewModel>, IStateModule, IHaveDisplayName, IHavePreferredDisplayRank, IHaveAboutText, ILoggingModule
    {
        private ILoggingService mLoggingService;

        /// <summary>
        /// Evaluated once, when the module is constructed; a later change in what ShouldShowModule
        /// reports is not picked up unless something sets State.
        /// </summary>
        public ModuleState State { get; set; } = SureClickService.ShouldShowModule() ? ModuleState.Active : ModuleState.Inactive;

        public string LoggingName { get; } = ValneMex.Properties.Resources.DisplayName_SureClick;

        // Constructor
        public SureClickModule(SettingsViewModel settingsViewModel, ILoggingService loggingService) : 
            base(SureClickModuleInfo.Instance.SdkIdentifier, SureClickModuleInfo.Instance.Version, "IXVEVO Sure Click".AboutBoxName(), settingsViewModel, 
                new Uri("pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureClick.png"))
        {
            mLoggingService = loggingService;
        }

        protected override void OnLoad()
        {
            // Base loading runs first, and the card images are registered after it.
            base.OnLoad();

            // Declare the images ModuleStatus can use
            var imageRoot = "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/";
            RegisterCardImages(ApplicationHealth.Healthy, new Uri($"{imageRoot}HPSureClick.png"), new Uri($"{imageRoot}HPSureClick_HC.png"));
            RegisterCardImages(ApplicationHealth.Running, new Uri($"{imageRoot}HPSureClick_running.png"), new Uri($"{imageRoot}HPSureClick_running_HC.png"));
            RegisterCardImages(ApplicationHealth.SoftWarn, new Uri($"{imageRoot}HPSureClick_warning.png"), new Uri($"{imageRoot}HPSureClick_warning_HC.png"));
            RegisterCardImages(ApplicationHealth.HardWarn, new Uri($"{imageRoot}HPSureClick_error.png"), new Uri($"{imageRoot}HPSureClick_error_HC.png"));
        }

        public override string Description => Resources.Resources.Description_SureClick;
        public string DisplayName => ValneMex.Properties.Resources.DisplayName_SureClick;
        public uint PreferredDisplayRank => 200;

        public string AboutText => SureClickService.AboutText();

        /// <summary>
        /// Reads and writes go straight through to the logging service; the module keeps no copy of
        /// the flag.
        /// </summary>
        public bool IsLoggingEnabled
        {
            get => mLoggingService.IsLoggingEnabled();
            set => mLoggingService.EnableLogging(value);
        }

        public bool IsLoggingUnlocked => mLoggingService.IsLoggingUnlocked();
    }
}
