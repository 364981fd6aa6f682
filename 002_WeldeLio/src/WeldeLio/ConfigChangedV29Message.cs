/*
 * Adds a status code check switch, ufStatusCodeCheckEnabled, to the version 28 config-change
 * message. The full constructor forwards all V28 arguments and sets only the new flag. The JToken
 * constructor reads the flag after the base constructors have processed the payload, and
 * EncodePayload writes it after the base fields. V33 derives from this class and is handled
 * through its handler overload.
 */
using Utils;

using Newtonsoft.Json.Linq;



namespace WeldeLio
{
    public class ConfigChangedV29Message : ConfigChangedV28Message
    {
        #region Fields
        /// <summary>
        /// Payload key shared by the code that reads the flag and the code that writes it.
        /// </summary>
        protected const string ufStatusCodeCheckEnabledFieldName = "ufStatusCodeCheckEnabled";
        #endregion
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.ConfigChangedV29; } }
        /// <summary>
        /// Independent of UFDomainAgeCheckEnabled; the two can be on or off in any combination.
        /// </summary>
        public bool UFStatusCodeCheckEnabled { get; }
        #endregion
        #region Constructors
        /// <summary>
        /// The V28 argument list with ufStatusCodeCheckEnabled appended.
        /// </summary>
        public ConfigChangedV29Message(JObject isEnabled,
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
                                       int ufDomainAgeCheckMinDays,
                                       bool ufStatusCodeCheckEnabled)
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
                 ufBlockedCategories,
                 ufDomainAgeCheckEnabled,
                 ufDomainAgeCheckMinDays)
        {
            // The only field this class owns; all earlier ones belong to the base chain.
            UFStatusCodeCheckEnabled = ufStatusCodeCheckEnabled;
        }

        public ConfigChangedV29Message(JToken payload) : base(payload)
        {
            // Runs after the V28 constructor has read its fields from the same payload.
            UFStatusCodeCheckEnabled = JsonUtils.ReadBoolField(payload, ufStatusCodeCheckEnabledFieldName);
        }
        #endregion
        /// <summary>
        /// Chooses the ConfigChangedV29Message overload. ConfigChangedV33Message casts itself to
        /// this type so that it reaches the same overload.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Base settings first, then the status code flag, which makes this flag the last field the
        /// chain adds up to V29.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField<bool>(payload,ufStatusCodeCheckEnabledFieldName, UFStatusCodeCheckEnabled);
        }
    }
}
