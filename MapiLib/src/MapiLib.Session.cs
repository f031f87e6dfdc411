/*
 * Provides the layer under the MapiLib wrappers: property tag constants, hex entry ids turned into
 * bytes, MAPI property values and table rows turned into managed objects, and the session's
 * lifecycle and store cache. Stores are opened once per entry id and shared: GetCachedStore finds
 * or opens one under the cache's lock and counts a reference, ReleaseCachedStore lowers that
 * count, and only DeleteCachedStores, called from Logoff, destroys them. OpenEntry ties these
 * together, turning two hex ids into an open folder or message. Binary values come back as hex
 * strings, so an id read from one object can be passed straight to OpenEntry.
 */
using System;
using System.Text;
using MapiLib;

unsafe internal partial class Module
{
	/// <summary>
	/// The low 16 bits of a property tag give its type; ToObject switches on these.
	/// </summary>
	internal const uint PT_ERROR = 0x000A, PT_LONG = 0x0003, PT_BOOLEAN = 0x000B, PT_STRING8 = 0x001E,
		PT_SYSTIME = 0x0040, PT_BINARY = 0x0102, PT_MV_STRING8 = 0x101E;
	/// <summary>
	/// Each tag has the property id in its upper 16 bits and the type in its lower 16 bits:
	/// PR_SUBJECT_A 0x0037001E is id 0x0037 of type PT_STRING8.
	/// </summary>
	internal const uint PR_DISPLAY_NAME_A = 0x3001001E, PR_EMAIL_ADDRESS_A = 0x3003001E, PR_SMTP_ADDRESS_A = 0x39FE001E,
		PR_PROFILE_NAME_A = 0x3D12001E, PR_IPM_OUTBOX_ENTRYID = 0x35E20102, PR_LAST_MODIFICATION_TIME = 0x30080040,
		PR_ATTACH_NUM = 0x0E210003, PR_ATTACH_LONG_FILENAME_A = 0x3707001E, PR_ATTACH_SIZE = 0x0E200003,
		PR_ATTACH_DATA_BIN = 0x37010102, PR_PARENT_ENTRYID = 0x0E090102, PR_STORE_ENTRYID = 0x0FFB0102,
		PR_BODY_A = 0x1000001E, PR_SUBJECT_A = 0x0037001E, PR_DISPLAY_TO_A = 0x0E04001E;
	internal const uint MAPI_FOLDER = 3, MAPI_MESSAGE = 5, BOOKMARK_BEGINNING = 0, RES_PROPERTY = 4, RELOP_GE = 3;

	// Entry ids

	/// <summary>
	/// Turns a hex entry id into its bytes, in a buffer 4 bytes longer than the id, as InitEntryId's
	/// copy expects.
	/// </summary>
	public static void HexToEntryId(string pEntryId, uint * cbEntryId, ENTRYID ** lpEntryID) {
		// Two hex characters make one byte: "0A1B" gives cb 2 and the bytes 0x0A, 0x1B. Integer
		// division drops an odd last character.
		uint cb = (uint)(pEntryId.Length / 2);
		byte * bytes = (byte *)@new(cb + 4u);
		// The 4 extra bytes are zeroed along with the id.
		memset(bytes, 0, cb + 4u);
		for (int i = 0; i < cb; i++)
			bytes[i] = Convert.ToByte(pEntryId.Substring(2 * i, 2), 16);
		*cbEntryId = cb;
		*lpEntryID = (ENTRYID *)bytes;
	}

	internal static UMMapiEntryId * NewEntryId(string hex) {
		UMMapiEntryId * id = (UMMapiEntryId *)@new((uint)sizeof(UMMapiEntryId));
		// Cleared before InitEntryId fills the struct from the hex.
		id->m_lpEntryID = null;
		return InitEntryId(id, hex);
	}

	// Property values

	/// <summary>A property value in managed form: null for an error, a hex string for binary.</summary>
	internal static object ToObject(_SPropValue * p) {
		// For 0x0037001E, masking gives 0x001E, so the value is read as an 8-bit string.
		switch (p->ulPropTag & 0xFFFF) {
			case PT_LONG: return p->Value.l;
			case PT_BOOLEAN: return p->Value.b != 0;
			case PT_STRING8: return new string(p->Value.lpszA);
			case PT_SYSTIME: return DateTime.FromFileTimeUtc(p->Value.li);
			// Each byte becomes two uppercase hex digits, 0x0A 0xFF giving "0AFF", the form
			// HexToEntryId reads back.
			case PT_BINARY:
				StringBuilder hex = new StringBuilder();
				for (uint i = 0; i < p->Value.bin.cb; i++)
					hex.Append(p->Value.bin.lpb[i].ToString("X2"));
				return hex.ToString();
			case PT_MV_STRING8:
				object[] values = new object[p->Value.MVszA.cValues];
				for (uint i = 0; i < values.Length; i++)
					values[i] = new string(p->Value.MVszA.lppszA[i]);
				return values;
			// PT_ERROR and any unlisted type give null, so a column a row lacks shows up as null.
			default: return null;
		}
	}

	/// <summary>One property of any MAPI object, in managed form, or null when it has none.</summary>
	internal static object GetProp(void * pObject, uint ulPropTag) {
		_SPropValue * p = null;
		// A property the object lacks gives null rather than an exception.
		if (HrGetOneProp((IMAPIProp *)pObject, ulPropTag, &p) < 0)
			return null;
		try {
			return ToObject(p);
		} finally {
			// The MAPI buffer is freed even when the conversion throws.
			MAPIFreeBuffer(p);
		}
	}

	internal static _SPropTagArray * NewTagArray(uint[] tags) {
		_SPropTagArray * cols;
		// The tags are written from aulPropTag onward, the struct's first tag slot, into the space
		// allocated after it.
		MAPIAllocateBuffer((uint)(sizeof(_SPropTagArray) + tags.Length * sizeof(uint)), (void **)&cols);
		cols->cValues = (uint)tags.Length;
		for (int i = 0; i < tags.Length; i++)
			(&cols->aulPropTag)[i] = tags[i];
		return cols;
	}

	/// <summary>All rows of a table for the given columns, each an object[] in column order.</summary>
	internal static object[] QueryAll(IMAPITable * pTable, uint[] tags, int crowsMax) {
		_SPropTagArray * cols = NewTagArray(tags);
		_SRowSet * rows = null;
		try {
			int hr = HrQueryAllRows(pTable, cols, null, null, crowsMax, &rows);
			if (hr < 0)
				throw new MapiException("Could not read the table", hr);
			return Rows(rows);
		} finally {
			// Both buffers are freed on every path; rows is still null when the query failed.
			FreeProws(rows);
			MAPIFreeBuffer(cols);
		}
	}

	internal static object[] Rows(_SRowSet * rows) {
		object[] result = new object[rows->cRows];
		for (uint r = 0; r < rows->cRows; r++) {
			// aRow is the first of the row set's inline rows, so row r sits at &aRow + r.
			_SRow * row = &rows->aRow + r;
			object[] values = new object[row->cValues];
			for (uint c = 0; c < row->cValues; c++)
				values[c] = ToObject(row->lpProps + c);
			result[r] = values;
		}
		return result;
	}

	internal static sbyte * NewString(string s) {
		// The NUL-terminated copy is made with @new, so it is released with @delete, as
		// DestroySession and LoadIdentity do.
		byte[] bytes = Encoding.Default.GetBytes(s + "\0");
		sbyte * copy = (sbyte *)@new((uint)bytes.Length);
		System.Runtime.InteropServices.Marshal.Copy(bytes, 0, (IntPtr)copy, bytes.Length);
		return copy;
	}

	// Session

	public static void DestroySession(UMMapiSession * c) {
		if (c->m_pStoreCache != null) {
			// The cached stores are destroyed before the session is released.
			DeleteStoreCache(c->m_pStoreCache, 1u);
			c->m_pStoreCache = null;
		}
		@delete(c->m_pszTmpUsername);
		c->m_pszTmpUsername = null;
		@delete(c->m_pszTmpUserEmail);
		c->m_pszTmpUserEmail = null;
		if (c->m_pSession != null) {
			UlRelease(c->m_pSession);
			c->m_pSession = null;
		}
	}

	/// <summary>Hands back every cached store, then logs off and releases the MAPI session.</summary>
	public static void Logoff(UMMapiSession * c) {
		// Every cached store is destroyed before the logoff.
		if (c->m_pStoreCache != null)
			DeleteCachedStores(c->m_pStoreCache);
		if (c->m_pSession != null) {
			c->m_pSession->Logoff(0, 0, 0);
			UlRelease(c->m_pSession);
			c->m_pSession = null;
			// The cache holds the same session pointer, so its copy is cleared too.
			if (c->m_pStoreCache != null)
				c->m_pStoreCache->m_pSession = null;
			// Pairs with the MAPIInitialize in Logon and runs only when a session was logged on.
			MAPIUninitialize();
		}
	}

	/// <summary>Fills the cached user name and address from the session's identity.</summary>
	public static void LoadIdentity(UMMapiSession * c) {
		string name = null, email = null;
		IMAPIProp * identity = null;
		// Without a session or an identity, both values end up as empty strings rather than null.
		if (c->m_pSession != null && c->m_pSession->QueryIdentity(&identity) >= 0) {
			name = GetProp(identity, PR_DISPLAY_NAME_A) as string;
			email = (GetProp(identity, PR_SMTP_ADDRESS_A) ?? GetProp(identity, PR_EMAIL_ADDRESS_A)) as string;
			UlRelease(identity);
		} else
			Logger.Log(Logger.LoggerLevel.LOGLEV_ERROR, "MapiLib: the session has no identity");
		// The previous strings are freed before being replaced.
		@delete(c->m_pszTmpUsername);
		@delete(c->m_pszTmpUserEmail);
		c->m_pszTmpUsername = NewString(name ?? string.Empty);
		c->m_pszTmpUserEmail = NewString(email ?? string.Empty);
	}

	public static string GetProfileName(UMMapiSession * c) {
		// Gives an empty string when there is no session or the profile has no name.
		return (c->m_pSession == null ? null : GetProp(c->m_pSession, PR_PROFILE_NAME_A) as string) ?? string.Empty;
	}

	/// <summary>A new message in the default store's Outbox, or null when none can be made.</summary>
	public static UMMapiMail * CreateMessage(UMMapiSession * c) {
		IMAPIProp * store = null;
		IMAPIFolder * outbox = null;
		IMessage * message = null;
		// Each step runs only while hr shows no failure; the first failing code is logged.
		int hr = c->m_pSession->OpenMsgStore(0, null, &store);
		try {
			_SPropValue * outboxId = null;
			if (hr >= 0)
				hr = HrGetOneProp(store, PR_IPM_OUTBOX_ENTRYID, &outboxId);
			if (hr >= 0) {
				uint type;
				// The Outbox id is used straight from the property buffer, which is freed once
				// OpenEntry returns.
				hr = store->OpenEntry(outboxId->Value.bin.cb, (ENTRYID *)outboxId->Value.bin.lpb, &type, (void **)&outbox);
				MAPIFreeBuffer(outboxId);
			}
			if (hr >= 0)
				hr = outbox->CreateMessage(null, 0, &message);
		} finally {
			// The store and Outbox are released on every path.
			UlRelease(outbox);
			UlRelease(store);
		}
		if (hr < 0) {
			Logger.Log(Logger.LoggerLevel.LOGLEV_ERROR, string.Format("MapiLib: could not create a message (0x{0:X8})", hr));
			return null;
		}
		return InitMail((UMMapiMail *)@new((uint)sizeof(UMMapiMail)), message, c);
	}

	public static MapiError GetMapiError(UMMapiSession * c, int hr) {
		_MAPIERROR * err = null;
		// Without a session, or when GetLastError fails, the result wraps no error info.
		if (c->m_pSession == null || c->m_pSession->GetLastError(hr, 0, &err) < 0)
			return new MapiError(null);
		MapiError result = new MapiError(err);
		MAPIFreeBuffer(err);
		return result;
	}

	// Stores

	public static void DestroyStore(UMMapiStore * c) {
		if (c->m_pStore != null) {
			UlRelease(c->m_pStore);
			c->m_pStore = null;
		}
		DestroyEntryId(&c->m_entryId);
	}

	/// <summary>
	/// The cached store with this entry id, its reference count raised, or the store opened and
	/// added to the cache.
	/// </summary>
	public static UMMapiStore * GetCachedStore(UMMapiStoreCache * c, uint entryIdSize, ENTRYID * pEntryId) {
		SafeLock lk;
		// The cache itself is used as the critical section, so lookups and additions from
		// different threads do not interleave.
		EnterLock(&lk, (_RTL_CRITICAL_SECTION *)c);
		try {
			for (int i = 0; i < c->m_item; i++) {
				UMMapiStore * cached = c->m_pTable[i];
				// A store matches only when both the id length and every byte are equal.
				if (cached->m_entryId.m_cbEntryID == entryIdSize && memcmp(cached->m_entryId.m_lpEntryID, pEntryId, entryIdSize) == 0) {
					AddRefStore(cached);
					return cached;
				}
			}
			IMAPIProp * pStore = null;
			// On a miss the store is opened through the cache's session; Logon must have set it.
			int hr = c->m_pSession->OpenMsgStore(entryIdSize, pEntryId, &pStore);
			if (hr < 0) {
				Unlock(&lk);
				throw new MapiException("Could not open the message store", hr);
			}
			UMMapiStore * store = (UMMapiStore *)@new((uint)sizeof(UMMapiStore));
			store->m_pStore = pStore;
			store->m_entryId.m_cbEntryID = entryIdSize;
			// The copy keeps 4 spare bytes, like HexToEntryId's buffers.
			store->m_entryId.m_lpEntryID = (ENTRYID *)@new(entryIdSize + 4u);
			memcpy(store->m_entryId.m_lpEntryID, pEntryId, entryIdSize);
			// The new store starts with one reference, the caller's.
			store->m_refCount = 1;
			store->m_pCache = c;
			// A full table doubles, for example from 4 slots to 8, keeping the existing entries.
			if (c->m_item == c->m_maxSize) {
				UMMapiStore ** table = (UMMapiStore **)@new((uint)(2 * c->m_maxSize * sizeof(UMMapiStore *)));
				memcpy(table, c->m_pTable, (uint)(c->m_item * sizeof(UMMapiStore *)));
				@delete(c->m_pTable);
				c->m_pTable = table;
				c->m_maxSize *= 2;
			}
			c->m_pTable[c->m_item++] = store;
			return store;
		} finally {
			LeaveLock(&lk);
		}
	}

	/// <summary>Hands a store back: its count drops, and it stays cached until the session ends.</summary>
	public static void ReleaseCachedStore(UMMapiStoreCache * c, UMMapiStore * pStore) {
		// Only the count drops; the store stays in the table for the next GetCachedStore with the
		// same id.
		if (pStore != null)
			InterlockedDecrement(&pStore->m_refCount);
	}

	/// <summary>Destroys every cached store.</summary>
	public static void DeleteCachedStores(UMMapiStoreCache * c) {
		SafeLock lk;
		EnterLock(&lk, (_RTL_CRITICAL_SECTION *)c);
		try {
			for (int i = 0; i < c->m_item; i++)
				DeleteStore(c->m_pTable[i], 1u);
			// The table is kept for reuse and only the count of entries is reset.
			c->m_item = 0;
		} finally {
			LeaveLock(&lk);
		}
	}

	/// <summary>Opens a folder or message by id through the store cache; throws MapiException when it can't.</summary>
	internal static void * OpenEntry(UMMapiSession * c, string storeId, string entryId, uint type) {
		UMMapiEntryId * store = NewEntryId(storeId);
		UMMapiEntryId * entry = NewEntryId(entryId);
		UMMapiStore * pStore = null;
		try {
			// The store comes from the cache, so opening many entries in one store opens that
			// store only once.
			pStore = OpenStore(c, store->m_cbEntryID, store->m_lpEntryID);
			void * unk = null;
			uint objType = 0;
			int hr = pStore->m_pStore->OpenEntry(entry->m_cbEntryID, entry->m_lpEntryID, &objType, &unk);
			if (hr < 0)
				throw new MapiException("Could not open the entry " + entryId, hr);
			// The kind is checked against the one asked for, MAPI_FOLDER or MAPI_MESSAGE; an
			// object of another kind is released before the throw.
			if (objType != type) {
				UlRelease(unk);
				throw new MapiException("The entry " + entryId + " is of another kind");
			}
			return unk;
		} finally {
			// The store is handed back and both id structs are freed on every path, including the
			// throws.
			if (pStore != null)
				CloseStore(c, pStore);
			DeleteEntryId(store, 1u);
			DeleteEntryId(entry, 1u);
		}
	}
}
