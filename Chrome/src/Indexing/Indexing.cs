/*
 * Builds, updates and queries a Lucene full-text index. Text is split into words, stripped of stop
 * words and optionally stemmed. Indexing keeps each word and adds its stem at the same position,
 * while searching uses only stems. ChromeIndex opens its reader, writer and searcher on demand. It
 * collects deletes as document numbers and applies them in CloseIndex after the writer's additions
 * are flushed, so OpenIndex must come before AddDocument or DelDocument. IndexStatus records
 * completion dates in an XML file and can reload them when that file changes.
 */
namespace Chrome.Indexing
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Threading;
	using System.Windows.Forms;

	using Lucene.Net.Analysis;
	using Lucene.Net.Documents;
	using Lucene.Net.Index;
	using Lucene.Net.QueryParsers;
	using Lucene.Net.Search;

	using Rennonor.Diagnostics;
	using Rennonor.Exceptions;
	using Rennonor.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using Rennonor.Collections;
	using Rennonor.IO;

	using Chrome.Configuration;

	/// <summary>
	/// Analyzer for email text.
	/// Tokenization:
	///		Splits typical email text into tokens
	/// Stopping:
	///		Removes very common words
	/// Stemming:
	///		Optional Porter stemming
	/// </summary>
	public class ChromeAnalyzer : Analyzer
	{

		/// <summary>
		/// Built once by the private constructor from StopWords, before the public constructor sets
		/// its flags.
		/// </summary>
		private Hashtable stopTable;
		/// <summary>
		/// useStemming decides whether any stemmer is added; searchAnalyzer picks which of the two
		/// stemmers is used.
		/// </summary>
		public ChromeAnalyzer(bool useStemming, bool searchAnalyzer) : this(StopWords) {
			this.useStemming = useStemming;
			this.searchAnalyzer = searchAnalyzer;
		}
		bool useStemming = false;
		bool searchAnalyzer = false;
		ChromeAnalyzer(string[] stopWords) {
			stopTable = StopFilter.MakeStopTable(stopWords);
		}
    
		public static readonly string[] StopWords =  {
			"a", "and", "are", "as", "at", "be", "but", "by",
			"for", "fw", "fwd", "if", "in", "into", "is", "it",
			"no", "not", "of", "on", "or", "re", "s", "such",
			"t", "that", "the", "their", "then", "there", "these",
			"they", "this", "to", "was", "will", "with"
		};

		/// <summary>
		/// Filters wrap in order: tokenizer, then stop filter, then optional stemmer, so stop words
		/// are matched against unstemmed text.
		/// </summary>
		public override TokenStream TokenStream(string fieldName, System.IO.TextReader reader) 
		{
			TokenStream result;

			// tokenize words separated by unescaped whitespace (tab or space) or newline
			result = new WordTokenizer(reader);

			// strip off stop words
			result = new StopFilter(result, stopTable);

			// The search side replaces each word with its stem. The index side stores both word
			// and stem, so a stemmed query term finds the stored stem while exact words stay
			// indexed too.
			if(useStemming) {
				if(searchAnalyzer)
					result = new PorterStemFilter(result);
				else
					result = new ChromePorterStemFilter(result);
			}
			return result;
		}

	}
    
	/// <summary>
	/// Chrome version of the PorterStemFilter filter.
	/// Keeps each token and adds its Porter stem at the same position when it differs.
	/// </summary>
	public sealed class ChromePorterStemFilter : TokenFilter {
		private PorterStemmer stemmer;
		/// <summary>
		/// Holds a stem that the next call to Next returns before reading more input.
		/// </summary>
		private Token lookasideToken = null;

		public ChromePorterStemFilter(TokenStream _in) : base(_in) {
			stemmer = new PorterStemmer();
		}

		/// <summary>
		/// Example: "running" is returned first and its stem "run" on the following call; "run"
		/// stems to itself, so only one token is produced.
		/// </summary>
		public override Token Next() {
			if(lookasideToken != null) {
				Token newToken = lookasideToken;
				lookasideToken = null;
				return newToken;
			}
			Token token = input.Next();
			if (token == null) return null;
            
			string stem = stemmer.Stem(token.TermText());
			// C# != on strings compares their contents, so a stem equal to the word adds no token.
			if(stem != token.TermText()) {
				// The stem reuses the original offsets, so both tokens map to the same span of
				// source text.
				lookasideToken = new Token(stem, token.StartOffset(), token.EndOffset(), token.Type());
				// A position increment of 0 stacks the stem on the original word, so phrase
				// positions are unchanged.
				lookasideToken.SetPositionIncrement(0);
			}
			return token;

		}
	}

	public class ChromeIndex {
		/// <summary>
		/// Shared by every instance; only the first caller to increment it to 1 runs the startup
		/// lock check.
		/// </summary>
		private static long startupCheckComplete = 0;
		bool useStemming;
		string indexDirectory;
		string luceneDirectory;
		IndexReader indexReader;
		IndexWriter indexWriter;
		IndexSearcher indexSearcher;
		PendingDeletes pendingDeletes;
		int luceneMergeFactor;
		IndexStatus status;
		string statusFile;

		public ChromeIndex(Options options) {
			this.indexDirectory = options.DataPath("Index");
			this.luceneDirectory = options.DataPath("Index/Lucene");
			this.statusFile = options.DataPath("IndexStatus.xml");
			this.useStemming = options.UseStemming;
			this.pendingDeletes = new PendingDeletes();
			this.luceneMergeFactor = options.IndexerMergeFactor;
			this.status = IndexStatus.Load(statusFile);
		}

		/// <summary>
		/// Builds a throwaway instance and returns 0 when no index exists or when reading the count
		/// throws anything.
		/// </summary>
		public static int IndexSize(Options options) {
			ChromeIndex dbIndex = new ChromeIndex(options);
			if(!dbIndex.IndexExists)
				return 0;
			int size = 0;

			try {
				size = dbIndex.NumDocs;
			} catch {
				size = 0;
			}

			return size;
		}

		public bool IndexExists {
			get { return IndexReader.IndexExists(luceneDirectory); }
		}

		public IndexStatus Status { get { return status; } }

		/// <summary>
		/// Opens a reader just for the count and closes it again, unless a reader is already open,
		/// which is left open.
		/// </summary>
		public int NumDocs {
			get {
				int rc;
				if(indexReader == null) {
					OpenReader();
					rc = indexReader.NumDocs();
					CloseReader();
				} else {
					rc = indexReader.NumDocs();
				}
				return rc;
			}
		}

		/// <summary>
		/// Removes the whole Index directory, including the Lucene subdirectory, and the status
		/// file; it does not close any open reader, writer or searcher.
		/// </summary>
		public void EraseIndex() {
			if (System.IO.Directory.Exists(indexDirectory))
				System.IO.Directory.Delete(indexDirectory, true);
			if (System.IO.File.Exists(statusFile))
				System.IO.File.Delete(statusFile);
		}

		/// <summary>
		/// The writer opens first because it creates the index when none exists, which the reader
		/// then needs in order to open.
		/// </summary>
		public void OpenIndex() {
			OpenWriter();
			OpenReader();
		}

		/// <summary>
		/// Returns the document count, after optimizing if asked to, or 0 after an IO failure, when
		/// every handle is closed.
		/// </summary>
		public int CloseIndex(bool doOptimize) {
			// Closing the writer first flushes its additions and releases its lock before any
			// deletes are applied.
			int rc = 0;
			try {
				CloseWriter();
				if(pendingDeletes.Count > 0) {
					// The reader open since OpenIndex predates what the writer added: a fresh one
					// takes the deletes.
					CloseReader();
					OpenReader();
					pendingDeletes.DoDeletes(indexReader);
				}
				// Closing the reader commits its deletions and releases the lock they took, which
				// the writer needs before it reopens.
				CloseReader();
				OpenWriter();
				if(doOptimize)
					indexWriter.Optimize();
				rc = indexWriter.DocCount();
				CloseWriter();
			} catch (IOException ex) {
				Log.Error("IO Exception while closing index: " + ex.ToString());
				CloseWriter();
				CloseReader();
				CloseSearcher();
			}
			return rc;
		}

		/// <summary>
		/// Needs OpenIndex first; with no writer open, indexWriter is null here.
		/// </summary>
		public void AddDocument(Document doc) {
			indexWriter.AddDocument(doc);
		}

		/// <summary>
		/// Matching document numbers are found now through the open reader, but the deletes only
		/// take effect in CloseIndex.
		/// </summary>
		public void DelDocument(Term term) {
			if(indexReader == null)
				throw new RennonorException("cannot delete from unopened index");
			pendingDeletes.AddDeleteTerm(indexReader, term);
		}

		/// <summary>
		/// Uses the search-side analyzer, so query words get the same stems the index holds. The
		/// AND operator requires every term to match.
		/// </summary>
		public Query Parse(string searchQuery) {
			QueryParserEx qp = new QueryParserEx(SearchFields, new ChromeAnalyzer(useStemming, true));
			qp.SetOperator(QueryParser.DEFAULT_OPERATOR_AND);
			return qp.ParseEx(searchQuery);
		}

		/// <summary>
		/// The searcher stays open for later searches; Hits reads documents from it, so CloseSearch
		/// should follow once the hits are used.
		/// </summary>
		public Hits Search(Query query) {
			OpenSearcher();
			return indexSearcher.Search(query);
		}

		public Hits Search(string searchQuery) {
			return Search(Parse(searchQuery));
		}

		public void CloseSearch() { CloseSearcher(); }

		/// <summary>
		/// A rebuild stamps lastRebuild. An update stamps lastUpdate and, if no rebuild was ever
		/// recorded, copies that time into lastRebuild, so both dates are set.
		/// </summary>
		public void IndexCompleted(bool rebuild) {
			status.fullyIndexed = true;
			if(rebuild)
				status.lastRebuild = DateTime.Now;
			else{
				status.lastUpdate = DateTime.Now;
				if(status.lastRebuild == DateTime.MinValue)
					status.lastRebuild = status.lastUpdate;
			}
			status.Save(statusFile);
		}


		/// <summary>
		/// Each Open method runs the startup check before it first touches the Lucene directory.
		/// </summary>
		private void OpenReader() {
			if(indexReader == null) {
				StartupConsistencyCheck();
				indexReader = IndexReader.Open(luceneDirectory);
			}
		}

		private void OpenWriter() {
			if (indexWriter == null) {
				StartupConsistencyCheck();
				// True only when no index exists, which tells the writer to create a new index
				// instead of appending.
				bool aboutToCreate = !this.IndexExists;
				indexWriter = new IndexWriter(luceneDirectory, new ChromeAnalyzer(useStemming, false), aboutToCreate);
				indexWriter.mergeFactor  = luceneMergeFactor;
			}
		}

		private void OpenSearcher() {
			if(indexSearcher == null) {
				StartupConsistencyCheck();
				indexSearcher = new IndexSearcher(luceneDirectory);
			}
		}

		private void CloseReader() {
			if(indexReader != null) {
				indexReader.Close();
				indexReader = null;
			}
		}

		private void CloseWriter() {
			if (indexWriter != null) {
				indexWriter.Close();
				indexWriter = null;
			}
		}

		private void CloseSearcher() {
			if(indexSearcher != null) {
				indexSearcher.Close();
				indexSearcher = null;
			}
		}

		/// <summary>
		/// Runs at most once for the life of the static counter, even across threads; later callers
		/// return at once, even while the first call is still running. Opening and closing a writer
		/// probes the lock; if the index is locked, the lock is removed.
		/// </summary>
		private void StartupConsistencyCheck()
		{
			if(Interlocked.Increment(ref startupCheckComplete) != 1)
				return;

			try {
				if(IndexExists) {
					IndexWriter writer = new IndexWriter(luceneDirectory, null, false);
					writer.Close();
					writer = null;
				}
			} catch(IndexLockedException) {
				Log.Debug("Index was locked on startup.  Unlocking.");
				IndexReader.Unlock(luceneDirectory);
			}
		}

		/// <summary>
		/// Relative field weights: a hit in subject (3.0) counts six times one in folder (0.5) and
		/// three times one in body (1.0).
		/// </summary>
		private const float unboost = (float) 0.5;
		private const float noboost = (float) 1.0;
		private const float boost = (float) 2.0;
		private const float xboost = (float) 3.0;
		private static FieldDescription[] SearchFields = {
			new FieldDescription("attachment", noboost),
			new FieldDescription("attachments", noboost),
			new FieldDescription("bcc", boost),
			new FieldDescription("body", noboost),
			new FieldDescription("category", boost),
			new FieldDescription("cc", boost),
			new FieldDescription("company", xboost),
			new FieldDescription("email", noboost),
			new FieldDescription("file", noboost),
			new FieldDescription("filetype", noboost),
			new FieldDescription("folder", unboost),
			new FieldDescription("from", boost),
			new FieldDescription("name", xboost),
			new FieldDescription("path", unboost),
			new FieldDescription("phone", noboost),
			new FieldDescription("subject", xboost),
			new FieldDescription("title", noboost),
			new FieldDescription("to", boost)
		};
	}

	/// <summary>
	/// Holds document numbers to delete until a fresh reader is available to delete them.
	/// </summary>
	class PendingDeletes {
		private ArrayList pendingItems;

		public PendingDeletes() {
			pendingItems = new ArrayList();
		}

		public int Count {
			get { return pendingItems.Count; }
		}

		/// <summary>
		/// Walks every document containing the term and queues its number; for example, matches in
		/// docs 4 and 9 queue both and return 2.
		/// </summary>
		public int AddDeleteTerm(IndexReader reader, Term t) {
			int rc = 0;
			for(TermDocs updateTerms = reader.TermDocs(t); updateTerms.Next(); ++rc) {
				pendingItems.Add(updateTerms.Doc());
			}
			return rc;
		}

		/// <summary>
		/// Clearing after deleting means a second call does nothing until new terms are queued.
		/// </summary>
		public void DoDeletes(IndexReader reader) {
			foreach(int i in pendingItems)
				reader.Delete(i);
			pendingItems.Clear();
		}
	}

	public class IndexStatus {
		public bool fullyIndexed = false;
		public DateTime lastRebuild = DateTime.MinValue;
		public DateTime lastUpdate = DateTime.MinValue;

		public delegate void IndexStatusHandler(object s);
		public event IndexStatusHandler Changed;

		public IndexStatus() {}

		/// <summary>
		/// Records the filename so Watch knows which file to follow; Save still takes the name
		/// explicitly.
		/// </summary>
		public static IndexStatus Load(string filename) {
			IndexStatus rv = (IndexStatus) FastXmlSerializer.Load(filename, typeof(IndexStatus), DeserializeErrorStrategy.ReportAndThrow);
			rv.filename = filename;
			return rv;
		}

		public void Save(string filename) {
			FastXmlSerializer.Save(filename, this, false);
		}

		internal string filename;
		FileSystemWatcher fsWatch = null;

		/// <summary>
		/// Watches the status file's directory, filtered to its exact name. On failure the watcher
		/// stays null, so a later call tries again.
		/// </summary>
		internal void Watch() {
			if(fsWatch == null) {
				try {
					fsWatch = new FileSystemWatcher();
					fsWatch.Path = Path.GetDirectoryName(filename);
					fsWatch.Filter = Path.GetFileName(filename);
					fsWatch.Created += new FileSystemEventHandler(fsWatch_Changed);
					fsWatch.Deleted += new FileSystemEventHandler(fsWatch_Changed);
					fsWatch.Changed += new FileSystemEventHandler(fsWatch_Changed);
					fsWatch.EnableRaisingEvents = true;
				} catch (Exception e) {
					Log.Debug("Could not watch indexstatus events: {0}", e.Message);
					fsWatch = null;
				}
			}
		}

		/// <summary>
		/// FileSystemWatcher raises this on a worker thread. The values are copied into this
		/// instance so existing references see them, and then Changed is raised.
		/// </summary>
		private void fsWatch_Changed(object sender, FileSystemEventArgs e) {
			string fullname = e.FullPath;
			IndexStatus newStatus = IndexStatus.Load(fullname);
			this.fullyIndexed = newStatus.fullyIndexed;
			this.lastRebuild = newStatus.lastRebuild ;
			this.lastUpdate = newStatus.lastUpdate ;
			if(Changed != null)
				Changed(this);
		}
	}

	public class FieldDescription
	{
		public string	Field;
		public float	Boost;
		public bool		IsDefault;
		public FieldDescription() {
			Field = "";
			Boost = (float) 1.0;
		}
		public FieldDescription(string field, float boost) {
			Field = field;
			Boost = boost;
		}
	}

}
