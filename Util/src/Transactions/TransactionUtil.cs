using System;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using Util.Diagnostics;

namespace Util.Transactions
{
    /// <summary>
    /// Starts the System.Transactions scope that the data access layer wraps its SQL in.
    /// </summary>
    public static class TransactionUtil
    {
        /// <summary>
        /// A scope that joins the ambient transaction when there is one, so scopes nest into one
        /// transaction, and with the (already open) connection enlisted in it. Dispose without
        /// Complete rolls back. Returns null, and the caller runs without a transaction, when
        /// there is no connection or it cannot take part.
        /// </summary>
        public static TransactionScope CreateSQLTransaction(SqlConnection sqlConnection)
        {
            if (sqlConnection == null)
                return null;

            TransactionScope scope = new TransactionScope(TransactionScopeOption.Required);
            try
            {
                if (sqlConnection.State == ConnectionState.Open)
                    sqlConnection.EnlistTransaction(Transaction.Current);
                return scope;
            }
            catch (Exception e)
            {
                Trace.ExceptionWrite("CreateSQLTransaction", e);
                scope.Dispose();
                return null;
            }
        }
    }
}
