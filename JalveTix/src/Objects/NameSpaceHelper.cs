/*
 * Wraps Outlook's MAPI namespace as one process-wide instance. CreateNameSpace creates it, Current
 * reads it, and Cleanup disposes it and also ends the MAPI session. Folders and items are resolved
 * through the Outlook object model, and stores through the MapiLib session. Each store comes back
 * as a Store object that returns its MAPI store to the session when disposed or finalised. The
 * current user's name and address are static caches filled together on the first read of either
 * one. Item.IsFromMe and ItemActions.Delete use Current, so CreateNameSpace must run before them.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop;
using Outlook = Microsoft.Office.Interop.Outlook;

using Rennonor.Diagnostics;
using Rennonor.Exceptions;
using Rennonor.Interop;

namespace JalveTix.Objects
{
    /// <summary>
	/// Wraps the Outlook MAPI namespace.
	/// </summary>
	public class NameSpace : COMObject, ISubFolders
	{
        /// <summary>
        /// Placeholders that SetupCurrentUser writes before its lookup; the property setters ignore
        /// these exact values.
        /// </summary>
        public const string UnknownUser = "Unknown User";
        public const string UnknownAddress = "unknown@unknown.com";

        // statics
        private static string currentusername = null;
        /// <summary>
        /// Static caches shared by all instances, where null means the lookup has not run yet.
        /// </summary>
        private static string currentuseraddr = null;
        
        private static NameSpace globalNamespace = null;

        /// <summary>
        /// Private so that the only instances come from CreateNameSpace.
        /// </summary>
        private NameSpace(Outlook.Application olApp) : base(olApp.GetNamespace("MAPI"))
        {
        }

        /// <summary>
        /// Only the first call creates the instance; later calls return it and ignore their olApp
        /// argument.
        /// </summary>
        public static NameSpace CreateNameSpace(Outlook.Application olApp)
        {
            if (globalNamespace == null)
                globalNamespace = new NameSpace(olApp);
            return globalNamespace;
        }

        /// <summary>
        /// Null before CreateNameSpace runs and again after Cleanup.
        /// </summary>
        public static NameSpace Current
        {
            get { return globalNamespace; }
        }

        public Outlook.Application Application
        {
            get
            {
                return olns.Application;
            }
        }

        /// <summary>
        /// The first read fills both name and address through SetupCurrentUser. Assigning "Unknown
        /// User" is ignored and leaves the earlier value in place.
        /// </summary>
        public string CurrentUserName
        {
            get
            {
                if (currentusername == null) SetupCurrentUser();
                return currentusername;
            }
            set
            {
                if (value != UnknownUser) currentusername = value;
            }
        }
        public string CurrentUserAddress
        {
            get
            {
                if (currentuseraddr == null) SetupCurrentUser();
                return currentuseraddr;
            }
            set
            {
                if (value != UnknownAddress) currentuseraddr = value;
            }
        }

        /// <summary>
        /// Outlook versions below 10 report false without asking the session.
        /// </summary>
        public Boolean Offline
        {
            get 
            {
                if (ApplicationObject.CurrentOutlookVersion >= 10)
                    return olns.Application.Session.Offline; 
                else
                    return false;
            }
        }

		// get an item/folder using the storeid
        #region GetStoreFromId
        public Store GetStoreFromId(string StoreID)
		{
			// MAPI failures are rethrown as StoreException; the method returns null when the
			// session finds no store.
			if (StoreID == null)
				throw new ArgumentNullException("StoreID", "StoreID cannot be null");
			try
			{
				MapiLib.MapiStore mapistore = MapiLib.MapiSession.CurrentSession.GetStoreFromId(StoreID);
                if (mapistore != null)
					return new Store(mapistore);
			}
			catch (MapiLib.MapiException ex)
			{
				throw new Rennonor.Exceptions.StoreException(ex.Message, ex);
			}
			return null;
		}

        /// <summary>
        /// Expects two leading characters, such as "//", before the root folder name. For
        /// "//Personal/Inbox", startpos is 2 and the next '/' is at 10, so name = "Personal". A
        /// path with no further slash uses the rest of the string.
        /// </summary>
        public Store GetStoreFromPath(string StorePath,out string location)
        {
            location = string.Empty;
            if (StorePath == null)
                throw new ArgumentNullException("StorePath", "StorePath cannot be null");
            // this just a bit ugly parsing, but it seems to work
            int startpos = 2;
            int endpos = StorePath.IndexOf('/',3);
            if (endpos == -1)
                endpos = StorePath.Length;
            string name = StorePath.Substring(startpos, endpos - startpos);
            try
            {
                // iterate through the folders to find one with the name in question
                string storeid = string.Empty;
                // The root list and each root folder are disposed by their using blocks, including
                // on the early break.
                using (FolderList roots = this.Folders)
                {
                    if (roots!=null)
                    {
                        foreach (Folder root in roots)
                        {
                            using (root)
                            {
                                if (root.Name == name)
                                {
                                    storeid = root.StoreID;
                                    // location holds the matched root's entry ID and store ID
                                    // joined by a dot.
                                    location = string.Format("{0}.{1}", root.EntryID, root.StoreID);
                                    break;
                                }
                            }
                        }
                    }
                }
                // An empty storeid means no root had the requested name, and the method returns
                // null.
                if (storeid.Length>0)
                {
                    MapiLib.MapiStore mapistore = MapiLib.MapiSession.CurrentSession.GetStoreFromId(storeid);
                    if (mapistore != null)
                        return new Store(mapistore);
                }
            }
            catch (MapiLib.MapiException ex)
            {
                throw new Rennonor.Exceptions.StoreException(ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// This Outlook call takes EntryID first, while MapiSession.GetItemFromId (used in
        /// Item.Safe) takes the store ID first.
        /// </summary>
        public Item GetItemFromID(string EntryID, string StoreID)
		{
			if (EntryID == null)
				throw new ArgumentNullException("EntryID", "EntryID cannot be null");
			if (StoreID == null)
				throw new ArgumentNullException("StoreID", "StoreID cannot be null");

			Object obj = olns.GetItemFromID(EntryID, StoreID);
			if (obj != null)
				return new Item(obj);

			return null;
		}
        #endregion

        // get item/folder using entryID
        #region GetFolderFromID
        public Folder GetFolderFromID(string EntryID, string StoreID)
		{
			if (EntryID == null)
				throw new ArgumentNullException("EntryID", "EntryID cannot be null");
			if (StoreID == null)
				throw new ArgumentNullException("StoreID", "StoreID cannot be null");

            Outlook.MAPIFolder folder = null;
            // COM errors from Outlook are translated into the Rennonor COMException with a fixed
            // message.
            try
            {
                folder = olns.GetFolderFromID(EntryID, StoreID);
            }
            catch (System.Runtime.InteropServices.COMException cex)
            {
                throw Rennonor.Exceptions.COMException.GetException("Could not access folder",cex);
            }
			if (folder != null)
				return new Folder(folder);

			return null;
        }
        #endregion

        // get default folders
        #region GetDefaultFolders

        public Folder GetDefaultFolder(Outlook.OlDefaultFolders foldertype)
		{
			// The returned object is cast to an Outlook folder and wrapped; the caller owns the
			// wrapper.
			Object obj = olns.GetDefaultFolder(foldertype);
			if (obj != null)
				return new Folder((Outlook.MAPIFolder)obj);

			return null;
        }
        #endregion

        #region PickFolder
        /// <summary>
        /// Outlook shows its folder picker; cancelling it yields null here.
        /// </summary>
        public Folder PickFolder()
		{
			// leave up to Outlook subsystem
			Outlook.MAPIFolder folder = olns.PickFolder();

			if (folder == null)
				return null;

			return new Folder(folder);
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Disposes the shared instance before ending the MAPI session. After this, a new
        /// CreateNameSpace call builds a fresh instance.
        /// </summary>
        public static void Cleanup()
        {
            if (globalNamespace!=null)
            {
                globalNamespace.Dispose();
                globalNamespace = null;
            }
            MapiLib.MapiSession.Cleanup();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The parent of the default Inbox, which is the top folder of the default store. The Inbox
        /// wrapper is disposed; the returned parent belongs to the caller.
        /// </summary>
        public Folder Mailbox
		{
			get
			{
				using (Folder inbox = this.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox))
				{
                    return inbox.Parent;
                }
            }
        }
        public Folder Outbox
        {
            get { return this.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox); }
        }
        public Folder SentItems
        {
            get { return this.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail); }
        }

        public string CurrentProfileName
        {
            get
            {
                return MapiLib.MapiSession.CurrentSession.CurrentProfileName;
            }
        }

        #endregion

        /// <summary>
        /// The placeholders are stored first, so any failure leaves them in place; because they are
        /// not null, the lookup never runs twice. When MAPI gives no email address, the address is
        /// taken from the sender of a sent mail item. Every exception is swallowed.
        /// </summary>
        private void SetupCurrentUser()
        {
            currentusername = UnknownUser;
            currentuseraddr = UnknownAddress;
            try
            {
                // try using MAPI
                MapiLib.MapiSession sess = MapiLib.MapiSession.CurrentSession;
                currentusername = sess.CurrentUserName;
                currentuseraddr = sess.CurrentUserEmail;
                if (currentuseraddr.Length == 0)
                {
                    // but if we can't get email that way, we'll have to browse
                    // the sent items to find it; costly; but required for Exchange2k
                    // with broken MAPI; it would appear that the CurrentUser stuff
                    // didn't work as expected in Ex2k
                    Outlook.MAPIFolder sentitems = olns.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail);
                    if (sentitems != null && sentitems.Items.Count > 0)
                    {
                        // Outlook collections are 1-based, so index Count is the last item in
                        // collection order; a non-mail item there leaves the address unchanged.
                        Outlook.MailItem mailitem = sentitems.Items[sentitems.Items.Count] as Outlook.MailItem;
                        if (mailitem != null)
                        {
                            using (Item itm = new Item(mailitem))
                                currentuseraddr = itm.SenderEmail;
                        }
                    }
                    // Releases the Sent Items COM reference once it is no longer needed.
                    if (sentitems != null && System.Runtime.InteropServices.Marshal.IsComObject(sentitems))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sentitems);
                }
            }
            catch
            {
            }
        }

        private Outlook.NameSpace olns
		{
			get { return (Outlook.NameSpace)comobj; }
		}

		/// <summary>
		/// Opens the mailbox folder on every call and disposes it after formatting.
		/// </summary>
		public override string ToString()
		{
			using (Folder mailbox = Mailbox)
				return string.Format("NameSpace({0})", mailbox.ToString());
        }

        #region ISubFolders Members

        /// <summary>
        /// Returns a new FolderList on every read, which the caller must dispose, as
        /// GetStoreFromPath does.
        /// </summary>
        public FolderList Folders
        {
            get { return new FolderList(olns.Folders); }
        }

        #endregion
    }

    /// <summary>
    /// Owns one MAPI store and returns it to the current MAPI session exactly once.
    /// </summary>
    public class Store : IDisposable
    {
        #region Member Variables

        private MapiLib.MapiStore m_store;
        /// <summary>
        /// Set before the release, so a repeated Dispose or a later finaliser does nothing.
        /// </summary>
        private bool m_disposed = false;
        #endregion

        public Store(MapiLib.MapiStore store)
		{
			m_store = store;
		}

        #region Destructor
        /// <summary>
        /// Takes the same lock as the finaliser and suppresses finalisation after an explicit
        /// dispose.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The store is handed back on both the explicit and the finaliser path, in each case
        /// through MapiSession.CurrentSession.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
                if (disposing)
                {
                    // dispose objects
                }
                if (m_store != null)
                {
                    MapiLib.MapiSession.CurrentSession.ReleaseStore(m_store);
                    m_store = null;
                }
            }
        }
        /// <summary>
        /// Runs only if Dispose was never called, and then releases the store through
        /// Dispose(false).
        /// </summary>
        ~Store()
        {
            lock (this)
            {
                Dispose(false);
            }
        }
        #endregion
    }
}
