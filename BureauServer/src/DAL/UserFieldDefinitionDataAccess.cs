/*
 * Reads user field definitions for a bureau and field set, lists the distinct values already
 * stored for one definition, and saves definition changes through the shared SaveList helper.
 * Saving shifts existing Sort values by an offset before the SaveList call and shifts them back on
 * success. The batch methods gather definitions in NewUserFieldDefinitions for one
 * CommitBatchInsert. GetUsedAlternatives and GetUserFieldDefinitions do not rethrow after
 * HandleDataAccessException; they return what they have.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;
using BureauInterop;

namespace BureauServer.DAL
{
  public class UserFieldDefinitionDataAccess : DataAccessBase, IUserFieldDefinitionDataAccess
  {
    #region Properties

    private List<BusinessObject> NewUserFieldDefinitions { get; set; } // För BatchInsert

    #endregion

    #region Data access methods

    #region Get

    public List<String> GetUsedAlternatives(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet, Guid userFieldDefinitionId)
    {
      List<string> usedAlternatives = new List<string>();
      try
      {
        // Each stored value becomes display text. Dates use style 126 cut to their first 10
        // characters (yyyy-mm-dd). Amounts and numbers have the decimal point replaced by the
        // current culture's separator, e.g. 12.50 becomes 12,50 where that separator is a comma.
        // DISTINCT and ORDER BY return each text once, sorted.
        string sql = String.Format(
          "SELECT DISTINCT CASE \n" +
          "WHEN UFD.Type = 1 THEN ValueText \n" +
          "WHEN UFD.Type = 257 THEN ValueText \n" +
          "WHEN UFD.Type = 6 THEN LEFT(CONVERT(varchar, ValueDate, 126), 10) \n" +
          "WHEN UFD.Type = 10 THEN REPLACE(CONVERT(varchar, ValueAmount), '.', {0}) \n" +
          "WHEN UFD.Type = 14 THEN REPLACE(CONVERT(varchar, ValueNumeric), '.', {0}) END AS Alternative FROM {1}UserFields AS UF \n" +
          "JOIN UserFieldDefinitions AS UFD ON UF.UserFieldDefinitionId = UFD.UserFieldDefinitionId \n" +
          "WHERE UF.UserFieldDefinitionId = {2} ORDER BY Alternative",
          System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.ToStringSQL(),
          (fieldSet == UserFieldDefinition.FieldSetEnum.Customer ? "Customer" : "Person"),
          userFieldDefinitionId.ToStringSQL());

        usedAlternatives = GetDataStrings(commonParams.SqlConnection, (fieldSet == UserFieldDefinition.FieldSetEnum.Customer ? "Customer" : "Person") + "UserFields", sql);
      }
      catch (Exception e)
      {
        // Errors are not rethrown here; the method returns the empty list it started with.
        DataAccessBase.HandleDataAccessException(e);
      }
      return usedAlternatives;
    }

    public List<UserFieldDefinition> GetUserFieldDefinitions(CommonParams commonParams, UserFieldDefinition.FieldSetEnum fieldSet)
    {
      List<UserFieldDefinition> userFieldDefinitions = new List<UserFieldDefinition>();

      try
      {
        string sql =
          "SELECT * FROM UserFieldDefinitions \n" +
          "WHERE \n" +
          String.Format("BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
          String.Format("AND FieldSet = {0} \n", (short)fieldSet) +
          "ORDER BY Sort \n";

        GetDataRows(commonParams.SqlConnection, "UserFieldDefinitions", sql,
          delegate(int noOfMainEntriesToAllocate)
          {
            userFieldDefinitions.Capacity = noOfMainEntriesToAllocate;
          },
          delegate(string table)
          {
            UserFieldDefinition newUserField = new UserFieldDefinition();
            userFieldDefinitions.Add(newUserField);
            return newUserField;
          }
        );
      }
      catch (Exception e)
      {
        // Errors are not rethrown; the caller gets whatever definitions were added before the
        // failure, possibly none.
        DataAccessBase.HandleDataAccessException(e);
      }
      return userFieldDefinitions;
    }


    #endregion

    #region Save and Create


    /// <summary>
    /// Stores or updates User fields definitons for a specified customer
    /// Compares old entrie and new entries, only new or updated records are saved.
    /// </summary>
    /// <param name="commonParams">The common params.</param>
    public OpStatus SaveUserFieldDefinitions(CommonParams commonParams, List<UserFieldDefinition> changeList, List<UserFieldDefinition> deleteList, UserFieldDefinition.FieldSetEnum fieldSet, int sortOffset)
    {
      try
      {
        // Offset sort order for new user fields
        ServerBLL.ExecuteSQL(commonParams.SqlConnection, String.Format("UPDATE UserFieldDefinitions SET Sort = Sort + {0} WHERE FieldSet = {1}", sortOffset, (short)fieldSet));

        // Two definitions count as equal when their Name strings match exactly (ordinal,
        // case-sensitive). The bureau, table name and key column tell SaveList where to write.
        OpStatus opStatus = SaveList<UserFieldDefinition>(commonParams.SqlConnection, commonParams.BureauId, "UserFieldDefinitions", "UserFieldDefinitionId",
             delegate(BusinessObject o1, BusinessObject o2)
                    {
                      return ((UserFieldDefinition)o1).Name.Equals(((UserFieldDefinition)o2).Name);
                    }
                    , changeList, deleteList);
        // Reset sort order for new user fields when successful completion
        if (opStatus.IsOK)
        {
          // Reverses the earlier shift for rows still at or above the offset. Example: with
          // sortOffset 100, existing Sort 1 and 2 become 101 and 102 during the save and return to
          // 1 and 2 here, while rows below 100 keep their values.
          ServerBLL.ExecuteSQL(commonParams.SqlConnection, String.Format("UPDATE UserFieldDefinitions SET Sort = Sort - {0} WHERE FieldSet = {1} AND Sort >= {0}", sortOffset, (short)fieldSet));
        }
        return opStatus;
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    #endregion

    #region Batch

    public void StartBatch()
    {
      NewUserFieldDefinitions = new List<BusinessObject>();
    }

    /// <summary>
    /// Starts a batch lazily if none is open.
    /// </summary>
    public void BatchInsertUserFieldDefinition(UserFieldDefinition newUserFieldDefinition)
    {
      // Start if not started
      if (NewUserFieldDefinitions == null)
      {
        StartBatch();
      }
      NewUserFieldDefinitions.Add(newUserFieldDefinition);
    }

    public OpStatus CommitBatch(CommonParams commonParams)
    {
      // Pending definitions are cleared only when the commit succeeds; on failure they stay
      // queued.
      OpStatus status = CommitBatchInsert(commonParams.SqlConnection, "UserFieldDefinitions", NewUserFieldDefinitions);
      if (status.IsOK)
      {
        StartBatch();
      }
      return status;
    }

    #endregion

    #endregion
  }
}
