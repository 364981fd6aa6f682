using System;
using System.Runtime.InteropServices;

namespace BrariNor
{
	static class Shcore
	{
		public const int MDT_EFFECTIVE_DPI = 0;
		[DllImport("Shcore")]
		public static extern int GetDpiForMonitor(System.IntPtr hMonitor, int dpiType, out uint dpiX, out uint dpiY);
	}
}
