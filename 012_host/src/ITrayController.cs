using ValneMex;

namespace QuaraTec
{
    // What the tray host and its dialogs ask of the controller (TrayController).
    public interface ITrayController
    {
        void StartFetchingState(Threads threads);
        void StopFetchingState();
        void SetSureSenseLicenseResult(bool accepted);
        void LaunchEula();
    }
}
