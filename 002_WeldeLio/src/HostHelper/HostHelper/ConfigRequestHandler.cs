/*
 * Answers a browser-side ConfigRequestV1 by sending the current configuration and reputation data,
 * and resends them whenever the config reader reports an update. The constructor takes the first
 * Config and Reputation snapshots from the reader, subscribes to its update events and registers
 * HandleMessage with the router. A request stores the two phishing data versions it names, and
 * later config updates reuse them, so config pushes start only after the first request; reputation
 * pushes need only a handshake. Each send picks the newest message type that the writer's
 * negotiated protocol version supports and fills absent config values with fixed defaults.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Utils;
using Utils.Extensions;

namespace WeldeLio
{
    public class ConfigRequestHandler : MessageHandler
    {
        /// <summary>
        /// Per-user device service, queried over COM for product and machine flags each time a
        /// config message is built; COM failures there are caught and turned into defaults.
        /// </summary>
        IDeviceServicePerUser Service { get; }
        /// <summary>
        /// Replaced wholesale by the OnConfigUpdated handler, so each send reads whichever snapshot
        /// was assigned last.
        /// </summary>
        IConfig Config { get; set; }
        IReputation Reputation { get; set; }
        /// <summary>
        /// None until the first ConfigRequestV1 arrives; then holds the phishing source sites
        /// version (First) and the navigation sequences version (Second) that the browser asked
        /// for.
        /// </summary>
        Optional<Pair<int, int>> Versions { get; set; }
        /// <summary>
        /// Its Handshaken flag gates every send, and its NegotiatedVersion chooses the message
        /// type.
        /// </summary>
        MessageWriter Writer { get; }
        BrowserInfoHandler BrowserInfoHandler { get; }

        public ConfigRequestHandler(IDeviceServicePerUser service, IConfigReader configReader, MessageWriter writer, MessageRouter router,
            BrowserInfoHandler browserInfoHandler)
        {
            Service = service;
            // Initial snapshots; they stay in use until the reader raises an update event.
            Config = configReader.Config;
            Reputation = configReader.Reputation;
            Versions = Optional<Pair<int, int>>.None();
            Writer = writer;

            // The new snapshot is stored before sending, so SendConfigChangedMessage serializes
            // the new data.
            configReader.OnConfigUpdated += newConfig =>
            {
                Config = newConfig;

                // When runs the lambda only if a request has stored versions; before that, a
                // config update is stored silently and no message goes out.
                Versions.When(versions =>
                {
                    int phishingSourceSitesVersion = versions.First;
                    int phishingNavigationSequencesVersion = versions.Second;

                    SendConfigChangedMessage(phishingSourceSitesVersion, phishingNavigationSequencesVersion);
                });
            };

            // Unlike config updates, a reputation update is pushed without waiting for a request,
            // provided the writer has completed its handshake.
            configReader.OnReputationUpdated += newReputation =>
            {
                Reputation = newReputation;

                SendReputationChangedMessage();

            };

            router.RegisterMessageHandler(Message.Types.ConfigRequestV1, HandleMessage);
            BrowserInfoHandler = browserInfoHandler;
        }

        /// <summary>
        /// Passes the request's browser info on, remembers the requested data versions, then
        /// answers with one config message followed by the reputation messages. Returns true
        /// whether or not the writer was handshaken and anything was actually written.
        /// </summary>
        public override bool HandleMessage(ConfigRequestV1Message message)
        {
            BrowserInfoHandler.Handle(message.BrowserInfo);

            // Stored so that later OnConfigUpdated pushes serialize phishing data at the same
            // versions this request asked for; a newer request overwrites them.
            Versions = new Pair<int, int>(
                message.PhishingSourceSitesVersion,
                message.PhishingNavigationSequencesVersion);

            // Config goes out before reputation, and each send is skipped silently if the writer
            // has not handshaken.
            SendConfigChangedMessage(message.PhishingSourceSitesVersion, message.PhishingNavigationSequencesVersion);
            SendReputationChangedMessage();

            return true;
        }

        /// <summary>
        /// Chooses the is-enabled payload for the negotiated protocol by testing message types
        /// newest first, from V22 down to V1. Only the first supported branch is used. If the
        /// config has no data for that version, the result is an empty JObject, with no fallback to
        /// older data. Example: a version that supports V21 but not V22 gets IsEnabledV21
        /// serialized, or {} when that is absent.
        /// </summary>
        private JObject GetSerializedIsEnabledData(string protocolVersion)
        {
            var result = new JObject();

            if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV22, protocolVersion))
            {
                return Config.IsEnabledV22.Map(data => data.Serialize()).GetValueOr(result);
            }
            else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV21, protocolVersion))
            {
                return Config.IsEnabledV21.Map(data => data.Serialize()).GetValueOr(result);
            }
            else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV14, protocolVersion))
            {
                return Config.IsEnabledV14.Map(data => data.Serialize()).GetValueOr(result);
            }
            else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV12, protocolVersion))
            {
                return Config.IsEnabledV12.Map(data => data.Serialize()).GetValueOr(result);
            }
            else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV11, protocolVersion))
            {
                return Config.IsEnabledV11.Map(data => data.Serialize()).GetValueOr(result);
            }
            else
            {
                return Config.IsEnabledV1.Map(data => data.Serialize()).GetValueOr(result);
            }
        }

        /// <summary>
        /// Same newest-first choice as the is-enabled data, in two steps: V12 data when
        /// ConfigChangedV12 is supported, otherwise V7 data. Absent data gives an empty JObject.
        /// </summary>
        private JObject GetSerializedNewTabPageUrls(string protocolVersion)
        {
            var result = new JObject();

            if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV12, protocolVersion))
            {
                return Config.NewTabPageUrlsV12.Map(data => data.Serialize()).GetValueOr(result);
            }
            else
            {
                return Config.NewTabPageUrlsV7.Map(data => data.Serialize()).GetValueOr(result);
            }
        }


        /// <summary>
        /// Asks the device service whether this is an enterprise product, and any nonzero out value
        /// counts as true. Only COMException is caught and read as false, so other exceptions reach
        /// the caller.
        /// </summary>
        private bool GetIsEnterpriseProduct()
        {
            try
            {
                Service.GetIsEnterpriseProduct(out int isEnterprise);

                return Convert.ToBoolean(isEnterprise);
            }
            catch (COMException e)
            {
                LogUtils.LogException(e);
                LogUtils.LogError("Error calling GetIsEnterpriseProduct(). Will assume isEnterpriseProduct = false");
                return false;
            }
        }

        /// <summary>
        /// Same pattern as GetIsEnterpriseProduct, for the consumer-machine flag: nonzero is true,
        /// and a COMException is logged and gives false.
        /// </summary>
        private bool GetIsHPConsumerMachine()
        {
            try
            {
                Service.GetIsHPConsumerMachine(out int isConsumerDevice);

                return Convert.ToBoolean(isConsumerDevice);
            }
            catch (COMException e)
            {
                LogUtils.LogException(e);
                LogUtils.LogError("Error calling GetIsHPConsumerMachine(). Will assume isConsumerProduct = false");
                return false;
            }
        }

        /// <summary>
        /// Maps product flags to a product type, checking in a fixed order and returning the first
        /// match. The enterprise flag from the caller is checked first and needs no COM call; the
        /// three service queries follow in the order shown, and Foundation is returned when none is
        /// set. A COMException from any query ends the checks and yields Unknown. Example: with
        /// isEnterpriseProduct false, isProDaas 0 and isProKodiak 1, the result is Kodiak and the
        /// trial query is never made.
        /// </summary>
        private ConfigChangedV19Message.ProductTypes GetProductType(bool isEnterpriseProduct)
        {
            try
            {
                if (isEnterpriseProduct)
                {
                    return ConfigChangedV19Message.ProductTypes.Unbundled;
                }

                Service.GetIsProDaasProduct(out int isProDaas);
                if (Convert.ToBoolean(isProDaas))
                {
                    return ConfigChangedV19Message.ProductTypes.DaaS;
                }

                Service.GetIsProKodiakProduct(out int isProKodiak);
                if (Convert.ToBoolean(isProKodiak))
                {
                    return ConfigChangedV19Message.ProductTypes.Kodiak;
                }

                // A trial product reports the same type as the check above it.
                Service.GetIsProTrialProduct(out int isProTrial);
                if (Convert.ToBoolean(isProTrial))
                {
                    return ConfigChangedV19Message.ProductTypes.Kodiak;
                }

                return ConfigChangedV19Message.ProductTypes.Foundation;
            }
            catch (COMException e)
            {
                LogUtils.LogException(e);
                LogUtils.LogError("Error in GetProductType. Will report an unkown product type");
                return ConfigChangedV19Message.ProductTypes.Unknown;
            }
        }

        /// <summary>
        /// Builds one config-changed message for the negotiated protocol and writes it. When the
        /// writer has not handshaken, nothing is sent and nothing is queued for later. Every value
        /// is gathered first, with a default for absent config (empty arrays, empty JObjects,
        /// false, an empty string). Then the newest supported message type is chosen and given the
        /// subset of values its constructor takes. Each call makes fresh COM queries for the
        /// enterprise, consumer-machine and product-type flags.
        /// </summary>
        private void SendConfigChangedMessage(int phishingSourceSitesVersion, int phishingNavigationSequencesVersion)
        {
            if (Writer.Handshaken)
            {
                JObject isEnabledData = GetSerializedIsEnabledData(Writer.NegotiatedVersion);
                var emptyLegacyData = new JObject();

                var emptyJObject = new JObject();
                // FlatMap because serializing at a requested version itself yields an optional
                // result; either an absent list or an absent serialization gives {}.
                JObject phishingSourceSitesData = Config.PhishingSourceSites.FlatMap(
                    data => data.Serialize(phishingSourceSitesVersion)).GetValueOr(emptyJObject);

                JObject phishingNavigationSequences = Config.PhishingNavigationSequences.FlatMap(
                    data => data.Serialize(phishingNavigationSequencesVersion)).GetValueOr(emptyJObject);

                string[] emptyArray = new string[0];
                // The shared empty array is never written to, because trustedSites is replaced by
                // a new array rather than modified when intranet sites are merged in below.
                string[] trustedSites = Config.TrustedSites.GetValueOr(emptyArray);
                string[] untrustedSites = Config.UntrustedSites.GetValueOr(emptyArray);

                string[] userTrustedOrigins = Config.UserTrustedOrigins.GetValueOr(emptyArray);
                string[] userUntrustedOrigins = Config.UserUntrustedOrigins.GetValueOr(emptyArray);

                bool falseDefault = false;
                bool openPhishingLinksInSecureBrowser = Config.OpenPhishingLinksInSecureBrowser.GetValueOr(falseDefault);

                bool prioritiseTrustedSites = Config.PrioritiseTrustedSites.GetValueOr(falseDefault);
                bool promptForUncategorized = Config.PromptForUncategorized.GetValueOr(falseDefault);

                // Read on every send; V5 through V17 messages carry it directly, and
                // GetProductType uses it to return Unbundled without querying the service.
                bool isEnterpriseProduct = GetIsEnterpriseProduct();
                // Sent by V8 and every newer message type.
                bool isHPConsumerMachine = GetIsHPConsumerMachine();

                JObject newTabPageUrlsData = GetSerializedNewTabPageUrls(Writer.NegotiatedVersion);

                string emptyString = string.Empty;
                string blockedPageLearnMoreUrl = Config.BlockedPageLearnMoreURL.GetValueOr(emptyString);

                // Always sent as false, in the V9 through V17 messages that have this field.
                bool IsThreatCloudInfobarDismissed = false;
                bool secureBrowserRedirectTrustedSites = Config.SecureBrowserRedirectTrustedSites
                    .GetValueOr(falseDefault);

                ConfigChangedV11Message.SureClickStatuses unknownSureClickStatus = ConfigChangedV11Message.SureClickStatuses.Unknown;
                // Falls back to Unknown when the config holds no status; only V11 and newer
                // messages carry it.
                ConfigChangedV11Message.SureClickStatuses hpDBProStatus = Config.SureClickStatus.GetValueOr(unknownSureClickStatus);
                // Empty array passed only to V13 and V14 messages.
                var chUrlEmpty = new string[0];

                // Empty map sent as linkProtectionServiceConsumers to V15 through V22 messages;
                // newer types take no such argument.
                var emptyDefaultScrubSettingsMap = new JObject(); ;
                bool closeLaunchedPageTabs = Config.CloseLaunchedPageTabs.GetValueOr(falseDefault);

                // Product type replaces the enterprise flag from V19 onward. It is computed here
                // on every send, which costs up to three more COM queries.
                ConfigChangedV19Message.ProductTypes productType = GetProductType(isEnterpriseProduct);

                var empty = new JObject();
                JObject identityProtectionConfig = Config.IdentityProtectionConfigV33
                    .Map(data => data.Serialize()).GetValueOr(empty);

                var emptyArrayUfBlockCategories = new string[0];
                string[] ufBlockCategories = Config.UFBlockedCategories.GetValueOr(emptyArrayUfBlockCategories);
                bool ufDomainAgeCheckEnabled = Config.UFDomainAgeCheckEnabled.GetValueOr(false);
                // 30 days is the minimum domain age used when the config sets none; only V28 and
                // newer messages carry it.
                int ufDomainAgeCheckMinDays = Config.UFDomainAgeCheckMinDays.GetValueOr(30);
                bool ufStatusCodeCheckEnabled = Config.UFStatusCodeCheckEnabled.GetValueOr(false);

                Optional<SerializedIntranetSitesV20> intranetSitesOptional = Config.IntranetSitesV20;
                // Protocols that predate ConfigChangedV20 have no intranet-sites field, so when
                // the config marks intranet sites as trusted, their specs are folded into
                // trustedSites instead. Example: trustedSites [a] with TrustSites true and Specs
                // [b, c] gives [a, b, c] for a V19 client; with TrustSites false the list is
                // unchanged. Newer clients get the intranet data separately, and trustedSites
                // stays as configured.
                if (!Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV20, Writer.NegotiatedVersion))
                {
                    string[] empty1 = new string[0];
                    string[] intranetSitesList = intranetSitesOptional.Map(intranetSites => intranetSites.TrustSites ? intranetSites.Specs : empty1)
                        .GetValueOr(empty1);
                    trustedSites = trustedSites.Concat(intranetSitesList).ToArray();
                }

                var emptyForIntranetSites = new JObject();
                // Serialized for every version, but only V20 and newer messages receive it.
                JObject intranetSites = intranetSitesOptional.Map(data => data.Serialize())
                    .GetValueOr(emptyForIntranetSites);

                // Constant false; only V24 and newer messages take this argument.
                bool ignoreTemplateWhenCheckingBralara = false;

                // The chain below tests message types from newest (V33) to oldest and stops at the
                // first one the negotiated version supports; a version no check accepts falls
                // through to ConfigChangedV1. Placing a branch out of this order would send a
                // newer client an older message type.
                Message configChangedMessageToSend;
                if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV33, Writer.NegotiatedVersion))
                {
                    configChangedMessageToSend = new ConfigChangedV33Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites,
                        identityProtectionConfig,
                        ignoreTemplateWhenCheckingBralara,
                        ufBlockCategories,
                        ufDomainAgeCheckEnabled,
                        ufDomainAgeCheckMinDays,
                        ufStatusCodeCheckEnabled);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV29, Writer.NegotiatedVersion))
                {
                    // Takes the same arguments as V33.
                    configChangedMessageToSend = new ConfigChangedV29Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites,
                        identityProtectionConfig,
                        ignoreTemplateWhenCheckingBralara,
                        ufBlockCategories,
                        ufDomainAgeCheckEnabled,
                        ufDomainAgeCheckMinDays,
                        ufStatusCodeCheckEnabled);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV28, Writer.NegotiatedVersion))
                {
                    // First step down that drops a field: ufStatusCodeCheckEnabled is not sent.
                    configChangedMessageToSend = new ConfigChangedV28Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites,
                        identityProtectionConfig,
                        ignoreTemplateWhenCheckingBralara,
                        ufBlockCategories,
                        ufDomainAgeCheckEnabled,
                        ufDomainAgeCheckMinDays);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV26, Writer.NegotiatedVersion))
                {
                    // Also drops both domain-age fields and keeps only the blocked categories.
                    configChangedMessageToSend = new ConfigChangedV26Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites,
                        identityProtectionConfig,
                        ignoreTemplateWhenCheckingBralara,
                        ufBlockCategories);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV24, Writer.NegotiatedVersion))
                {
                    // Drops the blocked categories.
                    configChangedMessageToSend = new ConfigChangedV24Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites,
                        identityProtectionConfig,
                        ignoreTemplateWhenCheckingBralara);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV23, Writer.NegotiatedVersion))
                {
                    // Drops the template flag.
                    configChangedMessageToSend = new ConfigChangedV23Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites,
                        identityProtectionConfig);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV22, Writer.NegotiatedVersion))
                {
                    // V22 and older take linkProtectionServiceConsumers, which is always the empty
                    // map here.
                    configChangedMessageToSend = new ConfigChangedV22Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        linkProtectionServiceConsumers: emptyDefaultScrubSettingsMap,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites,
                        identityProtectionConfig);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV21, Writer.NegotiatedVersion))
                {
                    // Drops identityProtectionConfig; intranet sites are still sent as a separate
                    // object.
                    configChangedMessageToSend = new ConfigChangedV21Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        linkProtectionServiceConsumers: emptyDefaultScrubSettingsMap,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV20, Writer.NegotiatedVersion))
                {
                    // Same arguments as V21. V20 is the oldest type that receives intranetSites,
                    // which is why the merge into trustedSites above applies only below this
                    // version.
                    configChangedMessageToSend = new ConfigChangedV20Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        linkProtectionServiceConsumers: emptyDefaultScrubSettingsMap,
                        closeLaunchedPageTabs,
                        productType,
                        intranetSites);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV19, Writer.NegotiatedVersion))
                {
                    // V19 has no intranetSites field, so its trustedSites already includes any
                    // trusted intranet specs.
                    configChangedMessageToSend = new ConfigChangedV19Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        linkProtectionServiceConsumers: emptyDefaultScrubSettingsMap,
                        closeLaunchedPageTabs,
                        productType);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV17, Writer.NegotiatedVersion))
                {
                    // V17 and older carry isEnterpriseProduct and the infobar flag instead of
                    // productType, and V17 still sends closeLaunchedPageTabs.
                    configChangedMessageToSend = new ConfigChangedV17Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        IsThreatCloudInfobarDismissed,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        linkProtectionServiceConsumers: emptyDefaultScrubSettingsMap,
                        closeLaunchedPageTabs);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV15, Writer.NegotiatedVersion))
                {
                    // Drops closeLaunchedPageTabs.
                    configChangedMessageToSend = new ConfigChangedV15Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        IsThreatCloudInfobarDismissed,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        linkProtectionServiceConsumers: emptyDefaultScrubSettingsMap);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV14, Writer.NegotiatedVersion))
                {
                    // V14 and V13 take the empty chUrlEmpty array instead of the link-protection
                    // map.
                    configChangedMessageToSend = new ConfigChangedV14Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        IsThreatCloudInfobarDismissed,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        chUrlEmpty);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV13, Writer.NegotiatedVersion))
                {
                    configChangedMessageToSend = new ConfigChangedV13Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        IsThreatCloudInfobarDismissed,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus,
                        chUrlEmpty);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV12, Writer.NegotiatedVersion))
                {
                    // V12 and V11 take neither the map nor the array.
                    configChangedMessageToSend = new ConfigChangedV12Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites, promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        IsThreatCloudInfobarDismissed,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV11, Writer.NegotiatedVersion))
                {
                    configChangedMessageToSend = new ConfigChangedV11Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        IsThreatCloudInfobarDismissed,
                        secureBrowserRedirectTrustedSites,
                        hpDBProStatus);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV9, Writer.NegotiatedVersion))
                {
                    // Drops the status value.
                    configChangedMessageToSend = new ConfigChangedV9Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl,
                        IsThreatCloudInfobarDismissed);
                }

                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV8, Writer.NegotiatedVersion))
                {
                    // Drops the infobar flag.
                    configChangedMessageToSend = new ConfigChangedV8Message(
                        isEnabledData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        isHPConsumerMachine,
                        newTabPageUrlsData,
                        blockedPageLearnMoreUrl);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV7, Writer.NegotiatedVersion))
                {
                    // V7 and older insert emptyLegacyData as the second argument and drop the
                    // consumer-machine flag and the learn-more URL. V7 is the last type that gets
                    // new-tab-page data.
                    configChangedMessageToSend = new ConfigChangedV7Message(
                        isEnabledData,
                        emptyLegacyData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct,
                        newTabPageUrlsData);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV5, Writer.NegotiatedVersion))
                {
                    // Drops the new-tab-page data.
                    configChangedMessageToSend = new ConfigChangedV5Message(
                        isEnabledData,
                        emptyLegacyData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized,
                        isEnterpriseProduct);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV4, Writer.NegotiatedVersion))
                {
                    // Drops the enterprise flag.
                    configChangedMessageToSend = new ConfigChangedV4Message(
                        isEnabledData,
                        emptyLegacyData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites,
                        promptForUncategorized);
                }
                else if (Protocol.IsMessageTypeSupported(Message.Types.ConfigChangedV3, Writer.NegotiatedVersion))
                {
                    // Drops promptForUncategorized.
                    configChangedMessageToSend = new ConfigChangedV3Message(
                        isEnabledData,
                        emptyLegacyData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser,
                        prioritiseTrustedSites);
                }
                else
                {
                    // Fallback for any version the checks above reject; prioritiseTrustedSites is
                    // not sent either.
                    configChangedMessageToSend = new ConfigChangedV1Message(
                        isEnabledData,
                        emptyLegacyData,
                        phishingSourceSitesData,
                        phishingNavigationSequences,
                        trustedSites,
                        untrustedSites,
                        userTrustedOrigins,
                        userUntrustedOrigins,
                        openPhishingLinksInSecureBrowser);
                }

                // Exactly one config message is written per handshaken call.
                Writer.WriteMessage(configChangedMessageToSend);
            }
        }

        /// <summary>
        /// Sends the reputable-sites list only as ReputationChangedV3 messages. A protocol without
        /// that type logs a warning and receives no reputation data at all, and no older format is
        /// tried. As with config sends, nothing happens before the handshake.
        /// </summary>
        private void SendReputationChangedMessage()
        {
            if (Writer.Handshaken)
            {
                if (!Protocol.IsMessageTypeSupported(Message.Types.ReputationChangedV3, Writer.NegotiatedVersion))
                {
                    LogUtils.LogWarning(string.Format("Message with type: {0} is not supported by protocol version: {1}", Message.Types.ReputationChangedV3, Writer.NegotiatedVersion));

                    return;
                }

                var empty = new Pair<string, ulong>[0];
                // ReputationChunker splits the (string, ulong) pairs into a sequence of messages,
                // each written in turn; an absent list is chunked as an empty array.
                foreach (var message in ReputationChunker.Chunk(Reputation.ReputableSites.GetValueOr(empty)))
                {
                    Writer.WriteMessage(message);
                }
            }
        }
    }
}
