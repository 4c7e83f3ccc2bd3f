/*
 * Keeps one DBLock per Guid, created on first request with the constructor's lock type, so
 * repeated GetLock calls for a Guid return the same object. UnLockAllLock calls Release on each
 * stored lock, then empties the table so later requests create new objects.
 */
using System;
using Util;
using Util.Diagnostics;
using Alsavan;

namespace Bureau
{
    public class MultiLock
    {
        private Alsavan.ManagedDBLock.LockType LockType { get; set; }
        /// <summary>
        /// Keyed by Guid.ToString(); the Hashtable indexer yields null for a missing key, which
        /// GetLock uses to detect first use.
        /// </summary>
        private System.Collections.Hashtable LockDict = new System.Collections.Hashtable();
        public MultiLock(Alsavan.ManagedDBLock.LockType lockType)
        {
            LockType = lockType;
        }
        public Bureau.KlientDLL.DBLock GetLock(Guid guid)
        {
            try
            {
                string key = guid.ToString();
                if (LockDict[key] == null)
                {
                    LockDict[key] = new Bureau.KlientDLL.DBLock(LockType);
                }

                return LockDict[key] as Bureau.KlientDLL.DBLock;
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                return null;
            }
        }

        public void UnLockAllLock()
        {
            try
            {
                foreach (System.Collections.DictionaryEntry entry in LockDict)
                {
                    KlientDLL.DBLock _lock = entry.Value as KlientDLL.DBLock;
                    if (_lock != null)
                    {
                        _lock.Release();
                    }
                }
                // Reached only if every Release returns normally; a throw skips the remaining
                // locks and leaves the table filled.
                LockDict.Clear();
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }
    }
}
