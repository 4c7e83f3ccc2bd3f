// Stand-in for the native client DLL (C++/MFC): blank native types that Alsavan's decompiled code reaches through pointers. Their real layout lives in the DLL, which can't be had here.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// ch is the base of ATL::CStringA, the simple string that cox/cov/cou/cow read.
[NativeCppClass] internal struct ch { }

// MFC, ATL and CRT types.
[NativeCppClass] internal struct AFX_EXCEPTION_LINK { }
[NativeCppClass] internal struct CArchive { }
[NativeCppClass] internal struct CException { }
[NativeCppClass] internal struct CObject { }
[NativeCppClass] internal struct COleDispatchDriver { }
[NativeCppClass] internal struct CPtrArray { }
[NativeCppClass] internal struct CStringArray { }
[NativeCppClass] internal struct CWinApp { }
[NativeCppClass] internal struct _Collvec { }
[NativeCppClass] internal struct PDF_s { }

// The client DLL's own classes.
[NativeCppClass] internal struct BookmarkRS { }
[NativeCppClass] internal struct CAbortDlg { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CApplFaltData { }
[NativeCppClass] internal struct CBackup { }
[NativeCppClass] internal struct CCheckInOut { }
[NativeCppClass] internal struct CColInfo { }
[NativeCppClass] internal struct CCreateKlientArg { }
[NativeCppClass] internal struct CDBData { }
[NativeCppClass] internal struct CDBLockDerived { }
[NativeCppClass] internal struct CImport { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 132)] internal struct CImportKlient { }
[NativeCppClass] internal struct CImportSRU { }
[NativeCppClass] internal struct CKlientDLLApp { }
[NativeCppClass] internal struct CKlientImportGridData { }
[NativeCppClass] internal struct CLon600BackupInfo { }
[NativeCppClass] internal struct CMission { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 100)] internal struct CMissionRow { }
[NativeCppClass] internal struct CPBackup { }
[NativeCppClass] internal struct CPDateEx { }
[NativeCppClass] internal struct CPDBConnection { }
[NativeCppClass] internal struct CPDBTable { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 200)] internal struct CPdf { }
[NativeCppClass] internal struct CPerson { }
[NativeCppClass] internal struct CPGridDataImportMall { }
[NativeCppClass] internal struct CPrintData { }
[NativeCppClass] internal struct CPRecordSet { }
[NativeCppClass] internal struct CReceiveRev { }
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CRegisterData { }
[NativeCppClass] internal struct CSendRec { }
[NativeCppClass] internal struct CSktCheck { }
[NativeCppClass] internal struct CTableReport { }
[NativeCppClass] internal struct CTidApp { }
[NativeCppClass] internal struct CTRDataTest { }
[NativeCppClass] internal struct ICLonAutomation { }

// Compiler-named helpers: arrays (cb, gr, iq, ir), ANSI/wide conversion buffers (gd, ge) and gcroot
// slots that hold a GCHandle to a managed wrapper (cf, gc, gk, gl, gt, it).
[NativeCppClass] internal struct cb { }
[NativeCppClass] internal struct cf { }
[NativeCppClass] internal struct gc { }
[NativeCppClass] internal struct gd { }
[NativeCppClass] internal struct ge { }
[NativeCppClass] internal struct gk { }
[NativeCppClass] internal struct gl { }
[NativeCppClass] internal struct gr { }
[NativeCppClass] internal struct gt { }
[NativeCppClass] internal struct iq { }
[NativeCppClass] internal struct ir { }
[NativeCppClass] internal struct it { }

// Tags of the placement forms of operator delete.
internal static class c { [NativeCppClass] internal struct __clr_placement_new_t { } }
internal static class d { [NativeCppClass] internal struct __clr_placement_new_t { } }

// The C++ standard library's collate facets, strings, proxies and allocators.
internal static class std
{
    [NativeCppClass] internal struct hl { }
    [NativeCppClass] internal struct hp { }
    [NativeCppClass] internal struct hq { }
    [NativeCppClass] internal struct hs { }
    [NativeCppClass] internal struct hu { }
    [NativeCppClass] internal struct hv { }
    [NativeCppClass] internal struct hw { [NativeCppClass] internal struct _Bxty { } }
    [NativeCppClass] internal struct hx { [NativeCppClass] internal struct _Bxty { } }
    [NativeCppClass] internal struct hz { }
    [NativeCppClass] internal struct ib { }
}
