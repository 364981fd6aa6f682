/*
 * Adds a list of blocked URL filtering categories to the version 24 config-change message. The
 * full constructor forwards all V24 arguments unchanged and keeps the new string array. The JToken
 * constructor reads the array from the same payload the base constructors received, and
 * EncodePayload appends it after the base fields.
 */
using Utils;

using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class ConfigChangedV26Message : ConfigChangedV24Message
    {
        #region Fields
        /// <summary>
        /// Single payload key for the category list, used on both read and write.
        /// </summary>
        protected const string ufBlockedCategoriesFieldName = "ufBlockedCategories";
        #endregion
        
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.ConfigChangedV26; } }
        /// <summary>
        /// Category names as plain strings. Nothing in this class checks or deduplicates them, so
        /// duplicates pass through as given.
        /// </summary>
        public string[] UFBlockedCategories { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// The V24 argument list with ufBlockedCategories added at the end.
        /// </summary>
        public ConfigChangedV26Message(JObject isEnabled,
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
                                       string[] ufBlockedCategories)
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
                 ipIsSureClick)
        {
            // The array is stored by reference, so later changes to the caller's array show
            // through this property.
            UFBlockedCategories = ufBlockedCategories;
        }
        public ConfigChangedV26Message(JToken payload) : base(payload)
        {
            // How a missing or non-array field is treated is up to JsonUtils.ReadStringArrayField.
            UFBlockedCategories = JsonUtils.ReadStringArrayField(payload, ufBlockedCategoriesFieldName);
        }
        #endregion
        /// <summary>
        /// Routes to the handler's ConfigChangedV26Message overload rather than the V24 one.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Base fields first, then the category array under ufBlockedCategories.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField<string[]>(payload, ufBlockedCategoriesFieldName, UFBlockedCategories);
        }
    }
}
