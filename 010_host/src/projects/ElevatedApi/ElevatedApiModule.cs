/*
 * Module entry point: it copies its identifier and version from the shared ElevatedApiModuleInfo
 * singleton. It hands the host the one ElevatedApiImpl object it creates when it is built.
 */
using System;

using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services.ModuleApi;

namespace IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi
{
    public sealed class ElevatedApiModule : IModule, IElevatedModule
    {
        /// <summary>
        /// Created once for each module instance, so repeated GetModuleApi calls return the same
        /// object.
        /// </summary>
        private readonly ElevatedApiImpl mElevatedApi = new ElevatedApiImpl();

        public ElevatedApiModule()
        {
            // Reading both values from ElevatedApiModuleInfo.Instance keeps the module and its
            // registration info reporting the same identity.
            SdkIdentifier = ElevatedApiModuleInfo.Instance.SdkIdentifier;
            Version = ElevatedApiModuleInfo.Instance.Version;
        }

        public SdkIdentifier SdkIdentifier { get; }

        public Version Version { get; }

        public void Load()
        {
        }

        public void Unload()
        {
        }

        public IModuleApi GetModuleApi()
        {
            return mElevatedApi;
        }
    }
}
