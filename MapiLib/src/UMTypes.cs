/*
 * Plain structs lay out native MAPI wrapper objects as unsafe pointers so managed code can reach
 * them. A session points to its store cache. The cache holds a table of store pointers behind its
 * critical section, and each store points back to its cache. Items and mail point to their
 * session, and SafeLock points at a critical section.
 */
using System;

// The native objects behind MapiLib's managed classes. Layout facts the Module code relies on:
// m_cbEntryID comes first in UMMapiEntryId, the lock comes first in UMMapiStoreCache.

unsafe public struct UMMapiEntryId
{
	public uint m_cbEntryID;
	public ENTRYID * m_lpEntryID;
}

unsafe public struct UMMapiSession
{
	public IMAPISession * m_pSession;
	public sbyte * m_pszTmpUsername;
	public sbyte * m_pszTmpUserEmail;
	public UMMapiStoreCache * m_pStoreCache;
}

unsafe public struct UMMapiStoreCache
{
	public _RTL_CRITICAL_SECTION m_lock;
	public IMAPISession * m_pSession;
	public int m_maxSize;
	public int m_item;
	/// <summary>
	/// Pointer to pointers: a table whose entries each point to a UMMapiStore.
	/// </summary>
	public UMMapiStore ** m_pTable;
}

unsafe public struct UMMapiStore
{
	public IMAPIProp * m_pStore;
	public UMMapiEntryId m_entryId;
	public int m_refCount;
	public UMMapiStoreCache * m_pCache;
}

unsafe public struct UMMapiFolder
{
	public IMAPIFolder * m_pFolder;
	public IMAPITable * m_pContentsTable;
	public _SPropTagArray * m_ptaCols;
	public IMAPITable * m_pResTable;
	public _SRestriction * m_pRestriction;
}

unsafe public struct UMMapiItem
{
	public IMessage * m_pMessage;
	/// <summary>
	/// Held by pointer here, while UMMapiStore embeds its UMMapiEntryId by value.
	/// </summary>
	public UMMapiEntryId * m_pEntryId;
	public UMMapiSession * m_pSession;
}

unsafe public struct UMMapiMail
{
	public IMessage * m_pMessage;
	public UMMapiSession * m_pSession;
}

unsafe public struct SafeLock
{
	public _RTL_CRITICAL_SECTION * m_lock;
	public bool m_fLock;
}
