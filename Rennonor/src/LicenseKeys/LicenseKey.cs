namespace Rennonor.LicenseKeys
{
	/// <summary>
	/// A licence key: 10 characters of the key alphabet (upper-case letters and digits without
	/// I, O, 0 and 1, which read alike), typed as two groups of 5. The last character is a check
	/// character over the first nine.
	/// </summary>
	public sealed class LicenseKey
	{
		private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		private const int Length = 10;

		private LicenseKey() {}

		public static bool CharIsValid(char c)
		{
			return Alphabet.IndexOf(c) >= 0;
		}

		/// <summary>True only for a key of the right length and alphabet whose check character fits.</summary>
		public static bool VerifyCheckSum(string key)
		{
			if (key == null || key.Length != Length)
				return false;
			foreach (char c in key)
				if (!CharIsValid(c))
					return false;
			int sum = 0;
			for (int i = 0; i < Length - 1; i++)
				sum = (sum * 7 + Alphabet.IndexOf(key[i]) * (i + 3) + 11) % Alphabet.Length;
			return Alphabet[sum] == key[Length - 1];
		}
	}
}
