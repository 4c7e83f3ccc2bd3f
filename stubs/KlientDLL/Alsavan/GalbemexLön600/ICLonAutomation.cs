// Stand-in for the COM interop of the payroll program Lön 600, whose automation server Bureau starts for backup, restore and user changes.
// The program isn't installed here: creating its application object fails as COM does for a class that isn't registered.
using System.Runtime.InteropServices;

namespace GalbemexLön600
{
    public interface ICLonAutomation
    {
        int Backup(string backupFileName, string server, string dbName, string klientDataPath, string signature, string userName, int force);
        int Restore(string backupFileName, string server, string dbName, string klientDataPath, string signature, string userName);
        int CopyCommonDataFiles(string destPath, int fromServer);
        int DeactivateUser(string server, string dbName, string klientDataPath, string signatures);
    }

    public class ApplicationClass : ICLonAutomation
    {
        /// <summary>
        /// REGDB_E_CLASSNOTREG: the automation server is not registered.
        /// </summary>
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        public ApplicationClass()
        {
            throw new COMException("Lön 600 is not installed.", ClassNotRegistered);
        }

        public int Backup(string backupFileName, string server, string dbName, string klientDataPath, string signature, string userName, int force) { return ClassNotRegistered; }
        public int Restore(string backupFileName, string server, string dbName, string klientDataPath, string signature, string userName) { return ClassNotRegistered; }
        public int CopyCommonDataFiles(string destPath, int fromServer) { return ClassNotRegistered; }
        public int DeactivateUser(string server, string dbName, string klientDataPath, string signatures) { return ClassNotRegistered; }
    }
}
