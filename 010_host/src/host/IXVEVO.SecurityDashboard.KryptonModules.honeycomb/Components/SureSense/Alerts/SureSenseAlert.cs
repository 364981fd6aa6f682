/*
 * Sure Sense alert type that adds nothing to KryptonAlert and passes every argument straight
 * through; SureSenseAlertViewModel takes this type as its input.
 */
using ValneMex.Alerts;
using IXVEVO.SecurityDashboard.KryptonModules.Alerts;
using IXVEVO.SecurityDashboard.Sdk.Services.Alerts;
using System;

namespace IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense.Alerts
{
    class SureSenseAlert : KryptonAlert
    {
        public SureSenseAlert(DateTime dateTime, AlertSource source, string type, string icon, string iconHighContrast, string filter, SecurityAlert details) : 
            base(dateTime, source, type, icon, iconHighContrast, filter, details) { }
    }
}
