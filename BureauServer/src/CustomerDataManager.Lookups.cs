/*
 * Looks up, inserts, updates and deletes customer records for the current bureau, keeping each
 * customer's document directory and task-notice state in step with the database. Each public
 * method builds a fresh CommonParams from this manager and passes it to _dataAccess or uses its
 * BureauId to scope SQL text and list filters. Insert and Update run in order: adjust, validate,
 * optional integration save, directory work, then a SQL TransactionScope that is completed only
 * when every database step succeeds. When a transaction step throws, the catch blocks undo the
 * directory work. Delete drops the customer row, a per-customer database and the document
 * directory inside one scope.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;

using Util;
using Util.Diagnostics;
using Util.IO;
using Util.Transactions;
using Util.DataTypes;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;
using BureauServer.DAL;

using BureauInterop.Klient;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class CustomerDataManager : BLLBase
        {
            #region Public methods

            /// <summary>
            /// Returns String.Empty without querying when personalNo is empty, and a null
            /// personalNo throws on Length. Otherwise it selects fieldName from the first customer
            /// (lowest CustomerNo) joined to its missions in the current bureau.
            /// additionalCondition is inserted verbatim between the WHERE line and ORDER BY, so it
            /// must start with its own connector such as AND and end with whitespace or a newline.
            /// </summary>
            public string GetCustomerValueFromPersonalNo(string fieldName, string additionalCondition, string personalNo)
            {
                CommonParams theCommonParams = new CommonParams(this);

                if (personalNo.Length == 0)
                {
                    return String.Empty;
                }

                // fieldName and additionalCondition go into the text as given, so the caller
                // decides both the selected column and any extra filter.
                string sql = String.Format("SELECT TOP 1 {0} FROM Customers AS C \n", fieldName) +
                    "JOIN CustomerMissions AS CM ON CM.CustomerId = C.CustomerId \n" +
                    String.Format("WHERE BureauId = {0} \n", theCommonParams.BureauId.ToStringSQL()) +
                    additionalCondition +
                    "ORDER BY CustomerNo";

                return _dataAccess.GetCustomerValueFromSql(theCommonParams, sql);
            }

            /// <summary>
            /// Finds the customer in this bureau whose SpousePNo equals the normalised personalNo,
            /// taking the lowest CustomerNo when several match. Returns null for an empty
            /// personalNo without touching the database.
            /// </summary>
            public Guid? GetSpouseCustomerIdFromPersonalNo(string personalNo)
            {
                CommonParams theCommonParams = new CommonParams(this);

                if (personalNo.Length == 0)
                {
                    return null;
                }
                
                string sql = "SELECT TOP 1 CustomerId FROM Customers \n" +
                             String.Format("WHERE BureauId = {0} \n", theCommonParams.BureauId.ToStringSQL()) +
                             String.Format("AND SpousePNo = {0} \n", OrgNo.GetOrgNoForSave(personalNo).ToStringSQL()) +
                             "ORDER BY CustomerNo";

                return _dataAccess.GetCustomerIdFromSql(theCommonParams, sql);
            }

            /// <summary>
            /// Sets the current fiscal-year dates from the first fiscal year in list order that
            /// contains today. Both properties are cleared first, so a customer without fiscal
            /// years, or with none covering today, ends with both dates null.
            /// </summary>
            private void SetCurrentFiscalYear(Customer businessObject)
            {
                businessObject.CurrentFiscalYearStartDate = null;
                businessObject.CurrentFiscalYearEndDate = null;

                if (businessObject.FiscalYears != null && businessObject.FiscalYears.Count > 0)
                {
                    DateTime today = DateTime.Today;

                    foreach (FiscalYear fiscalYear in businessObject.FiscalYears)
                    {
                        // The end test uses EndDate plus one day with a strict less-than, making
                        // the end date inclusive: a year ending on the 30th still matches on the
                        // 30th, because today is earlier than the 31st.
                        if (fiscalYear.StartDate <= today && today < fiscalYear.EndDate.AddDays(1))
                        {
                            businessObject.CurrentFiscalYearStartDate = fiscalYear.StartDate;
                            businessObject.CurrentFiscalYearEndDate = fiscalYear.EndDate;
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Loads only the customer row, without related objects, and returns an empty string
            /// rather than null when the id is not found.
            /// </summary>
            public string GetCustomerNo(Guid customerId)
            {
                Customer customer = _dataAccess.GetCustomerWithoutRelatives(new CommonParams(this), customerId);

                if (customer == null)
                {
                    return string.Empty;
                }

                return customer.CustomerNo;
            }

            /// <summary>
            /// Same lookup as GetCustomerNo, but returns the stored OrgNo; an unknown id yields an
            /// empty string.
            /// </summary>
            public string GetCustomerOrgNo(Guid customerId)
            {
                Customer customer = _dataAccess.GetCustomerWithoutRelatives(new CommonParams(this), customerId);

                if (customer == null)
                {
                    return string.Empty;
                }

                return customer.OrgNo;
            }

            /// <summary>
            /// Passing string.Empty for the customer number leaves only the personal-number filter,
            /// so the shared method matches on OrgNo alone.
            /// </summary>
            public List<Customer> GetCustomerFromPersonalNo(string personalNo, bool loadChildren)
            {
                return GetCustomerFromPersonalNoOrCustomerNo(personalNo, string.Empty, loadChildren);
            }

            /// <summary>
            /// Passing string.Empty for the personal number leaves only the CustomerNo filter.
            /// </summary>
            public List<Customer> GetCustomerFromCustomerNo(string customerNo, bool loadChildren)
            {
                return GetCustomerFromPersonalNoOrCustomerNo(string.Empty, customerNo, loadChildren);
            }

            public List<Customer> GetCustomerFromPersonalNoOrCustomerNo(string personalNo, string customerNo, bool loadChildren)
            {
                // A null customerId forces the shared method into its number-based branch.
                return this.GetCustomerFromCustomerIdOrPersonalNoOrCustomerNo(null, personalNo, customerNo, loadChildren);
            }

            public List<Customer> GetCustomerFromCustomerIdForCreateCustomer(Guid customerId)
            {
                // Passing an id makes the shared method ignore both number arguments, and children
                // are always loaded.
                return this.GetCustomerFromCustomerIdOrPersonalNoOrCustomerNo(customerId, string.Empty, string.Empty, true);
            }

            /// <summary>
            /// Used by GetCustomerFromPersonalNo, GetCustomerFromCustomerNo and GetCustomerFromPersonalNoOrCustomerNo. 
            /// Order of usage: customerId, personalNo(s), customerNo(s)
            /// </summary>
            /// <param name="customerId"></param>
            /// <param name="personalNo"></param>
            /// <param name="customerNo"></param>
            /// <param name="loadChildren"></param>
            /// <returns></returns>
            private List<Customer> GetCustomerFromCustomerIdOrPersonalNoOrCustomerNo(Guid? customerId, string personalNo, string customerNo, bool loadChildren)
            {
                // Stays null when no filter can be built, so callers receive null rather than an
                // empty list when both numbers are empty and no id is given.
                List<Customer> customerList = null;
                CommonParams theCommonParams = new CommonParams(this);

                string sqlFilter = string.Empty;

                // An id alone defines the filter, with no BureauId condition added; personalNo and
                // customerNo are ignored in this branch.
                if (customerId.HasValue)
                {
                    sqlFilter = string.Format("CustomerId = {0} \n", customerId.Value.ToStringSQL());
                }
                else
                {
                    if (!personalNo.IsEmpty())
                    {
                        // Each number condition starts with AND, so the pieces can be chained and
                        // later prefixed with the bureau condition.
                        sqlFilter += string.Format("AND OrgNo = {0} ", OrgNo.GetOrgNoForSave(personalNo).ToStringSQL());
                    }

                    if (!customerNo.IsEmpty())
                    {
                        sqlFilter += string.Format("AND CustomerNo = {0} ", customerNo.ToStringSQL());
                    }

                    if (!sqlFilter.IsEmpty())
                    {
                        // Example: personalNo given and customerNo "101" gives "BureauId =
                        // <bureau> AND OrgNo = <normalised> AND CustomerNo = <101 as SQL> "
                        // followed by a newline. This prefix is added only when at least one
                        // number was given.
                        sqlFilter = string.Format("BureauId = {0} {1}\n", theCommonParams.BureauId.ToStringSQL(), sqlFilter);
                    }
                }

                if (!sqlFilter.IsEmpty())
                {
                    // Each element returned here is a row-level Customer without its child
                    // objects.
                    customerList = GetList(sqlFilter); // Does not get subordinate objects.

                    if (customerList != null && loadChildren)
                    {
                        for (int i = 0; i < customerList.Count; i++)
                        {
                            // Each list element is replaced in place by a fresh load with
                            // children, costing one extra fetch per customer found.
                            customerList[i] = this.GetWithChildren(customerList[i].CustomerId);
                        }
                    }
                }

                return customerList;
            }

            /// <summary>
            /// Get companies with given spousePNo except for excludeCustomerId.
            /// </summary>
            /// <param name="spousePNo"></param>
            /// <param name="excludeCustomerId"></param>
            /// <param name="loadChildren"></param>
            /// <returns></returns>
            public List<Customer> GetCustomersWithSpouseReference(string spousePNo, Guid excludeCustomerId, bool loadChildren)
            {
                // Returns customers in this bureau whose SpousePNo matches, leaving out
                // excludeCustomerId unless it is Guid.Empty. An empty spousePNo throws
                // ArgumentException rather than returning every customer in the bureau.
                CommonParams theCommonParams = new CommonParams(this);

                string filterSql = string.Format("BureauId = {0} \n", theCommonParams.BureauId.ToStringSQL());

                if (spousePNo.IsEmpty())
                {
                    throw new ArgumentException("spousePNo empty in call to GetCustomersWithSpouseReference.");
                }
                // The spouse number is normalised the same way as in
                // GetSpouseCustomerIdFromPersonalNo before it is added to the bureau condition.
                filterSql = filterSql.AppendToResult(string.Format("SpousePNo = {0} \n", OrgNo.GetOrgNoForSave(spousePNo).ToStringSQL()), "AND ");

                // Guid.Empty means "exclude nobody", so no CustomerId condition is added.
                if (!excludeCustomerId.Equals(Guid.Empty))
                {
                    filterSql = filterSql.AppendToResult(string.Format("CustomerId <> {0} \n", excludeCustomerId.ToStringSQL()), "AND ");
                }

                return GetList(filterSql);
            }

            public bool CustomerExists()
            {
                // Whole-table existence check scoped only by the CommonParams of this manager.
                return _dataAccess.CustomerExists(new CommonParams(this));
            }

            public bool CustomerExists(Guid id)
            {
                return _dataAccess.CustomerExists(new CommonParams(this), id);
            }

            public bool CustomerNoExists(Guid id, string customerNo)
            {
                // The data layer takes customerNo before id, so the argument order is swapped when
                // forwarding.
                return _dataAccess.CustomerNoExists(new CommonParams(this), customerNo, id);
            }

            /// <summary>
            /// Deletion order: refuse if IsOkToDelete says no, drop income-tax references, load the
            /// customer so its CustomerNo is known, then delete inside a transaction. The scope is
            /// completed only when the row delete, the online database drop and the document
            /// removal all succeed; otherwise disposing it without Complete rolls back the row
            /// delete. Any exception is reported through Debug.ExceptionAlert and returned as a
            /// failed OpStatus, never rethrown.
            /// </summary>
            public OpStatus Delete(Guid id)
            {
                try
                {
                    if (!IsOkToDelete(id))
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Kunden kan inte tas bort.");
                    }

                    ServerBLLObject.Persons.RemoveIncomeTaxReference(id);

                    CommonParams theCommonParams = new CommonParams(this);

                    // The customer is read before the delete because RemoveCustomerDocuments needs
                    // its CustomerNo after the row is gone.
                    Customer oldCustomer = _dataAccess.GetCustomerWithoutRelatives(theCommonParams, id);

                    if (oldCustomer == null)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att hitta kunden som skulle tas bort.", "Customer not found");
                    }

                    // Placeholder status that is overwritten by DeleteCustomer inside the scope.
                    OpStatus opStatus = new OpStatus(OpStatus.eErrorCode.Unknown, "Oväntat fel");

                    using (TransactionScope ts = TransactionUtil.CreateSQLTransaction(theCommonParams.SqlConnection))
                    {
                        opStatus = _dataAccess.DeleteCustomer(new CommonParams(this), id);

                        if (opStatus.IsOK)
                        {
                            //Removed the whole database for the online customer
                            string onlineCustomerDatabaseName = string.Format("KHLON_{0}_{1}", id.ToString().Replace('-', '_'), ServerBLLObject.SessionData.DatabaseName);

                            // A false result leaves the scope uncompleted, so the customer row
                            // survives when its online database could not be dropped.
                            if (KlientInterop.DeleteDatabase(ServerBLLObject.SessionData.DatabaseServerInstance, onlineCustomerDatabaseName))
                            {
                                opStatus = this.RemoveCustomerDocuments(oldCustomer.CustomerNo);

                                if (opStatus.IsOK)
                                {
                                    // The null check guards against CreateSQLTransaction returning
                                    // no scope; in that case nothing is completed explicitly.
                                    if (ts != null)
                                    {
                                        ts.Complete();
                                    }
                                }
                            }
                            else
                            {
                                opStatus = new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort kunden.", "DeleteDatabase");
                            }
                        }
                    }
                    return opStatus;
                }
                catch (Exception e)
                {
                    Debug.ExceptionAlert(e);
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort kunden.", "Exception: " + e.ToString());
                }
            }

            /// <summary>
            /// Deletes the customer's document directory only when CustomerNo and the resolved path
            /// are non-empty, the directory exists and the path ends with the customer number. A
            /// missing directory counts as success, so the default OpStatus is returned.
            /// </summary>
            private OpStatus RemoveCustomerDocuments(string customerNo)
            {
                string customerDirectory = ServerBLLObject.SessionData.DataDirectoryInfo.GetCustomerDirectory(customerNo, false);

                // The EndsWith test keeps a blank or unexpected path from leading to the removal
                // of a parent data directory.
                if (!customerNo.IsEmpty() && !customerDirectory.IsEmpty() && Directory.Exists(customerDirectory) && customerDirectory.EndsWith(customerNo))
                {
                    if (!DirectoryUtil.RemoveDirectoriesAndFiles(customerDirectory))
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort kunden och alla dess dokument. Se till att inte någon jobbar med kundens data. Ta därefter bort kunden igen för att bli av kunden och dess resterande datafiler.", "RemoveDirectoriesAndFiles");
                    }
                }

                return new OpStatus();
            }

            /// <summary>
            /// True when any entry has IsError set. Any exception, including one from a null list,
            /// is reported and treated as "no error".
            /// </summary>
            private bool HasError(List<Customer.TimeError> ErrorList)
            {
                try
                {
                    return (from tm in ErrorList where tm.IsError == true select tm).Count() > 0;
                }
                catch (Exception e)
                {
                    Debug.ExceptionAlert(e);
                    return false;
                }
            }

            /// <summary>
            /// Builds a header followed by numbered error texts from the entries with IsError set.
            /// Example: two failing entries with texts A and B give the header, a blank line (from
            /// the extra CRLF plus AppendLine), then "1. A" and "2. B". On an exception the result
            /// is an empty string, not the partial text.
            /// </summary>
            private string GetErrorMessage(List<Customer.TimeError> ErrorList)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Fel från Galbemex Tid:\r\n");

                try
                {

                    var ErroredItems = from tm in ErrorList where tm.IsError == true select tm;
                    int viewCounter = 1;
                    foreach (Customer.TimeError tmError in ErroredItems)
                    {
                        sb.AppendLine(String.Format("{0}. {1}", viewCounter, tmError.ErrorText));
                        viewCounter++;
                    }

                    return sb.ToString();
                }
                catch (Exception e)
                {
                    Debug.ExceptionAlert(e);
                    return string.Empty;
                }

            }

            /// <summary>
            /// Pushes the customer to the admin and time integrations when the customer requests
            /// them and the bureau has them enabled. A customer without fiscal years, or with
            /// neither integration active, skips the push and returns true. A rejected check
            /// returns false with the collected error text. A failed save returns false only for
            /// existing customers.
            /// </summary>
            private bool IntegrationSaveCustomer(Customer Customer, out string errorText)
            {
                errorText = string.Empty;

                // Null FiscalYears is treated as nothing to integrate, not as a failure.
                if (Customer.FiscalYears == null)
                {
                    return true;
                }

                // Each integration needs both the per-customer flag and the bureau-level setting;
                // either one alone leaves it off.
                bool doUpdateAdmin = Customer.UpdateAdmin && ServerBLLObject.SessionData.Bureau.IntegrationAdminIsEnabled(ServerBLLObject.SessionData);
                bool doUpdateTid = Customer.UpdateTid && ServerBLLObject.SessionData.Bureau.IntegrationTimeIsEnabled(ServerBLLObject.SessionData);

                if (doUpdateAdmin || doUpdateTid)
                {
                    // The same XML snapshot is used for the pre-check and for the save, so both
                    // see identical data.
                    string customerData = Customer.CustomerAsXML(ServerBLLObject);
                    List<Customer.TimeError> errorList = new List<Customer.TimeError>();

                    if (Customer.IntegrationCheckSaveCustomer(errorList, customerData))
                    {
                        // A save failure for a new customer still returns true, so a new customer
                        // can be created even when the time admin refuses updates; errorText stays
                        // empty in both branches.
                        if (!Customer.IntegrationSaveCustomer(customerData))
                        {
                            if (Customer.IsNew)
                            {
                                // Bokföringsadmin ska kunna spara ny kund även om Tid Admin är inställd på Tillåt inte uppdatering
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // errorText is filled only when at least one entry is flagged; otherwise
                        // the caller gets false with an empty message.
                        if (HasError(errorList))
                        {
                            errorText = GetErrorMessage(errorList);
                        }
                        return false;
                    }
                }

                return true;
            }

            public OpStatus Update(Customer updatedCustomer)
            {
                // Integration failures block the save in this overload.
                return this.Update(updatedCustomer, false);
            }

            /// <summary>
            /// Runs adjust, validate, integration, directory rename and then the database update in
            /// one transaction, in that order. The customer-number directory is renamed before the
            /// database write so that a name clash fails before any row changes. If the transaction
            /// part throws, the catch moves the directory back. Returns the display-name success
            /// message only after the scope has been left normally.
            /// </summary>
            public OpStatus Update(Customer updatedCustomer, bool saveIfTimeAdminHasError)
            {
                // Set only after a customer-number change has moved or created the directory; the
                // catch block uses it to decide whether to undo that.
                bool customerDocumentDirectoryUpdateRequired = false;
                string oldDocumentDirectory = string.Empty;
                string newDocumentDirectory = string.Empty;

                try
                {
                    updatedCustomer.AdjustBeforeSave(this.ServerBLLObject);

                    // A customer is rejected only when Validate fails and also reports HasError; a
                    // failed Validate without errors is still saved.
                    if (!updatedCustomer.Validate(this.ServerBLLObject) && updatedCustomer.HasError)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara kund:\r\n" + updatedCustomer.GetErrorTexts(), string.Empty);
                    }

                    // With online support on and no OnlineCompanyGuid, every online-service
                    // application is switched off so the customer is not stored with services it
                    // cannot use.
                    if (ServerBLL.ServerObject.SessionData.Bureau.UsesOnline)
                    {
                        //Remove online services if customer don't have one
                        if (!updatedCustomer.OnlineCompanyGuid.HasValue)
                        {
                            if (updatedCustomer.ApplicationSelections != null)
                            {
                                foreach (var app in updatedCustomer.ApplicationSelections.Applications)
                                {
                                    if (app.IsOnlineService && app.UsesApplication)
                                    {
                                        app.UsesApplication = false;
                                    }
                                }
                            }
                        }
                    }

                    string Message;

                    // IntegrationSaveCustomer runs only when IntegrateWithOtherApps is set. With
                    // saveIfTimeAdminHasError true the integration still runs, but its failure no
                    // longer stops the update.
                    if (updatedCustomer.IntegrateWithOtherApps && !IntegrationSaveCustomer(updatedCustomer, out Message) && !saveIfTimeAdminHasError)
                    {
                        if (!Message.IsEmpty())
                        {
                            Message = "\n" + Message;
                        }
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera kunden." + Message, "IntegrationSaveCustomer error.");
                    }

                    // Directory work happens only when CustomerNo is set, an original Customer
                    // exists and the number differs from the original's.
                    if ((!string.IsNullOrEmpty(updatedCustomer.CustomerNo)) && ((updatedCustomer.OriginalBusinessObject as Customer) != null) && (!updatedCustomer.CustomerNo.Equals((updatedCustomer.OriginalBusinessObject as Customer).CustomerNo)))
                    {
                        // Ändring av kundnr
                        bool directoryError = true;
                        bool orgDirectoryExists;

                        try
                        {

                            oldDocumentDirectory = ServerBLLObject.SessionData.DataDirectoryInfo.GetCustomerDirectory((updatedCustomer.OriginalBusinessObject as Customer).CustomerNo, false);
                            newDocumentDirectory = ServerBLLObject.SessionData.DataDirectoryInfo.GetCustomerDirectory(updatedCustomer.CustomerNo, false);

                            // An existing directory for the new number stops the update, so no
                            // data directory is ever merged into another customer's.
                            if (Directory.Exists(newDocumentDirectory))
                            {
                                return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara kund:\r\nDet finns redan en datakatalog med valt kundnummer.", string.Empty);
                            }

                            orgDirectoryExists = Directory.Exists(oldDocumentDirectory);

                            // An existing old directory is renamed. When there is none, the
                            // directory for the new number is created instead and must exist
                            // afterwards.
                            if (orgDirectoryExists)
                            {
                                directoryError = !DirectoryUtil.RenameDirectory(oldDocumentDirectory, newDocumentDirectory);
                            }
                            else
                            {
                                ServerBLLObject.SessionData.DataDirectoryInfo.GetCustomerDirectory(updatedCustomer.CustomerNo, true);
                                directoryError = !Directory.Exists(newDocumentDirectory);
                            }
                        }
                        catch
                        {
                            // Any exception while resolving, renaming or creating paths is treated
                            // as a directory failure and the update is refused.
                            directoryError = true;
                        }

                        if (directoryError)
                        {
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara kund:\r\nDatakatalogen gick inte att skapa.", string.Empty);
                        }

                        // Always true at this point, because every error path above has already
                        // returned.
                        customerDocumentDirectoryUpdateRequired = !directoryError;
                    }

                    CommonParams theCommonParams = new CommonParams(this);

                    using (TransactionScope ts = TransactionUtil.CreateSQLTransaction(theCommonParams.SqlConnection))
                    {
                        // A failed data-layer update is turned into an exception so control jumps
                        // to the catch, the scope is disposed without Complete and the directory
                        // rename is undone.
                        OpStatus updateCustomerOpStatus = _dataAccess.UpdateCustomer(theCommonParams, updatedCustomer);

                        if (!updateCustomerOpStatus.IsOK)
                        {
                            throw new Exception(updateCustomerOpStatus.ErrorText);
                        }

                        // Runs inside the transaction, after the row update and before user
                        // fields, and only marks task notices dirty when the change requires it.
                        HandleTaskNotices(updatedCustomer, (updatedCustomer.OriginalBusinessObject as Customer));

                        if (updatedCustomer.MissionSelections != null)
                        {
                            // Ta bort person-deklarationsinformation för fysiska personer-kund som inte ska göra deklaration
                            if (!updatedCustomer.MissionSelections.IncomeTaxes.HasMission)
                            {
                                // Customers that no longer have an income-tax mission lose their
                                // person income-tax references in the same transaction.
                                ServerBLLObject.Persons.RemoveIncomeTaxReference(updatedCustomer.CustomerId);
                            }
                        }

                        // User fields are skipped during database conversion. Outside it, a failed
                        // save throws so the whole customer update rolls back.
                        if (!ServerBLLObject.SessionData.IsDuringConvertDatabase)
                        {
                            if (updatedCustomer.UserFields != null && !ServerBLLObject.UserFields.Save(
                                updatedCustomer.UserFields, (updatedCustomer.OriginalBusinessObject as Customer).UserFields,
                                UserFieldDefinition.FieldSetEnum.Customer, updatedCustomer.CustomerId))
                            {
                                throw new Exception("Error saving customer user fields.");
                            }
                        }

                        if (ts != null)
                        {
                            ts.Complete();
                        }
                    }
                }
                catch (Exception e)
                {
                    // The rename is reversed only when it evidently took place: the old directory
                    // is gone, the new one exists and each path ends with its own customer number.
                    // This also moves a directory that was newly created for the new number back
                    // to the old name.
                    if (customerDocumentDirectoryUpdateRequired && !string.IsNullOrEmpty(oldDocumentDirectory) && !string.IsNullOrEmpty(newDocumentDirectory) &&
                        !Directory.Exists(oldDocumentDirectory) && Directory.Exists(newDocumentDirectory) && newDocumentDirectory.EndsWith(updatedCustomer.CustomerNo) && oldDocumentDirectory.EndsWith((updatedCustomer.OriginalBusinessObject as Customer).CustomerNo))
                    {
                        DirectoryUtil.RenameDirectory(newDocumentDirectory, oldDocumentDirectory); // Ändringen av kundnr ska inte göras.
                    }

                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera kunden.", "Exception: " + e.ToString());
                }

                return new OpStatus(updatedCustomer.DisplayName + " har uppdaterats i kundregistret.");
            }

            /// <summary>
            /// Flags the bureau's task notices for recalculation whenever the comparison reports
            /// that responsible users or participants relevant to them changed.
            /// </summary>
            private void HandleTaskNotices(Customer updatedCustomer, Customer oriCustomer)
            {
                if (!this.CheckTaskNoticesDependentsNotAffected(updatedCustomer, oriCustomer))
                {
                    ServerBLLObject.Galbemex_BureauAppSettings.SetTaskNoticeDirty();
                }
            }

            /// <summary>
            /// Returns true only when, for each mission type with a selected task notice, the set
            /// of responsible and participant users is unchanged or differs only by users whose
            /// membership check returns false. Missing mission selections on either side return
            /// false, so the notices are recalculated.
            /// </summary>
            private bool CheckTaskNoticesDependentsNotAffected(Customer customerToSave, Customer oriCustomer)
            {
                if (customerToSave.MissionSelections == null || oriCustomer.MissionSelections == null)
                {
                    return false;
                }

                MissionEnum[] missionTypes = new MissionEnum[] 
                {
                    MissionEnum.Accounting,
                    MissionEnum.Salaries,
                    MissionEnum.IncomeTaxes
                };

                // Only Accounting, Salaries and IncomeTaxes are compared; task-notice flags on the
                // updated customer decide which of them matter.
                for (int i = 0; i < missionTypes.Length; i++)
                {
                    MissionEnum missionType = missionTypes[i];
                    if(this.IsTaskNoticeForMissionSelected(customerToSave, missionType))
                    {
                        // The first mission info of this type with HasMission set is used; when
                        // none has the mission, the value is null and its user list is empty.
                        var updCmi = customerToSave.MissionSelections.MissionInfoList.Where(cmi => cmi.MissionEnum == missionType && cmi.HasMission).FirstOrDefault();
                        var oriCmi = oriCustomer.MissionSelections.MissionInfoList.Where(cmi => cmi.MissionEnum == missionType && cmi.HasMission).FirstOrDefault();
                        // An inactive customer counts as having no mission, so an activation or
                        // deactivation shows up as a change of the full user list.
                        if (customerToSave.CustomerStatus != Customer.CustomerStatusEnum.Active)
                        {
                            updCmi = null;
                        }
                        if (oriCustomer.CustomerStatus != Customer.CustomerStatusEnum.Active)
                        {
                            oriCmi = null;
                        }
                        if(!this.CompareMissionResponsibleAndParticipantsForTaskNotices(updCmi, oriCmi))
                        {
                            // The first mission type with a relevant change ends the loop early.
                            return false; //task notice dependents was affected, need recalculation
                        }
                    }
                }
                
                return true;
            }

            /// <summary>
            /// Maps each mission type to its pair of task-notice flags; a mission type not listed
            /// here never has task notices.
            /// </summary>
            private bool IsTaskNoticeForMissionSelected(Customer customer, MissionEnum missionType)
            {
                switch (missionType)
                {
                    case MissionEnum.Accounting:
                        return (customer.TaskNoticeVATReturns || customer.TaskNoticePeriodicSummary);
                    case MissionEnum.Salaries:
                        return (customer.TaskNoticeEmployerContributions || customer.TaskNoticeStatementOfIncome);
                    case MissionEnum.IncomeTaxes:
                        return (customer.TaskNoticeIncomeTax || customer.TaskNoticeExciseTax);
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Compares the two user-id lists by symmetric difference. Example: responsible A
            /// replaced by B gives {B} plus {A}, and if CheckIfFARSRFMembershipExists returns true
            /// for those ids the result is false. An empty difference always yields true.
            /// </summary>
            private bool CompareMissionResponsibleAndParticipantsForTaskNotices(CustomerMissionSelections.CustomerMissionInfo updCmi, CustomerMissionSelections.CustomerMissionInfo oriCmi)
            {
                List<Guid> updParList = this.BuildProgramUserIdListWithResponsibleAndParticipants(updCmi);
                List<Guid> oriParList = this.BuildProgramUserIdListWithResponsibleAndParticipants(oriCmi);

                // Except works on distinct values, so a user listed twice or only reordered does
                // not count as a change.
                IEnumerable<Guid> missingParIdList = (updParList.Except(oriParList)).Concat(oriParList.Except(updParList));
                if (missingParIdList.Count() > 0)
                {
                    //new or have changed responsible/participants
                    if (ServerBLLObject.ProgramUsers.CheckIfFARSRFMembershipExists(missingParIdList))
                    {
                        return false; //have missing FARSRF membershipinfo
                    }
                }
                return true;
            }

            /// <summary>
            /// Collects the responsible user, when one is set, plus all participants unless the
            /// bureau has NoParticipantCheck enabled. A null mission info gives an empty list,
            /// which the caller uses for inactive customers and missing missions.
            /// </summary>
            private List<Guid> BuildProgramUserIdListWithResponsibleAndParticipants(CustomerMissionSelections.CustomerMissionInfo customerMissionInfo)
            {
                List<Guid> parProgramUserIdList = new List<Guid>();
                if (customerMissionInfo != null)
                {
                    if (!customerMissionInfo.IsResponsibleMissing)
                    {
                        parProgramUserIdList.Add(customerMissionInfo.Responsible.ProgramUserId);
                    }

                    if (!ServerBLLObject.SessionData.Bureau.NoParticipantCheck)
                    {
                        // Concat keeps any duplicate of the responsible user among participants;
                        // the later Except comparison ignores such duplicates.
                        parProgramUserIdList = parProgramUserIdList.Concat(customerMissionInfo.Participants.Select(p => p.ProgramUserId)).ToList();
                    }
                }
                return parProgramUserIdList;
            }

            /// <summary>
            /// Saves person user fields for each updated CustomerPerson, pairing it with the
            /// original entry that has the same PersonId. An updated person without a match, or any
            /// person when origList is null, is saved against a null original. A null updatedList
            /// saves nothing.
            /// </summary>
            private void SaveCustomerPersonUserFields(List<CustomerPerson> updatedList, List<CustomerPerson> origList)
            {
                if (updatedList != null)
                {
                    foreach (CustomerPerson updatedCustomerPerson in updatedList)
                    {
                        bool orgObjectFound = false;

                        if (origList != null)
                        {
                            foreach (CustomerPerson origCustomerPerson in origList)
                            {
                                if (updatedCustomerPerson.PersonId.Equals(origCustomerPerson.PersonId))
                                {
                                    this.ServerBLLObject.UserFields.Save(
                                        updatedCustomerPerson.UserFields, origCustomerPerson.UserFields,
                                        UserFieldDefinition.FieldSetEnum.Person, updatedCustomerPerson.PersonId);
                                    orgObjectFound = true;
                                    break;
                                }
                            }
                        }

                        // New CustomerPerson possible when the customer is created and then saved by the
                        // user for the first time.
                        if (!orgObjectFound)
                        {
                            this.ServerBLLObject.UserFields.Save(
                                updatedCustomerPerson.UserFields, null,
                                UserFieldDefinition.FieldSetEnum.Person, updatedCustomerPerson.PersonId);
                        }
                    }
                }
            }

            /// <summary>
            /// Integration failures block the insert in this overload.
            /// </summary>
            public OpStatus Insert(Customer newCustomer, out Guid newUniqueId)
            {
                return this.Insert(newCustomer, out newUniqueId, false);
            }

            /// <summary>
            /// Creates the customer in the order adjust, validate, integration, document directory,
            /// then database insert and user fields inside one transaction. newUniqueId is
            /// Guid.Empty on every failure path and the new CustomerId on success. If the
            /// transaction part throws, the catch deletes the directory that was prepared for this
            /// customer number.
            /// </summary>
            public OpStatus Insert(Customer newCustomer, out Guid newUniqueId, bool saveIfTimeAdminHasError)
            {
                string result;
                string customerDocumentDirectory = string.Empty;

                try
                {
                    newCustomer.AdjustBeforeSave(this.ServerBLLObject);

                    // As in Update, only a failed Validate combined with HasError rejects the
                    // customer.
                    if (!newCustomer.Validate(this.ServerBLLObject) && newCustomer.HasError)
                    {
                        newUniqueId = System.Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa kund:\r\n" + newCustomer.GetErrorTexts(), string.Empty);
                    }

                    string Message;

                    // With saveIfTimeAdminHasError true the integration result is ignored,
                    // although the integration call itself still happens.
                    if (newCustomer.IntegrateWithOtherApps && !IntegrationSaveCustomer(newCustomer, out Message) && !saveIfTimeAdminHasError)
                    {
                        newUniqueId = System.Guid.Empty;
                        if (!Message.IsEmpty())
                        {
                            Message = "\n" + Message;
                        }
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att uppdatera kunden." + Message, "IntegrationSaveCustomer error");
                    }

                    bool directoryError = false;

                    try
                    {
                        customerDocumentDirectory = ServerBLLObject.SessionData.DataDirectoryInfo.GetCustomerDirectory(newCustomer.CustomerNo, false);

                        // The value from this second call, made without the false argument, is the
                        // one kept; an empty path or any exception rejects the insert before the
                        // database is touched.
                        customerDocumentDirectory = ServerBLLObject.SessionData.DataDirectoryInfo.GetCustomerDirectory(newCustomer.CustomerNo);
                        directoryError = customerDocumentDirectory.IsEmpty();
                    }
                    catch
                    {
                        directoryError = true;
                    }

                    if (directoryError)
                    {
                        newUniqueId = System.Guid.Empty;
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa kund:\r\nDatakatalogen gick inte att skapa.", string.Empty);
                    }

                    CommonParams theCommonParams = new CommonParams(this);

                    using (TransactionScope ts = TransactionUtil.CreateSQLTransaction(theCommonParams.SqlConnection))
                    {
                        // A failed insert is turned into an exception so the scope is left without
                        // Complete and the catch removes the prepared directory.
                        OpStatus insertCustomerOpStatus = _dataAccess.InsertCustomer(theCommonParams, newCustomer);

                        if (!insertCustomerOpStatus.IsOK)
                        {
                            throw new Exception(insertCustomerOpStatus.ErrorText);
                        }

                        // Read from newCustomer after the insert, which is where the data layer
                        // leaves the new id.
                        newUniqueId = newCustomer.CustomerId;

                        if (!ServerBLLObject.SessionData.IsDuringConvertDatabase)
                        {
                            // New customers have no original user fields, so null is passed as the
                            // original set.
                            if (newCustomer.UserFields != null && !ServerBLLObject.UserFields.Save(
                                newCustomer.UserFields, null,
                                UserFieldDefinition.FieldSetEnum.Customer, newUniqueId))
                            {
                                throw new Exception("Error saving customer user fields.");
                            }
                        }

                        if (ts != null)
                        {
                            ts.Complete();
                        }
                    }

                    result = newCustomer.DisplayName + " har lagts till i kundregistret.";
                }
                catch (Exception e)
                {
                    newUniqueId = System.Guid.Empty;

                    // The directory is removed only when it exists and its path ends with the new
                    // CustomerNo, so an empty number or an unexpected path leaves disk contents
                    // alone.
                    if (!string.IsNullOrEmpty(newCustomer.CustomerNo) && !string.IsNullOrEmpty(customerDocumentDirectory) &&
                        Directory.Exists(customerDocumentDirectory) && customerDocumentDirectory.EndsWith(newCustomer.CustomerNo)                )
                    {
                        DirectoryUtil.RemoveDirectoriesAndFiles(customerDocumentDirectory); // Att ta bort kunden när fel uppstår.
                    }

                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya kunden.", "Exception: " + e.ToString());
                }

                return new OpStatus(result);
            }

            public void CheckAndUpdateRSVMedia(Customer.RSVMediaEnum RSVMediaDefault)
            {
                // Passes the default media value straight to the data layer, which decides which
                // customers are checked and updated.
                CommonParams theCommonParams = new CommonParams(this);

                _dataAccess.CheckAndUpdateRSVMedia(theCommonParams, RSVMediaDefault);
            }

            internal bool UpdateStandardAccountingApplication(Guid customerId, ApplEnum applEnum)
            {
                CommonParams theCommonParams = new CommonParams(this);

                // Thin forwarder; the boolean result comes directly from the data layer.
                return _dataAccess.UpdateStandardAccountingApplication(theCommonParams, customerId, applEnum);
            }

            internal bool UpdateStandardSalariesApplication(Guid customerId, ApplEnum applEnum)
            {
                CommonParams theCommonParams = new CommonParams(this);

                // Same pattern as the accounting variant, for the salaries application.
                return _dataAccess.UpdateStandardSalariesApplication(theCommonParams, customerId, applEnum);
            }

            internal bool UpdateResponsibleProgramUser(Guid customerId, Guid responsibleProgramUserId)
            {
                CommonParams theCommonParams = new CommonParams(this);

                // Changes only the responsible user in the data layer; unlike Update, it does not
                // call HandleTaskNotices.
                return _dataAccess.UpdateResponsibleProgramUser(theCommonParams, customerId, responsibleProgramUserId);
            }

            internal List<ProgramUserWorkItem> GetCustomersFromProgramUserId(Guid programUserId)
            {
                CommonParams theCommonParams = new CommonParams(this);

                // Returns the data layer's work-item list for customers linked to the given
                // program user.
                return _dataAccess.GetCustomersFromProgramUserId(theCommonParams, programUserId);
            }

            #endregion Methods
        }
    }
}
