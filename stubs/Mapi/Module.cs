// Stand-in for the native functions MapiLib's Module imports: the C runtime over Marshal and
// Buffer, Win32 (critical sections, interlocked calls, the working set) over .NET, and Extended
// MAPI over the mail client stand-in's store, in process (MapiStub). Same names and signatures as
// the imports they replace; compiled into MapiLib.dll.
using System;
using System.Runtime.InteropServices;
using System.Threading;

unsafe internal partial class Module
{
	// C runtime

	public static void * memcpy(void * _Dst, void * _Src, uint _Size) {
		// Any other pair of sizes is ignored and success is returned, unlike Win32, which sets the
		// process's working-set limits.
		Buffer.MemoryCopy(_Src, _Dst, _Size, _Size);
		return _Dst;
	}

	public static void * memset(void * _Dst, int _Val, uint _Size) {
		for (uint i = 0; i < _Size; i++)
			((byte *)_Dst)[i] = (byte)_Val;
		return _Dst;
	}

	public static int memcmp(void * _Buf1, void * _Buf2, uint _Size) {
		for (uint i = 0; i < _Size; i++)
			if (((byte *)_Buf1)[i] != ((byte *)_Buf2)[i])
				return ((byte *)_Buf1)[i] < ((byte *)_Buf2)[i] ? -1 : 1;
		return 0;
	}

	public static void * @new(uint byteCount) {
		return (void *)Marshal.AllocHGlobal((IntPtr)Math.Max(byteCount, 1u));
	}

	public static void @delete(void * ptr) {
		if (ptr != null)
			Marshal.FreeHGlobal((IntPtr)ptr);
	}

	public static sbyte * strcpy(sbyte * _Dest, sbyte * _Source) {
		uint i = 0;
		do _Dest[i] = _Source[i]; while (_Source[i++] != 0);
		return _Dest;
	}

	public static uint strlen(sbyte * _Str) {
		uint n = 0;
		while (_Str[n] != 0)
			n++;
		return n;
	}

	// The C++ exception helpers: no native exception ever passes through here.

	public static int __CxxQueryExceptionSize() {
		return 8 * IntPtr.Size;
	}

	public static int __CxxRegisterExceptionObject(void * v1, void * v2) {
		return 1;
	}

	public static void __CxxUnregisterExceptionObject(void * v1, int v2) {
	}

	public static int __CxxDetectRethrow(void * v1) {
		return 0;
	}

	public static int __CxxExceptionFilter(void * v1, void * v2, int v3, void * v4) {
		return 0;
	}

	// Win32

	public static void * GetCurrentProcess() {
		return (void *)-1;
	}

	/// <summary>Both sizes (SIZE_T)-1 ask for the working set to be trimmed: a full collection here.</summary>
	public static int SetProcessWorkingSetSize(void * hProcess, nuint dwMinimumWorkingSetSize, nuint dwMaximumWorkingSetSize) {
		if (dwMinimumWorkingSetSize == unchecked((nuint)(-1)) && dwMaximumWorkingSetSize == unchecked((nuint)(-1))) {
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
		return 1;
	}

	public static int InterlockedIncrement(System.Int32 * addend) {
		return Interlocked.Increment(ref *addend);
	}

	public static int InterlockedDecrement(System.Int32 * addend) {
		return Interlocked.Decrement(ref *addend);
	}

	public static void InitializeCriticalSection(_RTL_CRITICAL_SECTION * lpCriticalSection) {
		lpCriticalSection->DebugInfo = GCHandle.ToIntPtr(GCHandle.Alloc(new object()));
	}

	public static void EnterCriticalSection(_RTL_CRITICAL_SECTION * lpCriticalSection) {
		Monitor.Enter(GCHandle.FromIntPtr(lpCriticalSection->DebugInfo).Target);
	}

	public static void LeaveCriticalSection(_RTL_CRITICAL_SECTION * lpCriticalSection) {
		Monitor.Exit(GCHandle.FromIntPtr(lpCriticalSection->DebugInfo).Target);
	}

	// MAPI

	public static int MAPIInitialize(void * lpMapiInit) {
		return MapiStub.Initialize();
	}

	public static void MAPIUninitialize() {
		MapiStub.Uninitialize();
	}

	public static int MAPILogonEx(uint ulUIParam, sbyte * lpszProfileName, sbyte * lpszPassword, uint flFlags, IMAPISession ** ppSession) {
		// The window, profile name, password and flags are all ignored here, unlike MAPILogonEx,
		// which uses them to choose a profile and log on to it.
		return MapiStub.Logon(ppSession);
	}

	public static int MAPIAllocateBuffer(uint cbSize, void ** lppBuffer) {
		*lppBuffer = @new(cbSize);
		memset(*lppBuffer, 0, cbSize);
		return 0;
	}

	public static uint MAPIFreeBuffer(void * lpBuffer) {
		@delete(lpBuffer);
		return 0;
	}

	public static void FreeProws(_SRowSet * prows) {
		if (prows == null)
			return;
		for (uint i = 0; i < prows->cRows; i++)
			MAPIFreeBuffer((&prows->aRow)[i].lpProps);
		MAPIFreeBuffer(prows);
	}

	public static uint UlRelease(void * pvFrom) {
		return pvFrom == null ? 0 : MapiStub.Release((IUnknown *)pvFrom);
	}

	public static int HrGetOneProp(IMAPIProp * pmp, uint ulPropTag, _SPropValue ** ppprop) {
		return MapiStub.GetOneProp(pmp->m_unk, ulPropTag, ppprop);
	}

	public static int HrQueryAllRows(IMAPITable * ptable, _SPropTagArray * lpPropTags, _SRestriction * lpRestriction, _SSortOrderSet * lpSortOrderSet, int crowsMax, _SRowSet ** pprows) {
		int hr = 0;
		if (lpPropTags != null)
			hr = ptable->SetColumns(lpPropTags, 0);
		if (hr >= 0)
			hr = ptable->Restrict(lpRestriction, 0);
		if (hr >= 0)
			hr = ptable->SeekRow(0, 0, null);
		if (hr >= 0)
			hr = ptable->QueryRows(crowsMax > 0 ? crowsMax : int.MaxValue, 0, pprows);
		return hr;
	}

	public static IMalloc * MAPIGetDefaultMalloc() {
		return MapiStub.DefaultMalloc();
	}

	public static int OpenIMsgSession(IMalloc * pmalloc, uint cbSize, _MSGSESS ** ppsess) {
		*ppsess = MapiStub.Wrap<_MSGSESS>(new object());
		return 0;
	}

	public static void CloseIMsgSession(_MSGSESS * psess) {
		UlRelease(psess);
	}

	public static int StgCreateDocfile(ushort * pwcsName, uint grfMode, uint reserved, IStorage ** ppstgOpen) {
		return MapiStub.CreateStorage(new string((char *)pwcsName), ppstgOpen);
	}

	public static int WriteClassStg(IStorage * pStg, _GUID * rclsid) {
		return MapiStub.WriteClass(pStg->m_unk, rclsid);
	}
}
