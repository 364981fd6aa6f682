/*
 * Reads length-prefixed UTF-8 messages from the pipe in a loop and raises each one as a string
 * through OnMessageRead.
 */
using System;
using Utils;
using System.Text;

namespace WeldeLio
{
    public class MessageReader
    {
        public event OnMessageLengthRead OnMessageLengthRead;
        public event OnMessageRead OnMessageRead;

        /// <summary>
        /// Checked only at the start of each read cycle, so a message already being read still
        /// completes and is delivered after Stop.
        /// </summary>
        private bool IsStopped { get; set; }
        private IMessagePipe MessagePipe { get; }

        public MessageReader(IMessagePipe pipe)
        {
            MessagePipe = pipe;
            // End of input stops the loop, so no new read is requested after EOF.
            MessagePipe.OnInputClosed += Stop;
        }

        public void Start()
        {
            if (IsStopped)
            {
                return;
            }
            ReadMessage();
        }

        public void Stop()
        {
            IsStopped = true;
        }

        private void ReadMessage()
        {
            if (IsStopped)
            {
                return;
            }

            var messageLengthByteCount = 4;

            MessagePipe.Read(messageLengthByteCount, messageLengthBuffer =>
            {
                int dstOffset = 0;
                // Uses the machine's byte order; on little-endian hardware the bytes 05 00 00 00
                // give a length of 5, matching the little-endian prefix BinaryWriter produces in
                // MessageWriter.
                int messageLength = BitConverter.ToInt32(messageLengthBuffer, dstOffset);

                if (OnMessageLengthRead != null)
                {
                    OnMessageLengthRead(messageLength);
                }

                MessagePipe.Read(messageLength, messageBuffer =>
                {
                    var encodedMessage = Encoding.UTF8.GetString(messageBuffer);
                    if (OnMessageRead != null)
                    {
                        OnMessageRead(encodedMessage);
                    }

                    // The next read starts only after this message's subscribers return, so
                    // messages are delivered one at a time and in order.
                    ReadMessage();
                });
            });
        }
    }
}
