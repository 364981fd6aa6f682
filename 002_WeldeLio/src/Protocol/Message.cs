/*
 * Base of the message protocol: each concrete message reports its Types value, fills a payload
 * object, and routes itself to a typed handler through DoHandleMessage. Encode builds the wire
 * form, a "type" number plus a "payload" object, by calling EncodeType and then the subclass's
 * EncodePayload. ToString reuses Encode, then lets EncodeStringRepresentation replace the numeric
 * type with its name; some subclasses also redact payload fields at that step. Two static sets
 * sort types into frequently sent and deprecated ones for lookup.
 */
namespace WeldeLio
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Utils;

    internal class Keys
    {
        public const string Id = @"id";
    }

    public abstract class Message
    {
        public const string TypeFieldName = "type";
        public const string PayloadFieldName = "payload";

        /// <summary>
        /// These numbers are the codes written to the "type" field, so changing an existing value
        /// changes what Encode sends for that type. They run without gaps from 0 to 105, one per
        /// name.
        /// </summary>
        public enum Types
        {
            HandshakeV1 = 0,
            LaunchBrowserRequestV1 = 1,
            LaunchBrowserResponseV1 = 2,
            PageEventV1 = 3,
            ConfigRequestV1 = 4,
            ConfigChangedV1 = 5,
            TrustUrlV1 = 6,
            DownloadCompleteV1 = 7,
            LogMessageV1 = 8,
            AddUserTrustedOriginV1 = 9,
            AddUserUntrustedOriginV1 = 10,
            HelperErrorV1 = 11,
            DormantStateChangedV1 = 12,
            ExtensionReadyV1 = 13,
            ExternalAppLinkRequestV1 = 14,
            ExternalAppLinkResponseV1 = 15,
            IsFileURLTrustedRequestV1 = 16,
            IsFileURLTrustedResponseV1 = 17,
            BlockedFileRequestV1 = 18,
            BlockedFileResponseV1 = 19,
            PopupDataRequestV1 = 20,
            PopupDataResponseV1 = 21,
            ClearRememberedDecisionsV1 = 22,
            BlockedPageStringsRequestV1 = 23,
            BlockedPageStringsResponseV1 = 24,
            HeartbeatV1 = 25,
            EnabledFeaturesRequestV2 = 26,
            EnabledFeaturesResponseV2 = 27,
            ClearRememberedOriginV3 = 28,
            OptionsDataRequestV3 = 29,
            OptionsDataResponseV3 = 30,
            ConfigChangedV3 = 31,
            ReputationChangedV3 = 32,
            ConfigChangedV4 = 33,
            BlockedPageDataRequestV4 = 34,
            BlockedPageDataResponseV4 = 35,
            ConfigChangedV5 = 36,
            PopupDataResponseV5 = 37,
            BlockedPageDataResponseV6 = 38,
            TrustUrlV6 = 39,
            ConfigChangedV7 = 40,
            TrustUrlV8 = 41,
            DontAskAgainV8 = 42,
            ConfigChangedV8 = 43,
            PopupDataResponseV9 = 44,
            DontAskAgainV9 = 45,
            ConfigChangedV9 = 46,
            StopHelperV10 = 47,
            EdgeAckV10 = 48,
            EndOfStreamV10 = 49,
            HeartbeatV10 = 50,
            PopupDataResponseV11 = 51,
            ConfigChangedV11 = 52,
            ConfigChangedV12 = 53,
            ConfigChangedV13 = 54,
            ConfigChangedV14 = 55,
            ConfigChangedV15 = 56,
            ExternalAppLinkRequestV16 = 57,
            ConfigChangedV17 = 58,
            PopupDataResponseV18 = 59,
            PopupDataResponseV19 = 60,
            ConfigChangedV19 = 61,
            ConfigChangedV20 = 62,
            PopupDataResponseV21 = 63,
            ConfigChangedV21 = 64,
            PhishingDetectionTrippedV22 = 65,
            PhishingDetectionSuppressedV22 = 66,
            PhishingInformationSubmittedV22 = 67,
            FrameLoadReponseV22 = 68,
            ContentScriptDataV22 = 69,
            OnFrameDomUpdateV22 = 70,
            FreezeScreenshotV22 = 71,
            OnOverlayClickV22 = 72,
            OnPhishingCategoryChangedV22 = 73,
            PhishingCategoryRequestV22 = 74,
            PhishingCategoryResponseV22 = 75,
            PhishingHostStatusChangeV22 = 76,
            PreparePhishingReportV22 = 77,
            AddPhishingReportActionV22 = 78,
            SendPhishingReportV22 = 79,
            HelperRunningV22 = 80,
            HelperExitedV22 = 81,
            OptionsDataResponseV22 = 82,
            ConfigChangedV22 = 83,
            ConfigChangedV23 = 84,
            PopupDataResponseV24 = 85,
            IdentityProtectionRunningV24 = 86,
            ConfigChangedV24 = 87,
            PopupDataResponseV25 = 88,
            ShowUrlFilteringOverlayV26 = 89,
            MakeUrlFilteringAlertV26 = 90,
            ConfigChangedV26 = 91,
            MakeUrlFilteringAlertV27 = 92,
            PreparePhishingReportV28 = 93,
            ConfigChangedV28 = 94,
            ShowDomainAgeUrlFilteringOverlayV28 = 95,
            MakeUrlFilteringAlertV28 = 96,
            ConfigChangedV29 = 97,
            ShowUrlFilteringStatusMsgOverlayV29 = 98,
            DownloadCreatedV30 = 99,
            AnalyseWebsiteScreenshotOpportunityEventV31 = 100,
            AnalyseWebsiteScreenshotRequestV31 = 101,
            AnalyseWebsiteScreenshotResponseV31 = 102,
            OnLogoAnalysisCompleteV31 = 103,
            PreparePhishingReportV32 = 104,
            ConfigChangedV33 = 105,
        };

        /// <summary>
        /// IsFrequentlySentMessageType returns true for these eight types; every other type,
        /// including all deprecated ones, gives false.
        /// </summary>
        private static readonly ICollection<Types> frequentlySentMessageTypes = new HashSet<Types>
        {
            Message.Types.LogMessageV1,
            Message.Types.HeartbeatV10,
            Message.Types.PhishingCategoryRequestV22,
            Message.Types.PhishingCategoryResponseV22,
            Message.Types.IsFileURLTrustedRequestV1,
            Message.Types.IsFileURLTrustedResponseV1,
            Message.Types.AnalyseWebsiteScreenshotRequestV31,
            Message.Types.AnalyseWebsiteScreenshotResponseV31,
        };

        /// <summary>
        /// IsDeprecatedMessageType returns true for these seven types. This set shares no member
        /// with the frequently sent set: HeartbeatV1 is deprecated, while HeartbeatV10 is frequent.
        /// </summary>
        private static readonly ICollection<Types> deprecatedMessageTypes = new HashSet<Types>
        {
            Message.Types.PageEventV1,
            Message.Types.HeartbeatV1,
            Message.Types.DontAskAgainV8,
            Message.Types.DontAskAgainV9,
            Message.Types.StopHelperV10,
            Message.Types.EdgeAckV10,
            Message.Types.EndOfStreamV10
        };

        public static bool IsFrequentlySentMessageType(Types type)
        {
            return frequentlySentMessageTypes.Contains(type);
        }

        public static bool IsDeprecatedMessageType(Types type)
        {
            return deprecatedMessageTypes.Contains(type);
        }

        public abstract Types MessageType { get; }

        /// <summary>
        /// Subclasses add only their own fields to the empty payload object that Encode creates;
        /// Encode writes the type and attaches the payload.
        /// </summary>
        abstract protected void EncodePayload(JObject payload);

        /// <summary>
        /// The shown subclasses implement this as handler.HandleMessage(this), so overload
        /// resolution picks the handler method for the concrete message type.
        /// </summary>
        abstract protected bool DoHandleMessage(IMessageHandler handler);

        protected void EncodeType(JObject encodedMessage)
        {
            // The enum is cast to int so the wire form carries the numeric code; for example,
            // LogMessageV1 is written as 8.
            JsonUtils.WriteField(encodedMessage, TypeFieldName, (int)MessageType);
        }

        /// <summary>
        /// Virtual so that a subclass can attach a ready-made payload instead of one built by
        /// EncodePayload, as IPNotificationMessage does.
        /// </summary>
        virtual public JToken Encode()
        {
            JObject encodedMessage = new JObject();

            EncodeType(encodedMessage);

            JObject payload = new JObject();
            EncodePayload(payload);
            encodedMessage[PayloadFieldName] = payload;

            return encodedMessage;
        }

        /// <summary>
        /// Public entry point that forwards to the subclass's DoHandleMessage; the boolean is
        /// whatever the chosen handler returns.
        /// </summary>
        public bool HandleMessage(IMessageHandler handler)
        {
            return DoHandleMessage(handler);
        }

        virtual protected void EncodeStringRepresentation(JToken encodedMessage)
        {
            // Overwrites the numeric type that Encode wrote with the enum name, so 8 becomes
            // "LogMessageV1" in log output. The shown overrides call this first and then edit
            // payload fields.
            JsonUtils.WriteField(encodedMessage, TypeFieldName, MessageType.ToString());
        }

        public override string ToString()
        {
            // If building the readable form throws, for example when a redacting override reads
            // the Length of a null file path, the catch returns the raw encoding with the numeric
            // type. If Encode itself throws, the second call in the catch throws as well.
            try
            {
                JToken encodedMessage = Encode();
                EncodeStringRepresentation(encodedMessage);
                return encodedMessage.ToString();
            }
            catch
            {
                return Encode().ToString();
            }
        }
    }
}
