/*
 * Wraps a user-action notification whose JSON payload goes unchanged to the IPNotificationMessage
 * base. It adds no fields of its own, only the message type and the BEA type string.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class AddPhishingReportActionV22Message : IPNotificationMessage
    {
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.AddPhishingReportActionV22; } }
        public override string BEAMessageType { get { return "notification_userAction"; } }
        #endregion

        #region Constructors
        public AddPhishingReportActionV22Message(JToken payload) : base(payload)
        {
        }
        #endregion
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

    }
}
