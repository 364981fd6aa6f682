/*
 * Declares the COM interop types for a button component: edge flags, a rectangle, and a dispatch
 * interface to create, show, hide, retarget and destroy it.
 */
using System.Runtime.InteropServices;

namespace BrariNorLib
{
	[Guid("3F389514-0AA8-406F-BB34-9658A774BB6B")]
	[TypeIdentifier("A5BDB327-2303-48B0-BF44-D69060A47787", "BrariNorLib.Edges")]
	public enum Edges
	{
		EdgesNone = 0x0,
		EdgesLeft = 0x1,
		EdgesTop = 0x2,
		EdgesRight = 0x4,
		EdgesBottom = 0x8,
		/// <summary>
		/// Each edge is one bit, so flags combine with OR; EdgesAll is 1|2|4|8 = 0xf.
		/// </summary>
		EdgesAll = 0xf
	}

	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	[TypeIdentifier("A5BDB327-2303-48B0-BF44-D69060A47787", "BrariNorLib.tagRECT")]
	public struct tagRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	[ComImport]
	[Guid("3057E9FB-9297-4BEF-B41E-20EFE386AF77")]
	[TypeIdentifier]
	public interface IBrariNor
	{
		[DispId(1)]
		void Create([In] long hWndOwner, [In] long appid, [In, MarshalAs(UnmanagedType.BStr)] string path, [In] sbyte show_trust_file_ui);

		[DispId(2)]
		void Destroy();

		/// <summary>
		/// The rectangle is passed by reference, as a pointer to the owner frame's bounds.
		/// </summary>
		[DispId(3)]
		void Show([In] ref tagRECT pOwnerFrameBounds, [In] Edges touchingEdges);

		[DispId(4)]
		void Hide();

		[DispId(5)]
		void SetPath([In, MarshalAs(UnmanagedType.BStr)] string path);
	}
}
