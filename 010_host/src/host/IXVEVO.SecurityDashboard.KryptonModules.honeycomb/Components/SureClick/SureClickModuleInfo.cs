/*
 * Supplies the fixed identity and the container registrations for the Sure Click module. The
 * single Instance carries an SdkIdentifier built from a constant GUID and name, and a version read
 * from the file version of this assembly; SureClickModule passes both to its base.
 * OnRegisterComponents adds the module logger, the service and the settings and quick-action views
 * to the Autofac container.
 */
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Logging;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.QuickActions;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick.Views;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using System;
using System.Diagnostics;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick
{
    public sealed class SureClickModuleInfo : ModuleInfo<SureClickModule>
    {
        public static readonly SureClickModuleInfo Instance = new();
        private SureClickModuleInfo() : base(
            new SdkIdentifier(Guid.Parse("8BE31B94-054E-4F54-B13D-E5C6BD5CFD43"), SdkSystem.Win10, "sure-click-settings-module"),
            new Version(FileVersionInfo.GetVersionInfo(typeof(SureClickModuleInfo).Assembly.Location).FileVersion ?? string.Empty))
        {
        }

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterModuleLogger<SureClickModule>(this).As<ILogger>();
            // One shared SureClickService is resolved for both ISureClickService and
            // IStartWhenHostReady, so the instance started when the host is ready is the same one
            // the views call.
            containerBuilder.RegisterType<SureClickService>().As<ISureClickService>().As<IStartWhenHostReady>().SingleInstance();

            // Register Settings Page
            containerBuilder.RegisterType<SettingsView>().ExternallyOwned();
            containerBuilder.RegisterType<SettingsViewModel>().ExternallyOwned();

            // Register Home Page Quick Actions
            containerBuilder.RegisterType<ActivateView>().ExternallyOwned();
            containerBuilder.RegisterType<ActivateViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<OutlookView>().ExternallyOwned();
            containerBuilder.RegisterType<OutlookViewModel>().ExternallyOwned();
        }
    }
}
