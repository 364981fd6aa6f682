/*
 * A notification with no data, sent under BEA type notification_helperRunning. Because it takes no
 * input, its only constructor passes an empty JObject to the base as the payload.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class HelperRunningV22Message : IPNotificationMessage
    {
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.HelperRunningV22; } }
        public override string BEAMessageType { get { return "notification_helperRunning"; } }
        public HelperRunningV22Message() : base(new JObject())
        {
        }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

    }
}
