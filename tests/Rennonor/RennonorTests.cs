/*
 * Exercises the shared library's pieces one at a time: static logging with levels and listeners,
 * XML load and save under three error strategies, and signing and hashing of XML files. It also
 * covers a file log listener, background HTTP requests against a local socket server, and bug
 * reports handed to a static transmit event. The rest covers time formatting, a sortable list
 * view, remembered form settings, a step wizard and pop-up forms. Each test instance gets its own
 * folder under the temp path, deleted in Dispose, and any static state a test changes is put back
 * in a finally block.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Rennonor.Collections;
using Rennonor.Diagnostics;
using Rennonor.Exceptions;
using Rennonor.Forms;
using Rennonor.Security;
using Rennonor.Timers;
using Rennonor.Web;
using TimeFormatter = Rennonor.Timers.TimeFormatter;
using Rennonor.Wizard;
using Rennonor.Xml;
using Xunit;

namespace Tests.Rennonor
{
	/// <summary>
	/// Plain type for the serializer tests; a fresh instance has Name "default", which tells a
	/// default object from a loaded one.
	/// </summary>
	public class Settings
	{
		public string Name = "default";
		public int Count;
	}

	public class RennonorTests : IDisposable
	{
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>
		/// Collects every line a log listener receives, so the test can count and inspect them.
		/// </summary>
		class Lines : ILogListener
		{
			public ArrayList Written = new ArrayList();
			public void Write(string text) { Written.Add(text); }
			public void Close() {}
		}

		[Fact]
		public void LogPassesLinesAtOrAboveItsLevelWithTheCaller()
		{
			Lines lines = new Lines();
			// Log's listeners and level are static, so the finally block below puts both back for
			// other tests.
			Log.Listeners.Add(lines);
			Log.Level = LogLevel.Info;
			try
			{
				Log.Debug("quiet");
				Log.Info("heard {0}", 1);
				Log.Error("loud");
			}
			finally
			{
				Log.Level = LogLevel.Debug;
				Log.Listeners.Remove(lines);
			}
			// With the level at Info, Debug is dropped and Info and Error pass: two lines, the
			// first formatted with its argument and tagged with the calling class and method.
			Assert.Equal(2, lines.Written.Count);
			Assert.Contains("Info: heard 1 [RennonorTests.LogPassesLinesAtOrAboveItsLevelWithTheCaller]", (string) lines.Written[0]);
			Assert.Contains("Error: loud", (string) lines.Written[1]);
		}

		[Fact]
		public void FastXmlSerializerStrategiesOnMissingAndCorruptFiles()
		{
			string missing = Path.Combine(dir, "missing.xml");
			// A missing file yields null under ReturnNull but a new default Settings under both
			// other strategies, so ReportAndThrow does not throw for absence.
			Assert.Null(FastXmlSerializer.Load(missing, typeof(Settings), DeserializeErrorStrategy.ReturnNull));
			Assert.Equal("default", ((Settings) FastXmlSerializer.Load(missing, typeof(Settings), DeserializeErrorStrategy.UseDefault)).Name);
			Assert.Equal("default", ((Settings) FastXmlSerializer.Load(missing, typeof(Settings), DeserializeErrorStrategy.ReportAndThrow)).Name);

			string corrupt = Path.Combine(dir, "corrupt.xml");
			// Cut-off XML: here only ReportAndThrow differs, raising RennonorException.
			File.WriteAllText(corrupt, "<Settings><Name>half");
			Assert.Null(FastXmlSerializer.Load(corrupt, typeof(Settings), DeserializeErrorStrategy.ReturnNull));
			Assert.Equal("default", ((Settings) FastXmlSerializer.Load(corrupt, typeof(Settings), DeserializeErrorStrategy.UseDefault)).Name);
			Assert.Throws<RennonorException>(() => FastXmlSerializer.Load(corrupt, typeof(Settings), DeserializeErrorStrategy.ReportAndThrow));

			string saved = Path.Combine(dir, "sub", "saved.xml");
			// The folder "sub" does not exist yet, so Save has to create it.
			FastXmlSerializer.Save(saved, new Settings { Name = "kept", Count = 3 });
			Settings back = (Settings) FastXmlSerializer.Load(saved, typeof(Settings), DeserializeErrorStrategy.ReportAndThrow);
			Assert.Equal("kept", back.Name);
			Assert.Equal(3, back.Count);
		}

		[Fact]
		public void XmlSerializableHashtableRoundTrips()
		{
			XmlSerializableHashtable table = new XmlSerializableHashtable();
			table["a"] = 1;
			table["b"] = "two";
			// Mixed key and value types, including an int key and a DateTime value, must come back
			// with their own types.
			table[3] = new DateTime(2020, 1, 2);
			string file = Path.Combine(dir, "table.xml");
			FastXmlSerializer.Save(file, table);
			XmlSerializableHashtable back = (XmlSerializableHashtable) FastXmlSerializer.Load(file, typeof(XmlSerializableHashtable), DeserializeErrorStrategy.ReportAndThrow);
			Assert.Equal(3, back.Count);
			Assert.Equal(1, back["a"]);
			Assert.Equal("two", back["b"]);
			Assert.Equal(new DateTime(2020, 1, 2), back[3]);
		}

		[Fact]
		public void SignedXmlVerifiesOnlyTheDocumentAsSigned()
		{
			string file = Path.Combine(dir, "manifest.xml");
			File.WriteAllText(file, "<manifest><version>1.2</version></manifest>");
			string container = "test-" + Guid.NewGuid();
			// Sign uses the named key container; a fresh GUID name keeps runs apart, and the
			// finally block removes the key from the store.
			SignedXmlHelper.Sign(file, container);
			// Opens the same machine-store container that Sign filled, so its public half can be
			// exported.
			CspParameters csp = new CspParameters { ProviderType = 1, Flags = CspProviderFlags.UseMachineKeyStore, KeyContainerName = container, KeyNumber = 2 };
			RSACryptoServiceProvider key = new RSACryptoServiceProvider(csp);
			string publicKey = key.ToXmlString(false);
			try
			{
				Assert.True(SignedXmlHelper.Verify(file, publicKey));
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				doc.SelectSingleNode("/manifest/version").InnerText = "9.9";
				// Changing the version after signing makes the in-memory document fail, and a
				// fresh unrelated 1024-bit key fails on the untouched file.
				Assert.False(SignedXmlHelper.Verify(doc, publicKey));
				Assert.False(SignedXmlHelper.Verify(file, new RSACryptoServiceProvider(1024).ToXmlString(false)));
				// Re-signing new content with non-ASCII text must verify and keep that text
				// readable in the file.
				File.WriteAllText(file, "<manifest><note>Новая версия</note></manifest>");
				SignedXmlHelper.Sign(file, container);
				Assert.True(SignedXmlHelper.Verify(file, publicKey));
				Assert.Contains("Новая версия", File.ReadAllText(file));
			}
			finally
			{
				key.PersistKeyInCsp = false;
				key.Clear();
			}
			File.WriteAllText(file, "abc");
			// The uppercase hex MD5 of the three bytes "abc"; a missing file raises
			// RennonorException.
			Assert.Equal("900150983CD24FB0D6963F7D28E17F72", SignedXmlHelper.ComputeMD5(file));
			Assert.Throws<RennonorException>(() => SignedXmlHelper.ComputeMD5(Path.Combine(dir, "none")));
		}

		[Fact]
		public void FileListenerTakesAPlainFileNameInTheCurrentFolder()
		{
			// A file named like an earlier log of plain.log, with its write time set 30 days back;
			// the listener is expected to delete it.
			string old = Path.Combine(dir, "to-2000-01-01-00.00.00-plain.log");
			File.WriteAllText(old, "old");
			File.SetLastWriteTime(old, DateTime.Now.AddDays(-30));
			string cwd = Environment.CurrentDirectory;
			// The listener resolves the bare name against the current directory, so the test
			// switches into its folder and restores the old one in finally.
			Environment.CurrentDirectory = dir;
			try
			{
				FileListener listener = new FileListener("plain.log");
				listener.Write("line");
				listener.Close();
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}
			Assert.Equal("line", File.ReadAllText(Path.Combine(dir, "plain.log")));
			Assert.False(File.Exists(old));
		}

		[Fact]
		public void BackgroundRequestRetriedFromItsFailureHandlerRunsAgain()
		{
			// Port 0 lets the OS pick a free loopback port, read back below to build the URL.
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			new Thread(() =>
			{
				// A chunked reply with one 3-byte chunk and no closing zero-size chunk, after
				// which the socket closes 100 ms later, so each request ends early.
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n3\r\nabc\r\n");
				try
				{
					// Serves connections one after another until server.Stop makes AcceptTcpClient
					// throw; the background flag keeps the thread from holding the process open.
					for (;;)
						using (TcpClient client = server.AcceptTcpClient())
						{
							client.GetStream().Read(new byte[4096], 0, 4096);
							client.GetStream().Write(head, 0, head.Length);
							Thread.Sleep(100);
						}
				}
				catch (SocketException) {}
			}) { IsBackground = true }.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint) server.LocalEndpoint).Port + "/";
			ManualResetEvent retried = new ManualResetEvent(false);
			BackgroundRequest first = new BackgroundRequest();
			// The handler ignores ok and starts a second request from inside itself; the test
			// passes only if that nested request also completes.
			first.RequestComplete += (ok, stream) =>
			{
				BackgroundRequest again = new BackgroundRequest();
				again.RequestComplete += (ok2, stream2) => retried.Set();
				again.BeginRequest(url);
			};
			first.BeginRequest(url);
			try
			{
				Assert.True(retried.WaitOne(10000));
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void ReportSendWritesAttachmentsForTransmitAndRemovesThem()
		{
			ArrayList seen = new ArrayList();
			string body = null;
			EventHandler transmit = (s, e) =>
			{
				Report r = (Report) s;
				body = r.Body;
				// The handler must read the files while it runs, because they are gone once Send
				// returns.
				foreach (string f in r.Files)
					seen.Add(new string[] { f, File.ReadAllText(f) });
			};
			Report.Transmit += transmit;
			try
			{
				BugReport report = new BugReport("Broken");
				report.Body = "what happened";
				report.AddObject("Log", "a log line");
				// Of the four objects the null one gives no file, so three files reach the
				// handler: the log text, the exception text and the table as XML.
				report.AddObject("Nothing", null);
				report.AddObject("Exception", new InvalidOperationException("bad state"));
				XmlSerializableHashtable table = new XmlSerializableHashtable();
				table["k"] = "v";
				report.AddObject("Table", table);
				Assert.True(Report.IsSendable);
				report.Send();
			}
			finally
			{
				Report.Transmit -= transmit;
			}
			Assert.Equal("what happened", body);
			Assert.Equal(3, seen.Count);
			string[] log = (string[]) seen[0];
			Assert.Equal("Log.txt", Path.GetFileName(log[0]));
			Assert.Equal("a log line", log[1].Trim());
			Assert.Contains("bad state", ((string[]) seen[1])[1]);
			Assert.Contains("<EntryValue", ((string[]) seen[2])[1]);
			foreach (string[] file in seen)
				Assert.False(File.Exists(file[0]));
			// Transmit was unsubscribed above, so a report with no handler throws on Send.
			Assert.Throws<InvalidOperationException>(() => new Report("no transmitter").Send());
		}

		[Fact]
		public void ReportHashIdDependsOnTitleAndStrings()
		{
			Report a = new Report("T");
			a.AddObject("x", "1");
			Report b = new Report("T");
			b.AddObject("x", "1");
			// Only the title and string values feed HashId: the int 5 leaves b equal to a, the
			// string "2" makes c differ, and a equals the MD5 hex of "T" plus "1".
			b.AddObject("y", 5);
			Report c = new Report("T");
			c.AddObject("x", "2");
			Assert.Equal(a.HashId, b.HashId);
			Assert.NotEqual(a.HashId, c.HashId);
			Assert.Equal(new MD5Hash("T1").HexString, a.HashId);
		}

		[Fact]
		public void TimeFormatterAndEstimatorResults()
		{
			// As asserted, counts round up to whole units: 90 minutes reads 2 hours, and 15 days,
			// about 2.14 weeks, reads 3 weeks, while one day stays 24 hours.
			Assert.Equal("2 hours", TimeFormatter.Format(TimeSpan.FromMinutes(90)));
			Assert.Equal("24 hours", TimeFormatter.Format(TimeSpan.FromDays(1)));
			Assert.Equal("3 weeks", TimeFormatter.Format(TimeSpan.FromDays(15)));
			Assert.Equal("0 seconds", TimeFormatter.Format(TimeSpan.Zero));
			Assert.Equal("infinite time", TimeFormatter.Format(TimeSpan.MaxValue));
			// Three minutes back reads vaguely, thirty is given in minutes, and two hours in
			// hours.
			Assert.Equal("a few minutes ago", TimeFormatter.FormatPast(DateTime.Now.AddMinutes(-3)));
			Assert.Equal("30 minutes ago", TimeFormatter.FormatPast(DateTime.Now.AddMinutes(-30)));
			Assert.Equal("2 hours ago", TimeFormatter.FormatPast(DateTime.Now.AddHours(-2)));

			TimeEstimator estimator = new TimeEstimator();
			estimator.Start(100);
			// Right after Start the estimator is expected to give an empty progress text.
			Assert.Equal("", estimator.Progress(10));
			Assert.True(estimator.TimeTaken() >= TimeSpan.Zero);
		}

		[Fact]
		public void ListViewExSortsThroughItsColumnComparers()
		{
			using (Form form = new Form())
			{
				ListViewEx list = new ListViewEx();
				list.View = View.Details;
				form.Controls.Add(list);
				form.Show();
				// A null comparer means plain text order, and the date column starts descending.
				list.Columns.Add(new ColumnHeaderEx("Text", 80, HorizontalAlignment.Left, SortOrder.Ascending, null));
				list.Columns.Add(new ColumnHeaderEx("Number", 80, HorizontalAlignment.Right, SortOrder.Ascending, new NumberComparer()));
				list.Columns.Add(new ColumnHeaderEx("Date", 80, HorizontalAlignment.Center, SortOrder.Descending, new DateComparer()));
				foreach (string[] row in new string[][] { new[] { "b", "10", "2020-01-02" }, new[] { "a", "9", "" }, new[] { "c", "100", "2021-05-01" }, new[] { "d", "1", "2019-07-07" } })
					list.Items.Add(new ListViewItem(row));

				// No column is selected yet, so rows stay in insertion order.
				Assert.Equal(new[] { "b", "a", "c", "d" }, Column(list, 0));
				list.SelectedColumn = 1;
				// NumberComparer sorts by value; text order would give 1, 10, 100, 9.
				Assert.Equal(new[] { "1", "9", "10", "100" }, Column(list, 1));
				list.SelectedColumn = 0;
				Assert.Equal(new[] { "a", "b", "c", "d" }, Column(list, 0));
				list.SelectedColumn = 2;
				// Descending dates put 2021 (c) first and the empty date (a) last.
				Assert.Equal(new[] { "c", "b", "d", "a" }, Column(list, 0));
			}
		}

		static string[] Column(ListView list, int column)
		{
			string[] texts = new string[list.Items.Count];
			for (int i = 0; i < texts.Length; i++)
				texts[i] = list.Items[i].SubItems[column].Text;
			return texts;
		}

		class Step : BaseInteriorStep
		{
			public int Shown;
			public Step(string name, string previous, string next)
			{
				Name = name;
				PreviousStep = previous;
				NextStep = next;
				// Counts each time the wizard shows this step.
				ShowStep += delegate { Shown++; };
			}
		}

		/// <summary>
		/// Marks Text as the property FormSettings saves when the form closes and restores for a
		/// later form with the same Name.
		/// </summary>
		[FormSetting("Text")]
		class RememberedForm : Form
		{
			public RememberedForm(string name, IContainer components)
			{
				Name = name;
				new FormSettings(components).Form = this;
			}
		}

		[Fact]
		public void FormSettingsBringBackTheFormsPropertiesFromTheLastClose()
		{
			// A new GUID name each run, so a value saved by an earlier run cannot satisfy the
			// check.
			string name = "f" + Guid.NewGuid().ToString("N");
			using (Container components = new Container())
			{
				RememberedForm form = new RememberedForm(name, components);
				form.Show();
				form.Text = "kept";
				form.Close();
				RememberedForm again = new RememberedForm(name, components);
				again.Show();
				Assert.Equal("kept", again.Text);
				again.Close();
			}
		}

		[Fact]
		public void WizardMovesByStepNames()
		{
			// Steps find each other by name: one has no previous step, and two leads to the
			// finish.
			Step one = new Step("one", "", "two");
			Step two = new Step("two", "one", BaseStep.FinishStep);
			bool valid = false;
			two.ValidateStep += (s, e) => e.Cancel = !valid;
			using (BaseWizard wizard = new BaseWizard())
			{
				wizard.Controls.Add(one);
				wizard.Controls.Add(two);
				wizard.Show();
				// The accept button moves forward; on the last step its text contains Finish.
				Button next = (Button) wizard.AcceptButton;
				Assert.Same(one, wizard.CurrentStep);
				next.PerformClick();
				Assert.Same(two, wizard.CurrentStep);
				Assert.True(two.Visible && !one.Visible);
				Assert.Contains("Finish", next.Text);
				wizard.MoveBack();
				Assert.Same(one, wizard.CurrentStep);
				// Moving back shows one a second time.
				Assert.Equal(2, one.Shown);
				next.PerformClick();
				// The first click reaches two, and the second is refused because ValidateStep
				// cancels while valid is false, so the wizard stays open.
				next.PerformClick();
				Assert.True(wizard.Visible);
				valid = true;
				next.PerformClick();
				// With validation passing, the last click closes the wizard with OK.
				Assert.Equal(DialogResult.OK, wizard.DialogResult);
			}
		}

		[Fact]
		public void NotifyFormRevealsAndConceals()
		{
			using (NotifyForm form = new NotifyForm())
			{
				form.Reveal();
				Assert.True(form.Visible);
				form.Conceal();
				Assert.False(form.Visible);

				// The cursor is parked at the screen corner before the timed reveal, and messages
				// are pumped until the form hides itself or five seconds pass.
				Cursor.Position = new System.Drawing.Point(0, 0);
				form.Reveal(TimeSpan.FromMilliseconds(50));
				DateTime until = DateTime.Now.AddSeconds(5);
				while (form.Visible && DateTime.Now < until)
					Application.DoEvents();
				Assert.False(form.Visible);
			}
		}

		[Fact]
		public void ShowAppBringsAShownFormForward()
		{
			using (Form form = new Form())
			{
				form.Show();
				// ShowApp on an already shown form must leave it visible and in the normal window
				// state.
				FormUtil.ShowApp(form);
				Assert.True(form.Visible);
				Assert.Equal(FormWindowState.Normal, form.WindowState);
			}
		}
	}
}
