/*
 * Defines the version 1 log message, which carries a level and a text. The level is read with
 * JsonUtils.ReadEnumField and written back through WriteField, and the message reaches its handler
 * through the usual HandleMessage double dispatch.
 */
namespace WeldeLio
{
    using Newtonsoft.Json.Linq;
    using Utils;

    public class LogMessageV1Message : Message
    {
        // Field names
        protected const string levelFieldName = "level";
        protected const string messageFieldName = "message";

        // Types
        public enum LogLevel
        {
            /// <summary>
            /// LogMessageHandler treats only Error specially; any other level is logged as ordinary
            /// information.
            /// </summary>
            Info = 0,
            Error = 1
        };

        // Properties
        public override Types MessageType { get { return WeldeLio.Message.Types.LogMessageV1; } }

        public LogLevel Level { get; }

        /// <summary>
        /// This property has the same name as the Message base class, which is why MessageType
        /// names the enum in full as WeldeLio.Message.Types.
        /// </summary>
        public string Message { get; }

        public LogMessageV1Message(LogLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        public LogMessageV1Message(JToken payload)
        {
            Level = JsonUtils.ReadEnumField<LogLevel>(payload, levelFieldName);
            Message = JsonUtils.ReadStringField(payload, messageFieldName);
        }

        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField(payload, levelFieldName, Level);
            JsonUtils.WriteField(payload, messageFieldName, Message);
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
