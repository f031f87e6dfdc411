using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using JalveTix.MAPI;
using JalveTix.Objects;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Chrome.Indexing
{
	/// <summary>
	/// Something the indexer indexes: a mail folder of the store, or a folder of files. Kept in
	/// Options.Collections and saved with the options. Enumerating it gives a DocumentEx per item,
	/// only those changed after SetFilter's time. ImplicitChildren are indexed with it while it is
	/// enabled; ExplicitChildren are collections of their own that are listed under it. It has
	/// GetEnumerator without being IEnumerable, which XmlSerializer would take for a list.
	/// </summary>
	[XmlInclude(typeof(MailFolderCollection)), XmlInclude(typeof(FileSystemCollection))]
	public abstract class DocCollection
	{
		public string Name = "";
		public bool Enabled = true;
		[XmlArrayItem(typeof(MailFolderCollection)), XmlArrayItem(typeof(FileSystemCollection))]
		public ArrayList ExplicitChildren = new ArrayList();

		protected DateTime filterUtc = DateTime.MinValue;
		protected string reason = "";

		/// <summary>What the index files this collection's documents under.</summary>
		[XmlIgnore]
		public abstract string Key { get; }

		/// <summary>Whether the collection can be read now; if not, Reason says why.</summary>
		[XmlIgnore]
		public abstract bool IsAvailable { get; }

		[XmlIgnore]
		public string Reason
		{
			get { return reason; }
		}

		[XmlIgnore]
		public abstract int Count { get; }

		/// <summary>The count for progress; -1 where the collection can't be counted now.</summary>
		[XmlIgnore]
		public virtual int EstimatedCount
		{
			get
			{
				try
				{
					return Count;
				}
				catch (Exception)
				{
					return -1;
				}
			}
		}

		[XmlIgnore]
		public virtual IEnumerable ImplicitChildren
		{
			get { return new DocCollection[0]; }
		}

		/// <summary>Only items changed after this time (UTC) are enumerated; MinValue for all.</summary>
		public virtual void SetFilter(DateTime utc)
		{
			filterUtc = utc;
		}

		public abstract IEnumerator GetEnumerator();

		/// <summary>A collection for each folder of the store, subfolders under their folders.</summary>
		public static ArrayList StoreFolders(NameSpace ns)
		{
			ArrayList collections = new ArrayList();
			using (Folder mailbox = ns.Mailbox)
				foreach (Folder folder in mailbox.Folders)
					collections.Add(new MailFolderCollection(folder));
			return collections;
		}
	}

	/// <summary>A mail folder of the store, read through MAPI tables.</summary>
	public class MailFolderCollection : DocCollection
	{
		public string StoreID = "";
		public string EntryID = "";

		public MailFolderCollection() {}

		public MailFolderCollection(Folder folder)
		{
			Name = folder.Name;
			StoreID = folder.StoreID;
			EntryID = folder.EntryID;
			foreach (Folder child in folder.Folders)
				ExplicitChildren.Add(new MailFolderCollection(child));
		}

		public override string Key
		{
			get { return "mapi:" + StoreID + ":" + EntryID; }
		}

		public override bool IsAvailable
		{
			get
			{
				try
				{
					using (Folder folder = NameSpace.Current.GetFolderFromID(EntryID, StoreID))
						return folder != null;
				}
				catch (Exception e)
				{
					reason = e.Message;
					return false;
				}
			}
		}

		public override int Count
		{
			get
			{
				using (MAPIList list = new MAPIList(NameSpace.Current, StoreID, EntryID))
					return list.Count;
			}
		}

		public override IEnumerator GetEnumerator()
		{
			MAPIList list = new MAPIList(NameSpace.Current, StoreID, EntryID);
			list.FilterUtc = filterUtc;
			try
			{
				foreach (MAPIItem item in list)
					yield return new DocumentEx(item);
			}
			finally
			{
				list.Dispose();
			}
		}
	}

	/// <summary>A folder of files, with its subfolders.</summary>
	public class FileSystemCollection : DocCollection
	{
		public string Path = "";

		public FileSystemCollection() {}

		public FileSystemCollection(string path)
		{
			Path = path;
			Name = System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
		}

		public override string Key
		{
			get { return "file:" + Path; }
		}

		public override bool IsAvailable
		{
			get
			{
				reason = Directory.Exists(Path) ? "" : "the folder " + Path + " does not exist";
				return reason.Length == 0;
			}
		}

		public override int Count
		{
			get { return Files().Length; }
		}

		/// <summary>The subfolders; none where the folder can't be read (indexing it has said so).</summary>
		public override IEnumerable ImplicitChildren
		{
			get
			{
				ArrayList children = new ArrayList();
				if (Directory.Exists(Path))
					foreach (string dir in Directory.GetDirectories(Path))
						children.Add(new FileSystemCollection(dir));
				return children;
			}
		}

		public override IEnumerator GetEnumerator()
		{
			foreach (FileInfo file in Files())
				if (file.LastWriteTimeUtc > filterUtc)
					yield return new DocumentEx(file);
		}

		private FileInfo[] Files()
		{
			try
			{
				return new DirectoryInfo(Path).GetFiles();
			}
			catch (Exception e)
			{
				throw new FsCollectionException("Could not list the files in " + Path, e);
			}
		}
	}
}
