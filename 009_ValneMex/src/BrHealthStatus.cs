/*
 * Represents the protection health as one BrHealth value plus the matching maintenance, warning or
 * disabled reason, and, for the unprotected-app warning, the sets of unsupported and retired
 * applications. Mutate re-reads product, licence, policy and registry state and returns either a
 * new status or the same instance unchanged. Callers can use Matches to tell whether the returned
 * status differs from the current one. OverrideDisplayString turns the status into the display and
 * help strings, writing them through ref parameters. The static retail-demo flag is shared by
 * every instance and is read once, when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ValneMex
{
    public class BrHealthStatus
    {
        /// <summary>
        /// Static initialiser, so CppLibs.IsRetailDemoMode is queried once per process and later
        /// changes are not seen. In Mutate it suppresses both the upgrade warning and the
        /// unprotected-app warning.
        /// </summary>
        private static bool IsRetailDemoMode = CppLibs.IsRetailDemoMode();

        public BrHealth Health { get; private set; }
        public BrHealthMaintenanceReason MaintenanceReason { get; private set; }
        public BrHealthWarningReason WarningReason { get; private set; }
        public Utils.DisabledReason DisabledReason { get; private set; }
        /// <summary>
        /// Starts as an empty set, so statuses built by the first four constructors keep an empty
        /// set. That lets Matches call SetEquals and GetUnprotectedAppStrings read Count without a
        /// null check.
        /// </summary>
        public HashSet<UnsupportedAppType> UnsupportedApps { get; private set; } = new HashSet<UnsupportedAppType>();
        public HashSet<RetiredAppType> RetiredApps { get; private set; } = new HashSet<RetiredAppType>();
        /// <summary>
        /// A maintenance reason counts only when its value compares greater than None, while the
        /// warning and disabled reasons count whenever they differ from None.
        /// </summary>
        public bool HasReason { get => MaintenanceReason > BrHealthMaintenanceReason.None
                                    || WarningReason != BrHealthWarningReason.None
                                    || DisabledReason != Utils.DisabledReason.None; }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the property lookup is made only for
        /// IncompatibleSureClickProducts. None and UserDisabled are always enableable. Every other
        /// disabled reason gives false.
        /// </summary>
        public bool CanUserEnable
        {
            get => DisabledReason == Utils.DisabledReason.None
                || DisabledReason == Utils.DisabledReason.UserDisabled
                || DisabledReason == Utils.DisabledReason.IncompatibleSureClickProducts &&
                     CppLibs.GetPropertyBoolean("UserInteraction.AllowOverrideIncompatibleProducts");
        }

        /// <summary>
        /// Sets only the health and leaves every reason None. Mutate uses it to produce
        /// BrHealth.Functional.
        /// </summary>
        public BrHealthStatus(BrHealth health)
        {
            Health = health;
            MaintenanceReason = BrHealthMaintenanceReason.None;
            WarningReason = BrHealthWarningReason.None;
            DisabledReason = Utils.DisabledReason.None;
        }

        /// <summary>
        /// A maintenance reason always implies BrHealth.Maintenance. The other two reasons are
        /// cleared.
        /// </summary>
        public BrHealthStatus(BrHealthMaintenanceReason reason)
        {
            Health = BrHealth.Maintenance;
            MaintenanceReason = reason;
            WarningReason = BrHealthWarningReason.None;
            DisabledReason = Utils.DisabledReason.None;
        }

        /// <summary>
        /// A warning reason always implies BrHealth.Warnings. The other two reasons are cleared.
        /// </summary>
        public BrHealthStatus(BrHealthWarningReason reason)
        {
            Health = BrHealth.Warnings;
            MaintenanceReason = BrHealthMaintenanceReason.None;
            WarningReason = reason;
            DisabledReason = Utils.DisabledReason.None;
        }

        /// <summary>
        /// A disabled reason always implies BrHealth.Disabled. The other two reasons are cleared.
        /// </summary>
        public BrHealthStatus(Utils.DisabledReason reason)
        {
            Health = BrHealth.Disabled;
            MaintenanceReason = BrHealthMaintenanceReason.None;
            WarningReason = BrHealthWarningReason.None;
            DisabledReason = reason;
        }

        /// <summary>
        /// Builds the AppUnprotected warning and stores the given set objects themselves, not
        /// copies. It is built only from sets Mutate has just created.
        /// </summary>
        public BrHealthStatus(HashSet<UnsupportedAppType> unsupportedApps, HashSet<RetiredAppType> retiredApps)
        {
            Health = BrHealth.Warnings;
            MaintenanceReason = BrHealthMaintenanceReason.None;
            WarningReason = BrHealthWarningReason.AppUnprotected;
            DisabledReason = Utils.DisabledReason.None;
            UnsupportedApps = unsupportedApps;
            RetiredApps = retiredApps;
        }

        /// <summary>
        /// Field-by-field equality. The app sets are compared with SetEquals, so element order does
        /// not matter. A null argument never matches.
        /// </summary>
        public bool Matches(BrHealthStatus other)
        {
            if (other == null)
            {
                return false;
            }

            if (Health != other.Health)
            {
                return false;
            }

            if (MaintenanceReason != other.MaintenanceReason)
            {
                return false;
            }

            if (WarningReason != other.WarningReason)
            {
                return false;
            }

            if (DisabledReason != other.DisabledReason)
            {
                return false;
            }

            if (!UnsupportedApps.SetEquals(other.UnsupportedApps))
            {
                return false;
            }

            if (!RetiredApps.SetEquals(other.RetiredApps))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when all of these hold: isolation is not enabled, it is not explicitly
        /// disabled, it is enabled by policy, the licence is valid, a configuration exists, and the
        /// reboot-pending key is present. Any check that fails returns false at once.
        /// </summary>
        private bool IsDisabledUnlicensedRequiringRebootToEnable()
        {
            if (CppLibs.GetPropertyBoolean("vSentry.Enabled"))
            {
                return false;
            }

            if (CppLibs.GetPropertyBoolean("vSentry.ExplicitlyDisabled"))
            {
                return false;
            }

            if (!CppLibs.IsvSentryEnabledByPolicy())
            {
                return false;
            }

            if (!Utils.IsLicenseValid())
            {
                return false;
            }

            if (!Utils.HasConfiguration())
            {
                return false;
            }

            return IsBlockedUntilReboot();
        }

        public static bool IsBlockedUntilReboot()
        {
            // The key path includes the running version string, so only a reboot-pending marker
            // written for this version is seen.
            return Utils.RegKeyExistsHKLM("Software\\Bralara\\vSentry\\" + Utils.VersionString + "\\vSentryRebootPending");
        }

        /// <summary>
        /// True only when all three product checks come back negative: not Enterprise, not
        /// activated with first init done, and isolation not passive.
        /// </summary>
        public static bool IsPreparingForFirstUse()
        {
            // The State of Enterprise product is always passive.
            // So, it does not make sense to show Passive state for
            // Enterprise product. Hence returning false here.
            return (!CppLibs.IsEnterpriseProduct() &&
                    !CppLibs.IsProductActivatedAndFirstInitDone() &&
                    !CppLibs.IsIsolationPassive() );
        }


        /// <summary>
        /// Returns a fresh status when the re-evaluated state calls for one, otherwise this.
        /// Maintenance during first use is split by the first check that applies: reboot, failed
        /// policy pull, licence, then incompatible products. Disabled is recomputed. Functional and
        /// unprotected states are re-checked for an upgrade or a change in affected apps.
        /// </summary>
        public BrHealthStatus Mutate()
        {
            // A maintenance status whose reason is ExpectedBlockedState is never re-derived here.
            // It falls through to return this.
            if (Health == BrHealth.Maintenance && MaintenanceReason != BrHealthMaintenanceReason.ExpectedBlockedState &&
                IsPreparingForFirstUse())
            {
                // Checked first, so a pending reboot hides any network, licence or compatibility
                // problem.
                if (IsBlockedUntilReboot())
                {
                    return new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUseRequireReboot);
                }

                if (Utils.FailedToPullPolicy())
                {
                    return new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUseCheckNetwork);
                }

                // When the licence is invalid but neither inner branch returns, evaluation goes on
                // to the incompatible-products check.
                if (!Utils.IsLicenseValid())
                {
                    if (Utils.IsUsingIdm() && !Utils.AllowFallbackToBrLicense())
                    {
                        return new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUseUnlicensed);
                    }

                    // If retrieved policy then treat as policy issue so the user 
                    // tells someone to fix the policy. Otherwise, assume we haven't
                    // been able to get and so the problem is to do with connectivity
                    if (Utils.HasRetrievedPolicy())
                    {
                        return new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUseIncompletePolicy);
                    }
                }

                if (CppLibs.ShouldDisableIsolationForIncompatibleProducts())
                {
                    return new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUseIncompatibleProducts);
                }

                return new BrHealthStatus(BrHealthMaintenanceReason.PreparingForFirstUse);
            }
            else if (Health == BrHealth.Disabled && IsDisabledUnlicensedRequiringRebootToEnable())
            {
                // Health becomes Maintenance even though it started as Disabled. The initializer
                // also records AwaitingReboot as the disabled reason. OverrideDisplayString
                // therefore takes the maintenance branch and shows the reboot-pending text.
                return new BrHealthStatus(BrHealthMaintenanceReason.RequireReboot)
                {
                    DisabledReason = Utils.DisabledReason.AwaitingReboot
                };
            }
            else if (Health == BrHealth.Disabled)
            {
                // Rebuilt on every call from the current licence validity, so the disabled reason
                // follows licence changes.
                return new BrHealthStatus(Utils.GetDisabledReason(
                    Utils.DisabledReasonType.SureClick, Utils.IsLicenseValid()));
            }
            else
            {
                // check if upgraded
                bool isVersionUpgraded = Health == BrHealth.Functional &&
                    !Utils.IsThisVersionCurrent() &&
                    !BrHealthStatus.IsRetailDemoMode;

                // check unsupported and retired apps
                HashSet<UnsupportedAppType> newUnsupportedApps = new HashSet<UnsupportedAppType>();
                if (CppLibs.IsOutlookUnsupported())
                {
                    newUnsupportedApps.Add(UnsupportedAppType.NewOutlook);
                }
                // A set is built from each probe, so the result does not depend on the previous
                // status.
                bool hasUnsupportedApps = newUnsupportedApps.Count > 0;

                HashSet<RetiredAppType> newRetiredApps = new HashSet<RetiredAppType>();
                if (CppLibs.IsAdobeRetired())
                {
                    newRetiredApps.Add(RetiredAppType.Adobe);
                }
                if (CppLibs.IsOfficeRetired())
                {
                    newRetiredApps.Add(RetiredAppType.Office);
                }
                bool hasRetiredApps = newRetiredApps.Count > 0;

                // Retail demo mode never reports apps as unprotected, however many probes are
                // positive.
                bool isUnprotected = (hasUnsupportedApps || hasRetiredApps) && 
                                      !BrHealthStatus.IsRetailDemoMode;

                // Worked example: the current status is AppUnprotected with {Office} and the
                // probes now give {Office, Adobe}. The sets differ, so the warning is rebuilt. If
                // the sets were equal, this stays false, and the call ends at return this, keeping
                // the same instance.
                bool showUnprotected = isUnprotected &&
                   (Health == BrHealth.Functional ||
                    WarningReason == BrHealthWarningReason.AppUnprotected &&
                    (!newUnsupportedApps.SetEquals(UnsupportedApps) ||
                     !newRetiredApps.SetEquals(RetiredApps)));

                // check functional
                if (Health == BrHealth.Functional && // currently functional
                    !isVersionUpgraded &&          // has not just upgraded
                    !showUnprotected ||            // and not about to show unprotected warning
                    WarningReason == BrHealthWarningReason.AppUnprotected && // or currently unprotected
                    !isUnprotected)                // and isn't unprotected any more
                {
                    return new BrHealthStatus(BrHealth.Functional);
                }

                // Takes precedence over the unprotected warning when both apply.
                if (isVersionUpgraded)
                {
                    return new BrHealthStatus(BrHealthWarningReason.UpgradeAwaitingReboot);
                }

                if (showUnprotected)
                {
                    return new BrHealthStatus(newUnsupportedApps, newRetiredApps);
                }
            }

            // Reached for maintenance outside first use or with ExpectedBlockedState. It is also
            // reached for warnings other than AppUnprotected and for an AppUnprotected warning
            // whose app sets are unchanged.
            return this;
        }

        /// <summary>
        /// Maps a retired app type to its localized name. An unmapped value is logged and yields an
        /// empty string.
        /// </summary>
        private string GetRetiredAppName(RetiredAppType retiredAppType)
        {
            switch (retiredAppType)
            {
                case RetiredAppType.Adobe: return Properties.Resources.RetiredAppName_Adobe;
                case RetiredAppType.Office: return Properties.Resources.RetiredAppName_Office;

                default:
                    Log.Error("Retired application name is not set");
                    return "";
            }
        }

        /// <summary>
        /// With withContext false, returns the bare localized version list, as used for bullets.
        /// With it true, the list is wrapped in the plural retired-app sentence for use as the
        /// display string. An unmapped value logs and yields an empty string.
        /// </summary>
        private string GetRetiredAppVersions(RetiredAppType retiredAppType, bool withContext)
        {
            switch (retiredAppType)
            {
                case RetiredAppType.Adobe:
                    {
                        string appName = Properties.Resources.RetiredAppVersions_Adobe;
                        if (!withContext)
                        {
                            return appName;
                        }
                        return string.Format(Properties.Resources.SureClickStatus_RetiredApp_TextPlural, appName);
                    }

                case RetiredAppType.Office:
                    {
                        string appName = Properties.Resources.RetiredAppVersions_Office;
                        if (!withContext)
                        {
                            return appName;
                        }
                        return string.Format(Properties.Resources.SureClickStatus_RetiredApp_TextPlural, appName);
                    }

                default:
                    Log.Error("Retired application versions are not set");
                    return "";
            }
        }

        /// <summary>
        /// Overwrites displayStr and helpInfo only in the cases it recognises. Otherwise the
        /// caller's incoming strings stay, which serves as the generic message.
        /// </summary>
        private void GetUnprotectedAppStrings(ref string displayStr, ref string helpInfo)
        {            
            int unsupportedAppsCount = UnsupportedApps.Count;
            int retiredAppsCount = RetiredApps.Count;
            // Worked example: one unsupported app plus two retired apps gives 3, which selects the
            // multi-app text with the count 3.
            int unprotectedAppCount = unsupportedAppsCount + retiredAppsCount;
            if (unprotectedAppCount > 1) // multiple unprotected apps
            {
                displayStr = string.Format(Properties.Resources.SureClickStatus_UnprotectedApps_Text, unprotectedAppCount);

                // Outlook bullet
                StringBuilder helpBuilder = new StringBuilder();
                if (unsupportedAppsCount > 0)
                {
                    if (UnsupportedApps.Contains(UnsupportedAppType.NewOutlook))
                    {
                        string helpKeyOutlook = CppLibs.IsEnterpriseProduct() ?
                                            Properties.Resources.SureClickStatus_OutlookNotSupported_HelpEnterprise :
                                            Properties.Resources.SureClickStatus_OutlookNotSupported_Help;
                        helpBuilder.AppendLine(helpKeyOutlook);
                        // The empty line separates this paragraph from the retired-app paragraph
                        // that may follow.
                        helpBuilder.AppendLine();
                    }
                }

                if (retiredAppsCount > 0)
                {
                    // Retired app bullets
                    helpBuilder.AppendLine(Properties.Resources.SureClickStatus_RetiredApps_Help);
                    helpBuilder.AppendLine();
                    foreach (var retiredApp in RetiredApps)
                    {
                        // Each retired type adds one bullet with its version list, without the
                        // surrounding sentence.
                        helpBuilder.AppendLine("● " + GetRetiredAppVersions(retiredApp, false));
                    }

                    if (!CppLibs.IsEnterpriseProduct())
                    {
                        helpBuilder.AppendLine();
                        helpBuilder.AppendLine(Properties.Resources.SureClickStatus_RetiredApps_HelpNonEnterpriseSuffix);
                    }
                }
                
                // Trim removes the trailing newlines left by AppendLine, for example after the
                // Outlook paragraph when no retired apps follow.
                helpInfo = helpBuilder.ToString().Trim();
            }
            else if (unsupportedAppsCount == 1) // single unprotected app
            {
                if (UnsupportedApps.First() == UnsupportedAppType.NewOutlook)
                {
                    displayStr = Properties.Resources.SureClickStatus_OutlookNotSupported_Text;
                    helpInfo = CppLibs.IsEnterpriseProduct() ?
                                        Properties.Resources.SureClickStatus_OutlookNotSupported_HelpEnterprise :
                                        Properties.Resources.SureClickStatus_OutlookNotSupported_Help;
                }
                // else unknown unsupported app - display generic message
            }
            else if (retiredAppsCount == 1) // single unprotected app
            {
                // The set holds exactly one element here, so First picks that element.
                var retiredAppType = RetiredApps.First();

                var retiredAppName = GetRetiredAppName(retiredAppType);

                // We expect a single app type so return the list of versions
                displayStr = GetRetiredAppVersions(retiredAppType, true);

                helpInfo = string.Format(Properties.Resources.SureClickStatus_RetiredApp_Help, retiredAppName);
                if (!CppLibs.IsEnterpriseProduct())
                {
                    // The suffix is separated by a blank line, formed by two NewLine sequences.
                    helpInfo += Environment.NewLine + Environment.NewLine + string.Format(Properties.Resources.SureClickStatus_RetiredApp_HelpNonEnterpriseSuffix, retiredAppName);
                }
            }
            else
            {
                // A zero count leaves both strings as the caller passed them.
                Log.Warn("Unexpected unprotected state - there are no unsupported or retired applications reported");
                // else - no unsupported or retired applications so unexpected - display generic message
            }
        }

        /// <summary>
        /// Callers pass default strings in through ref. This method replaces them according to
        /// health and reason. A Functional status, and any reason not listed in the switches, such
        /// as PreparingForFirstUseIncompatibleProducts, leaves the incoming strings untouched.
        /// </summary>
        public void OverrideDisplayString(bool fullUpdate, ref string displayStr, ref string helpInfo)
        {
            if (Health == BrHealth.Disabled)
            {
                // Generic disabled texts are set first. They are then handed to
                // Utils.GetDisabledReasonStrings with the reason and fullUpdate.
                displayStr = Properties.Resources.SureClickStatus_Disabled_Text;
                helpInfo = Properties.Resources.SureClickStatus_Disabled_Help;
                Utils.GetDisabledReasonStrings(DisabledReason, fullUpdate, ref displayStr, ref helpInfo);
                return;
            }

            if (Health == BrHealth.Maintenance)
            {
                switch (MaintenanceReason)
                {
                    case BrHealthMaintenanceReason.PreparingForFirstUse:
                        displayStr = Properties.Resources.SureClickStatus_PreparingForFirstUse_Text;
                        helpInfo = Properties.Resources.SureClickStatus_PreparingForFirstUse_Help;
                        break;
                    case BrHealthMaintenanceReason.PreparingForFirstUseCheckNetwork:
                        displayStr = Properties.Resources.SureClickStatus_PreparingForFirstUseCheckNetwork_Text;
                        helpInfo = Properties.Resources.SureClickStatus_PreparingForFirstUseCheckNetwork_Help;
                        break;
                    case BrHealthMaintenanceReason.PreparingForFirstUseIncompletePolicy:
                        displayStr = Properties.Resources.DisabledState_LicenseNotInPolicy_Text;
                        helpInfo = Properties.Resources.DisabledState_LicenseNotInPolicy_Help;
                        break;
                    case BrHealthMaintenanceReason.PreparingForFirstUseUnlicensed:
                        displayStr = Properties.Resources.SureClickStatus_Unlicensed_Text;
                        helpInfo = Properties.Resources.SureClickStatus_Unlicensed_Help;
                        break;
                    case BrHealthMaintenanceReason.RequireReboot:
                    // A plain reboot and a reboot pending during first use share the same
                    // reboot-pending strings.
                    case BrHealthMaintenanceReason.PreparingForFirstUseRequireReboot:
                        displayStr = Properties.Resources.SureClickStatus_RebootPending_Text;
                        helpInfo = Properties.Resources.SureClickStatus_RebootPending_Help;
                        break;
                    case BrHealthMaintenanceReason.IsolationIsPassive:
                        displayStr = Properties.Resources.SureClickStatus_Passive_Text;
                        helpInfo = Properties.Resources.SureClickStatus_Passive_Help;
                        break;
                }
                return;
            }
            if (Health == BrHealth.Warnings)
            {
                switch (WarningReason)
                {
                    case BrHealthWarningReason.InitCancelled:
                        displayStr = Properties.Resources.LastInitCancelled_Text;
                        helpInfo = Properties.Resources.LastInitCancelled_Help;
                        break;
                    case BrHealthWarningReason.ReinitFailed:
                        displayStr = Properties.Resources.LastInitUnsuccessful_Text;
                        helpInfo = Properties.Resources.LastInitUnsuccessful_Help;
                        break;
                    case BrHealthWarningReason.InitFailed:
                        displayStr = Properties.Resources.LastInitFailed_Text;
                        helpInfo = Properties.Resources.LastInitFailed_Help;
                        break;
                    case BrHealthWarningReason.InitBlocked:
                        displayStr = Properties.Resources.LastInitBlocked_Text;
                        helpInfo = Properties.Resources.LastInitBlocked_Help;
                        break;
                    case BrHealthWarningReason.UpgradeAwaitingReboot:
                        displayStr = Properties.Resources.UpgradeAwaitingReboot_Text;
                        helpInfo = Properties.Resources.UpgradeAwaitingReboot_Help;
                        break;
                    case BrHealthWarningReason.AppUnprotected:
                        // App-specific wording is built from the UnsupportedApps and RetiredApps
                        // sets.
                        GetUnprotectedAppStrings(ref displayStr, ref helpInfo);
                        break;
                }
                return;
            }
        }
    }
}
