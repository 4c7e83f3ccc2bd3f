/*
 * Reads a program user's work items, with participant entries optional, batch inserts roles with
 * only CommitBatch taking CommonParams, and deletes roles by program user.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IRoleDataAccess
	{
		List<ProgramUserWorkItem> GetProgramUserWorkItemsByProgramUser(CommonParams commonParams, Guid programUserId, bool includeParticipants);

		void StartBatch();

		void BatchInsertRole(Role newRole);

		OpStatus CommitBatch(CommonParams commonParams);

		bool DeleteRolesByProgramUser(CommonParams commonParams, Guid programUserId);
	}
}
