using System.Data.SqlClient;

using Util.DataTypeExtension;
using Util.Diagnostics;

using BureauServer;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    /// <summary>
    /// Data access layer for CustomerApplications
    /// </summary>
    public class CustomerApplicationDataAccess : DataAccessBase, ICustomerApplicationDataAccess
    {
        /// <summary>
        /// Inserts a new CustomerApplication record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="newCustomerApplication"></param>
        /// <returns></returns>
        public OpStatus InsertCustomerApplication(CommonParams commonParams, CustomerApplication newCustomerApplication)
        {
            // A failed insert returns InsertRecord's status; a successful one is replaced by the
            // Swedish confirmation message.
            OpStatus opStatus = InsertRecord(commonParams.SqlConnection, "CustomerApplications", newCustomerApplication);
            if (opStatus.IsOK) opStatus = new OpStatus("Programvalet har lagts till i programvalregistret.");
            return opStatus;
        }
    }
}
