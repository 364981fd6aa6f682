using System;
using System.Diagnostics;
using Autofac;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Logging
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
    public class LoggingModuleInfo : ModuleInfo<LoggingModule>
    {
        /// <summary>
        /// Single shared descriptor. Module constructors read their identifier and version from it.
        /// </summary>
        public static readonly LoggingModuleInfo Instance = new LoggingModuleInfo();

        /// <summary>
        /// The version follows the assembly's file version. FileVersion must parse as a Version, or
        /// the type initializer throws.
        /// </summary>
        private LoggingModuleInfo() : base(
            new SdkIdentifier(Guid.Parse("{41E923BE-763E-48D5-8DD3-CE5A77E84B73}"), SdkSystem.Krypton,
                "krypton-logging-module"),
            new Version(FileVersionInfo.GetVersionInfo(typeof(LoggingModuleInfo).Assembly.Location).FileVersion))
        {
        }

        /// <summary>
        /// Registered as a single instance, so every ILoggingService consumer shares one
        /// OnLoggingChanged event.
        /// </summary>
        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            containerBuilder.RegisterType<LoggingService>().As<ILoggingService>().SingleInstance();
        }
    }
}
