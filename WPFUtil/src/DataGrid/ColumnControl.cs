namespace WPFUtil.DataGrid
{
	/// <summary>
	/// TextBox is 0, which is the value an unset column control takes.
	/// </summary>
	public enum ColumnControl
	{
		TextBox = 0,
		Hyperlink,
		CheckBox,
		RadioButton,
		ComboBox,
		TemplateTextBlock,
		Code,

		/// <summary>
		/// Other names the callers use; each one is the column it equals. The template columns
		/// get their content from the entry's ColumnDefinitionHandler.
		/// </summary>
		Checkbox = CheckBox,
		DataGridCheckBox = CheckBox,
		ListBox_CheckBox = CheckBox,
		NoYes = CheckBox,
		TemplateColumn = Code,
		Other = Code,
		Optional = Code,
		MultipleRows = Code,
		DBFieldEdiText = Code,
		GroupParentIcon = Code,
	}
}
