using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Rennonor.Exceptions;


namespace Rennonor.Security
{
	/// <summary>
	/// Класс, помогающий при работе с сигнированными xml-файлами
	/// </summary>
	public class SignedXmlHelper
	{
		#region Метод, подписывающий файл переданной контейнер ключей

		/// <summary>
		/// Подписать xml файл, используя конейнер ключей с именем keyContainer
		/// </summary>
		/// <param name="xmlFilePath">Путь к xml файлу</param>
		/// <param name="keyContainer">Название контейнера ключей</param>
		public static void Sign(string xmlFilePath, string keyContainer)
		{
			// Create a new XML document.
			XmlDocument xmldoc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			xmldoc.XmlResolver = null;

			// Load the passed XML file.
			xmldoc.Load(xmlFilePath);

			// Create a new CspParameters object to specify
			// a key container.
			CspParameters cspParams = new CspParameters();
			// The provider type and key number pick an RSA full provider and the signature key in a
			// machine-wide container, shared by all users of the machine.
			cspParams.ProviderType = 1; // PROV_RSA_FULL 
			cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
			cspParams.KeyContainerName = keyContainer;
			// If the named container has no key yet, the provider creates one and keeps it there.
			cspParams.KeyNumber = (int)KeyNumber.Signature;
			
			// Create a new RSA signing key and save it in the container. 
			RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);

			// Create a new SignedXml object.
			SignedXml signedXml = new SignedXml(xmldoc);

			// Add the key to the SignedXml document. 
			signedXml.SigningKey = rsaKey;

			// Specify a canonicalization method.
			signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl; 
			
			// Create a data object to hold the data to sign.
			Reference reference = new Reference("");

			// Add an enveloped transformation to the reference.
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));

			// Add the reference to the SignedXml object.
			signedXml.AddReference(reference);

			// Compute the signature.
			signedXml.ComputeSignature();

			// Get the XML representation of the signature and save
			// it to an XmlElement object.
			XmlElement xmlDigitalSignature = signedXml.GetXml();

			// Append the element to the XML document.
			xmldoc.DocumentElement.AppendChild(xmlDigitalSignature);
			
			// Save the signed XML document to a file specified
			// using the passed string.
			XmlTextWriter xmltw = new XmlTextWriter(xmlFilePath, Encoding.UTF8);
			// The original file is overwritten in place; indenting changes whitespace after
			// signing, so verification depends on canonicalization tolerating it.
			xmltw.Formatting =Formatting.Indented;
			try
			{
				xmldoc.WriteTo(xmltw);
			}
			catch (IOException ex)
			{
				throw new System.ApplicationException("Error saving signed XML file: " + ex.Message);
			}
			finally
			{
				xmltw.Flush();
				xmltw.Close();
			}
		}

		#endregion

		#region Верификация файла с помощью публичного ключа

		public static bool Verify(System.Xml.XmlDocument xmldoc, string publicKey)
		{
			// Create a new RSA key and load the public key into it. 
			RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider();
			rsaKey.FromXmlString(publicKey);
			
			// Create a new SignedXml object.
			SignedXml signedXml = new SignedXml(xmldoc);

			// Find the <Signature> element and load it.
			try
			{
				// Only the first Signature element in the XmlDsig namespace is used; none found
				// makes the index or cast fail and yields false.
				XmlNode nd = xmldoc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
				signedXml.LoadXml((XmlElement)nd);
			}
			catch
			{
				// A missing or malformed Signature returns false rather than throwing, but a bad
				// public key string still throws earlier.
				return false;
			}

			// Check the signature and return the result.
			return signedXml.CheckSignature(rsaKey);
		}

		public static bool Verify(string xmlFilePath, string publicKey)
		{
			// Create a new XML document.
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.XmlResolver = null;

			// Load the passed XML file and verify the signature.
			xmldoc.Load(xmlFilePath);
			return Verify(xmldoc, publicKey);
		}
		#endregion

		#region Подсчет MD5 для файла

		public static string ComputeMD5(string filePath) 
		{
			try
			{
				// The stream is closed only on success; if hashing throws, it stays open until
				// collected.
				FileStream fs = File.OpenRead(filePath);
				MD5 md5Hash = new MD5CryptoServiceProvider();
				byte[] hashBytes = md5Hash.ComputeHash(fs);
				fs.Close();
				// Convert the hash bytes to a string (base 16)
				return BytesToHexString(hashBytes);
			}
			catch (Exception ex)
			{
				// Any failure is rewrapped with the file path, and the original stack trace is
				// dropped.
				throw new RennonorException("Error computing MD5 for file \"" + filePath + "\": " + ex.Message);
			}
		}


		private static string BytesToHexString(byte[] bytes)
		{
			string hashString = "";
			for (int i = 0; i < bytes.Length; i++)
			{  
				// Two uppercase hex digits per byte, so a 16-byte MD5 gives a 32-character string,
				// e.g. 0x0A becomes "0A".
				hashString += bytes[i].ToString("X2");
			}
			return hashString;
		}
		#endregion
	}
}
