/*
 * Stores per-program-user settings as Label and Value rows in ProgramUser_DBInfo. One method loads
 * every row of a user, InsertSetting upserts one label in a single conditional SQL batch, and
 * DeleteSetting removes one label. Both writes first switch to the database named in commonParams
 * with USE, so they act there whatever database the connection last used.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using Util.Diagnostics;
using Util.DataTypeExtension;

namespace BureauServer.DAL
{
    public class ProgramUser_DBInfoDataAccess : DataAccessBase, IProgramUser_DBInfoDataAccess
    {
        public List<ProgramUser_DBInfo> GetProgramUser_DBInfos(CommonParams commonParams, Guid programUserId)
        {
            try
            {
                List<ProgramUser_DBInfo> settings = new List<ProgramUser_DBInfo>();
                string sql =
                    "SELECT * FROM ProgramUser_DBInfo \n" +
                    "WHERE \n" +
                    "ProgramUserId = {0}".Args(programUserId.ToStringSQL());

                // Each row becomes one ProgramUser_DBInfo appended to the list; there is no ORDER
                // BY, so the order is whatever the database returns.
                GetDataRows(commonParams.SqlConnection, "ProgramUser_DBInfo", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        settings.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(string table)
                    {
                        ProgramUser_DBInfo setting = new ProgramUser_DBInfo();
                        settings.Add(setting);
                        return setting;
                    });

                return settings;
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        /// <summary>
        /// Upserts one setting. A non-string value is stored as its invariant string form; null is
        /// stored as NULL.
        /// </summary>
        public void InsertSetting(CommonParams commonParams, Guid programUserId, string propName, object value)
        {
            try
            {
                string sqlProgramUserId = programUserId.ToStringSQL();
                string sqlPropName = propName.ToStringSQL();
                // The invariant culture keeps numbers and dates in one textual form whatever the
                // server culture, so 1.5 is stored as 1.5 rather than 1,5.
                string sqlValue = (value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)).ToStringSQL();
                
                // The same WHERE text serves the existence test and the UPDATE, so both address
                // exactly the rows for this user and label.
                string where = "WHERE \n" +
                    "ProgramUserId = {0} \n".Args(sqlProgramUserId) +
                    "AND Label = {0} \n".Args(sqlPropName);

                // Build sql string.
                string sql =
                    "USE [{0}] \n".Args(commonParams.DatabaseName.ProcessSingleQuote(true)) +
                    "IF EXISTS(SELECT NULL FROM ProgramUser_DBInfo " + where + ") BEGIN \n" +
                    "  UPDATE ProgramUser_DBInfo SET Value=" + sqlValue + " " + where + "" +
                    "END ELSE BEGIN \n" +
                    "  INSERT INTO ProgramUser_DBInfo (ProgramUserDBInfoId,ProgramUserId,Label,Value) \n" +
                    "  VALUES(NEWID(), " + sqlProgramUserId + ", " + sqlPropName + ", " + sqlValue + ") \n" +
                    "END \n";

                // The batch updates the row when one exists for this user and label and otherwise
                // inserts one with a NEWID() key, so repeated calls with the same label update
                // that row instead of adding another.
                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        public void DeleteSetting(CommonParams commonParams, Guid programUserId, string propName)
        {
            try
            {
                // Nothing is deleted when commonParams has no ProgramUser, even though the row is
                // chosen by the programUserId argument rather than by that user.
                if (commonParams.ProgramUser == null)
                    return;

                // Build sql string.
                string sql =
                    "USE [{0}] \n".Args(commonParams.DatabaseName.ProcessSingleQuote(true)) +

                    "DELETE FROM ProgramUser_DBInfo \n" +
                    "WHERE \n" +
                    "ProgramUserId = {0} \n".Args(programUserId.ToStringSQL()) +
                    "AND Label = {0} \n".Args(propName.ToStringSQL());

                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }
    }
}
