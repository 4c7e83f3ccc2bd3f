/*
 * Contract for a part that is asked before a change (PLQueryChange returns bool) and then told of
 * it. The part is also recalculated and validated, asked to save through a QuerySaveResult, and
 * queried about modified or existing data.
 */
namespace WPFUtil.PLRecalcableSupport
{
	using QuerySaveResult;
	using System;
	using System.Windows;

	public interface IPLRecalcable
	{
		bool PLQueryChange(object sender, RoutedEventArgs e);
		void PLChange(object sender, RoutedEventArgs e);
		void PLRecalc(object sender, EventArgs e);
		QuerySaveResult PLQuerySave();
		bool UsesQuerySave();
		void PLValidate(object sender, EventArgs e);
		bool PLDataModified();
		bool PLDataExist();
		void PLInformNoDataExist();
		bool PLIsListSuc();
		void PLStartEditing(object sender, RoutedEventArgs e); 
	}
}
