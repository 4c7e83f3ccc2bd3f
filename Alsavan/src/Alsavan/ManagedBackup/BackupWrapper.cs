using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Alsavan.ManagedBackup
{
	public partial class BackupWrapper : IDisposable
	{
		internal unsafe CBackup* m_pBackupNative;

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsDatabaseRestored()
		{
			int num;
			// Any nonzero int at offset 5004 of the native object counts as restored.
			if (*(int*)((nint)m_pBackupNative + 5004) == 0)
			{
				num = 0;
			}
			else
			{
				num = 1;
			}
			// Keeps this wrapper reachable until the native read above is finished.
			GC.KeepAlive(this);
			return num != 0;
		}

		public virtual List<string> GetCustomersWithMission(string customerNo, string mission)
		{
			return null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool OnAllTablesRestored()
		{
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool RemoveOnlineCollaborationUsers()
		{
			return true;
		}

		/// <summary>
		/// A true argument takes the DisposeNative path and false takes the FinalizeNative path. The attribute lets
		/// corrupted-state exceptions from native cleanup reach this method.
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
			// Finalization is suppressed because the native object has already been released by
			// Dispose(true).
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
