/*
 * Forwards URL-filtering alert messages of versions 26, 27 and 28 to the browser channel. The
 * constructor stores the browser info and the channel, then registers HandleMessage with the
 * router for the three alert types. Each overload encodes its message for the current browser and
 * sends the string form of the result as a notification.
 */
using Utils;
using System.Runtime.InteropServices;

namespace WeldeLio
{
	public class UrlFilteringMessageHandler : MessageHandler
	{
		private IBrowserInfo BrowserInfo { get; }
		private IBrChannel Channel { get; }

		public UrlFilteringMessageHandler(IBrowserInfo browserInfo, IBrChannel channel, MessageRouter messageRouter)
		{
			BrowserInfo = browserInfo;
			Channel = channel;

			// Register message
			messageRouter.RegisterMessageHandler(Message.Types.MakeUrlFilteringAlertV26, HandleMessage);
			messageRouter.RegisterMessageHandler(Message.Types.MakeUrlFilteringAlertV27, HandleMessage);
			messageRouter.RegisterMessageHandler(Message.Types.MakeUrlFilteringAlertV28, HandleMessage);
		}

		public override bool HandleMessage(MakeUrlFilteringAlertV26Message message)
		{

			// A COMException from sending is logged with its error code and reported as false,
			// while any other exception passes up to the caller.
			try
			{
				Channel.HandleBrowserExtensionNotification(message.EncodeBEAMessage(BrowserInfo.Browser).ToString());
				return true;
			}
			catch (COMException e)
			{
				LogUtils.LogError(string.Format("Error sending MakeUrlFilteringAlertV26Message: {0}", e.ErrorCode), "", 0, "");
				return false;
			}
		}


		/// <summary>
		/// This overload follows the same steps as the V26 one and differs only in message type and
		/// log text.
		/// </summary>
		public override bool HandleMessage(MakeUrlFilteringAlertV27Message message)
		{
			try
			{
				Channel.HandleBrowserExtensionNotification(message.EncodeBEAMessage(BrowserInfo.Browser).ToString());
				return true;
			}
			catch (COMException e)
			{
				LogUtils.LogError(string.Format("Error sending MakeUrlFilteringAlertV27Message: {0}", e.ErrorCode), "", 0, "");
				return false;
			}
		}

		public override bool HandleMessage(MakeUrlFilteringAlertV28Message message)
		{
			try
			{
				Channel.HandleBrowserExtensionNotification(message.EncodeBEAMessage(BrowserInfo.Browser).ToString());
				return true;
			}
			catch (COMException e)
			{
				LogUtils.LogError(string.Format("Error sending MakeUrlFilteringAlertV28Message: {0}", e.ErrorCode), "", 0, "");
				return false;
			}
		}

	}
}
