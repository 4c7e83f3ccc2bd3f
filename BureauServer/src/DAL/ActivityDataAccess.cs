/*
 * Builds SQL text for the Activities table, formatting each value with ToStringSQL, and hands it
 * to the DataAccessBase helpers (GetDataRows, GetDataRow, Delete, InsertRecord, UpdateRecord) to
 * run on the connection carried by CommonParams. List reads pass two delegates: one sizes a local
 * list and one creates and appends an empty Activity for the helper to fill. Existence checks
 * select TOP 1 NULL and only look at whether a row came back. The query and sync methods pass any
 * exception to HandleDataAccessException and then rethrow it, so callers still see the failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

using Util.DataTypeExtension;
using Util.Diagnostics;

using BureauServer;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    /// <summary>
    /// Data access layer for Activities
    /// </summary>
    public class ActivityDataAccess : DataAccessBase, IActivityDataAccess
    {
        /// <summary>
        /// Gets a list of Activity business objects
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="missionId"></param>
        /// <returns></returns>
        public List<Activity> GetActivitiesForMission(CommonParams commonParams, Guid? missionId)
        {
            try
            {
                List<Activity> activities = new List<Activity>();
                // Activities has no bureau column of its own, so the join to Missions is what
                // limits the result to the caller's bureau; with a null missionId the text ends as
                // WHERE M.BureauId = ... ORDER BY SortKey and returns the activities of every
                // mission of that bureau.
                string sql =
@"SELECT A.* FROM Activities AS A 
JOIN Missions AS M ON A.MissionId = M.MissionId 
WHERE 
" +
string.Format("M.BureauId = {0} \n",
commonParams.BureauId.ToStringSQL());
                // A null missionId adds no mission filter.
                if (missionId != null)
                {
                    sql +=
string.Format("AND A.MissionId = {0} \n",
missionId.Value.ToStringSQL());
                }
                sql +=
@"ORDER BY SortKey 
";
                // GetDataRows calls this with the row count it is about to deliver, so the list
                // can be sized once before rows are added.
                PrepareMainCollectionDelegate prepareMainCollection = delegate(int noOfMainEntriesToAllocate)
                { activities.Capacity = noOfMainEntriesToAllocate; };
                // Each call returns a fresh Activity that is already in the list, so the helper
                // fills the same object the caller receives; the table argument is not used here.
                CreateAndAddDelegateWithTable createAndAdd = delegate(string table)
                {
                    Activity activity = new Activity();
                    activities.Add(activity);
                    return activity;
                };
                GetDataRows(commonParams.SqlConnection, "Activities", sql, prepareMainCollection, createAndAdd);
                return activities;
            }
            catch (Exception exc)
            {
                // The catch hands the exception to the shared handler first and then rethrows it,
                // so this method never returns normally after a failure.
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Gets an Activity business object
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public Activity Get(CommonParams commonParams, Guid activityId)
        {
            try
            {
                string sql =
@"SELECT * FROM Activities 
WHERE 
" +
string.Format("ActivityId = {0} \n",
activityId.ToStringSQL());
                // The ref object is seeded with an empty Activity so GetDataRow has an object of
                // the right type to fill; the as cast below yields null if it ends up holding
                // anything else.
                object dataRow = new Activity();
                if (!GetDataRow(commonParams.SqlConnection, "Activities", sql, ref dataRow))
                {
                    // The code treats a false result as no row for that id and returns null
                    // instead of throwing.
                    return null;
                }
                return dataRow as Activity;
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Returns true if the name of a particular Activity is unique in a particular Mission
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="activityId"></param>
        /// <param name="activityName"></param>
        /// <param name="missionId"></param>
        /// <returns></returns>
        public bool IsActivityNameUnique(CommonParams commonParams, Guid activityId, string activityName, Guid missionId)
        {
            try
            {
                // The ActivityId <> condition keeps the activity being edited from matching its
                // own name; for example, saving activity A unchanged as "Drive" in mission M finds
                // no other row and reports the name as unique.
                string sql =
@"SELECT TOP 1 NULL FROM Activities 
WHERE 
" +
string.Format("Name = {0} \n", activityName.ToStringSQL()) +
string.Format("AND MissionId = {0} \n", missionId.ToStringSQL()) +
string.Format("AND ActivityId <> {0} \n", activityId.ToStringSQL());
                // Only whether a row exists matters, so a plain object is enough as the target.
                object dataRow = new object();
                // Negated because a found row means another activity in the mission already has
                // that name.
                return !GetDataRow(commonParams.SqlConnection, "Activities", sql, ref dataRow);
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Returns true if an Activity has CheckPoints
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="activityId"></param>
        /// <returns></returns>
        public bool HasCheckPoints(CommonParams commonParams, Guid activityId)
        {
            try
            {
                string sql =
@"SELECT TOP 1 NULL FROM CheckPoints 
WHERE 
" +
string.Format("ActivityId = {0}", activityId.ToStringSQL());
                object dataRow = new object();
                // True as soon as one CheckPoints row refers to the activity; TOP 1 keeps the
                // query from reading more.
                return GetDataRow(commonParams.SqlConnection, "CheckPoints", sql, ref dataRow);
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Synchronizes online service names in Activities with the ones in the common online service list
        /// </summary>
        /// <param name="commonParams"></param>
        public void SyncOnlineServiceNames(CommonParams commonParams)
        {
            try
            {
                StringBuilder sql = new StringBuilder();
                // One UPDATE per online service is appended to a single batch; ServiceGuid is
                // matched against ActivityId, and the Name <> condition leaves rows that already
                // carry the current name untouched.
                foreach (OnlineService onlineService in ServerBLL.ServerObject.OnlineServices.GetBOList())
                {
                    sql.Append(string.Format("UPDATE Activities SET Name = {0} WHERE ActivityId = {1} AND Name <> {0} \n",
                        onlineService.Name.ToStringSQL(), onlineService.ServiceGuid.ToStringSQL()));
                }
                // With no online services the builder stays empty, and no SQL is sent at all.
                if (sql.Length > 0)
                    ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql.ToString());
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Updates an Activity record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="updatedActivity"></param>
        /// <returns></returns>
        public OpStatus UpdateActivity(CommonParams commonParams, Activity updatedActivity)
        {
            // UpdateRecord is told that ActivityId is the key column for the row to change.
            return UpdateRecord(commonParams.SqlConnection, "Activities", "ActivityId", updatedActivity);
        }
        /// <summary>
        /// Inserts a new Activity record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="newActivity"></param>
        /// <returns></returns>
        public OpStatus InsertActivity(CommonParams commonParams, Activity newActivity)
        {
            return InsertRecord(commonParams.SqlConnection, "Activities", newActivity);
        }
        /// <summary>
        /// Deletes a particular Activity
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteActivity(CommonParams commonParams, Guid id)
        {
            string sql =
@"DELETE Activities 
WHERE 
" +
string.Format("ActivityId = {0} \n",
id.ToStringSQL());
            // Only IsOK from the returned status reaches the caller; its message is dropped.
            OpStatus opStatus = Delete(commonParams.SqlConnection, sql);
            return opStatus.IsOK;
        }
    }
}
