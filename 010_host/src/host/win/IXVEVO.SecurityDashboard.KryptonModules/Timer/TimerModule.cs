/*
 * Declares the timer host module and its singleton descriptor, which supplies the module identity
 * and registers TimerService. The module's constructor copies its identifier and version from
 * TimerModuleInfo.Instance. The version comes from the assembly file version. Load and Unload are
 * empty, so the timer only starts through the host-ready hook.
 */
using System;
using System.Diagnostics;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Timer;

public class TimerModule : IModule
{
    public TimerModule()
    {
        SdkIdentifier = TimerModuleInfo.Instance.SdkIdentifier;
        Version       = TimerModuleInfo.Instance.Version;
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

public class TimerModuleInfo : ModuleInfo<TimerModule>
{
    private TimerModuleInfo()
        : base(new SdkIdentifier(Guid.Parse("4FAC2A9E-654E-4BAB-A56C-AB479E5CA412"), SdkSystem.Host, "krypton-timer-module"),
            new Version(FileVersionInfo.GetVersionInfo(typeof(TimerModuleInfo).Assembly.Location).FileVersion))
    {
    }

    protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
    {
        // One TimerService instance serves both roles, so ITimerService consumers get the same
        // ticks and presence state as the instance the host starts.
        containerBuilder.RegisterType<TimerService>().As<ITimerService>().As<IStartWhenHostReady>().SingleInstance();
    }

    public static readonly TimerModuleInfo Instance = new TimerModuleInfo();
}
