namespace IXVEVO.SecurityDashboard.KryptonModules;

/// <summary>
/// This assembly's name, as pack URIs name it.
/// </summary>
internal static class ModuleInfo
{
    public const string AssemblyName = "IXVEVO.SecurityDashboard.KryptonModules.honeycomb";
}
