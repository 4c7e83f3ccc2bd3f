/*
 * Mission codes stored as short. NotUsed is zero, codes up to 800 mostly step by 100 with 250
 * between, and a second run starts at 2000.
 */
namespace BureauServer.BusinessObjects
{
	public enum MissionEnum : short
	{
		NotUsed = 0000, Accounting = 0100, Salaries = 0200, VATAndEmploymentTaxes = 0250, Inventories = 0300,
		AnnualAccounting = 0400, CorpGroupAccounting = 0500, Analysis = 0600, Auditing = 0700, IncomeTaxes = 0800,
		StatementOfIncome = 2000, ContractInsurance = 2100, StatementOfRevenue = 2200, StatementOfInterest = 2300, DividendLimitSmallCompany = 2400, Reko = 2500
	}
}
