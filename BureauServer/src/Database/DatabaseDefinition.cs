/*
 * Loads a database schema description from an XML resource embedded in the assembly. It uses that
 * description both to answer field metadata questions and to generate SQL scripts. AppDatabase
 * lazily deserializes and caches one DatabaseDefinition, and the static lookups reach that cached
 * instance through AppDatabase.DatabaseDefinition. Table and field definitions render themselves
 * as CREATE TABLE text with keys, check constraints and defaults. The create script joins them
 * with fixed views, an embedded insert script and generated Activities rows, and the update script
 * expands drop-column markers into constraint-dropping SQL.
 */
using System;
using Util.DataTypeExtension;
using Util.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using BureauServer.BusinessObjects;

namespace BureauServer.Database
{
    public class AppDatabase
    {
        #region Static

        /// <summary>
        /// Cache for the definition; the getter reads the embedded XML on first access. Read
        /// returns null on failure, which leaves the cache null, so the next access tries the load
        /// again.
        /// </summary>
        private static DatabaseDefinition _databaseDefinition = null;
        public static DatabaseDefinition DatabaseDefinition
        {
            get
            {
                if(_databaseDefinition == null)
                {
                    _databaseDefinition = DatabaseDefinition.Read();
                }
                return _databaseDefinition;
            }
            set
            {
                // Replacing the instance changes what every static lookup in DatabaseDefinition
                // sees, since those lookups read through this property.
                _databaseDefinition = value;
            }
        }

        /// <summary>
        /// Casts the short id to TableId and delegates to the cached definition. The result is null
        /// when no table or field matches: an id such as 99, which names no TableId member, still
        /// casts, finds no table and yields null.
        /// </summary>
        public static int? GetTextBoxMaxInputLength(Int16 shortTableId, String fieldName)
        {
            try
            {
                DatabaseDefinition.TableId tableId = (DatabaseDefinition.TableId)shortTableId;
                return DatabaseDefinition.GetTextBoxMaxInputLength(tableId, fieldName);
            }
            catch(InvalidCastException)
            {
                return null;
            }
        }

        public static DatabaseDefinition.DbFieldDefinition GetDbFieldDefinition(Int16 shortTableId, String fieldName)
        {
            try
            {
                DatabaseDefinition.TableId tableId = (DatabaseDefinition.TableId)shortTableId;
                return DatabaseDefinition.GetDbFieldDefinition(tableId, fieldName);
            }
            catch(InvalidCastException)
            {
                return null;
            }
        }

        #endregion
    }

    public class DatabaseDefinition
    {
        #region Static methods

        /// <summary>
        /// Searches the cached AppDatabase instance, not any particular DatabaseDefinition object.
        /// It returns the first table with that id, or null from List.Find when none matches.
        /// </summary>
        public static DbTableDefinition GetDbTableDefinition(TableId tableId)
        {
            return AppDatabase.DatabaseDefinition.TableDefinitions.Find(delegate(DbTableDefinition t) { return t.Id == tableId; });
        }

        /// <summary>
        /// Exact, case-sensitive match on FieldName through string.Equals; returns the first match
        /// or null.
        /// </summary>
        public static DbFieldDefinition GetDbFieldDefinition(DbTableDefinition table, String fieldName)
        {
            return table.Fields.Find(delegate(DbFieldDefinition f) { return f.FieldName.Equals(fieldName);});
        }

        #endregion

        #region Non-static methods

        /// <summary>
        /// Filled by XmlSerializer. Its order is the order in which tables appear in the create
        /// script.
        /// </summary>
        public List<DbTableDefinition> TableDefinitions;

        /// <summary>
        /// The table lookup goes through the static GetDbTableDefinition, so this instance's own
        /// TableDefinitions list is not consulted here; the cached one is used.
        /// </summary>
        public int? GetTextBoxMaxInputLength(TableId tableId, String fieldName)
        {
            DbTableDefinition table = GetDbTableDefinition(tableId);
            if(table != null)
            {
                return table.GetTextBoxMaxInputLength(fieldName);
            }
            return null;
        }

        public DbFieldDefinition GetDbFieldDefinition(TableId tableId, String fieldName)
        {
            DbTableDefinition table = GetDbTableDefinition(tableId);
            if(table != null)
            {
                return table.GetDbFieldDefinition(fieldName);
            }
            return null;
        }

        #endregion

        #region Read

        /// <summary>
        /// Deserializes the embedded DatabaseDefinition.xml resource. Any exception during the load
        /// goes to Debug.ExceptionAlert, and the method then returns null instead of throwing.
        /// </summary>
        public static DatabaseDefinition Read()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DatabaseDefinition));
            DatabaseDefinition DbDef = null;
            try
            {
                Stream string_xml_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BureauServer.Database.DatabaseDefinition.xml");
                DbDef = (DatabaseDefinition)serializer.Deserialize(string_xml_stream);
            }
            catch(Exception e)
            {
                Debug.ExceptionAlert(e);
            }
            return DbDef;
        }

        #endregion

        #region Create
        public static string GetCreateScript_Backup()
        {
            return GetCreateScript(AppDatabase.DatabaseDefinition);
        }
        /// <summary>
        /// Order matters here: every table comes first, then the schema-bound views over
        /// ProgramUsers and Customers with their indexes, then the embedded insert script. The
        /// views depend on their base tables already existing. Each block is followed by
        /// ServerBLL.SQL_GO. At the end every ##ONLINEACTIVITIES## marker anywhere in the text is
        /// replaced by the generated Activities inserts, so a marker placed in the embedded insert
        /// script receives those rows at that point.
        /// </summary>
        internal static string GetCreateScript(DatabaseDefinition DbDef)
        {
            StringBuilder create_sql = new StringBuilder();

            foreach(DbTableDefinition tableDef in DbDef.TableDefinitions)
            {
                create_sql.Append(tableDef.GetSQLTableDef(DbDef.TableDefinitions));
            }
            create_sql.Append(ServerBLL.SQL_GO);     

            // SCHEMABINDING is required before a view can be indexed. The unique clustered index
            // that follows makes OnlineUserGuid unique among the rows where it is not null, and
            // the Customers view below applies the same pattern to OnlineCompanyGuid.
            create_sql.Append("CREATE VIEW dbo.ProgramUsersOnlineView WITH SCHEMABINDING AS SELECT OnlineUserGuid FROM dbo.ProgramUsers WHERE OnlineUserGuid IS NOT NULL \n");
            create_sql.Append(ServerBLL.SQL_GO);

            create_sql.Append("CREATE UNIQUE CLUSTERED INDEX ixProgramUsersOnlineView_OnlineUserGuid ON dbo.ProgramUsersOnlineView (OnlineUserGuid) \n");
            create_sql.Append(ServerBLL.SQL_GO);

            create_sql.Append("CREATE VIEW dbo.CustomersOnlineView WITH SCHEMABINDING AS SELECT OnlineCompanyGuid FROM dbo.Customers WHERE OnlineCompanyGuid IS NOT NULL \n");
            create_sql.Append(ServerBLL.SQL_GO);

            create_sql.Append("CREATE UNIQUE CLUSTERED INDEX ixCustomersOnlineView_OnlineCompanyGuid ON dbo.CustomersOnlineView (OnlineCompanyGuid) \n");
            create_sql.Append(ServerBLL.SQL_GO);

            create_sql.Append("\r\n\r\n");

            create_sql.Append(ReadInsertRecordsIntoNewDBSql());

            return create_sql.ToString().Replace("##ONLINEACTIVITIES##", GetOnlineActivitiesCreateScript());
        }

        /// <summary>
        /// Emits one INSERT INTO Activities for each online service whose ConnectedMission maps to
        /// a fixed Mission id. A service with any other mission hits continue, so it writes no row
        /// and uses no sort key. SortKey starts at 400 and rises by one per written row: if the
        /// second of three services is unmapped, the other two get 400 and 401. Each row gets
        /// UserDefined 0, Active 1 and the OnlineService activity type.
        /// </summary>
        public static string GetOnlineActivitiesCreateScript()
        {
            StringBuilder create_sql = new StringBuilder();            
            int activityOrder = 400;
            foreach (OnlineService onlSvc in ServerBLL.ServerObject.OnlineServices.GetBOList())
            {                
                Guid connectedMissionFixID;

                switch(onlSvc.ConnectedMission)
                {
                    case MissionEnum.Accounting:
                        connectedMissionFixID = Mission.AccountingId;
                        break;
                    case MissionEnum.Salaries:
                        connectedMissionFixID = Mission.SalariesId;
                        break;
                    case MissionEnum.VATAndEmploymentTaxes:
                        connectedMissionFixID = Mission.VATAndEmploymentTaxesId;
                        break;
                    case MissionEnum.AnnualAccounting:
                        connectedMissionFixID = Mission.AnnualAccountingId;
                        break;
                    case MissionEnum.CorpGroupAccounting:
                        connectedMissionFixID = Mission.CorpGroupAccountingId;
                        break;
                    case MissionEnum.Auditing:
                        connectedMissionFixID = Mission.AuditingId;
                        break;
                    case MissionEnum.IncomeTaxes:
                        connectedMissionFixID = Mission.IncomeTaxesId;
                        break;
                    default:
                        continue;
                }

                create_sql.Append(String.Format("INSERT INTO Activities(ActivityId, SortKey, MissionId, Name, ShortName, UserDefined, Active, ActivityType) VALUES ({0}, {1}, {2}, {3}, {4}, 0, 1, {5}) \r\n",
                                                            onlSvc.ServiceGuid.ToStringSQL(),
                                                            activityOrder++,
                                                            connectedMissionFixID.ToStringSQL(),
                                                            onlSvc.Name.ToStringSQL(),
                                                            onlSvc.ShortName.ToStringSQL(),
                                                            (short)Activity.ActivityTypeEnum.OnlineService
                                                            ));

            }
            return create_sql.ToString();
        }

        /// <summary>
        /// Returns the embedded InsertRecordsIntoNewDB.sql text unchanged; GetCreateScript does the
        /// placeholder replacement.
        /// </summary>
        internal static string ReadInsertRecordsIntoNewDBSql()
        {
            Stream insertIntoNewDbStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BureauServer.Database.InsertRecordsIntoNewDB.sql");
            return new StreamReader(insertIntoNewDbStream).ReadToEnd();
        }

        #endregion

        #region Update

        /// <summary> Get standard DB update script </summary>
        public static string GetUpdateDBSql()
        {
            Stream UpdateFileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BureauServer.Database.DatabaseUpdate.sql");        
            string sql = new StreamReader(UpdateFileStream).ReadToEnd();
            
            // Dynamically drop columns when column names no longer exists.

            string skipDropColString = "#DROP COLUMN {0}.{1}#";
            // Prepended once at the top of the update script so that every expanded drop block can
            // reuse the same variables rather than declaring them itself.
            string defaultConstraintBeginningOfScript = "DECLARE @TableName nvarchar(50), @ColumnName nvarchar(50), @DefaultName nvarchar(50), @AlterSQL nvarchar(200) \r\n";
            // Looks up the name of the default constraint bound to the column through sysobjects
            // and syscolumns, and drops it with dynamic SQL when one exists. SQL Server refuses to
            // drop a column that a default constraint still depends on.
            string defaultConstraintScript = "SET @TableName = N'{0}' \r\nSET @ColumnName = N'{1}' \r\nSET @DefaultName = NULL \r\nSELECT @DefaultName = name FROM sysobjects WHERE id = (SELECT cdefault FROM syscolumns WHERE id = object_id(@TableName) AND name = @ColumnName) \r\nIF @DefaultName IS NOT NULL\r\nBEGIN\r\n  SET @AlterSQL = N'ALTER TABLE '+@TableName+N' DROP CONSTRAINT '+@DefaultName \r\n  EXECUTE sp_executesql @AlterSQL\r\nEND\r\n";
            // Drops the check constraint only if it exists, using the chk{table}_{column} name
            // that GetConstraintName gives the generated constraints.
            string inlineConstraintScript ="IF EXISTS(SELECT NULL FROM sysobjects WHERE xtype = 'C' AND Name = 'chk{0}_{1}')\r\nBEGIN\r\n  EXECUTE sp_executesql N'ALTER TABLE {0} DROP CONSTRAINT chk{0}_{1}'\r\nEND\r\n";
            // The column drop comes last, after both constraints that could block it have been
            // removed.
            string dropColScript = "EXECUTE sp_executesql N'ALTER TABLE {0} DROP COLUMN {1}'\r\n";
            
            sql = defaultConstraintBeginningOfScript + sql;

            // Each pair is a table and a column. Only markers of the exact form #DROP COLUMN
            // Table.Column# for these pairs are expanded; for example, #DROP COLUMN
            // Customers.SkdText# becomes the default-drop, check-drop and column-drop blocks. Any
            // other text is left as written.
            List<string[]> cols = new List<string[]>();
            cols.Add(new string[] { "Customers", "SkdText" });
            cols.Add(new string[] { "Bureaus", "CompanyNameTime" });
            cols.Add(new string[] { "Bureaus", "TaxName" });
            cols.Add(new string[] { "Bureaus", "TaxAddress" });
            cols.Add(new string[] { "Bureaus", "TaxPostalAddress" });
            cols.Add(new string[] { "ProgramUsers", "Active" });
            cols.Add(new string[] { "ProgramUsers", "CanLogin" });
            cols.Add(new string[] { "CheckOuts", "BureauId" });
            cols.Add(new string[] { "CheckOuts", "MissionId" });
            cols.Add(new string[] { "Bureaus", "UsesOnline" });


            foreach(string[] item in cols)
            {
                string tableName = item[0];
                string columnName = item[1];

                string skipDropCol = String.Format(skipDropColString, tableName, columnName);
                string defaultConstraint = String.Format(defaultConstraintScript, tableName, columnName);

                string inlineConstraint = String.Format(inlineConstraintScript, tableName, columnName );
                string dropCol = String.Format(dropColScript, tableName, columnName);
                string replacingScript = defaultConstraint + inlineConstraint + dropCol;  

                // Replace swaps every occurrence, so a marker that is repeated expands each time,
                // and a pair whose marker is absent adds nothing.
                sql = sql.Replace(skipDropCol,replacingScript);            
                
            }
            return sql;
        }

        #endregion

        #region Inner classes

        /// <summary>
        /// Maps to an element whose Clustered attribute and text content fill the two fields.
        /// </summary>
        [XmlType(AnonymousType = true)]
        public class PrimaryKey
        {
            [XmlAttribute]
            public bool Clustered;
            [XmlText]
            public string Field;
        }
        
        public class DbTableDefinition
        {
            public string GetTableName()
            {
                // The TableId member name is used as the SQL table name, so TableId.TaskNotices
                // gives TaskNotices.
                return Id.ToString();
            }
            
            public DbFieldDefinition GetDbFieldDefinition(String fieldName)
            {
                return Fields.Find(delegate(DbFieldDefinition f) { return f.FieldName.Equals(fieldName); });
            }

            public int? GetTextBoxMaxInputLength(String fieldName)
            {
                DbFieldDefinition field = GetDbFieldDefinition(fieldName);
                if(field != null)
                {
                    return field.GetTextBoxMaxInputLength();
                }
                return null;
            }

            /// <summary>
            /// Builds the CREATE TABLE text in a fixed order: a BACKUP or NO_BACKUP comment on the
            /// first line, then columns, primary key, foreign keys, check constraints and
            /// CreateExtra inside the parentheses. IndexDef and AfterCreate follow after the
            /// closing parenthesis. tableDefinitions is the full list and is used only to resolve
            /// the names of foreign-key parent tables.
            /// </summary>
            public string GetSQLTableDef(List<DatabaseDefinition.DbTableDefinition> tableDefinitions)
            {
                string retValue;
           
                const string crlf = "\r\n";
                string tableName = GetTableName();

                retValue = string.Format("CREATE TABLE dbo.{0} (", tableName);           
                if (Backup)
                {
                    retValue += " -- BACKUP";
                }
                else
                {
                    retValue += " -- NO_BACKUP";
                }
                retValue += crlf;

                Dictionary<int,DbFieldDefinition> fieldMap = new Dictionary<int, DbFieldDefinition>();

                foreach(DbFieldDefinition fd in Fields)
                {
                    if(!fieldMap.ContainsKey(fd.Id))
                    {
                        fieldMap.Add(fd.Id, fd);
                    }

                    string fieldDef = fd.GetSQLFieldDef();
                    if(!fieldDef.IsEmpty())
                    {                        
                        retValue += "\t";
                        retValue += fieldDef;
                        retValue += ",";
                        retValue += crlf;
                    }
                }
                retValue += crlf;

                // Primary Key
                if(PrimaryKey.Field.HasValue())
                {
                    // A true Clustered gives PRIMARY KEY CLUSTERED; false adds the NON prefix for
                    // NONCLUSTERED. For the Notes table the constraint is named pkNotes.
                    bool clustered = this.PrimaryKey.Clustered;
                    string pkCreateScript = string.Format("CONSTRAINT pk{0} PRIMARY KEY {1}CLUSTERED ({2})", tableName, clustered ? string.Empty : "NON", this.PrimaryKey.Field);
                    retValue += "\t" + pkCreateScript + "," + crlf;
                }

                // Foreign Keys
                foreach (ForeignKeyDefinition fkd in this.ForeignKeys)
                {
                    // The parent is found by matching ParentId against the full table list. A key
                    // whose parent is not in the list produces no constraint.
                    foreach (DbTableDefinition parentTableDef in tableDefinitions)
                    {
                        if (parentTableDef.Id == fkd.ParentId)
                        {
                            // For table T with a key on field F that points to parent P's field G,
                            // this gives CONSTRAINT fkT_F FOREIGN KEY (F) REFERENCES P (G), with
                            // ON DELETE CASCADE added when requested.
                            string fkCreateScript = string.Format(
                                "CONSTRAINT fk{0}_{1} FOREIGN KEY ({2}) REFERENCES {3} ({4})",
                                tableName,
                                fkd.FieldName,
                                fkd.FieldName,
                                parentTableDef.GetTableName(),
                                fkd.FieldNameParent);
                            if (fkd.OnDeleteCascade)
                            {
                                fkCreateScript += " ON DELETE CASCADE";
                            }
                            retValue += "\t" + fkCreateScript + "," + crlf;
                        }
                    }
                }

                // DB Check Constraints
                foreach(DbFieldDefinition fd in this.Fields)
                {
                    // Only fields with a non-empty condition get a named CHECK constraint. The
                    // name matches the one the update script's drop blocks look for.
                    string checkCnst = fd.GetConstraintCondition();
                    if(!(checkCnst.IsEmpty()))
                    {
                        checkCnst = string.Format("CONSTRAINT {0} CHECK ({1})", GetConstraintName(fd), checkCnst);
                        retValue += "\t" + checkCnst + "," + crlf;
                    }
                }
                retValue += crlf;

                // CreateExtra is placed inside the table body. IndexDef and AfterCreate are
                // appended after the closing parenthesis as separate statements.
                if(CreateExtra != null)
                {
                    retValue += crlf + CreateExtra + crlf;
                }

                retValue += ")\r\n";

                if(IndexDef != null)
                {
                    retValue += IndexDef + crlf;
                }

                if(AfterCreate != null)
                {
                    retValue += AfterCreate + crlf;
                }

                retValue += crlf;

                return retValue;
            }

            /// <summary>
            /// Brackets are stripped so that a field written as [Order] in table Notes gives
            /// chkNotes_Order.
            /// </summary>
            private string GetConstraintName(DbFieldDefinition fd)
            {
                return string.Format("chk{0}_{1}", GetTableName(), fd.FieldName).Replace("[", string.Empty).Replace("]", string.Empty);
            }

            public TableId Id;
            public string AppTableName;
            public bool LogChanges;
            public List<DbFieldDefinition> Fields;
            public PrimaryKey PrimaryKey;
            public string CreateExtra;
            public string IndexDef;
            public string AfterCreate;
            public List<ForeignKeyDefinition> ForeignKeys;
            /// <summary>
            /// Stays true when the XML omits it. In GetSQLTableDef it only selects the BACKUP or
            /// NO_BACKUP comment.
            /// </summary>
            public bool Backup = true;
        }

        /// <summary>
        /// Ties FieldName in the owning table to FieldNameParent in the table whose Id is ParentId.
        /// </summary>
        public class ForeignKeyDefinition
        {
            public String FieldName;
            public TableId ParentId;
            public String FieldNameParent;
            public Boolean OnDeleteCascade;
        }

        public class DbFieldDefinition
        {
            #region Value description

            /// <summary>
            /// Mapped to SQL types in GetSQLFieldDef: Numeric0, Numeric2 and Numeric6 differ in
            /// scale, and Enum is stored as smallint.
            /// </summary>
            public enum Type
            {
                String,
                Int,
                Numeric0,
                Numeric2,
                Numeric6,
                DateTime,
                SmallDateTime,
                Bit,
                UniqueIdentifier,
                Enum
            }

            /// <summary>
            /// Default lets GetFieldRestriction choose by type. NotEmpty is kept only for strings
            /// and becomes NotNull for any other type.
            /// </summary>
            public enum Restriction
            {
                Default,
                AllowNull,
                NotNull,
                NotEmpty
            }

            /// <summary>
            /// An allowed value or range. GetConstraintCondition treats MinValue alone, with
            /// MaxValue null, as one IN value, and MinValue together with MaxValue as a BETWEEN
            /// range. GetNumericFieldLimits reads either Value or the min/max pair.
            /// </summary>
            public class FieldValue
            {
                public string Value;
                public string MinValue;
                public string MaxValue;
            }

            #endregion
            
           /// <summary>
           /// Reports limits only when exactly one FieldValue exists. A non-empty Value that parses
           /// sets both minimum and maximum to it; otherwise both MinValue and MaxValue must parse.
           /// Parsing uses the invariant culture, so MinValue "0" and MaxValue "99.5" give 0 and
           /// 99.5. In every other case, including a Value that fails to parse, the outputs are
           /// decimal.MinValue and decimal.MaxValue and the result is false.
           /// </summary>
           public bool GetNumericFieldLimits(out decimal minValue, out decimal maxValue)
            {
                if(FieldValues != null && FieldValues.Count == 1)
                {
                    DbFieldDefinition.FieldValue fv = FieldValues[0];

                    if(!fv.Value.IsEmpty())
                    {
                        if(decimal.TryParse(fv.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out minValue))
                        {
                            maxValue = minValue;
                            return true;
                        }
                    }   
                    else if(decimal.TryParse(fv.MinValue, NumberStyles.Number, CultureInfo.InvariantCulture, out minValue) &&
                        decimal.TryParse(fv.MaxValue, NumberStyles.Number, CultureInfo.InvariantCulture, out maxValue))
                    {
                        return true;
                    }
                }
                
                minValue = decimal.MinValue;
                maxValue = decimal.MaxValue;

                return false;
            }

            /// <summary>
            /// Gives the width a text box needs for the field. Strings use MaxLen directly. Numeric
            /// types start from MaxLen, or 12 when it is 0, and add one for the sign unless known
            /// limits start at 0 or above. Numeric2 and Numeric6 then add 1 plus their scale. For
            /// example, Numeric2 with MaxLen 0 and no limits gives 1 + 12 + 1 + 2 = 16, and 15 with
            /// MinValue 0. Date types return 10, and Int, Bit, UniqueIdentifier and Enum return
            /// null.
            /// </summary>
            public int? GetTextBoxMaxInputLength()
            {
                int signAdjustment=1; // Because of the '-' sign which also counts for max input values
                int numericMaxLen = MaxLen == 0 ? 12 : MaxLen;

                decimal minValue, maxValue;

                switch(FieldType)
                {
                    case Type.String:
                        return MaxLen;

                    case Type.Numeric0:

                        if(GetNumericFieldLimits(out minValue, out maxValue) && minValue >= 0)
                        {
                            signAdjustment = 0;
                        }
                        return signAdjustment+ numericMaxLen;                        

                    case Type.Numeric2:
                        if(GetNumericFieldLimits(out minValue, out maxValue) && minValue >= 0)
                        {
                            signAdjustment = 0;
                        }
                        return signAdjustment + numericMaxLen + 1 + 2;

                    case Type.Numeric6:
                        if(GetNumericFieldLimits(out minValue, out maxValue) && minValue >= 0)
                        {
                            signAdjustment = 0;
                        }

                        return signAdjustment + numericMaxLen + 1 + 6;       

                    case Type.DateTime:
                    case Type.SmallDateTime:
                        /// min ..yyyymmdd.. max (even though TextBoxDateYYMMDD has restricted maxLength to 8..)
                        return 10;

                    default:
                        return null;
                }
            }
           
            /// <summary>
            /// Renders one column line: name, a tab, the SQL type, an optional COLLATE, nullability
            /// and then any DEFAULT. A MaxLen of 0 becomes 12 for numeric types. Numeric2 and
            /// Numeric6 add their scale to that precision, so Numeric2 with MaxLen 0 gives
            /// numeric(14,2).
            /// </summary>
            public string GetSQLFieldDef()
            {
                // Default field length
                Type fieldType;
                int fieldMaxLen = MaxLen;
                if(fieldMaxLen == 0)
                {
                    fieldType = this.FieldType;
                    switch(fieldType)
                    {
                        case Type.Numeric0:
                        case Type.Numeric2:
                        case Type.Numeric6:
                            fieldMaxLen = 12;
                            break;
                    }
                }

                string retValue;

                retValue = this.FieldName + "\t";
                fieldType = this.FieldType;
                switch(fieldType)
                {
                    case Type.String:
                        retValue += string.Format("varchar({0})", fieldMaxLen);
                        break;

                    case Type.Numeric0:
                        retValue += string.Format("numeric({0},{1})", fieldMaxLen, 0);
                        break;

                    case Type.Numeric2:
                        retValue += string.Format("numeric({0},{1})", fieldMaxLen + 2, 2);
                        break;

                    case Type.Numeric6:
                        retValue += string.Format("numeric({0},{1})", fieldMaxLen + 6, 6);
                        break;

                    case Type.Int:
                        retValue += "int";
                        break;

                    case Type.Bit:
                        retValue += "bit";
                        break;

                    case Type.DateTime:
                        retValue += "datetime";
                        break;

                    case Type.SmallDateTime:
                        retValue += "smalldatetime";
                        break;

                    case Type.UniqueIdentifier:
                        retValue += "uniqueidentifier";
                        break;

                    case Type.Enum:
                        retValue += "smallint";
                        break;

                }

                if(!Collate.IsEmpty())
                {
                    retValue += " COLLATE " + Collate;
                }

                switch(GetFieldRestriction())
                {
                    case Restriction.AllowNull:
                        retValue += "\tNULL";
                        break;

                    case Restriction.NotNull:
                        retValue += "\tNOT NULL";
                        // A NOT NULL column with no Default gets DEFAULT '' if it is a string and
                        // DEFAULT 0 if it is a bit, so inserts that leave the column out still
                        // succeed. Other types get no default here.
                        if(Default == null)
                        {
                            fieldType = this.FieldType;
                            switch(fieldType)
                            {
                                case Type.String:
                                    retValue += "\tDEFAULT ''";
                                    break;

                                case Type.Bit:
                                    retValue += "\tDEFAULT 0";
                                    break;
                            }
                        }
                        break;
                }

                // The explicit Default is appended by type. Strings are quoted through
                // ToStringSQL, date types never get one, and other types use the raw text when it
                // is non-empty. The block above only runs when Default is null, so a column never
                // receives two DEFAULT clauses.
                switch(fieldType = this.FieldType)
                {
                    case Type.String:
                        if(Default != null)
                        {
                            retValue += string.Format("\tDEFAULT {0}", Default.ToStringSQL());
                        }
                        break;
                    case Type.DateTime:
                    case Type.SmallDateTime:
                        break;
                    default:
                        if(Default != null && Default.Length > 0)
                        {
                            retValue += string.Format("\tDEFAULT {0}", Default);
                        }
                        break;
                }

                return retValue;
            }

            /// <summary>
            /// Resolves the restriction in effect. Default becomes NotNull for strings and bits and
            /// AllowNull for every other type. NotEmpty on a non-string becomes NotNull. Explicit
            /// AllowNull and NotNull pass through unchanged.
            /// </summary>
            private Restriction GetFieldRestriction()
            {
                if(FieldRestriction == Restriction.Default)
                {
                    switch(FieldType)
                    {
                        case Type.String:
                        case Type.Bit:  // Ex: Missions.Used
                            return Restriction.NotNull;
                        default:
                            return Restriction.AllowNull;
                    }
                }
                else
                {
                    if(FieldRestriction == Restriction.NotEmpty && FieldType != Type.String)
                    {
                        return Restriction.NotNull;
                    }
                }
                return FieldRestriction;
            }

            /// <summary>
            /// Builds the CHECK condition text, where an empty result means no constraint. Single
            /// values collect into one IN list and ranges into OR-joined BETWEEN terms, and the two
            /// parts are joined with OR. For example, one value and one range on field X give (X IN
            /// (...)) OR (X BETWEEN ... AND ...), which is then combined with AND and
            /// ExtraDbCheckConstraint when that is set.
            /// </summary>
            public string GetConstraintCondition()
            {
                string retValue = string.Empty;

                string inClauseValue = string.Empty;
                string fieldIsBetween = string.Empty;
                foreach(DbFieldDefinition.FieldValue fv in FieldValues)
                {
                    if(fv.MaxValue == null)
                    {
                        if(inClauseValue.Length > 0)
                        {
                            inClauseValue += ",";
                        }
                        inClauseValue += string.Format("{0}", fv.MinValue.ToStringSQL());
                    }
                    else
                    {
                        if(fieldIsBetween.Length > 0)
                        {
                            fieldIsBetween += " OR ";
                        }
                        fieldIsBetween += string.Format("({0} BETWEEN {1} AND {2})", FieldName, fv.MinValue.ToStringSQL(), fv.MaxValue.ToStringSQL());
                    }
                }
                if(inClauseValue.Length > 0)
                {
                    if(retValue.Length > 0)
                    {
                        retValue += " OR ";
                    }
                    retValue += string.Format("({0} IN ({1}))", FieldName, inClauseValue);
                }
                if(fieldIsBetween.Length > 0)
                {
                    if(retValue.Length > 0)
                    {
                        retValue += " OR ";
                    }
                    retValue += fieldIsBetween;
                }

                // Make up complete space-restricted condition.
                if(!ExtraDbCheckConstraint.IsEmpty())
                {
                    if(retValue.Length > 0)
                    {
                        retValue = "(" + retValue + ") AND (" + ExtraDbCheckConstraint + ")";
                    }
                    else
                    {
                        retValue = ExtraDbCheckConstraint;
                    }
                }

                // For AllowNull, a non-empty condition is wrapped so that NULL also passes.
                // NotEmpty adds LEN > 0 only when no other condition was built; with AllowNull or
                // NotEmpty and nothing built, the result stays empty.
                switch(GetFieldRestriction())
                {
                    case Restriction.AllowNull:
                        if(retValue.Length > 0)
                        {
                            retValue = string.Format("{0} IS NULL OR ({1})", FieldName, retValue);
                        }
                        break;
                    case Restriction.NotEmpty:
                        if(retValue.Length == 0)
                        {
                            retValue = string.Format("(LEN({0}) > 0)", FieldName);
                        }
                        break;
                }

                return retValue;
            }

            public int Id;
            /// <summary>
            /// Used verbatim in the generated SQL and matched case-sensitively by the lookups.
            /// </summary>
            public string FieldName;
            public string AppFieldName;
            public Type FieldType;
            public string Collate;
            /// <summary>
            /// 0 means no length was given; numeric types then use 12.
            /// </summary>
            public int MaxLen;
            public Restriction FieldRestriction;
            /// <summary>
            /// Null means no explicit default. String defaults are quoted, and other types are
            /// written as given.
            /// </summary>
            public string Default;
            public List<FieldValue> FieldValues;
            public string ExtraDbCheckConstraint;
            public bool LogChanges;
            public bool LogHistory;
            public string ExtraInfo;
        }

        /// <summary>
        /// Member names serve as SQL table names, and the numeric values are what AppDatabase casts
        /// its short ids to, so renaming or renumbering a member changes both.
        /// </summary>
        public enum TableId
        {
            Activities = 1,
            Bureaus = 2,
            CheckListColumns = 3,
            CheckLists = 4,
            CheckOuts = 5,
            CheckPoints = 6,
            Countries = 7,
            CustomerCategories = 8,
            CustomerMissions = 9,
            CustomerPersons = 10,
            Customers = 11,
            CustomerUserFields = 12,
            FiscalYears = 13,
            LinesOfTrade = 14,
            Missions = 15,
            Notes = 16,
            Persons = 17,
            PersonUserFields = 18,
            Posts = 19,
            ProgramUser_DBInfo = 20,
            ProgramUserGroupRows = 21,
            ProgramUserGroups = 22,
            ProgramUsers = 23,
            Roles = 24,
            UserFieldDefinitions = 25,
            MiriVia_DBInfo = 26,
            CustomerApplicationProgramUsers = 27,
            CustomerApplications = 28,
            LockInfo = 29,
            CustomerApplicationsData = 30,
            TaskNotices = 31
        }

        #endregion
    }
}
