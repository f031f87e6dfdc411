/*
 * Tests searching from the toolbar of the host's explorer window. TypeInToolbar puts words into
 * the toolbar combo box, presses Enter by invoking the protected OnKeyDown through reflection,
 * pumps messages and returns the add-in's SearchForm. Index starts an indexing run and pumps until
 * the indexer is idle or 60 seconds pass. Titles reads the results' subject column in sorted
 * order. The tests cover queries before and after indexing, the layout of the results window's own
 * search box and button, and refusal once the evaluation is over. Dispose closes any
 * RegistrationAsk windows left open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Chrome;
using Chrome.Indexing;
using Chrome.Registration;
using Chrome.Search;
using Rennonor.Xml;
using Tests.MapiLib;
using Xunit;

namespace Tests.Chrome
{
	/// <summary>Searching from the toolbar of the mail client stand-in, with the add-in loaded.</summary>
	[Collection("store")]
	public class SearchTests : HostTest
	{

		public override void Dispose()
		{
			foreach (Form form in Application.OpenForms.OfType<RegistrationAsk>().ToArray())
				form.Close();
			base.Dispose();
		}

		void Index()
		{
			AddIn.Me.Indexer.Start(true);
			Stopwatch watch = Stopwatch.StartNew();
			while (!AddIn.Me.Indexer.IsIdle && watch.Elapsed < TimeSpan.FromSeconds(60))
				Application.DoEvents();
		}

		SearchForm TypeInToolbar(string words)
		{
			// Exactly one tool strip is visible, and it holds exactly one combo box.
			ToolStripComboBox box = explorer.Controls.OfType<ToolStrip>().Single(s => s.Visible).Items.OfType<ToolStripComboBox>().Single();
			box.Text = words;
			typeof(ToolStripControlHost).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
			StartTests.Pump();
			return AddIn.Me.SearchForm;
		}

		static string[] Titles(SearchForm form)
		{
			// Sub-item 1 holds the subject; sorting makes the comparison independent of result
			// order.
			return form.Results.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).OrderBy(t => t).ToArray();
		}

		[Fact]
		public void TheToolbarSearchListsMatchingMailsThatOpenInTheClient()
		{
			// Before any indexing run, the search gives this status instead of results.
			Assert.Equal("Nothing is indexed yet: indexing has not finished.", TypeInToolbar("lunch").Status);
			Index();
			SearchForm form = TypeInToolbar("lunch OR budget");
			Assert.True(form.Visible);
			Assert.Equal(new[] { "Budget review", "Lunch on Friday" }, Titles(form));
			Assert.Equal("2 results", form.Status);

			// A sender field query keeps only the budget mail. Adding "lunch" leaves nothing, so
			// both terms must match.
			Assert.Equal(new[] { "Budget review" }, Titles(TypeInToolbar("from:kim")));
			Assert.Empty(Titles(TypeInToolbar("from:kim lunch")));

			// An unbalanced parenthesis is reported in the status, and the window stays open.
			TypeInToolbar("subject:(lunch");
			Assert.True(form.Visible);
			Assert.StartsWith("The query could not be understood:", form.Status);

			// Each result's Tag holds the Lucene document that Open uses to show the mail in the
			// client.
			form.Open((Lucene.Net.Documents.Document) TypeInToolbar("lunch").Results.Items[0].Tag);
			StartTests.Pump();
			Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "Lunch on Friday - Message");
			// All the searches above count as one session.
			Assert.Equal(1, SearchStats.Read().Sessions);
		}

		[Fact]
		public void TheResultsWindowsSearchButtonSitsInsideItAndSearches()
		{
			Index();
			SearchForm form = TypeInToolbar("lunch");
			Control top = form.Controls.Cast<Control>().Single(c => c.Dock == DockStyle.Top);
			ComboBox box = top.Controls.OfType<ComboBox>().Single();
			Button button = top.Controls.OfType<Button>().Single();
			// Tries the starting width, 900 and 400 pixels. Each time the box must end left of the
			// button, and the button must stay inside the client area.
			foreach (int width in new[] { form.Width, 900, 400 })
			{
				form.Width = width;
				StartTests.Pump();
				Assert.True(box.Right < button.Left && button.Right <= form.ClientSize.Width, box.Bounds + " " + button.Bounds + " " + form.ClientSize);
			}
			box.Text = "budget";
			button.PerformClick();
			Assert.Equal(new[] { "Budget review" }, Titles(form));
		}

		[Fact]
		public void ASearchIsRefusedOnceTheTrialIsOverAndTheFreeSearchesUsed()
		{
			Index();
			RegistrationKey key = RegistrationKey.Load();
			DateTime start = key.EvalStart;
			// 22 days back is past the 21-day trial; the finally block restores the original date.
			key.EvalStart = DateTime.Now.AddDays(-22);
			key.Save();
			try
			{
				// With the trial over but the free searches unused, searching still works.
				Assert.Equal(new[] { "Lunch on Friday" }, Titles(TypeInToolbar("lunch")));
				SearchStats used = new SearchStats();
				// Recording six used searches and sessions ends the free searches. The next search
				// returns no items, sets the refusal status and opens a RegistrationAsk window.
				used.Searches = used.Sessions = 6;
				FastXmlSerializer.Save(AddIn.Me.Options.DataPath("SearchStats.xml"), used);
				Assert.True(AddIn.Me.Registration.CheckEvaluationOver());
				SearchForm form = TypeInToolbar("lunch");
				Assert.Empty(form.Results.Items);
				Assert.Equal("The evaluation is over: please register to search.", form.Status);
				Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is RegistrationAsk);
			}
			finally
			{
				key.EvalStart = start;
				key.Save();
			}
		}
	}
}
