using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFUtil.DataGrid;

namespace WPFUtil.DBFieldSupport
{
	using QuerySaveResult = WPFUtil.QuerySaveResult.QuerySaveResult;

	/// <summary>
	/// Makes a combo dialog the search combo of a view: picking a row (Return, or a click on a
	/// row) asks the view whether it may leave its current record (HandleSearchComboQuerySave)
	/// and, unless that is cancelled, hands the picked item to the view
	/// (SetSearchComboItemAsSelectedRecord).
	/// </summary>
	public class SearchComboHelper
	{
		private ISearchCombo _searchCombo;
		private DBFieldComboDialog _comboDialog;

		public SearchComboHelper()
		{
		}

		/// <summary>
		/// Returns false when there is no combo to set up.
		/// </summary>
		public bool SetUpSearchCombo(ISearchCombo searchCombo, DBFieldComboDialog comboDialog, string selectedValuePath, List<ListFieldEntry> dataGridFieldList)
		{
			if (searchCombo == null || comboDialog == null)
			{
				return false;
			}
			bool isFirstSetUp = _comboDialog != comboDialog;
			_searchCombo = searchCombo;
			_comboDialog = comboDialog;
			comboDialog.IsMucSearchCombo = true;
			comboDialog.InitCombo(comboDialog.ItemsSource, string.Empty, selectedValuePath, dataGridFieldList);
			if (isFirstSetUp)
			{
				comboDialog.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(ComboDialog_KeyDown), true);
				comboDialog.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(ComboDialog_PreviewMouseLeftButtonUp), true);
			}
			return true;
		}

		private void ComboDialog_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				_comboDialog.SelectSingleListItem();
				SelectRecord();
			}
		}

		/// <summary>
		/// A click on a row of the drop-down grid picks that row.
		/// </summary>
		private void ComboDialog_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ExtDataGrid grid = _comboDialog.ComboDialogDataGrid;
			DependencyObject source = e.OriginalSource as DependencyObject;
			if (grid == null || source == null || !_comboDialog.IsDropDownOpen)
			{
				return;
			}
			if (ItemsControl.ContainerFromElement(grid, source) is DataGridRow)
			{
				SelectRecord();
			}
		}

		private void SelectRecord()
		{
			object item = _comboDialog.SelectedItem;
			if (item == null)
			{
				return;
			}
			QuerySaveResult querySaveResult = _searchCombo.HandleSearchComboQuerySave();
			_comboDialog.IsDropDownOpen = false;
			if (querySaveResult != null && querySaveResult.IsCanceled)
			{
				return;
			}
			_searchCombo.SetSearchComboItemAsSelectedRecord(item);
		}
	}
}
