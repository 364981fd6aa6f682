// Stand-in for the Security Dashboard SDK's alert contracts: alerts a module posts to the dashboard's
// alert list, and the view model the dashboard builds for each alert type.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;

namespace IXVEVO.SecurityDashboard.Sdk.Services.Alerts
{
    public interface IAlert
    {
        DateTime DateTime { get; }

        AlertSource Source { get; }

        string Type { get; }

        string Icon { get; }

        string IconHighContrast { get; }

        string Filter { get; }
    }

    public sealed class AlertSource
    {
        public AlertSource(ImageSource icon, string name)
        {
            Icon = icon;
            Name = name;
        }

        public ImageSource Icon { get; }

        public string Name { get; }
    }

    public abstract class AlertBase : IAlert
    {
        protected AlertBase(DateTime dateTime, AlertSource source, string type, string icon, string iconHighContrast, string filter)
        {
            DateTime = dateTime;
            Source = source;
            Type = type;
            Icon = icon;
            IconHighContrast = iconHighContrast;
            Filter = filter;
        }

        public DateTime DateTime { get; }

        public AlertSource Source { get; }

        public string Type { get; }

        public string Icon { get; }

        public string IconHighContrast { get; }

        public string Filter { get; }
    }

    public interface IAlertService
    {
        // Replaces the module's alerts.
        void UpdateAlerts(SdkIdentifier sdkIdentifier, IEnumerable<IAlert> alerts);
    }

    public interface IAlertViewModelManager
    {
        // The dashboard resolves TViewModel (with the alert as a constructor argument) to show an alert of type TAlert.
        void RegisterAlertViewModel<TAlert, TViewModel>() where TAlert : IAlert;
    }
}
