// Stand-in for SQL Server's T-SQL parser: splits a batch into statements and rewrites each for SQLite.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal enum TokKind { Word, Ident, Str, Num, Var, Op, Raw }

    /// <summary>One T-SQL token. Raw holds already translated SQLite text; Hint names the SQL Server type an expression has.</summary>
    internal sealed class Tok
    {
        public TokKind Kind;
        public string Text;
        public string Hint;

        public Tok(TokKind kind, string text, string hint = null) { Kind = kind; Text = text; Hint = hint; }

        public bool Is(string word) { return Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
        public bool IsOp(string op) { return Kind == TokKind.Op && Text == op; }
        public bool IsName { get { return Kind == TokKind.Ident || (Kind == TokKind.Word && !TSqlTranslator.Keywords.Contains(Text)); } }
        public string Upper { get { return Text.ToUpperInvariant(); } }

        public string Sql
        {
            get
            {
                switch (Kind)
                {
                    case TokKind.Ident: return "\"" + Text.Replace("\"", "\"\"") + "\"";
                    case TokKind.Str: return "'" + Text.Replace("'", "''") + "'";
                    default: return Text;
                }
            }
        }

        public override string ToString() { return Sql; }
    }

    internal abstract class Stmt { }
    internal sealed class SimpleStmt : Stmt { public List<Tok> Toks; }
    internal sealed class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    internal sealed class IfStmt : Stmt { public List<Tok> Condition; public Stmt Then; public Stmt Else; }

    internal static class TSqlTranslator
    {
        public static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "AS", "ON", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "FULL",
            "BY", "ORDER", "GROUP", "HAVING", "IS", "IN", "LIKE", "BETWEEN", "SET", "VALUES", "INTO", "UNION", "ALL", "DISTINCT",
            "THEN", "WHEN", "ELSE", "END", "CASE", "EXISTS", "ASC", "DESC", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP",
            "TABLE", "VIEW", "INDEX", "DEFAULT", "CHECK", "CONSTRAINT", "PRIMARY", "KEY", "FOREIGN", "REFERENCES", "UNIQUE", "COLLATE",
            "LIMIT", "ESCAPE", "WITH", "IF", "BEGIN", "TOP", "EXCEPT", "INTERSECT", "DECLARE", "EXEC", "EXECUTE", "USE", "GO",
            "CLUSTERED", "NONCLUSTERED"
        };

        static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "IF", "ELSE", "BEGIN", "END", "DECLARE", "SET", "USE",
            "EXEC", "EXECUTE", "BACKUP", "GO"
        };

        // ---------------------------------------------------------------- tokens

        public static List<Tok> Tokenize(string sql)
        {
            List<Tok> toks = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == close)
                        {
                            if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    if (i >= n) throw new SqlException(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    i++;
                    // An N prefix is dropped and the literal is hinted as varchar in this stub,
                    // unlike SQL Server, which types an N-prefixed literal as nvarchar.
                    toks.Add(new Tok(c == '\'' ? TokKind.Str : TokKind.Ident, sb.ToString(), c == '\'' ? "varchar" : null));
                    continue;
                }
                if (c == '@')
                {
                    int s = i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$')) i++;
                    toks.Add(new Tok(TokKind.Var, sql.Substring(s, i - s)));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    int s = i;
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E') && i + 1 < n && (char.IsDigit(sql[i + 1]) || sql[i + 1] == '-' || sql[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(sql[i])) i++;
                    }
                    string num = sql.Substring(s, i - s);
                    // A literal in e-notation gets the hint int here, or numeric if it has a
                    // point, unlike SQL Server, which types such a literal as float.
                    toks.Add(new Tok(TokKind.Num, num, num.Contains('.') ? "numeric" : "int"));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    int s = i;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                    toks.Add(new Tok(TokKind.Word, sql.Substring(s, i - s)));
                    continue;
                }
                string two = i + 1 < n ? sql.Substring(i, 2) : null;
                if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||")
                {
                    toks.Add(new Tok(TokKind.Op, two == "!<" ? ">=" : two == "!>" ? "<=" : two));
                    i += 2;
                    continue;
                }
                toks.Add(new Tok(TokKind.Op, c.ToString()));
                i++;
            }
            return toks;
        }

        public static string Text(IEnumerable<Tok> toks)
        {
            StringBuilder sb = new StringBuilder();
            Tok prev = null;
            foreach (Tok t in toks)
            {
                if (prev != null && !prev.IsOp(".") && !t.IsOp(".") && !t.IsOp(",") && !t.IsOp(")") && !prev.IsOp("(")) sb.Append(' ');
                sb.Append(t.Sql);
                prev = t;
            }
            return sb.ToString();
        }

        /// <summary>Index of the parenthesis that closes the one at open.</summary>
        public static int Close(List<Tok> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")") && --depth == 0) return i;
            }
            throw new SqlException(102, "Incorrect syntax near '('.");
        }

        /// <summary>Splits on commas outside parentheses.</summary>
        public static List<List<Tok>> SplitTop(List<Tok> t, string separator = ",")
        {
            List<List<Tok>> parts = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            foreach (Tok x in t)
            {
                if (x.IsOp("(")) depth++;
                else if (x.IsOp(")")) depth--;
                if (depth == 0 && (x.IsOp(separator) || x.Is(separator))) { parts.Add(new List<Tok>()); continue; }
                parts[parts.Count - 1].Add(x);
            }
            return parts;
        }

        /// <summary>Index of the first word at parenthesis depth 0 from start, or -1.</summary>
        public static int FindTop(List<Tok> t, string word, int start = 0)
        {
            int depth = 0;
            for (int i = start; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && t[i].Is(word)) return i;
            }
            return -1;
        }

        // ---------------------------------------------------------------- statements (no semicolons needed)

        public static List<Stmt> Parse(List<Tok> toks)
        {
            List<Stmt> list = new List<Stmt>();
            int pos = 0;
            while (pos < toks.Count)
            {
                Stmt s = ParseStatement(toks, ref pos);
                if (s != null) list.Add(s);
            }
            return list;
        }

        static Stmt ParseStatement(List<Tok> t, ref int pos)
        {
            Tok first = t[pos];
            // GO is skipped as a statement in this stub, unlike SQL Server, which knows no GO:
            // client tools split batches on it, and the server reports a syntax error when it
            // receives one.
            if (first.IsOp(";") || first.Is("GO")) { pos++; return null; }
            if (first.Is("IF"))
            {
                pos++;
                List<Tok> cond = ReadCondition(t, ref pos);
                if (pos >= t.Count) throw new SqlException(102, "Incorrect syntax near '" + Text(cond) + "'.");
                Stmt body = ParseStatement(t, ref pos);
                while (pos < t.Count && t[pos].IsOp(";")) pos++;
                Stmt other = null;
                if (pos < t.Count && t[pos].Is("ELSE"))
                {
                    pos++;
                    other = ParseStatement(t, ref pos);
                }
                return new IfStmt { Condition = cond, Then = body, Else = other };
            }
            if (first.Is("BEGIN"))
            {
                pos++;
                BlockStmt block = new BlockStmt();
                while (pos < t.Count && !t[pos].Is("END"))
                {
                    Stmt s = ParseStatement(t, ref pos);
                    if (s != null) block.Body.Add(s);
                }
                if (pos >= t.Count) throw new SqlException(102, "Incorrect syntax: BEGIN without END.");
                pos++;
                return block;
            }
            if (first.Is("END") || first.Is("ELSE")) throw new SqlException(156, "Incorrect syntax near the keyword '" + first.Text + "'.");
            return new SimpleStmt { Toks = ReadSimple(t, ref pos) };
        }

        static List<Tok> ReadCondition(List<Tok> t, ref int pos)
        {
            List<Tok> cond = new List<Tok>();
            int depth = 0;
            while (pos < t.Count)
            {
                Tok x = t[pos];
                if (depth == 0 && cond.Count > 0 && x.Kind == TokKind.Word && StatementStarts.Contains(x.Text)) break;
                if (x.IsOp("(")) depth++;
                else if (x.IsOp(")")) depth--;
                cond.Add(x);
                pos++;
            }
            return cond;
        }

        static List<Tok> ReadSimple(List<Tok> t, ref int pos)
        {
            List<Tok> s = new List<Tok> { t[pos++] };
            string first = s[0].Upper;
            int depth = 0, cases = 0;
            while (pos < t.Count)
            {
                Tok x = t[pos];
                if (depth == 0 && cases == 0)
                {
                    if (x.IsOp(";")) { pos++; break; }
                    if (x.Is("END") || x.Is("ELSE")) break;
                    if (x.Kind == TokKind.Word && StatementStarts.Contains(x.Text) && !Continues(first, s, x, pos + 1 < t.Count ? t[pos + 1] : null)) break;
                }
                if (x.IsOp("(")) depth++;
                else if (x.IsOp(")")) depth--;
                else if (x.Is("CASE")) cases++;
                else if (x.Is("END") && cases > 0) cases--;
                s.Add(x);
                pos++;
            }
            return s;
        }

        /// <summary>Whether a statement keyword still belongs to the statement being read.</summary>
        static bool Continues(string first, List<Tok> s, Tok x, Tok next)
        {
            Tok prev = s[s.Count - 1];
            if (prev.Is("ON")) return true;                                     // ON DELETE CASCADE
            switch (x.Upper)
            {
                case "SELECT":
                    if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS")) return true;
                    return first == "INSERT" && !s.Any(a => a.Is("VALUES") || a.Is("SELECT"));
                case "SET":
                    return (first == "UPDATE" && !s.Any(a => a.Is("SET"))) || (first == "ALTER" && s.Count > 1 && s[1].Is("DATABASE"));
                case "DROP":
                    return first == "ALTER" && s.Count > 2 && !s[1].Is("LOGIN");
                case "ALTER":
                    return first == "ALTER" && next != null && next.Is("COLUMN");
                case "EXEC":
                case "EXECUTE":
                    return first == "INSERT";
                default:
                    return false;
            }
        }

        // ---------------------------------------------------------------- statement forms

        /// <summary>The name of a table reference in a FROM list that is named or aliased as target, and its alias.</summary>
        static bool FindTableRef(List<Tok> from, string target, out int start, out int end, out string table, out string alias)
        {
            start = end = -1;
            table = alias = null;
            int depth = 0;
            for (int i = 0; i < from.Count; i++)
            {
                if (from[i].IsOp("(")) depth++;
                else if (from[i].IsOp(")")) depth--;
                if (depth != 0 || !from[i].IsName) continue;
                bool afterJoinOrStart = i == 0 || from[i - 1].Is("JOIN") || from[i - 1].IsOp(",");
                if (!afterJoinOrStart) continue;
                int j = i + 1;
                if (j < from.Count && from[j].Is("AS")) j++;
                string a = j < from.Count && from[j].IsName ? from[j].Text : null;
                if (string.Equals(from[i].Text, target, StringComparison.OrdinalIgnoreCase) || string.Equals(a, target, StringComparison.OrdinalIgnoreCase))
                {
                    start = i;
                    end = a != null ? j : i;
                    table = from[i].Text;
                    alias = a ?? from[i].Text;
                    return true;
                }
            }
            return false;
        }

        static Tok W(string text) { return new Tok(TokKind.Word, text); }
        static Tok Op(string text) { return new Tok(TokKind.Op, text); }
        static Tok Raw(string text, string hint = null) { return new Tok(TokKind.Raw, text, hint); }

        /// <summary>DELETE T WHERE .. / DELETE a FROM T AS a JOIN .. WHERE ..</summary>
        public static List<Tok> RewriteDelete(List<Tok> s)
        {
            int i = 1;
            if (s.Count > 1 && s[1].Is("FROM")) i = 2;
            int target = i;
            int from = FindTop(s, "FROM", target + 1);
            if (from < 0)
            {
                List<Tok> r = new List<Tok> { s[0], W("FROM") };
                r.AddRange(s.Skip(target));
                return r;
            }
            List<Tok> rest = s.Skip(from + 1).ToList();
            int where = FindTop(rest, "WHERE");
            List<Tok> fromList = where < 0 ? rest : rest.Take(where).ToList();
            if (!FindTableRef(fromList, s[target].Text, out _, out _, out string table, out string alias))
                throw new SqlException(208, "Invalid object name '" + s[target].Text + "'.");
            List<Tok> d = new List<Tok> { W("DELETE"), W("FROM"), new Tok(TokKind.Ident, table), W("WHERE"), W("rowid"), W("IN"), Op("("), W("SELECT"),
                new Tok(TokKind.Ident, alias), Op("."), W("rowid"), W("FROM") };
            d.AddRange(rest);
            d.Add(Op(")"));
            return d;
        }

        /// <summary>UPDATE a SET a.x = .. FROM T AS a JOIN U ON .. WHERE .. becomes SQLite's UPDATE T AS a SET x = .. FROM U WHERE ..</summary>
        public static List<Tok> RewriteUpdate(List<Tok> s)
        {
            int set = FindTop(s, "SET");
            if (set < 0) return s;
            int from = FindTop(s, "FROM", set);
            int where = FindTop(s, "WHERE", set);
            int setEnd = from >= 0 ? from : where >= 0 ? where : s.Count;
            List<Tok> assignments = new List<Tok>();
            foreach (List<Tok> a in SplitTop(s.Skip(set + 1).Take(setEnd - set - 1).ToList()))
            {
                if (assignments.Count > 0) assignments.Add(Op(","));
                int k = 0;
                while (k + 2 < a.Count && a[k + 1].IsOp(".") && !a[k].IsOp("=")) k += 2;   // SET UF.ValueText = ...
                assignments.AddRange(a.Skip(k));
            }
            List<Tok> head = s.Take(set).ToList();
            List<Tok> cond = where >= 0 ? s.Skip(where + 1).ToList() : new List<Tok>();
            List<Tok> result = new List<Tok>();
            if (from < 0)
            {
                result.AddRange(head);
                result.Add(W("SET"));
                result.AddRange(assignments);
                if (where >= 0) { result.Add(W("WHERE")); result.AddRange(cond); }
                return result;
            }
            List<Tok> fromList = s.Skip(from + 1).Take((where >= 0 ? where : s.Count) - from - 1).ToList();
            string target = head[head.Count - 1].Text;
            if (!FindTableRef(fromList, target, out int start, out int end, out string table, out string alias))
                throw new SqlException(208, "Invalid object name '" + target + "'.");
            List<Tok> extra = new List<Tok>();
            List<Tok> others = new List<Tok>(fromList);
            others.RemoveRange(start, end - start + 1);
            if (start > 0 && (others[start - 1].IsOp(",") || others[start - 1].Is("JOIN")))
            {
                // T AS a as a later join: drop "JOIN T AS a ON cond" and keep cond
                int k = start - 1;
                while (k > 0 && (others[k - 1].Is("INNER") || others[k - 1].Is("CROSS"))) k--;
                others.RemoveRange(k, start - k);
                start = k;
            }
            else if (start < others.Count)
            {
                // the target opened the list: the next "JOIN U ON cond" becomes "U" and cond goes to WHERE
                int k = start;
                while (k < others.Count && (others[k].Is("INNER") || others[k].Is("JOIN"))) k++;
                others.RemoveRange(start, k - start);
            }
            // an ON that now follows the first table reference moves into WHERE
            int on = FindTop(others, "ON");
            int nextJoin = on < 0 ? -1 : Enumerable.Range(on + 1, others.Count - on - 1).FirstOrDefault(k => IsJoinStart(others, k), -1);
            if (on >= 0 && (FindTop(others, "JOIN") < 0 || FindTop(others, "JOIN") > on))
            {
                int onEnd = nextJoin < 0 ? others.Count : nextJoin;
                extra.AddRange(others.Skip(on + 1).Take(onEnd - on - 1));
                others.RemoveRange(on, onEnd - on);
            }
            result.Add(W("UPDATE"));
            result.Add(new Tok(TokKind.Ident, table));
            result.Add(W("AS"));
            result.Add(new Tok(TokKind.Ident, alias));
            result.Add(W("SET"));
            result.AddRange(assignments);
            if (others.Count > 0) { result.Add(W("FROM")); result.AddRange(others); }
            if (extra.Count > 0 || cond.Count > 0)
            {
                result.Add(W("WHERE"));
                if (extra.Count > 0) { result.Add(Op("(")); result.AddRange(extra); result.Add(Op(")")); }
                if (extra.Count > 0 && cond.Count > 0) result.Add(W("AND"));
                if (cond.Count > 0) { result.Add(Op("(")); result.AddRange(cond); result.Add(Op(")")); }
            }
            return result;
        }

        static bool IsJoinStart(List<Tok> t, int k)
        {
            return t[k].Is("JOIN") || t[k].Is("INNER") || t[k].Is("LEFT") || t[k].Is("RIGHT") || t[k].Is("CROSS") || t[k].Is("FULL") || t[k].IsOp(",");
        }

        /// <summary>
        /// Table DDL: CLUSTERED/NONCLUSTERED, ON [PRIMARY], WITH (..) and trailing commas go; SQL Server's
        /// types get SQLite affinities with their own names kept first (read back as the CLR type),
        /// text columns the server's collation, dates a date-aware collation, DEFAULT f() parentheses.
        /// </summary>
        public static List<Tok> RewriteDdl(List<Tok> s)
        {
            List<Tok> r = new List<Tok>();
            for (int i = 0; i < s.Count; i++)
            {
                Tok t = s[i];
                if (t.Is("CLUSTERED") || t.Is("NONCLUSTERED")) continue;
                if (t.IsOp(",") && i + 1 < s.Count && s[i + 1].IsOp(")")) continue;
                r.Add(t);
            }
            bool createTable = r.Count > 2 && r[0].Is("CREATE") && r[1].Is("TABLE");
            bool addColumn = r.Count > 3 && r[0].Is("ALTER") && r[1].Is("TABLE") && FindTop(r, "ADD") > 0;
            if (!createTable && !addColumn) return r;
            int open = createTable ? r.FindIndex(x => x.IsOp("(")) : FindTop(r, "ADD") + 1;
            int close = createTable ? Close(r, open) : r.Count;
            List<Tok> head = r.Take(open + (createTable ? 1 : 0)).ToList();
            List<Tok> body = r.Skip(open + (createTable ? 1 : 0)).Take(close - open - (createTable ? 1 : 0)).ToList();
            List<Tok> items = new List<Tok>();
            foreach (List<Tok> item in SplitTop(body))
            {
                if (item.Count == 0) continue;
                if (items.Count > 0) items.Add(Op(","));
                if (item[0].Is("CONSTRAINT") || item[0].Is("PRIMARY") || item[0].Is("FOREIGN") || item[0].Is("UNIQUE") || item[0].Is("CHECK") || item.Count < 2)
                {
                    items.AddRange(item);
                    continue;
                }
                items.AddRange(ColumnDefinition(item));
            }
            List<Tok> result = new List<Tok>(head);
            if (addColumn)
            {
                // SQLite adds one column per statement: the caller splits on ';'
                List<List<Tok>> cols = SplitTop(items);
                List<Tok> all = new List<Tok>();
                foreach (List<Tok> col in cols)
                {
                    if (all.Count > 0) all.Add(Op(";"));
                    all.AddRange(head.Take(head.Count - 1));
                    all.Add(W("ADD"));
                    all.Add(W("COLUMN"));
                    all.AddRange(col);
                }
                return all;
            }
            result.AddRange(items);
            result.AddRange(r.Skip(close));
            return result;
        }

        public static List<Tok> ColumnDefinition(List<Tok> item)
        {
            List<Tok> r = new List<Tok> { item[0] };
            int i = 1;
            string type = item[i].Text.ToLowerInvariant();
            string typeText = item[i].Text;
            i++;
            if (i < item.Count && item[i].IsOp("("))
            {
                int c = Close(item, i);
                typeText += Text(item.Skip(i).Take(c - i + 1));
                i = c + 1;
            }
            string collation = null;
            switch (type)
            {
                case "uniqueidentifier": r.Add(Raw(typeText + " TEXT")); collation = SqlServerCatalog.GuidCollation; break;
                case "numeric": case "decimal":
                    // the scale goes into the name too: SQLite hands back only the name before '('
                    Match scale = Regex.Match(typeText, @",\s*(\d+)\s*\)");
                    r.Add(Raw(scale.Success ? type + " s" + scale.Groups[1].Value + typeText.Substring(type.Length) : typeText));
                    break;
                case "datetime": case "smalldatetime": case "date": case "datetime2": case "time":
                    r.Add(Raw(typeText + " TEXT")); collation = SqlServerCatalog.DateCollation; break;
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    r.Add(Raw(typeText)); collation = SqlServerCatalog.Collation; break;
                default: r.Add(Raw(typeText)); break;
            }
            for (; i < item.Count; i++)
            {
                Tok t = item[i];
                if (t.Is("COLLATE") && i + 1 < item.Count)
                {
                    string name = item[++i].Text;
                    if (collation == SqlServerCatalog.Collation && name.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0) collation = "BINARY";
                    continue;
                }
                if (t.Is("DEFAULT") && i + 2 < item.Count && item[i + 1].Kind == TokKind.Word && item[i + 2].IsOp("("))
                {
                    int c = Close(item, i + 2);
                    r.Add(t);
                    r.Add(Op("("));
                    r.AddRange(item.Skip(i + 1).Take(c - i));
                    r.Add(Op(")"));
                    i = c;
                    continue;
                }
                r.Add(t);
            }
            if (collation != null) { r.Add(W("COLLATE")); r.Add(W(collation)); }
            return r;
        }

        // ---------------------------------------------------------------- expressions

        /// <summary>Statement text for SQLite, and the SQL Server type of each aliased output column it can tell.</summary>
        public static string ToSqlite(List<Tok> s, Func<string, bool> isStringVariable, out Dictionary<string, string> hints)
        {
            List<Tok> t = Expressions(s, isStringVariable);
            hints = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (t.Count == 0 || !t[0].Is("SELECT")) return Text(t);
            int from = FindTop(t, "FROM");
            int end = from < 0 ? new[] { "UNION", "WHERE", "ORDER", "GROUP", "LIMIT" }.Select(w => FindTop(t, w)).Where(x => x > 0).DefaultIfEmpty(t.Count).Min() : from;
            List<Tok> result = new List<Tok> { t[0] };
            foreach (List<Tok> item in SplitTop(t.Skip(1).Take(end - 1).ToList()))
            {
                if (result.Count > 1) result.Add(Op(","));
                result.AddRange(item);
                List<Tok> e = item.Count > 0 && item[0].Is("DISTINCT") ? item.Skip(1).ToList() : item;
                if (e.Count == 0) continue;
                Tok last = e[e.Count - 1];
                Tok before = e.Count >= 2 ? e[e.Count - 2] : null;
                bool aliased = before != null && (last.IsName || last.Kind == TokKind.Str) && (before.Is("AS") || before.Kind != TokKind.Op || before.IsOp(")"));
                if (aliased)
                {
                    Tok expr = e[0];
                    if ((e.Count == 3 && e[1].Is("AS") || e.Count == 2) && expr.Hint != null) hints[last.Text] = expr.Hint;
                    continue;
                }
                // an expression without alias has no name at SQL Server (SQLite would name it by its text)
                bool column = (e.Count == 1 && (e[0].IsName && !e[0].Is("NULL") || e[0].IsOp("*")))
                    || (e.Count % 2 == 1 && Enumerable.Range(0, e.Count).All(k => k % 2 == 1 ? e[k].IsOp(".") : e[k].IsName || (k == e.Count - 1 && e[k].IsOp("*"))));
                if (!column) { result.Add(W("AS")); result.Add(new Tok(TokKind.Ident, string.Empty)); }
            }
            result.AddRange(t.Skip(end));
            return Text(result);
        }

        static List<Tok> Expressions(List<Tok> s, Func<string, bool> isStringVariable)
        {
            List<Tok> r = new List<Tok>();
            string limit = null;
            for (int i = 0; i < s.Count; i++)
            {
                Tok t = s[i];
                // dbo.X, master..sysdatabases, sys.server_principals
                if ((t.Is("dbo") || t.Is("master") || t.Is("sys")) && i + 1 < s.Count && s[i + 1].IsOp(".") && !(i > 0 && s[i - 1].IsOp(".")))
                {
                    bool sys = t.Is("sys");
                    while (i + 1 < s.Count && s[i + 1].IsOp(".")) i++;
                    if (i + 1 < s.Count && s[i + 1].Is("dbo")) { i++; while (i + 1 < s.Count && s[i + 1].IsOp(".")) i++; }
                    if (sys && i + 1 < s.Count && s[i + 1].Is("databases")) { i++; r.Add(W("sysdatabases")); }
                    continue;
                }
                if (t.Is("SELECT"))
                {
                    r.Add(t);
                    if (i + 1 < s.Count && s[i + 1].Is("DISTINCT")) r.Add(s[++i]);
                    if (i + 1 < s.Count && s[i + 1].Is("TOP"))
                    {
                        i += 2;
                        if (s[i].IsOp("(")) { int c = Close(s, i); limit = Text(Expressions(s.Skip(i + 1).Take(c - i - 1).ToList(), isStringVariable)); i = c; }
                        else limit = s[i].Sql;
                        // This stub rejects TOP .. PERCENT with error 102, unlike SQL Server,
                        // which accepts TOP (n) PERCENT and returns that share of the rows.
                        if (i + 1 < s.Count && s[i + 1].Is("PERCENT")) throw new SqlException(102, "TOP .. PERCENT is not supported.");
                    }
                    continue;
                }
                if (t.IsOp("("))
                {
                    int c = Close(s, i);
                    List<Tok> inner = Expressions(s.Skip(i + 1).Take(c - i - 1).ToList(), isStringVariable);
                    string hint = inner.Count == 1 ? inner[0].Hint : null;
                    if (inner.Count > 0 && inner[0].Is("SELECT"))
                    {
                        // the type of a scalar sub-query is that of its single column
                        int from = FindTop(inner, "FROM");
                        List<Tok> items = inner.Skip(1).Take((from < 0 ? inner.Count : from) - 1).ToList();
                        hint = items.Count >= 1 && SplitTop(items).Count == 1 ? items[0].Hint : null;
                    }
                    r.Add(Raw("(" + Text(inner) + ")", hint));
                    i = c;
                    continue;
                }
                if (t.Kind == TokKind.Word && i + 1 < s.Count && s[i + 1].IsOp("(") && !Keywords.Contains(t.Text) || (t.Is("LEFT") || t.Is("RIGHT")) && i + 1 < s.Count && s[i + 1].IsOp("("))
                {
                    int c = Close(s, i + 1);
                    List<List<Tok>> args = SplitTop(s.Skip(i + 2).Take(c - i - 2).ToList());
                    if (args.Count == 1 && args[0].Count == 0) args.Clear();
                    r.Add(Function(t.Text, args, isStringVariable));
                    i = c;
                    continue;
                }
                if (t.Kind == TokKind.Var && isStringVariable(t.Text)) t = new Tok(TokKind.Var, t.Text, "varchar");
                r.Add(t);
            }
            if (limit != null) { r.Add(W("LIMIT")); r.Add(Raw(limit)); }
            return Concatenation(r, isStringVariable);
        }

        static Tok Function(string name, List<List<Tok>> rawArgs, Func<string, bool> isStringVariable)
        {
            string upper = name.ToUpperInvariant();
            if (upper == "CAST" && rawArgs.Count == 1)
            {
                int asAt = rawArgs[0].FindLastIndex(x => x.Is("AS"));
                List<Tok> type = rawArgs[0].Skip(asAt + 1).ToList();
                List<Tok> value = Expressions(rawArgs[0].Take(asAt).ToList(), isStringVariable);
                return Typed("tsql_convert('" + Text(type) + "', " + Text(value) + ")", BaseType(type));
            }
            if (upper == "CONVERT" && rawArgs.Count >= 2)
            {
                string rest = string.Join(", ", rawArgs.Skip(1).Select(a => Text(Expressions(a, isStringVariable))));
                return Typed("tsql_convert('" + Text(rawArgs[0]) + "', " + rest + ")", BaseType(rawArgs[0]));
            }
            if ((upper == "DATEADD" || upper == "DATEPART") && rawArgs.Count >= 2)
            {
                string rest = string.Join(", ", rawArgs.Skip(1).Select(a => Text(Expressions(a, isStringVariable))));
                return Raw("tsql_" + upper.ToLowerInvariant() + "('" + rawArgs[0][0].Text + "', " + rest + ")", upper == "DATEADD" ? "datetime" : "int");
            }
            List<Tok>[] a = rawArgs.Select(x => Expressions(x, isStringVariable)).ToArray();
            string[] args = a.Select(x => Text(x)).ToArray();
            string all = string.Join(", ", args);
            string Hint(int k) { return k < a.Length && a[k].Count == 1 ? a[k][0].Hint : null; }
            switch (upper)
            {
                case "ISNULL": return Raw("IFNULL(" + all + ")", Hint(0) ?? Hint(1));
                case "LEN": return Raw("tsql_len(" + all + ")", "int");
                case "SUBSTRING": return Typed("tsql_substring(" + all + ")", "varchar");
                case "LEFT": return Typed("tsql_left(" + all + ")", "varchar");
                case "RIGHT": return Typed("tsql_right(" + all + ")", "varchar");
                case "NEWID": return Raw("newid()", "uniqueidentifier");
                case "COUNT": return Raw("COUNT(" + all + ")", "int");
                case "REPLACE": return Typed("REPLACE(" + all + ")", "varchar");
                case "MAX": case "MIN": return Raw(name + "(" + all + ")", Hint(0));
                case "DATABASEPROPERTYEX": return Raw("databasepropertyex(" + all + ")", "int");
                // Only the first argument of OBJECT_ID is used here, and any object-type argument
                // is ignored, unlike SQL Server, which uses it to limit the lookup to objects of
                // that type.
                case "OBJECT_ID": return Raw("(SELECT id FROM sysobjects WHERE name = " + args[0] + ")", "int");
                default: return Raw(name + "(" + all + ")");
            }
        }

        /// <summary>
        /// A text-valued expression keeps the server's collation, as SQL Server's expressions over
        /// columns do (SQLite would compare a function's result binary).
        /// </summary>
        static Tok Typed(string sql, string hint)
        {
            return IsStringHint(hint) ? Raw("(" + sql + " COLLATE " + SqlServerCatalog.Collation + ")", hint) : Raw(sql, hint);
        }

        static string BaseType(List<Tok> type)
        {
            return type.Count > 0 ? type[0].Text.ToLowerInvariant() : null;
        }

        static bool IsStringHint(string hint)
        {
            return hint != null && (hint.EndsWith("char") || hint.EndsWith("text") || hint == "sysname");
        }

        static bool IsNumberHint(string hint)
        {
            return hint == "int" || hint == "smallint" || hint == "bigint" || hint == "tinyint" || hint == "numeric" || hint == "decimal" || hint == "float" || hint == "money" || hint == "bit";
        }

        static readonly HashSet<string> Arithmetic = new HashSet<string> { "+", "-", "*", "/", "%", "." , "||"};

        /// <summary>
        /// '+' is string concatenation when an operand is text: a string literal, a text variable,
        /// a CONVERT/CAST to char or a string function. Between numbers it stays '+'; where the
        /// operand types can't be told, tsql_add decides on the values.
        /// </summary>
        static List<Tok> Concatenation(List<Tok> t, Func<string, bool> isStringVariable)
        {
            if (!t.Any(x => x.IsOp("+"))) return t;
            List<Tok> r = new List<Tok>();
            int i = 0;
            while (i < t.Count)
            {
                if (t[i].Is("CASE"))
                {
                    int depth = 0, k = i;
                    for (; k < t.Count; k++)
                    {
                        if (t[k].Is("CASE")) depth++;
                        else if (t[k].Is("END") && --depth == 0) break;
                    }
                    List<Tok> inner = Concatenation(t.Skip(i + 1).Take(k - i - 1).ToList(), isStringVariable);
                    string hint = inner.Where((x, n) => n > 0 && inner[n - 1].Is("THEN")).Select(x => x.Hint).FirstOrDefault(h => h != null);
                    r.Add(Raw("CASE " + Text(inner) + " END", hint));
                    i = k + 1;
                    continue;
                }
                bool boundary = t[i].Kind == TokKind.Op ? !Arithmetic.Contains(t[i].Text) : t[i].Kind == TokKind.Word && Keywords.Contains(t[i].Text) && !t[i].Is("NULL");
                if (boundary) { r.Add(t[i]); i++; continue; }
                int j = i;
                while (j < t.Count)
                {
                    bool b = t[j].Kind == TokKind.Op ? !Arithmetic.Contains(t[j].Text) : t[j].Kind == TokKind.Word && Keywords.Contains(t[j].Text) && !t[j].Is("NULL");
                    if (b) break;
                    j++;
                }
                r.AddRange(Additive(t.Skip(i).Take(j - i).ToList()));
                i = j;
            }
            return r;
        }

        static List<Tok> Additive(List<Tok> seg)
        {
            if (!seg.Any(x => x.IsOp("+"))) return seg;
            List<List<Tok>> operands = new List<List<Tok>> { new List<Tok>() };
            List<string> ops = new List<string>();
            foreach (Tok x in seg)
            {
                bool binary = operands[operands.Count - 1].Count > 0;
                if (binary && (x.IsOp("+") || x.IsOp("-"))) { ops.Add(x.Text); operands.Add(new List<Tok>()); continue; }
                operands[operands.Count - 1].Add(x);
            }
            string OperandKind(List<Tok> o)
            {
                if (o.Count != 1) return o.Any(x => x.IsOp("*") || x.IsOp("/") || x.IsOp("%")) ? "number" : null;
                if (IsStringHint(o[0].Hint)) return "string";
                if (IsNumberHint(o[0].Hint)) return "number";
                return null;
            }
            string acc = Text(operands[0]);
            string accKind = OperandKind(operands[0]);
            for (int k = 0; k < ops.Count; k++)
            {
                string o = Text(operands[k + 1]);
                string kind = OperandKind(operands[k + 1]);
                if (ops[k] == "-") { acc = "(" + acc + ") - (" + o + ")"; accKind = "number"; }
                else if (accKind == "string" || kind == "string") { acc = "(" + acc + ") || (" + o + ")"; accKind = "string"; }
                else if (accKind == "number" && kind == "number") acc = "(" + acc + ") + (" + o + ")";
                else { acc = "tsql_add(" + acc + ", " + o + ")"; accKind = null; }
            }
            return new List<Tok> { accKind == "string" ? Typed(acc, "varchar") : Raw("(" + acc + ")") };
        }
    }
}
