// Stand-in for the Security Dashboard SDK's host services: the calls by which a module updates its tile
// (state, health, messages, logging status), its tray menu items and its notification-area entries,
// navigates the console, and sets the suite's name and features.
using System;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services.Types;

namespace IXVEVO.SecurityDashboard.Sdk.Services
{
    public interface IModuleUpdateState
    {
        void UpdateState(SdkIdentifier sdkIdentifier, ModuleState state);
    }

    public interface IModuleUpdateHealth
    {
        void UpdateHealth(SdkIdentifier sdkIdentifier, ApplicationHealth health);

        void UpdateModuleMessage(SdkIdentifier sdkIdentifier, string message, string helpText, bool showErrorIcon);

        void UpdateModuleStatusText(SdkIdentifier sdkIdentifier, string statusText);
    }

    public interface IModuleLoggingStatus
    {
        void UpdateEnabledStatus(SdkIdentifier sdkIdentifier, bool enabled);

        void UpdateUnlockedStatus(SdkIdentifier sdkIdentifier, bool unlocked);
    }

    public interface IModuleContextMenu
    {
        void UpdateModuleContextMenuItem(ContextMenuItem item);

        void RemoveModuleContextMenuItem(ContextMenuItem item);
    }

    public sealed class ContextMenuItem
    {
        private ContextMenuItem(string id, SdkIdentifier owner)
        {
            Id = id;
            Owner = owner;
        }

        public string Id { get; }

        public SdkIdentifier Owner { get; }

        public string Label { get; private set; }

        public EventHandler ClickEvent { get; private set; }

        public bool RequiresUAC { get; private set; }

        public int RelativeOrder { get; private set; }

        public static ContextMenuItem Create(string id, SdkIdentifier owner) => new ContextMenuItem(id, owner);

        public ContextMenuItem WithLabel(string label)
        {
            Label = label;
            return this;
        }

        public ContextMenuItem WithClickEvent(EventHandler clickEvent)
        {
            ClickEvent = clickEvent;
            return this;
        }

        public ContextMenuItem WithRequiresUAC(bool requiresUac)
        {
            RequiresUAC = requiresUac;
            return this;
        }

        public ContextMenuItem WithRelativeOrder(int relativeOrder)
        {
            RelativeOrder = relativeOrder;
            return this;
        }
    }

    public interface INotificationAreaProvider
    {
        void AddOrUpdate(SdkIdentifier sdkIdentifier, CustomNotification notification);

        void Remove(SdkIdentifier sdkIdentifier, string id);
    }

    // A notification-area entry: a view model the host shows through its view.
    public sealed class CustomNotification
    {
        private CustomNotification(string id, object viewModel)
        {
            Id = id;
            ViewModel = viewModel;
        }

        public string Id { get; }

        public object ViewModel { get; }

        public NotificationAreaSeverityType Severity { get; private set; } = NotificationAreaSeverityType.Information;

        public static CustomNotification CreateFromViewModel(string id, object viewModel) => new CustomNotification(id, viewModel);

        public CustomNotification WithSeverity(NotificationAreaSeverityType severity)
        {
            Severity = severity;
            return this;
        }
    }

    public interface INavigationService
    {
        void ShowConsoleWindowPage(ConsoleWindowPage page);

        void ShowSettingsTab(SdkIdentifier sdkIdentifier);
    }

    public interface ISuiteDisplayNameProvider
    {
        string SuiteDisplayName { get; set; }
    }

    public interface ISuiteFeatureProvider
    {
        void Enable(SuiteFeatureFlags feature);

        void Disable(SuiteFeatureFlags feature);
    }

    [Flags]
    public enum SuiteFeatureFlags
    {
        None = 0,
        EditDeviceInfo = 1 << 0,
        EditPolicyInfo = 1 << 1,
        EditSecurityStatusInfo = 1 << 2,
        EditShowShield = 1 << 3,
        EditConfigLink = 1 << 4,
        ShowFeedbackLink = 1 << 5,
        EnableContainerOnlineLink = 1 << 6,
        ShowEnableDisableButton = 1 << 7,
        ShowSendReportButton = 1 << 8,
        ShowSaveReportButton = 1 << 9,
        ShowWelcomeDialog = 1 << 10
    }
}

namespace IXVEVO.SecurityDashboard.Sdk.Services.Types
{
    public enum ConsoleWindowPage
    {
        Home,
        DASHBOARD = Home,
        WifiIsolationPage
    }
}

namespace IXVEVO.SecurityDashboard.Sdk.Services.Browser
{
    public interface IBrowserNavigate
    {
        void OpenUrl(Uri url);
    }
}

namespace IXVEVO.SecurityDashboard.Sdk.Services.Settings
{
    // Part 010 names this namespace in a using line only; a namespace exists in an assembly only through a type.
    internal static class NamespaceMarker
    {
    }
}
