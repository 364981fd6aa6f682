/*
 * Reshapes the config-changed message for version 19: it adds IsHPConsumerMachine and ProductType
 * and retires four inherited settings. The argument constructor no longer accepts
 * isEnterpriseProduct, isConsumerProduct or dontAskAgain and passes false for each. EncodePayload
 * lets the bases write their keys, then deletes the retired ones. Versions 20 and 21 inherit this
 * reduced shape.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigChangedV19Message : ConfigChangedV17Message
    {
        public enum ProductTypes
        {
            Unknown,
            LegacyEnterprise,
            LegacyOther,
            DaaS,
            Unbundled,
            Kodiak,
            Foundation
        }

        protected const string isHPConsumerMachineFieldName = "isHPConsumerMachine";
        protected const string productTypeFieldName = "productType";

        public override Message.Types MessageType => Message.Types.ConfigChangedV19;

        public bool IsHPConsumerMachine { get; }

        public ProductTypes ProductType { get; }

        /// <summary>
        /// The base call fixes isEnterpriseProduct, isConsumerProduct and dontAskAgain to false,
        /// and V8 in turn passes an empty JObject for blockedPageStrings. On a V19 built this way,
        /// those inherited properties are therefore false or empty.
        /// </summary>
        public ConfigChangedV19Message(JObject isEnabled, JObject phishingSourceSites, JObject phishingNavigationSequences,
            string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
            bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized,
            bool isHPConsumerMachine, JObject newTabPageUrls, string blockedPageLearnMoreURL,
            bool secureBrowserRedirectTrustedSites, SureClickStatuses sureClickStatus,
            JObject linkProtectionServiceConsumers, bool closeLaunchedPageTabs, ProductTypes productType)
            : base(isEnabled, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite,
                promptForUncategorized, false, false, newTabPageUrls, blockedPageLearnMoreURL, false,
                secureBrowserRedirectTrustedSites, sureClickStatus, linkProtectionServiceConsumers, closeLaunchedPageTabs)
        {
            IsHPConsumerMachine = isHPConsumerMachine;
            ProductType = productType;
        }

        /// <summary>
        /// Decoding still runs the base constructors, so the retired keys are looked up as well.
        /// For V8's isConsumerProduct and V9's dontAskAgain, a missing key falls back to false
        /// through GetValueOr.
        /// </summary>
        public ConfigChangedV19Message(JToken payload) : base(payload)
        {
            IsHPConsumerMachine = JsonUtils.ReadBoolField(payload, isHPConsumerMachineFieldName);
            ProductType = JsonUtils.ReadEnumField<ProductTypes>(payload, productTypeFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            payload.WriteField(isHPConsumerMachineFieldName, IsHPConsumerMachine);
            payload.WriteField(productTypeFieldName, ProductType);

            // These removals must run after base.EncodePayload, because that call is where V8 and
            // V9 write isConsumerProduct and dontAskAgain. V20 and V21 reach this method through
            // base, so their payloads also omit these four keys.
            payload.Remove(blockedPageStringsFieldName);
            payload.Remove(dontAskAgainFieldName);
            payload.Remove(isConsumerProductFieldName);
            payload.Remove(isEnterpriseProductFieldName);
        }
    }
}
