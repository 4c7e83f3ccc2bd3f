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

		/// <summary>
		/// Closes the main window itself.
		/// </summary>
		CloseMainWindow,

		/// <summary>
		/// The names the views raise: each one is the action of the member it equals. A view
		/// that quits or releases itself closes the active content.
		/// </summary>
		Close = CloseContent,
		Quit = CloseContent,
		ReleaseMuc = CloseContent,
		ShowHotbarMucPage = CloseContent,
		SetStatusBarText = SetStatusBar,
	}
}
