// Stand-in for the native client DLL: the native half of BackupWrapper (Alsavan holds the managed half).
// Backup and restore run in the native DLL, which can't be had here, so they answer failure.
namespace Alsavan.ManagedBackup
{
    public partial class BackupWrapper
    {
        public BackupWrapper(eBackupType backupType)
        {
        }

        /// <summary>
        /// Runs the backup or restore that the type names. Returns false: the stand-in has no native backup.
        /// </summary>
        public bool Do()
        {
            return false;
        }

        public bool DoPrepareDataDirectoryForAdvisorConnectImport()
        {
            return false;
        }

        // The cleanup Dispose calls: frees the native object, of which the stand-in makes none.
        private unsafe void DisposeNative()
        {
            m_pBackupNative = null;
        }

        private unsafe void FinalizeNative()
        {
            m_pBackupNative = null;
        }
    }
}
