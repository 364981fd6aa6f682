/*
 * Defines the version 30 download-created message, which carries a URL and a file path in the
 * "urlSpec" and "fileSpec" payload fields. Decoding, encoding and log redaction work the same way
 * as in DownloadCompleteV1Message, with only the Types value differing.
 */
namespace WeldeLio
{
    using Newtonsoft.Json.Linq;
    using Utils;

    /// <summary>
    /// V30 message to indicate that a download has been created. Contains the original url specification.
    /// </summary>
    public class DownloadCreatedV30Message : Message
    {
        // Field names
        protected const string urlSpecFieldName = "urlSpec";
        protected const string fileSpecFieldName = "fileSpec";

        // Properties
        public override Types MessageType { get { return Message.Types.DownloadCreatedV30; } }

        public string UrlSpec { get; }

        public string FileSpec { get; }

        public DownloadCreatedV30Message(string urlSpec, string fileSpec)
        {
            UrlSpec = urlSpec;
            FileSpec = fileSpec;
        }

        public DownloadCreatedV30Message(JToken payload)
        {
            UrlSpec = JsonUtils.ReadStringField(payload, urlSpecFieldName);
            FileSpec = JsonUtils.ReadStringField(payload, fileSpecFieldName);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, urlSpecFieldName, UrlSpec);
            JsonUtils.WriteField(payload, fileSpecFieldName, FileSpec);
        }

        protected override void EncodeStringRepresentation(JToken encodedMessage)
        {
            base.EncodeStringRepresentation(encodedMessage);

            // With redaction on, ToString shows only the path's length, so a 12-character path
            // appears as "file path with length 12". The encoded message is untouched, and a null
            // FileSpec makes this throw, which sends ToString to its fallback.
            if (LogUtils.Logger.RemoveSensitiveInformation)
            {
                string fileSpecSummary = string.Format("file path with length {0}", FileSpec.Length);
                encodedMessage[PayloadFieldName][fileSpecFieldName] = fileSpecSummary;
            }
        }

        /// <summary>
        /// Passing this selects the handler overload for DownloadCreatedV30Message.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
