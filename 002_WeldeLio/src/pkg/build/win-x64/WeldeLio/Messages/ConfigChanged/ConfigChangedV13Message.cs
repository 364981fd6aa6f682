/*
 * Adds a list of link-protection service consumers, held as a string array, to the version 12
 * config-changed message. The payload constructor treats the new key as optional, and
 * EncodePayload appends it after all inherited fields. Version 15 uses the same JSON key with an
 * object value and does not derive from this class.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigChangedV13Message : ConfigChangedV12Message
    {
        protected const string linkProtectionServiceConsumersFieldName = "linkProtectionServiceConsumers";

        public override Message.Types MessageType => Message.Types.ConfigChangedV13;

        public string[] LinkProtectionServiceConsumers { get; }

        public ConfigChangedV13Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
            string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
            bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized,
            bool isEnterpriseProduct, bool isConsumerProduct, JObject newTabPageUrls, string blockedPageLearnMoreURL,
            bool dontAskAgain, bool secureBrowserRedirectTrustedSites, SureClickStatuses sureClickStatus,
            string[] linkProtectionServiceConsumers)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, isEnterpriseProduct, isConsumerProduct, newTabPageUrls, blockedPageLearnMoreURL,
                dontAskAgain, secureBrowserRedirectTrustedSites, sureClickStatus)
        {
            LinkProtectionServiceConsumers = linkProtectionServiceConsumers;
        }

        public ConfigChangedV13Message(JToken payload) : base(payload)
        {
            // When TryReadField yields no value, GetValueOr supplies an empty array. A payload
            // without "linkProtectionServiceConsumers" therefore decodes to a zero-length array,
            // not null.
            LinkProtectionServiceConsumers =
                JsonUtils.TryReadField(payload, linkProtectionServiceConsumersFieldName, JsonUtils.ReadStringArrayField)
                    .GetValueOr(new string[] { });
        }

        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            // The array is written as held. The argument constructor stores whatever it is given,
            // including null, because it has no empty-array fallback.
            payload.WriteField(linkProtectionServiceConsumersFieldName, LinkProtectionServiceConsumers);
        }
    }
}
