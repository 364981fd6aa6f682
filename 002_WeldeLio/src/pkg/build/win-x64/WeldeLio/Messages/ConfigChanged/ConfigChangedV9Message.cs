/*
 * Adds a DontAskAgain flag to the version 8 config-changed message and forwards all version 8
 * arguments unchanged. The flag is optional when decoding and is written after the inherited
 * fields when encoding.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigChangedV9Message : ConfigChangedV8Message
    {
        protected const string dontAskAgainFieldName = "dontAskAgain";

        public override Message.Types MessageType => Message.Types.ConfigChangedV9;

        public bool DontAskAgain { get; }


        public ConfigChangedV9Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
            string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
            bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized,
            bool isEnterpriseProduct, bool isConsumerProduct, JObject newTabPageUrls, string blockedPageLearnMoreURL,
            bool dontAskAgain)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, isEnterpriseProduct, isConsumerProduct, newTabPageUrls, blockedPageLearnMoreURL)
        {
            DontAskAgain = dontAskAgain;
        }

        public ConfigChangedV9Message(JToken payload)
            : base(payload)
        {
            // When TryReadField yields no value, GetValueOr gives false. V19 and later payloads
            // drop this key, so decoding them sets DontAskAgain to false.
            DontAskAgain = JsonUtils.TryReadField(payload, dontAskAgainFieldName, JsonUtils.ReadBoolField)
                .GetValueOr(false);
        }

        /// <summary>
        /// Redeclared so that handlers receive the V9 overload; V11 overrides it again for its own
        /// type.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            // Written after the base fields; V19's EncodePayload removes it once this has run.
            payload.WriteField(dontAskAgainFieldName, DontAskAgain);
        }
    }
}
