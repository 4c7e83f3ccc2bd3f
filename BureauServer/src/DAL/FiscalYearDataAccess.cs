/*
 * Gathers FiscalYear objects in a pending list and writes them to the FiscalYears table as one
 * batched insert through the inherited CommitBatchInsert. The list is cleared only after a
 * successful commit, so a failed batch keeps its entries for a retry.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Util;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    public class FiscalYearDataAccess : DataAccessBase, IFiscalYearDataAccess
    {
        private List<BusinessObject> NewFiscalYears { get; set; }

        public void StartBatch()
        {
            NewFiscalYears = new List<BusinessObject>();
        }

        public void BatchInsertFiscalYear(FiscalYear newFiscalYear)
        {
            // Lets callers add without calling StartBatch first.
            if (NewFiscalYears == null)
            {
                StartBatch();
            }
            NewFiscalYears.Add(newFiscalYear);
        }

        public OpStatus CommitBatch(CommonParams commonParams)
        {
            OpStatus status = CommitBatchInsert(commonParams.SqlConnection, "FiscalYears", NewFiscalYears);
            if (status.IsOK)
            {
                StartBatch();
            }
            return status;
        }

    }
}
