/*
 * Reads and writes program users, with each call scoped by CommonParams. Lookups go by id, post,
 * signature, Windows user name or work email. The last three take a nullable exclude id next to
 * the value searched for. Delete returns bool, while insert and update return OpStatus.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IProgramUserDataAccess
	{
		bool ProgramUsersExists(CommonParams commonParams);

		ListOfProgramUsers GetProgramUsersOrProgramUser(CommonParams commonParams, Guid programUserId, bool includeInactive);

		ProgramUser GetProgramUserAndPost(CommonParams commonParams, Guid programUserId);

		ProgramUser GetProgramUserById(CommonParams commonParams, Guid id);

		ProgramUser GetProgramUserBySignature(CommonParams commonParams, string signature, Guid? excludeProgramUserId);

		ProgramUser GetProgramUserByWindowsUserName(CommonParams commonParams, string windowsUserNameToCheck, Guid? excludeProgramUserId);

		bool IsEmailWorkUsed(CommonParams commonParams, string emailWork, Guid? excludeProgramUserId);

		OpStatus UpdateProgramUser(CommonParams commonParams, ProgramUser updatedProgramUser);

		OpStatus InsertProgramUser(CommonParams commonParams, ProgramUser newProgramUser);

		bool DeleteProgramUser(CommonParams commonParams, Guid programUserId);

		List<ProgramUser> GetProgramUsersFromPost(CommonParams commonParams, Guid postId);

		/// <summary>
		/// Takes a sequence of program user ids and returns one bool for all of them.
		/// </summary>
		bool CheckIfFARSRFMembershipExists(CommonParams commonParams, IEnumerable<Guid> programUserIds);
	}
}
