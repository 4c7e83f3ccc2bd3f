/*
 * Values run from None at zero to Other at six, matching DateSelectionEnum's numbers.
 */
namespace BureauServer.BusinessObjects
{
	public enum ReadyLatestEnum : short
	{
		None = 0000, Today = 0001, OneWeek = 0002, TwoWeek = 0003, OneMonth = 0004, OtherSelected = 0005, Other = 0006
	}
}
