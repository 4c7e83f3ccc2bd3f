/*
 * Reads and changes rows of the CheckPoints table, each tied to a customer, an activity and an
 * integer Period, for a single bureau or customer. Period carries three encodings told apart by
 * size: a bare year below 10000, a year and month between 10000 and 1000000, and a year, month and
 * day above 1000000. Most methods build a SQL string, run it through the inherited GetDataInt,
 * GetDataRow or GetDataRows helpers, and collect the rows in new objects. Inserts go through a
 * batch list: StartBatch opens it, BatchInsertCheckPoint fills it, and CommitBatch writes it.
 * Every try block passes a failure to HandleDataAccessException and then rethrows it.
 */
namespace BureauServer.DAL
{
    using BureauServer.BusinessObjects;
    using System;
    using System.Collections.Generic;
    using Util;
    using Util.DataTypeExtension;

    /// <summary>
    /// Holds the pending insert batch as its only instance state, so one instance should not feed
    /// two batches at the same time.
    /// </summary>
    public class CheckPointDataAccess : DataAccessBase, ICheckPointDataAccess
    {
        /// <summary>
        /// Null until StartBatch runs or the first BatchInsertCheckPoint call opens it; reset to a
        /// new empty list after each successful CommitBatch.
        /// </summary>
        private List<BusinessObject> NewCheckPoints { get; set; }

        /// <summary>
        /// Earliest year found in CheckPoints across year-style and date-style periods; accounting
        /// (year and month) periods are left out here.
        /// </summary>
        public int GetMinYearRegisteredForYearPeriod(CommonParams commonParams)
        {
            try
            {
                // ISNULL turns an empty table slice into 0, which the next check replaces with the
                // current year.
                string query = "SELECT ISNULL(MIN(Period), 0) FROM CheckPoints WHERE Period < 10000";
                int? minYearRegisteredYearPeriods = GetDataInt(commonParams.SqlConnection, "CheckPoints", query);
                // Falling back to today's year means the result never lies after the current year.
                // For example, if there are no year periods but the earliest date period is
                // 20180630, the result is min(current year, 2018) = 2018.
                if (minYearRegisteredYearPeriods == 0)
                {
                    minYearRegisteredYearPeriods = DateTime.Today.Year;
                }

                // Date periods have eight digits, so Period > 1000000 selects only them, and
                // dividing by 10000 keeps the year: 20180630 / 10000 = 2018.
                query = "SELECT ISNULL(MIN(Period), 0) FROM CheckPoints WHERE Period > 1000000";
                int? minYearRegisteredDatePeriods = GetDataInt(commonParams.SqlConnection, "CheckPoints", query);
                if (minYearRegisteredDatePeriods == 0)
                {
                    minYearRegisteredDatePeriods = DateTime.Today.Year;
                }
                else
                {
                    minYearRegisteredDatePeriods = minYearRegisteredDatePeriods / 10000;
                }

                // Takes the smaller of the two candidate years; when both groups are empty, both
                // are the current year.
                int result = minYearRegisteredYearPeriods.Value < minYearRegisteredDatePeriods.Value ? minYearRegisteredYearPeriods.Value : minYearRegisteredDatePeriods.Value;

                return result;
            }
            catch (Exception ex)
            {
                // Logs or wraps the failure through the shared handler and then rethrows, so
                // callers still receive the exception.
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Mirror of the minimum lookup using MAX, so the result is the latest year and never
        /// earlier than the current year. The variable names keep the min prefix even though they
        /// hold maxima.
        /// </summary>
        public int GetMaxYearRegisteredForYearPeriod(CommonParams commonParams)
        {
            try
            {
                string query = "SELECT ISNULL(MAX(Period), 0) FROM CheckPoints WHERE Period < 10000";
                int? minYearRegisteredYearPeriods = GetDataInt(commonParams.SqlConnection, "CheckPoints", query);
                if (minYearRegisteredYearPeriods == 0)
                {
                    minYearRegisteredYearPeriods = DateTime.Today.Year;
                }

                // A latest date period such as 20241231 becomes 2024 through the integer division
                // below.
                query = "SELECT ISNULL(MAX(Period), 0) FROM CheckPoints WHERE Period > 1000000";
                int? minYearRegisteredDatePeriods = GetDataInt(commonParams.SqlConnection, "CheckPoints", query);
                if (minYearRegisteredDatePeriods == 0)
                {
                    minYearRegisteredDatePeriods = DateTime.Today.Year;
                }
                else
                {
                    minYearRegisteredDatePeriods = minYearRegisteredDatePeriods / 10000;
                }

                // Takes the larger of the two candidates; a group with no rows contributes the
                // current year.
                int result = minYearRegisteredYearPeriods.Value > minYearRegisteredDatePeriods.Value ? minYearRegisteredYearPeriods.Value : minYearRegisteredDatePeriods.Value;

                return result;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Earliest year among year-and-month periods (six digits, strictly between 10000 and
        /// 1000000); with no such rows, the current year is returned.
        /// </summary>
        public int GetMinYearRegisteredForAccountingPeriod(CommonParams commonParams)
        {
            try
            {
                string query = "SELECT ISNULL(MIN(Period), 0) FROM CheckPoints WHERE Period > 10000 AND Period < 1000000";
                int? minYearRegisteredAccountingPeriods = GetDataInt(commonParams.SqlConnection, "CheckPoints", query);
                if (minYearRegisteredAccountingPeriods == 0)
                {
                    minYearRegisteredAccountingPeriods = DateTime.Today.Year;
                }
                else
                {
                    // Dividing by 100 drops the month: 202303 / 100 = 2023.
                    minYearRegisteredAccountingPeriods = minYearRegisteredAccountingPeriods / 100;
                }

                return minYearRegisteredAccountingPeriods.Value;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Latest year among year-and-month periods, for example 202412 / 100 = 2024; with none,
        /// the current year.
        /// </summary>
        public int GetMaxYearRegisteredForAccountingPeriod(CommonParams commonParams)
        {
            try
            {
                string query = "SELECT ISNULL(MAX(Period), 0) FROM CheckPoints WHERE Period > 10000 AND Period < 1000000";
                int? minYearRegisteredAccountingPeriods = GetDataInt(commonParams.SqlConnection, "CheckPoints", query);
                if (minYearRegisteredAccountingPeriods == 0)
                {
                    minYearRegisteredAccountingPeriods = DateTime.Today.Year;
                }
                else
                {
                    minYearRegisteredAccountingPeriods = minYearRegisteredAccountingPeriods / 100;
                }

                return minYearRegisteredAccountingPeriods.Value;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the single checkpoint for one customer, activity and period, or returns null.
        /// Because period is a short, only values up to 32767 can be passed, which covers the
        /// year-style periods below 10000.
        /// </summary>
        public CheckPoint GetCheckPoint(CommonParams commonParams, Guid customerId, Guid activityId, short period)
        {
            try
            {
                string selection =
                  "SELECT * FROM CheckPoints \n" +
                  string.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL()) +
                  string.Format("AND ActivityId = {0} \n", activityId.ToStringSQL()) +
                  string.Format("AND Period = {0} \n", period);

                // GetDataRow takes the target by ref as an object, so the instance is created up
                // front and cast back after the call.
                object data = new CheckPoint();
                // A false return means no row matched; the method then returns null instead of an
                // empty CheckPoint.
                if (!GetDataRow(commonParams.SqlConnection, "CheckPoints", selection, ref data))
                {//No CheckPoint found
                    return null;
                }

                return data as CheckPoint;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns all checkpoints of one customer, optionally limited to one mission through the
        /// activity's MissionId, ordered by activity and then period.
        /// </summary>
        public List<CheckPoint> GetCheckPoints(CommonParams commonParams, Guid customerId, Guid missionId)
        {
            try
            {
                List<CheckPoint> checkPoints = new List<CheckPoint>();
                string selection =
                  "SELECT CP.* FROM CheckPoints AS CP \n" +
                  "LEFT OUTER JOIN Activities AS A ON A.ActivityId = CP.ActivityId \n" +
                  "WHERE \n" +
                  string.Format("CP.CustomerId = {0} \n", customerId.ToStringSQL());
                  // Guid.Empty means no mission filter. Once the filter is added, the left join
                  // behaves like an inner join, because rows without a matching activity have a
                  // null MissionId and fail the comparison.
                  if (!missionId.Equals(Guid.Empty))
                  {
                      selection += string.Format("AND A.MissionId = {0} \n", missionId.ToStringSQL());
                  }
                  selection += "ORDER BY CP.ActivityId, CP.Period \n";

                // The first delegate presizes the list with the row count GetDataRows reports. The
                // second is called once per row and adds a new CheckPoint to the list before
                // returning it, so the list holds the very objects GetDataRows works on.
                GetDataRows(commonParams.SqlConnection, "CheckPoints", selection,
                    delegate(int noOfMainEntriesToAllocate) { checkPoints.Capacity = noOfMainEntriesToAllocate; },
                    delegate(string table) { CheckPoint newEntry = new CheckPoint(); checkPoints.Add(newEntry); return newEntry; });

                return checkPoints;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns a customer's date-style checkpoints (eight-digit periods, Period &gt;=
        /// 10000000), leaving out any whose day matches one of excludePeriods. A null
        /// excludePeriods throws in the foreach.
        /// </summary>
        public List<CheckPoint> GetCheckPointsForCustomerAndFiscalYear(CommonParams commonParams, Guid customerId, List<DateTime> excludePeriods)
        {
            try
            {
                List<CheckPoint> checkPoints = new List<CheckPoint>();

                string excludePeriodsString = string.Empty;
                // Encodes each DateTime as yyyymmdd to match Period, so a date in June 2023 on the
                // 30th becomes (2023*100+6)*100+30 = 20230630. The values are joined with commas.
                foreach (DateTime dt in excludePeriods)
                {
                    if (!excludePeriodsString.IsEmpty()) excludePeriodsString += ",";
                    excludePeriodsString += ((((dt.Year * 100) + dt.Month) * 100) + dt.Day).ToString();
                }

                string selection =
                  string.Format("SELECT * FROM CheckPoints WHERE Period >= 10000000 AND CustomerId = {0}", customerId.ToStringSQL());
                // The NOT IN clause is added only when there is something to exclude, because an
                // empty NOT IN () list would not be valid SQL.
                if (!excludePeriodsString.IsEmpty()) selection += string.Format(" AND Period NOT IN ({0})", excludePeriodsString);

                GetDataRows(commonParams.SqlConnection, "CheckPoints", selection,
                    delegate(int noOfMainEntriesToAllocate) { checkPoints.Capacity = noOfMainEntriesToAllocate; },
                    delegate(string table) { CheckPoint newEntry = new CheckPoint(); checkPoints.Add(newEntry); return newEntry; });

                return checkPoints;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the respite-claimed checkpoints of the current bureau for one income year,
        /// limited to customers whose RSVMedia is PaperForm when onPaper is true and SRU otherwise.
        /// </summary>
        public List<CheckPoint> GetCheckPointsRespiteClaimed(CommonParams commonParams, int incomeYear, bool onPaper)
        {
            try
            {
                List<CheckPoint> checkPoints = new List<CheckPoint>();
                string selection =
                  "SELECT CP.* FROM CheckPoints AS CP \n" +
                  "LEFT OUTER JOIN Customers AS C ON C.CustomerId = CP.CustomerId \n" +
                  "WHERE \n" +
                  string.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                  string.Format("AND (CP.Period / 10000) = {0} \n", incomeYear) +
                  string.Format("AND C.RSVMedia = {0} \n", onPaper ? (int)Customer.RSVMediaEnum.PaperForm : (int)Customer.RSVMediaEnum.SRU) +
                  string.Format("AND CP.ActivityId = {0} \n", Activity.IncomeTaxesRespiteClaimed.ToStringSQL());

                GetDataRows(commonParams.SqlConnection, "CheckPoints", selection,
                    delegate(int noOfMainEntriesToAllocate) { checkPoints.Capacity = noOfMainEntriesToAllocate; },
                    delegate(string table) { CheckPoint newEntry = new CheckPoint(); checkPoints.Add(newEntry); return newEntry; });

                return checkPoints;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns income-taxes-submitted checkpoints for one income year and medium, but only for
        /// customers that also have a respite-claimed checkpoint whose period falls in the same
        /// income year.
        /// </summary>
        public List<CheckPoint> GetCheckPointsRespiteClaimedIncomeTaxesSubmitted(CommonParams commonParams, int incomeYear, bool onPaper)
        {
            try
            {
                List<CheckPoint> checkPoints = new List<CheckPoint>();
                string selection =
                  "SELECT CP.* FROM CheckPoints AS CP \n" +
                  "LEFT OUTER JOIN Customers AS C ON C.CustomerId = CP.CustomerId \n" +
                  "WHERE \n" +
                  string.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                  string.Format("AND (CP.Period / 10000) = {0} \n", incomeYear) +
                  string.Format("AND CP.ActivityId = {0} \n", Activity.IncomeTaxesSubmitted.ToStringSQL()) +
                  string.Format("AND C.RSVMedia = {0} \n", onPaper ? (int)Customer.RSVMediaEnum.PaperForm : (int)Customer.RSVMediaEnum.SRU) +
                  "AND EXISTS( \n" +
                  " SELECT NULL FROM CheckPoints AS CP2 \n" +
                  " WHERE \n" +
                  " CP2.CustomerId = CP.CustomerId \n" +
                  string.Format("AND (CP2.Period / 10000) = {0} \n", incomeYear) +
                  string.Format("AND CP2.ActivityId = {0} \n", Activity.IncomeTaxesRespiteClaimed.ToStringSQL()) +
                  ") \n";

                GetDataRows(commonParams.SqlConnection, "CheckPoints", selection,
                    delegate(int noOfMainEntriesToAllocate) { checkPoints.Capacity = noOfMainEntriesToAllocate; },
                    delegate(string table) { CheckPoint newEntry = new CheckPoint(); checkPoints.Add(newEntry); return newEntry; });

                return checkPoints;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Counts customer fiscal years ending between fromDate and toDate (inclusive) for the
        /// bureau. From these it reports how many use electronic signature as respite type, how
        /// many use paper forms, and how many have a submitted income tax checkpoint on the fiscal
        /// year's end date.
        /// </summary>
        public void GetIncomeTaxSubmitStatistics(CommonParams commonParams, DateTime fromDate, DateTime toDate, out int count, out int forms, out int eSign, out int sumitted)
        {
            // The out values are zeroed first because the loop below adds to them.
            count = 0;
            forms = 0;
            eSign = 0;
            sumitted = 0;

            try
            {
                List<IncomeTaxSubmitStatisticsData> customerStatistics = new List<IncomeTaxSubmitStatisticsData>();

                // For each matching fiscal year, the Submitted column is 1 when a submitted
                // checkpoint exists whose period equals the fiscal year end encoded as yyyymmdd,
                // and 0 otherwise. A fiscal year ending on the 31st of December 2023 is looked up
                // as 20231231.
                string query =
                    string.Format("SELECT C.RespiteType, C.RSVMedia, ISNULL((SELECT 1 FROM CheckPoints WHERE CustomerId = C.CustomerId AND Period = (datepart(yy, FY.EndDate) * 100 + datepart(MM, FY.EndDate)) * 100 + datepart(dd, FY.EndDate)  AND ActivityId = {2}), 0) AS Submitted \n", (fromDate.Year * 100 + fromDate.Month) * 100 + fromDate.Day, (toDate.Year * 100 + toDate.Month) * 100 + toDate.Day, Activity.IncomeTaxesSubmitted.ToStringSQL()) +
                    "FROM Customers AS C \n" +
                    "JOIN FiscalYears AS FY ON C.CustomerId = FY.CustomerId WHERE \n" +
                    string.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                    string.Format("AND CustomerType NOT IN ({0}, {1}) \n", (int)Customer.CustomerTypeEnum.EnskildFirma, (int)Customer.CustomerTypeEnum.Privatperson) +
                    string.Format("AND {0} <= FY.EndDate AND FY.EndDate < {1} \n", fromDate.ToStringSQL(), toDate.AddDays(1).ToStringSQL()) +
                    string.Format("AND ((C.CustomerStatus = {0} AND EXISTS (SELECT NULL FROM CustomerMissions WHERE CustomerId = C.CustomerId AND MissionId = {1})) OR EXISTS (SELECT NULL FROM CheckPoints WHERE CustomerId = C.CustomerId AND Period >= {2} AND Period <= {3}  AND ActivityId = {4}))", (int)Customer.CustomerStatusEnum.Active, Mission.IncomeTaxesId.ToStringSQL(), (fromDate.Year * 100 + fromDate.Month) * 100 + fromDate.Day, (toDate.Year * 100 + toDate.Month) * 100 + toDate.Day, Activity.IncomeTaxesSubmitted.ToStringSQL());

                GetDataRows(commonParams.SqlConnection, "CheckPoints", query,
                    delegate(int noOfMainEntriesToAllocate) { customerStatistics.Capacity = noOfMainEntriesToAllocate; },
                    delegate(string table) { IncomeTaxSubmitStatisticsData newEntry = new IncomeTaxSubmitStatisticsData(); customerStatistics.Add(newEntry); return newEntry; });

                // Each row is one fiscal year, so a customer with two fiscal years ending in the
                // range counts twice.
                count = customerStatistics.Count;

                foreach (IncomeTaxSubmitStatisticsData currentCustomer in customerStatistics)
                {
                    eSign += (currentCustomer.RespiteType == (int)Customer.RespiteTypeEnum.ElectronicSignature) ? 1 : 0;
                    forms += (currentCustomer.RSVMedia == (int)Customer.RSVMediaEnum.PaperForm) ? 1 : 0;
                    // Submitted is 0 or 1 per row, so the sum is the number of fiscal years with a
                    // matching submitted checkpoint.
                    sumitted += currentCustomer.Submitted;
                }
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds one SQL-formatted activity id to the comma-separated list used for an IN clause.
        /// </summary>
        private string AddActivityIdToSelection(string selection, Guid activityId)
        {
            return selection.AppendToResult(string.Format("{0}", activityId.ToStringSQL()), ",");
        }

        /// <summary>
        /// Returns a customer's checkpoints for the fixed activity set of one of three missions
        /// (annual accounting, corporate group accounting or income taxes), within a period range,
        /// ordered by the activities' SortKey.
        /// </summary>
        public List<CheckPoint> GetCOMRelatedCheckPoints(CommonParams commonParams, string customerNo, Guid missionId, string startDate, string endDate)
        {
            try
            {
                List<CheckPoint> checkPoints = new List<CheckPoint>();
                string activityIDs = string.Empty;
                string periodPart = string.Empty;
                // Each supported mission adds its own activities to the IN list; the period range
                // clause is built the same way in all three branches.
                if (missionId == Mission.AnnualAccountingId)
                {
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.AnnualAccountingDueDate);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.AnnualAccountingStarted);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.AnnualAccountingFinished);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.AnnualAccountingToCustomer);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.AnnualAccountingSigned);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.AnnualAccountingSubmitted);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.AnnualAccountingConfirmed);
                    // startDate and endDate are strings passed through ToStringSQL and compared
                    // directly to Period, so they must hold values in the same encoding as the
                    // stored periods.
                    periodPart = string.Format("AND CP.Period >= {0} AND CP.Period <= {1} \n", startDate.ToStringSQL(), endDate.ToStringSQL());
                }
                else if (missionId == Mission.CorpGroupAccountingId)
                {
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.CorpGroupAccountingDueDate);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.CorpGroupAccountingStarted);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.CorpGroupAccountingFinished);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.CorpGroupAccountingToCustomer);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.CorpGroupAccountingSigned);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.CorpGroupAccountingSubmitted);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.CorpGroupAccountingConfirmed);
                    periodPart = string.Format("AND CP.Period >= {0} AND CP.Period <= {1} \n", startDate.ToStringSQL(), endDate.ToStringSQL());
                }
                else if (missionId == Mission.IncomeTaxesId)
                {
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesDueDate);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesRespiteClaimed);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesStarted);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesFinished);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesToCustomer);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesSigned);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesReadyToExport);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesExported);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesSubmitted);
                    activityIDs = AddActivityIdToSelection(activityIDs, Activity.IncomeTaxesConfirmed);
                    periodPart = string.Format("AND CP.Period >= {0} AND CP.Period <= {1} \n", startDate.ToStringSQL(), endDate.ToStringSQL());
                }

                // Any other mission leaves the list empty; the query is then skipped and an empty
                // list returned, which also avoids sending an empty IN () to the database.
                if (!activityIDs.IsEmpty())
                {
                    string selection =
                      "SELECT CP.* FROM CheckPoints AS CP \n" +
                      "LEFT OUTER JOIN Customers AS C ON CP.CustomerId = C.CustomerId \n" +
                      "LEFT OUTER JOIN Activities AS A ON CP.ActivityId = A.ActivityId \n" +
                      "WHERE \n" +
                      string.Format("C.CustomerNo = {0} \n", customerNo.ToStringSQL()) +
                      string.Format("AND CP.ActivityId IN ({0}) \n", activityIDs) +
                      periodPart +
                      "ORDER BY A.SortKey \n";

                    GetDataRows(commonParams.SqlConnection, "CheckPoints", selection,
                    delegate(int noOfMainEntriesToAllocate) { checkPoints.Capacity = noOfMainEntriesToAllocate; },
                    delegate(string table) { CheckPoint newEntry = new CheckPoint(); checkPoints.Add(newEntry); return newEntry; });
                }

                return checkPoints;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the current bureau's checkpoints for any chosen mix of the accounting, salaries
        /// and VAT-and-employment-taxes missions, each with its own period, ordered by customer,
        /// mission and activity.
        /// </summary>
        public List<CheckPoint> GetAccountingCheckPoints(CommonParams commonParams, bool accounting, bool salaries, bool vatAndEmploymentTaxes, int accountingPeriod, int salaryPeriod, int vatAndEmploymentTaxesPeriod)
        {
            try
            {
                List<CheckPoint> checkPoints = new List<CheckPoint>();
                string selection =
                  "SELECT CP.* FROM CheckPoints AS CP \n" +
                  "LEFT OUTER JOIN Customers AS C ON C.CustomerId = CP.CustomerId \n" +
                  "LEFT OUTER JOIN Activities AS A ON A.ActivityId = CP.ActivityId \n" +
                  "WHERE \n" +
                  string.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL());

                // Starting the group with 1=0 lets every optional condition begin with OR. With no
                // flag set, the group stays false and the result is empty.
                selection += "AND (1=0 \n";
                // SQL evaluates AND before OR, so each appended line forms its own
                // mission-and-period pair. With accounting and salaries set, this reads (1=0 OR
                // mission=Accounting AND Period=p1 OR mission=Salaries AND Period=p2).
                if (accounting) selection += string.Format("OR A.MissionId = {0} AND CP.Period = {1} \n", Mission.AccountingId.ToStringSQL(), accountingPeriod.ToString());
                if (salaries) selection += string.Format("OR A.MissionId = {0} AND CP.Period = {1} \n", Mission.SalariesId.ToStringSQL(), salaryPeriod.ToString());
                if (vatAndEmploymentTaxes) selection += string.Format("OR A.MissionId = {0} AND CP.Period = {1} \n", Mission.VATAndEmploymentTaxesId.ToStringSQL(), vatAndEmploymentTaxesPeriod.ToString());
                selection += ") \n";

                selection += "ORDER BY CP.CustomerId, A.MissionId, CP.ActivityId \n";

                GetDataRows(commonParams.SqlConnection, "CheckPoints", selection,
                delegate(int noOfMainEntriesToAllocate) { checkPoints.Capacity = noOfMainEntriesToAllocate; },
                delegate(string table) { CheckPoint newEntry = new CheckPoint(); checkPoints.Add(newEntry); return newEntry; });

                return checkPoints;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the current bureau's checkpoints for the chosen year-bound missions in two
        /// groups: income taxes, annual accounting, corporate group accounting and auditing are
        /// filtered by the integer period range fromDatePeriod to toDatePeriod, and the
        /// statement-style missions by year periods between the two dates' years.
        /// </summary>
        public List<CheckPoint> GetCheckPointsWithYearPeriodMissions(CommonParams commonParams, bool includeInactive, DateTime fromDate, DateTime toDate, int fromDatePeriod, int toDatePeriod, bool annualAccounting, bool corpGroupAccounting, bool auditing, bool incomeTaxes, bool statementOfIncome, bool contractInsurance, bool statementOfRevenue, bool statementOfInterest, bool dividendLimitSmallCompany, bool reko)
        {
            try
            {
                List<CheckPoint> checkPoints = new List<CheckPoint>();
                string selection =
                  "SELECT CP.* FROM CheckPoints AS CP \n" +
                  "LEFT OUTER JOIN Customers AS C ON CP.CustomerId = C.CustomerId \n" +
                  "LEFT OUTER JOIN Activities AS A ON CP.ActivityId = A.ActivityId \n" +
                  "WHERE \n" +
                  string.Format("C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL());

                selection += "AND (1=0 \n";
                // The first group is opened only if one of its four missions is chosen, and it is
                // closed with the shared period range.
                if (incomeTaxes || annualAccounting || corpGroupAccounting || auditing)
                {
                    selection += "OR ((1=0 \n";
                    if (incomeTaxes) selection += string.Format("OR A.MissionId = {0} \n", Mission.IncomeTaxesId.ToStringSQL());
                    if (annualAccounting) selection += string.Format("OR A.MissionId = {0} \n", Mission.AnnualAccountingId.ToStringSQL());
                    if (corpGroupAccounting) selection += string.Format("OR A.MissionId = {0} \n", Mission.CorpGroupAccountingId.ToStringSQL());
                    if (auditing) selection += string.Format("OR A.MissionId = {0} \n", Mission.AuditingId.ToStringSQL());

                    selection += string.Format(") AND CP.Period >= {0} AND CP.Period <= {1}) \n", fromDatePeriod.ToString(), toDatePeriod.ToString());
                }

                // The second group also adds income taxes when that flag is set, so income tax
                // checkpoints with year periods in the year range match here as well.
                if (statementOfIncome || contractInsurance || statementOfRevenue || statementOfInterest || dividendLimitSmallCompany || reko)
                {
                    selection += "OR ((1=0 \n";
                    if (incomeTaxes) selection += string.Format("OR A.MissionId = {0} \n", Mission.IncomeTaxesId.ToStringSQL());
                    if (statementOfIncome) selection += string.Format("OR A.MissionId = {0} \n", Mission.StatementOfIncomeId.ToStringSQL());
                    if (contractInsurance) selection += string.Format("OR A.MissionId = {0} \n", Mission.ContractInsuranceId.ToStringSQL());
                    if (statementOfRevenue) selection += string.Format("OR A.MissionId = {0} \n", Mission.StatementOfRevenueId.ToStringSQL());
                    if (statementOfInterest) selection += string.Format("OR A.MissionId = {0} \n", Mission.StatementOfInterestId.ToStringSQL());
                    if (dividendLimitSmallCompany) selection += string.Format("OR A.MissionId = {0} \n", Mission.DividendLimitSmallCompanyId.ToStringSQL());
                    if (reko) selection += string.Format("OR A.MissionId = {0} \n", Mission.RekoId.ToStringSQL());

                    // CP.Period < 10000 limits this group to bare year periods, compared against
                    // fromDate.Year and toDate.Year.
                    selection += string.Format(") AND CP.Period < 10000 AND CP.Period >= {0} AND CP.Period <= {1}) \n", fromDate.Year.ToString(), toDate.Year.ToString());
                }

                // Closes the outer 1=0 group; with no mission flag set at all, the condition is
                // false and nothing is returned.
                selection += ") \n";

                selection += "ORDER BY CP.CustomerId, A.MissionId, A.ActivityId \n";

                GetDataRows(commonParams.SqlConnection, "CheckPoints", selection,
                delegate(int noOfMainEntriesToAllocate) { checkPoints.Capacity = noOfMainEntriesToAllocate; },
                delegate(string table) { CheckPoint newEntry = new CheckPoint(); checkPoints.Add(newEntry); return newEntry; });

                return checkPoints;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Distinct signed dates of income-taxes-exported checkpoints whose date periods fall
        /// between fromDate and toDate.
        /// </summary>
        public List<DateTime> GetIncomeTaxExportedDates(CommonParams commonParams, DateTime fromDate, DateTime toDate)
        {
            return GetSentDates(commonParams, fromDate, toDate, Activity.IncomeTaxesExported);
        }

        /// <summary>
        /// Distinct signed dates of respite-claimed checkpoints in one calendar year; the year y
        /// becomes the period range y0101 to y1231.
        /// </summary>
        public List<DateTime> GetRespiteExportedDates(CommonParams commonParams, int year)
        {
            return GetSentDates(commonParams, new DateTime(year, 1, 1), new DateTime(year, 12, 31), Activity.IncomeTaxesRespiteClaimed);
        }

        /// <summary>
        /// Returns each distinct SignedDate of one activity's checkpoints in the current bureau
        /// with a period between the yyyymmdd encodings of the two dates, sorted ascending. Rows
        /// without a signed date are left out.
        /// </summary>
        private List<DateTime> GetSentDates(CommonParams commonParams, DateTime fromDate, DateTime toDate, Guid activityGuid)
        {
            try
            {
                List<DateTime> signedDates = new List<DateTime>();
                string query =
                    string.Format("SELECT CP.SignedDate FROM CheckPoints AS CP LEFT OUTER JOIN Customers AS C ON C.CustomerId = CP.CustomerId \n") +
                    string.Format("WHERE CP.SignedDate IS NOT NULL AND CP.ActivityId = {0} AND CP.Period >= {1} AND CP.Period <= {2} AND C.BureauId = {3} \n", activityGuid.ToStringSQL(), (fromDate.Year * 100 + fromDate.Month) * 100 + fromDate.Day, (toDate.Year * 100 + toDate.Month) * 100 + toDate.Day, commonParams.BureauId.ToStringSQL()) +
                    string.Format("GROUP BY CP.SignedDate ORDER BY CP.SignedDate");
                // GetDataRows needs an object per row, so each date is read into a wrapper and
                // then copied into the plain list.
                List<SignedDateWrapper> tmpDateTimeStamps = new List<SignedDateWrapper>();

                GetDataRows(commonParams.SqlConnection, "CheckPoints", query,
                    delegate(int noOfMainEntriesToAllocate) { tmpDateTimeStamps.Capacity = noOfMainEntriesToAllocate; },
                    delegate(string table) { SignedDateWrapper newEntry = new SignedDateWrapper(); tmpDateTimeStamps.Add(newEntry); return newEntry; });

                foreach (SignedDateWrapper currentDateWrapper in tmpDateTimeStamps)
                {
                    signedDates.Add(currentDateWrapper.SignedDate);
                }

                return signedDates;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the checkpoint of one customer, activity and period, and reports an error status
        /// if more than one row was affected. The delete statement has already run when that status
        /// is produced.
        /// </summary>
        public OpStatus DeleteCheckPointByCustomerActivityAndPeriod(CommonParams commonParams, Guid customerId, Guid activityId, int period)
        {
            try
            {
                string selection =
                 "DELETE CheckPoints \n" +
                 string.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL()) +
                 string.Format("AND ActivityId = {0} \n", activityId.ToStringSQL()) +
                 string.Format("AND Period = {0} \n", period);

                // Zero affected rows is not treated as an error, so deleting a missing checkpoint
                // still returns the success message.
                if (ServerBLL.ExecuteSQL(commonParams.SqlConnection, selection) > 1)
                {
                    return new OpStatus(OpStatus.eErrorCode.Unknown, "Fel vid radering av klarmarkering, för många rader uppdaterade.");
                }

                return new OpStatus("Klarmarkering borttagen.");
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes all checkpoints of a customer; the affected row count is not checked, so zero
        /// rows is still reported as success.
        /// </summary>
        public OpStatus DeleteCheckPointsByCustomer(CommonParams commonParams, Guid customerId)
        {
            try
            {
                string selection =
                 "DELETE CheckPoints \n" +
                 string.Format("WHERE CustomerId = {0} \n", customerId.ToStringSQL());

                ServerBLL.ExecuteSQL(commonParams.SqlConnection, selection);

                return new OpStatus("Kontrollpunkter borttagna.");
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens a new empty batch, dropping any checkpoints queued before.
        /// </summary>
        public void StartBatch()
        {
            NewCheckPoints = new List<BusinessObject>();
        }

        /// <summary>
        /// Queues a checkpoint for the next CommitBatch, opening a batch first if none exists;
        /// nothing is written to the database here.
        /// </summary>
        public void BatchInsertCheckPoint(CheckPoint newCheckPoint)
        {
            if (NewCheckPoints == null) StartBatch();
            NewCheckPoints.Add(newCheckPoint);
        }

        /// <summary>
        /// Writes all queued checkpoints through the base CommitBatchInsert.
        /// </summary>
        public OpStatus CommitBatch(CommonParams commonParams)
        {
            OpStatus status = CommitBatchInsert(commonParams.SqlConnection, "CheckPoints", NewCheckPoints);
            // The batch is cleared only on success, so after a failure the same checkpoints stay
            // queued for another commit attempt.
            if (status.IsOK)
            {
                StartBatch();
            }
            return status;
        }

        /// <summary>
        /// Deletes one checkpoint by its id and returns whether the base Delete reported success.
        /// There is no try block here, so exceptions reach the caller without passing through
        /// HandleDataAccessException.
        /// </summary>
        public bool DeleteCheckPoint(CommonParams commonParams, Guid checkPointId)
        {
            string selection =
              "DELETE CheckPoints \n" +
              "WHERE \n" +
              string.Format("CheckPointId = {0} \n", checkPointId.ToStringSQL());

            OpStatus status = Delete(commonParams.SqlConnection, selection);

            return status.IsOK;
        }

        /// <summary>
        /// Writes the checkpoint back to its row, matched on CheckPointId. On success the status is
        /// replaced with a fixed message; a failing status is returned unchanged.
        /// </summary>
        public OpStatus UpdateCheckPoint(CommonParams commonParams, CheckPoint updatedCheckPoint)
        {
            OpStatus status = UpdateRecord(commonParams.SqlConnection, "CheckPoints", "CheckPointId", updatedCheckPoint);
            if (status.IsOK) status = new OpStatus("Post uppdaterades felfritt.");

            return status;
        }

        /// <summary>
        /// Removes the bureau's respite-claimed checkpoints that carry exactly the given signed
        /// timestamp and lie in the yyyymmdd period range. This is the counterpart to the dates
        /// GetRespiteExportedDates returns.
        /// </summary>
        public bool DeleteListOfRespiteCheckPoints(CommonParams commonParams, DateTime date, DateTime fromDate, DateTime toDate)
        {
            try
            {
                // ToStringSQLWithTime keeps the time part, so only checkpoints signed at that
                // exact timestamp match, not every checkpoint from that day.
                string selection = string.Format("DELETE CheckPoints FROM CheckPoints AS CP LEFT OUTER JOIN Customers AS C ON C.CustomerId = CP.CustomerId\nWHERE CP.SignedDate = {0} AND CP.ActivityId = {1} AND CP.Period >= {2} AND CP.Period <= {3} AND C.BureauId = {4} \n", date.ToStringSQLWithTime(), Activity.IncomeTaxesRespiteClaimed.ToStringSQL(), (fromDate.Year * 100 + fromDate.Month) * 100 + fromDate.Day, (toDate.Year * 100 + toDate.Month) * 100 + toDate.Day, commonParams.BureauId.ToStringSQL());
                ServerBLL.ExecuteSQL(commonParams.SqlConnection, selection);

                // Always returns true; failures surface only as rethrown exceptions.
                return true;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes, in one statement, the bureau's income-taxes-exported checkpoints with the given
        /// signed timestamp, together with each submitted checkpoint that shares customer and
        /// period with an exported checkpoint carrying that timestamp.
        /// </summary>
        public bool DeleteListOfIncomeTaxCheckPoints(CommonParams commonParams, DateTime date, DateTime fromDate, DateTime toDate)
        {
            try
            {
                string selection =
                   "DELETE CP FROM CheckPoints AS CP \n" +
                   "JOIN Customers AS C ON C.CustomerId = CP.CustomerId \n" +
                   "JOIN Activities AS A ON A.ActivityId = CP.ActivityId \n" +
                   string.Format("WHERE C.BureauId = {0} \n", commonParams.BureauId.ToStringSQL()) +
                   "AND (( \n" +
                   string.Format("CP.ActivityId = {0} \n", Activity.IncomeTaxesExported.ToStringSQL()) +
                   string.Format("AND CP.SignedDate = {0} \n", date.ToStringSQLWithTime()) +
                   string.Format("AND CP.Period >= {0} AND CP.Period <= {1} \n", (((fromDate.Year - 1) * 100 + fromDate.Month) * 100) + fromDate.Day, (((toDate.Year + 1) * 100 + toDate.Month) * 100) + toDate.Day) +
                   ") \n" +
                   "OR ( \n" +
                   string.Format("CP.ActivityId = {0} \n", Activity.IncomeTaxesSubmitted.ToStringSQL()) +
                   "AND EXISTS ( \n" +
                   "SELECT NULL FROM CheckPoints AS CP2 \n" +
                   "WHERE \n" +
                   "CP2.CustomerId = CP.CustomerId \n" +
                   "AND CP2.Period = CP.Period \n" +
                   string.Format("AND CP2.ActivityId = {0} \n", Activity.IncomeTaxesExported.ToStringSQL()) +
                   string.Format("AND CP2.SignedDate = {0} \n", date.ToStringSQLWithTime()) +
                   ") \n" +
                   ")) \n";

                ServerBLL.ExecuteSQL(commonParams.SqlConnection, selection);

                return true;
            }
            catch (Exception ex)
            {
                DataAccessBase.HandleDataAccessException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Row shape for the statistics query; the property names match the selected columns
        /// RespiteType, RSVMedia and Submitted.
        /// </summary>
        private class IncomeTaxSubmitStatisticsData
        {
            public int RespiteType { get; set; }
            public int RSVMedia { get; set; }
            public int Submitted { get; set; }
        }

        /// <summary>
        /// Row shape for the signed-date queries, matching the single selected SignedDate column.
        /// </summary>
        private class SignedDateWrapper
        {
            public DateTime SignedDate { get; set; }
        }
    }
}
