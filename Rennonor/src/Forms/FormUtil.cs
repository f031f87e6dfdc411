/*
 * Brings a form's window to the front, restoring it first if it is minimized.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Rennonor.Forms
{
	public sealed class FormUtil
	{
		private const int SW_RESTORE=9;
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll")]
		private static extern bool ShowWindowAsync(IntPtr hWnd,int nCmdShow);
		[DllImport("user32.dll")]
		private static extern bool IsIconic(IntPtr hWnd);

		public static void ShowApp(Form form)
		{
			// Reading Handle creates the window handle if the form does not have one yet.
			IntPtr handle = form.Handle;
			if ( handle != IntPtr.Zero )
			{
				if(IsIconic(handle))
					ShowWindowAsync(handle, SW_RESTORE);
				SetForegroundWindow(handle);
			}
		}

		/// <summary>
		/// Private constructor: the class has only static members and cannot be instantiated.
		/// </summary>
		private FormUtil() {}
	}
}
