/*
 * Reads and deletes check-outs. GetCustomerCheckOuts filters by customer, mission and program user
 * together, and deletions go by customer, returning OpStatus, or by single id, returning bool.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICheckOutDataAccess
	{
		List<CheckOut> GetCustomerCheckOuts(CommonParams commonParams, Guid customerId, Guid missionId, Guid programUserId);

		bool HasLocalMissionData(CommonParams commonParams, Guid programUserId);

		OpStatus DeleteCheckOutsByCustomer(CommonParams commonParams, Guid customerId);

		bool Delete(CommonParams commonParams, Guid checkOutId);
	}
}
