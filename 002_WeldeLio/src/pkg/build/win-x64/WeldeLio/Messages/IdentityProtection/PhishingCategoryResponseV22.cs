/*
 * Carries a URL category result as an IPPageCategory. The message can be built directly, decoded
 * from the internal payload, or translated from a browser extension assistant reply to a
 * PhishingCategoryRequestV22Message. EncodePayload writes the category under "category" after the
 * base fields.
 */
using Newtonsoft.Json.Linq;
using Utils;

namespace WeldeLio
{
    public class PhishingCategoryResponseV22Message : BEAResponseMessage
    {
        public enum IPPageCategory
        {
            Allowed,
            Blocked,
            Unknown,
            UserAllowed
        }

        protected const string categoryFieldName = "category";

        // Browser Extenstion Assistant
        protected const string beaCategoryFieldName = "category";


        public override Message.Types MessageType => Types.PhishingCategoryResponseV22;

        public override string BEAMessageType => "response_queryUrlCategory";

        public IPPageCategory Category { get; }


        public PhishingCategoryResponseV22Message(int id, IPPageCategory category)
            : base(id)
        {
            Category = category;
        }

        public PhishingCategoryResponseV22Message(JToken payload)
            : base(payload)
        {
            Category = JsonUtils.ReadEnumField<IPPageCategory>(payload, categoryFieldName);
        }

        /// <summary>
        /// Used when the extension assistant answers a request: the base constructor receives both
        /// the original request and the reply.
        /// </summary>
        public PhishingCategoryResponseV22Message(PhishingCategoryRequestV22Message request,
                                                  JToken browserExtensionAssistantResponse)
            : base(request, browserExtensionAssistantResponse)
        {
            // In the assistant reply the category arrives as a string, which ParseCategoryString
            // maps to an IPPageCategory. The internal payload path instead reads the enum with
            // ReadEnumField.
            var categoryStr = JsonUtils.ReadStringField(browserExtensionAssistantResponse, beaCategoryFieldName);

            Category = BEAIdentityProtectionUtils.ParseCategoryString(categoryStr);
        }

        protected override bool DoHandleMessage(IMessageHandler handler) => handler.HandleMessage(this);

        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);

            payload.WriteField(categoryFieldName, Category);
        }
    }
}
