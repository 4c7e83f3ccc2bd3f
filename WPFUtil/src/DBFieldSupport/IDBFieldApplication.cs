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
		/// <summary>
		/// The names the application gives the database field types; each one means the input
		/// rules of the member it equals.
		/// </summary>
		StringType = String,
		IntType = Int,
		LongType = Int,
		DecimalType = UnknownDecimal,
		DateTimeType = Date,
		BoolType,
		UnknownType = Default,
		Text = String,
		Money = Numeric2,
		Quantity = UnknownDecimal,
	}
    
	public interface IDBFieldApplication
	{
		int? DBFieldGetTextBoxMaxInputLength(short dbTableId, string dbFieldName);
		DataTypeEnum DBFieldGetDataTypeEnum(short dbTableId, string dbFieldName);
		bool UseComboDialogFix { get; }
	}
}
