/*
 * A notification whose payload passes untouched to the IPNotificationMessage base. The V27 and V28
 * classes derive from it and change only the message type and the BEA type string.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class MakeUrlFilteringAlertV26Message : IPNotificationMessage
    {
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.MakeUrlFilteringAlertV26; } }
        public override string BEAMessageType { get { return "notification_makeUrlFilteringAlert"; } }
        #endregion

        #region Constructors
        public MakeUrlFilteringAlertV26Message(JToken payload) : base(payload)
        {
        }
        #endregion
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }

    }
}
