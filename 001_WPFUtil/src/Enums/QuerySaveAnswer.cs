namespace WPFUtil.Enums
{
	/// <summary>
	/// Yes is 0, so an unset answer reads as Yes.
	/// </summary>
	public enum QuerySaveAnswer
	{
		Yes = 0,
		No = 1,
		Cancel = 2,
	}
}
