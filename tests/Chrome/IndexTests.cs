/*
 * Checks ChromeIndex and Options against a fresh data directory under the temp folder, which is
 * made for each test instance and deleted with all its contents by Dispose. Most tests go through
 * Build, which opens the index, adds the given Lucene documents, closes the index and checks the
 * count it reports. They then run queries through Search and compare the docid fields of the hits,
 * in rank order, or sorted where the order is not fixed. Other tests read the Lucene files
 * directly, reset a private static by reflection, or save and reload options files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Chrome;
using Chrome.Configuration;
using Chrome.Indexing;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Xunit;

namespace Tests.Chrome
{
	public class IndexTests : IDisposable
	{
		/// <summary>
		/// A field initializer, so each test gets its own empty directory before the constructor
		/// points the options at it; xUnit makes one instance per test.
		/// </summary>
		readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		readonly Options options;

		public IndexTests()
		{
			options = new Options();
			options.DataDirectory = dir;
		}

		public void Dispose() { Directory.Delete(dir, true); }

		/// <summary>
		/// Shapes a document like an indexed mail. Keyword fields (docid, date) are stored whole,
		/// so they can be matched exactly and read back. The subject is tokenized and stored, while
		/// the body is tokenized but not stored. The date goes through DateField, so date ranges
		/// can compare it as a string.
		/// </summary>
		static Document Mail(string id, string subject, string body, DateTime date)
		{
			Document doc = new Document();
			doc.Add(Field.Keyword("docid", id));
			doc.Add(Field.Text("subject", subject));
			doc.Add(Field.UnStored("body", body));
			doc.Add(Field.Keyword("date", DateField.DateToString(date)));
			return doc;
		}

		ChromeIndex Build(params Document[] docs)
		{
			ChromeIndex index = new ChromeIndex(options);
			index.OpenIndex();
			foreach (Document doc in docs)
				index.AddDocument(doc);
			// CloseIndex returns the number of documents the index holds after closing; on a fresh
			// directory that must equal the number added.
			Assert.Equal(docs.Length, index.CloseIndex(true));
			return index;
		}

		/// <summary>
		/// Reads the stored docid of each hit in the order Search ranked them.
		/// </summary>
		static string[] Ids(Hits hits)
		{
			return Enumerable.Range(0, hits.Length()).Select(i => hits.Doc(i).Get("docid")).ToArray();
		}

		[Fact]
		public void SearchFindsAddedDocumentsRankedByField()
		{
			ChromeIndex index = Build(
				Mail("1", "Lunch plans", "Please read my mail about the new place.", DateTime.Now),
				Mail("2", "Mail server down", "The outage is over.", DateTime.Now),
				Mail("3", "Piano", "Lessons move to Tuesday.", DateTime.Now));
			// Document 2 has the word in its subject and 1 has it only in its body, and 2 must
			// rank first; 3 has it nowhere.
			Assert.Equal(new[] { "2", "1" }, Ids(index.Search("mail")));
			// A field prefix limits the term to that field, so 1, which has "mail" only in its
			// body, drops out.
			Assert.Equal(new[] { "2" }, Ids(index.Search("subject:mail")));
			// Both words must match: 2 has "mail" but not "place", so only 1 is found.
			Assert.Equal(new[] { "1" }, Ids(index.Search("mail place")));
			// Phrases keep word order: the body reads "new place", so the reversed phrase finds
			// nothing.
			Assert.Empty(Ids(index.Search("\"place new\"")));
			Assert.Equal(new[] { "1" }, Ids(index.Search("\"new place\"")));
			// With "or" between the words, either one is enough; the ids are sorted because the
			// two hits may rank either way.
			Assert.Equal(new[] { "1", "3" }, Ids(index.Search("lunch or piano")).OrderBy(i => i));
			index.CloseSearch();
			// IndexSize takes only the options, so it counts what is in the data directory rather
			// than asking this ChromeIndex.
			Assert.Equal(3, ChromeIndex.IndexSize(options));
		}

		[Fact]
		public void StemmingAndStopWords()
		{
			ChromeIndex index = Build(Mail("1", "Running late", "Stuck in the traffic jam.", DateTime.Now));
			// With stemming, both "run" and "running" reach the "Running" of the subject.
			Assert.Equal(new[] { "1" }, Ids(index.Search("run")));
			Assert.Equal(new[] { "1" }, Ids(index.Search("running")));
			index.CloseSearch();
			// Reading the terms under Index/Lucene directly shows that "the" was dropped as a stop
			// word and "traffic" was kept.
			IndexReader reader = IndexReader.Open(options.DataPath("Index/Lucene"));
			Assert.False(reader.TermDocs(new Term("body", "the")).Next());
			Assert.True(reader.TermDocs(new Term("body", "traffic")).Next());
			reader.Close();

			options.UseStemming = false;
			// A second data directory makes the unstemmed index start empty rather than being
			// added to the stemmed one.
			options.DataDirectory = Path.Combine(dir, "plain");
			index = Build(Mail("1", "Running late", "Stuck in the traffic jam.", DateTime.Now));
			// Without stemming, only the exact word matches.
			Assert.Empty(Ids(index.Search("run")));
			Assert.Equal(new[] { "1" }, Ids(index.Search("running")));
			index.CloseSearch();
		}

		[Fact]
		public void DateShortcutsBecomeRanges()
		{
			// Dates count from midnight today, so 15:00 yesterday and 09:00 five days back land in
			// the same day ranges whenever the test runs.
			DateTime today = DateTime.Today;
			ChromeIndex index = Build(
				Mail("yesterday", "Notes", "x", today.AddDays(-1).AddHours(15)),
				Mail("fivedays", "Notes", "x", today.AddDays(-5).AddHours(9)),
				Mail("twomonths", "Notes", "x", today.AddDays(-60)));
			// Only the previous day is covered, so the five-day and sixty-day mails fall outside
			// it.
			Assert.Equal(new[] { "yesterday" }, Ids(index.Search("notes date:yesterday")));
			Assert.Equal(new[] { "fivedays", "yesterday" }, Ids(index.Search("notes date:lastweek")).OrderBy(i => i));
			// A date shortcut also works as the whole query; lastweek and lastmonth both reach
			// five days back but not sixty, while lastyear takes in all three.
			Assert.Equal(new[] { "fivedays", "yesterday" }, Ids(index.Search("date:lastmonth")).OrderBy(i => i));
			Assert.Equal(3, Ids(index.Search("date:lastyear")).Length);
		}

		[Fact]
		public void DeletedDocumentGoesAtClose()
		{
			// Build leaves documents 1 and 2 on disk, and the new ChromeIndex reopens that same
			// directory.
			Build(Mail("1", "Alpha", "x", DateTime.Now), Mail("2", "Beta", "x", DateTime.Now));
			ChromeIndex index = new ChromeIndex(options);
			index.OpenIndex();
			index.DelDocument(new Term("docid", "1"));
			index.AddDocument(Mail("1", "Alpha again", "x", DateTime.Now));
			index.AddDocument(Mail("3", "Gamma", "x", DateTime.Now));
			// Two on disk, less the old 1, plus the new 1 and 3, gives 3.
			Assert.Equal(3, index.CloseIndex(false));
			Assert.Equal(new[] { "1" }, Ids(index.Search("again")));
			// The only "alpha" left is the re-added one, whose subject has "again", so excluding
			// "again" leaves nothing.
			Assert.Empty(Ids(index.Search("subject:alpha -again")));
			index.CloseSearch();

			index.OpenIndex();
			// Opening and closing with no changes must keep all three documents.
			Assert.Equal(3, index.CloseIndex(true));
			// Once optimizing has renumbered the documents, the old delete is not made again.
			index.OpenIndex();
			Assert.Equal(3, index.CloseIndex(true));
		}

		[Fact]
		public void ThousandsOfDistinctWordsIndexAndSearch()
		{
			ChromeIndex index = new ChromeIndex(options);
			index.OpenIndex();
			// Each of the 3000 documents brings its own word, b1 to b3000, in both subject and
			// body, so the index holds many distinct terms and one of them must still be found
			// exactly.
			for (int i = 1; i <= 3000; i++)
				index.AddDocument(Mail(i.ToString(), "b" + i, "b" + i, DateTime.Now));
			Assert.Equal(3000, index.CloseIndex(false));
			Assert.Equal(new[] { "1234" }, Ids(index.Search("b1234")));
			index.CloseSearch();
		}

		[Fact]
		public void MissingIndexHasSizeZeroAndLockedIndexIsUnlocked()
		{
			// Before anything is built, the directory holds no index, and IndexSize gives 0 rather
			// than failing.
			Assert.Equal(0, ChromeIndex.IndexSize(options));
			Build(Mail("1", "Alpha", "x", DateTime.Now));
			// A leftover write.lock in the index folder would stop a Lucene writer from opening
			// the index.
			File.WriteAllText(Path.Combine(options.DataPath("Index/Lucene"), "write.lock"), "");
			// The private static is set back to 0 by reflection so that the next ChromeIndex runs
			// its startup check again; the test expects that check to clear the lock, or the add
			// below could not succeed.
			typeof(ChromeIndex).GetField("startupCheckComplete", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0L);
			ChromeIndex index = new ChromeIndex(options);
			index.OpenIndex();
			index.AddDocument(Mail("2", "Beta", "x", DateTime.Now));
			Assert.Equal(2, index.CloseIndex(true));
		}

		[Fact]
		public void IndexStatusIsSavedAndLoaded()
		{
			ChromeIndex index = new ChromeIndex(options);
			// A new data directory starts out not fully indexed.
			Assert.False(index.Status.fullyIndexed);
			index.IndexCompleted(false);
			// A second ChromeIndex reads the status back from the data directory, so
			// IndexCompleted must have saved it.
			IndexStatus status = new ChromeIndex(options).Status;
			Assert.True(status.fullyIndexed);
			Assert.Equal(status.lastUpdate, status.lastRebuild);
			Assert.True(DateTime.Now - status.lastUpdate < TimeSpan.FromMinutes(1));
		}

		[Fact]
		public void OptionsRoundTripAndCopiesAreIndependent()
		{
			string file = Path.Combine(dir, "Options.Work.xml");
			AddInInfo info = new AddInInfo();
			// The file does not exist yet, so Load gives defaults: automatic indexing on, and a
			// data directory named "Work", taken from Options.Work.xml, under the local app data
			// folder.
			Options first = Options.Load(file, info);
			Assert.True(first.AutomaticIndex);
			Assert.Equal(Path.Combine(info.LocalAppDataDirectory, "Work"), first.DataDirectory);
			int changed = 0;
			// Changed must fire exactly once across the changes below and the Save, with these
			// options as its sender.
			first.Changed += (s, e) => { changed++; Assert.Same(first, s); };
			first.UseStemming = false;
			first.IdleInterval = TimeSpan.FromMinutes(7);
			first.UpdaterUrl = "http://127.0.0.1:8080/manifest.xml";
			first.Collections.Add(new FileSystemCollection(dir));
			first.Save();
			Assert.Equal(1, changed);

			Options second = Options.Load(file, info);
			Assert.False(second.UseStemming);
			Assert.Equal(TimeSpan.FromMinutes(7), second.IdleInterval);
			Assert.Equal("http://127.0.0.1:8080/manifest.xml", second.UpdaterUrl);

			// Copy must copy the collection list too: clearing the copy's list and changing its
			// values leaves second as it was loaded, with one collection and an update interval of
			// one hour.
			Options copy = second.Copy();
			copy.UseStemming = true;
			copy.Collections.Clear();
			copy.UpdateInterval = TimeSpan.FromMinutes(5);
			Assert.False(second.UseStemming);
			Assert.Single(second.Collections);
			Assert.Equal(TimeSpan.FromHours(1), second.UpdateInterval);
		}
	}
}
