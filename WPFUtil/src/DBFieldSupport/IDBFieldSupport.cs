/*
 * Contract exposing a nullable table id, a data context with a sub-path, and a callback given a
 * FrameworkElement.
 */
namespace WPFUtil.DBFieldSupport
{
	using System.Windows;

	public interface IDBFieldSupport
	{
		short? DBFieldTableId { get; set; }
		object DBFieldDataContext { get; set; }
		string DBFieldDataContextSubPath { get; set; }
		void DBFieldSetupBindingsCallback(FrameworkElement fwe);
	}
}
