/*
 * Turns each string that MessageReader delivers into a typed Message and holds it back until a
 * handshake has been accepted. OnMessageRead parses the JSON, reads its integer type, rejects
 * deprecated types, and builds the object with the constructor registered for that type in
 * messageDecoders. Until a handshake is accepted, each decoded message goes through HandleMessage,
 * where only the HandshakeV1Message overload here returns true; after that, messages are passed on
 * through OnMessageDecoded. Decode and gating failures are logged and reported through
 * OnMessageDecodeFailed, while deprecated types only produce a warning. MessageWriter listens to
 * OnHandshakeReceived to negotiate the version.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class MessageDecoder: MessageHandler, IHandshakeReceiver
    {
        #region Declarations
        /// <summary>
        /// Starts false and is set once, after the first accepted handshake; nothing here resets
        /// it, so a later handshake goes to OnMessageDecoded like any other message.
        /// </summary>
        private bool Handshaken;

        /// <summary>
        /// Kept apart from other failures so OnMessageRead can log it as a warning and drop the
        /// message without raising OnMessageDecodeFailed.
        /// </summary>
        private class DeprecatedMessageException : Exception
        {
            public DeprecatedMessageException(String message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// Maps each decodable type to a constructor over its payload token. A type missing here,
        /// such as LaunchBrowserResponseV1, makes the lookup in DecodeMessage throw
        /// KeyNotFoundException, which OnMessageRead reports as a decode failure.
        /// </summary>
        private Dictionary<Message.Types, DecodeMessage> messageDecoders = new Dictionary<Message.Types, DecodeMessage>()
        {
            {Message.Types.HandshakeV1, payload => new HandshakeV1Message(payload)},
            {Message.Types.LogMessageV1, payload => new LogMessageV1Message(payload)},
            {Message.Types.DownloadCompleteV1, payload => new DownloadCompleteV1Message(payload)},
            {Message.Types.LaunchBrowserRequestV1, payload => new LaunchBrowserRequestV1Message(payload)},
            {Message.Types.ConfigRequestV1, payload => new ConfigRequestV1Message(payload)},
            {Message.Types.AddUserTrustedOriginV1, payload => new AddUserTrustedOriginV1Message(payload)},
            {Message.Types.AddUserUntrustedOriginV1, payload => new AddUserUntrustedOriginV1Message(payload)},
            {Message.Types.DormantStateChangedV1, payload => new DormantStateChangedV1Message(payload)},
            {Message.Types.IsFileURLTrustedRequestV1, payload => new IsFileUrlTrustedRequestV1Message(payload)},
            {Message.Types.ClearRememberedDecisionsV1, payload => new ClearRememberedDecisionsV1Message(payload)},
            {Message.Types.EnabledFeaturesRequestV2, payload => new EnabledFeaturesRequestV2(payload)},
            {Message.Types.ClearRememberedOriginV3, payload => new ClearRememberedOriginV3Message(payload)},
            {Message.Types.HeartbeatV10, payload => new HeartbeatV10Message(payload)},
            {Message.Types.PhishingCategoryRequestV22, payload => new PhishingCategoryRequestV22Message(payload)},
            {Message.Types.PhishingHostStatusChangeV22, payload => new PhishingHostStatusChangeV22Message(payload)},
            {Message.Types.PreparePhishingReportV22, payload => new PreparePhishingReportV22Message(payload)},
            {Message.Types.AddPhishingReportActionV22, payload => new AddPhishingReportActionV22Message(payload)},
            {Message.Types.SendPhishingReportV22           , payload => new SendPhishingReportV22Message(payload)},
            {Message.Types.IdentityProtectionRunningV24, payload => new IdentityProtectionRunningV24Message(payload)},
            {Message.Types.MakeUrlFilteringAlertV26, payload => new MakeUrlFilteringAlertV26Message(payload)},
            {Message.Types.MakeUrlFilteringAlertV27, payload => new MakeUrlFilteringAlertV27Message(payload)},
            {Message.Types.PreparePhishingReportV28, payload => new PreparePhishingReportV28Message(payload)},
            {Message.Types.MakeUrlFilteringAlertV28, payload => new MakeUrlFilteringAlertV28Message(payload)},
            {Message.Types.DownloadCreatedV30, payload => new DownloadCreatedV30Message(payload)},
            {Message.Types.AnalyseWebsiteScreenshotRequestV31, payload => new AnalyseWebsiteScreenshotRequestV31Message(payload)},
            {Message.Types.AnalyseWebsiteScreenshotResponseV31, payload => new AnalyseWebsiteScreenshotResponseV31Message(payload)},
            {Message.Types.PreparePhishingReportV32, payload => new PreparePhishingReportV32Message(payload)}
        };
        #endregion

        public MessageDecoder(MessageReader messageReader)
        {
            // The decoder is driven entirely by this subscription; it has no read loop of its own.
            messageReader.OnMessageRead += OnMessageRead;
        }

        private Message DecodeMessage(String encodedMessage)
        {
            // Malformed JSON throws here and reaches the generic catch in OnMessageRead.
            var json = JToken.Parse(encodedMessage);
            var type = (Message.Types)JsonUtils.ReadIntField(json, "type");

            // Checked before the payload is read, so a deprecated message is rejected even if its
            // payload is absent or malformed.
            if (Message.IsDeprecatedMessageType(type))
            {
                throw new DeprecatedMessageException(String.Format("Message type {0} is deprecated", type));
            }

            var payload = JsonUtils.ReadField(json, "payload");
            var messageDecoder = messageDecoders[type];
            return messageDecoder(payload);
        }

        public override bool HandleMessage(HandshakeV1Message message)
        {
            // Returns true even with no subscriber, so the handshake gate opens whether or not
            // anyone negotiates a version.
            if (OnHandshakeReceived != null)
            {
                OnHandshakeReceived(message.Versions);
            }
            return true;
        }

        private void OnMessageRead(String encodedMessage)
        {
            try
            {
                var message = DecodeMessage(encodedMessage);

                // Any first message for which HandleMessage returns false throws and leaves
                // Handshaken false, so the next message is tested again as a handshake.
                if (!Handshaken)
                {
                    if (!HandleMessage(message))
                    {
                        throw new MessageReceivedBeforeHandshakenException(message);
                    }

                    // Set only after HandleMessage returns, so an exception thrown by an
                    // OnHandshakeReceived subscriber leaves the gate closed.
                    Handshaken = true;
                }
                else
                {
                    // Subscriber exceptions, such as a MessageWriter throw inside a router
                    // handler, land in the catch below and are reported as decode failures.
                    if (OnMessageDecoded != null)
                    {
                        OnMessageDecoded(message);
                    }
                }
            }
            catch (DeprecatedMessageException e)
            {
                LogUtils.LogWarning(e.Message);
            }
            catch (Exception e)
            {
                LogUtils.LogException(e);
                // Receives the raw string, so listeners see the exact input that failed rather
                // than a partial message.
                if (OnMessageDecodeFailed != null)
                {
                    OnMessageDecodeFailed(encodedMessage, e);
                }
            }
        }

        public event OnMessageDecoded OnMessageDecoded;
        public event OnMessageDecodeFailed OnMessageDecodeFailed;
        public event OnHandshakeReceived OnHandshakeReceived;
    }
}
