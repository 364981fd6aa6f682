/*
 * Same payload and screenshot masking as V22, sent under its own message type and the BEA type
 * notification_preparePhishingAlertV28. DoHandleMessage picks the handler's V28 overload.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class PreparePhishingReportV28Message : PreparePhishingReportV22Message
    {
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.PreparePhishingReportV28; } }
        public override string BEAMessageType { get { return "notification_preparePhishingAlertV28"; } }

        public PreparePhishingReportV28Message(JToken payload) : base(payload)
        {
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
