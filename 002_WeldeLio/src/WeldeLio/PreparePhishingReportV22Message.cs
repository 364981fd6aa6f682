/*
 * A notification whose payload goes unchanged to the IPNotificationMessage base. Its only
 * behaviour of its own is to shorten the screenshot in the text form of the message, and V28 and
 * V32 derive from it.
 */
using Utils;
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class PreparePhishingReportV22Message : IPNotificationMessage
    {
        #region Fields
        /// <summary>
        /// Used only for masking; no property reads this key from the payload.
        /// </summary>
        protected const string screenshotBase64FieldName = "screenshotBase64";
        #endregion

        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.PreparePhishingReportV22; } }
        public override string BEAMessageType { get { return "notification_preparePhishingAlert"; } }

        #endregion

        #region Constructors
        public PreparePhishingReportV22Message(JToken payload) : base(payload)
        {
        }

        #endregion
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        #region public methods
        protected override void EncodeStringRepresentation(JToken encodedMessage)
        {
            base.EncodeStringRepresentation(encodedMessage);

            // After the base builds the text form, a non-empty screenshot is replaced by "..." to
            // keep it short; an empty one is left as it is.
            if (encodedMessage[PayloadFieldName][screenshotBase64FieldName].ToString() != string.Empty)
            {
                encodedMessage[PayloadFieldName][screenshotBase64FieldName] = JToken.FromObject("...");
            }
        }
        #endregion
    }
}
