/*
 * Manages customer categories through a data access object: it reads lists, validates and saves
 * edits and deletions together, and inserts new categories. Inserts are batched: StartBatch opens
 * a batch, BatchInsert adjusts, validates, stamps and queues one category, and CommitBatch writes
 * it. Insert wraps that sequence for a single category. A validation error (HasError) stops a save
 * before any data access call, but a warning alone, where Validate is false without HasError, lets
 * it continue.
 */
using System;
using System.Collections.Generic;

using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Transactions;

using BureauServer.BusinessObjects;
using BureauServer.DAL;

namespace BureauServer
{
    public partial class ServerBLL
    {
        /// <summary>
        /// Data access layer CustomerCategory.
        /// </summary>
        public class CustomerCategoryDataManager : BLLBase
        {
            ICustomerCategoryDataAccess _dataAccess;

            /// <summary>
            /// The chained constructor runs first with a new CustomerCategoryDataAccess. This body
            /// then records the owning ServerBLL, which Validate and BatchInsert read through
            /// ServerBLLObject.
            /// </summary>
            public CustomerCategoryDataManager(ServerBLL serverBLL) : this(new CustomerCategoryDataAccess())
            {
                if (serverBLL == null)
                    throw new ArgumentNullException();

                ServerBLLObject = serverBLL;
            }

            public CustomerCategoryDataManager(ICustomerCategoryDataAccess dataAccess)
            {
                if (dataAccess == null)
                    throw new ArgumentNullException();

                _dataAccess = dataAccess;
            }

            /// <summary>
            /// Always reports deletion as allowed, whatever id is passed.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                return true;
            }

            public ObservableCollectionOfCustomerCategories GetSelList()
            {
                return GetList(false);
            }

            /// <summary>
            /// Get ObservableCollectionOfCustomerCategories in a business object collection.
            /// </summary>
            /// <param name="includeInactive">If inactive CustomerCategory should be included.</param>
            /// <returns>A business object ObservableCollectionOfCustomerCategories collection.</returns>
            public ObservableCollectionOfCustomerCategories GetBOList(bool includeInactive)
            {
                return GetList(includeInactive);
            }

            public ObservableCollectionOfCustomerCategories GetList(bool includeInactive)
            {
                // The timer is created before the fetch, so the time written by DebugWrite covers
                // the data access call.
                Timer timer = new Timer();
                
                ObservableCollectionOfCustomerCategories retval = _dataAccess.GetCustomerCategories(new CommonParams(this), includeInactive);
                
                timer.DebugWrite("CustomerCategory.GetList");

                return retval;
            }

            public CustomerCategory GetNew()
            {
                return new CustomerCategory { IsNew = true };
            }

            public OpStatus UpdateList(List<CustomerCategory> changeList, List<CustomerCategory> deleteList)
            {
                // Make sure there are no errors
                foreach (CustomerCategory customerCategory in changeList)
                {
                    // Only changeList entries are validated; deleteList entries go to the save
                    // unchecked. The first entry with HasError aborts the whole call, so nothing
                    // is written.
                    if (!customerCategory.Validate(ServerBLLObject))
                    {
                        // Errors when Validate 
                        if (customerCategory.HasError)
                            return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel, kan ej spara befattningar:\r\n{0}", customerCategory.GetErrorTexts()), string.Empty);
                        // Warnings when Validate 
                    }
                }

                OpStatus status = _dataAccess.SaveCustomerCategories(new CommonParams(this), changeList, deleteList);

                // On failure both lists and the objects' flags are left untouched, so the caller
                // can correct them and call again.
                if (!status.IsOK)
                    return status;

                // The list is emptied after a successful save so the same deletions are not sent
                // on a later call.
                deleteList.Clear();
                // Flags are reset before changeList is cleared, while the loop can still reach the
                // saved objects. The caller's own references then read as saved and unmodified.
                foreach (CustomerCategory customerCategory in changeList)
                {
                    customerCategory.IsNew = false;
                    customerCategory.IsBusinessObjectModified = false;
                }

                changeList.Clear();

                return new OpStatus("Uppgifterna sparade.");
            }

            public OpStatus Insert(CustomerCategory newCustomerCategory, out Guid newUniqueId)
            {
                // An out parameter must be assigned on every return path, including the catch
                // block, so it starts as Guid.Empty.
                newUniqueId = Guid.Empty;
                
                try
                {
                    // The order is StartBatch, then BatchInsert, then CommitBatch. A failed
                    // BatchInsert returns before CommitBatch is called. After a failed
                    // CommitBatch, the out id still holds the id that BatchInsert assigned.
                    StartBatch();
                    OpStatus status = BatchInsert(newCustomerCategory, out newUniqueId);
                    if (!status.IsOK)
                        return status;
                    status = CommitBatch();
                    if (!status.IsOK)
                        return status;

                    return new OpStatus(newCustomerCategory.Category + " har lagts till i kundkategoriregistret.");
                }
                catch (Exception ex)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya kundkategorin.", "Exception: " + ex.ToString());
                }
            }

            /// <summary>
            /// Callers may make several BatchInsert calls between one StartBatch and one
            /// CommitBatch, as Insert does for a single category.
            /// </summary>
            public void StartBatch()
            {
                _dataAccess.StartBatch();
            }

            public OpStatus CommitBatch()
            {
                return _dataAccess.CommitBatch(new CommonParams(this));
            }

            public OpStatus BatchInsert(CustomerCategory newCustomerCategory, out Guid newUniqueId)
            {
                try
                {
                    newCustomerCategory.AdjustBeforeSave(ServerBLLObject);
                    if (!newCustomerCategory.Validate(ServerBLLObject))
                    {
                        // Errors when Validate 
                        if (newCustomerCategory.HasError)
                        {
                            newUniqueId = Guid.Empty;
                            return new OpStatus(OpStatus.eErrorCode.Unknown, string.Format("Fel vid skapa kundkategori:\r\n{0}", newCustomerCategory.GetErrorTexts()), string.Empty);
                        }
                        // Warnings when Validate 
                    }

                    // The bureau is always taken from the session, overriding any value the caller
                    // set.
                    newCustomerCategory.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;
                    // A caller-supplied id is kept; only Guid.Empty is replaced. A category from
                    // GetNew still has the default Guid.Empty, so it gets Guid.NewGuid().
                    if (newCustomerCategory.CustomerCategoryId.Equals(Guid.Empty))
                        newCustomerCategory.CustomerCategoryId = Guid.NewGuid();

                    // The result of queuing is not checked here. A thrown exception is caught
                    // below and reported as Unknown, with Guid.Empty as the id.
                    _dataAccess.BatchInsertCustomerCategory(newCustomerCategory);

                    newUniqueId = newCustomerCategory.CustomerCategoryId;

                    return new OpStatus("Kundkategori har lagts till i kundkategoriregistret.");
                }
                catch (Exception ex)
                {
                    newUniqueId = Guid.Empty;
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya kundkategorin.", "Exception: " + ex.ToString());
                }
            }
        }
    }
}
