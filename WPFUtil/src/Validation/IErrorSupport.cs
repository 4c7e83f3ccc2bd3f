/*
 * Contract holding an element's error and warning flags, its error text and a stored tool tip
 * object.
 */
namespace WPFUtil.Validation
{
	public interface IErrorSupport
	{
		string SourcePropertyName { get; set; }
		bool HasError { get; set; }
		bool HasWarning { get; set; }
		string ErrorText { get; set; }
		object ToolTipNormalStoredDuringError { get; set; }
	}
}
