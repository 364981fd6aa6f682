/*
 * Declares config-changed version 21, which has the same fields and JSON layout as version 20,
 * including V19's removal of retired keys. It differs only in MessageType and in the handler
 * overload it dispatches to, and both constructors pass every argument straight through to V20.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class ConfigChangedV21Message : ConfigChangedV20Message
    {
        public override Message.Types MessageType => Message.Types.ConfigChangedV21;

        public ConfigChangedV21Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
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
                productType, intranetSites)
        { }

        public ConfigChangedV21Message(JToken payload) : base(payload)
        {}

        /// <summary>
        /// Apart from MessageType, this is the only member that changes behaviour relative to V20.
        /// Here `this` has the V21 type, so overload resolution picks the handler's V21 method.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
        }
    }
}
