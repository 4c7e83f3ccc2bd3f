/*
 * Reads the bureau record of the current database and builds a BureauMoreInfo summary for a named
 * bureau database, and also inserts, updates and resets bureau data. GetBureauMoreInfo first
 * switches the connection to the named database with USE, reads name, active flag, two
 * MiriVia_DBInfo values and two counts, and may patch stored DBInfo values and read again. It then
 * turns LatestDBUpdateDateString into a version label by comparing it with a fixed ascending list
 * of date strings. The USE statement leaves the connection on that database after the call
 * returns, which any later command on the same connection will see.
 */
using System;
using System.Data.SqlClient;

using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Assembly;

using BureauServer;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    /// <summary>
    /// Data access layer for Bureaus
    /// </summary>
    public class BureauDataAccess : DataAccessBase, IBureauDataAccess
    {
        /// <summary>
        /// Gets the Bureau business object for the current bureau
        /// </summary>
        /// <param name="commonParams"></param>
        /// <returns></returns>
        public Bureau GetBureau(CommonParams commonParams)
        {
            try
            {
                // The query skips the row with the fixed id in its WHERE clause and takes the
                // first other Bureaus row; there is no ORDER BY, so the query alone does not fix
                // which row wins when several qualify.
                string sql =
@"SELECT TOP 1 * FROM Bureaus WHERE BureauId <> '99999999-9999-9999-9999-999999999999'";
                object dataRow = new Bureau();
                if (!GetDataRow(commonParams.SqlConnection, "Bureaus", sql, ref dataRow))
                {
                    // A missing bureau is treated as an error: it is traced with the database name
                    // and then thrown, and the catch below passes it to the shared handler and
                    // rethrows it, unlike Activity lookups that return null.
                    Trace.Write(string.Format("Database {0} exists but can't read bureau information.",
                        commonParams.DatabaseName));

                    throw new System.Exception("Can't find Bureau");
                }
                return dataRow as Bureau;
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Get a BureauMoreInfo object that gives more info about a particular bureau in a particular database
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="bureauDatabaseName"></param>
        /// <returns></returns>
        public BureauMoreInfo GetBureauMoreInfo(CommonParams commonParams, string bureauDatabaseName)
        {
            // This overload takes the connection and bureau id from the session parameters.
            return GetBureauMoreInfo(commonParams.SqlConnection, commonParams.BureauId, bureauDatabaseName);
        }
        /// <summary>
        /// Get a BureauMoreInfo object that gives more info about a particular bureau in a particular database
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="bureauId"></param>
        /// <param name="bureauDatabaseName"></param>
        /// <returns></returns>
        public BureauMoreInfo GetBureauMoreInfo(SqlConnection connection, Guid bureauId, string bureauDatabaseName)
        {
            try
            {
                // The name is placed in brackets with every ] doubled so the whole name stays one
                // identifier, and a null name becomes an empty string.
                ServerBLL.ExecuteSQL(connection, string.Format("USE [{0}]", (bureauDatabaseName ?? string.Empty).Replace("]", "]]")));
                // Each subquery yields one value per bureau: the LastChanged and
                // LatestDBUpdateDate values as strings, the number of customers and the number of
                // program users with status 10.
                string sql =
@"SELECT B.Name, B.Active, 
 (SELECT Value FROM MiriVia_DBInfo WHERE Label = 'LastChanged' AND BureauId = B.BureauId) AS LastChangedString, 
 (SELECT Value FROM MiriVia_DBInfo WHERE Label = 'LatestDBUpdateDate' AND BureauId = B.BureauId) AS LatestDBUpdateDateString, 
 (SELECT COUNT(*) FROM Customers WHERE BureauId = B.BureauId) AS NumberOfCustomers, 
 (SELECT COUNT(*) FROM ProgramUsers WHERE BureauId = B.BureauId AND ProgramUserStatus = 10) AS NumberOfProgramUsers 
FROM Bureaus AS B 
";
                object dataRow = new BureauMoreInfo();
                // Returns null when the switched-to database has no Bureaus row.
                if (!GetDataRow(connection, "Bureaus", sql, ref dataRow))
                {
                    return null;
                }
                BureauMoreInfo newBureauMoreInfo = dataRow as BureauMoreInfo;
                // DatabaseName does not come from the query, so it is copied in from the argument.
                newBureauMoreInfo.DatabaseName = bureauDatabaseName;
                // When LatestDBUpdateDate reads as 0001-01-01 while LastChanged is on or after
                // 2010-09-03, the stored values are patched and the row is read again, so the
                // version mapping below works on the patched value.
                if (newBureauMoreInfo.LatestDBUpdateDateString.StrEq("0001-01-01") && newBureauMoreInfo.DisplayLastChanged.CompareTo("2010-09-03") >= 0)
                {
                    // Compensate for incorrect values written during converting datbases from version 5.01 (version update did not have time to run before conversion)
                    ServerBLL.ExecuteSQL(connection,
                        "UPDATE MiriVia_DBInfo SET Value = '100903' WHERE Value = '100993' AND Label IN ('DBCreateDate', 'LatestDBUpdateDate')");
                    // Same query text as the first read; it must run again because the UPDATE
                    // changed the MiriVia_DBInfo rows it reads.
                    sql =
@"SELECT B.Name, B.Active, 
 (SELECT Value FROM MiriVia_DBInfo WHERE Label = 'LastChanged' AND BureauId = B.BureauId) AS LastChangedString, 
 (SELECT Value FROM MiriVia_DBInfo WHERE Label = 'LatestDBUpdateDate' AND BureauId = B.BureauId) AS LatestDBUpdateDateString, 
 (SELECT COUNT(*) FROM Customers WHERE BureauId = B.BureauId) AS NumberOfCustomers, 
 (SELECT COUNT(*) FROM ProgramUsers WHERE BureauId = B.BureauId AND ProgramUserStatus = 10) AS NumberOfProgramUsers 
FROM Bureaus AS B 
";
                    // A fresh object is used so no value from the first read can carry over.
                    dataRow = new BureauMoreInfo();
                    if (!GetDataRow(connection, "Bureaus", sql, ref dataRow))
                    {
                        return null;
                    }
                    newBureauMoreInfo = dataRow as BureauMoreInfo;
                    newBureauMoreInfo.DatabaseName = bureauDatabaseName;
                }
                // The chain relies on yyyy-MM-dd strings sorting in date order, and the first
                // bound that is greater than or equal to the value wins; for example, "2011-05-02"
                // passes "2011-01-20" and stops at "2011-09-16", giving "5.3-5.31", while
                // "0001-01-01" stops at the first bound and gives "5.0-5.01".
                if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2010-03-17") <= 0)
                {
                    newBureauMoreInfo.Version = "5.0-5.01";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2010-09-03") <= 0)
                {
                    newBureauMoreInfo.Version = "5.1";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2011-01-20") <= 0)
                {
                    newBureauMoreInfo.Version = "5.2";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2011-09-16") <= 0)
                {
                    newBureauMoreInfo.Version = "5.3-5.31";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2012-09-13") <= 0)
                {
                    newBureauMoreInfo.Version = "5.4-5.41";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2013-06-24") <= 0)
                {
                    newBureauMoreInfo.Version = "5.5";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2014-03-04") <= 0)
                {
                    newBureauMoreInfo.Version = "5.6-5.63";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2016-01-20") <= 0)
                {
                    newBureauMoreInfo.Version = "5.7-5.84";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2019-03-21") <= 0)
                {
                    newBureauMoreInfo.Version = "5.85";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2019-09-04") <= 0)
                {
                    newBureauMoreInfo.Version = "5.90-5.91";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2020-02-04") <= 0)
                {
                    newBureauMoreInfo.Version = "5.92";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2020-08-27") <= 0)
                {
                    newBureauMoreInfo.Version = "6.00";
                }
                else if (newBureauMoreInfo.LatestDBUpdateDateString.CompareTo("2021-03-30") <= 0)
                {
                    newBureauMoreInfo.Version = "6.10-6.41";
                }
                else
                {
                    // Anything later than the last bound is labelled with "> " followed by the
                    // running program's entry assembly version.
                    newBureauMoreInfo.Version = string.Format("> {0}", AssemblyInfo.DisplayEntryAssemblyVersion);
                }
                // Every object returned by this method has OldDatabase set to false.
                newBureauMoreInfo.OldDatabase = false;
                return newBureauMoreInfo;
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Updates a Bureau record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="updatedBureau"></param>
        /// <returns></returns>
        public OpStatus UpdateBureau(CommonParams commonParams, Bureau updatedBureau)
        {
            // UpdateRecord is told that BureauId is the key column.
            return UpdateRecord(commonParams.SqlConnection, "Bureaus", "BureauId", updatedBureau);
        }
        /// <summary>
        /// Inserts a new Bureau record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="newBureau"></param>
        /// <returns></returns>
        public OpStatus InsertBureau(CommonParams commonParams, Bureau newBureau)
        {
            return InsertRecord(commonParams.SqlConnection, "Bureaus", newBureau);
        }
        /// <summary>
        /// Resets all online data
        /// </summary>
        /// <param name="commonParams"></param>
        /// <returns></returns>
        public bool ResetOnlineData(CommonParams commonParams)
        {
            try
            {
                // The two UPDATEs have no WHERE, so they clear the online ids on every
                // ProgramUsers and Customers row in the database. The DELETE removes each
                // CustomerApplications row whose Application value is at or above ResaStampla cast
                // to short, so which applications are removed depends on the enum's numeric order.
                string sql =
@"UPDATE ProgramUsers SET OnlineUserGuid = NULL 
UPDATE Customers SET OnlineCompanyGuid = NULL 
" +
string.Format("DELETE CustomerApplications WHERE Application >= {0}",
(short)ApplEnum.ResaStampla);
                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
                // Success always returns true; any failure arrives as the rethrown exception
                // instead of false.
                return true;
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
    }
}
