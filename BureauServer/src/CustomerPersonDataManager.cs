/*
 * Customer-person operations that combine stored customer-person rows with user-defined fields
 * from ServerBLLObject.UserFields. The lookup by customer loads the fields for the whole list in
 * one call, while the lookup by person loads them row by row. The public constructor chains to the
 * injecting one with a default CustomerPersonDataAccess and then stores the ServerBLL, which the
 * user-field calls need. The flag helpers trace and swallow their exceptions, and Delete returns
 * the data layer's status directly.
 */
using System;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using Util.Diagnostics;

namespace BureauServer
{
    public partial class ServerBLL: IServerBLL
    {
        public partial class CustomerPersonDataManager : BLLBase
        {
            /// <summary>
            /// Set once by the injecting constructor; every storage call goes through it.
            /// </summary>
            ICustomerPersonDataAccess _dataAccess;

            public CustomerPersonDataManager(ServerBLL serverBLL)
                : this(new CustomerPersonDataAccess())
            {
                if (serverBLL == null)
                {
                    throw new ArgumentNullException();
                }

                this.ServerBLLObject = serverBLL;
            }


            public CustomerPersonDataManager(ICustomerPersonDataAccess dataAccess)
            {
                if (dataAccess == null)
                {
                    throw  new ArgumentNullException();
                }

                _dataAccess = dataAccess;
            }


            /// <summary>
            /// Indicates whether or not it is ok to delete the specified object.
            /// </summary>
            public bool IsOkToDelete(Guid id)
            {
                // Always permits deletion without checking any stored state.
                return true;
            }

            /// <summary>
            /// Returns a new object with default values.
            /// </summary>
            public CustomerPerson GetNew()
            {
				// A new person gets a fresh list of Person field-set user fields from
				// ServerBLLObject, so ServerBLLObject must be set when this is called.
				return new CustomerPerson() { IsNew = true, UserFields = ServerBLLObject.UserFields.GetNewList(UserFieldDefinition.FieldSetEnum.Person) };
            } // GetNew

            
            /// <summary>
            /// Get all CustoemrPersons for a specified Customer.
            /// </summary>
            public ListOfCustomerPersons GetCustomerPersonsFromCustomerId(Guid customerId)
            {
                ListOfCustomerPersons customerPersons = _dataAccess.GetCustomerPersonsFromCustomerId(new CommonParams(this), customerId);
                // One call fills the user fields for the whole list, keyed by customerId, instead
                // of one call per row as in the lookup by person.
                ServerBLLObject.UserFields.GetCustomerPersonsUserFields(customerId, customerPersons);
                return customerPersons;
			} // CustomerPersonsGetFromCustomerId


			/// <summary>
			/// Get all CustoemrPersons for a specified Person.
			/// </summary>
			public ListOfCustomerPersons GetCustomerPersonsFromPersonId(Guid personId)
			{
				ListOfCustomerPersons customerPersons = _dataAccess.GetCustomerPersonsFromPersonId(new CommonParams(this), personId);
				// Runs one user-field query per row, keyed by that row's PersonId, and replaces
				// the row's UserFields.
				foreach (CustomerPerson cp in customerPersons)
				{
					cp.UserFields = ServerBLLObject.UserFields.GetList(UserFieldDefinition.FieldSetEnum.Person, cp.PersonId);
				}
				return customerPersons;
			} // CustomerPersonsGetFromPersonId

            /// <summary>
            /// Passes customerId and excludeCustomerPersonId to the data layer's RemoveContactFlag;
            /// exceptions are traced and swallowed, so the caller carries on.
            /// </summary>
            private void RemoveContactFlag(CommonParams commonParams, Guid customerId, Guid excludeCustomerPersonId)
            {
                try
                {
                    _dataAccess.RemoveContactFlag(commonParams, customerId, excludeCustomerPersonId);
                }
                catch (Exception exc)
                {
                    Trace.ExceptionWrite("Exception i RemoveContactFlag", exc);
                }
            } // CustomerPersonRemoveContactFlag

            /// <summary>
            /// Passes customerId and excludeCustomerPersonId to the data layer's RemoveChairMan;
            /// exceptions are traced and swallowed, so the caller carries on.
            /// </summary>
            private void RemoveChairMan(CommonParams commonParams, Guid customerId, Guid excludeCustomerPersonId)
            {
                try
                {
                    _dataAccess.RemoveChairMan(commonParams, customerId, excludeCustomerPersonId);
                }
                catch (Exception exc)
                {
                    Trace.ExceptionWrite("Exception i RemoveChairMan", exc);
                }            
            } // CustomerPersonRemoveChairMan

            /// <summary>
            /// Deletes the records for the given CustomerPerson.
            /// </summary>
            public OpStatus Delete(Guid customerPersonId)
            {
                // Returns the data layer's status directly, with no IsOkToDelete check or
                // exception handling here.
                return _dataAccess.DeleteCustomerPerson(new CommonParams(this), customerPersonId);
            } // CustomerPersonDelete
        } // CustomerPersonDataManager
    } // ServerBLL
} // BureauServer
