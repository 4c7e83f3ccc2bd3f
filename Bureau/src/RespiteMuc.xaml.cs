/*
 * Runs the respite-claiming screen. It shows the customers of one check list for a chosen
 * income-year period, lets the user filter them through a RespiteSelection, and writes an SRU file
 * for customers whose respite type is bureau respite. The constructor and the Loaded handler build
 * the period combo, and then InitRespiteData fetches the check list, fills the respite-date combo
 * and loads the grid, which also feeds the search combo. Creating a file is a chain of steps:
 * authority and path checks, a fresh unfiltered matrix, validation and customer locking, file
 * generation, and one check point per customer, with all locks released at the end. Selection
 * changes come back through RespiteSelection_PropertyChanged, and LockSelectionUpdate keeps
 * changes made by the code itself from reloading the grid over and over.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using WPFUtil.Message;
using System.Windows.Input;
using System.Windows.Controls;
using WPFUtil.DBFieldSupport;
using Util;
using Util.Diagnostics;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using static BureauServer.ServerBLL;
using System.ComponentModel;
using Bureau.Dialogs;
using System.IO;
using WPFUtil.QuerySaveResult;
using Bureau.BureauUtil;
using BureauInterop.Klient;
using Util.DataTypeExtension;
using Util.CommonDialogSupport;
using WPFUtil.CommonDialogs;
using Util.Object;
using WPFUtil.DataGrid;
using WPFUtil.WindowSupport;
using Util.DataClasses;
using WPFUtil.Command;
using WPFUtil.Enums;
using WPFUtil.Cursor;
using Bureau.KlientDLL;
using WPFUtil.Controls;
using Bureau.UserControls;
using Alsavan.ManagedDBLock;

namespace Bureau {
    /// <summary>
    /// Interaction logic for RespiteMuc.xaml
    /// </summary>
    public partial class RespiteMuc : MainUserControl, ISearchCombo {
        /// <summary>
        /// File name of the respite file inside the chosen folder. It is set in the constructor and
        /// used for the existence check, for the move into the SRUold subfolder and for the name
        /// shown in the overwrite dialog.
        /// </summary>
        string sruFileDocuments;
        /// <summary>
        /// Folder read from the local path settings in CreateRespite and resolved with
        /// KlientInterop.GetFullPath. It keeps its last value, or null, when no transfer path is
        /// configured.
        /// </summary>
        string sruFileTransferPath;
        /// <summary>
        /// Alternative output folder. It falls back to the transfer path when the other-media
        /// setting has no value, and it is overwritten with whatever the user picks in the first
        /// send dialog.
        /// </summary>
        string sruOtherMediaFilePath;
        /// <summary>
        /// True only when the user ticks the service checkbox and also chose not to save on other
        /// media. After a successful run it makes CreateRespite open the file transfer web page.
        /// </summary>
        bool useSKVFileTransfer;
        /// <summary>
        /// Tells a later Loaded event apart from the first one. The first load initialises the
        /// period and the data, and later loads only process pending data-affected events.
        /// </summary>
        bool isLoadedCalled;
        protected SearchComboHelper searchComboHelper = new SearchComboHelper();
        /// <summary>
        /// Choices for the customer type combo, bound with Text and Code paths. The All entry comes
        /// first so it can act as the unfiltered choice.
        /// </summary>
        public static List<CustomerListSuc.CustomerTypesSelectionEntry> customerTypes = new List<CustomerListSuc.CustomerTypesSelectionEntry>
            {   new CustomerListSuc.CustomerTypesSelectionEntry(Customer.CustomerTypeEnum.All, "<Alla>"),
                new CustomerListSuc.CustomerTypesSelectionEntry(Customer.CustomerTypeEnum.EnskildFirma, "Enskilda firmor"),
                new CustomerListSuc.CustomerTypesSelectionEntry(Customer.CustomerTypeEnum.Privatperson, "Privatpersoner")
            };

        /// <summary>
        /// Holds the filter state for this control. It is reached through the UserSelection
        /// property and bound as the DataContext of the Selection panel, so the same instance
        /// drives both the UI and LoadCheckListData.
        /// </summary>
        RespiteSelection RespiteSelection = new RespiteSelection();

        #region Help classes
        /// <summary>
        /// One income year in the period combo, with Date on the first of January and ToDate on the
        /// thirty-first of December. Period returns the item itself, so with SelectedValuePath set
        /// to "Period" the combo's SelectedValue is the item, and the code can cast it straight
        /// back to PeriodItem.
        /// </summary>
        private class PeriodItem {
            public string DisplayName { get; set; }
            public DateTime Date { get; set; }
            public DateTime ToDate { get; set; }
            public PeriodItem Period { get { return this; } }
            private bool _isEnabled = true;
            /// <summary>
            /// Starts as true; nothing in this class sets it to false.
            /// </summary>
            public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Specifik konstruktor för utlösande MucControl.
        /// </summary>
        public RespiteMuc()
            : base() {
            // Each block alerts and then rethrows, so a failure here makes the construction of the
            // control fail and is not left half done in silence.
            try {
                InitializeComponent();

                // At design time, or while help ids are being generated, only InitializeComponent
                // runs. No data access or event wiring happens in that case.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                sruFileDocuments = "BLANKETTER.ANST";
                // Must run before anything that reads selectedPeriod, because later steps take the
                // income year from the selected period item.
                SetPeriodComboContent();

                // Restores the filter the user saved earlier. Closing stores it back through
                // UserSelection.Store.
                UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionRespite);
                // The search combo is keyed on CustomerId and shows customer number, name and
                // organisation number. SetSearchComboItemAsSelectedRecord later matches grid rows
                // through that same key.
                searchComboHelper.SetUpSearchCombo(this, mucSearchCombo, "CustomerId", new List<ListFieldEntry> {
                   new ListFieldEntry { Hdr = "Kundnr", Fld = "CustomerNo" },
                   new ListFieldEntry { Hdr = "Namn", Fld = "DisplayName" },
                   new ListFieldEntry { Hdr = "Organisationsnr", Fld = "DisplayOrgNo" }
               });

                mucSearchCombo.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());
                // Column reordering is turned off on the check list grid.
                CheckListGrid.CheckListDataGrid.CanUserReorderColumns = false;

                DBFieldComboDialog.SetUpAllComboDialogs(this);
                Selection.DataContext = UserSelection;
                // Subscribed after the DataContext assignment, so that binding the panel does not
                // run the reload logic in RespiteSelection_PropertyChanged.
                UserSelection.PropertyChanged += new PropertyChangedEventHandler(RespiteSelection_PropertyChanged);

                // InitProgramUser decides from the session user's access rights whether the user
                // combo is locked to that user. The ItemsSource assigned just below replaces the
                // list it set on the combo.
                InitProgramUser();
                ProgramUserCombo.AllowEmpty = false;
                ProgramUserCombo.ItemsSource = CustomerListSuc.GetComboSelectionProgramUser();
                ProgramUserCombo.DisplayMemberPath = "Text";
                ProgramUserCombo.SelectedValuePath = "Id";

                ProgramUserRoleCombo.ItemsSource = CustomerListSuc.programUserRole;
                ProgramUserRoleCombo.DisplayMemberPath = "Text";
                ProgramUserRoleCombo.SelectedValuePath = "Code";

                customerTypeCombo.ItemsSource = customerTypes;
                customerTypeCombo.DisplayMemberPath = "Text";
                customerTypeCombo.SelectedValuePath = "Code";
                // InitCombo receives the respite types together with the display and value paths,
                // Text and Code.
                IncomeTaxRespiteCombo.InitCombo(CheckListFormSuc.IncomeTaxRespiteTypes, "Text", "Code");

                UpDateExpanderHeaderText();
                CheckListGrid.SettingsLabel = ProgramUserAppSettings.GroupRespiteCustomersLabel;
                // The event is static, so raising it through RM_Static_OnPropertyChanged reaches
                // every instance that has subscribed, not just this one.
                RM_Static_PropertyChanged += new PropertyChangedEventHandler(this.RespiteMuc_PropertyChanged);
                SelectionText.Content = GetSelectionText();
                // Runs after the text is set, so the summary panel shows up at once when the
                // stored selection is in use and the expander is collapsed.
                ShowSelectionText();
            } catch (Exception x) {
                Debug.ExceptionAlert(x);
                throw x;
            }

            try {
                // Names this page's hotbar entry, and the control's MucExecuteMucAction event is
                // routed to ExecuteCommand.
                _hotBarItemName = "RespiteClaiming";
                this.MucExecuteMucAction += new WPFUtil.Events.ExecuteMucActionRoutedEventHandler(ExecuteCommand);
            } catch (Exception x) {
                Debug.ExceptionAlert(x);
                throw x;
            }
        }
        #endregion

        #region Help functions
        /// <summary>
        /// Fill the combo RespiteDateCombo with values from database.
        /// </summary>
        private void FillRespiteDateCombo() {
            // These are sentinel dates that must match the Id values built in
            // GetComboSelectionRespiteDates. DateTime.MaxValue means "not sought", and the day
            // before it means "sought".
            DateTime No = DateTime.MaxValue;
            DateTime Yes = No.AddDays(-1);

            RespiteDateCombo.ItemsSource = GetComboSelectionRespiteDates();
            RespiteDateCombo.DisplayMemberPath = "Text";
            RespiteDateCombo.SelectedValuePath = "Id";
            // The comparison uses short date strings, so the time of day is ignored. Index 1 is
            // "Inte sökt", index 2 is "Sökt" and index 0 is "<Alla>". A stored RespiteDate equal
            // to one of the exported dates added after index 2 still falls back to index 0.
            string s = UserSelection.RespiteDate.ToShortDateString();

            DateTime maxDay = DateTime.MaxValue;
            if (s == maxDay.ToShortDateString())
                RespiteDateCombo.SelectedIndex = 1;
            else if (UserSelection.RespiteDate.ToShortDateString() == Yes.ToShortDateString())
                RespiteDateCombo.SelectedIndex = 2;
            else
                RespiteDateCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// A row of the respite-date combo that pairs a date Id with its display text.
        /// </summary>
        public class ComboInfoShortTextEntry {
            DateTime _id;

            public DateTime Id {
                get { return _id; }
                set { _id = value; }
            }

            string _text;

            public string Text {
                get { return _text; }
                set { _text = value; }
            }
        }

        /// <summary>
        /// Gor all posible combinations of values to the selection combo.
        /// </summary>
        public List<ComboInfoShortTextEntry> GetComboSelectionRespiteDates() {
            DateTime maxDay = DateTime.MaxValue;
            DateTime No = maxDay;
            DateTime Yes = No.AddDays(-1);

            // The order of these three fixed entries is relied on: FillRespiteDateCombo selects by
            // index 0, 1 and 2. The exported dates follow from index 3.
            List<ComboInfoShortTextEntry> res = new List<ComboInfoShortTextEntry> {
                    new ComboInfoShortTextEntry { Id = DateTime.MinValue, Text = "<Alla>"},
                    new ComboInfoShortTextEntry { Id = DateTime.MaxValue, Text = "Inte sökt"},
                    new ComboInfoShortTextEntry { Id =  Yes, Text = "Sökt" }
            };
            // Appends one entry for each date on which respite was exported in the selected
            // period's year. If that lookup fails, the list keeps only the three fixed entries.
            AddDateSelectionRespiteDates(ref res);

            return res;
        }

        private void AddDateSelectionRespiteDates(ref List<ComboInfoShortTextEntry> RespiteDateList) {
            try {
                CheckPointDataManager checkPointDM = App.BureauServerAPI.CheckPoints;

                // Reads the shared selectedPeriod field. InitRespiteData assigns it before it
                // calls FillRespiteDateCombo.
                int year = selectedPeriod.Date.Year;
                List<DateTime> datesList = checkPointDM.GetRespiteExportedDates(year);

                foreach (DateTime date in datesList) {
                    // The exported date is both the Id and, formatted by this extension, the
                    // displayed text.
                    string strDate = date.ToStringXShortNoSep();
                    RespiteDateList.Add(new ComboInfoShortTextEntry { Id = date, Text = strDate });
                }

            } catch (Exception x) {
                // The error is alerted but not rethrown, so the combo still gets its fixed entries
                // and loading goes on.
                Debug.ExceptionAlert(x);
            }
        }
        #endregion

        #region Start/Stop
        /// <summary>
        /// Utförs då UserControl har laddats.
        /// Initiera och visa datakällinformation.
        /// </summary>
        private void RespiteMuc_Loaded(object sender, RoutedEventArgs e) { 
            try {
                if (!App.IsRunning)
                    return;

                // Only the first load rebuilds the period list, which resets the selection to the
                // default period, and loads the check list data.
                if (!isLoadedCalled) {
                    SetPeriodComboContent();
                    InitRespiteData();                   
                }

                DBFieldComboDialog.SetUpAllComboDialogs(this);

                dBFieldSupportHelper.SetupDBFieldSupport(this);
                mucSearchCombo.ColumnUtil.Init(mucSearchCombo, "CCD");
                mucSearchCombo.ClearText();

                // On later loads the control catches up on data changes that happened while it was
                // not shown.
                if (isLoadedCalled)
                    HandlePendingDataAffectedEvents();

                // When no user row matches, both the selection value and the combo are cleared
                // explicitly, so the filter does not keep a user id the combo cannot show.
                if (ProgramUserCombo.SelectedIndex == -1) {
                    UserSelection.ProgramUser = null;
                    ProgramUserCombo.SelectedValue = null;
                }

                // The handler is called directly so that the grid's column visibility matches the
                // stored grouping setting on every load.
                RespiteMuc_PropertyChanged(this, new PropertyChangedEventArgs("GroupCustomers"));

                FocusSupport.SetFocusToControl(CheckListGrid.CheckListDataGrid);
                HelpSupport.AddFieldHelpToControls(this);

                this.isLoadedCalled = true;
            } catch (Exception x) {
                Debug.ExceptionAlert(x);
                throw x;
            }
        }

        /// <summary>
        /// Reloads the data once, unless App.SkipRefresh is set, and then works through the queued
        /// data-affected events. Customer changes trigger at most one reload in total, even when
        /// there are many of them, and program-user changes refresh the user combo once.
        /// </summary>
        void HandlePendingDataAffectedEvents() {
            bool respiteDataInit = false;
            bool programUserInit = false;

            // Handle No Refresh
            if (!App.SkipRefresh) {
                InitRespiteData();
                SetSearchComboItemSource();
                respiteDataInit = true;
            }

            // Handle And remove pending data affected events
            if (this.pendingDataAffectedEvents != null) {
                foreach (WPFUtil.Events.DataAffectedEventArgs e in this.pendingDataAffectedEvents) {
                    if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.Customer)) {
                        if (!respiteDataInit) {
                            InitRespiteData();
                            SetSearchComboItemSource();
                            respiteDataInit = true;
                        }
                    } else if (e.AffectedDataType == typeof(BureauServer.BusinessObjects.ProgramUser) && !programUserInit) {
                        ProgramUserCombo.SetItemsSource(CustomerListSuc.GetCachedComboSelectionProgramUser());
                        programUserInit = true;
                    }
                }
                // Clearing the queue makes sure the same events are not processed again on the
                // next load.
                this.pendingDataAffectedEvents = null;
            }
        }

        #endregion

        #region Program user
        /// <summary>
        /// Returns a list with one entry for the session user, or an empty list when there is no
        /// session user.
        /// </summary>
        private static List<ComboBoxEntry> GetCurrentProgramUser() {
            List<ComboBoxEntry> res = new List<ComboBoxEntry>();
            ProgramUser p = App.CurrentSession.ProgramUser;
            if (p != null)
                res.Insert(0, new ComboBoxEntry { Id = p.ProgramUserId, Text = p.DisplayName });
            return res;
        }

        /// <summary>
        /// Datafälten i combon "Medarbetare"s initierings. används vid inladning 
        /// och från DBFieldSupport när ett DBSupportfält kräver att allaprogramanvändare skall visas.
        /// </summary>
        void InitProgramUser() {
            // Sets LockSelectionUpdate so that the selection property changes below do not each
            // reload the grid, and puts the previous value back at the end. The restore is not in
            // a finally block, so RefreshCtrls restores it again around this call.
            ProgramUserCombo.AllowEmpty = false;
            bool OldUseSelectionStatus = UserSelection.LockSelectionUpdate;
            UserSelection.LockSelectionUpdate = true;

            // When there is no session user, the most restricted branch is taken.
            ProgramUser.AccessRightsEnum currUserAccessRights = ProgramUser.AccessRightsEnum.User;
            if (App.CurrentSession.ProgramUser != null)
                currUserAccessRights = (ProgramUser.AccessRightsEnum)App.CurrentSession.ProgramUser.AccessRights;


            // Plain users cannot switch selection off or pick another user. The radio buttons are
            // hidden, selection is forced on, and the combo holds only their own entry and is
            // disabled.
            if (currUserAccessRights.Equals(ProgramUser.AccessRightsEnum.User)) {
                rbUseSelection.Visibility = Visibility.Collapsed;
                rbNotUseSelection.Visibility = Visibility.Collapsed;

                UserSelection.UseSelection = true;
                UserSelection.ListOfProgramUsers = GetCurrentProgramUser();
                ProgramUserCombo.IsEnabled = false;
                UserSelection.ProgramUserIsActiveSelection = false;
                // The null-conditional leaves ProgramUser null when the session has no user.
                UserSelection.ProgramUser = App.CurrentSession.ProgramUser?.ProgramUserId;
            } else {
                // Users with wider rights get the full cached user list and a combo they can use
                // as a filter.
                UserSelection.ListOfProgramUsers = CustomerListSuc.GetCachedComboSelectionProgramUser();
                UserSelection.ProgramUserIsActiveSelection = true;
            }

            ProgramUserCombo.SetItemsSource(UserSelection.ListOfProgramUsers);
            ProgramUserCombo.DisplayMemberPath = "Text";
            ProgramUserCombo.SelectedValuePath = "Id";

            UserSelection.LockSelectionUpdate = OldUseSelectionStatus;
        }
        #endregion

        #region Init checklist
        #region Load checklist
        /// <summary>
        /// Reads the period again from the combo and loads the grid with UserSelection as the
        /// filter. The role combo and the search combo are refreshed even when no period is
        /// selected.
        /// </summary>
        private void LoadCheckListData() {

            selectedPeriod = (PeriodItem)periodComboBox.SelectedValue;
            if (selectedPeriod != null)
                CheckListGrid.LoadData(checkList,
                                       false,
                                       false,
                                       false,
                                       false,
                                       true,
                                       false,
                                       selectedPeriod.Date,
                                       selectedPeriod.ToDate,
                                       UserSelection);
            HandleProgramUserRole();
            SetSearchComboItemSource();
        }
        #endregion

        #region CheckList
        /// <summary>
        /// This state is shared by every method. checkList is set by InitRespiteData, and
        /// selectedPeriod is updated wherever the period combo is read.
        /// </summary>
        CheckList checkList = null;
        PeriodItem selectedPeriod = null;

        /// <summary>
        /// Initiera data. Används både vid init och refresh.
        /// </summary>
        void InitRespiteData() {
            selectedPeriod = (PeriodItem)periodComboBox.SelectedValue;
            // Fetches the respite check list by its fixed id. When it is missing, nothing is
            // loaded and the grid keeps its earlier state.
            checkList = App.BureauServerAPI.CheckLists.Get(CheckList.RespiteCheckListId);
            if (checkList != null) {
                // The lock stops FillRespiteDateCombo's SelectedIndex assignment from raising a
                // reload through RespiteSelection_PropertyChanged. The finally block restores the
                // previous state even when filling fails.
                bool OldUseSelectionStatus = UserSelection.LockSelectionUpdate;
                try {
                    UserSelection.LockSelectionUpdate = true;
                    FillRespiteDateCombo();
                }
                finally {
                    UserSelection.LockSelectionUpdate = OldUseSelectionStatus;
                }
                LoadCheckListData();
                // Only the period for the year before the current year can be worked on. If today
                // is in year Y, only the Y-1 item enables the grid, and for any other period the
                // grid is disabled and its selection cleared.
                if (!selectedPeriod.Date.Year.Equals(DateTime.Today.Year - 1)) {
                    CheckListGrid.IsEnabled = false;
                    CheckListGrid.CheckListDataGrid.SelectedIndex = -1;
                }
                else
                    CheckListGrid.IsEnabled = true;
            }
        }
        #endregion
        #endregion

        #region Respite year event handlers

        /// <summary>
        /// Builds five income-year items. If today is in year Y, actDate runs from the first of
        /// January of Y-2 to the first of January of Y+2, and each item covers the year before
        /// actDate, so the periods are Y-3 through Y+1. The item made when actDate is in year Y,
        /// which is period Y-1, is selected.
        /// </summary>
        void SetPeriodComboContent() {
            selectedPeriod = (PeriodItem)periodComboBox.SelectedValue;
            PeriodItems = new List<PeriodItem>();
            PeriodItem itemToSelect = null;
            DateTime startdte = new DateTime(DateTime.Today.Year - 2, 1, 1);
            DateTime enddte = new DateTime(DateTime.Today.Year + 2, 12, 1);
            for (DateTime actDate = startdte; actDate <= enddte; actDate = actDate.AddYears(1)) {
                PeriodItem item = new PeriodItem();
                item.Date = new DateTime(actDate.Year - 1, 1, 1);
                item.ToDate = new DateTime(actDate.Year - 1, 12, 31);
                item.DisplayName = (actDate.Year - 1) + " P4 INK1";
                PeriodItems.Add(item);
                if (actDate.Year == DateTime.Today.Year)
                    itemToSelect = item;
            }
            periodComboBox.ItemsSource = PeriodItems;
            periodComboBox.DisplayMemberPath = "DisplayName";
            periodComboBox.SelectedValuePath = "Period";
            periodComboBox.SelectedValue = itemToSelect;
            // The text box mirrors the default period's name.
            tbxPeriod.Text = itemToSelect.DisplayName;
        }

        List<PeriodItem> PeriodItems = null;

        /// <summary>
        /// Every non-null period change reloads the check list, the respite-date combo and the
        /// enabled state of the grid.
        /// </summary>
        private void PeriodComboBox_SelectionChanged(object sender, RoutedEventArgs e) {
            selectedPeriod = (PeriodItem)periodComboBox.SelectedValue;
            if (selectedPeriod != null)                
                InitRespiteData();
        }
        #endregion

        #region SearchCombo
        /// <summary>
        /// The search combo is always fed from the customers of the rows currently in the grid, so
        /// it follows the active filter and period.
        /// </summary>
        void SetSearchComboItemSource() {
            List<Customer> respiteList = new List<Customer>(CheckListGrid.CheckListMatrix.CheckListRows.Count);
            respiteList = CheckListGrid.CheckListMatrix.CheckListRows.Select(x => x.Customer).ToList();
            mucSearchCombo.SetItemsSource(respiteList);
        }

        /// <summary>
        /// SelectedValuePath is set on each call so the grid matches rows by Customer.CustomerId
        /// against the search combo's CustomerId. The grid scrolls only when a row was found.
        /// </summary>
        public void SetSearchComboItemAsSelectedRecord(object item) {
            CheckListGrid.CheckListDataGrid.SelectedValuePath = "Customer.CustomerId";
            CheckListGrid.CheckListDataGrid.SelectedValue = mucSearchCombo.SelectedValue;
            if (CheckListGrid.CheckListDataGrid.SelectedItem != null)
                CheckListGrid.CheckListDataGrid.ScrollIntoView(CheckListGrid.CheckListDataGrid.SelectedItem);
        }

        /// <summary>
        /// The screen holds no editable data, so the answer is always NoSave.
        /// </summary>
        public QuerySaveResult HandleSearchComboQuerySave() {
            return new QuerySaveResult(QuerySaveAnswer.NoSave);
        }
        #endregion

        #region Custom command support
        /// <summary>
        /// Passing add as false takes the same ten bindings off again before the base class handles
        /// its own.
        /// </summary>
        public override void HandleCustomCommandBindings(bool add) {
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Close, HandleCloseExecuted, HandleCloseCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.FirstRecord, HandleBrowseRecordExecuted, HandleBrowseRecordCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.PreviousRecord, HandleBrowseRecordExecuted, HandleBrowseRecordCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.NextRecord, HandleBrowseRecordExecuted, HandleBrowseRecordCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.LastRecord, HandleBrowseRecordExecuted, HandleBrowseRecordCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Refresh, HandleRefreshExecuted, HandleRefreshCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print, HandlePrintExecuted, HandlePrintCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.RestoreColumnSettings, HandleRestoreColumnSettingsExecuted, HandleRestoreColumnSettingsCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.CopyToExcel, HandleCopyToExcelExecuted, HandleCopyToExcelCanExecute), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.GroupList, ExecuteGroupList, CanExecuteGroupList), add);
            base.HandleCustomCommandBindings(add);
        }

        /// <summary>
        /// An existing binding that is equal to the new one is removed when add is false and kept
        /// when add is true. In both cases the method returns before the main window's command
        /// target is touched. The target is changed only when no equal binding was found, either
        /// after adding or with add false.
        /// </summary>
        protected void HandleCustomCommandBinding(CustomCommandBinding commandBinding, bool add) {
            foreach (CommandBinding wellTestedCommandBinding in this.CommandBindings) {
                if (wellTestedCommandBinding is CustomCommandBinding) {
                    CustomCommandBinding testedCommandBinding = wellTestedCommandBinding as CustomCommandBinding;
                    if (testedCommandBinding.Equals(commandBinding)) {
                        if (!add)
                            this.CommandBindings.Remove(testedCommandBinding);
                        return;
                    }
                }
            }
            if (add)
                this.CommandBindings.Add(commandBinding);

            (Application.Current.MainWindow as ApplicationMainWindow).SetInputElementCommandTarget(commandBinding.Command, this, add);
        }

        /// <summary>
        /// Printing needs a selected row. Without one the user gets a message and no print dialog
        /// appears.
        /// </summary>
        private void HandlePrintExecuted(object sender, ExecutedRoutedEventArgs e) {
            if (CheckListGrid.CheckListDataGrid.SelectedItem == null) {
                Message.Info("Det finns inga poster att skriva ut.");
                return;
            }
            HandlePrint();
        }

        private void HandlePrintCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = CheckListGrid.CheckListDataGrid != null;
        }

        /// <summary>
        /// Only the list print type produces output. The print settings are saved after any choice
        /// the user confirmed, but not when the dialog is cancelled.
        /// </summary>
        private void HandlePrint() {
            PrintSelectionDialog printSelectionDialog =
                new PrintSelectionDialog(PrintSelectionDialog.TypeOfPrintSelectionEnum.Respite);

            if (printSelectionDialog.ShowDialog(this) == DialogResult.Cancelled)
                return;

            Print.OutputDeviceEnum device = printSelectionDialog.OutputDevice;

            using (new WaitCursor()) {
                if (printSelectionDialog.TypeOfPrint == PrintSelectionDialog.TypeOfPrintEnum.List) {
                    // The same type and side-position flags go into both the column definitions
                    // and the data string, so the columns and the data agree.
                    short? typeOfPrint = 0;
                    bool sidePositions = false;
                    List<ColDef> colDefs = CheckListMuc.GetColDefs(CheckListGrid.CheckListDataGrid, typeOfPrint, sidePositions);
                    string datas = CheckListMuc.GetDataToPrint(CheckListGrid.CheckListDataGrid, printSelectionDialog.PrintSelectedRecord, typeOfPrint, sidePositions);
                    KlientDLL.Print.PrintDataGrid(colDefs,
                        datas,
                        printSelectionDialog.PrintSelectedRecord,
                        "Anstånd",
                        "#ordning#",
                        rbUseSelection.IsChecked == true ? SelectionText.Content.ToString() : string.Empty,
                        "Vald kund",
                        periodComboBox.Text,
                        "Antal kunder: %d",
                        true,
                        string.Empty,
                        device,
                        printSelectionDialog.PrintPreview);
                }
            }
            ((App)Application.Current).LocalSettings.PrintSettings.Save();
        }
        #region Group list
        /// <summary>
        /// Stores the grouping choice and groups the grid when it is on, and then raises the static
        /// event, which runs RespiteMuc_PropertyChanged to update the column visibility. After that
        /// it re-sorts the grid and scrolls back to the selected row.
        /// </summary>
        private void ExecuteGroupList(object sender, ExecutedRoutedEventArgs e) {
            bool groupCustomers = GroupList.IsChecked.HasValue && GroupList.IsChecked.Value;
            App.ProgramUserAppSettings.StoreGroupCustomers(ProgramUserAppSettings.GroupRespiteCustomersLabel, groupCustomers);
            if (groupCustomers)
                CheckListGrid.DoGroupCheckList();
            // RespiteMuc_PropertyChanged kommer anropas via anropet OnpropertyChangedStatic
            RM_Static_OnPropertyChanged("GroupCustomers");
            RefreshView();
            CheckListGrid.CheckListDataGrid.ScrollIntoViewSelected();
        }

        private void CanExecuteGroupList(object sender, CanExecuteRoutedEventArgs e) {
            // Grouping is only offered once the matrix and its rows exist.
            e.CanExecute = CheckListGrid.CheckListMatrix != null && CheckListGrid.CheckListMatrix.CheckListRows != null;
        }
        #endregion
        private void HandleRestoreColumnSettingsExecuted(object sender, ExecutedRoutedEventArgs e) {
            // Both the grid and its column helper must exist. CanExecute checks the same
            // condition.
            if (CheckListGrid != null && CheckListGrid.columnUtil != null)
                CheckListGrid.columnUtil.HandleRestoreColumns();
        }

        private void HandleRestoreColumnSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = CheckListGrid != null && CheckListGrid.columnUtil != null;
        }

        private void HandleCloseExecuted(object sender, ExecutedRoutedEventArgs e) {
            // Closing only switches the main window back to the hotbar page.
            Quit();
            e.Handled = true;
        }

        private void HandleCloseCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void HandleCopyToExcelCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Copying to Excel is handled entirely by the grid control, which is given the sheet
            // title "Anstånd".
            CheckListGrid.HandleCopyToExcelCanExecute(sender, e);
        }

        private void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e) {
            CheckListGrid.HandleCopyToExcelExecuted(sender, e, "Anstånd");
        }
        protected void Quit() {
            MucOnRaiseExecuteAmwAction(MainWindowAction.ShowHotbarMucPage);
        }
        #endregion

        #region Send/Cancel Respite
        #region SendRespite
        /// <summary>
        /// The finally block releases every customer lock taken during validation, however
        /// CreateRespite ends, whether it returns early, finishes or throws.
        /// </summary>
        private void btnCreateRespite_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                CreateRespite();
            } finally {
                UnLockCustomers();
            }
        }

        /// <summary>
        /// Skapa SRU-filer för byråanstånd.
        /// </summary>
        private void CreateRespite() {

            // A limited subscription stops the process before any check or dialog.
            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
                return;

            // Kontrollera auktorisering
            if (!App.HasAuthority(AuthorityItemEnum.CreateCancelRespite)) {
                Message.Error("Du måste ha behörighet kundadministratör eller byråadministratör för att skapa byråanstånd.");
                return;
            }

            // Hämta sökväg för SRU-filer
            if (((App)Application.Current).LocalSettings.PathSettings.FileTransferPath != null) {
                this.sruFileTransferPath = ((App)Application.Current).LocalSettings.PathSettings.FileTransferPath;
                if (((App)Application.Current).LocalSettings.PathSettings.OtherMediaPath.HasValue())
                    this.sruOtherMediaFilePath = ((App)Application.Current).LocalSettings.PathSettings.OtherMediaPath;
                else
                    this.sruOtherMediaFilePath = this.sruFileTransferPath;

                this.sruFileTransferPath = KlientInterop.GetFullPath(this.sruFileTransferPath);
                this.sruOtherMediaFilePath = KlientInterop.GetFullPath(this.sruOtherMediaFilePath);
            }

            // Hämta vald Checklista
            CheckListSelection checkListSelection = new CheckListSelection();
            // A separate selection with UseSelection false makes the matrix cover every customer
            // on the check list, whatever filter the grid shows. The information message below
            // warns the user about this.
            checkListSelection.UseSelection = false;
            CheckListMatrix respiteMatrix = new CheckListMatrix(checkList,
                null, false, false, false, false,
                false, true, false, selectedPeriod.Date, selectedPeriod.ToDate,
                checkListSelection);

            List<CheckListRow> sortedRespiteListRows = respiteMatrix.CheckListRows;
            // When there are no rows at all, the message depends on whether the period is the one
            // year that can be worked on.
            if (sortedRespiteListRows == null) {
                if (!selectedPeriod.Date.Year.Equals(DateTime.Today.Year - 1))
                    Message.Error("Anståndsfiler kan endast skapas för beskattningsår " + (DateTime.Today.Year - 2) + ".");
                else
                    Message.Error("Det finns inte några kunder att söka byråanstånd för.");
                return;
            }
            if (this.UserSelection.UseSelection.Equals(true))
                Message.Info("En anståndsansökan kommer att skapas för alla kunder som har valet Byråanstånd och som godkänns i anståndskontrollen.\nDet gäller även de kunder som inte visas på grund av att urval används.");

            // Filters to bureau-respite customers, sorts them, drops those already claimed, locks
            // them and validates them. The list passed by reference is replaced by that narrowed
            // list.
            if (!IsRespiteCheckedAndCorrect(ref sortedRespiteListRows))
                return;

            string sruFilePath = String.Empty;
            IncomeTaxRespiteSendCreateStepOneDialog dlgSendStepOne = new IncomeTaxRespiteSendCreateStepOneDialog(true);
            dlgSendStepOne.SRUPath = this.sruOtherMediaFilePath;
            Window mainWin = Application.Current.MainWindow;

            // Välj ställe att spara på och starta processservern
            if (dlgSendStepOne.ShowDialog(mainWin) == DialogResult.OK) {
                this.sruOtherMediaFilePath = dlgSendStepOne.SRUPath;
                // The file goes to the other-media folder only when the user chose to save there,
                // and otherwise to the transfer folder.
                sruFilePath = dlgSendStepOne.SaveOnOtherMedia ? this.sruOtherMediaFilePath : this.sruFileTransferPath;
                if (String.IsNullOrEmpty(sruFilePath)) {
                    UnLockCustomers();
                    Message.Error("Sökväg för SRU-filer saknas. Var vänlig komplettera dessa uppgifter under Arkiv - Byråunderhåll - Programinställningar.");
                    return;
                }

                // The web page is opened at the end only in this combination of choices.
                this.useSKVFileTransfer = (dlgSendStepOne.chbStartService.IsChecked == true) && !dlgSendStepOne.SaveOnOtherMedia;

                // Kolla filexistens.
                if (SRUFileExists(sruFilePath)) {
                    IncomeTaxRespiteSendPlaceFileDialog dlgFilesExist = new IncomeTaxRespiteSendPlaceFileDialog();
                    dlgFilesExist.SRUFile = System.IO.Path.Combine(sruFilePath, sruFileDocuments);
                    if (dlgFilesExist.ShowDialog(mainWin) == DialogResult.OK) {
                        if (!MoveFileToOldDirectory(sruFilePath)) {
                            UnLockCustomers();
                            return;
                        }
                    }
                    else {
                        UnLockCustomers();
                        return;
                    }
                }

                // Skapa SRU-fil
                bool fileSizeExceeded;
                // Combining with an empty string leaves the folder path as it is.
                string sruFilePathNew = System.IO.Path.Combine(sruFilePath, String.Empty);
                // The rows go in by reference because GenerateSRUFiles narrows them to the
                // approved rows and caps their number. UpdateBureauRespiteDate then records
                // exactly the customers that were written to the file.
                bool isGenerated = GenerateSRUFiles(sruFilePathNew, out fileSizeExceeded, ref sortedRespiteListRows);
                if (!isGenerated) {
                    UnLockCustomers();
                    Message.Error("Problem med att generera SRU-fil. Processen avbryts.");
                    return;
                }

                string mess = String.Empty;
                if (fileSizeExceeded)
                    mess = "OBS! En av filerna som programmet har skapat är för stor.\n"
                        + "Skatteverket tar ej emot filer större än 5MB.\n";

                // Uppdatera kundregister med byråanståndsdatum
                UpdateBureauRespiteDate(sortedRespiteListRows);

                UnLockCustomers();
                var dlgSendStepTwo = new IncomeTaxRespiteSendCreateStepTwoDialog(true);
                dlgSendStepTwo.lblSavedPath.Content = mess + "De har sparats i mappen " + sruFilePath + ".";
                // The HelpOpened result of the second dialog is used as the request to open the
                // output folder.
                if (dlgSendStepTwo.ShowDialog(mainWin) == DialogResult.HelpOpened)
                    OpenDirectory(sruFilePath);

                if (this.useSKVFileTransfer)
                    OnlineUtil.GotoUrl("http://www.skatteverket.se/filoverforing");

            } else {
                // Avbryt sändandet.
                return;
            }
        }

        /// <summary>
        /// Kollar att byrå informationen är korrekt ifyllt under Arkiv->Byråunderhåll, 
        /// annars visas dialogen Byråuppgifter.
        /// </summary>
        /// <returns>Värdet true om byrå informationen är korrekt ifyllt.</returns>
        public static bool IsBureauInfoCorrect(bool Respite) {
            // Collects every missing or invalid bureau field into one message rather than stopping
            // at the first. The Respite flag only picks which file name appears in the header.
            string errorMess = String.Empty;
            if (App.CurrentSession.Bureau.Name.IsEmpty())
                errorMess += "Namn saknas.\n";
            if (App.CurrentSession.Bureau.OrgNo.IsEmpty())
                errorMess += "Organisationsnummer saknas.\n";
            if (!App.CurrentSession.Bureau.OrgNo.IsOrgNo())
                errorMess += "Organisationsnumret är inkorrekt.\n";
            if (App.CurrentSession.Bureau.ZipCode.IsEmpty())
                errorMess += "Postnummer saknas.\n";
            if (App.CurrentSession.Bureau.City.IsEmpty())
                errorMess += "Ort saknas.\n";
            if (App.CurrentSession.Bureau.TaxOfficeCode.IsEmpty())
                errorMess += "Kontorskod för skattekontor saknas.\n";

            if (!errorMess.IsEmpty()) {
                string header;
                if (Respite)
                    header = "Anståndsfilen";
                else
                    header = "Inlämningsfilen";

                // Even when the user opens and completes the bureau dialog, the method still
                // returns false. The caller stops, and the user has to start the process again.
                if (Message.Query("Byråuppgifter är inte korrekta. " + header + " kan inte skapas.\n" + errorMess + "\nVill du öppna Byråuppgifter för att komplettera?", MessageBoxButton.OKCancel,
              MessageBoxResult.OK) == MessageBoxResult.OK) {
                    // Kalla på byråuppgifter
                    BureauInformationDialog dlg = new BureauInformationDialog();
                    dlg.ShowDialog(Application.Current.MainWindow);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Kontrollerar kunderna som ska ingå i anståndsfilen.
        /// </summary>
        /// <returns>Returnerar true om valideringen är korrekt, annars false.</returns>
        private bool IsRespiteCheckedAndCorrect(ref List<CheckListRow> sortedRespiteListRows) {
            // cntAll counts every row that was validated, countGood counts those still approved,
            // and checkText collects one message for each problem found.
            int cntAll = 0;
            int countGood = 0;
            string checkText = String.Empty;

            if (!IsBureauInfoCorrect(true))
                return false;

            LogMessage logMess = new LogMessage();
            // Only customers whose respite type is bureau respite can take part.
            sortedRespiteListRows = sortedRespiteListRows.FindAll(clr => clr.Customer.RespiteType == Customer.RespiteTypeEnum.BureauRespite);
            // Sorting by organisation number, and then by customer number, places equal numbers
            // next to each other, so the duplicate check only has to compare each row with the one
            // before it.
            sortedRespiteListRows.Sort(CompareByOrgNo);
            // Drops rows that already have a signed "respite claimed" check point, so a customer
            // is not claimed twice for the period.
            sortedRespiteListRows.RemoveAll(clr => clr.CheckListCells.Find(cc => cc.CheckPoint != null &&
                cc.CheckPoint.ActivityId == Activity.IncomeTaxesRespiteClaimed && cc.CheckPoint.SignedDate != null) != null);

            if (sortedRespiteListRows.Count == 0) {
                Message.Error("Det finns inte några kunder att söka Byråanstånd för.");
                return false;
            }

            // When any lock cannot be obtained, LockAllCustomers has already released the ones it
            // took, and validation stops.
            if (!LockAllCustomers(sortedRespiteListRows))
                return false;

            // Holds the row before the current one. Example: rows A, B and C share one valid
            // number. A is approved (countGood 1). For B the check above appends a message, and
            // then the duplicate branch withdraws A's approval (countGood 0) and appends another.
            // For C, B is not approved, so countGood stays 0.
            CheckListRow compareRespiteItem = null;
            foreach (CheckListRow respiteItem in sortedRespiteListRows) {
                // The flag is reset each time because the same rows may have been validated in an
                // earlier attempt.
                respiteItem.IsCheckedAndOKForRespite = false;
                cntAll += 1;
                Customer currCustomer = respiteItem.Customer;
                if (!currCustomer.OrgNo.IsEmpty() && IsOrgNoPersonalNoSamordningsNoCorrect(currCustomer.OrgNo) &&
                    compareRespiteItem != null && currCustomer.OrgNo.Equals(compareRespiteItem.Customer.OrgNo))
                    checkText += String.Format("{0} och {1} har samma person-, organisations- eller samordningsnummer: '{2}'.\n\n", compareRespiteItem.Customer.DisplayCustomerNoAndName, currCustomer.DisplayCustomerNoAndName, currCustomer.DisplayOrgNo);

                if (currCustomer.OrgNo.IsEmpty())
                    checkText += String.Format("{0} saknar person-, organisations- eller samordningsnummer.\n\n", (currCustomer.DisplayCustomerNoAndName));
                else if (!IsOrgNoPersonalNoSamordningsNoCorrect(currCustomer.OrgNo))
                    checkText += String.Format("{0} har felaktigt person-, organisations- eller samordningsnummer: {1}.\n\n", (currCustomer.DisplayCustomerNoAndName), currCustomer.DisplayOrgNo);
                else if (compareRespiteItem != null && currCustomer.OrgNo.Equals(compareRespiteItem.Customer.OrgNo)) {

                    if (compareRespiteItem.IsCheckedAndOKForRespite) {
                        compareRespiteItem.IsCheckedAndOKForRespite = false;
                        countGood -= 1;
                    }
                    checkText += String.Format("{0} och {1} har samma person-, organisations- eller samordningsnummer : '{2}'.\n\n", currCustomer.DisplayCustomerNoAndName, compareRespiteItem.Customer.DisplayCustomerNoAndName, currCustomer.DisplayOrgNo);

                } else { // Allt är korrekt och kunden med i anståndsfilen.
                    respiteItem.IsCheckedAndOKForRespite = true;
                    countGood += 1;
                }

                compareRespiteItem = respiteItem;
            }

            // Kolla om det fanns några kunder som inte kommer med i filen.
            if (cntAll - countGood > 0) {
                logMess.Header = "Anståndskontrollen har upptäckt följande:";
                logMess.Append(String.Format("Kontrollerade kunder: {0}\nKlara att skicka: {1}\nEj godkända: {2}\n\n", cntAll, countGood, cntAll - countGood));
                logMess.Append(checkText);
                LogMessageDialog dlgCheck = new LogMessageDialog(logMess);
                dlgCheck.Title = "Anståndskontroll";
                dlgCheck.ExtraInfo = "Anståndsansökan skapas för för de kunder som är godkända.";
                dlgCheck.ExtraInfo2 = "Ej godkända kunder kommer inte med i filen.";
                if (countGood > 0)
                    dlgCheck.AllowContinueShort = true;

                return dlgCheck.ShowDialog(this) == DialogResult.Continue;
            }
            return true;
        }

        /// <summary>
        /// Jämför orgNo och därefter kundnummer.
        /// </summary>
        public static int CompareByOrgNo(CheckListRow o1, CheckListRow o2) {
            // IsAnyObjectNullComparer sets res when either row is null. Otherwise rows are ordered
            // by organisation number, and rows with the same number are ordered by customer
            // number.
            int res;

            if (!ObjectHelper.IsAnyObjectNullComparer(o1, o2, out res)) {
                res = o1.Customer.OrgNo.CompareTo(o2.Customer.OrgNo);
                if (res == 0)
                    res = o1.Customer.CustomerNo.CompareTo(o2.Customer.CustomerNo);
            }
            return res;
        }

        /// <summary>
        /// Orders by CompareValue7, and by CompareValue0 when those are equal, with the same null
        /// handling as CompareByOrgNo.
        /// </summary>
        public static int CompareByRespiteClaimedAndNo(CheckListRow o1, CheckListRow o2) {
            int res;

            if (!ObjectHelper.IsAnyObjectNullComparer(o1, o2, out res)) {
                res = o1.CompareValue7.CompareTo(o2.CompareValue7);
                if (res == 0)
                    res = o1.CompareValue0.CompareTo(o2.CompareValue0);
            }
            return res;
        }


        /// <summary>
        /// Kollar om person- eller organisations-nummer är korrekt för kunden.
        /// </summary>
        /// <param name="orgNo">Sträng med person- eller organisnummer eller samordningsnummer.</param>
        /// <returns>Returnerar true om orgNo eller personnummer är korrekt.</returns>
        private bool IsOrgNoPersonalNoSamordningsNoCorrect(string orgNo) {
            // Person, organisation and coordination numbers all go through the single IsOrgNo
            // extension.
            return orgNo.IsOrgNo();
        }

        #region Help functions for CreateSendFile
        /// <summary>
        /// Kollar om Respitefilerna finns.
        /// </summary>
        private bool SRUFileExists(string sruFilePath) {
            // Only the respite document file is checked, inside the given folder.
            if (File.Exists(System.IO.Path.Combine(sruFilePath, sruFileDocuments)))
                return true;

            return false;
        }

        /// <summary>
        /// Öppnar mappen med anståndsfilen i utforskaren.
        /// </summary>
        /// <param name="sruFilePath">Path to the new SRU file.</param>
        private void OpenDirectory(string sruFilePath) {
            // Explorer is started with the folder as its argument. A failure to start it is
            // alerted and reported to the user but not rethrown.
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
            psi.FileName = "explorer.exe";
            psi.Arguments = sruFilePath;
            try {
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception ex) {
                Debug.ExceptionAlert(ex);
                ex.ToString();
                Message.Error("Fel vid öppning av utforskaren.");
            }
        }

        /// <summary>
        /// Flytta filerna i mappen sruFilePath till katalogen med namnet SRUold.
        /// </summary>
        /// <param name="sruFilePath">Path to the new SRU file.</param>
        /// <returns>Returnerar true om filerna kunde flyttas.</returns>
        private bool MoveFileToOldDirectory(string sruFilePath) {
            // Moves the current respite file into an SRUold subfolder and creates that folder when
            // needed. An older copy already there is deleted first, because File.Move fails when
            // the target exists. Any failure is traced, shown to the user and returned as false,
            // so the caller stops.
            try {
                string sou = System.IO.Path.Combine(sruFilePath, sruFileDocuments);
                string des = System.IO.Path.Combine(sruFilePath, "SRUold");
                string des2 = System.IO.Path.Combine(des, sruFileDocuments);

                if (!Directory.Exists(des)) {
                    Directory.CreateDirectory(des);
                }
                if (File.Exists(des2)) {
                    File.Delete(des2);
                }
                // Move the xxxxxxxxx.xxx files to the new SRUold directory.
                File.Move(sou, des2);
            }
            catch (Exception ex) {
                Trace.ExceptionWrite("Fel vid borttagning av fil. Anståndsfilen kunde inte skapas.", ex);
                Message.Error("Fel vid borttagning av fil. Anståndsfilen kunde inte skapas.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Skapar SRU-filen för de godkända kunderna.
        /// </summary>
        private bool GenerateSRUFiles(string sruFilePath, out bool fileSizeExceeded, ref List<CheckListRow> sortedRespiteListRows) {
            // The output flag starts false, so it stays false when generation throws before the
            // SRU manager sets it.
            fileSizeExceeded = false;
            try {
                SruManagerUtil sruManagerUtil = new SruManagerUtil();

                // Kolla om antal anstånd överskrider max antal för IL.
                sortedRespiteListRows = sortedRespiteListRows.FindAll(rlr => rlr.IsCheckedAndOKForRespite == true);
                // Example: with a maximum of 3 and 5 approved rows, the user is told about the
                // limit and only rows 0 to 2 stay. The other two are written on a later run,
                // because their claims are not yet recorded.
                if (sortedRespiteListRows.Count > sruManagerUtil.MaxNoOfRespitesInFile) {
                    Message.Info("Skatteverket tillåter endast " + sruManagerUtil.MaxNoOfRespitesInFile + " deklaranter per SRU-fil. Eftersom det finns " + sortedRespiteListRows.Count + " kunder att söka anstånd för så måste ansökan ske i flera omgångar. Den SRU-fil som nu skapas kommer att innehålla de " + sruManagerUtil.MaxNoOfRespitesInFile + " första kunderna. När den är skickad så ansök igen för de resterande kunderna.");
                    sortedRespiteListRows = sortedRespiteListRows.GetRange(0, sruManagerUtil.MaxNoOfRespitesInFile);
                }
                List<Customer> respiteList = sortedRespiteListRows.Select(rlr => rlr.Customer).ToList();

                // A false result from the SRU manager becomes a false result here. The caller then
                // shows the error and releases the locks.
                if (!sruManagerUtil.CreateRespiteFile(respiteList, sruFilePath, out fileSizeExceeded))
                    return false;
            }
            catch (Exception e) {
                Debug.ExceptionAlert(e);
                e.ToString();
                Message.Error("Problem med att generera SRU-fil. Processen avbryts.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registrerar att byråanstånd har sökts för kunderna.
        /// </summary>
        /// <param name="sortedRespiteListRows">Kunderna som ingår i anståndsfilen.</param>
        private void UpdateBureauRespiteDate(List<CheckListRow> sortedRespiteListRows) {
            // One timestamp is shared by all check points in this run, so every customer in the
            // file gets the same signed date.
            DateTime respiteDate = DateTime.Now;
            Guid cpId = new Guid();
            foreach (CheckListRow respiteItem in sortedRespiteListRows) {
                CheckPoint cp = new CheckPoint();
                cp.ActivityId = Activity.IncomeTaxesRespiteClaimed;
                cp.CustomerId = respiteItem.Customer.CustomerId;
                PeriodItem period = (PeriodItem)periodComboBox.SelectedValue;
                // The period is the customer's current fiscal-year end written as a number,
                // (year*100+month)*100+day. Month 6, day 30 of year Y becomes Y followed by 0630.
                cp.Period = (int)((respiteItem.Customer.CurrentFiscalYearEndDate.Value.Year * 100 + respiteItem.Customer.CurrentFiscalYearEndDate.Value.Month) * 100 + respiteItem.Customer.CurrentFiscalYearEndDate.Value.Day);
                cp.SignedDate = respiteDate;
                cp.ProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId;
                cp.Active = true;
                // The first failed insert stops the loop. Customers handled before it keep their
                // check points, and the reload below is skipped.
                if (!App.BureauServerAPI.CheckPoints.Insert(cp, out cpId).IsOK) {
                    Message.Error("Fel uppstod i databasen och anståndsdatum\nkunde inte uppdateras. Ångra och skapa ny anståndsansökan.");
                    return;
                }
            }
            // Reloading shows the new claimed check points in the grid and adds today's export to
            // the respite-date combo.
            InitRespiteData();
        }
        #endregion
        #endregion

        #region CancelRespite
        /// <summary>
        /// Ångra sändningen av byråanstånd.
        /// </summary>
        private void btnCancelRespite_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Cancelling needs the same authority as creating. The dialog is bounded by the
            // selected period's dates, and the data is reloaded only when the dialog ends with OK.
            if (!App.HasAuthority(AuthorityItemEnum.CreateCancelRespite)) {
                Message.Error("Du måste ha behörighet kundadministratör eller byråadministratör för att ångra byråanstånd.");
                return;
            }

            Window mainWin = Application.Current.MainWindow;
            SendCancelDialog dlgCancel = new SendCancelDialog(SendCancelDialog.SendTypeEnum.Respite, selectedPeriod.Date, selectedPeriod.ToDate);
            DialogResult dlgCancelResult = dlgCancel.ShowDialog(mainWin);
            if (dlgCancelResult == DialogResult.OK)
                InitRespiteData();
        }
        #endregion
        #endregion

        #region Print CheckList
        private void btnPrint_Click(object sender, System.Windows.RoutedEventArgs e) {

        }
        #endregion

        #region Refresh
        /// <summary>
        /// The controls are refreshed before the data, so the program-user filter is current when
        /// the check list loads.
        /// </summary>
        private void Refresh() {
            RefreshCtrls();
            InitRespiteData();
        }

        private void RefreshCtrls() {
            // The lock state is saved before InitProgramUser and restored in finally, so it is
            // reset even when that call throws partway.
            bool saveLock = UserSelection.IsSelectionLockedForUpdate();
            try {
                this.InitProgramUser();
            }
            finally {
                UserSelection.LockSelectionUpdate = saveLock;
            }
            // The role combo is enabled only once a program user is chosen.
            HandleProgramUserRole();
        }
        #endregion

        #region BrowserSupport
        private void HandleBrowseRecordExecuted(object sender, ExecutedRoutedEventArgs e) {
            int newDataGridIndex;
            // BrowseSupport works out the target index and approves the move. The grid's current
            // cell is then synced to the new row, and the command is marked handled.
            if (this.BrowseSupport(e.Command, out newDataGridIndex)) {
                DataGrid dataGrid = CheckListGrid.CheckListDataGrid;
                if (dataGrid == null)
                    return;
                dataGrid.SelectedIndex = newDataGridIndex;
                Utilities.SyncCurrentGridCell(dataGrid);
                e.Handled = true;
            }
        }

        private void HandleBrowseRecordCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            int newDataGridIndex;
            e.CanExecute = this.BrowseSupport(e.Command, out newDataGridIndex);
        }

        /// <summary>
        /// Works out the target row and reports whether the move is possible. Example: at index 0,
        /// PreviousRecord gives -1 and returns false. With no selection (-1), NextRecord gives 0
        /// and returns true. LastRecord on the last row leaves the index unchanged and returns
        /// false.
        /// </summary>
        private bool BrowseSupport(ICommand command, out int newDataGridIndex) {
            newDataGridIndex = -1;
            DataGrid dataGrid = CheckListGrid.CheckListDataGrid;
            if (dataGrid == null) {
                newDataGridIndex = -1;
                return false;
            }
            int oldDataGridIndex = dataGrid.SelectedIndex;
            newDataGridIndex = oldDataGridIndex;

            if (command is CustomRoutedUICommand) {
                switch ((command as CustomRoutedUICommand).CommandId) {
                    case CustomCommands.CommandId.FirstRecord:
                        newDataGridIndex = 0;
                        break;
                    case CustomCommands.CommandId.PreviousRecord:
                        newDataGridIndex--;
                        break;
                    case CustomCommands.CommandId.NextRecord:
                        newDataGridIndex++;
                        break;
                    case CustomCommands.CommandId.LastRecord:
                        newDataGridIndex = CheckListGrid.CheckListMatrix.CheckListRows.Count - 1;
                        break;
                }
            }
            // The bounds come from the matrix row count, not from the grid's item count.
            return newDataGridIndex >= 0 &&
                newDataGridIndex < CheckListGrid.CheckListMatrix.CheckListRows.Count &&
                newDataGridIndex != oldDataGridIndex;
        }
        #endregion

        #region CustomCommand support
        protected virtual void HandleRefreshExecuted(object sender, ExecutedRoutedEventArgs e) {
            DataGrid dataGrid = CheckListGrid.CheckListDataGrid;
            if (dataGrid != null) {
                // The current grid cell is synced before the refresh.
                Utilities.SyncCurrentGridCell(dataGrid);
            }
            Refresh();
        }

        protected virtual void HandleRefreshCanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }
        #endregion

        #region IsLoaded Events

        /// <summary>
        /// Checks if controls contains any data that should be saved before it is changed.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">Event data.</param>
        /// <returns>True if controls containd unsaved data, otherwise False.</returns>
        public override bool PLQueryChange(object sender, RoutedEventArgs e) {
            // There is never unsaved data here, so a change of page is always allowed, and data
            // always counts as present.
            return true;
        }

        public override bool PLDataExist() {
            return true;
        }

        public override void PLInformNoDataExist() {

        }
        #endregion

        #region Selection

        private void ExpandSelection(object sender, RoutedEventArgs e) {
            // While expanded, the filter itself is visible, so the summary text is cleared. On
            // collapse it is filled in again.
            SelectionText.Content = String.Empty;
            ShowSelectionText();
        }

        private void CollapseSelection(object sender, RoutedEventArgs e) {
            SelectionText.Content = GetSelectionText();
            ShowSelectionText();
        }

        private void ShowSelectionText() {
            // The summary panel shows only when the selection is in use and its details are
            // hidden.
            bool show = UserSelection.UseSelection && !selectionExpander.IsExpanded;
            SelectionUsedPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SelectionImage_Click(object sender, MouseButtonEventArgs e) {
            selectionExpander.IsExpanded = true;
        }

        private string GetSelectionText() {
            return UserSelection.SelectionText;
        }

        /// <summary>
        /// The selection object is reached only through this property.
        /// </summary>
        private RespiteSelection UserSelection {
            get {
                return RespiteSelection;
            }
        }

        private void btnResetSelection_Click(object sender, RoutedEventArgs e) {
            // After a reset the grid is reloaded and the expander header updated to match the
            // cleared filter.
            UserSelection.ResetSelection();
            UpdateUserSelection();
            UpDateExpanderHeaderText();
        }

        void UpdateUserSelection() {
            // Reloads the grid with the current filter and period, and then refreshes the summary
            // text.
            LoadCheckListData();
            SelectionText.Content = GetSelectionText();
        }

        void UpDateExpanderHeaderText() {
            selectionExpander.Header = UserSelection.GetExpanderHeaderText();
        }

        /// <summary>
        /// Ignores changes while the selection is locked, and locks it during handling so that its
        /// own assignments do not come back into this method. The finally block unlocks to false,
        /// not to the earlier state, and reloads once, even when the body failed and the exception
        /// was swallowed.
        /// </summary>
        void RespiteSelection_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            if (!UserSelection.IsSelectionLockedForUpdate()) {
                try {
                    UserSelection.LockSelectionUpdate = true;

                    // A filter change while the selection is off sets the radio state to "use
                    // selection", unless the radio change is what raised this event.
                    if (!UserSelection.UseSelection && !e.PropertyName.Equals("UseSelectionRB"))
                        UserSelection.UseSelectionRB = SelectionBase.RBUseSelection.UseSelection;

                    // The role filter only makes sense once a user is picked, so the role combo's
                    // state is re-evaluated here.
                    if (e.PropertyName.Equals("ProgramUser")) {
                        this.HandleProgramUserRole();
                    }
                }
                catch { }
                finally {
                    UserSelection.LockSelectionUpdate = false;
                    UpdateUserSelection();
                    UpDateExpanderHeaderText();
                }
            }
        }

        void HandleProgramUserRole() {
            if (UserSelection.ProgramUserIsSelected()) {
                ProgramUserRoleCombo.IsEnabled = true;
                ProgramUserRoleCombo.ToolTip = null;
            } else {
                ProgramUserRoleCombo.IsEnabled = false;
                // The tooltip tells the user why the role combo is disabled.
                ProgramUserRoleCombo.ToolTip = "Du måste först göra ett val i fältet \"Medarbetare\" innan du gör ditt val i fältet för \"Roll\"";
            }
        }
        #endregion

        public override void PLRecalc(object sender, EventArgs e) {
            base.PLRecalc(sender, e) ;
        }

        public override void Closing() {
            // The filter is saved to the user's settings, and the constructor loads it again.
            UserSelection.Store(App.ProgramUserAppSettings);
        }

        #region Locking

        /// <summary>
        /// A single MultiLock collects every customer lock taken for one file run, so
        /// UnLockCustomers can release them all with one call.
        /// </summary>
        MultiLock multiLock = new MultiLock(LockType.Single);

        /// <summary>
        /// A null list returns false without locking. Rows are locked from last to first. Rows
        /// where GetLock returns null are skipped, and when any lock fails, every lock taken so far
        /// is released and false is returned.
        /// </summary>
        private bool LockAllCustomers(List<CheckListRow> sortedRespiteListRows) {
            if (sortedRespiteListRows == null)
                return false;

            for (int i = sortedRespiteListRows.Count; i > 0; i--) {
                CheckListRow checkListRow = sortedRespiteListRows[i - 1];

                DBLock customerLock = multiLock.GetLock(checkListRow.CustomerId);
                if (customerLock != null) {
                    if (!customerLock.AddWait(checkListRow.CustomerId, "Kunden")) {
                        multiLock.UnLockAllLock();
                        return false;
                    }
                }
            }
            return true;
        }

        private void UnLockCustomers() {
            multiLock.UnLockAllLock();
        }
        #endregion

        #region Data list
        public override void SortList() {
            if (CheckListGrid.CheckListDataGrid.Items != null) {
                // The copied sort descriptions are passed to the grid's Sort together with the
                // grid control.
                SortDescriptionCollection sortDescriptions = new SortDescriptionCollection();
                foreach (SortDescription sd in CheckListGrid.CheckListDataGrid.Items.SortDescriptions)
                    sortDescriptions.Add(sd); // Make a copy so we can handle auto sorted values

                CheckListGrid.CheckListDataGrid.Sort(sortDescriptions, CheckListGrid);
            }
        }

        public override void RefreshView() {
            // Refreshing the view here only means re-sorting the grid with its current sort order.
            this.SortList();
        }
        #endregion

        #region Static Property change Notification
        /// <summary>
        /// This event is shared by all instances, so one instance's grouping change also reaches
        /// the others.
        /// </summary>
        private static event PropertyChangedEventHandler RM_Static_PropertyChanged;

        private static void RM_Static_OnPropertyChanged(string propertyName) {
            if (RM_Static_PropertyChanged != null) {
                // Raised with a null sender because a static method has no instance to pass.
                RM_Static_PropertyChanged(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void RespiteMuc_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            // Only the grouping change is acted on, by updating which grid columns are shown.
            if (e.PropertyName.Equals("GroupCustomers"))
                this.CheckListGrid.HandleColumnVisibility();
        }
        #endregion
    }
}
