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
		/// <summary>
		/// Nothing to ask: the caller may go on (no form, or the form needs no saving).
		/// </summary>
		OK = 3,
		/// <summary>
		/// Go on and save.
		/// </summary>
		Save = 4,
		/// <summary>
		/// The changes were saved already.
		/// </summary>
		SaveWasDone = 5,
		/// <summary>
		/// Go on without saving.
		/// </summary>
		NoSave = 6,
		DontSave = NoSave,
		/// <summary>
		/// A list part: never asks, answers No.
		/// </summary>
		qsaNo = No,
		/// <summary>
		/// No form to ask was found.
		/// </summary>
		qsaUnused = 7,
	}
}
