/*
 * Builds a read-only snapshot of one item from one row of a MAPI table, using a Properties column
 * map to pull each value by name. The constructor reads timestamps and address fields according to
 * the message class and caches every value except the body. The body is fetched on first access,
 * first through the current MapiLib session and then through the Outlook namespace, and is cached
 * afterwards. Attachment details are read fresh on each call by reopening the item through the
 * session with the stored store and entry ids.
 */
using System;
using OlItemType = Microsoft.Office.Interop.Outlook.OlItemType;
using Rennonor.Diagnostics;
using Rennonor.Exceptions;
using Rennonor.Timers;
using JalveTix.Objects;

namespace JalveTix.MAPI
{
    public class MAPIItem : IItem
    {
        /// <summary>
        /// Outlook namespace, used only as the fallback source in Body.
        /// </summary>
        private NameSpace _nsObj;
        private string _entryId;
        private string _storeEntryId;
        private string _messageClass;
        private DateTime _creationTimeUtc;
        private DateTime _modificationTimeUtc;
        private DateTime _displayTimeUtc;
        private DateTime _deliveryTimeUtc;
        private string _to;
        private string _cc;
        private string _bcc;
        private string _sender;
        private string _senderEmail;
        private bool _hasAttachments;
        private string _subject;
        private string _body;
        private string _displayName;
        private string _companyName;
        private string _title;
        private int _importance;
        private string _parent;
        private int _size;
        private string[] _categories;
        /// <summary>
        /// Three slots each, filled in a fixed order; Combine drops the empty ones.
        /// </summary>
        private string[] _emailAddrs;
        private string[] _phoneNumbers;
        private string[] _streetAddresses;


        /// <summary>
        /// Any exception inside is logged and swallowed, so a failing row still yields an object;
        /// fields not yet reached keep their defaults (null strings, DateTime.MinValue, zero,
        /// false).
        /// </summary>
        public MAPIItem(NameSpace nsObj, object MAPIRow, Properties props, string parentName)
        {
            try
            {
                _nsObj = nsObj;
                _parent = parentName;
                
                // MAPIRow must be an object[] whose positions match the columns registered in
                // props; otherwise the cast throws and is caught below.
                object[] fields = (object[])MAPIRow;
                _entryId = props.ExtractStringFromTable("entryIdFromTable", ref fields);
                // The Extract helpers return "" rather than null for a missing column, so it is
                // the length check that triggers the fallback to the "entryId" column.
                if (_entryId == null || _entryId.Length == 0) _entryId = props.ExtractStringFromTable("entryId", ref fields);
                _storeEntryId = props.ExtractStringFromTable("storeEntryId", ref fields);
                _messageClass = props.ExtractStringFromTable("messageClass", ref fields);


                // Message classes are matched exactly; anything else, including an empty class, is
                // handled as mail.
                OlItemType type = MessageClassToItemType(_messageClass); 
                switch (type)
                { 
                    case OlItemType.olMailItem: 
                        _creationTimeUtc = props.ExtractDateFromTable("creationTime", ref fields);
                        // SetDateTime replaces a missing (MinValue) date with the creation time;
                        // e.g. with no delivery column, delivery equals creation.
                        _deliveryTimeUtc = SetDateTime(props.ExtractDateFromTable("deliveryTime", ref fields),_creationTimeUtc);
                        _modificationTimeUtc = SetDateTime(props.ExtractDateFromTable("modificationTime", ref fields), _creationTimeUtc);

                        // For mail, creation time is overwritten with delivery time, so
                        // CreationTimeUtc and DisplayTimeUtc both report arrival, or the original
                        // creation time when delivery was missing.
                        _creationTimeUtc = _deliveryTimeUtc;
                        _displayTimeUtc = _deliveryTimeUtc;
                        break;
                    case OlItemType.olAppointmentItem:
                        _creationTimeUtc = props.ExtractDateFromTable("creationTime", ref fields);
                        _deliveryTimeUtc = SetDateTime(props.ExtractDateFromTable("deliveryTime", ref fields), _creationTimeUtc);
                        _modificationTimeUtc = SetDateTime(props.ExtractDateFromTable("modificationTime", ref fields), _creationTimeUtc);
                        // Appointments display their start time, falling back to creation time
                        // when the start column is absent, for example when its named-property
                        // lookup failed.
                        _displayTimeUtc = SetDateTime(props.ExtractDateFromTable("startTime", ref fields), _creationTimeUtc);
                        break;
                    default:
                        _creationTimeUtc = props.ExtractDateFromTable("creationTime", ref fields);
                        _deliveryTimeUtc = SetDateTime(props.ExtractDateFromTable("deliveryTime", ref fields), _creationTimeUtc);
                        _modificationTimeUtc = SetDateTime(props.ExtractDateFromTable("modificationTime", ref fields), _creationTimeUtc);
                        // Other types display the modification time.
                        _displayTimeUtc = _modificationTimeUtc;
                        break;
                }

                // Address fields are read only for mail types; other types get empty strings even
                // when the columns exist.
                if (type == OlItemType.olMailItem)
                {
                    _to = props.ExtractStringFromTable("to", ref fields);
                    _cc = props.ExtractStringFromTable("cc", ref fields);
                    _bcc = props.ExtractStringFromTable("bcc", ref fields);
                    _sender = props.ExtractStringFromTable("sender", ref fields);
                    _senderEmail = props.ExtractStringFromTable("senderEmail", ref fields);
                }
                else
                {
                    _to = string.Empty;
                    _cc = string.Empty;
                    _bcc = string.Empty;
                    _sender = string.Empty;
                    _senderEmail = string.Empty;
                }
                _hasAttachments = props.ExtractBoolFromTable("hasAttachments", ref fields);
                _subject = props.ExtractStringFromTable("subject", ref fields);
                _title = props.ExtractStringFromTable("title", ref fields);
                _displayName = props.ExtractStringFromTable("displayName", ref fields);
                _companyName = props.ExtractStringFromTable("companyName", ref fields);
                // An absent or non-integer importance column yields 0, which Importance maps to
                // Low.
                _importance = props.ExtractIntFromTable("importance", ref fields);
                _size = props.ExtractIntFromTable("size", ref fields);
                _categories = props.ExtractStringArrayFromTable("categories", ref fields);
                // null marks the body as not yet fetched.
                _body = null;
                _emailAddrs = new string[3];
                _emailAddrs[0] = props.ExtractStringFromTable("emailAddress1", ref fields);
                _emailAddrs[1] = props.ExtractStringFromTable("emailAddress2", ref fields);
                _emailAddrs[2] = props.ExtractStringFromTable("emailAddress3", ref fields);
                _phoneNumbers = new string[3];
                _phoneNumbers[0] = props.ExtractStringFromTable("workPhone", ref fields);
                _phoneNumbers[1] = props.ExtractStringFromTable("cellPhone", ref fields);
                _phoneNumbers[2] = props.ExtractStringFromTable("homePhone", ref fields);
                _streetAddresses = new string[3];
                _streetAddresses[0] = props.ExtractStringFromTable("homeAddress", ref fields);
                _streetAddresses[1] = props.ExtractStringFromTable("workAddress", ref fields);
                _streetAddresses[2] = props.ExtractStringFromTable("otherAddress", ref fields);

            }
            catch(Exception ex)
            {
                Log.Debug("Exception constructing mapiitem {0}", ex.Message);
            }
        }

		#region IItem Members
		
		public string EntryID
		{
			get { return _entryId; }
		}

		public string StoreID
		{
			get { return _storeEntryId; }
		}

		public string MessageClass
		{
			get { return _messageClass; }
		}

        public string ParentFolderName
        {
            get { return _parent; }
        }

		public DateTime LastModificationTimeUtc
		{
			get { return _modificationTimeUtc; }
		}

		public DateTime CreationTimeUtc
		{
			get { return _creationTimeUtc; }
		}

		public DateTime DisplayTimeUtc
		{
			get { return _displayTimeUtc; }
		}


		public DateTime SentOnUtc
		{
			get { return _deliveryTimeUtc; }
		}

		public string Subject
		{
			get
			{ 
				return _subject;
			}
		}

		public string Body
		{
			get
			{
                // Once _body is non-null it is never fetched again, so an empty string from a
                // failed lookup is cached as well.
                if (_body == null)
                {
                    MapiLib.MapiSession session = MapiLib.MapiSession.CurrentSession;
                    // This lookup takes the store id first; exceptions from it are not caught here
                    // and reach the caller.
                    using (MapiLib.MapiItem mapiItem = session.GetItemFromId(_storeEntryId, _entryId))
                    {
                        if (mapiItem != null)
                        {
                            _body = mapiItem.Body;
                            // A found item with no body caches "", which also skips the Outlook
                            // fallback below.
                            if (_body == null) _body = "";
                        }
                    }

                    // Reached only when the MapiLib session returned no item.
                    if (_body == null)
                    {
                        Log.Debug("Fetching body from outlook");
					    Item item=null;
					    try
					    {
						    // The Outlook call takes the entry id first, the reverse order of the
						    // MapiLib call above.
						    using(item = _nsObj.GetItemFromID(_entryId,_storeEntryId))
						    {
							    if(item!=null)
							    {
								    Log.Debug("Outlook fetched what mapi could not");
								    _body = item.Body;
                                    if (_body == null)
                                    {
                                        Log.Debug("fetched null item body");
                                        _body = "";
                                    }

                                }
							    else
							    {
								    Log.Debug("Could not fetch body for {0}:{1}.", _entryId, _storeEntryId);
								    _body = "";
							    }
						    }
					    }
					    catch(System.Runtime.InteropServices.COMException e)
					    {
						    // Only a NetworkException is rethrown, leaving _body null so a later
						    // access retries; any other COM error caches an empty body.
						    COMException cex = COMException.GetException("Error fetching item body", e);
						    if(cex is NetworkException)
							    throw cex;
						    _body="";
					    }
                    }
				}
				return _body; 
			}
		}

		public int Size
		{
			get { return _size; }
		}

		public string Categories
		{
			get 
			{ 
				string cats = ""; 
				// Null categories give ""; e.g. {"Red","Blue"} gives "Red Blue".
				for(int i=0;_categories!=null && i<_categories.Length;i++)
				{
					if(i>0) cats += " ";
					cats += _categories[i];
				}
				return cats;
			}
		}

		public string SenderName
		{
			get { return Item.CleanAddress(_sender) ; }
		}

		public string SenderEmail
		{
			get { return _senderEmail; }
		}

		public string To
		{
			get { return Item.CleanAddress(_to); }
		}

		public string CC
		{
			get { return Item.CleanAddress(_cc); }
		}

		public string BCC
		{
			get { return Item.CleanAddress(_bcc); }
		}
		
		public string CompanyName
		{
			get { return _companyName; }
		}

        public string FullName
        {
            get { return _displayName; }
        }

        public string JobTitle
        {
            get { return _title; }
        }

        public string EmailAddresses
        {
            get {return Combine(_emailAddrs);}
        }

        public string PhoneNumbers
        {
            get { return Combine(_phoneNumbers); }
        }

        public string StreetAddresses
        {
            get { return Combine(_streetAddresses); }
        }

        public OlImportance Importance
		{
			get 
			{
				// Any value outside 0 to 2 falls back to Normal.
				switch(_importance)
				{
					case 0:
						return OlImportance.olImportanceLow;
					case 1:
						return OlImportance.olImportanceNormal;
					case 2:
						return OlImportance.olImportanceHigh;
					default:
						return OlImportance.olImportanceNormal;
				}
			}
		}

		public bool HasAttachments
		{
			get { return _hasAttachments; }
		}

		/// <summary>
		/// Returns the number of non-null attachments and three space-separated lists of their
		/// non-empty names, file names and extensions; e.g. two attachments named "a" and "b" give
		/// 2 and namelist "a b". The count is 0 and the lists are empty when the item or its
		/// attachment array cannot be obtained.
		/// </summary>
		public int AttachmentInfo(out string namelist, out string filelist, out string extlist)
		{
			int count = 0;
			namelist = filelist = extlist = string.Empty;
			// The cached hasAttachments flag short-circuits before any MAPI call, so a false flag
			// returns 0 without opening the item.
			if (!HasAttachments)
				return 0;

			MapiLib.MapiSession session = MapiLib.MapiSession.CurrentSession;
			using (MapiLib.MapiItem mapiItem = session.GetItemFromId(this.StoreID, this.EntryID))
			{
				if (mapiItem != null)
				{
					MapiLib.MapiAttachment[] attachments = mapiItem[32];
					if (attachments == null)
						return 0;

					foreach (MapiLib.MapiAttachment att in attachments)
					{
						if (att != null)
						{
							string s = att.Name;
							if (s != null && s.Length > 0)
							{
								if (namelist.Length > 0)
									namelist += " ";
								namelist += s;
							}
							s = att.Filename;
							if (s != null && s.Length > 0)
							{
								if (filelist.Length > 0)
									filelist += " ";
								filelist += s;
							}
							s = att.Extension;
							if (s != null && s.Length > 0)
							{
								if (extlist.Length > 0)
									extlist += " ";
								extlist += s;
							}
							// Counted even when all three strings are empty, so the count can
							// exceed the number of entries in any list.
							count++;
						}
					}
				}
			}

			return count;
		}

		/// <summary>
		/// Returns null both when there are no attachments and on any failure, including a missing
		/// item, whose indexer access then throws and is caught. Each attachment is wrapped in a
		/// MAPIAttachment, which reads its body at once when PrefetchBodies is set.
		/// </summary>
		public IAttachment[] Attachments
		{
			get
			{
                try
                {

					using (MapiLib.MapiItem mapiItem = MapiLib.MapiSession.CurrentSession.GetItemFromId(this.StoreID, this.EntryID))
					{
						MapiLib.MapiAttachment[] attachments = mapiItem[32];
						if(attachments.Length > 0)
						{
							MAPIAttachment[] atts = new MAPIAttachment[attachments.Length];
							for(int i=0;i<attachments.Length;i++)
								atts[i] = new MAPIAttachment(attachments[i]);
							return atts;
						}
					}
					return null;
				}
				catch (Exception err)
				{
					Log.Debug("Could not get attachmentlist for item: {0}", err.Message);
					return null;
				}
			}
		}

		#endregion

        /// <summary>
        /// Only exact class strings match; subclasses such as "IPM.Note.X" fall to the default.
        /// </summary>
        private OlItemType MessageClassToItemType(string messageClass)
        {
            switch (messageClass) 
            { 
                case "IPM.Note": 
                    return OlItemType.olMailItem; 
                case "IPM.Appointment": 
                    return OlItemType.olAppointmentItem; 
                case "IPM.Contact": 
                    return OlItemType.olContactItem; 
                case "IPM.DistList": 
                    return OlItemType.olDistributionListItem ; 
                case "IPM.PostItem": 
                    return OlItemType.olPostItem ; 
                case "IPM.Task": 
                    return OlItemType.olTaskItem ; 
                default: 
                    return OlItemType.olMailItem; 
            }  
        }


        /// <summary>
        /// DateTime.MinValue is the value the Extract helpers return for a missing date.
        /// </summary>
        private DateTime SetDateTime(DateTime t, DateTime fallback)
        {
            if (t == DateTime.MinValue)
                return fallback;
            else
                return t;
        }

        /// <summary>
        /// Joins non-empty entries with ";"; e.g. {"555", null, "777"} gives "555;777", and
        /// all-empty input gives "".
        /// </summary>
        private string Combine(string[] strings)
        {
            string ret="";
            foreach (string s in strings)
            {
                if (s!=null && s.Length>0)
                {
                    if(ret.Length>0) ret += ";";
                    ret += s;
                }
            }
            return ret;
        }

	}

}
