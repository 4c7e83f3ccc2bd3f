/*
 * Reads and saves the bureau record and its extra info. One GetBureauMoreInfo overload takes
 * CommonParams; the other takes a SqlConnection and the bureau id instead.
 */
using System;
using System.Data.SqlClient;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IBureauDataAccess
	{
		Bureau GetBureau(CommonParams commonParams);

		BureauMoreInfo GetBureauMoreInfo(CommonParams commonParams, string bureauDatabaseName);

		BureauMoreInfo GetBureauMoreInfo(SqlConnection connection, Guid bureauId, string bureauDatabaseName);

		OpStatus UpdateBureau(CommonParams commonParams, Bureau updatedBureau);

		OpStatus InsertBureau(CommonParams commonParams, Bureau newBureau);

		bool ResetOnlineData(CommonParams commonParams);
	}
}
