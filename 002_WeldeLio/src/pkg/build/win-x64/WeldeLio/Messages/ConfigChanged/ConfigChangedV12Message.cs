/*
 * Declares config-changed version 12, which has the same fields, JSON keys and encoding as version
 * 11. Only the reported MessageType and the handler overload it dispatches to differ, and both
 * constructors pass every argument straight to the V11 constructors.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class ConfigChangedV12Message : ConfigChangedV11Message
    {
        public override Message.Types MessageType => Message.Types.ConfigChangedV12;

        public ConfigChangedV12Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
            string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
            bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized,
            bool isEnterpriseProduct, bool isConsumerProduct, JObject newTabPageUrls, string blockedPageLearnMoreURL,
            bool dontAskAgain, bool secureBrowserRedirectTrustedSites, SureClickStatuses sureClickStatus)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, isEnterpriseProduct, isConsumerProduct, newTabPageUrls, blockedPageLearnMoreURL,
                dontAskAgain, secureBrowserRedirectTrustedSites, sureClickStatus)
        {
        }

        public ConfigChangedV12Message(JToken payload) : base(payload)
        { }

        /// <summary>
        /// This override is what routes handlers to the V12 overload. EncodePayload below only
        /// calls the base, so its output equals V11's.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
        }
    }
}
