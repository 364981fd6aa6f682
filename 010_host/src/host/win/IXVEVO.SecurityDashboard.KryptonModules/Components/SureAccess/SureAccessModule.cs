/*
 * Builds the dashboard card for Sure Access from the singleton module info, a fixed title, its
 * settings view model, and card images for each health value. It also fulfils the logging module
 * contract by forwarding the enable flag and the unlocked check to the injected logging service.
 * The initial Active or Disabled state comes from the service's static visibility check at
 * construction.
 */
using System;

using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess.Views;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;

using ValneMex;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess
{
    public sealed class SureAccessModule : StatusModule<SettingsViewModel>, IStateModule, ILoggingModule
    {
        /// <summary>
        /// Every logging property reads or writes through this service; no local copy of the flag
        /// is kept.
        /// </summary>
        private ILoggingService mLoggingService;

        public SureAccessModule(SettingsViewModel settingsViewModel, ILoggingService loggingService)
            : base(
                  SureAccessModuleInfo.Instance.SdkIdentifier,
                  SureAccessModuleInfo.Instance.Version,
                  "IXVEVO Sure Access",
                  settingsViewModel,
                  new Uri(@"pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureAccess.png")
                  )
        {
            mLoggingService = loggingService;
        }

        public ModuleState State { get; set; } =
            SureAccessService.ShouldShowModule() ? ModuleState.Active : ModuleState.Disabled;

        /// <summary>
        /// Uses the same resource string as DisplayName.
        /// </summary>
        public string LoggingName { get; } = ValneMex.Properties.Resources.DisplayName_SureAccess;

        /// <summary>
        /// Registers a main image and an _HC image for Normal, Running, Warning and Error, after
        /// base.OnLoad has run.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();

            String rootImagePath = @"pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/";

            RegisterCardImages(ApplicationHealth.Normal,
                new Uri(rootImagePath + @"HPSureAccess.png"),
                new Uri(rootImagePath + @"HPSureAccess_HC.png"));

            RegisterCardImages(ApplicationHealth.Running,
                new Uri(rootImagePath + @"HPSureAccess_running.png"),
                new Uri(rootImagePath + @"HPSureAccess_running_HC.png"));

            RegisterCardImages(ApplicationHealth.Warning,
                new Uri(rootImagePath + @"HPSureAccess_warning.png"),
                new Uri(rootImagePath + @"HPSureAccess_warning_HC.png"));

            RegisterCardImages(ApplicationHealth.Error,
                new Uri(rootImagePath + @"HPSureAccess_error.png"),
                new Uri(rootImagePath + @"HPSureAccess_error_HC.png"));
        }

        public string DisplayName => ValneMex.Properties.Resources.DisplayName_SureAccess;

        public uint PreferredDisplayRank => 600u;

        /// <summary>
        /// Shows a dash when no running version is reported.
        /// </summary>
        public string DisplayVersion => ValneMex.Utils.SureAccessRunningVersion() ?? "-";

        public string AboutText => SureAccessService.AboutText();

        /// <summary>
        /// The setter calls EnableLogging at once, and the getter asks the service on every read.
        /// </summary>
        public bool IsLoggingEnabled
        {
            get => mLoggingService.IsLoggingEnabled();
            set => mLoggingService.EnableLogging(value);
        }

        public bool IsLoggingUnlocked => mLoggingService.IsLoggingUnlocked();
    }
}
