/*
 * Extends the version 21 config-change message with an identityProtection settings object. The
 * long constructor forwards every earlier setting unchanged to the base and keeps only the new
 * object, and the JToken constructor lets the base handle the payload before it reads
 * identityProtection itself. EncodePayload follows the same order: the base writes its fields,
 * then this class adds its own key. Derived versions layer further fields in the same way.
 */
using Utils;

using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class ConfigChangedV22Message : ConfigChangedV21Message
    {
        #region Fields
        /// <summary>
        /// Key used both to read and to write the identity protection object in the payload.
        /// </summary>
        protected const string identityProtectionFieldName = "identityProtection";
        #endregion
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.ConfigChangedV22; } }
        /// <summary>
        /// Kept as a raw JObject; this class does not interpret its inner keys.
        /// </summary>
        public JObject IdentityProtection { get; }
        #endregion

        #region Constructors
        public ConfigChangedV22Message(JObject isEnabled,
                                       JObject phishingSourceSites,
                                       JObject phishingNavigationSequences,
                                       string[] trustedSites,
                                       string[] untrustedSites,
                                       string[] userTrustedOrigins,
                                       string[] userUntrustedOrigins,
                                       bool openPhishingLinksInSecureBrowser,
                                       bool prioritiseTrustedSite,
                                       bool promptForUncategorized,
                                       bool isHPConsumerMachine,
                                       JObject newTabPageUrls,
                                       string blockedPageLearnMoreURL,
                                       bool secureBrowserRedirectTrustedSites,
                                       SureClickStatuses sureClickStatus,
                                       JObject linkProtectionServiceConsumers,
                                       bool closeLaunchedPageTabs,
                                       ProductTypes productType,
                                       JObject intranetSites,
                                       JObject identityProtection)
            : base(isEnabled,
                    phishingSourceSites,
                    phishingNavigationSequences,
                    trustedSites,
                    untrustedSites,
                    userTrustedOrigins,
                    userUntrustedOrigins,
                    openPhishingLinksInSecureBrowser,
                    prioritiseTrustedSite,
                    promptForUncategorized,
                    isHPConsumerMachine,
                    newTabPageUrls,
                    blockedPageLearnMoreURL,
                    secureBrowserRedirectTrustedSites,
                    sureClickStatus,
                    linkProtectionServiceConsumers,
                    closeLaunchedPageTabs,
                    productType,
                    intranetSites)
        {
            // Only the new field is set here; all the others were handled by the base constructor
            // before this body runs.
            IdentityProtection = identityProtection;
        }
        public ConfigChangedV22Message(JToken payload) : base(payload)
        {
            IdentityProtection = JsonUtils.ReadObjectField(payload, identityProtectionFieldName);
        }
        #endregion

        /// <summary>
        /// Overridden so that the handler's ConfigChangedV22Message overload is chosen for this
        /// type.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Calling base first keeps the earlier settings; without that call they would not be
        /// written into the payload.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField<JObject>(payload, identityProtectionFieldName, IdentityProtection);
        }
    }
}
