/*
 * Health states and the reasons behind warning and maintenance states. Several alias names reuse
 * existing values, so Ok equals Functional (0) and Initialized equals Maintenance (2).
 */
namespace ValneMex {
    public enum BrHealth {
        Functional,
        Warnings,    
        Maintenance,
        MaintenanceRunning,
        Disabled,
        Error,
        Unknown,
        // Names of 010's SureClickService switch; the last three are states 009 does not report.
        Ok = Functional,
        Warning = Warnings,
        Initializing = MaintenanceRunning,
        Initialized = Maintenance,
        NotExecuting = Disabled,
        /// <summary>
        /// Explicit values 7 to 9 continue after Unknown (6), so these three names collide with no
        /// earlier member.
        /// </summary>
        RebootPending = 7,
        Notification = 8,
        NotCompatible = 9,
    }

    public enum BrHealthWarningReason {
        None,
        InitCancelled,
        InitFailed,
        ReinitFailed,
        InitBlocked,
        UpgradeAwaitingReboot,
        AppUnprotected,
    }

    public enum BrHealthMaintenanceReason {
        None,
        ExpectedBlockedState,
        RequireReboot,
        IsolationIsPassive,
        PreparingForFirstUse,
        PreparingForFirstUseCheckNetwork,
        PreparingForFirstUseRequireReboot,
        PreparingForFirstUseIncompletePolicy,
        PreparingForFirstUseUnlicensed,
        PreparingForFirstUseIncompatibleProducts
    }
}
