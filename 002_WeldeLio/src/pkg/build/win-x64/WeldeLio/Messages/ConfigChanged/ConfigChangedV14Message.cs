/*
 * Declares config-changed version 14, which carries exactly the version 13 fields under the same
 * JSON keys. It changes only MessageType and handler dispatch, and its constructors forward every
 * argument unchanged to ConfigChangedV13Message.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class ConfigChangedV14Message : ConfigChangedV13Message
    {
        public override Message.Types MessageType => Message.Types.ConfigChangedV14;

        public ConfigChangedV14Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
            string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
            bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized,
            bool isEnterpriseProduct, bool isConsumerProduct, JObject newTabPageUrls, string blockedPageLearnMoreURL,
            bool dontAskAgain, bool secureBrowserRedirectTrustedSites, SureClickStatuses sureClickStatus,
            string[] linkProtectionServiceConsumers)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, isEnterpriseProduct, isConsumerProduct, newTabPageUrls, blockedPageLearnMoreURL,
                dontAskAgain, secureBrowserRedirectTrustedSites, sureClickStatus, linkProtectionServiceConsumers)
        { }

        public ConfigChangedV14Message(JToken payload) : base(payload) { }

        /// <summary>
        /// Redeclared so that `this` has the V14 type and the handler's V14 overload is chosen.
        /// EncodePayload below adds nothing to the V13 output.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
        }
    }
}
