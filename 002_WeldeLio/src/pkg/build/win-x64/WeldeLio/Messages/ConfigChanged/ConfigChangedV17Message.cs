/*
 * Adds a closeLaunchedPageTabs flag to the version 15 config-changed message. The argument
 * constructor forwards the version 15 set and stores the flag. The payload constructor lets the
 * base chain decode first and then reads the flag, and EncodePayload writes it after all inherited
 * fields.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigChangedV17Message : ConfigChangedV15Message
    {
        protected const string closeLaunchedPageTabsFieldName = "closeLaunchedPageTabs";

        public override Message.Types MessageType => Message.Types.ConfigChangedV17;

        public bool CloseLaunchedPageTabs { get; }

        public ConfigChangedV17Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
            string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
            bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized,
            bool isEnterpriseProduct, bool isConsumerProduct, JObject newTabPageUrls, string blockedPageLearnMoreURL,
            bool dontAskAgain, bool secureBrowserRedirectTrustedSites, SureClickStatuses sureClickStatus,
            JObject linkProtectionServiceConsumers, bool closeLaunchedPageTabs)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, isEnterpriseProduct, isConsumerProduct, newTabPageUrls, blockedPageLearnMoreURL,
                dontAskAgain, secureBrowserRedirectTrustedSites, sureClickStatus, linkProtectionServiceConsumers)
        {
            CloseLaunchedPageTabs = closeLaunchedPageTabs;
        }

        public ConfigChangedV17Message(JToken payload) : base(payload)
        {
            // Read directly with ReadBoolField, without the TryReadField default used for the
            // optional V8, V9 and V15 keys.
            CloseLaunchedPageTabs = JsonUtils.ReadBoolField(payload, closeLaunchedPageTabsFieldName);
        }

        /// <summary>
        /// Keeps handlers on the V17 overload; without this override, a V17 message would be
        /// dispatched as V15.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            // Written last, after the inherited keys, matching the order in which the constructors
            // fill the properties.
            payload.WriteField(closeLaunchedPageTabsFieldName, CloseLaunchedPageTabs);
        }
    }
}
