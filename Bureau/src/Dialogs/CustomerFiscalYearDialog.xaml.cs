/*
 * Lets the user edit a customer's fiscal years in a two-column grid of start and end dates,
 * working on separate FiscalYear objects so that Customer.FiscalYears changes only when OK
 * succeeds. FillDialogData fills the grid with these objects, sorted by start date, and appends a
 * placeholder row flagged IsEmptyNewItem. When that row is edited, PLChange turns it into a real
 * row and appends a new placeholder. OK_Click drops empty rows, re-sorts, checks each year and the
 * chain of years, offers to delete checkpoints tied to the new end dates, and then replaces the
 * customer's list and closes. Keyboard handlers turn Return into Tab, and after the current cell
 * changes, a deferred call opens the cell for editing and focuses its text box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using static BureauServer.ServerBLL;

using WPFUtil.Message;
using WPFUtil.Dialog;
using WPFUtil.VirtualKeyboard;
using WPFUtil.WindowSupport;
using WPFUtil.DataGrid;

using Util.Object;
using Util.DataTypeExtension;
using Util.Diagnostics;

using BureauServer.BusinessObjects;

using Bureau.BureauUtil;
using Bureau.UserControls;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomerFiscalYearDialog.xaml
    /// </summary>
    public partial class CustomerFiscalYearDialog : Dialog
    {
        /// <summary>
        /// Set only while a queued SetFocusIntoCell call runs, so a focus callback that reaches its
        /// check during that call skips its own attempt.
        /// </summary>
        private bool isDuringBeginEdit = false;

        #region properties

        public Customer Customer { get; set; }

        /// <summary>
        /// Reads the grid's ItemsSource on every access, so after OK_Click rebinds the grid this
        /// returns the new sorted collection; it is null if the source is not an
        /// ObservableCollection&lt;FiscalYear&gt;.
        /// </summary>
        private ObservableCollection<FiscalYear> ObsFiscalYears
        {
            get
            {
                return this.dataGrid.ItemsSource as ObservableCollection<FiscalYear>;
            }
        }
        #endregion properties

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CustomerFiscalYearDialog(Customer customer)
        {
            InitializeComponent();

            // In the designer or while help ids are generated, construction stops here, leaving
            // Customer null and the grid without columns.
            if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
            {
                return;
            }

            Customer = customer;

            IsPLRecalcableSubDialog = true;

            // ItemsSource is still unset here, so FillDialogData finds no existing rows and always
            // binds fresh objects plus the placeholder row.
            this.FillDialogData();

            // Both columns are template columns; their ColumnDefinitionHandler installs the date
            // templates, and DataGridTextBox_Loaded hooks change notification on each cell text
            // box.
            List<ListFieldEntry> columns = new List<ListFieldEntry> 
            {
                new ListFieldEntry {Hdr = "Startdatum", Fld = "GridStartDate", Width = ListFieldEntry.Star, ReadOnly = false, LoadedEventHandler = DataGridTextBox_Loaded, ColumnControl = ColumnControl.TemplateColumn, ColumnDefinitionHandler = AddStartDateColumn},
                new ListFieldEntry {Hdr = "Slutdatum", Fld = "GridEndDate", Width = ListFieldEntry.Star, ReadOnly = false, LoadedEventHandler = DataGridTextBox_Loaded, ColumnControl = ColumnControl.TemplateColumn, ColumnDefinitionHandler = AddEndDateColumn}, 
            };
            Columns.Add(dataGrid, columns);

            // New rows come only from the placeholder that AddEmptyNewItem appends, not from the
            // grid's own new-item row.
            this.dataGrid.CanUserAddRows = false;
            dataGrid.CanUserDeleteRows = true;
            dataGrid.SelectionMode = DataGridSelectionMode.Single;
            dataGrid.CanUserSortColumns = false;

            dataGrid.CanUserReorderColumns = false;
            dataGrid.CanUserResizeColumns = false;
            
            this.dataGrid.RowHeight = 19.0;

            this.dataGrid.PreviewKeyDown += this.dataGrid_PreviewKeyDown;

            dataGrid.DialogCancelButton = this.buttonCancel;
        }

        private DataGridColumn AddStartDateColumn(DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn(dGC, "fiscalYearStartDate");
        }

        private DataGridColumn AddEndDateColumn(DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn(dGC, "fiscalYearEndDate");
        }

        /// <summary>
        /// Builds resource keys by suffix, e.g. "fiscalYearStartDate" gives
        /// "fiscalYearStartDateTemplate" for display and "fiscalYearStartDateEditTemplate" for
        /// editing. If the column is not a DataGridTemplateColumn, the as cast yields null and the
        /// first assignment throws.
        /// </summary>
        private DataGridColumn PrepareDataGridTemplateColumn(DataGridColumn dGC, string templateName)
        {
            (dGC as DataGridTemplateColumn).CellTemplate = surroundingGrid.FindResource(templateName + "Template") as DataTemplate;
            (dGC as DataGridTemplateColumn).CellEditingTemplate = surroundingGrid.FindResource(templateName + "EditTemplate") as DataTemplate;

            return dGC as DataGridTemplateColumn;
        }

        /// <summary>
        /// On leaving a date picker, text that parses is rewritten in short date form, and a parse
        /// with no value clears the field; text that fails to parse is left unchanged.
        /// </summary>
        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DatePicker dp = sender as DatePicker;
            if (dp != null)
            {
                DateTime? dt = null;
                if (dp.Text.TryParseDateTime(out dt))
                {
                    if (dt.HasValue)
                    {
                        dp.Text = dt.Value.ToShortDateString();
                    }
                    else
                    {
                        dp.Text = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the date change through the three pLRecalcableHelper steps in this fixed order:
        /// query, change, then recalc.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            pLRecalcableHelper.PLQueryChange_Fix(sender, e);
            pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
            pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
        }

        /// <summary>
        /// The error box appears only when TryParseDateTime also rejects the text, so text that
        /// this extension accepts but DatePicker does not produces no message.
        /// </summary>
        private void DatePicker_DateValidationError(object sender, DatePickerDateValidationErrorEventArgs e)
        {
            if (sender is DatePicker)
            {
                DateTime dt;
                if (!e.Text.TryParseDateTime(out dt))
                {
                    Message.Error(string.Format("Felaktigt datum angivet '{0}'.\n\nAnge datum i formatet ÅÅMMDD.", e.Text));
                }
            }
        }

        /// <summary>
        /// Shows the message only when an error is added, not again when it is removed.
        /// </summary>
        private void DatePickerError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                Message.Error(e.Error.ErrorContent.ToString());
            }
        }

        /// <summary>
        /// Returns true when the grid already holds rows that match the customer's years pair by
        /// pair on StartDate and EndDate, optionally followed by one placeholder; the grid is then
        /// left as it is, so edits survive. For example, with customer years A and B, a grid of A,
        /// B, placeholder gives fysindex 3, which equals Count, so ok is true. A grid holding only
        /// A fails on the second year, and the grid is rebuilt.
        /// </summary>
        private bool FillDialogData()
        {
            ObservableCollection<FiscalYear> existingYears = this.dataGrid.ItemsSource as ObservableCollection<FiscalYear>;
            bool ok = true;

            ObservableCollection<FiscalYear> fys = new ObservableCollection<FiscalYear>();
            int fysindex = 0;
            foreach (FiscalYear aYear in Customer.FiscalYears.OrderBy(f => f.StartDate))
            {
                FiscalYear fy = new FiscalYear();
                // The grid is bound to new FiscalYear objects filled from the customer's ones, not
                // to the objects in Customer.FiscalYears.
                ObjectHelper.AssignViaReflection(fy, aYear);
                fys.Add(fy);

                // Once ok is false the short-circuit keeps it false, but the loop goes on so fys
                // is complete for rebinding.
                ok = ok &&
                    existingYears != null && fysindex < existingYears.Count &&
                    existingYears[fysindex].StartDate.Equals(fy.StartDate) &&
                    existingYears[fysindex].EndDate.Equals(fy.EndDate);
                fysindex++;
            }

            // One trailing placeholder row is tolerated; any other extra row makes the count check
            // below fail.
            if (existingYears != null && fysindex < existingYears.Count && existingYears[fysindex].IsEmptyNewItem)
            {
                ++fysindex;
            }
            ok = ok && existingYears != null && fysindex == existingYears.Count;

            if (!ok)
            {
                dataGrid.ItemsSource = fys;
                AddEmptyNewItem();
            }

            return ok;
        }

        /// <summary>
        /// When a reload delivers a Customer, the grid is rebuilt only if its rows no longer match.
        /// Any other object type closes the dialog. Both the close path and a mismatch set the
        /// FormSucBase flag.
        /// </summary>
        public void DataReloadedEventHandler(BusinessObject businessObject)
        {
            if (businessObject is Customer)
            {
                Customer = (businessObject as Customer);
            }
            else
            {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
                ForceClose();
                return;
            }

            if (!FillDialogData())
            {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
            }
        }

        /// <summary>
        /// Creates the placeholder through the server API for this customer. OK_Click calls this on
        /// every path that leaves the dialog open, and PLChange calls it after promoting the old
        /// placeholder.
        /// </summary>
        private void AddEmptyNewItem()
        {
            FiscalYear fy = App.BureauServerAPI.FiscalYears.GetNew(Customer.CustomerId);
            fy.IsEmptyNewItem = true;
            (dataGrid.ItemsSource as ObservableCollection<FiscalYear>).Add(fy);
        }

        /// <summary>
        /// After FillDialogData the last row is the placeholder, so focus starts on the blank entry
        /// row.
        /// </summary>
        private void CustomerFiscalYearDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) return;

            ExtDataGrid.SetFocusToLastRow(dataGrid);
        }

        /// <summary>
        /// Hooks each cell text box so typing raises a change notification, and removes the text
        /// box's context menu.
        /// </summary>
        private void DataGridTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                (sender as TextBox).TextChanged += new TextChangedEventHandler(DataGridCellTextBox_TextChanged);

                (sender as TextBox).ContextMenu = null;
            }
        }

        /// <summary>
        /// Each keystroke raises only the change step, not the query or recalc steps used for date
        /// picker changes.
        /// </summary>
        private void DataGridCellTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
        }

        #endregion constructors

        private void CustomerFiscalYearDialog_Activated(object sender, EventArgs e)
        {
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            buttonOK.IsEnabled = true;
        }

		/// <summary>
		/// Queued at Background priority so the focus work runs after the grid finishes its own
		/// current-cell handling; the flag makes a callback that arrives during a running call do
		/// nothing.
		/// </summary>
		private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(new DispatcherOperationCallback(param =>
				{
					if (!isDuringBeginEdit)
                    {
                        try
						{
							this.isDuringBeginEdit = true;
                            SetFocusIntoCell();
						}
						finally
						{
							this.isDuringBeginEdit = false;
						}
					}
                    return null;
				}), DispatcherPriority.Background, new object[] { null });
		}

        /// <summary>
        /// BeginEdit switches the current cell to its editing template, and the focused element is
        /// then searched for a TextBox descendant to focus. Exceptions are reported through
        /// Debug.ExceptionAlert and not rethrown.
        /// </summary>
        private void SetFocusIntoCell()
		{
            dataGrid.BeginEdit();
			try
			{
                object fe = Keyboard.FocusedElement;
                if (fe != null && fe is Visual)
                {
                    TextBox tb = ControlSupport.FindVisualChild<TextBox>(fe as DependencyObject);
                    if (tb != null)
                    {
                        tb.Focus();
                    }
                }
            }
			catch (Exception ex)
			{
				Debug.ExceptionAlert(ex);
			}
		}

        /// <summary>
        /// Return is replaced by a Tab sent to the focused element, passing whether either Shift
        /// key is held, and is marked handled so the grid does not act on Return itself.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                VirtualKeyboard.SendKey(Keyboard.FocusedElement, Key.Tab, ModifierKeys.None, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cell-level variant: Return moves focus straight to the next element in tab order.
        /// </summary>
        private void DataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Removes the selected row by index; nothing is saved until OK. With no selection or with
        /// the placeholder selected, an error message is shown instead.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            FiscalYear fy = dataGrid.SelectedItem as FiscalYear;
            if (fy != null && !fy.IsEmptyNewItem)
            {
                this.ObsFiscalYears.RemoveAt(dataGrid.SelectedIndex);
            }
            else
            {
                Message.Error("Markera först det räkenskapsår som ska tas bort.");
            }
        }

        /// <summary>
        /// indexCol and colIndex locate the cell that receives focus after an error; column 1 is
        /// the end date, and each failing check sets them.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = string.Empty;
            int indexCol = dataGrid.SelectedIndex;
            int colIndex = 0;

            // Iterates backwards so RemoveAt does not shift rows that have not been visited yet.
            for (int index = ObsFiscalYears.Count - 1; index >= 0; index--)
            {
                if (ObsFiscalYears[index].IsEmpty)
                {
                    this.ObsFiscalYears.RemoveAt(index);
                }
            }

            // Rebinding to a new sorted collection means ObsFiscalYears, and every index used
            // below, now refer to the sorted order.
            var ofys = from f in ObsFiscalYears orderby f.StartDate select f;
            var fys = new ObservableCollection<FiscalYear>();
            foreach (FiscalYear fy in ofys)
            {
                fys.Add(fy);
            }

            this.dataGrid.ItemsSource = fys;

            if (ObsFiscalYears.Count == 0)
            {
                errorMessage = "Ange minst ett räkenskapsår.";
            }
            else
            {
                for (int i = 0; i < ObsFiscalYears.Count; i++)
                {
                    FiscalYear fy = ObsFiscalYears[i];

                    // A year of 1 or less catches an unset DateTime (0001-01-01), which is treated
                    // as a missing date.
                    if (fy.StartDate.Year <= 1)
                    {
                        indexCol = i;
                        errorMessage = "Räkenskapsårets början saknas.";
                        break;
                    }

                    if (fy.EndDate.Year <= 1)
                    {
                        indexCol = i;
                        colIndex = 1;
                        errorMessage = "Räkenskapsårets slut saknas.";
                        break;
                    }

                    if (fy.EndDate <= fy.StartDate)
                    {
                        indexCol = i;
                        errorMessage = "Räkenskapsårets början måste vara tidigare än räkenskapsårets slut.";
                        break;
                    }

                    // The first year may start on any day; every later year must start on the 1st
                    // of a month.
                    if (i > 0)
                    {
                        if (fy.StartDate.Day != 1)
                        {
                            indexCol = i;
                            errorMessage = "Alla räkenskapsår utom det första måste börja den 1:e i månaden.";
                            break;
                        }
                    }

                    if (i < ObsFiscalYears.Count - 1)
                    {
                        // A date is the last of its month only if adding a day changes the month:
                        // 2023-06-30 becomes July and passes, while 2023-06-29 stays in June and
                        // fails. The last year is exempt.
                        if ((fy.EndDate.AddDays(1)).Month == fy.EndDate.Month)
                        {
                            indexCol = i;
                            errorMessage = "Alla räkenskapsår utom det sista måste sluta den sista i månaden.";
                            break;
                        }
                    }

                    // Length is counted in whole months, ignoring days. For a start of 2023-01-01,
                    // an end of 2024-07-31 gives 6 + 12 = 18 and is allowed, while 2024-08-31
                    // gives 19 and is rejected.
                    if (fy.EndDate.Month - fy.StartDate.Month + 12 * (fy.EndDate.Year - fy.StartDate.Year) > 18)
                    {
                        indexCol = i;
                        colIndex = 1;
                        errorMessage = "För långt räkenskapsår.";
                        break;
                    }
                }

                if (errorMessage.Length == 0)
                {
                    // The years must chain exactly: an end of 2023-12-31 requires the next year to
                    // start on 2024-01-01, so both gaps and overlaps fail here.
                    for (int i = 0; i < ObsFiscalYears.Count - 1; i++)
                    {
                        if (ObsFiscalYears[i].EndDate.AddDays(1) != ObsFiscalYears[i + 1].StartDate)
                        {
                            indexCol = i;
                            errorMessage = "Det finns överlappande räkenskapsår eller luckor mellan räkenskapsåren.";
                            break;
                        }
                    }
                }

                if (errorMessage.Length == 0)
                {
                    // Sends the customer id and the new list's end dates to the server; any
                    // checkpoints it returns are listed and must be deleted before the change is
                    // saved.
                    List<DateTime> fysEndDates = new List<DateTime>();
                    foreach (FiscalYear fy in ObsFiscalYears)
                    {
                        fysEndDates.Add(fy.EndDate);
                    }
                    List<CheckPoint> cps = App.BureauServerAPI.CheckPoints.GetCheckPointsForCustomerAndFiscalYear(Customer.CustomerId, fysEndDates);
                    if (cps.Count > 0)
                    {
                        List<Activity> actMstAll = App.BureauServerAPI.Activities.GetList();
                        string errMess = string.Empty;
                        foreach (CheckPoint cp in cps)
                        {
                            Activity act = actMstAll.Find(c => c.ActivityId == cp.ActivityId);
                            Mission mis = null;
                            if (act != null)
                            {
                                // A missing activity or mission does not stop the listing; a
                                // placeholder name is shown instead.
                                mis = MissionList.Find(c => c.MissionId == act.MissionId);
                            }
                            // Period is read as an integer in yyyyMMdd form, e.g. 20231231 gives
                            // year 2023, month 12, day 31.
                            DateTime dt = new DateTime(cp.Period / 10000, (cp.Period / 100) % 100, cp.Period % 100);
                            errMess += string.Format("- Bevakningspunkt {0} i uppdrag {1} med räkenskapsårsslut {2}.\r\n", 
                                act != null ? act.Name : "<namn saknas>", mis != null ? mis.Name : "<namn saknas>", dt.ToShortDateString());
                        }
                        errMess = "Följande bevakningspunkter är kopplade till räkenskapsår som är borttagna/ändrade. För att ändringen ska kunna genomföras måste dessa bevakningspunkter först tas bort.\r\n\r\n" + 
                            errMess + "\r\nSka bevakningspunkterna tas bort nu?";
                        // No is the default. Declining restores the placeholder and leaves the
                        // dialog open with nothing saved.
                        if (Message.Query(errMess, MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.No)
                        {
                            AddEmptyNewItem();
                            return;
                        }

                        // Deletion stops at the first failure, and checkpoints deleted before it
                        // stay deleted.
                        foreach (CheckPoint cp in cps)
                        {
                            if (!App.BureauServerAPI.CheckPoints.Delete(cp).IsOK)
                            {
                                indexCol = 0;
                                errorMessage = "Borttagning av bevakningspunkter misslyckdes. Räkenskapsåren kan inte ändras.";
                                break;
                            }
                        }
                    }
                }

                if (errorMessage.Length == 0)
                {
                    // No problems => change the object fiscalyears....

                    Customer.FiscalYears.Clear();
                    // The grid's own objects, in sorted order, become the customer's fiscal years.
                    foreach (FiscalYear fy in ObsFiscalYears)
                    {
                        Customer.FiscalYears.Add(fy);
                    }

                    CloseDialog(WPFUtil.Enums.DialogResult.OK);
                    return;
                }
            }

            // Common exit for a failed check: the placeholder is restored, the message is shown,
            // and focus goes to the offending row and column.
            AddEmptyNewItem();
            Message.Error(errorMessage);
            ExtDataGrid.SetFocusToDataGridCell(dataGrid, indexCol, colIndex);
        }

        /// <summary>
        /// After the base handling, an edit on the placeholder row turns it into a real row and
        /// appends a fresh placeholder, so a blank row stays at the end.
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            if (FormSucBase.isDuringReloadSelectedFirstInPLQueryChange) return; //Fix for SE-15865

            base.PLChange(sender, e);

            FiscalYear fy = dataGrid.SelectedItem as FiscalYear;
            if (fy != null && fy.IsEmptyNewItem)
            {
                fy.IsEmptyNewItem = false;
                AddEmptyNewItem();
            }
        }

        /// <summary>
        /// Overridden with an empty body and no base call, so recalc notifications do nothing in
        /// this dialog.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
        }
    }
}
