/*
 * Holds one snapshot of settings as get-only properties, each wrapped in Optional. The constructor
 * takes every value in one call and copies each parameter into the property of the same name;
 * nothing is checked, converted or defaulted on the way. Several settings appear in more than one
 * versioned form, such as the enabled state, intranet sites, new tab page URLs and identity
 * protection config. Each version is a separate property, so a consumer reads whichever version it
 * handles.
 */
using System.Runtime.InteropServices;
using Utils;

namespace WeldeLio
{
    internal class ConfigData : IConfig
    {
        /// <summary>
        /// Parameters are positional, and many share a type, such as the many Optional&lt;bool&gt;
        /// flags. Swapping two arguments of the same type at a call site compiles without error, so
        /// callers must keep exactly this order.
        /// </summary>
        public ConfigData(Optional<IsEnabledDataV1> isEnabledV1, 
            Optional<IsEnabledDataV1> isEnabledV11,
            Optional<IsEnabledDataV12> isEnabledV12, 
            Optional<IsEnabledDataV14> isEnabledV14, 
            Optional<IsEnabledDataV21> isEnabledV21,
            Optional<IsEnabledDataV22> isEnabledV22, 
            Optional<PhishingSourceSitesData> phishingSourceSites,
            Optional<SerializedPhishingNavSeqData> phishingNavigationSequences,
            Optional<string[]> trustedSites,
            Optional<string[]> untrustedSites,
            Optional<string[]> userTrustedOrigins,
            Optional<string[]> userUntrustedOrigins,
            Optional<bool> openPhishingLinksInSecureBrowser,
            Optional<bool> prioritiseTrustedSites,
            Optional<bool> promptForUncategorized,
            Optional<SerializedIntranetSitesV20> intranetSitesV20,
            Optional<bool> protectLinks,
            Optional<bool> protectFileURLs,
            Optional<bool> protectPDFs,
            Optional<bool> waitForDebugger,
            Optional<SerializedNewTabPageUrlsV7> newTabPageUrlsV7,
            Optional<SerializedNewTabPageUrlsV12> newTabPageUrlsV12,
            Optional<string> blockedPageLearnMoreURL,
            Optional<bool> becomeUnresponsive,
            Optional<bool> secureBrowserRedirectTrustedSites,
            Optional<ConfigChangedV11Message.SureClickStatuses> sureClickStatus,
            Optional<bool> closeLaunchedPageTabs,
            Optional<SerializedIPConfigV22> identityProtectionConfigV22,
            Optional<SerializedIPConfigV28> identityProtectionConfigV28,
            Optional<SerializedIPConfigV33> identityProtectionConfigV33,
            Optional<string[]> ufBlockedCategories,
            Optional<bool> ufDomainAgeCheckEnabled,
            Optional<int> ufDomainAgeCheckMinDays,
            Optional<bool> ufStatusCodeCheckEnabled)
        {
            // Straight assignments only. Because every property is get-only, the instance never
            // changes after construction.
            IsEnabledV1 = isEnabledV1;
            IsEnabledV11 = isEnabledV11;
            IsEnabledV12 = isEnabledV12;
            IsEnabledV14 = isEnabledV14;
            IsEnabledV21 = isEnabledV21;
            IsEnabledV22 = isEnabledV22;
            PhishingSourceSites = phishingSourceSites;
            PhishingNavigationSequences = phishingNavigationSequences;
            TrustedSites = trustedSites;
            UntrustedSites = untrustedSites;
            UserTrustedOrigins = userTrustedOrigins;
            UserUntrustedOrigins = userUntrustedOrigins;
            OpenPhishingLinksInSecureBrowser = openPhishingLinksInSecureBrowser;
            PrioritiseTrustedSites = prioritiseTrustedSites;
            PromptForUncategorized = promptForUncategorized;
            IntranetSitesV20 = intranetSitesV20;
            ProtectLinks = protectLinks;
            ProtectFileURLs = protectFileURLs;
            ProtectPDFs = protectPDFs;
            WaitForDebugger = waitForDebugger;
            NewTabPageUrlsV7 = newTabPageUrlsV7;
            NewTabPageUrlsV12 = newTabPageUrlsV12;
            BlockedPageLearnMoreURL = blockedPageLearnMoreURL;
            BecomeUnresponsive = becomeUnresponsive;
            SecureBrowserRedirectTrustedSites = secureBrowserRedirectTrustedSites;
            SureClickStatus = sureClickStatus;
            CloseLaunchedPageTabs = closeLaunchedPageTabs;
            IdentityProtectionConfigV22 = identityProtectionConfigV22;
            IdentityProtectionConfigV28 = identityProtectionConfigV28;
            IdentityProtectionConfigV33 = identityProtectionConfigV33;
            UFBlockedCategories = ufBlockedCategories;
            UFDomainAgeCheckEnabled = ufDomainAgeCheckEnabled;
            UFDomainAgeCheckMinDays = ufDomainAgeCheckMinDays;
            UFStatusCodeCheckEnabled = ufStatusCodeCheckEnabled;
        }

        public Optional<IsEnabledDataV1> IsEnabledV1 { get; }

        public Optional<IsEnabledDataV1> IsEnabledV11 { get; }

        public Optional<IsEnabledDataV12> IsEnabledV12 { get; }

        public Optional<IsEnabledDataV14> IsEnabledV14 { get; }

        public Optional<IsEnabledDataV21> IsEnabledV21 { get; }

        public Optional<IsEnabledDataV22> IsEnabledV22 { get; }

        public Optional<PhishingSourceSitesData> PhishingSourceSites { get; }

        public Optional<SerializedPhishingNavSeqData> PhishingNavigationSequences { get; }

        /// <summary>
        /// The site lists and the user origin lists are kept as four separate arrays, with no
        /// merging or de-duplication between them.
        /// </summary>
        public Optional<string[]> TrustedSites { get; }

        public Optional<string[]> UntrustedSites { get; }

        public Optional<string[]> UserTrustedOrigins { get; }

        public Optional<string[]> UserUntrustedOrigins { get; }

        public Optional<bool> OpenPhishingLinksInSecureBrowser { get; }

        public Optional<bool> PrioritiseTrustedSites { get; }

        public Optional<bool> PromptForUncategorized { get; }

        public Optional<SerializedIntranetSitesV20> IntranetSitesV20 { get; }

        public Optional<bool> ProtectLinks { get; }

        public Optional<bool> ProtectFileURLs { get; }

        public Optional<bool> ProtectPDFs { get; }

        public Optional<bool> WaitForDebugger { get; }

        /// <summary>
        /// The V7 and V12 new tab page URL forms are stored side by side. Neither one replaces or
        /// is derived from the other.
        /// </summary>
        public Optional<SerializedNewTabPageUrlsV7> NewTabPageUrlsV7 { get; }

        public Optional<SerializedNewTabPageUrlsV12> NewTabPageUrlsV12 { get; }

        public Optional<string> BlockedPageLearnMoreURL { get; }

        public Optional<bool> BecomeUnresponsive { get; }

        public Optional<bool> SecureBrowserRedirectTrustedSites { get; }

        /// <summary>
        /// Its type is nested in ConfigChangedV11Message, so this property uses that message's
        /// status values.
        /// </summary>
        public Optional<ConfigChangedV11Message.SureClickStatuses> SureClickStatus { get; }

        public Optional<bool> CloseLaunchedPageTabs { get; }

        /// <summary>
        /// Three identity protection config versions are kept independently; each one may be set
        /// without the others.
        /// </summary>
        public Optional<SerializedIPConfigV22> IdentityProtectionConfigV22 { get; }

        public Optional<SerializedIPConfigV28> IdentityProtectionConfigV28 { get; }

        public Optional<SerializedIPConfigV33> IdentityProtectionConfigV33 { get; }

        public Optional<string[]> UFBlockedCategories { get; }

        public Optional<bool> UFDomainAgeCheckEnabled { get; }

        /// <summary>
        /// Stored exactly as given, with no range check, so a zero or negative day count is kept as
        /// it is.
        /// </summary>
        public Optional<int> UFDomainAgeCheckMinDays { get; }

        public Optional<bool> UFStatusCodeCheckEnabled { get; }
    }
}
