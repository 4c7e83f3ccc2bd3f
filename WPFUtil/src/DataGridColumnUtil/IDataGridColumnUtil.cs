/*
 * Contract keyed by a label string. It reads and stores column and sort settings as strings, with
 * the stores returning bool, restores the originals, and returns the current UserControl.
 */
namespace WPFUtil.DataGridColumnUtil
{
	using System.Windows.Controls;

	public interface IDataGridColumnUtil
	{
		string? GetColumnSettings(string label);
		bool StoreColumnSettings(string label, string value);
		void RestoreOriginalColumnSettings(string label);
		string GetColumnSortSettings(string label);
		bool StoreColumnSortSettings(string label, string value);
		bool GetGroupCustomers(string label);
		UserControl GetCurrentMuc();
	}
}
