namespace WPFUtil.QuerySaveResult;

public enum QuerySaveResult
{
	/// <summary>
	/// Undefined comes first and is therefore 0, the default for unset results.
	/// </summary>
	Undefined,
	NoSaveNecessary,
	SaveOk,
	SaveError,
	SaveCanceled
}
