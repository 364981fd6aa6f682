/*
 * Builds the program's configuration and web-reputation snapshots from the property store behind
 * IConfigObserverLib and from a per-user registry key, and republishes them whenever the store
 * reports changed property IDs. The constructor subscribes to OnUpdatedId first and then takes the
 * initial Config and Reputation. Each batch of IDs is checked against three ID sets, and a match
 * re-reads Config or Reputation and raises the matching event. ReadBralaraConfigData assembles one
 * ConfigData from many independent section readers, where each newer versioned structure is made
 * by mapping over the Optional of the one before it and adding fields. Property getters throw
 * BralaraConfigException when a value is absent, and most section readers catch it and return
 * Optional.None, so a missing property empties only its own section.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class ConfigReader : IConfigReader
    {
        private EnvVars EnvVars { get; }
        /// <summary>
        /// The only source of property values and of change notifications; every Get*Property
        /// wrapper and every section reader reads through it.
        /// </summary>
        private IConfigObserverLib ConfigObsLib { get; }
        /// <summary>
        /// Supplied by the caller and fixed for the object's lifetime; it is copied into
        /// SBXSecureBrowserMode on every config read instead of being read from the property store.
        /// </summary>
        private bool StartedBySecureBrowser { get; }

        /// <summary>
        /// Replaced as a whole by each successful re-read. If ReadConfig throws, the assignment
        /// does not happen and the previous snapshot stays in place.
        /// </summary>
        public IConfig Config { get; private set; }

        /// <summary>
        /// Same replacement rule as Config. ReadReputationData catches its own failures, so a
        /// failed read leaves an empty ReputationData here rather than the old value.
        /// </summary>
        public IReputation Reputation { get; private set; }

        /// <summary>
        /// Raised after Config has been replaced, so handlers read the new snapshot.
        /// </summary>
        public event ConfigUpdated OnConfigUpdated;

        private void RaiseConfigUpdatedEvent()
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            OnConfigUpdated?.Invoke(Config);
        }

        /// <summary>
        /// Uses the same ConfigUpdated delegate as OnConfigUpdated and passes the whole Config, so
        /// handlers pick out the enabled-feature fields themselves.
        /// </summary>
        public event ConfigUpdated OnEnabledFeaturesUpdated;

        private void RaiseEnabledFeaturesUpdatedEvent()
        {
            OnEnabledFeaturesUpdated?.Invoke(Config);
        }

        /// <summary>
        /// Raised after Reputation has been replaced by OnReputationChanged.
        /// </summary>
        public event ReputationUpdated OnReputationUpdated;

        private void RaiseReputationUpdatedEvent()
        {
            OnReputationUpdated?.Invoke(Reputation);
        }

        private static string FindDefaultConfigPath()
        {
            var assemblyLoc = typeof(Config).Assembly.Location;
            var binDir = Path.GetDirectoryName(assemblyLoc);

            return Path.Combine(binDir, "WeldeLioConfig.json");
        }

        /// <summary>
        /// Attaches the change handler and then performs the first reads. A ConfigException from
        /// ReadConfig propagates out of the constructor, so no reader exists without an initial
        /// Config.
        /// </summary>
        public ConfigReader(EnvVars envVars, IConfigObserverLib configObsLib, bool startedBySecureBrowser)
        {
            EnvVars = envVars;
            ConfigObsLib = configObsLib;
            StartedBySecureBrowser = startedBySecureBrowser;

            // The handler is attached before the initial reads, so a notification that arrives
            // during construction goes through the same re-read paths.
            ConfigObsLib.OnUpdatedId += delegate(IEnumerable<string> ids)
            {
                // The three ID sets are tested independently, so one batch can run all three
                // paths, always in the order config, enabled features, reputation.
                var hasConfigProperty = ids.Any(id => BralaraProperties.ConfigPropertyHashSet.Contains(id));
                if (hasConfigProperty)
                {
                    OnConfigChanged();
                }

                var hasEnabledFeaturesProperty =
                    ids.Any(id => BralaraProperties.EnabledFeaturesPropertyHashSet.Contains(id));
                if (hasEnabledFeaturesProperty)
                {
                    // Passing hasConfigProperty prevents a second read: if the batch held both
                    // kinds of ID, OnConfigChanged has just rebuilt Config, so only the event is
                    // raised. Example: IDs from both sets give one ReadConfig call and two events.
                    OnEnabledFeaturesChanged(hasConfigProperty);
                }

                var hasReputationProperty = ids.Any(id => BralaraProperties.ReputationPropertyHashSet.Contains(id));
                if (hasReputationProperty)
                {
                    OnReputationChanged();
                }
            };

            Config = ReadConfig();
            Reputation = ReadReputationData();
        }

        /// <summary>
        /// If ReadConfig throws, neither the assignment nor the event happens and the exception
        /// reaches the OnUpdatedId caller.
        /// </summary>
        public void OnConfigChanged()
        {
            Config = ReadConfig();
            RaiseConfigUpdatedEvent();
        }

        /// <summary>
        /// When otherConfigsChanged is true the caller has already refreshed Config, so only the
        /// event is raised; when it is false Config is re-read first so handlers see current
        /// values.
        /// </summary>
        public void OnEnabledFeaturesChanged(bool otherConfigsChanged)
        {
            if (!otherConfigsChanged)
            {
                Config = ReadConfig();
            }

            RaiseEnabledFeaturesUpdatedEvent();
        }

        /// <summary>
        /// Always raises the event, even when the read failed and produced an empty ReputationData.
        /// </summary>
        public void OnReputationChanged()
        {
            Reputation = ReadReputationData();
            RaiseReputationUpdatedEvent();
        }

        private List<IConfig> OrderConfigSources(IConfig bralaraConfigData, IConfig defaultConfigData,
            bool useBralaraConfig)
        {
            return useBralaraConfig
                ? new List<IConfig>() { bralaraConfigData, defaultConfigData }
                : new List<IConfig>() { defaultConfigData, bralaraConfigData };
        }

        /// <summary>
        /// Wraps the single ConfigData from the property store in a Config built from a one-element
        /// source list. A ConfigException from TryReadBralaraConfig is not caught here.
        /// </summary>
        private IConfig ReadConfig()
        {
            var bralaraConfigData = TryReadBralaraConfig();
            return new Config(new List<IConfig>() { bralaraConfigData });
        }

        /// <summary>
        /// Returns domains with their stored numeric values, keeping only those whose value exceeds
        /// the current Unix time in seconds. Any failure is logged and turned into a ReputationData
        /// with no domain list instead of an exception.
        /// </summary>
        private IReputation ReadReputationData()
        {
            try
            {
                // A missing top-level enable is treated as off, but a missing UseWebReputation is
                // treated as on, so only an explicit false in the second property disables the
                // lookup.
                var webReputationEnabled =
                    ConfigObsLib.GetBoolProperty("LAVA.Cloud.WebReputation.Top.Enable");
                var useWebReputation = ConfigObsLib.GetBoolProperty("Browser.SBX.UseWebReputation");
                // Example: Top.Enable = true with UseWebReputation absent continues to the
                // registry; Top.Enable absent returns the empty result at once.
                if (!webReputationEnabled.GetValueOr(false) ||
                    !useWebReputation.GetValueOr(true))
                {
                    return new ReputationData(Optional<Pair<string, ulong>[]>.None());
                }

                // Reads from the current user's hive only, so each Windows user gets their own
                // domain list.
                var hkcu = Registry.CurrentUser;
                var reputableDomainsKeyPath = PathUtils.JoinPaths("Software", "Classes", "Local Settings",
                    "Software", "Bralara", "vSentry", "ReputableDomains");
                // A missing key is turned into an exception so it follows the same
                // log-and-return-empty path as other registry failures.
                using (var reputableDomainsKey = hkcu.OpenSubKey(reputableDomainsKeyPath))
                {
                    if (reputableDomainsKey == null)
                    {
                        throw new Exception($"Failed to open HKCU\\{reputableDomainsKeyPath} key");
                    }

                    // Seconds since the Unix epoch as a double, compared below against each stored
                    // value.
                    var now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                        .TotalSeconds;
                    // Keeps only values read back as long, which excludes string and 32-bit
                    // values. A kept value must exceed now, so a stored 1000 is dropped and a
                    // value one hour ahead is kept. A negative long makes Convert.ToUInt64 throw
                    // OverflowException, which empties the whole result through the catch below.
                    var domains = reputableDomainsKey.GetValueNames()
                        .Select(name => new Pair<string, object>(name, reputableDomainsKey.GetValue(name)))
                        .Where(p => p.Second != null && p.Second is long &&
                                    Convert.ToUInt64(p.Second) > now)
                        .Select(p => new Pair<string, ulong>(p.First, Convert.ToUInt64(p.Second)));

                    // ToArray runs inside the using block because the LINQ query is lazy and calls
                    // GetValue on the key; enumerating it after disposal would read a closed key.
                    return new ReputationData(domains.ToArray());
                }
            }
            catch (Exception e)
            {
                LogUtils.LogError("Failed to read Bralara reputation data", e);
            }
            return new ReputationData(Optional<Pair<string, ulong>[]>.None());
        }

        /// <summary>
        /// Only BralaraConfigException is logged and wrapped as ConfigException; any other
        /// exception type passes through unchanged.
        /// </summary>
        private ConfigData TryReadBralaraConfig()
        {
            // Reading from BralaraConfig may throw an exception.
            try
            {
                return ReadBralaraConfigData();
            }
            catch (BralaraConfigException e)
            {
                LogUtils.LogError("Failed to read Bralara config", e);
                throw new ConfigException("Failed to read Bralara config", e);
            }
        }

        /// <summary>
        /// Parses the custom-groups JSON into a name-to-members map. Null or empty input, or any
        /// parse or conversion failure, yields an empty dictionary, so custom groups never stop the
        /// phishing section from loading.
        /// </summary>
        private IDictionary<string, string[]> DeserializeBralaraPhishingGroups(string serializedGroups)
        {
            try
            {
                if (string.IsNullOrEmpty(serializedGroups))
                {
                    return new Dictionary<string, string[]>();
                }

                // JToken.Parse throws on malformed JSON; that is caught below and logged rather
                // than rethrown.
                return PhishingSourceSitesData.GroupsData
                    .Deserialize(JsonUtils.ToObject(JToken.Parse(serializedGroups)))
                    .Mapping;
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return new Dictionary<string, string[]>();
            }
        }

        // Reads the bralara config into our internal phishing groups config format.
        private IDictionary<string, string[]> ReadBralaraPhishingGroups(
            // Defines the phishingSourceSites group in the new format.
            string[] phishingSourceSites,
            // Defines the webMailSites group in the new format.
            string[] webMailSites,
            // Group requiring auth in new format.
            string[] requireAuthSites,
            // Group containing allowed auth providers in the new format.
            string[] authSites,
            // Defines the gmail group in the new format.
            string[] gmailGroup,
            // Defines the navigatingEmailRewriter group in the new format.
            string[] navigatingEmailRewriterGroup,
            // Defines the exemptEmailRewwriter group in the new format.
            string[] exemptEmailRewriterGroup,
            // We need to deserialize specific custom groups from this file.
            string serializedGroups)
        {
            // The built-in groups are written after deserialization, so a custom group using one
            // of these reserved "$" names is overwritten by the value from its dedicated property.
            var groups = DeserializeBralaraPhishingGroups(serializedGroups);
            // Each indexer assignment adds or replaces, so the result always contains all seven
            // reserved keys even when serializedGroups is empty.
            groups["$phishingSourceSites"] = phishingSourceSites;
            groups["$webMailSites"] = webMailSites;
            groups["$requiresAuthSites"] = requireAuthSites;
            groups["$authSites"] = authSites;
            groups["$gmail"] = gmailGroup;
            groups["$navigatingEmailRewriter"] = navigatingEmailRewriterGroup;
            groups["$exemptEmailRewriter"] = exemptEmailRewriterGroup;
            return groups;
        }

        /// <summary>
        /// Folds each further list into the running result with a set union. With no further lists,
        /// listA itself is returned unchanged, with any duplicates it contains.
        /// </summary>
        private static string[] MergeLists(string[] listA, params string[][] otherLists)
        {
            // Example: ["a","b"], ["b","c"], ["d"] gives the union of ["a","b"] and ["b","c"]
            // first, then adds "d", for four distinct entries in no guaranteed order.
            var mergedList = listA;
            foreach (var otherList in otherLists)
            {
                mergedList = MergeListsImpl(mergedList, otherList);
            }

            return mergedList;
        }

        /// <summary>
        /// Removes duplicates and uses ordinal, case-sensitive string comparison. Element order in
        /// the result follows HashSet enumeration, not input order.
        /// </summary>
        private static string[] MergeListsImpl(string[] listA, string[] listB)
        {
            var mergedCollection = new HashSet<string>(listA);
            mergedCollection.UnionWith(listB);
            return mergedCollection.ToArray();
        }

        /// <summary>
        /// Same fold over Optional lists. The result is None only while every list seen so far is
        /// None.
        /// </summary>
        private static Optional<string[]> MergeLists(Optional<string[]> listA, params Optional<string[]>[] otherLists)
        {
            var mergedList = listA;
            foreach (var otherList in otherLists)
            {
                mergedList = MergeListsImpl(mergedList, otherList);
            }

            return mergedList;
        }

        /// <summary>
        /// An absent list counts as empty once the other side has a value. Example: None and ["x"]
        /// gives Some(["x"]); None and None gives None.
        /// </summary>
        private static Optional<string[]> MergeListsImpl(Optional<string[]> listA, Optional<string[]> listB)
        {
            if (!listA.HasValue && !listB.HasValue)
            {
                return Optional<string[]>.None();
            }

            // Delegates to the array overload with a single extra list, which always runs one
            // union, so the result is deduplicated.
            var emptyList = new string[0];
            return MergeLists(listA.GetValueOr(emptyList), listB.GetValueOr(emptyList));
        }

        /// <summary>
        /// Turns an absent property into BralaraConfigException that names the property, so a
        /// section reader's catch can discard the whole section.
        /// </summary>
        private string[] GetStringListProperty(string propertyName)
        {
            var value = ConfigObsLib.GetStringListProperty(propertyName);
            if (value.HasValue)
            {
                return value.Value;
            }

            throw new BralaraConfigException($"Failed to read property: {propertyName}");
        }

        /// <summary>
        /// Same absent-to-exception rule as GetStringListProperty. An empty string counts as
        /// present and is returned as is.
        /// </summary>
        private string GetStringProperty(string propertyName)
        {
            var value = ConfigObsLib.GetStringProperty(propertyName);
            if (value.HasValue)
            {
                return value.Value;
            }

            throw new BralaraConfigException($"Failed to read property: {propertyName}");
        }

        /// <summary>
        /// Same absent-to-exception rule; callers such as IsFullyVirtualisedFirefoxEnabled rely on
        /// it to abort their section.
        /// </summary>
        private int GetIntProperty(string propertyName)
        {
            var value = ConfigObsLib.GetIntProperty(propertyName);
            if (value.HasValue)
            {
                return value.Value;
            }

            throw new BralaraConfigException($"Failed to read property: {propertyName}");
        }

        private EnumT GetEnumProperty<EnumT>(string propertyName)
        {
            var value = GetIntProperty(propertyName);
            if (!Enum.IsDefined(typeof(EnumT), value))
            {
                throw new InvalidCastException();
            }

            return (EnumT)Enum.ToObject(typeof(EnumT), value);
        }

        /// <summary>
        /// Same absent-to-exception rule for booleans; an explicit false is returned and does not
        /// throw.
        /// </summary>
        private bool GetBoolProperty(string propertyName)
        {
            var value = ConfigObsLib.GetBoolProperty(propertyName);
            if (value.HasValue)
            {
                return value.Value;
            }

            throw new BralaraConfigException($"Failed to read property: {propertyName}");
        }

        /// <summary>
        /// ignoreTemplate is passed through unchanged; ReadSureClickStatus calls this with both
        /// values to tell Enabled apart from InitRequired.
        /// </summary>
        private bool IsBralaraEnabled(bool ignoreTemplate = false)
        {
            var value = ConfigObsLib.IsBralaraEnabled(ignoreTemplate);
            if (value.HasValue)
            {
                return value.Value;
            }

            throw new BralaraConfigException($"Failed call to IsBralaraEnabled");
        }

        /// <summary>
        /// All listed properties must be present: the first missing one throws
        /// BralaraConfigException and the whole section becomes None. Failures in the custom-groups
        /// JSON do not count, because DeserializeBralaraPhishingGroups absorbs them.
        /// </summary>
        private Optional<PhishingSourceSitesData> ReadBralaraPhishingSourceSites()
        {
            try
            {
                // The fetched properties end up both in the flat fields and in the reserved "$"
                // groups built by ReadBralaraPhishingGroups.
                var phishingSourceSites = GetStringListProperty("Browser.Phishing.SourceSites");
                var webmailPolicy = GetStringListProperty("Browser.Phishing.SourceSites.Webmail.Policy");
                var webmailLocal = GetStringListProperty("Browser.Phishing.SourceSites.Webmail.Local");
                var webmailDefault = GetStringListProperty("Browser.Phishing.SourceSites.Webmail.Default");
                var requiresAuth =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.RequireAuthentication");
                var authSites = GetStringListProperty("Browser.Phishing.SourceSites.Advanced.Authentication");
                var networkReqType =
                    GetBoolProperty("Browser.Phishing.Advanced.Heuristics.NavigationRequestType");
                var newtabNavigateGetHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.NewTab.Navigate.Get");
                var newtabNavigatePostHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.NewTab.Navigate.Post");
                var newtabRedirectGetHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.NewTab.Redirect.Get");
                var newtabRedirectPostHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.NewTab.Redirect.Post");
                var sametabNavigateGetHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.SameTab.Navigate.Get");
                var sametabNavigatePostHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.SameTab.Navigate.Post");
                var sametabRedirectGetHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.SameTab.Redirect.Get");
                var sametabRedirectPostHeur =
                    GetStringListProperty("Browser.Phishing.SourceSites.Advanced.SameTab.Redirect.Post");
                var groupsSerialized = GetStringProperty("Browser.Phishing.SourceSites.Groups");
                var gmailPolicy = GetStringListProperty("Browser.Phishing.SourceSites.Groups.Gmail.Policy");
                var gmailLocal = GetStringListProperty("Browser.Phishing.SourceSites.Groups.Gmail.Local");
                var gmailDefault = GetStringListProperty("Browser.Phishing.SourceSites.Groups.Gmail.Default");
                // Policy, local and default webmail lists are unioned into one deduplicated set;
                // the three Gmail lists are combined the same way on the next line.
                var combinedWebMailPolicy = MergeLists(webmailPolicy, webmailLocal, webmailDefault);
                var combinedGmailPolicy = MergeLists(gmailPolicy, gmailLocal, gmailDefault);
                // The Gmail set is then added into the webmail set, so WebMail and the
                // "$webMailSites" group contain every Gmail entry too, while "$gmail" holds only
                // the Gmail entries.
                combinedWebMailPolicy = MergeLists(combinedWebMailPolicy, combinedGmailPolicy);
                var navigatingEmailRewriter =
                    GetStringListProperty("Browser.Phishing.SourceSites.Groups.NavigatingEmailRewriter");
                var exemptEmailRewriter =
                    GetStringListProperty("Browser.Phishing.SourceSites.Groups.ExemptEmailRewriter");
                // Arguments are positional and must follow ReadBralaraPhishingGroups' parameter
                // order, or lists land under the wrong "$" keys.
                var groups = ReadBralaraPhishingGroups(phishingSourceSites, combinedWebMailPolicy,
                    requiresAuth, authSites, combinedGmailPolicy, navigatingEmailRewriter,
                    exemptEmailRewriter, groupsSerialized);
                // Version is fixed at 1 and Heuristics.PageInputEvents is always false; only
                // NavigationRequestType comes from a property.
                return new PhishingSourceSitesData
                {
                    Version = 1,
                    PhishingSourceSites = phishingSourceSites,
                    WebMail = combinedWebMailPolicy,
                    Groups = new PhishingSourceSitesData.GroupsData(groups),
                    Advanced = new PhishingSourceSitesData.AdvancedData
                    {
                        RequireAuth = requiresAuth,
                        Auth = authSites,
                        Heuristics = new PhishingSourceSitesData.HeuristicsData
                        {
                            PageInputEvents = false,
                            NavigationRequestType = networkReqType
                        },
                        NewTab = new PhishingSourceSitesData.NavTypeData
                        {
                            Navigate = new PhishingSourceSitesData.MethodData
                            {
                                Get = newtabNavigateGetHeur,
                                Post = newtabNavigatePostHeur
                            },
                            Redirect = new PhishingSourceSitesData.MethodData
                            {
                                Get = newtabRedirectGetHeur,
                                Post = newtabRedirectPostHeur
                            }
                        },
                        SameTab = new PhishingSourceSitesData.NavTypeData
                        {
                            Navigate = new PhishingSourceSitesData.MethodData
                            {
                                Get = sametabNavigateGetHeur,
                                Post = sametabNavigatePostHeur
                            },
                            Redirect = new PhishingSourceSitesData.MethodData
                            {
                                Get = sametabRedirectGetHeur,
                                Post = sametabRedirectPostHeur
                            }
                        }
                    }
                };
            }
            catch (BralaraConfigException e)
            {
                LogUtils.LogException(e);
                return Optional<PhishingSourceSitesData>.None();
            }
        }

        /// <summary>
        /// Each string in the list property is parsed as a separate JSON value. If the property is
        /// absent the result is None, and one malformed element makes the whole result None because
        /// the exception is caught for the entire list.
        /// </summary>
        private Optional<SerializedPhishingNavSeqData> ReadBralaraPhishingNavigationSequences()
        {
            var property = "Browser.Phishing.Advanced.NavigationSequences";
            try
            {
                // Map runs its lambda only when the property is present, so an absent property
                // never reaches JToken.Parse.
                return ConfigObsLib.GetStringListProperty(property)
                    .Map(serializedDataArray => new SerializedPhishingNavSeqData(
                        serializedDataArray.Select(serializedData => JToken.Parse(serializedData)).ToArray()));
            }
            catch (Exception e)
            {
                LogUtils.LogError($"Failed to read property: {property}", e);
                return Optional<SerializedPhishingNavSeqData>.None();
            }
        }

        /// <summary>
        /// Both lists are required; if either is absent the section is None.
        /// </summary>
        private Optional<SerializedNewTabPageUrlsV7> ReadBralaraNewTabPageUrlsV7()
        {
            try
            {
                var chrome = GetStringListProperty("Advanced.Browser.SBX.Chrome.NewTabURLs");
                var firefox = GetStringListProperty("Advanced.Browser.SBX.Firefox.NewTabURLs");
                // The Edge list in this version is always an empty array, not read from any
                // property.
                var edge = new string[0];
                return new SerializedNewTabPageUrlsV7
                {
                    Chrome = chrome,
                    Firefox = firefox,
                    Edge = edge
                };
            }
            catch (BralaraConfigException e)
            {
                LogUtils.LogException(e);
                return Optional<SerializedNewTabPageUrlsV7>.None();
            }
        }

        /// <summary>
        /// Extends the V7 value with an EdgeChromium list. The result is None if V7 is None, or if
        /// the EdgeChromium property is absent even when V7 is present.
        /// </summary>
        private Optional<SerializedNewTabPageUrlsV12> ReadBralaraNewTabPageUrlsV12(
            Optional<SerializedNewTabPageUrlsV7> newTabPageUrlsV7)
        {
            try
            {
                var edgeChromiumNewTabPageUrls = GetStringListProperty("Advanced.Browser.SBX.EdgeChromium.NewTabURLs");
                // The EdgeChromium property is read before Map, so its absence throws and gives
                // None even when V7 exists.
                return newTabPageUrlsV7.Map(newTabPageUrls => new SerializedNewTabPageUrlsV12()
                {
                    Chrome = newTabPageUrls.Chrome,
                    Firefox = newTabPageUrls.Firefox,
                    Edge = newTabPageUrls.Edge,
                    EdgeChromium = edgeChromiumNewTabPageUrls
                });
            }
            catch (BralaraConfigException e)
            {
                LogUtils.LogException(e);
                return Optional<SerializedNewTabPageUrlsV12>.None();
            }
        }

        /// <summary>
        /// Example: a stored value of 1 or -1 returns true; 0, 2 or -2 return false. An absent
        /// property throws BralaraConfigException to the caller.
        /// </summary>
        private bool IsFullyVirtualisedFirefoxEnabled()
        {
            var fullyVirtFFConfig = GetIntProperty("Browser.Firefox");
            // Ignore OffOrIgnore option
            return Math.Abs(fullyVirtFFConfig) == 1;
        }

        /// <summary>
        /// Gated form of ReadIsEnabledV11: when IsBralaraEnabled() reports false, every flag is
        /// false without reading the per-browser properties.
        /// </summary>
        private Optional<IsEnabledDataV1> ReadIsEnabledV1()
        {
            try
            {
                // An absent IsBralaraEnabled result throws and is caught below, giving None.
                if (!IsBralaraEnabled())
                {
                    return new IsEnabledDataV1
                    {
                        Chrome = false,
                        Firefox = false,
                        Edge = false
                    };
                }

                // ReadIsEnabledV11 catches its own failures, so a missing browser property shows
                // up here as None.
                return ReadIsEnabledV11();
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<IsEnabledDataV1>.None();
            }
        }

        /// <summary>
        /// Reads per-browser sandbox flags without checking IsBralaraEnabled. ReadBralaraConfigData
        /// starts the V12 to V22 chain from this method, so only isEnabledV1 is forced to all-false
        /// by the overall switch.
        /// </summary>
        private Optional<IsEnabledDataV1> ReadIsEnabledV11()
        {
            try
            {
                var chrome = GetBoolProperty("Browser.SBX.Chrome.Enabled");
                // Edge is always false in this version.
                var edge = false;
                // Firefox counts as enabled only when its sandbox flag is on and the fully
                // virtualised mode is off. With && the mode property is read only when the flag is
                // true, so its absence matters only then.
                var firefox = GetBoolProperty("Browser.SBX.Firefox.Enabled") &&
                              !IsFullyVirtualisedFirefoxEnabled();
                return new IsEnabledDataV1
                {
                    Chrome = chrome,
                    Firefox = firefox,
                    Edge = edge
                };
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<IsEnabledDataV1>.None();
            }
        }

        /// <summary>
        /// Adds EdgeChromium to the V11 flags. The result is None if the V11 input is None or the
        /// EdgeChromium property is absent.
        /// </summary>
        private Optional<IsEnabledDataV12> ReadIsEnabledV12(Optional<IsEnabledDataV1> isEnabledV11)
        {
            try
            {
                var edgeChromium = GetBoolProperty("Browser.SBX.EdgeChromium.Enabled");
                // EdgeChromium is read before Map, so a missing property wins over a present V11
                // value.
                return isEnabledV11.Map(isEnabled => new IsEnabledDataV12
                {
                    Chrome = isEnabled.Chrome,
                    Firefox = isEnabled.Firefox,
                    Edge = isEnabled.Edge,
                    EdgeChromium = edgeChromium
                });
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<IsEnabledDataV12>.None();
            }
        }

        /// <summary>
        /// Adds SecureBrowser and SBXSecureBrowserMode on top of V12; a None input gives None.
        /// </summary>
        private Optional<IsEnabledDataV14> ReadIsEnabledV14(Optional<IsEnabledDataV12> isEnabledV12)
        {
            try
            {
                // SecureBrowser needs all four conditions. Because && stops at the first false, a
                // later property is read, and can throw when absent, only if all earlier ones
                // held; for example, with Phishing.Enable false none of the other three is read.
                var secureBrowser = GetBoolProperty("Phishing.Enable") && GetBoolProperty("Phishing.UserEnabled") &&
                                    GetIntProperty("Phishing.Extension.Bralara.OperationMode") == 3 &&
                                    GetBoolProperty("Phishing.Enable.SecureBrowser");
                // SBXSecureBrowserMode is taken from the constructor argument, not from the store.
                return isEnabledV12.Map(isEnabled => new IsEnabledDataV14
                {
                    Chrome = isEnabled.Chrome,
                    Firefox = isEnabled.Firefox,
                    Edge = isEnabled.Edge,
                    EdgeChromium = isEnabled.EdgeChromium,
                    SecureBrowser = secureBrowser,
                    SBXSecureBrowserMode = StartedBySecureBrowser
                });
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<IsEnabledDataV14>.None();
            }
        }

        /// <summary>
        /// Adds the fully virtualised Firefox flag to V14. An absent Browser.Firefox property makes
        /// the result None even when V14 is present.
        /// </summary>
        private Optional<IsEnabledDataV21> ReadIsEnabledV21(Optional<IsEnabledDataV14> isEnabledV14)
        {
            try
            {
                // Read before Map, so its exception is raised and caught even when isEnabledV14 is
                // None.
                var fullyVirtualisedFirefox = IsFullyVirtualisedFirefoxEnabled();
                return isEnabledV14.Map(isEnabled => new IsEnabledDataV21
                {
                    Chrome = isEnabled.Chrome,
                    Firefox = isEnabled.Firefox,
                    Edge = isEnabled.Edge,
                    EdgeChromium = isEnabled.EdgeChromium,
                    SecureBrowser = isEnabled.SecureBrowser,
                    SBXSecureBrowserMode = isEnabled.SBXSecureBrowserMode,
                    FullyVirtualisedFirefox = fullyVirtualisedFirefox
                });
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<IsEnabledDataV21>.None();
            }
        }

        /// <summary>
        /// Turns each browser's boolean into a bit set combining licensing, identity protection,
        /// URL filtering and AI logo protection. The three feature switches are read once up front;
        /// each browser's own identity-protection property is read inside MakeEnabledFlags.
        /// </summary>
        private Optional<IsEnabledDataV22> ReadIsEnabledV22(Optional<IsEnabledDataV21> isEnabledV21)
        {
            try
            {
                // Identity protection needs both the global enable and the user enable; the
                // per-browser property is then checked in MakeEnabledFlags.
                var identityProtectionFeatureEnabled = GetBoolProperty("Phishing.Enable") &&
                                                       GetBoolProperty("Phishing.UserEnabled");
                // URL filtering counts as on if either check is enabled or the blocked-category
                // list is non-empty. || stops at the first true, so later properties are read, and
                // can throw, only when earlier ones are false.
                var urlFilteringFeatureEnabled = GetBoolProperty("URLFiltering.DomainAgeCheck.Enabled") ||
                                                 GetBoolProperty("URLFiltering.StatusCodeCheck.Enabled") ||
                                                 GetStringListProperty("URLFiltering.BlockedCategories").Length != 0;
                var aiBrandLogoProtectionEnabled = GetBoolProperty("AI.BrandLogoProtection.Enabled");

                // A local function that captures the three feature switches above, so they are
                // read once and shared by every browser.
                IsEnabledDataV22.EnabledFlags MakeEnabledFlags(bool legacyIsEnabled,
                    string ipBrowserEnabled)
                {
                    var ipLicensed = legacyIsEnabled
                        ? IsEnabledDataV22.EnabledFlags.LEGACY_ENABLED
                        : IsEnabledDataV22.EnabledFlags.DISABLED;
                    // The per-browser property is read only when identity protection is globally
                    // on, so a missing per-browser property throws, and empties this section, only
                    // in that case.
                    var ipEnabled = (identityProtectionFeatureEnabled && GetBoolProperty(ipBrowserEnabled))
                        ? IsEnabledDataV22.EnabledFlags.IP_ENABLED
                        : IsEnabledDataV22.EnabledFlags.DISABLED;
                    var ufEnabled = urlFilteringFeatureEnabled
                        ? IsEnabledDataV22.EnabledFlags.UF_ENABLED
                        : IsEnabledDataV22.EnabledFlags.DISABLED;
                    var aiBrandLogoEnabled = aiBrandLogoProtectionEnabled
                        ? IsEnabledDataV22.EnabledFlags.AI_BRAND_LOGO_ENABLED
                        : IsEnabledDataV22.EnabledFlags.DISABLED;
                    // The parts are combined with bitwise OR. Example: legacy true, identity
                    // protection on for this browser, URL filtering off, AI logo off gives
                    // LEGACY_ENABLED | IP_ENABLED; all false gives DISABLED.
                    return ipLicensed | ipEnabled | ufEnabled | aiBrandLogoEnabled;
                }

                // MakeEnabledFlags runs inside the Map lambda, so its BralaraConfigException is
                // still inside this try and yields None. For fully virtualised Firefox the flags
                // are DISABLED and its per-browser property is never read. The legacy Edge flag is
                // not carried into this version.
                return isEnabledV21.Map(isEnabled => new IsEnabledDataV22
                {
                    Chrome = MakeEnabledFlags(isEnabled.Chrome, "Phishing.Enable.GoogleChrome"),
                    Firefox = isEnabled.FullyVirtualisedFirefox
                        ? IsEnabledDataV22.EnabledFlags.DISABLED
                        : MakeEnabledFlags(isEnabled.Firefox, "Phishing.Enable.MozillaFirefox"),
                    EdgeChromium = MakeEnabledFlags(isEnabled.EdgeChromium, "Phishing.Enable.MsEdge"),
                    SecureBrowser =
                        MakeEnabledFlags(isEnabled.SecureBrowser, "Phishing.Enable.SecureBrowser"),
                    SBXSecureBrowserMode = isEnabled.SBXSecureBrowserMode,
                    FullyVirtualisedFirefox = isEnabled.FullyVirtualisedFirefox
                });
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<IsEnabledDataV22>.None();
            }
        }

        /// <summary>
        /// Tests in priority order and returns the first match; an absent property at any step
        /// throws, is logged, and gives None.
        /// </summary>
        private Optional<ConfigChangedV11Message.SureClickStatuses> ReadSureClickStatus()
        {
            try
            {
                // The plain check comes first; Enabled here wins over every later state.
                if (IsBralaraEnabled())
                {
                    return ConfigChangedV11Message.SureClickStatuses.Enabled;
                }

                // Enabled only when the template is ignored, so the status is InitRequired rather
                // than Enabled.
                if (IsBralaraEnabled(true))
                {
                    return ConfigChangedV11Message.SureClickStatuses.InitRequired;
                }

                // Either property being true gives Disabled. || stops at the first true, so
                // ExplicitlyDisabled is read only when vSentry.Enabled is false.
                if (GetBoolProperty("vSentry.Enabled") || GetBoolProperty("vSentry.ExplicitlyDisabled"))
                {
                    return ConfigChangedV11Message.SureClickStatuses.Disabled;
                }

                // Reached only when both vSentry properties are present and false.
                return ConfigChangedV11Message.SureClickStatuses.Unlicensed;
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<ConfigChangedV11Message.SureClickStatuses>.None();
            }
        }

        /// <summary>
        /// Unions the visible, hidden and advanced trusted-site lists, deduplicated. Absent lists
        /// count as empty, and the result is None only when all three are absent.
        /// </summary>
        private Optional<string[]> ReadTrustedSites()
        {
            var trustedSites = ConfigObsLib.GetStringListProperty("Browser.TrustedSites");
            var trustedSitesHidden = ConfigObsLib.GetStringListProperty("Browser.TrustedSitesHidden");
            var advTrustedSites = ConfigObsLib.GetStringListProperty("Advanced.Browser.SBX.TrustedSites");
            return MergeLists(trustedSites, trustedSitesHidden, advTrustedSites);
        }

        /// <summary>
        /// Example: NoTrustMode true gives the RedirectTrustedSites value, which may itself be
        /// None; NoTrustMode false gives Some(false); NoTrustMode absent gives None.
        /// </summary>
        private Optional<bool> ReadSecureBrowserRedirectTrustedSites()
        {
            var noTrustMode = ConfigObsLib.GetBoolProperty("Browser.Chrome.NoTrustMode");

            // The RedirectTrustedSites property is only applicable in NoTrustMode.
            if (noTrustMode.GetValueOr(false))
            {
                return ConfigObsLib.GetBoolProperty("Browser.Chrome.NoTrustMode.RedirectTrustedSites");
            }

            // Outside NoTrustMode the result is the NoTrustMode value itself, so redirects are
            // reported as off or unknown, never on.
            return noTrustMode;
        }

        /// <summary>
        /// TrustSites and TrustNetblocks are always reported as read, but Specs stays empty unless
        /// containment is enabled, applies to the intranet, and at least one kind of intranet trust
        /// is on. Any absent property makes the section None.
        /// </summary>
        private Optional<SerializedIntranetSitesV20> GetIntranetSitesV20()
        {
            try
            {
                // Empty by default, so any combination that fails the condition below gives an
                // empty spec list instead of the configured sites.
                var specs = new string[0];

                var containmentEnabled = GetBoolProperty("Containment.Enabled");
                var containmentOnIntranet = GetBoolProperty("Containment.OnIntranet");
                var trustSites = GetBoolProperty("Browser.TrustIntranetSites");
                var trustNetblocks = GetBoolProperty("Browser.TrustIntranetNetblocks");
                if (containmentEnabled && containmentOnIntranet && (trustSites || trustNetblocks))
                {
                    // This fixed spec is added once if absent; List.Contains uses exact,
                    // case-sensitive string comparison, so a differently written equivalent spec
                    // would not prevent the addition.
                    var siteSpecForTrustedIntranet = "*://+";
                    var intranetSitesSpecs = GetStringListProperty("Browser.IntranetSites").ToList();
                    if (!intranetSitesSpecs.Contains(siteSpecForTrustedIntranet))
                    {
                        intranetSitesSpecs.Add(siteSpecForTrustedIntranet);
                    }

                    specs = intranetSitesSpecs.ToArray();
                }

                return new SerializedIntranetSitesV20
                {
                    Specs = specs,
                    TrustSites = trustSites,
                    TrustNetblocks = trustNetblocks
                };
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<SerializedIntranetSitesV20>.None();
            }
        }

        /// <summary>
        /// Every listed property is required: the first absent one makes the whole section None. An
        /// empty cloud URL override is replaced by a built-in default, while an absent override
        /// throws like any other property.
        /// </summary>
        private Optional<SerializedIPConfigV22> GetIdentityProtectionConfigV22()
        {
            try
            {
                var cloudUrl = GetStringProperty("LAVA.Cloud.ServerOverride");
                // Distinguishes present-but-empty, which falls back to the default, from absent,
                // which GetStringProperty already turned into an exception.
                if (string.IsNullOrEmpty(cloudUrl))
                {
                    cloudUrl = "https://threat-cloud.example";
                }

                // Initializer values are evaluated top to bottom, so the first missing property in
                // this list decides where the read stops. CloudAuth falls back to an empty string
                // when no auth parameters can be generated, so it never makes the section None.
                return new SerializedIPConfigV22
                {
                    BlockedInputTypes = GetStringListProperty("Phishing.Extension.Universal.BlockedInputTypes"),
                    BlockedTags = GetStringListProperty("Phishing.Extension.Universal.BlockedElementTags"),
                    AllowUserToEnableInput = GetBoolProperty("Phishing.Extension.Bralara.AllowUserToEnableInput"),
                    CloudAuth = ConfigObsLib.GenerateThreatCloudAuthQueryParams().GetValueOr(""),
                    CloudUrl = cloudUrl,
                    CustomerBecUrl = GetStringProperty("BMS.ServerUrl"),
                    EnableCloudService = GetBoolProperty("LAVA.Cloud"),
                    OperationMode = GetIntProperty("Phishing.Extension.Bralara.OperationMode"),
                    ReportSmartScreen = GetBoolProperty("Phishing.Extension.Bralara.ReportSmartScreen"),
                    TakeScreenshot = GetBoolProperty("Phishing.Extension.Bralara.TakeScreenshot"),
                    OnlyOnPageWithPasswordInput =
                        GetBoolProperty("Phishing.Extension.Universal.OnlyOnPageWithPasswordInput"),
                    OnlyTriggerOnPasswordInput =
                        GetBoolProperty("Phishing.Extension.Universal.OnlyTriggerOnPasswordInput"),
                    SeedFromHistoryThreshold =
                        GetIntProperty("Phishing.Extension.Universal.AutomaticDomainAdditionThreshold"),
                    TreatHttpAsBlocked = GetBoolProperty("Phishing.Extension.Universal.TreatHttpPagesAsBlacklisted"),
                    TreatFileAsBlocked = GetBoolProperty("Phishing.Extension.Universal.TreatFileUrlsAsBlocked"),
                    TrustPagesWithAutofilledPasswords =
                        GetBoolProperty("Phishing.Extension.Universal.TrustPagesWithAutofilledPasswords"),
                    UseLinkAnalysisHeuristic =
                        GetBoolProperty("Phishing.Extension.Universal.UseLinkAnalysisHeuristic"),
                    UserAllowedHosts = GetStringListProperty("Phishing.Extension.Universal.UserWhitelist")
                };
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<SerializedIPConfigV22>.None();
            }
        }

        /// <summary>
        /// The same reads as the V22 reader plus two domain-age-check properties; if any is absent
        /// the section is None.
        /// </summary>
        private Optional<SerializedIPConfigV28> GetIdentityProtectionConfigV28()
        {
            try
            {
                var cloudUrl = GetStringProperty("LAVA.Cloud.ServerOverride");
                if (string.IsNullOrEmpty(cloudUrl))
                {
                    cloudUrl = "https://threat-cloud.example";
                }

                return new SerializedIPConfigV28
                {
                    BlockedInputTypes = GetStringListProperty("Phishing.Extension.Universal.BlockedInputTypes"),
                    BlockedTags = GetStringListProperty("Phishing.Extension.Universal.BlockedElementTags"),
                    AllowUserToEnableInput = GetBoolProperty("Phishing.Extension.Bralara.AllowUserToEnableInput"),
                    CloudAuth = ConfigObsLib.GenerateThreatCloudAuthQueryParams().GetValueOr(""),
                    CloudUrl = cloudUrl,
                    CustomerBecUrl = GetStringProperty("BMS.ServerUrl"),
                    EnableCloudService = GetBoolProperty("LAVA.Cloud"),
                    OperationMode = GetIntProperty("Phishing.Extension.Bralara.OperationMode"),
                    ReportSmartScreen = GetBoolProperty("Phishing.Extension.Bralara.ReportSmartScreen"),
                    TakeScreenshot = GetBoolProperty("Phishing.Extension.Bralara.TakeScreenshot"),
                    OnlyOnPageWithPasswordInput =
                        GetBoolProperty("Phishing.Extension.Universal.OnlyOnPageWithPasswordInput"),
                    OnlyTriggerOnPasswordInput =
                        GetBoolProperty("Phishing.Extension.Universal.OnlyTriggerOnPasswordInput"),
                    SeedFromHistoryThreshold =
                        GetIntProperty("Phishing.Extension.Universal.AutomaticDomainAdditionThreshold"),
                    TreatHttpAsBlocked = GetBoolProperty("Phishing.Extension.Universal.TreatHttpPagesAsBlacklisted"),
                    TreatFileAsBlocked = GetBoolProperty("Phishing.Extension.Universal.TreatFileUrlsAsBlocked"),
                    TrustPagesWithAutofilledPasswords =
                        GetBoolProperty("Phishing.Extension.Universal.TrustPagesWithAutofilledPasswords"),
                    UseLinkAnalysisHeuristic =
                        GetBoolProperty("Phishing.Extension.Universal.UseLinkAnalysisHeuristic"),
                    UserAllowedHosts = GetStringListProperty("Phishing.Extension.Universal.UserWhitelist"),
                    DomainAgeCheckEnabled = GetBoolProperty("Phishing.DomainAgeCheck.Enabled"),
                    DomainAgeCheckMinDays = GetIntProperty("Phishing.DomainAgeCheck.MinDays")
                };
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<SerializedIPConfigV28>.None();
            }
        }

        /// <summary>
        /// Copies every V28 field and adds TreatFileUrlsAsTrusted. It makes its own
        /// GetIdentityProtectionConfigV28 call, so the V28 properties are read again.
        /// </summary>
        private Optional<SerializedIPConfigV33> GetIdentityProtectionConfigV33()
        {
            try
            {
                // If the V28 read is None, the lambda never runs and TreatFileUrlsAsTrusted is not
                // read; if V28 is present and that property is absent, the throw is caught below
                // and gives None.
                return GetIdentityProtectionConfigV28().Map(configV28 => new SerializedIPConfigV33
                {
                    BlockedInputTypes = configV28.BlockedInputTypes,
                    BlockedTags = configV28.BlockedTags,
                    AllowUserToEnableInput = configV28.AllowUserToEnableInput,
                    CloudAuth = configV28.CloudAuth,
                    CloudUrl = configV28.CloudUrl,
                    CustomerBecUrl = configV28.CustomerBecUrl,
                    EnableCloudService = configV28.EnableCloudService,
                    OperationMode = configV28.OperationMode,
                    ReportSmartScreen = configV28.ReportSmartScreen,
                    TakeScreenshot = configV28.TakeScreenshot,
                    OnlyOnPageWithPasswordInput = configV28.OnlyOnPageWithPasswordInput,
                    OnlyTriggerOnPasswordInput = configV28.OnlyTriggerOnPasswordInput,
                    SeedFromHistoryThreshold = configV28.SeedFromHistoryThreshold,
                    TreatHttpAsBlocked = configV28.TreatHttpAsBlocked,
                    TreatFileAsBlocked = configV28.TreatFileAsBlocked,
                    TrustPagesWithAutofilledPasswords = configV28.TrustPagesWithAutofilledPasswords,
                    UseLinkAnalysisHeuristic = configV28.UseLinkAnalysisHeuristic,
                    UserAllowedHosts = configV28.UserAllowedHosts,
                    DomainAgeCheckEnabled = configV28.DomainAgeCheckEnabled,
                    DomainAgeCheckMinDays = configV28.DomainAgeCheckMinDays,
                    TreatFileUrlsAsTrusted = GetBoolProperty("Phishing.Extension.Universal.TreatFileUrlsAsTrusted")
                });
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                return Optional<SerializedIPConfigV33>.None();
            }
        }

        // Reads a BralaraConfigData object. Throws an exception if reading
        // the config failed
        private ConfigData ReadBralaraConfigData()
        {
            // Each section is read independently, so a None in one section does not affect the
            // others, except along the chained V11, V12, V14, V21 and V22 versions and the V7 to
            // V12 new-tab URLs.
            var isEnabledV1 = ReadIsEnabledV1();
            // This chain starts from the ungated V11 reader, unlike isEnabledV1 above.
            var isEnabledV11 = ReadIsEnabledV11();
            var isEnabledV12 = ReadIsEnabledV12(isEnabledV11);
            var isEnabledV14 = ReadIsEnabledV14(isEnabledV12);
            var isEnabledV21 = ReadIsEnabledV21(isEnabledV14);
            var isEnabledV22 = ReadIsEnabledV22(isEnabledV21);
            var phishingSourceSites = ReadBralaraPhishingSourceSites();
            var phishingNavSequences = ReadBralaraPhishingNavigationSequences();
            var trustedSites = ReadTrustedSites();
            var untrustedSites = ConfigObsLib.GetStringListProperty("Browser.SBX.UntrustedSites");
            var userTrustedOrigins = ConfigObsLib.GetStringListProperty("Browser.SBX.State.UserTrustedOrigins");
            var userUntrustedOrigins = ConfigObsLib.GetStringListProperty("Browser.SBX.State.UserUntrustedOrigins");
            var openPhishingInSecureBrowser =
                ConfigObsLib.GetBoolProperty("Browser.SBX.OpenPhishingLinksInSecureBrowser");
            var prioritiseTrustedSites =
                ConfigObsLib.GetBoolProperty("Advanced.Browser.SBX.PrioritiseTrustedSites");
            var promptForUncategorized =
                ConfigObsLib.GetBoolProperty("Advanced.Browser.SBX.PromptForUncategorized");
            var intranetSitesV20 = GetIntranetSitesV20();
            var protectLinks = ConfigObsLib.GetBoolProperty("Browser.SBX.Protect.Links");
            var protectFileURLs = ConfigObsLib.GetBoolProperty("Browser.SBX.Protect.FileURLs");
            var protectPDFs = ConfigObsLib.GetBoolProperty("Browser.SBX.Protect.PDFs");
            // These two Optionals are always None here, because the property store does not
            // provide them.
            var waitForDebugger = Optional<bool>.None();
            var newTabPageUrlsV7 = ReadBralaraNewTabPageUrlsV7();
            var newTabPageUrlsV12 = ReadBralaraNewTabPageUrlsV12(newTabPageUrlsV7);
            var blockedPageLearnMoreUrl = ConfigObsLib.GetStringProperty("Browser.SBX.BlockedPage.LearnMoreURL");
            var becomeUnresponsive = Optional<bool>.None();
            var sabSecureBrowserRedirectTrustedSites = ReadSecureBrowserRedirectTrustedSites();
            var sureClickStatus = ReadSureClickStatus();
            var closeLaunchedPageTabs = ConfigObsLib.GetBoolProperty("Browser.SBX.CloseLaunchedPageTabs");
            // Each identity-protection version is built by its own call, so the V28 and V33
            // properties are each fetched separately.
            var identityProtectionConfigV22 = GetIdentityProtectionConfigV22();
            var identityProtectionConfigV28 = GetIdentityProtectionConfigV28();
            var identityProtectionConfigV33 = GetIdentityProtectionConfigV33();

            // The URL-filtering values are passed on as raw Optionals; an absent property stays
            // None rather than aborting anything.
            var ufBlockedCategories = ConfigObsLib.GetStringListProperty("URLFiltering.BlockedCategories");
            var ufDomainAgeCheckEnabled = ConfigObsLib.GetBoolProperty("URLFiltering.DomainAgeCheck.Enabled");
            var ufDomainAgeCheckMinDays = ConfigObsLib.GetIntProperty("URLFiltering.DomainAgeCheck.MinDays");
            var ufStatusCodeCheckEnabled = ConfigObsLib.GetBoolProperty("URLFiltering.StatusCodeCheck.Enabled");
            // ConfigData takes these arguments by position, so their order must match its
            // constructor's parameters exactly or values land in the wrong fields.
            return new ConfigData(isEnabledV1, isEnabledV11, isEnabledV12, isEnabledV14, isEnabledV21, isEnabledV22,
                phishingSourceSites, phishingNavSequences, trustedSites, untrustedSites, userTrustedOrigins,
                userUntrustedOrigins, openPhishingInSecureBrowser, prioritiseTrustedSites,
                promptForUncategorized, intranetSitesV20, protectLinks, protectFileURLs, protectPDFs, waitForDebugger,
                newTabPageUrlsV7, newTabPageUrlsV12, blockedPageLearnMoreUrl, becomeUnresponsive,
                sabSecureBrowserRedirectTrustedSites, sureClickStatus, closeLaunchedPageTabs,
                identityProtectionConfigV22, identityProtectionConfigV28, identityProtectionConfigV33,
                ufBlockedCategories, ufDomainAgeCheckEnabled, ufDomainAgeCheckMinDays, ufStatusCodeCheckEnabled);
        }

        // Attempts to read a config from the JSON file at |path|. Throws an
        // exception if reading the config failed.
        private Pair<ConfigData, bool> TryReadConfig(string path)
        {
            try
            {
                return ReadConfigData(path);
            }
            catch (Exception e)
            {
                var msg = $"Failed to read config from path: {path}";
                LogUtils.LogError(msg, e);
                throw new ConfigException(msg, e);
            }
        }

        // Reads a ConfigData from the JSON file at |path|
        //
        // May throw IOError if we cannot read file.
        // May throw Json parse exceptions if this file is not valid json.
        private Pair<ConfigData, bool> ReadConfigData(string path)
        {
            using (var reader = File.OpenText(path))
            {
                var root = JToken.ReadFrom(new JsonTextReader(reader));
                var isEnabledV1 =
                    JsonUtils.TryReadField(root, "isEnabledV1",
                        JsonUtils.ReadIsEnabledDataV1);
                var isEnabledV11 =
                    JsonUtils.TryReadField(root, "isEnabledV11",
                        JsonUtils.ReadIsEnabledDataV1);
                var isEnabledV12 =
                    JsonUtils.TryReadField(root, "isEnabledV12",
                        JsonUtils.ReadIsEnabledDataV12);
                var isEnabledV14 =
                    JsonUtils.TryReadField(root, "isEnabledV14",
                        JsonUtils.ReadIsEnabledDataV14);
                var isEnabledV21 =
                    JsonUtils.TryReadField(root, "isEnabledV21",
                        JsonUtils.ReadIsEnabledDataV21);
                var isEnabledV22 =
                    JsonUtils.TryReadField(root, "isEnabledV22",
                        JsonUtils.ReadIsEnabledDataV22);
                var phishingSourceSites =
                    JsonUtils.TryReadField(root, "phishingSourceSites",
                        JsonUtils.ReadPhishingSourceSites);
                var phishingNavSequences =
                    JsonUtils.TryReadField(root, "phishingNavigationSequences",
                        JsonUtils.ReadPhishingNavigationSequences);
                var trustedSites = JsonUtils.TryReadField(root, "trustedSites", JsonUtils.ReadStringArrayField);
                var untrustedSites = JsonUtils.TryReadField(root, "untrustedSites", JsonUtils.ReadStringArrayField);
                var userTrustedOrigins = Optional<string[]>.None();
                var userUntrustedOrigins = Optional<string[]>.None();
                var openPhishingLinksInSecureBrowser =
                    JsonUtils.TryReadField(root, "openPhishingLinksInSecureBrowser", JsonUtils.ReadBoolField);
                var prioritiseTrustedSites =
                    JsonUtils.TryReadField(root, "prioritiseTrustedSites", JsonUtils.ReadBoolField);
                var promptForUncategorized =
                    JsonUtils.TryReadField(root, "promptForUncategorized", JsonUtils.ReadBoolField);
                var useBralaraConfig = JsonUtils.TryReadField(root, "useBralaraConfig", JsonUtils.ReadBoolField);
                var intranetSitesV20 =
                    JsonUtils.TryReadField(root, "intransetSitesV20", JsonUtils.ReadIntranetSitesV20);
                var protectLinks = JsonUtils.TryReadField(root, "protectLinks", JsonUtils.ReadBoolField);
                var protectFileURLs = JsonUtils.TryReadField(root, "protectFileURLs", JsonUtils.ReadBoolField);
                var protectPDFs = JsonUtils.TryReadField(root, "protectPDFs", JsonUtils.ReadBoolField);
                var waitForDebugger = JsonUtils.TryReadField(root, "waitForDebugger", JsonUtils.ReadBoolField);
                var newTabPageUrlsV7 = JsonUtils.TryReadField(root, "newTabPageUrlsV7", JsonUtils.ReadNewTabPageUrlsV7);
                var newTabPageUrlsV12 =
                    JsonUtils.TryReadField(root, "newTabPageUrlsV12", JsonUtils.ReadNewTabPageUrlsV12);
                var blockedPageLearnMoreUrl =
                    JsonUtils.TryReadField(root, "blockedPageLearnMoreURL", JsonUtils.ReadStringField);
                var becomeUnresponsive = JsonUtils.TryReadField(root, "becomeUnresponsive", JsonUtils.ReadBoolField);
                var sabSecureBrowserRedirectTrustedSites = JsonUtils.TryReadField(root,
                    "secureBrowserRedirectTrustedSites", JsonUtils.ReadBoolField);
                var sureClickStatus =
                    JsonUtils.TryReadField(root, "sureClickStatus", JsonUtils.ReadEnumField<ConfigChangedV11Message.SureClickStatuses>);
                var closeLaunchedPageTabs =
                    JsonUtils.TryReadField(root, "closeLaunchedPageTabs", JsonUtils.ReadBoolField);
                var identityProtectionConfigV22 =
                    JsonUtils.TryReadField(root, "identityProtectionConfigV22", JsonUtils.ReadIPConfigV22);
                var identityProtectionConfigV28 =
                    JsonUtils.TryReadField(root, "identityProtectionConfigV28", JsonUtils.ReadIPConfigV28);
                var identityProtectionConfigV33 =
                    JsonUtils.TryReadField(root, "identityProtectionConfigV33", JsonUtils.ReadIPConfigV33);

                var ufBlockedCategories = JsonUtils.TryReadField(root, "ufBlockedCategories", JsonUtils.ReadStringArrayField);
                var ufDomainAgeCheckEnabled = JsonUtils.TryReadField(root, "ufDomainAgeCheckEnabled", JsonUtils.ReadBoolField);
                var ufDomainAgeCheckMinDays = JsonUtils.TryReadField(root, "ufDomainAgeCheckMinDays", JsonUtils.ReadIntField);
                var ufStatusCodeCheckEnabled = JsonUtils.TryReadField(root, "ufStatusCodeCheckEnabled", JsonUtils.ReadBoolField);

                var configData = new ConfigData(
                    isEnabledV1,
                    isEnabledV11,
                    isEnabledV12,
                    isEnabledV14,
                    isEnabledV21,
                    isEnabledV22,
                    phishingSourceSites,
                    phishingNavSequences,
                    trustedSites,
                    untrustedSites,
                    userTrustedOrigins,
                    userUntrustedOrigins,
                    openPhishingLinksInSecureBrowser,
                    prioritiseTrustedSites,
                    promptForUncategorized,
                    intranetSitesV20,
                    protectLinks,
                    protectFileURLs,
                    protectPDFs,
                    waitForDebugger,
                    newTabPageUrlsV7,
                    newTabPageUrlsV12,
                    blockedPageLearnMoreUrl,
                    becomeUnresponsive,
                    sabSecureBrowserRedirectTrustedSites,
                    sureClickStatus,
                    closeLaunchedPageTabs,
                    identityProtectionConfigV22,
                    identityProtectionConfigV28,
                    identityProtectionConfigV33,
                    ufBlockedCategories,
                    ufDomainAgeCheckEnabled,
                    ufDomainAgeCheckMinDays,
                    ufStatusCodeCheckEnabled);
                return new Pair<ConfigData, bool>(configData, useBralaraConfig.GetValueOr(true));
            }
        }
    }
}
