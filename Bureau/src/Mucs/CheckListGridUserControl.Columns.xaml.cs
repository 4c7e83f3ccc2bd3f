/*
 * Builds and maintains the columns of the check-list data grid and handles editing of its cells.
 * Columns are added with per-position templates and "CompareValue<n>" sort paths, and sort order
 * is converted between grid sort descriptions and the SortIx/SortAsceding fields of the list's
 * columns. Editing goes through PLQueryChange, which takes the list lock and records the edited
 * row and column in _lastChangedRow, _lastChangedRowIx and _lastChangedColIx. The lost-focus,
 * checked, note, delete and activate handlers read those fields to save or clear the cell. They
 * then reset the fields to -1/null and release the lock.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using WPFUtil.DataGrid;
using WPFUtil.PLRecalcableSupport;
using Util.DataTypeExtension;
using WPFUtil.Controls;
using System.ComponentModel;
using Util;
using BureauServer.BusinessObjects;
using Bureau.KlientDLL;
using Bureau.Dialogs;
using Util.Diagnostics;
using WPFUtil;
using WPFUtil.Message;
using Alsavan.ManagedDBLock;
using BureauServer;

namespace Bureau.Mucs
{
    /// <summary>
    /// Interaction logic for CheckListGridUserControl.xaml
    /// </summary>
    public partial class CheckListGridUserControl : UserControl, IPLRecalcable, IGroupable
    {
        /// <summary>
        /// Rebuilds grid sort descriptions from the stored column sort settings. Sort levels are
        /// taken in SortIx order 0, 1, 2 and so on. The loop stops at the first missing level, so
        /// SortIx values 0, 1 and 3 produce only two descriptions.
        /// </summary>
        private List<SortDescription> GetSortDescriptionFromCheckList(CheckList checkList)
        {
            List<SortDescription> sortDescriptionList = new List<SortDescription>();
            for (int sortIx = 0; sortIx < checkList.CheckListColumns.Count; sortIx++)
            {
                // Linear search for the column holding this sort level; the lambda captures the
                // loop variable, which is read at once by Find.
                CheckListColumn clc = checkList.CheckListColumns.Find(
                delegate (CheckListColumn cLC) { return cLC.SortIx == sortIx; });
                if (clc == null)
                    break;

                SortDescription sortDecription = new SortDescription();
                if (clc.SortAsceding)
                  sortDecription.Direction = ListSortDirection.Ascending;
                else
                  sortDecription.Direction = ListSortDirection.Descending;

                // The sort path uses the column's position in CheckListColumns, not its SortIx. A
                // column at index 4 with SortIx 0 gives "CompareValue4" as the first description.
                sortDecription.PropertyName = "CompareValue" + checkList.CheckListColumns.IndexOf(clc).ToString();
                sortDescriptionList.Add(sortDecription);
            }

            return sortDescriptionList;
        }

        /// <summary>
        /// Passes straight to the matrix so each row's cell list matches the current column count;
        /// AddColumn calls it after adding a column.
        /// </summary>
        public void AdjustCellListEntryCount()
        {
            CheckListMatrix.AdjustCellListEntryCount();
        }

        /// <summary>
        /// Removes the column at clcIndex from both the grid and the matrix, then renumbers sort
        /// paths and re-sorts through the containing control.
        /// </summary>
        public void DeleteMissionColumn(int clcIndex)
        {
            WPFUtil.DataGrid.Columns.Delete(this.CheckListDataGrid, clcIndex);
            CheckListMatrix.DeleteColumn(clcIndex);

            // Sort paths are renumbered by grid column order so "CompareValue<n>" again matches
            // the matrix index. After deleting column 1 of four, the former columns 2 and 3 become
            // CompareValue1 and CompareValue2.
            int newSortProperytIndex = 0;
            foreach (DataGridColumn col in CheckListDataGrid.Columns)
            {                
                col.SortMemberPath = "CompareValue" + newSortProperytIndex.ToString();
                newSortProperytIndex++;
            }


            List<SortDescription> sortDescriptionList = new List<SortDescription>();
            foreach (SortDescription sortDecription in CheckListDataGrid.Items.SortDescriptions)
            {
                int i = int.Parse(sortDecription.PropertyName.Substring("CompareValue".Length));
                if (i != clcIndex)
                {
                    if (i > clcIndex)
                    {
                        SortDescription newSortDecription = new SortDescription("CompareValue" + (i - 1).ToString(),
                          sortDecription.Direction);
                        sortDescriptionList.Add(newSortDecription);
                    }
                    else
                        sortDescriptionList.Add(sortDecription);
                }
            }
            GetContainerMUC().SortList();
        }

        /// <summary>
        /// Adds clc to the grid and to checkListColumns, choosing its display position from the
        /// columns that share its mission.
        /// </summary>
        public void AddColumn(CheckListColumn clc, List<CheckListColumn> checkListColumns)
        {
            // Find greatest columnNo
            Int32 maxColumnNo = -1;
            // Yields one past the largest ColumnNo among columns with the same MissionCode,
            // whatever their order. ColumnNo values 5 and 2 give 6, and with no match it stays -1.
            foreach (var item in checkListColumns)
            {
                if (item.MissionCode == clc.MissionCode && item.ColumnNo >= maxColumnNo)
                    maxColumnNo = item.ColumnNo + 1;
            }

            // With no column of the same mission, a company column goes first (position 0) and any
            // other column goes after all existing grid columns.
            if (clc.IsCompanyColumn)
            {
                if (maxColumnNo < 0)
                    maxColumnNo = 0;
            }
            else
            if (maxColumnNo < 0)
                maxColumnNo = CheckListDataGrid.Columns.Count;
                
           
            // The grid column is created before clc is appended to the list, and cell lists are
            // resized afterwards so each row gets an entry for the new column.
            AddColumn(clc, maxColumnNo);
            checkListColumns.Add(clc);
            AdjustCellListEntryCount();

        }

        /// <summary>
        /// Reports false when no list is loaded, so templates and headers fall back to the normal
        /// mode.
        /// </summary>
        private bool IsShortDisplayMode()
        {
            var checkList = this._currentCheckList;
            if (checkList == null)
            {
                return false;
            }

            return checkList.DisplayMode == CheckList.DisplayModeEnum.Short;
        }
        /// <summary>
        /// Creates one template column for clc. The column is always appended to the grid's Columns
        /// collection, and only its DisplayIndex is set from displayIndex.
        /// </summary>
        private void AddColumn(CheckListColumn clc, int displayIndex)
        {
            DataGridTemplateColumn col = new DataGridTemplateColumn();

            // The new column's index is the column count before adding; it names both the template
            // resources and the sort path.
            int newColumnNo = CheckListDataGrid.Columns.Count;
            // Sets the shared static cell background used by CheckListCell, not a value kept per
            // column.
            CheckListCell._cellBackground = Brushes.LightGray;

            bool shortDisplayMode = IsShortDisplayMode();
            string cellTemplate = null, editTemplate = null;
            clc.GetTemplateName(out cellTemplate, out editTemplate, newColumnNo, this._currentCheckList.CheckListType, shortDisplayMode);
            // Template resources are looked up by name plus column index, e.g. "<template>3" for
            // the fourth column. A missing key makes FindResource throw, so surroundingGrid must
            // define one per position.
            if (cellTemplate != null)
                col.CellTemplate = this.surroundingGrid.FindResource(cellTemplate + newColumnNo.ToString()) as DataTemplate;
            DataTemplate editTemplateObject = null;
            if (editTemplate != null)
            {
                editTemplateObject = this.surroundingGrid.FindResource(editTemplate + newColumnNo.ToString()) as DataTemplate;
                // With only an edit template, it also serves as the display template, so the cell
                // always shows its editable form.
                if (cellTemplate == null)
                    col.CellTemplate = editTemplateObject;
                else
                    col.CellEditingTemplate = editTemplateObject;
            }
            

            col.DisplayIndex = displayIndex;

            // The width comes from the column type and activity type; two income-tax activities
            // below widen it to 160 in list type 0.
            col.Width = CheckListColumn.GetDefaultWidth((CheckListColumn.ColumnTypeEnum)clc.ColumnType, clc.ActivityType);
            col.SortMemberPath = "CompareValue" + (newColumnNo).ToString();

            // Headers always have two lines. The first line holds the mission name for online
            // activities, for status activities in short mode, and for any activity outside list
            // type 0; otherwise it is left empty.
            if (clc.IsActivity)
            {
                if (clc.IsOnlineActivity)
                    col.Header = Mission.GetDisplayName(clc.MissionCode) + "\r\n" + clc.DisplayName;
                else if (shortDisplayMode && clc.IsStatusActivity)
                    col.Header = Mission.GetDisplayName(clc.MissionCode) + "\r\n" + clc.DisplayName;
                else
                    if (this._currentCheckList.CheckListType == 0)
                    {
                        col.Header = "\r\n" + clc.DisplayName;
                        if (clc.ActivityId == Activity.IncomeTaxesIndividualRespiteGranted ||
                            clc.ActivityId == Activity.IncomeTaxesSubmitted)
                            col.Width = 160;
                    }
                    else col.Header = Mission.GetDisplayName(clc.MissionCode) + "\r\n" + clc.DisplayName;
            }
            else
                col.Header = "\r\n" + clc.DisplayName;

            // Both the column and the whole grid are read-only unless checkListFormSuc is set.
            col.IsReadOnly = this.checkListFormSuc != null ? false : true;
            ((DataGrid)(this.CheckListDataGrid)).Columns.Add(col);
            CheckListDataGrid.IsReadOnly = this.checkListFormSuc != null ? false : true;
        }
            
        

        /// <summary>
        /// Attaches the note handler to every Button currently in the grid's logical tree.
        /// </summary>
        public void SetUpEvents()
        {
            SetUpCellEvents(CheckListDataGrid);            
        }

        /// <summary>
        /// Recursive walk over the logical tree from fwe. Every Button found gets cellbutton_Click
        /// added to its Click event. A null element ends that branch.
        /// </summary>
        public void SetUpCellEvents(FrameworkElement fwe)
        {
            if (fwe == null)
                return;            

            if (fwe is Button)
                (fwe as Button).Click += new RoutedEventHandler(cellbutton_Click);

            foreach (var child in LogicalTreeHelper.GetChildren(fwe))
            {
                if (child is FrameworkElement)
                    SetUpCellEvents(child as FrameworkElement);
            }
        }
        private void cell_LBDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void cell_RBDown(object sender, MouseButtonEventArgs e)
        {
        }


        private void cellTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Checks date and signature text boxes of the cell being edited before focus leaves them.
        /// Throwing AbortUserActionException is how the handler asks to keep focus in the cell.
        /// </summary>
        private void cellPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(sender is FrameworkElement))
                return;

            // stopRec makes nested calls, raised while this handler runs (for example while its
            // message boxes are open), return at once. The finally block clears it even when the
            // abort exception is thrown.
            if (stopRec) return;
            try
            {
                stopRec = true;
                if (e.Source is TextBox)
                {
                    TextBox txtB = e.Source as TextBox;
                    // Checks only apply when PLQueryChange has recorded a column that exists in
                    // the last changed row.
                    if (_lastChangedColIx != -1 && _lastChangedRow.CheckListCells.Count > _lastChangedColIx)
                    {
                        CheckListCell cell = _lastChangedRow.CheckListCells[_lastChangedColIx];
                        // Text box names carry the column index, such as "date3" and "sign3", so
                        // only the box of the recorded column is checked.
                        if (txtB.Name.Equals("date" + _lastChangedColIx.ToString()))
                        {
                            // Empty text is accepted. Non-empty text that does not parse as a date
                            // asks the user, and Cancel keeps focus while OK lets the value pass.
                            if (!txtB.Text.IsEmpty() && !txtB.Text.IsValidDateTime())
                                if (Message.Query(string.Format("Felaktigt datum angivet '{0}'. Ange datum i formatet ÅÅMMDD.\r\n\r\nFortsätta ändå?", txtB.Text), 
                                    MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                                {
                                    throw new AbortUserActionException(
                                        "CheckListGridUserControl.cellPreviewLostKeyboardFocus says error and 'stay in cell'.");
                                }

                        }
                        else if (txtB.Name.Equals("sign" + _lastChangedColIx.ToString()) && !txtB.Text.IsEmpty())
                        {
                            // The user lookup runs only when the signature differs from the one
                            // already on the cell's check point.
                            if (cell.CheckPoint == null || (!txtB.Text.Equals(cell.CheckPoint.Signature)))
                            {
                                //Slagning mot signaturer
                                ProgramUser pu;
                                // The signed-in user is matched first without a server lookup. An
                                // unknown signature clears the box and keeps focus.
                                if (App.BureauServerAPI.SessionData.ProgramUser.Signature.Equals(txtB.Text))
                                    pu = App.BureauServerAPI.SessionData.ProgramUser;
                                else
                                    pu = App.BureauServerAPI.ProgramUsers.GetProgramUserBySignature(txtB.Text);
                                if (pu == null)
                                {
                                    Message.Info(string.Format(
                                        "Felaktig signatur '{0}'. Medarbetaren finns inte.\r\n\r\nAnge annan medarbetare.", txtB.Text));
                                    txtB.Text = string.Empty;
                                    throw new AbortUserActionException(
                                      "CheckListGridUserControl.cellPreviewLostKeyboardFocus says error and 'stay in cell'.");
                                }
                            }
                        }                        
                    }
                }
            }
            finally
            { stopRec = false; }
        }

        /// <summary>
        /// Pushes pending text into the bound cell and saves it once focus leaves a cell editor.
        /// </summary>
        private void cellLostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement))
                return;

            if (sender is DatePicker)
            {
                var datePicker = sender as DatePicker;
                // Only the picker named "datePicker8" triggers a change query here. If that query
                // is refused, the cell is neither updated nor saved.
                if (datePicker != null && 
                    datePicker.Name.Equals("datePicker8"))
                {

                    if (!pLRecalcableHelper.PLQueryChange_Fix(sender, new RoutedEventArgs()))
                        return;
                }
            }

            if (sender is TextBox)
            {
                UpdateSourceIfDirty(sender as TextBox, TextBox.TextProperty);
            }
            if (_lastChangedRow != null)
            {
                if (_lastChangedColIx != -1)
                {
                    CheckListCell cell = _lastChangedRow.CheckListCells[_lastChangedColIx];
                    // Saves when the cell has no check point yet or its check point has an
                    // original business object.
                    if (cell.CheckPoint == null || (cell.CheckPoint != null && cell.CheckPoint.OriginalBusinessObject != null))
                    {
                        SaveCell();
                    }
                }
            }
        }

        /// <summary>
        /// Copies a pending target value to its source. It does nothing when there is no binding or
        /// the binding has no unsent change.
        /// </summary>
        private static void UpdateSourceIfDirty(DependencyObject target, DependencyProperty property)
        {

            BindingExpression bindingExpression = BindingOperations.GetBindingExpression(target, property);
            if (bindingExpression != null)
            {
                if (bindingExpression.IsDirty)
                {
                    bindingExpression.UpdateSource();
                }
            }
        }


        /// <summary>
        /// Blocks keys that the helper rejects for date text boxes, so only those it accepts reach
        /// the box.
        /// </summary>
        private void cell_Date_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!PLRecalcableHelper.IsValidKeyForDateTextBox(e))
            {
                e.Handled = true;
            }
        }

        private void cell_CheckBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            pLRecalcableHelper.fix_Handle_PreviewKeyDownEvent(sender, e);
        }

        private void cell_CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pLRecalcableHelper.fix_Handle_PreviewMouseLeftButtonUpEvent(sender, e);
        }


        /// <summary>
        /// Any other sender is ignored. For a check box or radio button, the new checked state is
        /// written to its source before the cell is saved.
        /// </summary>
        private void cell_Checked(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox) && !(sender is RadioButton))
                return;
            
            UpdateSourceIfDirty(sender as DependencyObject, ToggleButton.IsCheckedProperty);
            SaveCell();
        }

        public void cellbutton_Click(object sender, RoutedEventArgs e)
        {
            HandleNote(sender, e);
        }

        /// <summary>
        /// Opens the check-point dialog for the recorded cell. It saves the dialog's values on OK,
        /// and on cancel it clears the edit markers and releases the list lock.
        /// </summary>
        public void HandleNote(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement))
                return;

            if (this.ShowDemoData)
            {
                Message.Error("Denna funktion finns inte vid anpassning av bevakningslistor.");
                return;
            }

            // The change query sets _lastChangedRow and _lastChangedColIx for the current cell;
            // without a recorded column nothing is opened.
            if (!pLRecalcableHelper.PLQueryChange_Fix(sender, e))
                return;
            
            if (_lastChangedColIx == -1)
                return;

            CheckPointDialog checkPointDialog = new CheckPointDialog();
            CheckListCell cell = _lastChangedRow.CheckListCells[_lastChangedColIx];
            if (!cell.IsEnabled)
                return;

            // A cell with a date shows its check point's signed date, and otherwise today's date.
            if (cell.Date.HasValue())
                checkPointDialog.datePicker.SelectedDate = cell.CheckPoint.SignedDate;
            else
                checkPointDialog.datePicker.SelectedDate = DateTime.Today;

            // A cell with a non-blank signature preselects its check point's user, and otherwise
            // the signed-in user.
            if (!cell.Signature.IsEmptyTrimEnd())
                checkPointDialog.programUserComboBox.SelectedValue = cell.CheckPoint.ProgramUserId;
            else
                checkPointDialog.programUserComboBox.SelectedValue = App.CurrentSession.ProgramUser.ProgramUserId;

            checkPointDialog.noteTextBox.Text = cell.NoteText;
            // The dialog title is a format string; the activity name fills its placeholder.
            checkPointDialog.Title = string.Format(checkPointDialog.Title, cell.CheckListColumn.ActivityName);

            PLRecalcableHelper.SetQuerySaveDone();
            if (checkPointDialog.ShowDialog(this) == WPFUtil.Enums.DialogResult.OK)
            {

                // Dates are stored as text through ToStringXShortNoSep. Date and user are left
                // unchanged when nothing is selected, while the note text is always overwritten.
                if (checkPointDialog.datePicker.SelectedDate != null)
                    cell.Date = checkPointDialog.datePicker.SelectedDate.ToStringXShortNoSep();
                if (checkPointDialog.programUserComboBox.SelectedItem != null)
                    cell.Signature = (checkPointDialog.programUserComboBox.SelectedItem as ProgramUser).Signature;
                cell.NoteText = checkPointDialog.noteTextBox.Text;
                SaveCell();
            }
            else
            {
                _lastChangedRow = null;
                _lastChangedRowIx = -1;
                _lastChangedColIx = -1;                
                dbCheckListLock.Release();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree returning the first descendant of type T, or null
        /// when none is found.
        /// </summary>
        public T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Returns the cell at a row and column index. When the row or cell is not yet generated,
        /// it is scrolled into view and fetched again.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridRow rowContainer = GetRow(row);

            if (rowContainer != null)
            {
                try
                {
                    DataGridCellsPresenter presenter = this.GetVisualChild<DataGridCellsPresenter>(rowContainer);
                    DataGridCell cell = null;
                    if (presenter != null)
                    {
                        cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                        if (cell == null)
                        {
                            CheckListDataGrid.ScrollIntoView(rowContainer, CheckListDataGrid.Columns[column]);
                            cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                        }
                    }
                    return cell;
                }
                catch (Exception ex)
                {
                    Debug.ExceptionAlertOnce(ex);
                }
            }

            return null;
        }

        /// <summary>
        /// A row that is not generated returns null from the container generator. Scrolling its
        /// item into view generates it before the second lookup.
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            DataGridRow row = (DataGridRow)CheckListDataGrid.ItemContainerGenerator.ContainerFromIndex(index);

            if (row == null)
            {
                CheckListDataGrid.ScrollIntoView(CheckListDataGrid.Items[index]);
                row = (DataGridRow)CheckListDataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        private void CheckListDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Return moves focus to the next element instead of the grid's default action. Calendar
        /// day buttons keep their own handling of Return.
        /// </summary>
        private void CheckListDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DataGridCellInfo cellInfo = CheckListDataGrid.CurrentCell;

                if (cellInfo.Column != null)
                {
                    if (e.OriginalSource is CalendarDayButton)
                        return;

                    if (e.OriginalSource is UIElement)
                        (e.OriginalSource as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                    // Current cell is read again after the move so the row that now has focus
                    // becomes the selected item.
                    cellInfo = CheckListDataGrid.CurrentCell;
                    CheckListDataGrid.SelectedItem = cellInfo.Item;
                    e.Handled = true;
                }
            }
        }

        private void CheckListDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
        }
        #region IPLRecalcable Members

        /// <summary>
        /// Decides whether an input event starts an edit. When it does, it takes the list lock and
        /// records the current row and column for later saving. Returning false blocks the input;
        /// true is returned even when the event is not classed as a change.
        /// </summary>
        public virtual bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            // A bureau not running against the server database cannot change status from these
            // lists.
            if (!App.BureauServerAPI.SessionData.ServerDatabase)
            {
                Message.Error("Statusändringar kan inte göras via bevakningslistorna i en utcheckad byrå.\r\nDu kan endast ändra status via statusdialogerna i Nordlys Årsavslut och Nordlys Deklarant.");
                return false;                
            }



            bool changeIsAChange = false;
            
            if (IsInRespiteGrid(sender) && 
                sender is RadioButton &&
                _currentMouseCheckListRow != null)
            {
                // Users with the plain User access right must take part in, or have, the
                // income-tax mission for the customer, unless the bureau turns this check off.
                if (App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.User) &&
                    !App.CurrentSession.Bureau.NoParticipantCheck &&
                    !  CustomerMuc.ParticipateOrHasMissionForCustomer(MissionEnum.IncomeTaxes, _currentMouseCheckListRow.Customer))
                {
                    Message.Info("För att ändra värdet måste du delta i uppdraget deklaration på kunden.");
                    return false;
                }

                // The customer lock is taken and released at once. Its only effect is that AddWait
                // fails, and the edit is refused, while someone else holds the customer.
                DBLock lockCustomerZind = new DBLock(LockType.HiddenForAll);

                if (!lockCustomerZind.AddWait(_currentMouseCheckListRow.CustomerId,
                     "Kunden"))
                    return false;
                lockCustomerZind.Release();
            }



            if (sender is DataGrid)
            {
                // Keys rejected for date boxes do not count as a change, for both date-picker text
                // boxes and text boxes named "date…". Any other key or event in such a box does.
                if (e.OriginalSource is DatePickerTextBox)
                {
                    if (e is KeyEventArgs && !PLRecalcableHelper.IsValidKeyForDateTextBox(e as KeyEventArgs))
                        changeIsAChange = false;
                    else
                        changeIsAChange = true;
                }
                else if (e.OriginalSource is TextBox)
                {
                    if ((e.OriginalSource as TextBox).Name.StartsWith("date") && e is KeyEventArgs && !PLRecalcableHelper.IsValidKeyForDateTextBox(e as KeyEventArgs))
                        changeIsAChange = false;
                    else
                        changeIsAChange = true;

                }
            }
            else if (sender is DataGridCell)
            {
                changeIsAChange = true;
            }
            else if ((sender is CheckBox || sender is RadioButton) &&
                (sender as ToggleButton).DataContext is CheckListRow)
            {
                changeIsAChange = true;

            }
            else if (sender is Button && (sender as Button).Name.StartsWith("cellBtn"))
            {
                changeIsAChange = true;
            }
            else if (sender is ImageButton && (sender as ImageButton).Name.StartsWith("imageBtn"))
            {
                changeIsAChange = true;
            }
            else if (sender is MenuItem && (sender as MenuItem).Name.Equals("DeleteCell"))
            {
                changeIsAChange = true;
            }
            else if (sender is MenuItem && (sender as MenuItem).Name.Equals("CheckReady"))
            {
                changeIsAChange = true;
            }
            else if (sender is MenuItem && (sender as MenuItem).Name.Equals("ActiveNotActive"))
            {
                changeIsAChange = true;
            }
            else if (sender is MenuItem && (sender as MenuItem).Name.Equals("Notes"))
            {
                changeIsAChange = true;
            }
            else if (sender is DatePicker)
            {
                changeIsAChange = true;
            }

            // In demo mode every real change is refused.
            if (changeIsAChange)
            {
                if (this.ShowDemoData)
                    return false;

                // The list lock is taken only once, while it is not yet held and after loading. If
                // AddWait fails, the change is refused.
                if (!dbCheckListLock.IsLocked &&
                    _isLoadedCalled &&
                    !dbCheckListLock.AddWait(Guid.NewGuid(),
                    "Bevakningslistan"))
                    return false;
               

                DataGridCellInfo cellInfo = CheckListDataGrid.CurrentCell;

                // Records the edited cell only when the current column maps to an index inside the
                // matrix's column list, then tells that cell editing has started.
                if (cellInfo.Column != null &&
                    GetCLCIndex(cellInfo.Column) >= 0 &&
                    GetCLCIndex(cellInfo.Column) < CheckListMatrix.CheckListColumns.Count)
                {
                    _lastChangedRow = cellInfo.Item as CheckListRow;
                    _lastChangedRowIx = CheckListDataGrid.SelectedIndex;
                    _lastChangedColIx = GetCLCIndex(cellInfo.Column);
                    _lastChangedRow.CheckListCells[_lastChangedColIx].Handle_StartEditing();
                }
            }
           
            return true;
        }

        /// <summary>
        /// Decides by the current list alone: true only for the respite list.
        /// </summary>
        private bool IsInRespiteGrid(object sender)
        {
            return _currentCheckList != null && _currentCheckList.CheckListId == CheckList.RespiteCheckListId;
        }


        /// <summary>
        /// The members below take part in the recalcable protocol with fixed answers: no query
        /// save, no modified data, data always present, and not a list control.
        /// </summary>
        public virtual void PLChange(object sender, RoutedEventArgs e)
        {
        }

        public virtual void PLRecalc(object sender, EventArgs e)
        {
          
        }

        public virtual bool UsesQuerySave()
        {
            return false;
        }

        public virtual WPFUtil.QuerySaveResult.QuerySaveResult PLQuerySave()
        {
            return new WPFUtil.QuerySaveResult.QuerySaveResult(WPFUtil.Enums.QuerySaveAnswer.No);
        }

        public virtual void PLValidate(object sender, EventArgs e)
        {
        }

        public virtual bool PLDataModified()
        {
            return false;
        }

        public virtual bool PLDataExist()
        {
            return true;
        }

        public virtual void PLInformNoDataExist()
        {
        }

        public virtual bool PLIsListSuc()
        {
            return false;
        }

        public virtual void PLStartEditing(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Writes the grid's current sort into the columns. All columns are reset to unsorted
        /// ascending, then get SortIx in sort-description order.
        /// </summary>
        public void UpdateCheckListColumnsWithSortOrder()
        {

            foreach (CheckListColumn clc in CheckListMatrix.CheckListColumns)
            {
                clc.SortIx = -1;
                clc.SortAsceding = true;
            }
            int sortIx = 0;
            foreach (SortDescription sortDecription in CheckListDataGrid.Items.SortDescriptions)
            {
                // The index comes from the "CompareValue<n>" sort path. Descriptions
                // [CompareValue2 descending, CompareValue0 ascending] give column 2 SortIx 0
                // descending and column 0 SortIx 1 ascending; indexes outside the list are
                // skipped.
                int i = int.Parse(sortDecription.PropertyName.Substring("CompareValue".Length));
                if (i >= 0 && i < CheckListMatrix.CheckListColumns.Count)
                {
                    CheckListMatrix.CheckListColumns[i].SortIx = sortIx++;
                    CheckListMatrix.CheckListColumns[i].SortAsceding = sortDecription.Direction == ListSortDirection.Ascending;
                }
            }
        }



        /// <summary>
        /// Toggles whether the current cell is active, after the change query has recorded the cell
        /// and taken the list lock.
        /// </summary>
        private void SetCellActiveNotActive_CheckListDataGrid(object sender, RoutedEventArgs e)
        {
            if (!pLRecalcableHelper.PLQueryChange_Fix(sender, e))
                return;

            if (!this.ShowDemoData)
            {

                DataGridCellInfo cellInfo = CheckListDataGrid.CurrentCell;
                if (cellInfo.Column != null &&
                    GetCLCIndex(cellInfo.Column) >= 0 &&
                    GetCLCIndex(cellInfo.Column) < CheckListMatrix.CheckListColumns.Count)
                {
                    CheckListCell cell = (cellInfo.Item as CheckListRow).CheckListCells[GetCLCIndex(cellInfo.Column)];
                    // The old flag is read before DeleteCell, which may change the cell.
                    // Deactivating saves the cell; activating only clears the edit marker, since
                    // DeleteCell already removed the inactive check point, and releases the list lock.
                    bool wasActiveFlag = cell.Active;
                    if (cell.CheckPoint != null)
                    {
                        CheckListMatrix.DeleteCell(cell);
                    }

                    if (wasActiveFlag)
                    {
                        if (!pLRecalcableHelper.PLQueryChange_Fix(sender, e))
                            return;
                        cell.Active = false;
                        SaveCell();
                    }
                    else
                    {
                        cell.Active = true;
                        _lastChangedRow = null;
                        _lastChangedRowIx = -1;
                        _lastChangedColIx = -1;
                        dbCheckListLock.Release();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the check point of the current cell when it belongs to a mission column, then
        /// releases the list lock whether or not anything was deleted.
        /// </summary>
        private void DeleteCell_CheckListDataGrid(object sender, RoutedEventArgs e)
        {
            if (!pLRecalcableHelper.PLQueryChange_Fix(sender, e))
                return;

            if (!this.ShowDemoData)
            {
                DataGridCellInfo cellInfo = CheckListDataGrid.CurrentCell;
                if (cellInfo.Column != null &&
                    GetCLCIndex(cellInfo.Column) >= 0 &&
                    GetCLCIndex(cellInfo.Column) < CheckListMatrix.CheckListColumns.Count)                    
                {
                    CheckListCell cell = (cellInfo.Item as CheckListRow).CheckListCells[GetCLCIndex(cellInfo.Column)];                 
                    if (cell.CheckListColumn != null && cell.CheckListColumn.IsMissionColumn)
                    {
                        CheckListMatrix.DeleteCell(cell);
                        // After deletion, listeners are told that cell data changed. The cell's
                        // button image is then reset, using the row and column recorded by the
                        // change query, before the markers are cleared.
                        CheckPointRaiseDataAffectedEvent(typeof(CheckListCell), null);
                        ChangeButtonImage(GetCell(_lastChangedRowIx, _lastChangedColIx),
                            cell,false);
                        _lastChangedRow = null;
                        _lastChangedRowIx = -1;
                        _lastChangedColIx = -1;
                    }
                }
                dbCheckListLock.Release();
            }
        }

        private void ActivateVATYear_CheckListDataGrid(object sender, RoutedEventArgs e)
        {            
            // Reads the customer from CurrentCheckListRow, so a row must be current when this menu
            // command runs.
            BureauServer.BusinessObjects.Customer customer = CurrentCheckListRow.Customer;
            // Sets the customer's VAT period to annual VAT for this list, then tells the current
            // cell that its customer changed.
            PLCustomer.SaveChangedVATYear(ref customer, BureauServer.BusinessObjects.Customer.VATPeriodEnum.Year, this._currentCheckList.CheckListId);
            GetCurrentCheckListCell().OncustomerCellChanged();
            
        }

        private void CheckListDataGrid_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
    }
}
