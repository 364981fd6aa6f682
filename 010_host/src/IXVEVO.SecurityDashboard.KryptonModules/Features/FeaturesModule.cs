/*
 * Runs all its work in the constructor and in a timer handler. The constructor sets the suite
 * display name by product tier, then enables suite feature flags from managed-user, retail-demo
 * and enterprise checks. Those constructor flags are only ever enabled here, never disabled. The
 * report-button and welcome-dialog flags are evaluated once at once and again on each slow tick,
 * and are enabled or disabled each time, so they follow later property changes. Load and Unload do
 * nothing.
 */
using System;
using IXVEVO.Honeycomb.Sdk.Win10.Modules;
using IXVEVO.Honeycomb.Sdk.Win10.Identifiers;
using IXVEVO.SecurityDashboard.Sdk.Services;
using IXVEVO.SecurityDashboard.KryptonModules.Timer;
using System.Diagnostics;
using ValneMex;

namespace IXVEVO.SecurityDashboard.KryptonModules.Features
{
    public class FeaturesModule : IModule
    {
        public SdkIdentifier SdkIdentifier { get; }

        public Version Version { get; }

        private ISuiteFeatureProvider mSuiteFeatureProvider;

        /// <summary>
        /// The field initializer runs once before the constructor body, so later ticks reuse this
        /// cached value and never re-read demo mode.
        /// </summary>
        private bool mIsRetailDemoMode = CppLibs.IsRetailDemoMode();

        public FeaturesModule(ISuiteDisplayNameProvider suiteDisplayNameProvider, ISuiteFeatureProvider suiteFeatureProvider, ITimerService timerService)
        {
            SdkIdentifier = FeaturesModuleInfo.Instance.SdkIdentifier;
            Version = FeaturesModuleInfo.Instance.Version;
            mSuiteFeatureProvider = suiteFeatureProvider;

            // Enterprise is tested before Pro, so a product that reports both gets the Enterprise
            // name.
            if (CppLibs.IsEnterpriseProduct())
            {
                suiteDisplayNameProvider.SuiteDisplayName = "IXVEVO Wolf Enterprise Security";
            }
            else if (CppLibs.IsProProduct())
            {
                suiteDisplayNameProvider.SuiteDisplayName = "IXVEVO Wolf Pro Security";
            }
            else
            {
                suiteDisplayNameProvider.SuiteDisplayName = "IXVEVO Wolf Security for Business";
            }

            // A managed user takes this branch even in retail demo mode. The unmanaged links below
            // are added only when the user is neither managed nor in demo mode.
            if (CppLibs.IsManagedUser())
            {
                Log.Debug("Configuring features for managed user");

                suiteFeatureProvider.Enable(SuiteFeatureFlags.EditDeviceInfo);
                suiteFeatureProvider.Enable(SuiteFeatureFlags.EditPolicyInfo);
                suiteFeatureProvider.Enable(SuiteFeatureFlags.EditSecurityStatusInfo);

                suiteFeatureProvider.Enable(SuiteFeatureFlags.EditShowShield);
            }
            else if (!mIsRetailDemoMode)
            {
                Log.Debug("Configuring features for unmanaged user");

                if (CppLibs.GetPropertyBoolean("UserInteraction.AllowAIPolicyLink"))
                {
                    suiteFeatureProvider.Enable(SuiteFeatureFlags.EditConfigLink);
                }

                if (CppLibs.GetPropertyBoolean("UserInteraction.AllowFeedbackSurveyLink"))
                {
                    suiteFeatureProvider.Enable(SuiteFeatureFlags.ShowFeedbackLink);
                }
            }

            // Independent of the user branch above, so a managed enterprise install gets both sets
            // of flags.
            if (CppLibs.IsEnterpriseProduct())
            {
                Log.Debug("Configuring features for enterprise product");

                suiteFeatureProvider.Enable(SuiteFeatureFlags.EnableContainerOnlineLink);
                suiteFeatureProvider.Enable(SuiteFeatureFlags.ShowEnableDisableButton);
            }

            // Also runs for a managed user in demo mode. In that case EditDeviceInfo and
            // EditSecurityStatusInfo are enabled a second time.
            if (mIsRetailDemoMode)
            {
                Log.Debug("Configuring features for retail demo mode");

                suiteFeatureProvider.Enable(SuiteFeatureFlags.EditDeviceInfo);
                suiteFeatureProvider.Enable(SuiteFeatureFlags.EditSecurityStatusInfo);
            }

            // Called directly so the tick-driven flags are correct before the first tick. The
            // handler ignores its sender and args, so null is fine.
            Timer_OnTick(null, null);

            timerService.OnSlowTick += Timer_OnTick;
        }

        private void Timer_OnTick(object sender, EventArgs e)
        {
            // Needs both enterprise-or-demo and the property. For example, an enterprise product
            // with ShowSendReportButton false gets the button disabled.
            if ((CppLibs.IsEnterpriseProduct()
                || mIsRetailDemoMode) 
                && CppLibs.GetPropertyBoolean("UserInteraction.ShowSendReportButton"))
            {
                mSuiteFeatureProvider.Enable(SuiteFeatureFlags.ShowSendReportButton);
            }
            else
            {
                mSuiteFeatureProvider.Disable(SuiteFeatureFlags.ShowSendReportButton);
            }

            // Any enterprise product gets Save enabled whatever the property says; other products
            // follow ShowSaveReportButton.
            if (CppLibs.IsEnterpriseProduct()
                || CppLibs.GetPropertyBoolean("UserInteraction.ShowSaveReportButton"))
            {
                mSuiteFeatureProvider.Enable(SuiteFeatureFlags.ShowSaveReportButton);
            }
            else
            {
                mSuiteFeatureProvider.Disable(SuiteFeatureFlags.ShowSaveReportButton);
            }

            // Re-read on every tick, so the flag is disabled again once the native check returns
            // false.
            if (CppLibs.ShouldShowWelcomeDialog())
            {
                mSuiteFeatureProvider.Enable(SuiteFeatureFlags.ShowWelcomeDialog);
            }
            else
            {
                mSuiteFeatureProvider.Disable(SuiteFeatureFlags.ShowWelcomeDialog);
            }
        }

        public void Load()
        {
        }

        public void Unload()
        {
        }
    }
}
