/*
 * Serves missions for the current ServerBLL. GetList copies the shared ServerBLL.MissionList
 * cache, and GetListUncached reads from the data access object. GetListWithActivities takes the
 * cached list, skips two fixed missions, and fills each remaining mission's Activities from the
 * activity manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Util;
using Util.DataTypeExtension;
using Util.Transactions;

using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Selections;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public class MissionDataManager : BLLBase
        {
            IMissionDataAccess _dataAccess;

            public MissionDataManager(ServerBLL serverBLL) : this(new MissionDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL; 
            }

            public MissionDataManager(IMissionDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// Always allows deletion, whatever id is passed.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            public List<Mission> GetList()
            {
                return ServerBLL.MissionList.ToList();
            }

            internal List<Mission> GetListUncached()
            {
                return _dataAccess.GetMissions(new CommonParams(this));
            }

            public List<Mission> GetListWithActivities()
            {
                List<Mission> missions = GetList();
                List<Mission> retval = new List<Mission>();
                foreach (Mission mission in missions)
                {
                    // Missions whose id equals Mission.InventoriesId or Mission.AnalysisId are
                    // left out of the result altogether, not just returned without activities.
                    if (!mission.MissionId.Equals(Mission.InventoriesId) && !mission.MissionId.Equals(Mission.AnalysisId)) // Dessa uppdrag är fixa och behöver aldrig hämtas.
                    {
                        mission.Activities = ServerBLLObject.Activities.GetList(mission.MissionId);
                        // Each OrderBy re-sorts the whole list, and LINQ ordering is stable, so
                        // the last key wins. Activities end up ordered by UserDefined, then
                        // SortKey, then Name, the same as
                        // OrderBy(UserDefined).ThenBy(SortKey).ThenBy(Name).
                        mission.Activities = mission.Activities.OrderBy(a => a.Name).OrderBy(a => a.SortKey).OrderBy(a => a.UserDefined).ToList();
                        retval.Add(mission);
                    }
                }
                return retval;
            }
        }
    }
}
