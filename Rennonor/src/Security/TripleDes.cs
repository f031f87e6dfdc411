using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Rennonor.Security
{
	/// <summary>
	/// Triple DES over a key made from a password (its MD5 hash). The same text and password
	/// always give the same result, as Base64.
	/// </summary>
	public sealed class TripleDes
	{
		private TripleDes() {}

		public static string Encrypt(string plain, string key)
		{
			using (TripleDES des = Create(key))
			using (ICryptoTransform encryptor = des.CreateEncryptor())
			{
				byte[] bytes = Encoding.UTF8.GetBytes(plain);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}

		/// <summary>Throws CryptographicException where the text was not encrypted with this key.</summary>
		public static string Decrypt(string cipher, string key)
		{
			using (TripleDES des = Create(key))
			using (ICryptoTransform decryptor = des.CreateDecryptor())
			{
				byte[] bytes = Convert.FromBase64String(cipher);
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}

		private static TripleDES Create(string key)
		{
			byte[] hash;
			using (MD5 md5 = MD5.Create())
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
			TripleDES des = TripleDES.Create();
			des.Key = hash;
			byte[] iv = new byte[8];
			Array.Copy(hash, 8, iv, 0, 8);
			des.IV = iv;
			return des;
		}
	}
}
