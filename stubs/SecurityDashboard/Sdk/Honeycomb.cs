// Stand-in for the Honeycomb SDK of the Security Dashboard: module identifiers, module descriptions
// (IModuleInfo registers a module and its components in the host's Autofac container) and module loggers.
using System;
using System.Collections.Generic;
using Autofac;
using Autofac.Builder;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Logging.Modules;

namespace IXVEVO.Honeycomb.Sdk.Win10.Identifiers
{
    public enum SdkSystem
    {
        Win10,
        Windows10,
        WindowsGeneric,
        Krypton,
        KRYPTON,
        KryptonModule,
        SecurityDashboard,
        HoneycombSdk,
        Host,
        Mono
    }

    public sealed class SdkIdentifier : IEquatable<SdkIdentifier>
    {
        public SdkIdentifier(Guid id, SdkSystem system, string name)
        {
            Id = id;
            System = system;
            Name = name;
        }

        public Guid Id { get; }

        public SdkSystem System { get; }

        public string Name { get; }

        public bool Equals(SdkIdentifier other) => other != null && other.Id == Id;

        public override bool Equals(object obj) => Equals(obj as SdkIdentifier);

        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Name;
    }
}

namespace IXVEVO.Honeycomb.Sdk.Win10.Modules
{
    public interface IModule
    {
        SdkIdentifier SdkIdentifier { get; }

        Version Version { get; }

        void Load();

        void Unload();
    }

    public interface IModuleInfo
    {
        SdkIdentifier SdkIdentifier { get; }

        Version Version { get; }

        void RegisterComponents(ContainerBuilder containerBuilder);
    }

    public interface IModuleAssembly
    {
        IReadOnlyCollection<IModuleInfo> ModuleInfos { get; }
    }

    public abstract class ModuleInfo<TModule> : IModuleInfo where TModule : IModule
    {
        protected ModuleInfo(SdkIdentifier sdkIdentifier, Version version)
        {
            SdkIdentifier = sdkIdentifier;
            Version = version;
        }

        public SdkIdentifier SdkIdentifier { get; }

        public Version Version { get; }

        public void RegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<TModule>().AsSelf().As<IModule>().SingleInstance();
            OnRegisterComponents(containerBuilder);
        }

        protected virtual void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
        }
    }

    public static class ContainerBuilderExtensions
    {
        public static IRegistrationBuilder<IModuleLogger<TModule>, SimpleActivatorData, SingleRegistrationStyle>
            RegisterModuleLogger<TModule>(this ContainerBuilder containerBuilder, ModuleInfo<TModule> moduleInfo)
            where TModule : IModule
        {
            return containerBuilder.Register<IModuleLogger<TModule>>(_ => new ModuleLogger<TModule>())
                .As<IModuleLogger<TModule>>()
                .SingleInstance();
        }

        private sealed class ModuleLogger<TModule> : IModuleLogger<TModule>
        {
        }
    }
}

namespace IXVEVO.Honeycomb.Sdk.Win10.Logging
{
    public interface ILogger
    {
    }
}

namespace IXVEVO.Honeycomb.Sdk.Win10.Logging.Modules
{
    public interface IModuleLogger<TModule> : Logging.ILogger
    {
    }
}
