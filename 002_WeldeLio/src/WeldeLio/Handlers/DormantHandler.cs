/*
 * Listens for dormant-state change messages and records the reported state in configuration. The
 * constructor registers the handler with the router, and each message writes its IsDormant value
 * to the Browser.SBX.State.HasError boolean property.
 */
using System.Windows.Threading;
using ChromeHostManager;
using Utils;
using ConfigNamespace;

using ManageabilityLib;

namespace WeldeLio
{
    public class DormantHandler : MessageHandler
    {
        private IConfigObserverLib ConfigObsLib { get; }

        public DormantHandler(IConfigObserverLib configObsLib, MessageRouter messageRouter)
        {
            this.ConfigObsLib = configObsLib;
            messageRouter.RegisterMessageHandler(Message.Types.DormantStateChangedV1, this.HandleMessage);
        }

        public override bool HandleMessage(DormantStateChangedV1Message message)
        {
            // A dormant state is stored as an error flag. With ConfigObserverLib a failed write is
            // only logged, and the message is reported as handled either way.
            ConfigObsLib.SetBoolProperty("Browser.SBX.State.HasError", message.IsDormant);
            return true;
        }
    }
}
