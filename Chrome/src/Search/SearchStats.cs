using System;
using Rennonor.Xml;

namespace Chrome.Search
{
	/// <summary>
	/// How much the search has been used: searches run, and search sessions (each time the
	/// results window was opened to search). Kept in the data directory.
	/// </summary>
	public class SearchStats
	{
		public int Searches = 0;
		public int Sessions = 0;

		private static string File
		{
			get { return AddIn.Me.Options.DataPath("SearchStats.xml"); }
		}

		public static SearchStats Read()
		{
			return (SearchStats) FastXmlSerializer.Load(File, typeof(SearchStats), DeserializeErrorStrategy.UseDefault);
		}

		/// <summary>Counts a search, and a session with it when it is the first of its session.</summary>
		public static void CountSearch(bool newSession)
		{
			SearchStats stats = Read();
			stats.Searches++;
			if (newSession)
				stats.Sessions++;
			FastXmlSerializer.Save(File, stats);
		}
	}
}
