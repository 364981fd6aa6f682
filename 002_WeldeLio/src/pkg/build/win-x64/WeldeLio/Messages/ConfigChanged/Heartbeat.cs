/*
 * Defines a heartbeat message that carries only an integer Id, written to and read from the JSON
 * key "id".
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class HeartbeatV10Message : Message
    {
        public override Types MessageType => Types.HeartbeatV10;

        public int Id { get; }

        public HeartbeatV10Message(int id)
        {
            Id = id;
        }

        /// <summary>
        /// Calls the parameterless base constructor, so Message receives no payload and only the Id
        /// is decoded here.
        /// </summary>
        public HeartbeatV10Message(JToken payload) : base()
        {
            Id = JsonUtils.ReadIntField(payload, "id");
        }

        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            payload.WriteField("id", Id);
        }
    }
}
