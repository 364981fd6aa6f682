/*
 * Minimal module that copies its identifier and version from the AlertsModuleInfo singleton in the
 * constructor, so both always match what was registered; Load and Unload have no steps.
 */
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Alerts
{
    public sealed class AlertsModule : IModule
    {
        public AlertsModule()
        {
            SdkIdentifier = AlertsModuleInfo.Instance.SdkIdentifier;
            Version = AlertsModuleInfo.Instance.Version;
        }

        public SdkIdentifier SdkIdentifier { get; }
        public Version Version { get; }

        public void Load()
        {
        }

        public void Unload()
        {
        }
    }
}
