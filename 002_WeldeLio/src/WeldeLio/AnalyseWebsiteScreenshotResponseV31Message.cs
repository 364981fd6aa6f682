/*
 * Holds the result of a website screenshot analysis: an outcome, the analysed URL and any brand
 * logos found. It can be built in three ways: from explicit values, from an encoded internal
 * message, or from a BEA reply paired with the request that caused it. EncodePayload writes the
 * three values back under the non-BEA key names.
 */
using Utils;

using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class AnalyseWebsiteScreenshotResponseV31Message : BEAResponseMessage
    {
        /// <summary>
        /// Outcome of the analysis. Failure is 0, so it is also the enum's default value.
        /// </summary>
        public enum AnalysisResult
        {
            Failure = 0,
            NoLogoFound = 1,
            UnknownLogoFound = 2,
            KnownLogoFound = 3
        };

        #region Fields
        protected const string resultFieldName = "result";
        protected const string beaResultFieldName = "result";

        protected const string urlFieldName = "url";
        protected const string beaUrlFieldName = "url";

        protected const string identifiedBrandLogosFieldName = "identifiedBrandLogos";
        protected const string beaIdentifiedBrandLogosFieldName = "identifiedBrandLogos";

        #endregion
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.AnalyseWebsiteScreenshotResponseV31; } }
        public override string BEAMessageType { get { return "response_analyseWebsiteScreenshot"; } }
        public AnalysisResult Result { get; }
        public string Url { get; }
        public BrandLogo[] IdentifiedBrandLogos { get; }

        #endregion
        #region Constructors
        /// <summary>
        /// Builds from explicit values; only the id is handed to the base constructor.
        /// </summary>
        public AnalyseWebsiteScreenshotResponseV31Message(int id, AnalysisResult result, string url, BrandLogo[] identifiedBrandLogos)
            : base(id)
        {
            Result = result;
            Url = url;
            IdentifiedBrandLogos = identifiedBrandLogos;
        }

        /// <summary>
        /// Rebuilds a message from its encoded form, reading the non-BEA key names.
        /// </summary>
        public AnalyseWebsiteScreenshotResponseV31Message(JToken encodedMessage) : base(encodedMessage)
        {
            Result = JsonUtils.ReadEnumField<AnalysisResult>(encodedMessage, resultFieldName);

            Url = JsonUtils.ReadStringField(encodedMessage, urlFieldName);
            IdentifiedBrandLogos = JsonUtils.ReadBrandLogoArray(encodedMessage, identifiedBrandLogosFieldName);
        }

        /// <summary>
        /// Converts a BEA reply into this message. The request and the raw reply go to the base
        /// constructor, and the three fields come from the reply under the bea key names.
        /// </summary>
        public AnalyseWebsiteScreenshotResponseV31Message(AnalyseWebsiteScreenshotRequestV31Message request, JToken browserExtensionAssistantResponse)
            : base(request, browserExtensionAssistantResponse)
        {
            Result = JsonUtils.ReadEnumField<AnalysisResult>(browserExtensionAssistantResponse, beaResultFieldName);

            Url = JsonUtils.ReadStringField(browserExtensionAssistantResponse, beaUrlFieldName);
            IdentifiedBrandLogos = JsonUtils.ReadBrandLogoArray(browserExtensionAssistantResponse, beaIdentifiedBrandLogosFieldName);
        }
        #endregion
        #region Helper Methods
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

        /// <summary>
        /// Base fields are written first. The logos are then serialized one by one into a new
        /// JArray, so two found logos give a two-element array and no logos give [].
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            base.EncodePayload(payload);
            JsonUtils.WriteField<AnalysisResult>(payload, resultFieldName, Result);
            JsonUtils.WriteField<string>(payload, urlFieldName, Url);

            var brandLogos = new JArray();
            foreach (BrandLogo brandLogo in IdentifiedBrandLogos)
            {
                brandLogos.Add(brandLogo.Serialize());
            }
            payload[identifiedBrandLogosFieldName] = brandLogos;
        }

        #endregion
    }
}
