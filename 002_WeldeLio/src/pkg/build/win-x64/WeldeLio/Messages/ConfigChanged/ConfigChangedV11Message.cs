/*
 * Extends the version 9 config-changed message with two settings: a flag for redirecting trusted
 * sites to the secure browser, and a SureClick status. The payload constructor lets the base
 * constructors decode all older fields first, then reads the two new keys. EncodePayload follows
 * the same order, writing the inherited fields before appending its own. The shown later versions
 * derive from this class and call base.EncodePayload, so both keys stay in their payloads.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigChangedV11Message : ConfigChangedV9Message
    {
        public enum SureClickStatuses
        {
            Enabled,
            Disabled,
            InitRequired,
            Unlicensed,
            Unknown
        }

        protected const string secureBrowserRedirectTrustedSitesFieldName = "secureBrowserRedirectTrustedSites";
        /// <summary>
        /// The JSON key is "productStatus", which does not match the SureClickStatus property name,
        /// so a search for the property name will not find the wire key.
        /// </summary>
        protected const string sureClickStatusFieldName = "productStatus";

        public override Message.Types MessageType => Message.Types.ConfigChangedV11;

        public bool SecureBrowserRedirectTrustedSites { get; }

        public SureClickStatuses SureClickStatus { get; }


        public ConfigChangedV11Message(JObject isEnabled, JObject phishingSourceSites,
            JObject phishingNavigationSequences, string[] trustedSites, string[] untrustedSites,
            string[] userTrustedOrigins, string[] userUntrustedOrigins, bool openPhishingLinksInSecureBrowser,
            bool prioritiseTrustedSite, bool promptForUncategorized, bool isEnterpriseProduct, bool isConsumerProduct,
            JObject newTabPageUrls, string blockedPageLearnMoreURL, bool dontAskAgain,
            bool secureBrowserRedirectTrustedSites, SureClickStatuses sureClickStatus)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, isEnterpriseProduct, isConsumerProduct, newTabPageUrls, blockedPageLearnMoreURL,
                dontAskAgain)
        {
            SecureBrowserRedirectTrustedSites = secureBrowserRedirectTrustedSites;
            SureClickStatus = sureClickStatus;
        }

        public ConfigChangedV11Message(JToken payload)
            : base(payload)
        {
            SecureBrowserRedirectTrustedSites = JsonUtils.ReadBoolField(payload, secureBrowserRedirectTrustedSitesFieldName);
            // Both new keys are read with plain Read calls, with no TryReadField default. This
            // differs from the optional keys handled in the V8, V9, V13 and V15 constructors.
            SureClickStatus = JsonUtils.ReadEnumField<SureClickStatuses>(payload, sureClickStatusFieldName);
        }

        /// <summary>
        /// Inside this override `this` has the V11 type, so overload resolution picks the handler's
        /// V11 overload. Without the override, a V11 message would reach the V9 overload.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            payload.WriteField(secureBrowserRedirectTrustedSitesFieldName, SecureBrowserRedirectTrustedSites);
            payload.WriteField(sureClickStatusFieldName, SureClickStatus);
        }
    }
}
