/*
 * Supplies a do-nothing base for message handling, with one virtual HandleMessage overload per
 * concrete message class, each returning false to mean the message was not accepted. The
 * non-virtual HandleMessage(Message) passes this handler to message.HandleMessage and returns its
 * result, so the message object decides which overload runs. Subclasses override only the
 * overloads they care about; MessageDecoder overrides the HandshakeV1Message one to accept
 * handshakes. MessageReceivedBeforeHandshakenException is what MessageDecoder throws when its
 * first message is not accepted.
 */
using System;

namespace WeldeLio
{
    public class MessageHandler: IMessageHandler
    {
        /// <summary>
        /// Entry point for callers that hold only the base Message type, as MessageDecoder does
        /// after decoding; its result is whatever message.HandleMessage returns for this handler.
        /// </summary>
        public bool HandleMessage(Message message)
        {
            return message.HandleMessage(this);
        }

        /// <summary>
        /// Left at false here, so only a subclass that overrides it accepts a handshake;
        /// MessageDecoder's override is what opens its handshake gate.
        /// </summary>
        public virtual bool HandleMessage(HandshakeV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(LogMessageV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(DownloadCompleteV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(LaunchBrowserRequestV1Message message)
        {
            return false;
        }

        /// <summary>
        /// LaunchBrowserResponseV1Message has no entry in MessageDecoder's table, so that decoder
        /// never builds one; the same holds for HelperErrorV1, the IsFileUrlTrusted and
        /// EnabledFeatures responses, PhishingCategoryResponseV22, HelperRunningV22 and
        /// HelperExitedV22.
        /// </summary>
        public virtual bool HandleMessage(LaunchBrowserResponseV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigRequestV1Message message)
        {
            return false;
        }

        /// <summary>
        /// None of the ConfigChanged overloads, from V1 through V29, has a decoder entry in
        /// MessageDecoder either, so no ConfigChanged message comes out of that decoder.
        /// </summary>
        public virtual bool HandleMessage(ConfigChangedV1Message message)
        {
            return false;
        }

        /// <summary>
        /// ReputationChangedV3Message likewise has no decoder entry.
        /// </summary>
        public virtual bool HandleMessage(ReputationChangedV3Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(AddUserTrustedOriginV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(HelperErrorV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(AddUserUntrustedOriginV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(DormantStateChangedV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(IsFileUrlTrustedRequestV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(IsFileUrlTrustedResponseV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ClearRememberedDecisionsV1Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(EnabledFeaturesRequestV2 message)
        {
            return false;
        }

        public virtual bool HandleMessage(EnabledFeaturesResponseV2 message)
        {
            return false;
        }

        public virtual bool HandleMessage(ClearRememberedOriginV3Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV3Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV4Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV5Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV7Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV8Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV9Message message)
        {
            return false;
        }

        /// <summary>
        /// HeartbeatV10Message is decodable; Program answers heartbeats with a router delegate
        /// rather than by overriding this method.
        /// </summary>
        public virtual bool HandleMessage(HeartbeatV10Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV11Message message)
        {
            return false;
        }
        public virtual bool HandleMessage(ConfigChangedV12Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV13Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV14Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV15Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV17Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV19Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV20Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV21Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(PhishingCategoryRequestV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(PhishingCategoryResponseV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(PhishingHostStatusChangeV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(PreparePhishingReportV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(AddPhishingReportActionV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(SendPhishingReportV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(HelperRunningV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(HelperExitedV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV22Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV23Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(IdentityProtectionRunningV24Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV24Message message)
        {
            return false;
        }

        /// <summary>
        /// MakeUrlFilteringAlert V26, V27 and V28 each have their own overload and decoder entry;
        /// overriding one does not cover the others.
        /// </summary>
        public virtual bool HandleMessage(MakeUrlFilteringAlertV26Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV26Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(MakeUrlFilteringAlertV27Message message)
        {
            return false;
        }

        /// <summary>
        /// PreparePhishingReport has separate overloads for V22, V28 and V32, each also decodable,
        /// so a subclass must override every version it should accept.
        /// </summary>
        public virtual bool HandleMessage(PreparePhishingReportV28Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV28Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(MakeUrlFilteringAlertV28Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(ConfigChangedV29Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(DownloadCreatedV30Message message)
        {
            return false;
        }
                
        public virtual bool HandleMessage(AnalyseWebsiteScreenshotRequestV31Message message)
        {
            return false;
        }

        /// <summary>
        /// Unlike the other response types here, AnalyseWebsiteScreenshotResponseV31Message has a
        /// decoder entry, so it can arrive from input.
        /// </summary>
        public virtual bool HandleMessage(AnalyseWebsiteScreenshotResponseV31Message message)
        {
            return false;
        }

        public virtual bool HandleMessage(PreparePhishingReportV32Message message)
        {
            return false;
        }
    }

    /// <summary>
    /// Its text carries only the message type, not the payload, so logging it records no message
    /// contents.
    /// </summary>
    public class MessageReceivedBeforeHandshakenException : Exception
    {
        public MessageReceivedBeforeHandshakenException(Message message)
            : base(String.Format("Message received before handshaken: {0}", message.MessageType))
        {
        }
    }
}
