/*
 * Imports a native StdCall function that takes an interaction name as a wide string and returns an
 * int.
 */
using System.Runtime.InteropServices;

namespace BrariNor
{
	static class DeviceService
	{
		[DllImport("BrDeviceServiceComm.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int ReportSecureViewButtonInteraction([MarshalAs(UnmanagedType.LPWStr)] string interaction);
	}
}
