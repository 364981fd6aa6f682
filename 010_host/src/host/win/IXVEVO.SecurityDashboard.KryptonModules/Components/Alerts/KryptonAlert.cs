/*
 * Alert record that passes its time, source, type, icons and filter to AlertBase and also keeps
 * the full SecurityAlert it was built from in Details.
 */
using IXVEVO.SecurityDashboard.Sdk.Services.Alerts;
using System;
using ValneMex.Alerts;

namespace IXVEVO.SecurityDashboard.KryptonModules.Alerts
{
    public class KryptonAlert : AlertBase, Sdk.Services.Alerts.IAlert
    {
        public SecurityAlert Details { get; }

        public KryptonAlert(System.DateTime dateTime, AlertSource source, string type, string icon, string iconHighContrast, string filter, SecurityAlert details) : base(dateTime, source, type, icon, iconHighContrast, filter)
        {
            Details = details; 
        }
    }
}
