using System.Collections.Generic;

namespace WeldeLio
{
    /// <summary>
    /// The config store properties WeldeLio watches: an id that the ConfigObserverLib callback reports re-reads and
    /// re-sends what depends on it.
    /// </summary>
    public static class BralaraProperties
    {
        /// <summary>Every property ConfigReader reads into the config (ConfigChanged).</summary>
        public static readonly HashSet<string> ConfigPropertyHashSet = new HashSet<string>
        {
            "AI.BrandLogoProtection.Enabled", "Advanced.Browser.SBX.Chrome.NewTabURLs",
            "Advanced.Browser.SBX.EdgeChromium.NewTabURLs", "Advanced.Browser.SBX.Firefox.NewTabURLs",
            "Advanced.Browser.SBX.PrioritiseTrustedSites", "Advanced.Browser.SBX.PromptForUncategorized",
            "Advanced.Browser.SBX.TrustedSites", "BMS.ServerUrl", "Browser.Chrome.NoTrustMode",
            "Browser.Chrome.NoTrustMode.RedirectTrustedSites", "Browser.Firefox", "Browser.IntranetSites",
            "Browser.Phishing.Advanced.Heuristics.NavigationRequestType",
            "Browser.Phishing.Advanced.NavigationSequences", "Browser.Phishing.SourceSites",
            "Browser.Phishing.SourceSites.Advanced.Authentication",
            "Browser.Phishing.SourceSites.Advanced.NewTab.Navigate.Get",
            "Browser.Phishing.SourceSites.Advanced.NewTab.Navigate.Post",
            "Browser.Phishing.SourceSites.Advanced.NewTab.Redirect.Get",
            "Browser.Phishing.SourceSites.Advanced.NewTab.Redirect.Post",
            "Browser.Phishing.SourceSites.Advanced.RequireAuthentication",
            "Browser.Phishing.SourceSites.Advanced.SameTab.Navigate.Get",
            "Browser.Phishing.SourceSites.Advanced.SameTab.Navigate.Post",
            "Browser.Phishing.SourceSites.Advanced.SameTab.Redirect.Get",
            "Browser.Phishing.SourceSites.Advanced.SameTab.Redirect.Post", "Browser.Phishing.SourceSites.Groups",
            "Browser.Phishing.SourceSites.Groups.ExemptEmailRewriter",
            "Browser.Phishing.SourceSites.Groups.Gmail.Default", "Browser.Phishing.SourceSites.Groups.Gmail.Local",
            "Browser.Phishing.SourceSites.Groups.Gmail.Policy",
            "Browser.Phishing.SourceSites.Groups.NavigatingEmailRewriter",
            "Browser.Phishing.SourceSites.Webmail.Default", "Browser.Phishing.SourceSites.Webmail.Local",
            "Browser.Phishing.SourceSites.Webmail.Policy", "Browser.SBX.BlockedPage.LearnMoreURL",
            "Browser.SBX.Chrome.Enabled", "Browser.SBX.CloseLaunchedPageTabs", "Browser.SBX.EdgeChromium.Enabled",
            "Browser.SBX.Firefox.Enabled", "Browser.SBX.OpenPhishingLinksInSecureBrowser",
            "Browser.SBX.Protect.FileURLs", "Browser.SBX.Protect.Links", "Browser.SBX.Protect.PDFs",
            "Browser.SBX.State.UserTrustedOrigins", "Browser.SBX.State.UserUntrustedOrigins",
            "Browser.SBX.UntrustedSites", "Browser.TrustIntranetNetblocks", "Browser.TrustIntranetSites",
            "Browser.TrustedSites", "Browser.TrustedSitesHidden", "Containment.Enabled", "Containment.OnIntranet",
            "LAVA.Cloud", "LAVA.Cloud.ServerOverride", "Phishing.DomainAgeCheck.Enabled",
            "Phishing.DomainAgeCheck.MinDays", "Phishing.Enable", "Phishing.Enable.GoogleChrome",
            "Phishing.Enable.MozillaFirefox", "Phishing.Enable.MsEdge", "Phishing.Enable.SecureBrowser",
            "Phishing.Extension.Bralara.AllowUserToEnableInput", "Phishing.Extension.Bralara.OperationMode",
            "Phishing.Extension.Bralara.ReportSmartScreen", "Phishing.Extension.Bralara.TakeScreenshot",
            "Phishing.Extension.Universal.AutomaticDomainAdditionThreshold",
            "Phishing.Extension.Universal.BlockedElementTags", "Phishing.Extension.Universal.BlockedInputTypes",
            "Phishing.Extension.Universal.OnlyOnPageWithPasswordInput",
            "Phishing.Extension.Universal.OnlyTriggerOnPasswordInput",
            "Phishing.Extension.Universal.TreatFileUrlsAsBlocked",
            "Phishing.Extension.Universal.TreatFileUrlsAsTrusted",
            "Phishing.Extension.Universal.TreatHttpPagesAsBlacklisted",
            "Phishing.Extension.Universal.TrustPagesWithAutofilledPasswords",
            "Phishing.Extension.Universal.UseLinkAnalysisHeuristic", "Phishing.Extension.Universal.UserWhitelist",
            "Phishing.UserEnabled", "URLFiltering.BlockedCategories", "URLFiltering.DomainAgeCheck.Enabled",
            "URLFiltering.DomainAgeCheck.MinDays", "URLFiltering.StatusCodeCheck.Enabled", "vSentry.Enabled",
            "vSentry.ExplicitlyDisabled"
        };

        /// <summary>The properties behind EnabledFeaturesResponseV2.</summary>
        public static readonly HashSet<string> EnabledFeaturesPropertyHashSet = new HashSet<string>
        {
            "Browser.SBX.Protect.Links", "Browser.SBX.Protect.FileURLs", "Browser.SBX.Protect.PDFs"
        };

        /// <summary>The properties that switch the reputation data (ReputationChangedV3) on or off.</summary>
        public static readonly HashSet<string> ReputationPropertyHashSet = new HashSet<string>
        {
            "LAVA.Cloud.WebReputation.Top.Enable", "Browser.SBX.UseWebReputation"
        };

        /// <summary>The properties of the logger.</summary>
        public static readonly HashSet<string> LoggingPropertyHashSet = new HashSet<string>
        {
            "Log.RemoveSensitiveInformation"
        };
    }

    /// <summary>A property of the config store could not be read.</summary>
    public class BralaraConfigException : System.Exception
    {
        public BralaraConfigException(string message) : base(message) { }
    }
}
