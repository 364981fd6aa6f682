/*
 * Describes a protection component that can be switched on and off: change events, current and
 * in-progress state queries, an asynchronous toggle and a summary string.
 */
using System;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.CredentialProtection
{
    public interface ICredentialProtectionService
    {
        event EventHandler OnStateChanged;
        event EventHandler OnSettingChanged;

        bool EnableDisableInProgress();
        bool Enabled();
        bool CanEnable();
        Task EnableDisable(bool enable);

        string AppPackSummary();
    }
}
