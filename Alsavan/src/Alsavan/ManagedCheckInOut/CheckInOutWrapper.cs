/*
 * Wraps a raw pointer to a native CCheckInOut object behind virtual check-in, copy, mission and
 * dialog operations, each of which returns a fixed false or null in this class unless a subclass
 * overrides it. Dispose() calls Dispose(true), which runs DisposeNative, then suppresses
 * finalization, while Dispose(false) runs FinalizeNative instead.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Alsavan.ManagedCheckInOut
{
	public partial class CheckInOutWrapper : IDisposable
	{
		/// <summary>
		/// Raw native pointer, which the garbage collector neither tracks nor frees.
		/// </summary>
		internal unsafe CCheckInOut* m_pCheckInOutNative;

		public virtual string GetAdminIntegrationCompanyPath()
		{
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool IsPartOfMission(int mission)
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool BravarelCheckInOut(string customerNo, int op)
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool CopyCustomer(eCopyOp op, [MarshalAs(UnmanagedType.U1)] bool deleteSrc)
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool CopyCheckPoints(int missionCode)
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool CheckInCheckPoints(eCopyOp op, int missionCode)
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool ShowSelectDocumentDialog([MarshalAs(UnmanagedType.U1)] bool checkIn, ref string documentList)
		{
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool InitBureau()
		{
			return false;
		}

		/// <summary>
		/// DisposeNative runs on explicit disposal and FinalizeNative runs from finalization. The attribute lets
		/// corrupted-state exceptions raised in the native cleanup be handled here.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeNative();
			}
			else
			{
				FinalizeNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Explicit cleanup has already run, so the finalizer is taken off the queue.
			GC.SuppressFinalize(this);
			// Keeps this object reachable until Dispose(true) has finished with the native
			// pointer.
			GC.KeepAlive(this);
		}
	}
}
