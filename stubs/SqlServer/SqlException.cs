// Stand-in for SQL Server's error (System.Data.SqlClient.SqlException): the server's error number and message.
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(int number, string message, Exception innerException = null) : base(message, innerException)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
