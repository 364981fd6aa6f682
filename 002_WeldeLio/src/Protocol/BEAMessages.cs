namespace WeldeLio
{
    using System;
    using Newtonsoft.Json.Linq;
    using Utils;

    /// <summary>
    /// Base for messages in the BrowserExtensionAssistant format, where the type is a string name
    /// rather than the numeric Message type.
    /// </summary>
    public abstract class BEABaseMessage : Message
    {
        // Field names
        protected const string beaTypeFieldName = "type";

        // Properties
        public abstract string BEAMessageType { get; }
    }

    // Base class for messages sent to BrowserExtensionAssistant
    public abstract class BEAOutgoingMessage : BEABaseMessage
    {
        public abstract JToken EncodeBEAMessage(ExtensionUtils.Browser? browser);

        protected void EncodeBEAMessageType(JToken encodedBEAMessage)
        {
            // Writes the string type at the top level of the JSON and replaces any "type" already
            // there.
            encodedBEAMessage[beaTypeFieldName] = BEAMessageType;
        }
    }

    // Base class for requests sent to BrowserExtensionAssistant that expect a response (see for example PhishingCategoryRequestV22Message)
    // Encode/Decode pair as requests sent to BrowserExtensionAssistant have to set "id" as top-level element for BEA's response to include "id"
    // Decode function is required for serialising them from PluginMessages and for test framework
    public abstract class BEARequestMessage : BEAOutgoingMessage
    {
        // Field names
        protected const string idFieldName = "id";

        // Properties
        public int Id { get; }

        public BEARequestMessage(int id)
        {
            Id = id;
        }

        // Decoding: read always 'id' from top-level json
        public BEARequestMessage(JToken payload)
        {
            // Reads the id from the top level of the payload, where EncodePayload writes it.
            Id = JsonUtils.ReadIntField(payload, idFieldName);
        }

        // Encoding: encode the the overriden class, then write 'id' to a field in top-level json
        protected override void EncodePayload(JObject payload)
        {
            // Subclasses that override this must still write the id, or the decoding constructor
            // cannot read it back.
            JsonUtils.WriteField(payload, idFieldName, Id);
        }
    }

    // Base class for responses sent from BrowserExtensionAssistant that also have an Id field (see e.g. PhishingCategoryResponseV22Message)
    // Uses the convention that 'id' is the first element inside the 'payload' within the response from  BrowserExtensionAssistant
    // EncodePayload and DecodePayload functions are required for test framework
    public abstract class BEAResponseMessage : BEABaseMessage
    {
        // Field names
        protected const string idFieldName = "id";

        // Properties
        public int Id { get; }

        public BEAResponseMessage(int id)
        {
            Id = id;
        }

        // Use for test framework deserialisation back to plugin message
        public BEAResponseMessage(JToken payload)
        {
            // Reads the id from the same place EncodePayload writes it.
            Id = JsonUtils.ReadIntField(payload, idFieldName);
        }

        /// <summary>
        /// Constructs BEAResponseMessage which derives from
        /// a correctly typed request and response from
        /// BrowserExtensionAssistant
        /// </summary>
        /// <param name="request">The BEARequestMessage that was sent to BrowserExtensionAssistant</param>
        /// <param name="browserExtensionAssistantResponse">The response from BrowserExtensionAssistant</param>
        public BEAResponseMessage(BEARequestMessage request, JToken browserExtensionAssistantResponse)
        {
            // The response type must equal this class's BEAMessageType. A mismatch throws
            // ArgumentException, which the handlers catch so they can still send a fallback reply.
            string messageBEAType = JsonUtils.ReadStringField(browserExtensionAssistantResponse, "type");
            if (messageBEAType != BEAMessageType)
            {
                throw new ArgumentException($"Incorrect BEA response type. Expected {BEAMessageType} but got {messageBEAType}");
            }

            // The id comes from the request, not the response, so the reply always carries the id
            // the requester sent.
            Id = request.Id;
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, idFieldName, Id);
        }
    }


    // Base class for notifications sent to BrowserExtensionAssistant
    public abstract class IPNotificationMessage : BEAOutgoingMessage
    {
        // Field names
        protected const string ipAppTypeFieldName = "appType";

        // Properties
        public JToken Payload { get; }  // notification JSON

        /// <summary>
        /// Stores the notification JSON as given. Encode sends it as is.
        /// </summary>
        public IPNotificationMessage (JToken payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// Bypasses the base Encode so the stored notification becomes the payload directly and
        /// EncodePayload is never used.
        /// </summary>
        public override JToken Encode()
        {
            JObject encodedMessage = new JObject();
            EncodeType(encodedMessage);

            encodedMessage[PayloadFieldName] = Payload;
            return encodedMessage;
        }

        // This method should never be called
        protected override void EncodePayload(JObject payload) { }

        // Encode for sending to BEA. We include an appType field to allow BEA to make use of different platform features
        public override JToken EncodeBEAMessage(ExtensionUtils.Browser? browser)
        {
            // Clones first so adding type and appType leaves Payload untouched for Encode.
            JToken encodedBEAMessage = Payload.DeepClone();
            EncodeBEAMessageType(encodedBEAMessage);

            // Identity Protection uses appType to determine whether to use Secure Session UI or Edge-specific UI
            string appType = BEAIdentityProtectionUtils.GetAppType(browser);
            // Written after the type field, replacing any appType already in the payload.
            encodedBEAMessage[ipAppTypeFieldName] = appType;

            return encodedBEAMessage;
        }
    }
}
