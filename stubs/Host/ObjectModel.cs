// Part of the stand-in for the mail client (host program): its object model, with the members the
// add-in's code calls (some of them late-bound, by name, on the objects the host hands out), and
// ApplicationClass, the way into it. Store.cs, Mail.cs and Windows.cs implement it.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using MailHost;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlDefaultFolders
	{
		olFolderDeletedItems = 3,
		olFolderOutbox = 4,
		olFolderSentMail = 5,
		olFolderInbox = 6,
		olFolderCalendar = 9,
		olFolderContacts = 10,
		olFolderJournal = 11,
		olFolderNotes = 12,
		olFolderTasks = 13,
		olFolderDrafts = 16,
		olPublicFoldersAllPublicFolders = 18,
		olFolderConflicts = 19,
		olFolderSyncIssues = 20,
		olFolderLocalFailures = 21,
		olFolderServerFailures = 22,
		olFolderJunk = 23
	}

	public enum OlItemType
	{
		olMailItem = 0,
		olAppointmentItem = 1,
		olContactItem = 2,
		olTaskItem = 3,
		olJournalItem = 4,
		olNoteItem = 5,
		olPostItem = 6,
		olDistributionListItem = 7
	}

	public enum OlObjectClass
	{
		olApplication = 0,
		olNamespace = 1,
		olFolder = 2,
		olRecipient = 4,
		olAttachment = 5,
		olFolders = 15,
		olItems = 16,
		olRecipients = 17,
		olAttachments = 18,
		olAppointment = 26,
		olExplorer = 34,
		olInspector = 35,
		olContact = 40,
		olDocument = 41,
		olJournal = 42,
		olMail = 43,
		olNote = 44,
		olPost = 45,
		olReport = 46,
		olTask = 48,
		olMeetingRequest = 53,
		olExplorers = 60,
		olInspectors = 61,
		olDistributionList = 69
	}

	public enum OlImportance
	{
		olImportanceLow = 0,
		olImportanceNormal = 1,
		olImportanceHigh = 2
	}

	public interface Application
	{
		NameSpace Session { get; }
		string Version { get; }
		Explorers Explorers { get; }
		Inspectors Inspectors { get; }
		COMAddIns COMAddIns { get; }
		NameSpace GetNamespace(string Type);
		Explorer ActiveExplorer();
		Inspector ActiveInspector();
		object CreateItem(OlItemType ItemType);
		void Quit();
	}

	public interface NameSpace
	{
		Application Application { get; }
		NameSpace Session { get; }
		Recipient CurrentUser { get; }
		string CurrentProfileName { get; }
		bool Offline { get; }
		/// <summary>The top of the store: one folder, "Mailbox", whose subfolders are Inbox and the rest.</summary>
		Folders Folders { get; }
		void Logon([Optional] object Profile, [Optional] object Password, [Optional] object ShowDialog, [Optional] object NewSession);
		void Logoff();
		MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
		MAPIFolder GetFolderFromID(string EntryIDFolder, [Optional] object EntryIDStore);
		object GetItemFromID(string EntryIDItem, [Optional] object EntryIDStore);
		MAPIFolder PickFolder();
	}

	public interface MAPIFolder
	{
		string Name { get; }
		string EntryID { get; }
		string StoreID { get; }
		NameSpace Session { get; }
		/// <summary>The parent folder; for the top folder, the NameSpace.</summary>
		object Parent { get; }
		string FullFolderPath { get; }
		OlItemType DefaultItemType { get; }
		Items Items { get; }
		Folders Folders { get; }
		void Display();
	}

	/// <summary>Subfolders, 1-based; the indexer also takes a folder's name.</summary>
	public interface Folders : IEnumerable
	{
		int Count { get; }
		MAPIFolder this[object Index] { get; }
		MAPIFolder GetFirst();
		MAPIFolder GetNext();
		MAPIFolder Add(string Name, [Optional] object Type);
	}

	/// <summary>The items of a folder, 1-based. Find takes "[Property] = 'value'".</summary>
	public interface Items : IEnumerable
	{
		int Count { get; }
		object this[object Index] { get; }
		object GetFirst();
		object GetNext();
		object Find(string Filter);
		object FindNext();
		object Add([Optional] object Type);
	}

	public interface MailItem
	{
		string EntryID { get; }
		object Parent { get; }
		OlObjectClass Class { get; }
		string MessageClass { get; }
		string Subject { get; set; }
		string ConversationTopic { get; }
		string Body { get; set; }
		string To { get; set; }
		string CC { get; set; }
		string BCC { get; set; }
		string SenderName { get; }
		string SenderEmailAddress { get; }
		DateTime SentOn { get; }
		DateTime ReceivedTime { get; }
		DateTime CreationTime { get; }
		DateTime LastModificationTime { get; }
		int Size { get; }
		string Categories { get; set; }
		OlImportance Importance { get; set; }
		bool UnRead { get; set; }
		bool IsConflict { get; }
		Attachments Attachments { get; }
		Recipients Recipients { get; }
		void Display([Optional] object Modal);
		void Save();
		void Send();
		void Delete();
		object Move(MAPIFolder DestFldr);
		object Copy();
		MailItem Forward();
		MailItem Reply();
		MailItem ReplyAll();
		void PrintOut();
		void ShowCategoriesDialog();
	}

	public interface Attachments : IEnumerable
	{
		int Count { get; }
		Attachment this[object Index] { get; }
		Attachment Add(object Source, [Optional] object Type, [Optional] object Position, [Optional] object DisplayName);
	}

	public interface Attachment
	{
		string FileName { get; }
		string DisplayName { get; }
		int Size { get; }
		int Index { get; }
		void SaveAsFile(string Path);
	}

	public interface Recipients : IEnumerable
	{
		int Count { get; }
		Recipient this[object Index] { get; }
	}

	public interface Recipient
	{
		string Name { get; }
		string Address { get; }
		/// <summary>1 To, 2 Cc, 3 Bcc (0 for the sender or the current user).</summary>
		int Type { get; }
	}

	// The store holds mail only: nothing implements these; the add-in's code names them in casts.
	public interface PostItem { }
	public interface ContactItem { }
	public interface AppointmentItem { }
	public interface TaskItem { }
	public interface NoteItem { }
	public interface JournalItem { }
	public interface DistListItem { }
	public interface DocumentItem { }
	public interface MeetingItem { }
	public interface ReportItem { }

	public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
	public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
	public delegate void ExplorerEvents_CloseEventHandler();
	public delegate void ExplorerEvents_ViewSwitchEventHandler();
	public delegate void InspectorEvents_CloseEventHandler();

	public interface ExplorersEvents_Event
	{
		event ExplorersEvents_NewExplorerEventHandler NewExplorer;
	}

	public interface InspectorsEvents_Event
	{
		event InspectorsEvents_NewInspectorEventHandler NewInspector;
	}

	/// <summary>Close is raised when the window closes; ViewSwitch when it first shows and when its folder changes.</summary>
	public interface ExplorerEvents_Event
	{
		event ExplorerEvents_CloseEventHandler Close;
		event ExplorerEvents_ViewSwitchEventHandler ViewSwitch;
	}

	public interface InspectorEvents_Event
	{
		event InspectorEvents_CloseEventHandler Close;
	}

	/// <summary>The open explorers, 1-based. NewExplorer is not raised for the host's first explorer.</summary>
	public interface Explorers : ExplorersEvents_Event, IEnumerable
	{
		int Count { get; }
		Explorer this[object Index] { get; }
	}

	/// <summary>An explorer window; cast it to ExplorerEvents_Event for its events.</summary>
	public interface Explorer
	{
		string Caption { get; }
		CommandBars CommandBars { get; }
		MAPIFolder CurrentFolder { get; set; }
		void Close();
	}

	public interface Inspectors : InspectorsEvents_Event, IEnumerable
	{
		int Count { get; }
		Inspector this[object Index] { get; }
	}

	/// <summary>An item's window; cast it to InspectorEvents_Event for its Close event.</summary>
	public interface Inspector
	{
		string Caption { get; }
		CommandBars CommandBars { get; }
		object CurrentItem { get; }
	}

	/// <summary>
	/// The way into the host. In the host's own process (MailHost.exe) every instance shares the
	/// running host's store and windows. In any other process (the uninstall helper, tests) the first
	/// instance opens the store in the folder named by the environment variable MAILHOST_STORE, and
	/// later instances share it; without that variable construction fails with a COMException, as it
	/// does where the mail client is not installed.
	/// </summary>
	public class ApplicationClass : Application
	{
		public ApplicationClass()
		{
			Host.Open();
		}

		public NameSpace Session => Host.Store.Session;
		public string Version => "11.0";
		public Explorers Explorers => Host.Explorers;
		public Inspectors Inspectors => Host.Inspectors;
		public COMAddIns COMAddIns => Host.AddIns;

		public NameSpace GetNamespace(string Type)
		{
			if (Type != "MAPI")
				throw new COMException("unknown namespace " + Type, Host.E_INVALIDARG);
			return Host.Store.Session;
		}

		public Explorer ActiveExplorer() => Host.Explorers.Active;
		public Inspector ActiveInspector() => Host.Inspectors.Active;

		public object CreateItem(OlItemType ItemType)
		{
			if (ItemType != OlItemType.olMailItem)
				throw new COMException("the store holds mail only", Host.E_INVALIDARG);
			return new Mail(Host.Store, null, null);
		}

		/// <summary>Closes every window; in the host's process that ends it.</summary>
		public void Quit()
		{
			foreach (Inspector i in Host.Inspectors)
				((InspectorWindow) i).Form.Close();
			foreach (Explorer e in Host.Explorers)
				e.Close();
		}
	}
}
