/*
 * Carries one boolean flag, exposed as Enabled but stored under the payload key running. It
 * derives directly from Message rather than from a notification base.
 */
using Utils;

using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class IdentityProtectionRunningV24Message : Message
    {
        #region Fields
        protected const string runningFieldName = "running";
        #endregion

        #region Constructors
        public IdentityProtectionRunningV24Message(bool enabled)
        {
            Enabled = enabled;
        }
        public IdentityProtectionRunningV24Message(JToken payload)
        {
            Enabled = JsonUtils.ReadBoolField(payload, runningFieldName);
        }
        #endregion

        public override Message.Types MessageType { get { return Message.Types.IdentityProtectionRunningV24; } }

        public bool Enabled { get; }

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
       
        /// <summary>
        /// Writes only the running key and does not call base.EncodePayload; a true flag gives
        /// running: true.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField<bool>(payload, runningFieldName, Enabled);
        }
    }
}
