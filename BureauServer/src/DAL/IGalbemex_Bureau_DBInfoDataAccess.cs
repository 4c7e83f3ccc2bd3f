/*
 * Reads the info entries, writes one named setting with an object value, gives the latest DB
 * update date, and sets, tests and resets a task notice dirty flag.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IGalbemex_Bureau_DBInfoDataAccess
	{
		List<MiriVia_DBInfo> GetGalbemex_Bureau_DBInfos(CommonParams commonParams);

		void InsertSetting(CommonParams commonParams, string propName, object value);

		DateTime GetLatestDBUpdateDate(CommonParams commonParams);

		void SetTaskNoticeDirty(CommonParams commonParams);

		bool IsTaskNoticeDirty(CommonParams commonParams);

		void ResetTaskNoticeDirty(CommonParams commonParams);
	}
}
