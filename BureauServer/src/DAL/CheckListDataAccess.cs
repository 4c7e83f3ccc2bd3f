/*
 * Reads, checks and deletes checklist rows for the bureau in commonParams by building T-SQL text
 * and passing it to DataAccessBase helpers or ServerBLL.ExecuteSQL. The list queries give
 * GetDataRows two callbacks. One receives the row count and presizes the result list. The other
 * creates and appends one CheckList per row for the helper to fill. Apart from DeleteCheckList,
 * each method routes any exception through HandleDataAccessException and then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Util;
using Util.Diagnostics;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;
using BureauInterop;
using Debug = Util.Diagnostics.Debug;

namespace BureauServer.DAL
{
  public class CheckListDataAccess : DataAccessBase, ICheckListDataAccess
  {
    #region Data access methods

    /// <summary>
    /// Internal checklists are always left out, and inactive ones are left out unless
    /// includeInactive is true. A caller without admin rights gets every non-private list plus only
    /// the private lists whose ProgramUserId is programUserId. Example: non-admin user A sees a
    /// Standard list and A's own Private list, but not user B's Private list.
    /// </summary>
    public ListOfCheckLists GetCheckLists(CommonParams commonParams, Guid programUserId, bool isCheckListAdmin, bool includeInactive)
    {
      try
      {
        string sql =
          "SELECT * FROM CheckLists \n" +
          String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
          String.Format("AND CheckListType <> {0} \n", (short)CheckList.CheckListTypeEnum.Internal);
        if (!includeInactive)
        {
            sql += "AND Active = 1 \n";
        }

        if (!isCheckListAdmin)
        {
          sql += String.Format("AND (CheckListType <> {0} OR ProgramUserId = {1} ) \n",
            (short)CheckList.CheckListTypeEnum.Private, programUserId.ToStringSQL());
        }

        ListOfCheckLists checklists = new ListOfCheckLists();
        GetDataRows(commonParams.SqlConnection, "CheckLists", sql,
          delegate(int noOfMainEntriesToAllocate)
          {
            // Sizing the list to the row count up front avoids regrowth while rows are appended.
            checklists.Capacity = noOfMainEntriesToAllocate;
          },
          delegate(string table)
          {
            // The object is appended before it is returned, so list order follows the order in
            // which the helper asks for new objects.
            CheckList newChecklist = new CheckList();
            checklists.Add(newChecklist);
            return newChecklist;
          }
        );
        return checklists;
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    /// <summary>
    /// Returns checklists that use the specified activity in any of the columns
    /// </summary>
    /// <param name="commonParams">The common params.</param>
    /// <param name="activityId">Id of activity that is used in columns</param>
    public List<CheckList> GetCheckListsWithActivity(CommonParams commonParams, Guid activityId)
    {
      try
      {
        // EXISTS yields each checklist once even when several of its columns use the activity.
        // Unlike GetCheckLists, no type, active or owner filter is applied.
        string sql =
          "SELECT * FROM CheckLists AS CL \n" +
          String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
          "AND EXISTS \n(SELECT NULL FROM CheckListColumns AS CLC \n" +
          	"WHERE CLC.CheckListId = CL.CheckListId \n" +
            String.Format("AND CLC.ActivityId = {0} ) \n", activityId.ToStringSQL());

        ListOfCheckLists checklists = new ListOfCheckLists();
        GetDataRows(commonParams.SqlConnection, "CheckLists", sql,
          delegate(int noOfMainEntriesToAllocate)
          {
            checklists.Capacity = noOfMainEntriesToAllocate;
          },
          delegate(string table)
          {
            CheckList newChecklist = new CheckList();
            checklists.Add(newChecklist);
            return newChecklist;
          }
        );
        return checklists;
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    /// <summary>
    /// checkListId, when given, is excluded from the match, so an existing list being saved does
    /// not collide with its own name. Pass null for a new list.
    /// </summary>
    public bool IsCheckListNameUsed(CommonParams commonParams, string checkListName, Guid?checkListId)
    {
      try
      {
        string sql =
          "SELECT NULL FROM CheckLists \n" +
          String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
          String.Format("AND CheckListName = {0} \n", checkListName.ToStringSQL());
        if (checkListId != null)
        {
        sql +=
          String.Format("AND CheckListId <> {0} \n", ((Guid)checkListId).ToStringSQL());
        }

        object dummyRet = new object();
        // The query selects only NULL, so the answer rests on whether any row matches; dummyRet
        // only satisfies the ref parameter.
        return GetDataRow(commonParams.SqlConnection, "CheckLists", sql, ref dummyRet);
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    public void RemoveRetiredOnlineServiceColumns(CommonParams commonParams)
    {
      try
      {
        // Picks one Standard-list column that references the activity (TOP 1), deletes that
        // activity's columns from the chosen list and closes the gap in numbering. Example:
        // removing column 3 from a list with columns 1 to 5 renumbers 4 and 5 to 3 and 4. This
        // call leaves every other list untouched.
        const string SQL =
          "DECLARE @CheckListId uniqueidentifier \n" +
          "DECLARE @ColumnNo int \n" +
          "SELECT TOP 1 @CheckListId = CLC.CheckListId, @ColumnNo = CLC.ColumnNo \n" +
          "  FROM CheckListColumns AS CLC \n" +
          "  INNER JOIN CheckLists AS CL ON CL.CheckListId = CLC.CheckListId \n" +
          "  WHERE CL.BureauId = {0} \n" +
          "    AND CL.CheckListType = {1} \n" +
          "    AND CLC.ActivityId = {2} \n" +
          "IF @CheckListId IS NOT NULL \n" +
          "BEGIN \n" +
          "  DELETE FROM CheckListColumns WHERE CheckListId = @CheckListId AND ActivityId = {2} \n" +
          "  UPDATE CheckListColumns SET ColumnNo = ColumnNo-1 WHERE CheckListId = @CheckListId AND ColumnNo > @ColumnNo \n" +
          "END \n";

        // Remove old columns referencing the retired online service activity
        const string RETIRED_ACTIVITY_ID = "'9352E0FC-0F67-4DA4-9128-76D47394B574'";
        
        // Placeholder {2} appears twice in SQL, so the same quoted activity id feeds both the
        // lookup and the DELETE.
        string sql = String.Format(SQL,
          commonParams.BureauId.ToStringSQL(),
          (short)CheckList.CheckListTypeEnum.Standard,
          RETIRED_ACTIVITY_ID);
        ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        throw e;
      }
    }

    public OpStatus DeleteCheckList(CommonParams commonParams, Guid checkListId)
    {
      string sql =
        "DELETE CheckLists \n" +
        String.Format("WHERE CheckListId = {0} \n", checkListId.ToStringSQL());

      OpStatus opStatus = Delete(commonParams.SqlConnection, sql);
      // Only a successful delete is replaced by a new OpStatus carrying a message text; a failed
      // status from Delete is returned unchanged.
      if (opStatus.IsOK)
      {
        opStatus = new OpStatus("Bevakningslistan har tagits bort.");
      }
      return opStatus;
    }

    #endregion
  }
}
