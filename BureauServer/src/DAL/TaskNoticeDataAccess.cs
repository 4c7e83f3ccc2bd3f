/*
 * Reads and writes rows of the TaskNotices table through the DataAccessBase helpers. Reads are
 * limited to the bureau id carried in CommonParams. Each read builds SQL text and lets GetDataRow
 * or GetDataRows fill new TaskNotice objects. On any exception a read calls
 * HandleDataAccessException and then rethrows. Update and insert pass the shared connection to
 * UpdateRecord or InsertRecord; on success they swap the returned status for one carrying a fixed
 * message, and a failed status is returned unchanged.
 */
using System;
using BureauServer.BusinessObjects;
using System.Collections.Generic; 
using System.Data.SqlClient;
using Util.Diagnostics;
using Util.DataTypeExtension;

namespace BureauServer.DAL
{
    public class TaskNoticeDataAccess : DataAccessBase, ITaskNoticeDataAccess
    {
        /// <summary>
        /// Returns the one notice that matches both the caller's bureau and the given id. When
        /// GetDataRow reports false, the method throws instead of returning a value.
        /// </summary>
        public TaskNotice GetTaskNotice(CommonParams commonParams, Guid taskNoticeId)
        {
            try
            {
                string cmd = "SELECT TOP 1 * FROM TaskNotices \n" +
                    String.Format("WHERE BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) + 
                    String.Format("AND TaskNoticeId = {0} \n", taskNoticeId.ToStringSQL()); 

                // Typed as object because GetDataRow takes it by ref as object. It is cast back to
                // TaskNotice on return.
                object stub = new TaskNotice();

                if (!GetDataRow(commonParams.SqlConnection, "TaskNotices", cmd, ref stub))
                {
                    Trace.Write("Kan inte läsa TaskNotices.");
                    throw new Exception("Can't read TaskNotice");
                }

                return (stub as TaskNotice);
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns every notice for the caller's bureau, sorted by customer org number and then by
        /// program user id. If no row is produced, the list stays empty.
        /// </summary>
        public List<TaskNotice> GetTaskNotices(CommonParams commonParams)
        {
            try
            {
                List<TaskNotice> taskNotices = new List<TaskNotice>();

                string sql = "SELECT * FROM TaskNotices \nWHERE \n" + 
                             String.Format("BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                             "ORDER BY CustomerOrgNo, ProgramUserId \n"; 

                // The first delegate receives a count that presizes the list. The second creates a
                // TaskNotice, appends it and hands it back for GetDataRows to fill, so the list
                // grows in the order that delegate is called.
                GetDataRows(commonParams.SqlConnection, "TaskNotices", sql,
                             delegate(int noOfMainEntriesToAllocate) { taskNotices.Capacity = noOfMainEntriesToAllocate; },
                             delegate(string table) {
                                                        TaskNotice newTaskNotice = new TaskNotice();
                                                        taskNotices.Add(newTaskNotice);
                                                        return newTaskNotice;
                                                    }
                             );
                return taskNotices;
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        /// <summary>
        /// Checks whether the table holds any row at all, with no BureauId filter, unlike the other
        /// reads. TOP 1 caps the read at one row, so the method returns true exactly when no row
        /// was produced.
        /// </summary>
        public bool IsEmpty(CommonParams commonParams)
        {
            try
            {
                List<TaskNotice> taskNotices = new List<TaskNotice>();

                string sql = "SELECT TOP 1 * FROM TaskNotices"; 

                GetDataRows(commonParams.SqlConnection, "TaskNotices", sql,
                             delegate(int noOfMainEntriesToAllocate) { taskNotices.Capacity = noOfMainEntriesToAllocate; },
                             delegate(string table) {
                                                        TaskNotice newTaskNotice = new TaskNotice();
                                                        taskNotices.Add(newTaskNotice);
                                                        return newTaskNotice;
                                                    }
                             );
                return (taskNotices.Count == 0);
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        public OpStatus UpdateTaskNotice(CommonParams commonParams, TaskNotice updatedTaskNotice)
        {

            OpStatus opStatus = UpdateRecord(commonParams.SqlConnection, "TaskNotices", "TaskNoticeId", updatedTaskNotice);
            // On success the status from UpdateRecord is replaced by a new one holding a
            // user-facing message; a non-OK status passes through as is.
            if (opStatus.IsOK)
            {
                opStatus = new OpStatus("Post för uppdragsanmälan har uppdaterats.");
            }

            return opStatus;
        }

        public OpStatus InsertTaskNotice(CommonParams commonParams, TaskNotice newTaskNotice)
        {
            // Same pattern as the update: only an OK status from InsertRecord is replaced by the
            // message status.
            OpStatus opStatus = InsertRecord(commonParams.SqlConnection, "TaskNotices", newTaskNotice);
            if (opStatus.IsOK)
            {
                opStatus = new OpStatus("Post för uppdragsanmälan har lagts till.");
            }

            return opStatus;
        }
    }
}
