/*
 * Builds a URL category query in two wire formats: the internal payload produced by EncodePayload,
 * and a JSON object for the browser extension assistant produced by EncodeBEAMessage. Both formats
 * carry the same Url, each under its own "url" key constant.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class PhishingCategoryRequestV22Message : BEARequestMessage
    {
        protected const string urlFieldName = "url";

        // Browser Extenstion Assistant
        protected const string beaUrlFieldName = "url";


        public override Message.Types MessageType => Message.Types.PhishingCategoryRequestV22;

        public override string BEAMessageType => "request_queryUrlCategory";

        public string Url { get; }


        public PhishingCategoryRequestV22Message(int id, string url)
            : base(id)
        {
            Url = url;
        }

        public PhishingCategoryRequestV22Message(JToken payload)
            : base(payload)
        {
            Url = JsonUtils.ReadStringField(payload, urlFieldName);
        }

        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            payload.WriteField(urlFieldName, Url);
        }

        /// <summary>
        /// The browser argument is not used. The result starts as an empty object, receives the
        /// message type from EncodeBEAMessageType and then the Url, without the fields that
        /// EncodePayload writes.
        /// </summary>
        public override JToken EncodeBEAMessage(ExtensionUtils.Browser? browser)
        {
            var beaMessage = new JObject();

            EncodeBEAMessageType(beaMessage);

            beaMessage[beaUrlFieldName] = Url;

            return beaMessage;
        }
    }
}
