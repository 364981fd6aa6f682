/*
 * Holds the single static description of the Sure Access module. It carries a fixed identifier
 * with a slug, a version read from the assembly's file version when the type is initialized, and
 * the container registrations for the logger, service, view and view model.
 */
using System;
using System.Diagnostics;

using Autofac;

using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess.Views;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess
{
    public sealed class SureAccessModuleInfo : ModuleInfo<SureAccessModule>
    {
        private SureAccessModuleInfo() :
            base(new SdkIdentifier(Guid.Parse("1b6000ac-7e1a-48c4-8098-3e91f285da4e"), SdkSystem.Mono, "sure-access-settings-module"),
                new Version(FileVersionInfo.GetVersionInfo(typeof(SureAccessModuleInfo).Assembly.Location).FileVersion))
        {
        }

        public static readonly SureAccessModuleInfo Instance = new SureAccessModuleInfo();

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterModuleLogger<SureAccessModule>(this)
                .As<IXVEVO.Honeycomb.Sdk.Win10.Logging.ILogger>();

            // The service is one instance registered under both ISureAccessService and
            // IStartWhenHostReady, so the view model and the host's start call share one object
            // and its cached state.
            _ = containerBuilder.RegisterType<SureAccessService>()
                 .As<ISureAccessService>()
                 .As<IStartWhenHostReady>()
                 .SingleInstance();

            _ = containerBuilder.RegisterType<SettingsView>()
                .ExternallyOwned();

            _ = containerBuilder.RegisterType<SettingsViewModel>()
                .ExternallyOwned();
        }
    }
}
