/*
 * Extends the version 7 config-changed message with an IsConsumerProduct flag and a
 * BlockedPageLearnMoreURL string. The argument constructor no longer takes blocked-page strings
 * and passes an empty JObject to version 7 in their place. Decoding reads the URL without a
 * default but treats isConsumerProduct as optional. EncodePayload writes both after the inherited
 * fields.
 */
using Newtonsoft.Json.Linq;

using Utils;

namespace WeldeLio
{
    public class ConfigChangedV8Message : ConfigChangedV7Message
    {
        protected const string isConsumerProductFieldName = "isConsumerProduct";
        protected const string blockedPageLearnMoreURLFieldName = "blockedPageLearnMoreURL";

        public override Message.Types MessageType => Message.Types.ConfigChangedV8;

        public bool IsConsumerProduct { get; }

        public string BlockedPageLearnMoreURL { get; }


        /// <summary>
        /// The empty JObject in the base call fills V5's blockedPageStrings slot. As a result, a V8
        /// or later message built from arguments carries no blocked-page strings.
        /// </summary>
        public ConfigChangedV8Message(JObject isEnabled, JObject phishingSourceSites,
            JObject phishingNavigationSequences, string[] trustedSites, string[] untrustedSites,
            string[] userTrustedOrigins, string[] userUntrustedOrigins, bool openPhishingLinksInSecureBrowser,
            bool prioritiseTrustedSite, bool promptForUncategorized, bool isEnterpriseProduct, bool isConsumerProduct,
            JObject newTabPageUrls, string blockedPageLearnMoreURL)
            : base(isEnabled, new JObject(), phishingSourceSites, phishingNavigationSequences, trustedSites,
                untrustedSites, userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser,
                prioritiseTrustedSite, promptForUncategorized, isEnterpriseProduct, newTabPageUrls)
        {
            IsConsumerProduct = isConsumerProduct;
            BlockedPageLearnMoreURL = blockedPageLearnMoreURL;
        }

        public ConfigChangedV8Message(JToken payload)
            : base(payload)
        {
            BlockedPageLearnMoreURL = JsonUtils.ReadStringField(payload, blockedPageLearnMoreURLFieldName);

            // A payload without isConsumerProduct decodes as false. V19 and later payloads, which
            // drop the key, land on this default.
            IsConsumerProduct = JsonUtils.TryReadField(payload, isConsumerProductFieldName, JsonUtils.ReadBoolField)
                .GetValueOr(false);
        }

        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            // Written even when false; V19's EncodePayload deletes the key again after this has
            // run.
            payload.WriteField(isConsumerProductFieldName, IsConsumerProduct);
            payload.WriteField(blockedPageLearnMoreURLFieldName, BlockedPageLearnMoreURL);
        }
    }
}
