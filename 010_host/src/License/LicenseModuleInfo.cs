/*
 * Registers the license module with the host SDK: a single static instance carries the module's
 * fixed identifier and a version read from the assembly's file version. When the module's
 * components are registered, it sets up the license service and the quick-action view types in the
 * Autofac container.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.License.QuickActions;

namespace IXVEVO.SecurityDashboard.KryptonModules.License;

/// <summary>
/// License Module information and registration class.
/// </summary>
public class LicenseModuleInfo : ModuleInfo<LicenseModule>
{
    /// <summary>
    /// License Module instance.
    /// </summary>
    public static readonly LicenseModuleInfo Instance = new();

    /// <summary>
    /// The version comes from the file version of the assembly that holds this type; if that file
    /// version is null, the Version constructor throws.
    /// </summary>
    private LicenseModuleInfo() : base(
        new SdkIdentifier(
            Guid.Parse("DCDF02E0-11D0-431D-9EE8-79B0AEC8E5D1"), 
            SdkSystem.SecurityDashboard,
            "krypton-license-module"),
        new Version(FileVersionInfo.GetVersionInfo(typeof(LicenseModuleInfo).Assembly.Location).FileVersion!))
    {
    }

    protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
    {
        // One shared LicenseService serves both the ILicenseService consumers and the host-ready
        // start hook, so the timer subscription and the quick-action state exist once.
        containerBuilder.RegisterType<LicenseService>().As<ILicenseService>().As<IXVEVO.SecurityDashboard.Sdk.Modules.IStartWhenHostReady>().SingleInstance();
        // The views are externally owned, so the container does not dispose them; whoever resolves
        // them must handle their lifetime.
        containerBuilder.RegisterType<LicenseQuickActionView>().ExternallyOwned();
        containerBuilder.RegisterType<LicenseQuickActionViewModel>().ExternallyOwned();
    }
}
