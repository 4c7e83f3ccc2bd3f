/*
 * Reads, counts, batches and deletes check points for customers and activities, with each call
 * scoped by CommonParams. Queries filter by customer, mission, period, income year or date range.
 * The batch trio inserts many rows, and only CommitBatch takes CommonParams and returns an
 * OpStatus.
 */
using System;
using System.Collections.Generic;
using BureauServer.BusinessObjects;

namespace BureauServer.DAL
{
	public interface ICheckPointDataAccess
	{
		/// <summary>
		/// The minimum and maximum registered years come as separate int calls for year-period and
		/// for accounting-period check points.
		/// </summary>
		int GetMinYearRegisteredForYearPeriod(CommonParams commonParams);

		int GetMaxYearRegisteredForYearPeriod(CommonParams commonParams);

		int GetMinYearRegisteredForAccountingPeriod(CommonParams commonParams);

		int GetMaxYearRegisteredForAccountingPeriod(CommonParams commonParams);

		List<CheckPoint> GetCheckPoints(CommonParams commonParams, Guid customerId, Guid missionId);

		List<CheckPoint> GetCheckPointsRespiteClaimed(CommonParams commonParams, int incomeYear, bool onPaper);

		List<CheckPoint> GetCheckPointsForCustomerAndFiscalYear(CommonParams commonParams, Guid customerId, List<DateTime> excludePeriods);

		List<CheckPoint> GetCheckPointsRespiteClaimedIncomeTaxesSubmitted(CommonParams commonParams, int incomeYear, bool onPaper);

		/// <summary>
		/// Returns four counts through out parameters rather than a result object, all for the
		/// fromDate to toDate range.
		/// </summary>
		void GetIncomeTaxSubmitStatistics(CommonParams commonParams, DateTime fromDate, DateTime toDate, out int count, out int forms, out int eSign, out int sumitted);

		List<CheckPoint> GetCOMRelatedCheckPoints(CommonParams commonParams, string customerNo, Guid missionId, string startDate, string endDate);

		/// <summary>
		/// Each bool picks one of three mission kinds and is paired with its own int period
		/// argument.
		/// </summary>
		List<CheckPoint> GetAccountingCheckPoints(CommonParams commonParams, bool accounting, bool salaries, bool vatAndEmploymentTaxes, int accountingPeriod, int salaryPeriod, int vatAndEmploymentTaxesPeriod);

		/// <summary>
		/// One bool for each year-period mission kind, matching the MissionEnum members from
		/// AnnualAccounting onward except Analysis. Both DateTime bounds and int period bounds are
		/// passed.
		/// </summary>
		List<CheckPoint> GetCheckPointsWithYearPeriodMissions(CommonParams commonParams, bool includeInactive, DateTime fromDate, DateTime toDate, int fromDatePeriod, int toDatePeriod, bool annualAccounting, bool corpGroupAccounting, bool auditing, bool incomeTaxes, bool statementOfIncome, bool contractInsurance, bool statementOfRevenue, bool statementOfInterest, bool dividendLimitSmallCompany, bool reko);

		List<DateTime> GetIncomeTaxExportedDates(CommonParams commonParams, DateTime fromDate, DateTime toDate);

		List<DateTime> GetRespiteExportedDates(CommonParams commonParams, int year);

		OpStatus DeleteCheckPointByCustomerActivityAndPeriod(CommonParams commonParams, Guid customerId, Guid activityId, int period);

		OpStatus DeleteCheckPointsByCustomer(CommonParams commonParams, Guid customerId);

		void StartBatch();

		void BatchInsertCheckPoint(CheckPoint newCheckPoint);

		OpStatus CommitBatch(CommonParams commonParams);

		bool DeleteCheckPoint(CommonParams commonParams, Guid checkPointId);

		OpStatus UpdateCheckPoint(CommonParams commonParams, CheckPoint updatedCheckPoint);

		bool DeleteListOfRespiteCheckPoints(CommonParams commonParams, DateTime date, DateTime fromDate, DateTime toDate);

		bool DeleteListOfIncomeTaxCheckPoints(CommonParams commonParams, DateTime date, DateTime fromDate, DateTime toDate);

		/// <summary>
		/// Takes period as short, while DeleteCheckPointByCustomerActivityAndPeriod takes it as
		/// int.
		/// </summary>
		CheckPoint GetCheckPoint(CommonParams commonParams, Guid customerId, Guid activityId, short period);
	}
}
