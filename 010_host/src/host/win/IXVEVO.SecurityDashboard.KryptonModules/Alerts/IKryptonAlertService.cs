/*
 * Resolves a threat name from a file hash and passes a module's alerts on to the host.
 */
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.SecurityDashboard.Sdk.Services.Alerts;
using System.Collections.Generic;

namespace IXVEVO.SecurityDashboard.KryptonModules.Alerts
{
    public interface IKryptonAlertService
    {
        string GetThreatName(string hash);
        void UpdateAlerts(SdkIdentifier sdkIdentifier, IEnumerable<IAlert> alerts);
    }
}
