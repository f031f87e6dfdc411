using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Chrome.Indexing
{
	/// <summary>Turns the content of a file into the text that is indexed.</summary>
	public interface IDocParser
	{
		string Parse(Stream content);
	}

	/// <summary>Plain text, in the encoding its byte order mark names, else UTF-8.</summary>
	public class DocParserText : IDocParser
	{
		public string Parse(Stream content)
		{
			using (StreamReader reader = new StreamReader(content, Encoding.UTF8, true))
				return reader.ReadToEnd();
		}
	}

	/// <summary>The text of a page: scripts, styles and tags removed, entities decoded.</summary>
	public class DocParserHtml : IDocParser
	{
		public string Parse(Stream content)
		{
			string html = new DocParserText().Parse(content);
			html = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			html = Regex.Replace(html, @"<!--.*?-->|<[^>]*>", " ", RegexOptions.Singleline);
			return WebUtility.HtmlDecode(html);
		}
	}

	/// <summary>The text nodes of a document, a space between each.</summary>
	public class DocParserXml : IDocParser
	{
		public string Parse(Stream content)
		{
			StringBuilder text = new StringBuilder();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(content, settings))
				while (reader.Read())
					if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
						text.Append(reader.Value).Append(' ');
			return text.ToString();
		}
	}

	/// <summary>The runs of 4 or more printable characters, as words are found in any binary file.</summary>
	public class DocParserBinary : IDocParser
	{
		const int MinRun = 4;

		public string Parse(Stream content)
		{
			StringBuilder text = new StringBuilder();
			StringBuilder run = new StringBuilder();
			for (int b = content.ReadByte(); ; b = content.ReadByte())
			{
				if (b >= 0x20 && b < 0x7F)
				{
					run.Append((char) b);
					continue;
				}
				if (run.Length >= MinRun)
					text.Append(run).Append(' ');
				run.Length = 0;
				if (b < 0)
					break;
			}
			return text.ToString();
		}
	}
}
