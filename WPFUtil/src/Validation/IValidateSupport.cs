/*
 * Contract to test for errors, collect their texts and show them in a dialog.
 */
namespace WPFUtil.Validation
{
	public interface IValidateSupport
	{
		bool HasError();
		string GetErrorTexts(bool addLineNumbers);
		bool ShowErrorDlg(string title, string header);
		bool ShowErrorDlg(string header);
	}
}
