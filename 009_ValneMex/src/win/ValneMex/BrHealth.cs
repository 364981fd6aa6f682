namespace ValneMex {
    public enum BrHealth {
        Functional,
        Warnings,    
        Maintenance,
        MaintenanceRunning,
        Disabled,
        Error,
        Unknown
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
