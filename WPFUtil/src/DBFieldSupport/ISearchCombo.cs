/*
 * Contract to take an item as the selected record and to return a QuerySaveResult.
 */
namespace WPFUtil.DBFieldSupport
{
	using QuerySaveResult;

	public interface ISearchCombo
	{
		void SetSearchComboItemAsSelectedRecord(object item);
		QuerySaveResult HandleSearchComboQuerySave();
	}
}
