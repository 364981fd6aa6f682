// Stand-in for the Security Dashboard SDK's module contracts: what a module tells the dashboard
// (state, health, name, rank, version, about text, logging), the status module base class behind a
// status tile, and the theme queries.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using Microsoft.Win32;

namespace IXVEVO.SecurityDashboard.Sdk.Modules
{
    public interface IStartWhenHostReady
    {
        void Start();
    }

    public interface IHavePreferredDisplayRank
    {
        uint PreferredDisplayRank { get; }
    }

    public interface IHaveDisplayName
    {
        string DisplayName { get; }
    }

    public interface IHaveDisplayVersion
    {
        string DisplayVersion { get; }
    }

    public interface IHaveAboutText
    {
        string AboutText { get; }
    }

    public interface ILoggingModule
    {
        string LoggingName { get; }

        bool IsLoggingEnabled { get; set; }

        bool IsLoggingUnlocked { get; }
    }

    public interface IStateModule
    {
        ModuleState State { get; set; }
    }

    public interface ILogCollector
    {
        Task<string> CollectLogs();

        Task ClearLogs();
    }

    // Whether the module's tile is shown; the modules use several names for each of the two states.
    public enum ModuleState
    {
        Visible,
        Shown = Visible,
        Active = Visible,
        Normal = Visible,
        Initialized = Visible,
        Hidden,
        Inactive = Hidden,
        Disabled = Hidden,
        Incompatible = Hidden
    }

    // Ordered by severity: callers test "health > X" for the error icon.
    public enum ApplicationHealth
    {
        Healthy,
        Ok = Healthy,
        Normal = Healthy,
        Good = Healthy,
        Running,
        Initialized = Running,
        Disabled,
        Warning,
        SoftWarn = Warning,
        Error,
        HardWarn = Error,
        Critical = Error,
        Incompatible = Error
    }

    public enum NotificationAreaSeverityType
    {
        Information,
        AttentionRequired,
        Warning,
        Error,
        Critical
    }

    // Non-generic face of a status module, for the host.
    public abstract class StatusModule : IModule
    {
        private readonly Dictionary<ApplicationHealth, Uri[]> mCardImages = new Dictionary<ApplicationHealth, Uri[]>();

        protected StatusModule(SdkIdentifier sdkIdentifier, Version version, string name, object settingsViewModel, Uri image)
        {
            SdkIdentifier = sdkIdentifier;
            Version = version;
            Name = name;
            SettingsViewModel = settingsViewModel;
            Image = image;
        }

        public SdkIdentifier SdkIdentifier { get; }

        public Version Version { get; }

        public string Name { get; }

        public object SettingsViewModel { get; }

        public Uri Image { get; }

        public virtual string Description => string.Empty;

        public void Load() => OnLoad();

        public void Unload() => OnUnload();

        protected virtual void OnLoad()
        {
        }

        protected virtual void OnUnload()
        {
        }

        protected void RegisterCardImages(ApplicationHealth health, Uri image, Uri highContrastImage)
        {
            mCardImages[health] = new[] { image, highContrastImage };
        }

        public Uri GetCardImage(ApplicationHealth health, bool highContrast) =>
            mCardImages.TryGetValue(health, out var images) ? images[highContrast ? 1 : 0] : Image;
    }

    public abstract class StatusModule<TViewModel> : StatusModule where TViewModel : class
    {
        protected StatusModule(SdkIdentifier sdkIdentifier, Version version, string name, TViewModel settingsViewModel, Uri image)
            : base(sdkIdentifier, version, name, settingsViewModel, image)
        {
        }
    }

    public static class ThemeHelper
    {
        public static bool RequiresThemeChange(UserPreferenceCategory category) =>
            category == UserPreferenceCategory.Accessibility ||
            category == UserPreferenceCategory.Color ||
            category == UserPreferenceCategory.General;

        // Windows' "dark app mode" (never in high contrast, which has its own colours).
        public static bool UseDarkTheme() =>
            !SystemParameters.HighContrast &&
            Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                "AppsUseLightTheme", 1) is int lightTheme && lightTheme == 0;

        public static bool UseHighContrastTheme() => SystemParameters.HighContrast;

        // A high contrast scheme with a dark window background.
        public static bool UseHighContrastDarkTheme()
        {
            var c = SystemColors.WindowColor;
            return UseHighContrastTheme() && (c.R * 299 + c.G * 587 + c.B * 114) / 1000 < 128;
        }
    }
}
