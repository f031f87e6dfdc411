// Stand-in for the Lucene.Net 1.4-era documents, index and search API the add-in is written
// against, handing the work on to Lucene.Net 4.8. The index keeps its lock as a file, as 1.4 did,
// so a lock left behind by a process that ended is seen, and IndexReader.Unlock removes it.
extern alias LN48;
using System;
using System.IO;
using Lucene.Net.Analysis;
using LD = LN48::Lucene.Net.Documents;
using LI = LN48::Lucene.Net.Index;
using LS = LN48::Lucene.Net.Search;
using LStore = LN48::Lucene.Net.Store;
using LU = LN48::Lucene.Net.Util;

namespace Lucene.Net.Documents
{
	/// <summary>A document: named fields, some stored, some indexed, some tokenized.</summary>
	public class Document
	{
		internal LD.Document inner = new LD.Document();

		public Document() {}

		internal Document(LD.Document inner)
		{
			this.inner = inner;
		}

		public void Add(Field field)
		{
			inner.Add(field.inner);
		}

		/// <summary>The stored value of the field, or null.</summary>
		public string Get(string name)
		{
			return inner.Get(name);
		}
	}

	public sealed class Field
	{
		internal LD.Field inner;

		Field(LD.Field inner)
		{
			this.inner = inner;
		}

		/// <summary>Stored and indexed as one term, not tokenized: ids and keys.</summary>
		public static Field Keyword(string name, string value)
		{
			return new Field(new LD.StringField(name, value, LD.Field.Store.YES));
		}

		/// <summary>Stored, indexed and tokenized.</summary>
		public static Field Text(string name, string value)
		{
			return new Field(new LD.TextField(name, value, LD.Field.Store.YES));
		}

		/// <summary>Stored only.</summary>
		public static Field UnIndexed(string name, string value)
		{
			return new Field(new LD.StoredField(name, value));
		}

		/// <summary>Indexed and tokenized, not stored.</summary>
		public static Field UnStored(string name, string value)
		{
			return new Field(new LD.TextField(name, value, LD.Field.Store.NO));
		}
	}

	/// <summary>Dates as index terms whose order is the dates' order (the form range queries use).</summary>
	public sealed class DateField
	{
		DateField() {}

		public static string DateToString(DateTime date)
		{
			return LD.DateTools.DateToString(date, LD.DateResolution.MILLISECOND);
		}

		public static DateTime StringToDate(string s)
		{
			return LD.DateTools.StringToDate(s);
		}
	}
}

namespace Lucene.Net.Index
{
	using Lucene.Net.Documents;

	/// <summary>Thrown when the index's write lock is held, by another writer or left by one that ended.</summary>
	public class IndexLockedException : IOException
	{
		public IndexLockedException(string message, Exception inner) : base(message, inner) {}
	}

	public sealed class Term
	{
		readonly string field, text;

		public Term(string field, string text)
		{
			this.field = field;
			this.text = text;
		}

		public string Field() { return field; }
		public string Text() { return text; }
	}

	public sealed class TermDocs
	{
		readonly LI.DocsEnum docs;

		internal TermDocs(LI.DocsEnum docs)
		{
			this.docs = docs;
		}

		public bool Next()
		{
			return docs != null && docs.NextDoc() != LS.DocIdSetIterator.NO_MORE_DOCS;
		}

		public int Doc()
		{
			return docs.DocID;
		}
	}

	internal static class Store
	{
		internal static LStore.Directory Open(string path)
		{
			return LStore.FSDirectory.Open(new DirectoryInfo(path), new LStore.SimpleFSLockFactory());
		}

		internal static LI.IndexWriter Writer(LStore.Directory directory, Analyzer analyzer, bool create)
		{
			LI.IndexWriterConfig config = new LI.IndexWriterConfig(LU.LuceneVersion.LUCENE_48, Bridge.For(analyzer));
			config.OpenMode = create ? LI.OpenMode.CREATE : LI.OpenMode.APPEND;
			config.MergePolicy = new LI.LogByteSizeMergePolicy();
			try
			{
				return new LI.IndexWriter(directory, config);
			}
			catch (LStore.LockObtainFailedException e)
			{
				throw new IndexLockedException("the index is locked: " + e.Message, e);
			}
		}
	}

	/// <summary>Reads an index; Delete marks documents deleted, which Close writes.</summary>
	public class IndexReader
	{
		readonly LStore.Directory directory;
		readonly LI.DirectoryReader reader;
		LI.IndexWriter writer;
		LI.DirectoryReader writerReader;

		IndexReader(LStore.Directory directory)
		{
			this.directory = directory;
			reader = LI.DirectoryReader.Open(directory);
		}

		public static bool IndexExists(string path)
		{
			return System.IO.Directory.Exists(path) && LI.DirectoryReader.IndexExists(Store.Open(path));
		}

		public static IndexReader Open(string path)
		{
			return new IndexReader(Store.Open(path));
		}

		/// <summary>Removes the write lock, whoever holds it.</summary>
		public static void Unlock(string path)
		{
			LI.IndexWriter.Unlock(Store.Open(path));
		}

		public int NumDocs()
		{
			return reader.NumDocs;
		}

		public TermDocs TermDocs(Term term)
		{
			return new TermDocs(LI.MultiFields.GetTermDocsEnum(reader, LI.MultiFields.GetLiveDocs(reader), term.Field(), new LU.BytesRef(term.Text())));
		}

		/// <summary>Marks document number docNum deleted; the first call takes the index's write lock.</summary>
		public void Delete(int docNum)
		{
			if (writer == null)
			{
				writer = Store.Writer(directory, null, false);
				writerReader = LI.DirectoryReader.Open(writer, true);
			}
			if (!writer.TryDeleteDocument(writerReader, docNum))
				throw new IOException("document " + docNum + " could not be deleted");
		}

		public void Close()
		{
			if (writer != null)
			{
				writerReader.Dispose();
				writer.Dispose();
				writer = null;
			}
			reader.Dispose();
		}
	}

	public class IndexWriter
	{
		/// <summary>How many segments of a size are merged into one; applies to documents added after it is set.</summary>
		public int mergeFactor = 10;
		readonly LI.IndexWriter writer;

		/// <summary>Takes the index's write lock; create starts a new, empty index.</summary>
		public IndexWriter(string path, Analyzer analyzer, bool create)
		{
			if (create)
				System.IO.Directory.CreateDirectory(path);
			writer = Store.Writer(Store.Open(path), analyzer, create);
			// As in 1.4, a new index exists, empty, as soon as its writer does.
			if (create)
				writer.Commit();
		}

		public void AddDocument(Document doc)
		{
			((LI.LogMergePolicy) writer.Config.MergePolicy).MergeFactor = Math.Max(2, mergeFactor);
			writer.AddDocument(doc.inner);
		}

		public void Optimize()
		{
			writer.ForceMerge(1);
		}

		public int DocCount()
		{
			return writer.NumDocs;
		}

		public void Close()
		{
			writer.Dispose();
		}
	}
}

namespace Lucene.Net.Search
{
	using Lucene.Net.Documents;

	public class Query
	{
		internal LS.Query inner;

		internal Query(LS.Query inner)
		{
			this.inner = inner;
		}

		internal static Query Wrap(LS.Query inner)
		{
			return inner == null ? null : inner is LS.BooleanQuery ? new BooleanQuery((LS.BooleanQuery) inner) : new Query(inner);
		}

		/// <summary>1 unless set.</summary>
		public float GetBoost() { return inner.Boost; }
		public void SetBoost(float boost) { inner.Boost = boost; }
	}

	public class BooleanQuery : Query
	{
		public BooleanQuery() : base(new LS.BooleanQuery()) {}

		internal BooleanQuery(LS.BooleanQuery inner) : base(inner) {}

		/// <summary>A clause that must match (required), must not match (prohibited), or may match.</summary>
		public void Add(Query query, bool required, bool prohibited)
		{
			((LS.BooleanQuery) inner).Add(query.inner, required ? LS.Occur.MUST : prohibited ? LS.Occur.MUST_NOT : LS.Occur.SHOULD);
		}
	}

	/// <summary>The documents a search found, best first.</summary>
	public sealed class Hits
	{
		readonly LS.IndexSearcher searcher;
		readonly LS.TopDocs top;

		internal Hits(LS.IndexSearcher searcher, LS.TopDocs top)
		{
			this.searcher = searcher;
			this.top = top;
		}

		public int Length() { return top.ScoreDocs.Length; }
		public Document Doc(int n) { return new Document(searcher.Doc(top.ScoreDocs[n].Doc)); }
	}

	public class IndexSearcher
	{
		readonly LI.DirectoryReader reader;
		readonly LS.IndexSearcher searcher;

		public IndexSearcher(string path)
		{
			reader = LI.DirectoryReader.Open(Lucene.Net.Index.Store.Open(path));
			searcher = new LS.IndexSearcher(reader);
		}

		public Hits Search(Query query)
		{
			return new Hits(searcher, searcher.Search(query.inner, Math.Max(1, reader.MaxDoc)));
		}

		public void Close()
		{
			reader.Dispose();
		}
	}
}
