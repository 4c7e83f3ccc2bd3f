using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using BureauServer.BusinessObjects;
using BureauInterop.Klient;
using BureauServer.DAL;
using Util.DataTypeExtension;

namespace BureauServer.Helpers
{
	/// <summary>
	/// The bureau databases on a database server: each is named Bureau_..., and its bureau's name
	/// is in its own Bureaus table. The training database is the one the application settings name
	/// (TrainingDatabaseName); it always has the user with the training signature.
	/// </summary>
	public static class DatabaseInfoHelper
	{
		private const string BureauDatabasePrefix = "Bureau_";
		private const string TrainingSignature = "SE";
		private const string OldInfoTable = "BRANELIA_Klient_DBInfo";
		private const string SalaryDatabasePrefix = "KHLON_";

		public class DatabaseInfo
		{
			public string DatabaseName { get; set; }
			public string BureauName { get; set; }
			public bool Active { get; set; }
			public bool OldDatabase { get; set; }
		}

		/// <summary>
		/// A database of the previous program version, before it is converted: its bureau's name and
		/// the version it was last used with, as its info table (BRANELIA_Klient_DBInfo) holds them.
		/// </summary>
		public class DatabaseInfoOld
		{
			public string DatabaseName { get; set; }
			public string BureauName { get; set; }
			public string Version { get; set; }
		}

		public static bool IsTrainingDatabase(string databaseName)
		{
			string trainingDatabaseName = AppInfo.Setting("TrainingDatabaseName");
			return !trainingDatabaseName.IsEmpty() && trainingDatabaseName.Equals(databaseName, StringComparison.OrdinalIgnoreCase);
		}

		public static string GetTrainingSignature()
		{
			return TrainingSignature;
		}

		public static bool IsTrainingSignature(string signature)
		{
			return TrainingSignature.Equals(signature, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The bureau databases of the session's server with their bureaus' names and states.
		/// </summary>
		public static List<DatabaseInfo> GetAllDatabases()
		{
			return GetDatabases(ServerBLL.ServerObject.SessionData.DatabaseServerInstance);
		}

		/// <summary>
		/// The bureau databases of the server's or the local instance, the inactive ones only when
		/// asked for; trainingDatabase tells whether the training database is among them.
		/// </summary>
		public static List<DatabaseInfo> GetDatabases(out bool trainingDatabase, bool includeInactive, bool serverDatabase)
		{
			List<DatabaseInfo> databases = GetDatabases(serverDatabase ? AppInfo.ServerDatabaseServer : AppInfo.LocalDatabaseServer);
			if (!includeInactive)
				databases.RemoveAll(d => !d.Active);
			trainingDatabase = databases.Exists(d => IsTrainingDatabase(d.DatabaseName));
			return databases;
		}

		private static List<DatabaseInfo> GetDatabases(string databaseServerInstance)
		{
			List<DatabaseInfo> databases = new List<DatabaseInfo>();
			SqlConnection connection = ServerBLL.GetSAConnection(databaseServerInstance);
			try
			{
				DataSet dataSet;
				DataAccessBase.FillDataSet(out dataSet, connection, "sysdatabases", "SELECT Name FROM master..sysdatabases WHERE Name LIKE '" + BureauDatabasePrefix + "%' ORDER BY Name");
				foreach (DataRow row in dataSet.Tables["sysdatabases"].Rows)
				{
					string databaseName = (string)row["Name"];
					DataSet bureaus;
					DataAccessBase.FillDataSet(out bureaus, connection, "Bureaus", "USE [" + databaseName.Replace("]", "]]") + "] \nSELECT TOP 1 Name, Active FROM Bureaus");
					if (bureaus.Tables["Bureaus"].Rows.Count > 0)
					{
						DataRow bureau = bureaus.Tables["Bureaus"].Rows[0];
						databases.Add(new DatabaseInfo { DatabaseName = databaseName, BureauName = bureau["Name"] as string, Active = bureau["Active"] is bool active && active });
					}
				}
			}
			finally
			{
				ServerBLL.CloseConnection(connection);
			}
			return databases;
		}

		/// <summary>
		/// Whether a bureau in another database of the server already has the name.
		/// </summary>
		public static bool CompanyNameExists(string name, ServerBLL serverBLL)
		{
			foreach (DatabaseInfo database in GetAllDatabases())
			{
				if (!database.DatabaseName.Equals(serverBLL.SessionData.DatabaseName, StringComparison.OrdinalIgnoreCase) &&
					name.Trim().Equals((database.BureauName ?? string.Empty).Trim(), StringComparison.CurrentCultureIgnoreCase))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The first free Bureau_n name on the session's server.
		/// </summary>
		public static string GetUniqueDBName(ServerBLL serverBLL)
		{
			SqlConnection connection = ServerBLL.GetSAConnection(serverBLL.SessionData.DatabaseServerInstance);
			try
			{
				int no = 1;
				while (ServerBLL.IsValidDatabase(connection, BureauDatabasePrefix + no))
					no++;
				return BureauDatabasePrefix + no;
			}
			finally
			{
				ServerBLL.CloseConnection(connection);
			}
		}

		public static bool DeleteDatabase(ServerBLL serverBLL, string databaseName)
		{
			return KlientInterop.DeleteDatabase(serverBLL.SessionData.DatabaseServerInstance, databaseName);
		}

		/// <summary>
		/// The bureau's name is kept in its own database only, where the caller saves it with the
		/// active flag; the name stays as given.
		/// </summary>
		public static void UpdateCompanyName(ref string name, bool active, ServerBLL serverBLL)
		{
		}

		public static void UpdateCompanyName(string databaseServerInstance, string databaseName, ref string name, bool active)
		{
		}

		public static DatabaseInfoOld GetBureauMoreInfoOld(string databaseName)
		{
			SqlConnection connection = ServerBLL.GetSAConnection(ServerBLL.ServerObject.SessionData.DatabaseServerInstance);
			try
			{
				Dictionary<string, string> info = GetOldInfo(connection, databaseName);
				return new DatabaseInfoOld { DatabaseName = databaseName, BureauName = GetValue(info, "Name"), Version = GetValue(info, "Version") };
			}
			finally
			{
				ServerBLL.CloseConnection(connection);
			}
		}

		public static BureauMoreInfo GetBureauMoreInfoOld(SqlConnection saConnection, string databaseName)
		{
			Dictionary<string, string> info = GetOldInfo(saConnection, databaseName);
			return new BureauMoreInfo { DatabaseName = databaseName, Name = GetValue(info, "Name"), OldDatabase = true, LastChangedString = GetValue(info, "Date2") };
		}

		/// <summary>
		/// The previous version kept its users' passwords in its own client program, not in the
		/// database, so no bureau administrator can be verified here and conversion is refused.
		/// </summary>
		public static bool IsUserAllowedToConvertDatabase(string databaseName, string signature, string password)
		{
			return false;
		}

		/// <summary>
		/// The salary databases on the session's server that belong to customers of the bureau
		/// database, named KHLON_customer id_bureau database: one line per database, the customer's
		/// number (missingCustomerText when no customer has the id) and the database name, tab
		/// separated.
		/// </summary>
		public static StringBuilder GetLon600Databases(string databaseName, string missingCustomerText)
		{
			StringBuilder lines = new StringBuilder();
			string suffix = "_" + databaseName;
			string databaseServerInstance = ServerBLL.ServerObject.SessionData.DatabaseServerInstance;
			List<string> salaryDatabaseNames = new List<string>();
			SqlConnection connection = ServerBLL.GetSAConnection(databaseServerInstance);
			try
			{
				DataSet dataSet;
				DataAccessBase.FillDataSet(out dataSet, connection, "sysdatabases", "SELECT Name FROM master..sysdatabases WHERE Name LIKE '" + SalaryDatabasePrefix + "%' ORDER BY Name");
				foreach (DataRow row in dataSet.Tables["sysdatabases"].Rows)
				{
					string salaryDatabaseName = (string)row["Name"];
					if (salaryDatabaseName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
						salaryDatabaseNames.Add(salaryDatabaseName);
				}
			}
			finally
			{
				ServerBLL.CloseConnection(connection);
			}
			if (salaryDatabaseNames.Count == 0)
				return lines;

			connection = ServerBLL.GetSAConnection(databaseServerInstance, databaseName);
			try
			{
				foreach (string salaryDatabaseName in salaryDatabaseNames)
				{
					string customerNo = null;
					Guid customerId;
					if (Guid.TryParse(salaryDatabaseName.Substring(SalaryDatabasePrefix.Length, salaryDatabaseName.Length - SalaryDatabasePrefix.Length - suffix.Length).Replace('_', '-'), out customerId))
					{
						SqlCommand command = new SqlCommand("SELECT CustomerNo FROM Customers WHERE CustomerId = @CustomerId", connection);
						command.Parameters.AddWithValue("@CustomerId", customerId);
						customerNo = command.ExecuteScalar() as string;
					}
					lines.Append((customerNo ?? missingCustomerText) + "\t" + salaryDatabaseName + "\r\n");
				}
			}
			finally
			{
				ServerBLL.CloseConnection(connection);
			}
			return lines;
		}

		/// <summary>
		/// The data the bureau database holds for its customers in other programs, each with its
		/// customer's number and name.
		/// </summary>
		public static List<CustomerApplicationData> GetCustomerApplicationData(string databaseName)
		{
			List<CustomerApplicationData> list = new List<CustomerApplicationData>();
			SqlConnection connection = ServerBLL.GetSAConnection(ServerBLL.ServerObject.SessionData.DatabaseServerInstance);
			try
			{
				DataSet dataSet;
				DataAccessBase.FillDataSet(out dataSet, connection, "CustomerApplicationsData", "USE [" + databaseName.Replace("]", "]]") + "] \n" +
					"SELECT D.CustomerApplicationDataId, D.CustomerId, D.Application, D.ApplicationData, C.CustomerNo, C.CustomerType, C.CompanyName, C.FirstName, C.LastName " +
					"FROM CustomerApplicationsData AS D JOIN Customers AS C ON C.CustomerId = D.CustomerId");
				foreach (DataRow row in dataSet.Tables["CustomerApplicationsData"].Rows)
				{
					Customer customer = new Customer();
					customer.CustomerId = (Guid)row["CustomerId"];
					customer.CustomerNo = row["CustomerNo"] as string;
					customer.CustomerType = (Customer.CustomerTypeEnum)Convert.ToInt16(row["CustomerType"]);
					customer.CompanyName = row["CompanyName"] as string;
					customer.FirstName = row["FirstName"] as string;
					customer.LastName = row["LastName"] as string;
					CustomerApplicationData data = new CustomerApplicationData();
					data.CustomerApplicationDataId = (Guid)row["CustomerApplicationDataId"];
					data.CustomerId = customer.CustomerId;
					data.Application = (ApplEnum)Convert.ToInt16(row["Application"]);
					data.ApplicationData = row["ApplicationData"] as string;
					data.Customer = customer;
					list.Add(data);
				}
			}
			finally
			{
				ServerBLL.CloseConnection(connection);
			}
			return list;
		}

		private static Dictionary<string, string> GetOldInfo(SqlConnection connection, string databaseName)
		{
			Dictionary<string, string> info = new Dictionary<string, string>();
			DataSet dataSet;
			DataAccessBase.FillDataSet(out dataSet, connection, OldInfoTable, "USE [" + databaseName.Replace("]", "]]") + "] \nSELECT * FROM " + OldInfoTable);
			foreach (DataRow row in dataSet.Tables[OldInfoTable].Rows)
				info[row[0].ToString()] = row[1].ToString();
			return info;
		}

		private static string GetValue(Dictionary<string, string> info, string key)
		{
			string value;
			return info.TryGetValue(key, out value) ? value : string.Empty;
		}
	}
}
