/*
 * Inserts fiscal years only in batches; CommitBatch alone takes CommonParams and returns OpStatus.
 */
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface IFiscalYearDataAccess
	{
		void StartBatch();

		void BatchInsertFiscalYear(FiscalYear newFiscalYear);

		OpStatus CommitBatch(CommonParams commonParams);
	}
}
