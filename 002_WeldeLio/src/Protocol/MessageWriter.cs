/*
 * Frames outgoing messages as a four-byte length followed by UTF-8 JSON and hands them to
 * MessagePipe, after negotiating a protocol version from the peer's handshake. The
 * OnHandshakeReceived handler picks the version, sends the reply handshake directly and marks the
 * writer handshaken. WriteMessage then refuses messages sent before that point, and messages whose
 * types the negotiated version does not support.
 */
using System;
using System.IO;
using System.Linq;

namespace WeldeLio
{
    public class MessageSentBeforeHandshakenException : Exception
    {
        public MessageSentBeforeHandshakenException(Message message)
            : base(String.Format("Message sent before handshaken: {0}", message.MessageType))
        {
        }
    }

    public class UnsupportedMessageException : Exception
    {
        public UnsupportedMessageException(Message message, String protocolVersion)
            : base(String.Format("Message with type: {0} is not supported by protocol version: {1}", message.MessageType, protocolVersion))
        {
        }
    }

    public class MessageWriter : IHandshakeSender
    {
        public event OnMessageSent OnMessageSent;
        public event OnHandshakeSent OnHandshakeSent;

        private bool IsStopped { get; set; }
        private MessagePipe Pipe { get; set; }

        const int messageLengthByteCount = 4;

        /// <summary>
        /// Stays empty until negotiation succeeds; WriteMessage never reaches its version check
        /// before then, because the handshake check throws first.
        /// </summary>
        private String negotiatedVersion = "";
        private Boolean handshaken;

        public MessageWriter(MessagePipe pipe, IHandshakeReceiver receiver)
        {
            Pipe = pipe;
            receiver.OnHandshakeReceived += versions =>
            {
                if (handshaken)
                {
                    Utils.LogUtils.LogError("Already handshaken");
                    return;
                }

                // Our own order decides: if SupportedVersions yields A then B and the peer offers
                // B and A, A is chosen.
                foreach (var version in Protocol.SupportedVersions())
                {
                    if (versions.Contains(version))
                    {
                        negotiatedVersion = version;
                        Utils.LogUtils.Log(
                            String.Format("Negotiated protocol version: {0}", negotiatedVersion));
                        // Goes through SendMessage rather than WriteMessage because handshaken is
                        // still false here, and the Handshaken check would throw.
                        SendMessage(new HandshakeV1Message(new[] { negotiatedVersion }));
                        handshaken = true;
                        if (OnHandshakeSent != null)
                        {
                            OnHandshakeSent(negotiatedVersion);
                        }

                        return;
                    }
                }

                // When nothing matches, handshaken stays false, so every later WriteMessage throws
                // MessageSentBeforeHandshakenException.
                Utils.LogUtils.LogError(String.Format("No supported version received in handshake: {0}", String.Join(", ", versions)));
            };
        }

        private byte[] EncodeMessage(Message message)
        {
            var encodedMessage = message.Encode().ToString();
            
            return System.Text.Encoding.UTF8.GetBytes(encodedMessage);
        }

        private void SendMessage(Message message)
        {
            var encodedMessage = EncodeMessage(message);
            // BinaryWriter writes the int length as four little-endian bytes at the start of the
            // buffer and leaves the stream at position 4, where the payload follows; a 10-byte
            // payload gives a 14-byte buffer starting 0A 00 00 00.
            var writeBuffer = new byte[messageLengthByteCount + encodedMessage.Length];
            var stream = new MemoryStream(writeBuffer);
            var binaryWriter = new BinaryWriter(stream);
            binaryWriter.Write(encodedMessage.Length);
            int offset = 0;
            int count = encodedMessage.Length;
            stream.Write(encodedMessage, offset, count);
            count = writeBuffer.Length;
            Pipe.Write(writeBuffer, count);

            // Raised without waiting for the pipe's OnBytesWritten event.
            if (OnMessageSent != null)
            {
                OnMessageSent(message);
            }
        }

        public void WriteMessage(Message message)
        {
            // A stopped writer drops messages silently rather than throwing.
            if (IsStopped)
            {
                return;
            }

            if (!Handshaken)
            {
                throw new MessageSentBeforeHandshakenException(message);
            }

            if (!Protocol.IsMessageTypeSupported(message.MessageType, negotiatedVersion))
            {
                throw new UnsupportedMessageException(message, negotiatedVersion);
            }

            SendMessage(message);
        }

        public void Stop()
        {
            IsStopped = true;
        }

        public Boolean Handshaken
        {
            get { return handshaken;  }
        }

        public String NegotiatedVersion
        {
            get { return negotiatedVersion; }
        }
    }
}
