/*
 * Date selection choices stored as short, with None at zero and Other at six.
 */
namespace BureauServer.BusinessObjects
{
	public enum DateSelectionEnum : short
	{
		None = 0000, Today = 0001, LastWeek = 0002, Last2Week = 0003, LastMonth = 0004, OtherSelected = 0005, Other = 0006
	}
}
