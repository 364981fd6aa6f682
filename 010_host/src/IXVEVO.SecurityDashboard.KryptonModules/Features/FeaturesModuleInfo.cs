/*
 * Singleton module description whose GUID, system and name form the SdkIdentifier. FeaturesModule
 * copies this identifier and the version from Instance.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Features
{
    public class FeaturesModuleInfo : ModuleInfo<FeaturesModule>
    {
        public static readonly FeaturesModuleInfo Instance = new FeaturesModuleInfo();

        /// <summary>
        /// The version comes from the assembly file's FileVersion. If that is null, the Version
        /// constructor throws and Instance fails to initialize.
        /// </summary>
        FeaturesModuleInfo() : base(new SdkIdentifier(Guid.Parse("20B7177B-9914-442D-84D2-216A2882922F"), SdkSystem.WindowsGeneric, "krypton-features-module"), new Version(FileVersionInfo.GetVersionInfo(typeof(FeaturesModuleInfo).Assembly.Location).FileVersion))
        {
        }
    }
}
