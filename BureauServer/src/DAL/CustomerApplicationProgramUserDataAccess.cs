using System;
using System.Data.SqlClient;

using Util.DataTypeExtension;
using Util.Diagnostics;

using BureauServer;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
    /// <summary>
    /// Data access layer for CustomerApplicationProgramUsers
    /// </summary>
    public class CustomerApplicationProgramUserDataAccess : DataAccessBase, ICustomerApplicationProgramUserDataAccess
    {
        /// <summary>
        /// Deletes CustomerApplicationProgramUsers by a particular program user
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="programUserId"></param>
        /// <returns></returns>
        public bool DeleteCapusByProgramUser(CommonParams commonParams, Guid programUserId)
        {
            // Every program start link for the user is removed, whatever the customer or program.
            string sql =
@"DELETE CustomerApplicationProgramUsers 
WHERE 
" +
string.Format("ProgramUserId = {0} \n",
programUserId.ToStringSQL());
            OpStatus opStatus = Delete(commonParams.SqlConnection, sql);
            return opStatus.IsOK;
        }
        /// <summary>
        /// Inserts a new CustomerApplicationProgramUser record
        /// </summary>
        /// <param name="commonParams"></param>
        /// <param name="newCustomerApplicationProgramUser"></param>
        /// <returns></returns>
        public OpStatus InsertCustomerApplicationProgramUser(CommonParams commonParams, CustomerApplicationProgramUser newCustomerApplicationProgramUser)
        {
            // A failed insert returns InsertRecord's status; a successful one is replaced by the
            // Swedish confirmation message.
            OpStatus opStatus = InsertRecord(commonParams.SqlConnection, "CustomerApplicationProgramUsers", newCustomerApplicationProgramUser);
            if (opStatus.IsOK) opStatus = new OpStatus("Medarbetare har lagts till i programstartsregistret.");
            return opStatus;
        }
    }
}
