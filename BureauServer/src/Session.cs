using System;
using System.Data;
using System.Data.SqlClient;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;

namespace BureauServer
{
	/// <summary>
	/// The data of one session: which database on which server, its open connection, the logged-in
	/// bureau and user, and what is read from the database once per session. Members are built on
	/// first use and dropped again when the database changes.
	/// </summary>
	public class Session
	{
		private bool _serverDatabase;
		private string _databaseName;
		private string _databaseServerInstance;
		private SqlConnection _sqlConnection;
		private SessionDirUtil _dataDirectoryInfo;
		private UserFieldDefinitionHandler _customerUserFieldDefinitionHandler;
		private UserFieldDefinitionHandler _personUserFieldDefinitionHandler;
		private Galbemex_BureauAppSettings _galbemex_BureauAppSettings;

		/// <param name="serverDatabase">True for a database on the server, false for the local (checked-out) one.</param>
		public Session(bool serverDatabase)
		{
			_serverDatabase = serverDatabase;
			OkToUseCheckLists = true;
		}

		public bool ServerDatabase
		{
			get { return _serverDatabase; }
		}

		public string DatabaseName
		{
			get { return _databaseName; }
		}

		/// <summary>
		/// Another database means another connection, folders and settings.
		/// </summary>
		public void SetDatabaseName(string databaseName)
		{
			_databaseName = databaseName;
			ResetSQLConnection();
			ResetDataDirectoryInfo();
			ResetCustomerUserFieldDefinitionHandler();
			ResetPersonUserFieldDefinitionHandler();
			_galbemex_BureauAppSettings = null;
		}

		/// <summary>
		/// The server's or the local instance, as the application settings name them, unless the
		/// COM server has been given one.
		/// </summary>
		public string DatabaseServerInstance
		{
			get { return _databaseServerInstance ?? (_serverDatabase ? AppInfo.ServerDatabaseServer : AppInfo.LocalDatabaseServer); }
		}

		public string DatabaseMachineName
		{
			get { return (DatabaseServerInstance ?? string.Empty).Split('\\')[0]; }
		}

		public void SetCOMServerDatabaseInfo(string databaseServerInstance, string databaseName)
		{
			_databaseServerInstance = databaseServerInstance;
			SetDatabaseName(databaseName);
		}

		public Bureau Bureau { get; set; }

		public ProgramUser ProgramUser { get; set; }

		public bool IsDuringConvertDatabase { get; set; }

		public OnlineAccessStatus OnlineStatus { get; set; }

		public bool OkToUseCheckLists { get; set; }

		public bool IsLoggedInAsAdmin
		{
			get { return ProgramUser != null && ProgramUser.AccessRights == (short)ProgramUser.AccessRightsEnum.BureauAdm; }
		}

		public bool IsLoggedInAsCustomerAdmin
		{
			get { return ProgramUser != null && ProgramUser.AccessRights == (short)ProgramUser.AccessRightsEnum.CustomerAdm; }
		}

		/// <summary>
		/// The bureau database's connection, opened with the bureau's own login on first use.
		/// </summary>
		public SqlConnection SqlConnection
		{
			get
			{
				if (_sqlConnection == null || _sqlConnection.State == ConnectionState.Closed)
					_sqlConnection = ServerBLL.GetBureauDatabaseConnection(DatabaseServerInstance, DatabaseName);
				return _sqlConnection;
			}
		}

		public void ResetSQLConnection()
		{
			ServerBLL.CloseConnection(_sqlConnection);
			_sqlConnection = null;
		}

		public SessionDirUtil DataDirectoryInfo
		{
			get
			{
				if (_dataDirectoryInfo == null && !_databaseName.IsEmpty())
					_dataDirectoryInfo = new SessionDirUtil(AppInfo.AppDirUtil, _databaseName, !_serverDatabase, ServerBLL.ServerObject);
				return _dataDirectoryInfo;
			}
		}

		public void ResetDataDirectoryInfo()
		{
			_dataDirectoryInfo = null;
		}

		public UserFieldDefinitionHandler CustomerUserFieldDefinitionHandler
		{
			get { return _customerUserFieldDefinitionHandler ?? (_customerUserFieldDefinitionHandler = ServerBLL.ServerObject.UserFieldDefinitions.LoadUserFieldDefinitionHandler(UserFieldDefinition.FieldSetEnum.Customer)); }
		}

		public UserFieldDefinitionHandler PersonUserFieldDefinitionHandler
		{
			get { return _personUserFieldDefinitionHandler ?? (_personUserFieldDefinitionHandler = ServerBLL.ServerObject.UserFieldDefinitions.LoadUserFieldDefinitionHandler(UserFieldDefinition.FieldSetEnum.Person)); }
		}

		public void ResetCustomerUserFieldDefinitionHandler()
		{
			_customerUserFieldDefinitionHandler = null;
		}

		public void ResetPersonUserFieldDefinitionHandler()
		{
			_personUserFieldDefinitionHandler = null;
		}

		/// <summary>
		/// The settings stored in the bureau database, read on first use.
		/// </summary>
		public Galbemex_BureauAppSettings Galbemex_BureauAppSettings
		{
			get
			{
				if (_galbemex_BureauAppSettings == null)
				{
					_galbemex_BureauAppSettings = new Galbemex_BureauAppSettings();
					ServerBLL.ServerObject.Galbemex_BureauAppSettings.Load(_galbemex_BureauAppSettings);
				}
				return _galbemex_BureauAppSettings;
			}
		}

		/// <summary>
		/// The Data Source is the server instance the settings name. The sa connection logs in with
		/// the Windows account, a bureau connection with the bureau database's own login.
		/// </summary>
		public static string GetSQLConnectionString(bool sa, string databaseName, string databaseServerInstance)
		{
			string database = databaseName.IsEmpty() ? "master" : databaseName;
			if (sa)
				return string.Format("Data Source={0};Initial Catalog={1};Integrated Security=True", databaseServerInstance, database);
			return string.Format("Data Source={0};Initial Catalog={1};User ID={1};Password={2}", databaseServerInstance, database, AppInfo.BureauDBPassword);
		}
	}
}
