/*
 * Loads every mission of the bureau in commonParams, sorted by MissionCode, as a list of Mission
 * objects.
 */
using System;
using System.Collections.Generic;
using Util.Diagnostics;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;

namespace BureauServer.DAL
{
    public class MissionDataAccess : DataAccessBase, IMissionDataAccess
    {
        public List<Mission> GetMissions(CommonParams commonParams)
        {
            try
            {
                List<Mission> missions = new List<Mission>();
                string sql =
                    "SELECT * FROM Missions \n" +
                    "WHERE \n" +
                    "BureauId = {0} \n".Args(commonParams.BureauId.ToStringSQL()) +
                    "ORDER BY MissionCode \n";

                // The first callback presizes the list to the row count; the second appends a new
                // Mission per row and returns it to be filled, so the list keeps the query's
                // order.
                GetDataRows(commonParams.SqlConnection, "Missions", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        missions.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(string table)
                    {
                        Mission mission = new Mission();
                        missions.Add(mission);
                        return mission;
                    });

                return missions;
            }
            catch (Exception e)
            {
                // Failures pass through HandleDataAccessException and are then rethrown.
                HandleDataAccessException(e);
                throw e;
            }
        }
    }
}
