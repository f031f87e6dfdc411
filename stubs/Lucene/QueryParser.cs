// Stand-in for the Lucene.Net 1.4-era query parser API the add-in is written against: the parsing
// is Lucene.Net 4.8's classic query parser, whose query-building steps call back into the
// protected methods of this API, so that a subclass overriding them is heard.
extern alias LN48;
using System;
using System.Globalization;
using Lucene.Net.Analysis;
using Lucene.Net.Search;
using LQ = LN48::Lucene.Net.QueryParsers.Classic;
using LS = LN48::Lucene.Net.Search;

namespace Lucene.Net.QueryParsers
{
	public class ParseException : Exception
	{
		public ParseException(string message, Exception inner) : base(message, inner) {}
	}

	public class QueryParser
	{
		public const int DEFAULT_OPERATOR_OR = 0;
		public const int DEFAULT_OPERATOR_AND = 1;

		readonly Analyzer analyzer;
		readonly Parser parser;

		/// <summary>Terms without a field go to field; text is analyzed with analyzer.</summary>
		public QueryParser(string field, Analyzer analyzer)
		{
			this.analyzer = analyzer;
			parser = new Parser(this, field, new Bridge(analyzer));
		}

		public void SetOperator(int op)
		{
			parser.DefaultOperator = op == DEFAULT_OPERATOR_AND ? LQ.Operator.AND : LQ.Operator.OR;
		}

		public Query Parse(string query)
		{
			try
			{
				return Query.Wrap(parser.Parse(query));
			}
			catch (LQ.ParseException e)
			{
				throw new ParseException(e.Message, e);
			}
		}

		/// <summary>A term, or a phrase where the text analyzes to several tokens; null where it analyzes to none.</summary>
		protected virtual Query GetFieldQuery(string field, Analyzer analyzer, string queryText)
		{
			return Query.Wrap(parser.FieldQuery(field, queryText));
		}

		protected virtual Query getFuzzyQuery(string field, string termStr)
		{
			return Query.Wrap(parser.FuzzyQuery(field, termStr));
		}

		protected virtual Query GetPrefixQuery(string field, string termStr)
		{
			return Query.Wrap(parser.PrefixQuery(field, termStr));
		}

		/// <summary>Bounds that read as dates (in the current culture) become dates as DateField writes them.</summary>
		protected virtual Query GetRangeQuery(string field, Analyzer analyzer, string part1, string part2, bool inclusive)
		{
			return Query.Wrap(parser.RangeQuery(field, part1, part2, inclusive));
		}

		protected virtual Query GetWildcardQuery(string field, string termStr)
		{
			return Query.Wrap(parser.WildcardQuery(field, termStr));
		}

		static LS.Query Inner(Query query)
		{
			return query == null ? null : query.inner;
		}

		sealed class Parser : LQ.QueryParser
		{
			readonly QueryParser outer;

			internal Parser(QueryParser outer, string field, LN48::Lucene.Net.Analysis.Analyzer analyzer)
				: base(LN48::Lucene.Net.Util.LuceneVersion.LUCENE_48, field, analyzer)
			{
				this.outer = outer;
				// As in 1.4, text that analyzes to several tokens is a phrase.
				AutoGeneratePhraseQueries = true;
				Locale = CultureInfo.CurrentCulture;
				SetDateResolution(LN48::Lucene.Net.Documents.DateResolution.MILLISECOND);
			}

			protected override LS.Query GetFieldQuery(string field, string queryText, bool quoted)
			{
				return Inner(outer.GetFieldQuery(field, outer.analyzer, queryText));
			}

			protected override LS.Query GetFuzzyQuery(string field, string termStr, float minSimilarity)
			{
				return Inner(outer.getFuzzyQuery(field, termStr));
			}

			protected override LS.Query GetPrefixQuery(string field, string termStr)
			{
				return Inner(outer.GetPrefixQuery(field, termStr));
			}

			protected override LS.Query GetRangeQuery(string field, string part1, string part2, bool startInclusive, bool endInclusive)
			{
				return Inner(outer.GetRangeQuery(field, outer.analyzer, part1, part2, startInclusive && endInclusive));
			}

			protected override LS.Query GetWildcardQuery(string field, string termStr)
			{
				return Inner(outer.GetWildcardQuery(field, termStr));
			}

			internal LS.Query FieldQuery(string field, string text) { return base.GetFieldQuery(field, text, true); }
			internal LS.Query FuzzyQuery(string field, string term) { return base.GetFuzzyQuery(field, term, FuzzyMinSim); }
			internal LS.Query PrefixQuery(string field, string term) { return base.GetPrefixQuery(field, term); }
			internal LS.Query RangeQuery(string field, string a, string b, bool inclusive) { return base.GetRangeQuery(field, a, b, inclusive, inclusive); }
			internal LS.Query WildcardQuery(string field, string term) { return base.GetWildcardQuery(field, term); }
		}
	}
}
