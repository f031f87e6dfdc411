/*
 * Starts the host in process with this add-in's ProgId over a fresh TestStore, and checks what
 * loading, unloading, patching and update checks leave behind. Start and Stop track whether the
 * host runs, so Dispose stops it before deleting the store. Pump gives this and other test classes
 * a fixed number of message-loop passes. The options path combines the add-in's local data
 * directory with the store's own profile name, so each test gets its own options. The update tests
 * run an UpdateServer on a free loopback port. The self-test case runs the host as a separate mono
 * process from a temporary copy of the shim's directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Chrome;
using Chrome.Configuration;
using Chrome.UI;
using Rennonor.AppUpdater;
using Tests.MapiLib;
using Xunit;

namespace Tests.Chrome
{
	/// <summary>The mail client stand-in starting the add-in through the shim, by its ProgId.</summary>
	[Collection("store")]
	public class StartTests : IDisposable
	{
		internal const string ProgId = "LookoutAddIn.Connect";
		readonly TestStore store = new TestStore();
		/// <summary>
		/// True between Start and Stop, so Dispose stops the host only if a test left it running.
		/// </summary>
		bool running;

		public void Dispose()
		{
			if (running)
				Stop();
			store.Dispose();
		}

		/// <summary>
		/// Processes pending window messages the given number of times; polling loops pass 1.
		/// </summary>
		internal static void Pump(int times = 20)
		{
			for (int i = 0; i < times; i++)
				Application.DoEvents();
		}

		Form Start()
		{
			Form explorer = MailHost.Program.Start(store.Root, ProgId);
			running = true;
			Pump();
			return explorer;
		}

		void Stop()
		{
			MailHost.Program.Stop();
			running = false;
		}

		string OptionsFile
		{
			// The profile is "Test " plus eight hex digits, so the name is "Options.Test ", those
			// digits and ".xml".
			get { return Path.Combine(new AddInInfo().LocalAppDataDirectory, "Options." + store.Profile + ".xml"); }
		}

		[Fact]
		public void TheHostLoadsTheAddInWithItsToolbarAndTrayIcon()
		{
			Form explorer = Start();
			Assert.NotNull(AddIn.Me);
			Assert.Equal("Pat Doe", AddIn.Me.NameSpace.CurrentUserName);
			ToolStrip bar = explorer.Controls.OfType<ToolStrip>().Single(s => s.Visible);
			Assert.IsType<ToolStripComboBox>(bar.Items[0]);
			Assert.Equal("Search", bar.Items[1].Text);
			ToolStripDropDownButton menu = (ToolStripDropDownButton) bar.Items[2];
			Assert.Equal("Lookout", menu.Text);
			Assert.Contains(menu.DropDownItems.Cast<ToolStripItem>(), i => i.Text == "Check for Updates");
			// Reads the private sysTrayIcon field by reflection, from the open SysTray form or, if
			// none is open, from the add-in's non-public SysTray property.
			NotifyIcon tray = (NotifyIcon) typeof(SysTray).GetField("sysTrayIcon", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(Application.OpenForms.OfType<SysTray>().SingleOrDefault() ?? (object) typeof(AddIn).GetProperty("SysTray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AddIn.Me));
			Assert.True(tray.Visible);
			Assert.Equal("Lookout", tray.Text);
		}

		[Fact]
		public void ShutdownCleansUpAndASecondStartKeepsTheOptions()
		{
			Start();
			bool cleaned = false;
			// Subscribed after Start, so cleaned shows whether Stop raised the event.
			UICleanup.UICleanupObj.Cleanup += delegate { cleaned = true; };
			AddIn.Me.Options.IdleInterval = TimeSpan.FromMinutes(9);
			AddIn.Me.Options.Save();
			Stop();
			Assert.True(cleaned);
			// Stopping also clears AddIn.Me.
			Assert.Null(AddIn.Me);

			Form explorer = Start();
			// The second start loads the 9-minute idle interval saved before Stop.
			Assert.Equal(TimeSpan.FromMinutes(9), AddIn.Me.Options.IdleInterval);
			// The toolbar kept by the host comes back once, with the add-in's controls once.
			ToolStrip bar = explorer.Controls.OfType<ToolStrip>().Single(s => s.Visible);
			// Three items: the combo box, the Search button and the menu.
			Assert.Equal(3, bar.Items.Count);
		}

		[Fact]
		public void ASignedPatchIsRunBeforeTheLoadAndUpgradesTheOptionsAndAnUnsignedOneIsNot()
		{
			// Two copies of the server executable. One is placed straight into the patch directory
			// without going through the updater; the other is offered by the server for download.
			string patches = AppUpdater.PatchDirectory;
			Directory.CreateDirectory(patches);
			string serverExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe");
			string foreign = Path.Combine(patches, "foreign.exe");
			File.Copy(serverExe, foreign, true);
			string offered = Path.Combine(store.Root, "patch.exe");
			File.Copy(serverExe, offered, true);
			UpdateServer server = new UpdateServer(FreePort(), "99.0.0.0", offered, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerKey.xml")));
			server.Start();
			UpdateCompleteEventArgs done = null;
			try
			{
				AppUpdater updater = new AppUpdater(null);
				updater.UpdateUrl = server.ManifestUrl;
				updater.OnUpdateComplete += (s, e) => done = e;
				updater.Downloader.Start();
				// Polls up to 300 times at 100 ms, about 30 seconds, pumping between sleeps so the
				// completion event can arrive.
				for (int i = 0; i < 300 && done == null; i++)
				{
					Pump(1);
					System.Threading.Thread.Sleep(100);
				}
			}
			finally
			{
				// The server is stopped even if the download throws.
				server.Stop();
			}
			Assert.True(done.UpdateSucceeded, done.ErrorMessage);
			// Deleting the options file makes the next Start write a fresh one, whose
			// UpgradedMajor element is checked below.
			if (File.Exists(OptionsFile))
				File.Delete(OptionsFile);
			Start();
			// After Start the downloaded patch and its .xml file are gone, while the foreign file
			// remains; the test deletes it itself.
			Assert.False(File.Exists(done.NewFile));
			Assert.False(File.Exists(done.NewFile + ".xml"));
			Assert.True(File.Exists(foreign));
			Assert.Contains("<UpgradedMajor>1</UpgradedMajor>", File.ReadAllText(OptionsFile));
			File.Delete(foreign);
		}

		static int FreePort()
		{
			// Port 0 lets the system choose a free port. The listener stops at once so the server
			// can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		[Fact]
		public void CheckForUpdatesOffersTheNewerVersion()
		{
			int port = FreePort();
			string file = Path.Combine(store.Root, "Setup.exe");
			File.WriteAllText(file, "version 99");
			UpdateServer server = new UpdateServer(port, "99.0.0.0", file, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerKey.xml")));
			server.Start();
			try
			{
				// Points the saved options at the test server before the add-in loads them.
				Options options = Options.Load(OptionsFile, new AddInInfo());
				options.UpdaterUrl = server.ManifestUrl;
				options.Save();
				Start();
				ChromeBar.CheckForUpdatesAction();
				Pump();
				Form offer = Application.OpenForms.OfType<UpdateNotifyForm>().Single();
				Assert.Equal("Update Available", offer.Text);
				// Searches each top-level control and its direct children for the offer text
				// naming 99.0.0.0.
				Assert.Contains(offer.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Concat(new[] { c })), c => c.Text.Contains("A new version 99.0.0.0 of Lookout"));
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void CheckForUpdatesSaysSoWhenNoNewerVersionIsFound()
		{
			int port = FreePort();
			UpdateServer server = new UpdateServer(port, "1.0.0.0", typeof(StartTests).Assembly.Location, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerKey.xml")));
			Options options = Options.Load(OptionsFile, new AddInInfo());
			options.UpdaterUrl = server.ManifestUrl;
			options.Save();
			Start();
			string said = null;
			// The server starts only after the add-in loads. The check then shows one box,
			// answered OK, and its title is recorded.
			server.Start();
			Assert.Equal(1, ReportTests.Answer("OK", ChromeBar.CheckForUpdatesAction, box => said = box.Text));
			Assert.Equal("Lookout", said);
			// With the server stopped, the check still ends in exactly one OK box.
			server.Stop();
			Assert.Equal(1, ReportTests.Answer("OK", ChromeBar.CheckForUpdatesAction));
		}

		[Fact]
		public void AFailingSelfTestLeavesTheAddInUnloaded()
		{
			// A copy of the host with another add-in beside it that brings its own assembly named like the
			// client's interop.
			string host = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			// Every file of the shim's directory is copied into a fresh temporary directory that
			// serves as the host.
			string shim = Path.GetDirectoryName(typeof(LookoutAddIn.Connect).Assembly.Location);
			foreach (string f in Directory.GetFiles(shim))
				File.Copy(f, Path.Combine(host, Path.GetFileName(f)));
			File.WriteAllText(Path.Combine(host, "Interop.cs"), "public class Foreign {}");
			// Compiles the one-class source with mcs into a library and waits for it to finish.
			Process.Start(new ProcessStartInfo("mcs", "-target:library -out:Microsoft.Office.Interop.Outlook.dll Interop.cs") { WorkingDirectory = host, UseShellExecute = false }).WaitForExit();
			// Another add-in's file, which the host loads before this one.
			File.Move(Path.Combine(host, "Microsoft.Office.Interop.Outlook.dll"), Path.Combine(host, "AnotherAddIn.dll"));
			// Any old log is deleted, so its absence below shows the add-in never wrote one.
			string log = Path.Combine(new AddInInfo().LocalAppDataDirectory, store.Profile, "Log Files", "Lookout.log");
			if (File.Exists(log))
				File.Delete(log);

			Process run = Process.Start(new ProcessStartInfo("mono", "MailHost.exe \"" + store.Root + "\" " + ProgId) { WorkingDirectory = host, UseShellExecute = false });
			// Waits up to 15 seconds, then kills the process if it is still running.
			bool exited = run.WaitForExit(15000);
			if (!exited)
				run.Kill();
			// No log and no commandbars.xml in the store root are the signs that the add-in did
			// not load.
			Assert.False(File.Exists(log));
			Assert.Empty(Directory.GetFiles(store.Root, "commandbars.xml"));
			Directory.Delete(host, true);
		}
	}
}
