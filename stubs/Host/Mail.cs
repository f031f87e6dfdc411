// Part of the stand-in for the mail client (host program): a mail item, read from and written to an
// .eml file (RFC 822 headers, a plain-text body, multipart/mixed with attachments).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace MailHost
{
	/// <summary>
	/// A mail item. Read lazily from its file; changes stay in memory until Save or Send. An item the
	/// host or the add-in makes (CreateItem, Reply ...) has no file and no EntryID until saved or sent.
	/// </summary>
	internal class Mail : MailItem
	{
		/// <summary>What the host answers for a date that is not set.</summary>
		internal static readonly DateTime None = new DateTime(4501, 1, 1);

		readonly Store store;
		Folder folder;
		string path;
		bool loaded, unread, unsent;
		string subject = "", body = "", categories = "", senderName = "", senderAddress = "", messageId;
		List<Rcpt> recipients = new List<Rcpt>();
		List<Att> attachments = new List<Att>();
		DateTime sentOn = None, created = DateTime.Now;
		OlImportance importance = OlImportance.olImportanceNormal;

		internal Mail(Store store, Folder folder, string path)
		{
			this.store = store;
			this.folder = folder;
			this.path = path;
			loaded = unsent = path == null;
			if (unsent)
			{
				senderName = store.UserName;
				senderAddress = store.UserAddress;
			}
		}

		public string EntryID => path == null ? "" : Store.Hex(store.Relative(path));
		/// <summary>The host's own items lack it; the add-in's code reads it by name.</summary>
		public string StoreID => store.ID;
		public object Parent => folder;
		public OlObjectClass Class => OlObjectClass.olMail;
		/// <summary>
		/// MessageClass is fixed at "IPM.Note" in this stub and cannot be set. In the mail client
		/// it is read/write and can carry another class for the same item.
		/// </summary>
		public string MessageClass => "IPM.Note";
		/// <summary>
		/// IsConflict is fixed at false here. The mail client gives true for an item that is in
		/// conflict.
		/// </summary>
		public bool IsConflict => false;
		public string ConversationTopic => Regex.Replace(Subject, @"^\s*((re|fw|fwd)\s*:\s*)*", "", RegexOptions.IgnoreCase);
		public string SenderName => Load().senderName;
		public string SenderEmailAddress => Load().senderAddress;
		public DateTime SentOn => Load().sentOn;
		/// <summary>
		/// ReceivedTime gives the same value as SentOn in this stub, read from the file's Date
		/// header. The mail client keeps the time the item arrived, which generally differs from
		/// when it was sent.
		/// </summary>
		public DateTime ReceivedTime => Load().sentOn;
		public DateTime CreationTime => path == null ? created : File.GetCreationTime(path);
		public DateTime LastModificationTime => path == null ? created : File.GetLastWriteTime(path);
		public int Size => path == null ? 0 : (int) new FileInfo(path).Length;
		public Attachments Attachments => new AttList(Load().attachments);
		public Recipients Recipients => new RcptList(Load().recipients);
		internal bool Unsent => Load().unsent;

		public string Subject { get => Load().subject; set => Load().subject = value ?? ""; }
		public string Body { get => Load().body; set => Load().body = value ?? ""; }
		public string Categories { get => Load().categories; set => Load().categories = value ?? ""; }
		public OlImportance Importance { get => Load().importance; set => Load().importance = value; }
		public bool UnRead { get => Load().unread; set => Load().unread = value; }
		public string To { get => Names(1); set => SetNames(1, value); }
		public string CC { get => Names(2); set => SetNames(2, value); }
		public string BCC { get => Names(3); set => SetNames(3, value); }

		public void Display([Optional] object Modal) => Host.Display(this, Host.Flag(Modal));

		/// <summary>Writes the item to its file; an item without one goes to its folder, or to Drafts.</summary>
		public void Save()
		{
			Load();
			if (path == null)
			{
				if (folder == null)
					folder = store.Default(OlDefaultFolders.olFolderDrafts);
				path = Store.FreePath(folder.Dir, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
			}
			File.WriteAllBytes(path, Write());
			store.Change();
		}

		/// <summary>Writes the mail into Sent Items, from the store's user, and closes its window.</summary>
		public void Send()
		{
			// Send transmits nothing here. It writes the item straight into Sent Items and deletes
			// any draft file, with SentOn cut to whole seconds (a send at 10:15:42.730 records
			// 10:15:42). The mail client instead hands the item to its transport.
			Load();
			string draft = path;
			DateTime now = DateTime.Now;
			sentOn = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
			unsent = false;
			senderName = store.UserName;
			senderAddress = store.UserAddress;
			folder = store.Default(OlDefaultFolders.olFolderSentMail);
			path = null;
			Save();
			if (draft != null)
				File.Delete(draft);
			Host.CloseInspectors(this);
		}

		/// <summary>Moves the item to Deleted Items; there, deletes its file.</summary>
		public void Delete()
		{
			if (path == null)
				return;
			if (folder.rel != "Deleted Items")
				Move(store.Default(OlDefaultFolders.olFolderDeletedItems));
			else
			{
				File.Delete(path);
				path = null;
				store.Change();
			}
		}

		public object Move(MAPIFolder DestFldr)
		{
			Folder dest = (Folder) DestFldr;
			folder = dest;
			if (path == null)
				Save();
			else
			{
				string to = Store.FreePath(dest.Dir, Path.GetFileNameWithoutExtension(path));
				File.Move(path, to);
				path = to;
				store.Change();
			}
			return this;
		}

		/// <summary>A copy in the same folder (saved there if this item is).</summary>
		public object Copy()
		{
			Load();
			Mail copy = (Mail) MemberwiseClone();
			copy.recipients = new List<Rcpt>(recipients);
			copy.attachments = new List<Att>();
			foreach (Att a in attachments)
				copy.attachments.Add(new Att(copy.attachments, a.DisplayName, a.Data));
			copy.messageId = null;
			copy.path = null;
			if (path != null)
			{
				copy.path = Store.FreePath(folder.Dir, Path.GetFileNameWithoutExtension(path));
				copy.Save();
			}
			return copy;
		}

		public MailItem Forward() => Answer("FW: ", false, false);
		public MailItem Reply() => Answer("RE: ", true, false);
		public MailItem ReplyAll() => Answer("RE: ", true, true);

		/// <summary>Prints as plain text to standard output.</summary>
		public void PrintOut()
		{
			// Only From, To, Subject and the body are printed, to standard output. The mail client
			// instead sends the whole item to its default printer.
			Load();
			Console.WriteLine("From: {0}\nTo: {1}\nSubject: {2}\n\n{3}", senderName, To, subject, body);
		}

		public void ShowCategoriesDialog() => Dialogs.Categories(this);

		Mail Answer(string prefix, bool reply, bool all)
		{
			Load();
			Mail m = new Mail(store, null, null);
			m.subject = prefix + ConversationTopic;
			m.body = string.Format("\r\n\r\n-----Original Message-----\r\nFrom: {0}\r\nSent: {1}\r\nTo: {2}\r\nSubject: {3}\r\n\r\n{4}", senderName, sentOn, To, subject, body);
			if (reply)
				m.recipients.Add(new Rcpt(senderName, senderAddress, 1));
			if (all)
				m.recipients.AddRange(recipients.Where(r => r.Type != 3 && !r.Address.Equals(store.UserAddress, StringComparison.OrdinalIgnoreCase)));
			if (!reply)
				foreach (Att a in attachments)
					m.attachments.Add(new Att(m.attachments, a.DisplayName, a.Data));
			return m;
		}

		string Names(int type) => string.Join("; ", Load().recipients.Where(r => r.Type == type).Select(r => r.Name));

		void SetNames(int type, string value)
		{
			Load().recipients.RemoveAll(r => r.Type == type);
			recipients.AddRange(Mime.Addresses(value ?? "", type));
		}

		Mail Load()
		{
			if (!loaded)
			{
				loaded = true;
				Read(File.ReadAllBytes(path));
			}
			return this;
		}

		void Read(byte[] data)
		{
			string content;
			var h = Mime.Split(Mime.Latin1.GetString(data), out content);
			subject = Mime.Header(h, "Subject");
			Rcpt from = Mime.Addresses(Mime.Header(h, "From"), 0).FirstOrDefault();
			if (from != null)
			{
				senderName = from.Name;
				senderAddress = from.Address;
			}
			for (int type = 1; type <= 3; type++)
				recipients.AddRange(Mime.Addresses(Mime.Header(h, new[] { "To", "Cc", "Bcc" }[type - 1]), type));
			sentOn = Mime.Date(Mime.Header(h, "Date"));
			messageId = Mime.Header(h, "Message-ID");
			categories = Mime.Header(h, "Keywords");
			string level = (Mime.Header(h, "Importance") + Mime.Header(h, "X-Priority")).ToLowerInvariant();
			if (level.StartsWith("high") || level.StartsWith("1") || level.StartsWith("2"))
				importance = OlImportance.olImportanceHigh;
			else if (level.StartsWith("low") || level.StartsWith("4") || level.StartsWith("5"))
				importance = OlImportance.olImportanceLow;
			unread = Mime.Header(h, "X-Unread") == "1";
			unsent = Mime.Header(h, "X-Unsent") == "1";
			Part(h, content);
		}

		/// <summary>The first text/plain part without a file name is the body; parts with one are attachments.</summary>
		void Part(Dictionary<string, string> h, string content)
		{
			string type = h.ContainsKey("Content-Type") ? h["Content-Type"] : "text/plain";
			string name = Mime.Param(h.ContainsKey("Content-Disposition") ? h["Content-Disposition"] : "", "filename") ?? Mime.Param(type, "name");
			if (type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
				foreach (string part in Mime.Parts(content, Mime.Param(type, "boundary")))
				{
					string rest;
					var ph = Mime.Split(part, out rest);
					Part(ph, rest);
				}
			else if (name != null)
				attachments.Add(new Att(attachments, name, Mime.Decode(h, content)));
			else if (body == "" && type.StartsWith("text/plain", StringComparison.OrdinalIgnoreCase))
				body = Regex.Replace(Mime.Charset(Mime.Param(type, "charset")).GetString(Mime.Decode(h, content)), @"\r?\n", "\r\n");
		}

		byte[] Write()
		{
			var sb = new StringBuilder();
			Action<string, string> add = (name, value) =>
			{
				if (!string.IsNullOrEmpty(value))
					sb.Append(name).Append(": ").Append(value).Append("\r\n");
			};
			add("From", Mime.Address(senderName, senderAddress));
			add("To", string.Join(", ", recipients.Where(r => r.Type == 1).Select(r => Mime.Address(r.Name, r.Address))));
			add("Cc", string.Join(", ", recipients.Where(r => r.Type == 2).Select(r => Mime.Address(r.Name, r.Address))));
			add("Bcc", string.Join(", ", recipients.Where(r => r.Type == 3).Select(r => Mime.Address(r.Name, r.Address))));
			add("Subject", Mime.Word(subject));
			if (sentOn != None)
				add("Date", Mime.DateText(sentOn));
			add("Message-ID", string.IsNullOrEmpty(messageId) ? messageId = "<" + Guid.NewGuid().ToString("N") + "@mailhost>" : messageId);
			add("Keywords", Mime.Word(categories));
			if (importance != OlImportance.olImportanceNormal)
				add("Importance", importance == OlImportance.olImportanceHigh ? "high" : "low");
			add("X-Unread", unread ? "1" : null);
			add("X-Unsent", unsent ? "1" : null);
			add("MIME-Version", "1.0");
			string text = "Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n" + Regex.Replace(body, @"\r?\n", "\r\n");
			if (attachments.Count == 0)
				sb.Append(text);
			else
			{
				string b = "=_mailhost_" + Guid.NewGuid().ToString("N");
				sb.Append("Content-Type: multipart/mixed; boundary=\"" + b + "\"\r\n\r\n--" + b + "\r\n" + text);
				foreach (Att a in attachments)
				{
					string n = Mime.Word(a.DisplayName);
					sb.Append("\r\n--" + b + "\r\nContent-Type: application/octet-stream; name=\"" + n + "\"\r\nContent-Disposition: attachment; filename=\"" + n
						+ "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(a.Data, Base64FormattingOptions.InsertLineBreaks));
				}
				sb.Append("\r\n--" + b + "--\r\n");
			}
			return Encoding.UTF8.GetBytes(sb.ToString());
		}
	}

	/// <summary>The little of RFC 822 and MIME the store needs.</summary>
	internal static class Mime
	{
		internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		static readonly string[] Months = { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };

		/// <summary>Splits text (bytes as Latin-1) at its first empty line into unfolded headers and content.</summary>
		internal static Dictionary<string, string> Split(string text, out string content)
		{
			var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			Match end = Regex.Match(text, @"(?:^|\n)\r?\n");
			content = end.Success ? text.Substring(end.Index + end.Length) : "";
			string head = end.Success ? text.Substring(0, end.Index) : text;
			foreach (Match m in Regex.Matches(Regex.Replace(head, @"\r?\n[ \t]+", " "), @"^([^:\r\n]+):[ \t]*(.*?)\r?$", RegexOptions.Multiline))
				if (!headers.ContainsKey(m.Groups[1].Value.Trim()))
					headers[m.Groups[1].Value.Trim()] = m.Groups[2].Value;
			return headers;
		}

		/// <summary>A header's text ("" if missing): raw bytes read as UTF-8, encoded words decoded.</summary>
		internal static string Header(Dictionary<string, string> h, string name) => h.ContainsKey(name) ? Words(h[name]).Trim() : "";

		static string Words(string raw)
		{
			string s = Encoding.UTF8.GetString(Latin1.GetBytes(raw));
			s = Regex.Replace(s, @"(=\?[^?]+\?[bBqQ]\?[^?]*\?=)\s+(?==\?)", "$1");
			return Regex.Replace(s, @"=\?([^?]+)\?([bBqQ])\?([^?]*)\?=", m => Charset(m.Groups[1].Value).GetString(
				m.Groups[2].Value.ToUpperInvariant() == "B" ? Convert.FromBase64String(m.Groups[3].Value) : QuotedPrintable(m.Groups[3].Value.Replace('_', ' '))));
		}

		internal static string Param(string value, string name)
		{
			Match m = Regex.Match(value, @"(?:^|;)\s*" + name + @"\s*=\s*(?:""([^""]*)""|([^;\s]*))", RegexOptions.IgnoreCase);
			return m.Success ? Words(m.Groups[1].Value + m.Groups[2].Value) : null;
		}

		internal static Encoding Charset(string name)
		{
			try
			{
				return string.IsNullOrEmpty(name) ? Encoding.UTF8 : Encoding.GetEncoding(name);
			}
			catch (ArgumentException)
			{
				return Encoding.UTF8;
			}
		}

		internal static byte[] Decode(Dictionary<string, string> h, string content)
		{
			string cte = h.ContainsKey("Content-Transfer-Encoding") ? h["Content-Transfer-Encoding"].Trim().ToLowerInvariant() : "";
			if (cte == "base64")
				return Convert.FromBase64String(Regex.Replace(content, "[^A-Za-z0-9+/=]", ""));
			if (cte == "quoted-printable")
				return QuotedPrintable(content);
			return Latin1.GetBytes(content);
		}

		static byte[] QuotedPrintable(string s)
		{
			s = Regex.Replace(s, @"=\r?\n", "");
			var bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
				if (s[i] == '=' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else
					bytes.Add((byte) s[i]);
			return bytes.ToArray();
		}

		/// <summary>The parts of a multipart body, without the line breaks that belong to the boundaries.</summary>
		internal static List<string> Parts(string content, string boundary)
		{
			var parts = new List<string>();
			StringBuilder part = null;
			foreach (string line in content.Split('\n'))
			{
				string l = line.TrimEnd('\r', ' ', '\t');
				if (l == "--" + boundary || l == "--" + boundary + "--")
				{
					if (part != null)
						parts.Add(Regex.Replace(part.ToString(), @"\r?\n$", ""));
					if (l.Length == boundary.Length + 4)
						break;
					part = new StringBuilder();
				}
				else if (part != null)
					part.Append(line).Append('\n');
			}
			return parts;
		}

		/// <summary>"Name &lt;address&gt;", "address (Name)" or "address", separated by commas or semicolons.</summary>
		internal static List<Rcpt> Addresses(string value, int type)
		{
			var list = new List<Rcpt>();
			foreach (Match m in Regex.Matches(value, @"(?:""[^""]*""|<[^>]*>|[^,;""<])+"))
			{
				string s = m.Value.Trim();
				Match a = Regex.Match(s, @"^(.*?)\s*<([^>]*)>$");
				Match c = Regex.Match(s, @"^(\S+)\s*\((.*)\)$");
				if (a.Success)
					list.Add(new Rcpt(a.Groups[1].Value.Trim().Trim('"').Trim(), a.Groups[2].Value.Trim(), type));
				else if (c.Success)
					list.Add(new Rcpt(c.Groups[2].Value.Trim(), c.Groups[1].Value, type));
				else if (s != "")
					list.Add(new Rcpt("", s.Trim('"'), type));
			}
			return list;
		}

		internal static string Address(string name, string address)
		{
			if (string.IsNullOrEmpty(name) || name == address)
				return address;
			return (Word(name) == name ? "\"" + name + "\"" : Word(name)) + " <" + address + ">";
		}

		/// <summary>Text as it goes into a header: as it is if ASCII, else one UTF-8 encoded word.</summary>
		internal static string Word(string s) => s.All(ch => ch < 128) ? s : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(s)) + "?=";

		internal static DateTime Date(string value)
		{
			Match m = Regex.Match(value, @"(\d{1,2})\s+([A-Za-z]{3})[A-Za-z]*\s+(\d{2,4})\s+(\d{1,2}):(\d{2})(?::(\d{2}))?\s*([+-]\d{4})?");
			int month = m.Success ? Array.IndexOf(Months, m.Groups[2].Value.ToLowerInvariant()) + 1 : 0;
			if (month == 0)
				return Mail.None;
			int year = int.Parse(m.Groups[3].Value);
			year += year < 50 ? 2000 : year < 100 ? 1900 : 0;
			string zone = m.Groups[7].Value;
			TimeSpan offset = zone == "" ? TimeSpan.Zero : new TimeSpan(int.Parse(zone.Substring(1, 2)), int.Parse(zone.Substring(3, 2)), 0);
			try
			{
				return new DateTimeOffset(year, month, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[4].Value), int.Parse(m.Groups[5].Value),
					m.Groups[6].Value == "" ? 0 : int.Parse(m.Groups[6].Value), zone.StartsWith("-") ? -offset : offset).LocalDateTime;
			}
			catch (ArgumentException)
			{
				return Mail.None;
			}
		}

		internal static string DateText(DateTime local)
		{
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(local);
			return local.ToString("ddd, d MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm");
		}
	}
}
