/*
 * Reads, saves and batch-inserts rows of the CustomerCategories table for the bureau given in
 * CommonParams. Reads are scoped to the bureau and ordered by Category, and can leave out inactive
 * rows. Saving hands change and delete lists to SaveList. Batch inserts collect categories in
 * NewCustomerCategories until CommitBatch writes them through CommitBatchInsert. The batch list is
 * shared state on the instance, so batches on one object must not interleave.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    public class CustomerCategoryDataAccess : DataAccessBase, ICustomerCategoryDataAccess
    {
        /// <summary>
        /// Holds the pending batch inserts. It is null until StartBatch runs or the first
        /// BatchInsertCustomerCategory call.
        /// </summary>
        private List<BusinessObject> NewCustomerCategories { get; set; }

        public ObservableCollectionOfCustomerCategories GetCustomerCategories(CommonParams commonParams, bool includeInactive)
        {
            try
            {
                ObservableCollectionOfCustomerCategories customerCategories = new ObservableCollectionOfCustomerCategories();
                string SQL =
                    "SELECT * FROM CustomerCategories \n" +
                    "WHERE \n" +
                    string.Format("BureauId = {0} \n", commonParams.BureauId.ToStringSQL());
                // This is appended before ORDER BY, so the filter stays inside the WHERE clause.
                if (!includeInactive) SQL += string.Format("AND Active = 1 \n");
                SQL += "ORDER BY Category \n";

                // The allocation callback is empty because the collection is never presized.
                GetDataRows(commonParams.SqlConnection, "CustomerCategories", SQL,
                    delegate (int noOfMainEntriesToAllocate) { },

                    delegate (string table)
                    {
                        CustomerCategory newCustomerCategory = new CustomerCategory();
                        customerCategories.Add(newCustomerCategory);
                        return newCustomerCategory;
                    });

                return customerCategories;
            }
            catch (Exception ex)
            {
                HandleDataAccessException(ex);
                throw ex;
            }
        }

        public OpStatus SaveCustomerCategories(CommonParams commonParams, List<CustomerCategory> changeList, List<CustomerCategory> deleteList)
        {
            try
            {
                return SaveList<CustomerCategory>(commonParams.SqlConnection, commonParams.BureauId, "CustomerCategories", "CustomerCategoryId",

                    delegate (BusinessObject o1, BusinessObject o2)
                    {
                        // SaveList receives this comparison, under which two categories match when
                        // their Category values are Equal. For example, two unsaved rows named
                        // "Retail" compare as the same.
                        return ((CustomerCategory)o1).Category.Equals(((CustomerCategory)o2).Category);
                    },
                    changeList, deleteList);
            }
            catch (Exception ex)
            {
                HandleDataAccessException(ex);
                throw ex;
            }
        }

        public void StartBatch()
        {
            NewCustomerCategories = new List<BusinessObject>();
        }

        public void BatchInsertCustomerCategory(CustomerCategory newCustomerCategory)
        {
            // Starts the batch on demand, so calling StartBatch first is optional.
            if (NewCustomerCategories == null) StartBatch();
            NewCustomerCategories.Add(newCustomerCategory);
        }

        public OpStatus CommitBatch(CommonParams commonParams)
        {
            OpStatus status = CommitBatchInsert(commonParams.SqlConnection, "CustomerCategories", NewCustomerCategories);
            // The pending list is cleared only on success. After a failed commit the same
            // categories stay queued and can be committed again.
            if (status.IsOK)
            {
                StartBatch();
            }
            return status;
        }
    }
}
