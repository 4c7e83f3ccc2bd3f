/*
 * Keeps named settings per program user: read them all for a user id, insert one by name with an
 * object value, or delete one by name.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IProgramUser_DBInfoDataAccess
	{
		List<ProgramUser_DBInfo> GetProgramUser_DBInfos(CommonParams commonParams, Guid programUserId);

		void InsertSetting(CommonParams commonParams, Guid programUserId, string propName, object value);

		void DeleteSetting(CommonParams commonParams, Guid programUserId, string propName);
	}
}
