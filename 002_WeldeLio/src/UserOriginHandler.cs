/*
 * Keeps the user's remembered trusted and untrusted origins in two string-list config properties.
 * Adding appends one origin to the matching list, and clearing all decisions empties both lists.
 * Clearing a single origin removes it from the list picked by the message's Type.
 */
using Utils;
using System;

namespace WeldeLio
{
	public class UserOriginHandler : MessageHandler
	{
		private IConfigObserverLib ConfigObsLib { get; }

		public UserOriginHandler(IConfigObserverLib configObsLib, MessageRouter messageRouter)
		{
			ConfigObsLib = configObsLib;

			// Register the messages
			messageRouter.RegisterMessageHandler(Message.Types.AddUserTrustedOriginV1, HandleMessage);
			messageRouter.RegisterMessageHandler(Message.Types.AddUserUntrustedOriginV1, HandleMessage);
			messageRouter.RegisterMessageHandler(Message.Types.ClearRememberedDecisionsV1, HandleMessage);
			messageRouter.RegisterMessageHandler(Message.Types.ClearRememberedOriginV3, HandleMessage);
		}

		public override bool HandleMessage(AddUserTrustedOriginV1Message message)
		{
			ConfigObsLib.AddToStringListProperty("Browser.SBX.State.UserTrustedOrigins", message.Origin);

			return true;
		}

		public override bool HandleMessage(AddUserUntrustedOriginV1Message message)
		{
			ConfigObsLib.AddToStringListProperty("Browser.SBX.State.UserUntrustedOrigins", message.Origin);

			return true;

		}

		/// <summary>
		/// Both lists are replaced by empty arrays in one call each, rather than having their
		/// entries removed one at a time.
		/// </summary>
		public override bool HandleMessage(ClearRememberedDecisionsV1Message message)
		{
			ConfigObsLib.SetStringListProperty("Browser.SBX.State.UserTrustedOrigins", new string[] { });
			ConfigObsLib.SetStringListProperty("Browser.SBX.State.UserUntrustedOrigins", new string[] { });

			return true;
		}

		public override bool HandleMessage(ClearRememberedOriginV3Message message)
		{
			// type_str holds the property name chosen below, and the default branch returns before
			// type_str is used.
			string type_str;

			switch (message.Type)
			{
				case ClearRememberedOriginV3Message.RememberedOriginTypes.Trusted:
					type_str = "Browser.SBX.State.UserTrustedOrigins";
					break;
				case ClearRememberedOriginV3Message.RememberedOriginTypes.Untrusted:
					type_str = "Browser.SBX.State.UserUntrustedOrigins";
					break;
				// Any Type other than Trusted or Untrusted is logged and reported as false, which
				// leaves both lists unchanged.
				default:
					LogUtils.LogError("Invalid RememberedOriginTypes enum value in UserOriginHandler::HandleMessage(ClearRememberOriginV2Message)", "", 0, "");
					return false;
			}

			ConfigObsLib.RemoveFromStringListProperty(type_str, message.Origin);
			return true;

		}
	}
}
