/*
 * Only constant values, structure layouts and one shell import are declared here, and they are
 * passed by callers to SendMessage-style calls and SHGetFileInfoW. Every structure is marshalled
 * sequentially, so its fields must keep the native order and size.
 */
using System;
using System.Runtime.InteropServices;

namespace Rennonor.Win32
{
	// Window messages, structures and shell calls the Rennonor code sends or declares, with the
	// values and layouts of the Windows headers.

	public enum WM
	{
		ERASEBKGND = 0x0014,
		HSCROLL = 0x0114,
		VSCROLL = 0x0115
	}

	public enum LVM
	{
		FIRST = 0x1000,
		/// <summary>
		/// 0x1000 + 31 = 0x101F; it is derived from FIRST, so changing FIRST moves it.
		/// </summary>
		GETHEADER = FIRST + 31
	}

	public enum HDM
	{
		FIRST = 0x1200,
		/// <summary>
		/// 0x1200 + 12 = 0x120C, the Unicode form, which pairs with the Unicode HDITEM below.
		/// </summary>
		SETITEMW = FIRST + 12
	}

	public enum EM
	{
		/// <summary>
		/// 0x0400 is WM_USER, so this is 0x0444.
		/// </summary>
		SETCHARFORMAT = 0x0400 + 68
	}

	[Flags]
	public enum SCF
	{
		SELECTION = 0x0001
	}

	[Flags]
	public enum HDI : uint
	{
		IMAGE = 0x0020,
		FMT = 0x0004
	}

	[Flags]
	public enum HDF
	{
		/// <summary>
		/// LEFT is zero, so a bitwise test can't detect it; it means neither RIGHT nor CENTER is
		/// set.
		/// </summary>
		LEFT = 0x0000,
		RIGHT = 0x0001,
		CENTER = 0x0002,
		IMAGE = 0x0800,
		BITMAP_ON_RIGHT = 0x1000,
		STRING = 0x4000
	}

	/// <summary>HDITEMW</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct HDITEM
	{
		public HDI mask;
		public int cxy;
		/// <summary>
		/// pszText is a raw pointer, so whoever fills it owns and frees the string memory.
		/// </summary>
		public IntPtr pszText;
		public IntPtr hbm;
		public int cchTextMax;
		public HDF fmt;
		public IntPtr lParam;
		public int iImage;
		public int iOrder;
		public uint type;
		public IntPtr pvFilter;
		public uint state;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct LVHITTESTINFO
	{
		public int x;
		public int y;
		public uint flags;
		public int iItem;
		public int iSubItem;
		public int iGroup;
	}

	/// <summary>CHARFORMAT2W</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct CHARFORMAT2
	{
		/// <summary>
		/// Set this to the marshalled size of the struct before sending; the control reads it to
		/// learn which layout it got.
		/// </summary>
		public int cbSize;
		public uint dwMask;
		public uint dwEffects;
		public int yHeight;
		public int yOffset;
		public int crTextColor;
		public byte bCharSet;
		public byte bPitchAndFamily;
		/// <summary>
		/// 32 Unicode characters make 64 bytes, and longer face names are cut.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string szFaceName;
		public short wWeight;
		public short sSpacing;
		public int crBackColor;
		public int lcid;
		public int dwReserved;
		public short sStyle;
		public short wKerning;
		public byte bUnderlineType;
		public byte bAnimation;
		public byte bRevAuthor;
		public byte bReserved1;
	}

	internal class Shell32
	{
		internal const uint SHGFI_ICON = 0x000000100;
		internal const uint SHGFI_LINKOVERLAY = 0x000008000;
		/// <summary>
		/// LARGEICON is zero, so it is what you get whenever SMALLICON is not set.
		/// </summary>
		internal const uint SHGFI_LARGEICON = 0x000000000;
		internal const uint SHGFI_SMALLICON = 0x000000001;
		internal const uint SHGFI_OPENICON = 0x000000002;
		/// <summary>
		/// With this flag the path need not exist, and dwFileAttributes (DIRECTORY or NORMAL)
		/// stands in for it.
		/// </summary>
		internal const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
		internal const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
		internal const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		/// <summary>
		/// When SHGFI_ICON is passed, the caller must destroy the icon handle returned in hIcon.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW")]
		internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
	}
}
