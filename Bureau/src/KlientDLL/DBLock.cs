using System;
using Alsavan.ManagedDBLock;

namespace Bureau.KlientDLL
{
    /// <summary>
    /// Tracks this client's own view of whether it holds the lock, so callers can check IsLocked
    /// without asking the lock server.
    /// </summary>
    public class DBLock : DBLockWrapper
    {
        private bool isLocked;

        public DBLock(LockType lockType): base(lockType)
        {
        }

        /// <summary>
        /// För servervarianten. Kolla i aktuell lockträd.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return isLocked;
            }
            set
            {
                isLocked = value;
            }
        }

        /// <summary>
        /// För servervarianten. Genomför captureloock.
        /// Om lyckat, sätter isLocked.
        /// </summary>
        public bool AddWaitRegister(string message)
        {
            // The empty string is passed as the lock key for the register lock; the Guid overload
            // below passes the Guid's text instead.
            bool ok = AddWait("", message);
            // IsLocked is set only when the capture succeeded. A failed attempt leaves any earlier
            // value unchanged.
            if (ok)
                IsLocked = true;
            return ok;
        }

        /// <summary>
        /// För servervarianten. Genomför captureloock.
        /// Om lyckat, sätter isLocked.
        /// </summary>
        public bool AddWait(Guid guid, string message)
        {
            bool ok = AddWait(guid.ToString(), message);
            if (ok)
                IsLocked = true;
            return ok;
        }

        /// <summary>
        /// The base lock is released first, then the flag is cleared, so IsLocked never reads false
        /// while the base lock is still held.
        /// </summary>
        public override void Release()
        {
            base.Release();
            IsLocked = false;
        }

    }
}
