/*
 * Defines JSON messages that request a browser launch or a configuration, push configuration and
 * reputation data, add or clear user trusted and untrusted origins, report errors and dormant
 * state, and query file URL trust and enabled features. Most classes pair a constructor taking
 * plain values with one that reads the same values from a JToken payload, and an EncodePayload
 * override that writes them back under the same keys. Each class also overrides DoHandleMessage so
 * that passing `this` to the IMessageHandler picks the overload for that concrete type. The
 * ConfigChanged classes form a chain, V1 to V3 to V4 to V5, where each version calls its base and
 * then reads or writes one extra field.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Utils;


namespace WeldeLio
{
    /// <summary>
    /// Request carrying an integer id and a URL string; the response class below uses the same "id"
    /// and "urlSpec" keys.
    /// </summary>
    public class LaunchBrowserRequestV1Message : Message
    {
        /// <summary>
        /// The type tag tells the receiving side which class to build from the payload, so it must
        /// stay unique to this class.
        /// </summary>
        public override Message.Types MessageType => Message.Types.LaunchBrowserRequestV1;

        public int Id { get; }
        public string UrlSpec { get; }

        public LaunchBrowserRequestV1Message(int id, string urlSpec)
        {
            Id = id;
            UrlSpec = urlSpec;
        }

        /// <summary>
        /// Chains to the value constructor, so decoding and direct construction end up in the same
        /// state; the keys read here must match those written in EncodePayload.
        /// </summary>
        public LaunchBrowserRequestV1Message(JToken payload) : this(
            JsonUtils.ReadIntField(payload, "id"),
            JsonUtils.ReadStringField(payload, "urlSpec")
        )
        {
        }

        /// <summary>
        /// Writes the two keys read by the JToken constructor, so encoding and then decoding gives
        /// back the same Id and UrlSpec.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, "id", Id);
            JsonUtils.WriteField(payload, "urlSpec", UrlSpec);
        }

        /// <summary>
        /// `this` has this class as its static type here, so the compiler binds the HandleMessage
        /// overload for LaunchBrowserRequestV1Message; the same pattern repeats in every class
        /// below.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }

    /// <summary>
    /// Reply to a launch request: it repeats the url and id and adds whether the launch happened.
    /// </summary>
    public class LaunchBrowserResponseV1Message : Message
    {
        public override Message.Types MessageType => Message.Types.LaunchBrowserResponseV1;

        public string UrlSpec { get; }
        public int Id { get; }

        public bool DidLaunch {get; }

        /// <summary>
        /// Parameters come in the order urlSpec, id, didLaunch, unlike the request, which takes id
        /// first; the JToken constructor below passes its reads in this order.
        /// </summary>
        public LaunchBrowserResponseV1Message(string urlSpec, int id, bool didLaunch)
        {
            UrlSpec = urlSpec;
            Id = id;
            DidLaunch = didLaunch;
        }

        /// <summary>
        /// Reads "urlSpec", "id" and "didLaunch" and hands them positionally to the value
        /// constructor.
        /// </summary>
        public LaunchBrowserResponseV1Message(JToken payload) : this(
            JsonUtils.ReadStringField(payload, "urlSpec"),
            JsonUtils.ReadIntField(payload, "id"),
            JsonUtils.ReadBoolField(payload, "didLaunch")
        )
        {
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Writes the same three keys the JToken constructor reads, so a round trip keeps all three
        /// values.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, "urlSpec", UrlSpec);
            JsonUtils.WriteField(payload, "id", Id);
            JsonUtils.WriteField(payload, "didLaunch", DidLaunch);
        }
    }

    /// <summary>
    /// Shared key names for ConfigRequestV1Message; both its reading constructor and EncodePayload
    /// use them, so renaming one constant changes both sides together.
    /// </summary>
    internal class ConfigFields
    {
        public const string PhishingSourceSitesVersion = "phishingSourceSitesVersion";
        public const string PhishingNavigationSequencesVersion = "phishingNavigationSequencesVersion";
        public const string BrowserInfo = "browserInfo";
    }

    /// <summary>
    /// Request for configuration that carries two integer version numbers and a BrowserInfo object.
    /// </summary>
    public class ConfigRequestV1Message : Message
    {
        public override Message.Types MessageType => Message.Types.ConfigRequestV1;

        public int PhishingSourceSitesVersion { get; }
        public int PhishingNavigationSequencesVersion { get; }
        public BrowserInfo BrowserInfo { get; }
        public ConfigRequestV1Message(int phishingSourceSitesVersion, int phishingNavigationSequencesVersion, BrowserInfo browserInfo) : base()
        {
            PhishingSourceSitesVersion = phishingSourceSitesVersion;
            PhishingNavigationSequencesVersion = phishingNavigationSequencesVersion;
            BrowserInfo = browserInfo;
        }
        /// <summary>
        /// The browser info is read with the dedicated ReadBrowserInfo helper rather than a plain
        /// field reader, because it is a structured object and not a single value.
        /// </summary>
        public ConfigRequestV1Message(JToken payload) : this(
            JsonUtils.ReadIntField(payload, ConfigFields.PhishingSourceSitesVersion),
            JsonUtils.ReadIntField(payload, ConfigFields.PhishingNavigationSequencesVersion),
            JsonUtils.ReadBrowserInfo(payload, ConfigFields.BrowserInfo)
        )
        {
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, ConfigFields.PhishingSourceSitesVersion, PhishingSourceSitesVersion);
            JsonUtils.WriteField(payload, ConfigFields.PhishingNavigationSequencesVersion, PhishingNavigationSequencesVersion);
            // BrowserInfo is written by assigning its own Serialize() result straight into the
            // payload, not through WriteField; the decoding side reads that same key with
            // ReadBrowserInfo.
            payload[ConfigFields.BrowserInfo] = BrowserInfo.Serialize();
        }
    }

    /// <summary>
    /// Full configuration snapshot. It is also the base of the V3, V4 and V5 versions, which reuse
    /// its fields, its constructors and its EncodePayload.
    /// </summary>
    public class ConfigChangedV1Message : Message
    {
        /// <summary>
        /// The key constants are protected so the derived ConfigChanged versions can see them;
        /// changing one changes the wire key for every version.
        /// </summary>
        protected const string isEnabledFieldName = "isEnabled";
        protected const string blockedPageStringsFieldName = "blockedPageStrings";
        protected const string phishingSourceSitesFieldName = "phishingSourceSites";
        protected const string phishingNavigationSequencesFieldName = "phishingNavigationSequences";
        protected const string trustedSitesFieldName = "trustedSites";
        protected const string untrustedSitesFieldName = "untrustedSites";
        protected const string userTrustedOriginsFieldName = "userTrustedOrigins";
        protected const string userUntrustedOriginsFieldName = "userUntrustedOrigins";
        protected const string openPhishingLinksInSecureBrowserFieldName = "openPhishingLinksInSecureBrowser";

        public override Message.Types MessageType => Message.Types.ConfigChangedV1;

        /// <summary>
        /// The four JObject properties are stored and re-emitted as given, without looking inside
        /// them, so their inner structure is defined by whoever builds or consumes them.
        /// </summary>
        public JObject IsEnabled { get; }
        public JObject BlockedPageStrings { get; }
        public JObject PhishingSourceSites { get; }
        public JObject PhishingNavigationSequences { get; }
        public string[] TrustedSites { get; }
        public string[] UntrustedSites { get; }
        public string[] UserTrustedOrigins { get; }
        public string[] UserUntrustedOrigins { get; }
        public bool OpenPhishingLinksInSecureBrowser { get; }

        /// <summary>
        /// Takes the nine values in a fixed order that each derived version repeats and then
        /// extends with its own trailing parameters.
        /// </summary>
        public ConfigChangedV1Message(JObject isEnabled, JObject blockedPageStrings, JObject phishingSourceSites, JObject phishingNavigationSequences,
                                      string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
                                      bool openPhishingLinksInSecureBrowser)
        {
            IsEnabled = isEnabled;
            BlockedPageStrings = blockedPageStrings;
            PhishingSourceSites = phishingSourceSites;
            PhishingNavigationSequences = phishingNavigationSequences;
            TrustedSites = trustedSites;
            UntrustedSites = untrustedSites;
            UserTrustedOrigins = userTrustedOrigins;
            UserUntrustedOrigins = userUntrustedOrigins;
            OpenPhishingLinksInSecureBrowser = openPhishingLinksInSecureBrowser;
        }

        /// <summary>
        /// Every field except blockedPageStrings is read with a plain field reader; only that one
        /// is read through TryReadField with a fallback.
        /// </summary>
        public ConfigChangedV1Message(JToken payload)
        {
            IsEnabled = JsonUtils.ReadObjectField(payload, isEnabledFieldName);
            PhishingSourceSites = JsonUtils.ReadObjectField(payload, phishingSourceSitesFieldName);
            PhishingNavigationSequences = JsonUtils.ReadObjectField(payload, phishingNavigationSequencesFieldName);
            TrustedSites = JsonUtils.ReadStringArrayField(payload, trustedSitesFieldName);
            UntrustedSites = JsonUtils.ReadStringArrayField(payload, untrustedSitesFieldName);
            UserTrustedOrigins = JsonUtils.ReadStringArrayField(payload, userTrustedOriginsFieldName);
            UserUntrustedOrigins = JsonUtils.ReadStringArrayField(payload, userUntrustedOriginsFieldName);
            OpenPhishingLinksInSecureBrowser = JsonUtils.ReadBoolField(payload, openPhishingLinksInSecureBrowserFieldName);

            // When TryReadField yields no value for "blockedPageStrings", the property becomes a
            // new empty JObject rather than null, so code that reads BlockedPageStrings always
            // gets an object back.
            BlockedPageStrings = JsonUtils.TryReadField(payload, blockedPageStringsFieldName, JsonUtils.ReadObjectField).
                GetValueOr(new JObject());
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Always writes all nine keys, including blockedPageStrings; when that field was absent on
        /// input, a re-encoded message now carries an empty object under it.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, isEnabledFieldName, IsEnabled);
            JsonUtils.WriteField(payload, blockedPageStringsFieldName, BlockedPageStrings);
            JsonUtils.WriteField(payload, phishingSourceSitesFieldName, PhishingSourceSites);
            JsonUtils.WriteField(payload, phishingNavigationSequencesFieldName, PhishingNavigationSequences);
            JsonUtils.WriteField(payload, trustedSitesFieldName, TrustedSites);
            JsonUtils.WriteField(payload, untrustedSitesFieldName, UntrustedSites);
            JsonUtils.WriteField(payload, userTrustedOriginsFieldName, UserTrustedOrigins);
            JsonUtils.WriteField(payload, userUntrustedOriginsFieldName, UserUntrustedOrigins);
            JsonUtils.WriteField(payload, openPhishingLinksInSecureBrowserFieldName, OpenPhishingLinksInSecureBrowser);
        }
    }

    /// <summary>
    /// Carries a list of (string, ulong) pairs together with an index and a total, which are read
    /// and written as plain integers; this class does not check how the two relate.
    /// </summary>
    public class ReputationChangedV3Message : Message
    {
        protected const string indexFieldName = "index";
        protected const string totalFieldName = "total";
        protected const string reputableSitesFieldName = "reputableSites";

        public override Message.Types MessageType => Message.Types.ReputationChangedV3;

        public int Index { get; }
        public int Total { get; }
        /// <summary>
        /// Each pair's First is the string and its Second the unsigned number; on the wire every
        /// pair is a two-element JSON array.
        /// </summary>
        public Pair<string, ulong>[] ReputableSites { get; }

        public ReputationChangedV3Message(int index, int total, Pair<string, ulong>[] reputableSites)
        {
            Index = index;
            Total = total;
            ReputableSites = reputableSites;
        }

        /// <summary>
        /// Decodes the "reputableSites" array element by element; any element of the wrong shape
        /// stops the whole decode with an InvalidCastException.
        /// </summary>
        public ReputationChangedV3Message(JToken payload)
        {
            Index = JsonUtils.ReadIntField(payload, indexFieldName);
            Total = JsonUtils.ReadIntField(payload, totalFieldName);
            ReputableSites = JsonUtils.ReadArrayField(payload, reputableSitesFieldName).Select(fieldValue =>
            {
                // Each entry must itself be a JSON array; an object or scalar in the list is
                // rejected here.
                if(!JsonUtils.IsArray(fieldValue))
                {
                    throw new System.InvalidCastException();
                }

                // The first element must be a string; an empty inner array makes ElementAt throw
                // ArgumentOutOfRangeException before this type check runs.
                JToken firstElement = fieldValue.ElementAt(0);
                if(!JsonUtils.IsString(firstElement))
                {
                    throw new System.InvalidCastException();
                }

                // The second element must pass IsInt; any elements after the second are ignored.
                JToken secondElement = fieldValue.ElementAt(1);
                if(!JsonUtils.IsInt(secondElement))
                {
                    throw new System.InvalidCastException();
                }
                // Example: the entry ["a.test", 5] becomes Pair("a.test", 5UL).
                return new Pair<string, ulong>(firstElement.ToObject<string>(), secondElement.ToObject<ulong>());
            }).ToArray();
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, indexFieldName, Index);
            JsonUtils.WriteField(payload, totalFieldName, Total);
            // Turns each pair back into a two-element array [First, Second], the same shape the
            // JToken constructor accepts.
            JsonUtils.WriteField(payload, reputableSitesFieldName,
                ReputableSites.Select(p => new object[] { p.First, p.Second }));
        }

        /// <summary>
        /// Adjusts only the string form of the message, not the encoded payload: after the base
        /// method runs, a non-empty site list is replaced by a one-element array holding "...".
        /// </summary>
        protected override void EncodeStringRepresentation(JToken encodedMessage)
        {
            base.EncodeStringRepresentation(encodedMessage);

            // Example: a list of 3000 pairs shows as ["..."], while an empty list is left as it
            // is.
            if (encodedMessage[PayloadFieldName][reputableSitesFieldName].Count() > 0)
            {
                var reputableSites = new JArray();
                reputableSites.Add(JToken.FromObject("..."));
                encodedMessage[PayloadFieldName][reputableSitesFieldName] = reputableSites;
            }
        }
    }

    /// <summary>
    /// Shared base for messages that carry only an origin string under the "origin" key; subclasses
    /// add their type tag and handler dispatch.
    /// </summary>
    public abstract class AddUserOriginMessage : Message
    {
        protected const string originFieldName = "origin";

        public string Origin { get; }

        public AddUserOriginMessage(string origin)
        {
            Origin = origin;
        }

        public AddUserOriginMessage(JToken payload)
        {
            Origin = JsonUtils.ReadStringField(payload, originFieldName);
        }

        /// <summary>
        /// Writes only "origin", the one key the JToken constructor reads.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, originFieldName, Origin);
        }
    }

    /// <summary>
    /// Identical to the untrusted variant except for its MessageType and the handler overload it
    /// selects.
    /// </summary>
    public class AddUserTrustedOriginV1Message : AddUserOriginMessage
    {
        public AddUserTrustedOriginV1Message(string origin) : base(origin) { }
        public AddUserTrustedOriginV1Message(JToken payload) : base(payload) { }

        public override Message.Types MessageType => Message.Types.AddUserTrustedOriginV1;

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }

    /// <summary>
    /// Same payload as the trusted variant; only the type tag and the handler overload differ.
    /// </summary>
    public class AddUserUntrustedOriginV1Message : AddUserOriginMessage
    {
        public AddUserUntrustedOriginV1Message(string origin) : base(origin) { }
        public AddUserUntrustedOriginV1Message(JToken payload) : base(payload) { }

        public override Message.Types MessageType => Message.Types.AddUserUntrustedOriginV1;

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }

    /// <summary>
    /// Error report made of an error category of type ChragError and a text message; this class has
    /// only a value constructor, so it is built from values and encoded.
    /// </summary>
    public class HelperErrorV1Message : Message
    {
        protected const string errorTypeFieldName = "errorType";
        protected const string errorMessageFieldName = "errorMessage";

        public override Message.Types MessageType => Message.Types.HelperErrorV1;

        public ChragError ErrorType { get; }
        public string ErrorMessage { get; }

        public HelperErrorV1Message(ChragError errorType, string errorMessage)
        {
            ErrorType = errorType;
            ErrorMessage = errorMessage;
        }

        protected override void EncodePayload(JObject payload)
        {
            // The enum value is passed to WriteField directly, so whether it appears on the wire
            // as a name or a number depends on JsonUtils.
            JsonUtils.WriteField(payload, errorTypeFieldName, ErrorType);
            JsonUtils.WriteField(payload, errorMessageFieldName, ErrorMessage);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

    }

    /// <summary>
    /// Carries a single boolean under "isDormant".
    /// </summary>
    public class DormantStateChangedV1Message : Message
    {
        protected const string isDormantFieldName = "isDormant";

        public override Message.Types MessageType => Message.Types.DormantStateChangedV1;

        public bool IsDormant { get; }

        public DormantStateChangedV1Message(bool isDormant)
        {
            IsDormant = isDormant;
        }

        public DormantStateChangedV1Message(JToken payload)
        {
            IsDormant = JsonUtils.ReadBoolField(payload, isDormantFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, isDormantFieldName, IsDormant);
        }
    }

    /// <summary>
    /// Asks whether a file URL is trusted; the value constructor's urlSpec parameter is stored as
    /// FileUrlSpec and written under "fileUrlSpec".
    /// </summary>
    public class IsFileUrlTrustedRequestV1Message : Message
    {
        protected const string idFieldName = "id";
        protected const string fileUrlSpecFieldName = "fileUrlSpec";

        public int Id { get; }
        public string FileUrlSpec { get; }

        public override Message.Types MessageType => Message.Types.IsFileURLTrustedRequestV1;

        public IsFileUrlTrustedRequestV1Message(int id, string urlSpec)
        {
            Id = id;
            FileUrlSpec = urlSpec;
        }

        public IsFileUrlTrustedRequestV1Message(JToken payload)
        {
            Id = JsonUtils.ReadIntField(payload, idFieldName);
            FileUrlSpec = JsonUtils.ReadStringField(payload, fileUrlSpecFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, idFieldName, Id);
            JsonUtils.WriteField(payload, fileUrlSpecFieldName, FileUrlSpec);
        }
    }

    /// <summary>
    /// Answer to the file URL query: it repeats the id and the URL under the request's keys and
    /// adds "isTrusted".
    /// </summary>
    public class IsFileUrlTrustedResponseV1Message : Message
    {
        protected const string idFieldName = "id";
        protected const string fileUrlSpecFieldName = "fileUrlSpec";
        protected const string isTrustedFieldName = "isTrusted";

        public int Id { get; }
        public string FileUrlSpec { get; }
        public bool IsTrusted { get; }

        public override Message.Types MessageType => Message.Types.IsFileURLTrustedResponseV1;

        public IsFileUrlTrustedResponseV1Message(int id, string fileUrlSpec, bool isTrusted)
        {
            Id = id;
            FileUrlSpec = fileUrlSpec;
            IsTrusted = isTrusted;
        }

        /// <summary>
        /// All three fields are read with plain field readers and none of them has a fallback
        /// value.
        /// </summary>
        public IsFileUrlTrustedResponseV1Message(JToken payload)
        {
            Id = JsonUtils.ReadIntField(payload, idFieldName);
            FileUrlSpec = JsonUtils.ReadStringField(payload, fileUrlSpecFieldName);
            IsTrusted = JsonUtils.ReadBoolField(payload, isTrustedFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, idFieldName, Id);
            JsonUtils.WriteField(payload, fileUrlSpecFieldName, FileUrlSpec);
            JsonUtils.WriteField(payload, isTrustedFieldName, IsTrusted);
        }
    }

    /// <summary>
    /// Message with no payload fields: the JToken constructor ignores its argument and
    /// EncodePayload writes nothing.
    /// </summary>
    public class ClearRememberedDecisionsV1Message : Message
    {
        public override Message.Types MessageType => Message.Types.ClearRememberedDecisionsV1;

        public ClearRememberedDecisionsV1Message()
        {
        }

        /// <summary>
        /// Accepts and ignores the payload, which gives this class the same JToken-constructor
        /// shape as the others.
        /// </summary>
        public ClearRememberedDecisionsV1Message(JToken payload)
        {
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
        }
    }

    /// <summary>
    /// Request for the enabled feature flags, with an integer id and a respondImmediately flag.
    /// </summary>
    public class EnabledFeaturesRequestV2 : Message
    {
        protected const string idFieldName = "id";
        protected const string respondImmediatelyFieldName = "respondImmediately";

        public override Message.Types MessageType => Message.Types.EnabledFeaturesRequestV2;

        public int Id { get; }
        public bool RespondImmediately { get; }

        public EnabledFeaturesRequestV2(int id, bool respondImmediately)
        {
            Id = id;
            RespondImmediately = respondImmediately;
        }

        public EnabledFeaturesRequestV2(JToken payload)
        {
            Id = JsonUtils.ReadIntField(payload, idFieldName);
            RespondImmediately = JsonUtils.ReadBoolField(payload, respondImmediatelyFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, idFieldName, Id);
            JsonUtils.WriteField(payload, respondImmediatelyFieldName, RespondImmediately);
        }
    }

    /// <summary>
    /// Response with the id and four feature flags, each read and written under its own key.
    /// </summary>
    public class EnabledFeaturesResponseV2 : Message
    {
        protected const string idFieldName = "id";
        protected const string linkProtectionFieldName = "linkProtection";
        protected const string fileURLProtectionFieldName = "fileURLProtection";
        protected const string pdfProtectionFieldName = "pdfProtection";
        protected const string downloadProtectionFieldName = "downloadProtection";

        public override Message.Types MessageType => Message.Types.EnabledFeaturesResponseV2;

        public int Id { get; }
        public bool LinkProtection { get; }
        public bool FileURLProtection { get; }
        public bool PDFProtection { get; }
        public bool DownloadProtection { get; }

        public EnabledFeaturesResponseV2(int id, bool linkProtection, bool fileURLProtection, bool pdfProtection, bool downloadProtection)
        {
            Id = id;
            LinkProtection = linkProtection;
            FileURLProtection = fileURLProtection;
            PDFProtection = pdfProtection;
            DownloadProtection = downloadProtection;
        }

        /// <summary>
        /// All four flags are required reads; unlike the V5 config field, none of them falls back
        /// to a default.
        /// </summary>
        public EnabledFeaturesResponseV2(JToken payload)
        {
            Id = JsonUtils.ReadIntField(payload, idFieldName);
            LinkProtection = JsonUtils.ReadBoolField(payload, linkProtectionFieldName);
            FileURLProtection = JsonUtils.ReadBoolField(payload, fileURLProtectionFieldName);
            PDFProtection = JsonUtils.ReadBoolField(payload, pdfProtectionFieldName);
            DownloadProtection = JsonUtils.ReadBoolField(payload, downloadProtectionFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, idFieldName, Id);
            JsonUtils.WriteField(payload, linkProtectionFieldName, LinkProtection);
            JsonUtils.WriteField(payload, fileURLProtectionFieldName, FileURLProtection);
            JsonUtils.WriteField(payload, pdfProtectionFieldName, PDFProtection);
            JsonUtils.WriteField(payload, downloadProtectionFieldName, DownloadProtection);
        }
    }

    /// <summary>
    /// Clears one remembered origin, and the type field says which remembered list it belongs to.
    /// </summary>
    public class ClearRememberedOriginV3Message : Message
    {
        protected const string originFieldName = "origin";
        protected const string typeFieldName = "type";
        public override Message.Types MessageType => Message.Types.ClearRememberedOriginV3;

        /// <summary>
        /// Trusted has the underlying value 0 and Untrusted the value 1. Whether the wire form uses
        /// these numbers or the names depends on JsonUtils, so keep both the names and the order
        /// when editing.
        /// </summary>
        public enum RememberedOriginTypes { Trusted, Untrusted }

        public string Origin { get; }
        public RememberedOriginTypes Type { get; }

        public ClearRememberedOriginV3Message(string origin, RememberedOriginTypes type)
        {
            Origin = origin;
            Type = type;
        }

        public ClearRememberedOriginV3Message(JToken payload)
        {
            Origin = JsonUtils.ReadStringField(payload, originFieldName);
            // ReadEnumField maps the "type" field onto RememberedOriginTypes; how it handles a
            // value outside the two members is up to JsonUtils.
            Type = JsonUtils.ReadEnumField<RememberedOriginTypes>(payload, typeFieldName);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, originFieldName, Origin);
            JsonUtils.WriteField(payload, typeFieldName, Type);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }

    /// <summary>
    /// Adds "prioritiseTrustedSites" on top of every V1 field; the base constructors run first, so
    /// all V1 reads and defaults apply unchanged.
    /// </summary>
    public class ConfigChangedV3Message : ConfigChangedV1Message
    {
        protected const string prioritiseTrustedSitesFieldName = "prioritiseTrustedSites";

        /// <summary>
        /// Overriding MessageType means an instance reports the V3 tag even though it is also a
        /// ConfigChangedV1Message.
        /// </summary>
        public override Message.Types MessageType => Message.Types.ConfigChangedV3;
        public bool PrioritiseTrustedSites { get; }

        public ConfigChangedV3Message(JObject isEnabled, JObject blockedPageStrings, JObject phishingSourceSites, JObject phishingNavigationSequences,
                                      string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
                                      bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSites) :
            base(isEnabled, blockedPageStrings, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                 userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser)
        {
            PrioritiseTrustedSites = prioritiseTrustedSites;
        }

        /// <summary>
        /// The base reads the nine V1 fields from the same payload, then this constructor reads the
        /// extra flag, which is required.
        /// </summary>
        public ConfigChangedV3Message(JToken payload) : base(payload)
        {
            PrioritiseTrustedSites = JsonUtils.ReadBoolField(payload, prioritiseTrustedSitesFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Base first, then the new key, so a V3 payload is a V1 payload with one more field.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField(payload, prioritiseTrustedSitesFieldName, PrioritiseTrustedSites);
        }
    }

    /// <summary>
    /// Adds "promptForUncategorized", again as a required read, on top of every V3 field.
    /// </summary>
    public class ConfigChangedV4Message : ConfigChangedV3Message
    {
        /// <summary>
        /// Although the constant's name mentions sites, the wire key is "promptForUncategorized";
        /// the key is what must match the other side.
        /// </summary>
        protected const string promptForUncategorizedSitesFieldName = "promptForUncategorized";

        public override Message.Types MessageType => Message.Types.ConfigChangedV4;
        public bool PromptForUncategorized { get; }

        public ConfigChangedV4Message(JObject isEnabled, JObject blockedPageStrings, JObject phishingSourceSites, JObject phishingNavigationSequences,
                                      string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
                                      bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized) :
            base(isEnabled, blockedPageStrings, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                 userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite)
        {
            PromptForUncategorized = promptForUncategorized;
        }

        /// <summary>
        /// The chain runs V1, then V3, then this read, so the payload must satisfy every earlier
        /// version's required fields as well.
        /// </summary>
        public ConfigChangedV4Message(JToken payload) : base(payload)
        {
            PromptForUncategorized = JsonUtils.ReadBoolField(payload, promptForUncategorizedSitesFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField(payload, promptForUncategorizedSitesFieldName, PromptForUncategorized);
        }
    }

    /// <summary>
    /// Top of the config chain; it adds "isEnterpriseProduct", the only field added after V1 that
    /// is optional when decoding.
    /// </summary>
    public class ConfigChangedV5Message : ConfigChangedV4Message
    {
        protected const string isEnterpriseProductFieldName = "isEnterpriseProduct";

        public override Message.Types MessageType => Message.Types.ConfigChangedV5;
        public bool IsEnterpriseProduct { get; }

        public ConfigChangedV5Message(JObject isEnabled, JObject blockedPageStrings, JObject phishingSourceSites, JObject phishingNavigationSequences,
                                      string[] trustedSites, string[] untrustedSites, string[] userTrustedOrigins, string[] userUntrustedOrigins,
                                      bool openPhishingLinksInSecureBrowser, bool prioritiseTrustedSite, bool promptForUncategorized, bool isEnterpriseProduct) :
            base(isEnabled, blockedPageStrings, phishingSourceSites, phishingNavigationSequences, trustedSites, untrustedSites,
                userTrustedOrigins, userUntrustedOrigins, openPhishingLinksInSecureBrowser, prioritiseTrustedSite, promptForUncategorized)
        {
            IsEnterpriseProduct = isEnterpriseProduct;
        }

        /// <summary>
        /// When TryReadField yields no value, IsEnterpriseProduct becomes false, so a payload that
        /// has every V4 field but no "isEnterpriseProduct" key still decodes as V5.
        /// </summary>
        public ConfigChangedV5Message(JToken payload) : base(payload)
        {
            IsEnterpriseProduct = JsonUtils.TryReadField(payload, isEnterpriseProductFieldName, JsonUtils.ReadBoolField).
                GetValueOr(false);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Writes the flag even when it is false, so a re-encoded message always contains the key,
        /// even if the input lacked it.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField(payload, isEnterpriseProductFieldName, IsEnterpriseProduct);
        }
    }
}
