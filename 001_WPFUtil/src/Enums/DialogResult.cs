namespace WPFUtil.Enums
{
	/// <summary>
	/// Yes is 0, so an unset result reads as Yes, not Undefined.
	/// </summary>
	public enum DialogResult
	{
		Yes = 0,
		No,
		OK,
		Cancel,
		Abort,
		Retry,
		Continue,
		Custom,
		Undefined,
	}
}
