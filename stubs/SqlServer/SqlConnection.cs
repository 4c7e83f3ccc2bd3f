// Stand-in for SQL Server's client connection (System.Data.SqlClient.SqlConnection): see README, stubs/SqlServer.
namespace System.Data.SqlClient
{
    public sealed class SqlConnection
    {
        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }
    }
}
