/*
 * Validates and saves customer persons, the records that tie a person to a customer, either one at
 * a time or as lists, through _dataAccess. Each save path calls AdjustBeforeSave and then Validate
 * on every object. It rejects an object only when Validate fails and HasError is set, and then
 * returns an Unknown OpStatus with Swedish text rather than throwing. Update keeps one main
 * contact and one chairman per customer by clearing those flags on the customer's other persons
 * inside one SQL transaction, while the list methods reject lists that hold more than one of
 * either. Single inserts run StartBatch, BatchInsert and CommitBatch in that order, and
 * BatchInsert creates or updates the underlying person first.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using Util.DataTypeExtension;

using BureauInterop = BureauServer.BusinessObjects;
using Util.Transactions;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class CustomerPersonDataManager : BLLBase
        {
            #region Update
            /// <summary>
            /// Saves an edited customer person and returns the data layer's status; a validation
            /// failure returns before any transaction is opened. The rejection needs both Validate
            /// to return false and HasError to be true, so a false Validate with no recorded error
            /// still goes on to save.
            /// </summary>
            public OpStatus Update(CustomerPerson updatedCustomerPerson) 
             {
                CommonParams commonParams;
                OpStatus status;

                // Adjust data before check
                updatedCustomerPerson.AdjustBeforeSave(ServerBLLObject);

                // Checking relations etc
                if (!updatedCustomerPerson.Validate(ServerBLLObject) && updatedCustomerPerson.HasError)
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara kundkontakt:\r\n" + updatedCustomerPerson.GetErrorTexts(), String.Empty);

                // Built only after validation has passed; its SqlConnection is the one the
                // transaction below is created on, and the flag-clearing calls use these
                // parameters.
                commonParams = new CommonParams(this);

                // Handle main contact and chairman in BLL, only one of each.
                using (var tr = Util.Transactions.TransactionUtil.CreateSQLTransaction(commonParams.SqlConnection))
                {
                    // Only one main contact per customer: when this person is marked as contact,
                    // the flag is removed from the customer's other persons, found by excluding
                    // this CustomerPersonId, before this row is written.
                    if (updatedCustomerPerson.Contact)
                        RemoveContactFlag(commonParams, updatedCustomerPerson.CustomerId, updatedCustomerPerson.CustomerPersonId);

                    // Same rule for the chairman post; without this step a customer could hold two
                    // chairmen after the save.
                    if (updatedCustomerPerson.Post == CustomerPerson.PostEnum.ChairMan)
                        RemoveChairMan(commonParams, updatedCustomerPerson.CustomerId, updatedCustomerPerson.CustomerPersonId);

                    // This status decides both whether user fields are saved and whether the
                    // transaction is completed.
                    status = _dataAccess.UpdateCustomerPerson(new CommonParams(this), updatedCustomerPerson);

                    // User fields are skipped during a database conversion and when the object
                    // carries none; the original object's user fields are passed next to the
                    // edited ones, keyed by PersonId rather than CustomerPersonId.
                    if (status.IsOK && !ServerBLLObject.SessionData.IsDuringConvertDatabase && updatedCustomerPerson.UserFields != null)
                        ServerBLLObject.UserFields.Save(updatedCustomerPerson.UserFields, (updatedCustomerPerson.OriginalBusinessObject as CustomerPerson).UserFields, UserFieldDefinition.FieldSetEnum.Person, updatedCustomerPerson.PersonId);

                    // CreateSQLTransaction may return null, and then there is no scope to
                    // complete; when status is not OK, Complete is not called before the using
                    // block disposes the scope, so the flag removals share the failed update's
                    // outcome.
                    if (tr != null && status.IsOK)
                        tr.Complete();
                }

                return status;
            }

            /// <summary>
            /// Special method for updating multiple customerpersons at the same time. 
            /// </summary>
            public OpStatus UpdateCustomerPersons(CommonParams commonParams, List<CustomerPerson> originalCustomerPersons, List<CustomerPerson> updatedCustomerPersons)
            {
                // Gathers every problem across the whole list, joined with CRLF by AppendToResult,
                // so the caller gets all errors in one status instead of only the first.
                string errorText = String.Empty;
                int contactCount, chairmanCount;
                
                // Sanity checking
                foreach (CustomerPerson cp in updatedCustomerPersons)
                {
                    // Each object is adjusted and validated in place, so the list handed to the
                    // data layer is the adjusted one.
                    cp.AdjustBeforeSave(commonParams.DataManager.ServerBLLObject);

                     // Checking relations etc
                    if (!cp.Validate(commonParams.DataManager.ServerBLLObject) && cp.HasError)
                        errorText = errorText.AppendToResult(cp.GetErrorTexts(), "\r\n");
                }

                // Check for only one contactPerson and ChairMan
                contactCount = 0;
                // Unlike Update, uniqueness is checked only within the given list; nothing here
                // clears flags on persons outside it.
                chairmanCount = 0;

                foreach (CustomerPerson cp in updatedCustomerPersons)
                {
                    if (cp.Contact)
                        contactCount++;

                    if (cp.Post == CustomerPerson.PostEnum.ChairMan)
                        chairmanCount++;
                }

                // Example: three persons with Contact set on two of them give contactCount 2,
                // which appends the main-contact message; one or none passes.
                if (contactCount > 1)
                    errorText = errorText.AppendToResult("Det får inte finnas mer än en huvudkontaktperson.", "\r\n");

                if (chairmanCount > 1)
                    errorText = errorText.AppendToResult("Det får inte finnas mer än en styrelseordförande.", "\r\n");
                
                // Any validation or count error stops before the data layer is called, so no row
                // in the list is saved.
                if (!errorText.IsEmpty())
                     return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara kundkontakter:\r\n" + errorText, String.Empty);

                // Save data
                return _dataAccess.UpdateCustomerPersons(commonParams, originalCustomerPersons, updatedCustomerPersons); ;
            }

            /// <summary>
            /// Mirrors UpdateCustomerPersons for new rows: the same adjust, validate and
            /// one-contact/one-chairman checks, then a single InsertCustomerPersons call; no ids
            /// are assigned and no persons are created in this method.
            /// </summary>
            public OpStatus InsertCustomerPersons(CommonParams commonParams, List<BureauServer.BusinessObjects.CustomerPerson> newCustomerPersons)
            {
                string errorText = String.Empty;
                int contactCount, chairmanCount;

                // Sanity checking
                foreach (CustomerPerson cp in newCustomerPersons )
                {
                    cp.AdjustBeforeSave(commonParams.DataManager.ServerBLLObject);

                     // Checking relations etc
                    if (!cp.Validate(commonParams.DataManager.ServerBLLObject) && cp.HasError)
                        errorText = errorText.AppendToResult(cp.GetErrorTexts(), "\r\n");
                }

                // Check for only one contactPerson and ChairMen
                contactCount = 0;
                chairmanCount = 0;

                foreach (CustomerPerson cp in newCustomerPersons)
                {
                    if (cp.Contact)
                        contactCount++;

                    if (cp.Post == CustomerPerson.PostEnum.ChairMan)
                        chairmanCount++;
                }

                if (contactCount > 1)
                    errorText = errorText.AppendToResult("Det får inte finnas mer än en huvudkontaktperson.", "\r\n");

                if (chairmanCount > 1)
                    errorText = errorText.AppendToResult("Det får inte finnas mer än en styrelseordförande.", "\r\n");

                // An empty errorText means every object passed and both counts are at most one.
                if (!errorText.IsEmpty())
                     return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara kundkontakter:\r\n" + errorText, String.Empty);

                // Save data
                return _dataAccess.InsertCustomerPersons(commonParams, newCustomerPersons);
            }
            #endregion
                
            /// <summary>
            /// Inserts one customer person as a complete batch inside an SQL transaction and
            /// reports the ids created. The out ids start as Guid.Empty so every return path has
            /// them assigned; after BatchInsert succeeds they keep its values even if CommitBatch
            /// then fails.
            /// </summary>
            public OpStatus Insert(CustomerPerson newCustomerPerson, out Guid newUniqueId, out Guid newPersonId)
            {
                string userMsg;
                
                newUniqueId = Guid.Empty;
                newPersonId = Guid.Empty;

                try
                {
                    // Handle transactions
                    using (var tr = Util.Transactions.TransactionUtil.CreateSQLTransaction(new CommonParams(this).SqlConnection))
                    {
                        // StartBatch, BatchInsert and CommitBatch must run in this order on this
                        // manager.
                        StartBatch();

                        OpStatus status = BatchInsert(newCustomerPerson , out newUniqueId, out newPersonId);

                        // Returning from inside the using block skips tr.Complete for this scope.
                        if (!status.IsOK)
                            return status;

                        status = CommitBatch();

                        if (!status.IsOK)
                            return status;

                        // A null transaction means none was created; the batch still ran, only no
                        // scope is completed.
                        if (tr != null)
                            tr.Complete();
                    }

                    userMsg = "Kundkontakten har sparats.";
                }
                catch (Exception ex)
                {
                    // Exceptions from any step, including creating the transaction, become an
                    // Unknown status with the exception text as technical detail.
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya kundkontaktposten.", "Exception: " + ex.ToString());
                }

                return new OpStatus(userMsg);
            }

            /// <summary>
            /// Call before one or more BatchInsert calls, and follow them with CommitBatch.
            /// </summary>
            public void StartBatch()
            {
                _dataAccess.StartBatch();
            }

            public OpStatus CommitBatch()
            {
                // A fresh CommonParams is built from this manager for each commit.
                return _dataAccess.CommitBatch(new CommonParams(this));
            }

            /// <summary>
            /// Validates one customer person and adds it to the current batch, first inserting or
            /// updating its person; the caller must call StartBatch before and CommitBatch after.
            /// Every failure path sets both out ids to Guid.Empty and returns an Unknown status
            /// instead of throwing.
            /// </summary>
            public OpStatus BatchInsert(CustomerPerson newCustomerPerson, out Guid newUniqueId, out Guid newPersonId)
            {
                string userMsg;
                
                try
                {
                    // Adjust data before check
                    newCustomerPerson.AdjustBeforeSave(ServerBLLObject);

                    // Checking relations etc
                    if (!newCustomerPerson.Validate(ServerBLLObject) && newCustomerPerson.HasError)
                    {
                        newUniqueId = Guid.Empty;
                        newPersonId = Guid.Empty; 
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa kundkontaktpost:\r\n" + newCustomerPerson.GetErrorTexts(), String.Empty);                        
                    }

                    // A caller-supplied id is kept; only Guid.Empty is replaced with a new Guid,
                    // so newUniqueId on success is the id that was batched.
                    if (newCustomerPerson.CustomerPersonId.Equals(Guid.Empty))
                        newCustomerPerson.CustomerPersonId = Guid.NewGuid();

                    // Insert new person if needed.
                    if (newCustomerPerson.PersonId.Equals(Guid.Empty))
                    {
                        // A new person always gets the session's bureau id, so callers cannot pick
                        // the bureau for persons created here.
                        newCustomerPerson.BureauId = ServerBLLObject.SessionData.Bureau.BureauId;
                        // Assigned before Persons.Insert so that the customer person row batched
                        // below references the same PersonId.
                        newCustomerPerson.PersonId = Guid.NewGuid();

                        // Persons.Insert receives the customer person object itself; the
                        // newPersonId it returns is overwritten at the end from
                        // newCustomerPerson.PersonId.
                        if (!ServerBLLObject.Persons.Insert(newCustomerPerson, out newPersonId).IsOK)
                        {
                            newUniqueId = Guid.Empty;
                            newPersonId = Guid.Empty; 
                            return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid skapa kontaktpost:\r\n" + newCustomerPerson.GetErrorTexts(), String.Empty);                        
                        }
                        
                        // The new person is inserted in the database, but the person is not persisted to the customerperson instance.
                        // continue insterting the new customerPerson
                    }
                    else
                        if (newCustomerPerson.OriginalBusinessObject != null)
                        {
                            // An existing person is updated only when an original object is
                            // present; with no original, the person row is left untouched and only
                            // the customer person is batched.
                            if (!ServerBLLObject.Persons.Update(newCustomerPerson).IsOK)
                            {
                                newUniqueId = Guid.Empty;
                                newPersonId = Guid.Empty; 
                                return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid spara kontaktpost:\r\n" + newCustomerPerson.GetErrorTexts(), String.Empty);                        
                            }
                        }
                    
                    // Reached only after the person step succeeded, so a failed person insert or
                    // update never reaches the customer person batch.
                    _dataAccess.BatchInsertCustomerPerson(newCustomerPerson);

                    // Read back from the object, which by now holds any generated CustomerPersonId
                    // and PersonId.
                    newUniqueId = newCustomerPerson.CustomerPersonId;
                    newPersonId = newCustomerPerson.PersonId;

                    userMsg = "Kundkontakt har lagts till i kundkontaktregistret.";
                }
                catch (Exception ex)
                {
                    newUniqueId = Guid.Empty;
                    newPersonId = Guid.Empty; 
                    // Exceptions become a failed status, so callers such as Insert see the error
                    // through status.IsOK.
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att spara den nya kundkontaktposten.", "Exception: " + ex.ToString());
                }

                return new OpStatus(userMsg);
            }
        }
    }
}
