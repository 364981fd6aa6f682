using System;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Registration
{
    /// <summary>
    ///     Honeycomb module implementation for the Registration module.
    /// </summary>
    public class RegistrationModule : IModule, IHavePreferredDisplayRank
    {
        /// <summary>
        /// Identity comes from the RegistrationModuleInfo singleton.
        /// </summary>
        public RegistrationModule()
        {
            SdkIdentifier = RegistrationModuleInfo.Instance.SdkIdentifier;
            Version = RegistrationModuleInfo.Instance.Version;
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
        /// Load and Unload have no work. Registration behaviour starts through IStartWhenHostReady.
        /// </summary>
        public void Load()
        {
        }

        public void Unload()
        {
        }

        /// <summary>
        /// Fixed rank 2. LicenseModule returns 3.
        /// </summary>
        public uint PreferredDisplayRank => 2u;
    }
}
