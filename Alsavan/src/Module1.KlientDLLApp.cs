/*
 * Managed bodies for native-style methods, each taking a raw struct pointer and working on it
 * through fixed byte offsets or helper calls. Most KlientDLLApp methods turn ANSI C strings into
 * .NET strings with AssignCString2SystemString and hand them to the static
 * KlientDLLWrapper.m_pKlientDLLWrapper instance, turning bool results into 1 or 0 where an int is
 * returned. Another group serializes fixed-size records through a CArchive, appends to
 * 64-byte-element arrays, and resets, resizes and allocates narrow and wide string buffers. The
 * last four methods keep a PrintWrapper reachable from unmanaged memory through a GCHandle stored
 * as an int, and must run in Construct, Get/Set, Destroy order.
 */
using System;
using System.Runtime.InteropServices;

using ATL;

internal unsafe partial class Module1
{
	internal static unsafe uint KlientDLLApp_GetAppVersionNr(CKlientDLLApp* p)
	{
		return 59759u;
	}

	internal static unsafe uint KlientDLLApp_GetBuildNr(CKlientDLLApp* p)
	{
		return 60910u;
	}

	internal static unsafe void KlientDLLApp_OnDestroyAll(CKlientDLLApp* p)
	{
	}

	internal static unsafe void KlientDLLApp_OnNavigatorCopyForRqWebcl(CKlientDLLApp* p)
	{
	}

	internal static unsafe void KlientDLLApp_OnNavigatorBravarelMenuSetup(CKlientDLLApp* p, sbyte* pSignature)
	{
	}

	internal static unsafe bool KlientDLLApp_IsNavigatorUpdateNoProduct(CKlientDLLApp* p)
	{
		return false;
	}

	internal static unsafe CTidApp* TidApp_Construct(CTidApp* p)
	{
		// Runs cqn on the COleDispatchDriver part of the object and returns the same pointer, so
		// callers can chain the constructed object.
		cqn((COleDispatchDriver*)p);
		return p;
	}

	internal static unsafe void CreateKlientArg_Init(CCreateKlientArg* p)
	{
		// Fills the struct by byte offset: int zeroes at 0 and 72, 27 four-byte slots passed to
		// cow (17 from 4 to 68, 76, 80, 7 from 88 to 112, and 120), and single character codes at
		// 84, 116 and 124.
		byte* arg = (byte*)p;
		*(int*)arg = 0;
		for (int offset = 4; offset <= 68; offset += 4)
		{
			cow((ch*)(arg + offset));
		}
		*(int*)(arg + 72) = 0;
		cow((ch*)(arg + 76));
		cow((ch*)(arg + 80));
		*(sbyte*)(arg + 84) = (sbyte)'A';
		for (int offset = 88; offset <= 112; offset += 4)
		{
			cow((ch*)(arg + offset));
		}
		*(sbyte*)(arg + 116) = (sbyte)'A';
		cow((ch*)(arg + 120));
		*(sbyte*)(arg + 124) = (sbyte)'O';
	}

	/// Return Type: string
	///pSrc: char*
	internal static unsafe string AssignCString2SystemString(sbyte* pSrc)
	{
		// A zero pointer makes PtrToStringAnsi return null, and it reads bytes up to the first
		// zero using the system ANSI code page.
		System.IntPtr stringPtr = new System.IntPtr(pSrc);
		
		// The call to PtrToStringAnsi will do the actual translation.
		
		return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(stringPtr);
		}

	internal static unsafe sbyte* CStringToCoTaskMemAnsi(CStringA* str)
	{
		// The buffer comes from CoTaskMemAlloc, so whoever receives the result must release it
		// with CoTaskMemFree; it holds the length from cov plus one byte for the terminator, e.g.
		// 6 bytes for a 5-character string.
		sbyte* copy = (sbyte*)CoTaskMemAlloc((uint)(cov((ch*)str) + 1));
		sbyte* source = cox((ch*)str);
		uint size = (uint)(cov((ch*)str) + 1);
		// Sizes from 1 to int.MaxValue go to bzx with the copy length; a larger size only gets a
		// zero first byte.
		if (size != 0u && size <= 2147483647u)
		{
			bzx(copy, size, null, source, 2147483646u);
		}
		else if (size > 0u)
		{
			*copy = 0;
		}
		return copy;
	}

	internal static unsafe int KlientDLLApp_CallLonAppBackup(CKlientDLLApp* p, CStringA* BackupFileName, CStringA* Server, CStringA* DBName, CStringA* KlientDataPath, CStringA* Signature, CStringA* UserName, int bForce)
	{
		// Only exactly 1 counts as true, so a bForce of 2 or -1 gives force = false.
		bool force = bForce == 1;
		string userName = AssignCString2SystemString(cox((ch*)UserName));
		string signature = AssignCString2SystemString(cox((ch*)Signature));
		string klientDataPath = AssignCString2SystemString(cox((ch*)KlientDataPath));
		string dbName = AssignCString2SystemString(cox((ch*)DBName));
		string server = AssignCString2SystemString(cox((ch*)Server));
		string backupFileName = AssignCString2SystemString(cox((ch*)BackupFileName));
		// The wrapper's result is cast to int unchanged and returned to the native caller.
		return (int)Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallLonAppBackup(backupFileName, server, dbName, klientDataPath, signature, userName, force);
	}

	internal static unsafe int KlientDLLApp_CallLonAppRestore(CKlientDLLApp* p, CStringA* BackupFileName, CStringA* Server, CStringA* DBName, CStringA* KlientDataPath, CStringA* Signature, CStringA* UserName)
	{
		string userName = AssignCString2SystemString(cox((ch*)UserName));
		string signature = AssignCString2SystemString(cox((ch*)Signature));
		string klientDataPath = AssignCString2SystemString(cox((ch*)KlientDataPath));
		string dbName = AssignCString2SystemString(cox((ch*)DBName));
		string server = AssignCString2SystemString(cox((ch*)Server));
		string backupFileName = AssignCString2SystemString(cox((ch*)BackupFileName));
		return (int)Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallLonAppRestore(backupFileName, server, dbName, klientDataPath, signature, userName);
	}

	internal static unsafe int KlientDLLApp_CallLonAppCopyCommonDataFiles(CKlientDLLApp* p, CStringA* DestPath, bool bFromServer)
	{
		string destPath = AssignCString2SystemString(cox((ch*)DestPath));
		return (int)Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallLonAppCopyCommonDataFiles(destPath, bFromServer);
	}

	internal static unsafe int KlientDLLApp_ExitInstance(CKlientDLLApp* p)
	{
		// The CDBData member at offset 896 goes to bza before the CWinApp part is handed to dch,
		// whose result becomes the exit code.
		bza((CDBData*)((byte*)p + 896));
		return dch((CWinApp*)p);
	}

	internal static unsafe void KlientDLLApp_ShowWaitCursor(CKlientDLLApp* p)
	{
		Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.ShowWaitCursor();
	}

	internal static unsafe void KlientDLLApp_RestoreWaitCursor(CKlientDLLApp* p)
	{
		Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.RestoreWaitCursor();
	}

	internal static unsafe void KlientDLLApp_ExitWaitCursor(CKlientDLLApp* p)
	{
		Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.ExitWaitCursor();
	}

	internal static unsafe bool KlientDLLApp_CheckIfAbortDlgShouldBeVisible(CKlientDLLApp* p)
	{
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CheckIfAbortDlgShouldBeVisible();
	}

	internal static unsafe bool KlientDLLApp_CallIsExternalAppCompanyInUse(CKlientDLLApp* p, CStringA* CustomerNo)
	{
		string customerNo = AssignCString2SystemString(cox((ch*)CustomerNo));
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallIsExternalAppCompanyInUse(customerNo);
	}

	internal static unsafe bool KlientDLLApp_CallExternalAppDataToFile(CKlientDLLApp* p, CStringA* CustomerNo)
	{
		string customerNo = AssignCString2SystemString(cox((ch*)CustomerNo));
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallExternalAppDataToFile(customerNo);
	}

	internal static unsafe bool KlientDLLApp_CallExternalAppFileToApplicationData(CKlientDLLApp* p, CStringA* CustomerNo, bool restoreBravarelCompanies)
	{
		string customerNo = AssignCString2SystemString(cox((ch*)CustomerNo));
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallExternalAppFileToApplicationData(customerNo, restoreBravarelCompanies);
	}

	internal static unsafe bool KlientDLLApp_CallExternalAppRemoveAllCompanies(CKlientDLLApp* p)
	{
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallExternalAppRemoveAllCompanies();
	}

	internal static unsafe void KlientDLLApp_CallBackupConnectInfoForExternalApp(CKlientDLLApp* p)
	{
		Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.BackupConnectInfoForExternalApp();
	}

	internal static unsafe void KlientDLLApp_CallExternalAppCleanTempApplicationData(CKlientDLLApp* p, CStringA* CustomerNo)
	{
		string customerNo = AssignCString2SystemString(cox((ch*)CustomerNo));
		Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.CallExternalAppCleanTempApplicationData(customerNo);
	}

	internal static unsafe bool KlientDLLApp_HandleQuerySave(CKlientDLLApp* p)
	{
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.HandleQuerySave();
	}

	internal static unsafe uint KlientDLLApp_GetProfileInt(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, int nDefault)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		// Same path as KlientDLLApp_GetProfileIntConst; nDefault is passed through for the wrapper
		// to use when no value is found.
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.GetUserProfileInt(section, entry, nDefault);
	}

	internal static unsafe int KlientDLLApp_WriteProfileInt(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, int nValue)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		// The wrapper's bool becomes 1 for success and 0 otherwise, as the native BOOL-style
		// return needs.
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteUserProfileInt(section, entry, nValue) ? 1 : 0;
	}

	internal static unsafe int KlientDLLApp_WriteProfileString(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, sbyte* lpszValue)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		string value = AssignCString2SystemString(lpszValue);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteUserProfileString(section, entry, value) ? 1 : 0;
	}

	internal static unsafe uint KlientDLLApp_GetProfileIntConst(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, int nDefault)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.GetUserProfileInt(section, entry, nDefault);
	}

	internal static unsafe int KlientDLLApp_WriteProfileIntConst(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, int nValue)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteUserProfileInt(section, entry, nValue) ? 1 : 0;
	}

	internal static unsafe int KlientDLLApp_WriteProfileStringConst(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, sbyte* lpszValue)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		string value = AssignCString2SystemString(lpszValue);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteUserProfileString(section, entry, value) ? 1 : 0;
	}

	/// <summary>
	/// Same conversion as the profile methods, plus useLoginConnection passed through unchanged to
	/// choose which connection the wrapper uses.
	/// </summary>
	internal static unsafe uint KlientDLLApp_GetUserDatabaseProfileInt(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, int nDefault, bool useLoginConnection)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.GetUserDatabaseProfileInt(section, entry, nDefault, useLoginConnection);
	}

	internal static unsafe int KlientDLLApp_WriteUserDatabaseProfileInt(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, int nValue, bool useLoginConnection)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteUserDatabaseProfileInt(section, entry, nValue, useLoginConnection) ? 1 : 0;
	}

	internal static unsafe int KlientDLLApp_WriteUserDatabaseProfileString(CKlientDLLApp* p, sbyte* lpszSection, sbyte* lpszEntry, sbyte* lpszValue, bool useLoginConnection)
	{
		string section = AssignCString2SystemString(lpszSection);
		string entry = AssignCString2SystemString(lpszEntry);
		string value = AssignCString2SystemString(lpszValue);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteUserDatabaseProfileString(section, entry, value, useLoginConnection) ? 1 : 0;
	}

	/// <summary>
	/// Takes no section, only an entry name, unlike the user database variants.
	/// </summary>
	internal static unsafe uint KlientDLLApp_GetDatabaseProfileInt(CKlientDLLApp* p, sbyte* lpszEntry, int nDefault, bool useLoginConnection)
	{
		string entry = AssignCString2SystemString(lpszEntry);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.GetDatabaseProfileInt(entry, nDefault, useLoginConnection);
	}

	internal static unsafe int KlientDLLApp_WriteDatabaseProfileInt(CKlientDLLApp* p, sbyte* lpszEntry, int nValue, bool useLoginConnection)
	{
		string entry = AssignCString2SystemString(lpszEntry);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteDatabaseProfileInt(entry, nValue, useLoginConnection) ? 1 : 0;
	}

	internal static unsafe int KlientDLLApp_WriteDatabaseProfileString(CKlientDLLApp* p, sbyte* lpszEntry, sbyte* lpszValue, bool useLoginConnection)
	{
		string entry = AssignCString2SystemString(lpszEntry);
		string value = AssignCString2SystemString(lpszValue);
		return Alsavan.KlientDLL.KlientDLLWrapper.m_pKlientDLLWrapper.WriteDatabaseProfileString(entry, value, useLoginConnection) ? 1 : 0;
	}

	internal static unsafe void TidApp_DeleteKlientEmailList(CTidApp* p)
	{
		// Passes the COleDispatchDriver part of the object to cqo.
		cqo((COleDispatchDriver*)p);
	}

	internal static unsafe void SktCheck_EraseAll(CSktCheck* p)
	{
		// Treats the object itself as a CStringA and passes it to cos.
		cos((CStringA*)p);
	}

	internal static unsafe void MissionRowArray_Serialize(cb* p, CArchive* ar)
	{
		int* array = (int*)p;
		// Bit 0 of the int at offset 24 of the archive is read as the loading flag; the same test
		// appears in MissionRow_SerializeElements.
		bool isLoading = (*(int*)((byte*)ar + 24) & 1) != 0;
		if (!isLoading)
		{
			// When storing, the element count at int index 2 is written first so a later load can
			// size the array before reading elements.
			cwm(ar, (uint)array[2]);
		}
		else
		{
			// When loading, the count read by cwl goes to cfm before the element pointer and count
			// are read below, so they reflect the array after cfm.
			cfm(p, (int)cwl(ar), -1);
		}
		MissionRow_SerializeElements(ar, (CMissionRow*)array[1], array[2]);
	}

	internal static unsafe int CollateWide_Hash(std.hp* p, char* _First, char* _Last)
	{
		// Multiply-xor hash over raw bytes: each byte is xored into the running value, which is
		// then multiplied by 16777619 with 32-bit wraparound; an empty range returns the start
		// value cast to int.
		uint hash = 2166136261u;
		byte* bytes = (byte*)_First;
		// Each wide char is two bytes, so a 3-char range hashes 6 bytes, low byte first.
		uint count = (uint)((_Last - _First) * 2);
		for (uint i = 0u; i < count; i++)
		{
			hash = (bytes[i] ^ hash) * 16777619u;
		}
		return (int)hash;
	}

	internal static unsafe int CollateWide_Compare(std.hp* p, char* _First1, char* _Last1, char* _First2, char* _Last2)
	{
		// The collation data lives at offset 8 of the facet object.
		int result = _Wcscoll(_First1, _Last1, _First2, _Last2, (_Collvec*)((byte*)p + 8));
		if (result < 0)
		{
			return -1;
		}
		// Folds the collation result into -1, 0 or 1; a result of 42 becomes 1 and -7 becomes -1.
		return result != 0 ? 1 : 0;
	}

	internal static unsafe int CollateNarrow_Hash(std.hs* p, sbyte* _First, sbyte* _Last)
	{
		uint hash = 2166136261u;
		byte* bytes = (byte*)_First;
		// Narrow chars are one byte each, so the byte count equals the char count.
		uint count = (uint)(_Last - _First);
		for (uint i = 0u; i < count; i++)
		{
			hash = (bytes[i] ^ hash) * 16777619u;
		}
		return (int)hash;
	}

	internal static unsafe int CollateNarrow_Compare(std.hs* p, sbyte* _First1, sbyte* _Last1, sbyte* _First2, sbyte* _Last2)
	{
		int result = _Strcoll(_First1, _Last1, _First2, _Last2, (_Collvec*)((byte*)p + 8));
		if (result < 0)
		{
			return -1;
		}
		return result != 0 ? 1 : 0;
	}

	internal static unsafe void ReleaseContainerProxy(std.hu* p)
	{
	}

	internal static unsafe void ReleaseStringProxy(std.hv* p)
	{
	}

	internal static unsafe void MissionRow_SerializeElements(CArchive* ar, CMissionRow* pElements, int nCount)
	{
		// A null buffer is only accepted when there is nothing to serialize.
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		bool isLoading = (*(int*)((byte*)ar + 24) & 1) != 0;
		uint remaining = (uint)nCount;
		byte* data = (byte*)pElements;
		while (remaining > 0u)
		{
			// Each record is 100 bytes, and 21474836 records cap a chunk at 2147483600 bytes so
			// the byte count stays below int.MaxValue; 30000000 records go as 21474836 and then
			// 8525164.
			uint chunk = remaining < 21474836u ? remaining : 21474836u;
			uint bytes = chunk * 100u;
			if (!isLoading)
			{
				cwk(ar, data, bytes);
			}
			else if (cwj(ar, data, bytes) != bytes)
			{
				// A short read during loading raises an archive exception instead of leaving part
				// of the array filled.
				AfxThrowArchiveException(3, 0);
				return;
			}
			remaining -= chunk;
			data += bytes;
		}
	}

	internal static unsafe void WideStringBuffer_Release(std.hw._Bxty* p)
	{
	}

	internal static unsafe void StringBuffer_Release(std.hx._Bxty* p)
	{
	}

	internal static unsafe void WideString_Resize(std.hq* p, uint _New_size, char _Ch)
	{
		// The current length is kept at offset 16 of the string object.
		uint* size = (uint*)((byte*)p + 16);
		// Shrinking or keeping the size just stores the new length and writes a zero wide char at
		// that index, e.g. size 10 to 4 zeroes element 4.
		if (_New_size <= *size)
		{
			*size = _New_size;
			*(short*)((byte*)cge((std.hw*)p) + _New_size * 2u) = 0;
		}
		else
		{
			// Growing passes the shortfall and fill char to cft, e.g. size 10 to 15 passes 5 and
			// _Ch.
			cft(p, _New_size - *size, _Ch);
		}
	}

	internal static unsafe void String_Resize(std.hl* p, uint _New_size, sbyte _Ch)
	{
		// Narrow counterpart of WideString_Resize, with one-byte elements and terminator.
		uint* size = (uint*)((byte*)p + 16);
		if (_New_size <= *size)
		{
			*size = _New_size;
			*((sbyte*)dhu((std.hx*)p) + _New_size) = 0;
		}
		else
		{
			cfx(p, _New_size - *size, _Ch);
		}
	}

	/// <summary>
	/// Resets to empty: length 0 at offset 16, capacity 15 at offset 20 and a zero first char; 15
	/// narrow chars plus terminator make 16 bytes, the same as the 7 wide chars plus terminator set
	/// in WideString_Tidy.
	/// </summary>
	internal static unsafe void String_Tidy(std.hl* p)
	{
		*(int*)((byte*)p + 16) = 0;
		*(int*)((byte*)p + 20) = 15;
		*(sbyte*)p = 0;
	}

	internal static unsafe uint WideString_MaxSize(std.hq* p)
	{
		return 2147483646u;
	}

	internal static unsafe void WideString_Tidy(std.hq* p)
	{
		*(int*)((byte*)p + 16) = 0;
		*(int*)((byte*)p + 20) = 7;
		*(short*)p = 0;
	}

	internal static unsafe uint String_MaxSize(std.hl* p)
	{
		return 2147483647u;
	}

	internal static unsafe char* WideAllocator_Allocate(std.ib* p, uint _Count)
	{
		// Counts above int.MaxValue go to bzj before the byte count is formed, because doubling a
		// larger count would overflow 32 bits.
		if (_Count > 2147483647u)
		{
			bzj();
		}
		uint bytes = _Count << 1;
		void* memory;
		if (bytes == 0u)
		{
			memory = null;
		}
		else if (bytes >= 4096u)
		{
			memory = AllocateAligned(bytes);
		}
		else
		{
			memory = (void*)@new(bytes);
		}
		return (char*)memory;
	}

	internal static unsafe sbyte* Allocator_Allocate(std.hz* p, uint _Count)
	{
		void* memory;
		if (_Count == 0u)
		{
			memory = null;
		}
		else if (_Count >= 4096u)
		{
			memory = AllocateAligned(_Count);
		}
		else
		{
			memory = (void*)@new(_Count);
		}
		return (sbyte*)memory;
	}

	internal static unsafe void* AllocateAligned(uint _Bytes)
	{
		// The 35 extra bytes leave room for 32-byte alignment plus a 4-byte slot for the original
		// block address; a wrapped sum such as a request near uint.MaxValue is sent to bzj.
		uint size = _Bytes + 35u;
		if (size <= _Bytes)
		{
			bzj();
		}
		uint block = (uint)@new(size);
		if (block == 0u)
		{
			_invoke_watson(0, 0, 0, 0u, 0u);
		}
		// Rounding block+35 down to a multiple of 32 gives an address between block+4 and
		// block+35, e.g. block 0x1000 gives 0x1020, with 0x1000 stored in the int at 0x101C so the
		// block can later be found from the aligned pointer.
		void* aligned = (void*)((block + 35u) & ~31u);
		*((int*)aligned - 1) = (int)block;
		return aligned;
	}

	internal static unsafe bool TRDataTest_InitUserProfilingType(CTRDataTest* p, CStringA* ProgramName)
	{
		return true;
	}

	internal static unsafe bool TRDataTest_EditSelectionLogic(CTRDataTest* p)
	{
		return false;
	}

	internal static unsafe int TRDataTest_PrintListHeader(CTRDataTest* p, CPrintData* pPrintObj, sbyte* szListName, int nPage, int IncWidth)
	{
		// The int at offset 296 of the data-test object is passed to PrintStdHeader as its fourth
		// argument, after the page number.
		return PrintStdHeader(pPrintObj, szListName, nPage, *(int*)((byte*)p + 296), IncWidth, true);
	}

	internal static unsafe int TRDataTest_PrintListExtraHeader(CTRDataTest* p, CPrintData* pPrintObj, int IncWidth, sbyte* szTextAfterVersion)
	{
		return 1;
	}

	internal static unsafe bool TRDataTest_BrwLoadData(CTRDataTest* p, CAbortDlg* pAbortDlg, CStringA* RegisterNamnId, CTableReport* pTableReport, bool* bNewDataLoaded, bool bLoadNothing, bool bForceLoad, bool bOptimize)
	{
		*bNewDataLoaded = false;
		return true;
	}

	internal static unsafe int TRDataTest_GetRowCount(CTRDataTest* p, CStringA* RegisterNamnId)
	{
		// The row count is the result of GetSubStringCount for '\n', starting at position 0, on
		// the string whose pointer is stored at offset 304.
		return GetSubStringCount(cox((ch*)*(int*)((byte*)p + 304)), (sbyte)'\n', 0);
	}

	internal static unsafe int ApplFaltDataArray_Add(iq* p, CApplFaltData* newElement)
	{
		// The current element count is at offset 8 and becomes the new element's index; a negative
		// count is rejected.
		int index = *(int*)((byte*)p + 8);
		if (index < 0)
		{
			AfxThrowInvalidArgException();
		}
		// The array is grown to count+1 before the data pointer at offset 4 is read, so the slot
		// address reflects any buffer cir installs.
		cir(p, index + 1, -1);
		// Elements are 64 bytes, so with 3 existing elements the new one goes to data+192 and 3 is
		// returned.
		cit((CApplFaltData*)(index * 64 + *(int*)((byte*)p + 4)), newElement);
		return index;
	}

	internal static unsafe int RegisterDataArray_Add(ir* p, CRegisterData* newElement)
	{
		int index = *(int*)((byte*)p + 8);
		if (index < 0)
		{
			AfxThrowInvalidArgException();
		}
		cis(p, index + 1, -1);
		dem((CRegisterData*)(index * 64 + *(int*)((byte*)p + 4)), newElement);
		return index;
	}

	[System.Security.SecuritySafeCritical]
	internal static unsafe Alsavan.ManagedPrint.PrintWrapper PrintWrapperRoot_Get(it* p)
	{
		// The int stored at p is the IntPtr form of a GCHandle; after PrintWrapperRoot_Destroy it
		// is zero, and GCHandle.FromIntPtr then throws.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)p));
		return (Alsavan.ManagedPrint.PrintWrapper)handle.Target;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe it* PrintWrapperRoot_Set(it* p, Alsavan.ManagedPrint.PrintWrapper t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)p));
		// Replacing Target keeps the same handle, so the stored int at p stays valid.
		handle.Target = t;
		return p;
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void PrintWrapperRoot_Destroy(it* p)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)p));
		// Frees the handle so the PrintWrapper can be collected, then zeroes the slot so no freed
		// handle value stays at p.
		handle.Free();
		*(int*)p = 0;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal static unsafe it* PrintWrapperRoot_Construct(it* p)
	{
		// A normal handle with a null target is allocated first, so the later Get and Set calls
		// always have a live handle to work with.
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(int*)p = (int)handle.ToPointer();
		return p;
	}
}
