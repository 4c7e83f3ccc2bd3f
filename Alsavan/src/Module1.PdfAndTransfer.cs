using System;
using System.Runtime.InteropServices;
using ATL;

internal unsafe partial class Module1
{
	/// <summary>
	/// Copies every field of the record from A_0 into p and returns p. String fields at offsets 0,
	/// 4, 8, 12, 16, 36 and 40 go through cor so each keeps its own string handling; the ints and
	/// bytes between them are copied raw.
	/// </summary>
	internal unsafe static CApplFaltData* AssignApplFaltData(CApplFaltData* p, CApplFaltData* A_0)
	{
		Module1.cor((CStringA*)p, (CStringA*)A_0);
		Module1.cor((CStringA*)((nint)p + 4), (CStringA*)((nint)((void*)A_0) + 4));
		Module1.cor((CStringA*)((nint)p + 8), (CStringA*)((nint)((void*)A_0) + 8));
		Module1.cor((CStringA*)((nint)p + 12), (CStringA*)((nint)((void*)A_0) + 12));
		Module1.cor((CStringA*)((nint)p + 16), (CStringA*)((nint)((void*)A_0) + 16));
		*(int*)((nint)p + 20) = *(int*)((nint)((void*)A_0) + 20);
		*(int*)((nint)p + 24) = *(int*)((nint)((void*)A_0) + 24);
		*(int*)((nint)p + 28) = *(int*)((nint)((void*)A_0) + 28);
		*(byte*)((nint)p + 32) = *(byte*)((nint)((void*)A_0) + 32);
		Module1.cor((CStringA*)((nint)p + 36), (CStringA*)((nint)((void*)A_0) + 36));
		Module1.cor((CStringA*)((nint)p + 40), (CStringA*)((nint)((void*)A_0) + 40));
		*(byte*)((nint)p + 44) = *(byte*)((nint)((void*)A_0) + 44);
		*(int*)((nint)p + 48) = *(int*)((nint)((void*)A_0) + 48);
		*(byte*)((nint)p + 52) = *(byte*)((nint)((void*)A_0) + 52);
		*(byte*)((nint)p + 53) = *(byte*)((nint)((void*)A_0) + 53);
		*(byte*)((nint)p + 54) = *(byte*)((nint)((void*)A_0) + 54);
		*(int*)((nint)p + 56) = *(int*)((nint)((void*)A_0) + 56);
		*(byte*)((nint)p + 60) = *(byte*)((nint)((void*)A_0) + 60);
		return p;
	}

	internal unsafe static void OnPdfError(PDF_s* p, int type, sbyte* shortmsg)
	{
	}

	/// <summary>
	/// Tears down the report state in a fixed order: the CPdf object at gpPdf first, then the PDF
	/// handle in gpPdfHandle. Either pointer may already be null, and a second call does nothing. Always
	/// returns 1.
	/// </summary>
	internal unsafe static int EndPdf()
	{
		if (Module1.gpPdf != null)
		{
			// A value of 1 at offset 64 marks a PDF_save still open on the handle. It is restored
			// and cleared before the object is deleted, so gpPdfHandle is back to balanced state when it
			// is closed below.
			if (*(int*)((nint)Module1.gpPdf + 64) == 1)
			{
				Module1.PDF_restore(Module1.gpPdfHandle);
				*(int*)((nint)Module1.gpPdf + 64) = 0;
			}
			// The pointer is taken before dep runs so the same address is passed to delete with a
			// size of 200 bytes.
			CPdf* ptr = Module1.gpPdf;
			Module1.dep(Module1.gpPdf);
			Module1.delete((void*)ptr, 200U);
			Module1.gpPdf = null;
		}
		if (Module1.gpPdfHandle != null)
		{
			// The document is closed before the handle is deleted, and gpPdfHandle is nulled so later draw
			// calls see no handle.
			Module1.PDF_close(Module1.gpPdfHandle);
			Module1.PDF_delete(Module1.gpPdfHandle);
			Module1.gpPdfHandle = null;
		}
		return 1;
	}

	/// <summary>
	/// Strokes a line from (xPos, yPos) to (xEnd, yEnd), passing every coordinate through dev and
	/// dew. With bArrow set, a filled triangular head is drawn at the end point, but only for
	/// purely horizontal or vertical lines; for a diagonal line the path holds just the start
	/// point.
	/// </summary>
	internal unsafe static void DrawPdfLine(int xPos, int yPos, int xEnd, int yEnd, [MarshalAs(UnmanagedType.U1)] bool bArrow)
	{
		Module1.PDF_moveto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, xPos), (float)Module1.dew(Module1.gpPdf, yPos));
		float num = xEnd;
		float num2 = yEnd;
		Module1.PDF_lineto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, num), (float)Module1.dew(Module1.gpPdf, num2));
		Module1.PDF_stroke(Module1.gpPdfHandle);
		if (bArrow)
		{
			Module1.PDF_moveto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, num), (float)Module1.dew(Module1.gpPdf, num2));
			if (yPos == yEnd)
			{
				int num3;
				int num4;
				if (xPos < xEnd)
				{
					num3 = Module1.gArrowLength;
					num4 = Module1.gArrowHalfWidth;
				}
				else
				{
					num3 = -Module1.gArrowLength;
					num4 = Module1.gArrowHalfWidth;
				}
				// For a horizontal line the head base sits gArrowLength back from the tip and spans gArrowHalfWidth
				// above and below it. Example: an end at (100, 50) going right with gArrowLength 6 and gArrowHalfWidth
				// 3 gives base corners (94, 47) and (94, 53).
				float num5 = yEnd - Module1.gArrowHalfWidth;
				float num6 = xEnd - num3;
				Module1.PDF_lineto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, num6), (float)Module1.dew(Module1.gpPdf, num5));
				Module1.PDF_lineto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, num6), (float)Module1.dew(Module1.gpPdf, num4 + yEnd));
				Module1.PDF_lineto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, num), (float)Module1.dew(Module1.gpPdf, num2));
			}
			else if (xPos == xEnd)
			{
				int num7;
				int num8;
				if (yPos < yEnd)
				{
					num7 = Module1.gArrowHalfWidth;
					num8 = Module1.gArrowLength;
				}
				else
				{
					num7 = Module1.gArrowHalfWidth;
					num8 = -Module1.gArrowLength;
				}
				// For a vertical line the base sits gArrowLength back along y and spans gArrowHalfWidth left and right
				// of xEnd.
				float num9 = yEnd - num8;
				Module1.PDF_lineto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, xEnd - num7), (float)Module1.dew(Module1.gpPdf, num9));
				Module1.PDF_lineto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, num7 + xEnd), (float)Module1.dew(Module1.gpPdf, num9));
				Module1.PDF_lineto(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, num), (float)Module1.dew(Module1.gpPdf, num2));
			}
			Module1.PDF_fill_stroke(Module1.gpPdfHandle);
		}
	}

	internal unsafe static void DrawPdfText(int xPos, int yPos, sbyte* text)
	{
		// The text origin is moved down by civ() from the converted y value.
		double num = Module1.dew(Module1.gpPdf, yPos);
		float num2 = (float)(num - Module1.civ());
		Module1.PDF_set_text_pos(Module1.gpPdfHandle, Module1.dev(Module1.gpPdf, xPos), num2);
		Module1.PDF_show(Module1.gpPdfHandle, text);
	}

	internal unsafe static int OnReceiveRevProgress(CReceiveRev* p, CStringA* ModuleName, CStringA* Path, CStringA* SubmoduleName, CStringA* FileName, ulong Bytes, ulong Length)
	{
		return 1;
	}

	internal unsafe static int OnReceiveRevPath(CReceiveRev* p, CStringA* Path)
	{
		return 6;
	}

	internal unsafe static int OnReceiveRevOpenFile(CReceiveRev* p, sbyte* lpPath)
	{
		// A nonzero flag at offset 292 is set by OnReceiveRevBadMagic. Once it is set, no more
		// files are opened and 3 is returned.
		if (*(int*)((nint)p + 292) != 0)
		{
			return 3;
		}
		return Module1.dfa((CPBackup*)p, lpPath);
	}

	internal unsafe static void OnReceiveRevBadMagic(CReceiveRev* p, ushort Magic)
	{
		Module1.ErrorMessage(60316U);
		*(int*)((nint)p + 292) = 1;
		// The flag is set before the throw so the open-file callback refuses to open anything
		// after a bad signature.
		AfxThrowFileException(1, -1, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsReceiveRevMagicValid(CReceiveRev* p, int FileMagic, int Magic)
	{
		return false;
	}

	internal unsafe static int OnSendRecPath(CSendRec* p, CStringA* Path)
	{
		return 6;
	}

	internal unsafe static int OnSendRecOpenFile(CSendRec* p, sbyte* lpPath)
	{
		// This uses the same flag at offset 328 that OnSendRecBadMagic sets.
		if (*(int*)((nint)p + 328) != 0)
		{
			return 3;
		}
		return Module1.dfa((CPBackup*)p, lpPath);
	}

	internal unsafe static int OnSendRecAbort(CSendRec* p)
	{
		// cpr runs only when no bad signature has been seen.
		if (*(int*)((nint)p + 328) == 0)
		{
			Module1.cpr((CPBackup*)p);
		}
		return 3;
	}

	internal unsafe static void ShowSendRecError(CSendRec* p)
	{
		uint num;
		// A value of 1 at offset 8 selects message 60900; any other value selects 60899.
		if (*(int*)((nint)p + 8) == 1)
		{
			num = 60900U;
		}
		else
		{
			num = 60899U;
		}
		Module1.ErrorMessage(num);
	}

	internal unsafe static void OnSendRecBadMagic(CSendRec* p, ushort Magic)
	{
		Module1.ErrorMessage(60316U);
		*(int*)((nint)p + 328) = 1;
		AfxThrowFileException(1, -1, 0);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSendRecMagicValid(CSendRec* p, int FileMagic, int Magic)
	{
		// The mode at offset 324 picks which file magic is accepted. Magic must be 16976 in both
		// cases, with 17006 for mode 0 and 17016 for mode 1. Any other mode is rejected.
		int num = *(int*)((nint)p + 324);
		if (num == 0)
		{
			if (Magic == 16976 && FileMagic == 17006)
			{
				return true;
			}
			return false;
		}
		if (num == 1 && Magic == 16976 && FileMagic == 17016)
		{
			return true;
		}
		return false;
	}
}
