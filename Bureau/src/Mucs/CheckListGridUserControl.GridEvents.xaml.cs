/*
 * Handles the check list grid's cell events, column-width settings and customer grouping. A mouse
 * press on a cell records its column and row indexes, and the delete and active/not-active actions
 * later act on that cell. The date picker in column 8 writes its value back and saves the cell
 * when focus leaves and the date has changed. Column widths are stored in the program user's app
 * settings under a key built from the check list id and the display mode, as a string of
 * header-key=width pairs. Grouping is read from and set on whichever module screen is current, and
 * each sort re-marks the last row of every customer group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using BureauServer.BusinessObjects;
using System.Runtime.CompilerServices;
using Util.Diagnostics;
using BureauServer;
using BureauServer.Database;
using System.Diagnostics;
using Activity = BureauServer.BusinessObjects.Activity;
using WPFUtil.DataGridColumnUtil;
using Util.DataTypeExtension;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using System.Windows.Shell;
using WPFUtil.WindowSupport;
using WPFUtil.PLRecalcableSupport;


using Microsoft.Win32;
using System.IO;
using System.Text;
using Util;
using System.Windows.Media.TextFormatting;
using System.Net.Mail;
using WPFUtil.DataGrid;


namespace Bureau.Mucs
{
    /// <summary>
    /// Interaction logic for CheckListGridUserControl.xaml
    /// </summary>
    public partial class CheckListGridUserControl : UserControl, IPLRecalcable, IGroupable
    {
        #region CheckListDataGrid events

        private void DataGridCell_PreviewMouseDown(Object sender, MouseEventArgs e)
        {
            // In demo mode the press is marked handled, so the grid neither selects nor edits the
            // cell and no indexes are recorded.
            if (ShowDemoData)
            {
                e.Handled = true;
                return;
            }

            DataGridRow row = FindRow(sender as DependencyObject);

            DataGridCell cell = (DataGridCell)sender;
            if (cell != null && row != null)
            {
                // These two fields carry the pressed cell's position to the later context-menu
                // actions; CanDeleteCell reads the column index back and checks it against the
                // column count.
                currentMouseDownColIndex = GetCLCIndex(cell.Column);
                currentMouseDownRowIndex = FindRowIndex(row);

                // Only cells whose content is a ContentPresenter go on to the check below; the
                // indexes above are still recorded for any other content.
                if (!(cell.Content is ContentPresenter))
                    return;


                if (this.CheckListDataGrid.SelectedItem == null)
                    return;

                // True when the pressed column is the one whose cell in the selected row belongs
                // to the IncomeTaxesIndividualRespiteGranted activity, found by comparing its
                // position in CheckListCells with the pressed column's index.
                bool b = (CheckListDataGrid.SelectedItem as CheckListRow).CheckListCells.FindIndex(cc => cc.CheckListColumn.ActivityId == Activity.IncomeTaxesIndividualRespiteGranted).Equals(GetCLCIndex(cell.Column));

                if(b)
                {
                    // Looks up the element named datePicker8 in the cell's visual tree.
                    var cpdatePicker8 = ControlSupport.FindVisualChild<FrameworkElement>(cell, "datePicker8");

                    if(cpdatePicker8 != null)
                    {
                        var cpBool = cell.IsAncestorOf(cpdatePicker8);
                    }
                }
            }
        }

        public bool CanDeleteCell()
        {
            // Works from the column recorded by the last mouse press on a cell, not from the
            // grid's current cell.
            CheckListRow row = this.CheckListDataGrid.SelectedItem as CheckListRow;

            // A value of -1 means no column has been recorded. The upper bound keeps the lookup
            // inside the row's CheckListCells list; for example, index 5 with 5 columns gives
            // false.
            if (row != null && currentMouseDownColIndex > -1 && currentMouseDownColIndex < CheckListMatrix.CheckListColumns.Count)
            {
                CheckListCell cell = row.CheckListCells[currentMouseDownColIndex];
                if (cell.IsEnabled && cell.CheckPoint != null)
                {
                    // A cell can be deleted only if it is enabled, has a checkpoint and that
                    // checkpoint has a signed date; an unsigned checkpoint gives false.
                    return cell.CheckPoint.SignedDate.HasValue;
                }
            }

            return false;
        }

        #endregion
        #region goto customer

        internal void GotoCustomerRecord()
        {
            // Calls the GotoCustomer handler directly with empty routed event arguments, so code
            // can trigger the same action without a click.
            GotoCustomer(this, new RoutedEventArgs());
        }

        internal void SetCellActiveNotActive()
        {
            // Passes a new MenuItem named ActiveNotActive to the context-menu handler in place of
            // the clicked item.
            var selectedMenuItemStatus = new MenuItem();
            selectedMenuItemStatus.Name = "ActiveNotActive";

            SetCellActiveNotActive_CheckListDataGrid(selectedMenuItemStatus, new RoutedEventArgs());
        }

        internal void CheckListDataGridDeleteCell()
        {
            // Passes a new MenuItem named DeleteCell to the delete handler, so it runs as if that
            // menu entry had been clicked.
            var menuItemDelete = new MenuItem();
            menuItemDelete.Name = "DeleteCell";

            DeleteCell_CheckListDataGrid(menuItemDelete, new RoutedEventArgs());

        }
        #endregion

        private void dtGrid_ScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            
        }


        private void CheckListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        #region CheckListDataGrid events - PLI STATUS

        

        private void datePicker8_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is DatePicker)
            {
                var dp = sender as DatePicker;
                // Only the picker named datePicker8 is handled here. Other pickers that share this
                // handler are ignored.
                if (dp != null && dp.Name.Equals("datePicker8"))
                {
                    DataGridCellInfo currentCell = CheckListDataGrid.CurrentCell;
                    // The grid's current cell must also be in column 8. Otherwise focus leaving
                    // the picker while another column is current does not save.
                    if (currentCell.Column != null &&
                        GetCLCIndex(currentCell.Column) == 8)
                    {
                        // If the change query returns false, the edit is abandoned before anything
                        // reaches the binding source or storage.
                        if (!pLRecalcableHelper.PLQueryChange_Fix(sender, new RoutedEventArgs()))
                            return;
                        // The binding is pushed to the source before SaveCell, so the save works
                        // with the date shown in the picker.
                        UpdateSourceIfDirty(dp, DatePicker.SelectedDateProperty);

                        SaveCell();
                    }
                }

            }
        }

        private void datePicker8_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        private void datePicker8_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender is DatePicker)
            {
                var dp = sender as DatePicker;
                if (dp != null && dp.Name.Equals("datePicker8"))
                {
                    // Holds the date as it was on entry. A save happens only if the steps below
                    // leave a different value.
                    DateTime? selectedDate = (sender as DatePicker).SelectedDate;
                    // Starts as null and is passed by ref to TryParseDateTime. Whatever value it
                    // ends with replaces SelectedDate when the two differ.
                    DateTime? tempDate = null;
                    if (!dp.Text.IsEmpty())
                    {
                        // Typed text is parsed here because the picker may not yet have turned it
                        // into SelectedDate when focus starts to leave.
                        dp.Text.TryParseDateTime(ref tempDate);
                        if (tempDate != dp.SelectedDate)
                        {
                            dp.SelectedDate = tempDate;
                        }
                    }
                    else
                    {
                        // On empty text the picker is made consistent by clearing SelectedDate.
                        // For example, text erased while a date was still selected ends with null,
                        // which differs from the entry value and leads to a save.
                        if (!dp.Text.IsEmpty())
                        {
                            dp.Text = string.Empty;
                        }
                        if (dp.SelectedDate != null)
                        {
                            dp.SelectedDate = null;
                        }
                    }
                    // Comparing against the entry value means leaving the picker without changing
                    // the date writes nothing.
                    if (selectedDate != dp.SelectedDate)
                    {

                        DataGridCellInfo currentCell = CheckListDataGrid.CurrentCell;
                        if (currentCell.Column != null &&
                            GetCLCIndex(currentCell.Column) == 8)
                        {
                            // Same sequence as in datePicker8_LostFocus: query the change, push
                            // the binding, then save. A refused query leaves SelectedDate as set
                            // above but unsaved.
                            if (!pLRecalcableHelper.PLQueryChange_Fix(sender, new RoutedEventArgs()))
                                return;
                            UpdateSourceIfDirty(dp, DatePicker.SelectedDateProperty);

                            SaveCell();
                        }
                    }
                }

            }
        }



        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only in DEBUG
        /// builds; release builds drop them.
        /// </summary>
        [Conditional("DEBUG")]
        private void xamlGenerate()
        {
            // Cell data templates for one column. "##" marks the column index, and the two
            // "#...MaxLen#" tokens mark text box length limits.
            string c = @"<DataTemplate x:Key=""editActivity##""><DockPanel Background=""{Binding Path=CheckListCells[##].CellBackground}"" ><TextBox IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" Background=""{Binding Path=CheckListCells[##].CellBackground}"" PreviewKeyDown=""cell_Date_PreviewKeyDown""  MouseRightButtonDown=""cell_RBDown"" TextChanged=""cellTextChanged"" PreviewLostKeyboardFocus=""cellPreviewLostKeyboardFocus"" LostFocus=""cellLostFocus"" x:Name=""date##"" Width=""50"" MaxLength=""10"" DockPanel.Dock=""Left"" TabIndex=""1"" Text=""{Binding Path=CheckListCells[##].Date}"" PreviewMouseDoubleClick=""editActivity_PreviewMouseDoubleClick"" PreviewMouseRightButtonDown=""editActivity_PreviewMouseRightButtonDown"" /><Button x:Name=""cellBtn##"" DockPanel.Dock=""Right"" TabIndex=""3"" Visibility=""{Binding Path=CheckListCells[##].HasNotes, Converter={x:Static conv:BoolVisibilityConverter.Instance}}"" IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" Click=""cellbutton_Click"" Height=""17"" Style=""{DynamicResource CheckListImageButtonStyle}""><Image x:Name=""btnImage##"" Source=""{Binding Path=CheckListCells[##].ButtonImage}"" /></Button><TextBox IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" Background=""{Binding Path=CheckListCells[##].CellBackground}""  MouseRightButtonDown=""cell_RBDown"" TextChanged=""cellTextChanged"" PreviewLostKeyboardFocus=""cellPreviewLostKeyboardFocus"" LostFocus=""cellLostFocus"" x:Name=""sign##"" MinWidth=""40"" MaxLength=""#SignMaxLen#"" TabIndex=""2"" Text=""{Binding Path=CheckListCells[##].Signature}"" PreviewMouseDoubleClick=""editActivity_PreviewMouseDoubleClick"" PreviewMouseRightButtonDown=""editActivity_PreviewMouseRightButtonDown"" /></DockPanel></DataTemplate> <DataTemplate x:Key=""showOnlineMsg##""><DockPanel Background=""{Binding Path=CheckListCells[##].CellBackground}"" ><wu:ImageButton x:Name=""imgbtnOnline##"" DockPanel.Dock=""Right"" IsEnabled=""false"" DisabledImage=""/Resources/Images/connection_icon.png"" MouseOverImage=""/Resources/Images/connection_icon_mouseover.png"" Width=""17"" Style=""{DynamicResource ImageButtonDefaultStyle}"" Visibility=""{Binding Path=CheckListCells[##].HasOnlineService, Converter={x:Static conv:BoolVisibilityConverter.Instance}}"" ToolTip=""{Binding Path=CheckListCells[##].OnlineToolTip}"" ToolTipService.ShowOnDisabled=""True"" MaxWidth=""17""/><TextBlock Margin=""0"" Padding=""0"" VerticalAlignment=""Center"" x:Name=""text##"" Text=""{Binding Path=CheckListCells[##].Text}"" ToolTip=""{Binding Path=CheckListCells[##].OnlineToolTip}""  IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}""/> </DockPanel></DataTemplate> <DataTemplate x:Key=""showText##""><DockPanel Background=""{Binding Path=CheckListCells[##].CellBackground}"" ><wu:HyperLinkTextBlock Margin=""0"" Padding=""0"" VerticalAlignment=""Center"" MouseLeftButtonDown=""cell_LBDown"" MouseRightButtonDown=""cell_RBDown"" MinWidth=""10"" x:Name=""text##"" Text=""{Binding Path=CheckListCells[##].Text}""  Style=""{DynamicResource WuGridHyperLinkStyle}""  IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" /> </DockPanel></DataTemplate> <DataTemplate x:Key=""editText##""><DockPanel Background=""{Binding Path=CheckListCells[##].CellBackground}"" ><TextBox MouseRightButtonDown=""cell_RBDown"" TextChanged=""cellTextChanged"" PreviewLostKeyboardFocus=""cellPreviewLostKeyboardFocus"" LostFocus=""cellLostFocus"" x:Name=""text##"" Margin=""0"" Padding=""0"" MinWidth=""10"" MaxLength=""#TextMaxLen#"" VerticalAlignment=""Center"" Text=""{Binding Path=CheckListCells[##].Text}""  IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" /> </DockPanel></DataTemplate> <DataTemplate x:Key=""editDate##""><DockPanel Background=""{Binding Path=CheckListCells[##].CellBackground}"" ><TextBox PreviewKeyDown=""cell_Date_PreviewKeyDown"" MouseRightButtonDown=""cell_RBDown"" TextChanged=""cellTextChanged"" PreviewLostKeyboardFocus=""cellPreviewLostKeyboardFocus"" LostFocus=""cellLostFocus"" x:Name=""date##"" Margin=""0"" Padding=""0"" MinWidth=""10"" MaxLength=""10"" VerticalAlignment=""Center"" Text=""{Binding Path=CheckListCells[##].Text}""  IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" /> </DockPanel></DataTemplate> <DataTemplate x:Key=""chkActivity##""><Grid Background=""{Binding Path=CheckListCells[##].CellBackground}"" ><Button x:Name=""cellBtn##"" HorizontalAlignment=""Right"" TabIndex=""3"" Visibility=""{Binding Path=CheckListCells[##].HasNotes, Converter={x:Static conv:BoolVisibilityConverter.Instance}}"" IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" Click=""cellbutton_Click"" Height=""17"" Style=""{DynamicResource CheckListImageButtonStyle}""><Image x:Name=""btnImage##"" Source=""{Binding Path=CheckListCells[##].ButtonImage}"" /></Button><CheckBox  PreviewKeyDown=""cell_CheckBox_PreviewKeyDown"" PreviewMouseLeftButtonUp=""cell_CheckBox_PreviewMouseLeftButtonDown"" Click=""cell_Checked"" HorizontalAlignment=""Center"" x:Name=""chk##"" IsChecked=""{Binding Path=CheckListCells[##].IsChecked}""  IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}""  Margin=""0,2,0,1""/> </Grid></DataTemplate> <DataTemplate x:Key=""rbActivity##""><Grid Background=""{Binding Path=CheckListCells[##].CellBackground}"" ><RadioButton  PreviewKeyDown=""cell_CheckBox_PreviewKeyDown"" PreviewMouseLeftButtonUp=""cell_CheckBox_PreviewMouseLeftButtonDown"" Click=""cell_Checked"" HorizontalAlignment=""Center"" x:Name=""chk##"" IsChecked=""{Binding Path=CheckListCells[##].IsRbChecked}""  IsEnabled=""{Binding Path=CheckListCells[##].IsEnabled}"" /> </Grid></DataTemplate> ";
            // The length limits come from the database definitions of ProgramUsers.Signature and
            // CheckPoints.InfoText, so the generated MaxLength values follow the stored field
            // sizes.
            c = c.Replace("#SignMaxLen#", AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.ProgramUsers, "Signature").ToString());
            c = c.Replace("#TextMaxLen#", AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.CheckPoints, "InfoText").ToString());
            string x = string.Empty;
            // Makes one copy of the templates for each index from 0 to MaxNoOfColumns - 1. For i =
            // 3, the keys become editActivity3, showText3 and so on, and the bindings read
            // CheckListCells[3].
            for (int i = 0; i < MaxNoOfColumns; i++)
            {
                x += c.Replace("##", string.Format("{0}",i)) + "\r\n";
            }
        }
        private void CheckListDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool dbgTest = false;

            // Checks the element under the pointer at release: a header gripper thumb, a border
            // templated by a column header or by such a thumb, a column header itself, or the
            // scroll viewer.
            if (Mouse.DirectlyOver is Thumb)
            {
                if ((Mouse.DirectlyOver as Thumb).Name.EndsWith("HeaderGripper"))
                {
                    dbgTest = true;
                }
            }

            if (Mouse.DirectlyOver is Border)
            {
                Border b = Mouse.DirectlyOver as Border;
                if (b.TemplatedParent is DataGridColumnHeader)
                {
                    dbgTest = true;
                }
                else
                {
                    if (b.TemplatedParent is Thumb)
                    {
                        Thumb t = ((Thumb)b.TemplatedParent);
                        if (t != null && t.Name.EndsWith("HeaderGripper"))
                        {
                            dbgTest = true;
                        }
                    }
                }
            } else if (Mouse.DirectlyOver is DataGridColumnHeader)
            {
                dbgTest = true;
            }
            else if (Mouse.DirectlyOver is ScrollViewer)
            {
                dbgTest = true;
            }
        }

        private void CheckListDataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        private static string GetStoredColumnWidthPrefix(Guid checkListId, bool isShortDisplayMode)
        {
            string settingPrefix;
            // Short and long display modes get separate keys, "CLS_" and "CLL_" followed by the
            // check list's Guid, so each check list stores two sets of widths that do not affect
            // each other.
            if (isShortDisplayMode)
            {
                settingPrefix = "CLS_";
            }
            else
            {
                settingPrefix = "CLL_";
            }

            settingPrefix += checkListId.ToString();
            return settingPrefix;
        }

        /// <summary>
        /// Return current columnw-idths as a string, <columnname>=<width>|<columname>=<width>| ....
        /// </summary>
        private string GetCurrentColumnWidths()
        {
            StringBuilder sb = new StringBuilder();

            // Walks columns by display index, so pairs come out in the order the user sees after
            // any reordering. Widths are cut to whole numbers; 120.7 is stored as 120.
            for (int i = 0; i < CheckListDataGrid.Columns.Count; i++)
            {
                DataGridColumn column = CheckListDataGrid.ColumnFromDisplayIndex(i);
                sb.Append(String.Format("{0}={1}|", column.GetColumnHeaderKey(), (int)column.ActualWidth));
            }
            return sb.ToString();
        }

        public void RestoreColumnWidths(bool reset)
        {
            try
            {
                // The key depends on the current display mode, so switching modes restores the
                // other stored set of widths.
                string settingPrefix = GetStoredColumnWidthPrefix(_currentCheckList.CheckListId, IsShortDisplayMode());

                String columnSettings = string.Empty;
                if (reset)
                {
                    // On reset, the widths come from orgStoredColWidths and the settings store is
                    // asked to restore its original value for this key.
                    columnSettings = orgStoredColWidths;
                    App.ProgramUserAppSettings.RestoreOriginalColumnSettings(settingPrefix);
                }
                else
                {
                    columnSettings = App.ProgramUserAppSettings.GetColumnSettings(settingPrefix);
                }

                if (!columnSettings.IsEmpty())
                {
                    // The stored string ends with "|", so splitting gives an empty last entry; the
                    // length check below skips it.
                    String[] columns = columnSettings.Split('|');
                    String[] nameWidthArray;
                    int curColIdx = 0;
                    DataGridColumn[] dgArray = new DataGridColumn[CheckListDataGrid.Columns.Count];
                    foreach (var ncw in columns)
                    {
                        if (ncw.Length > 0)
                        {
                            // Each stored pair is compared with every column's header key. Columns
                            // with no stored pair keep their current width.
                            foreach (DataGridColumn dgc in CheckListDataGrid.Columns)
                            {
                                nameWidthArray = ncw.Split('=');
                                // An entry that does not split into exactly a key and a width ends
                                // the scan for that entry; later entries are still read.
                                if (nameWidthArray.Length != 2)
                                    break;
                                if (dgc.GetColumnHeaderKey().Equals(nameWidthArray[0]))
                                {
                                    dgArray[curColIdx++] = dgc;
                                    // A width that is not a number throws here. The catch below
                                    // reports it, and no later entries are applied.
                                    int x = Convert.ToInt32(nameWidthArray[1]);
                                    // Only widths from 3 to 999 are applied. For example,
                                    // "Name=120|Date=2|" sets Name to 120 and leaves Date as it
                                    // is.
                                    if (x > 2 && x < 1000)
                                        dgc.Width = x;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are reported through the diagnostic alert instead of being passed on, so
                // a bad stored string cannot stop the grid from loading.
                Util.Diagnostics.Debug.ExceptionAlert(exc);
            }
        }

        public static void DeleteStoredColumnWidths(Guid checkListId)
        {
            // Removes the stored widths for both display modes, since each mode has its own key.
            App.ProgramUserAppSettings.DeleteColumnSettings(GetStoredColumnWidthPrefix(checkListId, false));
            App.ProgramUserAppSettings.DeleteColumnSettings(GetStoredColumnWidthPrefix(checkListId, true));
        }

        public static void CopyStoredColumnWidths(Guid destCheckListId, Guid srcCheckListId)
        {
            // Copies the source check list's long-mode widths to the destination's long-mode key,
            // then does the same for short mode, so the destination starts with the same layout in
            // both modes.
            string settingPrefix = GetStoredColumnWidthPrefix(destCheckListId, false);
            string checkListSettingPrefix = GetStoredColumnWidthPrefix(srcCheckListId, false);
            App.ProgramUserAppSettings.StoreColumnSettings(settingPrefix,
                App.ProgramUserAppSettings.GetColumnSettings(checkListSettingPrefix));

            settingPrefix = GetStoredColumnWidthPrefix(destCheckListId, true);
            checkListSettingPrefix = GetStoredColumnWidthPrefix(srcCheckListId, true);
            App.ProgramUserAppSettings.StoreColumnSettings(settingPrefix,
                App.ProgramUserAppSettings.GetColumnSettings(checkListSettingPrefix));
        }

        #region IPLRecalcable Members

        public string Label
        {
            // This label is also the key that GetGroupInfo uses to read the stored grouping
            // choice.
            get { return this.SettingsLabel; }
        }
        #endregion

        #region IGroupable Members


        

        public bool UseGrouping
        {
            get
            {
                // The checkbox is read from whichever module screen is current. For the check list
                // module, it is read only when the form control exists; otherwise the other module
                // types are checked.
                if ((App.CurrentMuc is CheckListMuc) && this.checkListFormSuc != null)
                {
                    // A checkbox with no definite state (IsChecked null) counts as not grouped.
                    if (this.checkListFormSuc.GroupList.IsChecked == null)
                    {
                        return false;
                    }
                    else
                    {
                        return (bool)this.checkListFormSuc.GroupList.IsChecked;
                    }
                }
                else if (App.CurrentMuc is AnnualReportSendMuc)
                {
                    if ((App.CurrentMuc as AnnualReportSendMuc).GroupList.IsChecked == null)
                    {
                        return false;
                    }
                    else
                    {
                        return (bool)(App.CurrentMuc as AnnualReportSendMuc).GroupList.IsChecked;
                    }
                }
                else if (App.CurrentMuc is IncomeTaxSendMuc)
                {
                    if ((App.CurrentMuc as IncomeTaxSendMuc).GroupList.IsChecked == null)
                    {
                        return false;
                    }
                    else
                    {
                        return (bool)(App.CurrentMuc as IncomeTaxSendMuc).GroupList.IsChecked;
                    }
                }
                else if (App.CurrentMuc is RespiteMuc)
                {
                    if ((App.CurrentMuc as RespiteMuc).GroupList.IsChecked == null)
                    {
                        return false;
                    }
                    else
                    {
                        return (bool)(App.CurrentMuc as RespiteMuc).GroupList.IsChecked;
                    }
                }
                // Any other current module, or a check list module without its form control,
                // reports no grouping.
                return false;
            }
            set
            {
                if ((App.CurrentMuc is CheckListMuc) && this.checkListFormSuc != null)
                {
                    // After the checkbox is set, the module's own handler is called with the
                    // "GroupCustomers" property name. If no module type matches, the setter does
                    // nothing.
                    this.checkListFormSuc.GroupList.IsChecked = value;
                    (App.CurrentMuc as CheckListMuc).CheckListMuc_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("GroupCustomers"));
                }
                else if (App.CurrentMuc is AnnualReportSendMuc)
                {
                    (App.CurrentMuc as AnnualReportSendMuc).GroupList.IsChecked = value;
                    (App.CurrentMuc as AnnualReportSendMuc).AnnualReportSendMuc_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("GroupCustomers"));
                }
                else if (App.CurrentMuc is IncomeTaxSendMuc)
                {
                    (App.CurrentMuc as IncomeTaxSendMuc).GroupList.IsChecked = value;
                    (App.CurrentMuc as IncomeTaxSendMuc).IncomeTaxSendMuc_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("GroupCustomers"));
                }
                else if (App.CurrentMuc is RespiteMuc)
                {
                    (App.CurrentMuc as RespiteMuc).GroupList.IsChecked = value;
                    (App.CurrentMuc as RespiteMuc).RespiteMuc_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("GroupCustomers"));
                }
            }
        }

        public bool GetGroupInfo(out string groupParentPropertyName, out string groupParentIdField, out string uniqueField)
        {
            // Decides from the stored setting for this control's Label, not from UseGrouping. The
            // out values are property paths that a grid grouping helper can resolve on each row.
            if (App.ProgramUserAppSettings.GetGroupCustomers(this.Label))
            {
                groupParentPropertyName = "GroupParent";
                groupParentIdField = "Customer.GroupParentCustomerId";
                uniqueField = "Customer.CustomerNo";
                return true;
            }
            else
            {
                // When grouping is off, all three outputs are empty strings so callers never
                // receive unassigned values.
                groupParentPropertyName = String.Empty;
                groupParentIdField = String.Empty;
                uniqueField = String.Empty;
                return false;
            }
        }

        public bool HasGroupChanged()
        {
            // Always reports no change.
            return false;
        }

        #endregion

        private void CheckListDataGrid_DataGrid_SortOrderChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is ExtDataGrid && (sender as ExtDataGrid).Items != null)
            {
                ExtDataGrid itemsList = sender as ExtDataGrid;
                Customer prevCustomer = null;
                // Walks the rows in their new display order. Each customer is marked once the next
                // row is known, because the mark depends on that row's group parent.
                foreach (CheckListRow checkListRow in itemsList.Items)
                {
                    Customer customer = checkListRow.Customer;
                    if (prevCustomer != null)
                    {
                        // A group member is the last of its group when the following row's
                        // customer has a different group parent. For example, with rows A (parent
                        // P), B (parent P) and C (parent Q), A is not last and B is.
                        prevCustomer.IsLastGrouped = prevCustomer.IsGroupMember && prevCustomer.GroupParent != null && prevCustomer.GroupParent.Equals(customer.GroupParent) == false;
                    }
                    prevCustomer = customer;
                }
                if (prevCustomer != null)
                {
                    // Last one has to be marked too
                    prevCustomer.IsLastGrouped = prevCustomer.IsGroupMember && prevCustomer.GroupParent != prevCustomer;
                }
            }
        }
    }
}
