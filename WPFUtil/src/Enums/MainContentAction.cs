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

		/// <summary>
		/// The names the views raise: each one is the action of the member it equals. The data
		/// is a ChangeContentObj for ChangeContent, a business object for eSelectInList, a Guid?
		/// for eGotoMucRecord.
		/// </summary>
		ExecuteChangeContent = ChangeContent,
		mucaActivatePage = ChangeContent,
		SelectInListOrGrid = eSelectInList,
		SelectCustomer = eSelectInList,
		SelectId = eGotoMucRecord,
		Delete = DeleteSelected,
		NoteDelete = DeleteSelected,
	}
}
