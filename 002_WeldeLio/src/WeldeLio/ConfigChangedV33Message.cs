/*
 * Defines version 33 of the config-change message, with the same fields and payload as version 29;
 * only MessageType differs. Both constructors pass everything to the V29 base and add nothing, and
 * EncodePayload is not overridden, so the payload written is exactly the V29 one. DoHandleMessage
 * casts to ConfigChangedV29Message, so handlers receive a V33 message through their V29 overload.
 */
using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class ConfigChangedV33Message : ConfigChangedV29Message
    {
        #region Properties
        /// <summary>
        /// The only distinguishing member: a receiver can tell V33 from V29 by this type value even
        /// though the payload is identical.
        /// </summary>
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.ConfigChangedV33; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Argument list identical to the V29 one, forwarded in the same order.
        /// </summary>
        public ConfigChangedV33Message(JObject isEnabled,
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
                                       bool ipIsSureClick,
                                       string[] ufBlockedCategories,
                                       bool ufDomainAgeCheckEnabled,
                                       int ufDomainAgeCheckMinDays,
                                       bool ufStatusCodeCheckEnabled)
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
                    closeLaunchedPageTabs,
                    productType,
                    intranetSites,
                    identityProtection,
                    ipIsSureClick,
                    ufBlockedCategories,
                    ufDomainAgeCheckEnabled,
                    ufDomainAgeCheckMinDays,
                    ufStatusCodeCheckEnabled)
        {
        }
        /// <summary>
        /// Relies wholly on the V29 reader, since there are no V33-only keys to read.
        /// </summary>
        public ConfigChangedV33Message(JToken payload) : base(payload)
        {
        }
        #endregion

        /// <summary>
        /// The cast fixes overload resolution on HandleMessage(ConfigChangedV29Message), so a V33
        /// message runs through the same handler code as V29. The handler can still check
        /// MessageType to tell the two apart.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage((ConfigChangedV29Message)this);
        }
        
    }
}
