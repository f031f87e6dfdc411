/*
 * Wraps an Outlook item COM object and exposes its fields as typed, read-only properties, reading
 * most of them by name through the base class's property helpers. For mail items, a MAPI item is
 * looked up lazily from the store and entry IDs and supplies sender, recipient and save-to-file
 * data. Actions such as display, move, delete and reply are forwarded to an ItemActions instance
 * built on the same COM object in the constructor. ItemActions invokes the Outlook methods by
 * name, and wraps any item Outlook returns (a copy, reply or forward) in a short-lived Item that
 * is disposed right after use. Item owns its attachment list, actions object and MAPI item, and
 * releases them in Dispose.
 */
using System;
using Microsoft.Office.Interop;
using Outlook = Microsoft.Office.Interop.Outlook;

using Rennonor.Diagnostics;
using Rennonor.Interop;

namespace JalveTix.Objects
{
	/// <summary>
	/// Numbering matches Outlook's own item type values, so a value can be cast to or from the
	/// Outlook enum.
	/// </summary>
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

    /// <summary>
    /// Importance casts between this enum and Outlook.OlImportance by number, so these values must
    /// stay aligned with Outlook's Low=0, Normal=1, High=2.
    /// </summary>
    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2,
    }

    /// <summary>
    /// Read-only view of one attachment; Item.Attachments returns its Attachment objects typed as
    /// this interface.
    /// </summary>
    public interface IAttachment
    {
        string DisplayName { get; }
        string FileName { get; }
        string Extension { get; }
        string Body { get; }
    }

    public interface IItem
    {
        DateTime LastModificationTimeUtc { get; }
        DateTime CreationTimeUtc { get; }
        DateTime DisplayTimeUtc { get; }
        DateTime SentOnUtc { get; }
        string Subject { get; }
        string Body { get; }
        int Size { get; }
        string MessageClass { get; }
        string ParentFolderName { get; }
        string Categories { get; }
        string StoreID { get; }
        string EntryID { get; }
        string SenderName { get; }
        string SenderEmail { get; }
        string To { get; }
        string CC { get; }
        string BCC { get; }
        string EmailAddresses { get; }
        string PhoneNumbers { get; }
        string StreetAddresses { get; }
        string CompanyName { get; }
        string FullName { get; }
        string JobTitle { get; }
        OlImportance Importance { get; }
        bool HasAttachments { get; }
        /// <summary>
        /// Returns a number plus three lists through out parameters; Item returns 0 with three
        /// empty strings when the item has no attachment collection.
        /// </summary>
        int AttachmentInfo(out string namelist, out string filelist, out string extlist);
        IAttachment[] Attachments { get; }
    }
    
	/// <summary>
	/// One Outlook item with lazily built helpers; each lazy field is created on first use and
	/// released by Dispose.
	/// </summary>
	public class Item : IDObject, IItem, IItemActions
	{
        /// <summary>
        /// Created in the constructor on the same COM object, so every IItemActions call goes
        /// through it.
        /// </summary>
        private ItemActions itemActions = null;
        /// <summary>
        /// Only ever set for Outlook mail items, on first access to Safe.
        /// </summary>
        private MapiLib.MapiItem mapiItem = null;
        /// <summary>
        /// Loaded on first access to the private AttachmentList property; stays null if loading
        /// fails.
        /// </summary>
        private AttachmentList m_attachments = null;
        /// <summary>
        /// Cached store ID taken from the parent folder, so the folder is opened once per item.
        /// </summary>
        private string storeid = null;

        /// <summary>
        /// The actions helper shares olobj with this wrapper rather than taking a copy of the item.
        /// </summary>
        public Item(Object olobj) : base(olobj)
        {
            this.itemActions = new ItemActions(olobj);
        }
    
        /// <summary>
        /// Releases the attachment list, actions helper and MAPI item that this item created,
        /// nulling each so a repeated call skips it, and then disposes the base wrapper.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_attachments != null) { m_attachments.Dispose(); m_attachments = null; }
                if (itemActions != null) { itemActions.Dispose(); itemActions = null; }
                if (mapiItem != null) { mapiItem.Dispose(); mapiItem = null; }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// All the *Utc properties read Outlook's local-time value and convert it through ToUtc.
        /// </summary>
        public DateTime LastModificationTimeUtc
        {
            get { return ToUtc(DateTimeProp("LastModificationTime")); }
        }
        
        public DateTime CreationTimeUtc
        {
            get { return ToUtc(DateTimeProp("CreationTime")); }
        }

        public DateTime StartTimeUtc
        {
            get { return ToUtc(DateTimeProp("Start")); }
        }
 
        public DateTime DisplayTimeUtc
        {
            get { throw new NotImplementedException("DisplayDate not implemented"); }
        }
		
        public DateTime SentOnUtc
		{
            get { return ToUtc(DateTimeProp("SentOn")); }
		}
	
		public string Subject
		{
			get { return StringProp("Subject"); }
		}
		
		public string Body
		{
			get { return StringProp("Body"); }
		}
		
		/// <summary>
		/// The value returned by Prop is unboxed directly to int.
		/// </summary>
		public int Size
		{
			get { return (int) Prop("Size", 0); }
		}
		
		public string MessageClass
		{
			get { return StringProp("MessageClass", "Unknown"); }
		}

        /// <summary>
        /// Compares case-insensitively with the namespace's cached user name, so
        /// NameSpace.CreateNameSpace must have run first. For a non-mail item SenderName is empty,
        /// so the result is true only when the current user name is empty as well.
        /// </summary>
        public bool IsFromMe 
		{
			get { return (string.Compare(SenderName, NameSpace.Current.CurrentUserName, true) == 0); }
		}       
 
        public bool IsConflict
        {
			get { return BoolProp("IsConflict", false); }
        }

		
		/// <summary>
		/// Returned exactly as Outlook stores it, as one string holding all the categories.
		/// </summary>
		public string Categories	// single string. we need to explode it
		{
			get { return StringProp("Categories"); }
		}
		
		public Outlook.OlObjectClass  Class
		{
			get { return (Outlook.OlObjectClass) Prop("Class"); }
        }
		
		/// <summary>
		/// The parent folder is opened only on the first call and disposed straight after its store
		/// ID is copied; later calls return the cached string.
		/// </summary>
		public override string StoreID
		{
			get
			{
                if (storeid == null)
                {
                    using (Folder folder = this.Parent)
                    {
                        storeid = folder.StoreID;
                    }
                }
                return storeid;
			}
        }

        public bool SupportsCopy()
        {
            return true;
        }

        public bool SupportsDelete()
        {
            return true;
        }

        public bool SupportsMove()
        {
            return true;
        }
        /// <summary>
        /// Reply is offered only for mail and meeting items; every other Supports* method here
        /// returns true whatever the item type.
        /// </summary>
        public bool SupportsReply()
        {
            if (comobj is Outlook.MailItem) return true;
            if (comobj is Outlook.MeetingItem) return true;
            return false;
        }
        public bool SupportsPrint()
        {
            return true;
        }

        public bool SupportsCategorize()
        {
            return true;
        }

		/// <summary>
		/// Only mail items with a MAPI item have a sender name; the name is passed through
		/// CleanAddress, so surrounding quotes and spaces are removed.
		/// </summary>
		public virtual string SenderName
		{
			get
			{

                if (comobj is Outlook.MailItem && Safe != null)
                    return CleanAddress(Safe.SenderName);
                else
                    return string.Empty;
            }
		}
		 
		/// <summary>
		/// The SMTP address comes from the MAPI item; non-mail items get an empty string.
		/// </summary>
		public string SenderEmail
		{
			get
			{
                if (comobj is Outlook.MailItem)
                {
                    return Safe.SenderSmtpAddress;
                }
                else
                {
                    return string.Empty;
                }
            }
		}

        /// <summary>
        /// Safe is null for every non-mail item, so To, CC and BCC return an empty string for those
        /// types.
        /// </summary>
        public virtual string To
		{
			get
			{
                if (Safe != null)
                    return CleanAddress(Safe.To);
                return String.Empty;
            }
        }
        public virtual string CC
        {
            get
            {
                if (Safe != null)
                    return CleanAddress(Safe.Cc);
                return String.Empty;
            }
        }
        public virtual string BCC
        {
            get
            {
                if (Safe != null)
                    return CleanAddress(Safe.Bcc);
                return String.Empty;
            }
		}
		/// <summary>
		/// CompanyName, FullName and JobTitle swallow any exception from the property read and
		/// return an empty string instead.
		/// </summary>
		public virtual string CompanyName
		{
			get
			{
			    try 
			    {
                    return StringProp("CompanyName");
                }
                catch
                {
                }
                return String.Empty;
            }
        }
		public virtual string FullName
		{
			get
			{
                try
                {
                    return StringProp("FullName");
                }
                catch
                {
                }
                return String.Empty;
            }
        }
		public virtual string JobTitle
		{
			get
			{
			    try
			    {
                    return StringProp("Jobtitle");
                }
                catch
                {
                }
                return String.Empty;
            }
        }
        /// <summary>
        /// The fallback is passed as Outlook's Normal value, and the result is cast back by number
        /// to the local enum.
        /// </summary>
        public virtual OlImportance Importance
		{
			get
			{
                return (OlImportance)Prop("Importance",(Outlook.OlImportance) OlImportance.olImportanceNormal);
			}
		}

        /// <summary>
        /// The topic is trimmed of leading and trailing whitespace before it is returned.
        /// </summary>
        public virtual string ConversationTopic
        {
            get { return StringProp("ConversationTopic").Trim(); }
        }

		public string EmailAddresses
		{
			get
			{
                throw new NotImplementedException("EmailAddresses not implemented");
            }
		}
		public string ParentFolderName
		{
			get
			{
                throw new NotImplementedException("Parent not implemented");
            }
        }

		public string PhoneNumbers
		{
			get
			{
                throw new NotImplementedException("PhoneNumbers not implemented");
            }
		}
		public string StreetAddresses
		{
			get
			{
                throw new NotImplementedException("StreetAddresses not implemented");
            }
		}

        public virtual bool UnRead
        {
            get { return (bool)Prop("UnRead", false); }
        }

		/// <summary>
		/// Copies the lazily loaded attachment list into a new array, or returns null (not an empty
		/// array) when there are no attachments.
		/// </summary>
		public virtual IAttachment[] Attachments
		{
			get
			{
                AttachmentList atts = this.AttachmentList;
                if (atts != null && atts.Count>0)
                {
                    Attachment[] retatts = new Attachment[atts.Count];
                    int count = 0;
                    foreach (Attachment att in atts)
                        retatts[count++] = att;
                    return retatts;
                }
                return null;
            }
		}
 
        /// <summary>
        /// Reading this forces the attachment list to load; a failed load counts as no attachments.
        /// </summary>
        public virtual bool HasAttachments
        {
            get 
            {
                AttachmentList atts = this.AttachmentList;
                if (atts != null && atts.Count>0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Treats the value as local time. MinValue and MaxValue are returned unchanged so that
        /// they stay recognisable after conversion. For example, 14:00 local at UTC+2 becomes
        /// 12:00.
        /// </summary>
        private static DateTime ToUtc(DateTime local)
        {
            if (local == DateTime.MinValue || local == DateTime.MaxValue)
                return local;
            return local.ToUniversalTime();
        }

        /// <summary>
        /// Built on first access from the item's Attachments property. A missing collection or an
        /// exception leaves the field null, so the next access tries again.
        /// </summary>
        private AttachmentList AttachmentList
        {
            get
            {
                if (m_attachments == null)
                {
                    try
                    {
                        object comobj = Prop("Attachments");
                        if (comobj != null)
                            m_attachments = new AttachmentList(comobj);
                    }
                    catch
                    {
                        m_attachments = null;
                    }
                }
                return m_attachments;
            }
        }

        
        #region IItemActions Members

        /// <summary>
        /// Each action below is forwarded unchanged to the ItemActions helper created in the
        /// constructor.
        /// </summary>
        public void Display(bool modal)
        {
            itemActions.Display(modal);
        }

        public void Copy(Folder folder)
        {
            itemActions.Copy(folder);
        }

        public void Move(Folder folder)
        {
            itemActions.Move(folder);
        }

        public void Delete(bool fPermanent)
        {
            itemActions.Delete(fPermanent);
        }

        public void Forward()
        {
            itemActions.Forward();
        }

        public void Reply()
        {
            itemActions.Reply();
        }

        public void ReplyAll()
        {
            itemActions.ReplyAll();
        }

        public void Print()
        {
            itemActions.Print();
        }

        public void Categorize()
        {
            itemActions.Categorize();
        }

        /// <summary>
        /// The out parameters are preset to empty strings so they are assigned even when there is
        /// no attachment collection.
        /// </summary>
        public int AttachmentInfo(out string namelist, out string filelist, out string extlist)
        {
            namelist = filelist = extlist = string.Empty;
            AttachmentList attachments = this.AttachmentList;
            if (attachments != null)
                return attachments.AttachmentInfo(out namelist, out filelist, out extlist);
            return 0;
        }

        /// <summary>
        /// Saving works only through the MAPI item of a mail item; any other type is logged as an
        /// error and reports false.
        /// </summary>
        public bool SaveToFile(string filename)
        {
            if (comobj is Outlook.MailItem)
            {
                return Safe.SaveToFile(filename);
            }
            else
            {
                Log.Error("Item could nto be saved: {0}",GetType().ToString());
                return false;
            }
        }

        #endregion

        /// <summary>
        /// For mail items, resolves the MAPI item once from StoreID (itself cached from the parent
        /// folder) and EntryID. For any other item type it returns null.
        /// </summary>
        protected MapiLib.MapiItem Safe
        {
            get
            {
                if (comobj is Outlook.MailItem)
                {
                    if (mapiItem==null)
                        mapiItem = MapiLib.MapiSession.CurrentSession.GetItemFromId(StoreID, EntryID);
                    return mapiItem;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// The subject is used as the display text, for example in the actions' debug log lines.
        /// </summary>
        public override string ToString()
		{
		    return Subject;
		}

        #region Utility
        /// <summary>
        /// Returns an empty string for null, and otherwise removes every single quote and trims, so
        /// "'Sales Team' " becomes "Sales Team".
        /// </summary>
        public static string CleanAddress(string address)
        {
            try
            {
                if (address == null)
                    return string.Empty;
                return address.Replace("'", "").Trim();
            }
            catch (Exception)
            {
                return address;
            }
        }
        #endregion
    }

    /// <summary>
    /// Operations an item supports; the Supports* methods tell callers which of the actions apply.
    /// </summary>
    public interface IItemActions
	{
		bool SupportsCopy();
		bool SupportsDelete();
		bool SupportsMove();
        bool SupportsReply();
		bool SupportsPrint();
		bool SupportsCategorize();

		void Display(bool modal);
		void Copy(Folder folder);
		void Move(Folder folder);
		void Delete(bool fPermanent);
		void Forward();
		void Reply();
		void ReplyAll();
		void Print();
		void Categorize();

        bool SaveToFile(string filename);
	}

	/// <summary>
	/// Runs Outlook item methods by name against the item COM object it is given.
	/// </summary>
	public class ItemActions : COMObject, IItemActions
	{
		#region Constructor
        public ItemActions(Object item): base(item)
        {
		}
		#endregion

		#region IItemActions Members
		
		public bool SupportsCopy()
		{
			return true;
		}

		public bool SupportsDelete()
		{
			return true;
		}

		public bool SupportsMove()
		{
			return true;
		}
        /// <summary>
        /// Same rule as Item.SupportsReply: only mail and meeting items can be replied to.
        /// </summary>
        public bool SupportsReply()
        {
            if (comobj is Outlook.MailItem) return true;
            if (comobj is Outlook.MeetingItem) return true;
            return false;
        }

		public bool SupportsPrint()
		{
			return true;
		}

		public bool SupportsCategorize()
		{
			return true;
		}

		/// <summary>
		/// The modal flag is passed straight to Outlook's Display.
		/// </summary>
		public void Display(bool modal)
		{
            Method("Display", modal);
		}

		/// <summary>
		/// Outlook's Copy places a duplicate in the same folder, so the duplicate is then moved
		/// into the target and its wrapper disposed. A null folder does nothing.
		/// </summary>
		public void Copy(Folder folder)
		{
			if (folder != null)
			{
				Log.Debug("ItemCopy {0} to {1}", this.ToString(), folder.Name);
                Item copy = new Item(Method("Copy"));
                using (copy)
                {
                    copy.Move(folder);
                }
			}
		}

		/// <summary>
		/// Passes the raw Outlook folder object to Outlook's Move; a null folder does nothing.
		/// </summary>
		public void Move(Folder folder)
		{
			if (folder != null)
			{
				Log.Debug("ItemMove {0} to {1}", this.ToString(), folder.Name);
                // move it to the folder
                Method("Move", folder.olFolder);
			}
		}

		/// <summary>
		/// A permanent delete goes through the MAPI item, found from the parent folder's store ID
		/// and the item's entry ID; with no parent folder it falls back to Outlook's Delete. A
		/// non-permanent delete always uses Outlook's Delete. Both folder wrappers are disposed in
		/// finally blocks, so they are released even if the delete throws.
		/// </summary>
		public void Delete(bool fPermanent)
		{
			// Delete the item
			Log.Debug("ItemDelete {0}", this.ToString());
			Folder folder = this.Folder;
            try
            {
                Folder deleteditems = NameSpace.Current.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderDeletedItems);
                try
			    {
                    if (fPermanent)
                    {
                        MapiLib.MapiSession mapisession = MapiLib.MapiSession.CurrentSession;
                        string itemid = (string)Method("EntryID");
                        Outlook.MAPIFolder folderobj = (Outlook.MAPIFolder)Method("Parent");
                        if (folderobj != null)
                        {
                            string storeid = folderobj.StoreID;
                            // Releases the parent folder's COM reference as soon as its store ID
                            // has been read, before the MAPI delete runs.
                            if (System.Runtime.InteropServices.Marshal.IsComObject(folderobj))
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(folderobj);
                            using (MapiLib.MapiItem mapiitem = mapisession.GetItemFromId(storeid, itemid))
                                mapiitem.Delete();
                        }
                        else
                            Method("Delete");
                    }
                    else
                        Method("Delete");
                }
                finally
                {
				    if (deleteditems != null) deleteditems.Dispose();                   
                }
			}
            finally
            {
                if (folder != null) folder.Dispose();
            }

		}
		/// <summary>
		/// Outlook's Forward returns a new item, which is shown without blocking and then has its
		/// wrapper disposed. Reply and ReplyAll below follow the same pattern.
		/// </summary>
		public void Forward()
		{
			Log.Debug("ItemForward {0}", this.ToString());
            Item forward = new Item(Method("Forward"));
            try
            {
                forward.Display(false);
            }
            finally
            {
                if (forward != null) forward.Dispose();
            }
		}

		public void Reply()
		{
			Log.Debug("ItemReply {0}", this.ToString());
            Item reply = new Item(Method("Reply"));
            try
            {
                reply.Display(false);
            }
            finally
            {
                if (reply != null) reply.Dispose();
            }
		}

		public void ReplyAll()
		{
			Log.Debug("ItemReplyAll {0}", this.ToString());
            Item reply = new Item(Method("ReplyAll"));
            try
            {
                reply.Display(false);
            }
            finally
            {
                if (reply != null) reply.Dispose();
            }
		}

        /// <summary>
        /// Builds a temporary Item on the same COM object so it can use Item's MAPI-based save, and
        /// disposes that Item afterwards.
        /// </summary>
        public bool SaveToFile(string filename)
        {
            using (Item item = new Item(comobj))
            {
                return item.SaveToFile(filename);
            }
        }

        /// <summary>
		/// Print the item
		/// </summary>
		public void Print()
		{
			// Printing failures are logged and not passed on to the caller.
			Log.Debug("ItemPrint {0}", this.ToString());
			try
			{
				Method("PrintOut");
			}
			catch
			{
                Log.Error("Could not print item");
			}
		}

		/// <summary>
		/// Add categories to item
		/// </summary>
		public void Categorize()
		{
			// Save runs after the categories dialog so that the chosen categories are stored on
			// the item; any failure is logged only.
			Log.Debug("ItemCategorize {0}", this.ToString());
			try
			{
				Method("ShowCategoriesDialog");
                Method("Save");
			}
			catch
			{
                Log.Error("Could not categorize item");
			}
		}
		#endregion

        #region Properties
        /// <summary>
        /// Returns a new Folder wrapper on every read, or null if the item has no parent; the
        /// caller owns it, as Delete shows by disposing it.
        /// </summary>
        private Folder Folder
		{
			get
			{
                Object folderobj = Method("Parent");
                if (folderobj != null)
                {
                    return new Folder((Outlook.MAPIFolder)folderobj);
                }
                return null;
            }
        }
        #endregion
	}
}
