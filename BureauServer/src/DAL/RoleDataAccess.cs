using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;
using BureauInterop;

namespace BureauServer.DAL
{
  public class RoleDataAccess : DataAccessBase, IRoleDataAccess
  {
    #region Properties

    private List<BusinessObject> NewRoles { get; set; } // För BatchInsert

    #endregion

    #region Data access methods

    #region Get and Create

    /// <summary>
    /// Returns the work items for a specific ProgramUser (the externally and/or internally responsible).
    /// </summary>
    /// <param name="commonParams">The common params.</param>
    /// <param name="programUserId">The program user id.</param>
    /// <param name="includeParticipants">if set to <c>true</c> it includes participants; otherwise exclude them.</param>
    public List<ProgramUserWorkItem> GetProgramUserWorkItemsByProgramUser(CommonParams commonParams, Guid programUserId, bool includeParticipants)
    {
      // GetDataRows sizes the list from the row count before creating one work item per row.
      try
      {
        var workItems = new List<ProgramUserWorkItem>();

        // R.* supplies ProgramUserId, CustomerMissionId, RoleId, RoleType and Responsible; the
        // joins add customer and mission columns, so roles without a matching mission or customer
        // are not returned.
        string sql = "SELECT R.*, \n" +
          " C.CustomerId, \n" +
          " C.CustomerType, \n" +
          " C.CustomerNo, \n" +
          " C.CompanyName, \n" +
          " C.FirstName, \n" +
          " C.LastName, \n" +
          " CM.MissionId \n" +
          "FROM Roles AS R \n" +
          "JOIN CustomerMissions AS CM ON R.CustomerMissionId = CM.CustomerMissionId \n" +
          "JOIN Customers AS C ON CM.CustomerId = C.CustomerId \n" +
          "WHERE \n" +
          String.Format("R.ProgramUserId = {0} \n", programUserId.ToStringSQL());

        // Without this filter every role of the user is returned, including participant roles.
        if (!includeParticipants)
        {
          sql += String.Format("AND R.RoleType <> {0} \n", (short)ProgramUser.RoleTypeEnum.Participant);
        }

        GetDataRows(commonParams.SqlConnection, "Roles", sql,
          delegate(int noOfMainEntriesToAllocate)
          {
            workItems.Capacity = noOfMainEntriesToAllocate;
          },
          delegate(string table)
          {
            ProgramUserWorkItem newWorkItem = new ProgramUserWorkItem();
            workItems.Add(newWorkItem);
            return newWorkItem;
          }
        );

        return workItems;
      }
      catch (Exception e)
      {
        DataAccessBase.HandleDataAccessException(e);
        // Rethrowing the caught variable resets the stack trace to this line.
        throw e;
      }
    }

    #endregion

    #region Delete

    /// <summary>
    /// Deletes the sent roles.
    /// </summary>
    /// <param name="commonParams">The common params.</param>
    /// <param name="programUserId">The program user id.</param>
    public bool DeleteRolesByProgramUser(CommonParams commonParams, Guid programUserId)
    {
      // Removes every role of the user in one statement; the result is true only when Delete
      // reports OK.
      string sql =
        "DELETE Roles \n" +
        "WHERE \n" +
        String.Format("ProgramUserId = {0} \n", programUserId.ToStringSQL());

      return Delete(commonParams.SqlConnection, sql).IsOK;
    }

    #endregion

    #region Batch

    public void StartBatch()
    {
      NewRoles = new List<BusinessObject>();
    }

    /// <summary>
    /// Adds to the pending batch, starting one on first use so callers may skip StartBatch.
    /// </summary>
    public void BatchInsertRole(Role newRole)
    {
      // Start if not started
      if (NewRoles == null)
      {
        StartBatch();
      }
      NewRoles.Add(newRole);
    }

    /// <summary>
    /// NewRoles is emptied after a successful commit, so later inserts start a fresh batch.
    /// </summary>
    public OpStatus CommitBatch(CommonParams commonParams)
    {
      OpStatus status = CommitBatchInsert(commonParams.SqlConnection, "Roles", NewRoles);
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
