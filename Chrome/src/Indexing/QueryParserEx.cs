/*
 * Turns user search text into a Lucene query in which words given without a field are searched in
 * every described field. ParseEx lowercases the text, puts the AND, OR and TO keywords back in the
 * upper case the base parser expects, and rewrites date shortcuts into ranges before calling
 * Parse. The base parser gets a placeholder default field, so each word without a field reaches
 * the Get*Query overrides under that name. Each override then builds one query per field
 * description, applies that field's boost and joins them as optional clauses of a BooleanQuery.
 */
using System;
using Lucene.Net.Analysis;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;

namespace Chrome.Indexing
{
	public class QueryParserEx : QueryParser
	{
		/// <summary>
		/// Not a real index field; it only marks words the user wrote without a field prefix, so
		/// the overrides can expand them.
		/// </summary>
		const string fakeDefault = "_default_" ;
		FieldDescription[] fieldDescriptions;

		/// <param name="fieldDescriptions">The fielddescription structs for each index field</param>
		public QueryParserEx(FieldDescription[] fieldDescriptions , Analyzer analyzer)
			: base(fakeDefault, analyzer)
		{               
			this.fieldDescriptions = fieldDescriptions ;
		}

		public Query ParseEx(string query)
		{
            // Lowercasing comes first, so "Cats And Dogs" becomes "cats and dogs" and then "cats
            // AND dogs". Only keywords with a space on both sides are restored.
            query = query.ToLower();
            query = query.Replace(" and ", " AND ");
            query = query.Replace(" or ", " OR ");
            query = query.Replace(" to ", " TO ");

            // If the query contains a special word for a date, translate it into real date ranges
			query = ReplaceDates(query);

			return Parse(query ) ;
		}


		/// <summary>
		/// A shortcut is replaced only when ":keyword" sits past index 0, so it needs a field name
		/// before it. Each shortcut becomes an inclusive range of short dates in the current
		/// culture.
		/// </summary>
		private string ReplaceDates(string query) 
        {
			// ":yesterday" trigger
			if (query.LastIndexOf(":yesterday") > 0) {
			    // Both ends are the same day, so the range covers exactly yesterday.
			    DateTime d = DateTime.Now.Date - new TimeSpan(1,0,0,0,0);
			    string range = string.Format(":[{0} TO {1}]", d.ToString("d"), d.ToString("d"));
			    query = query.Replace(":yesterday", range);
			}

			// ":last" trigger
			if (query.LastIndexOf(":last") > 0) {
				 // Six days back plus today gives seven days: if today is the 10th,
				 // "date:lastweek" becomes the 4th TO the 10th.
				 if (query.LastIndexOf(":lastweek") > 0) {
					 DateTime d = DateTime.Now.Date ;
					 DateTime sevendaysago = d - new TimeSpan(6,0,0,0,0);
					 string range = string.Format(":[{0} TO {1}]", sevendaysago.ToString("d"), d.ToString("d"));
					 query = query.Replace(":lastweek", range);
				 }

				 if (query.LastIndexOf(":lastmonth") > 0) {
					 DateTime d = DateTime.Now.Date ;
					 // Thirty days back, inclusive of today, spans 31 calendar days.
					 DateTime thirtydaysago = d - new TimeSpan(30,0,0,0,0);
					 string range = string.Format(":[{0} TO {1}]", thirtydaysago.ToString("d"), d.ToString("d"));
					 query = query.Replace(":lastmonth", range);
				 }

				 if (query.LastIndexOf(":lastyear") > 0) {
					 DateTime d = DateTime.Now.Date ;
					 DateTime oneyearago = d - new TimeSpan(365,0,0,0,0);
					 string range = string.Format(":[{0} TO {1}]", oneyearago.ToString("d"), d.ToString("d"));
					 query = query.Replace(":lastyear", range);
				 }
			}

			return query;
		}

		#region always boost the inbuilt fields
		/// <summary>
		/// A query whose boost is still the default 1.0 takes the field's boost, and any other
		/// boost is kept.
		/// </summary>
		protected override Query GetFieldQuery(string field, Analyzer analyzer, string queryText)
		{
			if (IsFakeDefault(field)) {
				int ok =0;
				BooleanQuery result = new BooleanQuery(); 
				foreach(FieldDescription fd in fieldDescriptions) 
				{
					Query q = base.GetFieldQuery(fd.Field, analyzer, queryText);
					if ( null != q ) 
					{
						// Lucene Query's GetBoost() returns 1 if nothing was set
						if (q.GetBoost() == 1.0 ) {
							q.SetBoost(fd.Boost);
						} 
						result.Add(q, false , false ) ;
						ok++;
					}
				}
				// When no field produced a query, null is returned instead of an empty
				// BooleanQuery.
				if ( ok == 0 ) 
					result = null;
				return result;

			} else {
				return base.GetFieldQuery(field, analyzer, queryText);
			}
		}

		/// <summary>
		/// Fuzzy terms without a field are expanded across the fields in the same way as plain
		/// terms.
		/// </summary>
		protected override Query getFuzzyQuery (string field, string termStr)
		{
			if (IsFakeDefault(field)) {
				int ok =0;
				BooleanQuery result = new BooleanQuery(); 
				foreach(FieldDescription fd in fieldDescriptions) 
				{
					Query q = base.getFuzzyQuery(fd.Field, termStr);
					if ( null != q ) 
					{
						// Lucene Query's GetBoost() returns 1 if nothing was set
						if (q.GetBoost() == 1.0 ) {
							q.SetBoost(fd.Boost);
						} 
						result.Add(q, false , false ) ;
						ok++;
					}
				}
				if ( ok == 0 ) 
					result = null;
				return result;
			} else {
				return base.getFuzzyQuery(field, termStr);
			}
		}
		
		/// <summary>
		/// Prefix terms without a field are expanded across the fields in the same way.
		/// </summary>
		protected override Query GetPrefixQuery(string field, string termStr)
		{
			if (IsFakeDefault(field)) {
				int ok =0;
				BooleanQuery result = new BooleanQuery(); 
				foreach(FieldDescription fd in fieldDescriptions) {
					Query q = base.GetPrefixQuery(fd.Field, termStr);
					if ( null != q ) 
					{
						// Lucene Query's GetBoost() returns 1 if nothing was set
						if (q.GetBoost() == 1.0 ) {
							q.SetBoost(fd.Boost);
						} 
						result.Add(q, false , false ) ;
						ok++;
					}
				}
				if ( ok == 0 ) 
					result = null;
				return result;
			} else {
				return base.GetPrefixQuery(field, termStr);
			}
		}
		
		/// <summary>
		/// Ranges without a field are expanded across the fields in the same way. Ranges from the
		/// date shortcuts always carry a field name, so they go to the base parser.
		/// </summary>
		protected override Query GetRangeQuery(string field, Analyzer analyzer, string part1, string part2, bool inclusive)
		{
			if (IsFakeDefault(field)) {
				int ok =0;
				BooleanQuery result = new BooleanQuery(); 
				foreach(FieldDescription fd in fieldDescriptions) {
					Query q = base.GetRangeQuery(fd.Field, analyzer, part1, part2, inclusive);
					if ( null != q ) 
					{
						// Lucene Query's GetBoost() returns 1 if nothing was set
						if (q.GetBoost() == 1.0 ) {
							q.SetBoost(fd.Boost);
						} 
						result.Add(q, false , false ) ;
						ok++;
					}
				}
				if ( ok == 0 ) 
					result = null;
				return result;
			} else {
				return base.GetRangeQuery(field, analyzer, part1, part2, inclusive);
			}
		}

		/// <summary>
		/// Wildcard terms without a field are expanded across the fields in the same way.
		/// </summary>
		protected override Query GetWildcardQuery(string field, string termStr)
		{
			if (IsFakeDefault(field)) {
				int ok =0;
				BooleanQuery result = new BooleanQuery(); 
				foreach(FieldDescription fd in fieldDescriptions) {
					Query q = base.GetWildcardQuery(fd.Field, termStr);
					if ( null != q ) 
					{
						// Lucene Query's GetBoost() returns 1 if nothing was set
						if (q.GetBoost() == 1.0 ) {
							q.SetBoost(fd.Boost);
						} 
						result.Add(q, false , false ) ;
						ok++;
					}
				}
				if ( ok == 0 ) 
					result = null;
				return result;
			} else {
				return base.GetWildcardQuery(field, termStr);
			}
		}
		#endregion

		/// <summary>
		/// Only the placeholder given to the base constructor matches; any other field name gets
		/// the base behaviour.
		/// </summary>
		private bool IsFakeDefault(string field) {
			return field == fakeDefault ;
		}
	}
}
