/*
 * Reads, tests and deletes CheckOuts rows by building SQL text with ToStringSQL values and passing
 * it to the DataAccessBase helpers on the session connection. The list query adds a filter only
 * for each of customer, mission and program user that is not Guid.Empty, and fills CheckOut
 * objects through the same size-then-append delegate pair used by the other data access classes.
 * The query and delete-by-customer methods pass exceptions to HandleDataAccessException and
 * rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Util.DataTypeExtension;
using Util.Diagnostics;

using BureauServer;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    /// <summary>
    /// Data access layer for CheckOuts
    /// </summary>
    public class CheckOutDataAccess : DataAccessBase, ICheckOutDataAccess
    {
        /// <summary>
        /// Gets a list of CheckOut business objects for a particular combination of customer, mission and program user
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="customerId"></param>
        /// <param name="missionId"></param>
        /// <param name="programUserId"></param>
        /// <returns></returns>
        public List<CheckOut> GetCustomerCheckOuts(CommonParams commonParams,
            Guid customerId, Guid missionId, Guid programUserId)
        {
            try
            {
                List<CheckOut> checkOuts = new List<CheckOut>();
                string sql =
@"SELECT * FROM CheckOuts 
";
                // The WHERE keyword always appears, either with the customer filter or as 1=1, so
                // the later filters can always start with AND; with all three ids empty the text
                // is WHERE 1=1 ORDER BY CustomerId, MissionId and returns every CheckOuts row.
                if (!customerId.Equals(Guid.Empty))
                {
                    sql +=
@"WHERE 
" +
string.Format("CustomerId = {0} \n",
customerId.ToStringSQL());
                }
                else
                {
                    sql +=
@"WHERE 1=1
";
                }
                // Guid.Empty means no mission filter.
                if (!missionId.Equals(Guid.Empty))
                {
                    sql +=
string.Format("AND MissionId = {0} \n",
missionId.ToStringSQL());
                }
                // Guid.Empty means no program user filter.
                if (!programUserId.Equals(Guid.Empty))
                {
                    sql +=
string.Format("AND ProgramUserId = {0} \n",
programUserId.ToStringSQL());
                }
                sql +=
@"ORDER BY CustomerId, MissionId 
";
                // Lets GetDataRows size the list to the row count before filling it.
                PrepareMainCollectionDelegate prepareMainCollection = delegate(int noOfMainEntriesToAllocate)
                { checkOuts.Capacity = noOfMainEntriesToAllocate; };
                // Each row gets a new CheckOut that is already in the list, so the filled objects
                // are the ones returned.
                CreateAndAddDelegateWithTable createAndAdd = delegate(string table)
                {
                    CheckOut checkOut = new CheckOut();
                    checkOuts.Add(checkOut);
                    return checkOut;
                };
                GetDataRows(commonParams.SqlConnection, "CheckOuts", sql, prepareMainCollection, createAndAdd);
                return checkOuts;
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Returns true if there are CheckOut records with the specified program user
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="programUserId"></param>
        /// <returns></returns>
        public bool HasLocalMissionData(CommonParams commonParams, Guid programUserId)
        {
            try
            {
                string sql =
@"SELECT TOP 1 NULL FROM CheckOuts 
WHERE 
" +
string.Format("ProgramUserId = {0} \n",
programUserId.ToStringSQL());
                object dataRow = new object();
                // True when at least one CheckOuts row belongs to the program user.
                return GetDataRow(commonParams.SqlConnection, "CheckOuts", sql, ref dataRow);
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Deletes all CheckOut records for a particular customer
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public OpStatus DeleteCheckOutsByCustomer(CommonParams commonParams, Guid customerId)
        {
            try
            {
                string sql =
@"DELETE CheckOuts 
" +
string.Format("WHERE CustomerId = {0} \n",
customerId.ToStringSQL());
                // The statement runs through ExecuteSQL rather than the Delete helper, and the
                // number of rows removed is not checked, so zero matching rows also reaches the
                // return below.
                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
                // On success the caller gets a status built from a fixed message instead of one
                // derived from the delete itself.
                return new OpStatus("Utcheckningsposter borttagna.");
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Deletes a particular CheckOut record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="checkOutId"></param>
        /// <returns></returns>
        public bool Delete(CommonParams commonParams, Guid checkOutId)
        {
            string sql =
@"DELETE CheckOuts 
WHERE 
" +
string.Format("CheckOutId = {0} \n",
checkOutId.ToStringSQL());
            // Only IsOK from the helper's status is returned.
            OpStatus opStatus = Delete(commonParams.SqlConnection, sql);
            return opStatus.IsOK;
        }
    }
}
