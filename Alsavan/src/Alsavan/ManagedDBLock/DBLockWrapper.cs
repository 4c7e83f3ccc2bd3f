using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Alsavan.ManagedDBLock
{
	public partial class DBLockWrapper : IDisposable
    {
        internal unsafe CDBLockDerived *m_pDBLockNative;

        /// <summary>
        /// The disposing flag picks DisposeNative for explicit disposal and FinalizeNative for finalizer cleanup.
        /// Corrupted-state exceptions are let through to this method.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
          if(disposing)
          {
            DisposeNative();
          } else
          {
            FinalizeNative();
          }
        }

        /// <summary>
        /// Finalization is suppressed after explicit cleanup, and KeepAlive holds the wrapper until
        /// that cleanup returns.
        /// </summary>
        public void Dispose() {
          Dispose(true) ;
          GC.SuppressFinalize(this) ;
          GC.KeepAlive(this) ;
        }
    }
}
