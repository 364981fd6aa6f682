/*
 * A notification with no data, sent under BEA type notification_helperExited; the parameterless
 * constructor hands an empty JObject to the base as its payload.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class HelperExitedV22Message : IPNotificationMessage
    {
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.HelperExitedV22; } }
        public override string BEAMessageType { get { return "notification_helperExited"; } }
        public HelperExitedV22Message() : base(new JObject())
        {
        }
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
