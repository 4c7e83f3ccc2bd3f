/*
 * Answers customer access and role questions, builds per-customer mission and application
 * selection objects, and creates missing fiscal years. Most public and internal members forward to
 * _dataAccess with a new CommonParams built from this manager. GetMissionPropertiesDS makes a
 * CustomerMissionSelections and calls GetMissionInfoHelperDS once per mission kind to fill the
 * matching info object. It then syncs paired variants of the same task. GetApplicationPropertiesDS
 * does the same for application slots through GetApplicationInfoHelperDS.
 * CheckAndCreateFiscalYears and HasRestrictedAccessToCustomer build SQL text here and read it
 * through GetDataRows and GetDataRow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;
using BureauServer.BusinessObjects;
using BureauServer.DAL;
using Util;
using Util.DataTypeExtension;

using Trace = Util.Diagnostics.Trace;

namespace BureauServer
{
    public partial class ServerBLL
    {
        public partial class CustomerDataManager : BLLBase
        {
            internal bool IsProgramUserResponsibleOrParticipant(Guid programUserId, bool ignoreParticipants)
            {
                // The answer comes wholly from the data layer; ignoreParticipants is passed
                // through unchanged.
                return _dataAccess.IsProgramUserResponsibleOrParticipant(new CommonParams(this), programUserId, ignoreParticipants);
            }

            internal bool IsProgramUserResponsibleOrParticipantInAnyTaskNoticedCompany(Guid programUserId, bool ignoreParticipants)
            {
                return _dataAccess.IsProgramUserResponsibleOrParticipantInAnyTaskNoticedCompany(new CommonParams(this), programUserId, ignoreParticipants);
            }

            public bool IsProgramUserResponsible(Guid programUserId)
            {
                return _dataAccess.IsProgramUserResponsible(new CommonParams(this), programUserId);
            }

            public ListOfCustomers GetCustomersWithMission(string customerNo, MissionEnum missionEnum, ApplEnum applEnum)
            {
                // The search is limited to the bureau of the current session, so
                // SessionData.Bureau must be set before this is called.
                return _dataAccess.GetCustomersWithMission(
                    new CommonParams(this), ServerBLLObject.SessionData.Bureau.BureauId, customerNo, missionEnum, applEnum);
            }

            /// <summary>
            /// Fills missionInfo from the entities whose MissionId equals the id mapped from
            /// missionCode. If the code has no entry in MissionIdFromEnumDictionary, or no entity
            /// matches, missionInfo is left as it was created.
            /// </summary>
            private void GetMissionInfoHelperDS(IEnumerable<CustomerMission> entityList, MissionEnum missionCode, CustomerMissionSelections.CustomerMissionInfo missionInfo)
            {
                // The guard checks MissionList, not entityList; when MissionList is null every
                // mission kind stays empty.
                if (MissionList == null)
                {
                    return;
                }

                try
                {
                    Guid missionId;
                    if (ServerBLL.MissionIdFromEnumDictionary.TryGetValue(missionCode, out missionId))
                    {
                        // There is no break, so if several entities match, the later ones
                        // overwrite the id, flag and description, and their participants are
                        // appended as well.
                        foreach (CustomerMission entity in entityList)
                        {
                            if (entity.MissionId.Equals(missionId))
                            {
                                missionInfo.CustomerMissionId = entity.CustomerMissionId;
                                missionInfo.HasMission = true;
                                missionInfo.IncludeInCheckLists = entity.IncludeInCheckLists;
                                missionInfo.Description = entity.Description;

                                if (entity.Roles != null)
                                {
                                    // Roles are taken in signature order, so participants are
                                    // added alphabetically by signature. If there are several
                                    // Responsible roles, the last one in that order is kept.
                                    foreach (Role role in entity.Roles.OrderBy(r => r.FixDataSetProgramUser.Signature).ToList())
                                    {
                                        if (role.RoleType == ProgramUser.RoleTypeEnum.Responsible)
                                        {
                                            missionInfo.Responsible = new CustomerMissionSelections.RoleInfo(
                                                role.RoleId,
                                                role.FixDataSetProgramUser.ProgramUserId,
                                                role.FixDataSetProgramUser.Signature,
                                                role.FixDataSetProgramUser.OnlineUserGuid,
                                                role.RoleType);
                                        }
                                        if (role.RoleType == ProgramUser.RoleTypeEnum.Participant)
                                        {
                                            missionInfo.Participants.Add(
                                                new CustomerMissionSelections.RoleInfo(
                                                role.RoleId,
                                                role.FixDataSetProgramUser.ProgramUserId,
                                                role.FixDataSetProgramUser.Signature,
                                                role.FixDataSetProgramUser.OnlineUserGuid,
                                                role.RoleType));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Alerts and then rethrows, so the caller still sees the failure.
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                    throw ex;
                }
            }

            /// <summary>
            /// Returns null for a null list. Otherwise it returns a selection object in which each
            /// listed mission kind has been looked up in entityList; kinds not found keep their
            /// default state.
            /// </summary>
            private CustomerMissionSelections GetMissionPropertiesDS(List<CustomerMission> entityList, Customer customer)
            {
                try
                {   
                    if (entityList == null)
                    {
                        return null;
                    }

                    CustomerMissionSelections objectToReturn = new CustomerMissionSelections(customer);
                    GetMissionInfoHelperDS(entityList, MissionEnum.Accounting, objectToReturn.Accounting);
                    GetMissionInfoHelperDS(entityList, MissionEnum.Salaries, objectToReturn.Salaries);
                    GetMissionInfoHelperDS(entityList, MissionEnum.VATAndEmploymentTaxes, objectToReturn.VATAndEmploymentTaxes);
                    GetMissionInfoHelperDS(entityList, MissionEnum.AnnualAccounting, objectToReturn.AnnualAccounting);
                    GetMissionInfoHelperDS(entityList, MissionEnum.CorpGroupAccounting, objectToReturn.CorpGroupAccounting);
                    GetMissionInfoHelperDS(entityList, MissionEnum.Auditing, objectToReturn.Auditing);
                    GetMissionInfoHelperDS(entityList, MissionEnum.IncomeTaxes, objectToReturn.IncomeTaxes);
                    GetMissionInfoHelperDS(entityList, MissionEnum.StatementOfIncome, objectToReturn.StatementOfIncome);
                    GetMissionInfoHelperDS(entityList, MissionEnum.ContractInsurance, objectToReturn.ContractInsurance);
                    // Nödvändigt för att synkronisera mellan varianter för samma uppgift.
                    if (objectToReturn.StatementOfIncome.HasMission != objectToReturn.ContractInsurance.HasMission)
                    {
                        // When exactly one variant has the mission, that variant is the source.
                        // For example, StatementOfIncome true and ContractInsurance false copies
                        // the common info from income into insurance. When both agree, nothing is
                        // copied.
                        if (objectToReturn.StatementOfIncome.HasMission)
                        {
                            CustomerMissionSelections.CopyCommonMissionInfo(objectToReturn.StatementOfIncome, objectToReturn.ContractInsurance);
                        }
                        else
                        {
                            CustomerMissionSelections.CopyCommonMissionInfo(objectToReturn.ContractInsurance, objectToReturn.StatementOfIncome);
                        }
                    }
                    // These two are filled only after the first pair is synced, so the sync below
                    // sees just their own lookup results.
                    GetMissionInfoHelperDS(entityList, MissionEnum.StatementOfRevenue, objectToReturn.StatementOfRevenue);
                    GetMissionInfoHelperDS(entityList, MissionEnum.StatementOfInterest, objectToReturn.StatementOfInterest);
                    // Nödvändigt för att synkronisera mellan varianter för samma uppgift.
                    if (objectToReturn.StatementOfRevenue.HasMission != objectToReturn.StatementOfInterest.HasMission)
                    {
                        // Same rule as above: StatementOfInterest true and StatementOfRevenue
                        // false copies from interest into revenue.
                        if (objectToReturn.StatementOfRevenue.HasMission)
                        {
                            CustomerMissionSelections.CopyCommonMissionInfo(objectToReturn.StatementOfRevenue, objectToReturn.StatementOfInterest);
                        }
                        else
                        {
                            CustomerMissionSelections.CopyCommonMissionInfo(objectToReturn.StatementOfInterest, objectToReturn.StatementOfRevenue);
                        }
                    }
                    // Filled last. It has no paired variant, so no sync follows.
                    GetMissionInfoHelperDS(entityList, MissionEnum.DividendLimitSmallCompany, objectToReturn.DividendLimitSmallCompany);

                    return objectToReturn;
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                    throw ex;
                }
            }

            /// <summary>
            /// Fills applicationInfo from the first entity whose Application equals application.
            /// The break stops the search there, so any later duplicate entries are ignored.
            /// </summary>
            private void GetApplicationInfoHelperDS(ref List<CustomerApplication> entityList, ApplEnum application, CustomerApplicationSelections.CustomerApplicationInfo applicationInfo)
            {
                try
                {
                    foreach (CustomerApplication entity in entityList)
                    {
                        if (entity.Application.Equals(application))
                        {
                            applicationInfo.UsesApplication = true;
                            applicationInfo.Application = entity.Application;
                            applicationInfo.CustomerApplicationId = entity.CustomerApplicationId;
                            // Program users are appended in signature order after any entries the
                            // info object already holds.
                            foreach (CustomerApplicationProgramUser customerApplicationPU in entity.ProgramUsers
                                .OrderBy(capu => capu.FixDataSetProgramUser.Signature)
                                .ToList())
                            {
                                applicationInfo.ProgramUsers.Add(new CustomerApplicationSelections.CustomerApplicationProgramUserInfo(
                                    customerApplicationPU.CustomerApplicationProgramUserId, customerApplicationPU.FixDataSetProgramUser.ProgramUserId, 
                                    customerApplicationPU.FixDataSetProgramUser.Signature, customerApplicationPU.FixDataSetProgramUser.OnlineUserGuid));
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                    throw ex;

                }
            }
            /// <summary>
            /// Skapar ett temporärt objekt med properties för kundens applikationsinformation.
            /// Detta är för att underlätta sökningar och manipulationer i dessa properties.
            /// </summary>
            /// <param name="entityList">Lista med alla applikationer kunden använder.</param>
            /// <param name="customer">Det kundobjekt som applikationsobjektet ska "göras" från.</param>
            /// <returns>Ett objekt med properties för kundens applikationsinformation.</returns>
            private CustomerApplicationSelections GetApplicationPropertiesDS(List<CustomerApplication> entityList, Customer customer)
            {
                try
                {
                    if (entityList == null)
                    {
                        return null;
                    }
                    // The constructor decides which application slots exist for this customer. The
                    // loop below only fills them in.
                    CustomerApplicationSelections objectToReturn = new CustomerApplicationSelections(customer);
                    foreach (CustomerApplicationSelections.CustomerApplicationInfo applicationInfo in objectToReturn.Applications)
                    {
                        // Slots set to ApplEnum.Unknown are skipped and keep their defaults.
                        if (applicationInfo.Application != ApplEnum.Unknown)
                        {
                            GetApplicationInfoHelperDS(ref entityList, applicationInfo.Application, applicationInfo);
                        }
                    }
                    return objectToReturn;
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                    throw ex;
                }
            }

            /// <summary>
            /// För varje Customer som saknar FiscalYear senare än dagens datum skapa sådana räkenskapsår.
            /// De skapade räkenskapsåren kommer att starta dagen efter kundens senaste och hålla 12 (gregoriska) månader
            /// </summary>
            /// <returns>true om lyckat, annars false.</returns>
            public bool CheckAndCreateFiscalYears()
            {
                try
                {
                    // Each pass selects the customers without a future fiscal year and inserts at
                    // most one following year for each. The loop repeats until a pass inserts
                    // nothing.
                    while (true)
                    {
                        List<CustomerIdAndLastFiscalYearEndDate> customers = new List<CustomerIdAndLastFiscalYearEndDate>();
                        // Returns each customer that has no fiscal year with StartDate after the
                        // current time. LastFiscalYearEndDate is that customer's greatest EndDate,
                        // or NULL when it has no fiscal years at all.
                        string sql =
@"SELECT C.CustomerId, 
(SELECT TOP 1 FY.EndDate FROM FiscalYears AS FY 
  WHERE FY.CustomerId = C.CustomerId 
  ORDER BY FY.EndDate DESC) AS LastFiscalYearEndDate 
FROM Customers AS C 
WHERE NOT EXISTS ( 
  SELECT NULL FROM FiscalYears AS FY2 
" +
$"  WHERE FY2.StartDate > {DateTime.Now.ToStringSQL()} \n" +
@"  AND FY2.CustomerId = C.CustomerId) 
";

                        // The first delegate sizes the list to the reported row count. The second
                        // creates one object per row, adds it to customers and hands it back to
                        // receive the row.
                        GetDataRows("CustomerIdAndLastFiscalYearEndDates", sql,
                            delegate(int noOfMainEntriesToAllocate)
                            {
                                customers.Capacity = noOfMainEntriesToAllocate;
                            },
                            delegate(string tableName)
                            {
                                CustomerIdAndLastFiscalYearEndDate customer = new CustomerIdAndLastFiscalYearEndDate();
                                customers.Add(customer);
                                return customer;
                            });

                        // skapa och spara skarpa objekt för varje räkenskapsår som ska skapas
                        if (customers.Count() > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (CustomerIdAndLastFiscalYearEndDate c in customers)
                            {
                                // A customer with no fiscal years is only traced and never given
                                // one, so it alone never causes another pass.
                                if (c.LastFiscalYearEndDate.HasValue)
                                {
                                    // A year is added only when the last end date is the last day
                                    // of its month, tested by checking that the next day is in
                                    // another month. An end on 31 December gives a new year from 1
                                    // January to 31 December. An end on 30 June gives 1 July to 30
                                    // June. An end on 15 June is skipped.
                                    if (c.LastFiscalYearEndDate.Value.Month != c.LastFiscalYearEndDate.Value.AddDays(1).Month)
                                    {
                                        // senaste räkenskapsåret slutar vid ett månadsskifte, skapa nästa
                                        sb.AppendLine(
                                            string.Format(
                                                "INSERT INTO FiscalYears (FiscalYearId, CustomerId, StartDate, EndDate) VALUES ({0}, {1}, {2}, {3})",
                                                Guid.NewGuid().ToStringSQL(), c.CustomerId.ToStringSQL(),
                                                c.LastFiscalYearEndDate.Value.AddDays(1).ToStringSQL(),
                                                c.LastFiscalYearEndDate.Value.AddDays(1).AddYears(1).AddDays(-1).ToStringSQL()));
                                    }
                                }
                                else
                                {
                                    Trace.Write(
                                        string.Format("Kund med id '{0}' saknar räkenskapsår.", c.CustomerId));
                                }
                            }
                            // Repeats only if something was inserted. A new year that still starts
                            // before now is found again on the next pass, so a customer far behind
                            // gains one year per pass until a year starts in the future.
                            if (sb.Length > 0)
                            {
                                ServerBLL.ExecuteSQL(ServerBLLObject.SessionData.SqlConnection, sb.ToString());
                                // Upprepa tills alla kunder har ett räkenskapsår som startar efter dagens datum.
                                continue;
                            }

                        }

                        // Reached when no row needed an insert, including when the query found no
                        // customers at all.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one from the insert batch, is traced and reported as
                    // false instead of being thrown.
                    Trace.ExceptionWrite("CheckAndCreateFiscalYears failed, fiscal years already created by another user?", ex);
                    return false;
                }
            }

            /// <summary>
            /// Returns true when the person is linked to no customer. It also returns true when the
            /// program user reaches one of that person's customers as the customer's responsible
            /// user, through a mission role, or as a user of a customer application. Errors return
            /// false.
            /// </summary>
            public bool HasRestrictedAccessToCustomer(Guid programUserId, Guid personId)
            {
                try
                {
                    string strPU = programUserId.ToString();
                    string strP = personId.ToString();
                    string sql = string.Format(
@"SELECT TOP 1 1 FROM CustomerPersons AS CP " +
 @"WHERE CP.PersonId = {0}",
strP.ToStringSQL());

                    // The query selects a constant, so only whether a row is found matters; the
                    // template merely receives it.
                    object customerPersonTemplate = new CustomerPerson();

                    // Kolla så att personen efterfrågas kopplad till minst en kund,
                    // om inte tillåt åtkomst
                    if (!GetDataRow("CustomerPersons", sql, ref customerPersonTemplate))
                        return true;

                    // Three checks joined by UNION: a single row from any of them grants access.
                    // Each placeholder pair takes the same user id and person id.
                    sql = string.Format(
@"SELECT TOP 1 1 FROM Customers AS C 
INNER JOIN CustomerPersons AS CP
ON CP.CustomerId = C.CustomerId
WHERE ResponsibleProgramUserId IS NOT NULL 
AND ResponsibleProgramUserId = {0} 
AND CP.PersonId = {1}
UNION 
SELECT TOP 1 1 FROM Customers AS C 
INNER JOIN CustomerMissions AS CM 
ON C.CustomerId = CM.CustomerId 
INNER JOIN Roles AS R 
ON CM.CustomerMissionId = R.CustomerMissionId 
INNER JOIN ProgramUsers AS PU 
ON R.ProgramUserId = PU.ProgramUserId 
INNER JOIN CustomerPersons AS CP
ON CP.CustomerId = C.CustomerId
WHERE PU.ProgramUserId = {2}
AND CP.PersonId = {3}
UNION 
SELECT TOP 1 1 FROM Customers AS C 
INNER JOIN CustomerApplications AS CA 
ON C.CustomerId = CA.CustomerId 
INNER JOIN CustomerApplicationProgramUsers AS CAPU 
ON CA.CustomerApplicationId = CAPU.CustomerApplicationId 
INNER JOIN ProgramUsers AS PU 
ON CAPU.ProgramUserId = PU.ProgramUserId 
INNER JOIN CustomerPersons AS CP
ON CP.CustomerId = C.CustomerId
WHERE PU.ProgramUserId = {4} 
AND CP.PersonId = {5} ",
   strPU.ToStringSQL(), strP.ToStringSQL(), strPU.ToStringSQL(), strP.ToStringSQL(), strPU.ToStringSQL(), strP.ToStringSQL());

                    object CustomerTemplate = new Customer();
                    return GetDataRow("Customers", sql, ref CustomerTemplate);
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                    // On error access is denied, not granted.
                    return false;
                }
            }

            internal OpStatus UpdateRespiteInfo(Guid customerId, Customer.RespiteTypeEnum respiteType, Customer.RSVMediaEnum rsvMedia)
            {
                return _dataAccess.UpdateRespiteInfo(new CommonParams(this), customerId, respiteType, rsvMedia);
            }

            public OpStatus UpdateLatestRekoYear(Customer customer, int rekoYear)
            {
                // The database is written first. The in-memory customer changes only when the
                // write succeeds.
                OpStatus status = UpdateLatestRekoYear(customer.CustomerId, rekoYear);
                if (status.IsOK)
                {
                    // The object's year is only ever raised. If it already holds a later year than
                    // rekoYear, it keeps that year even though the database call was made.
                    if (customer.LatestRekoYear < rekoYear)
                    {
                        customer.LatestRekoYear = rekoYear;
                    }
                }
                return status;
            }

            public OpStatus UpdateLatestRekoYear(Guid customerId, int rekoYear)
            {
                return _dataAccess.UpdateLatestRekoYear(new CommonParams(this), customerId, rekoYear, false);
            }


            /// <summary>
            /// The settings are marked dirty before the database update, so the mark stays set even
            /// when the update returns false.
            /// </summary>
            public bool UpdateTaskNotice(Guid customerId, bool newValue, Customer.TaskNoticeEnum taskNotice)
            {
                // Markera inställningar att de ska hämtas en gång.
                ServerBLLObject.Galbemex_BureauAppSettings.SetTaskNoticeDirty();

                return _dataAccess.UpdateTaskNotice(new CommonParams(this), customerId, newValue, taskNotice);
            }

        } // Klass CustomerDataManager.
    } // Sluter klass ServerBLL
} // Sluter namnrymd BureauServer
