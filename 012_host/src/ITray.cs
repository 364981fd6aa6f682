using ValneMex;

namespace QuaraTec
{
    // The tray host as its controller drives it (Tray).
    public interface ITray
    {
        void OnReady();
        void ApplyState(BrUserState state, BrHealthStatus health);
        void RefreshState();
        void LoggingEnabled(bool enabled, bool fromPolicy);
    }
}
