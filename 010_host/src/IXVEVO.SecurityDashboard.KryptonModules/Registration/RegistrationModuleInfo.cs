using System;
using System.Diagnostics;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Registration.QuickActions;
using IXVEVO.SecurityDashboard.Sdk.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Registration
{
    /// <summary>
    ///     <para>
    ///         This class identifies a Honeycomb module and describes:
    ///         <list type="bullet">
    ///             <item>
    ///                 <description>Where a module should be loaded from.</description>
    ///             </item>
    ///             <item>
    ///                 <description>Which module should be the entry point.</description>
    ///             </item>
    ///         </list>
    ///     </para>
    ///     <para>
    ///         At minimum:
    ///         <list type="bullet">
    ///             <item>
    ///                 <description>Create a singleton and provide a GUID-based identifier and name.</description>
    ///             </item>
    ///             <item>
    ///                 <description>Specify a version number.</description>
    ///             </item>
    ///             <item>
    ///                 <description>Specify the type of the module (system).</description>
    ///             </item>
    ///             <item>
    ///                 <description>Specify where the module should be loaded from.</description>
    ///             </item>
    ///         </list>
    ///     </para>
    /// </summary>
    public class RegistrationModuleInfo : ModuleInfo<RegistrationModule>
    {
        /// <summary>
        /// Shared descriptor. RegistrationService and RegistrationModule both read the
        /// SdkIdentifier from it.
        /// </summary>
        public static readonly RegistrationModuleInfo Instance = new RegistrationModuleInfo();

        /// <summary>
        /// The version follows the assembly's file version. A FileVersion that does not parse
        /// throws from the type initializer.
        /// </summary>
        private RegistrationModuleInfo() : base(
            new SdkIdentifier(Guid.Parse("78E6A783-1C13-461D-A4ED-29A2D7B6639F"), SdkSystem.Krypton,
                "krypton-registration-module"),
            new Version(
                FileVersionInfo.GetVersionInfo(typeof(RegistrationModuleInfo).Assembly.Location).FileVersion))
        {
        }

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            // One instance serves both interfaces, so the host's Start call and every view model
            // reach the same state.
            containerBuilder.RegisterType<RegistrationService>().As<IRegistrationService>().As<IStartWhenHostReady>().
                SingleInstance();
            // Externally owned, so the container does not dispose views or view models it
            // resolves.
            containerBuilder.RegisterType<RegistrationView>().ExternallyOwned();
            containerBuilder.RegisterType<RegistrationViewModel>().ExternallyOwned();
        }
    }
}
