/*
 * Holds the single static description of the security management module: a fixed identifier, a
 * version read from this assembly's file version, and the container registrations the host applies
 * for it.
 */
using System;
using System.Diagnostics;

using Autofac;

using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement.Views;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement
{
    public sealed class SecurityManagementModuleInfo : ModuleInfo<SecurityManagementModule>
    {
        private SecurityManagementModuleInfo() :
            base(new SdkIdentifier(Guid.Parse("4F569D9C-6273-4A65-82E1-E695C1788AC9"), SdkSystem.Mono, "security-management-settings-module"),
                new Version(FileVersionInfo.GetVersionInfo(typeof(SecurityManagementModuleInfo).Assembly.Location).FileVersion))
        {
        }

        public static readonly SecurityManagementModuleInfo Instance = new SecurityManagementModuleInfo();

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterModuleLogger<SecurityManagementModule>(this)
                .As<IXVEVO.Honeycomb.Sdk.Win10.Logging.ILogger>();

            // One shared service instance is exposed both as ISecurityManagementService and as
            // IStartWhenHostReady, so the object the host starts is the same one its consumers
            // resolve.
            _ = containerBuilder.RegisterType<SecurityManagementService>()
                 .As<ISecurityManagementService>()
                 .As<IStartWhenHostReady>()
                 .SingleInstance();

            // Views and view models are marked externally owned, so the container does not dispose
            // them.
            _ = containerBuilder.RegisterType<SettingsView>()
                .ExternallyOwned();

            _ = containerBuilder.RegisterType<SettingsViewModel>()
                .ExternallyOwned();
        }
    }
}
