/*
 * Carries a list of host names and one allowInput flag. It is built either from values or from a
 * JSON payload, and EncodePayload writes both back under hostnames and allowInput.
 */
using Utils;
using Newtonsoft.Json.Linq;


namespace WeldeLio
{
    public class PhishingHostStatusChangeV22Message : Message
    {
        #region Fields
        protected const string hostnamesFieldName = "hostnames";
        protected const string allowInputFieldName = "allowInput";
        #endregion

        public override Message.Types MessageType { get { return WeldeLio.Message.Types.PhishingHostStatusChangeV22; } }

        public string[] Hostnames { get; }
        public bool AllowInput { get; }

        #region Constructors

        /// <summary>
        /// The array is stored by reference, so later changes made by the caller show up in
        /// Hostnames.
        /// </summary>
        public PhishingHostStatusChangeV22Message(string[] hostname, bool allowInput)
        {
            Hostnames = hostname;
            AllowInput = allowInput;
        }

        public PhishingHostStatusChangeV22Message(JToken payload)
        {
            Hostnames = JsonUtils.ReadStringArrayField(payload, hostnamesFieldName);
            AllowInput = JsonUtils.ReadBoolField(payload, allowInputFieldName);
        }

        #endregion

        protected override bool DoHandleMessage(IMessageHandler handler)
        {
            return handler.HandleMessage(this);
        }
        /// <summary>
        /// Writes only these two keys and does not call base.EncodePayload.
        /// </summary>
        protected override void EncodePayload(JObject payload)
        {
            JsonUtils.WriteField<string[]>(payload, hostnamesFieldName, Hostnames);
            JsonUtils.WriteField<bool>(payload, allowInputFieldName, AllowInput);
        }

    }
}
