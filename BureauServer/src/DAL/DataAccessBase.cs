using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;
using Util.Object;
using Util.DataTypeExtension;
using Util.Transactions;
using BureauServer.BusinessObjects;
using Util.Diagnostics;

namespace BureauServer.DAL
{  
    public class DataAccessBase
    {
        /// <summary>
        /// Pairs a record member name (left of '=') with a result column name (right of '=').
        /// Matching against column names is exact and case-sensitive.
        /// </summary>
        public class ColumnNameTranslation
        {
            public string PropertyName;
            public string ColumnName;

            public ColumnNameTranslation(string propertyName, string columnName)
            {
                PropertyName = propertyName;
                ColumnName = columnName;
            }
        }


        /// <summary>
        /// Column names per table, filled lazily by GetColumnNames and kept for the life of the
        /// process, shared by all instances. A schema change is not seen until the process
        /// restarts.
        /// </summary>
        static Dictionary<string, List<string>> tablesColumnNames = null;




        /// <summary>
        /// Returns only the first result set. Fill names it tableName and names any further result
        /// sets tableName1, tableName2 and so on.
        /// </summary>
        protected static System.Data.DataTable GetDataTable(SqlConnection sqlConnection, string tableName, string command)
        {
            try
            {
                System.Data.DataSet ds;
                FillDataSet(out ds, sqlConnection, tableName, command);

                return ds.Tables[tableName];
            }
            catch (SqlException e)
            {
                Debug.ExceptionAlert(e);
                Trace.Write("Command:\n" + command);
                throw e;
            }
        }



        /// <summary>
        /// Överlagrad i syfte att göra felmeddelande mer informativa.
        /// Överlagring behövdes eftersom SqlDataAdapter är en sluten klass och följaktligen ej kan subkalssas. 
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="sqlConnection"></param>
        /// <param name="tableName"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static int FillDataSet(out System.Data.DataSet dataSet, SqlConnection sqlConnection, string tableName, string command)
        {
            return FillDataSet(out dataSet, sqlConnection, tableName, command, true); 
        }

        /// <summary>
        /// Fills a new DataSet and returns the number of rows added. On SqlException the error and
        /// the command are traced. If the connection is no longer open and reconnect is true, the
        /// fill is retried once on a new connection built from the same connection string. The
        /// retry passes false, so there is never a second retry, and the caller's connection object
        /// is not replaced.
        /// </summary>
        public static int FillDataSet(out System.Data.DataSet dataSet, SqlConnection sqlConnection, string tableName, string command, bool reconnect)
        {
            dataSet = null;

            SqlDataAdapter sqlDBAdapter = null;

            try
            {
                dataSet = new System.Data.DataSet();
                sqlDBAdapter = new SqlDataAdapter(command, sqlConnection);

                return sqlDBAdapter.Fill(dataSet, tableName);
            }
            catch (SqlException e)
            {
                Debug.ExceptionAlert(e);
                Trace.Write("Command:\n" + command);

                if ((sqlConnection.State != System.Data.ConnectionState.Open) && reconnect)
                {
                    Trace.Write("Error in FillDataSet, trying to reconnect.");
                    // Fill opens a closed connection itself and closes it afterwards, so the new
                    // connection needs no explicit Open.
                    sqlConnection = new SqlConnection(sqlConnection.ConnectionString);
                    return FillDataSet(out dataSet, sqlConnection, tableName, command, false);
                }

                throw e;
            }
            finally
            {
                // Also runs after the retry has returned, disposing the first adapter.
                if (sqlDBAdapter != null)
                {
                    sqlDBAdapter.Dispose();
                }
            }


        }

        /// <summary>
        /// Parses "Property=Column|Property=Column". Entries without '=' are skipped, and anything
        /// after a second '=' is ignored. Example: "Society=Company|Note1=Job" maps column Company
        /// to Society and column Job to Note1. An empty string gives an empty list.
        /// </summary>
        private static List<ColumnNameTranslation> GetColumnNameTranslations(ref string strColumnNameTranslations)
        {
            List<ColumnNameTranslation> cnts = new List<ColumnNameTranslation>();
            string[] strCreateColumnNameTranslations = strColumnNameTranslations.Split('|');
            if (strCreateColumnNameTranslations.Length > 0)
            {
                for (int i=0; i<strCreateColumnNameTranslations.Length; i++)
                {
                    string[] s = strCreateColumnNameTranslations[i].Split('=');
                    if (s.Length < 2)
                    {
                        continue;
                    }
                    cnts.Add(new ColumnNameTranslation(s[0], s[1]));
                }
            }
            return cnts;
        }

        /// <summary>
        /// Maps one column value onto record in this order: a translation (first match wins, exact
        /// and case-sensitive), then the column name itself, then that name without a trailing 1, 2
        /// or 3. Example: column "Amount2" with nothing settable as Amount2 goes to Amount. Returns
        /// false when ObjectHelper could set none of these.
        /// </summary>
        private static bool SetFieldValue(object record, string columnName, object value, List<ColumnNameTranslation> cnts)
        {
            if (cnts != null)
            {
                foreach (ColumnNameTranslation cnt in cnts)
                {
                    if (cnt.ColumnName.Equals(columnName))
                    {
                        columnName = cnt.PropertyName;
                        break;
                    }
                }
            }
            if (ObjectHelper.SetValueViaReflection(record, columnName, value))
            {
                return true;
            }
            else
            {
                if (columnName.EndsWith("1") || columnName.EndsWith("2") || columnName.EndsWith("3"))
                {
                    return ObjectHelper.SetValueViaReflection(record, columnName.Substring(0, columnName.Length - 1), value);
                }
            }
            return false;
        }


        /// <summary>
        /// Hämta en post (DataRow) med mha ett SQL kommando.
        /// </summary>
        /// <param name="sqlConnection">sqlConnection</param>
        /// <param name="tableName">tableName</param>
        /// <param name="command">SQL command.</param>
        /// <param name="record">
        /// I detta fält skickas en instans av aktuell klass (FiscalYear, Account, Verification osv.)
        /// med fälten som ska fyllas i, namngivna med samma namn som i SQL-tabellen.
        /// </param>
        /// <returns>true if OK</returns>
        /// <remarks>Kan hanteras med GetDataRow (den med enbart tre arguement) om inga column-namnbyten behöver göras.</remarks>
        public bool GetDataRow(SqlConnection sqlConnection, string tableName, string command, ref object record)
        {
            // With an empty translation list, column names must match member names, apart from the
            // trailing 1, 2 or 3 fallback.
            return GetDataRow(sqlConnection, tableName, command, new List<ColumnNameTranslation>(), ref record);
        }

        /// <summary>
        /// Hämta en post (DataRow) med mha ett SQL kommando.
        /// </summary>
        /// <param name="sqlConnection">sqlConnection</param>
        /// <param name="tableName">tableName</param>
        /// <param name="command">SQL command.</param>
        /// <param name="columnNameTranslations">
        /// Byter namn (mappar) mellan objektets fält (definierat i record) och kolumnen i DataTable.
        /// Normalt är dessa namn lika (sett ur programmerarvy).
        /// Mappningen skrivs in som en sträng där mappningen separeras av '=' (namn på fält samt kolumn)
        /// och detta ges därefter (flera namnbyten kan göra i samma sträng):
        /// </param>
        /// <param name="record">
        /// I detta fält skickas en instans av aktuell klass (FiscalYear, Account, Verification osv.)
        /// med fälten som ska fyllas i, namngivna med samma namn som i SQL-tabellen.
        /// </param>
        /// <returns>true if OK</returns>
        /// <example>
        ///   	string strColumnNameTranslations = "CycleText=[Text]|Society=Company|Note=Description|Note1=Job";
        /// </example>
        public bool GetDataRow(SqlConnection sqlConnection, string tableName, string command, string columnNameTranslations, ref object record)
        {
            List<DataAccessBase.ColumnNameTranslation> cnts = GetColumnNameTranslations(ref columnNameTranslations);
            return GetDataRow(sqlConnection, tableName, command, cnts, ref record);
        }

        /// <summary>
        /// Hämta en post (DataRow) med mha ett SQL kommando.
        /// </summary>
        /// <param name="sqlConnection">The SQL connection.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="command">The command.</param>
        /// <param name="cnts">The column name translations.</param>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        protected bool GetDataRow(SqlConnection sqlConnection, string tableName, string command, List<ColumnNameTranslation> cnts, ref object record)
        {
            // Exactly one row is required. Zero or several rows set record to null and return
            // false. DBNull becomes null, and a column that maps to nothing is ignored.
            try
            {
                DataTable certainDataTable = GetDataTable(sqlConnection, tableName, command);

                if (certainDataTable.Rows.Count != 1)
                {
                    record = null;
                    return false;
                }

                DataRow certainDataRow = certainDataTable.Rows[0];

                //Set data to object properties (or fields).
                //use reflection to assign values based on column name into object "record".
                foreach (DataColumn column in certainDataTable.Columns)
                {
                    string name = column.ColumnName;
                    object value = certainDataRow[name];

                    if (value is System.DBNull)
                        value = null;

                    SetFieldValue(record, name, value, cnts);
                }
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }



        /// <summary>
        /// An empty result gives null. More than one row, or a first cell that is not Int32
        /// (including NULL or a bigint value), throws with the command text in the message.
        /// Example: SELECT COUNT(*) returns int and passes; COUNT_BIG returns bigint and throws.
        /// </summary>
        protected int? GetDataInt(SqlConnection sqlConnection, string tableName, string command)
        {
            try
            {
                DataTable certainDataTable = GetDataTable(sqlConnection, tableName, command);

                if (certainDataTable.Rows.Count == 0)
                {
                    return null;
                }

                if (certainDataTable.Rows.Count != 1 || 
                    certainDataTable.Columns.Count < 1 || 
                    certainDataTable.Rows[0][0].GetType() != Type.GetType("System.Int32"))
                {
                    throw new Exception(String.Format("GetDataInt: missformed expression '{0}'", command));
                }

                int val = (int)certainDataTable.Rows[0][0];
                return val;
            }
            catch (SqlException e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// An empty result gives an empty list, never null. Only the first row's cell is
        /// type-checked; later rows are cast directly, so a NULL there throws InvalidCastException.
        /// Columns after the first are ignored.
        /// </summary>
        protected List<string> GetDataStrings(SqlConnection sqlConnection, string tableName, string command)
        {
            try
            {
                List<string> list = new List<string>();
                
                DataTable certainDataTable = GetDataTable(sqlConnection, tableName, command);


                if (certainDataTable.Rows.Count == 0)
                {
                    return list;
                }

                if (certainDataTable.Columns.Count < 1 ||
                    certainDataTable.Rows[0][0].GetType() != Type.GetType("System.String"))
                {
                    throw new Exception(String.Format("GetDataStrings: misformed expression '{0}'", command));
                }



                foreach (DataRow dataRow in certainDataTable.Rows)
                {
                    list.Add((string)dataRow[0]);
                }

                return list;
            }
            catch (SqlException e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }
        /// <summary>
        /// An empty result gives null. Otherwise exactly one row with a non-NULL string in the
        /// first column is required, or it throws.
        /// </summary>
        protected string GetDataString(SqlConnection sqlConnection, string tableName, string command)
        {
            try
            {
                DataTable certainDataTable = GetDataTable(sqlConnection, tableName, command);

                if (certainDataTable.Rows.Count == 0)
                {
                    return null;
                }
                
                if (certainDataTable.Rows.Count != 1 ||
                    certainDataTable.Columns.Count < 1 ||
                    certainDataTable.Rows[0][0].GetType() != Type.GetType("System.String"))
                {
                    throw new Exception(String.Format("GetDataString: misformed expression '{0}'", command));
                }
              
                string val = (string)certainDataTable.Rows[0][0];
                return val;
            }
            catch (SqlException e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// An empty result gives null. Otherwise exactly one row with a non-NULL Guid in the first
        /// column is required, or it throws.
        /// </summary>
        protected System.Guid? GetDataGuid(SqlConnection sqlConnection, string tableName, string command)
        {
            try
            {
                DataTable certainDataTable = GetDataTable(sqlConnection, tableName, command);

                if (certainDataTable.Rows.Count == 0)
                {
                    return null;
                }

                if (certainDataTable.Rows.Count != 1 ||
                    certainDataTable.Columns.Count < 1 ||
                    certainDataTable.Rows[0][0].GetType() != Type.GetType("System.Guid"))
                {
                    throw new Exception(String.Format("GetDataGuid: misformed expression '{0}'", command));
                }

                Guid val = (Guid)certainDataTable.Rows[0][0];
                return val;
            }
            catch (SqlException e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }        

        /// <summary>
        /// Returns a new record that the caller has already added to its own collection; the
        /// mapping code only fills it.
        /// </summary>
        public delegate object CreateAndAddDelegate();
        /// <summary>
        /// Receives the kind of record to create: tableName for the main record, or the text after
        /// "Table_" for a segment.
        /// </summary>
        public delegate object CreateAndAddDelegateWithTable(string table);
        
        public delegate void PrepareMainCollectionDelegate(int noOfMainEntriesToAllocate);

        /// <summary>
        /// Returns true when it handled the column itself; false passes the column on to the
        /// default mapping.
        /// </summary>
        public delegate bool SetFieldValueDelegate(object record, string columnName, object value);

        /// <summary>
        /// Tells whether two objects share the same unique fields. SaveList uses it to pair deleted
        /// entries with changed ones.
        /// </summary>
        public delegate bool UniqueFieldsEqualsDelegate(BusinessObject o1, BusinessObject o2);

        [Obsolete("Use GetDataRows")]
        protected bool GetDataRows_Simple(
            SqlConnection sqlConnection,
            string tableName,
            string command,
            CreateAndAddDelegate createAndAddDelegate
            )
        {
            // The table name is also parsed as a translation string; a name without '=' gives an
            // empty list, so no translations apply.
            List<ColumnNameTranslation> cnts = GetColumnNameTranslations(ref tableName);
            DataTable dataTable = GetDataTable(sqlConnection, tableName, command);
            if (dataTable == null)
            {
                return false;
            }

            foreach (DataRow dataRow in dataTable.Rows)
            {
                object record = createAndAddDelegate();

                //Set data to object properties (or fields).
                //use reflection to assign values based on column name into object "record".
                foreach (DataColumn column in dataTable.Columns)
                {
                    string name = column.ColumnName;
                    object value = dataRow[name];

                    if (value is System.DBNull)
                        value = null;

                    SetFieldValue(record, name, value, cnts);
                }
            }

            return true;
        }


        /// <summary>
        /// Külla alla databasraderna (i dbTable) och invokera delegaytan i sin tur för varje.
        /// </summary>
        /// <param name="sqlConnection">sqlConnection</param>
        /// <param name="tableName">tableName att hämta data från</param>
        /// <param name="command">SQL kommando som genererar posterna ur den angivna tabellen</param>
        /// <param name="createAndAddDelegate">Delegat som ansvarar för att skapa ny post i anroparen och lägga till i egen lista eller annan struktur. Returvärde == ny post (object)</param>
        /// <param name="setFieldValueDelegate">Koppla ihop ej namnlikadanande delar mellan DB-tabell och object</param>
        /// <returns>true if OK</returns>
        /// <remarks>Ruinera aldrig genom att ändra denna, skriv en ny istället. Hjälp till med att göra rätt för alla i företaget INTE för dig själv!</remarks>
        public bool GetDataRows(SqlConnection sqlConnection,
            string tableName,
            string command,
            PrepareMainCollectionDelegate prepareMainCollectionDelegate,
            CreateAndAddDelegate createAndAddDelegate,
            SetFieldValueDelegate setFieldValueDelegate)
        {
            DataTable dataTable = GetDataTable(sqlConnection, tableName, command);
            if (dataTable == null)
            {
                return false;
            }

            prepareMainCollectionDelegate(dataTable.Rows.Count);


            foreach (DataRow dataRow in dataTable.Rows)
            {
                object record = createAndAddDelegate();

                //Set data to object properties (or fields).
                foreach (DataColumn column in dataTable.Columns)
                {
                    string name = column.ColumnName;
                    object value = dataRow[name];

                    if (value is System.DBNull)
                        value = null;
  
                    // The caller's delegate gets first chance at each column. Only when it returns
                    // false is the default mapping used, without column name translations.
                    if (!setFieldValueDelegate(record, name, value))
                    {
                        SetFieldValue(record, name, value,null);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// The data access base get data rows.
        /// </summary>
        /// <param name="sqlConnection">
        /// The sql connection.
        /// </param>
        /// <param name="tableName">
        /// The table name.
        /// </param>
        /// <param name="command">
        /// The command.
        /// </param>
        /// <param name="prepareMainCollectionDelegate">
        /// The prepare main collection delegate.
        /// </param>
        /// <param name="createAndAddDelegate">
        /// The create and add delegate.
        /// </param>
        /// <returns>
        /// The data access base get data rows.
        /// </returns>
        public bool GetDataRows(SqlConnection sqlConnection, 
            string tableName,
            string command,
            PrepareMainCollectionDelegate prepareMainCollectionDelegate,
            CreateAndAddDelegateWithTable createAndAddDelegate)
        {
            return this.GetDataRows(
                sqlConnection, 
                tableName, 
                command, 
                new List<ColumnNameTranslation>(), 
                prepareMainCollectionDelegate, 
                createAndAddDelegate);
        }


        /// <summary>
        ///     Külla alla databasraderna (i dbTable) och invokera delegaytan i sin tur för varje.
        /// </summary>
        /// <param name="sqlConnection">
        ///     The sql connection.
        /// </param>
        /// <param name="tableName">
        ///     TableName att hämta data från
        /// </param>
        /// <param name="command">
        ///     SQL kommando som genererar posterna ur den angivna tabellen
        /// </param>
        /// <param name="prepareMainCollectionDelegate">
        /// The prepare Main Collection Delegate.
        /// </param>
        /// <param name="createAndAddDelegate">
        ///     Delegat som ansvarar för att skapa ny post i anroparen och lägga till i egen lista eller annan struktur. Returvärde == ny post (object)
        /// </param>
        /// <returns>true if OK</returns>
        /// <remarks>Ruinera aldrig genom att ändra denna, skriv en ny istället. Hjälp till med att göra rätt för alla i företaget INTE för dig själv!</remarks>
        public bool GetDataRows(
            SqlConnection sqlConnection, 
            string tableName, 
            string command, 
            string columnNameTranslations,
            PrepareMainCollectionDelegate prepareMainCollectionDelegate, 
            CreateAndAddDelegateWithTable createAndAddDelegate)
        {
            List<DataAccessBase.ColumnNameTranslation> cnts = GetColumnNameTranslations(ref columnNameTranslations);
            return this.GetDataRows(
                sqlConnection, 
                tableName, 
                command, 
                cnts,
                prepareMainCollectionDelegate, 
                createAndAddDelegate);
        }

        /// <summary>
        /// Külla alla databasraderna (i dbTable) och invokera delegaytan i sin tur för varje.
        /// </summary>
        /// <param name="sqlConnection">
        /// The sql connection.
        /// </param>
        /// <param name="tableName">
        /// TableName att hämta data från
        /// </param>
        /// <param name="command">
        /// SQL kommando som genererar posterna ur den angivna tabellen
        /// </param>
        /// <param name="prepareMainCollectionDelegate">
        /// The prepare Main Collection Delegate.
        /// </param>
        /// <param name="createAndAddDelegate">
        /// Delegat som ansvarar för att skapa ny post i anroparen och lägga till i egen lista eller annan struktur. Returvärde == ny post (object)
        /// </param>
        /// <returns>true if OK</returns>
        /// <remarks>Ruinera aldrig genom att ändra denna, skriv en ny istället. Hjälp till med att göra rätt för alla i företaget INTE för dig själv!</remarks>
        protected bool GetDataRows(
            SqlConnection sqlConnection, 
            string tableName, 
            string command,
            List<ColumnNameTranslation> cnts,
            PrepareMainCollectionDelegate prepareMainCollectionDelegate, 
            CreateAndAddDelegateWithTable createAndAddDelegate)
        {
            DataTable dataTable = DataAccessBase.GetDataTable(sqlConnection, tableName, command);
            if (dataTable == null)
            {
                return false;
            }

            // Receives the row count before any record is created, so the caller can size its
            // collection.
            prepareMainCollectionDelegate(dataTable.Rows.Count);

            // create only one FieldInfo instance for each of the properties (instead of one instance for each of the rows/objects)
            // Use null in case no info could be fetched
            PropertyInfo propDataNull = "".GetType().GetProperty("Empty");
            // Holds one PropertyInfo per column index, filled on the first row and reused for
            // every later row. This assumes createAndAddDelegate returns the same type for the
            // same name, so that a column index always lands on the same record type.
            PropertyInfo[] propInfosDataRowCols = new PropertyInfo[dataTable.Columns.Count];

            foreach (DataRow dataRow in dataTable.Rows)
            {
                // Record for the columns before the first "Table_" marker; tableName is passed as
                // its kind.
                object record = createAndAddDelegate(tableName);

                // Set data to object properties (or fields).
                int iFields = 0;
                // Set when a marker's segment holds only NULLs in this row. The columns of that
                // segment are then skipped for the row and no record is created for it.
                bool allNextAreNull = false; // these kind of tables will be ignored adding them to object model
                foreach (DataColumn column in dataTable.Columns)
                {
                    string name = column.ColumnName;
                    // A column named "Table_X" starts a new segment. The columns after it, up to
                    // the next marker, belong to a record created by createAndAddDelegate("X")
                    // rather than to the row's main record.
                    if (name.StartsWith("Table_", StringComparison.Ordinal))
                    {
                        allNextAreNull = true;
                        // Scans only the current segment, from the column after the marker up to
                        // the next "Table_" column. Example: with columns A, Table_Line, B, C,
                        // Table_Note, D, a row where B and C are both NULL creates no Line record,
                        // and D is still handled after the Table_Note marker. A marker that is
                        // last, or directly followed by another marker, counts as all NULL.
                        for (int nextI = iFields + 1; allNextAreNull && nextI < dataTable.Columns.Count; nextI++)
                        {
                            if (dataTable.Columns[nextI].ColumnName.StartsWith("Table_", StringComparison.Ordinal))
                            {
                                break;
                            }

                            if (!(dataRow[nextI] is System.DBNull))
                            {
                                allNextAreNull = false;
                            }
                        }

                        if (!allNextAreNull)
                        {
                            record = createAndAddDelegate(name.Substring("Table_".Length));
                        }
                        else
                        {
                            record = null;
                        }
                    }
                    else if (!allNextAreNull)
                    {
                        object value = dataRow[iFields];

                        if (value is System.DBNull)
                        {
                            value = null;
                        }

                        // Only create once for each object property (intead of creaing one for each instace)
                        if (propInfosDataRowCols[iFields] == null)
                        {
                            PropertyInfo prop;
                            foreach (ColumnNameTranslation cnt in cnts)
                            {
                                if (cnt.ColumnName.Equals(name))
                                {
                                    name = cnt.PropertyName;
                                    break;
                                }
                            }

                            try
                            {
                                // On the lookup pass the value is also assigned here, so the first
                                // row is not skipped. Later rows go through the cached entry
                                // instead.
                                Type tRecord = record.GetType();
                                prop = tRecord.GetProperty(name);
                                if (prop == null)
                                {
                                    // Fallback for numbered columns: a column "Note1" with no
                                    // Note1 property is written to Note. Only one trailing 1, 2 or
                                    // 3 is stripped.
                                    if (name.EndsWith("1", StringComparison.Ordinal) || 
                                        name.EndsWith("2", StringComparison.Ordinal) ||
                                        name.EndsWith("3", StringComparison.Ordinal))
                                    {
                                        string nameWithoutLastCharacter = name.Substring(0, name.Length - 1);
                                        prop = tRecord.GetProperty(nameWithoutLastCharacter);
                                    }
                                }

                                if (prop != null)
                                {
                                    prop.SetValue(record, value, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.ExceptionAlert(ex);
                                prop = null;
                            }

                            // adda prop to the cache and indicate that no property could be found by adding empty instance
                            propInfosDataRowCols[iFields] = prop;
                        }
                        else if (propInfosDataRowCols[iFields] != null)
                        {
                            // It is faster to use normal assignment for assignment but still getting typed result
                            if (propInfosDataRowCols[iFields] != propDataNull)
                            {
                                propInfosDataRowCols[iFields].SetValue(record, value, null);
                            }
                        }
                    }

                    iFields++;
                }
            }

            return true;
        }

        /// <summary>
        /// Külla alla databasraderna (i dbTable) och invokera delegaytan i sin tur för varje.
        /// </summary>
        /// <param name="sqlConnection">sqlConnection</param>
        /// <param name="tableName">TableName att hämta data från</param>
        /// <param name="command">SQL kommando som genererar posterna ur den angivna tabellen</param>
        /// <param name="createAndAddDelegate">Delegat som ansvarar för att skapa ny post i anroparen och lägga till i egen lista eller annan struktur. Returvärde == ny post (object)</param>
        /// <returns>true if OK</returns>
        /// <remarks>Ruinera aldrig genom att ändra denna, skriv en ny istället. Hjälp till med att göra rätt för alla i företaget INTE för dig själv!</remarks>
        [Obsolete("Use GetDataRows")]
        protected bool GetDataRowsByDataReader(SqlConnection sqlConnection, 
            string tableName,
            string command,
            string columnNameTranslations,
            PrepareMainCollectionDelegate prepareMainCollectionDelegate,
            CreateAndAddDelegateWithTable createAndAddDelegate)
        {
            List<DataAccessBase.ColumnNameTranslation> cnts = GetColumnNameTranslations(ref columnNameTranslations);
            
            SqlCommand sqlCommand = new SqlCommand(command, sqlConnection);
            // CloseConnection means that closing the reader below also closes sqlConnection.
            // Unlike GetDataRows, every "Table_" column creates a record here, even when its
            // columns are all NULL.
            SqlDataReader sqlDataReader = sqlCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);           

            while (sqlDataReader.Read())
            {
                object record = createAndAddDelegate(tableName);
               
                //Set data to object properties (or fields).
                for (int i = 0; i < sqlDataReader.FieldCount; i++)
                {
                    string name = sqlDataReader.GetName(i);
                    if (name.StartsWith("Table_", StringComparison.Ordinal))
                    {
                        record = createAndAddDelegate(name.Substring("Table_".Length));
                    }
                    else
                    {
                        object value = sqlDataReader.GetValue(i);

                        if (value is System.DBNull)
                            value = null;

                        SetFieldValue(record, name, value, cnts);
                    }
                }
            }
            
            sqlDataReader.Close();
            sqlDataReader.Dispose();

            return true;            
        }

        private static List<string> FetchColumnNamesFromDBTable(SqlConnection sqlConnection, string tableName)
        {
            List<string> columnNames;
            // WHERE 1=0 returns the column schema with no rows.
            DataTable dataTable = GetDataTable(sqlConnection, tableName,"SELECT * FROM " + tableName + " WHERE 1=0");
            if (dataTable == null)
            {
                return null;
            }

            columnNames = new List<string>();
            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                columnNames.Add(dataColumn.ColumnName);
            }
            return columnNames;
        }

        private static List<string> GetColumnNames(SqlConnection sqlConnection, string tableName)
        {
            if (tablesColumnNames == null)
            {
                tablesColumnNames = new Dictionary<string, List<string>>();
            }

            List<string> columnNames = null;
            // A failed fetch is not cached, so it is tried again on the next call.
            if (!tablesColumnNames.TryGetValue(tableName, out columnNames))
            {
                columnNames = FetchColumnNamesFromDBTable(sqlConnection, tableName);
                if (columnNames == null)
                {
                    return null;
                }

                tablesColumnNames.Add(tableName, columnNames);
            }
            return columnNames;
        }

        /// <summary>
        /// Renders a value as an SQL literal. null becomes NULL, bool becomes 0 or 1, and Int32 and
        /// Int16 are written unquoted. Strings, decimals, Guids and DateTime go through the
        /// extension methods.
        /// </summary>
        protected static string GetAssignSQLValueFromPropertyValue(object value)
        {
            if (value == null)
                return "NULL";

            if (value is System.Boolean)
            {
                if (((System.Boolean)value) == false)
                    return "0";
                else
                    return "1";
            }
            else if (value.GetType().ToString().EndsWith("Enum"))
            {
                return String.Format("{0}", (short)value);
            }
            else if (value is System.Int32 || value is System.Int16)
            {
                return String.Format("{0}", value);
            }
            else if (value is System.DateTime)
            {
                return String.Format("{0}", ((System.DateTime)value).ToStringSQLWithTime());
            }
            else if (value is System.DateTime?)
            {
                return String.Format("{0}", ((System.DateTime?)value).Value.ToStringSQLWithTime());
            }
            else if (value is System.String)
            {
                return (value as System.String).ToStringSQL();
            }
            else if (value is System.Decimal)
            {
                return ((System.Decimal)value).ToStringSQL();
            }
            else if (value is System.Decimal?)
            {
                return ((System.Decimal?)value).Value.ToStringSQL();
            }
            else if (value is System.Guid)
            {
                return ((System.Guid)value).ToStringSQL();
            }
            else if (value is System.Guid?)
            {
                return ((System.Guid?)value).Value.ToStringSQL();
            }
            else
            {
                // Single quotes are doubled, so it's becomes 'it''s'. Long, double and float also
                // end up here and are written quoted.
                return String.Format("'{0}'", value.ToString().Replace("'", "''"));
            }
        }


        /// <summary>
        /// Builds an UPDATE holding only the changed columns, or returns an empty string when
        /// nothing changed; callers test the length before executing. A column counts only when
        /// both objects expose a value under its name. Changed means exactly one side is null, or
        /// Equals returns false. Example: Amount going from 10 to 12 with everything else unchanged
        /// gives "UPDATE T SET Amount=12 WHERE key = id".
        /// </summary>
        public static string CreateUpdateSQLFromObjectDifferences(SqlConnection sqlConnection, string tableName, string uniqueColumnName, System.Guid uniqueId, BusinessObject originalBusinessObject, BusinessObject updatedBusinessObject)
        {
            List<string> columnNames = GetColumnNames(sqlConnection, tableName);

            StringBuilder sqlUpdateTemplate = new StringBuilder();

            foreach (string columnName in columnNames)
            {
                object originalValue;
                object updatedValue;

                if (ObjectHelper.GetValueViaReflection(originalBusinessObject, columnName, out originalValue) &&
                    ObjectHelper.GetValueViaReflection(updatedBusinessObject, columnName, out updatedValue))
                {
                    if ((updatedValue != null || originalValue != null) && //Not both are null                        
                        (updatedValue == null || originalValue == null || !updatedValue.Equals(originalValue))) //Not both are not null and not equal
                    {
                        sqlUpdateTemplate.AppendFormat("{0}={1},", columnName, GetAssignSQLValueFromPropertyValue(updatedValue));
                    }
                }
            }

            if (sqlUpdateTemplate.Length > 0)
            {
                // Drops the trailing comma left by the loop.
                sqlUpdateTemplate = sqlUpdateTemplate.Remove(sqlUpdateTemplate.Length - 1, 1);

                sqlUpdateTemplate.Insert(0, String.Format("UPDATE {0} SET \n", tableName));
                sqlUpdateTemplate.AppendFormat(" WHERE {0} = {1} \n", uniqueColumnName, uniqueId.ToStringSQL());
            }

            return sqlUpdateTemplate.ToString();
        }

        /// <summary>
        /// Writes every table column the object exposes, with nulls as NULL. At least one column
        /// must match; otherwise the Remove calls below get a negative index and throw.
        /// </summary>
        public static string CreateInsertSQLFromObject(SqlConnection sqlConnection, string tableName, BusinessObject newBusinessObject)
        {
            List<string> columnNames = GetColumnNames(sqlConnection, tableName);

            StringBuilder sqlColumns = new StringBuilder();
            StringBuilder sqlValues = new StringBuilder();

            foreach (string columnName in columnNames)
            {
                object value;

                if (ObjectHelper.GetValueViaReflection(newBusinessObject, columnName, out value))
                {
                    sqlColumns.Append(columnName + ",");
                    sqlValues.Append(GetAssignSQLValueFromPropertyValue(value) + ",");
                }
            }

            sqlColumns = sqlColumns.Remove(sqlColumns.Length - 1, 1);
            sqlValues = sqlValues.Remove(sqlValues.Length - 1, 1);

            string sql = String.Format(
                "INSERT INTO {0} ({1})\n VALUES ({2}) \n",
                tableName,
                sqlColumns,
                sqlValues);

            return sql;
        }

        /// <summary>
        /// Update record.
        /// </summary>
        /// <param name="sqlConnection">SqlConnection</param>
        /// <param name="tableName">TableName</param>
        /// <param name="uniqueColumnName">The key partition column.</param>
        /// <param name="updatedBusinessObject">BusinessObject with updated data/param>
        /// <returns>OpStatus</returns>
        public OpStatus UpdateRecord(
            SqlConnection sqlConnection, 
            string tableName, 
            string uniqueColumnName, 
            BusinessObject updatedBusinessObject)
        {
            // The key comes from OriginalBusinessObject, so a changed key on the updated object
            // still targets the stored row. OriginalBusinessObject must not be null; that
            // exception is thrown here rather than returned as an OpStatus.
            return UpdateRecord(
                sqlConnection, 
                tableName, 
                uniqueColumnName, 
                updatedBusinessObject.OriginalBusinessObject.GetUniqueId(), 
                updatedBusinessObject);
        }

        /// <summary>
        /// Update record.
        /// </summary>
        /// <param name="sqlConnection">SqlConnection</param>
        /// <param name="tableName">TableName</param>
        /// <param name="uniqueColumnName">The key partition column.</param>
        /// <param name="uniqueId">UniqueId</param>
        /// <param name="updatedBusinessObject">BusinessObject with updated data/param>
        /// <returns>OpStatus</returns>
        public OpStatus UpdateRecord(
            SqlConnection sqlConnection, 
            string tableName, 
            string uniqueColumnName, 
            System.Guid uniqueId,
            BusinessObject updatedBusinessObject)
        {
            try
            {
                string sql = CreateUpdateSQLFromObjectDifferences(sqlConnection, tableName, uniqueColumnName, uniqueId, updatedBusinessObject.OriginalBusinessObject, updatedBusinessObject);

                // No differences means no statement is run and an OK status is returned.
                if (sql.Length > 0)
                {
                    // Anything other than exactly one affected row is reported as a failure.
                    // Exceptions also become an error OpStatus instead of propagating.
                    if (ServerBLL.ExecuteSQL(sqlConnection, sql) != 1)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel, kan inte spara post.", "ExecuteSQL returns != 1 affected row.");
                    }
                }
            }
            catch (Exception ex)
            {
                return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel, kan inte spara post.", ex.ToString());
            }

            return new OpStatus();
        }

        /// <summary>
        /// Hjälpfunktion för InsertRecord.
        /// </summary>
        /// <param name="sqlConnection">SqlConnection</param>
        /// <param name="tableName">TableName</param>
        /// <param name="newBusinessObject">Den nya posten som ska sparas i databasen.</param>
        /// <returns>OpStatus</returns>
        public OpStatus InsertRecord(SqlConnection sqlConnection, string tableName, BusinessObject newBusinessObject)
        {
            try
            {
                string sql = CreateInsertSQLFromObject(sqlConnection, tableName, newBusinessObject);

                if (sql.Length > 0)
                {
                    // Same rule as for updates: exactly one affected row, otherwise an error
                    // status.
                    if (ServerBLL.ExecuteSQL(sqlConnection, sql) != 1)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel, kan inte spara ny post.", "ExecuteSQL returns != 1 affected row.");
                    }
                }
            }
            catch (Exception ex)
            {
                return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel, kan inte spara ny post.", ex.ToString());
            }

            return new OpStatus();
        }

        /// <summary>
        /// Joins one INSERT per object through AppendInsert. An empty list returns an empty string.
        /// </summary>
        public static string CreateInsertSQLFromList<T>(SqlConnection sqlConnection, string tableName, List<T> objects) where T : BusinessObject
        {
            StringBuilder sqlInsert = null;
            int currentLastLength = 0;
            foreach (T newBusinessObject in objects)
            {
                string newSQL = CreateInsertSQLFromObject(sqlConnection, tableName, newBusinessObject);

                if (sqlInsert == null)
                {
                    //optimization to make StringBuilder use all memory initally
                    sqlInsert = new StringBuilder();
                    // Reserves capacity from the first statement's length. Example: 100 objects
                    // with a 200-character first insert reserve 20,000 characters. The builder
                    // still grows if later statements are longer.
                    sqlInsert.EnsureCapacity(objects.Count * newSQL.Length);
                }

                AppendInsert(ref sqlInsert, ref currentLastLength, newSQL);
            }

            if(sqlInsert != null)
                return sqlInsert.ToString();
            else
                return string.Empty;
        }

        protected OpStatus CommitBatchInsert(SqlConnection sqlConnection, string tableName, List<BusinessObject> newBusinessObjects)
        {
            string sql = string.Empty;
            try
            {
                sql = CreateInsertSQLFromList(sqlConnection, tableName, newBusinessObjects);
                if (sql.Length > 0)
                {
                    // Only zero affected rows is treated as a failure; any other count is
                    // accepted.
                    if (ServerBLL.ExecuteSQL(sqlConnection, sql) == 0)
                    {
                        return new OpStatus(
                            OpStatus.eErrorCode.Unknown, 
                            string.Format("Fel, kan inte spara nya poster, ExecuteSQL returnerade 0.\nsql", sql));
                    }
                }
            }
            catch (Exception ex)
            {
                return new OpStatus(
                    OpStatus.eErrorCode.Unknown, 
                    string.Format("Fel, kan inte spara nya poster."), 
                    ex.ToString());
            }

            return new OpStatus();
        }

        /// <summary>
        /// Appends insertSQL after a newline. When the running length plus the new statement
        /// exceeds 5000 characters, ServerBLL.SQL_GO is used as the separator instead and the count
        /// restarts. Example: 4,800 + 300 = 5,100, so SQL_GO is inserted and the counter becomes
        /// 300. Separators are not counted. A first statement longer than 5000 characters is still
        /// preceded by SQL_GO.
        /// </summary>
        protected static void AppendInsert(ref StringBuilder existingSQL, ref int currentLastLength, string insertSQL)
        {
            string goString = string.Empty;
            if (currentLastLength > 0)
            {
                goString = "\n";
            }

            if (currentLastLength + insertSQL.Length > 5000)
            {  //http://support.microsoft.com/kb/140966
                //max length = 64k => spara blöcken och skicka med i en batch!
                goString = ServerBLL.SQL_GO;
                currentLastLength = 0;
            }
            currentLastLength += insertSQL.Length;
            existingSQL = existingSQL.Append(goString + insertSQL);
        }



        /// <summary>
        /// Delete record.
        /// 
        /// Don't forget to delete additional records on user level (from List of objects)
        /// 
        /// </summary>
        /// <param name="sqlConnection"></param>
        /// <param name="sql"></param>
        /// <returns>OpStatus</returns>
        public OpStatus Delete(SqlConnection sqlConnection, string sql)
        {
            try
            {
                if (sql.Length > 0)
                {
                    // The affected row count is ignored, so deleting nothing still returns OK. An
                    // empty sql string is not executed.
                    ServerBLL.ExecuteSQL(sqlConnection, sql);
                }
            }
            catch (Exception ex)
            {
                return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel, kan inte ta bort post(er).", ex.ToString());
            }

            return new OpStatus();
        }

        /// <summary>
        /// Save the modified list to the specified databas table.
        /// </summary>
        /// <param name="sqlConnection">SqlConnection</param>
        /// <param name="bureauId">Just the specified list BureauId</param>
        /// <param name="tableName">Database table name</param>
        /// <param name="uniqueColumnName">Unique column name (not BureauId)</param>
        /// <param name="uniqueFieldsEqualsDelegate">If not equal unique Id then they are not equal, therefore this one is used</param>
        /// <param name="changeList">The, in the GUI modified, list</param>
        /// <param name="deleteList">The, in the GUI, removed entries</param>
        /// <returns>OpStatus</returns>
        public static OpStatus SaveList<T>(SqlConnection sqlConnection,
            Guid bureauId,
            string tableName,
            string uniqueColumnName,
            UniqueFieldsEqualsDelegate uniqueFieldsEqualsDelegate,
            List<T> changeList,
            List<T> deleteList) where T : BusinessObject
        {
            // "Starta" transaction.
            using ( System.Transactions.TransactionScope transactionScope = TransactionUtil.CreateSQLTransaction( sqlConnection ) ) {
                // Ändringar i parametrarna genererade resp. sträng som ska exekveras.
                StringBuilder sqlDeleteBatch = new StringBuilder();
                // Set when a deleted entry has the same unique fields as an entry in changeList.
                // The deletes then run at once, before any recursive SaveList call below executes
                // its own batch. Otherwise they are prepended to the final batch.
                bool deleteExistsInChane = false;

                if (deleteList != null)
                {
                    foreach (BusinessObject businessObject in deleteList)
                    {
                        // nya förekomster ska inte in i databasläggningen
                        // ska förekomsterna vara joinade (finns i externa listor) ska de tas bort även ute i andra listor!
                        if (!businessObject.IsNew)
                        {
                            if (changeList != null)
                            {
                                foreach (T dbInfo2 in changeList)
                                {
                                    if (uniqueFieldsEqualsDelegate(dbInfo2, businessObject))
                                    {
                                        deleteExistsInChane = true;
                                    }
                                }
                            }

                            //Observera: att detta sker önd av listkontrollen ändå varför samma post borde inte bli tillagd 2 ggr.
                            sqlDeleteBatch.AppendFormat("DELETE {0} WHERE {1} = {2}\n",
                                tableName,
                                uniqueColumnName,
                                businessObject.GetUniqueId().ToStringSQL());
                        }
                    }
                }

                if (deleteExistsInChane)
                {
                    try
                    {
                        ServerBLL.ExecuteSQL(sqlConnection, sqlDeleteBatch.ToString());
                        // Cleared so the final batch does not delete the same rows again.
                        sqlDeleteBatch.Length = 0;
                    }
                    catch (Exception ex)
                    {
                        return new OpStatus(OpStatus.eErrorCode.Unknown, "Det gick inte att ta bort posterna ur registret.", "Exception: " + ex.ToString());
                    }
                }


                StringBuilder sqlUpdateBatch = new StringBuilder();

                bool changeListChanged = false;

                if (changeList != null)
                {
                    //mha av rekursivt anrop hanteras denna
                    bool addInsteadOfUpdate = false;


                    foreach (T updatedBusinessObject in changeList)
                    {
                        // Looks for another modified entry whose original has the same unique
                        // fields as this entry, i.e. one entry taking over another's unique
                        // values.
                        if (updatedBusinessObject.IsNew || updatedBusinessObject.IsBusinessObjectModified)
                        {
                            foreach (T checkBusinessObject in changeList)
                            {
                                if (checkBusinessObject != updatedBusinessObject && checkBusinessObject.IsBusinessObjectModified &&
                                    checkBusinessObject.OriginalBusinessObject != null && uniqueFieldsEqualsDelegate(checkBusinessObject.OriginalBusinessObject, updatedBusinessObject))
                                {
                                    // All other modified entries, excluding this one, are saved
                                    // first by a recursive call with no deletions. Each level
                                    // drops at least one entry, so the recursion ends. Statements
                                    // gathered so far are discarded, and the outer loop stops
                                    // after this entry's own statement, so the final batch holds
                                    // only that statement.
                                    List<T> changeListRest = new List<T>();
                                    foreach (T addBusObj in changeList)
                                    {
                                        if (addBusObj != updatedBusinessObject && addBusObj.IsBusinessObjectModified)
                                            changeListRest.Add(addBusObj);
                                    }
                                    // A failed recursive save is returned as is, leaving this
                                    // scope uncompleted.
                                    OpStatus opS = SaveList<T>(sqlConnection, bureauId, tableName, uniqueColumnName, uniqueFieldsEqualsDelegate, changeListRest, new List<T>());
                                    if (!opS.IsOK)
                                    {
                                        return opS;
                                    }
                                    sqlUpdateBatch.Length = 0;
                                    addInsteadOfUpdate = true;
                                    break;
                                }
                            }
                        }

                        if (updatedBusinessObject.IsNew)
                        {
                            // A new entry gets the list's bureauId and, if its unique id is empty,
                            // a fresh Guid before its INSERT is built. These values stay on the
                            // caller's objects even if the save fails.
                            ObjectHelper.SetValueViaReflection(updatedBusinessObject, "BureauId", bureauId);

                            if (updatedBusinessObject.GetUniqueId().Equals(System.Guid.Empty))
                            {
                                updatedBusinessObject.SetUniqueId(System.Guid.NewGuid());
                            }

                            sqlUpdateBatch.AppendLine(CreateInsertSQLFromObject(sqlConnection, tableName, updatedBusinessObject));
                        }
                        else if (updatedBusinessObject.IsBusinessObjectModified)
                        {
                            // Keyed on the original's unique id and compared against the original,
                            // so only changed columns are written.
                            string sqlSaveModifiedBusinessObject = CreateUpdateSQLFromObjectDifferences(sqlConnection, tableName, uniqueColumnName, updatedBusinessObject.OriginalBusinessObject.GetUniqueId(), updatedBusinessObject.OriginalBusinessObject, updatedBusinessObject);

                            sqlUpdateBatch.AppendLine(sqlSaveModifiedBusinessObject);
                        }

                        if (addInsteadOfUpdate)
                        {
                            //börja om!
                            break;
                        }
                    }
                }

                try
                {
                    // Pending deletes go first, in the same call as the inserts and updates.
                    sqlUpdateBatch.Insert( 0, sqlDeleteBatch );
                    ServerBLL.ExecuteSQL( sqlConnection, sqlUpdateBatch.ToString() );
                    
                    if(transactionScope != null) {
                        // Complete is reached only after the final batch succeeded. Every earlier
                        // return disposes the scope uncompleted, which aborts its transaction.
                        transactionScope.Complete();
                    }
                }
                catch ( Exception ex ) {
                    return new OpStatus( OpStatus.eErrorCode.Unknown, "Det gick inte att spara ändringarna i registret.", "Exception: " + ex.ToString() );
                }
            }

            return new OpStatus("Uppgifterna sparade.");
        }

        /// <summary>
        /// Only traces the exception text; it neither rethrows nor returns a status.
        /// </summary>
        public static void HandleDataAccessException(Exception ex)
        {
            string str = ex.ToString();
            Trace.Write("HandleDataAccessException: " + str);
        }
    }
}
