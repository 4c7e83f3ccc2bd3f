using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.PLRecalcableSupport;

namespace WPFUtil.DataGridColumnUtil
{
#if SECOND_COPY_OF_IDATAGRIDCOLUMNUTIL
	// Second copy of IDataGridColumnUtil, left out of the build: the interface is built from
	// IDataGridColumnUtil.cs, the copy that Bureau's DataGridColumnUtilHelper implements.
	public interface IDataGridColumnUtil
	{
		IMessageUpdaterControlContainer GetCurrentMuc();
		string GetColumnSettings(string key);
		void StoreColumnSettings(string key, string settings);

		string GetColumnSortSettings(string key);
		void StoreColumnSortSettings(string key, string settings);

		bool GetGroupCustomers(string key);


		void RestoreOriginalColumnSettings(string key);
	}
#endif

	public class DataGridColumnUtil 
	{
		public class DataGridColumnUtilItem
		{
			public bool Dummy { get; set; }
		}
		class ColumnWidth
		{
			public string Hdr;
			public double Width;
		}
		class FixedColumnInfo
		{
			public Visibility Visibility { get; set; }
			public int columnIx { get; set; }
			public FixedColumnInfo(Visibility visibility, int ix)
			{
				Visibility = visibility;
				columnIx = ix;
			}
		}
		bool isInitiated;

		ExtDataGrid dataGrid;

		DBFieldComboDialog dBFieldComboDialog;

		IGroupable groupableObject;
		List<ListFieldEntry> originalListFieldEntries;
		bool orgSettingsProvidedByContainer;

		public bool CanHandleColumnSettings { get; set; }

		private string DataGridKey { get; set; }

		public delegate void HandleColumnVisibilityDelegate();
		/// <summary>
		/// Handler to call when restoring or selecting columns
		/// </summary>
		public HandleColumnVisibilityDelegate HandleColumnVisibility;


		// called when columns have changed
		public delegate void DataGridColumnsChanged();
		DataGridColumnsChanged dataGridColumnsChangedHandler;

		SelectListColumnsDialog.ValidateSelectedColumnsDelegate validateSelectedColumnsHandler;

		[System.Diagnostics.Conditional("DEBUG")]
		private void DoTrace(string str)
		{
		}
	
		private bool IsComboDialogInitiated { get; set; }

		private List<SortDescription> SortOrder { get; set; }

		private IDataGridColumnUtil DataGridColumnUtilHelper { get; set; }


		public List<ListFieldEntry> OriginalListFieldEntries
		{
			private get
			{
				return originalListFieldEntries;
			}
			set
			{
				originalListFieldEntries = value;
				orgSettingsProvidedByContainer = true;
			}
		}

		/// <summary>
		/// Construct DataGridColumnUtil. User settings (column widths, column order) are kept through the helper set by InitHelper.
		/// </summary>
		public DataGridColumnUtil()
		{
			CanHandleColumnSettings = false;

		}

		public void InitHelper(IDataGridColumnUtil dataGridColumnUtilHelper)
		{
			DataGridColumnUtilHelper = dataGridColumnUtilHelper;
		}

		public void Init(DBFieldComboDialog comboDialog, string dataGridKey)
		{
			Init(comboDialog, dataGridKey, null);
		}

		public void Init(DBFieldComboDialog comboDialog, string dataGridKey, List<SortDescription> sortOrder)
		{
			// After the first call, later calls to this overload do nothing, even with a different
			// dialog.
			if (!IsComboDialogInitiated)
			{
				if (comboDialog == null)
				{
					Trace.Write("DataGridColumnUtil.Init called with invalid comboDialog reference.");
					return;
				}

				DataGridKey = dataGridKey;
				SortOrder = sortOrder;

				this.dBFieldComboDialog = comboDialog;
				if (comboDialog.IsSetupCompleted)
				{
					comboDialog_SetupCompleted(comboDialog, new EventArgs());
				}
				else
				{
					comboDialog.SetupCompleted += comboDialog_SetupCompleted;
				}
			}
			// This is set even when the method returned early on a null dialog is not the case; a
			// null dialog returns before reaching here, so a later valid call can still
			// initialize.
			IsComboDialogInitiated = true;
		}

		void comboDialog_SetupCompleted(object sender, EventArgs e)
		{
			DBFieldComboDialog comboDialog = sender as DBFieldComboDialog;
			if (comboDialog != null)
			{
				if (comboDialog.ComboDialogDataGrid == null)
				{
					Trace.Write("DataGridColumnUtil.Init called before comboDialog is setup.");
					return;
				}
				comboDialog.DropDownOpened += new EventHandler(comboDialog_DropDownOpened);
				comboDialog.DropDownClosed += new EventHandler(comboDialog_DropDownClosed);
				comboDialog.ComboDialogDataGrid.Sorting += ComboDialogDataGrid_Sorting;
				// Reordering is disabled for the drop-down grid, so the saved column order is
				// never applied there.
				comboDialog.ComboDialogDataGrid.CanUserReorderColumns = false;
				
				Init(comboDialog.ComboDialogDataGrid, null, DataGridKey, SortOrder,
					null, null);
			}
		}

		void comboDialog_DropDownClosed(object sender, EventArgs e)
		{
			DBFieldComboDialog comboDialog = sender as DBFieldComboDialog;
			if (comboDialog != null)
			{
				SaveColumnSortSettings(comboDialog.ComboDialogDataGrid);
			}
		}

		void comboDialog_DropDownOpened(object sender, EventArgs e)
		{
			DBFieldComboDialog comboDialog = sender as DBFieldComboDialog;
			if (comboDialog != null)
			{
				RestoreSortOrder(comboDialog.ComboDialogDataGrid);
			}
		}

		private void ComboDialogDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			PLRecalcableHelper.HandleSorting(sender, e, null);
			// The sort click inside an open drop-down could lose mouse capture and close the
			// popup. Capturing the subtree keeps the popup open.
			if (dBFieldComboDialog.IsDropDownOpen)
			{
				Mouse.Capture(dBFieldComboDialog, CaptureMode.SubTree);
			}
		}

		public void Init(ExtDataGrid dataGrid, IGroupable groupableObject, string dataGridKey)
		{
			Init(dataGrid, groupableObject, dataGridKey, null, null, null);
		}

		public void Init(ExtDataGrid dataGrid, IGroupable groupableObject, string dataGridKey,
			List<SortDescription> sortOrder)
		{
			Init(dataGrid, groupableObject, dataGridKey, sortOrder, null, null);
		}

		public void Init(ExtDataGrid dataGrid, IGroupable groupableObject, string dataGridKey,
			List<SortDescription> sortOrder,
			SelectListColumnsDialog.ValidateSelectedColumnsDelegate validateSelectedColumnsHandler, DataGridColumnsChanged dataGridColumnsChangedHandler)
		{
			// Calling Init again detaches the handlers from the grid passed in now, not from the
			// grid stored earlier. The original list is reset only when it was not supplied by the
			// container.
			if (isInitiated)
			{
				dataGrid.ColumnReordered -= dataGrid_ColumnReordered;
				dataGrid.PreviewMouseLeftButtonUp -= dataGrid_PreviewMouseLeftButtonUp;
				dataGrid.PreviewMouseRightButtonUp -= dataGrid_PreviewMouseRightButtonUp;
				if (dataGrid != null)
				{
					dataGrid.DataGrid_SortOrderChanged -= extDataGrid_SortOrderChanged;
				}
				dataGrid.Unloaded -= dataGrid_Unloaded;
				if (!orgSettingsProvidedByContainer)
				{
					originalListFieldEntries = null;
				}
				isInitiated = false;
			}
			if (!isInitiated)
			{
				isInitiated = true;
				DataGridKey = dataGridKey;
				this.dataGrid = dataGrid;
				this.groupableObject = groupableObject;

				this.validateSelectedColumnsHandler = validateSelectedColumnsHandler;
				if (this.validateSelectedColumnsHandler != null)
				{
					CanHandleColumnSettings = true;
				}
		

				this.dataGridColumnsChangedHandler = dataGridColumnsChangedHandler;

				// Without a container-supplied list, the grid's current columns become the
				// originals; a width of -1 (auto) maps to a null width.
				if (OriginalListFieldEntries == null)
				{
					List<ColumnWidth> list = GetCurrentColumnWidths();
					originalListFieldEntries = new List<ListFieldEntry>();
					foreach (var item in list)
					{
						ListFieldEntry entry = new ListFieldEntry();
						entry.Hdr = item.Hdr;
						if (item.Width != -1)
							entry.Width = item.Width;
						else
							entry.Width = null;
						OriginalListFieldEntries.Add(entry);
					}
				}

				dataGrid.ColumnReordered += dataGrid_ColumnReordered;
				dataGrid.PreviewMouseLeftButtonUp += dataGrid_PreviewMouseLeftButtonUp;
				dataGrid.PreviewMouseRightButtonUp += dataGrid_PreviewMouseRightButtonUp;
				if (dataGrid != null)
				{
					dataGrid.DataGrid_SortOrderChanged += extDataGrid_SortOrderChanged;
				}
				dataGrid.Unloaded += dataGrid_Unloaded;


				// Columns must be restored before sorting, because the sort lookup resolves
				// headers against the restored columns.
				RestoreSavedUserColumnSettings(dataGrid);
				RestoreGrouping();
				RestoreSortOrder(dataGrid);
			}
		}

		/// <summary>
		/// Track sorting changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void extDataGrid_SortOrderChanged(object sender, RoutedEventArgs e)
		{
			SaveColumnSortSettings(sender as ExtDataGrid);
		}


		public static string GetColumnHeaderKey(DataGridColumn column)
		{
			return GetColumnHeaderKey(column.Header.ToString());
		}

		public static string GetColumnHeaderKey(string headerText)
		{
				return headerText
						.Replace("\r\n", "_")
						.Replace(" ", "")
						.Replace("=", "_").Replace("|", "_");
		}

		private static bool IsHdrEq(string hdr1, string hdr2)
		{
			return GetColumnHeaderKey(hdr1).StrEq(GetColumnHeaderKey(hdr2));
		}

		/// <summary>
		/// Currently, this restores column sizes, not contents...
		/// </summary>
		/// <param name="dataGrid"></param>
		/// <remarks>
		/// The Style for the DataGrid is to blame. If any TargetProperty="Width" occurs in
		/// the style, then the columns will not be saved or restored to user preference.
		/// </remarks>
		private void RestoreSavedUserColumnSettings(ExtDataGrid dataGrid)
		{
			try
			{
				// Columns can only be rebuilt from the stored setting when the container supplied
				// the original column list. Otherwise only widths and order of the existing
				// columns are adjusted.
				bool canRestoreColumnVisibility = orgSettingsProvidedByContainer;
				int MINCOLUMNWIDTH = 30;

				string setting = DataGridColumnUtilHelper.GetColumnSettings(DataGridKey);
				if (!setting.IsEmpty())
				{
					if (canRestoreColumnVisibility)
					{
						// Columns are rebuilt in stored order, so only saved headers that match an
						// original entry reappear. Headers no longer in the original list are
						// dropped.
						DataGridExtension.ClearColumns(this.dataGrid);
					}

					// The stored string is "hdr=width|hdr=width|..." with a trailing '|', which
					// leaves an empty last element. The Length check below skips that element.
					string[] colSettings = setting.Split('|', '|');
					string[] colWidth;
					int ix = 0;
					int userFieldNo = 0;
					int columnCount = dataGrid.Columns.Count;
					var columns = new DataGridColumn[columnCount];
					Dictionary<string, int> dict = new Dictionary<string,int>();

					foreach (var cs in colSettings)
					{
						if (cs.Length > 0)
						{
							// Each stored entry has the form "header=width"; a malformed entry
							// stops parsing, so any entries after it are ignored.
							colWidth = cs.Split('=', '=');
							if (colWidth.Length != 2)
								break;
							var hdr = colWidth[0];
							int found;
							// Only the first occurrence of a header is applied. Later duplicates
							// in the stored string are skipped, so the first saved width and
							// position win.
							if (!dict.TryGetValue(hdr, out found))
							{
								//remember
								dict.Add(hdr, 0);

								int width = Convert.ToInt32(colWidth[1]);

								if (canRestoreColumnVisibility)
								{
									// find the data grid column from the stored original list
									foreach (ListFieldEntry lfe in OriginalListFieldEntries)
									{
										if (IsHdrEq(lfe.Hdr, hdr))
										{
											// if found duplicate from user settings, make sure it is unique
											if (lfe.IsUserField)
											{
												// Each user field gets a sequential Fld name
												// (UserField0, UserField1, ...) in the order the
												// fields are added, so bound field names stay
												// unique.
												lfe.Fld = "UserField" + userFieldNo.ToString();
												userFieldNo++;
											}


											Columns.Add(this.dataGrid, lfe);
											// set the width
											if (width > 2 && width < 1000)
												this.dataGrid.Columns[this.dataGrid.Columns.Count - 1].Width = width;

											break;
										}
									}
								}
								else
								{
									// In this branch a stored width below 30 is raised to 30, so a
									// column collapsed to 5 is restored at 30.
									if (width < MINCOLUMNWIDTH)
									{
										width = MINCOLUMNWIDTH;
									}
									foreach (DataGridColumn col in dataGrid.Columns)
									{
										if (IsHdrEq(col.Header.ToString(), hdr))
										{
											columns[ix++] = col;
											if (width > 2 && width < 1000)
											{
												if (col.Width != width)
												{
													col.Width = width;
												}
												// The loop stops at the first matching column only
												// when the width is in range. With an out-of-range
												// width it keeps scanning, and a second column with
												// the same header key is also recorded in the order
												// array.
												break;
											}
										}
									}
								}
							}
						}

					}

					// restore column order
					if (ix == columnCount && dataGrid.CanUserReorderColumns == true)
					{
						bool dummyItem = false;
						IEnumerable enumeration = dataGrid.ItemsSource;
						try
						{
							List<DataGridColumnUtilItem> dummyItemList = new List<DataGridColumnUtilItem>();
							// An empty but bound grid gets a one-item placeholder source while
							// DisplayIndex values are assigned. The finally block always puts the
							// caller's source back.
							if (dataGrid.ItemsSource != null && dataGrid.Items.Count == 0)
							{
								dummyItemList.Add(new DataGridColumnUtilItem());
								dataGrid.ItemsSource = dummyItemList;
								dummyItem = true;
							}

							bool columnDisplayIndexFixAttempted = false;

							int i = 0;
							foreach (DataGridColumn column in columns)
							{
								if (column.DisplayIndex != i)
								{
									// The measure call is made at most once per restore, and only
									// when at least one column actually has to move.
									if (!columnDisplayIndexFixAttempted)
									{
										dataGrid.CallMeasureOverrideFix(); // perhaps needed?
										columnDisplayIndexFixAttempted = true;
									}
									column.DisplayIndex = i;
								}
								i++;
							}
						}
						finally
						{
							if (dummyItem)
							{
								dataGrid.ItemsSource = enumeration;
							}
						}
					}

					if (HandleColumnVisibility != null)
					{
						HandleColumnVisibility();
					}
				}
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}
		}

		/// <summary>
		/// Save column size - now save columns ORDER as well
		/// </summary>
		/// <param name="dataGrid"></param>
		private void SaveColumnSettings(ExtDataGrid dataGrid)
		{
			try
			{
				string colwidth = DataGridColumnUtilHelper.GetColumnSettings(DataGridKey);
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < dataGrid.Columns.Count; i++)
				{
						// Columns are written in display order, not collection order, so the saved
						// string records what the user sees.
						var column = dataGrid.ColumnFromDisplayIndex(i);
						int colWidth = -1;
							// ActualWidth is truncated to whole pixels. Auto-width columns are
							// therefore stored as fixed widths too.
							colWidth = (int)column.ActualWidth;

						sb.Append(string.Format("{0}={1}|", GetColumnHeaderKey(column), colWidth));
				}

				// The helper is written to only when the serialized string differs from what is
				// already stored.
				if (!sb.ToString().Equals(colwidth))
				{
					DataGridColumnUtilHelper.StoreColumnSettings(DataGridKey, sb.ToString());
				}
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}
		}

		internal void SaveColumnSortSettings(ExtDataGrid dataGrid)
		{
			try
			{
				// An empty sort list is never saved, so clearing the sort leaves the previous
				// saved sort in place.
				if (dataGrid != null && dataGrid.Items != null && dataGrid.Items.SortDescriptions != null && dataGrid.Items.SortDescriptions.Count > 0)
				{
					string setting = DataGridColumnUtilHelper.GetColumnSortSettings(DataGridKey);
					StringBuilder sb = new StringBuilder();

					foreach (var sortItem in dataGrid.Items.SortDescriptions)
					{
						// The format is "property=+|" for ascending and "property=-|" for
						// descending, one entry per sort level in priority order.
						sb.Append(string.Format("{0}={1}|", sortItem.PropertyName, sortItem.Direction == ListSortDirection.Ascending ? "+" : "-"));
					}
					if (!sb.ToString().Equals(setting))
					{
						DataGridColumnUtilHelper.StoreColumnSortSettings(DataGridKey, sb.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}
		}

		private void dataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			bool save = false;
			// Saving happens only when the button is released over a header, a header gripper
			// (column resize) or the scroll viewer. Clicks in data cells do not trigger a save.
			if (Mouse.DirectlyOver is System.Windows.Controls.Primitives.Thumb)
			{
				if ((Mouse.DirectlyOver as System.Windows.Controls.Primitives.Thumb).Name.EndsWith("HeaderGripper"))
					save = true;
			}
			else if (Mouse.DirectlyOver is System.Windows.Controls.Border)
			{
				Border brd = Mouse.DirectlyOver as System.Windows.Controls.Border;
				if (brd.TemplatedParent is System.Windows.Controls.Primitives.DataGridColumnHeader)
					save = true;
				else if (brd.TemplatedParent is System.Windows.Controls.Primitives.Thumb)
				{
					System.Windows.Controls.Primitives.Thumb thmb = brd.TemplatedParent as System.Windows.Controls.Primitives.Thumb;
					if (thmb != null && thmb.Name.EndsWith("HeaderGripper"))
						save = true;
				}
			}
			else if (Mouse.DirectlyOver is System.Windows.Controls.Primitives.DataGridColumnHeader)
				save = true;
			else if (Mouse.DirectlyOver is System.Windows.Controls.ScrollViewer)
				save = true;

			if (save)
				SaveColumnSettings(sender as ExtDataGrid);
		}

		private void dataGrid_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		void dataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
		{
			SaveColumnSettings(sender as ExtDataGrid);
		}

		private void dataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (PLRecalcableHelper.FindVisualParent<System.Windows.Controls.Primitives.DataGridColumnHeader>(Mouse.DirectlyOver as UIElement) != null)
			{
				ContextMenu rctmnu = new ContextMenu();
				MenuItem selectListColsMItem;
				if (CanHandleColumnSettings)
				{
					selectListColsMItem = new MenuItem();
					selectListColsMItem.Header = "Kolumninställningar...";
					selectListColsMItem.Click += new RoutedEventHandler(selectListColumns_Click);
					rctmnu.Items.Add(selectListColsMItem);
				}

				selectListColsMItem = new MenuItem();
				selectListColsMItem.Header = "Återställ kolumner...";
				selectListColsMItem.Click += new RoutedEventHandler(restoreColumns_Click);
				rctmnu.Items.Add(selectListColsMItem);

				rctmnu.IsOpen = true;
				e.Handled = true;
			}
		}

		private void selectListColumns_Click(object sender, RoutedEventArgs e)
		{
			HandleSelectColumns();
		}

		public void HandleSelectColumns()
		{
			// Column selection needs the container-supplied original list, because columns are
			// rebuilt from it.
			if (!orgSettingsProvidedByContainer)
				return;


			// get a list of fixed columns


			List<ListFieldEntry> listFieldEntries = OriginalListFieldEntries;
			List<FixedColumnInfo> fixedColumns = new List<FixedColumnInfo>();
			List<ListFieldEntry> defaultColumns = GetDefaultColumns();
			for (int i = 0; i < dataGrid.Columns.Count; i++)
			{
				var column = dataGrid.ColumnFromDisplayIndex(i);
				for (int j = 0; j < listFieldEntries.Count; j++)
				{
					ListFieldEntry lfe = listFieldEntries[j];
					if (lfe.IsFixed && IsHdrEq(GetColumnHeaderKey(column), lfe.Hdr))
					{
						// Fixed columns are remembered by their index in the original list
						// together with their current visibility, so they are re-added first in
						// their current display order.
						fixedColumns.Add(new FixedColumnInfo(column.Visibility, j));
						break;
					}
				}
			}

			List<DataGridColumnUtil.ColumnWidth> list = GetCurrentColumnWidths();
			var currentlfes = new List<ListFieldEntry>();

			foreach (var item in list)
			{
				foreach (var lfe in listFieldEntries)
				{
					if (IsHdrEq(item.Hdr, lfe.Hdr))
					{
						currentlfes.Add(lfe);
						break;
					}
				}
			}

			SelectListColumnsDialog selectListColumnsDialog =
				new SelectListColumnsDialog(listFieldEntries,
				currentlfes, defaultColumns, validateSelectedColumnsHandler);

			if (selectListColumnsDialog.ShowDialog((ContentControl)DataGridColumnUtilHelper.GetCurrentMuc()) == DialogResult.OK)
			{
				DataGridExtension.ClearColumns(dataGrid);

				// Fixed columns occupy the first positions, so index i addresses the column just
				// added.
				for (int i = 0; i < fixedColumns.Count; i++)
				{
					Columns.Add(dataGrid, OriginalListFieldEntries[fixedColumns[i].columnIx]);
					dataGrid.Columns[i].Visibility = fixedColumns[i].Visibility;
				}

				int userFieldNo = 0;
				foreach (ListFieldEntry lfe in selectListColumnsDialog.SelectedColumns)
				{
					if (!lfe.IsFixed)
					{
						if (lfe.IsUserField)
						{
							lfe.Fld = "UserField" + userFieldNo.ToString();
							userFieldNo++;
						}
						Columns.Add(dataGrid, lfe);
					}

					foreach (var item in list)
					{
						if (IsHdrEq(item.Hdr, lfe.Hdr))
						{
							// A width of -1 restores auto sizing. Columns that were not shown
							// before keep their default width.
							if (item.Width == -1)
								dataGrid.Columns[dataGrid.Columns.Count - 1].Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
							else if (item.Width > 0)
								dataGrid.Columns[dataGrid.Columns.Count - 1].Width = item.Width;
						}
					}
				}
				if (dataGridColumnsChangedHandler != null)
				{
					dataGridColumnsChangedHandler();
				}

			
				SaveColumnSettings(dataGrid);
				SaveColumnSortSettings(dataGrid);
			}
		}

		/// <summary>
		/// This method returns the current dataGrid column widths and headers.
		/// A width of -1 means the column width is automatic - varying with content.
		/// </summary>
		/// <returns>List of column headers and widths</returns>
		private List<ColumnWidth> GetCurrentColumnWidths()
		{
			List<ColumnWidth> list = new List<ColumnWidth>();
			for (int i = 0; i < dataGrid.Columns.Count; i++)
			{
				var column = dataGrid.Columns[i];
				var item = new ColumnWidth();
				item.Hdr = GetColumnHeaderKey(column);
				item.Width = -1;

				if (!column.Width.IsAuto)
				{
					item.Width = column.ActualWidth;
				}
				list.Add(item);
			}
			return list;
		}

		private List<ListFieldEntry> GetCurrentColumns()
		{
			List<ListFieldEntry> list = new List<ListFieldEntry>();
			for (int i = 0; i < dataGrid.Columns.Count; i++)
			{
				var column = dataGrid.ColumnFromDisplayIndex(i);
				foreach(ListFieldEntry lfe in OriginalListFieldEntries)
				{
					if (IsHdrEq(lfe.Hdr, column.Header.ToString()))
					{
						list.Add(lfe);
					}
				}
			}
			return list;
		}

		private List<ListFieldEntry> GetDefaultColumns()
		{
			var list = from lfe in OriginalListFieldEntries where lfe.Visible == true select lfe;
			return list.ToList<ListFieldEntry>();
		}

		private void restoreColumns_Click(object sender, RoutedEventArgs e)
		{
			HandleRestoreColumns();
		}

		public void HandleRestoreColumns()
		{
			if (Message.Message.Query("Vill du återställa kolumninställningarna till programmets standardinställningar?", MessageBoxButton.YesNo, MessageBoxResult.No) != MessageBoxResult.Yes)
				return;

			if (orgSettingsProvidedByContainer)
			{
				DataGridExtension.ClearColumns(dataGrid);
				Columns.Add(dataGrid, OriginalListFieldEntries);
			}
			else
			{
				// fix column order first

				if (dataGrid.CanUserReorderColumns)
				{
					// This moves each column back to DisplayIndex equal to its collection index by
					// swapping it with the column currently in that slot.
					for (int i = 0; i < dataGrid.Columns.Count; i++)
					{
						if (i != dataGrid.Columns[i].DisplayIndex) // reorder columns...
						{
							for (int j = i + 1; j < dataGrid.Columns.Count; j++)
							{
								if (dataGrid.Columns[j].DisplayIndex == i)
								{
									dataGrid.Columns[j].DisplayIndex = dataGrid.Columns[i].DisplayIndex;
									dataGrid.Columns[i].DisplayIndex = i;
									break;
								}
							}
						}

					}
				}
				

				for (int i = 0; i < dataGrid.Columns.Count; i++)
				{
					DataGridColumn column = dataGrid.Columns[i];
					// This relies on the original list matching the grid columns index for index,
					// which holds when the list was built from this grid in Init.
					if (OriginalListFieldEntries[i].Width == null)
					{
						column.Width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
					}
					else
					{
						column.Width = OriginalListFieldEntries[i].Width.Value;
					}
				}
			}

			DataGridColumnUtilHelper.RestoreOriginalColumnSettings(DataGridKey);
			if (dataGridColumnsChangedHandler != null)
			{
				dataGridColumnsChangedHandler();
			}
			if (HandleColumnVisibility != null)
			{
				HandleColumnVisibility();
			}
		}



		public List<ListFieldEntry> GetListOfColumnsToDisplayHandler()
		{
			return GetCurrentColumns();
		}

		public List<SortDescription> CollectSortOrder()
		{
			List<SortDescription> sortDsc = new List<SortDescription>();
			if (dataGrid != null && dataGrid.Items != null && dataGrid.Items.SortDescriptions != null)
			{
				foreach (SortDescription sd in dataGrid.Items.SortDescriptions)
				{
					sortDsc.Add(sd);
				}
			}
			return sortDsc;
		}


		internal void RestoreGrouping()
		{
			if (groupableObject != null)
			{
				// The grouping preference is keyed by the groupable object's label, not by the
				// grid key.
				bool bGroupCust = DataGridColumnUtilHelper.GetGroupCustomers(groupableObject.Label);
				groupableObject.UseGrouping = bGroupCust;
			}
		}

		/// <summary>
		/// Restore sort order. Delegate the task since we do not know what sorting is appropriate
		/// for the dataGrid contents. 
		/// </summary>
		/// <param name="sortOrder"></param>
		public void RestoreSortOrder(List<SortDescription> sortOrder)
		{
			if (dataGrid != null && sortOrder != null && sortOrder.Count > 0)
			{
				dataGrid.Sort(sortOrder, groupableObject);
			}
		}

		public void RestoreSortOrder(ExtDataGrid dataGrid)
		{
			if (dataGrid != null)
			{
				string sortSettings = DataGridColumnUtilHelper.GetColumnSortSettings(DataGridKey);
				if (!sortSettings.IsEmpty())
				{
					List<SortDescription> sortOrder = new List<SortDescription>();

					// Entries have the form "header=+" or "header=-". Any value other than "-"
					// sorts ascending. Headers without a matching column are skipped.
					foreach (string colSort in sortSettings.Split('|', '|'))
					{
						if (colSort.Length > 0)
						{
							string[] colWidth = colSort.Split('=', '=');
							if (colWidth.Length != 2)
								break;
							DataGridColumn column = dataGrid.GetColumn(colWidth[0]);
							if (column != null)
							{
								ListSortDirection sortDirection;
								if (colWidth[1].Equals("-"))
									sortDirection = ListSortDirection.Descending;
								else
									sortDirection = ListSortDirection.Ascending;

								sortOrder.Add(new SortDescription(column.SortMemberPath, sortDirection));
							}
						}
					}
					bool reSort = false;

					// The grid is re-sorted only when the restored sort differs from the current
					// sort in count or in any position.
					if (dataGrid.Items.SortDescriptions.Count == sortOrder.Count)
					{
						for (int i = 0; i < sortOrder.Count; i++)
						{
							if (!dataGrid.Items.SortDescriptions[i].Equals(sortOrder[i]))
							{
								reSort = true;
								break;
							}
						}
					}
					else
						reSort = true;

					if (reSort)
					{
						// If no saved header matches a column, all sort arrows are cleared instead
						// of sorting.
						if (sortOrder.Count == 0)
						{
							foreach (DataGridColumn column in dataGrid.Columns)
							{
								column.SortDirection = null;
							}
						}
						else
							RestoreSortOrder(sortOrder);
					}
				}
			}
		}
	}
}
