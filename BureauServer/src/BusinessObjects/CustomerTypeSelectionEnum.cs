namespace BureauServer.BusinessObjects
{
	/// <summary>
	/// Customer type choices of a list selection beside the single types of Customer.CustomerTypeEnum
	/// (0 is every type), so their numbers stay clear of those.
	/// </summary>
	public enum CustomerTypeSelectionEnum : short
	{
		CompaniesAndOthers = 1, PersonsAndOthers = 2
	}
}
