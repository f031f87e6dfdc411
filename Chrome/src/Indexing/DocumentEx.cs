using System;
using System.IO;
using System.Text;
using JalveTix.Objects;
using Lucene.Net.Documents;

namespace Chrome.Indexing
{
	/// <summary>
	/// The index document of one mail item or one file. PrepDocument reads the item or the file
	/// into the fields ChromeIndex searches; "type", "subject", "from", "folder", "date" and the
	/// ids are stored, so a search result can be shown and opened.
	/// </summary>
	public class DocumentEx : Document
	{
		private IItem item;
		private FileInfo file;

		static DocumentEx()
		{
			// An attachment's body can only be read while its item is open: the bodies are read
			// as the attachment list is made.
			JalveTix.MAPI.MAPIAttachment.PrefetchBodies = true;
		}

		public DocumentEx(IItem item)
		{
			this.item = item;
		}

		public DocumentEx(FileInfo file)
		{
			this.file = file;
		}

		/// <summary>The document's key: the item's entry id, or the file's full path.</summary>
		public string id
		{
			get { return item != null ? item.EntryID : file.FullName; }
		}

		/// <summary>The stored value of the field, or empty.</summary>
		public string GetString(string field)
		{
			return Get(field) ?? string.Empty;
		}

		/// <summary>Adds a stored field indexed as one term, as ids and keys are.</summary>
		public void Add_I(string field, string value)
		{
			Add(Field.Keyword(field, value ?? string.Empty));
		}

		public void PrepDocument()
		{
			try
			{
				if (item != null)
					PrepItem();
				else
					PrepFile();
			}
			catch (Exception e)
			{
				throw new DocumentException("Could not read " + (item != null ? "the item" : file.FullName) + ": " + e.Message, e);
			}
		}

		private void PrepItem()
		{
			Add_I("type", "mail");
			Add_I("entryid", item.EntryID);
			Add_I("storeid", item.StoreID);
			Text("subject", item.Subject);
			Text("from", (item.SenderName + " " + item.SenderEmail).Trim());
			Text("to", item.To);
			Text("cc", item.CC);
			Text("bcc", item.BCC);
			Text("folder", item.ParentFolderName);
			Text("category", item.Categories);
			Text("company", item.CompanyName);
			Text("name", item.FullName);
			Text("email", item.EmailAddresses);
			Text("phone", item.PhoneNumbers);
			Text("title", item.JobTitle);
			DateTime date = item.SentOnUtc != DateTime.MinValue ? item.SentOnUtc : item.LastModificationTimeUtc;
			Add_I("date", DateField.DateToString(date.ToLocalTime()));
			UnStored("body", item.Body);
			if (item.HasAttachments)
			{
				string names, files, extensions;
				item.AttachmentInfo(out names, out files, out extensions);
				Text("attachments", names + " " + files);
				StringBuilder bodies = new StringBuilder();
				foreach (IAttachment attachment in item.Attachments ?? new IAttachment[0])
				{
					IDocParser parser = DocParserFactory.Create(attachment.Extension ?? "");
					if (!(parser is DocParserBinary) && attachment.Body != null)
						bodies.Append(parser.Parse(new MemoryStream(Encoding.Default.GetBytes(attachment.Body)))).Append(' ');
				}
				UnStored("attachment", bodies.ToString());
			}
		}

		private void PrepFile()
		{
			Add_I("type", "file");
			Text("subject", file.Name);
			Text("file", file.Name);
			Add_I("filetype", file.Extension.TrimStart('.').ToLower());
			Text("path", file.DirectoryName);
			Add_I("date", DateField.DateToString(file.LastWriteTime));
			using (FileStream content = file.OpenRead())
				UnStored("body", DocParserFactory.Create(file).Parse(content));
		}

		private void Text(string field, string value)
		{
			if (value != null && value.Length > 0)
				Add(Field.Text(field, value));
		}

		private void UnStored(string field, string value)
		{
			if (value != null && value.Length > 0)
				Add(Field.UnStored(field, value));
		}
	}
}
