/*
 * Extends the version 19 config-changed message with an IntranetSites JSON object and forwards all
 * version 19 arguments unchanged. The payload constructor reads the new key after the base chain
 * has decoded. EncodePayload appends it only after version 19 has written its fields and removed
 * the retired ones.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigChangedV20Message : ConfigChangedV19Message
    {
        protected const string intranetSitesFieldName = "intranetSites";

        public override Message.Types MessageType => Message.Types.ConfigChangedV20;

        public JObject IntranetSites { get; }


        public ConfigChangedV20Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
            string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
            bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized,
            bool isHPConsumerMachine, JObject newTabPageUrls, string blockedPageLearnMoreURL,
            bool secureBrowserRedirectTrustedSites, SureClickStatuses sureClickStatus,
            JObject linkProtectionServiceConsumers, bool closeLaunchedPageTabs, ProductTypes productType,
            JObject intranetSites)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, isHPConsumerMachine, newTabPageUrls, blockedPageLearnMoreURL,
                secureBrowserRedirectTrustedSites, sureClickStatus, linkProtectionServiceConsumers, closeLaunchedPageTabs,
                productType)
        {
            IntranetSites = intranetSites;
        }

        public ConfigChangedV20Message(JToken payload) : base(payload)
        {
            // Unlike V15's linkProtectionServiceConsumers, this object has no empty-JObject
            // fallback; the value comes straight from ReadObjectField.
            IntranetSites = JsonUtils.ReadObjectField(payload, intranetSitesFieldName);
        }

        /// <summary>
        /// Redeclared so that handlers receive the V20 overload instead of V19's.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            // Written after base.EncodePayload, so the key removals V19 performs there cannot
            // touch it.
            payload.WriteField(intranetSitesFieldName, IntranetSites);
        }
    }
}
