/*
 * Registers the SureSense module's identity and its container components. These are a fixed
 * identifier, a version read from the assembly file version, and a module logger. They also
 * include one SureSenseService exposed as both ISureSenseService and IStartWhenHostReady, plus
 * view and view-model pairs for settings, alerts, running a scan and managing exclusions.
 */
using System;
using System.Diagnostics;

using Autofac;

using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Alerts;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.QuickActions;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Views;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense
{
    public sealed class SureSenseModuleInfo : ModuleInfo<SureSenseModule>
    {
        public static readonly SureSenseModuleInfo Instance = new SureSenseModuleInfo();

        private SureSenseModuleInfo() : base(
            new SdkIdentifier(Guid.Parse("F15A7268-402E-42A2-93DC-59F6AFD09982"),
                SdkSystem.KryptonModule, "sure-sense-settings-module"),
                new Version(FileVersionInfo.GetVersionInfo(typeof(SureSenseModuleInfo).Assembly.Location).FileVersion))
        {
        }

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterModuleLogger(this).As<IXVEVO.Honeycomb.Sdk.Win10.Logging.ILogger>();
            // SingleInstance, so both interfaces resolve to the same object for the container's
            // lifetime.
            containerBuilder.RegisterType<SureSenseService>().As<ISureSenseService>().As<IStartWhenHostReady>().SingleInstance();
            // ExternallyOwned keeps Autofac's default new instance per resolve but stops the
            // container from disposing it; whoever resolves a view or view model owns its
            // disposal.
            containerBuilder.RegisterType<SettingsView>().ExternallyOwned();
            containerBuilder.RegisterType<SettingsViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<SureSenseAlertView>().ExternallyOwned();
            containerBuilder.RegisterType<SureSenseAlertViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<RunScanView>().ExternallyOwned();
            containerBuilder.RegisterType<RunScanViewModel>().ExternallyOwned();
            containerBuilder.RegisterType<ManageExclusionsView>().ExternallyOwned();
            containerBuilder.RegisterType<ManageExclusionsViewModel>().ExternallyOwned();
        }
    }
}
