/*
 * Defines the version 1 handshake message, which carries an array of version strings in the
 * "versions" payload field. JsonUtils reads the array when decoding and writes it back when
 * encoding.
 */
namespace WeldeLio
{
    using Newtonsoft.Json.Linq;
    using Utils;

    public class HandshakeV1Message : Message
    {
        // Field names
        protected const string versionsFieldName = "versions";

        // Properties
        public override Types MessageType { get { return Types.HandshakeV1; } }

        public string[] Versions { get; }

        public HandshakeV1Message(string[] versions)
        {
            Versions = versions;
        }

        public HandshakeV1Message(JToken payload)
        {
            Versions = JsonUtils.ReadStringArrayField(payload, versionsFieldName);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, versionsFieldName, Versions);
        }

        /// <summary>
        /// Passing this picks the handler overload for HandshakeV1Message.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
