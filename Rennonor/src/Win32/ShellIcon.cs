using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Rennonor.Win32
{
    /// <summary>
    /// Provides static methods to read system icons for both folders and files.
    /// </summary>
    /// <example>
    /// <code>ShellIcon.GetFileIcon("c:\\general.xls", ShellIcon.IconSize.Small, false);</code>
    /// </example>
	public sealed class ShellIcon
	{
		/// <summary>
		/// Upper-case extensions without the dot whose icon can differ from file to file.
		/// IsConstantIcon returns false for them.
		/// </summary>
		private static readonly string[] VariableIcons =  {"EXE"};

		/// <summary>
		/// Options to specify the size of icons to return.
		/// </summary>
		public enum IconSize
		{
			/// <summary>
			/// Specify large icon - 32 pixels by 32 pixels.
			/// </summary>
			Large = 0,
			/// <summary>
			/// Specify small icon - 16 pixels by 16 pixels.
			/// </summary>
			Small = 1
		}

		/// <summary>
		/// Options to specify whether folders should be in the open or closed state.
		/// </summary>
		public enum FolderType
		{
			/// <summary>
			/// Specify open folder.
			/// </summary>
			Open = 0,

			/// <summary>
			/// Specify closed folder.
			/// </summary>
			Closed = 1
		}

		/// <summary>
		/// Returns an icon for a given file - indicated by the name parameter.
		/// </summary>
		/// <param name="name">Pathname for file.</param>
		/// <param name="size">Large or small</param>
		/// <param name="linkOverlay">Whether to include the link icon</param>
		/// <returns>System.Drawing.Icon</returns>
  		public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay) 
		{
            
			Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();
			// SHGFI_USEFILEATTRIBUTES makes the shell choose the icon from the name's extension
			// and the given attribute without opening the file, so name need not exist.
			uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;
            
			// Flags are added, which equals OR only while each flag is distinct and added once.
			if (linkOverlay) flags += Shell32.SHGFI_LINKOVERLAY;

			/* Check the size specified for return. */
			if (IconSize.Small == size) 
			{
				flags += Shell32.SHGFI_SMALLICON; /* include the small icon flag */
			}
			else 
			{
				flags += Shell32.SHGFI_LARGEICON; /* include the large icon flag */
			}
            
			// The struct size tells the API how large shfi is.
			Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

			// return a clone, because the underlying handle will be disposed later
			Icon icon = (Icon) Icon.FromHandle(shfi.hIcon).Clone();
			User32.DestroyIcon(shfi.hIcon); // free the handle
			return icon; /* Return the icon. */
		}

		/// <summary>
		/// Returns an icon representing a folder. Use the FolderType enumeration
		/// to specify whether to get an open or closed icon.
		/// </summary>
		/// <param name="size">LargeIcon or SmallIcon</param>
		/// <param name="folderType">Open or Closed FolderType</param>
		/// <returns>System.Drawing.Icon</returns>
		public static Icon GetFolderIcon(IconSize size, FolderType folderType)
		{
			uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

			if (FolderType.Open == folderType) 
			{
				flags += Shell32.SHGFI_OPENICON; 
			}

			if (IconSize.Small == size) 
			{
				flags += Shell32.SHGFI_SMALLICON; /* include the small icon flag */
			}
			else 
			{
				flags += Shell32.SHGFI_LARGEICON; /* include the large icon flag */
			}

			Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();

			// A null name with FILE_ATTRIBUTE_DIRECTORY yields the generic folder icon, not that
			// of any real folder.
			Shell32.SHGetFileInfo(null, Shell32.FILE_ATTRIBUTE_DIRECTORY, ref shfi, (uint)Marshal.SizeOf(shfi), flags);

			// return a clone, because the underlying handle will be disposed later
			Icon iconReturn = (Icon) Icon.FromHandle(shfi.hIcon).Clone();
			User32.DestroyIcon(shfi.hIcon); // free the handle
			return iconReturn;
		}

		public static bool IsConstantIcon(string path)
		{
			string extn = path;
			if (Path.HasExtension(path))
				extn = Path.GetExtension(path).TrimStart('.');
			// A path without an extension is tested whole. C:\app\run.exe gives "EXE" and returns
			// false, while notes.txt returns true. A null path throws at ToUpper.
			return (Array.IndexOf(VariableIcons, extn.ToUpper() ) == -1);
		}

		private ShellIcon() {}
	}

	/// <summary>
	/// Each SendMessage overload marshals wParam and lParam differently, and the ref struct
	/// overloads pass a pointer to the caller's struct.
	/// </summary>
	class User32 {

		[DllImport("user32.dll")]
		internal static extern IntPtr GetDlgItem(IntPtr hDlg, int nControlID);

		[DllImport("user32.dll")]
		internal static extern int DestroyIcon(IntPtr hIcon);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, WM msg, int wParam, int lParam);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, HDM msg, int wParam, int lParam);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, HDM msg, int wParam, ref HDITEM hditem);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, LVM msg, int wParam, ref RECT rect);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, LVM msg, int wParam, int lParam);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, LVM msg, int wParam, ref LVHITTESTINFO hitTestInfo);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, HDM msg, int wParam, ref RECT rect);

		[DllImport("user32.dll")]
		internal static extern int SendMessage(IntPtr hWnd, EM msg, SCF wParam, ref CHARFORMAT2 fmt);

		[DllImport("user32")]
		internal static extern IntPtr SendMessage(IntPtr Handle, HDM msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32")]
		internal static extern IntPtr SendMessage(IntPtr Handle, int msg, IntPtr wParam, ref HDITEM lParam);
	}
}
