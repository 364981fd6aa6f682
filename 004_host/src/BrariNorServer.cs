using System;
using System.Runtime.InteropServices;
using System.Windows;
using BrariNorLib;

namespace BrariNor
{
	// The COM class that the native product creates (CLSID Constants.BrariNorGuidString) for each document window:
	// it floats the secure-view button over the window hWndOwner and moves, hides and destroys it with that window.
	[ComVisible(true)]
	[Guid(Constants.BrariNorGuidString)]
	[ClassInterface(ClassInterfaceType.None)]
	public class BrariNorServer : IBrariNor
	{
		private FloatingButton mButton;

		public void Create(long hWndOwner, long appid, string path, sbyte show_trust_file_ui)
		{
			LogWithAppId.Info((uint)appid, $"Create(0x{hWndOwner:X}, {path}, {show_trust_file_ui})");
			mButton = new FloatingButton(new IntPtr(hWndOwner), (uint)appid);
			mButton.menuPopup.Model.ShowTrustFileUI = show_trust_file_ui != 0;
			mButton.menuPopup.Model.FilePath = path;
		}

		public void Destroy()
		{
			mButton?.Close();
			mButton = null;
		}

		public void Show(ref tagRECT pOwnerFrameBounds, Edges touchingEdges)
		{
			mButton?.ShowButton(new Rect(pOwnerFrameBounds.left, pOwnerFrameBounds.top,
				pOwnerFrameBounds.right - pOwnerFrameBounds.left, pOwnerFrameBounds.bottom - pOwnerFrameBounds.top), touchingEdges);
		}

		public void Hide()
		{
			mButton?.HideButton();
		}

		public void SetPath(string path)
		{
			if (mButton != null)
				mButton.menuPopup.Model.FilePath = path;
		}
	}
}
