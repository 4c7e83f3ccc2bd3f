namespace WPFUtil.DBFieldSupport
{
	/// <summary>
	/// Default is zero, so an uninitialised DataTypeEnum value reads as Default.
	/// </summary>
	public enum DataTypeEnum
	{
		Default = 0,
		String,
		OrgNo,
		PersNo,
		Numeric0,
		Numeric2,
		Numeric6,
		Int,
		Date,
		Time,
		UnknownDecimal,
	}
    
	public interface IDBFieldApplication
	{
		int? DBFieldGetTextBoxMaxInputLength(short dbTableId, string dbFieldName);
		DataTypeEnum DBFieldGetDataTypeEnum(short dbTableId, string dbFieldName);
		bool UseComboDialogFix { get; }
	}
}
