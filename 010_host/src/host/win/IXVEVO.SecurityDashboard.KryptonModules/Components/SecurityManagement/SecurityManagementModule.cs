/*
 * Builds the dashboard card for the security management component. It passes the identifier and
 * version from the singleton module info, a fixed title, the settings view model and a default
 * image to the base status module. On load it maps each health value to an image pair. The initial
 * state, about text and display version come from static helpers, read either when the module is
 * built or when the property is read.
 */
using System;

using ValneMex;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement.Views;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;


namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement
{
    public sealed class SecurityManagementModule : StatusModule<SettingsViewModel>, IStateModule
    {

        public SecurityManagementModule(SettingsViewModel settingsViewModel)
            : base(
                  SecurityManagementModuleInfo.Instance.SdkIdentifier,
                  SecurityManagementModuleInfo.Instance.Version,
                  "IXVEVO Security Management",
                  settingsViewModel,
                  new Uri(@"pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/HPSecurityManagement.png")
                  )
        {
        }

        /// <summary>
        /// Evaluated once per instance, at construction; if the service's visibility check fails,
        /// the module starts Disabled.
        /// </summary>
        public ModuleState State { get; set; } =
            SecurityManagementService.ShouldShowModule() ? ModuleState.Active : ModuleState.Disabled;

        /// <summary>
        /// base.OnLoad runs first. Then Normal, Running, Warning and Error each get a main image
        /// and an _HC variant, both built from the same root path.
        /// </summary>
        protected override void OnLoad()
        {
            base.OnLoad();

            String rootImagePath = @"pack://application:,,,/IXVEVO.SecurityDashboard.KryptonModules.honeycomb;component/Images/";

            RegisterCardImages(ApplicationHealth.Normal,
                new Uri(rootImagePath + @"HPSecurityManagement.png"),
                new Uri(rootImagePath + @"HPSecurityManagement_HC.png"));

            RegisterCardImages(ApplicationHealth.Running,
                new Uri(rootImagePath + @"HPSecurityManagement_running.png"),
                new Uri(rootImagePath + @"HPSecurityManagement_running_HC.png"));

            RegisterCardImages(ApplicationHealth.Warning,
                new Uri(rootImagePath + @"HPSecurityManagement_warning.png"),
                new Uri(rootImagePath + @"HPSecurityManagement_warning_HC.png"));

            RegisterCardImages(ApplicationHealth.Error,
                new Uri(rootImagePath + @"HPSecurityManagement_error.png"),
                new Uri(rootImagePath + @"HPSecurityManagement_error_HC.png"));
        }

        public string DisplayName => ValneMex.Properties.Resources.DisplayName_SecurityManagement;
        
        public uint PreferredDisplayRank => 1000u;

        /// <summary>
        /// Falls back to a dash when no agent version is returned.
        /// </summary>
        public string DisplayVersion => ValneMex.Utils.AgentVersion() ?? "-";

        public string AboutText => SecurityManagementService.AboutText();
    }
}
