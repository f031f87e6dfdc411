// Stand-in for the Lucene.Net 1.4-era analysis API the add-in is written against: analyzers hand
// out token streams that are pulled with Next(). Lucene.Net 4.8 indexes and parses through
// Bridge, which pulls these tokens into its own attributes; stemming is Snowball's Porter stemmer.
extern alias LN48;
using System;
using System.Collections;
using System.IO;
using System.Text;
using L = LN48::Lucene.Net.Analysis;
using LT = LN48::Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis
{
	/// <summary>
	/// Tokens carry text, character offsets, a type and a position increment; a tokenizer reads
	/// them off a TextReader, and filters wrap another stream, each closing what it wraps. For
	/// Lucene.Net 4.8, Bridge builds a Pull tokenizer per field. On every Reset it asks the wrapped
	/// analyzer for a fresh stream over the current input, then copies each token into 4.8
	/// attributes, with offsets passed through CorrectOffset. On End it sets the final offset to
	/// the largest end offset it saw.
	/// </summary>
	public class Token
	{
		readonly string text;
		readonly int start, end;
		readonly string type;
		int positionIncrement = 1;

		public Token(string text, int start, int end) : this(text, start, end, "word") {}

		public Token(string text, int start, int end, string type)
		{
			this.text = text;
			this.start = start;
			this.end = end;
			this.type = type;
		}

		public string TermText() { return text; }
		public int StartOffset() { return start; }
		public int EndOffset() { return end; }
		public string Type() { return type; }
		public int GetPositionIncrement() { return positionIncrement; }

		/// <summary>0 puts the token at the position of the one before it.</summary>
		public void SetPositionIncrement(int positionIncrement)
		{
			if (positionIncrement < 0)
				throw new ArgumentException("position increment must not be negative");
			this.positionIncrement = positionIncrement;
		}
	}

	public abstract class TokenStream
	{
		/// <summary>The next token, or null at the end.</summary>
		public abstract Token Next();

		public virtual void Close() {}
	}

	public abstract class Tokenizer : TokenStream
	{
		protected TextReader input;

		protected Tokenizer(TextReader input)
		{
			this.input = input;
		}

		public override void Close()
		{
			input.Close();
		}
	}

	public abstract class TokenFilter : TokenStream
	{
		protected TokenStream input;

		protected TokenFilter(TokenStream input)
		{
			this.input = input;
		}

		public override void Close()
		{
			input.Close();
		}
	}

	public abstract class Analyzer
	{
		public abstract TokenStream TokenStream(string fieldName, TextReader reader);
	}

	/// <summary>A token is a run of characters IsTokenChar accepts, each passed through Normalize.</summary>
	public abstract class CharTokenizer : Tokenizer
	{
		const int MaxWordLength = 255;
		int offset;

		protected CharTokenizer(TextReader input) : base(input) {}

		protected abstract bool IsTokenChar(char c);

		protected virtual char Normalize(char c) { return c; }

		public override Token Next()
		{
			StringBuilder word = new StringBuilder();
			int start = offset;
			for (int c; (c = input.Read()) != -1; )
			{
				offset++;
				if (IsTokenChar((char) c))
				{
					if (word.Length == 0)
						start = offset - 1;
					word.Append(Normalize((char) c));
					if (word.Length == MaxWordLength)
						break;
				}
				else if (word.Length > 0)
					break;
			}
			return word.Length == 0 ? null : new Token(word.ToString(), start, start + word.Length);
		}
	}

	/// <summary>Leaves out the tokens whose text is in the stop table.</summary>
	public sealed class StopFilter : TokenFilter
	{
		readonly Hashtable table;

		public StopFilter(TokenStream input, Hashtable stopTable) : base(input)
		{
			table = stopTable;
		}

		public static Hashtable MakeStopTable(string[] stopWords)
		{
			Hashtable table = new Hashtable(stopWords.Length);
			foreach (string word in stopWords)
				table[word] = word;
			return table;
		}

		public override Token Next()
		{
			for (Token token = input.Next(); token != null; token = input.Next())
				if (!table.Contains(token.TermText()))
					return token;
			return null;
		}
	}

	public class PorterStemmer
	{
		readonly LN48::Lucene.Net.Tartarus.Snowball.Ext.PorterStemmer stemmer = new LN48::Lucene.Net.Tartarus.Snowball.Ext.PorterStemmer();

		public string Stem(string word)
		{
			stemmer.SetCurrent(word);
			stemmer.Stem();
			return stemmer.Current;
		}
	}

	/// <summary>Replaces each token's text by its Porter stem.</summary>
	public sealed class PorterStemFilter : TokenFilter
	{
		readonly PorterStemmer stemmer = new PorterStemmer();

		public PorterStemFilter(TokenStream input) : base(input) {}

		public override Token Next()
		{
			Token token = input.Next();
			if (token == null)
				return null;
			Token stemmed = new Token(stemmer.Stem(token.TermText()), token.StartOffset(), token.EndOffset(), token.Type());
			stemmed.SetPositionIncrement(token.GetPositionIncrement());
			return stemmed;
		}
	}

	/// <summary>A Lucene.Net 4.8 analyzer whose tokens come from an analyzer of this API.</summary>
	internal sealed class Bridge : L.Analyzer
	{
		readonly Analyzer analyzer;

		internal Bridge(Analyzer analyzer) : base(PER_FIELD_REUSE_STRATEGY)
		{
			this.analyzer = analyzer;
		}

		internal static Bridge For(Analyzer analyzer)
		{
			return analyzer == null ? null : new Bridge(analyzer);
		}

		protected override L.TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
		{
			return new L.TokenStreamComponents(new Pull(analyzer, fieldName, reader));
		}

		sealed class Pull : L.Tokenizer
		{
			readonly Analyzer analyzer;
			readonly string field;
			readonly LT.ICharTermAttribute term;
			readonly LT.IOffsetAttribute offset;
			readonly LT.IPositionIncrementAttribute position;
			readonly LT.ITypeAttribute type;
			TokenStream stream;
			int end;

			internal Pull(Analyzer analyzer, string field, TextReader reader) : base(reader)
			{
				this.analyzer = analyzer;
				this.field = field;
				term = AddAttribute<LT.ICharTermAttribute>();
				offset = AddAttribute<LT.IOffsetAttribute>();
				position = AddAttribute<LT.IPositionIncrementAttribute>();
				type = AddAttribute<LT.ITypeAttribute>();
			}

			public override void Reset()
			{
				base.Reset();
				stream = analyzer.TokenStream(field, m_input);
				end = 0;
			}

			public override bool IncrementToken()
			{
				ClearAttributes();
				Token token = stream.Next();
				if (token == null)
					return false;
				term.SetEmpty().Append(token.TermText());
				offset.SetOffset(CorrectOffset(token.StartOffset()), CorrectOffset(token.EndOffset()));
				position.PositionIncrement = token.GetPositionIncrement();
				type.Type = token.Type();
				end = Math.Max(end, token.EndOffset());
				return true;
			}

			public override void End()
			{
				base.End();
				offset.SetOffset(CorrectOffset(end), CorrectOffset(end));
			}
		}
	}
}
