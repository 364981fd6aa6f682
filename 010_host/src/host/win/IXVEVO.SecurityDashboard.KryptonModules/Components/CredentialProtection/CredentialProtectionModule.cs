/*
 * Dashboard module for credential protection, built from a settings view model and a logging
 * service. It starts as Normal or Hidden according to
 * CredentialProtectionService.ShouldShowModule. On load it registers a pair of card images for
 * each of four health values. Description, display name, about text and the logging flags are read
 * live from resources, the service or ILoggingService on each access. LoggingName is the
 * exception: it is captured once per instance.
 */
using System;
using IXVEVO.Honeycomb.Sdk.Win10.Logging;
using IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection.Views;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using Resources = IXVEVO.SecurityDashboard.KryptonModules.Resources.Resources;
using ValneMexCppLibs = ValneMex.CppLibs; 
using Res = ValneMex.Properties.Resources;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection
{
    /// <summary>
    /// Defines a module for Credential Protection.
    /// </summary>
    public sealed class CredentialProtectionModule : StatusModule<SettingsViewModel>, IStateModule, IHaveDisplayName, IHavePreferredDisplayRank,  IHaveAboutText, ILoggingModule
    {
        /// <summary>
        /// Evaluated once, at construction; later visibility changes come from the service calling
        /// IModuleUpdateState, not from this initializer.
        /// </summary>
        public ModuleState State { get; set; } = CredentialProtectionService.ShouldShowModule() ? ModuleState.Normal : ModuleState.Hidden;
        public string LoggingName { get; } = Res.DisplayName_CredentialProtection;

        private ILoggingService mLoggingService;

        public CredentialProtectionModule(SettingsViewModel settingsViewModel, ILoggingService loggingService)
            : base(CredentialProtectionModuleInfo.Instance.SdkIdentifier,
                   CredentialProtectionModuleInfo.Instance.Version,
                   "IXVEVO Credential Protection",
                   settingsViewModel,
                   new Uri("pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPCredentialProtection.png"))
        {
            mLoggingService = loggingService;
        }

        /// <summary>
        /// Handles on load event.
        /// </summary>
        protected override void OnLoad()
        {
            // Base loading runs first; then Healthy, Running, Warning and Error each get a plain
            // image and an _HC image, both under the same pack URI prefix.
            base.OnLoad();

            // Register the card images.
            string imagePath = "pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/";
            RegisterCardImages(ApplicationHealth.Healthy, new Uri(imagePath + "HPCredentialProtection.png"), new Uri(imagePath + "HPCredentialProtection_HC.png"));
            RegisterCardImages(ApplicationHealth.Running, new Uri(imagePath + "HPCredentialProtection_running.png"), new Uri(imagePath + "HPCredentialProtection_running_HC.png"));
            RegisterCardImages(ApplicationHealth.Warning, new Uri(imagePath + "HPCredentialProtection_warning.png"), new Uri(imagePath + "HPCredentialProtection_warning_HC.png"));
            RegisterCardImages(ApplicationHealth.Error, new Uri(imagePath + "HPCredentialProtection_error.png"), new Uri(imagePath + "HPCredentialProtection_error_HC.png"));
        }

        public override string Description => Resources.Resources.Description_CredentialProtection;
        public string DisplayName => Res.DisplayName_CredentialProtection;
        public uint PreferredDisplayRank => 300;
        public string AboutText => CredentialProtectionService.AboutText();

        /// <summary>
        /// Reads and writes go straight to the logging service, so every get reflects its current
        /// setting.
        /// </summary>
        public bool IsLoggingEnabled
        {
            get => mLoggingService.IsLoggingEnabled();
            set => mLoggingService.EnableLogging(value);
        }

        public bool IsLoggingUnlocked => mLoggingService.IsLoggingUnlocked();
    }
}
