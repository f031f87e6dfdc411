/*
 * Starts the add-in inside a test mail host, lets it build its index and save its options, and
 * stops it. It then runs the uninstall helper as a separate process against the same store and
 * checks what the helper removed and what it left.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Chrome;
using JalveTix.AddIns;
using Tests.Chrome;
using Tests.MapiLib;
using Xunit;

namespace Tests.RemoveBar
{
	/// <summary>The uninstall helper, run as the installer runs it, on what a start of the add-in left.</summary>
	[Collection("store")]
	public class RemoveBarTests : IDisposable
	{
		/// <summary>
		/// Tests in the "store" collection run one at a time under xUnit, so only one of them works
		/// in this store at once; Dispose removes it.
		/// </summary>
		readonly TestStore store = new TestStore();

		public void Dispose()
		{
			store.Dispose();
		}

		int Run(string args)
		{
			// The helper runs under the mono runtime from the test output folder, and
			// MAILHOST_STORE points it at the same store root the host used.
			ProcessStartInfo start = new ProcessStartInfo("mono", "RemoveBar.exe " + args);
			start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			start.UseShellExecute = false;
			start.EnvironmentVariables["MAILHOST_STORE"] = store.Root;
			Process run = Process.Start(start);
			// Fails the test if the helper runs past 60 seconds, rather than reading an exit code
			// from a process that has not ended.
			Assert.True(run.WaitForExit(60000));
			return run.ExitCode;
		}

		/// <summary>Starts the add-in in the host, lets it index, keeps another bar beside its own, and ends.</summary>
		string StartAndStop()
		{
			MailHost.Program.Start(store.Root, StartTests.ProgId);
			StartTests.Pump();
			// A second toolbar attached by the test, so removal can be shown to leave other bars
			// alone.
			CommandBar other = new CommandBar { Name = "Other" };
			other.Attach(AddIn.Me.Application.OutlookApp.ActiveExplorer().CommandBars);
			AddIn.Me.Indexer.Start(false);
			Stopwatch watch = Stopwatch.StartNew();
			// Pumps messages until the indexer reports idle, giving up after 60 seconds so a stuck
			// index cannot hang the run.
			while (!AddIn.Me.Indexer.IsIdle && watch.Elapsed < TimeSpan.FromSeconds(60))
				Application.DoEvents();
			AddIn.Me.Options.Save();
			// The data folder is read while the add-in is still running and returned for the wipe
			// test to check.
			string data = AddIn.Me.Options.DataDirectory;
			MailHost.Program.Stop();
			return data;
		}

		[Fact]
		public void RemoveTakesOnlyTheNamedToolbar()
		{
			StartAndStop();
			string bars = Path.Combine(store.Root, "commandbars.xml");
			Assert.Contains("name=\"Lookout\"", File.ReadAllText(bars));
			Assert.Equal(0, Run("/R Lookout"));
			Assert.DoesNotContain("name=\"Lookout\"", File.ReadAllText(bars));
			Assert.Contains("name=\"Other\"", File.ReadAllText(bars));
		}

		[Fact]
		public void WipeDeletesTheIndexTheLogAndTheOptionsOnly()
		{
			string data = StartAndStop();
			string options = Path.Combine(new AddInInfo().LocalAppDataDirectory, "Options." + store.Profile + ".xml");
			Assert.True(File.Exists(options));
			Assert.True(Directory.Exists(Path.Combine(data, "Index")) && Directory.Exists(Path.Combine(data, "Log Files")));
			// A file the add-in did not create; it must survive the wipe.
			File.WriteAllText(Path.Combine(data, "keep.txt"), "mine");
			Assert.Equal(0, Run("/W"));
			Assert.False(File.Exists(options));
			Assert.False(Directory.Exists(Path.Combine(data, "Index")));
			Assert.False(Directory.Exists(Path.Combine(data, "Log Files")));
			Assert.True(File.Exists(Path.Combine(data, "keep.txt")));
		}

		[Fact]
		public void NoArgumentsReturnMinusOneAndRWithoutANameDoesNothing()
		{
			// 255 is how an exit status of -1 reaches the parent, since only its low eight bits
			// pass; /R with no name exits 0.
			Assert.Equal(255, Run(""));
			Assert.Equal(0, Run("/R"));
		}
	}
}
