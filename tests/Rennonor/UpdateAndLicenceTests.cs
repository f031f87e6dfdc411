/*
 * Runs the updater against a local update server that signs its manifest, checking version
 * comparison, signature checks and the download. It then checks the password-bound key store and
 * the licence key rules. The server is kept in a field so Dispose stops it before deleting the
 * temp folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Rennonor.AppUpdater;
using Rennonor.LicenseKeys;
using Rennonor.Security;
using Xunit;

namespace Tests.Rennonor
{
	public class UpdateAndLicenceTests : IDisposable
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		UpdateServer server;

		public void Dispose()
		{
			if (server != null)
				server.Stop();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Binds port 0 to learn a port the OS reports as free, then releases it for the server or,
		/// when left unused, as a port with nothing listening.
		/// </summary>
		static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		static string PublicKey()
		{
			// The public key embedded in the add-in assembly; the manifests served below must
			// verify against it.
			using (StreamReader reader = new StreamReader(typeof(global::Chrome.AddIn).Assembly.GetManifestResourceStream("Chrome.LookoutDownloadPubKey.xml")))
				return reader.ReadToEnd();
		}

		AppUpdater Serve(string version, out string offered)
		{
			offered = Path.Combine(dir, "Setup-" + version + ".exe");
			File.WriteAllText(offered, "the new version " + version);
			// The server's signing key is read from the test output folder.
			string key = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerKey.xml"));
			server = new UpdateServer(FreePort(), version, offered, key);
			server.Start();
			AppUpdater updater = new AppUpdater(null);
			updater.AssemblyToUpdate = typeof(AppUpdater).Assembly;
			updater.UpdateUrl = server.ManifestUrl;
			return updater;
		}

		[Fact]
		public void CheckFindsASignedNewerVersionAndDownloadsIt()
		{
			string offered;
			AppUpdater updater = Serve("99.1.2.3", out offered);
			ServerManifest seen = null;
			updater.OnCheckForUpdate += (s, vm) => { seen = vm; return vm.IsServerVersionNewer(((AppUpdater) s).GetLatestInstalledVersion()); };
			Assert.True(updater.CheckForUpdates());
			Assert.Equal("99.1.2.3", seen.AvailableVersion);
			Assert.Equal(server.FileUrl, seen.NewVersionURL);
			Assert.Equal(SignedXmlHelper.ComputeMD5(offered), seen.MD5);
			Assert.True(SignedXmlHelper.Verify(seen.XML, PublicKey()));
			XmlDocument altered = (XmlDocument) seen.XML.CloneNode(true);
			// Changing any signed element breaks the signature.
			altered.DocumentElement["AvailableVersion"].InnerText = "99.9.9.9";
			Assert.False(SignedXmlHelper.Verify(altered, PublicKey()));

			UpdateCompleteEventArgs done = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			updater.OnUpdateComplete += (s, e) => { done = e; completed.Set(); };
			// The download runs in the background and reports through OnUpdateComplete; the file
			// lands in PatchDirectory with the manifest's MD5, and the test deletes it and its
			// .xml companion.
			updater.Downloader.Start();
			Assert.True(completed.WaitOne(TimeSpan.FromSeconds(30)));
			Assert.True(done.UpdateSucceeded, done.ErrorMessage);
			Assert.Equal(AppUpdater.PatchDirectory, Path.GetDirectoryName(done.NewFile));
			Assert.Equal(seen.MD5, SignedXmlHelper.ComputeMD5(done.NewFile));
			File.Delete(done.NewFile);
			File.Delete(done.NewFile + ".xml");
		}

		[Fact]
		public void AnEqualVersionIsNoUpdateAndADownServerFails()
		{
			string offered;
			// Offering the updater assembly's own version is not newer, so no update is found.
			AppUpdater updater = Serve(typeof(AppUpdater).Assembly.GetName().Version.ToString(), out offered);
			updater.OnCheckForUpdate += (s, vm) => vm.IsServerVersionNewer(((AppUpdater) s).GetLatestInstalledVersion());
			Assert.False(updater.CheckForUpdates());

			AppUpdater down = new AppUpdater(null);
			// Nothing listens on this port: the check returns false, and the downloader still
			// completes, reporting failure with a message.
			down.UpdateUrl = "http://127.0.0.1:" + FreePort() + "/download/Version.xml";
			Assert.False(down.CheckForUpdates());
			UpdateCompleteEventArgs done = null;
			ManualResetEvent completed = new ManualResetEvent(false);
			down.OnUpdateComplete += (s, e) => { done = e; completed.Set(); };
			down.Downloader.Start();
			Assert.True(completed.WaitOne(TimeSpan.FromSeconds(30)));
			Assert.False(done.UpdateSucceeded);
			Assert.False(string.IsNullOrEmpty(done.ErrorMessage));
		}

		public class Secret
		{
			public string Key = "";
			public DateTime Date;
		}

		[Fact]
		public void KeyStorageReadsOnlyWithItsPassword()
		{
			KeyStorage storage = new KeyStorage("one password");
			// An unused location reads as null, and so does a stored one read with a different
			// password.
			Assert.Null(storage.Read("test-" + Guid.NewGuid(), typeof(Secret)));
			string location = "test-" + Guid.NewGuid();
			storage.Write(location, new Secret { Key = "ABCDE", Date = new DateTime(2020, 2, 3) });
			Secret back = (Secret) new KeyStorage("one password").Read(location, typeof(Secret));
			Assert.Equal("ABCDE", back.Key);
			Assert.Equal(new DateTime(2020, 2, 3), back.Date);
			Assert.Null(new KeyStorage("another password").Read(location, typeof(Secret)));
			// TripleDes output here depends only on text and key: equal for the same pair,
			// different when the key changes.
			Assert.Equal(TripleDes.Encrypt("pat@example.com", "k"), TripleDes.Encrypt("pat@example.com", "k"));
			Assert.NotEqual(TripleDes.Encrypt("pat@example.com", "k"), TripleDes.Encrypt("pat@example.com", "l"));
		}

		[Fact]
		public void LicenseKeyChecksRefuseThePlaceholdersAndBadCharacters()
		{
			// Every key listed fails its checksum: the two repeated-letter keys, empty and null,
			// five and eleven characters, lowercase, and keys containing 0 or I.
			foreach (string key in new[] { "QUACKQUACK", "WWWWWWWWWW", "", null, "ABCDE", "ABCDEFGHJKL", "abcdefghjk", "ABCD0FGHJK", "ABCDIFGHJK" })
				Assert.False(LicenseKey.VerifyCheckSum(key));
			Assert.True(LicenseKey.CharIsValid('A') && LicenseKey.CharIsValid('9'));
			// I, O, 0, 1, lowercase letters and the hyphen are not key characters.
			foreach (char c in "IO01a-")
				Assert.False(LicenseKey.CharIsValid(c));
		}
	}
}
