/*
 * Wraps a CHARFORMAT2 whose cbSize is preset to its marshaled size, and converts implicitly to it.
 */
namespace Rennonor.Win32 {
	internal class CharFormat2 {
		internal CHARFORMAT2 fmt;

		internal CharFormat2 () {
			fmt = new CHARFORMAT2 ();
			fmt.cbSize = System.Runtime.InteropServices.Marshal.SizeOf (fmt);
		}

		public static implicit operator CHARFORMAT2 (CharFormat2 fmt) => fmt.fmt;

	}
}
