/*
 * Logs each incoming decoded message and each outgoing sent message, skipping the types that
 * Message.IsFrequentlySentMessageType flags, while the negotiated protocol version allows logging.
 */
using Utils;
using System;

namespace WeldeLio
{
    public class MessageLogger
    {
        /// <summary>
        /// None until MessageWriter sends its handshake, then the negotiated version.
        /// </summary>
        Optional<String> ProtocolVersion { get; set; }

        public MessageLogger(MessageDecoder messageDecoder, MessageWriter messageWriter)
        {
            ProtocolVersion = Optional<String>.None();

            messageWriter.OnHandshakeSent += (String negotiatedVersion) =>
            {
                ProtocolVersion = negotiatedVersion;
            };

            messageDecoder.OnMessageDecoded += (Message message) =>
            {
                if (!ShouldLogMessage())
                {
                    return;
                }

                if (!Message.IsFrequentlySentMessageType(message.MessageType))
                {
                    LogUtils.Log(String.Format("Message (extension -> helper): {0}", message.ToString()));
                }
            };

            messageWriter.OnMessageSent += (Message message) =>
            {
                if (!ShouldLogMessage())
                {
                    return;
                }

                if (!Message.IsFrequentlySentMessageType(message.MessageType))
                {
                    LogUtils.Log(String.Format("Message (helper -> extension): {0}", message.ToString()));
                }
            };
        }

        /// <summary>
        /// Returns true before negotiation; after it, logging continues only if the negotiated
        /// version supports HeartbeatV10. MessageWriter raises OnMessageSent before
        /// OnHandshakeSent, so the outgoing handshake itself is logged while the version is still
        /// None.
        /// </summary>
        private bool ShouldLogMessage()
        {
            return ProtocolVersion
                .Map(protocolVersion => Protocol.IsMessageTypeSupported(Message.Types.HeartbeatV10, protocolVersion))
                .GetValueOr(true);
        }
    }
}
