// Part of the stand-in for the mail client (host program): the mail store, a folder on disk. Each
// subfolder is a mail folder, each .eml file in it a mail item. IDs are upper-case hex of UTF-8 bytes:
// StoreID of the store's full path, a folder's EntryID of its path below the store ('/' between
// names, "" for the top folder), an item's EntryID of its .eml file's path the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace MailHost
{
	/// <summary>
	/// Keeps the mail store as a folder tree on disk and serves the IDs, default folders and
	/// collections that the session hands out. Unlike the mail client, whose entry IDs are opaque,
	/// an ID here is the hex of a path, so renaming or moving a file or folder gives it a new ID.
	/// </summary>
	internal class Store
	{
		internal readonly string Root;
		internal readonly string ID;
		internal string UserName = "Mail User";
		internal string UserAddress = "user@example.com";
		internal string ProfileName = "Default";
		internal readonly MapiNamespace Session;

		/// <summary>Raised after the host wrote to the store, so that windows show it.</summary>
		internal event Action Changed;

		/// <summary>
		/// Opens the store in dir, creating it and its four standard folders where missing. The user's
		/// name and address and the profile name come from store.ini there (UserName=, UserAddress=,
		/// ProfileName= lines).
		/// </summary>
		internal Store(string dir)
		{
			Root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar);
			ID = Hex(Root);
			Session = new MapiNamespace(this);
			foreach (string name in new[] { "Inbox", "Sent Items", "Outbox", "Deleted Items" })
				Directory.CreateDirectory(Path.Combine(Root, name));
			string ini = Path.Combine(Root, "store.ini");
			if (File.Exists(ini))
				foreach (string line in File.ReadAllLines(ini))
				{
					int eq = line.IndexOf('=');
					string key = eq > 0 ? line.Substring(0, eq).Trim() : "";
					string value = eq > 0 ? line.Substring(eq + 1).Trim() : "";
					if (key == "UserName") UserName = value;
					else if (key == "UserAddress") UserAddress = value;
					else if (key == "ProfileName") ProfileName = value;
				}
		}

		internal Folder Top => new Folder(this, "");

		internal Folder Default(OlDefaultFolders kind)
		{
			string name;
			switch (kind)
			{
				case OlDefaultFolders.olFolderInbox: name = "Inbox"; break;
				case OlDefaultFolders.olFolderSentMail: name = "Sent Items"; break;
				case OlDefaultFolders.olFolderOutbox: name = "Outbox"; break;
				case OlDefaultFolders.olFolderDeletedItems: name = "Deleted Items"; break;
				default:
					// Any other kind is a folder named after it (olFolderCalendar: "Calendar").
					name = kind.ToString();
					if (!name.StartsWith("olFolder"))
						throw NotFound("no folder " + name);
					name = name.Substring(8);
					break;
			}
			Directory.CreateDirectory(Path.Combine(Root, name));
			return new Folder(this, name);
		}

		internal string FullPath(string rel) => rel == "" ? Root : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));

		internal string Relative(string path) => path.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');

		internal Folder FolderFromID(string entryID, object storeID)
		{
			string rel = Unhex(entryID, storeID);
			if (rel.Split('/').Contains("..") || !Directory.Exists(FullPath(rel)))
				throw NotFound("no folder " + entryID);
			return new Folder(this, rel);
		}

		internal Mail ItemFromID(string entryID, object storeID)
		{
			string rel = Unhex(entryID, storeID);
			if (rel.Split('/').Contains("..") || !rel.EndsWith(".eml", StringComparison.OrdinalIgnoreCase) || !File.Exists(FullPath(rel)))
				throw NotFound("no item " + entryID);
			return new Mail(this, new Folder(this, rel.Contains("/") ? rel.Substring(0, rel.LastIndexOf('/')) : ""), FullPath(rel));
		}

		/// <summary>A missing store ID (null, Missing, "") means this store; another one is not found.</summary>
		string Unhex(string entryID, object storeID)
		{
			string store = storeID as string;
			if (entryID == null || (!string.IsNullOrEmpty(store) && !store.Equals(ID, StringComparison.OrdinalIgnoreCase)))
				throw NotFound("no store " + store);
			try
			{
				byte[] bytes = new byte[entryID.Length / 2];
				for (int i = 0; i < bytes.Length; i++)
					bytes[i] = Convert.ToByte(entryID.Substring(2 * i, 2), 16);
				string rel = Encoding.UTF8.GetString(bytes);
				if (rel.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
					throw NotFound("bad ID " + entryID);
				return rel;
			}
			catch (FormatException)
			{
				throw NotFound("bad ID " + entryID);
			}
		}

		internal void Change() => Host.Safe("refreshing windows", () => Changed?.Invoke());

		internal static string Hex(string s) => BitConverter.ToString(Encoding.UTF8.GetBytes(s)).Replace("-", "");

		/// <summary>The error MAPI gives for an ID it cannot find (MAPI_E_NOT_FOUND).</summary>
		internal static COMException NotFound(string what) => new COMException(what, unchecked((int) 0x8004010F));

		/// <summary>dir/name.eml, or dir/name-2.eml and on where taken.</summary>
		internal static string FreePath(string dir, string name)
		{
			string path = Path.Combine(dir, name + ".eml");
			for (int n = 2; File.Exists(path); n++)
				path = Path.Combine(dir, name + "-" + n + ".eml");
			return path;
		}
	}

	internal class Folder : MAPIFolder
	{
		internal readonly Store store;
		internal readonly string rel;

		internal Folder(Store store, string rel)
		{
			this.store = store;
			this.rel = rel;
		}

		internal string Dir => store.FullPath(rel);

		public string Name => rel == "" ? "Mailbox" : rel.Substring(rel.LastIndexOf('/') + 1);
		public string EntryID => Store.Hex(rel);
		public string StoreID => store.ID;
		public NameSpace Session => store.Session;
		public object Parent => rel == "" ? (object) store.Session : new Folder(store, rel.Contains("/") ? rel.Substring(0, rel.LastIndexOf('/')) : "");
		public string FullFolderPath => @"\\Mailbox" + (rel == "" ? "" : @"\" + rel.Replace('/', '\\'));
		public Items Items => new ItemList(this);
		public Folders Folders => new FolderList(this, Subfolders());
		public void Display() => Host.ShowFolder(this);

		public OlItemType DefaultItemType
		{
			get
			{
				switch (rel)
				{
					case "Calendar": return OlItemType.olAppointmentItem;
					case "Contacts": return OlItemType.olContactItem;
					case "Tasks": return OlItemType.olTaskItem;
					case "Notes": return OlItemType.olNoteItem;
					case "Journal": return OlItemType.olJournalItem;
					default: return OlItemType.olMailItem;
				}
			}
		}

		internal List<Folder> Subfolders()
		{
			var list = new List<Folder>();
			if (Directory.Exists(Dir))
				foreach (string dir in Directory.GetDirectories(Dir).OrderBy(d => d, StringComparer.Ordinal))
					if (!Path.GetFileName(dir).StartsWith("."))
						list.Add(new Folder(store, store.Relative(dir)));
			return list;
		}

		internal List<Mail> Mails()
		{
			var list = new List<Mail>();
			if (Directory.Exists(Dir))
				foreach (string file in Directory.GetFiles(Dir, "*.eml").OrderBy(f => f, StringComparer.Ordinal))
					list.Add(new Mail(store, this, file));
			return list;
		}
	}

	/// <summary>A list with the GetFirst/GetNext cursor and 1-based indexer of the host's collections.</summary>
	internal abstract class Cursor<T> : IEnumerable
	{
		protected List<T> list;
		int next;

		public int Count => list.Count;
		public IEnumerator GetEnumerator() => list.ToArray().GetEnumerator();

		protected T At(object index) => list[Convert.ToInt32(index) - 1];

		protected T First()
		{
			Rewind();
			return Next();
		}

		protected void Rewind() => next = 0;

		protected T Next() => next < list.Count ? list[next++] : default(T);
	}

	internal class FolderList : Cursor<Folder>, Folders
	{
		readonly Folder parent;

		/// <summary>The subfolders of parent; for the NameSpace, parent is null and the list holds the top folder.</summary>
		internal FolderList(Folder parent, List<Folder> list)
		{
			this.parent = parent;
			this.list = list;
		}

		public MAPIFolder this[object Index] => Index is string ? list.FirstOrDefault(f => f.Name == (string) Index) ?? throw Store.NotFound("no folder " + Index) : At(Index);
		public MAPIFolder GetFirst() => First();
		public MAPIFolder GetNext() => Next();

		public MAPIFolder Add(string Name, [Optional] object Type)
		{
			// Type is ignored and every new folder is a plain directory, whereas the mail client
			// makes a folder of the item type given.
			string dir = Path.Combine(parent.Dir, Name);
			if (Directory.Exists(dir))
				throw new COMException("a folder named " + Name + " exists", Host.E_FAIL);
			Directory.CreateDirectory(dir);
			Folder folder = new Folder(parent.store, parent.store.Relative(dir));
			list.Add(folder);
			parent.store.Change();
			return folder;
		}
	}

	internal class ItemList : Cursor<Mail>, Items
	{
		readonly Folder folder;
		PropertyInfo property;
		string value;

		internal ItemList(Folder folder)
		{
			this.folder = folder;
			list = folder.Mails();
		}

		public object this[object Index] => At(Index);
		public object GetFirst() => First();
		public object GetNext() => Next();

		/// <summary>Takes the one filter form the add-in's code may pass: "[Property] = 'value'" (no case).</summary>
		public object Find(string Filter)
		{
			// Only a single equality test is understood. The mail client's Find also takes And, Or
			// and comparisons such as <, and these fail the match here and throw E_INVALIDARG.
			Match m = Regex.Match(Filter ?? "", @"^\s*\[(\w+)\]\s*=\s*(?:'([^']*)'|""([^""]*)""|(\S+))\s*$");
			property = m.Success ? typeof(Mail).GetProperty(m.Groups[1].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) : null;
			if (property == null)
				throw new COMException("cannot parse the condition " + Filter, Host.E_INVALIDARG);
			value = m.Groups[2].Value + m.Groups[3].Value + m.Groups[4].Value;
			Rewind();
			return FindNext();
		}

		public object FindNext()
		{
			for (Mail mail = Next(); mail != null && property != null; mail = Next())
				if (string.Equals(Convert.ToString(property.GetValue(mail)), value, StringComparison.OrdinalIgnoreCase))
					return mail;
			return null;
		}

		/// <summary>
		/// Type is ignored and the item is always a mail, whereas the mail client makes an item of
		/// the type given.
		/// </summary>
		public object Add([Optional] object Type) => new Mail(folder.store, folder, null);
	}

	internal class Rcpt : Recipient
	{
		public string Name { get; }
		public string Address { get; }
		public int Type { get; }

		internal Rcpt(string name, string address, int type)
		{
			Name = string.IsNullOrEmpty(name) ? address : name;
			Address = address;
			Type = type;
		}
	}

	internal class RcptList : Cursor<Rcpt>, Recipients
	{
		internal RcptList(List<Rcpt> list)
		{
			this.list = list;
		}

		public Recipient this[object Index] => At(Index);
	}

	internal class Att : Attachment
	{
		readonly List<Att> owner;
		internal readonly byte[] Data;

		internal Att(List<Att> owner, string name, byte[] data)
		{
			this.owner = owner;
			DisplayName = name;
			Data = data;
		}

		public string DisplayName { get; }
		public string FileName => DisplayName;
		public int Size => Data.Length;
		public int Index => owner.IndexOf(this) + 1;
		public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Data);
	}

	internal class AttList : Cursor<Att>, Attachments
	{
		internal AttList(List<Att> list)
		{
			this.list = list;
		}

		public Attachment this[object Index] => At(Index);

		/// <summary>Attaches the file Source (a path); its bytes are read now.</summary>
		public Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName)
		{
			// Type and Position are ignored, so every attachment is a copy of the file's bytes; in
			// the mail client Type can make it a link or an embedded item.
			string path = (string) Source;
			Att att = new Att(list, DisplayName as string ?? Path.GetFileName(path), File.ReadAllBytes(path));
			list.Add(att);
			return att;
		}
	}

	internal class MapiNamespace : NameSpace
	{
		readonly Store store;

		internal MapiNamespace(Store store)
		{
			this.store = store;
		}

		public Application Application => new ApplicationClass();
		public NameSpace Session => this;
		public Recipient CurrentUser => new Rcpt(store.UserName, store.UserAddress, 0);
		public string CurrentProfileName => store.ProfileName;
		/// <summary>
		/// Fixed at false here; the mail client reports whether it is working offline.
		/// </summary>
		public bool Offline => false;
		public Folders Folders => new FolderList(null, new List<Folder> { store.Top });
		/// <summary>
		/// Logon and Logoff do nothing in this stub, and any profile or password passed in goes
		/// unchecked; the mail client's Logon opens a session for a profile.
		/// </summary>
		public void Logon([Optional] object Profile, [Optional] object Password, [Optional] object ShowDialog, [Optional] object NewSession) { }
		public void Logoff() { }
		public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => store.Default(FolderType);
		public MAPIFolder GetFolderFromID(string EntryIDFolder, [Optional] object EntryIDStore) => store.FolderFromID(EntryIDFolder, EntryIDStore);
		public object GetItemFromID(string EntryIDItem, [Optional] object EntryIDStore) => store.ItemFromID(EntryIDItem, EntryIDStore);

		/// <summary>Asks for a folder in a small dialog; without a display it answers the Inbox.</summary>
		public MAPIFolder PickFolder()
		{
			// The mail client's PickFolder always shows its dialog; here, when no DISPLAY variable
			// is set, the Inbox comes back without asking.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
				return store.Default(OlDefaultFolders.olFolderInbox);
			return Dialogs.PickFolder(store);
		}
	}
}
