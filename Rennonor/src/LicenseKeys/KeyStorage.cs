using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using Rennonor.Security;

namespace Rennonor.LicenseKeys
{
	/// <summary>
	/// Keeps objects as XML encrypted with a password, under a location name, in the current
	/// user's registry: outside the data folders, which uninstalling wipes.
	/// </summary>
	public class KeyStorage
	{
		private const string RegistryKey = @"Software\Rennonor\KeyStorage";
		private readonly string password;

		public KeyStorage(string password)
		{
			this.password = password;
		}

		/// <summary>What Write stored at location, or null when nothing is, or it can't be read with this password.</summary>
		public object Read(string location, Type type)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKey))
			{
				string stored = key == null ? null : key.GetValue(location) as string;
				if (stored == null)
					return null;
				try
				{
					return new XmlSerializer(type).Deserialize(new StringReader(TripleDes.Decrypt(stored, password)));
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public void Write(string location, object value)
		{
			StringWriter xml = new StringWriter();
			new XmlSerializer(value.GetType()).Serialize(xml, value);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
				key.SetValue(location, TripleDes.Encrypt(xml.ToString(), password));
		}
	}
}
