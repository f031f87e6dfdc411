using System;
using System.IO;

namespace Chrome.Indexing
{
	public class DocParserFactory
	{
		/// <summary>
		/// creates doc parsers
		/// </summary>
		/// <param name="fileinfo">file whose extension selects the parser</param>
		public static IDocParser Create(FileInfo fileinfo)
		{
			// FileInfo.Extension keeps the leading dot, so it is stripped to match the bare case
			// labels; a file with no extension yields an empty string and gets the binary parser.
			return Create(fileinfo.Extension.TrimStart('.'));
		}

		/// <summary>
		/// creates doc parsers
		/// </summary>
		/// <param name="extension">file path extension</param>
    public static IDocParser Create(string extension)
		{
      IDocParser result   = null;
      // Lowercased so "TXT" and "txt" pick the same parser.
      switch (extension.ToLower())
			{
        case "txt":
          result = new DocParserText();
				break;
        case "htm":
        case "html":
          result = new DocParserHtml();
          break;
        case "xml":
        case "rss":
        case "rdf":
          result = new DocParserXml();
				break;
				// Any unlisted extension falls back to the binary parser, so a parser is always
				// returned.
				default:
          result = new DocParserBinary();
				break;
			}
      return result;
		}
	}
}
