/*
 * Runs the Indexer end to end over a TestStore, reached through the namespace of an
 * ApplicationObject. A folder of plain and HTML files is made beside the store root, and a data
 * folder next to it holds the options and the index. The class registers itself as the indexer's
 * viewer, so OnOverall, OnUpdateTask and OnMessage record the callbacks that the tests check
 * afterwards. Run starts indexing and pumps Windows Forms messages until the indexer is idle or a
 * minute has passed, then requires it to be idle with no exception. Find opens a fresh ChromeIndex
 * for each query and returns the subjects of the hits.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Chrome;
using Chrome.Configuration;
using Chrome.Indexing;
using JalveTix.Objects;
using Lucene.Net.Search;
using Rennonor.Text;
using Tests.MapiLib;
using Xunit;

namespace Tests.Chrome
{
	/// <summary>
	/// Classes in the same xUnit collection are not run in parallel, so the store tests run one
	/// after another.
	/// </summary>
	[Collection("store")]
	public class IndexerTests : IDisposable, IViewer
	{
		readonly TestStore store = new TestStore();
		readonly ApplicationObject app = ApplicationObject.CreateApplication();
		readonly string files;
		readonly Options options;
		readonly Indexer indexer;
		readonly ArrayList messages = new ArrayList();
		/// <summary>
		/// Maps each task index to whether that task's progress was complete at its last
		/// OnUpdateTask.
		/// </summary>
		readonly Hashtable completeWhenLastShown = new Hashtable();
		/// <summary>
		/// overalls counts every OnOverall call, and clears counts only those with clearall set.
		/// </summary>
		int overalls, clears;

		public IndexerTests()
		{
			app.OpenNameSpace();
			// The files folder sits beside the store root rather than inside it, and takes the
			// root's name plus "-files".
			files = Directory.CreateDirectory(Path.Combine(store.Root, "..", Path.GetFileName(store.Root) + "-files")).FullName;
			File.WriteAllText(Path.Combine(files, "recipe.txt"), "Knead the dough for ten minutes.");
			Directory.CreateDirectory(Path.Combine(files, "web"));
			// Only the paragraph text should be indexed; the search for "hidden" checks that the
			// script was left out.
			File.WriteAllText(Path.Combine(files, "web", "page.html"), "<html><head><script>var hidden;</script></head><body><p>Harbour &amp; ferry timetable</p></body></html>");
			options = Options.Load(Path.Combine(files + "-data", "Options.Test.xml"), new AddInInfo());
			options.DataDirectory = files + "-data";
			indexer = new Indexer(options);
			indexer.RegisterViewer(this);
		}

		public void Dispose()
		{
			indexer.UnregisterViewer(this);
			NameSpace.Cleanup();
			app.Dispose();
			Directory.Delete(files, true);
			Directory.Delete(files + "-data", true);
			store.Dispose();
		}

		public void OnOverall(Indexer sender, bool clearall) { overalls++; if (clearall) clears++; }
		public void OnUpdateTask(Indexer sender, int index) { completeWhenLastShown[index] = ((IndexerTask) sender.Tasks[index]).Progress.IsComplete; }
		public void OnMessage(Indexer sender, MessageString message) { messages.Add(message); }

		void Run(bool rebuild)
		{
			indexer.Start(rebuild);
			Stopwatch watch = Stopwatch.StartNew();
			while (!indexer.IsIdle && watch.Elapsed < TimeSpan.FromSeconds(60))
				Application.DoEvents();
			// One more DoEvents handles messages posted as the indexer went idle, before the state
			// is checked; if the minute runs out first, the state assert fails the test instead of
			// hanging.
			Application.DoEvents();
			Assert.Equal(Indexer.IndexerState.Idle, indexer.State);
			Assert.Null(indexer.Exception);
		}

		string[] Find(string query)
		{
			ChromeIndex index = new ChromeIndex(options);
			Hits hits = index.Search(query);
			// For files, the subject holds the file name, as the assertions on recipe.txt and
			// page.html expect.
			string[] found = Enumerable.Range(0, hits.Length()).Select(i => hits.Doc(i).Get("subject")).ToArray();
			index.CloseSearch();
			return found;
		}

		string Details
		{
			// Joins the Details of every task, so a test can look for "Finished: N new" whichever
			// task wrote it.
			get { return string.Join("", indexer.Tasks.Cast<IndexerTask>().Select(t => t.Details)); }
		}

		[Fact]
		public void IndexesTheStoreAndFilesThenOnlyWhatIsNew()
		{
			Run(false);
			// The first run listed the store's folders.
			Assert.Contains(options.Collections.Cast<DocCollection>(), c => c.Name == "Inbox");
			// The first run yields four tasks, and each one was complete at its last update.
			Assert.Equal(4, indexer.Tasks.Count);
			Assert.Equal(new object[] { true, true, true, true }, Enumerable.Range(0, 4).Select(i => completeWhenLastShown[i]));
			Assert.Equal(new[] { "Lunch on Friday" }, Find("place"));
			Assert.Equal(new[] { "Budget review" }, Find("budget"));
			Assert.Equal(new[] { "Budget review" }, Find("from:kim"));
			Assert.Equal(new[] { "Budget review" }, Find("quarter"));
			Assert.True(indexer.OverallTask.Progress.IsComplete);
			Assert.Equal(0, indexer.OverallTask.Errors);
			// The run cleared everything at least once and also sent overall updates that did not
			// clear.
			Assert.True(clears >= 1 && overalls > clears);

			options.Collections.Add(new FileSystemCollection(files));
			// With the files folder added, the next run finds three new documents: this mail,
			// recipe.txt and page.html.
			store.Mail("Inbox", "new.eml", "Choir practice", "Sam Lee <sam@example.com>", "Pat Doe <pat@example.com>", "Bring the music.", DateTime.Now);
			Run(false);
			Assert.Equal(new[] { "Choir practice" }, Find("choir"));
			Assert.Equal(new[] { "recipe.txt" }, Find("dough"));
			Assert.Equal(new[] { "page.html" }, Find("ferry"));
			Assert.Empty(Find("hidden"));
			Assert.Contains("Finished: 3 new", Details);
			// A run with nothing changed reports 0 new.
			Run(false);
			Assert.Contains("Finished: 0 new", Details);

			File.Delete(Path.Combine(files, "recipe.txt"));
			// A file deleted from disk stays findable after a normal run; only the rebuild drops
			// it, while the store's mail is still found afterwards.
			Run(false);
			Assert.Single(Find("dough"));
			Run(true);
			Assert.Empty(Find("dough"));
			Assert.Equal(new[] { "Lunch on Friday" }, Find("place"));
		}

		[Fact]
		public void FailuresAreReportedAndSkipped()
		{
			string broken = Directory.CreateDirectory(Path.Combine(files, "broken")).FullName;
			// 26 links to missing targets give 26 failed files, one more than the 25 named in the
			// warning; the links are made by running ln.
			for (int i = 0; i < 26; i++)
				Process.Start("ln", "-s /nonexistent/x" + i + " " + Path.Combine(broken, "gone" + i + ".txt")).WaitForExit();
			string two = Directory.CreateDirectory(Path.Combine(files, "two")).FullName;
			// A broken link next to a readable file means the failure is reported by name while
			// kept.txt is still indexed.
			Process.Start("ln", "-s /nonexistent/y " + Path.Combine(two, "lost.txt")).WaitForExit();
			File.WriteAllText(Path.Combine(two, "kept.txt"), "Granite countertop quote.");
			options.Collections.Add(new FileSystemCollection(files));
			// A collection whose folder does not exist is reported at Info level as unavailable.
			options.Collections.Add(new FileSystemCollection(Path.Combine(files, "missing")));

			Run(false);
			string[] texts = messages.Cast<MessageString>().Select(m => m.Level + " " + m.Text).ToArray();
			Assert.Contains(texts, t => t.StartsWith("Info Folder missing is currently unavailable"));
			Assert.Contains(texts, t => t.StartsWith("Warning Exceeded 25 indexing failures"));
			Assert.Contains(texts, t => t.StartsWith("Warning Could not index") && t.Contains("lost.txt"));
			// Every message that is not at Info level counts as one error on the overall task.
			Assert.Equal(messages.Cast<MessageString>().Count(m => m.Level != MessageLevel.Info), indexer.OverallTask.Errors);
			Assert.Equal(new[] { "kept.txt" }, Find("granite"));
			// The broken link leaves nothing in the index, and the failures do not stop recipe.txt
			// in the same tree from being indexed.
			Assert.Empty(Find("file:lost"));
			Assert.Equal(new[] { "recipe.txt" }, Find("dough"));
		}
	}
}
