/*
 * Reads lines of trade, with inactive ones optional, maps a name to its Guid, inserts one, and
 * saves changes as a change list plus a delete list. Some methods name their parameter
 * commonParms.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ILineOfTradeDataAccess
	{
		ObservableCollectionOfLinesOfTrade GetLinesOfTrade(CommonParams commonParms, bool includeInactive);

		Guid GetLineOfTradeIdFromLineOfTradeName(CommonParams commonParms, string lineOfTradeName);

		OpStatus InsertLineOfTrade(CommonParams commonParams, LineOfTrade newLineOfTrade);

		OpStatus SaveLinesOfTrade(CommonParams commonParams, List<LineOfTrade> changeList, List<LineOfTrade> deleteList);

		OpStatus DeleteAllBeforeConvert(CommonParams commonParams);
	}
}
