using System.Text;

namespace Rennonor.IO
{
	public sealed class Util
	{
		private Util() {}

		/// <summary>
		/// The name with every character that is not a letter, a digit, a space, '-', '_' or '.'
		/// replaced by '_', so that it can be part of a file name anywhere. "Work: Pat/2" gives
		/// "Work_ Pat_2".
		/// </summary>
		public static string MakeSafeName(string name)
		{
			StringBuilder safe = new StringBuilder(name);
			for (int i = 0; i < safe.Length; i++)
				if (!char.IsLetterOrDigit(safe[i]) && " -_.".IndexOf(safe[i]) < 0)
					safe[i] = '_';
			return safe.ToString();
		}
	}
}
