using ValneMex.Alerts;

namespace ValneMex {
    /// <summary>
    /// Unknown is 0, so a field that was never assigned reads as Unknown.
    /// </summary>
    public enum UserTemplateState {
        Unknown,
        NoTemplate,
        UsableTemplate,
        NoUsableTemplate,
        ImperfectTemplate,
    }

    public enum LicenseSku {
        // These are the values used by the web portal, when creating a new
        // customer account, on the 'License Information' page.
        DevelopmentLicense = 0,
        vSentryEvalLicense = 1,
        /// <summary>
        /// Each unnumbered member is one more than the one before (vSentryLicense is 2), so
        /// inserting or reordering members changes the portal values.
        /// </summary>
        vSentryLicense,
        McAfeeEvalLicense,
        McAfeeLicense,
        EnterpriseEvalLicense,
        EnterpriseLicense,
        SDKLicense,
        ArcSightLicense,
        EPOLicense,
        LicenseGeneratorLicense,
        DeveloperDebugLicense,
        BEMEvalLicense,
        BEMLicense,
        HpInstall,
        HpSureClick,
        HpSureClickDaaS,
        vSentrySubscriptionLicense,
        vSentryCloudHostedSubscriptionLicense,
        ChannelPartnerNFRSubscriptionLicense,
        DevelopmentPartnerNFRSubscriptionLicense
    }
}
