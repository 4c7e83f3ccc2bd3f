// Stand-in for SQL Server's client data reader (System.Data.SqlClient.SqlDataReader), over the batch's result sets.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : DbDataReader
    {
        readonly List<SqlResult> results;
        readonly int recordsAffected;
        readonly SqlConnection closeWith;
        int result;
        int row = -1;
        bool closed;

        internal SqlDataReader(List<SqlResult> results, int recordsAffected, SqlConnection closeWith)
        {
            this.results = results;
            this.recordsAffected = recordsAffected;
            this.closeWith = closeWith;
        }

        SqlResult Current { get { return result < results.Count ? results[result] : null; } }

        object[] Row
        {
            get
            {
                if (Current == null || row < 0 || row >= Current.Rows.Count) throw new InvalidOperationException("Invalid attempt to read when no data is present.");
                return Current.Rows[row];
            }
        }

        public override int FieldCount { get { return Current?.Names.Length ?? 0; } }
        public override bool HasRows { get { return Current != null && Current.Rows.Count > 0; } }
        public override bool IsClosed { get { return closed; } }
        public override int RecordsAffected { get { return recordsAffected; } }
        public override int Depth { get { return 0; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        /// <summary>
        /// Reading goes on after Close here, unlike SqlClient, which throws
        /// InvalidOperationException.
        /// </summary>
        public override bool Read()
        {
            if (Current == null || row + 1 >= Current.Rows.Count) { row = Current?.Rows.Count ?? 0; return false; }
            row++;
            return true;
        }

        public override bool NextResult()
        {
            result++;
            row = -1;
            return Current != null;
        }

        public override void Close()
        {
            if (closed) return;
            closed = true;
            closeWith?.Close();
        }

        public override string GetName(int ordinal) { return Current.Names[ordinal]; }
        public override Type GetFieldType(int ordinal) { return Current.Types[ordinal]; }
        public override string GetDataTypeName(int ordinal) { return GetFieldType(ordinal).Name; }

        public override int GetOrdinal(string name)
        {
            // Case-insensitive match only, unlike SqlClient, which prefers an exact-case name.
            int i = Array.FindIndex(Current.Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0) throw new IndexOutOfRangeException(name);
            return i;
        }

        public override object GetValue(int ordinal) { return Row[ordinal]; }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }

        public override bool IsDBNull(int ordinal) { return Row[ordinal] is DBNull; }
        public override bool GetBoolean(int ordinal) { return (bool)GetValue(ordinal); }
        public override byte GetByte(int ordinal) { return (byte)GetValue(ordinal); }
        /// <summary>
        /// Returns the first character here, unlike SqlClient, which throws NotSupportedException.
        /// </summary>
        public override char GetChar(int ordinal) { return GetString(ordinal)[0]; }
        public override DateTime GetDateTime(int ordinal) { return (DateTime)GetValue(ordinal); }
        public override decimal GetDecimal(int ordinal) { return (decimal)GetValue(ordinal); }
        public override double GetDouble(int ordinal) { return (double)GetValue(ordinal); }
        public override float GetFloat(int ordinal) { return (float)GetValue(ordinal); }
        public override Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
        public override short GetInt16(int ordinal) { return (short)GetValue(ordinal); }
        public override int GetInt32(int ordinal) { return (int)GetValue(ordinal); }
        public override long GetInt64(int ordinal) { return (long)GetValue(ordinal); }
        /// <summary>
        /// A DBNull value gives InvalidCastException here, unlike SqlClient's
        /// SqlNullValueException.
        /// </summary>
        public override string GetString(int ordinal) { return (string)GetValue(ordinal); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] b = (byte[])GetValue(ordinal);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - dataOffset));
            Array.Copy(b, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string s = GetString(ordinal);
            if (buffer == null) return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    }
}
