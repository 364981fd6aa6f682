using System;
using System.Diagnostics;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Logging;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection
{
    /// <summary>
    /// Identifies the <see cref="CredentialProtectionModule"/>. Regardless of whether the identifier is defined on a class definition, class constructors do not always run
    /// until after other processes request it. This class ensures that the identifier will be available and consistent for the process.
    /// </summary>
    public sealed class CredentialProtectionModuleInfo : ModuleInfo<CredentialProtectionModule>
    {
        /// <summary>
        /// Instantiates a <see cref="CredentialProtectionModuleInfo"/>.
        /// </summary>
        private CredentialProtectionModuleInfo() : base(new SdkIdentifier(Guid.Parse(@"14A872ED-BCA3-400B-890F-0209410B9C15"), SdkSystem.Windows10, "identity-protection-settings-module"), new Version(FileVersionInfo.GetVersionInfo(typeof(CredentialProtectionModuleInfo).Assembly.Location).FileVersion))
        { 
        }


        /// <summary>
        /// Registers the components of the module into a shared container so that the components can be resolved without directly referencing a module definition.
        /// </summary>
        /// <param name="containerBuilder">The shared container for this instance of the host.</param>
        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterModuleLogger<CredentialProtectionModule>(this)
                .As<ILogger>();

            // A single instance is shared by the host start hook and SettingsViewModel. They must
            // see the same state and events, so it must stay SingleInstance.
            containerBuilder.RegisterType<CredentialProtectionService>()
                .As<ICredentialProtectionService>()
                .As<IXVEVO.SecurityDashboard.Sdk.Modules.IStartWhenHostReady>()
                .SingleInstance();

            // ExternallyOwned means the container will not dispose the view or view model; whoever
            // shows them owns their lifetime.
            containerBuilder.RegisterType<Views.SettingsView>()
                .ExternallyOwned();

            containerBuilder.RegisterType<Views.SettingsViewModel>()
                .ExternallyOwned();
        }

        /// <summary>
        /// Identifies the <see cref="CredentialProtectionModule"/>.
        /// </summary>
        public static readonly CredentialProtectionModuleInfo Instance = new CredentialProtectionModuleInfo();
    }
}
