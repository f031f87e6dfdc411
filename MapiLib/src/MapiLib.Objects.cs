/*
 * Wraps MAPI folders, items, mails and stores for managed callers, on top of the helpers in
 * MapiLib.Session.cs. The static Module functions act on the unmanaged UM structures: a folder's
 * contents table is positioned, restricted and read into object[] rows, an item's properties,
 * attachments and recipients are read through GetProp and QueryAll, and a mail's fields are
 * written as 8-bit strings before SubmitMessage. MapiSession builds these structures, and Logon
 * must run before any Get...FromId call, since OpenEntry and the store cache both use the session
 * pointer it stores. Each wrapper frees or hands back its structure at most once, from Dispose or
 * its finalizer.
 */
using System;
using System.Text;
using MapiLib;

unsafe internal partial class Module
{
	// Folders

	public static void GoToFirst(UMMapiFolder * c) {
		// Moves the contents table's cursor to its start, so the next GetRows reads from the first
		// row again; the null means the count of rows moved is not wanted.
		int hr = c->m_pContentsTable->SeekRow(BOOKMARK_BEGINNING, 0, null);
		if (hr < 0)
			throw new MapiException("Could not go to the first row", hr);
	}

	/// <summary>Shows only the rows modified at or after the given UTC time.</summary>
	public static void Restrict(UMMapiFolder * c, DateTime modifiedSinceUtc) {
		// The restriction and its one value share a single MAPI buffer, with the value placed
		// right after the struct (res + 1), so one MAPIFreeBuffer frees both.
		_SRestriction * res;
		MAPIAllocateBuffer((uint)(sizeof(_SRestriction) + sizeof(_SPropValue)), (void **)&res);
		res->rt = RES_PROPERTY;
		res->relop = RELOP_GE;
		res->ulPropTag = PR_LAST_MODIFICATION_TIME;
		res->lpProp = (_SPropValue *)(res + 1);
		res->lpProp->ulPropTag = PR_LAST_MODIFICATION_TIME;
		// SpecifyKind makes ToFileTimeUtc take the value as UTC as it stands; a DateTime of kind
		// Local would otherwise be converted first.
		res->lpProp->Value.li = DateTime.SpecifyKind(modifiedSinceUtc, DateTimeKind.Utc).ToFileTimeUtc();
		int hr = c->m_pContentsTable->Restrict(res, 0);
		// Freed before the result is checked, so a failed Restrict does not keep the buffer.
		MAPIFreeBuffer(res);
		if (hr < 0)
			throw new MapiException("Could not restrict the folder", hr);
	}

	/// <summary>The next numRows rows as object[] rows of typed values in column order; none at the end.</summary>
	public static object GetRows(UMMapiFolder * c, int numRows) {
		_SRowSet * rows = null;
		// QueryRows reads up to numRows rows from the cursor and moves the cursor past them; at
		// the end of the table cRows is 0 and Rows gives an empty array.
		int hr = c->m_pContentsTable->QueryRows(numRows, 0, &rows);
		if (hr < 0)
			throw new MapiException("Could not read the folder's rows", hr);
		try {
			return Rows(rows);
		} finally {
			// The row set is freed even when converting a value throws.
			FreeProws(rows);
		}
	}

	// Items

	public static string GetStringProp(UMMapiItem * c, uint ulPropTag) {
		return GetProp(c->m_pMessage, ulPropTag) as string;
	}

	/// <summary>
	/// Reads at most maxAttachments rows of the attachment table; each row becomes a MapiAttachment
	/// tied to this item, whose AttachmentNum can later go to GetAttachmentBody.
	/// </summary>
	public static MapiAttachment[] GetAttachments(UMMapiItem * c, int maxAttachments) {
		IMAPITable * table = null;
		int hr = c->m_pMessage->GetAttachmentTable(0, &table);
		if (hr < 0)
			throw new MapiException("Could not open the attachment table", hr);
		try {
			object[] rows = QueryAll(table, new uint[] { PR_ATTACH_NUM, PR_DISPLAY_NAME_A, PR_ATTACH_LONG_FILENAME_A, PR_ATTACH_SIZE }, maxAttachments);
			MapiAttachment[] attachments = new MapiAttachment[rows.Length];
			for (int i = 0; i < rows.Length; i++) {
				object[] row = (object[])rows[i];
				MapiAttachment attachment = new MapiAttachment(c);
				// ToObject gives null for a missing column, so an attachment without a number
				// falls back to its position: the third row gets 2.
				attachment.AttachmentNum = row[0] is int ? (int)row[0] : i;
				// Name and Filename each fall back to the other, and both are null when the row
				// has neither.
				attachment.Name = (row[1] ?? row[2]) as string;
				attachment.Filename = (row[2] ?? row[1]) as string;
				attachment.Size = row[3] is int ? (int)row[3] : 0;
				attachments[i] = attachment;
			}
			return attachments;
		} finally {
			// The table is released even when QueryAll throws.
			UlRelease(table);
		}
	}

	/// <summary>The attachment's data read as text, or null when it can't be read.</summary>
	public static string GetAttachmentBody(UMMapiItem * c, int attachmentNum) {
		IMAPIProp * attach = null;
		// A failed open gives null rather than an exception, as the summary says.
		if (c->m_pMessage->OpenAttach((uint)attachmentNum, null, 0, &attach) < 0)
			return null;
		try {
			_SPropValue * p = null;
			if (HrGetOneProp(attach, PR_ATTACH_DATA_BIN, &p) < 0)
				return null;
			// The bytes are copied into managed memory before the MAPI buffer is freed, since p
			// points into that buffer.
			byte[] data = new byte[p->Value.bin.cb];
			System.Runtime.InteropServices.Marshal.Copy((IntPtr)p->Value.bin.lpb, data, 0, data.Length);
			MAPIFreeBuffer(p);
			return Encoding.Default.GetString(data);
		} finally {
			// Runs on every path after a successful open, including the early null return when the
			// data property is missing.
			UlRelease(attach);
		}
	}

	/// <summary>Deletes the item from its folder for good, not into Deleted Items.</summary>
	public static void DeleteFromFolder(UMMapiItem * c) {
		// ToObject returns binary ids as hex strings, so both ids can go straight to OpenEntry.
		string parent = GetProp(c->m_pMessage, PR_PARENT_ENTRYID) as string;
		string store = GetProp(c->m_pMessage, PR_STORE_ENTRYID) as string;
		if (parent == null || store == null)
			throw new MapiException("The item has no folder");
		// OpenEntry throws when the parent id names something that is not a folder.
		IMAPIFolder * folder = (IMAPIFolder *)OpenEntry(c->m_pSession, store, parent, MAPI_FOLDER);
		try {
			// Uses the item's own entry id, stored by GetItemFromId.
			int hr = folder->DeleteMessage(c->m_pEntryId->m_cbEntryID, c->m_pEntryId->m_lpEntryID);
			if (hr < 0)
				throw new MapiException("Could not delete the item", hr);
		} finally {
			UlRelease(folder);
		}
	}

	// Mail

	internal static void SetString(IMessage * pMessage, uint ulPropTag, string value) {
		// A null value is written as an empty string; the trailing NUL is added because lpszA is
		// read as a C string.
		byte[] bytes = Encoding.Default.GetBytes((value ?? string.Empty) + "\0");
		_SPropValue * p;
		// One buffer holds the value struct and then its text (p + 1); for "Hi" that is
		// sizeof(_SPropValue) plus 3 bytes.
		MAPIAllocateBuffer((uint)(sizeof(_SPropValue) + bytes.Length), (void **)&p);
		p->ulPropTag = ulPropTag;
		p->Value.lpszA = (sbyte *)(p + 1);
		System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)p->Value.lpszA, bytes.Length);
		int hr = pMessage->SetProps(1, p, null);
		// Freed before the check so a failed SetProps does not keep the buffer.
		MAPIFreeBuffer(p);
		if (hr < 0)
			throw new MapiException("Could not set a property of the message", hr);
	}

	public static void Send(UMMapiMail * c) {
		int hr = c->m_pMessage->SubmitMessage(0);
		if (hr < 0)
			throw new MapiException("Could not send the message", hr);
	}
}

namespace MapiLib
{
	public partial class MapiSession
	{
		unsafe public MapiSession()
		{
			// The store cache's session is null until Logon sets it.
			m_UMMapiSession = Module.InitSession((UMMapiSession *)Module.@new((uint)sizeof(UMMapiSession)));
			m_UMMapiSession->m_pStoreCache = Module.InitStoreCache((UMMapiStoreCache *)Module.@new((uint)sizeof(UMMapiStoreCache)), null);
		}

		unsafe public void Logon()
		{
			// MAPIInitialize comes before the logon; when the logon fails it is undone right away,
			// so Logoff's MAPIUninitialize only pairs with a successful Logon.
			int hr = Module.MAPIInitialize(null);
			if (hr < 0)
				throw new MapiException("MAPIInitialize failed", hr, null);
			IMAPISession * pSession = null;
			// MAPI_EXTENDED | MAPI_USE_DEFAULT: the default profile.
			hr = Module.MAPILogonEx(0, null, null, 0x20u | 0x1u, &pSession);
			if (hr < 0) {
				Module.MAPIUninitialize();
				throw new MapiException("MAPILogonEx failed", hr, null);
			}
			// The same session pointer is kept twice, because the store cache opens stores through
			// its own copy.
			m_UMMapiSession->m_pSession = pSession;
			m_UMMapiSession->m_pStoreCache->m_pSession = pSession;
		}

		unsafe public MapiItem GetItemFromId(string storeId, string entryId)
		{
			// m_pEntryId is cleared before the open so the struct holds no stray pointer; if
			// OpenEntry throws, the struct is deleted before the exception goes on.
			UMMapiItem * item = (UMMapiItem *)Module.@new((uint)sizeof(UMMapiItem));
			item->m_pEntryId = null;
			item->m_pSession = m_UMMapiSession;
			try {
				item->m_pMessage = (IMessage *)Module.OpenEntry(m_UMMapiSession, storeId, entryId, Module.MAPI_MESSAGE);
			} catch {
				Module.@delete(item);
				throw;
			}
			// The entry id is kept for DeleteFromFolder.
			item->m_pEntryId = Module.NewEntryId(entryId);
			return new MapiItem(item);
		}

		unsafe public MapiFolder GetFolderFromId(string storeId, string entryId)
		{
			IMAPIFolder * pFolder = (IMAPIFolder *)Module.OpenEntry(m_UMMapiSession, storeId, entryId, Module.MAPI_FOLDER);
			UMMapiFolder * folder = Module.InitFolder((UMMapiFolder *)Module.@new((uint)sizeof(UMMapiFolder)), pFolder);
			IMAPITable * table = null;
			int hr = pFolder->GetContentsTable(0, &table);
			if (hr < 0) {
				// The folder struct is deleted before throwing, so a failed contents table leaves
				// no MapiFolder behind.
				Module.DeleteFolder(folder, 1u);
				throw new MapiException("Could not open the folder's contents", hr);
			}
			// GoToFirst, Restrict, GetRows and Fields all work on this table.
			folder->m_pContentsTable = table;
			return new MapiFolder(folder);
		}

		unsafe public MapiStore GetStoreFromId(string storeId)
		{
			UMMapiEntryId * id = Module.NewEntryId(storeId);
			try {
				// OpenStore receives the raw bytes; the temporary entry id struct is freed whether
				// it succeeds or throws.
				return new MapiStore(Module.OpenStore(m_UMMapiSession, id->m_cbEntryID, id->m_lpEntryID));
			} finally {
				Module.DeleteEntryId(id, 1u);
			}
		}

		/// <summary>The id of a named property in the store, in the upper 16 bits; 0 when it has none.</summary>
		unsafe public uint LookupNamedProperty(string storeId, MapiNamedProperty prop)
		{
			// PSETID_Address, PS_PUBLIC_STRINGS and PSETID_Appointment, with the ids of the properties.
			Guid set = prop == MapiNamedProperty.Keywords ? new Guid("00020329-0000-0000-C000-000000000046")
				: prop == MapiNamedProperty.AppointmentStartWhole ? new Guid("00062002-0000-0000-C000-000000000046")
				: new Guid("00062004-0000-0000-C000-000000000046");
			// Indexed by the enum's integer value, so the order here must follow
			// MapiNamedProperty's.
			int[] ids = { 0x8083, 0x8093, 0x80A3, 0x801A, 0x801B, 0x801C, 0, 0x820D };
			byte[] g = set.ToByteArray();
			// Pinning keeps the GUID bytes and the name's characters in place while MAPI reads
			// them through raw pointers.
			fixed (byte * guid = g)
			fixed (char * keywords = "Keywords") {
				_MAPINAMEID name;
				name.lpguid = (_GUID *)guid;
				// Kind 1 looks a property up by its string name (lpwstrName), 0 by its numeric id
				// (lID).
				name.ulKind = prop == MapiNamedProperty.Keywords ? 1u : 0u;
				name.lID = ids[(int)prop];
				name.lpwstrName = (ushort *)keywords;
				_MAPINAMEID * pName = &name;
				MapiStore store = GetStoreFromId(storeId);
				_SPropTagArray * tags = null;
				try {
					// MAPI_CREATE has the store assign an id when the name has none yet.
					int hr = store.get_UMStore()->m_pStore->GetIDsFromNames(1, &pName, 0x2u /* MAPI_CREATE */, &tags);
					if (hr < 0)
						throw new MapiException("Could not look up a named property", hr);
					// Keeps the id and drops the type bits: a tag of 0x8012001E gives 0x80120000.
					return tags->aulPropTag & 0xFFFF0000u;
				} finally {
					// The tag array is freed and the store handed back to the cache on every path.
					Module.MAPIFreeBuffer(tags);
					ReleaseStore(store);
				}
			}
		}
	}

	public partial class MapiFolder
	{
		/// <summary>The columns GetRows gives, as property tags.</summary>
		public uint[] Fields {
			set {
				unsafe {
					// The tag array stays on the folder, so setting Fields again frees the
					// previous one first.
					if (m_pFolder->m_ptaCols != null)
						Module.MAPIFreeBuffer(m_pFolder->m_ptaCols);
					m_pFolder->m_ptaCols = Module.NewTagArray(value);
					// From here on, GetRows gives each row's values in the order of value.
					int hr = m_pFolder->m_pContentsTable->SetColumns(m_pFolder->m_ptaCols, 0);
					if (hr < 0)
						throw new MapiException("Could not set the folder's columns", hr);
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			unsafe {
				// m_disposed and the null pointer make the struct freed at most once, whether
				// Dispose or the finalizer runs first.
				if (!m_disposed && m_pFolder != null)
					Module.DeleteFolder(m_pFolder, 1u);
				m_pFolder = null;
			}
			m_disposed = true;
		}

		~MapiFolder()
		{
			Dispose(false);
		}
	}

	public partial class MapiItem
	{
		public string Body {
			get {
				unsafe {
					return GetStringProperty(Module.PR_BODY_A);
				}
			}
		}

		/// <summary>The address of the recipient shown as name, or null when the item has no such recipient.</summary>
		unsafe public string GetRecipientEmail(string name)
		{
			IMAPITable * table = null;
			int hr = m_pItem->m_pMessage->GetRecipientTable(0, &table);
			if (hr < 0)
				throw new MapiException("Could not open the recipient table", hr);
			try {
				// A crowsMax of 0 puts no limit on the rows HrQueryAllRows reads.
				foreach (object[] row in Module.QueryAll(table, new uint[] { Module.PR_DISPLAY_NAME_A, Module.PR_SMTP_ADDRESS_A, Module.PR_EMAIL_ADDRESS_A }, 0)) {
					// The SMTP address is preferred, with PR_EMAIL_ADDRESS as the fallback.
					string address = (row[1] ?? row[2]) as string;
					// The match ignores case and may be on the display name or the address; the
					// first matching row wins.
					if (string.Compare(row[0] as string, name, true) == 0 || string.Compare(address, name, true) == 0)
						return address;
				}
				return null;
			} finally {
				Module.UlRelease(table);
			}
		}

		/// <summary>Writes the message to a file; false when it can't.</summary>
		unsafe public bool SaveToFile(string filename)
		{
			_MSGSESS * session = null;
			IStorage * storage = null;
			// Each later step runs only while hr shows no failure, so the first error code is the
			// one logged and returned.
			int hr = Module.OpenIMsgSession(Module.MAPIGetDefaultMalloc(), 0, &session);
			try {
				fixed (char * name = filename) {
					// STGM_CREATE | STGM_READWRITE | STGM_SHARE_EXCLUSIVE
					if (hr >= 0)
						hr = Module.StgCreateDocfile((ushort *)name, 0x1012u, 0, &storage);
				}
				if (hr >= 0)
					hr = m_pItem->m_pMessage->CopyTo(storage);
				if (hr >= 0) {
					// CLSID_MailMessage
					byte[] clsid = new Guid("00020D0B-0000-0000-C000-000000000046").ToByteArray();
					fixed (byte * pClsid = clsid)
						hr = Module.WriteClassStg(storage, (_GUID *)pClsid);
				}
				if (hr >= 0)
					hr = storage->Commit(0);
			} finally {
				// Runs on every path; storage is still null when the file could not be created.
				Module.UlRelease(storage);
				if (session != null)
					Module.CloseIMsgSession(session);
			}
			if (hr < 0)
				Logger.Log(Logger.LoggerLevel.LOGLEV_ERROR, string.Format("MapiLib: could not save the item to {0} (0x{1:X8})", filename, hr));
			return hr >= 0;
		}

		protected virtual void Dispose(bool disposing)
		{
			unsafe {
				if (!m_disposed && m_pItem != null)
					Module.DeleteItem(m_pItem, 1u);
				m_pItem = null;
			}
			m_disposed = true;
		}

		~MapiItem()
		{
			Dispose(false);
		}
	}

	public partial class MapiMail
	{
		/// <summary>
		/// The To, Subject and Body setters each write one 8-bit string property through SetString;
		/// null is written as an empty string.
		/// </summary>
		public string To {
			set {
				unsafe {
					Module.SetString(m_pMail->m_pMessage, Module.PR_DISPLAY_TO_A, value);
				}
			}
		}

		public string Subject {
			set {
				unsafe {
					Module.SetString(m_pMail->m_pMessage, Module.PR_SUBJECT_A, value);
				}
			}
		}

		public string Body {
			set {
				unsafe {
					Module.SetString(m_pMail->m_pMessage, Module.PR_BODY_A, value);
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			unsafe {
				if (!m_disposed && m_pMail != null)
					Module.DeleteMail(m_pMail, 1u);
				m_pMail = null;
			}
			m_disposed = true;
		}

		~MapiMail()
		{
			Dispose(false);
		}
	}

	public partial class MapiStore
	{
		/// <summary>A store not handed back through ReleaseStore goes back to its session's cache.</summary>
		protected virtual void Dispose(bool disposing)
		{
			unsafe {
				// A store is not destroyed here; it goes back to its cache, which lowers its
				// count.
				if (!m_disposed && m_pStore != null)
					Module.ReleaseCachedStore(m_pStore->m_pCache, m_pStore);
				m_pStore = null;
			}
			m_disposed = true;
		}

		~MapiStore()
		{
			Dispose(false);
		}
	}
}
