/*
 * Lifecycle helpers for native MAPI wrapper structs, and the managed classes that hold pointers to
 * those structs. The Init functions fill the fields of a struct the caller has allocated. The
 * Destroy functions release the COM interfaces and buffers the struct holds. The Delete functions
 * call Destroy and then free the struct itself when bit 0 of the flag is set. Each managed wrapper
 * forwards its calls into Module through its struct pointer. MapiSession keeps one process-wide
 * session that is created and logged on the first time CurrentSession is read, and MapiException
 * uses that session to fetch extended error details.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using MapiLib;

using Outlook = Microsoft.Office.Interop.Outlook;

unsafe internal partial class Module
{

	/// <summary>
	/// Copies orig into c. Any ID buffer c already holds is deleted first, so calling this again
	/// does not leak it. The new buffer is m_cbEntryID + 4 bytes and the same count is copied from
	/// orig, so orig's buffer must be at least that long; a 20-byte ID allocates and copies 24
	/// bytes.
	/// </summary>
	[SpecialName]
	public static UMMapiEntryId * InitEntryId(UMMapiEntryId * c, UMMapiEntryId * orig) {
		if (c->m_lpEntryID != null) {
			@delete(c->m_lpEntryID);
		}
		c->m_cbEntryID = orig->m_cbEntryID;
		c->m_lpEntryID = (ENTRYID *)@new(c->m_cbEntryID + 4u);
		memcpy(c->m_lpEntryID, orig->m_lpEntryID, c->m_cbEntryID + 4u);
		return c;
	}

	/// <summary>
	/// Destroy always runs, but the struct's own memory is freed only when bit 0 of s is set (s = 1
	/// frees it, s = 0 keeps it). The pointer is returned either way, so after s = 1 it must not be
	/// dereferenced.
	/// </summary>
	public static void * DeleteFolder(UMMapiFolder * c, uint s) {
		Module.DestroyFolder(c);
		if ((s & 1u) != 0) {
			Module.@delete(c);
		}
		return c;
	}

	/// <summary>
	/// The folder takes ownership of pFolder, which DestroyFolder releases. The other pointers
	/// start null so that DestroyFolder can tell they were never created.
	/// </summary>
	[SpecialName]
	public static UMMapiFolder * InitFolder(UMMapiFolder * c, IMAPIFolder * pFolder) {
		c->m_pFolder = pFolder;
		c->m_pContentsTable = null;
		c->m_ptaCols = null;
		c->m_pResTable = null;
		c->m_pRestriction = null;
		return c;
	}

	/// <summary>
	/// Each member is nulled after it is freed or released, so a second call does nothing.
	/// </summary>
	public static void DestroyFolder(UMMapiFolder * c) {
		if (c->m_ptaCols != null) {
			Module.MAPIFreeBuffer(c->m_ptaCols);
			c->m_ptaCols = null;
		}
		if (c->m_pContentsTable != null) {
			Module.UlRelease(c->m_pContentsTable);
			c->m_pContentsTable = null;
		}
		if (c->m_pFolder != null) {
			Module.UlRelease(c->m_pFolder);
			c->m_pFolder = null;
		}
	}

	public static void * DeleteItem(UMMapiItem * c, uint s) {
		Module.DestroyItem(c);
		if ((s & 1u) != 0) {
			Module.@delete(c);
		}
		return c;
	}

	/// <summary>
	/// The entry ID is deleted with flag 1, which frees both its buffer and its struct, so the item
	/// owns its entry ID outright.
	/// </summary>
	public static void DestroyItem(UMMapiItem * c) {
		if (c->m_pMessage != null) {
			Module.UlRelease(c->m_pMessage);
			c->m_pMessage = null;
		}
		if (c->m_pEntryId != null) {
			UMMapiEntryId * entryId = c->m_pEntryId;
			if (entryId != null) {
				Module.DeleteEntryId(entryId, 1u);
			}
			c->m_pEntryId = null;
		}
	}

	public static void * DeleteEntryId(UMMapiEntryId * c, uint s) {
		Module.DestroyEntryId(c);
		if ((s & 1u) != 0) {
			Module.@delete(c);
		}
		return c;
	}

	public static int main() {
		return 0;
	}

	public static void * DeleteMail(UMMapiMail * c, uint s) {
		Module.DestroyMail(c);
		if ((s & 1u) != 0) {
			Module.@delete(c);
		}
		return c;
	}

	/// <summary>
	/// Only the message is owned: DestroyMail releases m_pMessage but leaves m_pSession alone, so
	/// the session must outlive the mail.
	/// </summary>
	[SpecialName]
	public static UMMapiMail * InitMail(UMMapiMail * c, IMessage * pMessage, UMMapiSession * pSession) {
		c->m_pMessage = pMessage;
		c->m_pSession = pSession;
		return c;
	}

	public static void DestroyMail(UMMapiMail * c) {
		if (c->m_pMessage != null) {
			Module.UlRelease(c->m_pMessage);
			c->m_pMessage = null;
		}
	}

	public static void * DeleteSession(UMMapiSession * c, uint s) {
		Module.DestroySession(c);
		if ((s & 1u) != 0) {
			Module.@delete(c);
		}
		return c;
	}

	/// <summary>
	/// The identity strings start null, and GetUserName and GetUserEmail read null as "not loaded
	/// yet".
	/// </summary>
	[SpecialName]
	public static UMMapiSession * InitSession(UMMapiSession * c) {
		c->m_pSession = null;
		c->m_pszTmpUserEmail = null;
		c->m_pszTmpUsername = null;
		return c;
	}

	public static void * DeleteStoreCache(UMMapiStoreCache * c, uint s) {
		Module.DestroyStoreCache(c);
		if ((s & 1u) != 0) {
			Module.@delete(c);
		}
		return c;
	}

	public static void ReleaseStore(UMMapiSession * c, UMMapiStore * pStore) {
		Module.ReleaseCachedStore(c->m_pStoreCache, pStore);
	}

	/// <summary>
	/// LoadIdentity runs only while the name is still null, so later calls reuse the native string
	/// and copy it into a new managed string each time.
	/// </summary>
	public static string GetUserName(UMMapiSession * c) {
		if (c->m_pszTmpUsername == null) {
			Module.LoadIdentity(c);
		}
		return new string(c->m_pszTmpUsername);
	}

	public static string GetUserEmail(UMMapiSession * c) {
		if (c->m_pszTmpUserEmail == null) {
			Module.LoadIdentity(c);
		}
		return new string(c->m_pszTmpUserEmail);
	}

	/// <summary>
	/// The store comes from the session's store cache. Return it through ReleaseStore or
	/// CloseStore, not by deleting it directly.
	/// </summary>
	public static UMMapiStore * OpenStore(UMMapiSession * c, uint entryIdSize, ENTRYID * pEntryId) {
		return Module.GetCachedStore(c->m_pStoreCache, entryIdSize, pEntryId);
	}

	/// <summary>
	/// Does the same as ReleaseStore: it hands the store back to the session's store cache.
	/// </summary>
	public static void CloseStore(UMMapiSession * c, UMMapiStore * pStore) {
		Module.ReleaseCachedStore(c->m_pStoreCache, pStore);
	}

	/// <summary>
	/// Passing (SIZE_T)-1 for both the minimum and maximum tells Windows to remove as many pages as
	/// it can from the process working set.
	/// </summary>
	public static void TrimWorkingSet() {
		Module.SetProcessWorkingSetSize(Module.GetCurrentProcess(), unchecked((nuint)(-1)), unchecked((nuint)(-1)));
	}

	public static void AddRefStore(UMMapiStore * c) {
		// Increments the store's reference count, with an interlocked call so that concurrent
		// callers do not lose counts.
		Module.InterlockedIncrement(&c->m_refCount);
	}

	/// <summary>
	/// Returns the HRESULT from HrGetOneProp. On success *ppprop points to a MAPI-allocated value,
	/// which the caller frees with MAPIFreeBuffer.
	/// </summary>
	public static int GetStoreProp(UMMapiStore * c, uint ulPropTag, _SPropValue ** ppprop) {
		return Module.HrGetOneProp(c->m_pStore, ulPropTag, ppprop);
	}

	/// <summary>
	/// The byte count is written through c cast to uint*, so this relies on m_cbEntryID being the
	/// first field of UMMapiEntryId.
	/// </summary>
	[SpecialName]
	public static UMMapiEntryId * InitEntryId(UMMapiEntryId * c, string pEntryId) {
		Module.HexToEntryId(pEntryId, (uint * /* cbEntryId */)c, &c->m_lpEntryID);
		return c;
	}

	/// <summary>
	/// m_lpEntryID is nulled after deletion, so repeating the call, or calling it from
	/// DeleteEntryId, is harmless.
	/// </summary>
	public static void DestroyEntryId(UMMapiEntryId * c) {
		if (c->m_lpEntryID != null) {
			Module.@delete(c->m_lpEntryID);
			c->m_lpEntryID = null;
		}
	}

	/// <summary>
	/// Blocks until the critical section is acquired, then sets m_fLock to record that LeaveLock
	/// must release it.
	/// </summary>
	[SpecialName]
	public static SafeLock * EnterLock(SafeLock * c, _RTL_CRITICAL_SECTION * @lock) {
		c->m_lock = @lock;
		Module.EnterCriticalSection(c->m_lock);
		c->m_fLock = true;
		return c;
	}

	/// <summary>
	/// Leaves the section only while m_fLock is set, which stops a double leave after Unlock.
	/// </summary>
	public static void LeaveLock(SafeLock * c) {
		if (c->m_fLock) {
			Module.LeaveCriticalSection(c->m_lock);
		}
	}

	/// <summary>
	/// Releases the lock early and clears m_fLock first, so a later LeaveLock call does not leave the
	/// section a second time.
	/// </summary>
	public static void Unlock(SafeLock * c) {
		c->m_fLock = false;
		Module.LeaveCriticalSection(c->m_lock);
	}

	/// <summary>
	/// c is cast to a critical section, so the struct must begin with one. With 16 entries the
	/// pointer table is 128 bytes on a 64-bit process and 64 bytes on a 32-bit one; m_item starts
	/// at 0.
	/// </summary>
	[SpecialName]
	public static UMMapiStoreCache * InitStoreCache(UMMapiStoreCache * c, IMAPISession * pSession) {
		Module.InitializeCriticalSection((_RTL_CRITICAL_SECTION *)c);
		c->m_pSession = pSession;
		// The table starts with room for 16 store pointers.
		c->m_maxSize = 16;
		c->m_pTable = (UMMapiStore **)@new((uint)(c->m_maxSize * sizeof(UMMapiStore *)));
		c->m_item = 0;
		return c;
	}

	public static void DestroyStoreCache(UMMapiStoreCache * c) {
		// The cached stores are handled before the pointer table is deleted, because
		// DeleteCachedStores still needs the table.
		Module.DeleteCachedStores(c);
		Module.@delete(c->m_pTable);
		c->m_pTable = null;
	}

	public static void * DeleteStore(UMMapiStore * c, uint s) {
		Module.DestroyStore(c);
		if ((s & 1u) != 0) {
			Module.@delete(c);
		}
		return c;
	}

}

namespace MapiLib 
{
/// <summary>
/// Values run from 0 to 7 in declaration order, so inserting a member renumbers every member after
/// it.
/// </summary>
public enum MapiNamedProperty 
{
	Email1EmailAddress,
	Email2EmailAddress,
	Email3EmailAddress,
	HomeAddress,
	WorkAddress,
	OtherAddress,
	Keywords,
	AppointmentStartWhole
}

/// <summary>
/// Copies a native MAPIERROR into managed fields, so the values stay readable after the native
/// structure is freed.
/// </summary>
public class MapiError 
{
	private int m_version;
	private string m_error;
	private string m_component;
	private int m_lowLevelError;
	private int m_context;

	/// <summary>
	/// A null err leaves every number at 0 and both strings empty. A null string pointer inside a
	/// non-null err leaves that string empty.
	/// </summary>
	unsafe public MapiError(_MAPIERROR * err)
	{
		m_version = 0;
		m_error = string.Empty;
		m_component = string.Empty;
		m_lowLevelError = 0;
		m_context = 0;
		if (err != null) {
			m_version = (int)err->ulVersion;
			if (err->lpszError != null) {
				m_error = new string (err->lpszError);
			}
			if (err->lpszComponent != null) {
				m_component = new string (err->lpszComponent);
			}
			m_lowLevelError = (int)err->ulLowLevelError;
			m_context = (int)err->ulContext;
		}
	}
	public int Version {
			get {
				return m_version;
			}
		}
		public string Error {
			get {
				return m_error;
			}
		}
		public string Component {
			get {
				return m_component;
			}
		}

		public int lowLevelError {
			get {
				return m_lowLevelError;
			}
		}

		public int context {
			get {
				return m_context;
			}
		}
	}
public class MapiException : System.ApplicationException
{
	private MapiError lastError;
	/// <summary>
	/// Initializes a new instance of the MapiException class.
	/// </summary>
	public MapiException(string msg, int hr, MapiError pError) : base(msg)
	{
		this.HResult = hr;
		lastError = pError;
	}
	/// <summary>
	/// Initializes a new instance of the MapiException class.
	/// </summary>
	public MapiException(string msg, int hr) : base(msg)
	{
		this.HResult = hr;
		lastError = null;
		// Only failure HRESULTs (negative values) look up details. Reading CurrentSession can
		// create and log on a session if none exists yet.
		if (hr < 0) {
			MapiSession sesh = MapiSession.CurrentSession;
			if (sesh != null) {
				lastError = sesh.GetMapiError(hr);
			}
		}
	}
	/// <summary>
	/// Initializes a new instance of the MapiException class.
	/// </summary>
	public MapiException(string msg): base(msg)
	{
		this.HResult = 0;
		lastError = null;
	}
}
	

	/// <Component>
	///   <Name>MapiLib</Name>
	/// </Component>
	/// <summary>
	///   <para>Managed representation of exceptions caused by a bounds check failure.</para>
	/// </summary>
	public class MapiBoundsException: MapiException 
	{
		private int m_val;
		/// <summary>
		/// <para>Constructs a new instance of the MapiBoundsException class.</para>
		/// </summary>
		public MapiBoundsException(string msg, int val) : base(msg)
		{
			this.m_val = val;
		}
	}
	/// <summary>
	/// A process-wide hook for log output; the delegate is stored in a static field, so it is
	/// shared by the whole process.
	/// </summary>
	public class Logger 
	{
		public delegate void LoggerFunc(Logger.LoggerLevel level, string pMsg);

		static Logger.LoggerFunc m_pLogFunc = null;

		public enum LoggerLevel
		{
			LOGLEV_FATAL = 4,
			LOGLEV_ERROR = 3,
			LOGLEV_INFO = 2,
			LOGLEV_WARN = 1,
			LOGLEV_DEBUG = 0
		}

		public static void SetLogFunc(Logger.LoggerFunc func)
		{
			m_pLogFunc = func;
		}

		/// <summary>
		/// The callback runs first if one is set, and the message is then written to the console
		/// whether or not a callback exists.
		/// </summary>
		public static void Log(Logger.LoggerLevel lev, string pMsg)
		{
			if (m_pLogFunc != null) {
				m_pLogFunc(lev, pMsg);
			}
			System.Console.WriteLine(pMsg);
		}
	}
/// <summary>
/// Holds attachment metadata set by the caller, plus a native item pointer used only to fetch the
/// body. The attachment never releases that pointer.
/// </summary>
public class MapiAttachment
{
	private string m_name;
	private string m_filename;
	private int m_size;
	private int m_attachmentNum;
	private unsafe UMMapiItem * m_item;
	private string m_body;
	public unsafe MapiAttachment(UMMapiItem * item)
	{
		m_name = null;
		m_filename = null;
		m_size = 0;
		m_attachmentNum = 0;
		m_item = item;
		m_body = null;
	}
	public string Name {
			get {
				return m_name;
			}
			set {
				m_name = value;
			}
		}
		public string Filename {
			get {
				return m_filename;
			}
			set {
				m_filename = value;
			}
		}
	/// <summary>
	/// For "report.pdf", GetExtension returns ".pdf" and Substring(1) drops the dot, giving "pdf".
	/// A name with no extension, a null name, or one that makes GetExtension throw gives an empty
	/// string.
	/// </summary>
	public string Extension
	{
		get
		{
			string extension = string.Empty;
			try {
				if (m_filename != null) {
					extension = Path.GetExtension(m_filename);
					if (extension != null && extension.Length > 0) {
						extension = extension.Substring(1);
					}
				}
			} catch (System.Exception) {
			}
			return extension;
		}
	}

	public int Size {
			get {
				return m_size;
			}
			set {
				m_size = value;
			}
		}
		public int AttachmentNum {
			get {
				return m_attachmentNum;
			}
			set {
				m_attachmentNum = value;
			}
		}
	/// <summary>
	/// The body is fetched once and cached. If GetAttachmentBody returns null, the fetch is tried
	/// again on the next read.
	/// </summary>
	public unsafe string Body {
			get {
				if (m_body == null) {
					m_body = Module.GetAttachmentBody(m_item, m_attachmentNum);
				}
				return m_body;
			}
		}
}
	/// <Component>
	///   <Name>MapiFolder</Name>
	/// </Component>
	public partial class MapiFolder: IDisposable
	{

		private unsafe UMMapiFolder* m_pFolder;

		private   bool m_disposed;

		unsafe public MapiFolder (UMMapiFolder* pFolder)
		{
			this.m_pFolder = pFolder;
		}

		public virtual void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Write-only: the DateTime is passed to Module.Restrict for the native folder.
		/// </summary>
		public  DateTime Restrict {
			set {
				unsafe {
					Module.Restrict(m_pFolder, value);
				}
			}
		}

		unsafe public void GoToFirst()
		{
			Module.GoToFirst(m_pFolder);
		}

		unsafe public object GetRows(int numRows)
		{
			return Module.GetRows(m_pFolder, numRows);
		}
	}


	/// <Component>
	///   <Name>MapiItem</Name>
	/// </Component>
	public partial class MapiItem: IDisposable
	{
		private bool m_disposed;
		private unsafe UMMapiItem* m_pItem;

		unsafe public MapiItem(UMMapiItem* pItem)
		{
			this.m_pItem = pItem;
			m_disposed = false;
		}
		public virtual void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public  string To {
			get {
				unsafe {
					return GetStringProperty(Module.PR_DISPLAY_TO_A);
				}
			}
		}

		public  string Cc {
			get {
				unsafe {
					return GetStringProperty(235077662u);
				}
			}
		}

		public  string Bcc {
			get {
				unsafe {
					return GetStringProperty(235012126u);
				}
			}
		}

		public  string SenderName {
			get {
				unsafe {
					return GetStringProperty(203030558u);
				}
			}
		}

		public  string SenderSmtpAddress {
			get {
				unsafe {
					return GetStringProperty(203358238u);
				}
			}
		}

		public  string Subject {
			get {
				unsafe {
					return GetStringProperty(Module.PR_SUBJECT_A);
				}
			}
		}

		/// <summary>
		/// IndexerName makes this indexer appear as a property named Attachments to languages that
		/// use named indexed properties. maxAttachments is passed to GetAttachments unchanged.
		/// </summary>
		[IndexerName("Attachments")]
		public unsafe MapiAttachment[] this[int maxAttachments] {
			get {
				return Module.GetAttachments(m_pItem, maxAttachments);
			}
		}

		unsafe public void Delete()
		{
			Module.DeleteFromFolder(m_pItem);
		}

		/// <summary>
		/// A null result from the native layer becomes an empty string, so the string properties
		/// such as To and Subject never return null.
		/// </summary>
		unsafe private string GetStringProperty(uint ulPropTag)
		{
			string p = Module.GetStringProp(m_pItem, ulPropTag);
			if (p == null) {
				p = string.Empty;
			}
			return p;
		}
	}
	/// <Component>
	///   <Name>MapiMail</Name>
	/// </Component>

	public partial class MapiMail: IDisposable
	{
		private bool m_disposed;
		private unsafe UMMapiMail* m_pMail;

		unsafe public MapiMail (UMMapiMail* pMail)
		{
			this.m_pMail = pMail;
			m_disposed = false;
		}

		public virtual void Dispose ()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		unsafe public void Send ()
		{
			Module.Send(m_pMail);
		}
	}

	/// <Component>
	///   <Name>MapiStore</Name>
	/// </Component>

	public partial class MapiStore: IDisposable
	{
		private bool m_disposed;
		private unsafe UMMapiStore* m_pStore;
		unsafe public MapiStore(UMMapiStore* pStore)
		{
			this.m_pStore = pStore;
			m_disposed = false;
		}
		public virtual void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clears the pointer without releasing anything. MapiSession.ReleaseStore calls this after
		/// handing the store back to the cache, so the wrapper no longer refers to it.
		/// </summary>
		unsafe public void Detach()
		{
			m_pStore = null;
		}

		unsafe public UMMapiStore* get_UMStore()
		{
			return m_pStore;
		}
	}

public partial class MapiSession 
{
	private static Outlook.Application m_ApplicationObject = null;
	private unsafe UMMapiSession* m_UMMapiSession;
	private static MapiSession m_CurrentGlobalMapiSession = null;

	/// <summary>
	/// Logon runs before the static field is set, so if Logon throws, the field stays null and the
	/// next read tries again.
	/// </summary>
	public static MapiSession CurrentSession {
		get {
			if (m_CurrentGlobalMapiSession == null) {
				MapiSession currentSession = new MapiSession();
				currentSession.Logon();
				m_CurrentGlobalMapiSession = currentSession;
			}
			return m_CurrentGlobalMapiSession;
		}
	}
	public static Outlook.Application ApplicationObject {
			set {
				m_ApplicationObject = value;
			}
		}

	/// <summary>
	/// Cleans up lingering MAPI resources prevents memory leaks.
	/// </summary>
	public static void Cleanup()
	{
		// Logs off and clears the shared session, so the next read of CurrentSession creates and
		// logs on a new one.
		if (m_CurrentGlobalMapiSession != null) {
			m_CurrentGlobalMapiSession.Logoff();
			m_CurrentGlobalMapiSession = null;
		}
	}

	/// <summary>
	/// Returns null instead of a wrapper when the native layer yields no message.
	/// </summary>
	unsafe public MapiMail CreateMessage()
	{
		UMMapiMail * pMail = Module.CreateMessage(m_UMMapiSession);
		MapiMail result;
		if (pMail != null) {
			result = new MapiMail(pMail);
		} else {
			result = null;
		}
		return result;
	}

	public unsafe string CurrentProfileName {
			get {
				return Module.GetProfileName(m_UMMapiSession);
			}
		}

		public unsafe string CurrentUserName {
			get {
				return Module.GetUserName(m_UMMapiSession);
			}
		}

		public unsafe string CurrentUserEmail {
			get {
				return Module.GetUserEmail(m_UMMapiSession);
			}
		}

		/// <summary>
		/// The store is returned to the cache first and then detached, so the MapiStore no longer
		/// points at it.
		/// </summary>
		unsafe public void ReleaseStore (MapiStore pStore)
		{
			Module.ReleaseStore(m_UMMapiSession, pStore.get_UMStore());
			pStore.Detach();
		}
		unsafe public MapiError GetMapiError (int hr)
		{
			return Module.GetMapiError(m_UMMapiSession, hr);
	}

	unsafe private void Logoff()
	{
		Module.Logoff(m_UMMapiSession);
	}
}

}
