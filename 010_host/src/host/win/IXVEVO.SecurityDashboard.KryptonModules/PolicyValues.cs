using ValneMex;

namespace IXVEVO.SecurityDashboard.KryptonModules;

/// <summary>
/// Values of the Sure Sense policy properties (SureSense.Enabled, SureSense.AdvancedThreat.Enabled,
/// SureSense.Scan.Drive.Insertion.Enabled): 009's SureSenseEnabledMode, where UserOverride lets the user choose.
/// </summary>
internal static class PolicyValues
{
    public enum SureSenseEnabled { AllowUser = (int)SureSenseEnabledMode.UserOverride }

    public enum SureSenseAdvancedThreatEnabled { AllowUser = (int)SureSenseEnabledMode.UserOverride }

    public enum SureSenseDriveInsertionScanEnabled { AllowUser = (int)SureSenseEnabledMode.UserOverride }
}
