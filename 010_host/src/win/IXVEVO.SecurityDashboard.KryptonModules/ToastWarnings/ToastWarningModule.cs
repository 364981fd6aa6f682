/*
 * Registers a singleton service with the Autofac container that, once started, runs a set of toast
 * warning checks on the timer service's ticks. ToastWarningModuleInfo supplies the module's
 * identifier and file version and registers ToastWarningService as IStartWhenHostReady;
 * ToastWarningModule itself only exposes that identity. The service builds every check in its
 * constructor from the injected services. Start records a first-check time, runs all checks once,
 * then subscribes them to the slow and very slow ticks. The checks share state only through
 * CppLibs properties, such as UserInteraction.FirstCheckTime, which Start writes before the first
 * scan check reads it.
 */
using Autofac;
using ValneMex;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureClick;
using IXVEVO.SecurityDashboard.KryptonModules.Components.SureSense;
using IXVEVO.SecurityDashboard.KryptonModules.License;
using IXVEVO.SecurityDashboard.KryptonModules.Registration;
using IXVEVO.SecurityDashboard.Sdk.Modules;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.Sdk.UI.ToastNotification;
using System;
using System.Diagnostics;
using System.Windows;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.CloudRegistration;
using IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.DisabledWarning;
using IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.FirstScanWarning;
using IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.KodiakWelcome;
using IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.OutlookWarning;
using IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings.RetiredAppWarning;
using IXVEVO.SecurityDashboard.Sdk.Services.Types;

namespace IXVEVO.SecurityDashboard.KryptonModules.ToastWarnings
{
    /// <summary>
    /// Module entry with no behaviour of its own: it reports the identifier and version taken from
    /// ToastWarningModuleInfo.Instance, and Load and Unload are empty.
    /// </summary>
    public class ToastWarningModule : IModule
    {
        public ToastWarningModule()
        {
            SdkIdentifier = ToastWarningModuleInfo.Instance.SdkIdentifier;
            Version = ToastWarningModuleInfo.Instance.Version;
        }

        public SdkIdentifier SdkIdentifier { get; }

        public Version Version { get; }

        /// <summary>
        /// Nothing to do on load; the checks are wired up through the container registration in
        /// ToastWarningModuleInfo and run from ToastWarningService.Start.
        /// </summary>
        public void Load()
        {
        }

        public void Unload()
        {
        }
    }

    public class ToastWarningModuleInfo : ModuleInfo<ToastWarningModule>
    {
        /// <summary>
        /// Single shared instance; with the private constructor below, every caller, including the
        /// ToastWarningModule constructor, reads the same identifier and version.
        /// </summary>
        public static readonly ToastWarningModuleInfo Instance = new ToastWarningModuleInfo();

        /// <summary>
        /// The version comes from the file version of this assembly on disk; new Version throws if
        /// that string is null or not in major.minor[.build[.revision]] form, so a missing or
        /// malformed file version makes initialising this static instance fail.
        /// </summary>
        private ToastWarningModuleInfo() : base(new SdkIdentifier(Guid.Parse("DE2E02F8-E048-4ADA-8197-54A6C9D2E86B"), SdkSystem.KRYPTON, "krypton-toastwarning-module"), new Version(FileVersionInfo.GetVersionInfo(typeof(ToastWarningModuleInfo).Assembly.Location).FileVersion))
        {
        }

        protected override void OnRegisterComponents(ContainerBuilder containerBuilder)
        {
            // SingleInstance keeps one service per container, so the checks, their mFinished flags
            // and the timer subscriptions made in Start exist only once.
            containerBuilder.RegisterType<ToastWarningService>()
                .As<IStartWhenHostReady>().SingleInstance();
        }
    }

    /// <summary>
    /// Owns the toast checks and drives them from timer ticks; the checks are created once in the
    /// constructor and keep their own state between ticks.
    /// </summary>
    class ToastWarningService : IStartWhenHostReady
    {
        private readonly ITimerService mTimerService;

        private KodiakWelcomeCheck mKodiakWelcomeCheck;
        private CloudRegistrationCheck mCloudRegistrationCheck;
        private DisabledWarningCheck mDisabledWarning;
        private FirstScanWarningCheck mFirstScanWarning;
        private OutlookWarningCheck mOutlookWarning;
        
        /// <summary>
        /// The two retired-app warnings are the same class configured differently: each gets its
        /// own detection delegate, notification id, text and pair of CppLibs property names, so
        /// their shown flags are tracked separately.
        /// </summary>
        private RetiredAppWarningCheck mOfficeRetiredSKUWarning;
        private RetiredAppWarningCheck mAdobeRetiredSKUWarning;

        public ToastWarningService(
            IToastNotificationService toastNotificationService,
            INavigationService navigationService,
            ILicenseService licenseService,
            IRegistrationService registrationService,
            ISureClickService sureClickService,
            ISureSenseService sureSenseService,
            ITimerService timerService)
        {
            mTimerService = timerService;
            
            mKodiakWelcomeCheck = new KodiakWelcomeCheck(toastNotificationService, registrationService, timerService);
            mCloudRegistrationCheck = new CloudRegistrationCheck(toastNotificationService, licenseService, registrationService, timerService);
            mDisabledWarning = new DisabledWarningCheck(toastNotificationService, navigationService, sureClickService, timerService);
            mFirstScanWarning = new FirstScanWarningCheck(toastNotificationService, navigationService, sureSenseService, timerService);
            mOutlookWarning = new OutlookWarningCheck(sureClickService);

            // Arguments in order: app display name, the CppLibs predicate that detects the retired
            // version, the Windows notification id, the main text with the retired versions
            // formatted in, the second line chosen by GetRetiredAppAdditionalDescription, the
            // property that enables the warning and the property that records it as shown.
            mOfficeRetiredSKUWarning = new RetiredAppWarningCheck(sureClickService, ValneMex.Properties.Resources.RetiredAppName_Office, CppLibs.IsOfficeRetired, "officeRetiredSKUWarning", string.Format(Resources.Resources.Toast_RetiredAppDetail_Plural, ValneMex.Properties.Resources.RetiredAppVersions_Office), GetRetiredAppAdditionalDescription(ValneMex.Properties.Resources.RetiredAppName_Office), "UserInteraction.ShowOfficeRetiredSKUNotifications", "UserInteraction.OfficeRetiredSKUMessageShown");
            mAdobeRetiredSKUWarning = new RetiredAppWarningCheck(sureClickService, ValneMex.Properties.Resources.RetiredAppName_Adobe, CppLibs.IsAdobeRetired, "adobeRetiredSKUWarning", string.Format(Resources.Resources.Toast_RetiredAppDetail_Plural, ValneMex.Properties.Resources.RetiredAppVersions_Adobe), GetRetiredAppAdditionalDescription(ValneMex.Properties.Resources.RetiredAppName_Adobe), "UserInteraction.ShowAdobeRetiredSKUNotifications", "UserInteraction.AdobeRetiredSKUMessageShown");
        }

        public void Start()
        {
            // When the module is not allowed to run, no check is executed or subscribed, and
            // FirstCheckTime is left unset.
            if (!KryptonUtils.AllowModuleToRun())
                return;
            
            // Zero means no first check time is stored yet, so the current Unix time is written
            // once; a stored value such as 1000000 stays fixed on later starts and is the base for
            // FirstScanWarningCheck's delay.
            if (CppLibs.GetPropertyInteger("UserInteraction.FirstCheckTime") == 0)
            {
                long unixTime = Helpers.DateTimeToUnixTime(DateTime.UtcNow);
                CppLibs.SetProperty("UserInteraction.FirstCheckTime", (int)unixTime, CppLibs.PropertyType.VOLATILE);
            }

            // Runs both groups once right away, with a null sender and args that the handlers
            // ignore, so warnings don't wait for the first tick; this must come after the
            // FirstCheckTime write because the first scan check reads it.
            Timer_OnSlowTick(null, null);
            Timer_OnVerySlowTick(null, null);

            // From here on each tick repeats the same checks; the checks' own gates and shown
            // flags keep toasts from repeating on every tick.
            mTimerService.OnSlowTick += Timer_OnSlowTick;
            mTimerService.OnVerySlowTick += Timer_OnVerySlowTick;
        }

        /// <summary>
        /// Slow-tick checks run in this order; the Kodiak, Outlook and retired-app checks catch
        /// their own exceptions inside Check.
        /// </summary>
        private void Timer_OnSlowTick(object sender, EventArgs e)
        {
            mKodiakWelcomeCheck.Check();
            mDisabledWarning.Check();
            mOutlookWarning.Check();
            mOfficeRetiredSKUWarning.Check();
            mAdobeRetiredSKUWarning.Check();
        }

        /// <summary>
        /// The first scan check compares times measured in days, so this tick only decides how soon
        /// after its due time that toast can appear.
        /// </summary>
        private void Timer_OnVerySlowTick(object sender, EventArgs e)
        {
            mCloudRegistrationCheck.Check();
            mFirstScanWarning.Check();
        }

        /// <summary>
        /// Picks the admin text for enterprise products and the non-admin text otherwise, and
        /// formats the app name into it; it is called from the constructor and reads no fields.
        /// </summary>
        private string GetRetiredAppAdditionalDescription(string name)
        {
            return string.Format(CppLibs.IsEnterpriseProduct() ? Resources.Resources.Toast_RetiredAppAdminText : Resources.Resources.Toast_RetiredAppNonAdminText, name);
        }
    }
}
