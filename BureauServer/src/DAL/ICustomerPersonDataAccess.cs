/*
 * Manages customer person entries, read from either side by customer id or by person id. Updates
 * come as a single entry or as original and updated lists together. Inserts come as a list or
 * through the batch methods.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICustomerPersonDataAccess
	{
		ListOfCustomerPersons GetCustomerPersonsFromCustomerId(CommonParams commonParams, Guid customerId);

		ListOfCustomerPersons GetCustomerPersonsFromPersonId(CommonParams commonParams, Guid personId);

		void RemoveContactFlag(CommonParams commonParams, Guid customerId, Guid excludeCustomerPersonId);

		void RemoveChairMan(CommonParams commonParams, Guid customerId, Guid excludeCustomerPersonId);

		OpStatus DeleteCustomerPerson(CommonParams commonParams, Guid customerPersonId);

		OpStatus UpdateCustomerPerson(CommonParams commonParams, CustomerPerson updatedCustomerPerson);

		/// <summary>
		/// Receives the original and updated lists together, the same pair of inputs that
		/// BusinessObjectHelper.CompareLists takes.
		/// </summary>
		OpStatus UpdateCustomerPersons(CommonParams commonParams, List<CustomerPerson> originalCustomerPersons, List<CustomerPerson> updatedCustomerPersons);

		OpStatus InsertCustomerPersons(CommonParams commonParams, List<CustomerPerson> newCustomerPersons);

		void StartBatch();

		void BatchInsertCustomerPerson(CustomerPerson newCustomerPerson);

		OpStatus CommitBatch(CommonParams commonParams);
	}
}
