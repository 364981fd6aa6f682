/*
 * Gives the host the fixed list of module descriptors through IModuleAssembly. The constructor
 * reads the static Instance member of each of the seventeen module info types. It then freezes
 * them, in the listed order, into an immutable array.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Activation;
using IXVEVO.SecurityDashboard.KryptonModules.Alerts;
using IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SecureBrowser;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SecurityManagement;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense;
using IXVEVO.SecurityDashboard.KryptonModules.ElevatedApi;
using IXVEVO.SecurityDashboard.KryptonModules.Features;
using IXVEVO.SecurityDashboard.KryptonModules.License;
using IXVEVO.SecurityDashboard.KryptonModules.Logging;
using IXVEVO.SecurityDashboard.KryptonModules.Registration;
using IXVEVO.SecurityDashboard.KryptonModules.Reporting;
using IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings;

namespace IXVEVO.SecurityDashboard.KryptonModules;

public sealed class ModuleAssembly : IModuleAssembly
{
    /// <summary>
    /// Assigned once in the constructor. Because the backing array is immutable, callers cannot
    /// add, remove or reorder entries through this collection.
    /// </summary>
    public IReadOnlyCollection<IModuleInfo> ModuleInfos { get; }

    public ModuleAssembly()
    {
        // Adding a module means adding its Instance here. Each entry is read when a ModuleAssembly
        // is constructed, not when ModuleInfos is read.
        ModuleInfos =
            new IModuleInfo[]
            {
                SureAccessModuleInfo.Instance,
                SureClickModuleInfo.Instance,
                SureSenseModuleInfo.Instance,
                CredentialProtectionModuleInfo.Instance,
                SecurityManagementModuleInfo.Instance,
                SecureBrowserModuleInfo.Instance,
                ActivationModuleInfo.Instance,
                AlertsModuleInfo.Instance,
                ElevatedApiModuleInfo.Instance,
                FeaturesModuleInfo.Instance,
                LicenseModuleInfo.Instance,
                LoggingModuleInfo.Instance,
                RegistrationModuleInfo.Instance,
                ReportingModuleInfo.Instance,
                StaticWarningsModuleInfo.Instance,
                TimerModuleInfo.Instance,
                ToastWarningModuleInfo.Instance
            }
            .ToImmutableArray();
    }
}
