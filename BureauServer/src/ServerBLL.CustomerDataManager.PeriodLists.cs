/*
 * Builds T-SQL text for customer check lists and loads the matching customers with their mission
 * and application selections. There are two query builders. One covers the monthly accounting,
 * salary and VAT periods. The other covers yearly missions such as annual accounts, auditing,
 * income taxes and Reko. Both share GetMissionSelSQL for the mission OR lists and
 * GetFromToSQLSelection for user-field ranges. The public and online loaders run the SQL through
 * GetDataRows, then attach child data with LoadMissionSelections and LoadApplicationSelections.
 * Every customer query orders by CONVERT(varchar(36), CustomerId), and the merge in
 * LoadApplicationSelections depends on that shared order.
 */
#region Using directives
using System;
using System.Collections.Generic;

using System.Text;
using System.Data.SqlClient;

using Util;
using Util.DataTypeExtension;

using BureauServer.BusinessObjects;
using BureauServer.DAL;
using BureauServer.Selections;
#endregion

namespace BureauServer
{
	/// <summary>
	/// Serverklass
	/// </summary>
	public partial class ServerBLL
	{
		/// <summary>
		/// Kundspecifika serverklasser
		/// </summary>
		public partial class CustomerDataManager : BLLBase
		{
		   
			#region Private help functions

            /// <summary>
            /// Turns a user-field from/to range into an "AND ..." fragment for a Date, Amount or
            /// Number field. sqlExists must be an EXISTS clause whose opening parenthesis is left
            /// open, so that further conditions on UF can be added and this method closes it. An
            /// unparsable bound counts as absent. The result is an empty string when neither bound
            /// parses or when the type is not one of those three.
            /// </summary>
            private string GetFromToSQLSelection(UserFieldDefinition.DataTypeEnum dataType, string userFieldValueFrom, string userFieldValueTo, string sqlExists, string fieldName)
            {
                StringBuilder foundCustomersHelpSQLSelection = new StringBuilder();
                String from = null;
                String to = null;
                // Dates are formatted by GetDateTimeSQLInSelection and numbers by ToStringSQL, so
                // each bound is already an SQL literal when it is placed in the fragment.
                if (dataType == UserFieldDefinition.DataTypeEnum.Date)
                {
                    // One DateTime serves both parses; each successful parse overwrites it before
                    // it is formatted, so the from value cannot leak into to.
                    DateTime dateTime = new DateTime();
                    if (userFieldValueFrom.TryParseDateTime(ref dateTime))
                    {
                        from = GetDateTimeSQLInSelection(dateTime);
                    }
                    if (userFieldValueTo.TryParseDateTime(ref dateTime))
                    {
                        to = GetDateTimeSQLInSelection(dateTime);
                    }
                }
                else if (dataType == UserFieldDefinition.DataTypeEnum.Amount || dataType == UserFieldDefinition.DataTypeEnum.Number)
                {
                    decimal decimalValue;
                    if (Decimal.TryParse(userFieldValueFrom, out decimalValue))
                    {
                        from = decimalValue.ToStringSQL();
                    }
                    if (Decimal.TryParse(userFieldValueTo, out decimalValue))
                    {
                        to = decimalValue.ToStringSQL();
                    }
                }
                else
                {
                    // Text and Alternative fields are filtered by the callers themselves, so this
                    // helper contributes nothing for them.
                    return String.Empty;
                }
                // When both bounds are missing or unparsable, no condition is added and the
                // builder stays empty.
                if (!from.IsEmpty() || !to.IsEmpty())
                {
                    // With only an upper bound, a customer matches if the field is absent or its
                    // value is at most to. For example, to = 100 yields "AND (NOT EXISTS(...) ) OR
                    // EXISTS(... AND UF.f <= 100 ) )".
                    if (from.IsEmpty())
                    {
                        foundCustomersHelpSQLSelection.Append("AND (NOT ");
                        foundCustomersHelpSQLSelection.Append(sqlExists);
                        foundCustomersHelpSQLSelection.AppendLine(") ");
                        foundCustomersHelpSQLSelection.Append("OR " + sqlExists);
                        // Both parts of the OR are wrapped in one outer parenthesis. Without it,
                        // the OR would escape the surrounding AND chain of the caller's WHERE
                        // clause.
                        foundCustomersHelpSQLSelection.Append(String.Format("AND UF.{0} <= {1} \n", fieldName, to));
                        foundCustomersHelpSQLSelection.Append(") ");
                        foundCustomersHelpSQLSelection.AppendLine(") ");
                    }
                    else
                    {
                        // With a lower bound, the field must exist and be at least from, so
                        // customers lacking the field are excluded.
                        foundCustomersHelpSQLSelection.Append("AND ");
                        foundCustomersHelpSQLSelection.Append(sqlExists);
                        foundCustomersHelpSQLSelection.Append(String.Format("AND UF.{0} >= {1} \n", fieldName, from));
                        if (!to.IsEmpty())
                        {
                            foundCustomersHelpSQLSelection.Append(String.Format("AND UF.{0} <= {1} \n", fieldName, to));
                        }
                        // Closes the EXISTS parenthesis that sqlExists left open.
                        foundCustomersHelpSQLSelection.AppendLine(") ");
                    }
                }
                return foundCustomersHelpSQLSelection.ToString();
            }

            // PURPOSE: Create the sql for selecting customers with a certain accounting period.
            private string GetCustomerListWithAccountingPeriodSQL(int accountingPeriod, int salaryPeriod, int vatAndEmploymentTaxesPeriod,
                                                                  CheckListSelection sel, List<MissionEnum> missions)
            {
                // A period of -1 means that mission type is not requested. The period values are
                // yyyymm integers built by GetCustomerListWithAccountingPeriod.
                bool accounting = accountingPeriod != -1;
                bool salaries = salaryPeriod != -1;
                bool vatAndEmploymentTaxes = vatAndEmploymentTaxesPeriod != -1;

                // A non-zero mission code in an active selection narrows the flags to that single
                // mission; any other requested mission flag becomes false.
                if (sel.UseSelection && sel.MissionCode != 0)
                {
                    accounting = accounting && sel.MissionCode == MissionEnum.Accounting;
                    salaries = salaries && sel.MissionCode == MissionEnum.Salaries;
                    vatAndEmploymentTaxes = vatAndEmploymentTaxes && sel.MissionCode == MissionEnum.VATAndEmploymentTaxes;
                }

                string sqlCustomerListWithAccoutingPeriodCommand = "SELECT C.* ";
                // This tests the raw VAT period rather than the narrowed flag, so the extra
                // columns are added whenever VAT was requested, even if the selection filtered
                // that mission out.
                if (vatAndEmploymentTaxesPeriod != -1)
                {
                    // The last two digits of a yyyymm period give the month. For example, period
                    // Y*100+3 gives 3.
                    int period = (vatAndEmploymentTaxesPeriod % 100); //period == kalendermånad
                    int ttmonth = 5;
                    if (period == 3 || period == 11)
                        ttmonth = 7;
                    else if (period == 12)
                        ttmonth = 6;
                    else if (period == 7)
                        ttmonth = 8;
                    // After the table above, months 3 and 11 give 5, month 12 gives 4, month 7
                    // gives 6 and every other month gives 3.
                    ttmonth = ttmonth - 2;
                    // '{0}01' with style 112 is the first day of the period month. DATEADD moves
                    // back ttmonth months, or exactly one month when C.EUTrade is 1, since -t +
                    // 1*(t-1) = -1. The column is the latest fiscal-year end before that date.
                    // HasMissionIncomeTaxes is 1 when the customer has the income-tax mission.
                    sqlCustomerListWithAccoutingPeriodCommand += string.Format(", (SELECT max(FY.EndDate) FROM FiscalYears AS FY WHERE FY.CustomerId = C.CustomerId AND FY.EndDate < " +
                                                                               "DATEADD(mm, -{1} + C.EUTrade * ({1}-1), CONVERT(datetime, '{0}01', 112))) AS CurrentFiscalYearEndDate, " +
                                                                               "CAST(ISNULL((SELECT 1 FROM CustomerMissions AS CM  WHERE C.CustomerId = CM.CustomerId AND CM.MissionId = {2}), 0) AS BIT) AS HasMissionIncomeTaxes \n",
                                                                                vatAndEmploymentTaxesPeriod,
                                                                                ttmonth, 
                                                                                Mission.IncomeTaxesId.ToStringSQL());
                }
                else
                {
                    // Without a VAT period, the same number of extra columns is still selected, as
                    // NULL and 0.
                    sqlCustomerListWithAccoutingPeriodCommand += ", NULL AS CurrentFiscalYearEndDate, CAST(0 AS BIT) AS HasMissionAccounting \n";
                }
                // Restricts rows to the bureau of the current session.
                sqlCustomerListWithAccoutingPeriodCommand += "FROM Customers AS C \nWHERE \n" +
                    string.Format("C.BureauId = {0} \n", ServerBLLObject.SessionData.Bureau.BureauId.ToStringSQL());
                // The "1=0" seed lets every following alternative start with OR. If no mission
                // flag survives, the block stays false and the query returns no customers.
                sqlCustomerListWithAccoutingPeriodCommand += "AND (1=0 \n";
                if (accounting || salaries || vatAndEmploymentTaxes)
                {
                    // First alternative: an active customer with a matching mission that is marked
                    // for inclusion in check lists.
                    sqlCustomerListWithAccoutingPeriodCommand += "OR ( \n" +
                        String.Format("C.CustomerStatus = {0} \n", (short)Customer.CustomerStatusEnum.Active) +
                        " AND EXISTS (SELECT NULL FROM CustomerMissions AS CM \n" +
                        "         WHERE CM.CustomerId = C.CustomerId AND CM.IncludeInCheckLists = 1 \n" +
                        "         AND (1=0 \n";
                    // Only mission ids are needed here, so the period SQL arguments are empty.
                    sqlCustomerListWithAccoutingPeriodCommand += GetMissionSelSQL("CM", accounting, string.Empty, salaries, string.Empty, vatAndEmploymentTaxes, string.Empty,
                        false, false, false, false, false, false, false, false, false);
                    sqlCustomerListWithAccoutingPeriodCommand += "))) \n";

                    // Second alternative: any customer, whatever its status, that already has a
                    // check point for a matching mission in the requested period.
                    sqlCustomerListWithAccoutingPeriodCommand += "OR ( \n" +
                        " EXISTS (SELECT NULL FROM CheckPoints AS CP \n" +
                        "         JOIN Activities AS A ON CP.ActivityId = A.ActivityId \n" +
                        "         WHERE CP.CustomerId = C.CustomerId \n" +
                        "         AND (1=0 \n";
                    // Each mission line gets its own "AND CP.Period = ..." suffix. Because AND
                    // binds tighter than OR, each mission is tied to its own period, for example
                    // accounting to the previous month and salaries to the selected month.
                    sqlCustomerListWithAccoutingPeriodCommand += GetMissionSelSQL("A", accounting, String.Format("AND CP.Period = {0} \n", accountingPeriod),
                                                                                  salaries, String.Format("AND CP.Period = {0} \n", salaryPeriod),
                                                                                  vatAndEmploymentTaxes, String.Format("AND CP.Period = {0} \n", vatAndEmploymentTaxesPeriod),
                                                                                  false, false, false, false, false, false, false, false, false);
                    sqlCustomerListWithAccoutingPeriodCommand += "))) \n";
                }
                // Closes the "AND (1=0" group; the selection filters that follow are ANDed onto
                // the whole condition.
                sqlCustomerListWithAccoutingPeriodCommand += ") \n";

                // User-selection filters apply only when UseSelection is set; otherwise every
                // customer matched above is returned.
                if (sel.UseSelection)
                {
                    // selectionOnCustomerType
                    sqlCustomerListWithAccoutingPeriodCommand += GetCustomerTypeSelSQL(sel.CustomerType);
                    // Customer type and program user filters come from shared helpers that return
                    // ready "AND ..." fragments.
                    sqlCustomerListWithAccoutingPeriodCommand += GetProgramUserSelSQL(sel.ProgramUser, sel.ProgramUserRole, missions);

                    // selectionOnUserFieldFrom   
                    if (!sel.UserFieldDefinitionId.Equals(Guid.Empty) && sel.UserFieldDefinition != null)
                    {
                        // An empty text value selects customers that have no value at all for the
                        // chosen user field.
                        if (sel.UserFieldDefinition.Type == UserFieldDefinition.DataTypeEnum.Text && sel.UserFieldTextValue.IsEmpty())
                        {
                            sqlCustomerListWithAccoutingPeriodCommand += String.Format("AND NOT EXISTS(SELECT NULL FROM CustomerUserFields AS UF WHERE UF.CustomerId = C.CustomerId AND UF.UserFieldDefinitionId = {0}) \n",
                                sel.UserFieldDefinitionId.ToStringSQL());
                        }
                        else
                        {
                            // The EXISTS is left unclosed so that each case can add its own value
                            // test before the closing parenthesis.
                            string selectionOnUserField = String.Format("EXISTS(SELECT NULL FROM CustomerUserFields AS UF WHERE UF.CustomerId = C.CustomerId AND UF.UserFieldDefinitionId = {0} \n", sel.UserFieldDefinitionId.ToStringSQL());
                            switch (sel.UserFieldDefinition.Type)
                            {
                                case UserFieldDefinition.DataTypeEnum.Text:
                                    {
                                        // The value "<Alla>" disables the text filter entirely.
                                        if (!sel.UserFieldTextValue.StrEq("<Alla>"))
                                        {
                                            sqlCustomerListWithAccoutingPeriodCommand += "AND ";
                                            sqlCustomerListWithAccoutingPeriodCommand += selectionOnUserField;
                                            // Prefix match: the stored text must start with the
                                            // entered value.
                                            sqlCustomerListWithAccoutingPeriodCommand += String.Format("AND UF.ValueText LIKE {0}+'%'", sel.UserFieldTextValue.ToStringSQL());
                                            sqlCustomerListWithAccoutingPeriodCommand += ") \n";
                                        }
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Alternative:
                                    {
                                        sqlCustomerListWithAccoutingPeriodCommand += "AND ";
                                        sqlCustomerListWithAccoutingPeriodCommand += selectionOnUserField;
                                        // Alternative fields need an exact match on the chosen
                                        // option text.
                                        sqlCustomerListWithAccoutingPeriodCommand += String.Format("AND UF.ValueText = {0}", sel.UserFieldTextValue.ToStringSQL());
                                        sqlCustomerListWithAccoutingPeriodCommand += ") \n";
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Date:
                                    {
                                        // Date, Amount and Number each pass their own value column
                                        // to the range helper.
                                        sqlCustomerListWithAccoutingPeriodCommand += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, selectionOnUserField, "ValueDate");
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Amount:
                                    {
                                        sqlCustomerListWithAccoutingPeriodCommand += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, selectionOnUserField, "ValueAmount");
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Number:
                                    {
                                        sqlCustomerListWithAccoutingPeriodCommand += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, selectionOnUserField, "ValueNumeric");
                                        break;
                                    }
                            }
                        }
                    }
                    // -1 means no delivery-type filter.
                    if (sel.TypeDelivery != -1)
                    {
                        sqlCustomerListWithAccoutingPeriodCommand += String.Format("AND C.SkdType = {0} \n", sel.TypeDelivery);
                    }
                }

                // Sorting by the GUID's string form gives the order that the merge in
                // LoadApplicationSelections relies on.
                sqlCustomerListWithAccoutingPeriodCommand += "ORDER BY CONVERT(varchar(36), C.CustomerId) \n";

                return sqlCustomerListWithAccoutingPeriodCommand;
            }

            // PURPOSE: Create the sql for selecting customers with missions in a certain year period.
            private string GetCustomerListWithYearPeriodMissionsSQL(ref DateTime fromDate, ref DateTime toDate, int fromDatePeriod, int toDatePeriod,
                                                                    List<CheckListColumn> checkListColumns, bool isRespiteOrIncomeTaxSend, bool onlyNaturalPersonCustomers, bool onlyCompanyCustomers,
                                                                    CheckListSelection sel, List<MissionEnum> missions)
            {
                // Each mission is requested when at least one check-list column carries its
                // mission code.
                bool annualAccounting = checkListColumns.Exists(f => f.MissionCode == MissionEnum.AnnualAccounting);
                bool corpGroupAccounting = checkListColumns.Exists(f => f.MissionCode == MissionEnum.CorpGroupAccounting);
                bool auditing = checkListColumns.Exists(f => f.MissionCode == MissionEnum.Auditing);
                bool incomeTaxes = checkListColumns.Exists(f => f.MissionCode == MissionEnum.IncomeTaxes);
                bool statementOfIncome = checkListColumns.Exists(f => f.MissionCode == MissionEnum.StatementOfIncome);
                bool contractInsurance = checkListColumns.Exists(f => f.MissionCode == MissionEnum.ContractInsurance);
                bool statementOfRevenue = checkListColumns.Exists(f => f.MissionCode == MissionEnum.StatementOfRevenue);
                bool statementOfInterest = checkListColumns.Exists(f => f.MissionCode == MissionEnum.StatementOfInterest);
                bool dividendLimitSmallCompany = checkListColumns.Exists(f => f.MissionCode == MissionEnum.DividendLimitSmallCompany);
                bool reko = checkListColumns.Exists(f => f.MissionCode == MissionEnum.Reko);

                // As in the monthly query, a selected mission code keeps only that mission's flag.
                if (sel.UseSelection && sel.MissionCode != 0)
                {
                    annualAccounting = annualAccounting && sel.MissionCode == MissionEnum.AnnualAccounting;
                    corpGroupAccounting = corpGroupAccounting && sel.MissionCode == MissionEnum.CorpGroupAccounting;
                    auditing = auditing && sel.MissionCode == MissionEnum.Auditing;
                    incomeTaxes = incomeTaxes && sel.MissionCode == MissionEnum.IncomeTaxes;
                    statementOfIncome = statementOfIncome && sel.MissionCode == MissionEnum.StatementOfIncome;
                    contractInsurance = contractInsurance && sel.MissionCode == MissionEnum.ContractInsurance;
                    statementOfRevenue = statementOfRevenue && sel.MissionCode == MissionEnum.StatementOfRevenue;
                    statementOfInterest = statementOfInterest && sel.MissionCode == MissionEnum.StatementOfInterest;
                    dividendLimitSmallCompany = dividendLimitSmallCompany && sel.MissionCode == MissionEnum.DividendLimitSmallCompany;
                    reko = reko && sel.MissionCode == MissionEnum.Reko;
                }

                string sqlCustomerListWithYearPeriodMissions;
                // Reko takes a separate query. When reko is true, the other mission flags are not
                // used to build the WHERE clause.
                if (reko)
                {
                    int fromYear = fromDate.Year;
                    // The current time picks each customer's fiscal year that is running now. The
                    // LEFT OUTER JOIN keeps customers without one, with FY columns as NULL.
                    string strNow = DateTime.Now.ToStringSQL();

                    // A customer matches if it is active and either not a natural person or has
                    // LatestRekoYear at or after the from year, or if it has a Reko check point
                    // for that year.
                    sqlCustomerListWithYearPeriodMissions = "SELECT C.*, 1 AS Table_FiscalYears, FY.* FROM Customers AS C \n" +
                    String.Format(" LEFT OUTER JOIN FiscalYears AS FY ON FY.CustomerId = C.CustomerId AND FY.StartDate <= {0} AND {1} <= FY.EndDate \n", strNow, strNow) +
                    "WHERE \n" +
                    String.Format("C.BureauId = {0} \n", ServerBLLObject.SessionData.Bureau.BureauId.ToStringSQL()) +
                    "AND ( \n  ( \n" +
                    String.Format("    C.CustomerStatus = {0} \n", (short)Customer.CustomerStatusEnum.Active) +
                    String.Format("    AND (C.CustomerType <> {0} OR C.LatestRekoYear >= {1} \n)", (short)Customer.CustomerTypeEnum.NaturalPerson, fromYear) +
                    "  ) \n  OR (EXISTS (SELECT NULL FROM CheckPoints AS CP \n              JOIN Activities AS A ON CP.ActivityId = A.ActivityId \n              WHERE CP.CustomerId = C.CustomerId \n" +
                    String.Format("              AND A.MissionId = {0} \n", Mission.RekoId.ToStringSQL()) +
                    String.Format("              AND CP.Period = {0} \n", fromYear) +
                    "              ) \n  ) \n) \n";
                }
                else
                {
                    // The inner join yields one row per fiscal year, so a customer can appear
                    // several times. These rows stay adjacent because of the ORDER BY.
                    sqlCustomerListWithYearPeriodMissions = "SELECT C.*, 1 AS Table_FiscalYears, FY.* FROM Customers AS C \n" +
                                                            "JOIN FiscalYears AS FY ON FY.CustomerId = C.CustomerId \n" +
                                                            "WHERE \n" +
                                                            String.Format("C.BureauId = {0} \n", ServerBLLObject.SessionData.Bureau.BureauId.ToStringSQL());
                    // The fiscal-year end window applies only when an annual mission is requested.
                    // Statement-type missions alone return all fiscal years.
                    if (annualAccounting || corpGroupAccounting || auditing || incomeTaxes)
                    {
                        sqlCustomerListWithYearPeriodMissions += String.Format("AND FY.EndDate >= {0} AND FY.EndDate <= {1} \n", fromDate.ToStringSQL(), toDate.ToStringSQL());
                    }

                    // Same "1=0" seed as the monthly query: with no mission flag set, no customers
                    // are returned.
                    sqlCustomerListWithYearPeriodMissions += "AND (1=0 \n";
                    if (annualAccounting || corpGroupAccounting || auditing || incomeTaxes || statementOfIncome || contractInsurance
                        || statementOfRevenue || statementOfInterest || dividendLimitSmallCompany)
                    {
                        sqlCustomerListWithYearPeriodMissions += "OR ( \n" +
                            String.Format("C.CustomerStatus = {0} \n", (short)Customer.CustomerStatusEnum.Active) +
                            " AND EXISTS (SELECT NULL FROM CustomerMissions AS CM \n" +
                            "         WHERE CM.CustomerId = C.CustomerId \n";
                        // For respite or income-tax sending, the mission need not be marked for
                        // check lists.
                        if (!isRespiteOrIncomeTaxSend)
                        {
                            sqlCustomerListWithYearPeriodMissions += "         AND CM.IncludeInCheckLists = 1 \n";
                        }
                        sqlCustomerListWithYearPeriodMissions += "         AND (1=0 \n";
                        sqlCustomerListWithYearPeriodMissions += GetMissionSelSQL("CM", false, string.Empty, false, string.Empty, false, string.Empty,
                            annualAccounting, corpGroupAccounting, auditing, incomeTaxes, statementOfIncome, contractInsurance,
                            statementOfRevenue, statementOfInterest, dividendLimitSmallCompany);
                        sqlCustomerListWithYearPeriodMissions += "))) \n";

                        sqlCustomerListWithYearPeriodMissions += "OR ( \n" +
                            " EXISTS (SELECT NULL FROM CheckPoints AS CP \n" +
                            "         JOIN Activities AS A ON CP.ActivityId = A.ActivityId \n" +
                            "         WHERE CP.CustomerId = C.CustomerId \n" +
                            "         AND (((1=0 \n";
                        // Annual missions match check points whose Period lies between
                        // fromDatePeriod and toDatePeriod.
                        sqlCustomerListWithYearPeriodMissions += GetMissionSelSQL("A", false, string.Empty, false, string.Empty, false, string.Empty,
                            annualAccounting, corpGroupAccounting, auditing, incomeTaxes, false, false, false, false, false);
                        // The extra parentheses keep each mission group's OR list together with
                        // its own period range.
                        sqlCustomerListWithYearPeriodMissions += String.Format(") AND CP.Period >= {0} AND CP.Period <= {1}) \n", fromDatePeriod, toDatePeriod);
                        sqlCustomerListWithYearPeriodMissions += "OR ((1=0 \n";
                        // Statement-type missions use a second group with a year-based period
                        // test.
                        sqlCustomerListWithYearPeriodMissions += GetMissionSelSQL("A", false, string.Empty, false, string.Empty, false, string.Empty,
                            false, false, false, false, statementOfIncome, contractInsurance, statementOfRevenue, statementOfInterest, dividendLimitSmallCompany);
                        // Period < 10000 keeps only plain year periods. For example, a period Y is
                        // kept when fromDate.Year <= Y <= toDate.Year, while a yyyymm value would
                        // fail the first test.
                        sqlCustomerListWithYearPeriodMissions += String.Format(") AND CP.Period < 10000 AND CP.Period >= {0} AND CP.Period <= {1}) \n", fromDate.Year, toDate.Year);
                        sqlCustomerListWithYearPeriodMissions += "))) \n";
                    }

                    sqlCustomerListWithYearPeriodMissions += ") \n";
                }

                // The two customer-type flags are exclusive. If onlyNaturalPersonCustomers is set,
                // onlyCompanyCustomers is ignored. Both cover NaturalPerson and Privatperson.
                if (onlyNaturalPersonCustomers)
                {
                    sqlCustomerListWithYearPeriodMissions += String.Format("AND (C.CustomerType = {0} OR C.CustomerType = {1}) \n", (short)Customer.CustomerTypeEnum.NaturalPerson, (short)Customer.CustomerTypeEnum.Privatperson);
                }
                else
                    if (onlyCompanyCustomers)
                {
                    sqlCustomerListWithYearPeriodMissions += String.Format("AND NOT (C.CustomerType = {0} OR C.CustomerType = {1}) \n", (short)Customer.CustomerTypeEnum.NaturalPerson, (short)Customer.CustomerTypeEnum.Privatperson);
                }

                // The user-field handling matches the monthly query. The extra filters below exist
                // only here.
                if (sel.UseSelection)
                {
                    sqlCustomerListWithYearPeriodMissions += GetCustomerTypeSelSQL(sel.CustomerType);
                    sqlCustomerListWithYearPeriodMissions += GetProgramUserSelSQL(sel.ProgramUser, sel.ProgramUserRole, missions);

                    // selectionOnUserFieldFrom   
                    if (!sel.UserFieldDefinitionId.Equals(Guid.Empty) && sel.UserFieldDefinition != null)
                    {
                        // An empty text value selects customers with no value for the chosen user
                        // field.
                        if (sel.UserFieldDefinition.Type == UserFieldDefinition.DataTypeEnum.Text && sel.UserFieldTextValue.IsEmpty())
                        {
                            sqlCustomerListWithYearPeriodMissions += String.Format("AND NOT EXISTS(SELECT NULL FROM CustomerUserFields AS UF WHERE UF.CustomerId = C.CustomerId AND UF.UserFieldDefinitionId = {0}) \n",
                                sel.UserFieldDefinitionId.ToStringSQL());
                        }
                        else
                        {
                            string selectionOnUserField = String.Format("EXISTS(SELECT NULL FROM CustomerUserFields AS UF WHERE UF.CustomerId = C.CustomerId AND UF.UserFieldDefinitionId = {0} \n", sel.UserFieldDefinitionId.ToStringSQL());
                            switch (sel.UserFieldDefinition.Type)
                            {
                                case UserFieldDefinition.DataTypeEnum.Text:
                                    {
                                        if (!sel.UserFieldTextValue.StrEq("<Alla>"))
                                        {
                                            sqlCustomerListWithYearPeriodMissions += "AND ";
                                            sqlCustomerListWithYearPeriodMissions += selectionOnUserField;
                                            sqlCustomerListWithYearPeriodMissions += String.Format("AND UF.ValueText LIKE {0}+'%'", sel.UserFieldTextValue.ToStringSQL());
                                            sqlCustomerListWithYearPeriodMissions += ") \n";
                                        }
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Alternative:
                                    {
                                        sqlCustomerListWithYearPeriodMissions += "AND ";
                                        sqlCustomerListWithYearPeriodMissions += selectionOnUserField;
                                        sqlCustomerListWithYearPeriodMissions += String.Format("AND UF.ValueText = {0}", sel.UserFieldTextValue.ToStringSQL());
                                        sqlCustomerListWithYearPeriodMissions += ") \n";
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Date:
                                    {
                                        sqlCustomerListWithYearPeriodMissions += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, selectionOnUserField, "ValueDate");
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Amount:
                                    {
                                        sqlCustomerListWithYearPeriodMissions += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, selectionOnUserField, "ValueAmount");
                                        break;
                                    }
                                case UserFieldDefinition.DataTypeEnum.Number:
                                    {
                                        sqlCustomerListWithYearPeriodMissions += GetFromToSQLSelection(sel.UserFieldDefinition.Type, sel.UserFieldValueFrom, sel.UserFieldValueTo, selectionOnUserField, "ValueNumeric");
                                        break;
                                    }
                            }
                        }
                    }

                    // Zero means no filter for the respite, income-tax media and annual-report
                    // settings.
                    if (sel.IncomeTaxRespite != 0)
                    {
                        sqlCustomerListWithYearPeriodMissions += String.Format("AND C.RespiteType = {0} \n", sel.IncomeTaxRespite);
                    }
                    if (sel.SubmitIncomeTaxes != 0)
                    {
                        sqlCustomerListWithYearPeriodMissions += String.Format("AND C.RSVMedia = {0} \n", sel.SubmitIncomeTaxes);
                    }
                    if (sel.SubmitAnnualReport != 0)
                    {
                        sqlCustomerListWithYearPeriodMissions += String.Format("AND C.AnnualReportType = {0} \n", sel.SubmitAnnualReport);
                    }

					// The alias FY4 avoids clashing with the FY fiscal-year join of the outer
					// query.
					if(sel.AccountingDate != null)
					{
						// Keeps customers that have a fiscal year ending exactly on the selected
						// accounting date.
						sqlCustomerListWithYearPeriodMissions += "AND EXISTS (SELECT NULL FROM FiscalYears AS FY4 \n" +
							String.Format(" WHERE FY4.CustomerId = C.CustomerId AND FY4.EndDate = {0}) \n", sel.AccountingDate.Value.ToStringSQL());	
					}
                }
				
				// Without Reko, rows are also ordered by fiscal-year end, so one customer's years
				// come in ascending order.
				if (reko)
				{
					sqlCustomerListWithYearPeriodMissions += "ORDER BY CONVERT(varchar(36), C.CustomerId) \n";
				}
				else
				{
					sqlCustomerListWithYearPeriodMissions += "ORDER BY CONVERT(varchar(36), C.CustomerId), FY.EndDate \n";
				}

                return sqlCustomerListWithYearPeriodMissions;
            }

            /// <summary>
            /// Builds one "OR alias.MissionId = id" line for each true flag, in a fixed order. The
            /// period SQL strings are appended only after the accounting, salary and VAT lines.
            /// When all flags are false it returns an empty string, so a caller's "(1=0" group
            /// stays false.
            /// </summary>
            private string GetMissionSelSQL(string tableAlias, bool accounting, string accountingPeriodSQL, bool salaries, string salariesPeriodSQL,
                                            bool vatAndEmploymentTaxes, string vatAndEmploymentTaxesPeriodSQL,
                                            bool annualAccounting, bool corpGroupAccounting, bool auditing, bool incomeTaxes, bool statementOfIncome,
                                            bool contractInsurance, bool statementOfRevenue, bool statementOfInterest,
                                            bool dividendLimitSmallCompany)
            {
                string sql = string.Empty;

                // The alias chooses the table whose MissionId is tested: CM for CustomerMissions
                // or A for Activities.
                string format = "OR " + tableAlias + ".MissionId = {0} \n";
                if (accounting)
                {
                    sql += string.Format(format, Mission.AccountingId.ToStringSQL()) + accountingPeriodSQL;
                }
                if (salaries)
                {
                    sql += string.Format(format, Mission.SalariesId.ToStringSQL()) + salariesPeriodSQL;
                }
                if (vatAndEmploymentTaxes)
                {
                    sql += string.Format(format, Mission.VATAndEmploymentTaxesId.ToStringSQL()) + vatAndEmploymentTaxesPeriodSQL;
                }
                if (annualAccounting)
                {
                    sql += string.Format(format, Mission.AnnualAccountingId.ToStringSQL());
                }
                if (corpGroupAccounting)
                {
                    sql += string.Format(format, Mission.CorpGroupAccountingId.ToStringSQL());
                }
                if (auditing)
                {
                    sql += string.Format(format, Mission.AuditingId.ToStringSQL());
                }
                if (incomeTaxes)
                {
                    sql += string.Format(format, Mission.IncomeTaxesId.ToStringSQL());
                }
                if (statementOfIncome)
                {
                    sql += string.Format(format, Mission.StatementOfIncomeId.ToStringSQL());
                }
                if (contractInsurance)
                {
                    sql += string.Format(format, Mission.ContractInsuranceId.ToStringSQL());
                }
                if (statementOfRevenue)
                {
                    sql += string.Format(format, Mission.StatementOfRevenueId.ToStringSQL());
                }
                if (statementOfInterest)
                {
                    sql += string.Format(format, Mission.StatementOfInterestId.ToStringSQL());
                }
                if (dividendLimitSmallCompany)
                {
                    sql += string.Format(format, Mission.DividendLimitSmallCompanyId.ToStringSQL());
                }
                return sql;
            }

            /// <summary>
            /// Hämtar alla aktuella kunder med angiven avräkningstidpunkt.
            /// </summary>
            public List<Customer> GetCustomerListWithAccountingPeriod(bool accounting, bool salaries, bool vatAndEmploymentTaxes, DateTime selectedMonth, CheckListSelection userSelection,
                                                                      List<MissionEnum> missions)
            {
                try
                {
                    // Accounting is checked against the month before the selected one, while
                    // salaries and VAT use the selected month itself.
                    DateTime lastMonth = selectedMonth.AddMonths(-1);
                    // Periods are year*100+month. For example, month 1 of year Y gives an
                    // accounting period of (Y-1)*100+12 and salary and VAT periods of Y*100+1; any
                    // type not requested gets -1.
                    int lastMonthPeriod = accounting ? (lastMonth.Year) * 100 + lastMonth.Month : -1;
                    int salariesPeriod = salaries ? (selectedMonth.Year) * 100 + selectedMonth.Month : -1;
                    int vatAndEmploymentTaxesPeriod = vatAndEmploymentTaxes ? (selectedMonth.Year) * 100 + selectedMonth.Month : -1;

                    string sqlCustomerListWithAccoutingPeriodCommand = GetCustomerListWithAccountingPeriodSQL(lastMonthPeriod, salariesPeriod, vatAndEmploymentTaxesPeriod, userSelection, missions);

                    List<Customer> custTmp = new List<Customer>();
                    // The first callback presizes the list from the row count. The second creates
                    // one Customer for each row, which GetDataRows then fills.
                    GetDataRows("Customers", sqlCustomerListWithAccoutingPeriodCommand,
                                delegate(int noOfMainEntriesToAllocate)		// preparation to avoid when many entries (new List creates arrays 4, 8, 16,....)
                                {
                                    custTmp.Capacity = noOfMainEntriesToAllocate;
                                }, delegate(String table) { Customer c = new Customer(); custTmp.Add(c); return c; });
                    Dictionary<Guid, ProgramUser> pusDictionary = GetProgramUserDictionary();
                    // A null where condition and false are passed here, unlike
                    // GetCustomersForOnline. The mission filter list is passed on to
                    // LoadMissionSelections.
                    LoadMissionSelections(custTmp, pusDictionary, null, false, missions);
                    return Sort_List_Customer(custTmp);
                }
                catch (Exception exc)
                {
                    // Failures are passed to HandleConnectionException, and the caller receives
                    // null instead of a list.
                    HandleConnectionException(exc);
                    return null;
                }
            }

            /// <summary>
            /// returns the sql command used for loading the applications
            /// </summary>
            private string LoadApplicationSelections(List<Customer> customers, Dictionary<Guid, ProgramUser> pusDictionary, string sqlCustomerWhereCondition)
            {
                // Each application row is joined with its program-user rows, ordered by customer
                // id as a string so it can be merged with the customer list.
                string sqlCommand = "SELECT CA.*, 1 AS Table_CustomerApplicationProgramUsers, CAPU.* FROM CustomerApplications AS CA \nLEFT OUTER JOIN CustomerApplicationProgramUsers AS CAPU ON CA.CustomerApplicationId = CAPU.CustomerApplicationId \n";
                // A blank condition loads applications for all customers. Otherwise it is inserted
                // as raw SQL into an IN subquery on Customers.
                if (!sqlCustomerWhereCondition.IsEmptyTrimEnd())
                {
                    sqlCommand += "WHERE CA.CustomerId IN (SELECT CustomerId FROM Customers WHERE " + sqlCustomerWhereCondition + ") \n";
                }
                sqlCommand += "ORDER BY CONVERT(varchar(36), CA.CustomerId) \n";

                // The loaded list must be in the same CustomerId string order as customers, or the
                // merge below skips matches.
                List<CustomerApplication> customersCustomerApplications = LoadCustomerApplications(sqlCommand);

                // t is the merge cursor into the application list. It only moves forward, so each
                // application is visited once.
                int t = 0;
                Customer previousCust = null;
                foreach (Customer cust in customers)
                {
                    // Adjacent duplicate customers, such as the one-row-per-fiscal-year results,
                    // share the first customer's ApplicationSelections object.
                    if (previousCust != null && previousCust.CustomerId == cust.CustomerId)
                    {
                        cust.ApplicationSelections = previousCust.ApplicationSelections;
                    }
                    else
                    {
                        previousCust = cust;
                        // Skips applications whose customer id sorts before the current customer,
                        // meaning customers that are not in the list.
                        while (t < customersCustomerApplications.Count && cust.CustomerId.ToString().CompareTo(customersCustomerApplications[t].CustomerId.ToString()) > 0)
                        {
                            t++;
                        }
                        List<CustomerApplication> appCol = new List<CustomerApplication>();
                        if (t < customersCustomerApplications.Count)
                        {
                            // Gathers every consecutive application of this customer and leaves t
                            // on the first application of a later customer.
                            if (cust.CustomerId.Equals(customersCustomerApplications[t].CustomerId))
                            {
                                while (t < customersCustomerApplications.Count && cust.CustomerId.Equals(customersCustomerApplications[t].CustomerId))
                                {
                                    CustomerApplication appl = customersCustomerApplications[t];
                                    ProgramUser pus;
                                    foreach (CustomerApplicationProgramUser capu in appl.ProgramUsers)
                                    {
                                        // Program users not found in the dictionary keep whatever
                                        // value FixDataSetProgramUser had.
                                        if (pusDictionary.TryGetValue(capu.ProgramUserId, out pus))
                                        {
                                            capu.FixDataSetProgramUser = pus;
                                        }
                                    }
                                    appCol.Add(appl);
                                    t++;
                                }
                            }
                        }
                        // A customer without applications still gets a result built from an empty
                        // list.
                        cust.ApplicationSelections = GetApplicationPropertiesDS(appCol, cust);
                    }
                }
                // The returned SQL text is informational. GetCustomersForOnline ignores it.
                return sqlCommand;
            }



            /// <summary>
            /// customerWhere is raw SQL placed after WHERE. The same condition is reused for the
            /// mission and application loads, so all three cover the same set of customers.
            /// </summary>
            private ListOfCustomers GetCustomersForOnline(CommonParams commonParams, string customerWhere)
            {

                ListOfCustomers customers = new ListOfCustomers();

                try
                {
                    // Sorting by the GUID string keeps the customers in the order expected by the
                    // application merge.
                    string sqlCommand = "SELECT * FROM Customers WHERE " + customerWhere + " ORDER BY CONVERT(varchar(36), CustomerId) ";
                    //Load customers
                    customers.Clear();
                    GetDataRows("Customers", sqlCommand,
                                delegate(int noOfMainEntriesToAllocate) { customers.Capacity = noOfMainEntriesToAllocate; },
                                delegate(String table) { Customer cust2Add = new Customer(); customers.Add(cust2Add); return cust2Add; });

                    //Load Selections
                    Dictionary<Guid, ProgramUser> pusDictionary = GetProgramUserDictionary();
                    // true and a null mission list are passed here, unlike
                    // GetCustomerListWithAccountingPeriod.
                    LoadMissionSelections(customers, pusDictionary, customerWhere, true, null);
                    LoadApplicationSelections(customers, pusDictionary, customerWhere);

                }
                catch (Exception exc)
                {
                    // The exception is reported and then thrown again, so unlike
                    // GetCustomerListWithAccountingPeriod the caller sees the failure instead of a
                    // null result.
                    HandleConnectionException(exc);
                    throw exc;
                }
                return customers;
            }
		    #endregion
		}
	}
}
