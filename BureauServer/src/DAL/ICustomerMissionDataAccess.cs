/*
 * Reads one customer mission by customer and mission id, sets its IncludeInCheckLists flag,
 * deletes by customer mission id and batch inserts new ones. Only CommitBatch takes CommonParams.
 */
using System;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICustomerMissionDataAccess
	{
		CustomerMission GetCustomerMission(CommonParams commonParams, Guid customerId, Guid missionId);

		OpStatus UpdateIncludeInCheckLists(CommonParams commonParams, Guid customerId, Guid missionId, bool includeInChecklists);

		void StartBatch();

		void BatchInsertCustomerMission(CustomerMission newCustomerMission);

		OpStatus CommitBatch(CommonParams commonParams);

		OpStatus DeleteCustomerMission(CommonParams commonParams, Guid customerMissionId);
	}
}
