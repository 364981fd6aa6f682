/*
 * Declares the activation module's identifier and version, copied from the ActivationModuleInfo
 * singleton, along with empty load and unload hooks.
 */
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.Services.Settings;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Activation
{
    public class ActivationModule : IModule
    {
        /// <summary>
        /// Both values come from the same singleton and are get-only, so the module and its info
        /// always report the same identifier and version.
        /// </summary>
        public ActivationModule()
        {
            SdkIdentifier = ActivationModuleInfo.Instance.SdkIdentifier;
            Version = ActivationModuleInfo.Instance.Version;
        }

        public SdkIdentifier SdkIdentifier { get; }
        public Version Version { get; }
        /// <summary>
        /// Load and Unload do nothing; ActivationModuleInfo registers the service that does the
        /// work.
        /// </summary>
        public void Load() { }
        public void Unload() { }
    }
}
