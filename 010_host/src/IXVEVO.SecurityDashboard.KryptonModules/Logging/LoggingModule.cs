using System;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Logging
{
    /// <summary>
    ///     Honeycomb module implementation for the LoggingModule module.
    /// </summary>
    public sealed class LoggingModule : IModule
    {
        /// <summary>
        /// Identity comes from the LoggingModuleInfo singleton, so both always agree.
        /// </summary>
        public LoggingModule()
        {
            SdkIdentifier = LoggingModuleInfo.Instance.SdkIdentifier;
            Version = LoggingModuleInfo.Instance.Version;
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
        /// No load or unload work. The service is supplied through LoggingModuleInfo's
        /// registrations.
        /// </summary>
        public void Load()
        {
        }

        public void Unload()
        {
        }
    }
}
