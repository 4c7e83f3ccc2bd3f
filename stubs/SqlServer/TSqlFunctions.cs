// Stand-in for SQL Server's built-in functions and type conversions (CONVERT/CAST, dates, LEN, ..), over SQLite's values.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    /// <summary>SQL Server's built-in functions and conversions, over SQLite's values.</summary>
    internal static class TSqlFunctions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Regex GuidText = new Regex(@"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}$");
        static readonly Regex DateTimeText = new Regex(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?$");

        public static string FormatDate(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv); }

        public static object ParseDate(object value)
        {
            switch (value)
            {
                case null: return null;
                case DateTime d: return d;
                case long l: return new DateTime(1900, 1, 1).AddDays(l);
                case double x: return new DateTime(1900, 1, 1).AddDays(x);
            }
            string s = System.Convert.ToString(value, Inv).Trim();
            string[] formats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK" };
            if (DateTime.TryParseExact(s, formats, Inv, DateTimeStyles.None, out DateTime dt)) return dt;
            if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out dt)) return dt;
            return null;
        }

        public static Type ClrType(string type)
        {
            switch (type)
            {
                case "uniqueidentifier": return typeof(Guid);
                case "datetime": case "smalldatetime": case "date": case "datetime2": return typeof(DateTime);
                case "bit": return typeof(bool);
                case "int": return typeof(int);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bigint": return typeof(long);
                case "numeric": case "decimal": case "money": case "smallmoney": return typeof(decimal);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname": return typeof(string);
                case "varbinary": case "binary": case "image": return typeof(byte[]);
                default: return null;
            }
        }

        /// <summary>A SQLite value as the CLR value SQL Server's client gives for that column type.</summary>
        public static object ToClr(string type, object v)
        {
            if (v == null) return DBNull.Value;
            try
            {
                int scale = -1;
                if (type != null && type.Contains(' '))
                {
                    scale = int.Parse(type.Substring(type.IndexOf(' ') + 1), Inv);
                    type = type.Substring(0, type.IndexOf(' '));
                }
                switch (ClrType(type)?.Name)
                {
                    case "Guid": return v is byte[] b ? new Guid(b) : Guid.Parse(System.Convert.ToString(v, Inv));
                    case "DateTime": return ParseDate(v) ?? throw new FormatException("Not a date: " + v);
                    case "Boolean": return System.Convert.ToInt64(v, Inv) != 0;
                    case "Int32": return System.Convert.ToInt32(v, Inv);
                    case "Int16": return System.Convert.ToInt16(v, Inv);
                    case "Byte": return System.Convert.ToByte(v, Inv);
                    case "Int64": return System.Convert.ToInt64(v, Inv);
                    case "Decimal":
                        decimal m = v is string s ? decimal.Parse(s, NumberStyles.Float, Inv) : System.Convert.ToDecimal(v, Inv);
                        return scale < 0 ? m : decimal.Parse(m.ToString("F" + scale, Inv), Inv);     // with the column's scale, as 12.50
                    case "Double": return System.Convert.ToDouble(v, Inv);
                    case "Single": return System.Convert.ToSingle(v, Inv);
                    case "String": return System.Convert.ToString(v, Inv);
                    case "Byte[]": return v is byte[] ? v : Text.Encoding.UTF8.GetBytes(System.Convert.ToString(v, Inv));
                }
            }
            catch (FormatException e)
            {
                throw new SqlException(245, "Conversion failed when converting the value '" + v + "' to data type " + type + ".", e);
            }
            // an expression: the value tells the type
            switch (v)
            {
                case long l: return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case double d: return (decimal)d;
                case string s when GuidText.IsMatch(s): return Guid.Parse(s);
                case string s when DateTimeText.IsMatch(s): return ParseDate(s);
                default: return v;
            }
        }

        /// <summary>CONVERT(type, value[, style]) / CAST(value AS type).</summary>
        public static object Convert(string type, object value, long? style)
        {
            if (value == null) return null;
            string baseType = type.Split('(')[0].Trim().ToLowerInvariant();
            int? length = null;
            Match m = Regex.Match(type, @"\(\s*(\d+)");
            if (m.Success) length = int.Parse(m.Groups[1].Value, Inv);
            switch (baseType)
            {
                case "uniqueidentifier":
                    if (value is byte[] b) return new Guid(b).ToString();
                    if (!Guid.TryParse(System.Convert.ToString(value, Inv), out Guid g))
                        throw new SqliteException("Conversion failed when converting from a character string to uniqueidentifier.", 1);
                    return g.ToString();
                case "bit":
                    if (value is string bs) return bs.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : bs.Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : (System.Convert.ToDouble(bs, Inv) != 0 ? 1L : 0L);
                    return System.Convert.ToDouble(value, Inv) != 0 ? 1L : 0L;
                case "int": case "smallint": case "tinyint": case "bigint":
                    if (value is double dd) return (long)Math.Truncate(dd);
                    return System.Convert.ToInt64(System.Convert.ToString(value, Inv).Trim(), Inv);
                case "numeric": case "decimal": case "money": case "float": case "real":
                    {
                        double x = System.Convert.ToDouble(value is string ds ? ds.Trim() : value, Inv);
                        Match scale = Regex.Match(type, @",\s*(\d+)");
                        if (baseType == "money") return Math.Round(x, 4);
                        return scale.Success ? Math.Round(x, int.Parse(scale.Groups[1].Value, Inv), MidpointRounding.AwayFromZero) : baseType == "numeric" || baseType == "decimal" ? Math.Round(x, MidpointRounding.AwayFromZero) : x;
                    }
                case "datetime": case "smalldatetime": case "date": case "datetime2":
                    {
                        // Only style 112 changes how text is read as a date in this stub, and
                        // other styles are ignored. SQL Server honours them, so CONVERT(datetime,
                        // '31/12/2020', 103) works there.
                        object d = style == 112 && value is string s112 && s112.Length >= 8
                            ? DateTime.ParseExact(s112.Substring(0, 8), "yyyyMMdd", Inv)
                            : ParseDate(value);
                        if (d == null) throw new SqliteException("Conversion failed when converting date and/or time from character string.", 1);
                        DateTime dt = (DateTime)d;
                        return FormatDate(baseType == "date" ? dt.Date : dt);
                    }
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    {
                        string s = ToText(value, style);
                        if (length.HasValue && s.Length > length.Value) s = s.Substring(0, length.Value);
                        else if (!length.HasValue && !type.Contains("(") && s.Length > 30 && !(value is string)) s = s.Substring(0, 30);
                        return s;
                    }
                default:
                    return value;
            }
        }

        static string ToText(object value, long? style)
        {
            switch (value)
            {
                case double d:
                    return d.ToString("0.##########", Inv);
                case string s when GuidText.IsMatch(s):
                    return s.ToUpperInvariant();
                case string s when DateTimeText.IsMatch(s) || (style.HasValue && ParseDate(s) != null):
                    {
                        DateTime dt = (DateTime)ParseDate(s);
                        switch (style)
                        {
                            case 126: case 127: return dt.ToString(dt.Millisecond == 0 ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-ddTHH:mm:ss.fff", Inv);
                            case 112: return dt.ToString("yyyyMMdd", Inv);
                            case 120: case 20: return dt.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                            case 121: case 21: return dt.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
                            case 23: return dt.ToString("yyyy-MM-dd", Inv);
                            case 108: case 8: return dt.ToString("HH:mm:ss", Inv);
                            // Any style not listed here, such as 103, gets this one layout in this
                            // stub, while SQL Server gives each style its own layout.
                            default: return dt.ToString("MMM d yyyy h:mmtt", Inv);
                        }
                    }
                default:
                    return System.Convert.ToString(value, Inv);
            }
        }

        public static string Substring(string s, long? start, long? length)
        {
            if (s == null || start == null || length == null) return null;
            // A negative length yields an empty string in this stub, while SQL Server raises an
            // invalid length error.
            long from = start.Value - 1, to = from + length.Value;
            from = Math.Max(0, from);
            to = Math.Min(s.Length, to);
            return to <= from ? string.Empty : s.Substring((int)from, (int)(to - from));
        }

        static string Part(string part)
        {
            switch (part.ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "qq": case "q": case "quarter": return "quarter";
                case "mm": case "m": case "month": return "month";
                case "dd": case "d": case "day": return "day";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "wk": case "ww": case "week": return "week";
                case "dw": case "weekday": return "weekday";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
                default: throw new SqliteException("'" + part + "' is not a recognized datepart option.", 1);
            }
        }

        public static string DateAdd(string part, long? n, object date)
        {
            if (n == null || !(ParseDate(date) is DateTime d)) return null;
            int k = (int)n.Value;
            switch (Part(part))
            {
                case "year": d = d.AddYears(k); break;
                case "quarter": d = d.AddMonths(3 * k); break;
                case "month": d = d.AddMonths(k); break;
                case "day": case "dayofyear": case "weekday": d = d.AddDays(k); break;
                case "week": d = d.AddDays(7 * k); break;
                case "hour": d = d.AddHours(k); break;
                case "minute": d = d.AddMinutes(k); break;
                case "second": d = d.AddSeconds(k); break;
                case "millisecond": d = d.AddMilliseconds(k); break;
            }
            return FormatDate(d);
        }

        public static long? DatePart(string part, object date)
        {
            if (!(ParseDate(date) is DateTime d)) return null;
            switch (Part(part))
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "day": return d.Day;
                case "dayofyear": return d.DayOfYear;
                case "week": return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                default: return d.Millisecond;
            }
        }

        /// <summary>'+' where the operand types were not known from the text: numbers add, text concatenates.</summary>
        public static object Add(object a, object b)
        {
            if (a == null || b == null) return null;
            // A string operand makes this stub concatenate, unlike SQL Server, which converts the
            // string to the other operand's numeric type, so '1' + 1 gives 2 there and '11' here.
            if (a is string || b is string) return System.Convert.ToString(a, Inv) + System.Convert.ToString(b, Inv);
            if (a is long x && b is long y) return x + y;
            return System.Convert.ToDouble(a, Inv) + System.Convert.ToDouble(b, Inv);
        }

        public static object DatabaseProperty(string property)
        {
            // These are fixed answers in this stub, while SQL Server reports the database's actual
            // settings and collation.
            switch ((property ?? string.Empty).ToLowerInvariant())
            {
                case "isautoclose": case "isautoshrink": return 0L;
                case "status": return "ONLINE";
                case "recovery": return "SIMPLE";
                case "collation": return "Finnish_Swedish_CI_AI";
                default: return null;
            }
        }
    }
}
