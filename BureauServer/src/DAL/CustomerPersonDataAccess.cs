/*
 * Manages CustomerPersons link rows, each tying a customer to a person kept in the Persons table.
 * Saves go through the server's Persons object first, so a new person has an id before its link
 * row is written. UpdateCustomerPersons reconciles an original and an edited list by
 * CustomerPersonId, and two helpers clear the contact flag or chairman post on a customer's other
 * links.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Util.Diagnostics;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;

namespace BureauServer.DAL
{
    public class CustomerPersonDataAccess : DataAccessBase, ICustomerPersonDataAccess
    {
        /// <summary>
        /// Links waiting for CommitBatch; null until StartBatch or the first queued link creates
        /// it, and replaced by an empty list after each successful commit.
        /// </summary>
        List<BusinessObject> NewCustomerPersons { get; set; }

        #region ICustomerPersonDataAccess Members

        public ListOfCustomerPersons GetCustomerPersonsFromCustomerId(CommonParams commonParams, Guid customerId)
        {
            try
            {
                // Create list to store results.
                ListOfCustomerPersons customerPersons = new ListOfCustomerPersons();

                // Build SQL statement.
                string sql =
                    "SELECT P.*, CP.* FROM CustomerPersons AS CP \n" +
                    "JOIN Persons AS P ON CP.PersonId = P.PersonId \n" +
                    "WHERE \n" +
                    "CP.CustomerId = {0} \n".Args(customerId.ToStringSQL()) +
                    "ORDER BY P.LastName, P.FirstName \n";

                // The first callback sets the list's capacity from the row count; the second
                // creates a CustomerPerson, appends it and hands it back to be filled, so each
                // joined row yields one object carrying both person and link columns, in last-name
                // then first-name order.
                GetDataRows(commonParams.SqlConnection, "CustomerPersons", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        customerPersons.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(string table)
                    {
                        CustomerPerson customer_person = new CustomerPerson();
                        customerPersons.Add(customer_person);
                        return customer_person;
                    });

                // User fields are attached only in this customer-based read;
                // GetCustomerPersonsFromPersonId returns its objects without them.
                commonParams.DataManager.ServerBLLObject.UserFields.GetCustomerPersonsUserFields(customerId, customerPersons);

                return customerPersons;
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns every link of one person across customers from CustomerPersons alone: no Persons
        /// join, no user fields and no ORDER BY, so only the link columns are filled.
        /// </summary>
        public ListOfCustomerPersons GetCustomerPersonsFromPersonId(CommonParams commonParams, Guid personId)
        {
            try
            {
                // Create list to store results.
                ListOfCustomerPersons customerPersons = new ListOfCustomerPersons();

                // Build SQL statement.
                string sql =
                    "SELECT * FROM CustomerPersons \n" +
                    "WHERE \n" +
                    "PersonId = {0} \n".Args(personId.ToStringSQL());

                GetDataRows(commonParams.SqlConnection, "CustomerPersons", sql,
                    delegate(int noOfMainEntriesToAllocate)
                    {
                        customerPersons.Capacity = noOfMainEntriesToAllocate;
                    },
                    delegate(string table)
                    {
                        CustomerPerson customer_person = new CustomerPerson();
                        customerPersons.Add(customer_person);
                        return customer_person;
                    });

                return customerPersons;
            }
            catch (Exception e)
            {
                HandleDataAccessException(e);
                throw e;
            }
        }

        public OpStatus DeleteCustomerPerson(CommonParams commonParams, Guid customerPersonId)
        {
            // Build sql statement
            string sql =
                "DELETE CustomerPersons \n" +
                "WHERE \n" +
                "CustomerPersonId = {0} \n".Args(customerPersonId.ToStringSQL());
            // Only the link row is removed and the person stays in Persons; on success Delete's
            // status is replaced by the contact-removed message.
            OpStatus status = Delete(commonParams.SqlConnection, sql);
            if (status.IsOK)
                status = new OpStatus("Kundkontakten har tagits bort från kontaktpersonsregistret.");
            return status;
        }

        public OpStatus UpdateCustomerPerson(CommonParams commonParams, CustomerPerson customerPerson)
        {
            OpStatus status = new OpStatus();
            // The item must have been prepared for editing by setting OriginalBusinessObject;
            // without it nothing is written and an Unknown error comes back.
            if (customerPerson.OriginalBusinessObject == null)
                return new OpStatus(OpStatus.eErrorCode.Unknown, "Kundkontakten ej förberedd för redigering.");

            // Add/update in Persons table.
            status = UpdateRecord(commonParams.SqlConnection, "Persons", "PersonId", customerPerson.PersonId, customerPerson);
            // The link row is updated only after the Persons update succeeded; if this second
            // write fails, the Persons change has already been made.
            if (status.IsOK)
                // Update CustomerPersons table.
                status = UpdateRecord(commonParams.SqlConnection, "CustomerPersons", "CustomerPersonId", customerPerson);
            return status;
        }

        /// <summary>
        /// Works in two passes, each a nested scan: with 10 originals and 12 edited items each pass
        /// makes up to 120 comparisons. Deletions run first, then inserts and updates, and the
        /// first failure returns at once, leaving earlier changes, the deletions included, in
        /// place.
        /// </summary>
        public OpStatus UpdateCustomerPersons(CommonParams commonParams, List<CustomerPerson> originalCustomerPersons, List<CustomerPerson> updatedCustomerPersons)
        {
            OpStatus status = new OpStatus();
            Boolean found;
            StringBuilder sql = new StringBuilder();

            // Find any persons that have been removed.
            foreach (CustomerPerson op in originalCustomerPersons)
            {
                // An original whose id is missing from the edited list gets a DELETE line for its
                // link row; its Persons row is left alone.
                found = false;
                foreach (CustomerPerson np in updatedCustomerPersons)
                {
                    if (op.CustomerPersonId.Equals(np.CustomerPersonId))
                    {
                        found = true;
                        break;
                    }
                }

                // Remove CustomerPersons record from database.
                if (!found)
                    sql = sql.AppendFormat("DELETE CustomerPersons WHERE CustomerPersonId = {0}\n", op.CustomerPersonId.ToStringSQL());
            }
            // All collected DELETE lines go out as one command, so two removed links give two
            // statements separated by a newline; the result is not inspected.
            if (sql.Length > 0)
            {
                // Remove CustomerPersons.
                ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql.ToString());
                sql = new StringBuilder();
            }

            // Find any contact persons that have been added or need to be updated.
            foreach (CustomerPerson np in updatedCustomerPersons)
            {
                found = false;
                foreach (CustomerPerson op in originalCustomerPersons)
                {
                    if (op.CustomerPersonId.Equals(np.CustomerPersonId))
                    {
                        found = true;
                        // The matching original is attached to the edited item, the same
                        // preparation UpdateCustomerPerson demands before it updates.
                        np.OriginalBusinessObject = op;
                        break;
                    }
                }

                // Add new contact person.
                if (!found)
                {
                    // If no PersonId exist, then add Person.
                    if (np.PersonId.Equals(Guid.Empty))
                    {
                        Guid id;
                        // A new link without a person first creates the person, and the id Insert
                        // hands back is stored on the item so the link row inserted below refers
                        // to it.
                        status = commonParams.DataManager.ServerBLLObject.Persons.Insert(np, out id);
                        if (!status.IsOK)
                            return status;
                        np.PersonId = id;
                    }
                    else
                    {
                        // Update Person.
                        np.OriginalBusinessObject = commonParams.DataManager.ServerBLLObject.Persons.Get(np.PersonId);
                        // The original was just reloaded from Persons by id, so this update of an
                        // existing person runs against the stored row rather than anything the
                        // caller attached.
                        status = commonParams.DataManager.ServerBLLObject.Persons.Update(np);
                        if (!status.IsOK)
                            return status;
                    }

                    // Add CustomerPerson record.
                    status = InsertRecord(commonParams.SqlConnection, "CustomerPersons", np);
                    if (!status.IsOK)
                        return status;
                }
                else
                {
                    // Update Person.
                    status = commonParams.DataManager.ServerBLLObject.Persons.Update(np);
                    if (!status.IsOK)
                        return status;

                    // Update CustomerPersons table.
                    status = UpdateRecord(commonParams.SqlConnection, "CustomerPersons", "CustomerPersonId", np);
                    if (!status.IsOK)
                        return status;
                }
            }

            // After full success this is the status of the last write; with an empty edited list
            // it is the default OpStatus created at the start.
            return status;
        }

        /// <summary>
        /// Saves each new link in order, person first and then link row; a failed link insert, or a
        /// failed person insert or update where that failure is checked, stops the loop and leaves
        /// earlier items stored.
        /// </summary>
        public OpStatus InsertCustomerPersons(CommonParams commonParams, List<CustomerPerson> newCustomerPersons)
        {
            OpStatus status = new OpStatus();
            Guid id;
            foreach (CustomerPerson cp in newCustomerPersons)
            {
                // If new person, insert person in Persons table.
                if (cp.PersonId.Equals(Guid.Empty))
                {
                    status = commonParams.DataManager.ServerBLLObject.Persons.Insert(cp, out id);
                    if (!status.IsOK)
                        return status;
                    cp.PersonId = id;
                }
                else // Existing person
                {
                    // An existing person id counts as an edit only when an original is attached;
                    // without one the person is inserted instead.
                    if (cp.OriginalBusinessObject != null)
                    {
                        // Update Person.
                        status = commonParams.DataManager.ServerBLLObject.Persons.Update(cp);
                        if (!status.IsOK)
                            return status;
                    }
                    else
                    {
                        // Insert person in Persons table.
                        status = commonParams.DataManager.ServerBLLObject.Persons.Insert(cp, out id);
                        // A failed Insert here is only written to the trace; cp.PersonId keeps its
                        // value and the link row below is still inserted.
                        if (!status.IsOK)
                            Trace.Write("Persons.Insert in InsertCustomerPersons failed. " + status.ErrorText);
                        else
                            cp.PersonId = id;
                    }
                }

                // Add CustomerPersons record.
                status = InsertRecord(commonParams.SqlConnection, "CustomerPersons", cp);
                if (!status.IsOK)
                    return status;
            }
            // Returns the last link insert's status, or the default OpStatus for an empty list.
            return status;
        }

        public void RemoveContactFlag(CommonParams commonParams, Guid customerId, Guid excludeCustomerPersonId)
        {
            // Either id being Guid.Empty throws ArgumentException before any SQL runs.
            if (customerId.Equals(Guid.Empty) || excludeCustomerPersonId.Equals(Guid.Empty))
                throw new ArgumentException("Felaktig parameter till RemoveContactFlag.");

            // Clears Contact on every other link of the customer, so afterwards at most the
            // excluded link still has it; the Contact<>0 test limits the update to rows that
            // change.
            string sql = "UPDATE CustomerPersons SET Contact=0 WHERE CustomerId={0} AND CustomerPersonId<>{1} AND Contact<>0".Args(customerId.ToStringSQL(), excludeCustomerPersonId.ToStringSQL());
            ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
        }

        public void RemoveChairMan(CommonParams commonParams, Guid customerId, Guid excludeCustomerPersonId)
        {
            if (customerId.Equals(Guid.Empty) || excludeCustomerPersonId.Equals(Guid.Empty))
                throw new ArgumentException("Felaktig parameter till RemoveChairMan.");

            // Same pattern for the chairman post: other links of the customer holding ChairMan are
            // set to NoPost, both written as Int16 values, and links with any other post are
            // untouched.
            string sql = "UPDATE CustomerPersons SET Post={0} WHERE CustomerId={1} AND CustomerPersonId<>{2} AND Post={3}".Args((Int16)CustomerPerson.PostEnum.NoPost, customerId.ToStringSQL(), excludeCustomerPersonId.ToStringSQL(), (Int16)CustomerPerson.PostEnum.ChairMan);
            ServerBLL.ExecuteSQL(commonParams.SqlConnection, sql);
        }

        public void StartBatch()
        {
            NewCustomerPersons = new List<BusinessObject>();
        }

        public void BatchInsertCustomerPerson(CustomerPerson newCustomerPerson)
        {
            if (NewCustomerPersons == null)
                StartBatch();

            // Add new Customer to list.
            NewCustomerPersons.Add(newCustomerPerson);
        }

        public OpStatus CommitBatch(CommonParams commonParams)
        {
            // A failed commit keeps the queue for a later CommitBatch; success starts an empty
            // batch.
            OpStatus status = CommitBatchInsert(commonParams.SqlConnection, "CustomerPersons", NewCustomerPersons);
            if (status.IsOK)
            {
                StartBatch();
            }
            return status;
        }

        #endregion
    }
}
