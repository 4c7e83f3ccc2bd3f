// Stand-in for the native client DLL's interop class (BureauInterop.Klient.KlientInterop): see README, stubs/KlientDLL.
// Called members only. Nothing of the native DLL is installed here, so each answers as the DLL does then;
// DeleteDatabase really drops the database on the SQL Server (the stand-in for net10.0).
using System;
using System.Data.SqlClient;
using Util.DataTypes;

namespace BureauInterop.Klient
{
    public static class KlientInterop
    {
        public static bool DeleteDatabase(string databaseServerInstance, string databaseName)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(string.Format("Data Source={0};Initial Catalog=master;Integrated Security=True", databaseServerInstance)))
                {
                    connection.Open();
                    // A database that isn't there is already deleted.
                    using (SqlCommand exists = new SqlCommand("SELECT COUNT(*) FROM master..sysdatabases WHERE name = @name", connection))
                    {
                        exists.Parameters.AddWithValue("@name", databaseName);
                        if (Convert.ToInt32(exists.ExecuteScalar()) == 0)
                            return true;
                    }
                    using (SqlCommand command = new SqlCommand(string.Format("DROP DATABASE [{0}]", databaseName.Replace("]", "]]")), connection))
                        command.ExecuteNonQuery();
                }
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
        }

        /// <summary>An empty number is no number; others carry a mod 10 check digit.</summary>
        public static bool IsValidPGBG(string number)
        {
            return string.IsNullOrEmpty(number) || Mod10.CheckCheckSum(number, 2, 8);
        }

        /// <summary>No tax account files exist, so none clash.</summary>
        public static bool DoSktCheck(string bureauDataDirectory, string orgNo1, string customerNo1, string orgNo2, string customerNo2) { return true; }

        public static string IntegrationCheckSaveCustomer(string customerAsXML) { return string.Empty; }

        public static bool IntegrationSaveCustomer(string customerAsXML) { return false; }

        public static bool TimeIsInstalled() { return false; }

        public static bool IsSqlAdmin() { return false; }

        public static string GetFullPath(string path) { return string.IsNullOrEmpty(path) ? path : System.IO.Path.GetFullPath(path); }

        public static string GetPathCommonDocuments() { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments); }

        public static string GetLon600DatabaseInfo(string sqlServer) { return string.Empty; }

        public static string GetKlientDataPath(string databaseServerInstance, string databaseName) { return string.Empty; }

        public static uint LockKlient46Exclusive(string databaseServerInstance, string databaseName, string klientDatabaseRootDirectory) { return 0; }

        public static void UnlockKlient46Exclusive(uint lockId) { }

        public static bool LonDatabaseConnectionExist(string databaseServerInstance, string databaseName) { return false; }

        public static string DoKlientDatabaseSQLBackup(string databaseServerInstance, string databaseName, string backupDirectory) { return string.Empty; }

        public static bool DoRestoreLon600DatabasesFromSQLBackup(string databaseServerInstance, string backupFile) { return false; }

        public static string GetAdminCompanies(string product, string directory) { return string.Empty; }

        public static bool IsValidAdminCompanyPath(string product, string companyPath) { return false; }

        public static bool GetSIEFileFromAdmin(string product, string adminDbPath, string commonFilesPath, string fileName, string tempPath) { return false; }

        public static bool GetSIEFileFromAdminSpecificDate(string product, string adminDbPath, string commonFilesPath, string fileName, string tempPath, string date) { return false; }

        public static bool GetSIEFileFromCompact(string compactPath, string compactDbPath, string fileName, string tempPath) { return false; }

        public static bool GetSIEFileFromCompactSpecificDate(string compactPath, string compactDbPath, string fileName, string tempPath, string date) { return false; }

        public static bool SendMailDirect(string address, string header, string message, string attachedFilePath, bool useExtendedMapi) { return false; }

        public static IntPtr GetWindowHWND(string caption) { return IntPtr.Zero; }
    }
}
