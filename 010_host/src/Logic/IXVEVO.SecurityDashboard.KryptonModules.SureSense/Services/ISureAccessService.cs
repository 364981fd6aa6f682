/*
 * Exposes a protected-application count, a live view action with its visibility check, an app pack
 * summary and two change events.
 */
using System;
using System.Threading.Tasks;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureAccess
{
    public interface ISureAccessService
    {
        event EventHandler OnSettingChanged;
        event EventHandler OnStatisticChanged;

        long ProtectedApplications();

        bool ShowLiveViewControl();
        Task OpenLiveView();

        string AppPackSummary();
    }
}
