using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using BureauServer.Selections;

namespace BureauServer.DAL
{
	public interface ICheckListDataAccess
	{
		/// <summary>
		/// Get a list of check lists for a ProgramUser
		/// </summary>
		ListOfCheckLists GetCheckLists(CommonParams commonParams, Guid programUserId, bool isCheckListAdmin, bool includeInactive);

		/// <summary>
		/// Get CheckLists which contains the activity activityId
		/// </summary>
		List<CheckList> GetCheckListsWithActivity(CommonParams commonParams, Guid activityId);

		/// <summary>
		/// Checks if a CheckList (name) is used
		/// </summary>
		bool IsCheckListNameUsed(CommonParams commonParams, string checkListName, Guid? checkListId);

		/// <summary>
		/// Remove check list columns that refer to retired online services
		/// </summary>
		void RemoveRetiredOnlineServiceColumns(CommonParams commonParams);

		/// <summary>
		/// Delete a CheckList
		/// </summary>
		OpStatus DeleteCheckList(CommonParams commonParams, Guid checkListId);
	}
}
