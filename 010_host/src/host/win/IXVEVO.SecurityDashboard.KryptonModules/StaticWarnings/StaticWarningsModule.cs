/*
 * Declares the static-warnings host module and the singleton descriptor that builds its identity
 * and registers its components. The module's constructor copies the identifier and version from
 * StaticWarningsModuleInfo.Instance, so the descriptor is created first. The descriptor registers
 * StaticWarningsService as the single IStartWhenHostReady instance. It also registers the two
 * warning views and view models as externally owned, so Autofac will not dispose them. Load and
 * Unload do nothing; all work happens when the host starts the service.
 */
using System;
using System.Diagnostics;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings.QuickActions;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;

namespace IXVEVO.SecurityDashboard.KryptonModules.StaticWarnings;

public class StaticWarningsModule : IModule, IHavePreferredDisplayRank
{
    /// <summary>
    /// Identity comes from the shared descriptor, so every module instance reports the same
    /// identifier and version.
    /// </summary>
    public StaticWarningsModule()
    {
        SdkIdentifier = StaticWarningsModuleInfo.Instance.SdkIdentifier;
        Version       = StaticWarningsModuleInfo.Instance.Version;
    }

    public SdkIdentifier SdkIdentifier { get; }

    public Version Version { get; }

    public void Load()
    {
    }

    public void Unload()
    {
    }

    /// <summary>
    /// Fixed rank of 1 for display ordering among modules.
    /// </summary>
    public uint PreferredDisplayRank => 1;
}

public class StaticWarningsModuleInfo : ModuleInfo<StaticWarningsModule>
{
    /// <summary>
    /// The version is parsed from the assembly's file version. A missing or unparsable FileVersion
    /// makes Version's constructor throw, which fails creation of Instance.
    /// </summary>
    private StaticWarningsModuleInfo()
        : base(new SdkIdentifier(Guid.Parse("8420DC06-3802-46F7-B9D5-1335D4F66260"), SdkSystem.Host, "krypton-staticwarning-module"),
            new Version(FileVersionInfo.GetVersionInfo(typeof(StaticWarningsModuleInfo).Assembly.Location).FileVersion))
    {
    }

    protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
    {
        // SingleInstance gives the host one service, so its Start runs once per container.
        containerBuilder.RegisterType<StaticWarningsService>().As<IStartWhenHostReady>().SingleInstance();
        // ExternallyOwned leaves disposal to whoever shows the control. Each resolve still creates
        // a new instance.
        containerBuilder.RegisterType<BuildWarningView>().ExternallyOwned();
        containerBuilder.RegisterType<BuildWarningViewModel>().ExternallyOwned();
        containerBuilder.RegisterType<DemoWarningView>().ExternallyOwned();
        containerBuilder.RegisterType<DemoWarningViewModel>().ExternallyOwned();
    }

    /// <summary>
    /// Created in the type's static initialisation and read by StaticWarningsModule and
    /// StaticWarningsService for the shared identifier.
    /// </summary>
    public static readonly StaticWarningsModuleInfo Instance = new StaticWarningsModuleInfo();
}
