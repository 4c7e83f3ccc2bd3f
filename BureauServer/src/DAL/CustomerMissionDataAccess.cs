/*
 * Reads, updates, deletes and batch-inserts rows of CustomerMissions, which pair a customer id
 * with a mission id. Reads and the checklist flag update select by that pair, while deletion uses
 * the row's own CustomerMissionId. Inserts are queued in memory by BatchInsertCustomerMission and
 * written together by CommitBatch, so the commit must run on the same instance that queued them.
 */
using System;
using System.Collections.Generic;
using Util.Diagnostics;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;

namespace BureauServer.DAL
{
    public class CustomerMissionDataAccess : DataAccessBase, ICustomerMissionDataAccess
    {
        /// <summary>
        /// Rows waiting for CommitBatch; null until StartBatch or the first queued row creates it.
        /// </summary>
        List<BusinessObject> NewCustomerMissions { get; set; }

        #region ICustomerMissionDataAccess Members

        public CustomerMission GetCustomerMission(CommonParams commonParams, Guid customerId, Guid missionId)
        {
            try
            {
                // Build SQL statement.
                string sql = "SELECT * FROM CustomerMissions \n" +
                    "WHERE CustomerId = {0} \n".Args(customerId.ToStringSQL()) +
                    "AND MissionId = {0} \n".Args(missionId.ToStringSQL());

                // Create object to store results.
                object customer_mission = new CustomerMission();

                // GetDataRow fills the object through the ref parameter; the boolean it returns is
                // not checked here.
                GetDataRow(commonParams.SqlConnection, "CustomerMissions", sql, ref customer_mission);

                return customer_mission as CustomerMission;
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                // The exception goes to HandleDataAccessException first and is then rethrown to
                // the caller.
                throw e;
            }
        }

        public OpStatus UpdateIncludeInCheckLists(CommonParams commonParams, Guid customerId, Guid missionId, bool includeInChecklists)
        {
            // Build SQL statement.
            string sql =
                "UPDATE CustomerMissions SET IncludeInCheckLists = {0} \n".Args(includeInChecklists ? 1 : 0) +
                "WHERE CustomerId = {0} \n".Args(customerId.ToStringSQL()) +
                "AND MissionId = {0} \n".Args(missionId.ToStringSQL());

            OpStatus status = new OpStatus("Kunduppdraget har uppdaterats.");
            // The success status stands unless ExecuteSQL returns a value above 1, which swaps in
            // an Unknown error.
            if (ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql) > 1)
                status = new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid uppdatering av kunduppdraget..");
            return status;
        }


        public void StartBatch()
        {
            NewCustomerMissions = new List<BusinessObject>();
        }

        public void BatchInsertCustomerMission(CustomerMission newCustomerMission)
        {
            // The list is created on demand, so rows can be queued without calling StartBatch
            // first.
            if (NewCustomerMissions == null)
                StartBatch();

            // Add new item to list.
            NewCustomerMissions.Add(newCustomerMission);
        }

        /// <summary>
        /// Inserts every queued row into CustomerMissions in one call and empties the list on success.
        /// </summary>
        public OpStatus CommitBatch(CommonParams commonParams)
        {
            // A failed commit leaves the queue as it was, so the next CommitBatch sends the same
            // rows again unless StartBatch clears them.
            OpStatus status = CommitBatchInsert(commonParams.SqlConnection, "CustomerMissions", NewCustomerMissions);
            if (status.IsOK)
            {
                StartBatch();
            }
            return status;
        }

        public OpStatus DeleteCustomerMission(CommonParams commonParams, Guid customerMissionId)
        {
            // Build sql statement
            string sql = "DELETE CustomerMissions \n" +
                "WHERE CustomerMissionId = {0} \n".Args(customerMissionId.ToStringSQL());
            return Delete(commonParams.SqlConnection, sql);
        }
        #endregion
    }
}
