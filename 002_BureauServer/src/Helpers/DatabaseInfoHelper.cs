using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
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

		public class DatabaseInfo
		{
			public string DatabaseName { get; set; }
			public string BureauName { get; set; }
			public bool Active { get; set; }
			public bool OldDatabase { get; set; }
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
	}
}
