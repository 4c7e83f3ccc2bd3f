namespace BureauServer.BusinessObjects
{
	/// <summary>
	/// Values below 1000 and from 1001 up form two separate ranges of codes; Unknown is -1 so zero
	/// stays a valid code space. Codes 100 to 999 and services beyond the online list have no entry
	/// in a customer's application list.
	/// </summary>
	public enum ApplEnum : short
	{
		Unknown = -1, Admin = 0001, Compact = 0002, LonSpecial = 0003, Lon600 = 0004, Anlaggning = 0005, Bokslut = 0006,
		Koncern = 0007, Analys = 0008, Revision = 0009, Skatt = 0010, Bravarel = 0011, Firma = 0012, SkattLastYear = 0013, Tid = 0014,
		AdminHogerRegister = 0100, PROGRAM_EONLINE = 0101, SkattPrivat = 0102,
		ResaStampla = 1001, Kundfaktura = 1002, Ekonomioversikt = 1003, Tegner = 1004, Webbfaktura = 1005, MobilScanner = 1006, eEFakturering = 1007, AutoInvoice = 1008, CompanyExpense = 1009, ManagementReport = 1010, PayrollOnline = 1011
	}
}
