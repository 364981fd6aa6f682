using System;
using System.Diagnostics;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;

namespace IXVEVO.SecurityDashboard.KryptonModules.Reporting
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
    public class ReportingModuleInfo : ModuleInfo<ReportingModule>
    {
        /// <summary>
        /// Shared descriptor. ReportingModule reads its identifier and version from it.
        /// </summary>
        public static readonly ReportingModuleInfo Instance = new ReportingModuleInfo();

        /// <summary>
        /// Unlike the logging and registration descriptors, this one registers no container
        /// components.
        /// </summary>
        private ReportingModuleInfo() : base(
            new SdkIdentifier(Guid.Parse("{E904F80A-57BB-4AD2-9EE4-4FE3904205CE}"), SdkSystem.Krypton,
                "krypton-reporting-module"),
            new Version(FileVersionInfo.GetVersionInfo(typeof(ReportingModuleInfo).Assembly.Location).FileVersion))
        {
        }
    }
}
