/*
 * A notification whose payload is passed untouched to the IPNotificationMessage base and sent
 * under BEA type notification_makePhishingReport. It defines no fields of its own.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class SendPhishingReportV22Message : IPNotificationMessage
    {
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.SendPhishingReportV22; } }
        public override string BEAMessageType { get { return "notification_makePhishingReport"; } }
        public SendPhishingReportV22Message(JToken payload) : base(payload)
        {
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

    }
}
