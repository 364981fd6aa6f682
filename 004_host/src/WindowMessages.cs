namespace BrariNor
{
	static class WindowMessages
	{
		public const uint WM_COMMAND = 0x0111;
	}
}
