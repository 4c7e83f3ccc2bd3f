/*
 * Inserts one customer application program user entry and returns OpStatus;
 * DeleteCapusByProgramUser removes by program user id and returns bool.
 */
using System;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICustomerApplicationProgramUserDataAccess
	{
		bool DeleteCapusByProgramUser(CommonParams commonParams, Guid programUserId);

		OpStatus InsertCustomerApplicationProgramUser(CommonParams commonParams, CustomerApplicationProgramUser newCustomerApplicationProgramUser);
	}
}
