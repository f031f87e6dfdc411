// Stand-in for Extended MAPI: the MAPI structures MapiLib uses, laid out as in the Windows headers,
// and the MAPI interfaces as unmanaged structs. An interface struct holds a GCHandle to the object
// of the mail client stand-in it stands for, and offers the few methods MapiLib calls; the work is
// done in process by MapiStub over the stand-in's store. Compiled into MapiLib.dll.
using System;
using System.Runtime.InteropServices;

public unsafe struct ENTRYID
{
	public fixed byte abFlags[4];
	public fixed byte ab[1];
}

public unsafe struct _GUID
{
	public uint Data1;
	public ushort Data2;
	public ushort Data3;
	public fixed byte Data4[8];
}

public unsafe struct _SBinary
{
	public uint cb;
	public byte * lpb;
}

public unsafe struct _SLPSTRArray
{
	public uint cValues;
	public sbyte ** lppszA;
}

[StructLayout(LayoutKind.Explicit)]
public unsafe struct __UPV
{
	[FieldOffset(0)] public int l;
	[FieldOffset(0)] public ushort b;
	[FieldOffset(0)] public long li;
	[FieldOffset(0)] public sbyte * lpszA;
	[FieldOffset(0)] public _SBinary bin;
	[FieldOffset(0)] public _SLPSTRArray MVszA;
	[FieldOffset(0)] public int err;
}

public struct _SPropValue
{
	public uint ulPropTag;
	public uint dwAlignPad;
	public __UPV Value;
}

public unsafe struct _SRow
{
	public uint ulAdrEntryPad;
	public uint cValues;
	public _SPropValue * lpProps;
}

/// <summary>cRows rows follow from aRow on.</summary>
public struct _SRowSet
{
	public uint cRows;
	public _SRow aRow;
}

/// <summary>cValues tags follow from aulPropTag on.</summary>
public struct _SPropTagArray
{
	public uint cValues;
	public uint aulPropTag;
}

/// <summary>A property restriction (RES_PROPERTY): the row's ulPropTag compared by relop with lpProp.</summary>
public unsafe struct _SRestriction
{
	public uint rt;
	public uint relop;
	public uint ulPropTag;
	public _SPropValue * lpProp;
}

public struct _SSortOrderSet
{
	public uint cSorts;
	public uint cCategories;
	public uint cExpanded;
}

public unsafe struct _MAPINAMEID
{
	public _GUID * lpguid;
	public uint ulKind;
	public int lID;
	public ushort * lpwstrName;
}

public unsafe struct _MAPIERROR
{
	public uint ulVersion;
	public sbyte * lpszError;
	public sbyte * lpszComponent;
	public uint ulLowLevelError;
	public uint ulContext;
}

public struct _RTL_CRITICAL_SECTION
{
	public IntPtr DebugInfo;
	public int LockCount;
	public int RecursionCount;
	public IntPtr OwningThread;
	public IntPtr LockSemaphore;
	public UIntPtr SpinCount;
}

/// <summary>The common head of every MAPI interface struct here: the object it stands for and a reference count.</summary>
public struct IUnknown
{
	public IntPtr m_handle;
	public int m_refs;
}

public unsafe struct IMAPISession
{
	public IUnknown m_unk;
	public int OpenMsgStore(uint cbEntryID, ENTRYID * lpEntryID, IMAPIProp ** lppMDB) { return MapiStub.OpenMsgStore(m_unk, cbEntryID, lpEntryID, lppMDB); }
	public int QueryIdentity(IMAPIProp ** lppIdentity) { return MapiStub.QueryIdentity(m_unk, lppIdentity); }
	public int GetLastError(int hResult, uint ulFlags, _MAPIERROR ** lppMAPIError) { return MapiStub.GetLastError(m_unk, hResult, lppMAPIError); }
	public int Logoff(uint ulUIParam, uint ulFlags, uint ulReserved) { return 0; }
}

/// <summary>A property object: a store, an attachment, an identity, or any other interface cast to it.</summary>
public unsafe struct IMAPIProp
{
	public IUnknown m_unk;
	public int OpenEntry(uint cbEntryID, ENTRYID * lpEntryID, uint * lpulObjType, void ** lppUnk) { return MapiStub.OpenEntry(m_unk, cbEntryID, lpEntryID, lpulObjType, lppUnk); }
	public int GetIDsFromNames(uint cPropNames, _MAPINAMEID ** lppPropNames, uint ulFlags, _SPropTagArray ** lppPropTags) { return MapiStub.GetIDsFromNames(m_unk, cPropNames, lppPropNames, lppPropTags); }
}

public unsafe struct IMAPIFolder
{
	public IUnknown m_unk;
	public int GetContentsTable(uint ulFlags, IMAPITable ** lppTable) { return MapiStub.GetContentsTable(m_unk, lppTable); }
	public int CreateMessage(_GUID * lpInterface, uint ulFlags, IMessage ** lppMessage) { return MapiStub.CreateMessage(m_unk, lppMessage); }
	public int DeleteMessage(uint cbEntryID, ENTRYID * lpEntryID) { return MapiStub.DeleteMessage(m_unk, cbEntryID, lpEntryID); }
}

public unsafe struct IMAPITable
{
	public IUnknown m_unk;
	public int SetColumns(_SPropTagArray * lpPropTagArray, uint ulFlags) { return MapiStub.SetColumns(m_unk, lpPropTagArray); }
	public int Restrict(_SRestriction * lpRestriction, uint ulFlags) { return MapiStub.Restrict(m_unk, lpRestriction); }
	public int SeekRow(uint bkOrigin, int lRowCount, int * lplRowsSought) { return MapiStub.SeekRow(m_unk, bkOrigin, lRowCount, lplRowsSought); }
	public int QueryRows(int lRowCount, uint ulFlags, _SRowSet ** lppRows) { return MapiStub.QueryRows(m_unk, lRowCount, lppRows); }
}

public unsafe struct IMessage
{
	public IUnknown m_unk;
	public int GetAttachmentTable(uint ulFlags, IMAPITable ** lppTable) { return MapiStub.GetAttachmentTable(m_unk, lppTable); }
	public int OpenAttach(uint ulAttachmentNum, _GUID * lpInterface, uint ulFlags, IMAPIProp ** lppAttach) { return MapiStub.OpenAttach(m_unk, ulAttachmentNum, lppAttach); }
	public int GetRecipientTable(uint ulFlags, IMAPITable ** lppTable) { return MapiStub.GetRecipientTable(m_unk, lppTable); }
	public int SetProps(uint cValues, _SPropValue * lpPropArray, void * lppProblems) { return MapiStub.SetProps(m_unk, cValues, lpPropArray); }
	public int SubmitMessage(uint ulFlags) { return MapiStub.SubmitMessage(m_unk); }
	/// <summary>Copies the message into a storage made by StgCreateDocfile.</summary>
	public int CopyTo(IStorage * lpDestObj) { return MapiStub.CopyTo(m_unk, lpDestObj); }
}

public unsafe struct IStorage
{
	public IUnknown m_unk;
	public int Commit(uint grfCommitFlags) { return MapiStub.Commit(m_unk); }
}

public struct IMalloc
{
	public IUnknown m_unk;
}

public struct _MSGSESS
{
	public IUnknown m_unk;
}
