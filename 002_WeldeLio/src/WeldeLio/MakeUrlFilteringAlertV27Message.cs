/*
 * Same payload as V26, but sent under its own message type and the BEA type
 * notification_makeUrlFilteringAlertV27.
 */
using Newtonsoft.Json.Linq;

namespace WeldeLio
{
    public class MakeUrlFilteringAlertV27Message : MakeUrlFilteringAlertV26Message
    {
        #region Properties
        public override Message.Types MessageType { get { return WeldeLio.Message.Types.MakeUrlFilteringAlertV27; } }
        public override string BEAMessageType { get { return "notification_makeUrlFilteringAlertV27"; } }
        #endregion
        #region Constructors

        public MakeUrlFilteringAlertV27Message(JToken payload) : base(payload)
        {
        }
        #endregion
        /// <summary>
        /// Overridden so that the handler's V27 overload is chosen instead of the V26 one.
        /// </summary>
        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
    }
}
