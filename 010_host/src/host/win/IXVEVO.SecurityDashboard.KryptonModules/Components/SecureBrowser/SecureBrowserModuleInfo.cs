/*
 * Describes the browser module to the SDK host and exposes one shared Instance. That instance
 * carries a fixed identifier (GUID, SDK system and name key) and a version read from the assembly
 * file's version resource. When the container is built, OnRegisterComponents registers a module
 * logger. It registers the service as one shared object under two interfaces. It registers the
 * settings view and view model as externally owned types.
 */
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser.Views;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using System;
using System.Diagnostics;
using System.Reflection;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser
{
    public sealed class SecureBrowserModuleInfo : ModuleInfo<SecureBrowserModule>
    {
        /// <summary>
        /// The only instance, since the constructor is private. The module and service read its
        /// SdkIdentifier and Version.
        /// </summary>
        public static readonly SecureBrowserModuleInfo Instance = new();

        private SecureBrowserModuleInfo() :
            base(
                new SdkIdentifier(
                    Guid.Parse("3F203C6A-684E-4D0B-A6D3-4BF5186BAFA1"),
                    SdkSystem.HoneycombSdk,
                    "secure-browser-settings-module"),
                new Version(FileVersionInfo.GetVersionInfo(typeof(SecureBrowserModuleInfo).Assembly.Location).FileVersion!)
        )
        {

        }

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterModuleLogger(this).As<Honeycomb.Sdk.Win10.Logging.ILogger>();

            // SingleInstance makes the same service object answer both ISecureBrowserService and
            // IStartWhenHostReady, so the view model and the host start call share its cached
            // state.
            containerBuilder.RegisterType<SecureBrowserService>().As<ISecureBrowserService>().As<IStartWhenHostReady>().SingleInstance();
            // ExternallyOwned means the container never disposes these objects; whoever resolves
            // them manages their lifetime.
            containerBuilder.RegisterType<SettingsView>().ExternallyOwned();
            containerBuilder.RegisterType<SettingsViewModel>().ExternallyOwned();
        }
    }
}
