namespace WPFUtil.Enums
{
	public enum MainContentAction
	{
		None = 0,
		/// <summary>
		/// The values are explicit and gapped: eGotoMucRecord is 21 and DeleteSelected is 22.
		/// </summary>
		ChangeContent = 8,

		Save = 9,

		eSelectInList = 20,
		eGotoMucRecord,
		DeleteSelected,
	}
}
