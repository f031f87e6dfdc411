// Stand-in for Extended MAPI: the work behind the MAPI interfaces and functions, done in process
// over the mail client stand-in's store. Entry ids are the bytes behind the stand-in's hex EntryID
// and StoreID strings; a property tag is answered from the stand-in object's property of that
// meaning, read by name as IDispatch would. Compiled into MapiLib.dll.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;

internal static unsafe class MapiStub
{
	const int S_OK = 0;
	const int MAPI_E_CALL_FAILED = unchecked((int)0x80004005);
	const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
	const int MAPI_E_LOGON_FAILED = unchecked((int)0x80040111);
	const int MAPI_E_NOT_INITIALIZED = unchecked((int)0x80040605);
	const uint MAPI_FOLDER = 3, MAPI_MESSAGE = 5;
	const uint PT_LONG = 0x0003, PT_BOOLEAN = 0x000B, PT_ERROR = 0x000A, PT_STRING8 = 0x001E,
		PT_SYSTIME = 0x0040, PT_BINARY = 0x0102, PT_MV_STRING8 = 0x101E;

	class Session { public Outlook.Application App; public Outlook.NameSpace NS; }
	class Store { public Session Session; public string Id; }
	class Table
	{
		public ArrayList Rows = new ArrayList();
		public ArrayList Visible;
		public uint[] Columns = new uint[0];
		public int Cursor;
	}
	class Storage { public string Path; public byte[] Content; public Guid Class; }

	static int initialized;
	static IMalloc * malloc;
	[ThreadStatic] static string lastError;

	// Property ids read from the stand-in's objects by name; the first name an object has wins.
	static readonly Hashtable names = new Hashtable {
		{ 0x0FFF, "EntryID" }, { 0x6670, "EntryID" }, { 0x3007, "CreationTime" }, { 0x3008, "LastModificationTime" },
		{ 0x0E08, "Size" }, { 0x001A, "MessageClass" }, { 0x0E04, "To" }, { 0x0E03, "CC" }, { 0x0E02, "BCC" },
		{ 0x0C1A, "SenderName" }, { 0x0C1F, "SenderEmailAddress" }, { 0x0E06, "ReceivedTime" }, { 0x0037, "Subject" },
		{ 0x0E1D, "ConversationTopic" }, { 0x1000, "Body" }, { 0x0017, "Importance" }, { 0x3001, "FullName,DisplayName,Name" },
		{ 0x3003, "Address" }, { 0x39FE, "Address" }, { 0x3A16, "CompanyName" }, { 0x3A17, "JobTitle" },
		{ 0x3A08, "BusinessTelephoneNumber" }, { 0x3A09, "HomeTelephoneNumber" }, { 0x3A1C, "MobileTelephoneNumber" },
		{ 0x0E21, "Index" }, { 0x3707, "FileName" }, { 0x0E20, "Size" }, { 0x0C15, "Type" }, { 0x3D12, "CurrentProfileName" },
	};

	// Named properties: their ids are handed out from 0x8000 on, in this order.
	static readonly string[] namedKeys = {
		"{00062004-0000-0000-C000-000000000046}:32899", "{00062004-0000-0000-C000-000000000046}:32915",
		"{00062004-0000-0000-C000-000000000046}:32931", "{00062004-0000-0000-C000-000000000046}:32794",
		"{00062004-0000-0000-C000-000000000046}:32795", "{00062004-0000-0000-C000-000000000046}:32796",
		"{00020329-0000-0000-C000-000000000046}:Keywords", "{00062002-0000-0000-C000-000000000046}:33293",
	};
	static readonly string[] namedProps = {
		"Email1Address", "Email2Address", "Email3Address", "HomeAddress", "BusinessAddress", "OtherAddress", "Categories", "Start",
	};

	// Interface structs

	internal static T * Wrap<T>(object target) where T : unmanaged {
		IUnknown * unk = (IUnknown *)Module.@new((uint)sizeof(IUnknown));
		unk->m_handle = GCHandle.ToIntPtr(GCHandle.Alloc(target));
		unk->m_refs = 1;
		return (T *)unk;
	}

	static object Target(IUnknown unk) {
		return GCHandle.FromIntPtr(unk.m_handle).Target;
	}

	internal static uint Release(IUnknown * unk) {
		int refs = --unk->m_refs;
		if (refs == 0) {
			GCHandle.FromIntPtr(unk->m_handle).Free();
			Module.@delete(unk);
		}
		return (uint)refs;
	}

	static int Fail(int hr, string error) {
		lastError = error;
		return hr;
	}

	// Ids

	static string Hex(ENTRYID * id, uint cb) {
		StringBuilder hex = new StringBuilder();
		for (uint i = 0; i < cb; i++)
			hex.Append(((byte *)id)[i].ToString("X2"));
		return hex.ToString();
	}

	static byte[] Bytes(string hex) {
		byte[] bytes = new byte[hex.Length / 2];
		for (int i = 0; i < bytes.Length; i++)
			bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
		return bytes;
	}

	/// <summary>The file behind a stand-in id: the store's path, or a path inside it.</summary>
	static string FileOf(string storeId, string entryId) {
		string root = Encoding.UTF8.GetString(Bytes(storeId));
		return Path.Combine(root, Encoding.UTF8.GetString(Bytes(entryId)));
	}

	// Session

	internal static int Initialize() {
		initialized++;
		return S_OK;
	}

	internal static void Uninitialize() {
		if (initialized > 0)
			initialized--;
	}

	internal static int Logon(IMAPISession ** ppSession) {
		if (initialized == 0)
			return Fail(MAPI_E_NOT_INITIALIZED, "MAPIInitialize has not been called");
		try {
			Session session = new Session();
			session.App = new Outlook.ApplicationClass();
			session.NS = session.App.Session;
			*ppSession = Wrap<IMAPISession>(session);
			return S_OK;
		} catch (Exception e) {
			return Fail(MAPI_E_LOGON_FAILED, "logon failed: " + e.Message);
		}
	}

	internal static IMalloc * DefaultMalloc() {
		if (malloc == null)
			malloc = Wrap<IMalloc>(new object());
		return malloc;
	}

	internal static int OpenMsgStore(IUnknown unk, uint cb, ENTRYID * id, IMAPIProp ** ppStore) {
		Session session = (Session)Target(unk);
		Store store = new Store();
		store.Session = session;
		// Only the profile's default store, the one holding the Inbox, can be opened here: a null
		// id gives it, and any other id fails with MAPI_E_NOT_FOUND. Real MAPI opens any store in
		// the profile.
		store.Id = session.NS.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).StoreID;
		if (id != null && string.Compare(Hex(id, cb), store.Id, true) != 0)
			return Fail(MAPI_E_NOT_FOUND, "no store has the id " + Hex(id, cb));
		*ppStore = Wrap<IMAPIProp>(store);
		return S_OK;
	}

	internal static int QueryIdentity(IUnknown unk, IMAPIProp ** ppIdentity) {
		*ppIdentity = Wrap<IMAPIProp>(((Session)Target(unk)).NS.CurrentUser);
		return S_OK;
	}

	internal static int GetLastError(IUnknown unk, int hr, _MAPIERROR ** ppError) {
		byte[] error = Encoding.Default.GetBytes((lastError ?? string.Format("MAPI error 0x{0:X8}", hr)) + "\0");
		byte[] component = Encoding.Default.GetBytes("MAPI\0");
		Module.MAPIAllocateBuffer((uint)(sizeof(_MAPIERROR) + error.Length + component.Length), (void **)ppError);
		_MAPIERROR * err = *ppError;
		err->ulVersion = 0;
		err->lpszError = (sbyte *)(err + 1);
		err->lpszComponent = err->lpszError + error.Length;
		Marshal.Copy(error, 0, (IntPtr)err->lpszError, error.Length);
		Marshal.Copy(component, 0, (IntPtr)err->lpszComponent, component.Length);
		err->ulLowLevelError = (uint)hr;
		return S_OK;
	}

	// Store

	internal static int OpenEntry(IUnknown unk, uint cb, ENTRYID * id, uint * objType, void ** ppUnk) {
		Store store = (Store)Target(unk);
		string hex = Hex(id, cb);
		// Only folders and items can be opened: the id is tried as a folder, then as an item. Any
		// other kind of MAPI object fails with MAPI_E_NOT_FOUND.
		try {
			*ppUnk = Wrap<IMAPIFolder>(store.Session.NS.GetFolderFromID(hex, store.Id));
			if (objType != null)
				*objType = MAPI_FOLDER;
			return S_OK;
		} catch (COMException) {
		}
		try {
			*ppUnk = Wrap<IMessage>(store.Session.NS.GetItemFromID(hex, store.Id));
			if (objType != null)
				*objType = MAPI_MESSAGE;
			return S_OK;
		} catch (COMException e) {
			return Fail(MAPI_E_NOT_FOUND, "no folder or item has the id " + hex + ": " + e.Message);
		}
	}

	internal static int GetIDsFromNames(IUnknown unk, uint count, _MAPINAMEID ** names, _SPropTagArray ** ppTags) {
		Module.MAPIAllocateBuffer((uint)(sizeof(_SPropTagArray) + count * sizeof(uint)), (void **)ppTags);
		(*ppTags)->cValues = count;
		for (uint i = 0; i < count; i++) {
			_MAPINAMEID * name = names[i];
			_GUID g = *name->lpguid;
			Guid guid = new Guid(g.Data1, g.Data2, g.Data3, g.Data4[0], g.Data4[1], g.Data4[2], g.Data4[3], g.Data4[4], g.Data4[5], g.Data4[6], g.Data4[7]);
			string key = "{" + guid.ToString().ToUpper() + "}:" + (name->ulKind == 0 ? name->lID.ToString() : new string((char *)name->lpwstrName));
			// Ids come only from the fixed namedKeys list, 0x8000 plus the list index. A name not
			// in the list gets PT_ERROR, and no new id is ever created for it.
			int index = Array.IndexOf(namedKeys, key);
			(&(*ppTags)->aulPropTag)[i] = index < 0 ? PT_ERROR : (uint)(0x8000 + index) << 16;
		}
		return S_OK;
	}

	// Folder

	internal static int GetContentsTable(IUnknown unk, IMAPITable ** ppTable) {
		Table table = new Table();
		Outlook.Items items = ((Outlook.MAPIFolder)Target(unk)).Items;
		// The table is a snapshot of the folder's items at this call. Items added or removed later
		// do not show in it.
		for (object item = items.GetFirst(); item != null; item = items.GetNext())
			table.Rows.Add(item);
		*ppTable = Wrap<IMAPITable>(table);
		return S_OK;
	}

	internal static int CreateMessage(IUnknown unk, IMessage ** ppMessage) {
		Outlook.MAPIFolder folder = (Outlook.MAPIFolder)Target(unk);
		*ppMessage = Wrap<IMessage>(((Outlook.NameSpace)folder.Session).Application.CreateItem(Outlook.OlItemType.olMailItem));
		return S_OK;
	}

	internal static int DeleteMessage(IUnknown unk, uint cb, ENTRYID * id) {
		string file = FileOf(((Outlook.MAPIFolder)Target(unk)).StoreID, Hex(id, cb));
		if (!File.Exists(file))
			return Fail(MAPI_E_NOT_FOUND, "no item has the id " + Hex(id, cb));
		File.Delete(file);
		return S_OK;
	}

	// Table

	internal static int SetColumns(IUnknown unk, _SPropTagArray * tags) {
		Table table = (Table)Target(unk);
		table.Columns = new uint[tags->cValues];
		for (uint i = 0; i < tags->cValues; i++)
			table.Columns[i] = (&tags->aulPropTag)[i];
		return S_OK;
	}

	internal static int Restrict(IUnknown unk, _SRestriction * res) {
		Table table = (Table)Target(unk);
		table.Visible = null;
		table.Cursor = 0;
		if (res == null)
			return S_OK;
		// The restriction's type is never read, so every restriction is taken as a property
		// comparison. Rows lacking the property are dropped. A relop above 5, such as RELOP_RE,
		// falls through to not-equal.
		object bound = ToManaged(res->lpProp);
		table.Visible = new ArrayList();
		foreach (object row in table.Rows) {
			object value = Value(row, res->ulPropTag);
			if (value == null || bound == null)
				continue;
			int cmp = Comparer.Default.Compare(AsTagType(value, res->ulPropTag), bound);
			bool keep = res->relop == 0 ? cmp < 0 : res->relop == 1 ? cmp <= 0 : res->relop == 2 ? cmp > 0
				: res->relop == 3 ? cmp >= 0 : res->relop == 4 ? cmp == 0 : cmp != 0;
			if (keep)
				table.Visible.Add(row);
		}
		return S_OK;
	}

	internal static int SeekRow(IUnknown unk, uint origin, int count, int * sought) {
		Table table = (Table)Target(unk);
		int rows = (table.Visible ?? table.Rows).Count;
		int start = origin == 0 ? 0 : origin == 2 ? rows : table.Cursor;
		table.Cursor = Math.Max(0, Math.Min(rows, start + count));
		if (sought != null)
			*sought = table.Cursor - start;
		return S_OK;
	}

	internal static int QueryRows(IUnknown unk, int count, _SRowSet ** ppRows) {
		Table table = (Table)Target(unk);
		ArrayList rows = table.Visible ?? table.Rows;
		// A negative count yields no rows here. Real MAPI reads backward from the cursor.
		int n = Math.Max(0, Math.Min(count, rows.Count - table.Cursor));
		Module.MAPIAllocateBuffer((uint)(sizeof(_SRowSet) + n * sizeof(_SRow)), (void **)ppRows);
		(*ppRows)->cRows = (uint)n;
		for (int i = 0; i < n; i++) {
			object row = rows[table.Cursor + i];
			object[] values = new object[table.Columns.Length];
			for (int c = 0; c < values.Length; c++)
				values[c] = Value(row, table.Columns[c]);
			_SRow * r = &(*ppRows)->aRow + i;
			r->cValues = (uint)values.Length;
			r->lpProps = Props(table.Columns, values);
		}
		table.Cursor += n;
		return S_OK;
	}

	// Message

	internal static int GetAttachmentTable(IUnknown unk, IMAPITable ** ppTable) {
		Table table = new Table();
		Outlook.Attachments attachments = (Outlook.Attachments)Get(Target(unk), "Attachments");
		for (int i = 1; attachments != null && i <= attachments.Count; i++)
			table.Rows.Add(attachments[i]);
		*ppTable = Wrap<IMAPITable>(table);
		return S_OK;
	}

	internal static int OpenAttach(IUnknown unk, uint num, IMAPIProp ** ppAttach) {
		Outlook.Attachments attachments = (Outlook.Attachments)Get(Target(unk), "Attachments");
		if (attachments == null || num < 1 || num > attachments.Count)
			return Fail(MAPI_E_NOT_FOUND, "no attachment number " + num);
		*ppAttach = Wrap<IMAPIProp>(attachments[(int)num]);
		return S_OK;
	}

	internal static int GetRecipientTable(IUnknown unk, IMAPITable ** ppTable) {
		Table table = new Table();
		Outlook.Recipients recipients = (Outlook.Recipients)Get(Target(unk), "Recipients");
		for (int i = 1; recipients != null && i <= recipients.Count; i++)
			table.Rows.Add(recipients[i]);
		*ppTable = Wrap<IMAPITable>(table);
		return S_OK;
	}

	internal static int SetProps(IUnknown unk, uint count, _SPropValue * props) {
		object message = Target(unk);
		for (uint i = 0; i < count; i++) {
			// Only ids in the names table can be set, so named properties (0x8000 on) always fail.
			// The first failure ends the call. Real MAPI reports per-property problems and goes
			// on.
			string name = names[(int)(props[i].ulPropTag >> 16)] as string;
			if (name == null)
				return Fail(MAPI_E_CALL_FAILED, string.Format("property 0x{0:X8} can't be set", props[i].ulPropTag));
			message.GetType().InvokeMember(name, BindingFlags.SetProperty | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance,
				null, message, new object[] { ToManaged(props + i) });
		}
		return S_OK;
	}

	internal static int SubmitMessage(IUnknown unk) {
		object message = Target(unk);
		message.GetType().InvokeMember("Send", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, message, null);
		return S_OK;
	}

	internal static int CopyTo(IUnknown unk, IStorage * dest) {
		object message = Target(unk);
		string entryId = Get(message, "EntryID") as string;
		Outlook.MAPIFolder parent = Get(message, "Parent") as Outlook.MAPIFolder;
		if (string.IsNullOrEmpty(entryId) || parent == null)
			return Fail(MAPI_E_CALL_FAILED, "the message has not been saved");
		((Storage)Target(dest->m_unk)).Content = File.ReadAllBytes(FileOf(parent.StoreID, entryId));
		return S_OK;
	}

	// Storage: a file holding the message as the stand-in keeps it (RFC 822).

	internal static int CreateStorage(string path, IStorage ** ppStorage) {
		Storage storage = new Storage();
		storage.Path = path;
		File.Create(path).Close();
		*ppStorage = Wrap<IStorage>(storage);
		return S_OK;
	}

	internal static int WriteClass(IUnknown unk, _GUID * clsid) {
		((Storage)Target(unk)).Class = new Guid(clsid->Data1, clsid->Data2, clsid->Data3, clsid->Data4[0], clsid->Data4[1],
			clsid->Data4[2], clsid->Data4[3], clsid->Data4[4], clsid->Data4[5], clsid->Data4[6], clsid->Data4[7]);
		// The class is only recorded: Commit writes just the content, so the file never holds it.
		return S_OK;
	}

	internal static int Commit(IUnknown unk) {
		Storage storage = (Storage)Target(unk);
		File.WriteAllBytes(storage.Path, storage.Content ?? new byte[0]);
		return S_OK;
	}

	// Properties

	internal static int GetOneProp(IUnknown unk, uint tag, _SPropValue ** ppProp) {
		object value = Value(Target(unk), tag);
		if (value == null)
			return Fail(MAPI_E_NOT_FOUND, string.Format("property 0x{0:X8} not found", tag));
		*ppProp = Props(new uint[] { tag }, new object[] { value });
		return S_OK;
	}

	static object Get(object target, string name) {
		PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
		return property == null ? null : property.GetValue(target, null);
	}

	/// <summary>The value of a tag for a stand-in object, in managed form, or null where it has none.</summary>
	static object Value(object target, uint tag) {
		int id = (int)(tag >> 16);
		if (target is Session)
			target = ((Session)target).NS;
		if (target is Store) {
			Store store = (Store)target;
			// A store answers only its entry id, its store entry id, and the Outbox and Sent Items
			// entry ids. Every other tag gives null, so it reads as not found.
			if (id == 0x0FFF || id == 0x0FFB)
				return Bytes(store.Id);
			if (id == 0x35E2 || id == 0x35E4)
				return Bytes(store.Session.NS.GetDefaultFolder(id == 0x35E2 ? Outlook.OlDefaultFolders.olFolderOutbox : Outlook.OlDefaultFolders.olFolderSentMail).EntryID);
			return null;
		}
		object value;
		switch (id) {
			case 0x0FFB:
			case 0x0E09:
				Outlook.MAPIFolder parent = Get(target, "Parent") as Outlook.MAPIFolder;
				value = parent == null ? null : id == 0x0FFB ? parent.StoreID : parent.EntryID;
				break;
			case 0x0E07:
				// Only the read flag is reported: 1 when read, 0 when unread. No other message
				// flag is ever set.
				value = Get(target, "UnRead") is bool ? ((bool)Get(target, "UnRead") ? 0 : 1) : (object)null;
				break;
			case 0x0E1B:
				Outlook.Attachments attachments = Get(target, "Attachments") as Outlook.Attachments;
				value = attachments == null ? (object)null : attachments.Count > 0;
				break;
			case 0x3701:
				string file = Path.GetTempFileName();
				((Outlook.Attachment)target).SaveAsFile(file);
				value = File.ReadAllBytes(file);
				File.Delete(file);
				break;
			default:
				value = null;
				string property = id >= 0x8000 && id - 0x8000 < namedProps.Length ? namedProps[id - 0x8000] : names[id] as string;
				if (property != null)
					foreach (string name in property.Split(','))
						if ((value = Get(target, name)) != null)
							break;
				break;
		}
		if (value is string && ((tag & 0xFFFF) == PT_BINARY))
			value = Bytes((string)value);
		if (value is string && (string)value == "" && ((tag & 0xFFFF) == PT_BINARY || (tag & 0xFFFF) == PT_MV_STRING8))
			value = null;
		// Outlook gives 4501-01-01 for a date that is not set, so that date, and the minimum
		// DateTime, count as absent.
		if (value is DateTime && ((DateTime)value == DateTime.MinValue || ((DateTime)value).Year >= 4501))
			value = null;
		return value;
	}

	/// <summary>A managed value in the form a tag's type holds it, for comparing.</summary>
	static object AsTagType(object value, uint tag) {
		switch (tag & 0xFFFF) {
			case PT_SYSTIME: return ((DateTime)value).ToUniversalTime().ToFileTimeUtc();
			case PT_LONG: return System.Convert.ToInt32(value);
			case PT_BOOLEAN: return System.Convert.ToBoolean(value);
			default: return value is byte[] ? value : value.ToString();
		}
	}

	static object ToManaged(_SPropValue * prop) {
		if (prop == null)
			return null;
		switch (prop->ulPropTag & 0xFFFF) {
			case PT_SYSTIME: return prop->Value.li;
			case PT_LONG: return prop->Value.l;
			case PT_BOOLEAN: return prop->Value.b != 0;
			case PT_STRING8: return new string(prop->Value.lpszA);
			default: return null;
		}
	}

	/// <summary>
	/// A property array for the tags and values in one MAPI buffer, strings and bytes included, so
	/// one MAPIFreeBuffer frees it. A null value becomes a PT_ERROR of MAPI_E_NOT_FOUND.
	/// </summary>
	static _SPropValue * Props(uint[] tags, object[] values) {
		byte[][] data = new byte[values.Length][];
		string[][] multi = new string[values.Length][];
		uint size = (uint)(tags.Length * sizeof(_SPropValue));
		for (int i = 0; i < values.Length; i++) {
			if (values[i] == null)
				continue;
			uint type = tags[i] & 0xFFFF;
			if (type == PT_STRING8)
				data[i] = Encoding.Default.GetBytes(values[i] + "\0");
			else if (type == PT_BINARY)
				data[i] = values[i] as byte[] ?? Encoding.UTF8.GetBytes(values[i].ToString());
			else if (type == PT_MV_STRING8) {
				// A multi-valued string is built by splitting one string on commas and semicolons.
				// Empty entries are dropped and each part is trimmed.
				multi[i] = values[i] is string ? ((string)values[i]).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
				size += (uint)(multi[i].Length * sizeof(sbyte *));
				foreach (string s in multi[i])
					size += (uint)Encoding.Default.GetByteCount(s.Trim() + "\0");
			}
			if (data[i] != null)
				size += (uint)data[i].Length;
		}
		_SPropValue * props;
		Module.MAPIAllocateBuffer(size, (void **)&props);
		byte * free = (byte *)(props + tags.Length);
		for (int i = 0; i < values.Length; i++) {
			_SPropValue * p = props + i;
			p->ulPropTag = tags[i];
			object v = values[i];
			try {
				if (v == null) {
					p->ulPropTag = (tags[i] & 0xFFFF0000) | PT_ERROR;
					p->Value.err = MAPI_E_NOT_FOUND;
					continue;
				}
				switch (tags[i] & 0xFFFF) {
					case PT_LONG: p->Value.l = System.Convert.ToInt32(v); break;
					case PT_BOOLEAN: p->Value.b = (ushort)(System.Convert.ToBoolean(v) ? 1 : 0); break;
					case PT_SYSTIME: p->Value.li = (long)AsTagType(v, tags[i]); break;
					case PT_STRING8:
						p->Value.lpszA = (sbyte *)free;
						Marshal.Copy(data[i], 0, (IntPtr)free, data[i].Length);
						free += data[i].Length;
						break;
					case PT_BINARY:
						p->Value.bin.cb = (uint)data[i].Length;
						p->Value.bin.lpb = free;
						Marshal.Copy(data[i], 0, (IntPtr)free, data[i].Length);
						free += data[i].Length;
						break;
					case PT_MV_STRING8:
						p->Value.MVszA.cValues = (uint)multi[i].Length;
						p->Value.MVszA.lppszA = (sbyte **)free;
						free += multi[i].Length * sizeof(sbyte *);
						for (int s = 0; s < multi[i].Length; s++) {
							byte[] bytes = Encoding.Default.GetBytes(multi[i][s].Trim() + "\0");
							p->Value.MVszA.lppszA[s] = (sbyte *)free;
							Marshal.Copy(bytes, 0, (IntPtr)free, bytes.Length);
							free += bytes.Length;
						}
						break;
					// Types not handled here, such as Unicode strings or 64-bit integers, come
					// back as PT_ERROR with MAPI_E_NOT_FOUND even when a value exists. Real MAPI
					// would return the value.
					default:
						p->ulPropTag = (tags[i] & 0xFFFF0000) | PT_ERROR;
						p->Value.err = MAPI_E_NOT_FOUND;
						break;
				}
			} catch (Exception) {
				// A value that fails to convert to its tag's type becomes PT_ERROR with
				// MAPI_E_CALL_FAILED rather than failing the whole array.
				p->ulPropTag = (tags[i] & 0xFFFF0000) | PT_ERROR;
				p->Value.err = MAPI_E_CALL_FAILED;
			}
		}
		return props;
	}
}
