using System.Security.Cryptography;
using System.Text;

namespace Rennonor.Security
{
	/// <summary>
	/// The MD5 hash of a string's UTF-8 bytes.
	/// </summary>
	public class MD5Hash
	{
		private byte[] hash;

		public MD5Hash(string text)
		{
			using (MD5 md5 = MD5.Create())
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// Two upper-case hex digits per byte, as SignedXmlHelper.ComputeMD5 gives them.
		/// </summary>
		public string HexString
		{
			get
			{
				StringBuilder hex = new StringBuilder();
				foreach (byte b in hash)
					hex.Append(b.ToString("X2"));
				return hex.ToString();
			}
		}
	}
}
