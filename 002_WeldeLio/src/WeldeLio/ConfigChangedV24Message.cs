/*
 * Adds one boolean, ipIsSureClick, on top of the version 23 config-change message. Both
 * constructors leave all earlier settings to the V23 base and set only the new flag. EncodePayload
 * writes the flag after the base has written everything else.
 */
using Utils;

using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class ConfigChangedV24Message : ConfigChangedV23Message
    {
        #region Fields
        /// <summary>
        /// Payload key for the flag. Reading and writing both use it, so renaming it changes the
        /// wire format in both directions.
        /// </summary>
        protected const string ipIsSureClickFieldName = "ipIsSureClick";
        #endregion
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.ConfigChangedV24; } }
        public bool IPIsSureClick { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// The V23 argument list with ipIsSureClick appended; all earlier arguments are forwarded
        /// in the same order.
        /// </summary>
        public ConfigChangedV24Message(JObject isEnabled,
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
                                       bool closeLaunchedPageTabs,
                                       ProductTypes productType,
                                       JObject intranetSites,
                                       JObject identityProtection,
                                       bool ipIsSureClick)
            :base(isEnabled,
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
                 closeLaunchedPageTabs,
                 productType,
                 intranetSites,
                 identityProtection)
        {
            IPIsSureClick = ipIsSureClick;
        }
        /// <summary>
        /// The base constructors run first on the same payload, then this body reads the flag.
        /// </summary>
        public ConfigChangedV24Message(JToken payload) : base(payload)
        {
            IPIsSureClick = JsonUtils.ReadBoolField(payload, ipIsSureClickFieldName);
        }
        #endregion
        /// <summary>
        /// Gives handlers the ConfigChangedV24Message overload; without this override, the V23
        /// override would pass the message on as V23.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Base first, then the flag, so a V24 payload holds every V23 key plus ipIsSureClick.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField<bool>(payload, ipIsSureClickFieldName, IPIsSureClick);
        }
    }
}
