using System;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.License
{
    /// <summary>
    ///     Honeycomb module implementation for the License module.
    /// </summary>
    public class LicenseModule : IModule, IHavePreferredDisplayRank
    {
        /// <summary>
        /// Copies identity from the LicenseModuleInfo singleton so the module and its descriptor
        /// report the same identifier and version.
        /// </summary>
        public LicenseModule()
        {
            SdkIdentifier = LicenseModuleInfo.Instance.SdkIdentifier;
            Version = LicenseModuleInfo.Instance.Version;
        }

        /// <summary>
        ///     Gets the SDK identifier that uniquely identifies this module.
        /// </summary>
        public SdkIdentifier SdkIdentifier { get; }

        /// <summary>
        ///     Gets the version of the module.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Load and Unload have no work to do.
        /// </summary>
        public void Load()
        {
        }

        public void Unload()
        {
        }

        /// <summary>
        /// Fixed rank 3. RegistrationModule returns 2.
        /// </summary>
        public uint PreferredDisplayRank => 3u;
    }
}
