// Stand-in for the native client DLL (C++/MFC) and the CRT, MFC and PDF library it links: the Module1 natives that Alsavan's decompiled code calls, with the signatures of their call sites.
// The DLL's own objects can't be had here, so their functions are blank: they change nothing and answer "no" / 0 / null.
// Memory and CRT helpers that .NET can do itself do the real work; MFC's Afx throws become .NET exceptions.
using System;
using System.IO;
using System.Runtime.InteropServices;
using ATL;

internal unsafe partial class Module1
{
    // Native globals: the application object, the PDF writer and handle, arrow sizes of a PDF line, a string id.
    internal static CKlientDLLApp* gpKlientDLLApp;
    internal static CPdf* gpPdf;
    internal static PDF_s* gpPdfHandle;
    internal static int gArrowLength;
    internal static int gArrowHalfWidth;
    internal static uint bji;

    // CRT and Win32.
    internal static void* @new(uint size) { return (void*)Marshal.AllocHGlobal((int)(size == 0 ? 1 : size)); }
    internal static void delete(void* p) { Marshal.FreeHGlobal((IntPtr)p); }
    internal static void delete(void* p, uint size) { Marshal.FreeHGlobal((IntPtr)p); }
    /// <summary>
    /// A failed allocation throws OutOfMemoryException here. The CRT's calloc returns null instead.
    /// </summary>
    internal static void* calloc(uint count, uint size) { return AllocZeroed(count * size); }
    /// <summary>
    /// Neither branch zeroes memory here. The CRT's _recalloc clears the bytes added beyond the old
    /// size, and with a null pointer it zeroes the whole block as calloc does.
    /// </summary>
    internal static void* _recalloc(void* p, uint count, uint size) { return p == null ? @new(count * size) : (void*)Marshal.ReAllocHGlobal((IntPtr)p, (IntPtr)((long)count * size)); }
    internal static void free(void* p) { Marshal.FreeHGlobal((IntPtr)p); }
    internal static void* memmove(void* dest, void* src, uint count) { Buffer.MemoryCopy(src, dest, count, count); return dest; }
    /// <summary>
    /// A failed allocation throws OutOfMemoryException here. COM's CoTaskMemAlloc returns null
    /// instead.
    /// </summary>
    internal static void* CoTaskMemAlloc(uint size) { return (void*)Marshal.AllocCoTaskMem((int)size); }
    private static void* AllocZeroed(uint size)
    {
        byte* p = (byte*)@new(size);
        for (uint i = 0; i < size; i++) p[i] = 0;
        return p;
    }
    /// <summary>
    /// This is one slot shared by every thread. The CRT gives each thread its own errno.
    /// </summary>
    private static readonly int* errnoSlot = (int*)AllocZeroed(sizeof(int));
    internal static int* _errno() { return errnoSlot; }
    /// <summary>
    /// This returns to the caller, which then goes on. The CRT's default invalid-parameter handler
    /// ends the process instead.
    /// </summary>
    internal static void _invalid_parameter_noinfo() { }
    /// <summary>
    /// This throws an exception that callers can catch. The CRT's _invoke_watson ends the process.
    /// </summary>
    internal static void _invoke_watson(int expression, int function, int file, uint line, uint reserved) { throw new InvalidOperationException("_invoke_watson"); }
    internal static void bzj() { throw new OutOfMemoryException(); }
    /// <summary>
    /// This gives the error saved after the last P/Invoke marked SetLastError. Win32's GetLastError
    /// reads the thread's current value.
    /// </summary>
    internal static uint GetLastError() { return (uint)Marshal.GetLastWin32Error(); }
    internal static int StrCmp(sbyte* a, sbyte* b) { return string.CompareOrdinal(new string(a), new string(b)); }
    // No code page converter: the conversion fails, as the callers check for.
    internal static int WideCharToMultiByte(uint codePage, uint flags, char* src, int srcLength, sbyte* dest, int destSize, sbyte* defaultChar, int* usedDefaultChar) { return 0; }
    internal static int MultiByteToWideChar(uint codePage, uint flags, sbyte* src, int srcLength, char* dest, int destSize) { return 0; }
    /// <summary>
    /// Every pair of ranges compares equal in both collate helpers, unlike the CRT's locale
    /// collation.
    /// </summary>
    internal static int _Strcoll(sbyte* first1, sbyte* last1, sbyte* first2, sbyte* last2, _Collvec* collvec) { return 0; }
    internal static int _Wcscoll(char* first1, char* last1, char* first2, char* last2, _Collvec* collvec) { return 0; }

    // MFC.
    internal static void AfxThrowMemoryException() { throw new OutOfMemoryException(); }
    internal static void AfxThrowOleException(int hr) { throw new COMException(null, hr); }
    internal static void AfxThrowInvalidArgException() { throw new ArgumentException(); }
    internal static void AfxThrowArchiveException(int cause, int fileName) { throw new IOException("archive exception " + cause); }
    internal static void AfxThrowFileException(int cause, int osError, int fileName) { throw new IOException("file exception " + cause); }
    internal static void AfxTryCleanup() { }
    internal static void AbortProc(int hdc, int code) { }
    internal static int dch(CWinApp* app) { return 0; }
    internal static void cqn(COleDispatchDriver* p) { }
    internal static void cqo(COleDispatchDriver* p) { }
    internal static void cvn(CPtrArray* p, int index, void* element) { }
    internal static uint cwl(CArchive* ar) { return 0; }
    internal static void cwm(CArchive* ar, uint count) { }
    internal static uint cwj(CArchive* ar, void* buffer, uint count) { return 0; }
    internal static void cwk(CArchive* ar, void* buffer, uint count) { }

    // ATL strings (CStringA, and ch its simple-string base).
    internal static void cos(CStringA* p) { }
    internal static void cot(CStringA* p, CStringA* source) { }
    internal static void cor(CStringA* p, CStringA* source) { }
    internal static int cop(CStringA* p, sbyte* other) { return 0; }
    internal static bool cou(ch* p) { return true; }
    internal static int cov(ch* p) { return 0; }
    internal static void cow(ch* p) { }
    internal static sbyte* cox(ch* p) { return null; }
    internal static void cft(std.hq* p, uint count, char ch) { }
    internal static void cfx(std.hl* p, uint count, sbyte ch) { }
    internal static char* cge(std.hw* p) { return null; }
    internal static sbyte* dhu(std.hx* p) { return null; }

    // PDF library.
    internal static void PDF_close(PDF_s* p) { }
    internal static void PDF_delete(PDF_s* p) { }
    internal static void PDF_restore(PDF_s* p) { }
    internal static void PDF_moveto(PDF_s* p, float x, float y) { }
    internal static void PDF_lineto(PDF_s* p, float x, float y) { }
    internal static void PDF_stroke(PDF_s* p) { }
    internal static void PDF_fill_stroke(PDF_s* p) { }
    internal static void PDF_set_text_pos(PDF_s* p, float x, float y) { }
    internal static void PDF_show(PDF_s* p, sbyte* text) { }
    internal static void dep(CPdf* p) { }
    internal static float dev(CPdf* p, float x) { return 0; }
    internal static double dew(CPdf* p, float y) { return 0; }
    internal static double civ() { return 0; }

    // The client DLL's own functions.
    internal static void ErrorMessage(uint stringId) { }
    internal static void InfoMessage(uint stringId) { }
    internal static int PQuery(uint titleId, uint textId, int buttons, int defaultButton, uint helpId) { return 0; }
    internal static int GetSubStringCount(sbyte* text, sbyte separator, int start) { return 0; }
    internal static int PrintStdHeader(CPrintData* printData, sbyte* listName, int page, int width, int incWidth, bool withVersion) { return 0; }
    internal static void bls(CInt* p, CInt* source) { }
    internal static void czj(CPOrgNo* p) { }
    internal static void czn(CPOrgNo* p, CPOrgNo* source) { }
    internal static void cru(CPDateEx* p, CPDateEx* source) { }
    internal static void cit(CApplFaltData* p, CApplFaltData* source) { }
    internal static void dem(CRegisterData* p, CRegisterData* source) { }
    internal static void cir(iq* p, int newSize, int growBy) { }
    internal static void cis(ir* p, int newSize, int growBy) { }
    internal static void cfm(cb* p, int newSize, int growBy) { }
    internal static void byv(gr* p, int newSize, int growBy) { }
    internal static void ccp(CKlientDLLApp* app, CStringA* a, CStringA* b) { }
    internal static void bza(CDBData* p) { }
    internal static void bzb(CDBData* p, CPRecordSet* recordSet, CPDBConnection* connection) { }
    internal static bool cqg(uint handle, BookmarkRS* bookmark) { return false; }
    internal static bool cve(int handle, int other) { return false; }
    internal static bool dap(uint handle) { return false; }
    internal static bool cxd(CPDBTable* p) { return false; }
    internal static bool cxg(CPDBTable* p, bool delete) { return false; }
    internal static void cxv(CPGridDataImportMall* p) { }
    internal static void cpr(CPBackup* p) { }
    internal static void cps(CPBackup* p) { }
    internal static int dfa(CPBackup* p, sbyte* path) { return 0; }
    internal static void csi(CAbortDlg* p, int close) { }
    internal static void csk(CAbortDlg* p, int stringId, sbyte* text) { }
    internal static void brh(CCheckInOut* p) { }
    internal static void btw(CCheckInOut* p) { }
    internal static bool bsf(CCheckInOut* p, int op, CStringA* fileList, int mission) { return false; }
}
