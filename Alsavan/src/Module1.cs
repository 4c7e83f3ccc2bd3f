/*
 * Gives managed code access to native objects by reading and writing their fields at fixed byte
 * offsets, then passing them on to other routines of the same class. Four groups of methods share
 * a pattern. bpw, bpu, bpt and bpv, with the matching sets for the gc, gk, gl and gt types,
 * allocate, set, read and free a GCHandle whose value sits in the first four bytes of a native
 * slot; this links native objects to managed wrapper objects. bvf and bvg keep a buffer that is
 * either inline or on the heap, and bvd and bve fill it by Win32 code-page conversion. bkv and bqa
 * turn HRESULTs and Win32 errors into MFC exceptions. The CBackup callbacks share flag fields, so
 * bor can set an abort flag that bpb reads later.
 */
using System;
using System.Runtime.InteropServices;
using ATL;

internal partial class Module1
{
    /// <summary>
    /// Placement-delete form with an empty body, so nothing is freed here.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, d.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Turns an HRESULT into an MFC exception. The one value tested below raises a memory
    /// exception, and every other value goes to AfxThrowOleException. bvf, bvg and bqa use this for
    /// their error paths.
    /// </summary>
    internal static void bkv(int hr)
    {
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }
        AfxThrowOleException(hr);
    }

    /// <summary>
    /// Returns zero without doing any work.
    /// </summary>
    internal static int _AfxInitManaged()
    {
        return 0;
    }

    /// <summary>
    /// Forwards to the single-argument delete overload.
    /// </summary>
    internal static unsafe void bkw(void* p)
    {
        delete(p);
    }

    /// <summary>
    /// The int at offset 12 selects the case. Value 1 gives false. Value 2 gives true only when the
    /// int at offset 8 is nonzero. Any other value gives true. For example, 0 gives true, and 2
    /// with a zero field at 8 gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool blu(CInt* p)
    {
        int type = *(int*)((byte*)p + (nint)12);
        return type != 1 && (*(int*)((byte*)p + (nint)8) != 0 || type != 2);
    }

    /// <summary>
    /// True only when StrCmp returns 0 for the two strings.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StrEq(sbyte* szStr1, sbyte* szStr2)
    {
        return StrCmp(szStr1, szStr2) == 0;
    }

    /// <summary>
    /// When the handle field at offset 36 is zero, returns false without calling cqg. Otherwise it
    /// passes the handle and the BookmarkRS at offset 40 to cqg. bqm runs this check before it
    /// compares handles.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bnc(CPDBTable* p)
    {
        uint handle = (uint)(*(int*)((byte*)p + (nint)36));
        return handle != 0 && cqg(handle, (BookmarkRS*)((byte*)p + (nint)40));
    }

    /// <summary>
    /// Passes the start of the CGuid to cos, viewed as a CStringA.
    /// </summary>
    internal static unsafe void bnd(CGuid* p)
    {
        cos((CStringA*)p);
    }

    /// <summary>
    /// Copies A_0 into p through cot, viewing both as CStringA, and returns p so calls can chain.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe CGuid* bmx(CGuid* p, CGuid* A_0)
    {
        cot((CStringA*)p, (CStringA*)A_0);
        return p;
    }

    /// <summary>
    /// Calls AbortProc(0, 0) first and only then reads the int at offset 484, so the value returned
    /// is the one present after that call.
    /// </summary>
    internal static unsafe int bnf(CAbortDlg* p)
    {
        AbortProc(0, 0);
        return *(int*)((byte*)p + (nint)484);
    }

    /// <summary>
    /// Passes the CStringA at offset 12 of the column info to cos.
    /// </summary>
    internal static unsafe void bnt(CColInfo* p)
    {
        cos((CStringA*)((byte*)p + (nint)12));
    }

    /// <summary>
    /// Always returns false; p is not read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bnv(CBackup* p)
    {
        return false;
    }

    /// <summary>
    /// Always returns true; p is not read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool boi(CBackup* p)
    {
        return true;
    }

    /// <summary>
    /// Always returns true; none of the arguments is read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool boj(CBackup* p, sbyte* pTableName, [MarshalAs(UnmanagedType.U1)] bool bErrorRestore)
    {
        return true;
    }

    /// <summary>
    /// A nonzero int at offset 5052 gives true at once. Otherwise the BackupWrapper held in the
    /// handle slot at offset 5080 decides through OnAllTablesRestored.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bok(CBackup* p)
    {
        if (*(int*)((byte*)p + (nint)5052) != 0)
        {
            return true;
        }
        return bpt((cf*)((byte*)p + (nint)5080)).OnAllTablesRestored();
    }

    /// <summary>
    /// The int at offset 8 chooses between two paths. When it is not 1, the work runs only if the
    /// bytes at 5064 and 25 are both zero, and it ends with cps. When it is 1, the work runs only
    /// if the ints at 5004 and 5012 are both zero, and it ends with info message 60265. On both
    /// paths, if the byte at 824 is set, csi is called on the dialog at offset 312 and the byte is
    /// cleared.
    /// </summary>
    internal static unsafe void boq(CBackup* p)
    {
        if (*(int*)((byte*)p + (nint)8) != 1)
        {
            if (*((byte*)p + (nint)5064) == 0 && *((byte*)p + (nint)25) == 0)
            {
                // Clearing this byte after csi means a later pass does not call csi on the same
                // dialog again.
                if (*((byte*)p + (nint)824) != 0)
                {
                    csi((CAbortDlg*)((byte*)p + (nint)312), 1);
                    *((byte*)p + (nint)824) = 0;
                }
                cps((CPBackup*)p);
            }
        }
        else if (*(int*)((byte*)p + (nint)5004) == 0 && *(int*)((byte*)p + (nint)5012) == 0)
        {
            if (*((byte*)p + (nint)824) != 0)
            {
                csi((CAbortDlg*)((byte*)p + (nint)312), 1);
                *((byte*)p + (nint)824) = 0;
            }
            InfoMessage(60265u);
        }
    }

    /// <summary>
    /// Per-file callback: returning 1 lets the operation continue and 0 stops it. A nonzero byte at
    /// offset 16 returns 1 before AbortProc runs. After AbortProc, a nonzero int at offset 796 sets
    /// the flag at 4996, which bpb reads, and returns 0. Otherwise, when cou(FileName) is false and
    /// the name differs from the one stored at offset 304, the stored name is replaced and the
    /// dialog at 312 gets string id bji with the new name. Repeated calls for the same file
    /// therefore leave the dialog alone.
    /// </summary>
    internal static unsafe int bor(CBackup* p, CStringA* ModuleName, CStringA* Path, CStringA* SubmoduleName, CStringA* FileName, ulong Bytes, ulong Length)
    {
        if (*((byte*)p + (nint)16) != 0)
        {
            return 1;
        }
        AbortProc(0, 0);
        if (*(int*)((byte*)p + (nint)796) != 0)
        {
            *(int*)((byte*)p + (nint)4996) = 1;
            return 0;
        }
        if (!cou((ch*)FileName))
        {
            CBackup* currentFile = (CBackup*)((byte*)p + (nint)304);
            int fileChanged = ((cop(FileName, cox((ch*)currentFile)) != 0) ? 1 : 0);
            if ((byte)fileChanged != 0)
            {
                cor((CStringA*)currentFile, FileName);
                uint stringId = bji;
                csk((CAbortDlg*)((byte*)p + (nint)312), (int)stringId, cox((ch*)FileName));
            }
        }
        return 1;
    }

    /// <summary>
    /// Returns 6 whatever its arguments.
    /// </summary>
    internal static unsafe int bot(CBackup* p, CStringA* Path)
    {
        return 6;
    }

    /// <summary>
    /// Runs cpr only when bor has not set the flag at offset 4996, and returns 3 either way.
    /// </summary>
    internal static unsafe int bpb(CBackup* p)
    {
        if (*(int*)((byte*)p + (nint)4996) == 0)
        {
            cpr((CPBackup*)p);
        }
        return 3;
    }

    /// <summary>
    /// Accepts exactly two (FileMagic, Magic) pairs: 16980 with 17006, and 16981 with 17007. Mixed
    /// pairs such as 16980 with 17007 are rejected.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bpo(CLon600BackupInfo* p, int FileMagic, int Magic)
    {
        return (FileMagic == 16980 && Magic == 17006) || (FileMagic == 16981 && Magic == 17007);
    }

    /// <summary>
    /// Reads the GCHandle stored in the first four bytes of the slot and casts its target to
    /// BackupWrapper. bpw must set up the slot and bpu must fill it; after bpv the slot holds zero.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe Alsavan.ManagedBackup.BackupWrapper bpt(cf* p)
    {
        return (Alsavan.ManagedBackup.BackupWrapper)((GCHandle)new System.IntPtr(*(int*)p)).Target;
    }

    /// <summary>
    /// Replaces the target of the handle already in the slot. No new handle is allocated, so bpw
    /// must run first. Returns p for chaining.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe cf* bpu(cf* p, Alsavan.ManagedBackup.BackupWrapper t)
    {
        GCHandle handle = (GCHandle)new System.IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, ending the lifecycle that bpw began. bpw must run
    /// again before bpt or bpu use the slot.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void bpv(cf* p)
    {
        ((GCHandle)new System.IntPtr(*(int*)p)).Free();
        *(int*)p = 0;
    }

    /// <summary>
    /// Allocates a handle with a null target and stores its value in the slot, so bpt returns null
    /// until bpu sets a wrapper.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe cf* bpw(cf* p)
    {
        System.IntPtr value = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(void**)p = value.ToPointer();
        return p;
    }

    /// <summary>
    /// Bounds-checked copy. A zero source size returns 0 before either pointer is checked. A null
    /// destination or source sets errno to 22 and returns 22. A destination smaller than the source
    /// sets and returns 34. In both error cases _invalid_parameter_noinfo is called first. For
    /// example, destination size 8 with source size 10 returns 34 and copies nothing. memmove
    /// allows the two ranges to overlap.
    /// </summary>
    internal static unsafe int bpz(void* _Destination, uint _DestinationSize, void* _Source, uint _SourceSize)
    {
        if (_SourceSize == 0)
        {
            return 0;
        }
        if (_Destination == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_Source == null)
        {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }
        if (_DestinationSize < _SourceSize)
        {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }
        memmove(_Destination, _Source, _SourceSize);
        return 0;
    }

    /// <summary>
    /// Builds an HRESULT from GetLastError before passing it to bkv. Values of zero or below, read
    /// as signed, pass through unchanged. Positive values keep their low 16 bits and are combined
    /// with 0x80070000; for example, error 5 becomes 0x80070005.
    /// </summary>
    internal static void bqa()
    {
        uint lastError = GetLastError();
        bkv((int)(((int)lastError <= 0) ? lastError : (lastError & 0xFFFFu | 0x80070000u)));
    }

    /// <summary>
    /// Appends at the end. The element count at offset 8 becomes the index passed to cvn and is
    /// also returned, so an array of 3 elements gets the new one at index 3 and returns 3.
    /// </summary>
    internal static unsafe int bqd(CPtrArray* p, void* newElement)
    {
        int result = *(int*)((byte*)p + (nint)8);
        cvn(p, result, newElement);
        return result;
    }

    /// <summary>
    /// Empty body; the object is left unchanged.
    /// </summary>
    internal static unsafe void bqe(CObject* p)
    {
    }

    /// <summary>
    /// Allocates nSize bytes through the native new operator.
    /// </summary>
    internal static unsafe void* bqf(uint nSize)
    {
        return @new(nSize);
    }

    /// <summary>
    /// Empty body; the exception object is left unchanged.
    /// </summary>
    internal static unsafe void bqg(CException* p)
    {
    }

    /// <summary>
    /// True only when bnc accepts p and cve accepts p's handle together with pTable's handle, both
    /// read from offset 36. pTable's handle is not tested for zero here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bqm(CPDBTable* p, CPDBTable* pTable)
    {
        return bnc(p) && cve(*(int*)((byte*)p + (nint)36), *(int*)((byte*)pTable + (nint)36));
    }

    /// <summary>
    /// Acts only when PQuery returns 1. ccp then receives the app strings at offsets 288 and 292,
    /// and btw runs on the check-in/out object.
    /// </summary>
    internal static unsafe void brl(CCheckInOut* p)
    {
        if (PQuery(59803u, 60745u, 2, 2, 59803u) == 1)
        {
            CKlientDLLApp* app = gpKlientDLLApp;
            ccp(app, (CStringA*)((byte*)app + (nint)288), (CStringA*)((byte*)gpKlientDLLApp + (nint)292));
            btw(p);
        }
    }

    /// <summary>
    /// Maps a string-resource id to a fixed number, and unlisted ids give 0. For example, 59462
    /// gives 400 and 60256 gives 200. The numbers do not follow id order: 59464 gives 800 but 59465
    /// gives 700.
    /// </summary>
    internal static unsafe int brz(CCheckInOut* p, uint nIDS)
    {
        switch (nIDS)
        {
            case 59461:
                return 100;
            case 59462:
                return 400;
            case 59463:
                return 600;
            case 59464:
                return 800;
            case 59465:
                return 700;
            case 59500:
                return 500;
            case 60256:
                return 200;
            case 60257:
                return 300;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Runs bsf on the visible list and then the hidden list; because of &amp;&amp;, it stops at
    /// the first failure. MiscOp 5 first runs a nested pass with Op 1 and MiscOp 1, and a failure
    /// there returns false before the main pass starts. With Op 4 both lists use op 4 between two
    /// brh calls. The result is stored first, so the second brh runs even when bsf fails.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bse(CCheckInOut* p, int Op, int MiscOp, CStringA* FileList, CStringA* FileListHidden)
    {
        if (MiscOp == 5 && !bse(p, 1, 1, FileList, FileListHidden))
        {
            return false;
        }

        if (Op == 4)
        {
            brh(p);
            var returnValue = bsf(p, 4, FileList, -2) && bsf(p, 4, FileListHidden, -2);
            brh(p);
            return returnValue;
        }

        return bsf(p, MiscOp, FileList, -2) && bsf(p, MiscOp, FileListHidden, -2);
    }

    /// <summary>
    /// Forwards to cqo, viewing the automation object as a COleDispatchDriver.
    /// </summary>
    internal static unsafe void bsl(ICLonAutomation* p)
    {
        cqo((COleDispatchDriver*)p);
    }

    /// <summary>
    /// Same handle pattern as bpt, for the CheckInOutWrapper kept in a gc slot. bur, bup and buq
    /// are its allocate, set and free steps.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe Alsavan.ManagedCheckInOut.CheckInOutWrapper buo(gc* p)
    {
        return (Alsavan.ManagedCheckInOut.CheckInOutWrapper)((GCHandle)new System.IntPtr(*(int*)p)).Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe gc* bup(gc* p, Alsavan.ManagedCheckInOut.CheckInOutWrapper t)
    {
        GCHandle handle = (GCHandle)new System.IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void buq(gc* p)
    {
        ((GCHandle)new System.IntPtr(*(int*)p)).Free();
        *(int*)p = 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe gc* bur(gc* p)
    {
        System.IntPtr value = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(void**)p = value.ToPointer();
        return p;
    }

    /// <summary>
    /// The first four bytes hold the buffer pointer, and the inline buffer starts at offset 4. Only
    /// a pointer other than the inline buffer is freed, because the inline storage is part of the
    /// object.
    /// </summary>
    internal static unsafe void but(gd* p)
    {
        sbyte* buffer = (sbyte*)(*(int*)p);
        if (buffer != (byte*)p + (nint)4)
        {
            free(buffer);
        }
    }

    /// <summary>
    /// Wide-character counterpart of but, for ge objects.
    /// </summary>
    internal static unsafe void buu(ge* p)
    {
        char* buffer = (char*)(*(int*)p);
        if (buffer != (byte*)p + (nint)4)
        {
            free(buffer);
        }
    }

    /// <summary>
    /// Frees pBuff only when it differs from the fixed buffer. nFixedBufferLength is not read.
    /// </summary>
    internal static unsafe void buy(sbyte* pBuff, sbyte* pszFixedBuffer, int nFixedBufferLength)
    {
        if (pBuff != pszFixedBuffer)
        {
            free(pBuff);
        }
    }

    internal static unsafe void buz(char* pBuff, char* pszFixedBuffer, int nFixedBufferLength)
    {
        if (pBuff != pszFixedBuffer)
        {
            free(pBuff);
        }
    }

    /// <summary>
    /// Converts a null-terminated UTF-16 string into p's multibyte buffer: the pointer is at offset
    /// 0 and a 128-byte inline buffer at offset 4. A null psz sets the pointer to null and returns.
    /// The first try reserves four bytes per character; for "abc" the length is 4 and the size 16,
    /// which fits inline. If the first try fails with error 122, the needed size is queried and the
    /// conversion retried. Any other failure, or a failed retry, frees heap storage through buy and
    /// throws through bqa.
    /// </summary>
    internal static unsafe void bvd(gd* p, char* psz, uint nConvertCodePage)
    {
        if (psz == null)
        {
            *(int*)p = 0;
            return;
        }
        char* end = psz;
        if (*(short*)psz != 0)
        {
            do
            {
                end++;
            }
            while (*(short*)end != 0);
        }
        // The pointer difference is in bytes, so shifting by 1 gives a count of two-byte chars.
        // Adding 1 counts the terminator, so the output is terminated as well.
        int length = (int)(((nint)end - (nint)psz >> 1) + 1);
        int size = length * 4;
        bvf((sbyte**)p, size, (sbyte*)((byte*)p + (nint)4), 128);
        if (0 == WideCharToMultiByte(nConvertCodePage, 0u, psz, length, (sbyte*)(*(int*)p), size, null, null))
        {
            if (GetLastError() == 122)
            {
                size = WideCharToMultiByte(nConvertCodePage, 0u, psz, length, null, 0, null, null);
                bvf((sbyte**)p, size, (sbyte*)((byte*)p + (nint)4), 128);
                if (0 != WideCharToMultiByte(nConvertCodePage, 0u, psz, length, (sbyte*)(*(int*)p), size, null, null))
                {
                    return;
                }
            }
            buy((sbyte*)(*(int*)p), (sbyte*)((byte*)p + (nint)4), 128);
            bqa();
        }
    }

    /// <summary>
    /// Reverse of bvd: converts a null-terminated multibyte string into p's wide buffer, which has
    /// a 128-char inline area at offset 4. The first try allows one wide char per input byte,
    /// terminator included, so "hello" needs 6. The retry after error 122 and the failure path work
    /// as in bvd.
    /// </summary>
    internal static unsafe void bve(ge* p, sbyte* psz, uint nCodePage)
    {
        if (psz == null)
        {
            *(int*)p = 0;
            return;
        }
        sbyte* end = psz;
        if (*psz != 0)
        {
            do
            {
                end++;
            }
            while (*end != 0);
        }
        int length = (int)((nint)end - (nint)psz + 1);
        bvg((char**)p, length, (char*)((byte*)p + (nint)4), 128);
        if (0 == MultiByteToWideChar(nCodePage, 0u, psz, length, (char*)(*(int*)p), length))
        {
            if (GetLastError() == 122)
            {
                int size = MultiByteToWideChar(nCodePage, 0u, psz, length, null, 0);
                bvg((char**)p, size, (char*)((byte*)p + (nint)4), 128);
                if (0 != MultiByteToWideChar(nCodePage, 0u, psz, length, (char*)(*(int*)p), size))
                {
                    return;
                }
            }
            buz((char*)(*(int*)p), (char*)((byte*)p + (nint)4), 128);
            bqa();
        }
    }

    /// <summary>
    /// Makes *ppBuff point to storage of at least nLength bytes and uses the inline buffer when it
    /// can. Null arguments or a negative length throw through bkv. Starting from the inline buffer,
    /// a length above nFixedBufferLength gets zeroed heap memory; otherwise the inline buffer
    /// stays. Starting from heap memory, a larger length is resized with _recalloc, and a length
    /// that fits frees the block and returns to the inline buffer. With 128 inline bytes, 16 stays
    /// inline, 200 moves to the heap, and a later 16 frees that block.
    /// </summary>
    internal static unsafe void bvf(sbyte** ppBuff, int nLength, sbyte* pszFixedBuffer, int nFixedBufferLength)
    {
        if (ppBuff == null)
        {
            bkv(-2147024809);
        }
        if (nLength < 0)
        {
            bkv(-2147024809);
        }
        if (pszFixedBuffer == null)
        {
            bkv(-2147024809);
        }
        sbyte* current = (sbyte*)(*(int*)ppBuff);
        if (current == pszFixedBuffer)
        {
            if (nLength > nFixedBufferLength)
            {
                *(void**)ppBuff = calloc((uint)nLength, 1u);
            }
            else
            {
                *(void**)ppBuff = pszFixedBuffer;
            }
        }
        else if (nLength > nFixedBufferLength)
        {
            sbyte* resized = (sbyte*)_recalloc(current, (uint)(nint)nLength, 1u);
            if (resized != null)
            {
                *(void**)ppBuff = resized;
            }
            else
            {
                bkv(-2147024882);
            }
        }
        else
        {
            free(current);
            *(void**)ppBuff = pszFixedBuffer;
        }
        // A failed calloc leaves the pointer null, which this check turns into the memory
        // exception through bkv.
        if (*(int*)ppBuff == 0)
        {
            bkv(-2147024882);
        }
    }

    /// <summary>
    /// Same policy as bvf but counted in two-byte chars, so calloc and _recalloc use element size
    /// 2.
    /// </summary>
    internal static unsafe void bvg(char** ppBuff, int nLength, char* pszFixedBuffer, int nFixedBufferLength)
    {
        if (ppBuff == null)
        {
            bkv(-2147024809);
        }
        if (nLength < 0)
        {
            bkv(-2147024809);
        }
        if (pszFixedBuffer == null)
        {
            bkv(-2147024809);
        }
        char* current = (char*)(*(int*)ppBuff);
        if (current == pszFixedBuffer)
        {
            if (nLength > nFixedBufferLength)
            {
                *(void**)ppBuff = calloc((uint)nLength, 2u);
            }
            else
            {
                *(void**)ppBuff = pszFixedBuffer;
            }
        }
        else if (nLength > nFixedBufferLength)
        {
            char* resized = (char*)_recalloc(current, (uint)(nint)nLength, 2u);
            if (resized != null)
            {
                *(void**)ppBuff = resized;
            }
            else
            {
                bkv(-2147024882);
            }
        }
        else
        {
            free(current);
            *(void**)ppBuff = pszFixedBuffer;
        }
        if (*(int*)ppBuff == 0)
        {
            bkv(-2147024882);
        }
    }

    /// <summary>
    /// Set step of the gk handle slot for DBLockWrapper. bvl allocates the slot and bvk frees it,
    /// as with the backup slot.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe gk* bvj(gk* p, Alsavan.ManagedDBLock.DBLockWrapper t)
    {
        GCHandle handle = (GCHandle)new System.IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void bvk(gk* p)
    {
        ((GCHandle)new System.IntPtr(*(int*)p)).Free();
        *(int*)p = 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe gk* bvl(gk* p)
    {
        System.IntPtr value = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(void**)p = value.ToPointer();
        return p;
    }

    /// <summary>
    /// True only when the signed byte at offset 889 of the global app object equals 83; p is not
    /// read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bvo(CKlientImportGridData* p)
    {
        return *((sbyte*)gpKlientDLLApp + 889) == 83;
    }

    internal static unsafe void bvu(CKlientImportGridData* p)
    {
        cxv((CPGridDataImportMall*)p);
    }

    /// <summary>
    /// Asks the ImportWrapper reached through the handle slot at offset 4452 for its default. bwh
    /// and bwi use the same slot.
    /// </summary>
    internal static unsafe short bwg(CImport* p)
    {
        return bwj((gl*)((byte*)p + (nint)4452)).GetDefaultRespiteType();
    }

    internal static unsafe short bwh(CImport* p)
    {
        return bwj((gl*)((byte*)p + (nint)4452)).GetDefaultRSVMedia();
    }

    /// <summary>
    /// Copies each CStringA of the array into a managed List&lt;string&gt; and passes it to the
    /// wrapper's DoPreviewDiffsInApp. The count at offset 8 sets the list capacity up front.
    /// Element pointers come from the data pointer at offset 4, stepping four bytes per entry.
    /// </summary>
    internal static unsafe void bwi(CImport* p, CStringArray* DiffLinesToPrint)
    {
        System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
        lines.Capacity = *(int*)((byte*)DiffLinesToPrint + (nint)8);
        for (int i = 0; i < *(int*)((byte*)DiffLinesToPrint + (nint)8); i++)
        {
            // Repeats the array's index check on each access; within this loop, i is always in
            // range.
            if (i < 0 || i >= *(int*)((byte*)DiffLinesToPrint + (nint)8))
            {
                AfxThrowInvalidArgException();
            }
            CStringA* line = (CStringA*)(*(int*)((byte*)DiffLinesToPrint + (nint)4) + i * 4);
            lines.Add(AssignCString2SystemString(cox((ch*)line)));
        }
        bwj((gl*)((byte*)p + (nint)4452)).DoPreviewDiffsInApp(lines);
    }

    /// <summary>
    /// Handle pattern for ImportWrapper in gl slots: bwm allocates, bwk sets, bwj reads and bwl
    /// frees.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe Alsavan.ManagedImport.ImportWrapper bwj(gl* p)
    {
        return (Alsavan.ManagedImport.ImportWrapper)((GCHandle)new System.IntPtr(*(int*)p)).Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe gl* bwk(gl* p, Alsavan.ManagedImport.ImportWrapper t)
    {
        GCHandle handle = (GCHandle)new System.IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void bwl(gl* p)
    {
        ((GCHandle)new System.IntPtr(*(int*)p)).Free();
        *(int*)p = 0;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe gl* bwm(gl* p)
    {
        System.IntPtr value = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(void**)p = value.ToPointer();
        return p;
    }

    /// <summary>
    /// Empty placement-delete form for the c tag type.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, c.__clr_placement_new_t A_2)
    {
    }

    /// <summary>
    /// Calls AfxTryCleanup for the exception link p.
    /// </summary>
    internal static unsafe void bwo(AFX_EXCEPTION_LINK* p)
    {
        AfxTryCleanup();
    }

    /// <summary>
    /// Member-wise copy from A_0 into p that returns p. The CPOrgNo part at the start goes through
    /// czn, the four strings at offsets 16 to 28 through cor, and the three bytes at 32 to 34 are
    /// copied directly.
    /// </summary>
    internal static unsafe CPerson* bxh(CPerson* p, CPerson* A_0)
    {
        czn((CPOrgNo*)p, (CPOrgNo*)(byte*)A_0);
        cor((CStringA*)((byte*)p + (nint)16), (CStringA*)((byte*)A_0 + (nint)16));
        cor((CStringA*)((byte*)p + (nint)20), (CStringA*)((byte*)A_0 + (nint)20));
        cor((CStringA*)((byte*)p + (nint)24), (CStringA*)((byte*)A_0 + (nint)24));
        cor((CStringA*)((byte*)p + (nint)28), (CStringA*)((byte*)A_0 + (nint)28));
        *((byte*)p + (nint)32) = *((byte*)A_0 + (nint)32);
        *((byte*)p + (nint)33) = *((byte*)A_0 + (nint)33);
        *(sbyte*)((byte*)p + (nint)34) = *(sbyte*)((byte*)A_0 + (nint)34);
        return p;
    }

    internal static unsafe void bxi(CImportSRU* p)
    {
        byq((gt*)((byte*)p + (nint)4));
    }

    /// <summary>
    /// Member-wise copy from A_0 into p. Strings go through cor, the CPOrgNo parts at offsets 0 and
    /// 60 through czn, and the dates at 84 and 108 through cru; plain bytes and ints are copied
    /// directly. Of the block at offset 44, only the ints at 52 and 56 are copied.
    /// </summary>
    internal static unsafe CImportKlient* bxu(CImportKlient* p, CImportKlient* A_0)
    {
        czn((CPOrgNo*)p, (CPOrgNo*)(byte*)A_0);
        cor((CStringA*)((byte*)p + (nint)16), (CStringA*)((byte*)A_0 + (nint)16));
        cor((CStringA*)((byte*)p + (nint)20), (CStringA*)((byte*)A_0 + (nint)20));
        cor((CStringA*)((byte*)p + (nint)24), (CStringA*)((byte*)A_0 + (nint)24));
        cor((CStringA*)((byte*)p + (nint)28), (CStringA*)((byte*)A_0 + (nint)28));
        cor((CStringA*)((byte*)p + (nint)32), (CStringA*)((byte*)A_0 + (nint)32));
        *(sbyte*)((byte*)p + (nint)36) = *(sbyte*)((byte*)A_0 + (nint)36);
        cor((CStringA*)((byte*)p + (nint)40), (CStringA*)((byte*)A_0 + (nint)40));
        *(int*)((byte*)p + (nint)44 + (nint)8) = *(int*)((byte*)A_0 + (nint)44 + (nint)8);
        *(int*)((byte*)p + (nint)44 + (nint)12) = *(int*)((byte*)A_0 + (nint)44 + (nint)12);
        czn((CPOrgNo*)((byte*)p + (nint)60), (CPOrgNo*)((byte*)A_0 + (nint)60));
        *((byte*)p + (nint)76) = *((byte*)A_0 + (nint)76);
        *((byte*)p + (nint)77) = *((byte*)A_0 + (nint)77);
        *((byte*)p + (nint)78) = *((byte*)A_0 + (nint)78);
        *((byte*)p + (nint)79) = *((byte*)A_0 + (nint)79);
        *(sbyte*)((byte*)p + (nint)80) = *(sbyte*)((byte*)A_0 + (nint)80);
        cru((CPDateEx*)((byte*)p + (nint)84), (CPDateEx*)((byte*)A_0 + (nint)84));
        cru((CPDateEx*)((byte*)p + (nint)108), (CPDateEx*)((byte*)A_0 + (nint)108));
        return p;
    }

    /// <summary>
    /// When bit 0 of the archive field at offset 24 is clear, writes the element count from offset
    /// 8. Otherwise it reads a count and resizes the array through byv. byu is called after that
    /// and reads the data pointer at 4 and the count at 8.
    /// </summary>
    internal static unsafe void bym(gr* p, CArchive* A_0)
    {
        if ((*(int*)((byte*)A_0 + (nint)24) & 1) == 0)
        {
            cwm(A_0, (uint)(*(int*)((byte*)p + (nint)8)));
        }
        else
        {
            uint count = cwl(A_0);
            byv(p, (int)count, -1);
        }
        byu(A_0, *(CImportKlient**)((byte*)p + (nint)4), *(int*)((byte*)p + (nint)8));
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe Alsavan.ManagedImportSRU.ImportSRUWrapper byo(gt* p)
    {
        return (Alsavan.ManagedImportSRU.ImportSRUWrapper)((GCHandle)new System.IntPtr(*(int*)p)).Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe gt* byp(gt* p, Alsavan.ManagedImportSRU.ImportSRUWrapper t)
    {
        GCHandle handle = (GCHandle)new System.IntPtr(*(int*)p);
        handle.Target = t;
        return p;
    }

    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void byq(gt* p)
    {
        ((GCHandle)new System.IntPtr(*(int*)p)).Free();
        *(int*)p = 0;
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe gt* byr(gt* p)
    {
        System.IntPtr value = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(void**)p = value.ToPointer();
        return p;
    }

    /// <summary>
    /// Moves nCount elements of 132 bytes each. It writes through cwk when bit 0 of the archive
    /// field is clear and reads through cwj otherwise. A zero count with a null array is allowed,
    /// while a nonzero count with null throws. Each chunk holds at most 16268815 elements, so a
    /// chunk is at most 2147483580 bytes, which stays below 2^31. For example, 20000000 elements go
    /// as 16268815 and then 3731185.
    /// </summary>
    internal static unsafe void byu(CArchive* ar, CImportKlient* pElements, int nCount)
    {
        if (nCount != 0 && pElements == null)
        {
            AfxThrowInvalidArgException();
        }
        if ((*(int*)((byte*)ar + (nint)24) & 1) == 0)
        {
            uint remaining = (uint)nCount;
            CImportKlient* element = pElements;
            if ((uint)nCount > 0)
            {
                do
                {
                    uint chunk = ((remaining < 16268815) ? remaining : 16268815);
                    uint chunkBytes = chunk * 132;
                    cwk(ar, element, chunkBytes);
                    remaining -= chunk;
                    element = (CImportKlient*)((byte*)element + (nint)chunkBytes);
                }
                while (remaining > 0);
            }
            return;
        }
        uint toRead = (uint)nCount;
        CImportKlient* target = pElements;
        if ((uint)nCount > 0)
        {
            do
            {
                uint chunk = ((toRead < 16268815) ? toRead : 16268815);
                uint chunkBytes = chunk * 132;
                // A read that returns fewer bytes than the chunk raises an archive exception, so a
                // partly filled array does not pass unnoticed.
                if (cwj(ar, target, chunkBytes) != chunkBytes)
                {
                    AfxThrowArchiveException(3, 0);
                    break;
                }
                toRead -= chunk;
                target = (CImportKlient*)((byte*)target + (nint)chunkBytes);
            }
            while (toRead > 0);
        }
    }

    /// <summary>
    /// Clears the int at offset 56 first, so it is reset even when the handle at 36 is zero and
    /// false is returned; otherwise dap decides.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool byx(CPDBTable* p)
    {
        *(int*)((byte*)p + (nint)56) = 0;
        uint handle = (uint)(*(int*)((byte*)p + (nint)36));
        return handle != 0 && dap(handle);
    }

    /// <summary>
    /// Both overloads forward to the three-argument bzb, passing null for the source they do not
    /// take.
    /// </summary>
    internal static unsafe void bzb(CDBData* p, CPRecordSet* pRS)
    {
        bzb(p, pRS, null);
    }

    internal static unsafe void bzb(CDBData* p, CPDBConnection* pConnection)
    {
        bzb(p, null, pConnection);
    }

    /// <summary>
    /// bzc sets, and bzd clears, the flag byte at offset 64 that bze reports.
    /// </summary>
    internal static unsafe void bzc(CDBData* p)
    {
        *((sbyte*)p + (nint)64) = 1;
    }

    internal static unsafe void bzd(CDBData* p)
    {
        *((sbyte*)p + (nint)64) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bze(CDBData* p)
    {
        return *((byte*)p + (nint)64) != 0;
    }

    /// <summary>
    /// Copies at most cchToCopy chars of pszSrc into a destination of cchDest chars and writes a
    /// terminator. Copying stops at the source terminator, at the copy limit, or when the
    /// destination is full. If the destination fills, the last copied char is replaced by the
    /// terminator and a negative code is returned. With cchDest 4, source "abcdef" and cchToCopy
    /// 10, "abc" is written and the length is 3. With cchDest 10 the result is 0 and the length 6.
    /// </summary>
    internal static unsafe int bzx(sbyte* pszDest, uint cchDest, uint* pcchNewDestLength, sbyte* pszSrc, uint cchToCopy)
    {
        uint copied = 0;
        int result = 0;
        if (cchDest != 0)
        {
            uint remaining = cchToCopy;
            while (remaining != 0)
            {
                sbyte current = *pszSrc;
                if (current == 0)
                {
                    break;
                }
                *pszDest = current;
                pszDest++;
                pszSrc++;
                cchDest--;
                remaining--;
                copied++;
                if (cchDest == 0)
                {
                    break;
                }
            }
        }
        if (cchDest == 0)
        {
            pszDest--;
            copied--;
            result = -2147024774;
        }
        *pszDest = 0;
        if (pcchNewDestLength != null)
        {
            *pcchNewDestLength = copied;
        }
        return result;
    }

    /// <summary>
    /// Always returns false; p is not read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bzz(CMission* p)
    {
        return false;
    }

    /// <summary>
    /// Forwards to cxd, viewing the mission as a CPDBTable.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool caa(CMission* p)
    {
        return cxd((CPDBTable*)p);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cab(CMission* p)
    {
        return false;
    }

    /// <summary>
    /// Forwards to cxg with bDelete unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cac(CMission* p, [MarshalAs(UnmanagedType.U1)] bool bDelete)
    {
        return cxg((CPDBTable*)p, bDelete);
    }

    /// <summary>
    /// Reuses byx, so the int at offset 56 is cleared here too.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cad(CMission* p)
    {
        return byx((CPDBTable*)p);
    }

    /// <summary>
    /// Always returns true; p is not read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool cae(CMission* p)
    {
        return true;
    }

    /// <summary>
    /// Returns the constant 59758; p is not read.
    /// </summary>
    internal static unsafe uint cak(CKlientDLLApp* p)
    {
        return 59758u;
    }
}
