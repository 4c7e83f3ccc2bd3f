/*
 * Stores and reads per-customer application data rows in CustomerApplicationsData, keyed by
 * customer id and the short value of an ApplEnum. Insert, update and delete replace a successful
 * status with a fixed message and pass a failed one through unchanged. The single read returns a
 * new empty object when nothing matches, while the list read filters by whichever of application
 * and customer is set and then looks up Customer objects through ServerBLL to attach to each row.
 * The read methods pass exceptions to HandleDataAccessException and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Util.DataTypeExtension;
using Util.Diagnostics;

using BureauServer;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    /// <summary>
    /// Data access layer for CustomerApplicationsData
    /// </summary>
    public class CustomerApplicationDataDataAccess : DataAccessBase, ICustomerApplicationDataDataAccess
    {
        /// <summary>
        /// Inserts a new CustomerApplicationsData record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="newCustomerApplicationData"></param>
        /// <returns></returns>
        public OpStatus InsertCustomerApplicationData(CommonParams commonParams, CustomerApplicationData newCustomerApplicationData)
        {
            // Only an OK status is replaced with the fixed message; a failed status reaches the
            // caller as InsertRecord returned it.
            OpStatus opStatus = InsertRecord(commonParams.SqlConnection, "CustomerApplicationsData", newCustomerApplicationData);
            if (opStatus.IsOK) opStatus = new OpStatus("Programdatan har lagts till i programdataregistret.");
            return opStatus;
        }
        /// <summary>
        /// Deletes a CustomerApplicationsData record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="program"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public OpStatus DeleteCustomerApplicationData(CommonParams commonParams, ApplEnum program, Guid customerId)
        {
            // A row is identified by customer plus application, with the enum written as its short
            // value.
            string sql =
@"DELETE dbo.CustomerApplicationsData 
WHERE 
" +
string.Format("CustomerId = {0} AND Application = {1} \n",
customerId.ToStringSQL(), (short)program);

            OpStatus opStatus = Delete(commonParams.SqlConnection, sql);
            if (opStatus.IsOK) opStatus = new OpStatus("Programdatan har tagits bort från programdataregistret.");
            return opStatus;
        }
        /// <summary>
        /// Updates a CustomerApplicationsData record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="customerApplicationData"></param>
        /// <returns></returns>
        public OpStatus UpdateCustomerApplicationData(CommonParams commonParams, CustomerApplicationData customerApplicationData)
        {
            // This UpdateRecord overload receives the key value explicitly along with the key
            // column name.
            OpStatus opStatus = UpdateRecord(commonParams.SqlConnection, "CustomerApplicationsData", "CustomerApplicationDataId", customerApplicationData.CustomerApplicationDataId, customerApplicationData);
            if (opStatus.IsOK) opStatus = new OpStatus("Programdatan har uppdaterats i kontaktregistret.");
            return opStatus;
        }
        /// <summary>
        /// Gets a CustomerApplicationData business object
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="program"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public CustomerApplicationData GetCustomerApplicationData(CommonParams commonParams, ApplEnum program, Guid customerId)
        {
            try
            {
                // Uses the same customer plus application key as the delete above.
                string sql =
@"SELECT * FROM CustomerApplicationsData 
WHERE 
" +
string.Format("CustomerId = {0} AND Application = {1} \n",
customerId.ToStringSQL(), (short)program);
                object dataRow = new CustomerApplicationData();
                if (!GetDataRow(commonParams.SqlConnection, "CustomerApplicationsData", sql, ref dataRow))
                {
                    // With no stored row the caller gets a new, unsaved object with CustomerId and
                    // Application set and ApplicationData null, rather than null.
                    return new CustomerApplicationData() { CustomerId = customerId, Application = program, ApplicationData = null };
                }
                return dataRow as CustomerApplicationData;
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
        /// <summary>
        /// Gets a list of CustomerApplicationData business objects
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="program"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public List<CustomerApplicationData> GetCustomerApplicationDataList(CommonParams commonParams, ApplEnum program, Guid customerId)
        {
            try
            {
                List<CustomerApplicationData> customerApplicationDataList = new List<CustomerApplicationData>();
                // A WHERE clause is added only when at least one filter is set, with
                // ApplEnum.Unknown and Guid.Empty meaning no filter; with both set the text
                // becomes WHERE  Application = n AND CustomerId = ..., and with neither set every
                // row is read.
                string condition = "SELECT * FROM CustomerApplicationsData";
                if (customerId != Guid.Empty || program != ApplEnum.Unknown)
                {
                    condition += " WHERE ";
                    if (program != ApplEnum.Unknown)
                    {
                        condition += string.Format(" Application = {0}", (short)program);
                        if (customerId != Guid.Empty) condition += " AND ";
                    }
                    if (customerId != Guid.Empty)
                    {
                        condition += string.Format("CustomerId = {0}", customerId.ToStringSQL());
                    }
                }

                PrepareMainCollectionDelegate prepareMainCollection = delegate(int noOfMainEntriesToAllocate)
                { customerApplicationDataList.Capacity = noOfMainEntriesToAllocate; };
                CreateAndAddDelegateWithTable createAndAdd = delegate(string table)
                {
                    CustomerApplicationData cad = new CustomerApplicationData();
                    customerApplicationDataList.Add(cad);
                    return cad;
                };
                // A false result from GetDataRows gives null, which callers can tell apart from an
                // empty list.
                if (!GetDataRows(commonParams.SqlConnection, "CustomerApplicationsData", condition, prepareMainCollection, createAndAdd))
                {
                    return null;
                }
                // An empty result returns at once and skips the customer lookup.
                if (customerApplicationDataList.Count == 0)
                {
                    return customerApplicationDataList;
                }
                ListOfCustomers customers;
                // With a customer filter only that customer is fetched; otherwise the full list is
                // read with a default CustomerListSelection.
                if (customerId != Guid.Empty)
                {
                    customers = ServerBLL.ServerObject.Customers.GetBOList(null, null, customerId);
                }
                else
                {
                    customers = ServerBLL.ServerObject.Customers.GetBOList(new Selections.CustomerListSelection(), null, null);
                }
                foreach (CustomerApplicationData cad in customerApplicationDataList)
                {
                    // Each row gets the Customer object whose CustomerId matches its own, so rows
                    // and customers are joined in memory rather than in SQL.
                    cad.Customer = customers.Find(delegate(Customer c) { return c.CustomerId == cad.CustomerId; });
                }
                return customerApplicationDataList;
            }
            catch (Exception exc)
            {
                HandleDataAccessException(exc);
                throw exc;
            }
        }
    }
}
