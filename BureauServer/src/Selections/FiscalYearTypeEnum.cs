/*
 * Fiscal year types stored as short; All is zero and the other values run from 500 to 580.
 */
using System.Xml.Serialization;
using BureauServer.BusinessObjects;

namespace BureauServer.Selections
{
	public enum FiscalYearTypeEnum : short
	{
		All = 0, Start0101 = 0500, Start0501 = 0520, Start0701 = 0540, Start0901 = 0560, OtherSelected = 0570, Other = 0580
	}
}
