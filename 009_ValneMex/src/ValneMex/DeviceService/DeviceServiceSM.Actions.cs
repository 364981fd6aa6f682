using System;
using ManageabilityLib;

namespace ValneMex
{
	// The device-service events and the commands that the state machine's other half leaves out.
	public partial class DeviceServiceSM
	{
		private void RegisterDeviceActions(bool register)
		{
			try
			{
				if (register)
				{
					mUserDeviceService.StateChanged += UserDeviceService_StateChanged;
					mUserDeviceService.DoActions += UserDeviceService_DoActions;
					mUserDeviceService.Reconnected += UserDeviceService_Reconnected;
					mUserDeviceService.Disconnected += UserDeviceService_Disconnected;
				}
				else
				{
					mUserDeviceService.StateChanged -= UserDeviceService_StateChanged;
					mUserDeviceService.DoActions -= UserDeviceService_DoActions;
					mUserDeviceService.Reconnected -= UserDeviceService_Reconnected;
					mUserDeviceService.Disconnected -= UserDeviceService_Disconnected;
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("Failed to {0} device service events: {1}", register ? "register" : "unregister", ex));
			}
		}

		public bool BrEnable()
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.Enable();
			});
		}

		public bool BrRestart()
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.Restart();
			});
		}

		public bool BrWakeFromPassive()
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.WakeFromPassiveState();
			});
		}

		public bool BrBaseEditionFallback()
		{
			if (!Ready())
			{
				return false;
			}
			return TryDeviceCall(() =>
			{
				mUserDeviceService.BaseEditionFallback();
			});
		}
	}
}
