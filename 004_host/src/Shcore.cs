/*
 * Imports the Shcore GetDpiForMonitor call, which returns an HRESULT and writes a monitor's X and
 * Y DPI.
 */
using System;
using System.Runtime.InteropServices;

namespace BrariNor
{
	static class Shcore
	{
		public const int MDT_EFFECTIVE_DPI = 0;
		public enum MONITOR_DPI_TYPE
		{
			MDT_EFFECTIVE_DPI = 0,
		}
		[DllImport("Shcore")]
		public static extern int GetDpiForMonitor(System.IntPtr hMonitor, MONITOR_DPI_TYPE dpiType, out uint dpiX, out uint dpiY);
	}
}
