/*
 * Defines the version 1 download-complete message, which carries a URL and a file path as the
 * "urlSpec" and "fileSpec" payload fields. One constructor builds it from values and the other
 * from a received payload; EncodePayload writes the same two field names back, so a decoded
 * message encodes to the same fields.
 */
namespace WeldeLio
{
    using Newtonsoft.Json.Linq;
    using Utils;

    /// <summary>
    /// Version 1 message to indicate that it looks probable that a download has been completed.
    /// Contains the original url and assumed file system path to the downloaded file.
    /// </summary>
    public class DownloadCompleteV1Message : Message
    {
        // Field names
        protected const string urlSpecFieldName = "urlSpec";
        protected const string fileSpecFieldName = "fileSpec";

        // Properties
        public override Types MessageType { get { return Message.Types.DownloadCompleteV1; } }

        public string UrlSpec { get; }

        public string FileSpec { get; }

        public DownloadCompleteV1Message(string urlSpec, string fileSpec)
        {
            UrlSpec = urlSpec;
            FileSpec = fileSpec;
        }

        public DownloadCompleteV1Message(JToken payload)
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

            // When redaction is on, only the logged form changes: the path is replaced by its
            // length, so a 20-character path logs as "file path with length 20", while the URL
            // stays as written. The encoded message sent over the wire is built separately by
            // Encode and keeps the full path.
            if (LogUtils.Logger.RemoveSensitiveInformation)
            {
                string fileSpecSummary = string.Format("file path with length {0}", FileSpec.Length);
                encodedMessage[PayloadFieldName][fileSpecFieldName] = fileSpecSummary;
            }
        }

        /// <summary>
        /// Passing this selects the handler overload for DownloadCompleteV1Message, so a call
        /// through Message.HandleMessage reaches the typed method.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
