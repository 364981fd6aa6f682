/*
 * Supplies the activation module's fixed identifier, its version read from the assembly file, and
 * its container registration.
 */
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Logging;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using System;
using System.Diagnostics;
using ValneMex;

namespace IXVEVO.SecurityDashboard.KryptonModules.Activation
{
    public class ActivationModuleInfo : ModuleInfo<ActivationModule>
    {
        public static readonly ActivationModuleInfo Instance = new ActivationModuleInfo();

        /// <summary>
        /// The version is parsed from the assembly's file version when the static Instance is
        /// created. If that file version is null or malformed, new Version throws and type
        /// initialization fails.
        /// </summary>
        private ActivationModuleInfo() : base(
            new SdkIdentifier(Guid.Parse("F2CD97F9-3D86-4CD7-89A5-F1EE6BAC2CF5"), SdkSystem.Windows10, "krypton-activation-module"),
            new Version(FileVersionInfo.GetVersionInfo(typeof(ActivationModuleInfo).Assembly.Location).FileVersion))
        {}

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            // One ActivationService object serves both interfaces, so KryptonAlertService reads
            // the console-open flag that this same object tracks.
            containerBuilder.RegisterType<ActivationService>().As<IConsoleWindowService>().As<IStartWhenHostReady>().SingleInstance();
        }
    }
}
