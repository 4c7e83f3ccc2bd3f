/*
 * Shows a check list as a WPF DataGrid with one row per customer entry and one column per check
 * list column. LoadData drives each refresh: it saves or restores the per-user selection and
 * display mode, optionally fetches online collaboration data, builds a CheckListMatrix, rebuilds
 * the columns, binds the rows, and restores the sort and the selected row. Grouping is toggled
 * from two images in the group-parent column header, which flip UseGrouping and run the GroupList
 * command. PrepareCheckListRowsForGroupedSorting links each row to its group parent row by
 * customer id. Per-user settings are keyed by the current check list's id, so _currentCheckList
 * must be set by LoadData before they are read.
 */
using BureauServer.BusinessObjects;
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;
using System.ComponentModel;
using WPFUtil.DataGridColumnUtil;
using WPFUtil;
using BureauServer;
using Util.CommonDialogSupport;
using WPFUtil.Message;
using WPFUtil.Events;
using Util.DataTypeExtension;
using Bureau.KlientDLL;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.DataGrid;
using System.Windows.Data;
using Bureau.BureauUtil;
using System.Windows.Media.Imaging;
using Util.Object;
using BureauServer.Selections;
using System.Linq;
using WPFUtil.Cursor;
using Util.Diagnostics;
using System.Windows.Automation.Peers;
using Microsoft.Win32;
using System.ComponentModel.Design;
using System.Windows.Controls.Primitives;
using Bureau.Dialogs;
using WPFUtil.Command;
using Bureau.UserControls;

namespace Bureau.Mucs
{
	public partial class CheckListGridUserControl : UserControl, IPLRecalcable, IGroupable
	{
		public const int MaxNoOfColumns = 20;

        /// <summary>
        /// Set by the hosting form: when CheckListMuc is current, GroupList_Click reads the form's
        /// GroupList toggle to decide the new grouping state.
        /// </summary>
        public CheckListFormSuc checkListFormSuc;
        /// <summary>
        /// A non-null value switches the control to edit behaviour: the row-count panel is hidden,
        /// columns can be reordered, and LoadData adds no group-parent icon column.
        /// </summary>
        public CheckListEditFormSuc checkListEditFormSuc;

        /// <summary>
        /// Both header images are recreated each time the group column header raises Loaded, and
        /// only one of them is visible at a time. They stay null until that header has loaded,
        /// which HandleColumnVisibility checks before touching them.
        /// </summary>
        private Image groupColumnHeaderImageGrouped;
        private Image groupColumnHeaderImageUngrouped;
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control re-enters the visual
        /// tree, so this flag makes the standard PLRecalcable handlers get attached only once.
        /// </summary>
        private bool _isLoadedCalled;
        /// <summary>
        /// The list last passed to LoadData with a non-null value. It is null until then, and every
        /// settings key in this class is derived from its CheckListId.
        /// </summary>
        private CheckList _currentCheckList;


        /// <summary>
        /// Re-initialised on every load with a column-width key prefix for the current list and
        /// display mode.
        /// </summary>
        internal WPFUtil.DataGridColumnUtil.DataGridColumnUtil columnUtil = new WPFUtil.DataGridColumnUtil.DataGridColumnUtil();

        /// <summary>
        /// Static, so subscribers hear about check point data changes from any instance, and the
        /// event args carry App.CurrentMuc rather than this control.
        /// </summary>
        public static event DataAffectedEventHandler CheckPointDataAffectedEvent;

        protected void CheckPointRaiseDataAffectedEvent(Type affectedDataType, Guid? uniqueId)
        {
            // Raises nothing when no handler is attached.
            if (CheckPointDataAffectedEvent != null)
                CheckPointDataAffectedEvent(this, new DataAffectedEventArgs(App.CurrentMuc, affectedDataType,
                    uniqueId));
        }

	 #region IPLRecaclableInterface

        public string SettingsLabel
        {
            get;
            set;
        }
        private DBLock dbCheckListLock = new DBLock(((Alsavan.ManagedDBLock.LockType)9));
        // support object for IPLRecalcable interface 
        protected PLRecalcableHelper pLRecalcableHelper = new PLRecalcableHelper();

        private string orgStoredColWidths = string.Empty;

        #endregion


        #region Constructors
        /// <summary>
        /// Wiring is skipped when the application is not running or help ids are being generated,
        /// so creating the control in those contexts attaches no grid handlers and sets up no
        /// column helper.
        /// </summary>
        public CheckListGridUserControl()
        {
            try
            {
                InitializeComponent();

                if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    CheckListCell.ButtonImageWithNotes = "/Resources/Images/CheckPointListWithNotes.PNG";
                    CheckListCell.ButtonImageWithoutNotes = "/Resources/Images/CheckPointListWithoutNotes.PNG";
                    CheckListDataGrid.DataGridColumnHeader_Loaded += new RoutedEventHandler(this.CheckListDataGrid_DataGridColumnHeader_Loaded);
                    CheckListDataGrid.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(CheckListDataGrid_PreviewMouseLeftButtonUp);
                    CheckListDataGrid.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.CheckListDataGrid_SelectionChanged);

                    columnUtil.InitHelper(new DataGridColumnUtilHelper());
                }
                _isLoadedCalled = false;
            }
            catch (Exception e)
            {
                // Reports the failure through the diagnostic alert before rethrowing, so
                // construction still fails for the caller.
                Util.Diagnostics.Debug.ExceptionAlert(e);
                throw e;
            }
        }
        #endregion


        /// <summary>
        /// Only the column whose SortMemberPath is "IsGroupParent" or "Customer.IsGroupParent" is
        /// changed. Its header content is replaced by a horizontal panel holding the grouped and
        /// ungrouped images, both routed to the same click handler, with visibility chosen from
        /// UseGrouping.
        /// </summary>
        private void CheckListDataGrid_DataGridColumnHeader_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGridColumnHeader)
            {
                DataGridColumnHeader columnHeader = sender as DataGridColumnHeader;
                if (columnHeader.Column != null)
                {
                    // StrEq compares the path, so both the plain path and the Customer-prefixed
                    // path used by the icon column added in LoadData are matched.
                    if (columnHeader.Column.SortMemberPath.StrEq("IsGroupParent") || columnHeader.Column.SortMemberPath.StrEq("Customer.IsGroupParent"))
                    {
                        StackPanel stackPanel = new StackPanel();
                        stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        stackPanel.Margin = new Thickness(0, 0, 0, 0);

                        groupColumnHeaderImageGrouped = new Image();
                        groupColumnHeaderImageGrouped.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/GroupHeaderOn.png", UriKind.RelativeOrAbsolute));
                        groupColumnHeaderImageGrouped.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(groupColumnHeaderImage_PreviewMouseLeftButtonDown);
                        (sender as DataGridColumnHeader).ToolTip = null;
                        if (groupColumnHeaderImageGrouped != null)
                        {
                            groupColumnHeaderImageGrouped.Cursor = Cursors.Hand;
                            groupColumnHeaderImageGrouped.ToolTip = "Klicka här för att välja bort visning av grupperade kunder";
                        }
                        // When grouping is on, the grouped image shows and the ungrouped one is
                        // collapsed; the block below does the opposite, so exactly one image is
                        // visible.
                        if (!UseGrouping)
                            groupColumnHeaderImageGrouped.Visibility = Visibility.Collapsed;
                        stackPanel.Children.Add(groupColumnHeaderImageGrouped);


                        groupColumnHeaderImageUngrouped = new Image();
                        groupColumnHeaderImageUngrouped.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/GroupHeaderOff.png", UriKind.RelativeOrAbsolute));
                        groupColumnHeaderImageUngrouped.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(groupColumnHeaderImage_PreviewMouseLeftButtonDown);
                        (sender as DataGridColumnHeader).ToolTip = null;
                        if (groupColumnHeaderImageUngrouped != null)
                        {
                            groupColumnHeaderImageUngrouped.Cursor = Cursors.Hand;
                            groupColumnHeaderImageUngrouped.ToolTip = "Klicka här för att visa kunder grupperade";
                        }
                        if (UseGrouping)
                            groupColumnHeaderImageUngrouped.Visibility = Visibility.Collapsed;
                        stackPanel.Children.Add(groupColumnHeaderImageUngrouped);

                        columnHeader.Content = stackPanel;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the toggle under a wait cursor and forces a layout pass so the header reflects the
        /// new state straight away. The event is marked handled so the header does not also act on
        /// the press.
        /// </summary>
        private void groupColumnHeaderImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            using (new WaitCursor())
            {
                GroupList_Click(sender, e);
                UpdateLayout();
            }
            e.Handled = true;
        }

        /// <summary>
        /// The current toggle state is read from whichever host owns the GroupList button, then
        /// inverted and stored in UseGrouping before the GroupList command runs with this control
        /// as target. For example, if the toggle reads checked (true), UseGrouping becomes false.
        /// If no host matches, isChecked stays false and grouping is switched on.
        /// </summary>
        private void GroupList_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked = false;
            if (App.CurrentMuc is CheckListMuc && checkListFormSuc != null)
                isChecked = checkListFormSuc.GroupList.IsChecked.HasValue && checkListFormSuc.GroupList.IsChecked.Value;
            else if (App.CurrentMuc is AnnualReportSendMuc)
                isChecked = (App.CurrentMuc as AnnualReportSendMuc).GroupList.IsChecked.HasValue && (App.CurrentMuc as AnnualReportSendMuc).GroupList.IsChecked.Value;
            else if (App.CurrentMuc is IncomeTaxSendMuc)
                isChecked = (App.CurrentMuc as IncomeTaxSendMuc).GroupList.IsChecked.HasValue && (App.CurrentMuc as IncomeTaxSendMuc).GroupList.IsChecked.Value;
            else if (App.CurrentMuc is RespiteMuc)
                isChecked = (App.CurrentMuc as RespiteMuc).GroupList.IsChecked.HasValue && (App.CurrentMuc as RespiteMuc).GroupList.IsChecked.Value;

            isChecked = !isChecked;
            UseGrouping = isChecked;
            CustomCommands.GroupList.Execute(null, this);
        }

        /// <summary>
        /// Does nothing outside a running application. Grid options are reapplied on every Loaded,
        /// while the PLRecalcable handlers are attached only on the first one.
        /// </summary>
        private void CheckListGridUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            try
            {
                if (!_isLoadedCalled)
                {
                    pLRecalcableHelper.SetupStandardEventHandlers(this);

                    _isLoadedCalled = true;
                }

                CheckListDataGrid.CanUserSortColumns = true;
                //CheckListEdit skall vara möjlig att reordna kolumner. reorder används ej i CheckListMuc pga måste ha negativa index för de reordnade.
                if (checkListEditFormSuc != null)
                {
                    NoOfRowsPanel.Visibility = Visibility.Collapsed;
                    CheckListDataGrid.CanUserReorderColumns = true;
                }
                else
                    CheckListDataGrid.CanUserReorderColumns = false;
                // Keeps the grid itself out of the keyboard Tab order.
                CheckListDataGrid.IsTabStop = false;

                // Customer's group images are static, so this setting affects every row that binds
                // Customer.GroupImage.
                if (UseGrouping)
                    Customer.SetGroupImages();
                else
                    Customer.ClearGroupImages();
            }
            catch (Exception f)
            {
                Util.Diagnostics.Debug.ExceptionAlert(f);
                throw f;
            }
		}

        /// <summary>
        /// When true, the matrix is built with demo data and no online collaboration fetch is made.
        /// </summary>
        public bool ShowDemoData { get; set; }
        /// <summary>
        /// Replaced by a new matrix on every non-null LoadData, and its CheckListRows become the
        /// grid's ItemsSource.
        /// </summary>
        public CheckListMatrix CheckListMatrix { get; set; }
        #region Event Handlers


        private int _lastChangedRowIx = -1;
        private int _lastChangedColIx = -1;
        private CheckListRow _lastChangedRow;
        private bool stopRec = false;
        private static System.Diagnostics.Stopwatch sinceLast;
        private CheckListRow _currentMouseCheckListRow;
        private DataGridCell _currentMouseDatagridCell;
        private CheckListRow CurrentCheckListRow;
        private int _currentMouseColumnDisplayIndex = -1;
        private int _currentMouseRowIx = -1;
        private int CurrentColumnDisplayIndex = -1;

        /// <summary>
        /// Clears only the columns and the row counter. ItemsSource, _currentCheckList and
        /// CheckListMatrix are left unchanged.
        /// </summary>
        public void ResetData()
        {
            DataGridExtension.ClearColumns(CheckListDataGrid);
            NoOfRowsLabel.Content = "0";
        }

        private int currentMouseDownRowIndex = -1;
        private int currentMouseDownColIndex = -1;

        public bool HasCurrentCheckList
        {
            get { return _currentCheckList != null; }
        }

        /// <summary>
        /// Builds the default user selection from access rights and then calls the full overload.
        /// Users with any right other than User get a fresh CheckListSelection with none of the
        /// properties below set.
        /// </summary>
        public void LoadData(CheckList checkList, bool accountingPeriod, bool accounting, bool salaries,
            bool vatAndEmploymentTaxes, bool onlyNaturalPersonCustomers, bool onlyCompanyCustomers, DateTime fromDate, DateTime toDate)
        {
            CheckListSelection userSelection = new CheckListSelection();
            // User is the fallback, so a session without a program user is treated as a basic
            // user.
            ProgramUser.AccessRightsEnum aReg = ProgramUser.AccessRightsEnum.User;
            if (App.CurrentSession.ProgramUser != null)
                aReg = (ProgramUser.AccessRightsEnum)(App.CurrentSession.ProgramUser.AccessRights);
            // Basic users get a selection limited to their own program user id; a session without
            // a program user has no id to give.
            if (aReg.Equals(ProgramUser.AccessRightsEnum.User))
            {
                userSelection.UseSelection = true;
                userSelection.ProgramUserIsActiveSelection = false;
                userSelection.ProgramUser = App.CurrentSession.ProgramUser?.ProgramUserId;
            }
            LoadData(checkList, accountingPeriod, accounting, salaries, vatAndEmploymentTaxes, onlyNaturalPersonCustomers, onlyCompanyCustomers, fromDate, toDate, userSelection);
        }
        /// <summary>
        /// Marked Conditional("DEBUG"), so calls to this method are removed from non-DEBUG builds.
        /// The body is empty either way.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugCountObjects_Start()
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugCountObjects_Stop()
        {
        }

        /// <summary>
        /// Maps the stored show mode for the current list onto DisplayMode: true gives Short and
        /// false gives Standard. A null value leaves DisplayMode unchanged.
        /// </summary>
        public void LoadShowMode()
        {
            bool? showModeResult = GetCheckListShowMode();
            if (showModeResult != null)
                _currentCheckList.DisplayMode = showModeResult.Value ? global::BureauServer.BusinessObjects.CheckList.DisplayModeEnum.Short : global::BureauServer.BusinessObjects.CheckList.DisplayModeEnum.Standard;
        }

        /// <summary>
        /// Does the same mapping as the instance overload, but for a list passed in, without
        /// touching this control's state.
        /// </summary>
        public static void LoadShowMode(CheckList checkList)
        {
            bool? showModeResult = GetCheckListShowMode(checkList);
            if (showModeResult != null)
                checkList.DisplayMode = showModeResult.Value ? global::BureauServer.BusinessObjects.CheckList.DisplayModeEnum.Short : global::BureauServer.BusinessObjects.CheckList.DisplayModeEnum.Standard;
        }

        /// <summary>
        /// Rebuilds the whole grid for checkList. The order matters: settings are handled before
        /// the matrix is built, columns are added while ItemsSource is null, rows are bound before
        /// the icon column and columnUtil are set up, and sorting runs before the row is selected.
        /// A null checkList only clears the columns.
        /// </summary>
        public void LoadData(CheckList checkList, bool accountingPeriod, bool accounting, bool salaries,
            bool vatAndEmploymentTaxes, bool onlyNaturalPersonCustomers, bool onlyCompanyCustomers, DateTime fromDate, DateTime toDate,
            CheckListSelection userSelection)
        {
            // Resetting the timer here means the time written at the end covers only this load.
            ObjectHelper.AssignViaReflectionTimer.Reset();
            int patStart = Trace.PerformanceTestStart("CheckListGridUserControl.LoadData()");
            using (new WaitCursor())
            {
                try
                {
                    // Columns are cleared even when checkList is null, leaving an empty grid in
                    // that case.
                    DataGridExtension.ClearColumns(CheckListDataGrid);

                    if (checkList != null)
                    {
                        Guid? prevCheckListId = null;
                        if (_currentCheckList != null)
                            prevCheckListId = _currentCheckList.CheckListId;
                        _currentCheckList = checkList;

                        // True only when a list was already loaded and the new one has the same
                        // id, meaning a reload of the same list. A first load, or a switch to
                        // another list, gives false.
                        bool isChangedCheckList = prevCheckListId != null && prevCheckListId.Equals(checkList.CheckListId);

                        Guid? selectedCustomerId = null;
                        DateTime? selectedCustomerFiscalYear = null;
                        // On a reload, the selected row's customer and fiscal year end are
                        // captured so the same row can be selected again after the rows are
                        // rebuilt. The year matters because one customer can appear in several
                        // rows.
                        if (isChangedCheckList && CheckListDataGrid.SelectedItem is CheckListRow)
                        {
                            CheckListRow oldRow = CheckListDataGrid.SelectedItem as CheckListRow;
                            selectedCustomerId = oldRow.CustomerId;
                            if (oldRow.Customer.CurrentFiscalYearEndDate != null)
                                selectedCustomerFiscalYear = oldRow.Customer.CurrentFiscalYearEndDate;
                        }

                        List<SortDescription> sdList = null;
                        // Only a reload keeps the current grid sort. Otherwise the sort is chosen
                        // after the columns are rebuilt.
                        if (isChangedCheckList)
                        {
                            sdList = GetSortDescriptionFromGrid();
                        }

                        // Only in the check list main controls: a reload writes the current
                        // selection and display mode to the user settings, while a new list reads
                        // the stored selection into userSelection and applies the stored display
                        // mode.
                        if (App.CurrentMuc is global::Bureau.CheckListMuc || App.CurrentMuc is global::Bureau.CheckListEditMuc)
                        {
                            if (isChangedCheckList)
                            {
                                string currCheckListUnique = GetStoreCheckList(_currentCheckList.CheckListId);
                                userSelection.Store(App.ProgramUserAppSettings, currCheckListUnique, App.ProgramUserAppSettings.GetCheckListSelection(currCheckListUnique));
                                App.ProgramUserAppSettings.StoreCheckListShowMode(currCheckListUnique, _currentCheckList.DisplayMode == global::BureauServer.BusinessObjects.CheckList.DisplayModeEnum.Short);
                            }
                            else
                            {
                                userSelection.LoadCheckListSelection(GetCheckListSelection());
                                LoadShowMode();
                            }
                        }

                        int ptpDada = Trace.PerformanceTestStart("CheckListGridUserControl.LoadData() new CLM");

                        // The online fetch happens only for real data in a bureau that uses online
                        // services, and only for columns flagged IsOnlineActivity. If the fetch
                        // fails, collabResult can remain null, and the matrix is built with it
                        // anyway.
                        CustomerCollaborationResult collabResult = null;
                        if (!ShowDemoData && App.CurrentSession.Bureau.UsesOnline)
                        {
                            List<Guid> onlineCollaborationIds = new List<Guid>();
                            foreach (CheckListColumn col in checkList.CheckListColumns.FindAll(c => c.IsOnlineActivity))
                            {
                                onlineCollaborationIds.Add(col.ActivityId.Value);
                            }

                            if (onlineCollaborationIds.Count > 0)
                            {
                                // The first failure is reported only when the session's online
                                // status was not Accessible before the call.
                                bool firstTry = !App.CurrentSession.OnlineStatus.Equals(OnlineAccessStatus.Accessible);

                                bool needTryReconnect;
                                if (!OnlineUtil.GetCustomerCollaborations(Application.Current.MainWindow, onlineCollaborationIds, out collabResult, out needTryReconnect))
                                {
                                    if (firstTry)
                                        Message.Error("Misslyckades med att hämta uppgifter från Vismas internettjänster. Innehållet i vissa kolumner i listan kommer inte att kunna visas.");
                                }

                                // When a reconnect is requested, users are reconnected and the
                                // fetch is retried once. A failure on the retry is always
                                // reported.
                                if (needTryReconnect)
                                {
                                    OnlineUtil.ConnectUsersToCollaborationService(false);
                                    if (!OnlineUtil.GetCustomerCollaborations(Application.Current.MainWindow, onlineCollaborationIds, out collabResult, out needTryReconnect))
                                        Message.Error("Misslyckades med att hämta uppgifter från Vismas internettjänster. Innehållet i vissa kolumner i listan kommer inte att kunna visas.");
                                }
                            }
                        }

                        CheckListMatrix = new CheckListMatrix(checkList, collabResult, ShowDemoData,
                            accountingPeriod, accounting, salaries, vatAndEmploymentTaxes, onlyNaturalPersonCustomers,
                            onlyCompanyCustomers, fromDate, toDate, userSelection);

                        Trace.PerformanceTestStop(ptpDada);
                        CheckListMatrix.Expand(); // open all group parents

                        // The grid has no ItemsSource while columns are added, and the rows are
                        // bound only once all columns exist.
                        CheckListDataGrid.ItemsSource = null;
                        CheckListDataGrid.DataContext = CheckListDataGrid.ItemsSource;

                        AdjustCellListEntryCount();

                        // Renumbers ColumnNo to match the list position, so AddColumn always
                        // receives consecutive indexes. For example, numbers 0, 2, 3 become 0, 1,
                        // 2, with a trace line for each corrected column.
                        int columnIx = 0;
                        foreach (CheckListColumn c in checkList.CheckListColumns)
                        {
                            if (c.ColumnNo != columnIx)
                            {
                                Trace.Write(checkList.CheckListName + ": error in ColumnNo adjusted.");
                                c.ColumnNo = columnIx;
                            }
                            columnIx++;
                            AddColumn(c, c.ColumnNo);
                        }

                        CheckListDataGrid.ItemsSource = CheckListMatrix.CheckListRows;
                        CheckListDataGrid.DataContext = CheckListMatrix.CheckListRows;

                        // Outside the edit form, a fixed, read-only, 32-pixel icon column bound to
                        // Customer.IsGroupParent is appended at the end of Columns. AddImageColumn
                        // defines its cells, and the LayoutUpdated handler moves it to display
                        // position 0.
                        if (checkListEditFormSuc == null)
                        {
                            //Add first column - GroupParentexpand before list update
                            WPFUtil.DataGrid.Columns.Add(CheckListDataGrid, new ListFieldEntry()
                            {
                                Hdr = "", Fld = "", IsFixed = true, PixWidth = 32, ReadOnly = true,
                                ColumnControl = ColumnControl.GroupParentIcon, ColumnDefinitionHandler = AddImageColumn, SortMemberPath = "Customer.IsGroupParent"
                            }, CheckListDataGrid.Columns.Count, null);

                            CheckListDataGrid.LayoutUpdated += CheckListDataGrid_LayoutUpdated;

                            // Rows are linked to their group parents only when the user's stored
                            // setting asks for grouped customers under this control's Label.
                            if (App.ProgramUserAppSettings.GetGroupCustomers(Label))
                                PrepareCheckListRowsForGroupedSorting(null);
                        }

                        // The width key prefix depends on both the list id and the short display
                        // mode, so column widths are stored separately for each list and each
                        // mode.
                        columnUtil.Init(CheckListDataGrid, this, GetStoredColumnWidthPrefix(_currentCheckList.CheckListId, IsShortDisplayMode()),
                            null, null, null);

                        columnUtil.HandleColumnVisibility = HandleColumnVisibility;

                        // Sort fallback order: the sort kept from a reload, then any sort still on
                        // the grid, then the sort defined by the check list, and finally
                        // CompareValue0 ascending. GetSortDescriptionFromGrid returns null rather
                        // than an empty list, hence the null checks.
                        if (sdList == null)
                        {
                            sdList = GetSortDescriptionFromGrid();
                        }

                        if (sdList == null || sdList.Count == 0)
                        {
                            sdList = GetSortDescriptionFromCheckList(checkList);
                        }

                        if (sdList.Count == 0)
                            sdList.Add(new SortDescription("CompareValue0", ListSortDirection.Ascending));

                        SetGridSortColumns(sdList);
                        // Sorting is done by the enclosing MainUserControl. GetContainerMUC throws
                        // if the control is not inside one.
                        GetContainerMUC().SortList();

                        // Index 0 is used unless a reload finds a row with the same customer id
                        // and, when one was captured, the same fiscal year end. The first such row
                        // in sorted order wins.
                        int newSelectedIndex = 0;
                        //Restore selection
                        if (isChangedCheckList && selectedCustomerId != null)
                        {
                            for (int i = 0; i < CheckListDataGrid.Items.Count; i++)
                            {
                                CheckListRow crl = CheckListDataGrid.Items[i] as CheckListRow;
                                if (selectedCustomerId.Equals(crl.CustomerId))
                                {
                                    if (selectedCustomerFiscalYear == null || selectedCustomerFiscalYear.Equals(crl.Customer.CurrentFiscalYearEndDate))
                                    {
                                        newSelectedIndex = i;
                                        break;
                                    }
                                }
                            }
                        }
                        CheckListDataGrid.SelectedIndex = newSelectedIndex;

                        // Shows the number of rows in the matrix, not the number of items
                        // currently visible in the grid.
                        NoOfRowsLabel.Content = CheckListMatrix.CheckListRows.Count.ToString();
                    }
                }
                catch (Exception e)
                {
                    Debug.ExceptionAlert(e);
                    throw e;
                }
            }
            // These calls are skipped when the load throws, because the exception is rethrown
            // above.
            Trace.PerformanceTestWrite(string.Format("AssignViaReflection: {0} ms", ObjectHelper.AssignViaReflectionTimer.Stop()));
            Trace.PerformanceTestStop(patStart);
        }

        /// <summary>
        /// Runs after every layout pass. Any column whose SortMemberPath is "IsGroupParent" or ends
        /// in ".IsGroupParent" is moved to display index 0. Prefixing "." makes "IsGroupParent" and
        /// "Customer.IsGroupParent" match, but not a path such as "XIsGroupParent".
        /// </summary>
        private void CheckListDataGrid_LayoutUpdated(object sender, EventArgs e)
        {
            foreach (System.Windows.Controls.DataGridColumn dc in CheckListDataGrid.Columns)
            {
                if (("." + dc.SortMemberPath).EndsWith(".IsGroupParent"))
                {
                    dc.DisplayIndex = 0;
                }
            }
        }

        /// <summary>
        /// Runs only when the first displayed column is the group icon column. It reapplies the
        /// stored grouping setting to the static Customer images, forces that column visible after
        /// columnUtil's visibility handling, and swaps the header images if the header has already
        /// loaded.
        /// </summary>
        public void HandleColumnVisibility()
        {
            if (CheckListDataGrid.Columns != null && CheckListDataGrid.Columns.Count > 0 && CheckListDataGrid.ColumnFromDisplayIndex(0).SortMemberPath.Equals("Customer.IsGroupParent"))
            {
                bool isChecked = App.ProgramUserAppSettings.GetGroupCustomers(Label);

                if (isChecked)
                    Customer.SetGroupImages();
                else
                    Customer.ClearGroupImages();

                CheckListDataGrid.ColumnFromDisplayIndex(0).Visibility = Visibility.Visible;
                if (groupColumnHeaderImageGrouped != null)
                {
                    if (isChecked)
                    {
                        groupColumnHeaderImageGrouped.Visibility = Visibility.Visible;
                        groupColumnHeaderImageUngrouped.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        groupColumnHeaderImageGrouped.Visibility = Visibility.Collapsed;
                        groupColumnHeaderImageUngrouped.Visibility = Visibility.Visible;
                    }
                }

            }
        }

        /// <summary>
        /// Returns a copy of the grid's current sort descriptions, or null when there are none.
        /// </summary>
        private List<SortDescription> GetSortDescriptionFromGrid()
        {
            List<SortDescription> retList = null;
            if (CheckListDataGrid.Items.SortDescriptions.Count > 0)
            {
                retList = new List<SortDescription>();
                foreach (SortDescription sortDesc in CheckListDataGrid.Items.SortDescriptions)
                {
                    retList.Add(sortDesc);
                }
            }
            return retList;
        }

        /// <summary>
        /// Clears all sort descriptions and sort arrows, then reapplies sdList in order. A
        /// description that names no column still sorts but shows no arrow. If the grid has no
        /// columns, the descriptions are cleared and none are added back.
        /// </summary>
        private void SetGridSortColumns(List<SortDescription> sdList)
        {
            CheckListDataGrid.Items.SortDescriptions.Clear();
            if (CheckListDataGrid.Columns.Count > 0)
            {
                foreach (DataGridColumn col in CheckListDataGrid.Columns)
                {
                    col.SortDirection = null;
                }
                foreach (SortDescription sd in sdList)
                {
                    CheckListDataGrid.Items.SortDescriptions.Add(sd);
                    DataGridColumn col = CheckListDataGrid.GetColumn(sd.PropertyName);
                    if (col != null)
                    {
                        col.SortDirection = sd.Direction;
                    }
                }
            }
        }
        /// <summary>
        /// Walks up the Parent chain from this control and returns the first MainUserControl it
        /// finds. It throws when the top of the chain is reached without finding one.
        /// </summary>
        private MainUserControl GetContainerMUC()
        {
            FrameworkElement theFwElem = this;
            while (theFwElem.Parent != null)
            {
                theFwElem = theFwElem.Parent as FrameworkElement;
                if (theFwElem is MainUserControl)
                    return theFwElem as MainUserControl;
            }
            throw new Exception("MUC not found.");
        }

        /// <summary>
        /// Returns -1 when the given column's header text is empty. Otherwise it returns the
        /// position in Columns (not display order) of the first column with an equal header, or
        /// Columns.Count if there is none. For example, with headers "", "A", "B", column "B" gives
        /// 2.
        /// </summary>
        private int GetCLCIndex(DataGridColumn column)
        {
            int tmpIx = 0;
            if (column.Header.ToString().IsEmpty())
                return -1;
            foreach (DataGridColumn dgc in CheckListDataGrid.Columns)
            {
                if (dgc.Header.Equals(column.Header))
                    break;
                tmpIx++;
            }
            return tmpIx;
        }

        public void DoGroupCheckList()
        {
            PrepareCheckListRowsForGroupedSorting(null);
        }

        /// <summary>
        /// Makes two passes over the rows, so progress is reported against 2 × row count. With 3
        /// rows the estimate is 6 and the reported values run from 0/6 to 5/6, because cntr is
        /// incremented after use.
        /// </summary>
        private void PrepareCheckListRowsForGroupedSorting(IProgressContext progressContext)
        {
            int cntr = 0;
            double estimatedCount = 2 * (double)CheckListMatrix.CheckListRows.Count;

            if (progressContext != null)
            {
                progressContext.UpdateStatus("Förbereder listan för gruppering ...");
            }

            Dictionary<Guid, CheckListRow> dict = new Dictionary<Guid, CheckListRow>(CheckListMatrix.CheckListRows.Count);
            // Maps each customer id to its first row. Later rows for the same customer are ignored
            // as parent targets.
            foreach (CheckListRow checkListRow in CheckListMatrix.CheckListRows)
            {
                if (!dict.ContainsKey(checkListRow.Customer.CustomerId))
                    dict.Add(checkListRow.Customer.CustomerId, checkListRow);

                if (progressContext != null)
                {
                    progressContext.UpdateProgress((cntr++) / estimatedCount);
                }
            }

            // Rows without a parent id become their own group parent. Rows whose parent customer
            // is in the list are linked to that customer's first row, and the parent is marked as
            // a group parent, frozen expanded. Rows whose parent is missing become their own group
            // parent. For example, A (no parent), B (parent A) and C (parent not listed) give A as
            // parent of A and B, and C as its own parent.
            foreach (CheckListRow checkListRow in CheckListMatrix.CheckListRows)
            {
                if (checkListRow.Customer.GroupParentCustomerId == null)
                {
                    checkListRow.GroupParent = checkListRow;
                    checkListRow.Customer.IsGroupMember = false;
                    checkListRow.Customer.GroupParent = checkListRow.Customer;
                }
                else
                {
                    CheckListRow parent;
                    if (dict.TryGetValue(checkListRow.Customer.GroupParentCustomerId.Value, out parent))
                    {
                        checkListRow.GroupParent = parent;
                        checkListRow.Customer.IsGroupMember = true;
                        checkListRow.Customer.GroupParent = parent.Customer;
                        parent.Customer.IsGroupParent = true;
                        parent.Customer.IsGroupParentExpanded = Customer.GroupParentExpanded.ExpandedFrozen;
                    }
                    else
                    {
                        checkListRow.GroupParent = checkListRow;
                        checkListRow.Customer.IsGroupMember = false;
                    }
                }
                if (progressContext != null)
                {
                    progressContext.UpdateProgress((cntr++) / estimatedCount);
                }
            }

            if (progressContext != null)
            {
                progressContext.Finish();
            }
        }

        /// <summary>
        /// Builds the icon column's cells: each cell shows an Image bound one way to
        /// Customer.GroupImage, 20 pixels high with a -2 vertical margin. The static group images
        /// are set first so the binding has sources.
        /// </summary>
        private DataGridColumn AddImageColumn(DataGridColumn dGC)
        {
            Customer.SetGroupImages();

            DataGridTemplateColumn dgtc = dGC as DataGridTemplateColumn;
            FrameworkElementFactory imageEF = new FrameworkElementFactory(typeof(Image));
            Binding b = new Binding("Customer.GroupImage");
            b.Mode = BindingMode.OneWay;
            imageEF.SetValue(Image.SourceProperty, b);
            imageEF.SetValue(HeightProperty, 20.0);
            imageEF.SetValue(MarginProperty, new Thickness(0, -2, 0, -2));
            DataTemplate dt = new DataTemplate();
            dt.VisualTree = imageEF;

            dgtc.CellTemplate = dt;
            return dgtc;
        }

        #endregion


        /// <summary>
        /// Returns an empty string when no list is loaded. Otherwise it returns the user's stored
        /// selection for the current list's id.
        /// </summary>
        public string GetCheckListSelection()
        {
            if (!HasCurrentCheckList)
                return string.Empty;

            string currCheckListUnique = GetStoreCheckList(_currentCheckList.CheckListId);
            return App.ProgramUserAppSettings.GetCheckListSelection(currCheckListUnique);
        }

        /// <summary>
        /// Returns true, which LoadShowMode maps to Short, when no list is loaded. Otherwise it
        /// returns the stored value, which may be null.
        /// </summary>
        private bool? GetCheckListShowMode()
        {
            if (!HasCurrentCheckList)
                return true;

            string currCheckListUnique = GetStoreCheckList(_currentCheckList.CheckListId);
            return App.ProgramUserAppSettings.GetCheckListShowMode(currCheckListUnique);
        }

        private static bool? GetCheckListShowMode(CheckList checkList)
        {
            if (checkList == null)
                return true;

            string currCheckListUnique = GetStoreCheckList(checkList.CheckListId);
            return App.ProgramUserAppSettings.GetCheckListShowMode(currCheckListUnique);
        }

        /// <summary>
        /// The settings key is the Guid's default string form, and both the selection and the
        /// show-mode settings use this key.
        /// </summary>
        private static string GetStoreCheckList(Guid checkListId)
        {
             return checkListId.ToString();
        }
    }
}
