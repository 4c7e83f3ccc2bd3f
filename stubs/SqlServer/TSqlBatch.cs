// Stand-in for SQL Server's batch execution: control flow, variables, server commands and built-in functions, run on SQLite.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>One result set, with SQL Server's CLR types.</summary>
    internal sealed class SqlResult
    {
        public string[] Names;
        public Type[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>Runs one T-SQL batch on a connection.</summary>
    internal sealed class TSqlBatch
    {
        readonly SqlConnection connection;
        readonly int timeout;
        readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> variableTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly List<SqlResult> Results;
        public int RowsAffected = -1;

        public TSqlBatch(SqlConnection connection, int timeout, List<SqlResult> results = null)
        {
            this.connection = connection;
            this.timeout = timeout;
            Results = results ?? new List<SqlResult>();
        }

        public void Run(string sql, IEnumerable<SqlParameter> parameters)
        {
            foreach (SqlParameter p in parameters)
            {
                string name = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                variables[name] = ToSqlite(p.Value);
                // Parameters are typed only as nvarchar for string values and sql_variant for all
                // others, so their SqlDbType, size and precision play no part here, unlike in SQL
                // Server.
                variableTypes[name] = p.Value is string ? "nvarchar" : "sql_variant";
            }
            foreach (Stmt s in TSqlTranslator.Parse(TSqlTranslator.Tokenize(sql))) Execute(s);
        }

        void Execute(Stmt s)
        {
            switch (s)
            {
                case BlockStmt b:
                    foreach (Stmt x in b.Body) Execute(x);
                    break;
                case IfStmt i:
                    if (Condition(i.Condition)) Execute(i.Then);
                    else if (i.Else != null) Execute(i.Else);
                    break;
                case SimpleStmt x:
                    Simple(x.Toks);
                    break;
            }
        }

        bool Condition(List<Tok> condition)
        {
            List<Tok> t = new List<Tok> { W("SELECT"), W("CASE"), W("WHEN") };
            t.AddRange(condition);
            t.AddRange(new[] { W("THEN"), new Tok(TokKind.Num, "1"), W("ELSE"), new Tok(TokKind.Num, "0"), W("END") });
            return Convert.ToInt64(Scalar(t)) == 1;
        }

        static Tok W(string word) { return new Tok(TokKind.Word, word); }

        object Scalar(List<Tok> select)
        {
            SqlResult r = Query(select, false);
            return r != null && r.Rows.Count > 0 ? r.Rows[0][0] : null;
        }

        /// <summary>Value of an expression, as SQLite holds it.</summary>
        object Evaluate(List<Tok> expression)
        {
            List<Tok> t = new List<Tok> { W("SELECT") };
            t.AddRange(expression);
            return Scalar(t);
        }

        bool IsStringVariable(string name)
        {
            return variableTypes.TryGetValue(name, out string type) && (type.EndsWith("char") || type.EndsWith("text") || type == "sysname");
        }

        // ---------------------------------------------------------------- statements

        void Simple(List<Tok> t)
        {
            string first = t[0].Upper;
            string second = t.Count > 1 ? t[1].Upper : string.Empty;
            switch (first)
            {
                case "USE":
                    connection.ChangeDatabase(t[1].Text);
                    return;
                case "DECLARE":
                    Declare(t);
                    return;
                case "SET":
                    if (t.Count > 2 && t[1].Kind == TokKind.Var)
                    {
                        int eq = 2;
                        if (!t[eq].IsOp("=")) throw new SqlException(102, "Incorrect syntax near '" + t[eq].Text + "'.");
                        Assign(t[1].Text, Evaluate(t.Skip(eq + 1).ToList()));
                    }
                    // These options are accepted but have no effect here; for instance, SET
                    // NOCOUNT ON does not stop RowsAffected from being counted, unlike in SQL
                    // Server.
                    return;                                                    // SET NOCOUNT ON and other session options
                case "EXEC":
                case "EXECUTE":
                    Exec(t);
                    return;
                case "BACKUP":
                    Backup(t);
                    return;
                case "SELECT":
                    if (IsAssignment(t)) AssignSelect(t);
                    else Query(t, true);
                    return;
                case "INSERT":
                    if (!t[1].Is("INTO")) t.Insert(1, W("INTO"));
                    Run(StoredForms(t));
                    return;
                case "DELETE":
                    Run(TSqlTranslator.RewriteDelete(t));
                    return;
                case "UPDATE":
                    Run(StoredForms(TSqlTranslator.RewriteUpdate(t)));
                    return;
                case "CREATE":
                case "ALTER":
                case "DROP":
                    if (ServerObject(first, second, t)) return;
                    break;
            }
            Run(t);
        }

        void Declare(List<Tok> t)
        {
            foreach (List<Tok> d in TSqlTranslator.SplitTop(t.Skip(1).ToList()))
            {
                // Only scalar variables can be declared here; table variables and cursors, which
                // SQL Server allows, fail with error 102.
                if (d.Count < 2 || d[0].Kind != TokKind.Var)
                    throw new SqlException(102, "Incorrect syntax near '" + TSqlTranslator.Text(d) + "' (only scalar variables are supported).");
                variableTypes[d[0].Text] = d[1].Text.ToLowerInvariant() == "as" ? d[2].Text.ToLowerInvariant() : d[1].Text.ToLowerInvariant();
                int eq = d.FindIndex(x => x.IsOp("="));
                variables[d[0].Text] = null;
                if (eq > 0) Assign(d[0].Text, Evaluate(d.Skip(eq + 1).ToList()));
            }
        }

        void Assign(string name, object value)
        {
            if (!variables.ContainsKey(name)) throw new SqlException(137, "Must declare the scalar variable \"" + name + "\".");
            if (value != null && IsStringVariable(name)) value = Convert.ToString(value, CultureInfo.InvariantCulture);
            variables[name] = value;
        }

        static bool IsAssignment(List<Tok> t)
        {
            int i = 1;
            if (i < t.Count && t[i].Is("DISTINCT")) i++;
            if (i < t.Count && t[i].Is("TOP")) i += t[i + 1].IsOp("(") ? TSqlTranslator.Close(t, i + 1) - i + 1 : 2;
            return i + 1 < t.Count && t[i].Kind == TokKind.Var && t[i + 1].IsOp("=");
        }

        /// <summary>SELECT @a = x, @b = y FROM ..: the variables get the values of the last row.</summary>
        void AssignSelect(List<Tok> t)
        {
            int start = 1;
            if (t[start].Is("DISTINCT")) start++;
            if (t[start].Is("TOP")) start += t[start + 1].IsOp("(") ? TSqlTranslator.Close(t, start + 1) - start + 1 : 2;
            int from = TSqlTranslator.FindTop(t, "FROM", start);
            int end = from < 0 ? t.Count : from;
            List<string> names = new List<string>();
            List<Tok> q = t.Take(start).ToList();
            foreach (List<Tok> item in TSqlTranslator.SplitTop(t.Skip(start).Take(end - start).ToList()))
            {
                if (q.Count > start) q.Add(new Tok(TokKind.Op, ","));
                names.Add(item[0].Text);
                q.AddRange(item.Skip(2));
            }
            q.AddRange(t.Skip(end));
            SqlResult r = Query(q, false);
            if (r.Rows.Count == 0) return;
            object[] last = r.Rows[r.Rows.Count - 1];
            for (int i = 0; i < names.Count; i++) Assign(names[i], last[i]);
        }

        void Exec(List<Tok> t)
        {
            List<Tok> rest = t.Skip(1).ToList();
            string proc = rest[0].Text;
            List<List<Tok>> args = rest.Count > 1 ? TSqlTranslator.SplitTop(rest.Skip(1).ToList()) : new List<List<Tok>>();
            switch (proc.ToLowerInvariant())
            {
                case "sp_executesql":
                    {
                        object sql = Evaluate(args[0]);
                        Dictionary<string, object> inner = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        foreach (List<Tok> a in args.Skip(2))
                            if (a.Count > 2 && a[0].Kind == TokKind.Var && a[1].IsOp("=")) inner[a[0].Text] = Evaluate(a.Skip(2).ToList());
                        if (sql != null) Nested(Convert.ToString(sql), inner);
                        return;
                    }
                case "sp_grantdbaccess":
                case "sp_revokedbaccess":
                case "sp_addrolemember":
                    // Nothing is created here, unlike in SQL Server, which adds the database user
                    // or the role membership.
                    return;                                                  // database users: a login that opens the database may use it
                default:
                    // Every other procedure gives error 2812 here, including user-defined and
                    // system procedures that SQL Server would run.
                    throw new SqlException(2812, "Could not find stored procedure '" + proc + "'.");
            }
        }

        void Nested(string sql, Dictionary<string, object> parameters)
        {
            TSqlBatch inner = new TSqlBatch(connection, timeout, Results);
            inner.Run(sql, parameters.Select(p => new SqlParameter(p.Key, p.Value ?? DBNull.Value)));
            if (inner.RowsAffected >= 0) RowsAffected = Math.Max(RowsAffected, 0) + inner.RowsAffected;
        }

        void Backup(List<Tok> t)
        {
            // BACKUP DATABASE name TO DISK = 'file' [WITH ...]: the database file is copied.
            int to = TSqlTranslator.FindTop(t, "TO");
            int eq = t.FindIndex(to, x => x.IsOp("="));
            int with = TSqlTranslator.FindTop(t, "WITH", eq);
            string name = Convert.ToString(Name(t.Skip(2).Take(to - 2).ToList()));
            string file = Convert.ToString(Evaluate(t.Skip(eq + 1).Take((with < 0 ? t.Count : with) - eq - 1).ToList()));
            string found = SqlServerCatalog.FindDatabase(connection.Folder, name);
            if (found == null) throw new SqlException(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            // The backup here is a SQLite copy of the database file made by VACUUM INTO, not a SQL
            // Server backup set. WITH options are ignored and an existing file is replaced,
            // whereas SQL Server by default appends to an existing backup file.
            if (File.Exists(file)) File.Delete(file);
            using (SqliteConnection c = SqlServerCatalog.OpenFile(SqlServerCatalog.DatabaseFile(connection.Folder, found)))
            using (SqliteCommand cmd = new SqliteCommand("VACUUM INTO $file", c))
            {
                cmd.Parameters.AddWithValue("$file", file);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A name given as an identifier or as a variable/string.</summary>
        object Name(List<Tok> t)
        {
            if (t.Count == 1 && (t[0].Kind == TokKind.Ident || t[0].Kind == TokKind.Word)) return t[0].Text;
            return Evaluate(t);
        }

        /// <summary>Databases, logins, users and SQLite-less DDL (indexed views, constraints); false when SQLite runs the statement.</summary>
        bool ServerObject(string verb, string what, List<Tok> t)
        {
            string folder = connection.Folder;
            switch (what)
            {
                case "DATABASE":
                    string db = Convert.ToString(Name(t.Skip(2).Take(1).ToList()));
                    if (verb == "CREATE") SqlServerCatalog.CreateDatabase(folder, db);
                    else if (verb == "DROP")
                    {
                        if (string.Equals(connection.CurrentDatabase, db, StringComparison.OrdinalIgnoreCase))
                            throw new SqlException(3702, "Cannot drop database \"" + db + "\" because it is currently in use.");
                        SqlServerCatalog.DropDatabase(folder, db);
                    }
                    else if (SqlServerCatalog.FindDatabase(folder, db) == null)
                        throw new SqlException(5011, "User does not have permission to alter database '" + db + "', the database does not exist, or the database is not in a state that allows access checks.");
                    // Here ALTER DATABASE only checks that the database exists and applies none of
                    // its options, unlike SQL Server.
                    return true;                                                 // ALTER DATABASE .. SET ..: options of the server's files
                case "LOGIN":
                    {
                        string login = t[2].Text;
                        if (verb == "DROP") { SqlServerCatalog.DropLogin(folder, login); return true; }
                        string password = null, defaultDb = null;
                        bool? enable = null;
                        // Only PASSWORD, DEFAULT_DATABASE, ENABLE and DISABLE are read, and the
                        // password must be a single token. Other login options that SQL Server
                        // accepts, such as CHECK_POLICY, are ignored.
                        for (int i = 3; i < t.Count; i++)
                        {
                            if (t[i].Is("PASSWORD") && i + 2 < t.Count && t[i + 1].IsOp("=")) password = Convert.ToString(Evaluate(new List<Tok> { t[i + 2] }));
                            else if (t[i].Is("DEFAULT_DATABASE") && i + 2 < t.Count) defaultDb = t[i + 2].Text;
                            else if (t[i].Is("ENABLE")) enable = true;
                            else if (t[i].Is("DISABLE")) enable = false;
                        }
                        SqlServerCatalog.SetLogin(folder, login, verb == "CREATE", password, defaultDb, enable);
                        return true;
                    }
                case "VIEW":
                    {
                        int with = TSqlTranslator.FindTop(t, "WITH");
                        int asAt = TSqlTranslator.FindTop(t, "AS");
                        // View options between WITH and AS, such as SCHEMABINDING, are dropped.
                        // The view is therefore not bound to its tables as it would be in SQL
                        // Server.
                        if (with >= 0 && with < asAt) t.RemoveRange(with, asAt - with);
                        Run(t);
                        return true;
                    }
                case "TABLE":
                    if (verb == "DROP") return false;
                    {
                        int add = TSqlTranslator.FindTop(t, "ADD");
                        int drop = TSqlTranslator.FindTop(t, "DROP");
                        if (verb == "ALTER" && drop > 0 && t[drop + 1].Is("CONSTRAINT"))
                        {
                            DropConstraint(t[2].Text == "dbo" ? t[4].Text : t[2].Text, t[drop + 2].Text);
                            return true;
                        }
                        int alter = TSqlTranslator.FindTop(t, "ALTER", 1);
                        if (verb == "ALTER" && alter > 0 && t[alter + 1].Is("COLUMN"))
                        {
                            List<Tok> column = TSqlTranslator.ColumnDefinition(t.Skip(alter + 2).ToList());
                            EditTable(t[alter - 1].Text, items =>
                            {
                                int found = items.FindIndex(i => i.Count > 0 && string.Equals(i[0].Text, column[0].Text, StringComparison.OrdinalIgnoreCase));
                                if (found < 0) throw new SqlException(4924, "ALTER TABLE ALTER COLUMN failed because column '" + column[0].Text + "' does not exist in table '" + t[alter - 1].Text + "'.");
                                items[found] = TSqlTranslator.Tokenize(TSqlTranslator.ToSqlite(column, IsStringVariable, out _));
                            });
                            return true;
                        }
                        // Adding a named, primary key or foreign key constraint, or any other
                        // ALTER COLUMN form reaching here, fails with error 50000, while SQL
                        // Server supports these forms.
                        if (verb == "ALTER" && (alter > 0 || (add > 0 && (t[add + 1].Is("CONSTRAINT") || t[add + 1].Is("PRIMARY") || t[add + 1].Is("FOREIGN")))))
                            throw new SqlException(50000, "This ALTER TABLE form is not supported by the SQL Server stand-in: " + TSqlTranslator.Text(t));
                        List<Tok> ddl = TSqlTranslator.RewriteDdl(t);
                        foreach (List<Tok> part in TSqlTranslator.SplitTop(ddl, ";")) Run(part);
                        return true;
                    }
            }
            int index = TSqlTranslator.FindTop(t, "INDEX");
            if (verb == "CREATE" && index > 0 && index <= 4)
            {
                CreateIndex(TSqlTranslator.RewriteDdl(t));
                return true;
            }
            return false;
        }

        /// <summary>A unique index on an indexed view becomes a partial unique index on the view's table.</summary>
        void CreateIndex(List<Tok> t)
        {
            int on = TSqlTranslator.FindTop(t, "ON");
            int name = on + 1;
            while (name + 2 < t.Count && t[name + 1].IsOp(".")) name += 2;
            string target = t[name].Text;
            string viewSql = Convert.ToString(Scalar(TSqlTranslator.Tokenize("SELECT sql FROM sqlite_master WHERE type = 'view' AND name = '" + target.Replace("'", "''") + "' COLLATE NOCASE")));
            if (string.IsNullOrEmpty(viewSql)) { Run(t); return; }
            List<Tok> view = TSqlTranslator.Tokenize(viewSql);
            int select = TSqlTranslator.FindTop(view, "SELECT");
            int from = TSqlTranslator.FindTop(view, "FROM", select);
            int where = TSqlTranslator.FindTop(view, "WHERE", from);
            // Indexed views that join or group are rejected here, though SQL Server allows them
            // under its indexed-view rules. The index is built on the view's base table rather
            // than on the view.
            if (TSqlTranslator.FindTop(view, "JOIN") >= 0 || TSqlTranslator.FindTop(view, "GROUP") >= 0)
                throw new SqlException(50000, "Only single-table indexed views are supported by the SQL Server stand-in.");
            List<Tok> index = t.Take(name).ToList();
            index.AddRange(view.Skip(from + 1).Take((where < 0 ? view.Count : where) - from - 1));
            index.AddRange(t.Skip(name + 1));
            if (where >= 0) index.AddRange(view.Skip(where));
            Run(index);
        }

        /// <summary>
        /// SQLite keeps constraints only in the table's CREATE text: the named constraint is taken
        /// out of that text (the rows are untouched, as a dropped CHECK/DEFAULT leaves them).
        /// </summary>
        void DropConstraint(string table, string constraint)
        {
            EditTable(table, items =>
            {
                bool Named(List<Tok> i, int k) { return k + 1 < i.Count && i[k].Is("CONSTRAINT") && string.Equals(i[k + 1].Text, constraint, StringComparison.OrdinalIgnoreCase); }
                int found = items.FindIndex(i => Named(i, 0));
                if (found >= 0)
                {
                    items.RemoveAt(found);
                    return;
                }
                // a column constraint: from CONSTRAINT name to the column's next constraint
                string[] next = { "CONSTRAINT", "NOT", "NULL", "DEFAULT", "PRIMARY", "UNIQUE", "CHECK", "REFERENCES", "COLLATE" };
                List<Tok> column = items.FirstOrDefault(i => Enumerable.Range(0, i.Count).Any(k => Named(i, k)));
                if (column == null) throw new SqlException(3728, "'" + constraint + "' is not a constraint.");
                int from = Enumerable.Range(0, column.Count).First(k => Named(column, k));
                int to = from + 3, depth = 0;
                for (; to < column.Count; to++)
                {
                    if (column[to].IsOp("(")) depth++;
                    else if (column[to].IsOp(")")) depth--;
                    else if (depth == 0 && next.Any(w => column[to].Is(w))) break;
                }
                column.RemoveRange(from, to - from);
            });
        }

        /// <summary>
        /// SQLite keeps a table's columns and constraints only in its CREATE text: dropping a
        /// constraint or changing a column's type edits that text (the rows stay as they are,
        /// as they do when SQL Server drops a CHECK/DEFAULT or widens a column).
        /// </summary>
        void EditTable(string table, Action<List<List<Tok>>> edit)
        {
            string sql = Convert.ToString(Scalar(TSqlTranslator.Tokenize("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = '" + table.Replace("'", "''") + "' COLLATE NOCASE")));
            List<Tok> t = TSqlTranslator.Tokenize(sql ?? string.Empty);
            int open = t.FindIndex(x => x.IsOp("("));
            if (open < 0) throw new SqlException(4902, "Cannot find the object \"" + table + "\" because it does not exist or you do not have permissions.");
            int close = TSqlTranslator.Close(t, open);
            List<List<Tok>> items = TSqlTranslator.SplitTop(t.Skip(open + 1).Take(close - open - 1).ToList());
            edit(items);
            string newSql = TSqlTranslator.Text(t.Take(open + 1)) + string.Join(", ", items.Select(i => TSqlTranslator.Text(i))) + ")";
            SqliteConnection c = connection.Sqlite;
            long version;
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA schema_version", c)) version = (long)cmd.ExecuteScalar();
            using (SqliteCommand cmd = new SqliteCommand("PRAGMA writable_schema = ON; UPDATE sqlite_master SET sql = $sql WHERE type = 'table' AND name = $name COLLATE NOCASE; " +
                "PRAGMA schema_version = " + (version + 1) + "; PRAGMA writable_schema = OFF;", c))
            {
                cmd.Parameters.AddWithValue("$sql", newSql);
                cmd.Parameters.AddWithValue("$name", table);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Values written to uniqueidentifier and date columns go through CONVERT, so that the
        /// files hold one text form of each (lower-case GUIDs, 'yyyy-MM-dd HH:mm:ss.fff').
        /// </summary>
        List<Tok> StoredForms(List<Tok> t)
        {
            int name = t[1].Is("INTO") ? 2 : 1;
            while (name + 2 < t.Count && t[name + 1].IsOp(".")) name += 2;
            Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> order = new List<string>();
            using (SqliteCommand cmd = new SqliteCommand("SELECT name, type FROM pragma_table_info($t)", connection.Sqlite))
            {
                cmd.Parameters.AddWithValue("$t", t[name].Text);
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        order.Add(r.GetString(0));
                        types[r.GetString(0)] = r.GetString(1).Split(' ', '(')[0].ToLowerInvariant();
                    }
            }
            List<Tok> Wrap(List<Tok> value, string column)
            {
                if (column == null || !types.TryGetValue(column, out string type) || TSqlFunctions.ClrType(type) != typeof(DateTime) && type != "uniqueidentifier")
                    return value;
                if (value.Count > 2 && value[0].Is("CONVERT") && value[2].Is(type)) return value;
                List<Tok> w = new List<Tok> { W("CONVERT"), new Tok(TokKind.Op, "("), W(type), new Tok(TokKind.Op, ",") };
                w.AddRange(value);
                w.Add(new Tok(TokKind.Op, ")"));
                return w;
            }
            List<Tok> Items(List<Tok> list, List<string> columns)
            {
                List<Tok> r = new List<Tok>();
                List<List<Tok>> items = TSqlTranslator.SplitTop(list);
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) r.Add(new Tok(TokKind.Op, ","));
                    r.AddRange(Wrap(items[i], i < columns.Count ? columns[i] : null));
                }
                return r;
            }
            List<Tok> result = t.Take(name + 1).ToList();
            int pos = name + 1;
            if (t[0].Is("UPDATE"))
            {
                int set = TSqlTranslator.FindTop(t, "SET");
                int end = new[] { TSqlTranslator.FindTop(t, "FROM", set), TSqlTranslator.FindTop(t, "WHERE", set), t.Count }.Where(x => x >= 0).Min();
                result = t.Take(set + 1).ToList();
                List<List<Tok>> assignments = TSqlTranslator.SplitTop(t.Skip(set + 1).Take(end - set - 1).ToList());
                for (int i = 0; i < assignments.Count; i++)
                {
                    if (i > 0) result.Add(new Tok(TokKind.Op, ","));
                    List<Tok> a = assignments[i];
                    int eq = a.FindIndex(x => x.IsOp("="));
                    result.AddRange(a.Take(eq + 1));
                    result.AddRange(Wrap(a.Skip(eq + 1).ToList(), eq > 0 ? a[eq - 1].Text : null));
                }
                result.AddRange(t.Skip(end));
                return result;
            }
            List<string> columns = order;
            if (pos < t.Count && t[pos].IsOp("("))
            {
                int close = TSqlTranslator.Close(t, pos);
                columns = TSqlTranslator.SplitTop(t.Skip(pos + 1).Take(close - pos - 1).ToList()).Select(c => c.Count > 0 ? c[c.Count - 1].Text : null).ToList();
                result.AddRange(t.Skip(pos).Take(close - pos + 1));
                pos = close + 1;
            }
            if (pos < t.Count && t[pos].Is("VALUES"))
            {
                result.Add(t[pos++]);
                while (pos < t.Count)
                {
                    if (t[pos].IsOp("("))
                    {
                        int close = TSqlTranslator.Close(t, pos);
                        result.Add(t[pos]);
                        result.AddRange(Items(t.Skip(pos + 1).Take(close - pos - 1).ToList(), columns));
                        result.Add(t[close]);
                        pos = close + 1;
                    }
                    else result.Add(t[pos++]);
                }
                return result;
            }
            if (pos < t.Count && t[pos].Is("SELECT"))
            {
                int start = pos + 1;
                if (t[start].Is("DISTINCT")) start++;
                if (t[start].Is("TOP")) start += t[start + 1].IsOp("(") ? TSqlTranslator.Close(t, start + 1) - start + 1 : 2;
                int from = TSqlTranslator.FindTop(t, "FROM", start);
                int end = from < 0 ? t.Count : from;
                List<Tok> list = t.Skip(start).Take(end - start).ToList();
                if (list.Any(x => x.IsOp("*")) || TSqlTranslator.FindTop(t, "UNION", start) >= 0) return t;
                result.AddRange(t.Skip(pos).Take(start - pos));
                result.AddRange(Items(list, columns));
                result.AddRange(t.Skip(end));
                return result;
            }
            return t;
        }

        // ---------------------------------------------------------------- SQLite

        void Run(List<Tok> t)
        {
            string verb = t[0].Upper;
            if (verb == "SELECT") { Query(t, true); return; }
            SqliteCommand cmd = Command(t, out _);
            using (cmd)
            {
                int n = Try(cmd, () => cmd.ExecuteNonQuery());
                if (verb == "INSERT" || verb == "UPDATE" || verb == "DELETE") RowsAffected = Math.Max(RowsAffected, 0) + n;
            }
        }

        SqlResult Query(List<Tok> t, bool isResult)
        {
            using (SqliteCommand cmd = Command(t, out Dictionary<string, string> hints))
            {
                SqlResult r = Try(cmd, () =>
                {
                    using (SqliteDataReader reader = cmd.ExecuteReader()) return Read(reader, hints);
                });
                if (isResult) Results.Add(r);
                return r;
            }
        }

        SqliteCommand Command(List<Tok> t, out Dictionary<string, string> hints)
        {
            SqliteConnection c = connection.Sqlite;
            if (t.Any(x => x.Is("sysdatabases") || x.Is("databases") || x.Is("server_principals") || x.Is("sysobjects") || x.Is("object_id")))
                SystemViews(c);
            string sql = TSqlTranslator.ToSqlite(t, IsStringVariable, out hints);
            SqliteCommand cmd = new SqliteCommand(sql, c);
            if (timeout > 0) cmd.CommandTimeout = timeout;
            foreach (KeyValuePair<string, object> v in variables)
                if (sql.IndexOf(v.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    cmd.Parameters.AddWithValue(v.Key, v.Value ?? DBNull.Value);
            return cmd;
        }

        static T Try<T>(SqliteCommand cmd, Func<T> run)
        {
            try
            {
                return run();
            }
            catch (SqliteException e)
            {
                int number;
                switch (e.SqliteExtendedErrorCode)
                {
                    case 787: number = 547; break;                       // FOREIGN KEY
                    case 275: number = 547; break;                       // CHECK
                    case 1555: number = 2627; break;                     // PRIMARY KEY
                    case 2067: number = 2601; break;                     // UNIQUE
                    case 1299: number = 515; break;                      // NOT NULL
                    // Only the five constraint failures map to SQL Server error numbers. Other
                    // failures give 102 for a generic SQLite error and 50000 otherwise, not the
                    // number SQL Server would raise.
                    default: number = e.SqliteErrorCode == 1 ? 102 : 50000; break;
                }
                throw new SqlException(number, e.Message + "\nStatement (SQLite): " + cmd.CommandText, e);
            }
        }

        /// <summary>master..sysdatabases, sys.server_principals/syslogins and sysobjects, made from the server's files.</summary>
        void SystemViews(SqliteConnection c)
        {
            string folder = connection.Folder;
            string coll = SqlServerCatalog.Collation;
            using (SqliteCommand cmd = new SqliteCommand(
                "CREATE TEMP TABLE IF NOT EXISTS sysdatabases (name sysname COLLATE " + coll + ", dbid smallint, filename nvarchar(260) COLLATE " + coll + ");" +
                "CREATE TEMP TABLE IF NOT EXISTS server_principals (name sysname COLLATE " + coll + ", principal_id int, type char(1), type_desc nvarchar(60), is_disabled bit, default_database_name sysname);" +
                "CREATE TEMP TABLE IF NOT EXISTS sysobjects (name sysname COLLATE " + coll + ", id int, xtype char(2), type char(2), parent_obj int);" +
                "CREATE TEMP TABLE IF NOT EXISTS syscolumns (id int, name sysname COLLATE " + coll + ", cdefault int);" +
                "DELETE FROM sysdatabases; DELETE FROM server_principals; DELETE FROM sysobjects; DELETE FROM syscolumns;", c))
                cmd.ExecuteNonQuery();
            int id = 1;
            foreach (string db in SqlServerCatalog.AllDatabases(folder))
                Insert(c, "INSERT INTO sysdatabases VALUES ($a, $b, $c)", db, id++, SqlServerCatalog.DatabaseFile(folder, db));
            // The sa login is always listed as enabled, with master as its default database.
            // Principal ids are 1 for sa and count up from 256 in listing order, not ids kept by a
            // server.
            Insert(c, "INSERT INTO server_principals VALUES ($a, $b, 'S', 'SQL_LOGIN', 0, 'master')", "sa", 1);
            id = 256;
            foreach (string[] login in SqlServerCatalog.Logins(folder))
                Insert(c, "INSERT INTO server_principals VALUES ($a, $b, 'S', 'SQL_LOGIN', $c, $d)", login[0], id++, login[3], login[2]);
            // user tables 'U', views 'V', and CHECK constraints 'C' from the tables' CREATE text
            List<string[]> objects = new List<string[]>();
            using (SqliteCommand cmd = new SqliteCommand("SELECT type, name, sql FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%'", c))
            using (SqliteDataReader r = cmd.ExecuteReader())
                while (r.Read()) objects.Add(new[] { r.GetString(0), r.GetString(1), r.IsDBNull(2) ? string.Empty : r.GetString(2) });
            id = 1000;
            foreach (string[] o in objects)
            {
                int parent = id++;
                // sysobjects here holds only user tables, views and named CHECK constraints. Keys,
                // defaults, procedures and system objects that SQL Server lists are absent.
                Insert(c, "INSERT INTO sysobjects VALUES ($a, $b, $c, $c, 0)", o[1], parent, o[0] == "view" ? "V" : "U");
                foreach (Match m in Regex.Matches(o[2], @"CONSTRAINT\s+""?(\w+)""?\s+CHECK", RegexOptions.IgnoreCase))
                    Insert(c, "INSERT INTO sysobjects VALUES ($a, $b, 'C', 'C', $c)", m.Groups[1].Value, id++, parent);
                using (SqliteCommand cmd = new SqliteCommand("SELECT name FROM pragma_table_info($t)", c))
                {
                    cmd.Parameters.AddWithValue("$t", o[1]);
                    List<string> cols = new List<string>();
                    using (SqliteDataReader r = cmd.ExecuteReader()) while (r.Read()) cols.Add(r.GetString(0));
                    // cdefault is always 0 here, whereas SQL Server gives the id of the column's
                    // default constraint.
                    foreach (string col in cols) Insert(c, "INSERT INTO syscolumns VALUES ($a, $b, 0)", parent, col);
                }
            }
        }

        static void Insert(SqliteConnection c, string sql, params object[] values)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("$" + (char)('a' + i), values[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        // ---------------------------------------------------------------- values

        /// <summary>A .NET value as SQLite stores the SQL Server value.</summary>
        public static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return null;
                case DBNull _: return null;
                case Guid g: return g.ToString();
                case DateTime d: return TSqlFunctions.FormatDate(d);
                case bool b: return b ? 1L : 0L;
                // Decimal values reach SQLite as double, so digits beyond double precision are
                // lost, unlike SQL Server's exact decimal type.
                case decimal m: return (double)m;
                case Enum e: return Convert.ToInt64(e);
                default: return value;
            }
        }

        static SqlResult Read(SqliteDataReader reader, Dictionary<string, string> hints)
        {
            int n = reader.FieldCount;
            SqlResult r = new SqlResult { Names = new string[n], Types = new Type[n] };
            string[] declared = new string[n];
            for (int i = 0; i < n; i++)
            {
                string name = reader.GetName(i);
                r.Names[i] = name;
                string type = reader.GetDataTypeName(i);
                if (type == "INTEGER" || type == "REAL" || type == "TEXT" || type == "BLOB") type = null;  // no declared type: an expression
                if (type == null && r.Names[i].Length > 0) hints.TryGetValue(r.Names[i], out type);
                declared[i] = type == null ? null : type.Split(' ', '(')[0].ToLowerInvariant();
                Match scale = type == null ? Match.Empty : Regex.Match(type, @"^(numeric|decimal) s(\d+)", RegexOptions.IgnoreCase);
                if (scale.Success) declared[i] += " " + scale.Groups[2].Value;
            }
            while (reader.Read())
            {
                object[] row = new object[n];
                for (int i = 0; i < n; i++) row[i] = TSqlFunctions.ToClr(declared[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                r.Rows.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                Type t = TSqlFunctions.ClrType(declared[i]?.Split(' ')[0]);
                if (t == null)
                {
                    List<Type> seen = r.Rows.Where(x => !(x[i] is DBNull)).Select(x => x[i].GetType()).Distinct().ToList();
                    t = seen.Count == 1 ? seen[0] : seen.Count == 0 ? typeof(int) : typeof(object);
                }
                r.Types[i] = t;
            }
            return r;
        }
    }
}
