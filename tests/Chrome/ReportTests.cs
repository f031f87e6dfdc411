/*
 * Tests error and feedback reporting. Bug reports open as mail drafts to the product address, a
 * failing command or indexing run offers exactly one report, and feedback prompts respect a
 * do-not-ask-again tick and an option. These flows open modal windows that block the test's own
 * call. Answer therefore runs a WinForms timer, whose ticks the modal message loop still delivers,
 * and clicks a named button. Controls walks a form's whole control tree so texts and buttons can
 * be found at any depth, and Draft pumps messages and returns the single window whose title ends
 * in " - Message".
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Chrome;
using Chrome.Support;
using Chrome.UI;
using JalveTix.AddIns;
using Tests.MapiLib;
using Xunit;
using Indexer = Chrome.Indexing.Indexer;

namespace Tests.Chrome
{
	/// <summary>Bug reports, suggestions and feedback, with the add-in loaded by the host.</summary>
	[Collection("store")]
	public class ReportTests : HostTest
	{

		/// <summary>While the action runs, answers the first modal window that shows a button named so.</summary>
		internal static int Answer(string button, Action action, Action<Form> before = null)
		{
			// Counts every click made, so callers can assert that exactly one dialog, or none,
			// appeared.
			int answered = 0;
			// Every 200 ms all open modal forms are scanned, even while action is still blocked
			// inside a dialog.
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
				{
					// Ampersands mark access keys in button text, so they are stripped before
					// comparing; "&Yes" matches "Yes".
					Button b = Controls(form).OfType<Button>().FirstOrDefault(c => c.Text.Replace("&", "") == button);
					if (b == null)
						continue;
					// before runs on the form while it is still open, for example to tick a check
					// box or record its title.
					if (before != null)
						before(form);
					answered++;
					b.PerformClick();
				}
			};
			timer.Start();
			action();
			// Stopped once action returns, so a dialog opening after that is left unanswered.
			timer.Stop();
			return answered;
		}

		/// <summary>
		/// Yields each child before that child's descendants, depth first.
		/// </summary>
		static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in Controls(c))
					yield return d;
			}
		}

		Form Draft()
		{
			StartTests.Pump();
			return Application.OpenForms.Cast<Form>().Single(f => f.Text.EndsWith(" - Message"));
		}

		[Fact]
		public void ReportABugGivesADraftToTheProductWithTheLogAttached()
		{
			ChromeBar.ReportABugAction();
			Form draft = Draft();
			string[] texts = Controls(draft).Select(c => c.Text).ToArray();
			// The draft shows the product address, a subject starting with the version and "Bug
			// Report", and the log file as an attachment. Send then writes one mail into Sent
			// Items, which is checked in raw form.
			Assert.Contains(AddIn.Me.Info.ProductEmail, texts);
			Assert.Contains(texts, t => t.StartsWith("Lookout 1.0.0.0: Bug Report"));
			Assert.Contains(texts, t => t.Contains("Log.txt"));
			Controls(draft).OfType<Button>().Single(b => b.Text == "Send").PerformClick();
			string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(store.Root, "Sent Items")).Single());
			Assert.Contains("To: Lookout@vendor.example", mail);
			Assert.Contains("filename=\"Log.txt\"", mail);
		}

		[Fact]
		public void AFailingCommandOffersABugReportWithItsHash()
		{
			// A temporary bar with one button whose handler throws. Once attached to the active
			// explorer's command bars, it appears as a one-item tool strip.
			CommandBar bar = new CommandBar { Name = "Failing", Temporary = true };
			ChromeButton button = new ChromeButton("Fail");
			button.Clicked += delegate { throw new InvalidOperationException("broken"); };
			bar.Controls.Add(button);
			bar.Attach(AddIn.Me.Application.OutlookApp.ActiveExplorer().CommandBars);
			ToolStrip strip = explorer.Controls.OfType<ToolStrip>().Single(s => s.Items.Count == 1 && s.Items[0].Text == "Fail");
			// The click raises one modal report offer, answered Yes.
			Assert.Equal(1, Answer("Yes", () => strip.Items[0].PerformClick()));
			// The expected hash XORs the hash codes of the namespace, method and exception type
			// names, and is printed in hex inside the [H:...] tag.
			int hash = "Chrome.UI".GetHashCode() ^ "OnClick".GetHashCode() ^ "InvalidOperationException".GetHashCode();
			Form draft = Draft();
			Assert.Contains(Controls(draft), c => c.Text.Contains(string.Format("[H:{0:X}]", hash)));
		}

		[Fact]
		public void AHaltedIndexingRunIsOneErrorWithOneReportOffer()
		{
			Indexer indexer = AddIn.Me.Indexer;
			// A first run indexes the store, waiting up to 60 seconds for idle.
			indexer.Start(false);
			Stopwatch watch = Stopwatch.StartNew();
			while (!indexer.IsIdle && watch.Elapsed < TimeSpan.FromSeconds(60))
				Application.DoEvents();
			// Overwrites every segments file of the index with junk so that the next run fails.
			foreach (string file in Directory.GetFiles(AddIn.Me.Options.DataPath("Index/Lucene"), "segments_*"))
				File.WriteAllText(file, "abc");
			IndexerForm window = IndexerForm.CurrentForm;
			window.ShowFront();

			// Unlike Answer, this timer records the title of each modal form and closes it, so the
			// test can count the offers.
			ArrayList offers = new ArrayList();
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
				{
					offers.Add(form.Text);
					form.Close();
				}
			};
			timer.Start();
			indexer.Start(false);
			watch.Restart();
			// Waits at least 3 seconds even if the indexer goes idle at once, so a late dialog is
			// still caught, and at most 60 seconds.
			while (watch.Elapsed < TimeSpan.FromSeconds(3) || !indexer.IsIdle && watch.Elapsed < TimeSpan.FromSeconds(60))
				Application.DoEvents();
			timer.Stop();
			Assert.NotNull(indexer.Exception);
			// Exactly one Program Error offer, a window status reporting one error, and a notify
			// form saying indexing stopped.
			Assert.Equal(new[] { "Program Error" }, offers.Cast<string>());
			Assert.Contains(Controls(window), c => c.Text.StartsWith("Finished: 1 Error"));
			Assert.Contains(Controls(Application.OpenForms.OfType<IndexerNotifyForm>().Single()), c => c.Text.StartsWith("Fatal error while indexing.  Indexing stopped."));
			window.Close();
		}

		[Fact]
		public void FeedbackIsNotAskedAgainOrWhenTurnedOff()
		{
			Exception failure = new IOException("disk full");
			// The first request asks. Ticking the form's only check box before Don't Send makes an
			// identical second request show no window.
			Assert.Equal(1, Answer("Don't Send", () => new FeedbackReport(failure, "Indexing Feedback", "indexing errors").Send(),
				form => Controls(form).OfType<CheckBox>().Single().Checked = true));
			Assert.Equal(0, Answer("Don't Send", () => new FeedbackReport(failure, "Indexing Feedback", "indexing errors").Send()));

			// With feedback turned off, even a different exception shows no prompt and opens no
			// draft.
			AddIn.Me.Options.ReportFeedback = false;
			Assert.Equal(0, Answer("Send Report", () => new FeedbackReport(new IOException("other"), "Indexing Feedback", "indexing errors").Send()));
			Assert.Empty(Application.OpenForms.Cast<Form>().Where(f => f.Text.EndsWith(" - Message")));
		}
	}
}
