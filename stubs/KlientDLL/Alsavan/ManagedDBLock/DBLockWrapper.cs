// Stand-in for the native client DLL: the native half of DBLockWrapper (Alsavan holds the managed half).
// Locks are kept by the native DLL's lock manager, which can't be had here, so no lock is granted.
namespace Alsavan.ManagedDBLock
{
    public partial class DBLockWrapper
    {
        public DBLockWrapper(LockType lockType)
        {
        }

        /// <summary>
        /// Waits for the lock on key, telling the user what is locked. Returns false: the lock is not granted.
        /// </summary>
        public bool AddWait(string key, string message)
        {
            return false;
        }

        public virtual void Release()
        {
        }

        // The cleanup Dispose calls: frees the native lock, of which the stand-in makes none.
        private unsafe void DisposeNative()
        {
            m_pDBLockNative = null;
        }

        private unsafe void FinalizeNative()
        {
            m_pDBLockNative = null;
        }
    }
}
