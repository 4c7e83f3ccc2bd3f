/*
 * Inserts one customer application record and reports the outcome as an OpStatus.
 */
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICustomerApplicationDataAccess
	{
		OpStatus InsertCustomerApplication(CommonParams commonParams, CustomerApplication customerApplication);
	}
}
