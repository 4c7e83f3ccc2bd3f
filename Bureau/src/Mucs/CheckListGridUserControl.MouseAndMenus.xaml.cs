/*
 * Handles mouse input, tooltips, status buttons and context menus for the checklist grid, and
 * saves edited or check-marked cells. DataGridCell_MouseEnter records the hovered cell, its row
 * item, its row index and its checklist column index in fields, and DataGridCell_MouseLeave clears
 * them. The tooltip, button-image and right-click code read those fields, and the right-click code
 * copies them into CurrentCheckListRow and CurrentColumnDisplayIndex for the menu-item handlers.
 * SaveCell persists the cell named by _lastChangedRow and _lastChangedColIx, either by switching
 * the customer's respite type or by saving through CheckListMatrix. Ready-marking writes today's
 * date into an enabled status cell that has no checkpoint and saves it; both save paths release
 * dbCheckListLock.
 */
using Bureau.KlientDLL;
using Bureau.Mucs;
using BureauServer.BusinessObjects;
using Microsoft.Win32;
using System;
using System.IO;
using System.Collections.Generic;
using System.Printing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Util.Diagnostics;
using Util.DataTypeExtension;
using WPFUtil.DataGrid;
using WPFUtil.MucSupport;
using WPFUtil.WindowSupport;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.Cursor;

namespace Bureau.Mucs
{
    /// <summary>
    /// Interaction logic for CheckListGridUserControl.xaml
    /// </summary>
    public partial class CheckListGridUserControl : UserControl, IPLRecalcable, IGroupable
    {
        /// <summary>
        /// Persists the pending change, then resets the pending fields to null and -1, so a later
        /// call with no new change skips the body. The finally block releases dbCheckListLock on
        /// every path, including when nothing was pending or the save threw.
        /// </summary>
        private void SaveCell()
        {
            using (new WaitCursor())
            {
                try
                {
                // A column index of -1 means no pending change; the body is skipped, but the lock
                // is still released.
                if (_lastChangedRow != null && this._lastChangedColIx != -1)
                {
                    BureauServer.BusinessObjects.CheckListRow checkListRow = _lastChangedRow;
                    BureauServer.BusinessObjects.CheckListCell checkListCell = _lastChangedRow.CheckListCells[_lastChangedColIx];
                    // The position is held in locals so that GetCell can locate the grid cell for
                    // the button refresh after the save.
                    int rowIx = _lastChangedRowIx;
                    int colIx = _lastChangedColIx;
                    // Respite info columns act as a radio-button group. Choosing one sets the
                    // customer's respite type instead of saving the cell through CheckListMatrix.
                    if (checkListCell.CheckListColumn.IsRespiteInfoColumn)
                    {
                        Customer customer = checkListCell.CheckListRow.Customer;
                        if (customer != null)
                        {
                            Customer.RespiteTypeEnum respiteTypeEnum;
                            // The type is chosen by the column's flags: a bureau-respite column
                            // gives BureauRespite, an individual-respite column gives
                            // IndividualRespite, and any other respite info column gives
                            // NoRespite.
                            if (checkListCell.CheckListColumn.IsBureauRespite)
                            {
                                respiteTypeEnum = Customer.RespiteTypeEnum.BureauRespite;
                            }
                            else if (checkListCell.CheckListColumn.IsIndividualRespite)
                            {
                                respiteTypeEnum = Customer.RespiteTypeEnum.IndividualRespite;
                            }
                            else
                            {
                                respiteTypeEnum = Customer.RespiteTypeEnum.NoRespite;
                            }
                            // This call is skipped when the row has no customer, but the radio
                            // buttons in the row are still brought in line below.
                            PLCustomer.SaveChangedRespiteType(ref customer, respiteTypeEnum);
                        }
                        // ColumnType identifies the chosen option. Every other checked respite
                        // info cell in the same row with a different ColumnType is unchecked, so
                        // picking individual respite clears a checked bureau-respite cell.
                        short columnType = checkListCell.CheckListColumn.ColumnType;
                        foreach (BureauServer.BusinessObjects.CheckListCell checkListCell2 in checkListRow.CheckListCells)
                        {
                            if (checkListCell2.CheckListColumn.IsRespiteInfoColumn)
                            {
                                if (checkListCell2.CheckListColumn.ColumnType != columnType && checkListCell2.IsRbChecked)
                                {
                                    checkListCell2.IsRbChecked = false;
                                }
                            }
                            else if (checkListCell2.CheckListColumn.IsActivity)
                            {
                                // Activity cells in this row are told that the respite type
                                // changed; cells in other rows are not touched.
                                checkListCell2.OnCustomerRespiteTypeChanged();
                            }
                        }
                    }
                    else
                    {
                        this.CheckListMatrix.SaveCell(checkListCell);
                        // A change to an income-taxes cell notifies each annual-accounting cell in
                        // the same row. FindAll may return none, in which case nothing is
                        // notified.
                        if (checkListCell.CheckListColumn.MissionCode == MissionEnum.IncomeTaxes)
                        {
                            List<CheckListCell> checkListCells = checkListCell.CheckListRow.CheckListCells.FindAll(cc => cc.CheckListColumn.MissionCode == MissionEnum.AnnualAccounting);
                            foreach (CheckListCell reviewCheckListCell in checkListCells)
                            {
                                reviewCheckListCell.OncustomerCellChanged();
                            }
                        }

                    }
                    // The data-affected event is raised for both the respite branch and the
                    // matrix-save branch.
                    CheckPointRaiseDataAffectedEvent(typeof(BureauServer.BusinessObjects.CheckListCell), null);
                    // The third argument is true only when the checkpoint has a note.
                    // ChangeButtonImage shows the button for any noted checkpoint regardless of
                    // that flag, so after a save the button stays visible only for cells with a
                    // note.
                    ChangeButtonImage(GetCell(rowIx, colIx), checkListCell,
                    checkListCell.CheckPoint != null && checkListCell.CheckPoint.NoteText.Length > 0);
                    // Clearing these fields marks the change as handled, so a repeated SaveCell
                    // does not save the cell again.
                    this._lastChangedRow = null;
                    this._lastChangedRowIx = -1;
                    this._lastChangedColIx = -1;

                }
                }
                finally
                {
                 dbCheckListLock.Release();
                }
            }
        }

        #region Handle mouse button down in the DataGrid

        /// <summary>
        /// Opens a context menu for the cell under the mouse, using the fields that
        /// DataGridCell_MouseEnter filled. The grid's menu is cleared first, so a menu from an
        /// earlier click is never reopened over empty space or a non-checklist cell.
        /// </summary>
        private void CheckListDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckListDataGrid.ContextMenu = null;
            // A null row item means the click landed outside any row, and the grid is left with no
            // menu.
            if (CheckListDataGrid.GetMouseRowItem() == null) return;

            // The hovered row is selected so that handlers working from SelectedItem, such as
            // GotoCustomer and HandleCheckReady, act on the right-clicked row rather than the
            // previously selected one.
            if (this._currentMouseRowIx != -1 && this._currentMouseRowIx != CheckListDataGrid.SelectedIndex)
                CheckListDataGrid.SelectedIndex = this._currentMouseRowIx;

            var dataGridCell = this._currentMouseDatagridCell;
            if (dataGridCell == null)
                return;

            dataGridCell.Focus();

            if (dataGridCell != null)
            {
                // The hovered position is copied into the Current properties, which
                // GetCurrentCheckListCell and the menu-item handlers read after the menu closes.
                this.CurrentColumnDisplayIndex = this._currentMouseColumnDisplayIndex;
                this.CurrentCheckListRow = this._currentMouseCheckListRow;

                if (this.CurrentColumnDisplayIndex >= 0 &&
                      this.CurrentColumnDisplayIndex < this.CheckListMatrix.CheckListColumns.Count &&
                      this.CurrentCheckListRow != null && this.CurrentCheckListRow != null)
                {
                    BureauServer.BusinessObjects.CheckListCell checkListCell = GetCurrentCheckListCell();
                    if (checkListCell != null)
                    {
                        CheckListDataGrid.ContextMenu = GetContextMenu(checkListCell);
                        CheckListDataGrid.ContextMenu.IsOpen = true;
                        // Marking the event handled keeps the grid's default right-button
                        // processing from acting on the same click.
                        e.Handled = true;
                    }
                }
            }
            // SetUpEvents runs whenever a hovered cell exists, whether or not a menu was opened.
            SetUpEvents();
        }

        /// <summary>
        /// Builds the menu on the cell itself during the preview stage, from the cell's own column
        /// and row item, without relying on the hover fields. Marking a preview event handled in
        /// WPF also marks the matching bubbling event as handled.
        /// </summary>
        private void DataGridCell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGridCell dataGrCell)
            {
                // Cells whose content is not a ContentPresenter over a CheckListRow get no menu,
                // and the event stays unhandled.
                if (dataGrCell.Content is not ContentPresenter contentPresenter) return;
                if (contentPresenter.Content is not CheckListRow checkListRow) return;
                CheckListCell contextCell = null;
                // GetCLCIndex maps a grid column to an index into CheckListCells; -1 or an index
                // past the checklist columns means the grid column has no checklist cell.
                if (checkListRow != null &&
                    this.GetCLCIndex(dataGrCell.Column) > -1 &&
                    this.GetCLCIndex(dataGrCell.Column) < this.CheckListMatrix.CheckListColumns.Count
                    )
                {
                    contextCell = checkListRow.CheckListCells[this.GetCLCIndex(dataGrCell.Column)];
                    // In long display mode a status cell shows a date TextBox named "date" plus
                    // the column index. That TextBox gets its own copy of the menu so right-clicks
                    // on the text show it as well.
                    if (contextCell.CheckListColumn.IsStatusActivity && !this.IsShortDisplayMode())
                    {
                        string Name = "date" + GetCLCIndex(dataGrCell.Column).ToString();
                        TextBox dateTextBox = this.CheckListDataGrid.FindVisualChild<TextBox>(Name);
                        dateTextBox.ContextMenu = GetContextMenu(contextCell);

                        Name = "sign" + GetCLCIndex(dataGrCell.Column).ToString();
                        TextBox signTextBox = this.CheckListDataGrid.FindVisualChild<TextBox>(Name);
                    }
                    // A new ContextMenu object is built for each right click, so it always
                    // reflects the cell's current state.
                    dataGrCell.ContextMenu = GetContextMenu(contextCell);
                    dataGrCell.ContextMenu.IsOpen = true;
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region Mouse preview events

        private void DataGridCell_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_currentCheckList.CheckListType == 0)
            {
                var dataGridCell = sender as DataGridCell;
                if (dataGridCell != null)
                {
                    if (dataGridCell.Content is not ContentPresenter) return;
                    var checkRow = CheckListDataGrid.SelectedItem as CheckListRow;
                }
            }
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void DataGridColumnHeader_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Resets all hover fields before reading the new cell, so values from the previously
        /// hovered cell never survive when this cell has no row item.
        /// </summary>
        private void DataGridCell_MouseEnter(object sender, MouseEventArgs e)
        {
            _currentMouseCheckListRow = null;
            _currentMouseRowIx = -1;
            _currentMouseColumnDisplayIndex = -1;
            _currentMouseDatagridCell = (DataGridCell)sender;

            if (_currentMouseDatagridCell != null)
            {
                // Returns before ChangeButtonImage when the content is not a ContentPresenter; in
                // that case the cell is still stored in _currentMouseDatagridCell.
                if (_currentMouseDatagridCell.Content is not ContentPresenter) return;
                _currentMouseCheckListRow = _currentMouseDatagridCell.Content is ContentPresenter ?
                    (_currentMouseDatagridCell.Content as ContentPresenter).Content as BureauServer.BusinessObjects.CheckListRow : null;
                if (_currentMouseCheckListRow != null)
                {
                    int rowIx = 0;
                    // The row index is found by a linear scan comparing items by reference; for
                    // example, the third item gives 2. The index stays -1 if the row is not among
                    // Items.
                    foreach (object obj in this.CheckListDataGrid.Items)
                    {
                        BureauServer.BusinessObjects.CheckListRow checkListRow = obj as BureauServer.BusinessObjects.CheckListRow;
                        if (checkListRow == this._currentMouseCheckListRow)
                        {
                            _currentMouseRowIx = rowIx;
                            break;
                        }
                        rowIx++;
                    }

                    // Despite its name, this field holds the checklist column index from
                    // GetCLCIndex, which is used directly as an index into CheckListCells.
                    _currentMouseColumnDisplayIndex = GetCLCIndex(_currentMouseDatagridCell.Column);

                    // Show_ToolTip suppresses the tooltip on the respite-claimed column for
                    // checklist type 0.
                    if (Show_ToolTip())
                    {
                        _currentMouseDatagridCell.ToolTip = GetToolTipValue();
                    }
                }
            }

            // Shows or refreshes the status button for the hovered cell.
            ChangeButtonImage(true);
        }

        /// <summary>
        /// The button is hidden before the fields are cleared because ChangeButtonImage(bool) reads
        /// them. Called with cleared fields, it does nothing and would leave the button visible.
        /// </summary>
        private void DataGridCell_MouseLeave(object sender, MouseEventArgs e)
        {
            ChangeButtonImage(false);
            _currentMouseCheckListRow = null;
            _currentMouseRowIx = -1;
            _currentMouseColumnDisplayIndex = -1;
            _currentMouseDatagridCell = null;
        }
        /// <summary>
        /// Gives the activity TextBox the tooltip of the cell recorded by DataGridCell_MouseEnter,
        /// or null when no status cell is recorded.
        /// </summary>
        private void editActivity_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                textBox.ToolTip = GetToolTipValue();
            }
        }
        #endregion Mouse preview events

        #region helpers

        /// <summary>
        /// Returns null when no row is hovered or the index is outside the column range, such as -1
        /// after MouseLeave. Each row's CheckListCells is indexed in parallel with
        /// CheckListMatrix.CheckListColumns.
        /// </summary>
        private CheckListCell GetCurrentMouseCheckListCell()
        {
            if (this._currentMouseCheckListRow != null &&
                this._currentMouseCheckListRow != null &&
                (this._currentMouseColumnDisplayIndex > -1) &&
                (this._currentMouseColumnDisplayIndex < this.CheckListMatrix.CheckListColumns.Count))
            {
                return this._currentMouseCheckListRow.CheckListCells[this._currentMouseColumnDisplayIndex];
            }
            return null;
        }

        /// <summary>
        /// For checklist type 0, returns false when the hovered index equals the index of the first
        /// cell whose activity is IncomeTaxesRespiteClaimed. If no cell matches, FindIndex gives
        /// -1, which only equals a hovered index of -1. The caller ensures
        /// _currentMouseCheckListRow is set.
        /// </summary>
        private bool Show_ToolTip()
        {
            if (_currentCheckList.CheckListType == 0)
            {
                int index = _currentMouseCheckListRow.CheckListCells.FindIndex(cc => cc.CheckListColumn.ActivityId == Activity.IncomeTaxesRespiteClaimed);
                if (index.Equals(_currentMouseColumnDisplayIndex))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For the individual-respite-granted column, swaps the date TextBox and the DatePicker
        /// found by name inside the hovered cell. The picker is shown on mouse-over, and on leave
        /// the TextBox returns unless the cell holds keyboard focus, so a date being edited stays
        /// in the picker. Exceptions are reported through ExceptionAlert instead of escaping the
        /// mouse event.
        /// </summary>
        private void IncomeTaxesIndividualRespiteGranted_MouseHandling(object sender, bool isMouseOver)
        {
            try
            {
                if (_currentCheckList.CheckListType != null)
                {
                    if (_currentCheckList.CheckListType == 0)
                    {
                        int index = _currentMouseCheckListRow.CheckListCells.FindIndex(cc => cc.CheckListColumn.ActivityId == Activity.IncomeTaxesIndividualRespiteGranted);
                        if (index.Equals(_currentMouseColumnDisplayIndex))
                        {
                            // Read-only cells keep showing the plain text box.
                            if (!this._currentMouseCheckListRow.CheckListCells[index].IsReadOnly)
                            {
                                var dateTextBox = this._currentMouseDatagridCell.FindVisualChild<TextBox>("dateTextBox8");
                                var datePicker = this._currentMouseDatagridCell.FindVisualChild<FrameworkElement>("datePicker8") as DatePicker;
                                if (dateTextBox != null && datePicker != null)
                                {
                                    if (isMouseOver)
                                    {
                                        datePicker.Visibility = Visibility.Visible;
                                        dateTextBox.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        // On leave, the focus check uses the sender cell, not the
                                        // recorded hover cell.
                                        var dataGridCell = sender as DataGridCell;
                                        if (dataGridCell != null)
                                        {
                                            if (!dataGridCell.IsKeyboardFocusWithin)
                                            {
                                                datePicker.Visibility = Visibility.Collapsed;
                                                dateTextBox.Visibility = Visibility.Visible;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
            }
        }

        /// <summary>
        /// Only status-activity cells get a tooltip; null means no tooltip. With a checkpoint,
        /// short display mode gives date and signature plus the note on a new line if one exists,
        /// while long mode gives the note alone, or null if it is empty. Without a checkpoint, the
        /// double-click hint appears only for enabled cells in long mode.
        /// </summary>
        private string GetToolTipValue()
        {
            BureauServer.BusinessObjects.CheckListCell checkListCell = GetCurrentMouseCheckListCell();
            if (checkListCell != null && checkListCell.CheckListColumn.IsStatusActivity)
            {
                if (checkListCell.CheckPoint != null)
                {
                    if (IsShortDisplayMode())
                    {
                        var tip = string.Format("Datum: {0}; Signatur: {1}", checkListCell.Date, checkListCell.Signature);
                        if (checkListCell.NoteText.HasValue())
                        {
                            tip += string.Format("\r\n{0}", checkListCell.NoteText);
                        }
                        return tip;
                    }
                    else if (!checkListCell.NoteText.IsEmpty())
                    {
                        return checkListCell.NoteText;
                    }
                }
                else
                {
                    if (checkListCell.IsEnabled && !IsShortDisplayMode())
                    {
                        return "Dubbelklicka i fältet för att sätta status";
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the button rules to the hovered cell, and does nothing once MouseLeave has
        /// cleared the hover fields.
        /// </summary>
        private void ChangeButtonImage(bool isMouseOver)
        {
            ChangeButtonImage(this._currentMouseDatagridCell, GetCurrentMouseCheckListCell(), isMouseOver);
        }

        /// <summary>
        /// Sets the status button's visibility. With no checkpoint, the button shows only while
        /// hovered and the cell is enabled. A checkpoint with a note always shows it, an inactive
        /// checkpoint without a note hides it, and an active one without a note follows hover and
        /// enabled. The controls are found by the names "cellBtn" and "btnImage" plus the checklist
        /// column index, and the image is reloaded only when the button ends up visible.
        /// </summary>
        private void ChangeButtonImage(System.Windows.Controls.DataGridCell dataGridCell, BureauServer.BusinessObjects.CheckListCell checkListCell, bool isMouseOver)
        {
            if (dataGridCell != null && checkListCell != null && checkListCell.CheckListColumn.IsStatusActivity)
            {
                string imageName = "cellBtn" + GetCLCIndex(dataGridCell.Column).ToString();
                Button btn = dataGridCell.FindVisualChild<Button>(imageName);
                if (btn != null)
                {
                    if (checkListCell.CheckPoint == null)
                    {
                        btn.Visibility = isMouseOver && checkListCell.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        if (checkListCell.CheckPoint.NoteText.Length > 0)
                        {
                            btn.Visibility = Visibility.Visible;
                        }
                        else if (!checkListCell.CheckPoint.Active)
                        {
                            btn.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btn.Visibility = isMouseOver && checkListCell.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                    if (btn.Visibility == Visibility.Visible)
                    {

                        imageName = "btnImage" + GetCLCIndex(dataGridCell.Column).ToString();
                        var image = dataGridCell.FindVisualChild<System.Windows.Controls.Image>(imageName);
                        if (image != null)
                        {
                            // When a WPF Application is running, ButtonImage is used as a pack URI
                            // path into the application. Otherwise it names a manifest resource of
                            // the executing assembly, whose text is read and passed to the
                            // converter.
                            if (System.Windows.Application.Current != null)
                            {
                                var ssss = new ImageSourceConverter();
                                image.SetValue(Image.SourceProperty, ssss.ConvertFromString("pack://application:,,," + checkListCell.ButtonImage));
                            }
                            else
                            {
                                if (checkListCell.ButtonImage != null)
                                {
                                    var ssStreamReader = new StreamReader(Assembly.GetExecutingAssembly()
                                        .GetManifestResourceStream(checkListCell.ButtonImage));
                                    var ssss = new ImageSourceConverter();
                                    image.SetValue(Image.SourceProperty,
                                        ssss.ConvertFromString(ssStreamReader.ReadToEnd()));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion helpers

        #region CheckReadyState

        /// <summary>
        /// Double-click uses allowNull false, so the mark is set only when the cell's date TextBox
        /// is found.
        /// </summary>
        private void DataGridCell_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HandleCheckReady(sender, e, false);
        }

        /// <summary>
        /// The menu-item overload uses allowNull true, so marking goes ahead even when no date
        /// TextBox is found.
        /// </summary>
        public void HandleCheckReady(object sender, RoutedEventArgs e)
        {
            HandleCheckReady(sender, e, true);
        }

        /// <summary>
        /// The position comes from the sender when it is a DataGridCell (double-click), and
        /// otherwise from the grid's CurrentCell column. If neither applies, the Current values set
        /// earlier, for example by the right-click that opened the menu, are used. The row always
        /// comes from SelectedItem.
        /// </summary>
        public void HandleCheckReady(object sender, RoutedEventArgs e, bool allowNull)
        {
            DataGridCell dataGridCell = sender as DataGridCell;
            if (dataGridCell != null)
            {
                this.CurrentColumnDisplayIndex = GetCLCIndex(dataGridCell.Column);
                this.CurrentCheckListRow = this.CheckListDataGrid.SelectedItem as BureauServer.BusinessObjects.CheckListRow;
            }
            else
            {
                DataGridCellInfo dgci = this.CheckListDataGrid.CurrentCell;
                if (dgci.Column != null && (GetCLCIndex(dgci.Column) >= 0))
                {
                    this.CurrentColumnDisplayIndex = GetCLCIndex(dgci.Column);
                    this.CurrentCheckListRow = this.CheckListDataGrid.SelectedItem as BureauServer.BusinessObjects.CheckListRow;
                }
            }
            if (
                    this.CurrentColumnDisplayIndex >= 0 &&
                    this.CurrentColumnDisplayIndex < this.CheckListMatrix.CheckListColumns.Count &&
                    this.CurrentCheckListRow != null && this.CurrentCheckListRow != null
                )
            {
                BureauServer.BusinessObjects.CheckListCell checkListCell = this.CurrentCheckListRow.CheckListCells[this.CurrentColumnDisplayIndex];
                // Disabled cells and non-status columns are ignored; only enabled status-activity
                // cells reach FillCheckListDateTextBox.
                if (checkListCell.IsEnabled)
                {
                    string Name = "date" + this.CurrentColumnDisplayIndex.ToString();
                    TextBox dateTextBox = this.CheckListDataGrid.FindVisualChild<TextBox>(Name);
                    if (checkListCell.CheckListColumn.IsStatusActivity)
                    {
                        FillCheckListDateTextBox(sender, e, dateTextBox, allowNull);
                    }
                }
            }
        }
        #endregion CheckReadyState

        #region Excel
        /// <summary>
        /// Copy to Excel is available only when the grid has at least one row.
        /// </summary>
        public void HandleCopyToExcelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (CheckListDataGrid != null && CheckListDataGrid.Items.Count > 0);
        }

        public void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            HandleCopyToExcelExecuted(sender, e, String.Empty);
        }

        /// <summary>
        /// Exports the whole grid under listTitle; the two-argument overload passes an empty title.
        /// </summary>
        public void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e, string listTitle)
        {
            short? pictureLocation = 0;
            Bureau.BureauUtil.ExcelUtil.CreateNewExcelFromDataGrid(this.CheckListDataGrid, true, pictureLocation, false, listTitle);
        }

        #endregion // Excel
        #region Cell extentions

        /// <summary>
        /// Resolves the cell the same way as GetCurrentMouseCheckListCell, but from the Current
        /// properties set by right-click handling or HandleCheckReady, so it still works after the
        /// mouse has left the cell.
        /// </summary>
        private BureauServer.BusinessObjects.CheckListCell GetCurrentCheckListCell()
        {
            if (this.CurrentCheckListRow != null &&
                this.CurrentCheckListRow != null &&
                (this.CurrentColumnDisplayIndex > -1) &&
                (this.CurrentColumnDisplayIndex < this.CheckListMatrix.CheckListColumns.Count))
            {
                return this.CurrentCheckListRow.CheckListCells[this.CurrentColumnDisplayIndex];
            }
            return null;
        }

        /// <summary>
        /// Stamps today's date only on an enabled cell that has no checkpoint, so an existing mark
        /// is never overwritten. The TextBox argument only gates the call through its null check
        /// together with allowNull and is not written. If PLQueryChange_Fix refuses, the method
        /// returns before changing the date.
        /// </summary>
        private void FillCheckListDateTextBox(object sender, RoutedEventArgs e, TextBox textBox, bool allowNull)
        {
            if ((textBox != null || allowNull) && GetCurrentCheckListCell().CheckPoint == null)
            {
                BureauServer.BusinessObjects.CheckListCell checkListCell = GetCurrentCheckListCell();
                if (checkListCell.IsEnabled)
                {
                    if (!this.pLRecalcableHelper.PLQueryChange_Fix(sender, e)) return;
                    checkListCell.Date = System.DateTime.Today.ToStringXShortNoSep();
                    try
                    {
                    this.CheckListMatrix.SaveCell(checkListCell);
                    }
                    finally
                    {
                    // Released right after saving, also when the save throws, matching the release
                    // at the end of SaveCell.
                    dbCheckListLock.Release();
                    }
                    // The data-affected event is raised only when the save completed without
                    // throwing.
                    CheckPointRaiseDataAffectedEvent(typeof(BureauServer.BusinessObjects.CheckListCell), null);
                }
            }
        }

        #endregion Cell extentions

        #region Custom ContextMenus

        private void editActivity_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Every menu starts with the GotoCustomer item, and a RespiteMuc module gets nothing more.
        /// Activity columns, or any column while a tax-send, annual-report-send or checklist module
        /// with a form is current, also get mission start items and then status or delete items.
        /// enabledGotoCustomerMenuItem makes only the first status item add a separator, after
        /// which it is set to false.
        /// </summary>
        private ContextMenu GetContextMenu(CheckListCell currentCheckListCell)
        {
            var enabledGotoCustomerMenuItem = true;
            var contextMenu = new ContextMenu();

            MenuItem gotoCustomerMenuItem = new MenuItem { Header = "Gå till kundpost" };
            gotoCustomerMenuItem.ToolTip = "Visa markerad kund i kundregistret.";
            gotoCustomerMenuItem.Name = "GotoCustomer";
            contextMenu.Items.Add(gotoCustomerMenuItem);
            gotoCustomerMenuItem.Click += GotoCustomer;

            var isTaxSender = App.CurrentMuc is IncomeTaxSendMuc;
            var isOtherReportSender = App.CurrentMuc is AnnualReportSendMuc;

            var isRespiteMuc = App.CurrentMuc is RespiteMuc;
            var isCheckListMuc = App.CurrentMuc is CheckListMuc && checkListFormSuc != null;

            if (isRespiteMuc) return contextMenu;

            if (currentCheckListCell.CheckListColumn.IsActivity || isTaxSender || isOtherReportSender || isCheckListMuc)
            {
                if (!currentCheckListCell.CheckListColumn.IsStatusActivity || currentCheckListCell.IsEnabled)
                {
                    var missionMenu = new ContextMenu();
                    // The customer and its children are fetched from the server on every menu
                    // build, because the mission items are filled from that object.
                    Customer customer = (Customer)App.BureauServerAPI.Customers.GetWithChildren(currentCheckListCell.CheckListRow.Customer.CustomerId);
                    var noItem = true;
                    if (customer != null)
                    {
                        var missionCode = currentCheckListCell.CheckListColumn.MissionCode;
                        // A column with mission code NotUsed falls back by module: tax send gives
                        // IncomeTaxes and annual-report send gives AnnualAccounting; any other
                        // module keeps NotUsed.
                        if (missionCode == MissionEnum.NotUsed)
                        {
                            if (isTaxSender)
                            {
                                missionCode = MissionEnum.IncomeTaxes;
                            }
                            else if (isOtherReportSender)
                            {
                                missionCode = MissionEnum.AnnualAccounting;
                            }
                        }
                        CustomerMuc.FillStartMenu(ref missionMenu, customer, missionCode);

                        // Items are moved one at a time, removed before they are added, because a
                        // WPF element can belong to only one ItemsControl. The separator is added
                        // only before the first moved item, so an empty mission menu adds none.
                        while (missionMenu.Items.Count > 0)
                        {
                            if (noItem)
                            {
                                contextMenu.Items.Add(new Separator());
                                noItem = false;
                            }
                            Object mi = missionMenu.Items[0];
                            missionMenu.Items.RemoveAt(0);
                            contextMenu.Items.Add(mi);
                        }
                        if (!noItem)
                        {
                            enabledGotoCustomerMenuItem = true;
                        }
                    }
                }
                if (currentCheckListCell.CheckListColumn.IsStatusActivity)
                {
                    if (currentCheckListCell.IsEnabled)
                    {
                        if (enabledGotoCustomerMenuItem)
                        {
                            contextMenu.Items.Add(new Separator());
                            enabledGotoCustomerMenuItem = false;
                        }

                        MenuItem noteMenuItem = new MenuItem { Header = "Anteckning..." };
                        noteMenuItem.Name = "Notes";
                        contextMenu.Items.Add(noteMenuItem);
                        noteMenuItem.Click += HandleNote;
                    }

                    if (currentCheckListCell.IsEnabled && currentCheckListCell.CheckPoint == null)
                    {
                        if (enabledGotoCustomerMenuItem)
                        {
                            contextMenu.Items.Add(new Separator());
                            enabledGotoCustomerMenuItem = false;
                        }

                        MenuItem checkReadyItem = new MenuItem { Header = "Klarmarkera" };
                        checkReadyItem.Name = "CheckReady";
                        contextMenu.Items.Add(checkReadyItem);
                        checkReadyItem.Click += HandleCheckReady;
                    }

                    // Removing the ready-mark is offered only when the checkpoint has a
                    // SignedDate.
                    if (currentCheckListCell.IsEnabled && currentCheckListCell.CheckPoint != null && currentCheckListCell.CheckPoint.SignedDate != null)
                    {
                        if (enabledGotoCustomerMenuItem)
                        {
                            contextMenu.Items.Add(new Separator());
                            enabledGotoCustomerMenuItem = false;
                        }

                        MenuItem resetMenuItem = new MenuItem { Header = "Ta bort klarmarkering" };
                        resetMenuItem.Name = "DeleteCell";
                        contextMenu.Items.Add(resetMenuItem);
                        resetMenuItem.Click += DeleteCell_CheckListDataGrid;
                    }

                    // The header of this toggle reflects the cell's current Active state. The
                    // toggle is not offered for the respite-claimed column or for cells that are
                    // not enabled by default.
                    if (currentCheckListCell.IsDefaultEnabled &&
                        !currentCheckListCell.CheckListColumn.ActivityId.Equals(Activity.IncomeTaxesRespiteClaimed))
                    {
                        if (enabledGotoCustomerMenuItem)
                        {
                            contextMenu.Items.Add(new Separator());
                            enabledGotoCustomerMenuItem = false;
                        }

                        MenuItem itemActivateDiactivate = new MenuItem();
                        if (!currentCheckListCell.Active)
                        {
                            itemActivateDiactivate.Header = "Aktuell";
                        }
                        else
                        {
                            itemActivateDiactivate.Header = "Ej aktuell";
                        }

                        itemActivateDiactivate.Name = "ActiveNotActive";
                        contextMenu.Items.Add(itemActivateDiactivate);
                        itemActivateDiactivate.Click += SetCellActiveNotActive_CheckListDataGrid;
                    }

                    // Enabling yearly VAT is offered only for disabled VAT-year cells whose
                    // customer is not flagged IsPrivatperson.
                    if (currentCheckListCell.CheckListColumn.ActivityId.Equals(Activity.VATYear) &&
                        !currentCheckListCell.IsEnabled && !currentCheckListCell.CheckListRow.Customer.IsPrivatperson)
                    {
                        if (enabledGotoCustomerMenuItem)
                        {
                            contextMenu.Items.Add(new Separator());
                            enabledGotoCustomerMenuItem = false;
                        }

                        MenuItem enableVatMenuItem = new MenuItem();
                        enableVatMenuItem.Header = "Aktivera årsmoms";

                        enableVatMenuItem.Name = "EnableVATYear";
                        contextMenu.Items.Add(enableVatMenuItem);
                        enableVatMenuItem.Click += ActivateVATYear_CheckListDataGrid;
                    }
                }
                else if (currentCheckListCell.CheckPoint != null)
                {
                    if (enabledGotoCustomerMenuItem)
                    {
                        contextMenu.Items.Add(new Separator());
                        enabledGotoCustomerMenuItem = false;
                    }

                    // Non-status activity columns get only a delete item, and only when a
                    // checkpoint exists.
                    MenuItem resetMenuItem = new MenuItem { Header = "Ta bort cell" };
                    resetMenuItem.Name = "DeleteCell";
                    contextMenu.Items.Add(resetMenuItem);
                    resetMenuItem.Click += DeleteCell_CheckListDataGrid;
                }
            }
            return contextMenu;
        }


        #endregion

        /// <summary>
        /// Attaches a menu to a TextBox inside the hovered cell after selecting the hovered row.
        /// The menu is not opened here, because IsOpen is not set. Nothing happens when no cell is
        /// hovered or the column does not map to a checklist cell.
        /// </summary>
        private void editActivity_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this._currentMouseRowIx != -1 && this._currentMouseRowIx != CheckListDataGrid.SelectedIndex)
                CheckListDataGrid.SelectedIndex = this._currentMouseRowIx;

            var dataGridCell = this._currentMouseDatagridCell;
            if (dataGridCell != null)
            {
                this.CurrentColumnDisplayIndex = GetCLCIndex(dataGridCell.Column);
                this.CurrentCheckListRow = this._currentMouseCheckListRow;

                if (this.CurrentColumnDisplayIndex >= 0 &&
                      this.CurrentColumnDisplayIndex < this.CheckListMatrix.CheckListColumns.Count)
                {
                    CheckListCell checkListCell = GetCurrentCheckListCell();
                    if (checkListCell == null)
                        return;
                    TextBox textBox = sender as TextBox;
                    if (textBox != null)
                    {
                        textBox.ContextMenu = GetContextMenu(checkListCell);
                    }
                }
            }
        }

        /// <summary>
        /// Get the selected customer
        /// </summary>
        public Customer GetSelectedCustomer()
        {
            // Returns null when no row is selected or the selected item is not a CheckListRow.
            if (CheckListDataGrid.SelectedItem is BureauServer.BusinessObjects.CheckListRow checkListRow)
            {
                return checkListRow.Customer;
            }
            return null;
        }

        #region GotoCustomer

        /// <summary>
        /// Opens the customer module on the customer's missions tab for the selected row, and does
        /// nothing when no row is selected.
        /// </summary>
        private void GotoCustomer(object sender, RoutedEventArgs e)
        {
            if (CheckListDataGrid.SelectedItem is BureauServer.BusinessObjects.CheckListRow checkListRow)
            {
                ListFormMucBase.GotoRecord(typeof(CustomerMuc),
                    new ActivateMucInfo(GetSelectedCustomer().CustomerId, "custMissionsTabItem"));
            }
        }

        #endregion GotoCustomer

        #region helpers

        /// <summary>
        /// Finds the DataGrid that generated the row container and returns the row's item index;
        /// IndexFromContainer gives -1 for a container that the grid did not generate.
        /// </summary>
        private int FindRowIndex(DataGridRow row)
        {
            DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
            return dataGrid.ItemContainerGenerator.IndexFromContainer(row);
        }

        /// <summary>
        /// Walks up the visual tree from any element to the enclosing DataGridRow, and returns null
        /// if none is found, for example when starting from a column header.
        /// </summary>
        private DataGridRow FindRow(DependencyObject row)
        {
            while (row != null && !(row is DataGridRow))
            {
                row = VisualTreeHelper.GetParent(row);
            }
            return row as DataGridRow;
        }

        #endregion
    }
}
