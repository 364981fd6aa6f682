/*
 * Third revision of the URL filtering alert. Payload handling is inherited from V26; only the
 * message type and the BEA type string change.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class MakeUrlFilteringAlertV28Message : MakeUrlFilteringAlertV27Message
    {
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.MakeUrlFilteringAlertV28; } }
        public override string BEAMessageType { get { return "notification_makeUrlFilteringAlertV28"; } }
        #endregion
        #region Constructors
        public MakeUrlFilteringAlertV28Message(JToken payload) : base(payload)
        {
        }
        #endregion
        /// <summary>
        /// Selects the handler's MakeUrlFilteringAlertV28Message overload rather than the V27 one.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
