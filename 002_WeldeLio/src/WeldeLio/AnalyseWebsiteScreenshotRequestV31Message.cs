/*
 * Carries a request to analyse a website screenshot. The constructor reads url and
 * screenshotBase64 from the payload, EncodeBEAMessage rebuilds them into a flat BEA object along
 * with the request type, and EncodeStringRepresentation masks the image data in the text form. The
 * screenshot stays a base64 string throughout; nothing here decodes it.
 */
using Utils;

using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class AnalyseWebsiteScreenshotRequestV31Message : BEARequestMessage
    {
        #region Fields
        /// <summary>
        /// Payload and BEA key names are kept as separate constants so each side can be named on
        /// its own; for both fields they hold the same text here.
        /// </summary>
        protected const string urlFieldName = "url";
        protected const string beaUrlFieldName = "url";

        protected const string screenshotBase64FieldName = "screenshotBase64";
        protected const string beaScreenshotBase64FieldName = "screenshotBase64";
        #endregion
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.AnalyseWebsiteScreenshotRequestV31; } }
        public override string BEAMessageType
        {
            get
            {
                return "request_analyseWebsiteScreenshot";
            }
        }

        public string Url { get; }
        public string ScreenshotBase64 { get; }

        #endregion
        #region Constructors
        
        public AnalyseWebsiteScreenshotRequestV31Message(JToken payload) : base(payload)
        {
            Url = JsonUtils.ReadStringField(payload, urlFieldName);
            ScreenshotBase64 = JsonUtils.ReadStringField(payload, screenshotBase64FieldName);
        }
        #endregion

        #region Helper Methods
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        protected override void EncodeStringRepresentation(JToken encodedMessage)
        {
            base.EncodeStringRepresentation(encodedMessage);

            // The base call must run first because it builds the object edited here. A non-empty
            // screenshot is swapped for "..." to keep the text form short, while an empty one is
            // left as it is.
            if (encodedMessage[PayloadFieldName][screenshotBase64FieldName].ToString() != string.Empty)
            {
                encodedMessage[PayloadFieldName][screenshotBase64FieldName] = JToken.FromObject("...");
            }
        }
        #endregion
        public override JToken EncodeBEAMessage(ExtensionUtils.Browser? browser)
        {
            var beaMessage = new JObject();

            EncodeBEAMessageType(beaMessage);

            beaMessage[beaUrlFieldName] = Url;
            beaMessage[beaScreenshotBase64FieldName] = ScreenshotBase64;

            return beaMessage;
        }
    }
}
