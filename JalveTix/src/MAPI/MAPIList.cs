/*
 * Exposes the items of one folder, identified by store and entry ids, as an enumerable collection
 * of MAPIItem snapshots. Opening the Outlook folder and building the Properties column list are
 * deferred to SetupFolder, which runs on the first Count or enumeration. Each enumerator wraps a
 * MAPITableEnumerator that reads raw rows in batches, optionally filtered by modification time,
 * and turns every row into a MAPIItem sharing the list's namespace, column map and folder name.
 * Dispose releases the Outlook item list and folder.
 */
using JalveTix.Objects;
using System;
using System.Collections;
using System.Windows.Forms;
using Rennonor.Exceptions;
using Rennonor.Diagnostics;


namespace JalveTix.MAPI
{
	public class MAPIList : ICollection, IDisposable
	{
        private bool disposed = false;
		private NameSpace nsObj;
		private string storeId;
		private string entryId;
		private Folder folder = null;
		private ItemList itemList = null;
		private Properties props; 
        private string parentFolderName = null;
        DateTime filterUtc = DateTime.MinValue;


		/// <summary>
		/// Null ids are rejected up front; nsObj is stored unchecked and first used when the folder
		/// is opened.
		/// </summary>
		public MAPIList(NameSpace nsObj, string storeid, string entryid)
		{
            if (entryid == null || storeid == null)
                throw new System.ArgumentException("storeid and entryid cannot be null");
			entryId = entryid;
			storeId = storeid;
			this.nsObj = nsObj;
		}


        #region IDisposable Support

        /// <summary>
        /// Standard dispose method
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
        /// Dispose of resources managed and unmanaged.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this.disposed = true;
                if (disposing)
                {
				}

				// Runs from both Dispose and the finalizer; the disposed flag turns later calls
				// into no-ops.
				CleanupFolder();
			}
		}

        /// <summary>
        /// Finalizer
        /// </summary>
        ~MAPIList()
        {
            lock (this)
            {
                Dispose(false);
            }
        }

        #endregion

        internal Properties Props
		{
			get {return props;}
		}

		/// <summary>
		/// Both Props and Items stay null until SetupFolder has run.
		/// </summary>
		internal ItemList Items
		{
			get {return itemList;}
		}

        /// <summary>
        /// DateTime.MinValue means no filter. The value is read when an enumerator is created or
        /// reset, so it must be set before GetEnumerator to take effect.
        /// </summary>
        public DateTime FilterUtc
        {
            set { filterUtc = (value > DateTime.MinValue ? value : DateTime.MinValue); }
        }

		#region ICollection Members

		public bool IsSynchronized
		{
			get {return false;}
		}

		public int Count
		{
			get
			{	
				// Count comes from the Outlook folder's item list, so it ignores FilterUtc and can
				// differ from the number of items enumerated.
				SetupFolder();
				return Items.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			// The same MAPIItems the enumeration yields.
			foreach (MAPIItem item in this)
				array.SetValue(item, index++);
		}

		public object SyncRoot
		{
			get {return Items;}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new MAPIListEnumerator(this);
		}

		#endregion

		//For efficiency do the axtual initialisation only when they are needed i.e. on 
		//assessing a ienumerator for the collection of items.
		internal void SetupFolder()
		{
			// After CleanupFolder sets folder to null, a later call reopens the folder and
			// rebuilds props.
			if(folder==null)
			{
				folder = nsObj.GetFolderFromID(entryId,storeId);
				
				itemList = folder.Items;
				parentFolderName = folder.FullName;
				props = new Properties(folder.StoreID, folder.EntryID);
				// Add order fixes the column positions: the seven common columns take indexes 0 to
				// 6 (entryId 0 through messageClass 6) and the type-specific ones follow; a named
				// property whose lookup failed is skipped, moving each later index down by one.
				props.Add("entryId");
                props.Add("entryIdFromTable");
				props.Add("storeEntryId");
				props.Add("creationTime");
				props.Add("modificationTime");
				props.Add("deliveryTime");
                props.Add("messageClass");
                // Contact folders add contact fields, calendar folders the start time, and every
                // other folder the mail address fields; MAPIItem gets defaults for any column not
                // added here.
                switch ((OlItemType) folder.DefaultItemType)
				{
					case OlItemType.olContactItem:
						props.Add("displayName");
						props.Add("companyName");
						props.Add("title");
						props.Add("emailAddress1");
						props.Add("emailAddress2");
						props.Add("emailAddress3");
						props.Add("workPhone");
						props.Add("homePhone");
						props.Add("cellPhone");
						props.Add("workAddress");
						props.Add("homeAddress");
						props.Add("otherAddress");
                        break;
                    case OlItemType.olAppointmentItem:
                        props.Add("startTime");
						break;
					default:
						props.Add("to");
						props.Add("cc");
						props.Add("bcc");
						props.Add("sender");
						props.Add("senderEmail");
						break;
				}
				props.Add("subject");
				props.Add("hasAttachments");
				props.Add("categories");
				props.Add("importance");
				props.Add("size");
			}
		}

		internal void CleanupFolder()
		{
			if(itemList!=null)
			{
				itemList.Dispose();
				itemList = null;
			}
			if(folder!=null)
			{
				folder.Dispose();
				folder = null;
			}
		}
		

        #region MAPIListEnumerator
		/// <summary>
		/// Disposing it disposes only its table enumerator; the list's folder stays open.
		/// </summary>
		private class MAPIListEnumerator : IEnumerator, IDisposable
		{
            #region IDisposable Members
            private bool disposed = false;

            public void Dispose()
            {
                lock (this)
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    this.disposed = true;
                    if (disposing)
                    {
                    }
                    if (mapiTableEnumerator != null)
                    {
                        mapiTableEnumerator.Dispose();
                        mapiTableEnumerator = null;
                    }
                }
            }

            ~MAPIListEnumerator()
            {
                lock (this)
                {
                    Dispose(false);
                }
            }

            #endregion

			private object current;
			private MAPIList outer = null;
			private MAPITableEnumerator mapiTableEnumerator = null;
 
			public MAPIListEnumerator(MAPIList outer)
			{
				this.outer = outer;
				this.Reset();
			}

			#region IEnumerator Members

            public void Reset()
            {
				outer.SetupFolder();
				// Each Reset builds a new table enumerator from the current filter, and disposes
				// the previous one.
				if (mapiTableEnumerator != null)
					mapiTableEnumerator.Dispose();
				// Uses the folder's own store and entry ids and the filter value current at this
				// moment.
				mapiTableEnumerator = new MAPITableEnumerator(outer.folder.Name,
					outer.folder.StoreID, outer.folder.EntryID, outer.Props, outer.filterUtc);
				mapiTableEnumerator.Reset();
            }
        
			public object Current
			{
				get { return current; }
			}

			public bool MoveNext()
			{
				bool hasMoreData = mapiTableEnumerator.MoveNext();
				if (hasMoreData)
					current = new MAPIItem(outer.nsObj, mapiTableEnumerator.Current, outer.Props, outer.parentFolderName);
				else
					current = null;
				return hasMoreData;
            }

        #endregion
		}
		#endregion

    }

	/// <summary>
	/// Keeps the folder name alongside the message and inner exception.
	/// </summary>
	public class MAPIListException : RennonorException
    {
        private string folderName;

        public MAPIListException(string folderName, string msg, Exception inner)
            : base(msg, inner)
        {

            this.folderName = folderName;
        }
    }

}
