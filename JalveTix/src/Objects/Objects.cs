/*
 * Wraps Outlook's COM object model in managed classes built on COMObject. ApplicationObject holds
 * the Outlook Application with its Explorers and Inspectors collections and wraps each new window.
 * It announces explorers to NewExplorer subscribers and raises Closed when a window closes and
 * neither an active explorer nor any inspector remains. IDObject gives folders identity by their
 * EntryID and StoreID strings; Folder and FolderList walk and enumerate store folders, and
 * Attachment and AttachmentList read attachment names and contents. Many temporary COM references
 * are released with Marshal.ReleaseComObject or Dispose in finally blocks or right after use.
 */
namespace JalveTix.Objects
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;
	using Rennonor;
	using Rennonor.Interop;
	using Rennonor.IO;
	
	using AddIns = JalveTix.AddIns;
	using OlkObjects = Microsoft.Office.Interop.Outlook;
	
	using Log = Rennonor.Diagnostics.Log;
	
	/// <summary>
	/// Application object wraps a COM Outlook.Application object
	/// Presents an Object-Oriented interface for explorers, collection and items
	/// </summary>
	public partial class ApplicationObject : COMObject
	{
		/// <summary>
		/// Delegate fields backing the Closed, NewExplorer and ClosedExplorer events; the events'
		/// add and remove accessors are synchronized on this instance.
		/// </summary>
		public delegate void AppClosedHandler(object sender, EventArgs e);
		public delegate void ExplorerHandler(AddIns.Explorer sender);
		private AppClosedHandler m_closedDelegates;
		private ExplorerHandler m_newDelegates;
		private ExplorerHandler m_closedSubDelegates;
		
		/// <summary>
		/// Cached instance of the latest Outlook instance
		/// (Used by NameSpace for creating MAPI sessions too)
		/// </summary>
		private OlkObjects.Application olApp;
		private OlkObjects.Explorers explorers;
		private OlkObjects.Inspectors inspectors;
		
		private bool disposed = false;

		/// <summary>
		/// Static, so shared by every ApplicationObject; written only by OutlookVersion, and only
		/// for major versions 9 to 11, so it stays 0 until such a version is seen.
		/// </summary>
		private static int currentOutlookVersion = 0;

		/// <summary>
		/// Order matters here: OutlookVersion must set the static version before
		/// EnableShutdownHooks reads it. The collections are kept in fields so that Dispose can
		/// unsubscribe from and release the same objects the handlers were attached to.
		/// </summary>
		public ApplicationObject(OlkObjects.Application olApp) : base(olApp)
		{
			this.olApp = olApp;
			explorers = olApp.Explorers;
			inspectors = olApp.Inspectors;
			OutlookVersion(olApp);
			((OlkObjects.ExplorersEvents_Event) explorers).NewExplorer += new OlkObjects.ExplorersEvents_NewExplorerEventHandler(Explorers_NewExplorer);
			((OlkObjects.InspectorsEvents_Event) inspectors).NewInspector += new OlkObjects.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
			EnableShutdownHooks();
			MapiLib.Logger.SetLogFunc(new MapiLib.Logger.LoggerFunc(MapiLogger));
			MapiLib.MapiSession.ApplicationObject = olApp;
		}

		/// <summary>
		/// The disposed flag makes the unsubscribing and releasing run once, however often Dispose
		/// is called, while base.Dispose is still called every time. Removing the SessionEnding
		/// handler is harmless when it was never added.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				disposed = true;
				((OlkObjects.ExplorersEvents_Event) explorers).NewExplorer -= new OlkObjects.ExplorersEvents_NewExplorerEventHandler(Explorers_NewExplorer);
				((OlkObjects.InspectorsEvents_Event) inspectors).NewInspector -= new OlkObjects.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
				Microsoft.Win32.SystemEvents.SessionEnding -= new Microsoft.Win32.SessionEndingEventHandler(this.SystemEvents_SessionEnding);
				MapiLib.Logger.SetLogFunc(null);
				if (Marshal.IsComObject(explorers)) Marshal.ReleaseComObject(explorers);
				if (Marshal.IsComObject(inspectors)) Marshal.ReleaseComObject(inspectors);
				explorers = null;
				inspectors = null;
				olApp = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// If there is an explorer open when we get 'installed', we need to manually create a wrapper object
		/// for the explorer and then call this to find it. The Outlook object model *should* get all explorers
		/// we open ourselves, and only those ones, so we don't check for duplicates (since that's not possible).
		/// </summary>
		public void AddExisting()
		{
			// Outlook collections are 1-based, so indexes run from 1 to Count inclusive. Unlike
			// windows seen through Explorers_NewExplorer, these are announced at once rather than
			// waiting for a Created event.
			for (int i=1; i <= explorers.Count; ++i)
			{
				AddIns.Explorer explorer = new AddIns.Explorer(explorers[i]);
				explorer.Closed += new AddIns.Explorer.ExplorerEventHandler(Window_Closed);
				if (null != m_newDelegates)
					m_newDelegates(explorer);
			}
			GC.Collect();
		}

		/// <summary>
		/// Create a new app 'instance'
		/// Must be called in STA - always in the GUI thread
		/// </summary>
		public static ApplicationObject CreateApplication()
		{
				OlkObjects.Application app = new Microsoft.Office.Interop.Outlook.ApplicationClass();
				return new ApplicationObject(app);
		}

		public event AppClosedHandler Closed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ m_closedDelegates += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ m_closedDelegates -= value; }
		}

		public event ExplorerHandler NewExplorer
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ m_newDelegates += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ m_newDelegates -= value; }
		}

		public event ExplorerHandler ClosedExplorer
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{ m_closedSubDelegates += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{ m_closedSubDelegates -= value; }
		}

		public OlkObjects.Application OutlookApp
		{
			get { return olApp; }
		}

		/// <summary>
		/// Builds a new wrapper on every read, or returns null when Outlook has no active
		/// inspector.
		/// </summary>
		public AddIns.Inspector ActiveInspector
		{
			get
			{
				OlkObjects.Inspector activeInspector = olApp.ActiveInspector();
				if (null != activeInspector)
					return new AddIns.Inspector(activeInspector);
				return null;
			}
		}


		/// <summary>
		/// Returns the description of each installed COM add-in, releasing each add-in and then the
		/// collection. If enumeration fails, the error is logged and the descriptions gathered so
		/// far are returned.
		/// </summary>
		public string[] COMAddIns
		{
			get
			{
				ArrayList list = new ArrayList();
				Microsoft.Office.Core.COMAddIns allAddIns = null;
				try
				{
					allAddIns = this.olApp.COMAddIns;
					foreach (Microsoft.Office.Core.COMAddIn cAddIn in allAddIns)
					{
						list.Add(cAddIn.Description);
						if (Marshal.IsComObject(cAddIn)) Marshal.ReleaseComObject(cAddIn);
					}
				}
				catch (Exception e)
				{
					Log.Debug("Could not enumerate COMAddIns: {0}", e.Message);
				}
				finally
				{
					if (null != allAddIns)
					{
						if (Marshal.IsComObject(allAddIns)) Marshal.ReleaseComObject(allAddIns);
						allAddIns = null;
					}
				}
				return (string[]) list.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// If there are no explorers open, we don't have the Outlook main window...
		/// </summary>
		public bool HasActiveExplorers
		{
			get
			{
				bool hasActive = false;
				// The explorer is needed only for its null check, so it is released at once.
				OlkObjects.Explorer active = this.olApp.ActiveExplorer();
				if (null != active)
				{
					hasActive = true;
					if (Marshal.IsComObject(active)) Marshal.ReleaseComObject(active);
					active = null;
				}
				return hasActive;
			}
			
		}

		public string Version
		{
			get { return this.olApp.Version; }
		}

		public static int CurrentOutlookVersion
		{
			get { return currentOutlookVersion; }
		}

		public OlkObjects.MailItem CreateMailItem()
		{
			return this.olApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
		}
	
		/// <summary>
		/// Takes the text before the first dot as the major version. For example, "10.0.1234" gives
		/// "10", which is in range, so it is stored and returned. A major version of 12, a string
		/// with no dot, or one starting with a dot returns 0 and leaves the stored value alone. A
		/// non-numeric major part makes int.Parse throw out of the constructor.
		/// </summary>
		private static int OutlookVersion(OlkObjects.Application olApp)
		{
				string olReleaseNum = olApp.Version;
				int majorMinorSep = olReleaseNum.IndexOf(".", 0);
				if (majorMinorSep > 0)
				{
					string majorVersion = olReleaseNum.Substring(0, majorMinorSep);
					int version = int.Parse(majorVersion);
					if (version <= 11 && version >= 9)
					{
						currentOutlookVersion = version;
						return version;
					}
				}
				return 0;

		}
		
		public NameSpace OpenNameSpace()
		{
			return NameSpace.CreateNameSpace(this.olApp);
		}

		public void Quit()
		{
			this.olApp.Quit();
		}
		
		/// <summary>
		/// Logs every open inspector, its command bars and each bar's controls. The nested finally
		/// blocks release the controls, bars and inspectors collections even if a log call or
		/// property read throws.
		/// </summary>
		public void DumpInspectorCommandBars()
		{
			OlkObjects.Inspectors inspectors = null;
			try
			{
				inspectors = olApp.Inspectors;
				foreach (OlkObjects.Inspector inspector in inspectors)
				{
					Log.Debug("Inspector '{0}': '{1}'", inspector.Caption, inspector.ToString());
					Microsoft.Office.Core.CommandBars bars = null;
					try 
					{
						bars = inspector.CommandBars;
						foreach (Microsoft.Office.Core.CommandBar olBar in bars)
						{
							Microsoft.Office.Core.CommandBarControls controls = null;
							try
							{
								controls = olBar.Controls;
								Log.Debug("--- CommandBar '{0}': {1} controls", olBar.Name, controls.Count);
								foreach (Microsoft.Office.Core.CommandBarControl button in controls)
									Log.Debug("--- --- Control '{0}': {1}, {2}, {3}", button.ToString(), button.Caption, button.TooltipText, button.Type.ToString());
							}
							finally
							{
								if (null != controls)
									if (Marshal.IsComObject(controls)) Marshal.ReleaseComObject(controls);
							}
						}
					}
					finally
					{
						if (null != bars)
							if (Marshal.IsComObject(bars)) Marshal.ReleaseComObject(bars);
					}
				}
			}
			finally
			{
				if (null != inspectors)
				if (Marshal.IsComObject(inspectors)) Marshal.ReleaseComObject(inspectors);
			}
		}

		private void EnableShutdownHooks()
		{
				// Hooks session end only below version 10. For example, 9 subscribes and 10 or 11
				// do not; an unrecognized version leaves the value at 0, which also subscribes.
				if (ApplicationObject.CurrentOutlookVersion < 10)
				{
					Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(this.SystemEvents_SessionEnding);
				}
		}

		/// <summary>
		/// Maps MapiLib levels onto the log: errors go to Debug, info and warnings to Info, and
		/// fatal to Error. Any other level is dropped.
		/// </summary>
		private void MapiLogger(MapiLib.Logger.LoggerLevel loglev, string msg)
		{
			
			switch(loglev) 
			{
				case MapiLib.Logger.LoggerLevel.LOGLEV_ERROR:
					Log.Debug(msg);
					break;
				case MapiLib.Logger.LoggerLevel.LOGLEV_INFO:
				case MapiLib.Logger.LoggerLevel.LOGLEV_WARN:
					Log.Info(msg); 
					break;
				case MapiLib.Logger.LoggerLevel.LOGLEV_FATAL:
					Log.Error(msg);
					break;
			} 

		}

		/// <summary>
		/// Unhooks itself before announcing, so each explorer wrapper reaches NewExplorer
		/// subscribers only once.
		/// </summary>
		private void Explorer_Created(object sender, EventArgs e)
		{
			if (null != sender)
			{
				AddIns.Explorer explorer = (AddIns.Explorer) sender;
				explorer.Created -= new AddIns.Explorer.ExplorerEventHandler(Explorer_Created);
				if (null != m_newDelegates)
					m_newDelegates(explorer);
			}
		}

		/// <summary>
		/// Email, inspector or explorer window closed. 
		/// Check if that was the last thing and if so, kill ourselves.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			if (sender is AddIns.Explorer)
			{
				AddIns.Explorer explorer = (AddIns.Explorer) sender;
				if (null != m_closedSubDelegates)
					m_closedSubDelegates((AddIns.Explorer) sender);
				explorer.Closed -= new AddIns.Explorer.ExplorerEventHandler(Window_Closed);
				explorer.Created -= new AddIns.Explorer.ExplorerEventHandler(Explorer_Created);

			}
			else if (sender is AddIns.Inspector)
			{
				AddIns.Inspector inspector = (AddIns.Inspector) sender;
				inspector.Closed -= new AddIns.Inspector.InspectorEventHandler(Window_Closed);

			}
			else 
			{
				Log.Debug("Closing unknown object: {0}", sender.GetType().ToString());
			}

			if (null != sender)
				((COMObject)sender).Dispose();
						
			// Closed is raised with null event args, and only when subscribers exist.
			if (!HasOpenWindows() && null != this.m_closedDelegates)
			{
					Log.Debug("Synthesizing shutdown event - no active explorers or inspectors");
					m_closedDelegates(this, null);
			}
		}

		
		/// <summary>
		/// Reports windows as open unless there is no active explorer and the inspector count is
		/// zero. Both COM references are released whatever the outcome.
		/// </summary>
		private bool HasOpenWindows()
		{
			bool hasWindows = true;
			OlkObjects.Explorer active = this.olApp.ActiveExplorer();
			OlkObjects.Inspectors inspectors = this.olApp.Inspectors;
			try
			{
				if (null == active && inspectors.Count == 0)
				{
					hasWindows = false;
				}
			}
			finally
			{
				if (null != active)
				{
					if (Marshal.IsComObject(active)) Marshal.ReleaseComObject(active);
					active = null;
				}
				if (null != inspectors)
				{
					if (Marshal.IsComObject(inspectors)) Marshal.ReleaseComObject(inspectors);
					inspectors = null;
				}
			}
			return hasWindows;
		}

		/// <summary>
		/// The wrapper is announced only after it raises Created, through Explorer_Created.
		/// Exceptions are logged here so they never return to Outlook's event call.
		/// </summary>
		private void Explorers_NewExplorer(OlkObjects.Explorer explorer)
		{
			try
			{
				AddIns.Explorer wrapper = new AddIns.Explorer(explorer);
				wrapper.Closed += new AddIns.Explorer.ExplorerEventHandler(Window_Closed);
				wrapper.Created += new AddIns.Explorer.ExplorerEventHandler(Explorer_Created);
			}
			catch (Exception e)
			{
				Log.Debug("Unhandled exception in AppObject NewExplorer handler: " + e.ToString());
			}
		}

		/// <summary>
		/// Only the Closed event is hooked for inspectors; no event announces a new inspector.
		/// </summary>
		private void Inspectors_NewInspector(OlkObjects.Inspector inspector)
		{
			try
			{
				AddIns.Inspector wrapper = new AddIns.Inspector(inspector);
				wrapper.Closed += new AddIns.Inspector.InspectorEventHandler(Window_Closed);
			}
			catch (Exception e)
			{
				Log.Debug("Unhandled exception in AppObject NewInspector handler: " + e.ToString());
			}
		}

		/// <summary>
		/// Subscribed only when the Outlook version read at construction is below 10.
		/// </summary>
		private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
		{
				Log.Debug("Received system shutdown event. {0} {1}", e.Cancel, e.Reason);
				// Closes and releases every explorer when the Windows session ends, the last first,
				// as each close takes one from the live collection.
				for (int i = explorers.Count; i >= 1; i--)
				{
					OlkObjects.Explorer exp = explorers[i];
					exp.Close();
					if (Marshal.IsComObject(exp)) Marshal.ReleaseComObject(exp);
				}
		}
		
	}
}

#region Olk Objects
namespace JalveTix.Objects
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using Rennonor.Interop;
	using Rennonor.Exceptions;
	using Rennonor.Diagnostics;
	using Rennonor.IO;
	using System.IO;
	
	/// <summary>
	/// Wraps an Outlook attachment. Names come from its DisplayName, and the contents are read by
	/// saving the attachment to a temporary file.
	/// </summary>
	public class Attachment : COMObject, IAttachment
	{
		
		public Attachment(Microsoft.Office.Interop.Outlook.Attachment olobj) : base(olobj)
		{
		}
		
		public string DisplayName
		{
			get { return base.StringProp("DisplayName");}
		}
		
		/// <summary>
		/// Returns DisplayName only when IsValidFileName accepts it, otherwise an empty string. For
		/// example, "report.pdf" is kept, while "notes" (no extension) and "photo.jpeg" (a
		/// five-character extension with its dot) both give empty.
		/// </summary>
		public string FileName 
		{
			get 
			{
				string file = this.DisplayName;
				if (IsValidFileName(file))
					return file;
				return string.Empty;
			}
		}
		
		/// <summary>
		/// The extension of FileName with its leading dot trimmed. For example, "report.pdf" gives
		/// ".pdf" and then "pdf"; an empty FileName gives an empty string.
		/// </summary>
		public string Extension
		{
			get 
			{
				string ext = Path.GetExtension(this.FileName);
				char[] tdot = {'.'};
				return ext.TrimStart(tdot); 
			}
		}

		/// <summary>
		/// Reads the attachment as text by saving it to a temporary file and reading it back. Any
		/// exception is swallowed: the result stays empty unless the read finished before the
		/// failure. The file is deleted only when every step before the delete succeeds.
		/// </summary>
		public string Body
		{
			get 
			{
				string body = string.Empty;
				try 
				{
					TempFileCollection temp = new TempFileCollection();
					string file = temp.Create("olkattachment");
					
					// The cast reaches SaveAsFile, which only the interop Attachment type
					// provides.
					Microsoft.Office.Interop.Outlook.Attachment olAtt = (Microsoft.Office.Interop.Outlook.Attachment) this.comobj;
					olAtt.SaveAsFile(file);
					
					using (StreamReader sr = File.OpenText(file)) 
					{
						body = sr.ReadToEnd();
					}
					File.Delete(file);
				}
				catch
				{
				}
				
				return body;
			}
		}
		
		/// <summary>
		/// Accepts a name only when it has no invalid path characters, a non-empty base name and an
		/// extension of 1 to 4 characters counting the dot. For example, "a.doc" passes ('.doc' is
		/// 4), "a.docx" fails (5), and ".pdf" fails (empty base name). An ArgumentException from
		/// Path also means not valid.
		/// </summary>
		private static bool IsValidFileName(string s)
		{
				if (s.IndexOfAny(Path.InvalidPathChars) != -1)
					return false;
				try
				{
					if (Path.GetFileNameWithoutExtension(s).Length == 0) 
						return false;
					int extLen = Path.GetExtension(s).Length;
					if (extLen == 0 || extLen > 4)
						return false;
					return true;
				}
				catch(System.ArgumentException)
				{
					return false; 
				}
		}
	}
	
	/// <summary>
	/// Exposes an Outlook Attachments collection as an ICollection of Attachment wrappers. Every
	/// element handed out is a new wrapper.
	/// </summary>
	internal class AttachmentList : COMObject, ICollection
	{
		/// <summary>
		/// current starts at 0 and MoveNext increments it before Current is read, so Current
		/// indexes 1 to Count, matching Outlook's 1-based Attachments. Each read of Current creates
		/// a new Attachment.
		/// </summary>
		private class Enumerator : IEnumerator 
		{
			private AttachmentList outer;
			private int current;

			public Enumerator(AttachmentList outer)
			{
				this.outer = outer;
				Reset();
			}

			public void Reset()
			{
				current = 0;
			}
			public object Current
			{
				get { return new Attachment(outer.olAttachments[current]); }
			}

			public bool MoveNext()
			{
				// With Count 2, MoveNext moves 0 to 1 and 1 to 2, returning true both times; at 2
				// it returns false.
				if (current < outer.olAttachments.Count)
				{
					current++;
					return true;
				}
				return false;
			}
		}

		public AttachmentList(object olAttachments) : base(olAttachments)
		{
		}
		private Microsoft.Office.Interop.Outlook.Attachments olAttachments
		{
			get { return (Microsoft.Office.Interop.Outlook.Attachments) this.comobj; }
		}

		/// <summary>
		/// Builds space-separated lists of display names, valid file names and extensions, and
		/// returns the number of attachments processed without error. For example, attachments
		/// "a.txt" and "notes" give namelist "a.txt notes", filelist "a.txt" and extlist "txt",
		/// with count 2. An attachment whose read throws is logged and skipped without counting.
		/// </summary>
		public int AttachmentInfo(out string namelist, out string filelist, out string extlist)
		{
			int count = 0;
			namelist = filelist = extlist = "";
			
			try
			{
				if (this.Count > 0)
				{
					foreach(Attachment att in this)
					{
						try
						{
							// Grab just the name given to it in the message body
							string attname = att.DisplayName;
							if (null != attname && attname.Length > 0)
							{
								if (namelist.Length > 0) namelist = namelist + " ";
								namelist = namelist + attname;
							}

							// Grab the complete filename
							string fullname = att.FileName;
							if (null != fullname && fullname.Length > 0)
							{
								if (filelist.Length > 0) filelist = filelist + " ";
								filelist = filelist + fullname;

								// Grab the extension
								string ext = "";
								try
								{
									ext = System.IO.Path.GetExtension(fullname);
									char[] tdot = {'.'};
									ext = ext.TrimStart(tdot);
								}
								catch
								{
								}

								if (ext.Length > 0)
								{
									if (extlist.Length > 0) extlist = extlist + " ";
									extlist = extlist + ext;
								}
							}
							++count;
						}
						catch (Exception e)
						{
							Log.Debug("Error fetching attachment info: {0} - continuing", e.Message);
						}
						// Runs after the inner catch, so each wrapper is disposed whether its read
						// succeeded or not.
						att.Dispose();
					}
				}
			}
			catch (Exception e)
			{
				Log.Debug("Error fetching attachment info: {0} - continuing", e.Message);
			}
			
			return count;
		}

		#region List/Enumerator Interfaces

		public bool IsSynchronized
		{
			get { return false; }
		}

		public int Count
		{
			get { return this.olAttachments.Count; }
		}

		/// <summary>
		/// Writes a new wrapper for each attachment, starting at index; the array must have room
		/// for Count elements from there.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			foreach (Attachment att in this)
				array.SetValue(att, index++);
		}

		public object SyncRoot
		{
			get { return this.olAttachments; }
		}

		public IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		public override string ToString()
		{
			return string.Format("AttachmentList");
		}
		
		#endregion 

	}
}

namespace JalveTix.Objects
{
	using System;
	using System.Collections;
	using System.Runtime.InteropServices;
	using Rennonor;
	using Rennonor.Interop;
	
	/// <summary>
	/// Common base for outlook objects
	/// Contains the EntryID for moving, copying, deleting...
	/// An OlkObject is opaque - the CLSID won't match the object you get back from the Outlook OM
	/// (Ie, Application.Selection(0).CLSID != Application.Explorers(1).Selection(0).CLSID)
	/// But the EntryID WILL match - the same object
	/// </summary>
	public abstract class IDObject : COMObject
	{
		public IDObject(object olobj) : base(olobj)
		{
		}
	
		/// <summary>
		/// Identity is this pair of strings, EntryID and StoreID; the operators, Equals and
		/// GetHashCode below all compare them.
		/// </summary>
		public string EntryID
		{
			get 
			{
				return this.StringProp("EntryID", true);
			}
		}
		
		
		public virtual string StoreID
		{
			get 
			{
				return this.StringProp("StoreID", true);
			}
		}


		/// <summary>
		/// False when either ID reads as empty or reading either one throws.
		/// </summary>
		public virtual bool IsAvailable
		{
			get
			{
				try
				{
					string entryId = this.StringProp("EntryID");
					string storeId = this.StringProp("StoreID");
					return entryId != string.Empty && storeId != string.Empty;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns a new Folder wrapper on each read. It returns null when the parent is not a
		/// MAPIFolder, for example at the top of a store, or when the read throws.
		/// </summary>
		public Folder Parent
		{
			get 
			{
				try
				{
					Microsoft.Office.Interop.Outlook.MAPIFolder f = this.Prop("Parent") as Microsoft.Office.Interop.Outlook.MAPIFolder;
					if (null != f)
						return new Folder(f);
				}
				catch
				{}
				return null;
				
			}
		}

		/// <summary>
		/// Equals becomes comparison of 2 entryIDs
		/// </summary>
		public static bool operator ==(IDObject idobj1, IDObject idobj2)
		{
			try
			{
				if ((object) idobj1 == (object) idobj2)
					return true;
				if (null == (object) idobj1 || null == (object) idobj2)
					return false;
				return idobj1.EntryID == idobj2.EntryID && 
					idobj1.StoreID == idobj2.StoreID;
			}
			catch
			{
				return false;
			}

		}
		public static bool operator !=(IDObject idobj1, IDObject idobj2)
		{
			return !(idobj1 == idobj2);
		}

		/// <summary>
		/// True only for another IDObject with equal EntryID and StoreID. Unlike ==, exceptions
		/// from reading the IDs propagate.
		/// </summary>
		public override bool Equals (object  obj)
		{
			if (!(obj is IDObject)) 
				return false;
			return this.EntryID.Equals(((IDObject) obj).EntryID) && 
				this.StoreID.Equals(((IDObject) obj).StoreID);
		}
		
		/// <summary>
		/// Hashes the concatenated IDs, so objects that Equals treats as equal always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			string hashable = this.EntryID + this.StoreID;
			return hashable.GetHashCode();
		}
		
		public override string ToString()
		{
			return string.Format("ID(e:{0} -- s:{1})", this.EntryID, this.StoreID);
		}

	}

	/// <summary>
	/// MAPIFolder - a store folder in Outlook
	/// </summary>
	public class Folder : IDObject, ISubFolders
	{
		public Folder(Microsoft.Office.Interop.Outlook.MAPIFolder olobj) : base(olobj)
		{}
		
		public string Name
		{
			get
			{
				// Sometimes Outlook blows up on folders, eg the "Discovery Search Mailbox" isn't readable.
				try
				{
					return this.StringProp("Name", true);
				}
				catch
				{
					return "Unknown";
				}
			}
		}
		
		public bool Public
		{
			get
			{
				// Exact, case-sensitive match on the folder's display name.
				if (this.Name == "Public Folders")
					return true;
				return false;
			}
		}

		/// <summary>
		/// Fully qualified path to folder name eg, \\ExchangeServer\user\Folder\Subfolder
		/// </summary>
		public string FullName
		{
			get
			{
				try
				{
					// From version 10, Outlook supplies the path directly. Below 10, including
					// when no version was recognized, the path is built by walking parents.
					if (ApplicationObject.CurrentOutlookVersion >= 10)
						return this.StringProp("FullFolderPath");
					// For Outlook 9, which only has 2 root levels (user and public) we need to build this manually:
					string fullName = string.Format(@"\{0}", this.StringProp("Name"));
					string myEntryID = this.EntryID;
					Folder myParent = null;
					try
					{
						myParent = this.Parent;
						// Prepends "\Name" for each parent. For example, Sub under Inbox under
						// Mailbox gives "\Sub", then "\Inbox\Sub", then "\Mailbox\Inbox\Sub". The
						// walk stops when Parent returns null or a parent has the same EntryID as
						// the step before. One more leading backslash is then added, giving
						// "\\Mailbox\Inbox\Sub".
						while (null != myParent)
						{
							string thisEntryID = myParent.EntryID;
							string thisName = myParent.Name;
							if (thisEntryID != myEntryID)
								fullName = string.Format(@"\{0}{1}", thisName, fullName);
							else
								break;

							// Tracks the previous step's ID so each parent is compared with its
							// child, not with the starting folder.
							myEntryID = thisEntryID;

							// The next parent is fetched before the current wrapper is disposed.
							// The finally block disposes whichever wrapper is still held if the
							// walk throws.
							Folder nextFolder = myParent.Parent;
							myParent.Dispose();
							myParent = nextFolder;
						}
					}
					finally
					{
						if (null != myParent)
							myParent.Dispose();
					}
					return string.Format(@"\{0}", fullName);
				}
				catch
				{
					return "Unknown";
				}
			}
		}
		
		/// <summary>
		/// Return a list of messages and appointments in this folder
		/// </summary>
		public ItemList Items
		{
			get
			{
					// Returns null both when Items is null and when it is not an Outlook.Items,
					// logging the type in the latter case.
					object obj = this.Prop("Items", true);
					if (null != obj)
					{
						if (obj is Microsoft.Office.Interop.Outlook.Items)
							return new ItemList((Microsoft.Office.Interop.Outlook.Items)obj);
						else 
							Rennonor.Diagnostics.Log.Error("Could not cast folder items to Outlook.Items for folder {0}: type is {1}", this.Name, obj.GetType().ToString());
					}
					return null;
			}
		}
		
		public Microsoft.Office.Interop.Outlook.OlItemType DefaultItemType
		{
			get
			{
				// Falls back to the mail item type when no COM object is held.
				Microsoft.Office.Interop.Outlook.MAPIFolder folder = (Microsoft.Office.Interop.Outlook.MAPIFolder) this.comobj;
				if (null != folder)
					return folder.DefaultItemType;
				return Microsoft.Office.Interop.Outlook.OlItemType.olMailItem;
			}
		}
		
		public override bool IsAvailable
		{
			get 
			{
				// After the base ID check, EntryID is read again through the throwing accessor, so
				// a COMException is logged and reported as unavailable.
				if (!base.IsAvailable)
					return false;
				try 
				{
					string s = this.EntryID;
				}
				catch (COMException e)
				{
					Rennonor.Diagnostics.Log.Error(e);
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Test if this folder is one of the default types: Outlook.OlDefaultFolders
		/// Note pseudofolders (eg shortcuts) are not flagged as default folders here
		/// </summary>
		public bool IsDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders foldertype)
		{
			// Compares with ==, so the match is by EntryID and StoreID in NameSpace.Current; the
			// fetched default folder is disposed afterwards.
			NameSpace ns = NameSpace.Current;
			using (Folder f = ns.GetDefaultFolder(foldertype))
			{
				return this == f;
			}
		}

		public override string ToString()
		{
			return "Folder: " + this.Name;
		}
		
		public FolderList Folders
		{
			get 
			{
				Microsoft.Office.Interop.Outlook.Folders subFolders = null;
				try
				{
					// A COMException is converted through Rennonor's GetException. An
					// OperationAbortedException result gives null, and any other converted
					// exception is thrown. Null is also returned when the property is not an
					// Outlook.Folders.
					subFolders = this.Prop("Folders", true) as Microsoft.Office.Interop.Outlook.Folders;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					Rennonor.Exceptions.COMException ie = Rennonor.Exceptions.COMException.GetException("Could not access subfolders", e);
					if (ie.GetType() == typeof(Rennonor.Exceptions.OperationAbortedException))
						return null;
					throw ie;
				}
				if (null != subFolders)
					return new FolderList(subFolders);
				return null;
			}
		}
		
		/// <summary>
		/// The Outlook representation of the object
		/// </summary>
		internal Microsoft.Office.Interop.Outlook.MAPIFolder olFolder
		{
			get { return (Microsoft.Office.Interop.Outlook.MAPIFolder) this.comobj; }
		}

	}

	/// <summary>
	/// List of folders in Outlook.Folders
	/// </summary>
	public class FolderList : COMObject, ICollection
	{
		/// <summary>
		/// Walks the collection with Outlook's GetFirst and GetNext, so the position lives in the
		/// Folders COM object rather than here. A null current means not started, which makes Reset
		/// only cause the next MoveNext to call GetFirst again.
		/// </summary>
		private class Enumerator : IEnumerator 
		{
			private FolderList outer;
			private object current;

			public Enumerator(FolderList outer)
			{
				this.outer = outer;
				Reset();
			}
			
			public void Reset()
			{
				current = null;
			}
			public object Current
			{
				get { return current; }
			}

			public bool MoveNext()
			{
				object obj;
				if (null == this.current)
					obj = outer.olFolders.GetFirst();
				else
					obj = outer.olFolders.GetNext();

				// A null from GetFirst or GetNext marks the end, and Current keeps the last
				// folder.
				if (null == obj)
					return false;
	
				this.current = new Folder((Microsoft.Office.Interop.Outlook.MAPIFolder) obj);

				return true;
			}
		}

		public FolderList(Microsoft.Office.Interop.Outlook.Folders olFolders) : base(olFolders)
		{
		}
		private Microsoft.Office.Interop.Outlook.Folders olFolders
		{
			get { return (Microsoft.Office.Interop.Outlook.Folders) this.comobj; }
		}

		#region ICollection Members

		public bool IsSynchronized
		{
			get { return false; }
		}

		public int Count
		{
			get { return this.olFolders.Count; }
		}

		/// <summary>
		/// Writes a new Folder wrapper for each subfolder, starting at index; the array must have
		/// room for Count elements from there.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			foreach (Folder fol in this)
				array.SetValue(fol, index++);
		}

		public object SyncRoot
		{
			get { return this.olFolders; }
		}

		#endregion

		#region IEnumerable Members
		
		public IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		/// <summary>
		/// Reads Count from the COM collection each time it is called.
		/// </summary>
		public override string ToString()
		{
			return string.Format("FolderList({0} items)", this.Count);
		}
		#endregion 

}

	
}
#endregion
