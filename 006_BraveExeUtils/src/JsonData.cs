using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Utils
{
    // The data types that JsonUtils reads and WeldeLio (002) sends to the extension: each property is a camelCase
    // JSON field that must be present when read.
    public abstract class JsonData
    {
        private class FieldResolver : CamelCasePropertyNamesContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Required = Required.AllowNull;
                return property;
            }
        }

        private static readonly JsonSerializer Serializer =
            JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new FieldResolver() });

        protected static T Read<T>(JObject json)
        {
            return json.ToObject<T>(Serializer);
        }

        public JObject Serialize()
        {
            return JObject.FromObject(this, Serializer);
        }
    }

    public class BrowserInfo : JsonData
    {
        public static BrowserInfo Deserialize(JObject json) => Read<BrowserInfo>(json);

        public String Browser { get; set; }
        public String URLHostname { get; set; }
    }

    public class IsEnabledDataV1 : JsonData
    {
        public static IsEnabledDataV1 Deserialize(JObject json) => Read<IsEnabledDataV1>(json);

        public Boolean Chrome { get; set; }
        public Boolean Firefox { get; set; }
        public Boolean Edge { get; set; }
    }

    public class IsEnabledDataV12 : IsEnabledDataV1
    {
        public static new IsEnabledDataV12 Deserialize(JObject json) => Read<IsEnabledDataV12>(json);

        public Boolean EdgeChromium { get; set; }
    }

    public class IsEnabledDataV14 : IsEnabledDataV12
    {
        public static new IsEnabledDataV14 Deserialize(JObject json) => Read<IsEnabledDataV14>(json);

        public Boolean SecureBrowser { get; set; }
        public Boolean SBXSecureBrowserMode { get; set; }
    }

    public class IsEnabledDataV21 : IsEnabledDataV14
    {
        public static new IsEnabledDataV21 Deserialize(JObject json) => Read<IsEnabledDataV21>(json);

        public Boolean FullyVirtualisedFirefox { get; set; }
    }

    public class IsEnabledDataV22 : JsonData
    {
        public static IsEnabledDataV22 Deserialize(JObject json) => Read<IsEnabledDataV22>(json);

        [Flags]
        public enum EnabledFlags
        {
            DISABLED = 0,
            LEGACY_ENABLED = 1,
            IP_ENABLED = 2,
            UF_ENABLED = 4,
            AI_BRAND_LOGO_ENABLED = 8,
            iP = IP_ENABLED // spelling used by 002 (IdentityProtectionMessageHandler)
        }

        public EnabledFlags Chrome { get; set; }
        public EnabledFlags Firefox { get; set; }
        public EnabledFlags EdgeChromium { get; set; }
        public EnabledFlags SecureBrowser { get; set; }
        public Boolean SBXSecureBrowserMode { get; set; }
        public Boolean FullyVirtualisedFirefox { get; set; }
    }

    public class PhishingSourceSitesData : JsonData
    {
        public static PhishingSourceSitesData Deserialize(JObject json) => Read<PhishingSourceSitesData>(json);

        [JsonConverter(typeof(GroupsData.Converter))]
        public class GroupsData
        {
            // Serialized as the mapping itself: { "<group>": ["<site spec>", ...], ... }.
            internal class Converter : JsonConverter
            {
                public override Boolean CanConvert(Type objectType) => objectType == typeof(GroupsData);

                public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
                {
                    return Deserialize(JObject.Load(reader));
                }

                public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
                {
                    ((GroupsData)value).Serialize().WriteTo(writer);
                }
            }

            public GroupsData(IDictionary<String, String[]> mapping)
            {
                Mapping = mapping;
            }

            public IDictionary<String, String[]> Mapping { get; }

            public static GroupsData Deserialize(JObject json)
            {
                return new GroupsData(json.Properties().ToDictionary(
                    group => group.Name, group => JsonUtils.ToStringArray(JsonUtils.ToArray(group.Value))));
            }

            public JObject Serialize()
            {
                return new JObject(Mapping.Select(group => new JProperty(group.Key, new JArray(group.Value))));
            }
        }

        public class MethodData
        {
            public String[] Get { get; set; }
            public String[] Post { get; set; }
        }

        public class NavTypeData
        {
            public MethodData Navigate { get; set; }
            public MethodData Redirect { get; set; }
        }

        public class HeuristicsData
        {
            public Boolean PageInputEvents { get; set; }
            public Boolean NavigationRequestType { get; set; }
        }

        public class AdvancedData
        {
            public String[] RequireAuth { get; set; }
            public String[] Auth { get; set; }
            public HeuristicsData Heuristics { get; set; }
            public NavTypeData NewTab { get; set; }
            public NavTypeData SameTab { get; set; }
        }

        public Int32 Version { get; set; }
        public String[] PhishingSourceSites { get; set; }
        public String[] WebMail { get; set; }
        public GroupsData Groups { get; set; }
        public AdvancedData Advanced { get; set; }

        // The data in the format version the extension asked for; none when it asks for another format.
        public Optional<JObject> Serialize(Int32 version)
        {
            return version == Version ? Serialize() : Optional<JObject>.None();
        }
    }

    // Navigation sequences as the config store keeps them: one serialized object per format version.
    public class SerializedPhishingNavSeqData
    {
        private readonly JToken[] data;

        public SerializedPhishingNavSeqData(JToken[] data)
        {
            this.data = data;
        }

        public Optional<JObject> Serialize(Int32 version)
        {
            JToken match = data.FirstOrDefault(item => JsonUtils.IsObject(item) &&
                JsonUtils.TryReadField(item, "version", JsonUtils.ReadIntField).GetValueOr(-1) == version);
            return match == null ? Optional<JObject>.None() : (JObject)match.DeepClone();
        }
    }

    public class SerializedNewTabPageUrlsV7 : JsonData
    {
        public static SerializedNewTabPageUrlsV7 Deserialize(JObject json) => Read<SerializedNewTabPageUrlsV7>(json);

        public String[] Chrome { get; set; }
        public String[] Firefox { get; set; }
        public String[] Edge { get; set; }
    }

    public class SerializedNewTabPageUrlsV12 : SerializedNewTabPageUrlsV7
    {
        public static new SerializedNewTabPageUrlsV12 Deserialize(JObject json) => Read<SerializedNewTabPageUrlsV12>(json);

        public String[] EdgeChromium { get; set; }
    }

    public class SerializedIntranetSitesV20 : JsonData
    {
        public static SerializedIntranetSitesV20 Deserialize(JObject json) => Read<SerializedIntranetSitesV20>(json);

        public String[] Specs { get; set; }
        public Boolean TrustSites { get; set; }
        public Boolean TrustNetblocks { get; set; }
    }

    public class SerializedIPConfigV22 : JsonData
    {
        public static SerializedIPConfigV22 Deserialize(JObject json) => Read<SerializedIPConfigV22>(json);

        public String[] BlockedInputTypes { get; set; }
        public String[] BlockedTags { get; set; }
        public Boolean AllowUserToEnableInput { get; set; }
        public String CloudAuth { get; set; }
        public String CloudUrl { get; set; }
        public String CustomerBecUrl { get; set; }
        public Boolean EnableCloudService { get; set; }
        public Int32 OperationMode { get; set; }
        public Boolean ReportSmartScreen { get; set; }
        public Boolean TakeScreenshot { get; set; }
        public Boolean OnlyOnPageWithPasswordInput { get; set; }
        public Boolean OnlyTriggerOnPasswordInput { get; set; }
        public Int32 SeedFromHistoryThreshold { get; set; }
        public Boolean TreatHttpAsBlocked { get; set; }
        public Boolean TreatFileAsBlocked { get; set; }
        public Boolean TrustPagesWithAutofilledPasswords { get; set; }
        public Boolean UseLinkAnalysisHeuristic { get; set; }
        public String[] UserAllowedHosts { get; set; }
    }

    public class SerializedIPConfigV28 : SerializedIPConfigV22
    {
        public static new SerializedIPConfigV28 Deserialize(JObject json) => Read<SerializedIPConfigV28>(json);

        public Boolean DomainAgeCheckEnabled { get; set; }
        public Int32 DomainAgeCheckMinDays { get; set; }
    }

    public class SerializedIPConfigV33 : SerializedIPConfigV28
    {
        public static new SerializedIPConfigV33 Deserialize(JObject json) => Read<SerializedIPConfigV33>(json);

        public Boolean TreatFileUrlsAsTrusted { get; set; }
    }

    // A brand logo that the service identified in a screenshot: the helper passes it on to the extension as it is.
    public class BrandLogo
    {
        private readonly JObject json;

        private BrandLogo(JObject json)
        {
            this.json = json;
        }

        public static BrandLogo Deserialize(JObject json)
        {
            return new BrandLogo((JObject)json.DeepClone());
        }

        public JObject Serialize()
        {
            return (JObject)json.DeepClone();
        }
    }
}
