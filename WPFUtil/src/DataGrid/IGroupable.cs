/*
 * Contract for a labelled object with switchable grouping that reports its group field names
 * through nullable out parameters.
 */
namespace WPFUtil.DataGrid
{
	public interface IGroupable
	{
		string Label { get; }
		bool UseGrouping { get; set; }
		bool GetGroupInfo(out string? groupParentPropertyName, out string? groupParentIdField, out string? uniqueField);
		bool HasGroupChanged();
	}
}
