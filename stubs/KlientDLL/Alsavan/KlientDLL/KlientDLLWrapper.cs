// Stand-in for the native client DLL's managed face: the application object Bureau derives KlientDLL from.
// The virtuals are the callbacks the native DLL makes into Bureau; the rest needs the native DLL, which can't be had
// here, so it answers failure: Init refuses the licence and the database (userDefineRVal false), locks are not granted.
using System;

namespace Alsavan.KlientDLL
{
    public class KlientDLLWrapper : IDisposable
    {
        /// <summary>
        /// The one application object; the native callbacks in Module1 reach Bureau through it.
        /// </summary>
        public static KlientDLLWrapper m_pKlientDLLWrapper;

        public KlientDLLWrapper()
        {
            m_pKlientDLLWrapper = this;
        }

        /// <summary>
        /// The native DLL checks the licence and opens the database here. The stand-in has neither, so it always refuses.
        /// </summary>
        public void Init(KlientDLLInit init)
        {
            init.userDefineRVal = false;
        }

        public void Exit()
        {
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// No one holds a login lock through the stand-in, which grants none.
        /// </summary>
        public bool IsDatabaseInUse(string dataDirectory)
        {
            return false;
        }

        /// <summary>
        /// Returns the lock status; 5 is a lock database error, as the login dialog's LockStatus reads it.
        /// </summary>
        public int UserLock_LoginLock(string programUserId)
        {
            return 5;
        }

        public void UserLock_LoginUnlock()
        {
        }

        public bool ExclusiveLock()
        {
            return false;
        }

        public void ExclusiveUnlock()
        {
        }

        public bool IsExclusiveLockedByMe()
        {
            return false;
        }

        public bool PrintInfo()
        {
            return false;
        }

        public bool PrintBinderLabels(int noOfCustomers)
        {
            return false;
        }

        // Callbacks from the native DLL, which Bureau's KlientDLL overrides.
        public virtual string GetAppCommonDataDir(bool localPath) { return null; }
        public virtual ValueType GetMainWindowHandle() { return IntPtr.Zero; }
        public virtual void ShowWaitCursor() { }
        public virtual void RestoreWaitCursor() { }
        public virtual void ExitWaitCursor() { }
        public virtual bool CheckIfAbortDlgShouldBeVisible() { return false; }
        public virtual bool HandleQuerySave() { return false; }
        public virtual string GetExePath(int application) { return null; }
        public virtual string GetCreateScript() { return null; }
        public virtual string GetPersonalFilesDirPDFPrint() { return null; }
        public virtual string GetPersonalFilesDir() { return null; }
        public virtual void ShowHelpForDLL(string Id) { }
        public virtual void GetDataDirectories(ref string loggedInDataDirectory, ref string altDataDirectory) { }
        public virtual string GetCurrentCustomerCustomerNo() { return null; }
        public virtual string GetCurrentCustomerOrgNo(bool displayFormat) { return null; }
        public virtual string GetCurrentCustomerName() { return null; }
        public virtual string GetCurrentCustomerCompanyName() { return null; }
        public virtual string GetCurrentCustomerCustomerId() { return null; }
        public virtual string GetCurrentCustomerType() { return null; }
        public virtual string GetCurrentCustomerFiscalYears() { return null; }
        public virtual string GetCurrentCustomerCurrentFiscalYearStartDate() { return null; }
        public virtual string GetCurrentCustomerCurrentFiscalYearEndDate() { return null; }
        public virtual bool GetBinderCustomerInfo(int index, ref string displayName, ref string customerNo, ref string orgNo, ref string fiscalYearStart, ref string fiscalYearEnd) { return false; }
        public virtual string GetProgramVersion() { return null; }
        public virtual string GetVersionString() { return null; }
        public virtual uint CallLonAppBackup(string backupFileName, string server, string dbName, string klientDataPath, string signature, string userName, bool force) { return 0x80004005; }
        public virtual uint CallLonAppRestore(string backupFileName, string server, string dbName, string klientDataPath, string signature, string userName) { return 0x80004005; }
        public virtual uint CallLonAppCopyCommonDataFiles(string destPath, bool fromServer) { return 0x80004005; }
        public virtual uint CallLonAppDeactivateUser(string server, string dbName, string klientDataPath, string signatures) { return 0x80004005; }
        public virtual bool CallIsExternalAppCompanyInUse(string customerNo) { return false; }
        public virtual bool CallExternalAppDataToFile(string customerNo) { return false; }
        public virtual void BackupConnectInfoForExternalApp() { }
        public virtual bool CallExternalAppFileToApplicationData(string customerNo, bool restoreExternalAppCompanies) { return false; }
        public virtual bool CallExternalAppRemoveAllCompanies() { return false; }
        public virtual void CallExternalAppCleanTempApplicationData(string customerNo) { }
        public virtual bool CreateCustomer(CreateCustomerArg arg, ref string customerNo, ref string customerGuid, bool alwaysCreateCustomerWithGivenGuaranteedUniqueCustomerNo, bool searchByCustomerNo) { return false; }
        public virtual string GetBureauName() { return null; }
        public virtual string GetBureauOrgNo() { return null; }
        public virtual string GetProgramUserSignature() { return null; }
        public virtual string GetProgramUserFirstName() { return null; }
        public virtual string GetProgramUserLastName() { return null; }
        public virtual uint GetUserProfileInt(string section, string entry, int nDefault) { return (uint)nDefault; }
        public virtual bool WriteUserProfileInt(string section, string entry, int nValue) { return false; }
        public virtual string GetUserProfileString(string section, string entry, string defaultValue) { return defaultValue; }
        public virtual bool WriteUserProfileString(string section, string entry, string value) { return false; }
        public virtual uint GetComputerProfileInt(string section, string entry, int nDefault) { return (uint)nDefault; }
        public virtual bool WriteComputerProfileInt(string section, string entry, int nValue) { return false; }
        public virtual string GetComputerProfileString(string section, string entry, string defaultValue) { return defaultValue; }
        public virtual bool WriteComputerProfileString(string section, string entry, string value) { return false; }
        public virtual uint GetUserDatabaseProfileInt(string section, string entry, int nDefault, bool useLoginConnection) { return (uint)nDefault; }
        public virtual bool WriteUserDatabaseProfileInt(string section, string entry, int nValue, bool useLoginConnection) { return false; }
        public virtual string GetUserDatabaseProfileString(string section, string entry, string defaultValue, bool useLoginConnection) { return defaultValue; }
        public virtual bool WriteUserDatabaseProfileString(string section, string entry, string value, bool useLoginConnection) { return false; }
        public virtual uint GetDatabaseProfileInt(string entry, int nDefault, bool useLoginConnection) { return (uint)nDefault; }
        public virtual bool WriteDatabaseProfileInt(string entry, int nValue, bool useLoginConnection) { return false; }
        public virtual string GetDatabaseProfileString(string entry, string defaultValue, bool useLoginConnection) { return defaultValue; }
        public virtual bool WriteDatabaseProfileString(string entry, string value, bool useLoginConnection) { return false; }
    }
}
