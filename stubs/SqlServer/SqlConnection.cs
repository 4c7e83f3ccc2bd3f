// Stand-in for SQL Server's client connection (System.Data.SqlClient.SqlConnection): see README, stubs/SqlServer.
using System.Data.Common;
using System.Transactions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>
    /// A connection to the stand-in server named by Data Source (see SqlServerCatalog for the
    /// folder). SQL logins are checked against the server's logins ("sa" and Integrated Security
    /// are the server's administrators); Initial Catalog, else the login's default database,
    /// picks the database file. Inside a TransactionScope every command runs in that transaction.
    /// </summary>
    public sealed class SqlConnection : DbConnection
    {
        string connectionString = string.Empty;
        string dataSource, initialCatalog, userId, password;
        bool integratedSecurity;
        ConnectionState state = ConnectionState.Closed;
        string database;
        SqliteConnection own;
        string ownFile;
        Transaction enlisted;

        public SqlConnection()
        {
        }

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? string.Empty;
                // Unknown keywords are accepted here, unlike SqlClient, which throws
                // ArgumentException for them.
                DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = connectionString };
                string Get(params string[] keys)
                {
                    foreach (string k in keys)
                        if (b.TryGetValue(k, out object v)) return Convert.ToString(v);
                    return null;
                }
                dataSource = Get("Data Source", "Server", "Address", "Addr", "Network Address");
                initialCatalog = Get("Initial Catalog", "Database");
                userId = Get("User ID", "UID", "User");
                password = Get("Password", "PWD");
                string integrated = Get("Integrated Security", "Trusted_Connection");
                integratedSecurity = integrated != null && (integrated.Equals("true", StringComparison.OrdinalIgnoreCase) || integrated.Equals("sspi", StringComparison.OrdinalIgnoreCase) || integrated.Equals("yes", StringComparison.OrdinalIgnoreCase));
            }
        }

        public override string Database { get { return database ?? initialCatalog ?? string.Empty; } }
        public override string DataSource { get { return dataSource ?? string.Empty; } }
        /// <summary>
        /// A fixed value, even while closed, unlike SqlClient, which reports the server's version
        /// and throws InvalidOperationException when closed.
        /// </summary>
        public override string ServerVersion { get { return "10.50.1600"; } }
        public override ConnectionState State { get { return state; } }

        internal string Folder { get; private set; }
        internal string CurrentDatabase { get { return state == ConnectionState.Open ? database : null; } }

        public override void Open()
        {
            if (state == ConnectionState.Open)
                throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            Folder = SqlServerCatalog.InstanceFolder(dataSource);
            string db = initialCatalog;
            if (!integratedSecurity && !string.IsNullOrEmpty(userId) && !userId.Equals("sa", StringComparison.OrdinalIgnoreCase))
            {
                string[] login = SqlServerCatalog.FindLogin(Folder, userId);
                if (login == null || login[1] != (password ?? string.Empty) || login[3] != "0")
                    throw new SqlException(18456, "Login failed for user '" + userId + "'.");
                if (string.IsNullOrEmpty(db)) db = login[2];
            }
            if (string.IsNullOrEmpty(db)) db = "master";
            string found = SqlServerCatalog.FindDatabase(Folder, db);
            if (found == null)
                throw new SqlException(4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
            database = found;
            state = ConnectionState.Open;
        }

        public override void Close()
        {
            own?.Dispose();
            own = null;
            ownFile = null;
            enlisted = null;
            database = null;
            state = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName)
        {
            if (state != ConnectionState.Open)
                throw new InvalidOperationException("Invalid operation. The connection is closed.");
            string found = SqlServerCatalog.FindDatabase(Folder, databaseName);
            if (found == null)
                throw new SqlException(911, "Database '" + databaseName + "' does not exist. Make sure that the name is entered correctly.");
            database = found;
        }

        public override void EnlistTransaction(Transaction transaction)
        {
            enlisted = transaction;
            if (transaction != null)
                transaction.TransactionCompleted += (sender, e) => { if (enlisted == transaction) enlisted = null; };
        }

        /// <summary>The SQLite connection of the current database: the ambient transaction's, else this connection's own.</summary>
        internal SqliteConnection Sqlite
        {
            get
            {
                string file = SqlServerCatalog.DatabaseFile(Folder, database);
                Transaction t = Transaction.Current ?? enlisted;
                if (t != null)
                {
                    if (t.TransactionInformation.Status != TransactionStatus.Active)
                        throw new TransactionException("The operation is not valid for the state of the transaction.");
                    return SqlServerCatalog.EnlistedConnection(t, file);
                }
                if (own == null || ownFile != file)
                {
                    own?.Dispose();
                    own = SqlServerCatalog.OpenFile(file);
                    ownFile = file;
                }
                return own;
            }
        }

        public new SqlCommand CreateCommand()
        {
            return new SqlCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("The SQL Server stand-in takes part in System.Transactions scopes only.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
