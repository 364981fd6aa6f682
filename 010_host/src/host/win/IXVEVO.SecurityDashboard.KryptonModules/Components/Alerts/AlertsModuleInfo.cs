/*
 * Singleton descriptor for the alerts module. The private constructor builds a fixed identifier
 * and reads the version from the assembly's file version. OnRegisterComponents adds the alert
 * view, view model and service to the shared Autofac container.
 */
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using System;
using System.Diagnostics;

namespace IXVEVO.SecurityDashboard.KryptonModules.Alerts
{
    public class AlertsModuleInfo : ModuleInfo<AlertsModule>
    {
        /// <summary>
        /// If the assembly carries no file version, FileVersion is null and the Version constructor
        /// throws, so initialising Instance fails.
        /// </summary>
        private AlertsModuleInfo() : base(new SdkIdentifier(Guid.Parse("{0BB7085C-643A-4F2D-A8BF-A2128266B1B9}"), SdkSystem.Windows10, "krypton-alerts-module"), new Version(FileVersionInfo.GetVersionInfo(typeof(AlertsModuleInfo).Assembly.Location).FileVersion))
        {
        }

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<KryptonAlertView>()
                .ExternallyOwned();
            containerBuilder.RegisterType<KryptonAlertViewModel>()
                .ExternallyOwned();
            // One service object answers both interfaces, so the host's start call and every
            // consumer share the same state.
            containerBuilder.RegisterType<KryptonAlertService>()
                .As<IKryptonAlertService>()
                .As<IXVEVO.SecurityDashboard.Sdk.Modules.IStartWhenHostReady>()
                .SingleInstance();
        }

        public static readonly AlertsModuleInfo Instance = new AlertsModuleInfo();
    }
}
