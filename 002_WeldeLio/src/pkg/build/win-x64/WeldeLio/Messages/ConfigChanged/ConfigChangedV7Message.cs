/*
 * Adds a NewTabPageUrls JSON object to the version 5 config-changed message and maps it to and
 * from the "newTabPageUrls" key. Each constructor lets ConfigChangedV5Message handle the older
 * fields first, and EncodePayload appends the new key after the inherited ones.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigChangedV7Message : ConfigChangedV5Message
    {
        protected const string newTabPageUrlsFieldName = "newTabPageUrls";

        public override Message.Types MessageType => Message.Types.ConfigChangedV7;

        public JObject NewTabPageUrls { get; }


        public ConfigChangedV7Message(JObject isEnabled, JObject blockedPageStrings, JObject phishingSourceSites,
            JObject phishingNavigationSequences, string[] trustedSites, string[] untrustedSites,
            string[] userTrustedOrigins, string[] userUntrustedOrigins, bool openPhishingLinksInSecureBrowser,
            bool prioritiseTrustedSite, bool promptForUncategorized, bool isEnterpriseProduct, JObject newTabPageUrls)
            : base(isEnabled, blockedPageStrings, phishingSourceSites, phishingNavigationSequences, trustedSites,
                untrustedSites, userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser,
                prioritiseTrustedSite, promptForUncategorized, isEnterpriseProduct)
        {
            NewTabPageUrls = newTabPageUrls;
        }

        public ConfigChangedV7Message(JToken payload)
            : base(payload)
        {
            // Read with ReadObjectField and no default, unlike V8's isConsumerProduct, which falls
            // back to false when absent.
            NewTabPageUrls = JsonUtils.ReadObjectField(payload, newTabPageUrlsFieldName);
        }

        /// <summary>
        /// Dispatches the message as V7. Each later version overrides this again so that its
        /// messages are not routed to the V7 overload.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            payload.WriteField(newTabPageUrlsFieldName, NewTabPageUrls);
        }
    }
}
