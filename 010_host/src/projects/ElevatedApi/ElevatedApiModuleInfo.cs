/*
 * Describes the elevated module to the host: a fixed identifier under the Krypton module system
 * and a version read from the assembly's file version resource. It also binds each elevated API
 * interface to its wrapper class in the container.
 */
using System;
using System.Diagnostics;

using Autofac;

using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    public class ElevatedApiModuleInfo : ModuleInfo<ElevatedApiModule>
    {
        public static readonly ElevatedApiModuleInfo Instance = new ElevatedApiModuleInfo();

        private ElevatedApiModuleInfo() : base(
            new SdkIdentifier(Guid.Parse("BF5B627A-1B17-4A2E-A4F5-0B3C1BEBE6B0"),
                SdkSystem.KryptonModule, "elevated-krypton-module"),
            new Version(FileVersionInfo.GetVersionInfo(typeof(ElevatedApiModuleInfo).Assembly.Location).FileVersion))
        {
        }

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            // These use Autofac's default lifetime, so each resolve builds a new wrapper around
            // the injected invoker.
            containerBuilder.RegisterType<SureClickElevatedApis>().As<ISureClickElevatedApis>();
            containerBuilder.RegisterType<SureSenseElevatedApis>().As<ISureSenseElevatedApis>();
            containerBuilder.RegisterType<CredentialProtectionElevatedApis>().As<ICredentialProtectionElevatedApis>();
        }
    }
}
