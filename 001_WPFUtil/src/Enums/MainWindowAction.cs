namespace WPFUtil.Enums
{
	/// <summary>
	/// None is 0, so an unset action means no action.
	/// </summary>
	public enum MainWindowAction
	{
		None = 0,
		CloseContent,

		SetStatusBar,
	}
}
