/*
 * Adds a domain age check to the version 26 config-change message: an on/off switch and a minimum
 * age in days. Both constructors leave the earlier settings to the V26 base and then set the two
 * new values, and EncodePayload writes them after the base fields. The two values travel as
 * separate keys, so a minimum day count is carried even when the check is switched off.
 */
using Utils;

using Newtonsoft.Json.Linq;



namespace WeldeLio
{
    public class ConfigChangedV28Message : ConfigChangedV26Message
    {
        #region Fields
        /// <summary>
        /// Each constant serves as both the read key and the write key, so renaming one changes
        /// both what is sent and what is expected.
        /// </summary>
        protected const string ufDomainAgeCheckEnabledFieldName = "ufDomainAgeCheckEnabled";
        protected const string ufDomainAgeCheckMinDaysFieldName = "ufDomainAgeCheckMinDays";
        #endregion
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.ConfigChangedV28; } }
        public bool UFDomainAgeCheckEnabled { get; }
        /// <summary>
        /// Taken as given: no range check happens here, so zero or a negative count passes through
        /// unchanged; for example, -1 is written as -1.
        /// </summary>
        public int UFDomainAgeCheckMinDays { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// The V26 argument list plus ufDomainAgeCheckEnabled and ufDomainAgeCheckMinDays, in that
        /// order at the end.
        /// </summary>
        public ConfigChangedV28Message(JObject isEnabled,
                                       JObject phishingSourceSites,
                                       JObject phishingNavigationSequences,
                                       string[] trustedSites,
                                       string[] untrustedSites,
                                       string[] userTrustedOrigins,
                                       string[] userUntrustedOrigins,
                                       bool openPhishingLinksInSecureBrowser,
                                       bool prioritiseTrustedSite,
                                       bool promptForUncategorized,
                                       bool isHPConsumerMachine,
                                       JObject newTabPageUrls,
                                       string blockedPageLearnMoreURL,
                                       bool secureBrowserRedirectTrustedSites,
                                       SureClickStatuses sureClickStatus,
                                       bool closeLaunchedPageTabs,
                                       ProductTypes productType,
                                       JObject intranetSites,
                                       JObject identityProtection,
                                       bool ipIsSureClick,
                                       string[] ufBlockedCategories,
                                       bool ufDomainAgeCheckEnabled,
                                       int ufDomainAgeCheckMinDays)
            : base(isEnabled,
                 phishingSourceSites,
                 phishingNavigationSequences,
                 trustedSites,
                 untrustedSites,
                 userTrustedOrigins,
                 userUntrustedOrigins,
                 openPhishingLinksInSecureBrowser,
                 prioritiseTrustedSite,
                 promptForUncategorized,
                 isHPConsumerMachine,
                 newTabPageUrls,
                 blockedPageLearnMoreURL,
                 secureBrowserRedirectTrustedSites,
                 sureClickStatus,
                 closeLaunchedPageTabs,
                 productType,
                 intranetSites,
                 identityProtection,
                 ipIsSureClick,
                 ufBlockedCategories)
        {
            // Only the two new values are set here; everything else was set by the base
            // constructors.
            UFDomainAgeCheckEnabled = ufDomainAgeCheckEnabled;
            UFDomainAgeCheckMinDays = ufDomainAgeCheckMinDays;
        }
        public ConfigChangedV28Message(JToken payload) : base(payload)
        {
            UFDomainAgeCheckEnabled = JsonUtils.ReadBoolField(payload, ufDomainAgeCheckEnabledFieldName);
            // Read as an int; how an absent key or a non-integer value is treated depends on
            // JsonUtils.ReadIntField.
            UFDomainAgeCheckMinDays = JsonUtils.ReadIntField(payload, ufDomainAgeCheckMinDaysFieldName);
        }
        #endregion
        /// <summary>
        /// Gives handlers the ConfigChangedV28Message overload.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Writes the base settings, then the enabled flag, then the day count. For example,
        /// enabled true with 30 days adds ufDomainAgeCheckEnabled: true and
        /// ufDomainAgeCheckMinDays: 30.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField<bool>(payload, ufDomainAgeCheckEnabledFieldName, UFDomainAgeCheckEnabled);
            JsonUtils.WriteField<int>(payload, ufDomainAgeCheckMinDaysFieldName, UFDomainAgeCheckMinDays);
        }
    }
}
