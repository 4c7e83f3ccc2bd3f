/*
 * Reads and writes label/value settings in the MiriVia_DBInfo table, keyed by BureauId and Label.
 * InsertSetting is a general upsert. The three TaskNoticesDirty methods keep one flag per bureau:
 * SetTaskNoticeDirty raises it, IsTaskNoticeDirty reads it and ResetTaskNoticeDirty lowers it.
 * GetLatestDBUpdateDate parses a stored ISO date and falls back to a fixed date. Most methods pass
 * exceptions through HandleDataAccessException and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;
using BureauInterop;

namespace BureauServer.DAL
{
  public class MiriVia_DBInfoDataAccess : DataAccessBase, IGalbemex_Bureau_DBInfoDataAccess
  {
    #region Data access methods

    /// <summary>
    /// Returns the infos for the sent bureau.
    /// </summary>
    /// <param name="commonParams">The common params.</param>
    public List<MiriVia_DBInfo> GetGalbemex_Bureau_DBInfos(CommonParams commonParams)
    {
      try
      {
        var settings = new List<MiriVia_DBInfo>();

        string sql =
          "SELECT * FROM MiriVia_DBInfo \n" +
          "WHERE \n" +
          String.Format("BureauId = {0}", commonParams.BureauId.ToStringSQL());

        GetDataRows(commonParams.SqlConnection, "MiriVia_DBInfo", sql,
          delegate(int noOfMainEntriesToAllocate)
          {
            settings.Capacity = noOfMainEntriesToAllocate;
          },
          delegate(string table)
          {
            MiriVia_DBInfo newSetting = new MiriVia_DBInfo();
            settings.Add(newSetting);
            return newSetting;
          }
        );

        return settings;
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    public void InsertSetting(CommonParams commonParams, string propName, object value)
    {
      try
      {
        string bureauIdSQL = commonParams.BureauId.ToStringSQL();
        string propNameSQL = propName.ToStringSQL();
        // A non-string value is converted to invariant text before quoting; dates use the sortable
        // ISO form.
        string valueSQL = (value == null || value is string ? (string)value
          : value is DateTime ? ((DateTime)value).ToString("s", CultureInfo.InvariantCulture)
          : Convert.ToString(value, CultureInfo.InvariantCulture)).ToStringSQL();

        // whereSql is reused as {0} in both the EXISTS test and the UPDATE, so both act on the
        // same BureauId and Label pair.
        string whereSql =
          "WHERE \n" +
          String.Format("BureauId = {0} \n", bureauIdSQL) +
          String.Format("AND Label = {0} \n", propNameSQL);

        // Acts as an upsert: an existing row's Value is overwritten, otherwise a row is inserted
        // with a fresh NEWID() key. USE [{4}] switches the connection to commonParams.DatabaseName
        // before the statement runs.
        const string SQL =
          "USE [{4}] \n" +
          "IF EXISTS(SELECT NULL FROM MiriVia_DBInfo {0}) BEGIN \n" +
          "  UPDATE MiriVia_DBInfo SET Value={1} {0}" +
          "END ELSE BEGIN \n" +
          "  INSERT INTO MiriVia_DBInfo (BureauDBInfoId,BureauId,Label,Value) \n" +
          "  VALUES(NEWID(), {2}, {3}, {1}) \n" +
          "END \n";

        string databaseNameSQL = commonParams.DatabaseName.ProcessSingleQuote(true);
        if (databaseNameSQL != null)
        {
          // Closing brackets are doubled so the name stays inside the [ ] delimiters of USE; for
          // example a]b becomes [a]]b].
          databaseNameSQL = databaseNameSQL.Replace("]", "]]");
        }

        string sql = String.Format(SQL, whereSql, valueSQL, bureauIdSQL, propNameSQL, databaseNameSQL);
        ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    public DateTime GetLatestDBUpdateDate(CommonParams commonParams)
    {
      const string SQL =
        "SELECT TOP 1 Value FROM MiriVia_DBInfo \n" +
        "WHERE Label = 'LatestDBUpdateDate' \n";

      string value = GetDataString(commonParams.SqlConnection, "MiriVia_DBInfo", SQL);
      DateTime retVal = new DateTime(0);
      // Only a non-empty value that parses as an ISO date is returned. A missing row, empty text
      // or unparseable text all yield the fixed fallback date below.
      if (!value.IsEmpty() && value.TryParseDateTimeISO(ref retVal))
      {
        return retVal;
      }
      return new DateTime(2009, 1, 1);
    }

    public void SetTaskNoticeDirty(CommonParams commonParams)
    {
      try
      {
        string bureauIdSQL = commonParams.BureauId.ToStringSQL();
        string whereSql = "BureauId = " + bureauIdSQL;

        // Writes nothing when the flag is already 1. Otherwise it updates an existing flag row to
        // 1 or inserts one, and it inserts only when the bureau has no such row yet.
        string sqlSet =
          "IF NOT EXISTS(SELECT NULL FROM MiriVia_DBInfo WHERE " + whereSql + " AND Label = 'TaskNoticesDirty' AND Value = 1) BEGIN \n" +
          "  IF EXISTS(SELECT NULL FROM MiriVia_DBInfo WHERE " + whereSql + " AND Label = 'TaskNoticesDirty') BEGIN \n" +
          "  UPDATE MiriVia_DBInfo SET Value = 1 WHERE " + whereSql + " AND Label = 'TaskNoticesDirty' \n" +
          "END ELSE BEGIN \n" +
          "  INSERT INTO MiriVia_DBInfo (BureauDBInfoId,BureauId,Label,Value) \n" +
          "  VALUES(NEWID(), " + bureauIdSQL + ", 'TaskNoticesDirty', 1) \n" +
          "END END";

        ServerBLL.ExecuteSQL(commonParams.SqlConnection, sqlSet);
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    public bool IsTaskNoticeDirty(CommonParams commonParams)
    {
      try
      {
        string bureauIdSQL = commonParams.BureauId.ToStringSQL();
        string whereSql = "BureauId = " + bureauIdSQL;

        string sql =
          "SELECT Value FROM MiriVia_DBInfo WHERE " + whereSql + " AND Label = 'TaskNoticesDirty'";

        string value = GetDataString(commonParams.SqlConnection, "MiriVia_DBInfo", sql);
        // Only the exact text 1 counts as dirty; a missing row gives null and therefore false.
        return (value != null && value.Equals("1"));
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    public void ResetTaskNoticeDirty(CommonParams commonParams)
    {
      try
      {
        string bureauIdSQL = commonParams.BureauId.ToStringSQL();
        string whereSql = "BureauId = " + bureauIdSQL;

        // No row is inserted when none exists, since IsTaskNoticeDirty already reads a missing row
        // as not dirty.
        string sqlSet =
          "IF EXISTS(SELECT NULL FROM MiriVia_DBInfo WHERE " + whereSql + " AND Label = 'TaskNoticesDirty') BEGIN \n" +
          "  UPDATE MiriVia_DBInfo SET Value = 0 WHERE " + whereSql + " AND Label = 'TaskNoticesDirty' \n" +
          "END";

        ServerBLL.ExecuteSQL(commonParams.SqlConnection, sqlSet);
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }
    #endregion
  }
}
