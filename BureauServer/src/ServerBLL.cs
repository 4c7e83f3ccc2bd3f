/*
 * Provides the server-side business layer. One ServerBLL instance holds a data manager for each
 * kind of entity, each built with a reference back to it, plus the current Session, which supplies
 * the SQL Server instance and the bureau. Static helpers open sysadmin and bureau connections,
 * create, repair and upgrade the per-bureau databases, and run multi-batch scripts split on
 * SQL_GO. When a bureau connection fails to open, the code repairs the database login and retries
 * a limited number of times. Static country and mission caches load lazily through the static
 * ServerObject, which must be set before they are read, and the Reset methods clear them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using BureauInterop.Klient;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Database;
using Util.DataTypeExtension;
using Trace = Util.Diagnostics.Trace;
using Debug = Util.Diagnostics.Debug;
using Util;
using static BureauServer.ServerBLL;

namespace BureauServer
{
	/// <summary>
	/// Interface between client and server
	/// </summary>
	public partial class ServerBLL
    {

		/// <summary>
		/// Process-wide instance used by the static caches and by DeleteSQLDatabase, which reads
		/// its session's server instance; it is set only through the ServerObject setter.
		/// </summary>
		static ServerBLL _serverObject = null;

		#region Datamanagers
		#region Public TaskNoticeDataManager class
		/// <summary>
		/// Reads and saves TaskNotice rows through an ITaskNoticeDataAccess and reports results as
		/// OpStatus values instead of throwing.
		/// </summary>
		public class TaskNoticeDataManager : BLLBase
		{
			private ITaskNoticeDataAccess _dataAccess;

			/// <summary>
			/// Chains to the data-access constructor first, so the null check on serverBLL runs
			/// only after a TaskNoticeDataAccess has been created.
			/// </summary>
			public TaskNoticeDataManager(ServerBLL serverBLL) : this(new TaskNoticeDataAccess()) // default - normal case - create data store for TaskNotice
			{
				if (serverBLL == null) throw new ArgumentNullException();
				ServerBLLObject = serverBLL;
			}

			/// <summary>
			/// Accepts any ITaskNoticeDataAccess, for example a substitute store. This constructor
			/// on its own does not set ServerBLLObject, which Update and Insert pass to
			/// AdjustBeforeSave and Validate.
			/// </summary>
			public TaskNoticeDataManager(ITaskNoticeDataAccess dataAccess)
			{
				if (dataAccess == null)
					throw new ArgumentNullException();
				_dataAccess = dataAccess;
			}

			public TaskNotice Get(Guid taskNoticeId)
			{
				// Each call builds a fresh CommonParams from this manager, so the data-access
				// layer sees the current manager state on every call.
				return _dataAccess.GetTaskNotice(new CommonParams(this), taskNoticeId);
			}
			
			public List<TaskNotice> GetAllTaskNotices()
			{
				return _dataAccess.GetTaskNotices(new CommonParams(this));
			}

			public bool IsEmpty()
			{
				return _dataAccess.IsEmpty(new CommonParams(this));
			}

			/// <summary>
			/// Adjusts, validates and then saves. On success it clears the object's snapshot of its
			/// original state. Any exception is caught and returned as an Unknown OpStatus, so
			/// callers must check IsOK rather than catch.
			/// </summary>
			public OpStatus Update(TaskNotice updatedTaskNotice)
			{
				try
				{
					updatedTaskNotice.AdjustBeforeSave(ServerBLLObject);
					// The update is refused only when Validate returns false and HasError is also
					// set, so a failed validation with no errors still goes on to the save.
					if (!updatedTaskNotice.Validate(ServerBLLObject) && updatedTaskNotice.HasError)
						return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara uppdragsanmälan-post:\r\n" + updatedTaskNotice.GetErrorTexts(), string.Empty);

					OpStatus opStatus = _dataAccess.UpdateTaskNotice(new CommonParams(this), updatedTaskNotice);
					if (!opStatus.IsOK)
						return opStatus;

					// Runs only after a successful save, so a failed update keeps the original
					// snapshot.
					updatedTaskNotice.OriginalBusinessObject = null;
				}
				catch (Exception e)
				{
					return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera post för uppdragsanmälan.", "Exception: " + e.ToString());
				}

				return new OpStatus("Post för uppdragsanmälan har uppdaterats i byråregistret.");
			}

			/// <summary>
			/// newUniqueId stays Guid.Empty unless the insert succeeds. A validation failure, a
			/// failed data-access status and an exception all leave it empty.
			/// </summary>
			public OpStatus Insert(TaskNotice newTaskNotice, out Guid newUniqueId)
			{
				newUniqueId = Guid.Empty;
				string statusMessage;
				try
				{
					newTaskNotice.AdjustBeforeSave(ServerBLLObject);
					if (!newTaskNotice.Validate(ServerBLLObject) && newTaskNotice.HasError)
						return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa post för uppdragsanmälan:\r\n" + newTaskNotice.GetErrorTexts(), string.Empty);


					// A new id is always generated here, so any TaskNoticeId set by the caller is
					// overwritten.
					newTaskNotice.TaskNoticeId = Guid.NewGuid();

					OpStatus opStatus = _dataAccess.InsertTaskNotice(new CommonParams(this), newTaskNotice);
					if (!opStatus.IsOK)
						return opStatus;

					newUniqueId = newTaskNotice.TaskNoticeId;

					statusMessage = "Post för uppdragsanmälan har lagts till i byråregistret.";
				}
				catch (Exception e)
				{
					newUniqueId = Guid.Empty;
					return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya posten för uppdragsanmälan.", "Exception: " + e.ToString());
				}

				return new OpStatus(statusMessage);
			}
		}
		#endregion
		
		#region Public CustomerApplicationDataDataManager class
		public partial class CustomerApplicationDataDataManager : BLLBase
		{
			private ICustomerApplicationDataDataAccess _dataAccess;

			/// <summary>
			/// As in TaskNoticeDataManager, the default data store is created before serverBLL is
			/// checked for null.
			/// </summary>
			public CustomerApplicationDataDataManager(ServerBLL serverBLL) : this(new CustomerApplicationDataDataAccess()) // default - normal case - create data store for CustomerApplicationData
			{
				if (serverBLL == null) throw new ArgumentNullException();
				ServerBLLObject = serverBLL;
			}

			public CustomerApplicationDataDataManager(ICustomerApplicationDataDataAccess dataAccess)
			{
				if (dataAccess == null)
					throw new ArgumentNullException();
				_dataAccess = dataAccess;
			}
			/// <summary>
			/// Returns true for every id.
			/// </summary>
			public bool IsOkToDelete(Guid id)
			{
				return true;
			}

			public CustomerApplicationData GetNew()
			{
				// IsNew marks the object as unsaved.
				return new CustomerApplicationData() { IsNew = true };
			}

			/// <summary>
			/// Unlike TaskNoticeDataManager.Insert, this method has no try/catch, so exceptions
			/// from validation or data access reach the caller.
			/// </summary>
			public OpStatus Insert(CustomerApplicationData newCustomerApplicationData, out Guid newUniqueId)
			{
				newCustomerApplicationData.AdjustBeforeSave(ServerBLLObject);
				if (!newCustomerApplicationData.Validate(ServerBLLObject) && newCustomerApplicationData.HasError)
				{
					newUniqueId = Guid.Empty;
					return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa programval:\r\n" + newCustomerApplicationData.GetErrorTexts(), string.Empty);
				}

				// An id the caller already set is kept, and a new one is generated only when it is
				// Guid.Empty. For example, an object arriving with an empty id gets a fresh Guid,
				// and that Guid is returned in newUniqueId.
				if (newCustomerApplicationData.CustomerApplicationDataId.Equals(Guid.Empty))
				{
					newCustomerApplicationData.CustomerApplicationDataId = Guid.NewGuid();
				}
				// The out id is assigned before the insert runs, so it holds the id even when the
				// returned OpStatus is not OK.
				newUniqueId = newCustomerApplicationData.CustomerApplicationDataId;
				return _dataAccess.InsertCustomerApplicationData(new CommonParams(this), newCustomerApplicationData);
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// These two managers are nested in ServerBLL and are created last in the constructor.
		/// </summary>
		public TaskNoticeDataManager TaskNotices;
		public CustomerApplicationDataDataManager CustomerApplicationsData;
		
		/// <summary>
		/// Current user instance
		/// </summary>
		Session _sessionData;
		// Datamanager classes:
		public ActivityDataManager Activities;
		public AuthorityManager Authorities;
		public CheckListDataManager CheckLists;
		public CheckOutDataManager CheckOuts;
		public CheckPointDataManager CheckPoints;
		public BureauDataManager Bureaus;
		public CustomerApplicationDataManager CustomerApplications;
		public CustomerApplicationProgramUserDataManager CustomerApplicationProgramUsers;
		public CustomerMissionDataManager CustomerMissions;
		public CustomerPersonDataManager CustomerPersons;
		public FiscalYearDataManager FiscalYears;
		public NoteDataManager Notes;
		public OnlineServiceManager OnlineServices;
		public PersonDataManager Persons;


		//Grunddata
		public CountryDataManager Countries;
		public PostDataManager Posts;
		public MissionDataManager Missions;
		public LineOfTradeDataManager LinesOfTrade;
		public CustomerCategoryDataManager CustomerCategories;
		public CustomerDataManager Customers;

		public ProgramUserAppSettingsDataManager ProgramUserAppSettings;

		//Användare
		public ProgramUserDataManager ProgramUsers;
		public RoleDataManager Roles;
		public UserFieldDataManager UserFields;
		public UserFieldDefinitionDataManager UserFieldDefinitions;
		public Galbemex_BureauAppSettingsDataManager Galbemex_BureauAppSettings;
		#region Constructors
		/// <summary>
		/// Every data manager except Authorities receives this instance, which gives it access to
		/// the shared SessionData.
		/// </summary>
		public ServerBLL()
		{
			// skapa en instans av de データマネジャー som behövs
			Countries = new CountryDataManager(this);
			Bureaus = new BureauDataManager(this);
			Missions = new MissionDataManager(this);
			LinesOfTrade = new LineOfTradeDataManager(this);

			Posts = new PostDataManager(this);

			ProgramUsers = new ProgramUserDataManager(this);

			Customers = new CustomerDataManager(this);
			CustomerMissions = new CustomerMissionDataManager(this);
			CustomerApplications = new CustomerApplicationDataManager(this);
			CustomerApplicationProgramUsers = new CustomerApplicationProgramUserDataManager(this);
			Persons = new PersonDataManager(this);
			CustomerPersons = new CustomerPersonDataManager(this);
			CustomerCategories = new CustomerCategoryDataManager(this);

			Activities = new ActivityDataManager(this);
			CheckLists = new CheckListDataManager(this);
			CheckPoints = new CheckPointDataManager(this);

			Roles = new RoleDataManager(this);

			FiscalYears = new FiscalYearDataManager(this);

			Notes = new NoteDataManager(this);

			Galbemex_BureauAppSettings = new Galbemex_BureauAppSettingsDataManager(this);
			ProgramUserAppSettings = new ProgramUserAppSettingsDataManager(this);
			CheckOuts = new CheckOutDataManager(this);
			OnlineServices = new OnlineServiceManager(this);
			Authorities = new AuthorityManager();

			UserFieldDefinitions = new UserFieldDefinitionDataManager(this);
			UserFields = new UserFieldDataManager(this);
			CustomerApplicationsData = new CustomerApplicationDataDataManager(this);
			TaskNotices = new TaskNoticeDataManager(this);
		}

		/// <summary>
		/// The getter is internal and the setter public, so code outside the assembly can set the
		/// shared instance but cannot read it back.
		/// </summary>
		public static ServerBLL ServerObject
		{
			internal get { return _serverObject; }
			set
			{
				_serverObject = value;
			}
		}


		/// <summary>
		/// False until CreateSessionData, ResetSessionData or the SessionData setter has assigned a
		/// session.
		/// </summary>
		public bool IsSessionDataInitialized
		{
			get { return _sessionData != null; }
		}

		public Session SessionData
		{
			get { return _sessionData; }
			set { _sessionData = value; }
		}

		/// <param name="serverDatabase">True if server database to be initially used, false if bureau database</param>
		public void CreateSessionData(bool serverDatabase)
		{
			SessionData = new Session(serverDatabase);
		}

		/// <summary>
		/// Keeps the server-or-bureau database choice of the old session, or uses the server
		/// database when there is no session. It also clears the user, database name and bureau on
		/// the old Session object before replacing it, so anyone still holding that object sees it
		/// emptied.
		/// </summary>
		public void ResetSessionData()
		{
			bool isServerDB = true;
			if (_sessionData != null)
			{
				SessionData.ProgramUser = null;
				SessionData.SetDatabaseName(null);
				SessionData.Bureau = null;
				isServerDB = SessionData.ServerDatabase;
			}
			SessionData = new Session(isServerDB);
		}


		#endregion

		#region Database Access methods

		/// <summary>
		/// Writes the exception to the trace and throws it again. Callers that route their catch
		/// through here therefore never return normally after a failure.
		/// </summary>
		public static void HandleConnectionException(Exception ex)
		{
			string err = ex.ToString();
			Trace.Write("HandleConnectionException: " + err);
			throw ex;
		}

		/// <summary>
		/// Only traces the exception and does not rethrow, so the caller continues.
		/// </summary>
		public static void HandleLinqException(Exception e)
		{
			string err = e.ToString();
			Trace.Write("HandleLinqException: " + err);
		}

		/// <summary>
		/// Checks for a server principal whose name equals the database name, because each bureau
		/// database has a login with the same name. Any error is traced and reported as false.
		/// </summary>
		static bool IsValidLogin(SqlConnection connection, string databaseName) 
		{
			try 
			{
				string query = string.Format(@"SELECT NULL FROM sys.server_principals WHERE Name = {0}", databaseName.ToStringSQL());
				DataSet syslogins;
				DataAccessBase.FillDataSet(out syslogins, connection, "syslogins", query);
				return syslogins.Tables["syslogins"].Rows.Count > 0;
			}
			catch (Exception e)
			{
				Trace.ExceptionWrite("IsValidLogin failed.", e);
				return false;
			}
		}

		/// <summary>
		/// Same lookup against the database catalog, but errors are traced and rethrown rather than
		/// turned into false.
		/// </summary>
		internal static bool IsValidDatabase(SqlConnection connection, string databaseName)
		{
			try
			{
				string query = string.Format(@"SELECT NULL FROM master..sysdatabases WHERE Name = {0}", databaseName.ToStringSQL());
				DataSet syslogins;
				DataAccessBase.FillDataSet(out syslogins, connection, "syslogins", query);
				return syslogins.Tables["syslogins"].Rows.Count > 0;
			}
			catch (Exception e)
			{
				Trace.ExceptionWrite("IsValidDatabase failed.", e);
				throw;
			}
		}

		/// <summary>
		/// Opens a sysadmin connection for the session's server instance and always closes it in
		/// finally. Errors go through HandleConnectionException, so a false result means only that
		/// the database is absent.
		/// </summary>
		public bool IsValidDatabase(string databaseName)
		{
			bool result = false;
			SqlConnection connection = null;

			try 
			{
				connection = GetSAConnection(SessionData.DatabaseServerInstance);
				result = IsValidDatabase(connection, databaseName);
			}
			catch (Exception ex) 
			{
				HandleConnectionException(ex);
			
			} finally 

			{
				if (connection != null) 
				{
					connection.Close();
				}
			}

			return result;
		}

		/// <summary>
		/// Doubles every closing bracket so a name can sit inside square brackets in SQL. For
		/// example, a]b becomes a]]b and is written as [a]]b]. A null name stays null.
		/// </summary>
		private static string EscapeSQLIdentifier(string name)
		{
			return name == null ? null : name.Replace("]", "]]");
		}
		
		/// <returns>Number of rows affected</returns>
		public static int ExecuteSQL(SqlConnection connection, string sql) 
		{
			// A time-out of -1 leaves the command's default CommandTimeout untouched.
			return ExecuteSQL(connection, sql, -1);
		}

        /// <returns>Number of rows affected</returns>
        internal static int ExecuteSQL(SqlConnection connection, string sql, int timeOut)
        {
			// Sum over all batches. ADO.NET's ExecuteNonQuery reports -1 for statements such as
			// USE, and each such batch lowers the total by one.
			int rowsAffected = 0;
			string currentIterationSQL = string.Empty;
			SqlCommand sqlCommand = null;
			try
			{
				sqlCommand = connection.CreateCommand();
				if (timeOut >= 0)
				{
					sqlCommand.CommandTimeout = timeOut;
				}
				sqlCommand.CommandType = CommandType.Text;
				if (sql.Length > 0)
				{
					// The script is split on SQL_GO, not on GO, so scripts must carry exactly that
					// separator between batches. Pieces that are empty after trimming their ends
					// are skipped, and the rest run in order on one command.
					string[] sqlArray = sql.Split(new string[] { ServerBLL.SQL_GO }, StringSplitOptions.None);
					foreach (string currentSQLString in sqlArray)
					{
						if (!currentSQLString.IsEmptyTrimEnd())
						{
							// Remembered so the trace can show which batch failed alongside the
							// whole script.
							currentIterationSQL = currentSQLString;
							sqlCommand.CommandText = currentIterationSQL;
							rowsAffected += ExecuteSQLCommand(sqlCommand, true);
						}
					}
				}

			}
			catch (SqlException e)
			{
				Trace.Write(string.Format("Error in ExecuteSQL. Command:\n{0}\nFailing:\n{1}\n{2}", sql, currentIterationSQL, e.Message));
				throw e;
			}
			finally
			{
				if (sqlCommand != null)
				{
					sqlCommand.Dispose();
				}
			}

			return rowsAffected;
		}

		/// <summary>
		/// Retries a failed statement once, and only when the connection is no longer open. The
		/// retry opens a new connection from the same connection string and passes reconnect false,
		/// so there is never a second retry. If the connection is still open, the error is about
		/// the statement, and it is rethrown.
		/// </summary>
		private static int ExecuteSQLCommand(SqlCommand sqlCommand, bool reconnect)
		{
			try
			{
				return sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException e)
			{
				if (sqlCommand.Connection.State == ConnectionState.Open || !reconnect)
				{
					throw e;
				}
				// Reestablish connection and try again
				Trace.Write("Error in ExecuteSQLCommand, trying to reconnect.");
				sqlCommand.Connection = new SqlConnection(sqlCommand.Connection.ConnectionString);
				sqlCommand.Connection.Open();
				return ExecuteSQLCommand(sqlCommand, false);
			}
		}

		static bool DeleteSQLDatabase(SqlConnection connection, string databaseName) 
		{
			try 
			{
				// Deletion goes through KlientInterop using the server instance of the static
				// ServerObject's session, so ServerObject must be set. Any failure is alerted,
				// traced and reported as false.
				return KlientInterop.DeleteDatabase(ServerBLL.ServerObject.SessionData.DatabaseServerInstance, databaseName);
			}
			catch (Exception e)
			{
				Debug.ExceptionAlert(e);
				Trace.Write("Error in DeleteSQLDatabase. Error: " + e.Message);
				return false;
			}
		}

		
		
		/// <summary>
		/// Brings the database's same-named login and user into line. The login check runs before
		/// the try, so its errors become false there instead of reaching this catch. When the
		/// database exists, the login is created or re-enabled with the given password, with
		/// password policy and expiration off. The database user is then revoked and granted again
		/// and added to db_owner. A login without a database is dropped, and the method then
		/// throws.
		/// </summary>
		private static void RepairSQLDatabase(SqlConnection connection, string databaseName, string password) 
		{
			bool isValidLogin = IsValidLogin(connection, databaseName);
			string escapedName = EscapeSQLIdentifier(databaseName);
			
			try 
			{
				if (IsValidDatabase(connection, databaseName)) 
				{
					// Switches the connection into the bureau database so that the grant and role
					// statements below act on that database.
					ExecuteSQL(connection, "USE [" + escapedName + "]");
					
					// Check if login exists
					if (!isValidLogin) 
					{
						ExecuteSQL(connection, string.Format(
							 @"CREATE LOGIN [{0}] WITH PASSWORD = {1}, DEFAULT_DATABASE = [{0}], CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF",
								escapedName, password.ToStringSQL()), 15);
					}
					else 
					{
						ExecuteSQL(connection, string.Format(
							 @"ALTER LOGIN [{0}] ENABLE 
ALTER LOGIN [{0}] WITH PASSWORD = {1} UNLOCK, DEFAULT_DATABASE = [{0}], CHECK_POLICY = OFF, CHECK_EXPIRATION = OFF",
								escapedName, password.ToStringSQL()), 15);
						
					}
					// Don't bother if error occurs now and then..
					try 
					{
						// An error from revoking, for example when no such user exists yet, is
						// only traced so that the grant still runs.
						ExecuteSQL(connection, string.Format(
						  @"EXEC sp_revokedbaccess {0}", databaseName.ToStringSQL(), 15));
					}
					catch (Exception e)
					{
						Trace.ExceptionWrite("Exception in RepairSQLDatabase", e);
					}
					ExecuteSQL(connection, string.Format(
						@"EXEC sp_grantdbaccess [{0}]
EXEC sp_addrolemember db_owner, [{0}]",
						escapedName, 15));
				}
				else if (isValidLogin) 
				{
					ExecuteSQL(connection, string.Format(
						@"DROP LOGIN [{0}]", escapedName), 15);
					throw new Exception("Can't drop the login: " + databaseName);
				}
			}
			catch (Exception e)
			{
				Debug.ExceptionAlert(e);
				Trace.Write("Error in RepairSQLDatabase. Error: " + e.Message);
				throw e;
			}
		}

		/// <summary>
		/// Returns an open, non-sysadmin connection to the bureau database, which the caller owns
		/// and must close. If the first open fails with a SqlException, a sysadmin connection
		/// repairs the login and, when the database exists, the open is retried. Otherwise the
		/// original exception is rethrown. The sysadmin connection is always closed in finally.
		/// </summary>
		public static SqlConnection GetBureauDatabaseConnection(string databaseServerInstance, string databaseName) 
		{
			SqlConnection connection = null;
            SqlConnection saConnection = null;
            string connectionString = Session.GetSQLConnectionString(false, databaseName, databaseServerInstance);            
            
			if (connectionString.IsEmpty())
			{
				throw new Exception("ConnectionString missing.");
			}

			try
			{
				connection = new SqlConnection(connectionString);
				connection.Open();
			}
			catch (SqlException e1)
			{             
                try {
                    connection.Close();
                }
                catch { }

				saConnection = GetSAConnection(databaseServerInstance);
				RepairSQLDatabase(saConnection, 
					databaseName, 
					AppInfo.BureauDBPassword);

				if (IsValidDatabase(saConnection, databaseName))
				{
					// Retry 15 times = max 7.5s waiting for open
					int retryLeft = 15;
					// Up to 15 attempts 500 ms apart. The 15th failure throws without sleeping, so
					// at most 14 pauses, or 7 s, are spent waiting.
					while (retryLeft > 0)
					{
						try
						{
							connection.Open();
							break;
						}
						catch (Exception e2)
						{
							try {
								connection.Close();
							}
							catch { }

							if (--retryLeft == 0)
							{
								Trace.Write(string.Format("GetBureauDatabaseConnection: retries timed out. Last exception:\n{0}", e2));
								throw e2;
							}
							Thread.Sleep(500);
						}
					}
					Trace.Write(string.Format("GetBureauDatabaseConnection: retries left: {0}", retryLeft));
				}
				else
				{
					// no valid database, rethrow exception
					throw e1;
				}
			}
			catch (Exception e)
			{
				throw e;
			} finally
			{
				CloseConnection(saConnection);
			}
            return connection;
		}

		public static SqlConnection GetSAConnection(string databaseServerInstance)
		{
			return GetSAConnection(databaseServerInstance, string.Empty);
		}

		/// <summary>
		/// An empty connection string is requested once more before giving up. The open connection
		/// is returned to the caller, who must close it, for example through CloseConnection.
		/// </summary>
		public static SqlConnection GetSAConnection(string databaseServerInstance, string databaseName)
		{
			string connectionString = Session.GetSQLConnectionString(true, databaseName, databaseServerInstance);
			if (connectionString.IsEmpty())
			{
				Trace.Write("GetSAConnection: Empty connectionstring. Retrying...");
				connectionString = Session.GetSQLConnectionString(true, databaseName, databaseServerInstance);
				if (connectionString.IsEmpty())
				{
					Trace.Write("GetSAConnection: Empty connectionstring (2). Throw Exception...");
					throw new Exception("ConnectionString missing.");
				}
			}
        
            SqlConnection connection = new SqlConnection(connectionString);

			try 
			{
				connection.Open();
			}
			catch (Exception e)
			{
				Debug.ExceptionAlert(e);
                Trace.Write("Cant't open sa connection. Error: " + e.Message);
                  
				throw e;
			}
		    return connection;
		}

		/// <summary>
		/// Switches the connection to master and then closes it. Errors from either step are only
		/// traced, and an already closed or null connection is left alone.
		/// </summary>
		public static void CloseConnection(SqlConnection connection) 
		{
			if (connection != null && connection.State != ConnectionState.Closed) 
			{
				try 
				{
					ExecuteSQL(connection, "USE master");
				}
				catch (Exception e)
				{
					Trace.ExceptionWrite("Exception in CloseConnection", e);
				}
				try 
				{
					connection.Close();
				}
				catch (Exception e)
				{
					Trace.ExceptionWrite("Exception when closing connection", e);
				}
				// NOTE: connection not set to null here.........
			}
		}

		/// <summary>
		/// Because of Conditional("DEBUG"), calls to this method are compiled away in builds
		/// without DEBUG. It turns AUTO_CLOSE off only when the database currently has it on.
		/// </summary>
		[Conditional("DEBUG")]
		static void SetAutoClose(SqlConnection connection, string databaseName) 
		{
			string sql = string.Format(@"IF (DATABASEPROPERTYEX({0}, 'IsAutoClose') = 1) ALTER DATABASE [{1}] SET AUTO_CLOSE OFF", databaseName.ToStringSQL(), EscapeSQLIdentifier(databaseName));
			ExecuteSQL(connection, sql);
		}

		/// <summary>
		/// Creates the database with a fixed collation, simple recovery and auto-shrink, then sets
		/// up its login through RepairSQLDatabase. If either step fails, the database is deleted
		/// and the exception rethrown.
		/// </summary>
		static void CreateSQLDatabase(SqlConnection connection, string databaseName, string password) 
		{
			string sql;
			sql = string.Format(
				@"USE [master] 
CREATE DATABASE [{0}] COLLATE Finnish_Swedish_CI_AI 
ALTER DATABASE [{0}] SET RECOVERY SIMPLE 
ALTER DATABASE [{0}] SET AUTO_SHRINK ON 
", EscapeSQLIdentifier(databaseName));

			try 
			{
				ExecuteSQL(connection, sql);
				RepairSQLDatabase(connection, databaseName, password);
			}
			catch (Exception e)
			{
				Debug.ExceptionAlert(e);
				Trace.Write("Error in CreateSQLDatabase. Error: " + e.Message);
				DeleteSQLDatabase(connection, databaseName);
				throw e;
			}

		}

		public bool CreateDatabaseTables(string databaseName)
		{
			// Uses "#" as the bureau name and an empty organisation number for the script
			// placeholders.
			return CreateDatabaseTables(databaseName, "#", string.Empty);
		}
		/// <summary>
		/// Returns true at once when the database already exists, without running the create
		/// script. Otherwise it creates the database and runs the schema script with the bureau
		/// name and organisation number filled in. On failure it removes the database and returns
		/// false. Connection errors are rethrown through HandleConnectionException.
		/// </summary>
		public bool CreateDatabaseTables(string databaseName, string bureauName, string orgNo)
		{
			bool result = false;
			try 
			{
				SqlConnection connection = GetSAConnection(SessionData.DatabaseServerInstance);
				if (!IsValidDatabase(connection, databaseName))
				{
					try 
					{
						Trace.Write("Creating database: " + databaseName);
						CreateSQLDatabase(connection, databaseName, AppInfo.BureauDBPassword);
						string script = DatabaseDefinition.GetCreateScript(AppDatabase.DatabaseDefinition);
						script = script.Replace("##UserBureauName##", bureauName.ProcessSingleQuote());
						script = script.Replace("##UserOrgNo##", orgNo.ProcessSingleQuote());
						// The script is wrapped in USE of the new database and USE master, and it
						// gets a 60-second time-out per batch.
						string sql = "USE [" + EscapeSQLIdentifier(databaseName) + "] \r\n" + script + " \r\nUSE [master] \r\n";
						ExecuteSQL(connection, sql, 60);
						Trace.Write("Database created: " + databaseName);
						result = true;
					}
					catch (Exception e)
					{
						try 
						{
							Debug.ExceptionAlert(e);

		
							result = false;

							Trace.Write("Creating database failed, removing database...");
							try 
							{
								// Moves off the bureau database before the delete, and any error
								// from this switch is ignored.
								ExecuteSQL(connection, "USE [master]");
							}
							catch
							{
							}
                  
							if (DeleteSQLDatabase(connection, databaseName))
							{											
								Trace.Write("Creating database failed, database removed.");
							}
						}
						catch (Exception ex)
						{
							Debug.ExceptionAlert(ex);
						}
					}
				}
				else 
				{
					result = true;
				}
				
				connection.Close();
			}
			catch (Exception e)
			{
				HandleConnectionException(e);
			}
			
			return result;
		}

		/// <summary>
		/// Date of the current schema version. CheckDBVersion compares a bureau's recorded update
		/// date against this and the two older dates below.
		/// </summary>
		public static DateTime CurrentDBVersionDate
		{
			get
			{
				// Jämför med matchande databaseSetup.sql, den som skickas med vid varje ny databasversion... Både Server- och Bureau-sidan.
				return new DateTime(2021, 3, 30);
			}
		}

		private static DateTime NotSupportedDBVersionDate
		{
			get
			{
				return new DateTime(2010, 1, 28);
			}
		}
		private static DateTime FullySupportedBetaDBVersionDate
		{
			get
			{
				return new DateTime(2010, 2, 25);
			}
		}
		/// <summary>
		/// The checks run in order of date: at or before the oldest date gives NotSupported, before
		/// the beta date gives NotFullySupported, before the current date gives Updateable, equal
		/// to it gives Current, and later gives Newer. For example, a date just after
		/// NotSupportedDBVersionDate but before FullySupportedBetaDBVersionDate returns
		/// NotFullySupported.
		/// </summary>
		public DBVersionEnum CheckDBVersion(Guid bureauId)
		{
			DateTime dbVersion = Galbemex_BureauAppSettings.GetLatestDBUpdateDate(bureauId);

			if (dbVersion.CompareTo(NotSupportedDBVersionDate) <= 0)
				return DBVersionEnum.NotSupported;

			if (dbVersion.CompareTo(FullySupportedBetaDBVersionDate) < 0)
				return DBVersionEnum.NotFullySupported;

			if (dbVersion.CompareTo(CurrentDBVersionDate) < 0)
				return DBVersionEnum.Updateable;

			if (dbVersion.CompareTo(CurrentDBVersionDate) == 0)
				return DBVersionEnum.Current;

			return DBVersionEnum.Newer;
		}

		/// <summary>
		/// Needs SessionData.Bureau to be set. NotFullySupported and Updateable both fall through
		/// to run the update SQL, while Current returns without opening a connection.
		/// </summary>
		public void UpdateDatabaseTables(string databaseName)
		{
			switch (CheckDBVersion(SessionData.Bureau.BureauId))
			{
				case DBVersionEnum.NotSupported:
					throw new NotSupportedException("Byrån är skapad med en så tidig betaversion att den inte längre går att använda.");
				case DBVersionEnum.Current:
					return;
				case DBVersionEnum.Newer:
					throw new NotSupportedException("Byråns databas har uppdaterats till en senare version. Du måste installera en nyare version av programmet för att kunna logga in i byrån.");
			}

			// When the update throws, HandleConnectionException rethrows it, so this performance
			// trace is stopped only after a successful update.
			int performanceTrace = Trace.PerformanceTestStart("ServerBLL.UpdateDatabaseTable()");

			SqlConnection connection = null;
			string sql = string.Empty;
			try
			{
				connection = GetSAConnection(SessionData.DatabaseServerInstance, databaseName);
				sql = "USE [" + EscapeSQLIdentifier(databaseName) + "] \r\n";
				sql += DatabaseDefinition.GetUpdateDBSql();
				ExecuteSQL(connection, sql);

			}
			catch (Exception e)
			{
				HandleConnectionException(e);
			
			} finally 
			{
				CloseConnection(connection);
			}

			Trace.PerformanceTestStop(performanceTrace);
		}

		#endregion

		#region Update old databases

		public void AddBureauFieldsIfNeededYYMMDD(string databaseName)
		{
		}

		#endregion



		#region 

		[Conditional("DEBUG")]
		public void TestAnrop()
		{
		}
		#endregion

        #region Static grunddata

		static List<Country> _countryList = null;
        static Dictionary<Guid, Country> _countryFromCountryIdDictionary = null;
		

		/// <summary>
		/// The first read loads the list through ServerObject, which must already be set. Once
		/// loaded, even an empty list stays cached until ResetCountries.
		/// </summary>
		public static List<Country> CountryList
		{
            get
			{
				// Read on first use through the static ServerObject, as MissionList is.
				if (_countryList == null)
					ServerObject.InitCountryList();
				return _countryList;
			}
		}

		internal void InitCountryList()
		{
			if (_countryList == null)
			{
				_countryList = Countries.GetListUncached();
			}
		}

		/// <summary>
		/// Clears the list and the id lookup built from it, so the next read of either reloads from
		/// the database.
		/// </summary>
		public static void ResetCountries()
		{
			_countryList = null;
			_countryFromCountryIdDictionary = null;
		}

        /// <summary>
        /// Built lazily from CountryList. Duplicate country ids make Add throw.
        /// </summary>
        public static Dictionary<Guid, Country> CountryFromCountryIdDictionary
        {
            // Built once from CountryList and then reused. A repeated CountryId makes
            // Dictionary.Add throw.
            get {
                if (_countryFromCountryIdDictionary == null)
                {
                    _countryFromCountryIdDictionary = new Dictionary<Guid, Country>();
                    foreach (Country country in CountryList)
                    {
                        _countryFromCountryIdDictionary.Add(country.CountryId, country);
                    }
                }
                return _countryFromCountryIdDictionary;
            }
        }
		


        /// <summary>
        /// The mission list and four lookups built from it. ResetMissions clears all five together
        /// so they never mix old and new data.
        /// </summary>
        static List<Mission> _missionList = null;
        static Dictionary<Guid, MissionEnum> _missionDictionary = null;
        static Dictionary<Guid, Mission> _missionFromMissionIdDictionary = null;
        static Dictionary<MissionEnum, Mission> _missionFromEnumDictionary = null;     
        static Dictionary<MissionEnum, Guid> _missionIdFromEnumDictionary = null;
        
		/// <summary>
		/// Only a non-empty result is cached. An empty result returns null and queries again on the
		/// next read, and InitMissionList, by contrast, caches even an empty list.
		/// </summary>
		public static List<Mission> MissionList
		{
			get 
			{
				if (_missionList == null)
				{
					List < Mission > tempList = ServerObject.Missions.GetListUncached();
					if (tempList.Count != 0)
					{
						_missionList = tempList;
					}
                }
				return _missionList; 
			}
		}
		internal void InitMissionList()
		{
			if (_missionList == null)
			{
				_missionList = Missions.GetListUncached();
                Trace.Write("|Missions.GetList");
				
			}
		}

		public static void ResetMissions()
		{
			_missionList = null;
			_missionDictionary = null;
			_missionFromMissionIdDictionary = null;
			_missionFromEnumDictionary = null;
			_missionIdFromEnumDictionary = null;
		}

		public static Dictionary<Guid, MissionEnum> MissionDictionary
		{
			get
			{
				// While MissionList is null, this lookup and the three below stay null and are
				// retried on the next read. The cast uses MissionCode as the enum value.
				if (_missionDictionary == null && MissionList != null)
				{
					_missionDictionary = new Dictionary<Guid, MissionEnum>();
                    foreach (Mission mission in MissionList)
                    {
                        _missionDictionary.Add(mission.MissionId, (MissionEnum)mission.MissionCode);
                    }
                }
                return _missionDictionary;
            }
        }

		public static Dictionary<Guid, Mission> MissionFromMissionIdDictionary
        {
            get {
                if (_missionFromMissionIdDictionary == null && MissionList != null)
                {
					_missionFromMissionIdDictionary = new Dictionary<Guid, Mission>();
                    foreach (Mission mission in MissionList)
                    {
						_missionFromMissionIdDictionary.Add(mission.MissionId, mission);
                    }
                }
				return _missionFromMissionIdDictionary;
            }
        }

		public static Dictionary<MissionEnum, Mission> MissionFromEnumDictionary
        {
            get {
                // Keyed by mission code, so two missions with the same MissionCode make Add throw.
                if (_missionFromEnumDictionary == null && MissionList != null)
                {
                    _missionFromEnumDictionary = new Dictionary<MissionEnum, Mission>();
                    foreach (Mission mission in MissionList)
                    {
                        _missionFromEnumDictionary.Add((MissionEnum)mission.MissionCode, mission);
                    }
                }
                return _missionFromEnumDictionary;
            }
        }

		public static Dictionary<MissionEnum, Guid> MissionIdFromEnumDictionary
        {
            get
            {
                if (_missionIdFromEnumDictionary == null && MissionList != null)
                {
                    _missionIdFromEnumDictionary = new Dictionary<MissionEnum, Guid>();
                    foreach (Mission mission in MissionList)
                    {
                        _missionIdFromEnumDictionary.Add((MissionEnum)mission.MissionCode, mission.MissionId);
                    }
                }
                return _missionIdFromEnumDictionary;
            }
        }

        #endregion
        /// <summary>
        /// ExecuteSQL splits scripts on this exact text, including its leading newline and trailing
        /// space.
        /// </summary>
        public static readonly string SQL_GO = "\nSq1_g0oO ";
    }
}
