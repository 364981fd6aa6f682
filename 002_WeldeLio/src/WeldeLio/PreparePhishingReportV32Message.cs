/*
 * Inherits payload handling and screenshot masking through V28, changing only the message type and
 * the BEA type string. DoHandleMessage selects the handler's V32 overload.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class PreparePhishingReportV32Message : PreparePhishingReportV28Message
    {
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.PreparePhishingReportV32; } }
        public override string BEAMessageType { get { return "notification_preparePhishingAlertV32"; } }
        public PreparePhishingReportV32Message(JToken payload) : base(payload)
        {
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
