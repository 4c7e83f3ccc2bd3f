using System.Configuration;
using Util.CommandLine;

namespace BureauServer
{
	/// <summary>
	/// What the application knows about its installation: the database servers, the start options,
	/// the folders and the licence. Server names and folders come from the application settings
	/// (appSettings).
	/// </summary>
	public static class AppInfo
	{
		static AppInfo()
		{
			// The installer writes these keys into Bureau.exe.config; a local instance named "" is the default one.
			ServerDatabaseServer = Setting("MiriVia.DatabaseServerInstance");
			LocalDBServerInstanceName = Setting("MiriVia.LocalDatabaseInstanceName");
			LocalDatabaseServer = ConfigurationManager.AppSettings["MiriVia.LocalDatabaseInstanceName"] == null ? string.Empty
				: LocalDBServerInstanceName.Length == 0 ? System.Environment.MachineName : System.Environment.MachineName + "\\" + LocalDBServerInstanceName;
			BureauDBPassword = Setting("BureauDBPassword");
			LicenseInfo = new LicenseInfo();
			AppDirUtil = new AppDirUtil();
		}

		internal static string Setting(string name)
		{
			return ConfigurationManager.AppSettings[name] ?? string.Empty;
		}

		public static string ServerDatabaseServer { get; set; }

		public static string LocalDatabaseServer { get; set; }

		public static string LocalDBServerInstanceName { get; set; }

		public static bool LocalSQLServerExist
		{
			get { return !string.IsNullOrEmpty(LocalDatabaseServer); }
		}

		/// <summary>
		/// Checking customers out needs a local SQL Server to check them out to.
		/// </summary>
		public static bool IsCheckInOutPossible
		{
			get { return LocalSQLServerExist; }
		}

		public static bool StartWithoutServer { get; set; }

		public static bool StartWithoutLocal { get; set; }

		public static Arguments CommandLineArgs { get; set; }

		/// <summary>
		/// The password of each bureau database's own login.
		/// </summary>
		public static string BureauDBPassword { get; private set; }

		public static LicenseInfo LicenseInfo { get; private set; }

		public static AppDirUtil AppDirUtil { get; private set; }

		/// <summary>
		/// The COM server is told by its caller which server and data folder to use.
		/// </summary>
		public static void SetCOMServerInfo(string databaseServerInstance, string databaseName, string serverBaseDataDirectory)
		{
			ServerDatabaseServer = databaseServerInstance;
			AppDirUtil.ServerBaseDataDirectory = serverBaseDataDirectory;
		}
	}
}
