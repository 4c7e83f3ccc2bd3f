/*
 * Creates fiscal year objects and inserts them through an IFiscalYearDataAccess, either alone or
 * as part of a batch. Insert runs StartBatch, BatchInsert and CommitBatch in that order and stops
 * at the first failing status. BatchInsert adjusts and validates the object and assigns an id
 * before passing it to the data layer. Errors come back as OpStatus values with Swedish messages
 * rather than as exceptions.
 */
using System;
using System.Linq;
using BureauServer.BusinessObjects;
using BureauServer.Selections;

using BureauServer.DAL;
using System.Transactions;
using Util.DataTypeExtension;

using BureauInterop = BureauServer.BusinessObjects;

namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>Class to handle a fiscal year. The fiscal year is connected to a bureau. Objects of this class is visiable from the client.</summary>
        public class FiscalYearDataManager : BLLBase
        {
            /// <summary>
            /// Set only by the second constructor; the first one passes in a default
            /// FiscalYearDataAccess.
            /// </summary>
            private IFiscalYearDataAccess _dataAccess;

            #region constructors

            /// <summary>
            /// The chained constructor runs first, so the data access exists before serverBLL is
            /// checked; a null serverBLL then throws.
            /// </summary>
            public FiscalYearDataManager(ServerBLL serverBLL) : this(new FiscalYearDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL;
            }

            public FiscalYearDataManager(IFiscalYearDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }
            #endregion

            #region public methods            
            /// <summary>
            /// Returns true for every id; no relations are checked.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                return true;
            }
                        
            public FiscalYear GetNew(Guid? customerId)
            {
                FiscalYear newFiscalYear = new FiscalYear();
                newFiscalYear.IsNew = true;

                // A null customerId leaves CustomerId at its default value.
                if (customerId != null)
                    newFiscalYear.CustomerId = customerId.Value;

                return newFiscalYear;
            }

            // These 3 methods is used by the import module
            public OpStatus Insert(FiscalYear newFiscalYear, out Guid newUniqueId)
            {
                string userMsg;

                newUniqueId = Guid.Empty;

                try
                {
                    // No SQL transaction wraps this batch; each step's status alone decides
                    // whether the method goes on.
                    StartBatch();

                    OpStatus status = BatchInsert(newFiscalYear, out newUniqueId);

                    if (!status.IsOK)
                        return status;

                    // Reached only when BatchInsert succeeded; a failed commit returns its status
                    // while newUniqueId still holds the assigned id.
                    status = CommitBatch();

                    if (!status.IsOK)
                        return status;

                    userMsg = "Räkenskapsåret har sparats.";
                }
                catch (Exception ex)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara det nya räkenskapsåret.", "Exception: " + ex.ToString());
                }

                return new OpStatus(userMsg);
            }

            public void StartBatch()
            {
                _dataAccess.StartBatch();
            }

            public OpStatus CommitBatch()
            {
                return _dataAccess.CommitBatch(new CommonParams(this));
            }

            public OpStatus BatchInsert(FiscalYear newFiscalYear, out Guid newUniqueId)
            {
                string userMsg;

                try
                {
                    // Adjust data before check
                    newFiscalYear.AdjustBeforeSave(ServerBLLObject);

                    // Checking relations etc
                    if (!newFiscalYear.Validate(ServerBLLObject) && newFiscalYear.HasError)
                    {
                        newUniqueId = Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa räkenskapsår:\r\n" + newFiscalYear.GetErrorTexts(), String.Empty);                        
                    }

                    // A caller-supplied id is kept; only Guid.Empty is replaced, so newUniqueId
                    // matches the id sent to the data layer.
                    if (newFiscalYear.FiscalYearId.Equals(Guid.Empty))
                        newFiscalYear.FiscalYearId = Guid.NewGuid();

                    _dataAccess.BatchInsertFiscalYear(newFiscalYear);
                    
                    newUniqueId = newFiscalYear.FiscalYearId;
                    
                    userMsg = "Räkenskapsår har lagts till i räkenskapsårsregistret.";
                }
                catch (Exception ex)
                {
                    // Exceptions from adjusting, validating or the data layer become an Unknown
                    // status with the exception text as detail.
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara det nya räkenskapsåret.", "Exception: " + ex.ToString());
                }

                return new OpStatus(userMsg);
            }
            #endregion public methods
        }
    }
}
