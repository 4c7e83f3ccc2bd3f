/*
 * Offers one read call that lists missions and no way to write them.
 */
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IMissionDataAccess
	{
		List<Mission> GetMissions(CommonParams commonParams);
	}
}
