/*
 * Marks version 23 of the config-change message, which drops the link protection consumer
 * settings. The long constructor takes no linkProtectionServiceConsumers argument and passes an
 * empty JObject to the V22 base in its place. EncodePayload removes that key after the base chain
 * has run, so V23 payloads and those of the classes derived from it lack it. Everything else,
 * including identityProtection, is inherited unchanged.
 */
using System.Collections.Generic;
using Utils;

using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class ConfigChangedV23Message : ConfigChangedV22Message
    {
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.ConfigChangedV23; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Same argument list as V22 minus linkProtectionServiceConsumers, with the other arguments
        /// in their usual positions, so a caller moving from V22 only deletes that one argument.
        /// </summary>
        public ConfigChangedV23Message(JObject isEnabled,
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
                    new JObject(),  // Set to empty object
                    closeLaunchedPageTabs,
                    productType,
                    intranetSites,
                    identityProtection)
        {
        }
        /// <summary>
        /// The payload constructor adds nothing; whatever the base constructors read, including any
        /// link protection key, is left to them.
        /// </summary>
        public ConfigChangedV23Message(JToken payload) : base(payload)
        {
        }
        #endregion

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Removal has to come after base.EncodePayload, because the base chain may add the key.
        /// JObject.Remove simply returns false if the key is absent.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            
            // Remove link protection content as no longer supported
            payload.Remove(linkProtectionServiceConsumersFieldName);
        }
    }
}
