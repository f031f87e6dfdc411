namespace Rennonor.Win32 {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Static wrapper class for controlling floating-point hardware
	/// </summary>

	public class FPU {

		// Copied from float.h

		private const int _MCW_EM = 0x0008001f; // interrupt Exception Masks

		/// <summary>
		/// In _MCW_EM a set bit masks an exception. Fix passes the complement of overflow, which
		/// masks every exception except overflow.
		/// </summary>
		private const int _EM_OVERFLOW = 0x00000004;    // overflow
		private const int _EM_INVALID = 0x00000010;    // invalid

		// The DLL entry point (unchanged C function name)
		[DllImport ("msvcrt.dll")]
		private static extern int _controlfp (int IN_New, int IN_Mask);

		private FPU () {
		}

		/// <summary>
		/// Controls floating-point hardware to mask all floating-point 
		/// exceptions except overflow.
		/// </summary>
		public static void Fix () => _controlfp (~_EM_OVERFLOW, _MCW_EM);
	}
}
