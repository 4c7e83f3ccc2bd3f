/*
 * Converts one legacy bureau database into the current business objects. It opens a SQL connection
 * to the old database and reads each source table as XML into NewDataSet row types. Each row is
 * mapped onto a new object by name-based reflection, then through a converter for that table, and
 * is saved through the ServerBLL collections. Many private dictionaries translate old integer ids
 * into new Guids. Earlier tables fill them and later tables read them, so the fixed order in
 * ConvertTables is required. Salary database names found during DoConvert are later restored under
 * new names by DoRenameSalaryDatabases and dropped by DoRemoveOldSalaryDatabases, which must run
 * on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Text;
using System.Reflection;

using Util;
using Util.Object;
using Util.Diagnostics;
using Util.DataTypes;
using Util.DataTypeExtension;
using Util.StringUtil;



using BureauServer.BusinessObjects;
using BureauServer.Database;
using BureauServer.DAL;
using Util.CommonDialogSupport;

namespace BureauServer.ConvertDatabase
{
	/// <summary>
	/// Holds all lookup state for a single conversion run. One instance should serve DoConvert and
	/// then the two salary database methods, because those read SalaryDatabaseNameDictionary, which
	/// only DoConvert fills. Reusing an instance for a second DoConvert would hit existing keys in
	/// the dictionaries, and Dictionary.Add throws on those.
	/// </summary>
	public class ConvertDatabase
	{
        /// <summary>
        /// Names the ProgramIndex values of a salaries mission. ConvertCustomerMissionFields
        /// compares the raw integers directly: 1 registers Lon600, 0 registers LonSpecial, and -1
        /// registers both.
        /// </summary>
        private enum SalariesProgramIndexEnum
        {
            PIX_LONSPECIAL = 0,
            PIX_LON600 = 1,
        }

        /// <summary>
        /// Names the ProgramIndex values of an accounting mission. ConvertCustomerMissionFields
        /// tests the raw integers: 0 registers Admin, 2 registers Compact, -1 registers both, and 1
        /// registers neither.
        /// </summary>
        private enum AccountingProgramIndexEnum
        {
            PIX_ADMIN = 0,
            PIX_BRAVAREL = 1,
            PIX_COMPACT = 2,
        }

        /// <summary>
        /// A thin XmlDataDocument bound to a DataSet, so the DataSet's tables can be saved as XML
        /// text. ReadFromTableData saves it to a stream and deserializes the result into
        /// NewDataSet.
        /// </summary>
        private class WrappedXmlDataDocument : XmlDataDocument
        {
            public WrappedXmlDataDocument(DataSet dataset)
                : base(dataset)
            {
            }
        }

        /// <summary>
        /// Native export called with ANSI strings and the cdecl convention. HandleSalaryDatabases
        /// passes the server instance, the old salary database name, the new name and the backup
        /// name, and treats false as a failure that stops renaming.
        /// </summary>
        [DllImport("KlientDLL.DLL", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool RestoreLon600Database(
            string ServerName,
            string OldDatabaseName,
            string NewDatabaseName,
            string SqlBackupName);
        /// <summary>
        /// Native export that drops a database on the given server instance.
        /// HandleOldSalaryDatabases calls it once for each old salary database name and only logs a
        /// false result.
        /// </summary>
        [DllImport("KlientDLL.DLL", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool DeleteDatabase(
            string ServerName,
            string DatabaseName);

        /// <summary>
        /// Stores the inputs for one run. It builds a connection string to the old database on the
        /// instance taken from the current session. It also creates separate error and info logs,
        /// which DoConvert merges into the caller's LogMessage at the end.
        /// </summary>
        public ConvertDatabase(string oldDatabaseName, string convertingSignature, LogMessage logMessage, ServerBLL serverBLLObject, string sqlBackupName)
		{
            // Kept so ReadFromTableData can resolve the NewDataSet type by its full name for
            // XmlSerializer, and so OutputAllTypeNames can enumerate types.
            Assembly = Assembly.GetExecutingAssembly();
            ConvertingSignature = convertingSignature;
            OldDatabaseName = oldDatabaseName;
            // The first argument is passed as true to Session.GetSQLConnectionString together with
            // the old database name and the session's server instance; DoConvert opens exactly one
            // connection with this string for the whole run.
            SqlProviderConnectionString = Session.GetSQLConnectionString(true, oldDatabaseName, serverBLLObject.SessionData.DatabaseServerInstance);
            LogMessage = logMessage;
            // Errors and per-table counts are gathered apart from LogMessage so DoConvert can
            // choose the wording of its summary line, which depends on whether LogError is empty,
            // before appending them.
            LogError = new LogMessage();
            LogInfo = new LogMessage();
            ServerBLLObject = serverBLLObject;
            SqlBackupName = sqlBackupName;
        }

        /// <summary>
        /// Result of the last operation. DoConvert sets it to true only when every step in
        /// ConvertTables returned true. The two salary database methods store the value their
        /// handler returns.
        /// </summary>
        public bool Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Caller-supplied log that receives the final summary. HandleSalaryDatabases and
        /// HandleOldSalaryDatabases also write their failure texts straight into it instead of into
        /// LogError.
        /// </summary>
        public LogMessage LogMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Any entry here makes DoConvert use the summary that asks for a check, and when the run
        /// did not succeed and was not canceled, it also adds a failure notice before listing these
        /// entries.
        /// </summary>
        private LogMessage LogError
        {
            get;
            set;
        }

        /// <summary>
        /// Collects one count line per converted table, for example the number of employees or
        /// customers saved; DoConvert appends it under a heading unless the run was canceled.
        /// </summary>
        private LogMessage LogInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Used both in the connection string and as the suffix of old salary database names in
        /// CreateOldSalaryDatabaseNameKey.
        /// </summary>
        private string OldDatabaseName
        {
            get;
            set;
        }

        private string SqlProviderConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Compared with each employee's Signature in ConvertEmployeeFields to find the program
        /// user who runs the conversion.
        /// </summary>
        private string ConvertingSignature
        {
            get;
            set;
        }

        /// <summary>
        /// Stays Guid.Empty unless an employee's signature matched ConvertingSignature. It replaces
        /// an inactive customer responsible in ConvertRoleFields and is the fallback claimer for
        /// respite checkpoints in ConvertTaxYearFields.
        /// </summary>
        private Guid ConvertingProgramuserId
        {
            get;
            set;
        }

        private Assembly Assembly
        {
            get;
            set;
        }

        /// <summary>
        /// Gateway to all business collections and the session; every insert, update, batch and
        /// delete in this class goes through it.
        /// </summary>
        private ServerBLL ServerBLLObject
        {
            get;
            set;
        }

        /// <summary>
        /// Passed unchanged to RestoreLon600Database for every salary database that is renamed.
        /// </summary>
        private string SqlBackupName
        {
            get;
            set;
        }

        /// <summary>
        /// Old RegCountryId to country Guid, filled by HandleRegCountry and read by
        /// ConvertCustomerFields. A repeated old id makes Add throw, and that exception ends the
        /// run through DoConvert's catch.
        /// </summary>
        private Dictionary<int, Guid> countryIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> CountryIdDictionary
        {
            get
            {
                return countryIdDictionary;
            }
        }

        /// <summary>
        /// Old EmployeeId to the new ProgramUserId. ConvertEmployeeFields fills it, and roles,
        /// checkpoints, notes and respite checkpoints read it to resolve the employee of each row.
        /// </summary>
        private Dictionary<int, Guid> employeeIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> EmployeeIdDictionary
        {
            get
            {
                return employeeIdDictionary;
            }
        }

        /// <summary>
        /// Old ids of employees converted as inactive. ConvertRoleFields uses it to hand their
        /// customer-responsible roles to the converting user and to drop their other roles.
        /// </summary>
        private HashSet<int> employeeeInactiveHashSet = new HashSet<int>();
        private HashSet<int> EmployeeeInactiveHashSet
        {
            get
            {
                return employeeeInactiveHashSet;
            }
        }

        /// <summary>
        /// Post name to PostId. FillEmployeePostDictionary seeds it with the posts that already
        /// exist, and ConvertEmployeeFields adds each post it creates, so every post name is
        /// inserted at most once.
        /// </summary>
        private Dictionary<string, Guid> employeePostDictionary = new Dictionary<string, Guid>();
        private Dictionary<string, Guid> EmployeePostDictionary
        {
            get
            {
                return employeePostDictionary;
            }
        }

        /// <summary>
        /// Old LineOfTradeId to the new Guid; ConvertLineOfTradeFields fills it before the insert
        /// is attempted and ConvertCustomerFields reads it.
        /// </summary>
        private Dictionary<int, Guid> lineOfTradeIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> LineOfTradeIdDictionary
        {
            get
            {
                return lineOfTradeIdDictionary;
            }
        }

        /// <summary>
        /// Old CustomerCategoryId to the new Guid; filled before the batch is committed and read by
        /// ConvertCustomerFields.
        /// </summary>
        private Dictionary<int, Guid> customerCategoryIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> CustomerCategoryIdDictionary
        {
            get
            {
                return customerCategoryIdDictionary;
            }
        }

        /// <summary>
        /// Old field number to the definition object for customer user fields (FieldSet "1").
        /// HandleCustomerUF turns each column named UserField plus that number into a value of this
        /// definition.
        /// </summary>
        private Dictionary<int, UserFieldDefinition> customerUserFieldDictionary = new Dictionary<int, UserFieldDefinition>();
        private Dictionary<int, UserFieldDefinition> CustomerUserFieldDictionary
        {
            get
            {
                return customerUserFieldDictionary;
            }
        }

        /// <summary>
        /// Old field number to the definition object for every other field set;
        /// HandleCustomerPersonUF uses it the same way for contact person fields.
        /// </summary>
        private Dictionary<int, UserFieldDefinition> customerPersonUserFieldDictionary = new Dictionary<int, UserFieldDefinition>();
        private Dictionary<int, UserFieldDefinition> CustomerPersonUserFieldDictionary
        {
            get
            {
                return customerPersonUserFieldDictionary;
            }
        }

        /// <summary>
        /// Old CustomerId to the new customer Guid. This is the central lookup: missions, years,
        /// comments, contacts and user fields all reject or skip rows whose customer is missing
        /// here.
        /// </summary>
        private Dictionary<int, Guid> customerIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> CustomerIdDictionary
        {
            get
            {
                return customerIdDictionary;
            }
        }

        /// <summary>
        /// Reverse of CustomerIdDictionary. It lets HandleCustomer rebuild the old salary database
        /// name from the Guid that Insert returns.
        /// </summary>
        private Dictionary<Guid, int> customerIdFromGuidDictionary = new Dictionary<Guid, int>();
        private Dictionary<Guid, int> CustomerIdFromGuidDictionary
        {
            get
            {
                return customerIdFromGuidDictionary;
            }
        }

        /// <summary>
        /// Customer Guid to DisplayCustomerNoAndName, so log texts about roles and contacts can
        /// name the customer.
        /// </summary>
        private Dictionary<Guid, string> customerDisplayNameFromGuid = new Dictionary<Guid, string>();
        private Dictionary<Guid, string> CustomerDisplayNameFromGuid
        {
            get
            {
                return customerDisplayNameFromGuid;
            }
        }

        /// <summary>
        /// Customer Guid to the first active responsible user found on that customer's mission 100
        /// or 200. ConvertAccountingYearFields uses it as the responsible of the VAT and employment
        /// taxes mission it creates.
        /// </summary>
        private Dictionary<Guid, Guid> vATAndEmploymentTaxesResponsiblePUIdDictionary = new Dictionary<Guid, Guid>();
        private Dictionary<Guid, Guid> VATAndEmploymentTaxesResponsiblePUIdDictionary
        {
            get
            {
                return vATAndEmploymentTaxesResponsiblePUIdDictionary;
            }
        }

        /// <summary>
        /// Customer Guid to the other users with roles on missions 100 or 200, without repeats.
        /// They become participants of the created VAT and employment taxes mission.
        /// </summary>
        private Dictionary<Guid, List<Guid>> vATAndEmploymentTaxesParticipantPUIdDictionary = new Dictionary<Guid, List<Guid>>();
        private Dictionary<Guid, List<Guid>> VATAndEmploymentTaxesParticipantPUIdDictionary
        {
            get
            {
                return vATAndEmploymentTaxesParticipantPUIdDictionary;
            }
        }

        /// <summary>
        /// Old salary database name to new name. It only holds names for which
        /// ServerBLL.IsValidDatabase succeeded in HandleCustomer, and the rename and delete steps
        /// iterate it.
        /// </summary>
        private Dictionary<string, string> salaryDatabaseNameDictionary = new Dictionary<string, string>();
        private Dictionary<string, string> SalaryDatabaseNameDictionary
        {
            get
            {
                return salaryDatabaseNameDictionary;
            }
        }

        /// <summary>
        /// Rebuilds an old salary database name from the old customer id and the old bureau
        /// database name. For old id 42 and database name D the result is KHLON_42_D. A Guid with
        /// no old id gives an empty string.
        /// </summary>
        private string CreateOldSalaryDatabaseNameKey(Guid customerId)
        {
            int oldCustomerId;
            if (CustomerIdFromGuidDictionary.TryGetValue(customerId, out oldCustomerId))
            {
                return string.Format(@"KHLON_{0}_{1}", oldCustomerId.ToString(), OldDatabaseName);
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the new salary database name from the customer Guid with hyphens turned into
        /// underscores, so a Guid starting 1a2b-... gives KHLON_1a2b_..._ followed by the bureau
        /// database name. The method is static and public, so other code can rebuild the same name.
        /// </summary>
        public static string CreateNewSalaryDatabaseName(Guid customerId, string bureauDatabaseName)
        {
            string strCustomerId = customerId.ToString();
            strCustomerId = strCustomerId.Replace('-', '_');
            return string.Format(@"KHLON_{0}_{1}", strCustomerId, bureauDatabaseName);
        }

        /// <summary>
        /// Old CMId of each mission "0" row to its customer Guid. ConvertRoleFields recognizes
        /// customer-responsible roles by finding their CMId here.
        /// </summary>
        private Dictionary<int, Guid> customerResponsibleMissionDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> CustomerResponsibleMissionDictionary
        {
            get
            {
                return customerResponsibleMissionDictionary;
            }
        }

        /// <summary>
        /// Customer Guid to the user chosen as customer responsible; HandleResponsibleProgramUser
        /// writes each pair to the customer. A second responsible role for the same customer makes
        /// Add throw.
        /// </summary>
        private Dictionary<Guid, Guid> customerResponsibleDictionary = new Dictionary<Guid, Guid>();
        private Dictionary<Guid, Guid> CustomerResponsibleDictionary
        {
            get
            {
                return customerResponsibleDictionary;
            }
        }

        /// <summary>
        /// Old CMId to the new CustomerMissionId, recorded only for missions that received a
        /// MissionId and were therefore batch-inserted. Roles can attach only to those missions.
        /// </summary>
        private Dictionary<int, Guid> customerMissionIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> CustomerMissionIdDictionary
        {
            get
            {
                return customerMissionIdDictionary;
            }
        }

        /// <summary>
        /// Marks every converted customer mission for deletion; the value 1 carries no meaning. An
        /// entry is removed when the mission type or a responsible or participant role keeps the
        /// mission, and CleanupCustomerMissions deletes whatever is still marked.
        /// </summary>
        private Dictionary<Guid, int> programStartCustomerMissionDictionary = new Dictionary<Guid, int>();
        /// <summary>
        /// Removing an id that is not marked does nothing, so the callers need not check first.
        /// </summary>
        private void RemoveProgramStartCustomerMissionDictionaryEntry(Guid customerMissionId)
        {
            int dummy;
            if (ProgramStartCustomerMissionDictionary.TryGetValue(customerMissionId, out dummy))
            {
                ProgramStartCustomerMissionDictionary.Remove(customerMissionId);
            }
        }
        private Dictionary<Guid, int> ProgramStartCustomerMissionDictionary
        {
            get
            {
                return programStartCustomerMissionDictionary;
            }
        }

        /// <summary>
        /// Old CMId to customer Guid for every mission whose customer was mapped, including
        /// missions that are not inserted; roles use it to find their customer.
        /// </summary>
        private Dictionary<int, Guid> customerFromCustomerMissionIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> CustomerFromCustomerMissionIdDictionary
        {
            get
            {
                return customerFromCustomerMissionIdDictionary;
            }
        }

        /// <summary>
        /// Key from CreateCAKey to a program index or 1; each key becomes one CustomerApplication
        /// in HandleCustomerApplication. For missions 100, 200, 400, 500, 700 and 800 a second
        /// mission row of the same kind for a customer repeats a key, and Add throws.
        /// </summary>
        private Dictionary<string, int> customerApplicationDictionary = new Dictionary<string, int>();
        private Dictionary<string, int> CustomerApplicationDictionary
        {
            get
            {
                return customerApplicationDictionary;
            }
        }

        /// <summary>
        /// Key from CreateCAKey to the Guid of the inserted CustomerApplication;
        /// HandleCustomerApplicationProgramUser looks applications up here.
        /// </summary>
        private Dictionary<string, Guid> customerApplicationIdDictionary = new Dictionary<string, Guid>();
        private Dictionary<string, Guid> CustomerApplicationIdDictionary
        {
            get
            {
                return customerApplicationIdDictionary;
            }
        }

        /// <summary>
        /// Joins the customer Guid and the ApplEnum name with a tab, for example
        /// "&lt;guid&gt;\tAdmin"; HandleCustomerApplication splits on the tab to get both parts
        /// back.
        /// </summary>
        private string CreateCAKey(Guid customerId, ApplEnum applicationCode)
        {
            return string.Format("{0}\t{1}", customerId.ToString(), applicationCode.ToString());
        }

        /// <summary>
        /// Old CMId to the old numeric mission id, for every mission except "0"; roles read it to
        /// learn which mission kind a CMId belongs to.
        /// </summary>
        private Dictionary<int, int> missionIdFromCMIdDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> MissionIdFromCMIdDictionary
        {
            get
            {
                return missionIdFromCMIdDictionary;
            }
        }

        /// <summary>
        /// Tab-separated keys from CreateCAPUKey, one for each role row that grants a user access
        /// to a customer's program; the same key can appear more than once.
        /// </summary>
        private List<string> customerApplicationProgramUsers = new List<string>();
        private List<string> CustomerApplicationProgramUsers
        {
            get
            {
                return customerApplicationProgramUsers;
            }
        }

        /// <summary>
        /// Joins customer Guid, old mission id and user Guid with tabs, for example
        /// "&lt;customer&gt;\t100\t&lt;user&gt;". HandleCustomerApplicationProgramUser compares the
        /// middle part with "100" and "200".
        /// </summary>
        private string CreateCAPUKey(Guid customerId, int oldMissionId, Guid programUserId)
        {
            return string.Format("{0}\t{1}\t{2}", customerId.ToString(), oldMissionId.ToString(), programUserId.ToString());
        }

        /// <summary>
        /// Old AccountingYearId to "customerGuid\tYear". ConvertAccountingYearStatusFields splits
        /// it to get the customer and the base year of a period.
        /// </summary>
        private Dictionary<int, string> accountingYearInfoFromAccountingYearIdDictionary = new Dictionary<int, string>();
        private Dictionary<int, string> AccountingYearInfoFromAccountingYearIdDictionary
        {
            get
            {
                return accountingYearInfoFromAccountingYearIdDictionary;
            }
        }

        /// <summary>
        /// Old FiscalYearId to "customerGuid\tBeginDate\tEndDate" with the dates as raw text. The
        /// status converters parse part 2, the end date, to build their period.
        /// </summary>
        private Dictionary<int, string> fiscalYearInfoFromFiscalYearIdDictionary = new Dictionary<int, string>();
        private Dictionary<int, string> FiscalYearInfoFromFiscalYearIdDictionary
        {
            get
            {
                return fiscalYearInfoFromFiscalYearIdDictionary;
            }
        }

        /// <summary>
        /// Old TaxYearId to "customerGuid\t" plus TaxYear minus one; for TaxYear 2024 the stored
        /// year is 2023.
        /// </summary>
        private Dictionary<int, string> taxYearInfoFromTaxYearIdDictionary = new Dictionary<int, string>();
        private Dictionary<int, string> TaxYearInfoFromTaxYearIdDictionary
        {
            get
            {
                return taxYearInfoFromTaxYearIdDictionary;
            }
        }

        /// <summary>
        /// Guids of customers whose type is neither sole proprietorship nor private person.
        /// ConvertTaxYearFields receives no Customer object, so it reads the type from here.
        /// </summary>
        private HashSet<Guid> companyCustomerIdHashSet = new HashSet<Guid>();

        /// <summary>
        /// Old CustomerPersonId to the new PersonId, only for rows that created a new person;
        /// HandleCustomerPersonUF uses it to attach contact user fields.
        /// </summary>
        private Dictionary<int, Guid> personIdDictionary = new Dictionary<int, Guid>();
        private Dictionary<int, Guid> PersonIdDictionary
        {
            get
            {
                return personIdDictionary;
            }
        }

        /// <summary>
        /// Entry point of the table conversion. It raises the session's IsDuringConvertDatabase
        /// flag, runs ConvertTables on one open connection, and writes a summary of errors and
        /// counts into LogMessage before finishing the progress context.
        /// </summary>
        public void DoConvert(IProgressContext progressContext)
		{
			SqlConnection connection = null;
            string abortMsg = "Konverteringen avbröts av användaren.";
            string statusMsg = "Konverterar tabell {0} {1}...";

            // Reset first so that an exception or a failed step leaves the result false.
            Status = false;

            // The flag is cleared at the end of the method on both the normal and the exception
            // path, because the catch below does not rethrow.
            ServerBLLObject.SessionData.IsDuringConvertDatabase = true;
			try 
			{
				// The using block disposes the connection, and the inner finally also passes it to
				// ServerBLL.CloseConnection even when a step throws.
				using(connection = new SqlConnection(SqlProviderConnectionString))
				{
					try 
					{
						connection.Open();

                        // False means a step was canceled or hit an error it treats as fatal; the
                        // summary line is then skipped and Status stays false.
                        if (ConvertTables(progressContext, abortMsg, statusMsg, connection))
                        {
                            // The run succeeds either way; only the wording changes, asking for a
                            // check when errors were logged along the way.
                            if (LogError.Log.IsEmpty())
                            {
                                LogMessage.Append("Konverteringen är klar.");
                                LogMessage.Append(string.Empty);
                            }
                            else
                            {
                                LogMessage.Append("Konverteringen är klar. Följande upptäcktes som måste kontrolleras:");
                                LogMessage.Append(string.Empty);
                            }

                            Status = true;
                        }

                    } finally {
                        ServerBLL.CloseConnection(connection);
                    }
                }

            } catch (Exception ex) {
                // Reached by every exception not caught inside a step, for example a duplicate
                // Dictionary.Add or an int.Parse on bad old data. The user log gets only
                // ex.Message, and the trace gets the full text.
                Debug.ExceptionAlert(ex);
                string errorPrefix = "Oväntat fel vid konvertering.\r\nFeltext:\r\n";
                LogError.Append(errorPrefix + ex.Message);
                Trace.Write(errorPrefix + ex.ToString());
            }

            if (!LogError.Log.IsEmpty())
            {
                // The failure notice is added only when the run neither succeeded nor was
                // canceled; after a cancel, LogError already holds the cancel message.
                if (!progressContext.Canceled && !Status)
                {
                    LogMessage.Append("Konverteringen misslyckades, kontakta Ralverel supportavdelning på telefon 000-00 00 00 för att få hjälp att åtgärda problemet.");
                    LogMessage.Append(string.Empty);
                }
                LogMessage.Append(LogError.Log);
                LogMessage.Append(string.Empty);
            }

            // Counts are omitted after a cancel because the tables were only partly processed.
            if (!progressContext.Canceled)
            {
                LogMessage.Append("Konverterade poster:");
                LogMessage.Append(LogInfo.Log);
            }

            // Finish is called before the session flag is cleared.
            progressContext.Finish();

            ServerBLLObject.SessionData.IsDuringConvertDatabase = false;
        }

        /// <summary>
        /// Runs the conversion steps in a fixed order. Each step reads dictionaries filled by
        /// earlier steps, for example roles need employees and missions, and year statuses need
        /// their years. Any step that returns false stops the run at once. Progress is the step
        /// number divided by 20, so after the third step it reports 3/20 = 0.15.
        /// </summary>
        private bool ConvertTables(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection)
        {
            int tableNo = 1;
            // There are exactly 20 UpdateProgress calls below, so the last one reports 20/20 =
            // 1.0.
            int totalTables = 20;
            string tableName = null;

            tableName = "BRANELIA_Klient_DBInfo";

            // The bureau row is handled first so the session's Bureau holds the converted database
            // identity before anything else is saved.
            if (!HandleBureau(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "RegCountry";

            // Countries must come before customers, which resolve RegCountryId through
            // CountryIdDictionary.
            if (!HandleRegCountry(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "Employee";

            // Existing posts must be known before employees are converted, otherwise
            // ConvertEmployeeFields would insert duplicates of posts that already exist.
            FillEmployeePostDictionary();

            // Employees come early because roles, checkpoints and notes all resolve employees
            // through EmployeeIdDictionary.
            if (!HandleEmployee(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "LineOfTrade";

            if (!HandleLineOfTrade(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "CustomerCategory";

            // Categories and lines of trade must exist before customers so ConvertCustomerFields
            // can link them.
            if (!HandleCustomerCategory(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "UserField";

            // User field definitions must be converted before customer and contact user fields,
            // which find their definition by field number.
            if (!HandleUserField(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "Customer";

            // Customers fill CustomerIdDictionary, which almost every later step needs, and also
            // collect the salary database names.
            if (!HandleCustomer(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "CustomerUF";

            if (!HandleCustomerUF(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "CustomerMission";

            // Missions fill the application and mission dictionaries. HandleCustomerApplication
            // then turns the collected keys into applications within the same progress step.
            if (!HandleCustomerMission(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;

            if (!HandleCustomerApplication(progressContext, abortMsg))
                return false;

            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "Role";

            // Roles must follow missions. They decide which missions survive, who is customer
            // responsible, who gets program access, and who is on the VAT and employment taxes
            // team.
            if (!HandleRole(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;

            // Program user links need both the applications inserted above and the keys that roles
            // have just collected.
            if (!HandleCustomerApplicationProgramUser(progressContext, abortMsg))
                return false;

            // Runs only after roles, because responsible and participant roles clear the deletion
            // marks of the missions they keep.
            CleanupCustomerMissions(progressContext, abortMsg);

            // Applies the customer responsible chosen during role conversion to each customer.
            if (!HandleResponsibleProgramUser(progressContext, abortMsg))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "AccountingYear";

            // Accounting years need the VAT and employment taxes responsible and participants
            // found by roles, and they fill the info that AccountingYearStatus reads next.
            if (!HandleAccountingYear(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "AccountingYearStatus";

            if (!HandleAccountingYearStatus(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "FiscalYear";

            // Fiscal years fill FiscalYearInfoFromFiscalYearIdDictionary, which both fiscal year
            // status steps read.
            if (!HandleFiscalYear(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "FiscalYearStatus";

            if (!HandleFiscalYearStatus(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "FiscalYearStatusRevision";

            if (!HandleFiscalYearStatusRevision(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "TaxYear";

            // Tax years fill TaxYearInfoFromTaxYearIdDictionary for TaxYearStatus and read the
            // company customers noted during customer conversion.
            if (!HandleTaxYear(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "TaxYearStatus";

            if (!HandleTaxYearStatus(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "CustomerComment";

            if (!HandleCustomerComment(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "CustomerPerson";

            // Contact persons fill PersonIdDictionary, which the contact person user fields step
            // that follows depends on.
            if (!HandleCustomerPerson(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            tableName = "CustomerPersonUF";

            if (!HandleCustomerPersonUF(progressContext, abortMsg, statusMsg, connection, tableName, tableNo))
                return false;
            progressContext.UpdateProgress((double)tableNo++ / (double)totalTables);

            return true;
        }

        /// <summary>
        /// Renames each old salary database found during DoConvert by restoring it under its new
        /// name through the native library. It must run on the same instance after DoConvert, since
        /// it iterates SalaryDatabaseNameDictionary.
        /// </summary>
        public void DoRenameSalaryDatabases(IProgressContext progressContext)
        {
            bool status = false;
            string abortMsg = "Omdöpningen av löndatabaser avbröts av användaren.";
            string statusMsg = "Döper om löndatabas {0}...";

            // statusMsg here has a single placeholder, filled with an empty string before the
            // first database and with "n (total)" later.
            progressContext.UpdateStatus(string.Format(statusMsg, string.Empty));
            status = HandleSalaryDatabases(progressContext, abortMsg, statusMsg);

            progressContext.Finish();

            this.Status = status;
        }

        /// <summary>
        /// Drops the old salary databases after renaming. Delete failures are only logged, so
        /// Status ends false only when the run is canceled.
        /// </summary>
        public void DoRemoveOldSalaryDatabases(IProgressContext progressContext)
        {
            bool status = false;
            string abortMsg = "Omdöpningen av löndatabaser avbröts av användaren.";
            string statusMsg = "Slutför omdöpning av löndatabas {0}...";

            progressContext.UpdateStatus(string.Format(statusMsg, string.Empty));
            status = HandleOldSalaryDatabases(progressContext, abortMsg, statusMsg);

            progressContext.Finish();

            this.Status = status;
        }

        /// <summary>
        /// Converts the key/value bureau table through UpdateBureauInfo. The cancel flag is checked
        /// only after the update, since this step has no loop.
        /// </summary>
        private bool HandleBureau(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            // statusMsg has two placeholders: the step number and a progress suffix, which is
            // empty until rows are counted.
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            if (!UpdateBureauInfo(connection, tableName))
            {
                string errorText = "Det gick inte att uppdatera byråinformationen.";
                LogError.Append(errorText);
                Trace.Write(errorText);
                return false;
            }
            if (progressContext.Canceled)
            {
                LogError.Append(abortMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the country map without inserting anything. Each old RegCountryId is mapped to
        /// the country Guid that ServerBLLObject.Countries.FindCountryId returns for the row's
        /// country code. An unreadable table is logged but the step still returns true.
        /// </summary>
        private bool HandleRegCountry(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);
            if (newDataSet != null)
            {
                int count = 0;
                foreach (NewDataSetRegCountry row in newDataSet.ItemsRegCountry)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    // int.Parse throws on a non-numeric id, and Add throws on a repeated one;
                    // either exception ends the run through DoConvert's catch.
                    CountryIdDictionary.Add(int.Parse(row.RegCountryId), ServerBLLObject.Countries.FindCountryId(row.CountryCode));

                    count++;
                    // The suffix shows rows done over rows read, for example "(3/10) "; Count()
                    // enumerates the item list again on each row.
                    progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsRegCountry.Count().ToString())));
                }
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Seeds the post lookup from the posts already stored; two stored posts with the same name
        /// would make Add throw.
        /// </summary>
        private void FillEmployeePostDictionary()
        {
            var posts = ServerBLLObject.Posts.GetList(true);
            foreach (Post post in posts)
            {
                EmployeePostDictionary.Add(post.PostName, post.PostId);
            }
        }

        /// <summary>
        /// Employees are inserted one at a time. Unlike most steps, a failed save or an unreadable
        /// table ends the whole run, because every later step relies on EmployeeIdDictionary.
        /// </summary>
        private bool HandleEmployee(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);
            if (newDataSet != null)
            {
                int count = 0;
                Guid newGuid;
                foreach (NewDataSetEmployee row in newDataSet.ItemsEmployee)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    ProgramUser newObject = ServerBLLObject.ProgramUsers.GetNew();

                    // The converter adds the employee to EmployeeIdDictionary before the insert
                    // below, so a failed insert still leaves the mapping, but the step then
                    // returns false.
                    CopyConvert(newObject, row, tableName, null);
                    if (ServerBLLObject.ProgramUsers.Insert(newObject, out newGuid).IsOK)
                    {
                        count++;
                        progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsEmployee.Count().ToString())));
                    }
                    else
                    {
                        string errorText = string.Format("Det gick inte att spara den konverterade medarbetaren: {0} {1}", row.FirstName, row.Name);
                        Trace.Write(errorText);
                        LogError.Append(errorText);
                        return false;
                    }
                }
                LogInfo.Append(string.Format("{0} medarbetare", count));
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces all stored lines of trade with the old ones. If DeleteAllBeforeConvert fails,
        /// no rows are converted and the step still returns true without logging. A failed row is
        /// logged and skipped.
        /// </summary>
        private bool HandleLineOfTrade(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);
            if (newDataSet != null)
            {
                if (ServerBLLObject.LinesOfTrade.DeleteAllBeforeConvert().IsOK)
                {
                    int count = 0;
                    Guid newGuid;
                    foreach (NewDataSetLineOfTrade row in newDataSet.ItemsLineOfTrade)
                    {
                        if (progressContext.Canceled)
                        {
                            LogError.Append(abortMsg);
                            return false;
                        }
                        LineOfTrade newObject = ServerBLLObject.LinesOfTrade.GetNew();

                        CopyConvert(newObject, row, tableName, null);
                        if (ServerBLLObject.LinesOfTrade.Insert(newObject, out newGuid).IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsLineOfTrade.Count().ToString())));
                        }
                        else
                        {
                            string errorText = string.Format("Det gick inte att spara den konverterade branschposten: {0}", row.LineOfTradeName);
                            Trace.Write(errorText);
                            LogError.Append(errorText);
                        }
                    }
                    LogInfo.Append(string.Format("{0} branscher", count));
                }
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Queues categories in a batch and writes them with one CommitBatch. A row that fails to
        /// queue is logged and skipped; a failed or throwing commit ends the run. A missing table
        /// is only traced.
        /// </summary>
        private bool HandleCustomerCategory(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                // StartBatch must come before BatchInsert; nothing reaches the database until
                // CommitBatch below.
                ServerBLLObject.CustomerCategories.StartBatch();

                foreach (NewDataSetCustomerCategory row in newDataSet.ItemsCustomerCategory)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    CustomerCategory newObject = ServerBLLObject.CustomerCategories.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    opStatus = ServerBLLObject.CustomerCategories.BatchInsert(newObject, out newGuid);
                    if (opStatus.IsOK)
                    {
                        count++;
                        progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsCustomerCategory.Count().ToString())));
                    }
                    else
                    {
                        string errorText = string.Format("Det gick inte att spara den konverterade kundkategorin: {0}", row.CustomerCategory);
                        Trace.Write(errorText);
                        LogError.Append(errorText);
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CustomerCategories.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade kundkategorierna.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade kundkategorierna.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }

                LogInfo.Append(string.Format("{0} kundkategorier", count));
            }
            else
            {
                string errorText = "Det fanns inte några kundkategorier att konvertera.";
                Trace.Write(errorText);
            }

            return true;
        }

        /// <summary>
        /// Same batch pattern for user field definitions. Note that ConvertUserFieldFields fills
        /// the field number dictionaries while rows are queued, before the commit succeeds.
        /// </summary>
        private bool HandleUserField(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                ServerBLLObject.UserFieldDefinitions.StartBatch();

                foreach (NewDataSetUserField row in newDataSet.ItemsUserField)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    UserFieldDefinition newObject = ServerBLLObject.UserFieldDefinitions.GetNew();
                    
                    CopyConvert(newObject, row, tableName, null);
                    opStatus = ServerBLLObject.UserFieldDefinitions.BatchInsert(newObject, out newGuid);
                    if (opStatus.IsOK)
                    {
                        count++;
                        progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsUserField.Count().ToString())));
                    }
                    else
                    {
                        // FieldSet is printed raw so a row can be traced back to the old field set
                        // code.
                        string errorText = string.Format("Det gick inte att spara den konverterade egna-fält-definitionen: {0} ({1})", row.Name, row.FieldSet.ToString());
                        Trace.Write(errorText);
                        LogError.Append(errorText);
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.UserFieldDefinitions.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade egna-fält-definitionerna.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade egna-fält-definitionerna.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }

                LogInfo.Append(string.Format("{0} egna-fält-definitioner", count));
            }
            else
            {
                string errorText = "Det fanns inte några egna-fält-definitioner att konvertera.";
                Trace.Write(errorText);
            }

            return true;
        }

        /// <summary>
        /// Inserts customers one at a time, so a returned Guid is available right away for the
        /// display name and salary database maps. A failed save or a cancel stops the run.
        /// </summary>
        private bool HandleCustomer(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                Guid newGuid;

                foreach (NewDataSetCustomer row in newDataSet.ItemsCustomer)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    Customer newObject = ServerBLLObject.Customers.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    OpStatus opStatus = ServerBLLObject.Customers.Insert(newObject, out newGuid);
                    if (opStatus.IsOK)
                    {
                        CustomerDisplayNameFromGuid.Add(newGuid, newObject.DisplayCustomerNoAndName);

                        // ConvertCustomerFields already recorded the Guid-to-old-id pair, so the
                        // old salary database name can be rebuilt here.
                        string salaryDatabaseNameKey = this.CreateOldSalaryDatabaseNameKey(newGuid);
                        // Only old salary databases that ServerBLL.IsValidDatabase accepts on this
                        // connection are queued for renaming; customers without one get no entry.
                        if (ServerBLL.IsValidDatabase(connection, salaryDatabaseNameKey))
                        {
                            this.SalaryDatabaseNameDictionary.Add(salaryDatabaseNameKey,
                                ConvertDatabase.CreateNewSalaryDatabaseName(newGuid, ServerBLLObject.SessionData.DatabaseName));
                        }

                        count++;
                        progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsCustomer.Count().ToString())));
                    }
                    else
                    {
                        string errorText = string.Format("Det gick inte att spara den konverterade kunden: {0} {1} {2} {3}", row.CustomerNo, row.CompanyName, row.FirstName, row.LastName);
                        Trace.Write(errorText);
                        LogError.Append(errorText);
                        return false;
                    }
                }
                LogInfo.Append(string.Format("{0} kunder", count));
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Reads the customer user field table as a plain DataSet because its columns are named by
        /// field number. For each mapped customer and each column named UserField plus a number
        /// with a known definition, a non-blank value becomes one UserField. Every failure here is
        /// logged or traced, and the step still returns true.
        /// </summary>
        private bool HandleCustomerUF(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            try
            {
                // Unlike ReadFromTableData, this read keeps DBNull values, and ToString turns them
                // into empty strings, which are then skipped as blank.
                string selectCommand = string.Format(@"SELECT * FROM {0}", tableName);

                DataSet dataSet = null;
                DataAccessBase.FillDataSet(out dataSet, connection, tableName, selectCommand);

                string userFieldPrefix = "UserField";
                int userFieldPrefixLength = userFieldPrefix.Length;

                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;
                // With no rows nothing is batched or committed, and the step only traces that
                // there was nothing to convert.
                if (dataSet.Tables[tableName].Rows.Count > 0)
                {
                    ServerBLLObject.UserFields.StartBatch();

                    foreach (DataRow row in dataSet.Tables[tableName].Rows)
                    {
                        if (progressContext.Canceled)
                        {
                            LogError.Append(abortMsg);
                            return false;
                        }
                        Guid customerIdGuid;
                        // A non-numeric CustomerId throws here; the outer catch only traces it,
                        // which ends this step quietly with true.
                        int oldCustomerId = int.Parse(row["CustomerId"].ToString());
                        if (CustomerIdDictionary.TryGetValue(oldCustomerId, out customerIdGuid))
                        {
                            foreach (DataColumn dataColumn in dataSet.Tables[tableName].Columns)
                            {
                                // Only columns whose names start with the prefix are treated as
                                // fields; CustomerId and other columns are passed over.
                                if (dataColumn.ColumnName.StartsWith(userFieldPrefix))
                                {
                                    UserField newObject = ServerBLLObject.UserFields.GetNew();

                                    int fieldNo;
                                    // Takes everything after the prefix, so column "UserField12"
                                    // gives "12" and field number 12; a name like "UserFieldX"
                                    // fails TryParse and is skipped.
                                    string strFieldNo = dataColumn.ColumnName.Substring(userFieldPrefixLength, dataColumn.ColumnName.Length - userFieldPrefixLength);
                                    if (int.TryParse(strFieldNo, out fieldNo))
                                    {
                                        string columnValue = row[dataColumn].ToString();

                                        UserFieldDefinition userFieldDefinition;
                                        if (CustomerUserFieldDictionary.TryGetValue(fieldNo, out userFieldDefinition))
                                        {
                                            // Each value gets a new id of its own; ReferenceId
                                            // ties it to the converted customer.
                                            newObject.UserFieldId = Guid.NewGuid();
                                            newObject.Definition = userFieldDefinition;
                                            newObject.ReferenceId = customerIdGuid;

                                            try
                                            {
                                                // Blank or whitespace values create no record at
                                                // all.
                                                if (!columnValue.IsEmptyTrimEnd())
                                                {
                                                    switch (newObject.Definition.Type)
                                                    {
                                                        case UserFieldDefinition.DataTypeEnum.Text:
                                                        case UserFieldDefinition.DataTypeEnum.Alternative:
                                                            {
                                                                newObject.ValueText = columnValue;
                                                                break;
                                                            }
                                                        case UserFieldDefinition.DataTypeEnum.Date:
                                                            {
                                                                DateTime? dateTime = null;
                                                                // A date that fails ISO parsing leaves ValueDate
                                                                // unset, but the field is still queued.
                                                                if (columnValue.TryParseDateTimeISO(ref dateTime))
                                                                {
                                                                    newObject.ValueDate = dateTime;
                                                                }
                                                                break;
                                                            }
                                                        case UserFieldDefinition.DataTypeEnum.Amount:
                                                            {
                                                                // Convert.ToDecimal parses with the current culture;
                                                                // text it cannot read throws, and the catch below
                                                                // logs that single field and moves on.
                                                                newObject.ValueAmount = Convert.ToDecimal(columnValue);
                                                                break;
                                                            }
                                                        case UserFieldDefinition.DataTypeEnum.Number:
                                                            {
                                                                newObject.ValueNumeric = Convert.ToDecimal(columnValue);
                                                                break;
                                                            }
                                                    }

                                                    opStatus = ServerBLLObject.UserFields.BatchInsert(newObject, out newGuid);

                                                    if (opStatus.IsOK)
                                                    {
                                                        count++;
                                                        // The denominator assumes every column but one is a
                                                        // field: 10 rows and 6 columns give 10 × 5 = 50,
                                                        // however many values are actually non-blank.
                                                        progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), (dataSet.Tables[tableName].Rows.Count * (dataSet.Tables[tableName].Columns.Count - 1)).ToString())));
                                                    }
                                                    else
                                                    {
                                                        string errorText = string.Format("Det gick inte att spara det konverterade egna fältet (kund): {0} '{1}'", fieldNo, columnValue);
                                                        Trace.Write(errorText);
                                                        LogError.Append(errorText);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string errorText = string.Format("Det gick inte att konverterade det egna fältet (kund): {0} '{1}'", fieldNo, columnValue);
                                                Trace.Write(errorText + "\r\n" + ex.ToString());
                                                LogError.Append(errorText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    try
                    {
                        progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                        // The commit is told the field set, so the customer fields are committed
                        // as one group.
                        opStatus = ServerBLLObject.UserFields.CommitBatch(UserFieldDefinition.FieldSetEnum.Customer);
                        if (!opStatus.IsOK)
                        {
                            string errorText = "Det gick inte att spara de konverterade egna fälten (kund).";
                            Trace.Write(errorText + "\r\n" + opStatus.ToString());
                            LogError.Append(errorText);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        string errorText = "Det gick inte att spara de konverterade egna fälten (kund).";
                        Trace.Write(errorText + "\r\n" + ex.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                else
                {
                    string errorText = "Det fanns inte några egna fält för kunder att konvertera.";
                    Trace.Write(errorText);
                }
            }
            catch (Exception ex)
            {
                string errorText = "Det gick inte att läsa några egna fält för kunder.\r\n" + ex.Message;
                Trace.Write(errorText);
            }

            return true;
        }

        /// <summary>
        /// Queues customer missions ordered by customer and mission so each customer's rows are
        /// converted together. Only rows the converter gave a MissionId are inserted. Other rows,
        /// such as mission "0", still fill the role and application dictionaries through the
        /// converter. Failed queue calls are not counted and not logged.
        /// </summary>
        private bool HandleCustomerMission(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName, "ORDER BY CustomerId, MissionId");

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                ServerBLLObject.CustomerMissions.StartBatch();

                foreach (NewDataSetCustomerMission row in newDataSet.ItemsCustomerMission)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    CustomerMission newObject = ServerBLLObject.CustomerMissions.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    // A row without a mapped customer returns from the converter before MissionId
                    // is set, so it is skipped here as well.
                    if (!newObject.MissionId.Equals(Guid.Empty))
                    {
                        opStatus = ServerBLLObject.CustomerMissions.BatchInsert(newObject, out newGuid);
                        if (opStatus.IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsCustomerMission.Count().ToString())));
                        }
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CustomerMissions.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade kunduppdragen.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade kunduppdragen.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }

                // Zero inserted missions is traced only and is not treated as an error.
                if (count <= 0)
                {
                    string errorText = "Det fanns inte några kunduppdrag som behövde konverteras.";
                    Trace.Write(errorText);
                }
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Creates one CustomerApplication for each key collected from the missions. The customer
        /// Guid and the ApplEnum name are split back out of the key, and the new id is stored under
        /// the rebuilt key. An application that fails to insert gets no id entry, so no program
        /// users are linked to it later.
        /// </summary>
        private bool HandleCustomerApplication(IProgressContext progressContext, string abortMsg)
        {
            Guid newGuid;
            foreach (KeyValuePair<string, int> pair in CustomerApplicationDictionary)
            {
                if (progressContext.Canceled)
                {
                    LogError.Append(abortMsg);
                    return false;
                }
                CustomerApplication customerApplication = ServerBLLObject.CustomerApplications.GetNew();

                string[] idParts = pair.Key.Split('\t');
                customerApplication.CustomerApplicationId = Guid.NewGuid();
                customerApplication.CustomerId = new Guid(idParts[0]);
                // Enum.Parse is given the type of the current Application value, which is
                // ApplEnum, and the name text taken from the key.
                customerApplication.Application = (ApplEnum)Enum.Parse(customerApplication.Application.GetType(), idParts[1]);
                if (ServerBLLObject.CustomerApplications.Insert(customerApplication, out newGuid).IsOK)
                {
                    // The key is rebuilt from the parsed parts;
                    // HandleCustomerApplicationProgramUser builds its lookup keys with the same
                    // CreateCAKey.
                    string key = CreateCAKey(customerApplication.CustomerId, customerApplication.Application);
                    int oldMissionId;
                    if (CustomerApplicationDictionary.TryGetValue(key, out oldMissionId))
                    {
                        CustomerApplicationIdDictionary.Add(key, customerApplication.CustomerApplicationId);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Restores each old salary database under its new name. The first failure stops the loop
        /// and returns false, with its text written straight to LogMessage; a cancel stops it too.
        /// </summary>
        private bool HandleSalaryDatabases(IProgressContext progressContext, string abortMsg, string statusMsg)
        {
            int count = 0;
            foreach (KeyValuePair<string, string> pair in this.SalaryDatabaseNameDictionary)
            {
                if (progressContext.Canceled)
                {
                    Trace.Write(abortMsg);
                    LogError.Append(abortMsg);
                    return false;
                }

                count++;
                // Shows the current number and the total, for example "3 (5)".
                progressContext.UpdateStatus(string.Format(statusMsg, string.Format("{0} ({1})",
                    count.ToString(), this.SalaryDatabaseNameDictionary.Count.ToString()))
                    );

                if (!ConvertDatabase.RestoreLon600Database(ServerBLLObject.SessionData.DatabaseServerInstance, pair.Key, pair.Value, this.SqlBackupName))
                {
                    string errorText = string.Format("Omdöpning av Löndatabasen {0} misslyckades. Konverteringen avbryts. Kontakta Ralverel supportavdelning på telefon 000-00 00 00 för att få hjälp att åtgärda problemet.", pair.Key);
                    Trace.Write(errorText + string.Format("\r\nNytt Löndatabasnamn: {0}", pair.Value));
                    this.LogMessage.Append(errorText);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Drops each old salary database. A failed drop is written to LogMessage and the loop goes
        /// on, so only a cancel returns false.
        /// </summary>
        private bool HandleOldSalaryDatabases(IProgressContext progressContext, string abortMsg, string statusMsg)
        {
            int count = 0;
            foreach (KeyValuePair<string, string> pair in this.SalaryDatabaseNameDictionary)
            {
                if (progressContext.Canceled)
                {
                    Trace.Write(abortMsg);
                    LogError.Append(abortMsg);
                    return false;
                }

                count++;
                progressContext.UpdateStatus(string.Format(statusMsg, string.Format("{0} ({1})",
                    count.ToString(), this.SalaryDatabaseNameDictionary.Count.ToString()))
                    );

                if (!ConvertDatabase.DeleteDatabase(ServerBLLObject.SessionData.DatabaseServerInstance, pair.Key))
                {
                    string errorText = string.Format("Borttagning av den gamla Löndatabasen {0} misslyckades. Kontakta Ralverel supportavdelning på telefon 000-00 00 00 för att få hjälp att åtgärda problemet.", pair.Key);
                    Trace.Write(errorText + string.Format("\r\nNytt Löndatabasnamn: {0}", pair.Value));
                    this.LogMessage.Append(errorText);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads role rows joined to their customer mission, ordered by customer, mission and role
        /// code. Only rows that come out of the converter with a RoleId are queued. Rows for
        /// program access, for customer-responsible missions and for inactive employees only feed
        /// dictionaries. A failed or throwing commit returns false and is written only to the
        /// trace.
        /// </summary>
        private bool HandleRole(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            // Within a mission the rows come in Role column order, which decides which responsible
            // on mission 100 or 200 is seen first and becomes the VAT and employment taxes
            // responsible.
            newDataSet = ReadFromTableData(connection, tableName, @"ORDER BY CM.CustomerId, CM.MissionId, Role");

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                ServerBLLObject.Roles.StartBatch();

                foreach (NewDataSetRole row in newDataSet.ItemsRole)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    BureauServer.BusinessObjects.Role newObject = ServerBLLObject.Roles.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    if (!newObject.RoleId.Equals(Guid.Empty))
                    {
                        opStatus = ServerBLLObject.Roles.BatchInsert(newObject, out newGuid);
                        if (opStatus.IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsRole.Count().ToString())));
                        }
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.Roles.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade rollerna.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade rollerna.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    return false;
                }

                if (count <= 0)
                {
                    string errorText = "Det fanns inte några roller som behövde konverteras.";
                    Trace.Write(errorText);
                }
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Gives the shared CAPU object a new id and the target application before each insert.
        /// This lets the same object be inserted again for a second application as a separate
        /// record. The result of Insert is not checked; the returned Guid is that of the new
        /// record.
        /// </summary>
        private Guid InsertCustomerApplicationProgramUser(CustomerApplicationProgramUser newCAPU, ref Guid customerApplicationId)
        {
            newCAPU.CustomerApplicationProgramUserId = Guid.NewGuid();
            newCAPU.CustomerApplicationId = customerApplicationId;
            Guid newGuid;
            this.ServerBLLObject.CustomerApplicationProgramUsers.Insert(newCAPU, out newGuid);
            return newGuid;
        }

        /// <summary>
        /// Maps old mission codes 300 to 800 onto their applications. Any other code gives
        /// ApplEnum.Unknown, which has no application key, so no link is made. Codes "100" and
        /// "200" are handled by the caller, because each covers two applications.
        /// </summary>
        private ApplEnum GetApplicationEnumFromOldId(string oldId)
        {
            switch (oldId)
            {
                case "300":
                    return ApplEnum.Anlaggning;
                case "400":
                    return ApplEnum.Bokslut;
                case "500":
                    return ApplEnum.Koncern;
                case "600":
                    return ApplEnum.Analys;
                case "700":
                    return ApplEnum.Revision;
                case "800":
                    return ApplEnum.Skatt;
            }

            return ApplEnum.Unknown;
        }

        /// <summary>
        /// Turns each collected access key into links between a user and the customer's
        /// applications. Mission "100" links Admin and Compact, and mission "200" links Lon600 and
        /// LonSpecial, whichever of each pair exists. Other missions link the one mapped
        /// application. For example, a key with mission 100 for a customer that only has Admin
        /// creates one link.
        /// </summary>
        private bool HandleCustomerApplicationProgramUser(IProgressContext progressContext, string abortMsg)
        {
            progressContext.UpdateStatus("Skapar programstartsposter ...");
            CustomerApplicationProgramUser newCAPU;
            Guid customerApplicationId;
            Guid customerId;
            string appId;

            foreach (string row in CustomerApplicationProgramUsers)
            {
                if (progressContext.Canceled)
                {
                    LogError.Append(abortMsg);
                    return false;
                }

                // Parts are customer Guid, old mission id and user Guid, in the order
                // CreateCAPUKey wrote them.
                string[] idParts = row.Split('\t');

                newCAPU = this.ServerBLLObject.CustomerApplicationProgramUsers.GetNew();
                newCAPU.ProgramUserId = new Guid(idParts[2]);
                customerId = new Guid(idParts[0]);
                customerApplicationId = Guid.Empty;
                appId = idParts[1];
                
                if (appId.Equals("100"))
                {
                    if (CustomerApplicationIdDictionary.TryGetValue(CreateCAKey(customerId, ApplEnum.Admin), out customerApplicationId))
                    {
                        this.InsertCustomerApplicationProgramUser(newCAPU, ref customerApplicationId);
                    }

                    if (CustomerApplicationIdDictionary.TryGetValue(CreateCAKey(customerId, ApplEnum.Compact), out customerApplicationId))
                    {
                        this.InsertCustomerApplicationProgramUser(newCAPU, ref customerApplicationId);
                    }
                }
                else if (appId.Equals("200"))
                {
                    if (CustomerApplicationIdDictionary.TryGetValue(CreateCAKey(customerId, ApplEnum.Lon600), out customerApplicationId))
                    {
                        this.InsertCustomerApplicationProgramUser(newCAPU, ref customerApplicationId);
                    }

                    if (CustomerApplicationIdDictionary.TryGetValue(CreateCAKey(customerId, ApplEnum.LonSpecial), out customerApplicationId))
                    {
                        this.InsertCustomerApplicationProgramUser(newCAPU, ref customerApplicationId);
                    }
                } 
                else if (CustomerApplicationIdDictionary.TryGetValue(CreateCAKey(customerId, this.GetApplicationEnumFromOldId(appId)), out customerApplicationId))
                {
                    this.InsertCustomerApplicationProgramUser(newCAPU, ref customerApplicationId);
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes every customer mission still marked in ProgramStartCustomerMissionDictionary, in
        /// one Delete call. These are missions that were inserted but that no responsible or
        /// participant role kept. A cancel before the delete returns false and deletes nothing.
        /// </summary>
        private bool CleanupCustomerMissions(IProgressContext progressContext, string abortMsg)
        {
            List<Guid> deleteList = new List<Guid>();
            foreach (KeyValuePair<Guid, int> pair in ProgramStartCustomerMissionDictionary)
            {
                if (progressContext.Canceled)
                {
                    LogError.Append(abortMsg);
                    return false;
                }

                deleteList.Add(pair.Key);
            }

            if (deleteList.Count > 0)
            {
                ServerBLLObject.CustomerMissions.Delete(deleteList);
            }

            return true;
        }

        /// <summary>
        /// Writes the chosen customer responsible to each customer. ConvertCustomerFields set
        /// ResponsibleProgramUserId to null, so customers without an entry keep no responsible.
        /// </summary>
        private bool HandleResponsibleProgramUser(IProgressContext progressContext, string abortMsg)
        {
            progressContext.UpdateStatus("Uppdaterar kundansvarig i kundregistret ...");
            foreach (KeyValuePair<Guid, Guid> pair in CustomerResponsibleDictionary)
            {
                if (progressContext.Canceled)
                {
                    LogError.Append(abortMsg);
                    return false;
                }

                ServerBLLObject.Customers.UpdateResponsibleProgramUser(pair.Key, pair.Value);
            }
            return true;
        }

        /// <summary>
        /// Accounting years have no target object. CopyConvert is called with a null destination,
        /// so only ConvertAccountingYearFields runs. That converter records year info and may
        /// create VAT and employment taxes missions. No count is added to LogInfo.
        /// </summary>
        private bool HandleAccountingYear(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;

                foreach (NewDataSetAccountingYear row in newDataSet.ItemsAccountingYear)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }

                    CopyConvert(null, row, tableName, null);
                    count++;
                    progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsAccountingYear.Count().ToString())));
                }

            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Converts accounting year status rows into checkpoints in one batch. The query already
        /// drops rows without a Date. Rows the converter could not place keep an empty CheckPointId
        /// and are skipped without a log entry.
        /// </summary>
        private bool HandleAccountingYearStatus(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                ServerBLLObject.CheckPoints.StartBatch();
                foreach (NewDataSetAccountingYearStatus row in newDataSet.ItemsAccountingYearStatus)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    CheckPoint newObject = ServerBLLObject.CheckPoints.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    if (!newObject.CheckPointId.Equals(Guid.Empty))
                    {
                        opStatus = ServerBLLObject.CheckPoints.BatchInsert(newObject, out newGuid);
                        if (opStatus.IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsAccountingYearStatus.Count().ToString())));
                        }
                        else
                        {
                            string errorText = string.Format("Det gick inte att spara den konverterade skattedeklarationskontrollpunkten: {0} {1}", row.AccountingYearStatusId.ToString(), row.Date.ToString());
                            Trace.Write(errorText);
                            LogError.Append(errorText);
                        }
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CheckPoints.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade skattedeklarationskontrollpunkterna.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade skattedeklarationskontrollpunkterna.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }
            }
            else
            {
                string errorText = "Det fanns inte några statusposter för skattedeklaration som behövde konverteras.";
                Trace.Write(errorText);
            }
            return true;
        }

        /// <summary>
        /// Converts fiscal years and their due-date checkpoints in two batches. The fiscal years
        /// are committed first, and the checkpoints only if that commit succeeded. Performance
        /// trace output is switched off while the step is timed and restored once both commits are
        /// done.
        /// </summary>
        private bool HandleFiscalYear(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                bool orgPerformanceInfo = Trace.WritePerformanceInfo;
                Trace.WritePerformanceInfo = false;
                int handle = Trace.PerformanceTestStart("HandleFiscalYear");

                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;
                List<BusinessObject> extraObjects;

                ServerBLLObject.FiscalYears.StartBatch();
                ServerBLLObject.CheckPoints.StartBatch();
                foreach (NewDataSetFiscalYear row in newDataSet.ItemsFiscalYear)
                {
                    // A new list for each row, so the due-date checkpoints of one fiscal year are
                    // never queued again for the next.
                    extraObjects = new List<BusinessObject>();
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }

                    // With no mapped customer the Guid stays empty; the fiscal year is still
                    // created and queued.
                    Guid customerIdGuid = Guid.Empty;
                    if (!row.CustomerId.IsEmpty())
                    {
                        CustomerIdDictionary.TryGetValue(int.Parse(row.CustomerId), out customerIdGuid);
                    }
                    FiscalYear newObject = ServerBLLObject.FiscalYears.GetNew(customerIdGuid);

                    CopyConvert(newObject, row, tableName, extraObjects);
                    opStatus = ServerBLLObject.FiscalYears.BatchInsert(newObject, out newGuid);
                    if (opStatus.IsOK)
                    {
                        // Only CheckPoint extras are queued; a failure is logged with a text
                        // chosen by the checkpoint's activity, and the fiscal year still counts.
                        foreach (BusinessObject obj in extraObjects)
                        {
                            if (obj is CheckPoint)
                            {
                                CheckPoint cp = obj as CheckPoint;
                                opStatus = ServerBLLObject.CheckPoints.BatchInsert(cp, out newGuid);
                                if (!opStatus.IsOK)
                                {
                                    string errorText;
                                    if (cp.ActivityId == Activity.AnnualAccountingDueDate)
                                    {
                                        errorText = "Det gick inte att spara klar senast datum för uppdraget Bokslut.";
                                    }
                                    else
                                    {
                                        errorText = "Det gick inte att spara klar senast datum för uppdraget Revision.";
                                    }
                                    Trace.Write(errorText);
                                    LogError.Append(errorText);
                                }
                            }
                        }

                        count++;
                        progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsFiscalYear.Count().ToString())));
                    }
                    else
                    {
                        string errorText = string.Format("Det gick inte att spara det konverterade räkenskapsåret: {0} - {1}", row.BeginDate.ToString(), row.EndDate.ToString());
                        Trace.Write(errorText);
                        LogError.Append(errorText);
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.FiscalYears.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade räkenskapsåren.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                    else
                    {
                        // Due-date checkpoints reference fiscal years, so their batch is committed
                        // only after the fiscal years are saved.
                        opStatus = ServerBLLObject.CheckPoints.CommitBatch();
                        if (!opStatus.IsOK)
                        {
                            string errorText = "Det gick inte att spara de konverterade klar senast datumen.";
                            Trace.Write(errorText + "\r\n" + opStatus.ToString());
                            LogError.Append(errorText);
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade räkenskapsåren.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }

                Trace.PerformanceTestStop(handle);
                Trace.WritePerformanceInfo = orgPerformanceInfo;

            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Same checkpoint pattern for fiscal year status rows. The converter returns without an id
        /// for unknown status codes, missing fiscal years or a missing employee.
        /// </summary>
        private bool HandleFiscalYearStatus(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                ServerBLLObject.CheckPoints.StartBatch();
                foreach (NewDataSetFiscalYearStatus row in newDataSet.ItemsFiscalYearStatus)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    CheckPoint newObject = ServerBLLObject.CheckPoints.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    if (!newObject.CheckPointId.Equals(Guid.Empty))
                    {
                        opStatus = ServerBLLObject.CheckPoints.BatchInsert(newObject, out newGuid);
                        if (opStatus.IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsFiscalYearStatus.Count().ToString())));
                        }
                        else
                        {
                            string errorText = string.Format("Det gick inte att spara den konverterade bokslutskontrollpunkten: {0} {1}", row.FiscalYearStatusId.ToString(), row.Date.ToString());
                            Trace.Write(errorText);
                            LogError.Append(errorText);
                        }
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CheckPoints.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade bokslutskontrollpunkterna.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade bokslutskontrollpunkterna.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }
            }
            else
            {
                string errorText = "Det fanns inte några statusposter för bokslut som behövde konverteras.";
                Trace.Write(errorText);
            }
            return true;
        }

        /// <summary>
        /// Same checkpoint pattern for audit status rows of fiscal years, with the audit status
        /// codes.
        /// </summary>
        private bool HandleFiscalYearStatusRevision(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                ServerBLLObject.CheckPoints.StartBatch();
                foreach (NewDataSetFiscalYearStatusRevision row in newDataSet.ItemsFiscalYearStatusRevision)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    CheckPoint newObject = ServerBLLObject.CheckPoints.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    if (!newObject.CheckPointId.Equals(Guid.Empty))
                    {
                        opStatus = ServerBLLObject.CheckPoints.BatchInsert(newObject, out newGuid);
                        if (opStatus.IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsFiscalYearStatusRevision.Count().ToString())));
                        }
                        else
                        {
                            string errorText = string.Format("Det gick inte att spara den konverterade revisionskontrollpunkten: {0} {1}", row.FiscalYearStatusRevisionId.ToString(), row.Date.ToString());
                            Trace.Write(errorText);
                            LogError.Append(errorText);
                        }
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CheckPoints.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade revisionskontrollpunkterna.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade revisionskontrollpunkterna.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }
            }
            else
            {
                string errorText = "Det fanns inte några statusposter för revision som behövde konverteras.";
                Trace.Write(errorText);
            }
            return true;
        }

        /// <summary>
        /// Tax years have no target object; the converter returns only the checkpoints built from
        /// the row's dates, which are queued in one CheckPoints batch. Every row counts, even one
        /// that produced no checkpoints.
        /// </summary>
        private bool HandleTaxYear(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;
                List<BusinessObject> extraObjects;
                ServerBLLObject.CheckPoints.StartBatch();
                foreach (NewDataSetTaxYear row in newDataSet.ItemsTaxYear)
                {
                    extraObjects = new List<BusinessObject>();
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }

                    // TaxYear rows have no destination object, so the customer is null and
                    // ConvertTaxYearFields looks up the customer type by customer id.
                    CopyConvert(null, row, tableName, extraObjects);
                    // A checkpoint that fails to queue is logged and the row still counts.
                    foreach (BusinessObject obj in extraObjects)
                    {
                        if (obj is CheckPoint)
                        {
                            opStatus = ServerBLLObject.CheckPoints.BatchInsert(obj as CheckPoint, out newGuid);
                            if (!opStatus.IsOK)
                            {
                                string errorText = "Det gick inte att spara klar senast datum för uppdraget Deklaration.";
                                Trace.Write(errorText);
                                LogError.Append(errorText);
                            }
                        }
                    }
                    count++;
                    progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsTaxYear.Count().ToString())));
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CheckPoints.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade klar senast datumen.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade klar senast datumen.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
                LogError.Append(errorText);
            }
            return true;
        }

        /// <summary>
        /// Same checkpoint pattern for tax year status rows; rows with unknown status codes or
        /// unmapped employees are skipped without a log entry.
        /// </summary>
        private bool HandleTaxYearStatus(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                ServerBLLObject.CheckPoints.StartBatch();
                foreach (NewDataSetTaxYearStatus row in newDataSet.ItemsTaxYearStatus)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    CheckPoint newObject = ServerBLLObject.CheckPoints.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    if (!newObject.CheckPointId.Equals(Guid.Empty))
                    {
                        opStatus = ServerBLLObject.CheckPoints.BatchInsert(newObject, out newGuid);
                        if (opStatus.IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsTaxYearStatus.Count().ToString())));
                        }
                        else
                        {
                            string errorText = string.Format("Det gick inte att spara den konverterade deklarationskontrollpunkten: {0} {1}", row.TaxYearStatusId.ToString(), row.Date.ToString());
                            Trace.Write(errorText);
                            LogError.Append(errorText);
                        }
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CheckPoints.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        string errorText = "Det gick inte att spara de konverterade deklarationskontrollpunkterna.";
                        Trace.Write(errorText + "\r\n" + opStatus.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorText = "Det gick inte att spara de konverterade deklarationskontrollpunkterna.";
                    Trace.Write(errorText + "\r\n" + ex.ToString());
                    LogError.Append(errorText);
                    return false;
                }
            }
            else
            {
                string errorText = "Det fanns inte några statusposter för deklaration som behövde konverteras.";
                Trace.Write(errorText);
            }
            return true;
        }

        /// <summary>
        /// Converts customer comments into notes, inserted one at a time. The converter sets NoteId
        /// only when the customer, the employee, the date and any ready or remind data are all
        /// valid; other rows are skipped silently. An unreadable table is only traced.
        /// </summary>
        private bool HandleCustomerComment(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            newDataSet = ReadFromTableData(connection, tableName);

            if (newDataSet != null)
            {
                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;

                foreach (NewDataSetCustomerComment row in newDataSet.ItemsCustomerComment)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    Note newObject = ServerBLLObject.Notes.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    if (!newObject.NoteId.Equals(Guid.Empty))
                    {
                        opStatus = ServerBLLObject.Notes.Insert(newObject, out newGuid);
                        if (opStatus.IsOK)
                        {
                            count++;
                            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsCustomerComment.Count().ToString())));
                        }
                        else
                        {
                            string errorText = string.Format("Det gick inte att spara den konverterade kundanteckningen: {0} {1}", row.CustomerId.ToString(), row.Comment.ToString());
                            Trace.Write(errorText);
                            LogError.Append(errorText);
                        }
                    }
                }

                LogInfo.Append(string.Format("{0} kundanteckningar", count));
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
            }

            return true;
        }

        /// <summary>
        /// Merges a later contact row into a Person already created for an earlier row. Each
        /// readable source property copies onto the first writable target property of the same
        /// name. Only non-blank strings and true booleans are copied; other types are skipped. An
        /// empty, null or false target takes the source value. A string that differs is instead
        /// added to the target's Comment with a prefix, so no existing value is overwritten.
        /// </summary>
        private void UpdatePersonViaReflection(Person createdPerson, CustomerPerson sourcePerson)
        {
            List<string> excludeList = new List<string>() { "BureauId", "PersonId", "PersonalNo", "PhoneMobile", "CustomerPersons" };
            try
            {
                PropertyInfo[] createdProperties = createdPerson.GetType().GetProperties();

                foreach (PropertyInfo sourceProperty in sourcePerson.GetType().GetProperties().Where(p => p.CanRead))
                {
                    // Excluded properties are never copied. A non-blank mobile number that differs
                    // from the stored one is kept in the comment, which can happen when the rows
                    // were matched by personal number.
                    if (excludeList.Contains(sourceProperty.Name))
                    {
                        object sourceValue = sourceProperty.GetValue(sourcePerson, null);
                        if (sourceProperty.Name.StrEq("PhoneMobile") && sourceValue != null && !(sourceValue as string).IsEmptyTrimEnd())
                        {
                            object destValue = createdPerson.GetType().GetProperty(sourceProperty.Name).GetValue(createdPerson, null);
                            if (destValue != null && !(destValue as string).StrEq(sourceValue as string))
                            {
                                AddValueToComment(createdPerson, sourceValue, "KONVERTERING: ");
                            }
                        }

                        continue;
                    }
                    else
                    {
                        // The break statements below stop after the first target property with the
                        // matching name.
                        foreach (PropertyInfo destProperty in createdProperties.Where(p => p.CanWrite && p.Name.Equals(sourceProperty.Name)))
                        {
                            object sourceValue = sourceProperty.GetValue(sourcePerson, null);
                            if (sourceValue != null && ((sourceProperty.PropertyType.Equals(typeof(string)) && !(sourceValue as string).IsEmptyTrimEnd()) || (sourceProperty.PropertyType.Equals(typeof(bool)) && (bool)sourceValue)))
                            {
                                object destValue = destProperty.GetValue(createdPerson, null);
                                // Comment always counts as fillable, so comment texts from several
                                // rows are joined rather than replaced.
                                if (destValue == null || ((destProperty.PropertyType.Equals(typeof(string)) && (destValue as string).IsEmptyTrimEnd()) || (destProperty.Name.StrEq("Comment")) || (destProperty.PropertyType.Equals(typeof(bool)) && !(bool)destValue)))
                                {
                                    if (destProperty.PropertyType.Equals(typeof(string)))
                                    {
                                        sourceValue = (sourceValue as string).Trim();
                                        // The comment is added without a prefix, and the break
                                        // skips SetValue, which would otherwise overwrite the
                                        // joined text.
                                        if (destProperty.Name.StrEq("Comment"))
                                        {
                                            this.AddValueToComment(createdPerson, sourceValue, string.Empty);
                                            break;
                                        }
                                    }
                                    destProperty.SetValue(createdPerson, sourceValue, null);
                                }
                                else
                                {
                                    if (destValue != null)
                                    {
                                        // For example, stored Email "a" and incoming Email "b"
                                        // leave Email "a" and add a comment line made of the
                                        // prefix and "b".
                                        if (destProperty.PropertyType.Equals(typeof(string)) && !(destValue as string).StrEq(sourceValue as string))
                                        {
                                            AddValueToComment(createdPerson, sourceValue, "KONVERTERING: ");
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds the prefixed value to the person's Comment when the comment length, the prefix
        /// length and the value length together stay under 5995. Otherwise the value is dropped and
        /// the loss is written to LogError, naming the person by personal number, or by mobile
        /// number when that is empty. For example, a 5980-character comment, the 14-character
        /// prefix and a 5-character value give 5999, so the value is logged instead of saved.
        /// </summary>
        private void AddValueToComment(Person createdPerson, object sourceValue, string prefix)
        {
            if((createdPerson.Comment.Length + prefix.Length + (sourceValue as string).Length) < 5995)
            {
                string newValue = prefix;
                newValue += sourceValue as string;

                createdPerson.Comment = createdPerson.Comment.AppendToResult(newValue, Environment.NewLine);
            }
            else
            {
                string errorText;
                if (!createdPerson.PersonalNo.IsEmpty())
                {
                    errorText = string.Format("Vid sammanslagningen av kontaktuppgifter gick det inte att spara värdet '{0}' för kontakten {1} {2} med personnummer {3} eftersom maxlängden för anteckningsfältet överskreds.", (sourceValue as string), createdPerson.FirstName, createdPerson.LastName, OrgNo.GetOrgNoForDisplay(createdPerson.PersonalNo));
                }
                else
                {
                    errorText = string.Format("Vid sammanslagningen av kontaktuppgifter gick det inte att spara värdet '{0}' för kontakten {1} {2} med mobilnummer {3} eftersom maxlängden för anteckningsfältet överskreds.", (sourceValue as string), createdPerson.FirstName, createdPerson.LastName, createdPerson.PhoneMobile);
                }
                LogError.Append(errorText);
            }
        }

        /// <summary>
        /// Converts contact rows and merges rows that describe the same person into one Person. A
        /// row matches an earlier one by a valid personal number, or by mobile phone. Only the
        /// first main contact of each customer keeps that flag, and each person is linked at most
        /// once per customer. Merges, extra main contacts and duplicate links are reported in three
        /// groups in LogError after the batch is committed.
        /// </summary>
        private bool HandleCustomerPerson(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            string logErrorText;
            StringBuilder errorSb = new StringBuilder();
            StringBuilder errorSb2 = new StringBuilder();
            StringBuilder errorSb3 = new StringBuilder();

            NewDataSet newDataSet = null;
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            // Rows with a null PersNo sort as if it were fourteen nines, after the others. Equal
            // personal numbers arrive next to each other, and ties are broken by mobile phone in
            // descending order.
            newDataSet = ReadFromTableData(connection, tableName, @"ORDER BY (CASE WHEN PersNo IS NULL THEN '99999999999999' ELSE SUBSTRING('99999999999999'+PersNo, LEN(PersNo), 14) END) ASC, MobilePhone DESC");

            if (newDataSet != null)
            {
                // Persons created so far, found by valid personal number, by mobile phone when
                // they also have one, and by mobile phone alone when they have none.
                Dictionary<string, Person> orgNoPersonDictionary = new Dictionary<string, Person>();
                Dictionary<string, Person> phoneMobilePersonWithOrgNoDictionary = new Dictionary<string, Person>();
                Dictionary<string, Person> phoneMobilePersonDictionary = new Dictionary<string, Person>();
                // Keys are customer Guid text plus person Guid text. Both have a fixed length, so
                // the joined key needs no separator.
                Dictionary<string, int> customerPersonDictionary = new Dictionary<string, int>();
                Dictionary<Guid, string> firstContactDictionary = new Dictionary<Guid, string>();

                int count = 0;
                string displayName;
                OpStatus opStatus = new OpStatus();
                ServerBLLObject.CustomerPersons.StartBatch();
                foreach (NewDataSetCustomerPerson row in newDataSet.ItemsCustomerPerson)
                {
                    if (progressContext.Canceled)
                    {
                        LogError.Append(abortMsg);
                        return false;
                    }
                    CustomerPerson newObject = ServerBLLObject.CustomerPersons.GetNew();

                    CopyConvert(newObject, row, tableName, null);
                    if (!newObject.CustomerPersonId.Equals(Guid.Empty))
                    {
                        Person person = null;
                        bool dataIsSeveralCustomerPersons = false;

                        // A valid personal number is matched only on that number. A row without
                        // one is matched by mobile phone, first against persons that have a number
                        // and then against persons that have none.
                        if ((newObject.PersonalNo.IsOrgNo(false) && orgNoPersonDictionary.TryGetValue(newObject.PersonalNo, out person)) ||
                            (!newObject.PersonalNo.IsOrgNo(false) && !newObject.PhoneMobile.IsEmpty() &&
                               phoneMobilePersonWithOrgNoDictionary.TryGetValue(newObject.PhoneMobile, out person)) ||
                            (!newObject.PhoneMobile.IsEmpty() &&
                               phoneMobilePersonDictionary.TryGetValue(newObject.PhoneMobile, out person)))
                        {
                            if (newObject.PersonalNo.IsOrgNo(false))
                            {
                                logErrorText = string.Format("{0} {1} (personnummer {2})", person.FirstName, person.LastName, OrgNo.GetOrgNoForDisplay(person.PersonalNo));
                            }
                            else
                            {
                                logErrorText = string.Format("{0} {1} (mobilnummer {2})", person.FirstName, person.LastName, person.PhoneMobile);
                            }
                            // Each merged person is listed once, however many rows matched it.
                            if (!errorSb.ToString().Contains(logErrorText))
                            {
                                errorSb.AppendLine(logErrorText);
                            }
                        
                            // The existing person is updated right away, outside the batch, and
                            // its values are then copied back onto the CustomerPerson so the link
                            // points to the merged person.
                            person.PrepareForUpdate();
                            UpdatePersonViaReflection(person, newObject);
                            opStatus = ServerBLLObject.Persons.Update(person);
                            person.OriginalBusinessObject = null;
                            ObjectHelper.AssignViaReflection(newObject, person, typeof(CustomerPerson), typeof(Person));
                            dataIsSeveralCustomerPersons = true;
                        }

                        if (newObject.Contact)
                        {
                            string firstContact;
                            // A customer's second main contact loses the flag, and both names are
                            // reported with the customer's display name.
                            if (firstContactDictionary.TryGetValue(newObject.CustomerId, out firstContact))
                            {
                                newObject.Contact = false;
                                CustomerDisplayNameFromGuid.TryGetValue(newObject.CustomerId, out displayName);
                                errorSb2.AppendLine(string.Format("{0}: {1} och {2} {3}", displayName, firstContact, newObject.FirstName, newObject.LastName));
                            }
                            else
                            {
                                firstContactDictionary.Add(newObject.CustomerId, string.Format("{0} {1}", newObject.FirstName, newObject.LastName));
                            }
                        }

                        int index = 0;
                        Guid personId;
                        Guid customerPersonId;
                        // Inserts unless this person is already linked to this customer; a repeat
                        // goes to the third report group instead.
                        if (person == null || !customerPersonDictionary.TryGetValue(newObject.CustomerId.ToString() + person.PersonId.ToString(), out index))
                        {
                            opStatus = ServerBLLObject.CustomerPersons.BatchInsert(newObject, out customerPersonId, out personId);
                            if (opStatus.IsOK)
                            {
                                customerPersonDictionary.Add(newObject.CustomerId.ToString() + personId.ToString(), 1);
                                // Rows merged into an earlier person get no PersonIdDictionary
                                // entry, so contact user fields are converted only for rows that
                                // created a person.
                                if (!dataIsSeveralCustomerPersons)
                                {
                                    this.PersonIdDictionary.Add(int.Parse(row.CustomerPersonId), personId);
                                }

                                if (person == null)
                                {
                                    newObject.PersonId = personId;
                                    Person createdPerson = new Person();
                                    ObjectHelper.AssignViaReflection(createdPerson, newObject, typeof(Person), typeof(CustomerPerson));
                                    if (newObject.PersonalNo.IsOrgNo(false))
                                    {
                                        orgNoPersonDictionary.Add(newObject.PersonalNo, createdPerson);
                                        if (!newObject.PhoneMobile.IsEmpty())
                                        {
                                            try
                                            {
                                                // Two persons sharing a mobile number would make Add
                                                // throw; the empty catch keeps the first person for
                                                // that number.
                                                phoneMobilePersonWithOrgNoDictionary.Add(newObject.PhoneMobile, createdPerson);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                    else if (!newObject.PhoneMobile.IsEmpty())
                                    {
                                        phoneMobilePersonDictionary.Add(newObject.PhoneMobile, createdPerson);
                                    }
                                }
                                
                                count++;
                                progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), newDataSet.ItemsCustomerPerson.Count().ToString())));
                            }
                            else
                            {
                                logErrorText = string.Format("Det gick inte att spara den konverterade kontaktpersonen: {0} {1}", row.FirstName.ToString(), row.Name.ToString());
                                Trace.Write(logErrorText + ", " + opStatus.ErrorText);
                                LogError.Append(logErrorText);
                            }
                        }
                        else
                        {
                            CustomerDisplayNameFromGuid.TryGetValue(newObject.CustomerId, out displayName);
                            logErrorText = string.Format("{0} {1} ({2})", person.FirstName, person.LastName, displayName);
                            if (!errorSb3.ToString().Contains(logErrorText))
                            {
                                errorSb3.AppendLine(logErrorText);
                            }
                        }
                    }
                }

                try
                {
                    progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                    opStatus = ServerBLLObject.CustomerPersons.CommitBatch();
                    if (!opStatus.IsOK)
                    {
                        logErrorText = "Det gick inte att spara de konverterade kontaktpersonerna.";
                        Trace.Write(logErrorText + "\r\n" + opStatus.ToString());
                        LogError.Append(logErrorText);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    logErrorText = "Det gick inte att spara de konverterade kontaktpersonerna.";
                    Trace.Write(logErrorText + "\r\n" + ex.ToString());
                    LogError.Append(logErrorText);
                    return false;
                }

                LogInfo.Append(string.Format("{0} kontaktpersoner", count));
            }
            else
            {
                string errorText = "Det gick inte att läsa några poster från tabellen " + tableName + ".";
                Trace.Write(errorText);
            }

            // Any of these groups puts text into LogError, so DoConvert reports the run as
            // finished with items to check.
            if (errorSb.Length > 0)
            {
                LogError.Append("Följande kontaktpersoner fanns på flera kunder.\nKontrollera under Kontakter så att personuppgifterna är korrekta.");
                LogError.Append(errorSb.ToString());
            }

            if (errorSb2.Length > 0)
            {
                LogError.Append("Följande kunder hade flera huvudkontakter.\nDen först angivna kontaktpersonen har satts som huvudkontakt. Kontrollera på kontaktfliken under Kunder att uppgifterna är korrekta.");
                LogError.Append(errorSb2.ToString());
            }

            if (errorSb3.Length > 0)
            {
                LogError.Append("Följande kontaktpersoner förekom mer än en gång på samma kund.\nEndast den första kontaktpersonen har sparats. Kontrollera på kontaktfliken under Kunder att uppgifterna är korrekta.");
                LogError.Append(errorSb3.ToString());
            }

            return true;
        }

        /// <summary>
        /// Same column-driven user field conversion as HandleCustomerUF. Rows are keyed by old
        /// CustomerPersonId through PersonIdDictionary, definitions come from
        /// CustomerPersonUserFieldDictionary, and the commit uses the Person field set. Errors are
        /// logged or traced and the step returns true.
        /// </summary>
        private bool HandleCustomerPersonUF(IProgressContext progressContext, string abortMsg, string statusMsg, SqlConnection connection, string tableName, int tableNo)
        {
            progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Empty));
            try
            {
                string selectCommand = string.Format(@"SELECT * FROM {0}", tableName);

                DataSet dataSet = null;
                DataAccessBase.FillDataSet(out dataSet, connection, tableName, selectCommand);

                string userFieldPrefix = "UserField";
                int userFieldPrefixLength = userFieldPrefix.Length;

                int count = 0;
                OpStatus opStatus = new OpStatus();
                Guid newGuid;
                if (dataSet.Tables[tableName].Rows.Count > 0)
                {
                    ServerBLLObject.UserFields.StartBatch();
                    foreach (DataRow row in dataSet.Tables[tableName].Rows)
                    {
                        if (progressContext.Canceled)
                        {
                            LogError.Append(abortMsg);
                            return false;
                        }
                        Guid idGuid;
                        // A non-numeric CustomerPersonId throws here and is only traced by the
                        // outer catch.
                        int oldId = int.Parse(row["CustomerPersonId"].ToString());
                        if (PersonIdDictionary.TryGetValue(oldId, out idGuid))
                        {
                            foreach (DataColumn dataColumn in dataSet.Tables[tableName].Columns)
                            {
                                if (dataColumn.ColumnName.StartsWith(userFieldPrefix))
                                {
                                    UserField newObject = ServerBLLObject.UserFields.GetNew();

                                    int fieldNo;
                                    string strFieldNo = dataColumn.ColumnName.Substring(userFieldPrefixLength, dataColumn.ColumnName.Length - userFieldPrefixLength);
                                    if (int.TryParse(strFieldNo, out fieldNo))
                                    {
                                        string columnValue = row[dataColumn].ToString();

                                        UserFieldDefinition userFieldDefinition;
                                        if (CustomerPersonUserFieldDictionary.TryGetValue(fieldNo, out userFieldDefinition))
                                        {
                                            newObject.UserFieldId = Guid.NewGuid();
                                            newObject.Definition = userFieldDefinition;
                                            newObject.ReferenceId = idGuid;

                                            try
                                            {
                                                if (!columnValue.IsEmptyTrimEnd())
                                                {
                                                    switch (newObject.Definition.Type)
                                                    {
                                                        case UserFieldDefinition.DataTypeEnum.Text:
                                                        case UserFieldDefinition.DataTypeEnum.Alternative:
                                                            {
                                                                newObject.ValueText = columnValue;
                                                                break;
                                                            }
                                                        case UserFieldDefinition.DataTypeEnum.Date:
                                                            {
                                                                DateTime? dateTime = null;
                                                                if (columnValue.TryParseDateTimeISO(ref dateTime))
                                                                {
                                                                    newObject.ValueDate = dateTime;
                                                                }
                                                                break;
                                                            }
                                                        case UserFieldDefinition.DataTypeEnum.Amount:
                                                            {
                                                                newObject.ValueAmount = Convert.ToDecimal(columnValue);
                                                                break;
                                                            }
                                                        case UserFieldDefinition.DataTypeEnum.Number:
                                                            {
                                                                newObject.ValueNumeric = Convert.ToDecimal(columnValue);
                                                                break;
                                                            }
                                                    }

                                                    opStatus = ServerBLLObject.UserFields.BatchInsert(newObject, out newGuid);

                                                    if (opStatus.IsOK)
                                                    {
                                                        count++;
                                                        // The same estimate as for customers: rows times
                                                        // columns minus one, not the number of non-blank
                                                        // values.
                                                        progressContext.UpdateStatus(string.Format(statusMsg, tableNo.ToString(), string.Format(@"({0}/{1}) ", count.ToString(), (dataSet.Tables[tableName].Rows.Count * (dataSet.Tables[tableName].Columns.Count - 1)).ToString())));
                                                    }
                                                    else
                                                    {
                                                        string errorText = string.Format("Det gick inte att spara det konverterade egna fältet (kontaktperson): {0} '{1}'", fieldNo, columnValue);
                                                        Trace.Write(errorText);
                                                        LogError.Append(errorText);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                string errorText = string.Format("Det gick inte att konverterade det egna fältet (kontaktperson): {0} '{1}'", fieldNo, columnValue);
                                                Trace.Write(errorText + "\r\n" + ex.ToString());
                                                LogError.Append(errorText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        progressContext.UpdateStatus(string.Format(statusMsg, "Sparar konverterade poster...", string.Empty));
                        opStatus = ServerBLLObject.UserFields.CommitBatch(UserFieldDefinition.FieldSetEnum.Person);
                        if (!opStatus.IsOK)
                        {
                            string errorText = "Det gick inte att spara de konverterade egna fälten (kontaktperson).";
                            Trace.Write(errorText + "\r\n" + opStatus.ToString());
                            LogError.Append(errorText);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        string errorText = "Det gick inte att spara de konverterade egna fälten (kontaktperson).";
                        Trace.Write(errorText + "\r\n" + ex.ToString());
                        LogError.Append(errorText);
                        return false;
                    }
                }
                else
                {
                    string errorText = "Det fanns inte några egna fält för kontaktpersoner att konvertera.";
                    Trace.Write(errorText);
                }
            }
            catch (Exception ex)
            {
                string errorText = "Det gick inte att läsa några egna fält för kontaktpersoner.\r\n" + ex.Message;
                Trace.Write(errorText);
            }

            return true;
        }

        /// <summary>
        /// Gathers the distinct property type names of all direct BusinessObject subclasses in the
        /// BureauServer.BusinessObjects namespace of this assembly.
        /// </summary>
        private void OutputAllTypeNames()
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();

            foreach (Type type in Assembly.GetTypes())
            {
                if (type.Namespace != null && type.Namespace.Equals("BureauServer.BusinessObjects") && 
                    type.BaseType != null && type.BaseType.Equals(typeof(BusinessObject)))
                {
                    foreach (PropertyInfo pi in type.GetProperties())
                    {
                        int i;
                        if (!dict.TryGetValue(pi.PropertyType.Name, out i))
                        {
                            dict.Add(pi.PropertyType.Name, 1);
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, int> pair in dict)
            {
            }
        }

        /// <summary>
        /// Copies the old bureau key/value table into the session's Bureau and saves it. Column 0
        /// is read as the key and column 1 as the value. Keys not listed in the switch are ignored.
        /// Any exception, for example an invalid Guid text, makes the method return false after
        /// logging.
        /// </summary>
        private bool UpdateBureauInfo(SqlConnection connection, string tableName)
		{
			bool success = false;
			try
			{
				string selectCommand = string.Format(@"SELECT * FROM {0}", tableName);

				DataSet dataSet = null;
				DataAccessBase.FillDataSet(out dataSet, connection, tableName, selectCommand);

				Bureau bureau = ServerBLLObject.SessionData.Bureau;
				// PrepareForUpdate is called before the first change to the session's Bureau
				// object, which Bureaus.Update saves below.
				bureau.PrepareForUpdate();

				using (DataTableReader dr = dataSet.CreateDataReader())
				{
					while (dr.Read())
					{
						string id = dr[0].ToString();
						string val = dr[1].ToString();
						switch (id)
						{
							case "DBId":
								{
									// The static id and the current id are both set to the old
									// database id.
									bureau.DatabaseStaticId = new Guid(val);
									bureau.DatabaseId = bureau.DatabaseStaticId;
									break;
								}
							case "Name":
								{
									bureau.Name = val;
									break;
								}
							case "Address":
								{
									bureau.Address = val;
									break;
								}
							case "PostalAddress":
								{
									string zipCode = string.Empty;
									string city = string.Empty;
									StringUtil.SplitZipCodeAndCity(val, ref zipCode, ref city);
									bureau.ZipCode = zipCode;
									bureau.City = city;
									break;
								}
							case "VisitingAddress":
								{
									bureau.VisitingAddress = val;
									break;
								}
							case "OrgNo":
								{
									bureau.OrgNo = val;
									break;
								}
							case "Email":
								{
									bureau.Email = val;
									break;
								}
							case "Fax":
								{
									bureau.Fax = val;
									break;
								}
							case "Phone":
								{
									bureau.Phone = val;
									break;
								}
							case "TaxContact":
								{
									bureau.TaxContact = val;
									break;
								}
							case "TaxOfficeCode":
								{
									bureau.TaxOfficeCode = val;
									break;
								}
							case "TaxName":
								{
									bureau.TaxOfficeName = val;
									break;
								}
							case "TaxAddress":
								{
									bureau.TaxOfficeAddress = val;
									break;
								}
							case "TaxPostalAddress":
								{
									// Splits at the first space: "AAA BBB CC" gives zip code "AAA"
									// and city "BBB CC".
									bureau.TaxOfficeZipCode = val.SubstringSafe(0, val.IndexOf(' '));
									bureau.TaxOfficeCity = val.SubstringSafe(val.IndexOf(' ') + 1, val.Length);
									break;
								}
							case "ADB":
								{
									// Only the exact text "1" turns these flags on; any other
									// value turns them off.
									bureau.DefaultTaxOnADB = val.Equals("1");
									break;
								}
							case "CollectiveRespite":
								{
									bureau.DefaultCollectiveRespite = val.Equals("1");
									break;
								}
							case "StartKlientNo":
								{
                                    if (val.Length > 0)
                                    {
                                        // At most the first 20 characters are kept; an empty value
                                        // leaves the current start number unchanged.
                                        bureau.StartCustomerNo = val.SubstringSafe(0, 20);
                                    }
									break;
								}
							case "Date1":
								{
									bureau.RespiteDate1 = val;
									break;
								}
							case "Date2":
								{
									bureau.RespiteDate2 = val;
									break;
								}
							case "CompanyGuid":
								{
                                    if (val.Length > 0)
                                    {
                                        bureau.OnlineBureauGuid = new Guid(val);
                                    }
                                    else
                                    {
                                        bureau.OnlineBureauGuid = null;
                                    }
									break;
								}
							case "AdmsAPIPath":
								{
									try
									{
										if (!val.IsEmpty())
										{
											// Stores a folder derived from the configured path
											// through Path.GetFullPath and Path.GetDirectoryName.
											// A path GetFullPath rejects throws, and the catch
											// stores an empty path.
											bureau.CompanyPathAdmin = Path.GetDirectoryName(Path.GetFullPath(val).AppendToResult(string.Empty, "\\"));
										}
										else
										{
											bureau.CompanyPathAdmin = string.Empty;
										}
									}
									catch (Exception ex)
									{
										Debug.ExceptionAlert(ex);
										bureau.CompanyPathAdmin = string.Empty;
									}
									break;
								}
							case "TidDB":
								{
									bureau.DatabaseNameTime = val;
									break;
								}
							case "AdmsDLLPath":
								{
									// This key is read but deliberately stores nothing.
									break;
								}
						}
					}
				}

				if (ServerBLLObject.Bureaus.Update(bureau).IsOK)
				{
					success = true;
				}
				else
				{
                    string errorText = "Det gick inte att spara de konverterade byråuppgifterna.";
                    Trace.Write(errorText);
                    LogError.Append(errorText);
				}
			}
			catch (Exception ex)
			{
                string errorText = "Det gick inte att spara de konverterade byråuppgifterna.";
                Trace.Write(errorText + "\r\n" + ex.ToString());
                LogError.Append(errorText);
			}
            return success;
        }


        /// <summary>
        /// Fills a destination object from a deserialized row. The object's unique id is cleared,
        /// same-named properties are copied with trimmed strings, the table's converter runs, and
        /// strings are cut to their column lengths. The converters set new ids only after every
        /// lookup succeeds, so an id still empty afterwards tells the caller to skip the row. A
        /// null destination, as for AccountingYear and TaxYear, only runs the converter.
        /// </summary>
        private void CopyConvert(BusinessObject dest, object source, string tableName, List<BusinessObject> extraObjects)
        {
            if (dest != null)
            {
                dest.SetUniqueId(Guid.Empty);
            }

            if (dest != null)
            {
                AssignViaReflection(dest, source, true);
            }

            // Table names without a case here, such as RegCountry, get only the reflection copy
            // and length check.
            switch (tableName)
            {
                case "Employee":
                    {
                        ConvertEmployeeFields(dest as ProgramUser, source as NewDataSetEmployee);
                        break;
                    }
                case "LineOfTrade":
                    {
                        ConvertLineOfTradeFields(dest as LineOfTrade, source as NewDataSetLineOfTrade);
                        break;
                    }
                case "CustomerCategory":
                    {
                        ConvertCustomerCategoryFields(dest as CustomerCategory, source as NewDataSetCustomerCategory);
                        break;
                    }
                case "UserField":
                    {
                        ConvertUserFieldFields(dest as UserFieldDefinition, source as NewDataSetUserField);
                        break;
                    }
                case "Customer":
                    {
                        ConvertCustomerFields(dest as Customer, source as NewDataSetCustomer);
                        break;
                    }
                case "CustomerMission":
                    {
                        ConvertCustomerMissionFields(dest as CustomerMission, source as NewDataSetCustomerMission);
                        break;
                    }
                case "Role":
                    {
                        ConvertRoleFields(dest as Role, source as NewDataSetRole);
                        break;
                    }
                case "AccountingYear":
                    {
                        ConvertAccountingYearFields(source as NewDataSetAccountingYear);
                        break;
                    }
                case "AccountingYearStatus":
                    {
                        ConvertAccountingYearStatusFields(dest as CheckPoint, source as NewDataSetAccountingYearStatus);
                        break;
                    }
                case "FiscalYear":
                    {
                        ConvertFiscalYearFields(dest as FiscalYear, source as NewDataSetFiscalYear, extraObjects);
                        break;
                    }
                case "FiscalYearStatus":
                    {
                        ConvertFiscalYearStatusFields(dest as CheckPoint, source as NewDataSetFiscalYearStatus);
                        break;
                    }
                case "FiscalYearStatusRevision":
                    {
                        ConvertFiscalYearStatusRevisionFields(dest as CheckPoint, source as NewDataSetFiscalYearStatusRevision);
                        break;
                    }
                case "TaxYear":
                    {
                        // TaxYear is called with a null destination, so this cast gives null and
                        // the converter takes the customer type from companyCustomerIdHashSet.
                        ConvertTaxYearFields(dest as Customer, source as NewDataSetTaxYear, extraObjects);
                        break;
                    }
                case "TaxYearStatus":
                    {
                        ConvertTaxYearStatusFields(dest as CheckPoint, source as NewDataSetTaxYearStatus);
                        break;
                    }
                case "CustomerComment":
                    {
                        ConvertCustomerCommentFields(dest as Note, source as NewDataSetCustomerComment);
                        break;
                    }
                case "CustomerPerson":
                    {
                        ConvertCustomerPersonFields(dest as CustomerPerson, source as NewDataSetCustomerPerson);
                        break;
                    }
            }

            if (dest != null)
            {
                CheckAndAdjustFieldLengths(dest, tableName);
            }
        }

        /// <summary>
        /// Converts a source value for a target property of a different type; source rows hold
        /// text. Guid targets always get null, since converters set Guids themselves. Boolean
        /// targets are true only for the exact text "true", so "True" or "1" give false. Nullable
        /// targets arrive at default because their Type.Name is Nullable`1, and FullName or type
        /// equality then picks decimal or int. Any type or text that cannot be parsed gives null.
        /// </summary>
        private object ConvertValue(object sourceValue, Type type)
        {
            switch (type.Name)
            {
                case "Guid":
                case "Guid?":
                    {
                        return null;
                    }
                case "Boolean":
                    {
                        bool value = false;
                        if ((sourceValue != null) && sourceValue.ToString().Equals("true" ))
                        {
                            value = true;
                        }
                        return value;
                    }
                case "Decimal":
                case "Decimal?":
                case "DateTime":
                case "Int16?":
                case "Int32?":
                case "DateTime?":
                default:
                    {
                        if (type.FullName.StartsWith("System.Nullable`1[[System.Decimal") || type.Equals(typeof(decimal?)) || type.Equals(typeof(decimal)))
                        {
                            if (sourceValue != null)
                            {
                                decimal value = 0;
                                // Decimals parse with the invariant culture, so "1234.50" gives
                                // 1234.50 whatever the machine culture is.
                                if (decimal.TryParse(sourceValue.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                                {
                                    return value;
                                }
                            }
                        }
                        if (type.FullName.StartsWith("System.Nullable`1[[System.Int32") || type.Equals(typeof(int?)) || type.Equals(typeof(int)))
                        {
                            if (sourceValue != null)
                            {
                                int value = 0;
                                // Integers parse with the current culture and the default integer
                                // style.
                                if (int.TryParse(sourceValue.ToString(), out value))
                                {
                                    return value;
                                }
                            }
                        }
                        return null;
                    }

            }
        }

        /// <summary>
        /// Copies each readable source property onto the first writable target property of the same
        /// name. Equal types are copied directly, with strings trimmed and null turned into an
        /// empty string when trimSpace is true. Different types go through ConvertValue. Source
        /// properties with no namesake on the target are ignored.
        /// </summary>
        private void AssignViaReflection(object destObject, object sourceObject, bool trimSpace)
        {
            try
            {
                PropertyInfo[] destProperties = destObject.GetType().GetProperties();
                foreach (PropertyInfo sourceProperty in sourceObject.GetType().GetProperties().Where(p => p.CanRead))
                {
                    foreach (PropertyInfo destProperty in destProperties.Where(p => p.CanWrite && p.Name.Equals(sourceProperty.Name)))
                    {
                        object sourceValue = sourceProperty.GetValue(sourceObject, null);
                        if (sourceProperty.PropertyType.Equals(destProperty.PropertyType))
                        {
                            if (trimSpace && destProperty.PropertyType.Equals(typeof(string)))
                            {
                                if (sourceValue != null)
                                {
                                    sourceValue = (sourceValue as string).Trim();
                                }
                                else
                                {
                                    sourceValue = string.Empty;
                                }
                            }
                            destProperty.SetValue(destObject, sourceValue, null);
                        }
                        else
                        {
                            object destValue = ConvertValue(sourceValue, destProperty.PropertyType);
                            destProperty.SetValue(destObject, destValue, null);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps an old table name to the new table whose column lengths apply. All year tables map
        /// to FiscalYears and all status tables to CheckPoints. Any other name gives null, which
        /// turns off truncation.
        /// </summary>
        private DatabaseDefinition.TableId? GetTableIdFromOldTableName(string tableName)
        {
            switch (tableName)
            {
                case "Employee":
                    {
                        return DatabaseDefinition.TableId.ProgramUsers;
                    }
                case "LineOfTrade":
                    {
                        return DatabaseDefinition.TableId.LinesOfTrade;
                    }
                case "CustomerCategory":
                    {
                        return DatabaseDefinition.TableId.CustomerCategories;
                    }
                case "UserField":
                    {
                        return DatabaseDefinition.TableId.UserFieldDefinitions;
                    }
                case "Customer":
                    {
                        return DatabaseDefinition.TableId.Customers;
                    }
                case "CustomerMission":
                    {
                        return DatabaseDefinition.TableId.CustomerMissions;
                    }
                case "Role":
                    {
                        return DatabaseDefinition.TableId.Roles;
                    }
                case "AccountingYear":
                case "FiscalYear":
                case "TaxYear":
                    {
                        return DatabaseDefinition.TableId.FiscalYears;
                    }
                case "FiscalYearStatus":
                case "AccountingYearStatus":
                case "FiscalYearStatusRevision":
                case "TaxYearStatus":
                    {
                        return DatabaseDefinition.TableId.CheckPoints;
                    }
                case "CustomerComment":
                    {
                        return DatabaseDefinition.TableId.Notes;
                    }
                case "CustomerPerson":
                    {
                        return DatabaseDefinition.TableId.CustomerPersons;
                    }
            }
            return null;
        }

        /// <summary>
        /// Cuts each writable string property to the maximum input length the database definition
        /// gives for that column. For a 60-character value and a limit of 50, the first 50
        /// characters are kept. For contact persons a column unknown to CustomerPersons is looked
        /// up in Persons, where the person fields are defined.
        /// </summary>
        private void CheckAndAdjustFieldLengths(object destObject, string tableName)
        {
            try
            {
                foreach (PropertyInfo destProperty in destObject.GetType().GetProperties().Where(p => p.CanWrite))
                {
                    if (destProperty.PropertyType.Equals(typeof(string)))
                    {
                        string strValue = destProperty.GetValue(destObject, null) as string;

                        DatabaseDefinition.TableId? destTableId = null;
                        int? fieldMaxLength = null;

                        destTableId = GetTableIdFromOldTableName(tableName);

                        if (destTableId != null)
                        {
                            fieldMaxLength = AppDatabase.DatabaseDefinition.GetTextBoxMaxInputLength((DatabaseDefinition.TableId)destTableId, destProperty.Name);
                            if (fieldMaxLength == null)
                            {
                                if (((DatabaseDefinition.TableId)destTableId).Equals(DatabaseDefinition.TableId.CustomerPersons))
                                {
                                    destTableId = DatabaseDefinition.TableId.Persons;
                                    fieldMaxLength = AppDatabase.DatabaseDefinition.GetTextBoxMaxInputLength((DatabaseDefinition.TableId)destTableId, destProperty.Name);
                                }
                            }

                            if ((fieldMaxLength != null) && (strValue.Length > (int)fieldMaxLength))
                            {
                                destProperty.SetValue(destObject, strValue.SubstringSafe(0, (int)fieldMaxLength), null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Fills a program user from an employee row. It sets the old id and names, with a
        /// placeholder for empty names, the work contact data, and a status from the Deleted and
        /// CanLogIn flags. It also assigns a new id and records it, notes inactive and converting
        /// users, maps access letters and links or creates the post.
        /// </summary>
        private void ConvertEmployeeFields(ProgramUser pu, NewDataSetEmployee employee)
        {
            pu.OldUserId = int.Parse(employee.EmployeeId);
            pu.LastName = employee.Name;
            if (pu.FirstName.IsEmpty())
            {
                pu.FirstName = "<Saknas>";
            }
            if (pu.LastName.IsEmpty())
            {
                pu.LastName = "<Saknas>";
            }
            pu.PhoneWork = (employee.Telephone != null) ? employee.Telephone : string.Empty;
            pu.PhoneMobileWork = (employee.MobilePhone != null) ? employee.MobilePhone : string.Empty;
            pu.EmailWork = (employee.EmailAddress != null) ? employee.EmailAddress : string.Empty;

            // Deleted wins over CanLogIn. "1" or "true" in any case counts as set, and any other
            // value, including empty, does not.
            if (!employee.Deleted.IsEmpty() && (employee.Deleted.Equals("1") || employee.Deleted.ToLower().Equals("true")))
            {
                pu.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.InActive;
            }
            else if (employee.CanLogIn.Equals("1") || employee.CanLogIn.ToLower().Equals("true"))
            {
                pu.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.Active;
            }
            else
            {
                pu.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.InActive;
            }

            if (employee.UserGuid.IsEmpty())
            {
                pu.OnlineUserGuid = null;
            }
            else
            {
                pu.OnlineUserGuid = new Guid(employee.UserGuid);
            }
            // The id is assigned here rather than taken from the row, so EmployeeIdDictionary
            // links the old integer id to this new Guid.
            pu.ProgramUserId = Guid.NewGuid();
            EmployeeIdDictionary.Add(int.Parse(employee.EmployeeId), pu.ProgramUserId);
            if (employee.Signature.StrEq(ConvertingSignature))
            {
                ConvertingProgramuserId = pu.ProgramUserId;
            }
            if (pu.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.InActive)
            {
                EmployeeeInactiveHashSet.Add(int.Parse(employee.EmployeeId));
            }
            // Only the letters S, K and A set AccessRights, to 140, 130 and 120; any other letter
            // leaves the value from GetNew or the reflection copy.
            switch (employee.AccessRights.ToUpper())
            {
                case "S":
                    pu.AccessRights = 140;
                    break;
                case "K":
                    pu.AccessRights = 130;
                    break;
                case "A":
                    pu.AccessRights = 120;
                    break;
            }
            // Only the letters E, A and G set Revision, to 200, 220 and 210; any other letter
            // leaves the existing value.
            switch (employee.Revision.ToUpper())
            {
                case "E":
                    pu.Revision = 200;
                    break;
                case "A":
                    pu.Revision = 220;
                    break;
                case "G":
                    pu.Revision = 210;
                    break;
            }
            if (!employee.Post.IsEmpty())
            {
                Guid? postId;
                Guid foundPostId;
                // A post name not seen before is inserted at once, outside any batch, and
                // remembered, so later employees with the same post reuse its id. If the insert
                // fails, the error is logged and the employee gets no post.
                if (!EmployeePostDictionary.TryGetValue(employee.Post, out foundPostId))
                {
                    postId = Guid.NewGuid();
                    Post newPost = ServerBLLObject.Posts.GetNew();
                    newPost.PostId = (Guid)postId;
                    newPost.PostName = employee.Post;
                    Guid newGuid;
                    if (!ServerBLLObject.Posts.Insert(newPost, out newGuid).IsOK)
                    {
                        string errorText = string.Format("Det gick inte att spara befattningen: {0}", newPost.PostName);
                        Trace.Write(errorText);
                        LogError.Append(errorText);
                        postId = null;
                    }
                    else
                    {
                        EmployeePostDictionary.Add(employee.Post, (Guid)postId);
                    }
                }
                else
                {
                    postId = foundPostId;
                }
                pu.PostId = postId;
            }
        }

        /// <summary>
        /// Gives the line of trade a new id and maps the old integer id to it before the insert is
        /// attempted.
        /// </summary>
        private void ConvertLineOfTradeFields(LineOfTrade lot, NewDataSetLineOfTrade oldLOT)
        {
            lot.LineOfTradeId = Guid.NewGuid();
            LineOfTradeIdDictionary.Add(int.Parse(oldLOT.LineOfTradeId), lot.LineOfTradeId);
        }

        /// <summary>
        /// Copies the category text across by hand, since the old and new property names differ,
        /// and maps the old id to a new Guid.
        /// </summary>
        private void ConvertCustomerCategoryFields(CustomerCategory cc, NewDataSetCustomerCategory oldCC)
        {
            cc.Category = oldCC.CustomerCategory;
            cc.CustomerCategoryId = Guid.NewGuid();
            CustomerCategoryIdDictionary.Add(int.Parse(oldCC.CustomerCategoryId), cc.CustomerCategoryId);
        }

        /// <summary>
        /// Creates a definition with a new id and files it by field number. FieldSet "1" goes to
        /// the customer dictionary, and any other value to the contact person dictionary. The old
        /// Type text must be an exact DataTypeEnum name, otherwise Enum.Parse throws and the run
        /// ends. A text field that has alternatives becomes an Alternative field.
        /// </summary>
        private void ConvertUserFieldFields(UserFieldDefinition uf, NewDataSetUserField oldUF)
        {
            uf.UserFieldDefinitionId = Guid.NewGuid();
            if (oldUF.FieldSet.Equals("1"))
            {
                CustomerUserFieldDictionary.Add(int.Parse(oldUF.FieldNo), uf);
                uf.FieldSet = UserFieldDefinition.FieldSetEnum.Customer;
            }
            else
            {
                CustomerPersonUserFieldDictionary.Add(int.Parse(oldUF.FieldNo), uf);
                uf.FieldSet = UserFieldDefinition.FieldSetEnum.Person;
            }
            uf.Type = (UserFieldDefinition.DataTypeEnum)Enum.Parse(uf.Type.GetType(), oldUF.Type);
            if (uf.Type == UserFieldDefinition.DataTypeEnum.Text)
            {
                if (!oldUF.Alternatives.IsEmpty())
                {
                    uf.Type = UserFieldDefinition.DataTypeEnum.Alternative;
                }
            }
        }

        /// <summary>
        /// Fills a customer from an old customer row. It copies contact fields whose names differ,
        /// assigns and maps the id, decodes the type, civil status and status letters, and links
        /// country, category and line of trade. It also sets import, death year and online data,
        /// and the default applications and respite settings.
        /// </summary>
        private void ConvertCustomerFields(Customer c, NewDataSetCustomer oldC)
        {
            c.HomePage = (oldC.WWWAddress != null) ? oldC.WWWAddress : string.Empty;
            c.Email = (oldC.EmailAddress != null) ? oldC.EmailAddress : string.Empty;
            c.PhoneMobile = (oldC.MobilePhone != null) ? oldC.MobilePhone : string.Empty;
            c.Fax = (oldC.Telefax != null) ? oldC.Telefax : string.Empty;
            c.Phone = (oldC.Telephone != null) ? oldC.Telephone : string.Empty;
            c.Phone2 = (oldC.Telephone2 != null) ? oldC.Telephone2 : string.Empty;

            // CopyConvert cleared the unique id, so a new Guid is normally created here.
            if (c.CustomerId.Equals(Guid.Empty))
            {
                c.CustomerId = Guid.NewGuid();
            }
            // Both directions are recorded before the insert; int.Parse throws on a non-numeric
            // old id, and a repeated id makes Add throw.
            CustomerIdDictionary.Add(int.Parse(oldC.CustomerId), c.CustomerId);
            CustomerIdFromGuidDictionary.Add(c.CustomerId, int.Parse(oldC.CustomerId));
            // Letters outside each switch leave the value from GetNew or the reflection copy.
            switch (oldC.CustomerType.ToUpper())
            {
                case "A":
                    c.CustomerType = Customer.CustomerTypeEnum.AB;
                    break;
                case "H":
                    c.CustomerType = Customer.CustomerTypeEnum.HB;
                    break;
                case "S":
                    c.CustomerType = Customer.CustomerTypeEnum.Stiftelse;
                    break;
                case "E":
                    c.CustomerType = Customer.CustomerTypeEnum.EnskildFirma;
                    break;
                case "P":
                    c.CustomerType = Customer.CustomerTypeEnum.Privatperson;
                    break;
            }
            switch (oldC.CivilStatus.ToUpper())
            {
                case "-":
                    c.CivilStatus = Customer.CivilStatusEnum.NotUsed;
                    break;
                case "D":
                    c.CivilStatus = Customer.CivilStatusEnum.DecedentEstate;
                    break;
                case "O":
                    c.CivilStatus = Customer.CivilStatusEnum.Unmarried;
                    break;
                case "G":
                    c.CivilStatus = Customer.CivilStatusEnum.Married;
                    break;
                case "S":
                    c.CivilStatus = Customer.CivilStatusEnum.Cohabitation;
                    break;
                case "R":
                    c.CivilStatus = Customer.CivilStatusEnum.Partnership;
                    break;
            }
            switch (oldC.CustomerStatus.ToUpper())
            {
                case "E":
                    c.CustomerStatus = Customer.CustomerStatusEnum.NotActive;
                    break;
                case "P":
                    c.CustomerStatus = Customer.CustomerStatusEnum.Prospect;
                    break;
                case "A":
                    c.CustomerStatus = Customer.CustomerStatusEnum.Active;
                    break;
                case "I":
                    c.CustomerStatus = Customer.CustomerStatusEnum.Stakeholder;
                    break;
            }
            // A sole proprietorship without a company name gets LastName and FirstName joined with
            // ", ", cut to the CompanyName column length.
            if ((c.CustomerType == Customer.CustomerTypeEnum.EnskildFirma) && oldC.CompanyName.IsEmpty())
            {
                string newName = (c.LastName.AppendToResult(c.FirstName, ", ")).SubstringSafe(0, (int)AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.Customers, "CompanyName"));
                c.CompanyName = newName;
            }

            Guid newGuid;
            if (!oldC.RegCountryId.IsEmpty())
            {
                if (CountryIdDictionary.TryGetValue(int.Parse(oldC.RegCountryId), out newGuid))
                {
                    c.CountryId = newGuid;
                }
            }
            if (!oldC.CustomerCategoryId.IsEmpty())
            {
                if (CustomerCategoryIdDictionary.TryGetValue(int.Parse(oldC.CustomerCategoryId), out newGuid))
                {
                    c.CustomerCategoryId = newGuid;
                }
            }
            if (!oldC.LineOfTradeId.IsEmpty())
            {
                if (lineOfTradeIdDictionary.TryGetValue(int.Parse(oldC.LineOfTradeId), out newGuid))
                {
                    c.LineOfTradeId = newGuid;
                }
            }

            // Cleared here and set later by HandleResponsibleProgramUser from the roles.
            c.ResponsibleProgramUserId = null;

            if (!oldC.CompanyGuid.IsEmpty())
            {
                c.OnlineCompanyGuid = new Guid(oldC.CompanyGuid);
            }

            int deathYear;
            if (!oldC.DeathYear.IsEmpty())
            {
                if (int.TryParse(oldC.DeathYear, out deathYear))
                {
                    c.DeathYear = deathYear;
                }
            }

            DateTime dateTime;
            dateTime = new DateTime();
            if (!oldC.ImportUpdated.IsEmpty())
            {
                if (oldC.ImportUpdated.TryParseDateTimeISO(ref dateTime))
                {
                    c.ImportUpdated = dateTime;
                }
            }

            // Defaults only; ConvertCustomerMissionFields later overwrites them through
            // UpdateStandardAccountingApplication and UpdateStandardSalariesApplication, depending
            // on each mission's ProgramIndex.
            c.StandardAccountingApplication = ApplEnum.Admin;
            c.StandardSalariesApplication = ApplEnum.Lon600;
            // Companies get manual signature and are remembered for ConvertTaxYearFields, which
            // can only see the customer's Guid.
            if (c.IsEnskildFirmaOrPrivatperson)
            {
                c.RespiteType = Customer.RespiteTypeEnum.BureauRespite;
            }
            else
            {
                c.RespiteType = Customer.RespiteTypeEnum.ManualSignature;
                companyCustomerIdHashSet.Add(c.CustomerId);
            }
            c.RSVMedia = Customer.RSVMediaEnum.SRU;
        }

        /// <summary>
        /// Maps an old customer mission row and records it in several dictionaries. A row without a
        /// mapped customer returns early, leaving MissionId empty, so HandleCustomerMission skips
        /// it. Each mapped row gets a new id and a deletion mark. The old mission code then decides
        /// the new mission, the applications and whether the mark is cleared. The ProgramIndex must
        /// be numeric, because int.Parse throws otherwise.
        /// </summary>
        private void ConvertCustomerMissionFields(CustomerMission cm, NewDataSetCustomerMission oldCM)
        {
            Guid newGuid = Guid.Empty;
            if (!oldCM.CustomerId.IsEmpty() && CustomerIdDictionary.TryGetValue(int.Parse(oldCM.CustomerId), out newGuid))
            {
                cm.CustomerId = newGuid;
                CustomerFromCustomerMissionIdDictionary.Add(int.Parse(oldCM.CMId), cm.CustomerId);
            }
            else
            {
                return;
            }
            cm.CustomerMissionId = Guid.NewGuid();
            // The value 1 has no meaning; only the key matters.
            ProgramStartCustomerMissionDictionary.Add(cm.CustomerMissionId, 1); // Markera för borttagning. Tas bort vid senare behandling av aktuellt uppdragstyp.

            int progIndex = 0;
            int programIndex = int.Parse(oldCM.ProgramIndex);

            newGuid = Guid.Empty;
            switch (oldCM.MissionId)
            {
                // Mission "0" names the customer responsible. It gets no MissionId and is not
                // inserted; its CMId only lets ConvertRoleFields spot responsible roles.
                case "0": /* Kundansvarig */
                    CustomerResponsibleMissionDictionary.Add(int.Parse(oldCM.CMId), cm.CustomerId);
                    RemoveProgramStartCustomerMissionDictionaryEntry(cm.CustomerMissionId); // Ta bort post som markerats för borttagning.
                    break;
                case "100": /* Redovisning */
                    {
                        cm.IncludeInCheckLists = true;
                        ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.Accounting, out newGuid);
                        // For accounting, -1 registers both Admin and Compact, with Admin as
                        // standard. 0 registers Admin. 2 registers Compact and makes it standard.
                        // 1 registers neither, but the mission is still created.
                        if ((programIndex == -1) || (programIndex == 0))
                        {
                            CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Admin), programIndex);
                            ServerBLLObject.Customers.UpdateStandardAccountingApplication(cm.CustomerId, ApplEnum.Admin);
                        }
                        if ((programIndex == -1) || (programIndex == 2))
                        {
                            CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Compact), programIndex);
                            if (programIndex == 2)
                            {
                                ServerBLLObject.Customers.UpdateStandardAccountingApplication(cm.CustomerId, ApplEnum.Compact);
                            }
                        }
                        break;
                    }
                case "200": /* Löner */
                    {
                        cm.IncludeInCheckLists = true;
                        ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.Salaries, out newGuid);
                        // For salaries, -1 registers both Lon600 and LonSpecial, with Lon600 as
                        // standard. 1 registers Lon600. 0 registers LonSpecial and makes it
                        // standard.
                        if ((programIndex == -1) || (programIndex == 1))
                        {
                            CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Lon600), programIndex);
                            ServerBLLObject.Customers.UpdateStandardSalariesApplication(cm.CustomerId, ApplEnum.Lon600);
                        }
                        if ((programIndex == -1) || (programIndex == 0))
                        {
                            CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.LonSpecial), programIndex);
                            if (programIndex == 0)
                            {
                                ServerBLLObject.Customers.UpdateStandardSalariesApplication(cm.CustomerId, ApplEnum.LonSpecial);
                            }
                        }
                        break;
                    }
                case "300": /* Anläggning */
                    {
                        // These applications have no mission of their own. The TryGetValue guard
                        // allows several old rows for one customer without a duplicate key, and
                        // the mark is cleared because nothing is inserted.
                        if (!CustomerApplicationDictionary.TryGetValue(CreateCAKey(cm.CustomerId, ApplEnum.Anlaggning), out progIndex))
                        {
                            CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Anlaggning), 1);
                        }
                        RemoveProgramStartCustomerMissionDictionaryEntry(cm.CustomerMissionId); // Ta bort post som markerats för borttagning.
                        break;
                    }
                case "400": /* Bokslut */
                    {
                        cm.IncludeInCheckLists = true;
                        ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.AnnualAccounting, out newGuid);
                        // These codes add their key without a guard, so a second row of the same
                        // code for one customer makes Add throw.
                        CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Bokslut), 1);
                        break;
                    }
                case "500": /* Koncern */
                    {
                        cm.IncludeInCheckLists = true;
                        ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.CorpGroupAccounting, out newGuid);
                        CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Koncern), 1);
                        break;
                    }
                case "600": /* Analys */
                    {
                        if (!CustomerApplicationDictionary.TryGetValue(CreateCAKey(cm.CustomerId, ApplEnum.Analys), out progIndex))
                        {
                            CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Analys), 1);
                        }
                        RemoveProgramStartCustomerMissionDictionaryEntry(cm.CustomerMissionId); // Ta bort post som markerats för borttagning.
                        break;
                    }
                case "700": /* Revision */
                    {
                        cm.IncludeInCheckLists = true;
                        ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.Auditing, out newGuid);
                        CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Revision), 1);
                        break;
                    }
                case "800": /* Deklaration */
                    {
                        cm.IncludeInCheckLists = true;
                        ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.IncomeTaxes, out newGuid);
                        CustomerApplicationDictionary.Add(CreateCAKey(cm.CustomerId, ApplEnum.Skatt), 1);
                        break;
                    }
                case "900": /* Övrigt */
                    RemoveProgramStartCustomerMissionDictionaryEntry(cm.CustomerMissionId); // Ta bort post som markerats för borttagning.
                    break;
                case "1000": /* Rådgivning */
                    RemoveProgramStartCustomerMissionDictionaryEntry(cm.CustomerMissionId); // Ta bort post som markerats för borttagning.
                    break;
                case "1100": /* Marknadsbearbetning */
                    RemoveProgramStartCustomerMissionDictionaryEntry(cm.CustomerMissionId); // Ta bort post som markerats för borttagning.
                    break;
            }
            // Only codes mapped to a new mission through MissionIdFromEnumDictionary get a
            // MissionId and a CMId mapping; roles can only attach to these.
            if (!newGuid.Equals(Guid.Empty))
            {
                cm.MissionId = newGuid;
                CustomerMissionIdDictionary.Add(int.Parse(oldCM.CMId), cm.CustomerMissionId);
            }
            // Every code except "0" is remembered by CMId, so roles can later tell which kind of
            // mission they belong to.
            if (!oldCM.MissionId.Equals("0"))
            {
                MissionIdFromCMIdDictionary.Add(int.Parse(oldCM.CMId), int.Parse(oldCM.MissionId));
            }
        }

        /// <summary>
        /// Sorts one old role row into one of several outcomes. The row can name a customer
        /// responsible, become a responsible or participant role, add the user to the VAT and
        /// employment taxes team, or record program access. A row whose employee is not mapped
        /// returns with RoleId empty, so HandleRole skips it. Inactive employees get no roles, and
        /// their customer-responsible duty passes to the converting user.
        /// </summary>
        private void ConvertRoleFields(Role role, NewDataSetRole oldRole)
        {
            Guid newGuid = Guid.Empty;
            newGuid = Guid.Empty;
            if (!oldRole.EmployeeId.IsEmpty() && EmployeeIdDictionary.TryGetValue(int.Parse(oldRole.EmployeeId), out newGuid))
            {
                role.ProgramUserId = newGuid;
            }
            else
            {
                return;
            }
            int oldCustomerMissionId = 0;
            if (!oldRole.CMId.IsEmpty())
            {
                oldCustomerMissionId = int.Parse(oldRole.CMId);
            }

            bool employeeInActive = EmployeeeInactiveHashSet.Contains(int.Parse(oldRole.EmployeeId));

            int missionId;
            Guid customerId;
            // A role on a customer's mission "0" decides the customer responsible; no role record
            // is created for it.
            if ((oldCustomerMissionId != 0) && CustomerResponsibleMissionDictionary.TryGetValue(oldCustomerMissionId, out newGuid))
            {
                // An inactive responsible is replaced by the converting user, and the change is
                // logged with the customer's name.
                if (employeeInActive)
                {
                    Guid oldCustomerId = Guid.Empty;
                    string customerName = string.Empty;
                    if (CustomerFromCustomerMissionIdDictionary.TryGetValue(oldCustomerMissionId, out oldCustomerId))
                    {
                        CustomerDisplayNameFromGuid.TryGetValue(oldCustomerId, out customerName);
                        string errorText = string.Format("Kundansvarig för {0} har ändrats till inloggad användare eftersom den tidigare kundansvarige var inaktiv.", customerName);
                        Trace.Write(errorText);
                        LogError.Append(errorText);
                        CustomerResponsibleDictionary.Add(newGuid, ConvertingProgramuserId);
                    }
                }
                else
                {
                    CustomerResponsibleDictionary.Add(newGuid, role.ProgramUserId);
                }
            }
            else
            {
                // All other roles of inactive employees are dropped completely.
                if (!employeeInActive)
                {
                    missionId = 0;
                    customerId = Guid.Empty;
                    // Only missions that were actually inserted, those with a CustomerMissionId
                    // mapping, can carry role records.
                    if ((oldCustomerMissionId != 0) && CustomerMissionIdDictionary.TryGetValue(oldCustomerMissionId, out newGuid))
                    {
                        role.CustomerMissionId = newGuid;
                        role.RoleId = Guid.NewGuid();
                        switch (oldRole.Role.ToUpper())
                        {
                            // Codes "1" and "A" make a responsible role and keep the mission from
                            // being deleted.
                            case "1":
                            case "A":
                                role.RoleType = ProgramUser.RoleTypeEnum.Responsible;
                                RemoveProgramStartCustomerMissionDictionaryEntry(role.CustomerMissionId); // Ta bort post som markerats för borttagning.
                                if (MissionIdFromCMIdDictionary.TryGetValue(oldCustomerMissionId, out missionId))
                                {
                                    // On accounting (100) or salaries (200) the first responsible
                                    // seen for a customer becomes the VAT and employment taxes
                                    // responsible. Any other responsible joins that team as a
                                    // participant, listed only once.
                                    if (((missionId == 100) || (missionId == 200)))
                                    {
                                        customerId = Guid.Empty;
                                        if (CustomerFromCustomerMissionIdDictionary.TryGetValue(oldCustomerMissionId, out customerId))
                                        {
                                            Guid foundResponsibleGuidInAccounting = Guid.Empty;
                                            if (!VATAndEmploymentTaxesResponsiblePUIdDictionary.TryGetValue(customerId, out foundResponsibleGuidInAccounting))
                                            {
                                                VATAndEmploymentTaxesResponsiblePUIdDictionary.Add(customerId, role.ProgramUserId);
                                            }
                                            else if (!foundResponsibleGuidInAccounting.Equals(role.ProgramUserId))
                                            {
                                                List<Guid> participantPUIdList = null;
                                                if (!VATAndEmploymentTaxesParticipantPUIdDictionary.TryGetValue(customerId, out participantPUIdList))
                                                {
                                                    participantPUIdList = new List<Guid>();
                                                    VATAndEmploymentTaxesParticipantPUIdDictionary.Add(customerId, participantPUIdList);
                                                }
                                                if (!participantPUIdList.Contains(role.ProgramUserId))
                                                {
                                                    participantPUIdList.Add(role.ProgramUserId);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // Codes "2" to "5" and "D" make a participant role, keep the mission,
                            // and add the user to the VAT and employment taxes participants unless
                            // the user is already its responsible. Unlike the responsible branch,
                            // this happens for participants on any mission, not only 100 and 200.
                            case "2":
                            case "3":
                            case "4":
                            case "5":
                            case "D":
                                role.RoleType = ProgramUser.RoleTypeEnum.Participant;
                                RemoveProgramStartCustomerMissionDictionaryEntry(role.CustomerMissionId); // Ta bort post som markerats för borttagning.
                                customerId = Guid.Empty;
                                if (CustomerFromCustomerMissionIdDictionary.TryGetValue(oldCustomerMissionId, out customerId))
                                {
                                    Guid foundParticipantGuidInAccounting = Guid.Empty;
                                    if (VATAndEmploymentTaxesResponsiblePUIdDictionary.TryGetValue(customerId, out foundParticipantGuidInAccounting) && foundParticipantGuidInAccounting.Equals(role.ProgramUserId))
                                    {
                                        // We already have it.
                                    }
                                    else
                                    {
                                        List<Guid> participantPUIdList = null;
                                        if (!VATAndEmploymentTaxesParticipantPUIdDictionary.TryGetValue(customerId, out participantPUIdList))
                                        {
                                            participantPUIdList = new List<Guid>();
                                            VATAndEmploymentTaxesParticipantPUIdDictionary.Add(customerId, participantPUIdList);
                                        }
                                        if (!participantPUIdList.Contains(role.ProgramUserId))
                                        {
                                            participantPUIdList.Add(role.ProgramUserId);
                                        }
                                    }
                                }
                                break;
                            // Code "P" grants program access. It records an access key and clears
                            // RoleId, so no role is saved, and it leaves the mission's deletion
                            // mark in place.
                            case "P":
                                customerId = Guid.Empty;
                                if (CustomerFromCustomerMissionIdDictionary.TryGetValue(oldCustomerMissionId, out customerId))
                                {
                                    missionId = 0;
                                    if (MissionIdFromCMIdDictionary.TryGetValue(oldCustomerMissionId, out missionId))
                                    {
                                        CustomerApplicationProgramUsers.Add(CreateCAPUKey(customerId, missionId, role.ProgramUserId));
                                    }
                                }
                                role.RoleId = Guid.Empty;
                                break;
                            default:
                                role.RoleId = Guid.Empty;
                                break;
                        }
                    }
                    else
                    {
                        // Roles on missions that were not inserted, such as 300 or 600, become
                        // access keys only.
                        customerId = Guid.Empty;
                        if (CustomerFromCustomerMissionIdDictionary.TryGetValue(oldCustomerMissionId, out customerId))
                        {
                            missionId = 0;
                            if (MissionIdFromCMIdDictionary.TryGetValue(oldCustomerMissionId, out missionId))
                            {
                                CustomerApplicationProgramUsers.Add(CreateCAPUKey(customerId, missionId, role.ProgramUserId));
                            }
                        }
                        role.RoleId = Guid.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Stores customer and year for the year's status rows. For the current calendar year, a
        /// parseable Guarded flag sets whether the accounting and salaries missions appear in
        /// checklists. When the flag is true and the customer has a VAT and employment taxes
        /// responsible, it also creates that mission with its responsible and participant roles in
        /// separate batches. bool.TryParse accepts only "true" or "false" in any case.
        /// </summary>
        private void ConvertAccountingYearFields(NewDataSetAccountingYear oldAccountingYear)
        {
            Guid customerId = Guid.Empty;
            // A customer that is not mapped leaves customerId empty, but the current-year updates
            // below still run with it.
            if (!oldAccountingYear.CustomerId.IsEmpty() && CustomerIdDictionary.TryGetValue(int.Parse(oldAccountingYear.CustomerId), out customerId))
            {
                AccountingYearInfoFromAccountingYearIdDictionary.Add(int.Parse(oldAccountingYear.AccountingYearId), customerId.ToString() + "\t" + oldAccountingYear.Year);
            }

            int year = int.Parse(oldAccountingYear.Year);
            if (year.Equals(DateTime.Today.Year))
            {
                bool readyPrefulling = false;
                if (bool.TryParse(oldAccountingYear.Guarded, out readyPrefulling))
                {
                    ServerBLLObject.CustomerMissions.UpdateIncludeInCheckLists(customerId, MissionEnum.Accounting, readyPrefulling);
                    ServerBLLObject.CustomerMissions.UpdateIncludeInCheckLists(customerId, MissionEnum.Salaries, readyPrefulling);
                    if (readyPrefulling)
                    {
                        Guid programUserId;
                        if (VATAndEmploymentTaxesResponsiblePUIdDictionary.TryGetValue(customerId, out programUserId))
                        {
                            if (!programUserId.Equals(Guid.Empty))
                            {
                                CustomerMission newObject = ServerBLLObject.CustomerMissions.GetNew();

                                newObject.CustomerId = customerId;
                                newObject.CustomerMissionId = Guid.NewGuid();
                                newObject.MissionId = Mission.VATAndEmploymentTaxesId;
                                newObject.IncludeInCheckLists = true;
                                // The mission is committed in its own batch first, so the roles
                                // that reference it are only added once it has been saved.
                                ServerBLLObject.CustomerMissions.StartBatch();
                                Guid newGuid;
                                ServerBLLObject.CustomerMissions.BatchInsert(newObject, out newGuid);
                                if (ServerBLLObject.CustomerMissions.CommitBatch().IsOK)
                                {
                                    ServerBLLObject.Roles.StartBatch();
                                    Role newRole = ServerBLLObject.Roles.GetNew();
                                    newRole.RoleId = Guid.NewGuid();
                                    newRole.CustomerMissionId = newObject.CustomerMissionId;
                                    newRole.ProgramUserId = programUserId;
                                    newRole.RoleType = ProgramUser.RoleTypeEnum.Responsible;
                                    ServerBLLObject.Roles.BatchInsert(newRole, out newGuid);
                                    List<Guid> participantPUIdList = null;
                                    if (VATAndEmploymentTaxesParticipantPUIdDictionary.TryGetValue(customerId, out participantPUIdList))
                                    {
                                        foreach (Guid participantpUI in participantPUIdList)
                                        {
                                            newRole = ServerBLLObject.Roles.GetNew();
                                            newRole.RoleId = Guid.NewGuid();
                                            newRole.CustomerMissionId = newObject.CustomerMissionId;
                                            newRole.ProgramUserId = participantpUI;
                                            newRole.RoleType = ProgramUser.RoleTypeEnum.Participant;
                                            ServerBLLObject.Roles.BatchInsert(newRole, out newGuid);
                                        }
                                    }
                                    ServerBLLObject.Roles.CommitBatch();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a signed accounting year status into a VAT and employment taxes submitted
        /// checkpoint. The period month comes from the first character code of Period minus 65 plus
        /// 2. So a code of 65 gives month 2 of the stored year, and a code of 76 gives 13, which
        /// wraps to month 1 of the next year. The period is stored as year × 100 + month, for
        /// example year Y month 3 gives Y*100+3.
        /// </summary>
        private void ConvertAccountingYearStatusFields(CheckPoint checkPoint, NewDataSetAccountingYearStatus oldAccountingYearStatus)
        {
            DateTime signedDate = new DateTime();
            if (!oldAccountingYearStatus.Date.IsEmpty() && oldAccountingYearStatus.Date.TryParseDateTimeISO(ref signedDate))
            {
                string customerAndYear;
                if (AccountingYearInfoFromAccountingYearIdDictionary.TryGetValue(int.Parse(oldAccountingYearStatus.AccountingYearId), out customerAndYear))
                {
                    checkPoint.CheckPointId = Guid.NewGuid();
                    checkPoint.ActivityId = Activity.VATAndEmploymentTaxesSubmitted; // En deklaration som är signerad av kunden bör anses som inskickad.
                    string[] customerAndYearParts = customerAndYear.Split('\t');
                    Guid newGuid = new Guid(customerAndYearParts[0]);
                    int year = int.Parse(customerAndYearParts[1]);
                    checkPoint.CustomerId = newGuid;
                    int month = oldAccountingYearStatus.Period[0] - 65 + 2;
                    if (month == 13)
                    {
                        year++;
                        month = 1;
                    }
                    checkPoint.Period = year * 100 + month;
                    checkPoint.SignedDate = signedDate;
                    // Without a mapped employee the checkpoint keeps its id and is still saved,
                    // but it has no user and is not marked active.
                    if (EmployeeIdDictionary.TryGetValue(int.Parse(oldAccountingYearStatus.EmployeeId), out newGuid))
                    {
                        checkPoint.ProgramUserId = newGuid;
                        checkPoint.Active = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the dates and a new id of the fiscal year when its customer is mapped and both
        /// dates parse. DateTime.TryParse uses the current culture. It may also update checklist
        /// flags and add due-date checkpoints. Without an extras list nothing is done at all.
        /// </summary>
        private void ConvertFiscalYearFields(FiscalYear fiscalYear, NewDataSetFiscalYear oldFiscalYear, List<BusinessObject> extraObjects)
        {
            Guid customerIdGuid = Guid.Empty;
            DateTime dateTime;

            if (extraObjects == null)
            {
                return;
            }

            if (!oldFiscalYear.CustomerId.IsEmpty() && CustomerIdDictionary.TryGetValue(int.Parse(oldFiscalYear.CustomerId), out customerIdGuid) && DateTime.TryParse(oldFiscalYear.BeginDate, out dateTime))
            {
                fiscalYear.StartDate = dateTime;
                if (DateTime.TryParse(oldFiscalYear.EndDate, out dateTime))
                {
                    fiscalYear.EndDate = dateTime;
                    fiscalYear.FiscalYearId = Guid.NewGuid();
                    fiscalYear.CustomerId = customerIdGuid;
                    // Dates are stored as the raw old text; the status converters parse the end
                    // date again in ISO form.
                    FiscalYearInfoFromFiscalYearIdDictionary.Add(int.Parse(oldFiscalYear.FiscalYearId), customerIdGuid.ToString() + "\t" + oldFiscalYear.BeginDate + "\t" + oldFiscalYear.EndDate);
                }
            }

            // Only the fiscal year containing the date one year before today updates the checklist
            // flags of annual accounts, group accounts and auditing.
            DateTime lastFiscalYear = DateTime.Today.AddYears(-1);
            if ((fiscalYear.StartDate <= lastFiscalYear) && (lastFiscalYear <= fiscalYear.EndDate))
            {
                bool readyPrefulling = false;
                if (bool.TryParse(oldFiscalYear.Guarded, out readyPrefulling))
                {
                    ServerBLLObject.CustomerMissions.UpdateIncludeInCheckLists(customerIdGuid, MissionEnum.AnnualAccounting, readyPrefulling);
                    ServerBLLObject.CustomerMissions.UpdateIncludeInCheckLists(customerIdGuid, MissionEnum.CorpGroupAccounting, readyPrefulling);
                }

                readyPrefulling = false;
                if (bool.TryParse(oldFiscalYear.GuardedRevision, out readyPrefulling))
                {
                    this.ServerBLLObject.CustomerMissions.UpdateIncludeInCheckLists(customerIdGuid, MissionEnum.Auditing, readyPrefulling);
                }
            }

            dateTime = new DateTime();
            if (!oldFiscalYear.ReadyDate.IsEmpty() && oldFiscalYear.ReadyDate.TryParseDateTimeISO(ref dateTime))
            {
                CheckPoint newObject = new CheckPoint();
                newObject.CheckPointId = Guid.NewGuid();
                newObject.ActivityId = Activity.AnnualAccountingDueDate;
                newObject.CustomerId = customerIdGuid;
                // A due date on day 30 of month 6 in year Y gives a period of Y*10000 + 630.
                newObject.Period = (dateTime.Year * 100 + dateTime.Month) * 100 + dateTime.Day;
                newObject.InfoDate = dateTime;
                newObject.Active = true;
                extraObjects.Add(newObject);
            }
            dateTime = new DateTime();
            if (!oldFiscalYear.ReadyDateRevision.IsEmpty() && oldFiscalYear.ReadyDateRevision.TryParseDateTimeISO(ref dateTime))
            {
                CheckPoint newObject = new CheckPoint();
                newObject.CheckPointId = Guid.NewGuid();
                newObject.ActivityId = Activity.AuditingDueDate;
                newObject.CustomerId = customerIdGuid;
                newObject.Period = (dateTime.Year * 100 + dateTime.Month) * 100 + dateTime.Day;
                newObject.InfoDate = dateTime;
                newObject.Active = true;
                extraObjects.Add(newObject);
            }
        }

        /// <summary>
        /// Turns a fiscal year status into an annual accounts checkpoint. Status codes 200 to 700
        /// map to the six activities; any other code, an unparsable code or an unknown fiscal year
        /// returns without an id. The period is taken from the fiscal year's end date, not from the
        /// status date.
        /// </summary>
        private void ConvertFiscalYearStatusFields(CheckPoint checkPoint, NewDataSetFiscalYearStatus oldFiscalYearStatus)
        {
            DateTime signedDate = new DateTime();
            if (!oldFiscalYearStatus.Date.IsEmpty() && oldFiscalYearStatus.Date.TryParseDateTimeISO(ref signedDate))
            {
                string fiscalYearinfo;
                if (FiscalYearInfoFromFiscalYearIdDictionary.TryGetValue(int.Parse(oldFiscalYearStatus.FiscalYearId), out fiscalYearinfo))
                {
                    int statusId;
                    if (int.TryParse(oldFiscalYearStatus.SysStatusId, out statusId))
                    {
                        switch (statusId)
                        {
                            case 200:
                                checkPoint.ActivityId = Activity.AnnualAccountingStarted;
                                break;
                            case 300:
                                checkPoint.ActivityId = Activity.AnnualAccountingFinished;
                                break;
                            case 400:
                                checkPoint.ActivityId = Activity.AnnualAccountingToCustomer;
                                break;
                            case 500:
                                checkPoint.ActivityId = Activity.AnnualAccountingSigned;
                                break;
                            case 600:
                                checkPoint.ActivityId = Activity.AnnualAccountingSubmitted;
                                break;
                            case 700:
                                checkPoint.ActivityId = Activity.AnnualAccountingConfirmed;
                                break;
                            default:
                                return;
                        }
                    }
                    else
                    {
                        return;
                    }
                    // SignedDate is copied here. DateTime is a value type, so reusing the local
                    // variable below for the end date does not change it.
                    checkPoint.SignedDate = signedDate;
                    Guid newGuid;
                    if (EmployeeIdDictionary.TryGetValue(int.Parse(oldFiscalYearStatus.EmployeeId), out newGuid))
                    {                        
                        string[] fiscalYearinfoParts = fiscalYearinfo.Split('\t');
                        Guid customerIdGuid = new Guid(fiscalYearinfoParts[0]);
                        // The checkpoint gets an id only when the employee is mapped and the
                        // stored end date parses as ISO; otherwise the row is skipped.
                        if (fiscalYearinfoParts[2].TryParseDateTimeISO(ref signedDate))
                        {
                            checkPoint.CheckPointId = Guid.NewGuid();
                            checkPoint.CustomerId = customerIdGuid;
                            checkPoint.ProgramUserId = newGuid;
                            checkPoint.Period = (signedDate.Year * 100 + signedDate.Month) * 100 + signedDate.Day;
                            checkPoint.Active = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The audit version of the fiscal year status conversion. Codes 1600 to 2100 map to the
        /// six audit activities. The period again comes from the fiscal year's end date.
        /// </summary>
        private void ConvertFiscalYearStatusRevisionFields(CheckPoint checkPoint, NewDataSetFiscalYearStatusRevision oldFiscalYearStatusRevision)
        {
            DateTime signedDate = new DateTime();
            if (!oldFiscalYearStatusRevision.Date.IsEmpty() && oldFiscalYearStatusRevision.Date.TryParseDateTimeISO(ref signedDate))
            {
                string fiscalYearinfo;
                if (FiscalYearInfoFromFiscalYearIdDictionary.TryGetValue(int.Parse(oldFiscalYearStatusRevision.FiscalYearId), out fiscalYearinfo))
                {
                    int statusId;
                    if (int.TryParse(oldFiscalYearStatusRevision.SysStatusId, out statusId))
                    {
                        switch (statusId)
                        {
                            case 1600:
                                checkPoint.ActivityId = Activity.AuditingPlanning;
                                break;
                            case 1700:
                                checkPoint.ActivityId = Activity.AuditingWorking;
                                break;
                            case 1800:
                                checkPoint.ActivityId = Activity.AuditingReporting;
                                break;
                            case 1900:
                                checkPoint.ActivityId = Activity.AuditingSigned;
                                break;
                            case 2000:
                                checkPoint.ActivityId = Activity.AuditingSubmitted;
                                break;
                            case 2100:
                                checkPoint.ActivityId = Activity.AuditingConfirmed;
                                break;
                            default:
                                return;
                        }
                    }
                    else
                    {
                        return;
                    }
                    checkPoint.SignedDate = signedDate;
                    Guid newGuid;
                    if (EmployeeIdDictionary.TryGetValue(int.Parse(oldFiscalYearStatusRevision.EmployeeId), out newGuid))
                    {
                        string[] fiscalYearinfoParts = fiscalYearinfo.Split('\t');
                        Guid customerIdGuid = new Guid(fiscalYearinfoParts[0]);
                        if (fiscalYearinfoParts[2].TryParseDateTimeISO(ref signedDate))
                        {
                            checkPoint.CheckPointId = Guid.NewGuid();
                            checkPoint.CustomerId = customerIdGuid;
                            checkPoint.ProgramUserId = newGuid;
                            checkPoint.Period = (signedDate.Year * 100 + signedDate.Month) * 100 + signedDate.Day;
                            checkPoint.Active = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles one old tax year. It stores customer and income year, where income year is tax
        /// year minus one, for the status rows. For the current calendar year it updates the income
        /// tax checklist flag and the customer's respite and filing media. It returns checkpoints
        /// for the due date, a claimed respite and a granted individual respite. Without an extras
        /// list nothing is done.
        /// </summary>
        private void ConvertTaxYearFields(Customer customer, NewDataSetTaxYear oldTaxYear, List<BusinessObject> extraObjects)
        {
            Guid customerIdGuid = Guid.Empty;

            if (extraObjects == null)
            {
                return;
            }

            if (!oldTaxYear.CustomerId.IsEmpty() && CustomerIdDictionary.TryGetValue(int.Parse(oldTaxYear.CustomerId), out customerIdGuid))
            {
                TaxYearInfoFromTaxYearIdDictionary.Add(int.Parse(oldTaxYear.TaxYearId), customerIdGuid.ToString() + "\t" + string.Format(@"{0}", int.Parse(oldTaxYear.TaxYear) - 1));
            }

            int year = int.Parse(oldTaxYear.TaxYear);
            if (year.Equals(DateTime.Today.Year))
            {
                bool readyPrefulling = false;
                if (bool.TryParse(oldTaxYear.Guarded, out readyPrefulling))
                {
                    ServerBLLObject.CustomerMissions.UpdateIncludeInCheckLists(customerIdGuid, MissionEnum.IncomeTaxes, readyPrefulling);
                }
                Customer.RespiteTypeEnum respiteType = Customer.RespiteTypeEnum.NoRespite;
                if (!oldTaxYear.RespiteType.IsEmpty())
                {
                    switch (oldTaxYear.RespiteType.ToUpper())
                    {
                        case "E":
                            respiteType = Customer.RespiteTypeEnum.NoRespite;
                            break;
                        case "B":
                            respiteType = Customer.RespiteTypeEnum.BureauRespite;
                            break;
                        case "I":
                            respiteType = Customer.RespiteTypeEnum.IndividualRespite;
                            break;
                    }
                }
                // Companies always get manual signature, whatever the old row says; since the
                // customer passed in is null, companyCustomerIdHashSet decides.
                if ((customer != null && !customer.IsEnskildFirmaOrPrivatperson) || (customer == null && companyCustomerIdHashSet.Contains(customerIdGuid)))
                {
                    respiteType = Customer.RespiteTypeEnum.ManualSignature;
                }
                // Letters B, E and S choose the filing media; anything else leaves it unused.
                Customer.RSVMediaEnum rsvMedia = Customer.RSVMediaEnum.NotUsed;
                if (!oldTaxYear.RSVMedia.IsEmpty())
                {
                    switch (oldTaxYear.RSVMedia.ToUpper())
                    {
                        case "B":
                            rsvMedia = Customer.RSVMediaEnum.PaperForm;
                            break;
                        case "E":
                            rsvMedia = Customer.RSVMediaEnum.ELDA;
                            break;
                        case "S":
                            rsvMedia = Customer.RSVMediaEnum.SRU;
                            break;
                    }
                }
                ServerBLLObject.Customers.UpdateRespiteInfo(customerIdGuid, respiteType, rsvMedia);
            }

            DateTime dateTime = new DateTime();
            if (!oldTaxYear.ReadyDate.IsEmpty() && oldTaxYear.ReadyDate.TryParseDateTimeISO(ref dateTime))
            {
                CheckPoint newObject = new CheckPoint();
                newObject.CheckPointId = Guid.NewGuid();
                newObject.ActivityId = Activity.IncomeTaxesDueDate;
                newObject.CustomerId = customerIdGuid;
                // All three checkpoints use the income year as period, so TaxYear 2024 gives
                // period 2023.
                newObject.Period = int.Parse(oldTaxYear.TaxYear) - 1;
                newObject.InfoDate = dateTime;
                newObject.Active = true;
                extraObjects.Add(newObject);
            }
            DateTime? respiteFiled = null;
            if (!oldTaxYear.RespiteFiled.IsEmpty() && oldTaxYear.RespiteFiled.TryParseDateTimeISO(ref respiteFiled) && respiteFiled != null)
            {
                CheckPoint newObject = new CheckPoint();
                newObject.CheckPointId = Guid.NewGuid();
                newObject.ActivityId = Activity.IncomeTaxesRespiteClaimed;
                newObject.CustomerId = customerIdGuid;
                newObject.Period = int.Parse(oldTaxYear.TaxYear) - 1;
                newObject.SignedDate = (DateTime)respiteFiled;
                Guid newGuid;
                // The claimer is the row's employee when mapped, otherwise the converting user.
                if (oldTaxYear.EmployeeId != null && EmployeeIdDictionary.TryGetValue(int.Parse(oldTaxYear.EmployeeId), out newGuid))
                {
                    newObject.ProgramUserId = newGuid;
                }
                else
                {
                    newObject.ProgramUserId = this.ConvertingProgramuserId;
                }
                newObject.Active = true;
                extraObjects.Add(newObject);
            }
            DateTime? respiteTo = null;
            if (!oldTaxYear.RespiteTo.IsEmpty() && oldTaxYear.RespiteTo.TryParseDateTimeISO(ref respiteTo) && respiteTo != null)
            {
                CheckPoint newObject = new CheckPoint();
                newObject.CheckPointId = Guid.NewGuid();
                newObject.ActivityId = Activity.IncomeTaxesIndividualRespiteGranted;
                newObject.CustomerId = customerIdGuid;
                newObject.Period = int.Parse(oldTaxYear.TaxYear) - 1;
                newObject.InfoDate = (DateTime)respiteTo;
                newObject.Active = true;
                extraObjects.Add(newObject);
            }
        }

        /// <summary>
        /// Turns a tax year status into an income tax checkpoint. Codes 800 to 1500 map to eight
        /// activities, and other codes return without an id. The period is the income year stored
        /// by ConvertTaxYearFields. An unmapped employee also leaves the row without an id.
        /// </summary>
        private void ConvertTaxYearStatusFields(CheckPoint checkPoint, NewDataSetTaxYearStatus oldTaxYearStatus)
        {
            DateTime signedDate = new DateTime();
            if (!oldTaxYearStatus.Date.IsEmpty() && oldTaxYearStatus.Date.TryParseDateTimeISO(ref signedDate))
            {
                string taxYearinfo;
                if (TaxYearInfoFromTaxYearIdDictionary.TryGetValue(int.Parse(oldTaxYearStatus.TaxYearId), out taxYearinfo))
                {
                    int statusId;
                    if (int.TryParse(oldTaxYearStatus.SysStatusId, out statusId))
                    {
                        switch (statusId)
                        {
                            case 800:
                                checkPoint.ActivityId = Activity.IncomeTaxesStarted;
                                break;
                            case 900:
                                checkPoint.ActivityId = Activity.IncomeTaxesFinished;
                                break;
                            case 1000:
                                checkPoint.ActivityId = Activity.IncomeTaxesToCustomer;
                                break;
                            case 1100:
                                checkPoint.ActivityId = Activity.IncomeTaxesSigned;
                                break;
                            case 1200:
                                checkPoint.ActivityId = Activity.IncomeTaxesReadyToExport;
                                break;
                            case 1300:
                                checkPoint.ActivityId = Activity.IncomeTaxesExported;
                                break;
                            case 1400:
                                checkPoint.ActivityId = Activity.IncomeTaxesSubmitted;
                                break;
                            case 1500:
                                checkPoint.ActivityId = Activity.IncomeTaxesConfirmed;
                                break;
                            default:
                                return;
                        }
                    }
                    else
                    {
                        return;
                    }
                    checkPoint.SignedDate = signedDate;
                    Guid newGuid;
                    if (EmployeeIdDictionary.TryGetValue(int.Parse(oldTaxYearStatus.EmployeeId), out newGuid))
                    {
                        string[] taxYearinfoParts = taxYearinfo.Split('\t');
                        Guid customerIdGuid = new Guid(taxYearinfoParts[0]);
                        int year = int.Parse(taxYearinfoParts[1]);
                        checkPoint.CheckPointId = Guid.NewGuid();
                        checkPoint.CustomerId = customerIdGuid;
                        checkPoint.ProgramUserId = newGuid;
                        checkPoint.Period = year;
                        checkPoint.Active = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a note from an old customer comment. Blank text gets a placeholder. Comments on
        /// mission codes with a new mission are linked to it, and the others get a label in front
        /// of their text. The checks then run in order: customer, employee and date must resolve, a
        /// ready note needs a ready date and ready user, and a remind date must parse. The first
        /// failed check returns before NoteId is set, and the note is skipped.
        /// </summary>
        private void ConvertCustomerCommentFields(Note note, NewDataSetCustomerComment oldCustomerComment)
        {
            note.Text = (!oldCustomerComment.Comment.IsEmptyTrimEnd()) ? oldCustomerComment.Comment : "<Saknas>";
            Guid newGuid = Guid.Empty;
            switch (oldCustomerComment.MissionId)
            {
                case "100":
                    ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.Accounting, out newGuid);
                    break;
                case "200":
                    ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.Salaries, out newGuid);
                    break;
                case "300":
                    note.Text = "Anläggning: " + note.Text;
                    break;
                case "400":
                    ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.AnnualAccounting, out newGuid);
                    break;
                case "500":
                    ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.CorpGroupAccounting, out newGuid);
                    break;
                case "600":
                    note.Text = "Analys: " + note.Text;
                    break;
                case "700":
                    ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.Auditing, out newGuid);
                    break;
                case "800":
                    ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.IncomeTaxes, out newGuid);
                    break;
                case "900":
                    note.Text = "Övrigt: " + note.Text;
                    break;
                case "1000":
                    note.Text = "Rådgivning: " + note.Text;
                    break;
                case "1100":
                    note.Text = "Marknadsbearbetning: " + note.Text;
                    break;
            }
            if (!newGuid.Equals(Guid.Empty))
            {
                note.MissionId = newGuid;
            }
            if (!oldCustomerComment.CustomerId.IsEmpty() && CustomerIdDictionary.TryGetValue(int.Parse(oldCustomerComment.CustomerId), out newGuid))
            {
                note.CustomerId = newGuid;
            }
            else
            {
                return;
            }
            if (EmployeeIdDictionary.TryGetValue(int.Parse(oldCustomerComment.EmployeeId), out newGuid))
            {
                note.ProgramUserId = newGuid;
            }
            else
            {
                return;
            }
            DateTime dateTime;
            dateTime = new DateTime();
            if (!oldCustomerComment.Date.IsEmpty() && oldCustomerComment.Date.TryParseDateTimeISO(ref dateTime))
            {
                note.Date = dateTime;
            }
            else
            {
                return;
            }
            bool ready = false;
            bool.TryParse(oldCustomerComment.Ready, out ready);
            note.Ready = ready;
            // If ReadyDate does not parse, dateTime keeps the note's date, but ReadyDate is not
            // set, so a ready note then fails the check below.
            if (!oldCustomerComment.ReadyDate.IsEmpty() && oldCustomerComment.ReadyDate.TryParseDateTimeISO(ref dateTime))
            {
                note.ReadyDate = dateTime;
            }
            if (!oldCustomerComment.ReadyEmployeeId.IsEmpty() && EmployeeIdDictionary.TryGetValue(int.Parse(oldCustomerComment.ReadyEmployeeId), out newGuid))
            {
                note.ReadyProgramUserId = newGuid;
            }
            if (note.Ready && ((note.ReadyDate == null) || (note.ReadyProgramUserId == null)))
            {
                return;
            }
            // A remind date sets both remind and due date and assigns the note to the ready user
            // if ready, or else to its author. A ready note without one falls back to its ready
            // date and ready user.
            if (!oldCustomerComment.RemindDate.IsEmpty())
            {
                if (!oldCustomerComment.RemindDate.TryParseDateTimeISO(ref dateTime))
                {
                    return;
                }
                note.RemindDate = dateTime;
                note.DueDate = dateTime;
                if (note.Ready)
                {
                    note.AssignedToProgramUserId = note.ReadyProgramUserId;
                }
                else
                {
                    note.AssignedToProgramUserId = note.ProgramUserId;
                }
            }
            else if (note.Ready)
            {
                note.RemindDate = note.ReadyDate;
                note.DueDate = note.ReadyDate;
                note.AssignedToProgramUserId = note.ReadyProgramUserId;
            }
            note.NoteId = Guid.NewGuid();
        }

        /// <summary>
        /// Fills a contact person from an old row. It copies renamed contact fields with
        /// placeholders for empty names, replaces "/" with "-" in the mobile number and requires a
        /// mapped customer. It decodes the board post code and parses shares, votes and flags. A
        /// tax customer, when given, must also map. Any failed requirement returns before
        /// CustomerPersonId is set, so the row is skipped.
        /// </summary>
        private void ConvertCustomerPersonFields(CustomerPerson cp, NewDataSetCustomerPerson oldCustomerPerson)
        {
            cp.PersonalNo = (oldCustomerPerson.PersNo != null) ? oldCustomerPerson.PersNo : string.Empty;
            cp.LastName = oldCustomerPerson.Name;
            if (cp.FirstName.IsEmpty())
            {
                cp.FirstName = "<Saknas>";
            }
            if (cp.LastName.IsEmpty())
            {
                cp.LastName = "<Saknas>";
            }
            cp.Fax = (oldCustomerPerson.Telefax != null) ? oldCustomerPerson.Telefax : string.Empty;
            cp.Phone = (oldCustomerPerson.Telephone != null) ? oldCustomerPerson.Telephone : string.Empty;
            cp.PhoneMobile = (oldCustomerPerson.MobilePhone != null) ? oldCustomerPerson.MobilePhone : string.Empty;
            // Turning "12/34" into "12-34" also makes mobile numbers written both ways match when
            // HandleCustomerPerson looks for duplicates.
            cp.PhoneMobile = cp.PhoneMobile.Replace("/", "-");
            cp.Email = (oldCustomerPerson.EmailAddress != null) ? oldCustomerPerson.EmailAddress : string.Empty;
            Guid newGuid;
            if (!oldCustomerPerson.CustomerId.IsEmpty() && CustomerIdDictionary.TryGetValue(int.Parse(oldCustomerPerson.CustomerId), out newGuid))
            {
                cp.CustomerId = newGuid;
            }
            else
            {
                return;
            }
            bool contact = false;
            bool.TryParse(oldCustomerPerson.Contact, out contact);
            cp.Contact = contact;

            cp.Post = CustomerPerson.PostEnum.NoPost;
            // Codes not listed keep NoPost.
            switch (oldCustomerPerson.Post.ToUpper())
            {
                case "SO":
                    cp.Post = CustomerPerson.PostEnum.ChairMan;
                    break;
                case "SL":
                    cp.Post = CustomerPerson.PostEnum.BoardMember;
                    break;
                case "SS":
                    cp.Post = CustomerPerson.PostEnum.DeputyBoardMember;
                    break;
                case "AT":
                    cp.Post = CustomerPerson.PostEnum.EmployeeRepresentative;
                    break;
                case "AR":
                    cp.Post = CustomerPerson.PostEnum.AuthorizedAuditor;
                    break;
                case "GR":
                    cp.Post = CustomerPerson.PostEnum.ApprovedAuditor;
                    break;
                case "RV":
                    cp.Post = CustomerPerson.PostEnum.DeputyAuditor;
                    break;
            }
            decimal amount;
            if (!oldCustomerPerson.StocksA.IsEmpty())
            {
                // Decimals parse with the current culture; unparsable text leaves the value from
                // the reflection copy.
                if (decimal.TryParse(oldCustomerPerson.StocksA, out amount))
                {
                    cp.StocksA = amount;
                }
            }
            if (!oldCustomerPerson.StocksB.IsEmpty())
            {
                if (decimal.TryParse(oldCustomerPerson.StocksB, out amount))
                {
                    cp.StocksB = amount;
                }
            }
            if (!oldCustomerPerson.Votes.IsEmpty())
            {
                if (decimal.TryParse(oldCustomerPerson.Votes, out amount))
                {
                    cp.Votes = amount;
                }
            }
            // bool.TryParse sets the out value to false on failure, so reusing the variable cannot
            // carry a previous flag over.
            bool.TryParse(oldCustomerPerson.CEO, out contact);
            cp.CEO = contact;
            bool.TryParse(oldCustomerPerson.Authorized2Sign, out contact);
            cp.Authorized2Sign = contact;
            if (!oldCustomerPerson.CustomerTaxId.IsEmpty())
            {
                if (CustomerIdDictionary.TryGetValue(int.Parse(oldCustomerPerson.CustomerTaxId), out newGuid))
                {
                    cp.CustomerTaxId = newGuid;
                }
                else
                {
                    return;
                }
            }
            cp.CustomerPersonId = Guid.NewGuid();
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only when DEBUG
        /// is defined. It writes a whole table as an XML file under the user's Personal folder and
        /// swallows any exception after alerting.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void CreateXmlFromTableData(SqlConnection connection, string tableName)
        {
            try
            {
                string selectCommand = string.Format(@"SELECT * FROM {0}", tableName);
                if (tableName.Equals("Employee"))
                {
                    selectCommand += " WHERE EmployeeId <> 0";
                }

                DataSet dataSet = null;
                DataAccessBase.FillDataSet(out dataSet, connection, tableName, selectCommand);

                WrappedXmlDataDocument xmlDataDocument = new WrappedXmlDataDocument(dataSet);
                dataSet.Dispose();
                string file = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                using (TextWriter writer = new StreamWriter(string.Format(@"{0}\spcs\Galbemex Klient\{1}.xml", file, tableName), false))
                {
                    xmlDataDocument.Save(writer);
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }

        /// <summary>
        /// Reads a table without an ORDER BY clause.
        /// </summary>
        private NewDataSet ReadFromTableData(SqlConnection connection, string tableName)
        {
            return ReadFromTableData(connection, tableName, string.Empty);
        }

        /// <summary>
        /// Reads a table into the NewDataSet classes. It builds a query with table-specific
        /// filters, replaces null strings with empty ones, saves the DataSet as XML, adjusts
        /// '&amp;' sequences and deserializes the result. Any exception, or an empty XML stream,
        /// gives null, which callers treat as an unreadable table.
        /// </summary>
        private NewDataSet ReadFromTableData(SqlConnection connection, string tableName, string orderBy)
        {
            NewDataSet newDataSet = null;
            try
            {
                // The alias T lets Role join CustomerMission and sort by CM columns while T.*
                // still returns only the role's own columns.
                string selectCommand = string.Format(@"SELECT T.* FROM {0} AS T", tableName);
                if (tableName.Equals("Employee"))
                {
                    // Employee row 0 is always left out.
                    selectCommand += " WHERE EmployeeId <> 0";
                }
                else if (tableName.Equals("AccountingYearStatus") || tableName.Equals("FiscalYearStatus") || tableName.Equals("FiscalYearStatusRevision") || tableName.Equals("TaxYearStatus"))
                {
                    // Status rows without a date are left out here, since their converters need a
                    // date.
                    selectCommand += " WHERE Date IS NOT NULL";
                }
                else if (tableName.Equals("Role"))
                {
                    selectCommand += @" JOIN CustomerMission AS CM ON CM.CMId = T.CMId";
                }

                if (!orderBy.IsEmpty())
                {
                    // orderBy is appended as raw SQL text after the filters and the join.
                    selectCommand += " " + orderBy;
                }

                DataSet dataSet = null;
                DataAccessBase.FillDataSet(out dataSet, connection, tableName, selectCommand);

                DataTable dataTable = dataSet.Tables[tableName];
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    foreach (DataColumn dataColumn in dataTable.Columns)
                    {
                        if (dataColumn.DataType == typeof(string))
                        {
                            // A DataSet saved as XML leaves null columns out. Empty strings make
                            // the deserialized properties empty rather than null, and the
                            // converters call IsEmpty and ToUpper on them.
                            if (dataRow[dataColumn.ColumnName] is DBNull)
                            {
                                dataRow[dataColumn.ColumnName] = string.Empty;
                            }
                        }
                    }
                }

                WrappedXmlDataDocument xmlDataDocument = new WrappedXmlDataDocument(dataSet);
                dataSet.Dispose();
                string xmlClass = @"BureauServer.ConvertDatabase.NewDataSet";
                // The target type is found by full name in this assembly.
                XmlSerializer ser = new XmlSerializer(Assembly.GetType(xmlClass));
                using (MemoryStream ms = new MemoryStream())
                {
                    xmlDataDocument.Save(ms);
                    ms.Position = 0;
                    if (ms.Length > 0)
                    {
                        using (MemoryStream ms2 = new MemoryStream())
                        {
                            // The loop copies the saved XML byte by byte. After every '&' it reads
                            // the next four bytes. If those bytes are not "amp;", it writes "amp;"
                            // first. For example, "&lt;x" becomes "&amp;lt;x", so the original
                            // entity text is kept as literal characters after deserialization. An
                            // "&amp;" is copied unchanged.
                            int amp = 0;
                            // Holds the four bytes read after each '&' while the loop decides
                            // whether to insert "amp;".
                            byte[] bytes = new byte[4];
                            for (int i = 0; i < ms.Length; i++)
                            {
                                //read byte
                                byte readByte = Convert.ToByte(ms.ReadByte());
                                //write byte
                                ms2.WriteByte(readByte);
                                //inside "&amp;"
                                if (readByte == 38)
                                {
                                    bytes[amp++] = Convert.ToByte(ms.ReadByte());
                                    bytes[amp++] = Convert.ToByte(ms.ReadByte());
                                    bytes[amp++] = Convert.ToByte(ms.ReadByte());
                                    bytes[amp++] = Convert.ToByte(ms.ReadByte());
                                    // The counter skips the four bytes read ahead, so the loop
                                    // still ends at the stream length.
                                    i += 4;
                                    if (!(bytes[0] == (byte)'a' && bytes[1] == (byte)'m' && bytes[2] == (byte)'p' && bytes[3] == (byte)';'))
                                    {
                                        ms2.WriteByte((byte)'a');
                                        ms2.WriteByte((byte)'m');
                                        ms2.WriteByte((byte)'p');
                                        ms2.WriteByte((byte)';');
                                    }
                                    ms2.WriteByte(bytes[0]);
                                    ms2.WriteByte(bytes[1]);
                                    ms2.WriteByte(bytes[2]);
                                    ms2.WriteByte(bytes[3]);
                                    amp = 0;
                                    continue;
                                }
                            }
                            ms2.Position = 0;
                            // Deserializes the adjusted XML into the NewDataSet tree that the
                            // handlers iterate.
                            newDataSet = (NewDataSet)ser.Deserialize(ms2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only alerted; the method then returns null.
                Debug.ExceptionAlert(ex);
            }
            return newDataSet;
        }
    }
}
