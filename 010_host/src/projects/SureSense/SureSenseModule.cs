/*
 * Status module for the SureSense card. The constructor takes a settings view model and a logging
 * service, decides at creation whether the module is shown or hidden, and passes identity and a
 * default card image to the base. On load it registers two image URIs, a plain one and an _HC one,
 * for each of four health states. Its display properties read the running version, about text and
 * logging switches from other services.
 */
using System;
using System.Windows;

using ValneMex;

using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense
{
    public sealed class SureSenseModule : StatusModule<SettingsViewModel>, IStateModule, IHaveDisplayName, IHavePreferredDisplayRank, IHaveDisplayVersion, IHaveAboutText, ILoggingModule
    {
        private ILoggingService mLoggingService;

        /// <summary>
        /// Evaluated once when the instance is created; a later change in what ShouldShowModule
        /// returns is not picked up unless something assigns State.
        /// </summary>
        public ModuleState State { get; set; } = SureSenseService.ShouldShowModule() ? ModuleState.Shown : ModuleState.Hidden;

        public string LoggingName { get; } = ValneMex.Properties.Resources.DisplayName_SureSense;

        public SureSenseModule(SettingsViewModel settingsViewModel, ILoggingService loggingService) :
            base(SureSenseModuleInfo.Instance.SdkIdentifier,
                SureSenseModuleInfo.Instance.Version, "IXVEVO Sure Sense", settingsViewModel,
                new Uri("pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSureSense.png"))
        {
            mLoggingService = loggingService;
        }

        #region Overrides of BaseModule

        protected override void OnLoad()
        {
            base.OnLoad();

            Log.Info("SureSense module loaded");

            var imageRoot = "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/";
            // One registration per health state, each pairing a standard image with its _HC
            // variant built from the shared root.
            RegisterCardImages(ApplicationHealth.Ok,
                new Uri(imageRoot + "HPSureSense.png"),
                new Uri(imageRoot + "HPSureSense_HC.png"));
            RegisterCardImages(ApplicationHealth.Running,
                new Uri(imageRoot + "HPSureSense_running.png"),
                new Uri(imageRoot + "HPSureSense_running_HC.png"));
            RegisterCardImages(ApplicationHealth.Warning,
                new Uri(imageRoot + "HPSureSense_warning.png"),
                new Uri(imageRoot + "HPSureSense_warning_HC.png"));
            RegisterCardImages(ApplicationHealth.Error,
                new Uri(imageRoot + "HPSureSense_error.png"),
                new Uri(imageRoot + "HPSureSense_error_HC.png"));
        }

        #endregion

        #region Overrides of BaseModule

        public override string Description => Resources.Resources.Description_SureSense;

        #endregion

        public string DisplayName => ValneMex.Properties.Resources.DisplayName_SureSense;
        public uint PreferredDisplayRank => 100;
        /// <summary>
        /// Falls back to "-" when the running version comes back null.
        /// </summary>
        public string DisplayVersion => Utils.SureSenseRunningVersion() ?? "-";
        public string AboutText => SureSenseService.AboutText();

        /// <summary>
        /// Reads and writes go straight to the logging service; the module caches nothing.
        /// </summary>
        public bool IsLoggingEnabled
        {
            get => mLoggingService.IsLoggingEnabled();
            set => mLoggingService.EnableLogging(value);
        }

        public bool IsLoggingUnlocked => mLoggingService.IsLoggingUnlocked();
    }
}
