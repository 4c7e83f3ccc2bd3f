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
		/// <summary>
		/// The dialog was closed without CloseDialog (the window's close button).
		/// </summary>
		Closed,
		Save,
		/// <summary>
		/// The user picked a file of his own instead of a template.
		/// </summary>
		Browse,
		OpenDirectory,
		HelpOpened,
		gotoCustomer,
		BackAndCreateCustomer,

		/// <summary>
		/// Other names the dialogs and their callers use; each one is the result it equals.
		/// </summary>
		Ok = OK,
		ok = OK,
		cancel = Cancel,
		Canceled = Cancel,
		Cancelled = Cancel,
		Two = Continue,
		OpenFolder = OpenDirectory,
		SavedAs = Browse,
	}
}
