/*
 * Serves a COM client that reads and writes a customer's mission progress, shows a checklist
 * dialog, writes a start parameter file and reports whether a mission may be opened. Each active
 * interface method first runs an IsValidInParam* validator. The validator calls
 * GetServerBLLObject, which parses the '>'-separated bureauDataPath and initializes the shared
 * static Bureau.App session, and then fills instance properties such as Customer, FiscalYear and
 * MissionId that later steps read. Progress is stored as CheckPoint records with one activity per
 * status bit. Reading ORs those bits together, and writing compares the old and new bits to decide
 * which checkpoints to delete or create. Results go back to the client as HRESULT codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BureauServer;
using BureauServer.BusinessObjects;
using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Bureau;
using Bureau.Dialogs;

namespace MiriVia
{
    /// <summary>
    /// ClassInterfaceType.None exposes no automatic class interface, so COM clients reach the
    /// object only through IBureauCOMServer under the fixed CLSID given by the Guid attribute.
    /// </summary>
    [Guid("BEAC44C8-202F-4d59-9FA4-81B6A9972CBF")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible")]
    public class COMServer : IBureauCOMServer
    {
        /// <summary>
        /// Token that WriteParamFile output may contain. CreateParamFile replaces it with
        /// AccountingExePath, which comes from the fourth segment of bureauDataPath.
        /// </summary>
        public static readonly string COMAccountingExePathPlaceHolder = "#COMACCOUNTINGPATH#";

        /// <summary>
        /// Each value is a separate bit, so a combined status is the OR of flags. For example,
        /// started, finished and signed give 1|2|8 = 11. GetStatusInfoFromCheckPoints compares
        /// these numbers to pick the latest step, so the numeric order has to follow the intended
        /// progression.
        /// </summary>
        public enum KlientStatusEnum : uint
        {
            StatusNotStarted = 0,
            StatusStarted = 1,
            StatusFinished = 2,
            StatusToCustomer = 4,
            StatusSigned = 8,
            StatusReadyToExport = 16,
            StatusExported = 32,
            StatusSubmitted = 64,
            StatusConfirmed = 128,
        };

        #region Externa metoder

        /// <summary>
        /// Assigned by every IsValidInParam* method. It is null when bureauDataPath is malformed or
        /// the bureau cannot be loaded, and otherwise it is the same object as
        /// Bureau.App.BureauServerAPI. Every step after validation assumes it is non-null.
        /// </summary>
        private ServerBLL ServerBLLObject { get; set; }

        /// <summary>
        /// First segment of bureauDataPath. It is assigned even when blank and is passed to AppInfo
        /// and to the session database setup.
        /// </summary>
        private string DatabaseServerInstance { get; set; }
        /// <summary>
        /// Second segment of bureauDataPath. GetServerBLLObject also checks it for a '$' to choose
        /// the argument passed to InitDefaultBureauServerAPI.
        /// </summary>
        private string DatabaseName { get; set; }

        /// <summary>
        /// Third segment of bureauDataPath, parsed as a Guid. It selects the bureau to load and
        /// scopes the signature lookup in IsAuthorizedSignature.
        /// </summary>
        private Guid BureauId { get; set; }

        /// <summary>
        /// Reset to null at the start of each customer check and loaded with its children only when
        /// exactly one customer matches. Checkpoint creation, the dialog and the parameter file all
        /// read it.
        /// </summary>
        private Customer Customer { get; set; }

        /// <summary>
        /// Set by IsValidMission for the status methods, or with allowAll for the other two entry
        /// points. Checklist, activity and due-date selection branch on it, and Guid.Empty means no
        /// mission matched.
        /// </summary>
        private Guid MissionId { get; set; }

        /// <summary>
        /// Set by IsValidMission, or directly by IsCustomerMissionAvailable. SaveStatus and the
        /// dialog's read-only flag pass it to Customer.MissionSelections.HasMission.
        /// </summary>
        private BureauServer.BusinessObjects.MissionEnum MissionEnum { get; set; }

        // BureauServer > 3.6
        private string FiscalYear { get; set; }

        /// <summary>
        /// Null when no signature was given or when IsAuthorizedSignature found no matching user.
        /// </summary>
        private string Signature { get; set; }

        /// <summary>
        /// Set by IsAuthorizedSignature and copied into the session. Every checkpoint this class
        /// creates records this user's id, so it must be set before SaveStatus runs.
        /// </summary>
        private ProgramUser ProgramUser { get; set; }

        // Används endast för att skriva till param filen
        private string AccountingExePath { get; set; }

        /// <summary>
        /// Fifth segment of bureauDataPath, handed to AppInfo.SetCOMServerInfo. It is assigned only
        /// when the segment is not blank, so otherwise the property keeps whatever value it already
        /// had.
        /// </summary>
        private string ServerBaseDataDirectory { get; set; }

        #endregion

        #region Debug help functions

        /// <summary>
        /// Names the trace source and registers the bureau database password with
        /// Trace.AddNoLogString before any interface call can write trace output.
        /// </summary>
        public COMServer()
        {
            Trace.ApplicationName = "MiriVia";
            Trace.AddNoLogString(BureauServer.AppInfo.BureauDBPassword);
        }

        /// <summary>
        /// The Conditional("DEBUG") attribute makes the compiler drop calls to this method from
        /// builds where DEBUG is not defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void CheckBreak(string function)
        {
            string breakString = "BreakOnCOM" + function;
            if (ConfigurationManager.AppSettings[breakString] != null && !ConfigurationManager.AppSettings[breakString].StrEq("1"))
            {
                ConfigurationManager.AppSettings[breakString].StrEq("True");
            }
        }


        /// <summary>
        /// Writes only when appSettings key TraceCOM matches "1" or "True" under StrEq; a missing
        /// key means silence. Argument and result traces go through here, while error traces call
        /// Trace.Write directly and are written regardless of this setting.
        /// </summary>
        private void ConditionalTrace(string message)
        {
            string traceCOM = "TraceCOM";
            if (ConfigurationManager.AppSettings[traceCOM] != null)
            {
                if (ConfigurationManager.AppSettings[traceCOM].StrEq("1") || ConfigurationManager.AppSettings[traceCOM].StrEq("True"))
                {
                    Trace.Write(message);
                }
            }
        }

        #endregion

        #region Parameter validering
        /// <summary>
        /// Translates a two-character mission code into a mission Guid. The C# string switch
        /// compares exactly, so "BS", "K_" and "SK" map in every case, while "BF", "BL", "BR", "KA"
        /// and "RE" map only when allowAll is true. For example, "BF" with allowAll false returns
        /// Guid.Empty, which callers report as "not found".
        /// </summary>
        private Guid GetMissionIdFromMissionString(string mission, bool allowAll)
        {
            Guid missionId = Guid.Empty;
            switch (mission)
            {
                case "BS":
                    missionId = Mission.AnnualAccountingId;
                    break;

                case "K_":
                    missionId = Mission.CorpGroupAccountingId;
                    break;

                case "SK":
                    missionId = Mission.IncomeTaxesId;
                    break;
            }
            // The second table is consulted only when the first gave no match, so a restricted
            // caller (allowAll false) cannot reach these codes.
            if (missionId.Equals(Guid.Empty) && allowAll)
            {
                switch (mission)
                {
                    case "BF":
                        missionId = Mission.AccountingId;
                        break;

                    case "BL":
                        missionId = Mission.SalariesId;
                        break;

                    case "BR":
                        missionId = Mission.InventoriesId;
                        break;

                    case "KA":
                        missionId = Mission.AnalysisId;
                        break;

                    case "RE":
                        missionId = Mission.AuditingId;
                        break;
                }
            }
            return missionId;
        }

        /// <summary>
        /// Returns the enum counterpart of GetMissionIdFromMissionString, with the same codes and
        /// the same allowAll rule. Unknown codes return MissionEnum.NotUsed. Keep the two tables in
        /// step.
        /// </summary>
        private BureauServer.BusinessObjects.MissionEnum GetMissionEnumFromMissionString(string mission, bool allowAll)
        {
            BureauServer.BusinessObjects.MissionEnum missionEnum = BureauServer.BusinessObjects.MissionEnum.NotUsed;
            switch (mission)
            {
                case "BS":
                    missionEnum = BureauServer.BusinessObjects.MissionEnum.AnnualAccounting;
                    break;

                case "K_":
                    missionEnum = BureauServer.BusinessObjects.MissionEnum.CorpGroupAccounting;
                    break;

                case "SK":
                    missionEnum = BureauServer.BusinessObjects.MissionEnum.IncomeTaxes;
                    break;
            }
            // NotUsed serves as the "no match yet" marker, in the same way Guid.Empty does in the
            // Guid version.
            if (missionEnum == BureauServer.BusinessObjects.MissionEnum.NotUsed && allowAll)
            {
                switch (mission)
                {
                    case "BF":
                        missionEnum = BureauServer.BusinessObjects.MissionEnum.Accounting;
                        break;

                    case "BL":
                        missionEnum = BureauServer.BusinessObjects.MissionEnum.Salaries;
                        break;

                    case "BR":
                        missionEnum = BureauServer.BusinessObjects.MissionEnum.Inventories;
                        break;

                    case "KA":
                        missionEnum = BureauServer.BusinessObjects.MissionEnum.Analysis;
                        break;

                    case "RE":
                        missionEnum = BureauServer.BusinessObjects.MissionEnum.Auditing;
                        break;
                }
            }
            return missionEnum;
        }

        /// <summary>
        /// Expects exactly five '&gt;'-separated segments: server, database, bureau Guid,
        /// executable path and base data directory. The last two may be blank. The method writes
        /// the parsed values into the properties as it goes, so they may be partly set even when it
        /// reports an error. For example, "srv&gt;db&gt;guid&gt;&gt;" passes provided the third
        /// part parses as a Guid.
        /// </summary>
        private bool IsValidBureauDataPath(string bureauDataPath, ref string error)
        {
            string localError = string.Empty;
            if (bureauDataPath.IsEmptyTrimEnd())
            {
                localError = localError.AppendToResult("Empty bureauDataPath.");
            }
            else if (!bureauDataPath.Contains('>'))
            {
                localError = localError.AppendToResult($"Illegal bureauDataPath: '{bureauDataPath}'");
            }
            else
            {
                // At least one '>' is present here, so the split yields at least two elements and
                // indexes 0 and 1 exist before the count is checked.
                string[] splitPath = bureauDataPath.Split('>');
                if (splitPath[0].IsEmptyTrimEnd())
                {
                    localError = localError.AppendToResult("Empty SQLServer name.");
                }
                DatabaseServerInstance = splitPath[0];

                if (splitPath[1].IsEmptyTrimEnd())
                {
                    localError = localError.AppendToResult("Empty database name.");
                }
                DatabaseName = splitPath[1];

                // A value with two to four or more than five segments is rejected here, after
                // server and database have already been recorded. Segments 2 to 4 are read only
                // once the count is exactly five.
                if (splitPath.Count() != 5)
                {
                    localError = localError.AppendToResult($"Illegal bureauDataPath: '{bureauDataPath}'");
                }
                else
                {
                    if (splitPath[2].IsEmptyTrimEnd())
                    {
                        localError = localError.AppendToResult("Empty bureau id");
                    }
                    else
                    {
                        // new Guid throws on text it cannot parse. The catch turns that into a
                        // message, and BureauId then keeps its earlier value, which the reported
                        // error keeps from being used.
                        try
                        {
                            BureauId = new Guid(splitPath[2]);
                        }
                        catch
                        {
                            localError = localError.AppendToResult($"Illegal bureau id: '{splitPath[2]}'");
                        }
                    }

                    if (!splitPath[3].IsEmptyTrimEnd())
                    {
                        AccountingExePath = splitPath[3];
                    }

                    if (!splitPath[4].IsEmptyTrimEnd())
                    {
                        ServerBaseDataDirectory = splitPath[4];
                    }
                }
            }

            // error collects messages across several validators through AppendToResult, while the
            // return value reflects only this method's own findings.
            error = error.AppendToResult(localError);

            return localError.IsEmptyTrimEnd();
        }

        /// <summary>
        /// Searches by customer number only, since the personal-number argument is null. Zero
        /// matches and several matches are both reported as an illegal number, and Customer stays
        /// null in both cases.
        /// </summary>
        private bool IsValidCustomerNo(string customerNo, ref string error)
        {
            string localError = string.Empty;
            Customer = null;
            if (customerNo.IsEmptyTrimEnd())
            {
                localError = localError.AppendToResult("Empty customerNo.");
            }

            List<Customer> customerList = ServerBLLObject.Customers.GetCustomerFromPersonalNoOrCustomerNo(null, customerNo, false);
            if (customerList.Count == 1)
            {
                // Loads the full object with children because later steps read its mission
                // selections, application selections, spouse and organization numbers.
                Customer = ServerBLLObject.Customers.GetWithChildren(customerList[0].CustomerId);
            }
            else
            {
                localError = localError.AppendToResult($"Illegal customerNo: '{customerNo}'");
            }

            error = error.AppendToResult(localError);

            return localError.IsEmptyTrimEnd();
        }

        /// <summary>
        /// Turns an eight-character "CCYYMMDD" string into "CCYY-MM-DD" by inserting dashes after
        /// positions 4 and 6. Any other length returns an empty string, which the ISO parse in
        /// GetFiscalYearDates then rejects.
        /// </summary>
        private string ConvertToISODateFormat(string date)
        {
            string dateISO = string.Empty;
            if (date.Length == "CCYYMMDD".Length)
            {
                dateISO = date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6, 2);
            }
            return dateISO;
        }

        /// <summary>
        /// Callers reach this only after IsValidFiscalYear has accepted the value, so the dash at
        /// index 8 is present and index 0 is the start date text.
        /// </summary>
        private string GetFiscalYearStart(string fiscalYear)
        {
            return fiscalYear.Split('-')[0];
        }

        /// <summary>
        /// Returns the part after the dash. CreateCheckPointFromStatusDiff and
        /// GetPeriodFromActivityId turn this into the integer checkpoint period.
        /// </summary>
        private string GetFiscalYearEnd(string fiscalYear)
        {
            return fiscalYear.Split('-')[1];
        }

        /// <summary>
        /// Returns an empty string on success and an error message otherwise. Both halves must
        /// parse, and because of the short-circuit a bad start date means the end date is not
        /// parsed at all. The out dates stay at DateTime.MinValue when parsing fails.
        /// </summary>
        private string GetFiscalYearDates(string fiscalYear, out DateTime startDate, out DateTime endDate)
        {
            string error = string.Empty;
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            string[] dates = fiscalYear.Split('-');
            ConditionalTrace($"COMSERVER: '{dates[0]}' - '{dates[1]}'");
            if (!ConvertToISODateFormat(dates[0]).TryParseDateTimeISO(ref startDate) || !ConvertToISODateFormat(dates[1]).TryParseDateTimeISO(ref endDate))
            {
                error = $"Illegal fiscalYear: '{fiscalYear}'";
            }
            return error;
        }

        /// <summary>
        /// Accepts only the 17-character shape "CCYYMMDD-CCYYMMDD" with the dash at index 8, and
        /// then requires both halves to be real dates. FiscalYear is cleared first and is set only
        /// when both checks pass, so later code can rely on it being well formed.
        /// </summary>
        private bool IsValidFiscalYear(string fiscalYear, ref string error)
        {
            string localError = string.Empty;
            FiscalYear = null;
            if (fiscalYear.IsEmptyTrimEnd())
            {
                localError = localError.AppendToResult("Empty fiscalYear.");
            }
            // ReSharper disable once MergeIntoPattern
            else if (fiscalYear.Length == "CCÅÅMMDD-CCÅÅMMDD".Length && fiscalYear[8] == '-')
            {
                DateTime startDate;
                DateTime endDate;
                string localError2 = GetFiscalYearDates(fiscalYear, out startDate, out endDate);
                if (!localError2.IsEmpty())
                {
                    localError = localError.AppendToResult(localError2);
                }
                else
                {
                    FiscalYear = fiscalYear;
                }
            }
            else
            {
                localError = localError.AppendToResult($"Illegal fiscalYear format: '{fiscalYear}'");
            }
            error = error.AppendToResult(localError);

            return localError.IsEmptyTrimEnd();
        }

        /// <summary>
        /// Accepts only the three status-capable missions. The Guid.Empty check afterwards catches
        /// any code that satisfies StrEq but does not hit an exact label in the lookup table.
        /// MissionId and MissionEnum are set here only when the code was accepted.
        /// </summary>
        private bool IsValidMission(string mission, ref string error)
        {
            string localError = string.Empty;
            if (mission.IsEmptyTrimEnd())
            {
                localError = localError.AppendToResult("Empty mission.");
            }
            else if (!mission.StrEq("BS") && !mission.StrEq("K_") && !mission.StrEq("SK"))
            {
                localError = localError.AppendToResult($"Illegal mission: '{mission}'");
            }

            if (localError.IsEmptyTrimEnd())
            {
                MissionId = GetMissionIdFromMissionString(mission, false);
                MissionEnum = GetMissionEnumFromMissionString(mission, false);

                if (MissionId.Equals(Guid.Empty))
                {
                    localError = localError.AppendToResult($"Mission not found: '{mission}'");
                }
            }

            error = error.AppendToResult(localError);

            return localError.IsEmptyTrimEnd();
        }

        /// <summary>
        /// A null signature means "no user", which is how GetStatus and GetStatusEx call it, and it
        /// passes. A blank string is rejected. Whether the signature belongs to a real user is
        /// checked separately by IsAuthorizedSignature.
        /// </summary>
        private bool IsValidSignature(string signature, ref string error)
        {
            string localError = string.Empty;
            Signature = null;
            if (signature != null)
            {
                if (signature.IsEmptyTrimEnd())
                {
                    localError = localError.AppendToResult("Empty signature.");
                }
                else
                {
                    Signature = signature;
                }
            }

            error = error.AppendToResult(localError);

            return localError.IsEmptyTrimEnd();
        }

        /// <summary>
        /// The destination folder must already exist; this only tests Directory.Exists and does not
        /// create anything.
        /// </summary>
        private bool IsValidDestPath(string destPath, ref string error)
        {
            string localError = string.Empty;
            if (!Directory.Exists(destPath))
            {
                localError = localError.AppendToResult($"Illegal destPath: '{destPath}'");
            }
            error = error.AppendToResult(localError);
            return localError.IsEmptyTrimEnd();
        }

        /// <summary>
        /// Shared validator for GetStatus, SetStatus, ShowStatusDlg and GetStatusEx. When the
        /// server object is available, every check still runs after an earlier one fails, so the
        /// error text lists all problems at once. The result is true only if nothing was appended,
        /// including by GetServerBLLObject.
        /// </summary>
        private bool IsValidInParam(string bureauDataPath, string customerNo, string fiscalYear, string mission, string signature, out string error)
        {
            error = string.Empty;

            ServerBLLObject = GetServerBLLObject(bureauDataPath, ref error);

            // Om vi inte kan skapa och initiera bureau objektet så är det inte meningsfullt att fortsätta testa.
            if (ServerBLLObject != null)
            {
                IsValidCustomerNo(customerNo, ref error);
                IsValidFiscalYear(fiscalYear, ref error);
                IsValidMission(mission, ref error);
                IsValidSignature(signature, ref error);
            }

            return (error.IsEmpty());
        }

        /// <summary>
        /// Variant without a fiscal year. It allows all eight mission codes through allowAll and
        /// sets MissionId but not MissionEnum, which IsCustomerMissionAvailable assigns itself.
        /// </summary>
        private bool IsValidInParamIsCustomerMissionAvailable(string bureauDataPath, string customerNo, string mission, string signature, out string error)
        {
            error = string.Empty;

            ServerBLLObject = GetServerBLLObject(bureauDataPath, ref error);

            // Om vi inte kan skapa och initiera bureau objektet så är det inte meningsfullt att fortsätta testa.
            if (ServerBLLObject != null)
            {
                IsValidCustomerNo(customerNo, ref error);

                if (mission.IsEmptyTrimEnd())
                {
                    error = error.AppendToResult("Empty mission.");
                }
                else
                {
                    MissionId = GetMissionIdFromMissionString(mission, true);
                    if (MissionId.Equals(Guid.Empty))
                    {
                        error = error.AppendToResult($"Mission '{mission}' not found.");
                    }
                }

                IsValidSignature(signature, ref error);
            }

            return (error.IsEmpty());
        }

        /// <summary>
        /// Same checks as the availability variant, plus the destination folder that will receive
        /// the parameter file.
        /// </summary>
        private bool IsValidInParamCreateParamFile(string bureauDataPath, string customerNo, string mission, string destPath, string signature, out string error)
        {
            error = string.Empty;

            ServerBLLObject = GetServerBLLObject(bureauDataPath, ref error);

            // Om vi inte kan skapa och initiera bureau objektet så är det inte meningsfullt att fortsätta testa.
            if (ServerBLLObject != null)
            {
                IsValidCustomerNo(customerNo, ref error);

                IsValidDestPath(destPath, ref error);

                if (mission.IsEmptyTrimEnd())
                {
                    error = error.AppendToResult("Empty mission.");
                }
                else
                {
                    MissionId = GetMissionIdFromMissionString(mission, true);
                    if (MissionId.Equals(Guid.Empty))
                    {
                        error = error.AppendToResult($"Mission '{mission}' not found.");
                    }
                }

                IsValidSignature(signature, ref error);
            }

            return (error.IsEmpty());
        }

        /// <summary>
        /// Looks the user up by bureau and signature, so it must run after GetServerBLLObject has
        /// set BureauId and ServerBLLObject. The session's ProgramUser is overwritten either way,
        /// with null on failure, and the role check in IsCustomerMissionAvailable reads it from the
        /// session.
        /// </summary>
        private bool IsAuthorizedSignature(string signature, out string error)
        {
            error = string.Empty;

            ProgramUser = ServerBLLObject.ProgramUsers.GetProgramUserBySignature(BureauId, signature);
            if (ProgramUser == null)
            {
                Signature = null;
                error = error.AppendToResult($"Illegal signature: '{signature}'");
            }

            ServerBLLObject.SessionData.ProgramUser = ProgramUser;

            return (error.IsEmpty());
        }

        /// <summary>
        /// Sets up process-wide Bureau.App state for this call. It records the server info,
        /// switches to the bureau server API, initializes it, points the session at the COM
        /// database and loads the bureau. Any exception, including a missing bureau, yields null,
        /// and the accumulated error text is replaced by a single "Illegal bureau" message.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private ServerBLL GetServerBLLObject(string bureauDataPath, ref string error)
        {
            // Kolla att COM-Klienten har rätt path till Aktiebolagets externa databas
            if (!IsValidBureauDataPath(bureauDataPath, ref error))
            {
                return null;
            }

            try
            {
                BureauServer.AppInfo.SetCOMServerInfo(DatabaseServerInstance, DatabaseName, ServerBaseDataDirectory);
                Bureau.App.SetBureauServerAPI(true);

                // The argument is true exactly when the database name contains no '$'.
                Bureau.App.InitDefaultBureauServerAPI(DatabaseName.Contains('$') == false);

                // För basdatabasanvändning
                Bureau.App.CurrentSession.SetCOMServerDatabaseInfo(DatabaseServerInstance, DatabaseName);
                Bureau.App.CurrentSession.Bureau = Bureau.App.BureauServerAPI.Bureaus.Get(BureauId);

                // A missing bureau is turned into an exception so that it takes the same catch
                // path and message as a failed initialization.
                if (Bureau.App.CurrentSession.Bureau == null)
                {
                    throw new Exception();
                }
            }
            catch
            {
                error = $"Illegal bureau: '{BureauId.ToString()}'";
                return null;
            }

            // Returning the shared API object means ServerBLLObject and Bureau.App.BureauServerAPI
            // refer to the same instance for the rest of the call.
            return Bureau.App.BureauServerAPI;
        }

        /// <summary>
        /// Translates the mission code into the application whose parameters are written or whose
        /// roles are checked. "BF" and "BL" use the customer's own standard application when a
        /// customer is loaded, and fixed defaults otherwise. Unknown codes give ApplEnum.Unknown.
        /// </summary>
        private ApplEnum GetApplEnumFromMission(string mission)
        {
            ApplEnum appl;
            if (mission.StrEq("BF"))
            {
                appl = (Customer != null) ? Customer.StandardAccountingApplication : ApplEnum.Admin;
            }
            else if (mission.StrEq("BL"))
            {
                appl = (Customer != null) ? Customer.StandardSalariesApplication : ApplEnum.Lon600;
            }
            else if (mission.StrEq("BR"))
            {
                appl = ApplEnum.Anlaggning;
            }
            else if (mission.StrEq("BS"))
            {
                appl = ApplEnum.Bokslut;
            }
            else if (mission.StrEq("K_"))
            {
                appl = ApplEnum.Koncern;
            }
            else if (mission.StrEq("KA"))
            {
                appl = ApplEnum.Analys;
            }
            else if (mission.StrEq("RE"))
            {
                appl = ApplEnum.Revision;
            }
            else if (mission.StrEq("SK"))
            {
                appl = ApplEnum.Skatt;
            }
            else
            {
                appl = ApplEnum.Unknown;
            } 
            return appl;
        }

        /// <summary>
        /// Returns the standard checklist for annual accounting, group accounting, auditing or
        /// income taxes, and null for any other mission. ShowStatusDlg validates with
        /// IsValidMission, so only the first, second and fourth of these can occur there.
        /// </summary>
        private Guid? GetCheckListIdFromMission()
        {
            Guid? checkListId = null;

            if (MissionId.Equals(Mission.AnnualAccountingId))
            {
                return CheckList.StandardAnnualAccountingCheckListId;
            }
            if (MissionId.Equals(Mission.CorpGroupAccountingId))
            {
                return CheckList.StandardCorpGroupAccountingCheckListId;
            }
            if (MissionId.Equals(Mission.AuditingId))
            {
                return CheckList.StandardAuditingCheckListId;
            }
            if (MissionId.Equals(Mission.IncomeTaxesId))
            {
                return CheckList.StandardIncomeTaxesCheckListId;
            }

            return checkListId;
        }

        /// <summary>
        /// Takes the InfoDate of the first due-date checkpoint for any of the three missions and
        /// stops there. It returns null when the list holds no due-date checkpoint.
        /// </summary>
        private DateTime? GetDueDateFromCheckPoints(List<CheckPoint> checkPoints)
        {
            DateTime? dueDate = null;
            foreach (CheckPoint checkPoint in checkPoints)
            {
                if (checkPoint.ActivityId.Equals(Activity.AnnualAccountingDueDate) || checkPoint.ActivityId.Equals(Activity.CorpGroupAccountingDueDate) ||
                    checkPoint.ActivityId.Equals(Activity.IncomeTaxesDueDate))
                {
                    dueDate = checkPoint.InfoDate;
                    break;
                }
            }
            return dueDate;
        }

        // Returns true if respite claimed
        private bool? GetBureauRespiteFromCheckPoints(List<CheckPoint> checkPoints)
        {
            // Stays null when no respite checkpoint exists. Otherwise the result is whether that
            // checkpoint has a signed date, and because the loop does not break, the last matching
            // checkpoint decides.
            bool? bureauRespite = null;
            foreach (CheckPoint checkPoint in checkPoints)
            {
                if (checkPoint.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed))
                {
                    bureauRespite = checkPoint.SignedDate != null;
                }
            }
            return bureauRespite;
        }

        /// <summary>
        /// Chooses the activity for one status bit under the current MissionId. Not every pair has
        /// an activity: ReadyToExport exists only for annual accounting and income taxes, and
        /// Exported only for income taxes. Pairs without an activity return null.
        /// </summary>
        private Guid? GetActivityIdFromStatus(KlientStatusEnum statusToCheck)
        {
            switch (statusToCheck)
            {
                case KlientStatusEnum.StatusStarted:
                    if (MissionId.Equals(Mission.AnnualAccountingId))
                    {
                        return Activity.AnnualAccountingStarted;
                    }
                    if (MissionId.Equals(Mission.CorpGroupAccountingId))
                    {
                        return Activity.CorpGroupAccountingStarted;
                    }
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesStarted;
                    }
                    break;

                case KlientStatusEnum.StatusFinished:
                    if (MissionId.Equals(Mission.AnnualAccountingId))
                    {
                        return Activity.AnnualAccountingFinished;
                    }
                    if (MissionId.Equals(Mission.CorpGroupAccountingId))
                    {
                        return Activity.CorpGroupAccountingFinished;
                    }
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesFinished;
                    }
                    break;

                case KlientStatusEnum.StatusToCustomer:
                    if (MissionId.Equals(Mission.AnnualAccountingId))
                    {
                        return Activity.AnnualAccountingToCustomer;
                    }
                    if (MissionId.Equals(Mission.CorpGroupAccountingId))
                    {
                        return Activity.CorpGroupAccountingToCustomer;
                    }
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesToCustomer;
                    }
                    break;

                case KlientStatusEnum.StatusSigned:
                    if (MissionId.Equals(Mission.AnnualAccountingId))
                    {
                        return Activity.AnnualAccountingSigned;
                    }
                    if (MissionId.Equals(Mission.CorpGroupAccountingId))
                    {
                        return Activity.CorpGroupAccountingSigned;
                    }
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesSigned;
                    }
                    break;

                case KlientStatusEnum.StatusReadyToExport:
                    if (MissionId.Equals(Mission.AnnualAccountingId))
                    {
                        return Activity.AnnualAccountingReadyToExport;
                    }
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesReadyToExport;
                    }
                    break;

                case KlientStatusEnum.StatusExported:
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesExported;
                    }
                    break;
                case KlientStatusEnum.StatusSubmitted:
                    if (MissionId.Equals(Mission.AnnualAccountingId))
                    {
                        return Activity.AnnualAccountingSubmitted;
                    }
                    if (MissionId.Equals(Mission.CorpGroupAccountingId))
                    {
                        return Activity.CorpGroupAccountingSubmitted;
                    }
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesSubmitted;
                    }
                    break;
                case KlientStatusEnum.StatusConfirmed:
                    if (MissionId.Equals(Mission.AnnualAccountingId))
                    {
                        return Activity.AnnualAccountingConfirmed;
                    }
                    if (MissionId.Equals(Mission.CorpGroupAccountingId))
                    {
                        return Activity.CorpGroupAccountingConfirmed;
                    }
                    if (MissionId.Equals(Mission.IncomeTaxesId))
                    {
                        return Activity.IncomeTaxesConfirmed;
                    }
                    break;

            }

            return null;
        }

        /// <summary>
        /// Reverse of GetActivityIdFromStatus and independent of MissionId. Any activity not
        /// listed, such as due-date or respite checkpoints, yields StatusNotStarted (0), so it adds
        /// nothing when bits are ORed.
        /// </summary>
        private uint GetStatusFromActivityId(Guid activityId)
        {
            uint status = (uint)KlientStatusEnum.StatusNotStarted;

            if (activityId.Equals(Activity.AnnualAccountingStarted) || activityId.Equals(Activity.CorpGroupAccountingStarted) || activityId.Equals(Activity.IncomeTaxesStarted))
            {
                status = (uint)KlientStatusEnum.StatusStarted;
            }
            else if (activityId.Equals(Activity.AnnualAccountingFinished) || activityId.Equals(Activity.CorpGroupAccountingFinished) || activityId.Equals(Activity.IncomeTaxesFinished))
            {
                status = (uint)KlientStatusEnum.StatusFinished;
            }
            else if (activityId.Equals(Activity.AnnualAccountingToCustomer) || activityId.Equals(Activity.CorpGroupAccountingToCustomer) || activityId.Equals(Activity.IncomeTaxesToCustomer))
            {
                status = (uint)KlientStatusEnum.StatusToCustomer;
            }
            else if (activityId.Equals(Activity.AnnualAccountingSigned) || activityId.Equals(Activity.CorpGroupAccountingSigned) || activityId.Equals(Activity.IncomeTaxesSigned))
            {
                status = (uint)KlientStatusEnum.StatusSigned;
            }
            else if (activityId.Equals(Activity.AnnualAccountingReadyToExport) || activityId.Equals(Activity.IncomeTaxesReadyToExport))
            {
                status = (uint)KlientStatusEnum.StatusReadyToExport;
            }
            else if (activityId.Equals(Activity.IncomeTaxesExported))
            {
                status = (uint)KlientStatusEnum.StatusExported;
            }
            else if (activityId.Equals(Activity.AnnualAccountingSubmitted) || activityId.Equals(Activity.CorpGroupAccountingSubmitted) || activityId.Equals(Activity.IncomeTaxesSubmitted))
            {
                status = (uint)KlientStatusEnum.StatusSubmitted;
            }
            else if (activityId.Equals(Activity.AnnualAccountingConfirmed) || activityId.Equals(Activity.CorpGroupAccountingConfirmed) || activityId.Equals(Activity.IncomeTaxesConfirmed))
            {
                status = (uint)KlientStatusEnum.StatusConfirmed;
            }
            return status;
        }

        /// <summary>
        /// ORs the bit of every checkpoint. For example, Started and Signed checkpoints give 1|8 =
        /// 9. Duplicate checkpoints do not change the result, and an empty list gives 0.
        /// </summary>
        private uint GetStatusFromCheckPoints(List<CheckPoint> checkPoints)
        {
            uint status = (uint)KlientStatusEnum.StatusNotStarted;

            foreach (CheckPoint checkPoint in checkPoints)
            {
                status |= GetStatusFromActivityId(checkPoint.ActivityId.Value);
            }

            return status;
        }

        /// <summary>
        /// Picks the checkpoint whose single bit is highest. The comparison is strict, so the first
        /// of equal ones wins. For bits 1 and 8 the result is status 8, not 9. The output is
        /// tab-separated: status number, activity name, signed date in ISO form, user signature,
        /// first name and last name. Without any status checkpoint it is an empty string.
        /// </summary>
        private string GetStatusInfoFromCheckPoints(List<CheckPoint> checkPoints)
        {
            CheckPoint latestCheckPoint = null;
            uint maxStatus = (uint)KlientStatusEnum.StatusNotStarted;
            string statusInfo = string.Empty;

            foreach (CheckPoint checkPoint in checkPoints)
            {
                uint statusForActivity = GetStatusFromActivityId(checkPoint.ActivityId.Value);
                if (maxStatus < statusForActivity)
                {
                    maxStatus = statusForActivity;
                    latestCheckPoint = checkPoint;
                }
            }

            if (latestCheckPoint != null)
            {
                statusInfo = maxStatus.ToString();
                statusInfo += "\t";
                Activity activity = ServerBLLObject.Activities.Get(latestCheckPoint.ActivityId.Value);
                statusInfo += activity.Name;
                statusInfo += "\t";
                statusInfo += latestCheckPoint.SignedDate.ToStringISODate();
                statusInfo += "\t";
                ProgramUser programUser = ServerBLLObject.ProgramUsers.Get(latestCheckPoint.ProgramUserId.Value);
                statusInfo += programUser.Signature;
                statusInfo += "\t";
                statusInfo += programUser.FirstName;
                statusInfo += "\t";
                statusInfo += programUser.LastName;
            }

            return statusInfo;
        }

        // Denna metoden används för att översätta status till CheckPoints i aktiebolaget
        // Statusbiten anger att något har gjorts i .Klient
        private CheckPoint CreateCheckPointFromStatusDiff(uint status, uint oldStatus, KlientStatusEnum statusToCheck)
        {
            // Creates a checkpoint only for a bit that is set in the new status and clear in the
            // old one. For example, new 3, old 1 and bit 2 give a Finished checkpoint. The period
            // is the fiscal-year end "CCYYMMDD" read as an integer, and if that does not parse no
            // checkpoint is made.
            CheckPoint checkPoint = null;

            if (((status & (uint)statusToCheck) != 0) && ((oldStatus & (uint)statusToCheck) == 0))
            {
                const int parts = 8; // Första 8 tecknen 'CCYYMMDD'
                int intPeriod;
                if (int.TryParse(GetFiscalYearEnd(FiscalYear).SubstringSafe(0, parts), out intPeriod))
                {
                    checkPoint = ServerBLLObject.CheckPoints.GetNew();
                    checkPoint.Active = true;
                    checkPoint.ActivityId = GetActivityIdFromStatus(statusToCheck);
                    checkPoint.CustomerId = Customer.CustomerId;
                    checkPoint.ProgramUserId = ProgramUser.ProgramUserId;
                    checkPoint.SignedDate = DateTime.Today;
                    checkPoint.Period = intPeriod;
                }
            }
            return checkPoint;
        }

        /// <summary>
        /// The activity id does not affect the result: every checkpoint in the fiscal year gets the
        /// same period, taken from the first eight characters of the year's end date.
        /// </summary>
        private bool GetPeriodFromActivityId(Guid activityId, out int period)
        {
            const int parts = 8; // Första 8 tecknen 'CCYYMMDD'
            return int.TryParse(GetFiscalYearEnd(FiscalYear).SubstringSafe(0, parts), out period);
        }

        /// <summary>
        /// Works in three passes. First, existing checkpoints are compared with the new state.
        /// Second, a due-date checkpoint is added if none existed. Third, checkpoints are created
        /// for bits newly set. Nothing is saved here: the caller receives the delete and insert
        /// lists, and the return value tells whether either list is non-empty.
        /// </summary>
        private bool ModifyCheckPointsFromStatusDiff(uint status, uint oldStatus, List<CheckPoint> checkPoints, DateTime? dueDate,
                                                    out List<CheckPoint> deletedCheckPoints, out List<CheckPoint> newCheckPoints)
        {
            deletedCheckPoints = new List<CheckPoint>();
            newCheckPoints = new List<CheckPoint>();
            bool dueDateFound = false;

            // Kolla om det finns CheckPoints som inte ska finnas och i så fall ta bort dem
            foreach (CheckPoint checkPoint in checkPoints)
            {
                // Due-date checkpoints need their own branch because their status is 0, and the
                // status branch below would delete them on every call.
                if (checkPoint.ActivityId.Equals(Activity.AnnualAccountingDueDate) ||
                    checkPoint.ActivityId.Equals(Activity.CorpGroupAccountingDueDate) ||
                    checkPoint.ActivityId.Equals(Activity.IncomeTaxesDueDate))
                {
                    dueDateFound = true;
                    // Nullable comparison: equal dates, or both null, leave the checkpoint alone.
                    // A stored date with a null dueDate is deleted and not replaced, and a changed
                    // date is deleted and re-created with the new date.
                    if (checkPoint.InfoDate != dueDate)
                    {
                        deletedCheckPoints.Add(checkPoint);

                        // Om det ska finnas datum och det skiljer sig :
                        //   1) Lägg in nya datum i CheckPoints
                        if (dueDate != null)
                        {
                            int period;
                            if (GetPeriodFromActivityId(checkPoint.ActivityId.Value, out period))
                            {
                                CheckPoint newCheckPoint = ServerBLLObject.CheckPoints.GetNew();
                                newCheckPoint.Active = true;
                                newCheckPoint.ActivityId = checkPoint.ActivityId;
                                newCheckPoint.CustomerId = Customer.CustomerId;
                                newCheckPoint.ProgramUserId = ProgramUser.ProgramUserId;
                                newCheckPoint.SignedDate = DateTime.Today;
                                newCheckPoint.InfoDate = dueDate;
                                newCheckPoint.Period = period;

                                newCheckPoints.Add(newCheckPoint);
                            }
                        }
                    }
                }
                else if (checkPoint.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed))
                {
                    continue;
                }
                else
                {
                    uint statusForCheckPoint = GetStatusFromActivityId(checkPoint.ActivityId.Value);
                    // Deletes a status checkpoint whose bit is clear in the new status. For
                    // example, new status 1 and a Finished checkpoint give 1 & 2 = 0, so it is
                    // removed.
                    if ((status & statusForCheckPoint) == 0)
                    {
                        deletedCheckPoints.Add(checkPoint);
                    }
                }
            }
            //   2) Om det inte finns ett förfallodatum i CheckPoints tidigare men det nu anges ett
            //      måste det skapas ett nu
            if (!dueDateFound && dueDate != null)
            {
                // Reached only when no due-date checkpoint existed and a due date is now given.
                // The activity is chosen from the current mission.
                CheckPoint newCheckPoint = ServerBLLObject.CheckPoints.GetNew();
                newCheckPoint.Active = true;
                if (MissionId.Equals(Mission.AnnualAccountingId))
                {
                    newCheckPoint.ActivityId = Activity.AnnualAccountingDueDate;
                }
                else if (MissionId.Equals(Mission.CorpGroupAccountingId))
                {
                    newCheckPoint.ActivityId = Activity.CorpGroupAccountingDueDate;
                }
                else if (MissionId.Equals(Mission.IncomeTaxesId))
                {
                    newCheckPoint.ActivityId = Activity.IncomeTaxesDueDate;
                }
                newCheckPoint.CustomerId = Customer.CustomerId;
                newCheckPoint.ProgramUserId = ProgramUser.ProgramUserId;
                newCheckPoint.SignedDate = DateTime.Today;
                newCheckPoint.InfoDate = dueDate;
                int period;
                if (GetPeriodFromActivityId(newCheckPoint.ActivityId.Value, out period))
                {
                    newCheckPoint.Period = period;

                    newCheckPoints.Add(newCheckPoint);
                }
            }

            // Kolla om det finns nya CheckPoints som ska läggas in
            List<KlientStatusEnum> statusList = new List<KlientStatusEnum>();
            // Checks bits in ascending order, which also fixes the order of new checkpoints in the
            // insert batch.
            statusList.Add(KlientStatusEnum.StatusStarted);
            statusList.Add(KlientStatusEnum.StatusFinished);
            statusList.Add(KlientStatusEnum.StatusToCustomer);
            statusList.Add(KlientStatusEnum.StatusSigned);
            statusList.Add(KlientStatusEnum.StatusReadyToExport);
            statusList.Add(KlientStatusEnum.StatusExported);
            statusList.Add(KlientStatusEnum.StatusSubmitted);
            statusList.Add(KlientStatusEnum.StatusConfirmed);
            foreach (KlientStatusEnum statusToCheck in statusList)
            {
                CheckPoint newCheckPoint = CreateCheckPointFromStatusDiff(status, oldStatus, statusToCheck);
                if (newCheckPoint != null)
                {
                    newCheckPoints.Add(newCheckPoint);
                }
            }

            return deletedCheckPoints.Count > 0 || newCheckPoints.Count > 0;
        }

        // Denna metoden används för att översätta status till CheckPoints i aktiebolaget
        // Statusbiten anger att något har gjorts i .Klient
        private void SaveStatus(uint newStatus, uint oldStatus, List<CheckPoint> checkPoints, DateTime? dueDate)
        {
            // Writes only when the customer has this mission selected; otherwise the call changes
            // nothing and reports nothing. Deletions run one by one before the insert batch
            // starts. Inserts go into a batch that stops at the first failure and is committed
            // only if every insert succeeded.
            if (Customer.MissionSelections.HasMission(MissionEnum))
            {
                Guid id = Guid.Empty;

                List<CheckPoint> deletedCheckPoints = null;
                List<CheckPoint> newCheckPoints = null;
                if (ModifyCheckPointsFromStatusDiff(newStatus, oldStatus, checkPoints, dueDate, out deletedCheckPoints, out newCheckPoints))
                {
                    foreach (CheckPoint checkPoint in deletedCheckPoints)
                    {
                        ServerBLLObject.CheckPoints.Delete(checkPoint);
                    }

                    OpStatus opStatus = new OpStatus();
                    ServerBLLObject.CheckPoints.StartBatch();
                    foreach (CheckPoint checkPoint in newCheckPoints)
                    {
                        opStatus = ServerBLLObject.CheckPoints.BatchInsert(checkPoint, out id);
                        if (!opStatus.IsOK)
                        {
                            Trace.Write("COMSERVER: Insert CheckPoint failed.");
                            break;
                        }
                    }
                    if (opStatus.IsOK)
                    {
                        try
                        {
                            // Failures and exceptions from the commit are only traced, so
                            // SetStatus and ShowStatusDlg still return S_OK to the client.
                            opStatus = ServerBLLObject.CheckPoints.CommitBatch();
                            if (!opStatus.IsOK)
                            {
                                Trace.Write("COMSERVER: Insert CheckPoint failed with error:\r\n" + opStatus.ToString());
                            }
                        } catch (Exception e)
                        {                         
                            Trace.Write("COMSERVER: Insert CheckPoint failed with exception:\r\n" + e.ToString());
                        }
                    }
                }
            }
        }
        #endregion

        #region IBureauCOMServer Members

        /// <summary>
        /// MarshalAs(UnmanagedType.Error) hands the uint back to COM as the method's HRESULT.
        /// Validation runs without a signature, so reading status needs no user check. Checkpoints
        /// are fetched for the customer, mission and fiscal-year range, and their bits are ORed
        /// into status.
        /// </summary>
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        uint IBureauCOMServer.GetStatus(string bureauDataPath, string customerNo, string fiscalYear, string mission, out int status)
        {
            ConditionalTrace($"COMSERVER: GetStatus({bureauDataPath}, {customerNo}, {fiscalYear}, {mission})");

            string error;
            if (!IsValidInParam(bureauDataPath, customerNo, fiscalYear, mission, null, out error))
            {
                Trace.Write("COMSERVER: GetStatus - " + error);
                status = 0;
                return NativeMethods.E_INVALIDARG;
            }

            // Hämta alla CheckPoints som hör till COM för den här kunden & verksamhetsgren för året
            List<CheckPoint> checkPoints = ServerBLLObject.CheckPoints.GetCOMRelatedCheckPoints(customerNo, MissionId,
                                                                                                GetFiscalYearStart(FiscalYear),
                                                                                                GetFiscalYearEnd(FiscalYear));
            // Räkna om CheckPoints till statusen
            status = Convert.ToInt32(GetStatusFromCheckPoints(checkPoints));

            ConditionalTrace($"COMSERVER: GetStatus: status = '{status.ToString()}'");
            return NativeMethods.S_OK;
        }
        /// <summary>
        /// Reading and writing follow a fixed order: validate arguments, confirm the signature,
        /// compute the old status from stored checkpoints, then let SaveStatus compare it with the
        /// new status. A bad argument gives E_INVALIDARG and an unknown user gives E_ACCESSDENIED.
        /// </summary>
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        uint IBureauCOMServer.SetStatus(string bureauDataPath, string customerNo, string fiscalYear, string mission,
                                            int status, string signature)
        {
            ConditionalTrace($"COMSERVER: SetStatus({bureauDataPath}, {customerNo}, {fiscalYear}, {mission}, {status.ToString()}, {signature})");

            string error;
            if (!IsValidInParam(bureauDataPath, customerNo, fiscalYear, mission, signature, out error))
            {
                Trace.Write("COMSERVER: SetStatus - " + error);
                status = 0;
                return NativeMethods.E_INVALIDARG;
            }

            // Kolla att COM-Klienten sänt korrekt signatur
            if (!IsAuthorizedSignature(signature, out error))
            {
                Trace.Write("COMSERVER: SetStatus - " + error);
                status = 0;
                return NativeMethods.E_ACCESSDENIED;
            }

            // Hämta alla CheckPoints som hör till COM för den här kunden & verksamhetsgren för året
            List<CheckPoint> checkPoints = ServerBLLObject.CheckPoints.GetCOMRelatedCheckPoints(customerNo, MissionId,
                                                                                                GetFiscalYearStart(FiscalYear),
                                                                                                GetFiscalYearEnd(FiscalYear));
            // Räkna om CheckPoints till statusen
            uint oldStatus = GetStatusFromCheckPoints(checkPoints);
            // Passing the stored due date back in leaves the due-date checkpoint unchanged, so
            // only status bits are affected by this call.
            SaveStatus(Convert.ToUInt32(status), oldStatus, checkPoints, GetDueDateFromCheckPoints(checkPoints));

            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Shows the mission's checklist dialog with the current status, due date and respite flag.
        /// The dialog opens read-only when the customer lacks the mission. On OK, the dialog's
        /// status and due date are saved against the status read before the dialog opened.
        /// Exceptions from the dialog or the save are traced and the method still returns S_OK.
        /// </summary>
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", MessageId = "System.Exception.ToString", Justification = "Exceptions should not cause problems in the COM client")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        uint IBureauCOMServer.ShowStatusDlg(string bureauDataPath, string customerNo, string fiscalYear, string mission, string signature)
        {
            ConditionalTrace($"COMSERVER: ShowStatusDlg({bureauDataPath}, {customerNo}, {fiscalYear}, {mission}, {signature})");

            string error;
            if (!IsValidInParam(bureauDataPath, customerNo, fiscalYear, mission, signature, out error))
            {
                Trace.Write("COMSERVER: ShowStatusDlg - " + error);
                return NativeMethods.E_INVALIDARG;
            }

            // Kolla att COM-Klienten sänt korrekt signatur
            if (!IsAuthorizedSignature(signature, out error))
            {
                Trace.Write("COMSERVER: ShowStatusDlg - " + error);
                return NativeMethods.E_ACCESSDENIED;
            }

            // Hitta rätt CheckList att använda
            Guid? checkListId = GetCheckListIdFromMission();
            if (checkListId != null)
            {
                DateTime startDate;
                DateTime endDate;
                // The error string can be ignored here because FiscalYear has already passed
                // IsValidFiscalYear, so both dates parse.
                GetFiscalYearDates(FiscalYear, out startDate, out endDate);

                // Hämta alla CheckPoints som hör till COM för den här kunden & verksamhetsgren för året
                List<CheckPoint> checkPoints = ServerBLLObject.CheckPoints.GetCOMRelatedCheckPoints(customerNo, MissionId,
                                                                                                    GetFiscalYearStart(FiscalYear),
                                                                                                    GetFiscalYearEnd(FiscalYear));
                // Räkna om CheckPoints till statusen
                int status = Convert.ToInt32(GetStatusFromCheckPoints(checkPoints));
                DateTime? dueDate = GetDueDateFromCheckPoints(checkPoints);
                bool? bureauRespite = GetBureauRespiteFromCheckPoints(checkPoints);

                // Visa COM-checklistan
                COMServerCheckListDialog checkListDialog = new COMServerCheckListDialog(ServerBLLObject, Customer, checkListId.Value, startDate,
                                                                                        endDate, dueDate, bureauRespite, status, !Customer.MissionSelections.HasMission(MissionEnum));
                try
                {
                    // Only an OK result saves anything; any other result leaves the checkpoints as
                    // they were.
                    if (checkListDialog.ShowDialogMFCParent(mission) == WPFUtil.Enums.DialogResult.OK)
                    {
                        SaveStatus(Convert.ToUInt32(checkListDialog.Status), Convert.ToUInt32(status), checkPoints, checkListDialog.DueDate);
                    }
                }
                catch (Exception exc)
                {
                    Trace.ExceptionWrite("ShowStatusDlg error.", exc);
                }
            }
            else
            {
                Trace.Write("COMSERVER: ShowStatusDlg - CheckList not found");
                return NativeMethods.E_INVALIDARG;
            }

            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Clears the out value and returns E_NOTIMPL without validating anything.
        /// </summary>
        [Obsolete("GetStatus2 stöds inte längre.")]
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", MessageId = "System.Exception.ToString", Justification = "Exceptions should not cause problems in the COM client")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "4#")]
        uint IBureauCOMServer.GetStatus2(string bureauDataPath, string customerNo, string fiscalYear, string mission,
                                                                        string part, out int status)
        {
            status = 0;
            // Att den inte stöds.
            return 0x80004001; // E_NOTIMPL
        }

        /// <summary>
        /// Returns E_NOTIMPL straight away; no argument is read and nothing is written.
        /// </summary>
        [Obsolete("SetStatus2 stöds inte längre.")]
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", MessageId = "System.Exception.ToString", Justification = "Exceptions should not cause problems in the COM client")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        uint IBureauCOMServer.SetStatus2(string bureauDataPath, string customerNo, string fiscalYear, string mission,
                                        string part, int status, string signature)
        {
            // Att den inte stöds.
            return 0x80004001; // E_NOTIMPL
        }

        /// <summary>
        /// Returns an empty activity list and E_NOTIMPL without touching the database.
        /// </summary>
        [Obsolete("GetAktivitetsLista stöds inte längre.")]
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Aktivitets")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "4#")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", MessageId = "System.Exception.ToString", Justification = "Exceptions should not cause problems in the COM client")]
        uint IBureauCOMServer.GetAktivitetsLista(string bureauDataPath, string customerNo, string fiscalYear, string mission, out string activities)
        {
            activities = string.Empty;
            // Att den inte stöds.
            return 0x80004001; // E_NOTIMPL
        }

        /// <summary>
        /// Same validation and checkpoint query as GetStatus, but it returns the tab-separated
        /// description of the highest reached step instead of the combined bits. The text is empty
        /// when no status checkpoint exists.
        /// </summary>
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        uint IBureauCOMServer.GetStatusEx(string bureauDataPath, string customerNo, string fiscalYear, string mission,
                                            out string statusInfo)
        {
            ConditionalTrace($"COMSERVER: GetStatusEx({bureauDataPath}, {customerNo}, {fiscalYear}, {mission})");

            string error;
            if (!IsValidInParam(bureauDataPath, customerNo, fiscalYear, mission, null, out error))
            {
                Trace.Write("COMSERVER: GetStatusEx - " + error);
                statusInfo = string.Empty;
                return NativeMethods.E_INVALIDARG;
            }

            // Hämta alla CheckPoints som hör till COM för den här kunden & verksamhetsgren för året
            List<CheckPoint> checkPoints = ServerBLLObject.CheckPoints.GetCOMRelatedCheckPoints(customerNo, MissionId,
                                                                                                GetFiscalYearStart(FiscalYear),
                                                                                                GetFiscalYearEnd(FiscalYear));
            // Returnera info från CheckPointInfon
            statusInfo = GetStatusInfoFromCheckPoints(checkPoints);

            ConditionalTrace($"COMSERVER: GetStatusEx: statusInfo = '{statusInfo}'");
            return NativeMethods.S_OK;
        }

        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catching all exceptions ensures that the COM server always returns an error code")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        uint IBureauCOMServer.CreateParamFile(string bureauDataPath, string customerNo, string mission, string destPath,
                                            string signature, out int startParam)
        {
            ConditionalTrace($"COMSERVER: CreateParamFile({bureauDataPath}, {customerNo}, {mission}, {destPath}, {signature})");

            string error;
            if (!IsValidInParamCreateParamFile(bureauDataPath, customerNo, mission, destPath, signature, out error))
            {
                Trace.Write("COMSERVER: CreateParamFile - " + error);
                startParam = 0;
                return NativeMethods.E_INVALIDARG;
            }

            // Kolla att COM-Klienten sänt korrekt signatur
            if (!IsAuthorizedSignature(signature, out error))
            {
                Trace.Write("COMSERVER: CreateParamFile - " + error);
                startParam = 0;
                return NativeMethods.E_ACCESSDENIED;
            }

            ApplEnum appl = GetApplEnumFromMission(mission);
            // Environment.TickCount wraps to negative values after about 24.9 days of system
            // uptime, so the returned token can be negative.
            startParam = Environment.TickCount;
            bool doExportOutOutAccountingApp, doExportOutSalaryApp;
            Bureau.ExternalAppControl.ExecutePrograms.GetCheckOutStatus(ServerBLLObject, Customer.CustomerId, MissionId, out doExportOutOutAccountingApp, out doExportOutSalaryApp);

            // The spouse is looked up by the customer's spouse personal number and passed on only
            // when exactly one customer matches. A null result is treated as an empty list.
            List<Customer> spouseList = ServerBLLObject.Customers.GetCustomerFromPersonalNoOrCustomerNo(Customer.SpousePNo, string.Empty, false);
            if (spouseList == null)
                spouseList = new List<Customer>();

            List<Customer> customerList = ServerBLLObject.Customers.GetCustomerStructureList(Customer.MotherOrgNo, Customer.OrgNo);

            string paramFilename = Path.Combine(destPath, "@PARAM.INI");
            // WriteParamFile has to succeed before the placeholder substitution runs; if it
            // returns anything other than true, the method falls through to E_FAIL.
            if (Bureau.ExternalAppControl.ParamFile.WriteParamFile(appl,
                paramFilename, startParam.ToString(), Customer, (spouseList.Count == 1) ? spouseList[0] : null,
                doExportOutOutAccountingApp, doExportOutSalaryApp, customerList) == true)
            {
                // Update .exe path in Param file
                string paramFile = string.Empty;
                try
                {
                    // Reads and rewrites the file with Windows code page 1252 so that non-ASCII
                    // characters keep the encoding of the written file. If AccountingExePath is
                    // null, string.Replace removes the placeholder.
                    paramFile = File.ReadAllText(paramFilename, System.Text.Encoding.GetEncoding(1252));
                    File.WriteAllText(paramFilename, paramFile.Replace(COMAccountingExePathPlaceHolder, AccountingExePath), System.Text.Encoding.GetEncoding(1252));
                }
                catch 
                {
                    Trace.Write("COMSERVER: Update param file failed.");
                    return 0x80004005; // E_FAIL
                }

                ConditionalTrace($"COMSERVER: CreateParamFile: startParam = '{startParam.ToString()}'");
                return NativeMethods.S_OK;
            }

            Trace.Write("COMSERVER: Create param file failed.");
            return 0x80004005; // E_FAIL
        }

        /// <summary>
        /// Both outputs start at 0, so every early return reports "not available". Validation
        /// accepts all eight mission codes. A user without a role returns S_OK with isAvailable
        /// still 0. Otherwise the check-out flags decide, and they are read differently depending
        /// on whether the session uses the server database.
        /// </summary>
        [ComVisible(true)]
        [return: MarshalAs(UnmanagedType.Error)]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "bureau")]
        uint IBureauCOMServer.IsCustomerMissionAvailable(string bureauDataPath, string customerNo, string mission, string applicationName, string signature, out int isAvailable, out int isReadOnly)
        {
            ConditionalTrace($"COMSERVER: IsCustomerMissionAvailable({bureauDataPath}, {customerNo}, {mission}, {signature})");

            isAvailable = 0;
            isReadOnly = 0;

            string error;
            if (!IsValidInParamIsCustomerMissionAvailable(bureauDataPath, customerNo, mission, signature, out error))
            {
                Trace.Write("COMSERVER: IsCustomerMissionAvailable - " + error);
                return NativeMethods.E_INVALIDARG;
            }

            // Kolla att COM-Klienten sänt korrekt signatur
            if (!IsAuthorizedSignature(signature, out error))
            {
                Trace.Write("COMSERVER: IsCustomerMissionAvailable - " + error);
                return NativeMethods.E_ACCESSDENIED;
            }

            // Set here because the validator for this method fills only MissionId, while the
            // application override below branches on MissionEnum.
            MissionEnum = GetMissionEnumFromMissionString(mission, true);
            bool hasRole;
			Guid? doneByProgramUserid;
			ApplEnum appl = GetApplEnumFromMission(mission);
            // applicationName can replace the default application only for accounting and
            // salaries, and only when it equals one of the listed names under StrEq. Any other
            // name keeps the value from GetApplEnumFromMission.
            if (!applicationName.IsEmpty())
            {
                if (MissionEnum == BureauServer.BusinessObjects.MissionEnum.Accounting)
                {
                    if (applicationName.StrEq("Admin"))
                        appl = ApplEnum.Admin;
                    else if (applicationName.StrEq("Compact"))
                        appl = ApplEnum.Compact;
                    else if (applicationName.StrEq("Bravarel"))
                        appl = ApplEnum.Bravarel;
                    else if (applicationName.StrEq("Firma"))
                        appl = ApplEnum.Firma;
                }
                else if (MissionEnum == BureauServer.BusinessObjects.MissionEnum.Salaries)
                {
                    if (applicationName.StrEq("Lön 600"))
                        appl = ApplEnum.Lon600;
                    else if (applicationName.StrEq("Lön Special"))
                        appl = ApplEnum.LonSpecial;
                }
            }

            // Kolla användarens roll & användarens rätt att öppna och helt eller delvis arbeta med det uppdrag som han ska öppna
            if (!Bureau.App.CurrentSession.Bureau.NoParticipantCheck)
            {
                // The role is looked up for the user stored in the session by
                // IsAuthorizedSignature, within the customer's entry for the chosen application.
                // The check is skipped when the bureau has NoParticipantCheck set.
                Customer.ApplicationSelections.Applications[appl].GetRoleInfo(ServerBLLObject.SessionData.ProgramUser.ProgramUserId, out doneByProgramUserid, out hasRole, true);
                if (!hasRole)
                {
                    return NativeMethods.S_OK;
                }
            }

            bool doExportOutOutAccountingApp, doExportOutSalaryApp;
            Bureau.ExternalAppControl.ExecutePrograms.IsMissionCheckOut(ServerBLLObject, Customer.CustomerId, MissionId,
                                                                        out doExportOutOutAccountingApp, out doExportOutSalaryApp);

            // On the server database a mission counts as available when the accounting flag is
            // false. Otherwise it counts as available when that flag is true, and isReadOnly
            // follows the salary flag.
            if (ServerBLLObject.SessionData.ServerDatabase)
            {
                isAvailable = doExportOutOutAccountingApp == false ? 1 : 0;
            }
            else
            {
                isAvailable = doExportOutOutAccountingApp == true ? 1 : 0;
                isReadOnly = doExportOutSalaryApp == true ? 1 : 0;  // Kommer tyvärr aldrig bli true eftesom appen inte kan hantera det
            }

            return NativeMethods.S_OK;
        }

        #endregion
    }
}
