/*
 * Reads, checks and saves activities, with each call scoped by CommonParams. Lookups go by
 * activity or mission id, and IsActivityNameUnique takes both ids. Delete reports success as bool,
 * while update and insert return OpStatus.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IActivityDataAccess
	{
		List<Activity> GetActivitiesForMission(CommonParams commonParams, Guid? missionId);

		Activity Get(CommonParams commonParams, Guid activityId);

		bool IsActivityNameUnique(CommonParams commonParams, Guid activityId, string activityName, Guid missionId);

		bool HasCheckPoints(CommonParams commonParams, Guid activityId);

		void SyncOnlineServiceNames(CommonParams commonParams);

		OpStatus UpdateActivity(CommonParams commonParams, Activity updatedActivity);

		OpStatus InsertActivity(CommonParams commonParams, Activity newActivity);

		bool DeleteActivity(CommonParams commonParams, Guid id);
	}
}
