/*
 * Stores per-customer data for one application, keyed by an ApplEnum program and a customer id.
 * GetCustomerApplicationData returns a single entry and GetCustomerApplicationDataList a list for
 * the same key. Delete takes that key rather than an entry.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICustomerApplicationDataDataAccess
	{
		OpStatus InsertCustomerApplicationData(CommonParams commonParams, CustomerApplicationData customerApplicationData);

		OpStatus DeleteCustomerApplicationData(CommonParams commonParams, ApplEnum program, Guid customerId);

		OpStatus UpdateCustomerApplicationData(CommonParams commonParams, CustomerApplicationData customerApplicationData);

		CustomerApplicationData GetCustomerApplicationData(CommonParams commonParams, ApplEnum program, Guid customerId);

		List<CustomerApplicationData> GetCustomerApplicationDataList(CommonParams commonParams, ApplEnum program, Guid customerId);
	}
}
