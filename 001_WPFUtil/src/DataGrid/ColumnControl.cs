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
	}
}
