/*
 * Lists the customers on the annual-report checklist for a chosen period and user selection, and
 * lets the user mark some and file their XBRL annual reports with Bolagsverket's web service.
 * Holding Ctrl and Shift while clicking fetches PDF presentations instead. A click first locks the
 * marked customers. The marked rows are then copied and sorted by org no and checked in a progress
 * dialog, both locally and by the service. The approved rows are submitted in a second progress
 * dialog, each success is recorded as an Exported checkpoint, and finally the locks are released
 * and the list reloaded. The workers and the UI thread share sortedAnnualReportSendListRows, the
 * two log builders, the counters and multiLock. The rest of the control wires up the selection
 * panel, search combo, printing, grouping and record browsing.
 */
namespace Bureau
{
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Bureau.BureauUtil;
using Bureau.KlientDLL;
using BureauServer.Selections;
using WPFUtil.DataGrid;
using System.Collections.Generic;
using System.Linq;
using WPFUtil.Command;
using System.Text;
using System.Collections;
using System.IO;
using BureauServer.BusinessObjects;
using System.Diagnostics;
using Activity = BureauServer.BusinessObjects.Activity;
using Message = WPFUtil.Message.Message;
using Util.CommonDialogSupport;
using Bureau.Dialogs;
using WPFUtil.CommonDialogs;
using System.Windows.Threading;
using WPFUtil.WindowSupport;
using Bureau.Bolagsverket.AnnualReportService;
using Util;
using WPFUtil.DBFieldSupport;
using System.Configuration;
using System.ServiceModel;
using System.Xml;
using Util.DataClasses;
using Util.DataTypeExtension;
using Util.Object;
using System.Windows.Documents;
using System.Xml.Linq;


public partial class AnnualReportSendMuc : global::Bureau.UserControls.MainUserControl, ISearchCombo
{
  /// <summary>
  /// Items for SubmitAnnualReportCombo, selected by Id (the enum value cast to short) and shown by
  /// Text; being static, one list serves every instance.
  /// </summary>
  public static List<ComboAnnualReportTypeEntry> AnnualReportTypes = new List<ComboAnnualReportTypeEntry>
    {
      new ComboAnnualReportTypeEntry(Customer.AnnualReportTypeEnum.XBRL),
      new ComboAnnualReportTypeEntry(Customer.AnnualReportTypeEnum.Paper),
      new ComboAnnualReportTypeEntry(Customer.AnnualReportTypeEnum.All)
    };

  /// <summary>
  /// Items for AnnualReportReadyForExportCombo; the NotUsed entry is the catch-all choice, the
  /// other two take their text from Note.GetStatusName.
  /// </summary>
  private static List<ComboStatusEntry> ReadyExportTypes = new List<ComboStatusEntry>
  {
    new ComboStatusEntry(Note.StatusEnum.NotUsed, "<Alla>"),
    new ComboStatusEntry(Note.StatusEnum.Ready, Note.GetStatusName(Note.StatusEnum.Ready)),
    new ComboStatusEntry(Note.StatusEnum.NotReady, Note.GetStatusName(Note.StatusEnum.NotReady))
  };

  /// <summary>
  /// Stays false until a Loaded pass has run to its end, so a pass that throws makes the next
  /// Loaded redo the period and data setup.
  /// </summary>
  private bool isLoadedCalled = false;
  /// <summary>
  /// Checklist definition fetched by id in InitAnnualReportSendData and handed to
  /// CheckListGrid.LoadData on every reload.
  /// </summary>
  CheckList checkList;
  /// <summary>
  /// After a load this is the grid's own row list, not a copy; IsAnnualReportSendCheckedAndCorrect
  /// replaces it with the selected rows sorted by org no, and the check, send and PDF workers all
  /// walk that sorted list.
  /// </summary>
  List<CheckListRow> sortedAnnualReportSendListRows;

  /// <summary>
  /// Error text from whichever worker ran last; each worker starts a new builder, and the UI thread
  /// reads it after the progress dialog closes to choose which log dialog to show.
  /// </summary>
  private StringBuilder logMessageString;
  /// <summary>
  /// Success and warning text, reset alongside logMessageString by each worker.
  /// </summary>
  private StringBuilder logMessageStringOK;
  /// <summary>
  /// Filled by HandleAnnualReportCheck: rows processed and rows approved; the summary shows their
  /// difference as the not-approved count.
  /// </summary>
  private int noOfCheckedCustomers;
  private int noOfOkForAnnualReportSendCustomers;
  /// <summary>
  /// Set once when a send or PDF run starts; every customer's Exported checkpoint and the result
  /// header of that run carry this same value.
  /// </summary>
  private DateTime DateTimestamp = DateTime.Now;
  /// <summary>
  /// Holds the customer locks taken by LockAllSelectedCustomers until UnLockCustomers releases all
  /// of them.
  /// </summary>
  private MultiLock multiLock = new MultiLock(Alsavan.ManagedDBLock.LockType.Customer);

  public class ComboAnnualReportTypeEntry : ComboInfoShortTextEntry
  {
    /// <summary>
    /// The base gets an empty text, which is then replaced by the name
    /// CheckListSelection.SubmitAnnualReportName gives the type.
    /// </summary>
    public ComboAnnualReportTypeEntry(Customer.AnnualReportTypeEnum code) : base((short) code, String.Empty)
    {
      Text = BureauServer.Selections.CheckListSelection.SubmitAnnualReportName(code);
    }
  }

  /// <summary>
  /// Id/text pair used as combo items; the combos here show Text and select by Id.
  /// </summary>
  public class ComboInfoShortTextEntry
  {
    private short _id;
    private string _text;

    public ComboInfoShortTextEntry()
    { }

    public ComboInfoShortTextEntry(short id, string text)
    {
      _id = id;
      Text = text;
    }

    public short Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public string Text
    {
      get { return _text; }
      set { _text = value; }
    }
  }

  /// <summary>
  /// Holder for an SRU file's name, folder and a copy flag.
  /// </summary>
  public class FileCopyingInfo
  {
    private string _sruFileName;
    private string _sruFilePath;
    private bool _copySRUFile;

    public FileCopyingInfo()
    { }

    public string SRUFileName
    {
      get { return _sruFileName; }
      set { _sruFileName = value; }
    }

    public string SRUFilePath
    {
      get { return _sruFilePath; }
      set { _sruFilePath = value; }
    }

    public bool CopySRUFile
    {
      get { return _copySRUFile; }
      set { _copySRUFile = value; }
    }
  }

  private class ComboStatusEntry : ComboInfoShortTextEntry
  {
    /// <summary>
    /// Status combo item whose Id is a Note.StatusEnum value cast to short.
    /// </summary>
    public ComboStatusEntry(Note.StatusEnum code, string text) : base((short) code, text)
    { }
  }

  protected class MyPrint : Print
  {
    private AnnualReportSendMuc item;

    public MyPrint(AnnualReportSendMuc item)
    {
      this.item = item;
    }

    /// <summary>
    /// Writes the label at offset 0 and the value at offset 25 on one line, then moves to a new
    /// line.
    /// </summary>
    private void PrintField(string PrintValueLabel, string PrintValueFld)
    {
      LPLeft(0, PrintValueLabel);
      LPLeft(25, PrintValueFld);
      LPNewLine();
    }

    public override bool PrintData(int printInfo)
    {
      PrintField("Kundnummer:", "####");
      return true;
    }
  }

  #region SearchComboHelper

  /// <summary>
  /// Set up in the constructor so mucSearchCombo lists customers by number, name and org no and
  /// selects by CustomerId.
  /// </summary>
  protected SearchComboHelper searchComboHelper = new SearchComboHelper();

  #endregion SearchComboHelper

  /// <summary>
  /// Returns right after InitializeComponent when the app isn't running or help ids are being
  /// generated, so only the XAML is built then. Any exception in either block is alerted and
  /// rethrown.
  /// </summary>
  public AnnualReportSendMuc() : base()
  {
    try {
      InitializeComponent();
      if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) {
        return;
      }

      btnCreateAnnualReportSend.ToolTip = null;
      // Loaded before the selection becomes the DataContext and before its PropertyChanged handler
      // is attached, so restoring stored values doesn't set off reloads.
      UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionAnnualReportSend);

      searchComboHelper.SetUpSearchCombo(this, mucSearchCombo, "CustomerId",
        new List<ListFieldEntry>
        {
          new ListFieldEntry() { Hdr = "Kundnr", Fld = "CustomerNo"},
          new ListFieldEntry() { Hdr = "Namn", Fld = "DisplayName" },
          new ListFieldEntry() { Hdr = "Organisationsnr", Fld = "DisplayOrgNo" },
        }
      );

      mucSearchCombo.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());
      DBFieldComboDialog.SetUpAllComboDialogs(this);
      Selection.DataContext = UserSelection;
      UserSelection.PropertyChanged += new PropertyChangedEventHandler(IncomeTaxSendSelection_PropertyChanged);
      InitProgramUser();

      // Role and customer-type combos select by Code; the report-type and ready-for-export combos
      // select by Id; all show Text.
      ProgramUserRoleCombo.ItemsSource = CustomerListSuc.programUserRole;
      ProgramUserRoleCombo.DisplayMemberPath = "Text";
      ProgramUserRoleCombo.SelectedValuePath = "Code";

      customerTypeCombo.ItemsSource = CustomerListSuc.customerTypes;
      customerTypeCombo.DisplayMemberPath = "Text";
      customerTypeCombo.SelectedValuePath = "Code";

      SubmitAnnualReportCombo.ItemsSource = AnnualReportTypes;
      SubmitAnnualReportCombo.DisplayMemberPath = "Text";
      SubmitAnnualReportCombo.SelectedValuePath = "Id";

      AnnualReportReadyForExportCombo.ItemsSource = ReadyExportTypes;
      AnnualReportReadyForExportCombo.DisplayMemberPath = "Text";
      AnnualReportReadyForExportCombo.SelectedValuePath = "Id";

      UpDateExpanderHeaderText();

      // The grid keeps its column settings under the same label ExecuteGroupList uses to store the
      // group choice.
      CheckListGrid.SettingsLabel = ProgramUserAppSettings.GroupAnnualReportCustomersLabel;

      // The event is static, so a group-list toggle in any instance also reaches this instance's
      // column handling.
      ARSM_Static_PropertyChanged += new PropertyChangedEventHandler(AnnualReportSendMuc_PropertyChanged);

      // Keeps the create button enabled only while rows are selected.
      CheckListGrid.CheckListDataGrid.SelectionChanged += new SelectionChangedEventHandler(CheckListDataGrid_SelectionChanged);

      // Date changes go through the recalc helper; PLRecalc is where the picked date is copied
      // into UserSelection.AccountingDate.
      datePickerAccountingDate.SelectedDateChanged += datePicker_SelectedDateChanged;
      datePickerAccountingDate.DataContext = UserSelection;
    }
    catch (Exception e) {
      Util.Diagnostics.Debug.ExceptionAlert(e);
      throw e;
    }

    try {
      _hotBarItemName = "AnnualReportSend";
      // Main-window actions addressed to this tab are routed to ExecuteCommand.
      MucExecuteMucAction += new WPFUtil.Events.ExecuteMucActionRoutedEventHandler(ExecuteCommand);
    }
    catch (Exception e) {
      Util.Diagnostics.Debug.ExceptionAlert(e);
      throw e;
    }
  }

  #region ISearchCombo Members

  public override void HandleCustomEventSetup(bool add)
  {
    // Called with true to attach and with false to detach the checkpoint event and the Run
    // binding, then the base does the same for its own members.
    if (add) {
      Mucs.CheckListGridUserControl.CheckPointDataAffectedEvent += CheckListGridUserControl_CheckPointDataAffectedEvent;
    }
    else {
      Mucs.CheckListGridUserControl.CheckPointDataAffectedEvent -= CheckListGridUserControl_CheckPointDataAffectedEvent;
    }

    HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Run, HandleRunExecuted, HandleRunCanExecute), add);

    base.HandleCustomEventSetup(add);
  }

  void CheckListGridUserControl_CheckPointDataAffectedEvent(object sender, WPFUtil.Events.DataAffectedEventArgs e)
  {
  }

  /// <summary>
  /// När fliken blir aktiv.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void AnnualReportSendMuc_Loaded(object sender, RoutedEventArgs e)
  {
    try {
      if (!App.IsRunning) { return; }

      // Only the first pass builds the period list and loads data; later passes rely on
      // HandlePendingDataAffectedEvents below.
      if (!isLoadedCalled) {
        SetPeriodComboContent();
        InitAnnualReportSendData();
      }

      dBFieldSupportHelper.SetupDBFieldSupport(this);
      mucSearchCombo.ColumnUtil.Init(mucSearchCombo, "CCD");

      mucSearchCombo.ClearText();
      if (isLoadedCalled) {
        // Applies data changes that arrived while the tab was not shown.
        HandlePendingDataAffectedEvents();
      }

      SelectionText.Content = GetSelectionText();
      ShowSelectionText();

      // When no entry in the user combo matches, both the selection's user and the combo value are
      // cleared so the filter doesn't keep a user the list doesn't show.
      if (ProgramUserCombo.SelectedIndex == -1) {
        UserSelection.ProgramUser = null;
        ProgramUserCombo.SelectedValue = null;
      }

      // Applies the stored group setting to the grid's columns on every load, as though
      // GroupCustomers had just changed.
      AnnualReportSendMuc_PropertyChanged(this, new PropertyChangedEventArgs("GroupCustomers"));

      FocusSupport.SetFocusToControl(CheckListGrid.CheckListDataGrid);
      // Fältbeskrivning/hjälp
      HelpSupport.AddFieldHelpToControls(this);

      isLoadedCalled = true;
    }
    catch (Exception ex) {
      Util.Diagnostics.Debug.ExceptionAlert(ex);
      throw ex;
    }
  }

  /// <summary>
  /// Handle pending data affected events
  /// </summary>
  private void HandlePendingDataAffectedEvents()
  {
    // Reloads at most once. It always reloads when App.SkipRefresh is false; otherwise it reloads
    // only if a pending event concerns Customer. With SkipRefresh set and two Customer events
    // queued, the first reloads and the second is skipped through refreshed.
    bool refreshed = false;

    if (!App.SkipRefresh) {
      InitAnnualReportSendData();
      refreshed = true;
    }

    if (pendingDataAffectedEvents != null) {
      foreach (WPFUtil.Events.DataAffectedEventArgs args in pendingDataAffectedEvents) {
        if (args.AffectedDataType == typeof(Customer) && !refreshed) {
          InitAnnualReportSendData();
          refreshed = true;
        }
      }

      // Cleared after processing so the same events aren't replayed on the next load.
      pendingDataAffectedEvents = null;
    }
  }

  void CheckListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    Update_btnCreateAnnualReportSend();
  }

  void Update_btnCreateAnnualReportSend()
  {
    btnCreateAnnualReportSend.IsEnabled = CheckListGrid.CheckListDataGrid.SelectedItems.Count > 0;
    btnCreateAnnualReportSend.ToolTip = null;
    if (!btnCreateAnnualReportSend.IsEnabled) {
      btnCreateAnnualReportSend.ToolTip = "Du måste markera en eller flera kunder\ninnan du kan klicka på knappen Skapa filer.";
    }
  }

  private void LoadCheckListData()
  {
    selectedPeriod = (PeriodItem)periodComboBox.SelectedValue;
    // With no period chosen nothing loads and the grid keeps its previous rows.
    if (selectedPeriod == null ) {
      return;
    }

    // Loads rows for the period's start and end dates, filtered by the user selection.
    CheckListGrid.LoadData(checkList, false, false, false, false, false, false, selectedPeriod.Date, selectedPeriod.ToDate, UserSelection);
    // Orders rows with CompareByReadyExportedAndFiled before the row list is taken below.
    CheckListGrid.CheckListMatrix.CheckListRows.Sort(CompareByReadyExportedAndFiled);
    CheckListGrid.IsEnabled = true;

    // Points at the grid's own list until the send check replaces it.
    sortedAnnualReportSendListRows = CheckListGrid.CheckListMatrix.CheckListRows;
    HandleProgramUserRole();
    SetSearchComboItemSource();
    Update_btnCreateAnnualReportSend();
    btnCancelAnnualReportSend.IsEnabled = CheckListGrid.IsEnabled;
    SelectionText.Content = GetSelectionText();
  }

  private void InitAnnualReportSendData()
  {
    // The checklist definition is fetched again on every call before the rows reload.
    checkList = App.BureauServerAPI.CheckLists.Get(CheckList.AnnualReportSendListId);

    LoadCheckListData();
  }

  private void HandleRunExecuted(object sender, ExecutedRoutedEventArgs e)
  {
    // Only acts on a checklist row; the menu is built from a fresh complete read of the customer
    // rather than the row's copy.
    if (CheckListGrid.CheckListDataGrid.SelectedItem is CheckListRow) {

      CheckListRow row = CheckListGrid.CheckListDataGrid.SelectedItem as CheckListRow;
      Customer selectedCustomer = row.Customer;

      // If the user cancels the pending save prompt, no menu is shown.
      if (!App.QuerySave().IsCanceled) {

        // Fyll upp startmenyn OM och BARA OM användaren har rätt till programmet.
        ContextMenu menu = startBTN.ContextMenu;
        Customer readCustomer = App.BureauServerAPI.Customers.GetComplete(selectedCustomer.CustomerId);
        // Cleared first so entries for an earlier customer don't remain.
        menu.Items.Clear();
        // De menyval som inte kan göras eller ägs av bolaget skall inte visas.

        FillStartMenu(ref menu, readCustomer, MissionEnum.AnnualAccounting, ApplEnum.Bokslut, readCustomer.ApplicationSelections.Applications.Bokslut);
        FillStartMenu(ref menu, readCustomer, MissionEnum.CorpGroupAccounting, ApplEnum.Koncern, readCustomer.ApplicationSelections.Applications.Koncern);

        // FillStartMenu may add neither entry; then only an error is shown.
        if (menu.Items.Count == 0) {
          try {
            Message.Error(String.Format("Du har inte tillgång till några program eller tjänster för denna kund.\n\n" +
              "Se över inställningarna på flikarna \"Uppdragsval\" och \"Program och tjänster\"."));
          }
          catch (Exception exception) {
            Util.Diagnostics.Debug.ExceptionAlert(exception);
          }
        }
        else {
          // Opened in code beneath the start button, since the Run command raises it rather than a
          // right click.
          startBTN.ContextMenu.PlacementTarget = startBTN;
          startBTN.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
          startBTN.ContextMenu.IsOpen = true;
        }
      }
    }
  }

  private void HandleRunCanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    if (CheckListGrid.CheckListDataGrid.SelectedItem is CheckListRow) {

      CheckListRow row = CheckListGrid.CheckListDataGrid.SelectedItem as CheckListRow;
      Customer selectedCustomer = row.Customer;

      // Run is available only when the selected row carries a customer.
      e.CanExecute = (selectedCustomer != null);
    }
    else {
      e.CanExecute = false;
    }
  }

  private static void FillStartMenu(ref ContextMenu contextMenu, Customer selectedCustomer,
    MissionEnum mission, ApplEnum application, CustomerApplicationSelections.CustomerApplicationInfo caiChosen)
  {
    // Adds one start entry when the customer uses the application, the mission is NotUsed or
    // belongs to the application, and either the bureau skips the participant check or the current
    // user may start this program for the customer.
    if (selectedCustomer == null || selectedCustomer.ApplicationSelections == null) { return; }

    if (caiChosen.UsesApplication) {
      if (mission == MissionEnum.NotUsed || caiChosen.IsMissionApp(mission)) {
        if ((App.CurrentSession.Bureau.NoParticipantCheck) || 
          selectedCustomer.HasProgramStart(App.CurrentSession.ProgramUser.ProgramUserId, application)) {
          MenuItem menuItem = new MenuItem();
          // Named from the enum, e.g. programStartBokslut.
          menuItem.Name = "programStart" + application.ToString();
          menuItem.Header = selectedCustomer.ApplicationSelections.Applications[application].ApplicationName; ;
          menuItem.IsEnabled = true;
          string inputGesture = selectedCustomer.ApplicationSelections.Applications[application].ApplicationInputGesture;
          if (!inputGesture.IsEmpty()) {
            menuItem.InputGestureText = inputGesture;
          }
          // CustomerMuc.HandleStartMenu_Click gets the application and customer through
          // CommandParameter.
          menuItem.CommandParameter = new ExternalAppControl.StartMenuData(application, selectedCustomer);
          menuItem.Click += new RoutedEventHandler(CustomerMuc.HandleStartMenu_Click);
          contextMenu.Items.Add(menuItem);
        }
      }
    }
  }

  private void SetPeriodComboContent()
  {

    // Builds one Standard period from the first day of the month seven months back to the last day
    // of the current month. With today in mid-March, it runs from the first of August of the
    // previous year to the end of March. Each call replaces the list.
    selectedPeriod = (PeriodItem)periodComboBox.SelectedValue;

    PeriodItems = new List<PeriodItem>();

    var currentMonth = new PeriodItem()
    {
      Date = DateTime.Today.AddMonths(-7), 
    };

    // Drops the day so the range starts on the first of the month.
    currentMonth.Date = new DateTime(currentMonth.Date.Year, currentMonth.Date.Month, 1);
    currentMonth.ToDate = DateTime.Today.AddMonths(1);
    // First of next month minus one day is the last day of this month, whatever its length.
    currentMonth.ToDate = new DateTime(currentMonth.ToDate.Year, currentMonth.ToDate.Month, 1).AddDays(-1);

    currentMonth.DisplayName = "Standard (" + currentMonth.Date.ToShortDateString() + " - " + currentMonth.ToDate.ToShortDateString() + ")";

    PeriodItems.Add(currentMonth);
    periodComboBox.ItemsSource = PeriodItems;
    periodComboBox.DisplayMemberPath = "DisplayName";
    // Period returns the item itself, so SelectedValue is the PeriodItem; that makes the casts
    // elsewhere work and lets currentMonth be selected by value.
    periodComboBox.SelectedValuePath = "Period";
    periodComboBox.SelectedValue = currentMonth;
    tbxPeriod.Text = currentMonth.DisplayName;
  }

  /// <summary>
  /// Date is the start and ToDate the end of the range passed to the checklist load and the undo
  /// dialog.
  /// </summary>
  class PeriodItem
  {
    public string DisplayName { get; set; }
    public DateTime Date { get; set; }
    public DateTime ToDate { get; set; }

    public PeriodItem Period {
      get {
        return this;
      }
    }

    bool _isEnabled = true;
    public bool IsEnabled {
      get {
        return _isEnabled;
      }
      set {
        _isEnabled = value;
      }
    }
  }
  private PeriodItem selectedPeriod;
  private List<PeriodItem> PeriodItems;

  private void PeriodComboBox_SelectionChanged(object sender, RoutedEventArgs e)
  {
    selectedPeriod = (PeriodItem)periodComboBox.SelectedValue;

    // A cleared combo keeps the current rows.
    if (selectedPeriod != null) {
      LoadCheckListData();
    }
  }

  private void SetSearchComboItemSource()
  {
    // One customer per grid row in row order; a customer on several rows appears several times.
    List<Customer> customerList = new List<Customer>(CheckListGrid.CheckListMatrix.CheckListRows.Count);
    customerList = CheckListGrid.CheckListMatrix.CheckListRows.Select(x => x.Customer).ToList();
    mucSearchCombo.SetItemsSource(customerList);
  }

  /// <summary>
  /// Interface method. Called from SearchCombo Mucs to set record as data grid selected record.
  /// </summary>
  /// <param name="item"></param>
  public void SetSearchComboItemAsSelectedRecord(object item)
  {
    // Rows are matched by customer id so the search combo's value selects the matching row;
    // scrolling happens only if a row matched.
    CheckListGrid.CheckListDataGrid.SelectedValuePath = "Customer.CustomerId";
    CheckListGrid.CheckListDataGrid.SelectedValue = mucSearchCombo.SelectedValue;
    if (CheckListGrid.CheckListDataGrid.SelectedItem != null) {
      CheckListGrid.CheckListDataGrid.ScrollIntoView(CheckListGrid.CheckListDataGrid.SelectedItem);
    }
  }

  public WPFUtil.QuerySaveResult.QuerySaveResult HandleSearchComboQuerySave()
  {
    // Always answers Save, so a search in this tab never stops at a save prompt.
    return new WPFUtil.QuerySaveResult.QuerySaveResult(WPFUtil.Enums.QuerySaveAnswer.Save);
  }

  #endregion ISearchCombo Members

  public override void HandleCustomCommandBindings(Boolean add)
  {
    // The four browse commands share one handler pair that tells them apart by CommandId.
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

  protected void HandleCustomCommandBinding(CustomCommandBinding commandBinding, bool add)
  {
    // Looks for a binding equal to the given one. If it is found, it is removed when detaching,
    // and the method returns either way before the main-window step. If it is not found, it is
    // added when attaching, and the main window is told to target or untarget this control for the
    // command.
    foreach (CommandBinding binding in this.CommandBindings) {
      if (binding is CustomCommandBinding) {
        CustomCommandBinding boundHandler = binding as CustomCommandBinding;
        if (boundHandler.Equals(commandBinding)) {
          if (!add) {
            // Remove from control mapping
            this.CommandBindings.Remove(boundHandler);
          }
          // Already done, leave it
          return;
        }
      }
    }
    // Add binding to control
    if (add) {
      this.CommandBindings.Add(commandBinding);
    }
    // Also add it to main window mapping.
    (Application.Current.MainWindow as ApplicationMainWindow).SetInputElementCommandTarget(commandBinding.Command, this, add);
  }

  private void HandlePrintExecuted(object sender, ExecutedRoutedEventArgs e)
  {
    HandlePrint();
  }

  private void HandlePrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    // Printing is offered whenever the grid exists.
    e.CanExecute = CheckListGrid.CheckListDataGrid != null;
  }

  private void HandlePrint()
  {
    PrintSelectionDialog dialog = new PrintSelectionDialog(PrintSelectionDialog.TypeOfPrintSelectionEnum.AnnualReportSend);

    // Cancel returns before anything, including the settings save at the end.
    if(dialog.ShowDialog(this) == WPFUtil.Enums.DialogResult.Cancel) {
      return; // Avbryt utskrift
    }
    using (new WPFUtil.Cursor.WaitCursor()) {

      // Only the customer-list print type produces output; other choices fall through to the
      // settings save.
      if (dialog.TypeOfPrint == PrintSelectionDialog.TypeOfPrintEnum.List) { // Skriv ut lista över kunder

        // Index 0 with forClient false picks the columns and data CheckListMuc returns for this
        // grid.
        short? MucIndex = (SByte)0;

        bool forClient = false;

        List<ColDef> colDefsAR = CheckListMuc.GetColDefs(CheckListGrid.CheckListDataGrid, MucIndex, forClient);
        string printDataAnnualReport = CheckListMuc.GetDataToPrint(CheckListGrid.CheckListDataGrid, dialog.PrintSelectedRecord, MucIndex, forClient);

        StringBuilder SRUFiles = new StringBuilder();

        // The selection summary is printed only while the selection radio is checked; the period
        // text and a count line with %d go to the header.
        Print.PrintDataGrid(
          colDefsAR,
          printDataAnnualReport,
          dialog.PrintSelectedRecord,
          "Årsredovisningar",
          "#ordning#",
          rbUseSelection.IsChecked.GetValueOrDefault() ? SelectionText.Content.ToString() : string.Empty,
          "Vald kund",
          periodComboBox.Text,
          "Antal kunder: %d",
          true,
          SRUFiles.ToString(),
          dialog.OutputDevice,
          dialog.PrintPreview);
      }
    }

    // Print settings chosen in the dialog are saved after printing.
    App myApp = (App)Application.Current;
    myApp.LocalSettings.PrintSettings.Save();
  }

  private void ExecuteGroupList(object sender, ExecutedRoutedEventArgs e)
  {
    // An unset IsChecked counts as not grouped.
    bool groupCustomers = GroupList.IsChecked.HasValue && GroupList.IsChecked.Value;

    App.ProgramUserAppSettings.StoreGroupCustomers(ProgramUserAppSettings.GroupAnnualReportCustomersLabel, groupCustomers);

    if (groupCustomers) {
      // Grouping is applied only when switched on; switching it off relies on the column update
      // and re-sort below.
      CheckListGrid.DoGroupCheckList();
    }

    // Raised on the static event so every open instance updates its column visibility.
    ARSM_Static_OnPropertyChanged("GroupCustomers");
    RefreshView();

    // Keeps the selected row visible after regrouping and sorting.
    CheckListGrid.CheckListDataGrid.ScrollIntoViewSelected();
  }

  private void CanExecuteGroupList(object sender, CanExecuteRoutedEventArgs e)
  {
    // Grouping needs loaded rows.
    e.CanExecute = CheckListGrid.CheckListMatrix != null && CheckListGrid.CheckListMatrix.CheckListRows != null;
  }

  private void HandleRestoreColumnSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
  {
    if (CheckListGrid != null && CheckListGrid.columnUtil != null) {
      CheckListGrid.columnUtil.HandleRestoreColumns();
    }
  }

  private void HandleRestoreColumnSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    e.CanExecute = CheckListGrid != null && CheckListGrid.columnUtil != null;
  }

  /// <summary>
  /// Escape kod-hanterare.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void HandleCloseExecuted(object sender, ExecutedRoutedEventArgs e)
  {
    Quit();
    // Marked handled so the key goes no further once the tab asks to close.
    e.Handled = true;
  }


  /// <summary>
  /// Escape kod-hanterare.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void HandleCloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    e.CanExecute = true;
  }


  private void HandleCopyToExcelCanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    CheckListGrid.HandleCopyToExcelCanExecute(sender, e);
  }


  private void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
  {
    // Copied under the same title the list print uses.
    CheckListGrid.HandleCopyToExcelExecuted(sender, e, "Årsredovisningar");
  }

  // Metod för att stänga fliken.
  /// <summary>
  ///		Kalla på denna metod (som t.ex. kommer att motsvara avbryt-knappen) om
  ///		fliken skall stängas och inga ändringar därmed skall göras.
  /// </summary>
  protected void Quit()
  {
    MucOnRaiseExecuteAmwAction(WPFUtil.Enums.MainWindowAction.Quit);
  }

  #region btnMarkAll

  private void btnMarkAll_Click(object sender, RoutedEventArgs e)
  {
    // Selecting all rows also enables the create button through the SelectionChanged handler.
    CheckListGrid.CheckListDataGrid.SelectAll();
  }

  #endregion btnMarkAll


  #region btnUnmarkAll

  private void btnUnmarkAll_Click(object sender, RoutedEventArgs e)
  {
    CheckListGrid.CheckListDataGrid.UnselectAll();
  }

  #endregion btnUnmarkAll

  // Skicka årsredovisningarna
  private void btnCreateAnnualReportSend_Click(object sender, RoutedEventArgs e)
  {
    // The error is shown and nothing is locked or sent.
    if (App.CurrentSession.Bureau.OnlineBureauGuid == null) {
      Message.Error("Byrån måste vara ansluten till Vismas internettjänster för att det ska gå att skicka filer till Bolagsverket.");
      return;
    }

    // Lock selected customers
    if (!LockAllSelectedCustomers()) { return; }

    // Locks are released and the list reloaded in finally, so a failure in the check or send still
    // frees the customers.
    try {
      CreateAnnualReportSend();
    }
    finally {
      // Ta bort aktuella CustomerLockLog-poster.
      UnLockCustomers();
      InitAnnualReportSendData();
    }
  }

  /// <summary>
  /// Skicka markerade och godkända årsredovisningar till Bolagsverket
  /// </summary>
  /// <param name="progressContext"></param>
  public void HandleAnnualReportSend(IProgressContext progressContext)
  {
    // Runs inside the progress dialog over the rows the check approved. For each one it submits,
    // logs the answer and records success unless the status is ErrorsExist or Blocked.
    logMessageString = new StringBuilder();
    logMessageStringOK = new StringBuilder();
    DateTimestamp = DateTime.Now;
    int selectedCount = 0;
    // The division further down only runs for an approved row, so selectedCount is at least 1
    // there.
    foreach(CheckListRow row in sortedAnnualReportSendListRows) {
      if (row.IsCheckedAndOKForRespite) {
        selectedCount++;
      }
    } // foreach(CheckListRow row in sortedAnnualReportSendListRows) {

    int count = 0;
    foreach (CheckListRow row in sortedAnnualReportSendListRows) {
      if (row.IsCheckedAndOKForRespite) {
        progressContext.UpdateStatus(String.Format("Skickar årsredovisning för {0} ...", row.Customer.DisplayCustomerNoAndName));
        // Cancel is checked after the status text but before the call, so the customer shown at
        // cancel time isn't submitted.
        if (progressContext.Canceled) {
          logMessageStringOK.Append("Skicka årsredovisningar till Bolagsverket avbröts.");
          break;
        }
        try {
          // One call per customer; an exception for one customer is logged as a communication
          // error and the loop goes on.
          AnnualReportServiceResponse response = CallAnnualReportService(AnnualReportServiceEnum.Submit, row.Customer);
          StringBuilder logStringOK = new StringBuilder();
          HandleAnnualReportServiceResponse(response, "Ingivning", row.Customer, logStringOK);
          if (response.Status != AnnualReportServiceResponse.ResponseStatusEnum.ErrorsExist &&
            response.Status != AnnualReportServiceResponse.ResponseStatusEnum.Blocked) {
            // Writes the Exported checkpoint with the run's shared timestamp, then lists the
            // customer and any warnings.
            UpdateBureauAnnualReportSendDate(row.Customer, DateTimestamp);
            logMessageStringOK.AppendLine(row.Customer.DisplayCustomerNoAndName);
            if (logStringOK.Length!=0) { logMessageStringOK.AppendLine(logStringOK.ToString()); }
          }
        }
        catch (Exception e) {
          Util.Diagnostics.Trace.ExceptionWrite("HandleAnnualReportSend", e);
          logMessageString.AppendLine(String.Format("Ingivning årsredovisningen för {0} gick inte att utföra på grund av problem med kommunikationen med Bolagsverket. Vänligen försök igen lite senare. Om problemen kvarstår, kontakta Ralverel supportavdelning.", row.Customer.DisplayCustomerNoAndName));
        }
        // E.g. the third of four approved rows reports 3 / 4 = 0.75.
        progressContext.UpdateProgress((double)(++count) / selectedCount);
      }
    }

    // Releases the locks as soon as the run ends; the click handler's finally calls
    // UnLockCustomers again.
    UnLockCustomers();

    progressContext.Finish();
  }

  /// <summary>
  /// Generera PDF-presentationer för markerade och godkända årsredovisningar
  /// </summary>
  /// <param name="progressContext"></param>
  public void HandleAnnualReportCreatePresentation(IProgressContext progressContext)
  {
    // Walks the approved rows like HandleAnnualReportSend, but asks for PDF presentations and
    // saves them. countOK counts the customers whose PDFs were handled, so the folder hint is
    // added only when there is at least one.
    logMessageString = new StringBuilder();
    logMessageStringOK = new StringBuilder();
    DateTimestamp = DateTime.Now;
    int selectedCount = 0;
    foreach(CheckListRow row in sortedAnnualReportSendListRows) {
      if (row.IsCheckedAndOKForRespite) {
        selectedCount++;
      }
    } // foreach(CheckListRow row in sortedAnnualReportSendListRows) {

    int countOK = 0;
    int count = 0;
    foreach (CheckListRow row in sortedAnnualReportSendListRows) {
      if (row.IsCheckedAndOKForRespite) {
        progressContext.UpdateStatus(String.Format("Genererar PDF-presentation för {0} ...", row.Customer.DisplayCustomerNoAndName));
        if (progressContext.Canceled) {
          logMessageStringOK.Append("Generering av PDF-presentation avbröts.");
          break;
        }
        try {
          // CreatePDF returns false on ErrorsExist or Blocked; those customers get error text from
          // HandleAnnualReportServiceResponse instead.
          if (CreatePDF(row.Customer)) {
            countOK++;
          }
        }
        catch (Exception e) {
          Util.Diagnostics.Trace.ExceptionWrite("HandleAnnualReportCreatePresentation", e);
          logMessageString.AppendLine(String.Format("Det gick inte att generera PDF-presentation för {0} på grund av problem med kommunikationen med Bolagsverket. Vänligen försök igen lite senare. Om problemen kvarstår, kontakta Ralverel supportavdelning.", row.Customer.DisplayCustomerNoAndName));
        }
        progressContext.UpdateProgress((double)(++count) / selectedCount);
      }
    }

    if (countOK > 0) {
      logMessageStringOK.AppendLine("\r\nDe genererade PDF-presentationerna finns under 'Mina dokument\\PDF Bolagsverket'.");
    }

    UnLockCustomers();

    progressContext.Finish();
  }

  private void CreateAnnualReportSend()
  {
    // Nothing runs unless the check either logs nothing or the user picks Continue in its summary.
    if (IsAnnualReportSendCheckedAndCorrect()) {

      // Ctrl together with Shift at click time switches to PDF generation. Left Ctrl counts only
      // without Right Alt, because AltGr on Windows arrives as Left Ctrl plus Right Alt; Right
      // Ctrl always counts.
      bool ctrllock = Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.RightCtrl);
      bool shiftlock = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
      bool createPDF = ctrllock && shiftlock;

      using (new WPFUtil.Cursor.WaitCursor()) {

        ProgressDialog progressDialog;

        if (createPDF) {
          Message.Info("Generering av PDF-presentation kommer att utföras i stället för skickande av filer.");
          progressDialog = new ProgressDialog(new WPFUtil.CommonDialogs.ProgressWorkerDelegate(HandleAnnualReportCreatePresentation), WPFUtil.CommonDialogs.ProgressDialog.ThreadingType.LongWindowDispatcher);
        }
        else {
          progressDialog = new ProgressDialog(new WPFUtil.CommonDialogs.ProgressWorkerDelegate(HandleAnnualReportSend), WPFUtil.CommonDialogs.ProgressDialog.ThreadingType.LongWindowDispatcher);
        }

        // The log builders are read only after the modal dialog returns.
        progressDialog.ShowDialog(this);
      }

      // Errors and successes get separate dialogs, errors first; titles and headers follow the
      // mode chosen above.
      if (logMessageString.Length > 0) {
        LogMessage logMessage = new LogMessage();
        if (createPDF) {
          logMessage.Header = "Följande fel uppstod vid generering av PDF-presentationer";
        }
        else {
          logMessage.Header = "Följande fel uppstod då årsredovisningarna skickades till Bolagsverket";
        }
        logMessage.Append(logMessageString.ToString());
        if (createPDF) {
          new WPFUtil.CommonDialogs.LogMessageDialog(logMessage) { Title = "Generera PDF-presentationer" }.ShowDialog(this);
        }
        else {
          new WPFUtil.CommonDialogs.LogMessageDialog(logMessage) { Title = "Skicka årsredovisning till Bolagsverket" }.ShowDialog(this);
        }
      }
      if (logMessageStringOK.Length > 0) {
        LogMessage logMessage = new LogMessage();
        if (createPDF) {
          // The header shows the run's DateTimestamp as short date and time.
          logMessage.Header = String.Format("PDF-presentationer för följande kunder skapade {0} {1}:", DateTimestamp.ToShortDateString(), DateTimestamp.ToShortTimeString());
        }
        else {
          logMessage.Header = String.Format("Årsredovisningar för följande kunder ingivna {0} {1}:", DateTimestamp.ToShortDateString(), DateTimestamp.ToShortTimeString());
        }
        logMessage.Append(logMessageStringOK.ToString());
        if (createPDF) {
          new WPFUtil.CommonDialogs.LogMessageDialog(logMessage) { Title = "Generera PDF-presentationer" }.ShowDialog(this);
        }
        else {
          new WPFUtil.CommonDialogs.LogMessageDialog(logMessage) { Title = "Skicka årsredovisning till Bolagsverket" }.ShowDialog(this);
        }
      }

      // Reloads to show the new statuses; the click handler reloads again in its finally.
      InitAnnualReportSendData();
    }
  }

  /// <summary>
  /// Lås markerade kunder
  /// </summary>
  /// <returns></returns>
  private bool LockAllSelectedCustomers()
  {
    // Walks the selected rows from last to first and waits for each customer's lock, skipping a
    // null lock. The first lock that can't be taken releases every lock held so far and returns
    // false, so a failed attempt leaves none held.
    for (int i = CheckListGrid.CheckListDataGrid.SelectedItems.Count; i > 0; i--) {
      CheckListRow row = (CheckListRow)CheckListGrid.CheckListDataGrid.SelectedItems[i - 1];
      Guid customerId = (Guid)row.CustomerId;
      DBLock theLock = multiLock.GetLock(customerId);
      if (theLock != null) {
        if (!theLock.AddWait(customerId, "Kunden")) {
          multiLock.UnLockAllLock();
          return false;
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Lås upp kunder
  /// </summary>
  private void UnLockCustomers()
  {
    multiLock.UnLockAllLock();
  }

  #region PSK-Client

  /// <summary>
  /// Kontrollera markerade årsredovisningar inför inlämning
  /// </summary>
  /// <param name="progressContext"></param>
  public void HandleAnnualReportCheck(IProgressContext progressContext)
  {
    // Tests each row in order for paper filing, ready-for-export status, exported or submitted
    // status, a missing or malformed org no, an org no shared with another customer, and finally
    // the XBRL files and the service check. The first failing test logs one reason; a row passing
    // all of them is approved and counted.
    logMessageString = new StringBuilder();
    logMessageStringOK = new StringBuilder();

    noOfCheckedCustomers = 0;
    noOfOkForAnnualReportSendCustomers = 0;
    // Previous row in sort order; CompareByOrgNo puts rows with the same org no, and rows of the
    // same customer, next to each other.
    CheckListRow prevClr = null;

    foreach (CheckListRow clr in sortedAnnualReportSendListRows) {
      progressContext.UpdateStatus(String.Format("Kontrollerar årsredovisning för {0} ...", clr.Customer.DisplayCustomerNoAndName));
      // Cancel stops the walk and logs that the check was interrupted.
      if (progressContext.Canceled) {
        logMessageString.AppendLine("Kontrollera årsredovisningar avbröts.");
        break;
      }

      // Reset first so an approval from an earlier check doesn't carry over.
      clr.IsCheckedAndOKForRespite = false;
      Customer customer = clr.Customer;

      // A row is tested only if it is the first, belongs to a different customer than the previous
      // row, or the previous row was approved. Further rows of a customer whose first row failed
      // stay unapproved without another message.
      if (prevClr == null || !prevClr.Customer.CustomerNo.Equals(customer.CustomerNo) || prevClr.IsCheckedAndOKForRespite) {
        // The test depends on the customer's report type, not on the cell, so it holds for a Paper
        // customer whose row has at least one cell.
        if (clr.CheckListCells.Exists(cc => clr.Customer.AnnualReportType == Customer.AnnualReportTypeEnum.Paper)) {
          logMessageString.AppendLine(String.Format("{0} - lämnar in årsredovisningen manuellt.", customer.DisplayCustomerNoAndName));
        } else if (!clr.CheckListCells.Exists(cc => cc.CheckPoint != null && cc.CheckPoint.ActivityId == Activity.AnnualAccountingReadyToExport)) {
          logMessageString.AppendLine(String.Format("{0} har inte status Klar för export.", customer.DisplayCustomerNoAndName));
        } else if (clr.CheckListCells.Exists(cc => cc.CheckPoint != null &&
          (cc.CheckPoint.ActivityId == Activity.AnnualAccountingExported || cc.CheckPoint.ActivityId == Activity.AnnualAccountingSubmitted))) {
          // An Exported or Submitted checkpoint stops the row; the message tells the user to
          // remove those statuses before sending again.
          logMessageString.AppendLine(String.Format("{0} har status Exporterad och/eller Inlämnad till Bolagsverket. För att skicka om filen, måste du först ta bort status vid Exporterad och Inlämnad till Bolagsverket.", customer.DisplayCustomerNoAndName));
        } else if (customer.OrgNo.IsEmpty()) {
          logMessageString.AppendLine(String.Format("{0} saknar person-, organisations- eller samordningsnummer.", customer.DisplayCustomerNoAndName));
        } else if (!IsOrgNoPersonalNoSamordningsNoCorrect(customer.OrgNo)) {
          logMessageString.AppendLine(String.Format("{0}: Har felaktigt person-, organisations- eller samordningsnummer: {1}.", customer.DisplayCustomerNoAndName, customer.DisplayOrgNo));
        } else if (prevClr != null && customer.OrgNo.Equals(prevClr.Customer.OrgNo)) {
          // Same org no under another customer number rejects both. E.g. customers 10 and 12 share
          // an org no and 10 passed; on 12 every approved row of 10 is unapproved, the counter
          // drops once per such row, and 12 stays unapproved. A further row of the same customer
          // also reaches this branch and stays unapproved without a message.
          if (!prevClr.Customer.CustomerNo.Equals(customer.CustomerNo)) { // Second customer without correct CustomerCdd
            if (prevClr.IsCheckedAndOKForRespite) { // Set previous row as NOK
              // Searches the whole list for the previous customer's rows, decrementing the
              // approved count for each one that was approved.
              foreach (CheckListRow r in sortedAnnualReportSendListRows.FindAll(r => r.Customer.CustomerNo.Equals(prevClr.Customer.CustomerNo))) {
                if (r.IsCheckedAndOKForRespite) {
                  r.IsCheckedAndOKForRespite = false;
                  noOfOkForAnnualReportSendCustomers--;
                }
              }
              prevClr.IsCheckedAndOKForRespite = false;
            }
            logMessageString.AppendLine(String.Format("{0} och {1} har samma person-, organisations- eller samordningsnummer : '{2}'.", customer.DisplayCustomerNoAndName, prevClr.Customer.DisplayCustomerNoAndName, customer.DisplayOrgNo));
          }
        } else {
          // Only a row that passed every earlier test costs a file check and a service call.
          if (CheckXBRLFilesForCustomer(clr.Customer)) {
            clr.IsCheckedAndOKForRespite = true;
            ++noOfOkForAnnualReportSendCustomers;
          }
        }
      }
      prevClr = clr;
      // Counts rows, so noOfCheckedCustomers can exceed the number of distinct customers.
      progressContext.UpdateProgress((double)(++noOfCheckedCustomers) / sortedAnnualReportSendListRows.Count);
    }

    progressContext.Finish();
  }

  private bool IsAnnualReportSendCheckedAndCorrect()
  {
    // Copies the selected rows and sorts them by org no, then customer no. It runs the check in a
    // progress dialog and shows the summary. It returns true if the check logged nothing or the
    // user picks Continue, which is offered only when at least one customer was approved.
    if (CheckListGrid.CheckListDataGrid.SelectedItems.Count > 0) {
      sortedAnnualReportSendListRows = new List<CheckListRow>();
      // Copied last to first; the sort below sets the final order.
      for (int i = CheckListGrid.CheckListDataGrid.SelectedItems.Count; i > 0; i--) {
        CheckListRow clr = (CheckListRow)CheckListGrid.CheckListDataGrid.SelectedItems[i - 1];
        sortedAnnualReportSendListRows.Add(clr);
      }
      sortedAnnualReportSendListRows.Sort(CompareByOrgNo);
      if (sortedAnnualReportSendListRows.Count == 0) {
        if (CheckListGrid.CheckListDataGrid.SelectedItems.Count > 1) {
          Message.Error("De markerade kunderna saknar årsredovisningar klara för inlämning.");
        } else {
          Message.Error("Den markerade kunden saknar årsredovisning klar för inlämning.");
        }
        return false;
      }
    }

    using (new WPFUtil.Cursor.WaitCursor()) {
      new ProgressDialog(new WPFUtil.CommonDialogs.ProgressWorkerDelegate(HandleAnnualReportCheck), WPFUtil.CommonDialogs.ProgressDialog.ThreadingType.LongWindowDispatcher).ShowDialog(this);
    }

    // CheckXBRLFilesForCustomer appends a line to the OK log after every service check, even with
    // no warnings, so the summary appears whenever any customer reached that step.
    if (logMessageString.Length > 0 || logMessageStringOK.Length > 0) {
      LogMessage logMessage = new LogMessage() { Header = "Inlämningskontrollen har upptäckt följande" };

      // E.g. 5 rows checked with 3 approved shows 5, 3 and 2.
      logMessage.Append(String.Format("Kontrollerade kunder: {0}\nKlara att skicka: {1}\nEj godkända: {2}\n\n", noOfCheckedCustomers
        , noOfOkForAnnualReportSendCustomers, noOfCheckedCustomers - noOfOkForAnnualReportSendCustomers));

      if (logMessageString.Length > 0) {
        logMessage.Append("Ej godkända kunder:\n\n" + logMessageString?.ToString());
      }
      if (logMessageStringOK.Length > 0) {
        logMessage.Append("Godkända kunder med anmärkning:\n\n" + logMessageStringOK?.ToString() + "\n\n");
      }
      LogMessageDialog logMessageDialog = new LogMessageDialog(logMessage);
      if (noOfOkForAnnualReportSendCustomers > 0) {
        logMessageDialog.AllowContinueShort = true;
      }

      logMessageDialog.Title = "Inlämningskontroll";
      logMessageDialog.ExtraInfo = "Ej godkända kunder kommer inte att skickas till Bolagsverket.";
      // Any other result means nothing is sent.
      return logMessageDialog.ShowDialog(this) == WPFUtil.Enums.DialogResult.Continue;
    }

    return true;
  }

  public static int CompareByOrgNo(CheckListRow o1, CheckListRow o2)
  {
    int res;
    // When IsAnyObjectNullComparer reports a null, the result it set is returned unchanged;
    // otherwise rows order by org no, then customer no, which HandleAnnualReportCheck relies on to
    // find duplicates.
    if (!ObjectHelper.IsAnyObjectNullComparer(o1, o2, out res)) { // Neither is null.
      res = o1.Customer.OrgNo.CompareTo(o2.Customer.OrgNo);
      if (res == 0) { // Personnr/Org.nr är lika, sortera på kundnr
        res = o1.Customer.CustomerNo.CompareTo(o2.Customer.CustomerNo);
      }
    }
    return res;
  }

  public static int CompareByReadyExportedAndFiled(CheckListRow o1, CheckListRow o2)
  {
    int res;
    if (!ObjectHelper.IsAnyObjectNullComparer(o1, o2, out res)) { // Neither is null.
      // Orders the grid after each load by CompareValue4, then CompareValue5, then CompareValue6.
      res = o1.CompareValue4.CompareTo(o2.CompareValue4);
      if (res == 0) { // Sortera på Exported
        res = o1.CompareValue5.CompareTo(o2.CompareValue5);
        if (res == 0) { // Sortera på Filed
          res = o1.CompareValue6.CompareTo(o2.CompareValue6);
        }
      }
    }
    return res;
  }

  private bool IsOrgNoPersonalNoSamordningsNoCorrect(string orgNo)
  {
    // Delegates to the IsOrgNo string extension.
    return orgNo.IsOrgNo();
  }

  /// <summary>
  /// Analyserar responsen från tjänsten.
  /// </summary>
  /// <param name="response"></param>
  /// <param name="callType"></param>
  /// <param name="customer"></param>
  /// <param name="logStringOK"></param>
  private void HandleAnnualReportServiceResponse(AnnualReportServiceResponse response, String callType, Customer customer, StringBuilder logStringOK)
  {
    string messageTechnical = String.Empty;
    string messageError = String.Empty;
    string messageBlocked = String.Empty;
    string messageInformation = String.Empty;
    // Sorts the service messages into technical errors, errors, refusals and information, then
    // writes grouped sections. All but information go to the shared error log; information goes to
    // the caller's logStringOK as warnings.
    foreach(Bolagsverket.AnnualReportService.Message message in response.Messages) {
      string text = String.Empty;
      switch(message.Type) {
        case Classification.TechnicalError: {
            // Every technical error is traced with its code, but user text is built only for the
            // first one.
            if (messageTechnical.IsEmpty()) {
              text = String.Format("Fel i {0}.", message.InstanceDocumentType);
            }
            Util.Diagnostics.Trace.Write(String.Format("Tekniskt fel för {0} ({1}). Felkod: {2} Felmeddelande: {3}", customer.DisplayCustomerNoAndName, message.InstanceDocumentType, message.ErrorCode, message.Text));
            messageTechnical = messageTechnical.AppendToResult(text, "\n");
            break;
          }
        case Classification.Error: {
            // When the whole response is Blocked, error texts go only to the trace, and the user
            // sees the generic refusal section below.
            if (response.Status != AnnualReportServiceResponse.ResponseStatusEnum.Blocked) {
              text = String.Format("{0} ({1})", message.Text, message.InstanceDocumentType);
              messageError = messageError.AppendToResult(text, "\n");
            } else {
              Util.Diagnostics.Trace.Write(String.Format("{0} av årsredovisningen för {1} nekades.\n{2}", callType, customer.DisplayCustomerNoAndName,message.Text));
              messageBlocked = " ";
            }
            break;
          }
        case Classification.Information: {
            text = String.Format("{0} ({1})", message.Text, message.InstanceDocumentType);
            messageInformation = messageInformation.AppendToResult(text, "\n");
            break;
          }
        default: {
            break;
          }
      }
    }
    // A Blocked response with no messages still produces a refusal entry and a trace line.
    if (response.Status == AnnualReportServiceResponse.ResponseStatusEnum.Blocked && response.Messages.Count() == 0) {
      Util.Diagnostics.Trace.Write(String.Format("{0} av årsredovisningen för {1} nekades.", callType, customer.DisplayCustomerNoAndName));
      logMessageString.AppendLine(String.Format("{0} av årsredovisningen för {1} nekades.\nVänligen kontakta Ralverel supportavdelning för ytterligare information.", callType, customer.DisplayCustomerNoAndName));
    }
    if (!messageTechnical.IsEmpty()) {
      logMessageString.AppendLine(String.Format("Tekniskt fel för {0}:", customer.DisplayCustomerNoAndName));
      logMessageString.AppendLine(messageTechnical);
      logMessageString.AppendLine("Vänligen kontakta Ralverel supportavdelning.");
    }
    if (!messageError.IsEmpty()) {
      logMessageString.AppendLine(String.Format("Fel för {0}:", customer.DisplayCustomerNoAndName));
      logMessageString.AppendLine(messageError);
      logMessageString.AppendLine("Åtgärda problemen i Galbemex Bokslut och generera nya årsredovisningsfiler.");
    }
    if (!messageBlocked.IsEmpty()) {
      logMessageString.AppendLine(String.Format("{0} av årsredovisningen nekades för {1}.", callType, customer.DisplayCustomerNoAndName));
      logMessageString.AppendLine(messageBlocked);
      logMessageString.AppendLine("Vänligen kontakta Ralverel supportavdelning för ytterligare information.");
    }
    if (!messageInformation.IsEmpty()) {
      logStringOK.AppendLine(String.Format("Varningar för {0}:", customer.DisplayCustomerNoAndName));
      logStringOK.AppendLine(messageInformation);
    }
  }

  private class XBRLFiles : IEnumerable
  {
    List<string> paths;
    public XBRLFiles(Customer customer)
    {
      // The three documents lie under the application's base folder, then XBRL, then the fiscal
      // year end as an ISO date. The list order must match InstanceDocumentTypeEnum, since GetPath
      // indexes by the enum value: SubmissionInformation 0, AuditReport 1, AnnualReport 2.
      var xbrlpath = GetXBRLPath(customer);
      paths = new List<string>() {
        Path.Combine(xbrlpath, "Deltagarinformation.xbrl"),
        Path.Combine(xbrlpath, "Revisionsberättelse.xbrl"),
        Path.Combine(xbrlpath, "Årsredovisning.xbrl")
      };
    }

    public String GetPath(InstanceDocumentTypeEnum instanceDocumentType)
    {
      return paths[(int)instanceDocumentType];
    }

    private static String GetXBRLPath(Customer customer)
    {
      // Reads CurrentFiscalYearEndDate.Value, which throws when no date is set;
      // CheckXBRLFilesForCustomer tests HasValue before constructing XBRLFiles.
      return Path.Combine(Path.Combine(App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customer.CustomerNo, ApplEnum.Bokslut),
        "XBRL"), customer.CurrentFiscalYearEndDate.Value.ToStringISODate());
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return paths.GetEnumerator();
    }

    public enum InstanceDocumentTypeEnum
    {
      SubmissionInformation,
      AuditReport,
      AnnualReport
    }

  }

  private bool CheckXBRLFilesForCustomer(Customer customer)
  {
    // Approves only if the fiscal year end is set, all three files exist and the service check is
    // neither ErrorsExist nor Blocked. The first missing file ends the test with a message naming
    // it; a communication failure is logged and counts as not approved.
    bool ok = false;
    if (!customer.CurrentFiscalYearEndDate.HasValue) {
      logMessageString.Append(String.Format("{0} saknar bokslutsdatum.\n", customer.DisplayCustomerNoAndName));
      return ok;
    }

    IEnumerable xbrlFiles = new XBRLFiles(customer);

    foreach (string xbrlFile in xbrlFiles)
    {
      if (!File.Exists(xbrlFile)) {
        logMessageString.Append(String.Format("{0} med bokslutsdatum {1} saknar filen {2}\n", customer.DisplayCustomerNoAndName
                              , customer.CurrentFiscalYearEndDate.Value.ToShortDateString(), Path.GetFileName(xbrlFile)));
        return ok;
      }
    }

    try {
      AnnualReportServiceResponse response = CallAnnualReportService(AnnualReportServiceEnum.Check, customer);
      ok = response.Status != AnnualReportServiceResponse.ResponseStatusEnum.ErrorsExist && response.Status != AnnualReportServiceResponse.ResponseStatusEnum.Blocked;
      StringBuilder logStringOK = new StringBuilder();
      HandleAnnualReportServiceResponse(response, "Kontroll", customer, logStringOK);
      // This customer's warnings, possibly empty, go to the shared OK log.
      logMessageStringOK.AppendLine(logStringOK.ToString());
    }
    catch (Exception e) {
      Util.Diagnostics.Trace.ExceptionWrite("CheckXBRLFilesForCustomer", e);
      logMessageString.AppendLine(String.Format("Det gick inte att kontrollera årsredovisningen för {0} på grund av problem med kommunikationen med Bolagsverket. Vänligen försök igen lite senare. Om problemen kvarstår, kontakta Ralverel supportavdelning.", customer.DisplayCustomerNoAndName));
      return ok;
    }
    return ok;
  }

  private bool CreatePDF(Customer customer)
  {
    // Unless the status is ErrorsExist or Blocked, each PDF returned is saved to the PDF
    // Bolagsverket folder under the user's documents, replacing a file of the same name. It
    // returns true then, even if no PDF bytes came back.
    AnnualReportServiceResponse response = CallAnnualReportService(AnnualReportServiceEnum.CreatePDF, customer);
    StringBuilder logStringOK = new StringBuilder();
    HandleAnnualReportServiceResponse(response, "Generering av PDF-presentation", customer, logStringOK);
    if (response.Status != AnnualReportServiceResponse.ResponseStatusEnum.ErrorsExist &&
      response.Status != AnnualReportServiceResponse.ResponseStatusEnum.Blocked) {
      logMessageStringOK.AppendLine(customer.DisplayCustomerNoAndName);
      if (logStringOK.Length != 0) { logMessageStringOK.AppendLine(logStringOK.ToString()); }
      String path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PDF Bolagsverket");
      // The folder is created on first use.
      Util.IO.DirectoryUtil.CreateDirectoryIfNotExists(path);
      if (response.AnnualReportPDF != null) { File.WriteAllBytes(Path.Combine(path, String.Format("Årsredovisning {0}.pdf", customer.DisplayCustomerNoAndName)), response.AnnualReportPDF); }
      if (response.AuditReportPDF != null) { File.WriteAllBytes(Path.Combine(path, String.Format("Revisionsberättelse {0}.pdf", customer.DisplayCustomerNoAndName)), response.AuditReportPDF); }
      if (response.SubmissionInformationPDF != null) { File.WriteAllBytes(Path.Combine(path, String.Format("Deltagarinformation {0}.pdf", customer.DisplayCustomerNoAndName)), response.SubmissionInformationPDF); }
      return true;
    }
    return false;
  }

  /// <summary>
  /// Returnerar user agent för felrapportering
  /// </summary>
  /// <returns>user agent</returns>
  private string GetUserAgent()
  {
    // Product name and version of the entry assembly, sent as the caller info's user agent.
    return Util.Assembly.AssemblyInfo.EntryAssemblyProduct + " " + Util.Assembly.AssemblyInfo.EntryAssemblyVersion;
  }

  private TimeSpan GetConfigurableTimeSpan(string configKey, string defaultTimeSpan)
  {
    // An empty setting falls back to the default text. A value that doesn't parse leaves
    // TryParse's out value at zero, so it gives a zero timeout rather than the default.
    string configValue = ConfigurationManager.AppSettings[configKey];
    if (configValue.IsEmpty()) { configValue = defaultTimeSpan; }
    TimeSpan timeSpan = new TimeSpan();
    TimeSpan.TryParse(configValue, out timeSpan);
    return timeSpan;
  }

  private int GetConfigurableSize(string configKey, int defaultSize)
  {
    string configValue = ConfigurationManager.AppSettings[configKey];
    int size;
    // An empty or non-integer setting gives the default; any integer that parses, zero or negative
    // included, is returned as is.
    if (configValue.IsEmpty() || !int.TryParse(configValue, out size)) {
      return defaultSize;
    }
    return size;
  }

  private BasicHttpBinding GetHttpBinding(bool useSSL, string name, string configKeyPrefix)
  {
    // Builds a UTF-8 text binding with buffered transfer and the default proxy. Each timeout and
    // limit can be overridden in appSettings by the prefix plus the property name, e.g. prefix +
    // SendTimeout.
    BasicHttpBinding httpBinding = new BasicHttpBinding();
    httpBinding.Name = name;
    httpBinding.AllowCookies = false;
    httpBinding.BypassProxyOnLocal = false;
    httpBinding.MessageEncoding = WSMessageEncoding.Text;
    httpBinding.TextEncoding = System.Text.Encoding.UTF8;
    httpBinding.TransferMode = TransferMode.Buffered;
    httpBinding.UseDefaultWebProxy = true;

    // Defaults are one minute to open and close, ten to receive and five to send.
    httpBinding.CloseTimeout = GetConfigurableTimeSpan(configKeyPrefix + "CloseTimeout", "00:01:00");
    httpBinding.OpenTimeout = GetConfigurableTimeSpan(configKeyPrefix + "OpenTimeout", "00:01:00");
    httpBinding.ReceiveTimeout = GetConfigurableTimeSpan(configKeyPrefix + "ReceiveTimeout", "00:10:00");
    httpBinding.SendTimeout = GetConfigurableTimeSpan(configKeyPrefix + "SendTimeout", "00:05:00");

    // 10485760 is 10 × 1024 × 1024 bytes, the same default as MaxReceivedMessageSize; in buffered
    // mode WCF needs the two equal, so override both together.
    httpBinding.MaxBufferSize = GetConfigurableSize(configKeyPrefix + "MaxBufferSize", 10485760);
    // 524288 bytes is 512 KiB.
    httpBinding.MaxBufferPoolSize = GetConfigurableSize(configKeyPrefix + "MaxBufferPoolSize", 524288);
    httpBinding.MaxReceivedMessageSize = GetConfigurableSize(configKeyPrefix + "MaxReceivedMessageSize", 10485760);

    // Reader limits for parsing replies, each overridable like the sizes above.
    XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();
    readerQuotas.MaxDepth = GetConfigurableSize(configKeyPrefix + "MaxDepth", 32);
    readerQuotas.MaxStringContentLength = GetConfigurableSize(configKeyPrefix + "MaxStringContentLength", 8192);
    readerQuotas.MaxArrayLength = GetConfigurableSize(configKeyPrefix + "MaxArrayLength", 10485760);
    readerQuotas.MaxBytesPerRead = GetConfigurableSize(configKeyPrefix + "MaxBytesPerRead", 4096);
    readerQuotas.MaxNameTableCharCount = GetConfigurableSize(configKeyPrefix + "MaxNameTableCharCount", 16384);
    httpBinding.ReaderQuotas = readerQuotas;

    // An https address gets transport security without a client certificate; plain http gets none,
    // with extended protection set to Never.
    if (useSSL) {
      httpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
      httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
      httpBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;

      httpBinding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.Certificate;
      httpBinding.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;
    } else {
      httpBinding.Security.Mode = BasicHttpSecurityMode.None;
      httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
      httpBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.None;
      System.Security.Authentication.ExtendedProtection.ExtendedProtectionPolicy policy = new System.Security.Authentication.ExtendedProtection.ExtendedProtectionPolicy(System.Security.Authentication.ExtendedProtection.PolicyEnforcement.Never);
      httpBinding.Security.Transport.ExtendedProtectionPolicy = policy;
      httpBinding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.UserName;
      httpBinding.Security.Message.AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default;
    }
    return httpBinding;
  }

  private enum AnnualReportServiceEnum
  {
    Check,
    CreatePDF,
    Submit
  }

  // The filing service's address (Bolagsverket's annual-report service behind the online portal)
  // and the prefix of its binding settings in Bureau.exe.config, e.g.
  // "MiriVia.AnnualReportServiceSendTimeout".
  private const string AnnualReportServiceConfigKeyPrefix = "MiriVia.AnnualReportService";
  private const string AnnualReportServiceAddressConfigKey = AnnualReportServiceConfigKeyPrefix + "Address";

  /// <summary>
  /// Calls the annual-report service for the customer's three XBRL documents. Throws when the
  /// address is missing or the service can't be reached; the callers report that as a
  /// communication error.
  /// </summary>
  private AnnualReportServiceResponse CallAnnualReportService(AnnualReportServiceEnum service, Customer customer)
  {
    string address = ConfigurationManager.AppSettings[AnnualReportServiceAddressConfigKey];
    if (address.IsEmpty()) {
      throw new ConfigurationErrorsException(String.Format("The setting {0} (the annual-report service's address) is missing.", AnnualReportServiceAddressConfigKey));
    }
    // Throws when the bureau isn't connected to the online services.
    Guid bureauReference = App.CurrentSession.Bureau.OnlineBureauGuid.Value;

    // The check has found the three documents on disk; a document gone since then throws here.
    XBRLFiles xbrlFiles = new XBRLFiles(customer);
    string submissionInformation = File.ReadAllText(xbrlFiles.GetPath(XBRLFiles.InstanceDocumentTypeEnum.SubmissionInformation));
    string auditReport = File.ReadAllText(xbrlFiles.GetPath(XBRLFiles.InstanceDocumentTypeEnum.AuditReport));
    string annualReport = File.ReadAllText(xbrlFiles.GetPath(XBRLFiles.InstanceDocumentTypeEnum.AnnualReport));

    Uri uri = new Uri(address);
    // Only the scheme of the configured address decides whether transport security is used.
    bool useSSL = uri.Scheme == Uri.UriSchemeHttps;
    AnnualReportServiceCallerInfo callerInfo = new AnnualReportServiceCallerInfo()
    {
      UserAgent = GetUserAgent(),
      Culture = System.Globalization.CultureInfo.CurrentUICulture.Name
    };

    // A new client for every call, closed or aborted in finally even when the call throws.
    AnnualReportServiceClient client = new AnnualReportServiceClient(
      GetHttpBinding(useSSL, "BasicHttpBinding_IAnnualReportService", AnnualReportServiceConfigKeyPrefix), new EndpointAddress(uri));
    try {
      switch (service) {
        case AnnualReportServiceEnum.Check:
          return client.CheckAnnualReport(callerInfo, bureauReference, customer.CustomerNo, annualReport, auditReport, submissionInformation);
        case AnnualReportServiceEnum.CreatePDF:
          return client.CreatePDFPresentation(callerInfo, bureauReference, customer.CustomerNo, annualReport, auditReport, submissionInformation);
        case AnnualReportServiceEnum.Submit:
          // checkFirst: the service checks again and submits nothing that fails.
          return client.SubmitAnnualReport(callerInfo, bureauReference, customer.CustomerNo, annualReport, auditReport, submissionInformation, true);
        default:
          throw new ArgumentOutOfRangeException("service", service, null);
      }
    }
    finally {
      // A faulted channel can't be closed, only aborted.
      if (client.State == CommunicationState.Faulted) {
        client.Abort();
      } else {
        client.Close();
      }
    }
  }

  private void OpenDirectory(string sruFilePath)
  {
    try {
      // Opens the folder in Explorer; a failure is alerted and shown to the user rather than
      // thrown.
      Process.Start(new ProcessStartInfo() { FileName = "explorer.exe", Arguments = sruFilePath });
    }
    catch (Exception exception) {
      Util.Diagnostics.Debug.ExceptionAlert(exception);
      Message.Error("Fel vid öppning av utforskaren.");
    }
  }

  private void UpdateBureauAnnualReportSendDate(Customer customer, DateTime DateTimestamp)
  {
    // Records the submission as an Exported checkpoint for the fiscal year end, then removes any
    // Submitted checkpoint for that period. Database failures show a message and exceptions are
    // only alerted, so the send loop continues either way.
    Guid id = new Guid();
    try {
      DateTime date = customer.CurrentFiscalYearEndDate.Value;
      // Period is the year end as yyyymmdd: year Y, month 12, day 31 gives (Y × 100 + 12) × 100 +
      // 31, i.e. Y1231.
      CheckPoint checkPoint = new CheckPoint()
      {
        ActivityId = Activity.AnnualAccountingExported,
        CustomerId = customer.CustomerId,
        Period = (date.Year * 100 + date.Month) * 100 + date.Day,
        SignedDate = DateTimestamp,
        ProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId,
        Active = true
      };

      var response = App.BureauServerAPI.CheckPoints.Insert(checkPoint, out id);
      if (!response.IsOK) {
        Message.Error("Fel uppstod i databasen och datum kunde inte uppdateras.");
        return;
      } else {
        // Submitted is deleted only after the Exported insert succeeded.
        var response2 =
          App.BureauServerAPI.CheckPoints.DeleteCheckPointByCustomerActivityAndPeriod(checkPoint.CustomerId.Value, Activity.AnnualAccountingSubmitted, checkPoint.Period);
        if (!response2.IsOK) {
          Message.Error("Fel uppstod i databasen och vissa värden kunde inte uppdateras.");
          return;
        }
      }
    }
    catch (Exception exception) {
      Util.Diagnostics.Debug.ExceptionAlert(exception);
    }
  }

  #endregion PSK-Client



  #region btnCancelAnnualReportSend

  private void btnCancelAnnualReportSend_Click(object sender, RoutedEventArgs e)
  {
    // Only users with the CancelAnnualReportSend authority may open the undo dialog.
    if (!App.HasAuthority(BureauServer.ServerBLL.AuthorityItemEnum.CancelAnnualReportSend)) {
      Message.Error("Endast kund- och byråadministratörer har behörighet att ångra sändning.");
      return;
    }

    // The dialog covers the chosen period's range; data reloads only when it closes with OK.
    if (new SendCancelDialog(SendCancelDialog.SendTypeEnum.AnnualReport, selectedPeriod.Date, selectedPeriod.ToDate).ShowDialog(Application.Current.MainWindow) == WPFUtil.Enums.DialogResult.OK) {
      InitAnnualReportSendData();
    }
  }

  #endregion btnCancelAnnualReportSend

  private void ExpandSelection(object sender, RoutedEventArgs e)
  {
    // While expanded, the summary label is emptied and the panel hidden.
    SelectionText.Content = string.Empty;
    ShowSelectionText();
  }

  private void CollapseSelection(object sender, RoutedEventArgs e)
  {
    SelectionText.Content = GetSelectionText();
    ShowSelectionText();
  }

  private void ShowSelectionText()
  {
    // Visible only when the selection is in use and the expander is collapsed.
    bool show = UserSelection.UseSelection && !selectionExpander.IsExpanded;
    SelectionUsedPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
  }

  private void SelectionImage_Click(object sender, MouseButtonEventArgs e)
  {
    selectionExpander.IsExpanded = true;
  }

  private string GetSelectionText()
  {
    return UserSelection.SelectionText;
  }

  #region User selection

  /// <summary>
  /// Filter state bound to the selection panel and date picker; UserSelection just returns this
  /// instance.
  /// </summary>
  AnnualReportSendSelection AnnualReportSendSelection = new AnnualReportSendSelection();

  private AnnualReportSendSelection UserSelection {
    get {
      return AnnualReportSendSelection;
    }
  }

  private void btnResetSelection_Click(object sender, RoutedEventArgs e)
  {
    // Clears the picker first, then resets the selection, reloads and rebuilds the header.
    datePickerAccountingDate.SelectedDate = null;
    UserSelection.ResetSelection();
    UpdateUserSelection();
    UpDateExpanderHeaderText();
  }

  private void UpdateUserSelection()
  {
    // Every selection change reloads the rows.
    LoadCheckListData();
  }

  private void UpDateExpanderHeaderText()
  {
    selectionExpander.Header = UserSelection.GetExpanderHeaderText();
  }

  /// <summary>
  ///  Anger att urvalet ska användas.
  /// </summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private void IncomeTaxSendSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Nothing runs while IsSelectionLockedForUpdate reports true, and the lock set here stops its
    // own changes from re-entering. A change to any property other than the radio turns the
    // selection on, and a ProgramUser change also updates the role combo. Exceptions inside are
    // swallowed; finally unlocks, reloads and refreshes the header.
    if (!UserSelection.IsSelectionLockedForUpdate()) {
      try {
        UserSelection.LockSelectionUpdate = true;
        if (!UserSelection.UseSelection && !e.PropertyName.Equals("UseSelectionRB")) {
          UserSelection.UseSelectionRB = BureauServer.Selections.SelectionBase.RBUseSelection.UseSelection;
        }
        if (e.PropertyName.Equals("ProgramUser")) {
          HandleProgramUserRole();
        }
      }
      catch {
      }
      finally {
        UserSelection.LockSelectionUpdate = false;
        UpdateUserSelection();
        UpDateExpanderHeaderText();
      }
    }
  }
  #endregion User selection

  private void HandleProgramUserRole()
  {
    // The role combo is enabled only once a user is chosen, with a hint tooltip otherwise.
    if (UserSelection.ProgramUserIsSelected()) {
      ProgramUserRoleCombo.IsEnabled = true;
      ProgramUserRoleCombo.ToolTip = null;
    } else {
      ProgramUserRoleCombo.IsEnabled = false;
      ProgramUserRoleCombo.ToolTip = "Du måste först göra ett val i fältet \"Medarbetare\" innan du gör ditt val i fältet för \"Roll\"";
    }
  }

  #region Datepicker
  private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
  {
    DatePicker sndr = sender as DatePicker;
    DateTime? parsedDate = null;
    // On leaving the field, text is normalised to the short date format; a parse giving no date
    // empties it, and text that fails to parse stays as typed.
    if (sndr != null && StringExtension.TryParseDateTime(sndr.Text, ref parsedDate)) {
      if (parsedDate.HasValue) {
        sndr.Text = parsedDate.Value.ToShortDateString();
      } else {
        sndr.Text = String.Empty;
      }
    }
  }
  private void datePicker_PreviewKeyDown(object sender, KeyEventArgs e)
  {
    DatePicker sndr = sender as DatePicker;
    if (sndr != null && !e.Handled) {
      // Return, Space and Escape normalise the text the same way and close the drop-down.
      if (e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Escape) {
        DateTime? parsedDate = null;
        if (StringExtension.TryParseDateTime(sndr.Text, ref parsedDate)) {
          if (parsedDate.HasValue) {
            sndr.Text = parsedDate.Value.ToString("d"); // Short date.
          } else {
            sndr.Text = String.Empty;
          }
        }
        sndr.IsDropDownOpen = false;
      }
    }
  }

  private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
  {
    // Passes the change through the helper's query, change and recalc steps in that order.
    pLRecalcableHelper.PLQueryChange_Fix(sender, e);
    pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
    pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
  }

  #endregion Datepicker

  public override void PLRecalc(object sender, EventArgs e)
  {
    base.PLRecalc(sender, e);

    // Only the accounting date picker feeds the selection; clearing it clears the date filter.
    if (sender == datePickerAccountingDate) {
      if (datePickerAccountingDate.SelectedDate.HasValue) {
        UserSelection.AccountingDate = datePickerAccountingDate.SelectedDate.Value;
      } else {
        UserSelection.AccountingDate = null;
      }
    }
  }

  #region Required overrides

  public override void Closing()
  {
    // Stores the selection so the constructor's LoadSelection restores it next time.
    UserSelection.Store(App.ProgramUserAppSettings);
  }

  #endregion Required overrides

  // Metod för att uppdatera statuslistan.
  private void Refresh()
  {
    // Locks selection updates while the user combo is reinitialised so those changes don't trigger
    // a reload through IncomeTaxSendSelection_PropertyChanged. The earlier lock state is restored
    // rather than false, so a caller's lock stays; the data reloads once, explicitly.
    Boolean saveLock = UserSelection.IsSelectionLockedForUpdate();
    try {
      UserSelection.LockSelectionUpdate = true;
      InitProgramUser();
      SelectionText.Content = GetSelectionText();
      InitAnnualReportSendData();
    }
    finally {
      UserSelection.LockSelectionUpdate = saveLock;
    }
    HandleProgramUserRole();
  }

  private void HandleBrowseRecordExecuted(object sender, ExecutedRoutedEventArgs e)
  {
    int newDataGridIndex;
    if (BrowseSupport(e.Command, out newDataGridIndex)) {
      DataGrid grid = CheckListGrid.CheckListDataGrid;
      if (grid == null) {
        return;
      }
      // Moves the selection and the current cell to the index BrowseSupport computed.
      grid.SelectedIndex = newDataGridIndex;
      grid.SyncCurrentGridCell();
      e.Handled = true;
    }
  }

  private void HandleBrowseRecordCanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    int newDataGridIndex;
    e.CanExecute = BrowseSupport(e.Command, out newDataGridIndex);
  }

  private bool BrowseSupport(ICommand command, out int newDataGridIndex)
  {
    // Returns true only if the target index lies within the rows and differs from the current one.
    // E.g. with row 0 selected, Previous gives -1 and First gives 0, both false; with no selection
    // (-1), Next gives 0 and is allowed.
    newDataGridIndex = -1;
    DataGrid grid = CheckListGrid.CheckListDataGrid;
    if (grid == null) {
      newDataGridIndex = -1;
      return false;
    }
    int dataGridIndex = grid.SelectedIndex;
    newDataGridIndex = dataGridIndex;

    var cmd = command as CustomRoutedUICommand;
    if (cmd != null) {
      switch (cmd.CommandId) {
        case CustomCommands.CommandId.FirstRecord: {
            newDataGridIndex = 0;
            break;
          }
        case CustomCommands.CommandId.PreviousRecord: {
            newDataGridIndex--;
            break;
          }
        case CustomCommands.CommandId.NextRecord: {
            newDataGridIndex++;
            break;
          }
        case CustomCommands.CommandId.LastRecord: {
            newDataGridIndex = CheckListGrid.CheckListMatrix.CheckListRows.Count - 1;
            break;
          }
      }
    }

    if (newDataGridIndex >= 0 && newDataGridIndex < CheckListGrid.CheckListMatrix.CheckListRows.Count && newDataGridIndex != dataGridIndex) {
      return true;
    }
    return false;
  }

  protected virtual void HandleRefreshExecuted(object sender, ExecutedRoutedEventArgs e)
  {
    Refresh();
  }

  protected virtual void HandleRefreshCanExecute(object sender, CanExecuteRoutedEventArgs e)
  {
    e.CanExecute = true;
  }

  #region sorting

  /// <summary>
  /// Sort the list
  /// </summary>
  public override void SortList()
  {
    if (CheckListGrid.CheckListDataGrid.Items != null && CheckListGrid.CheckListDataGrid.Items.SortDescriptions != null) {
      // Reapplies the grid's current sort through its Sort method, passing a copy of the sort
      // descriptions.
      SortDescriptionCollection sortDescriptions = new SortDescriptionCollection();
      foreach (SortDescription sortDescription in CheckListGrid.CheckListDataGrid.Items.SortDescriptions) {
        sortDescriptions.Add(sortDescription);
      }
      CheckListGrid.CheckListDataGrid.Sort(sortDescriptions, CheckListGrid);
    }
  }

  /// <summary>
  /// Refresh the view
  /// </summary>
  public override void RefreshView()
  {
    // Refreshing the view here means re-sorting.
    SortList();
  }

  #endregion sorting

  #region AnnualReportSendMuc

  public void AnnualReportSendMuc_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Only a GroupCustomers change matters; it updates which grid columns are shown.
    if (e.PropertyName.Equals("GroupCustomers")) {
      CheckListGrid.HandleColumnVisibility();
    }
  }

  // Static property and event handling. Needed to handle changes to group checklist

  private static event PropertyChangedEventHandler ARSM_Static_PropertyChanged;

  private static void ARSM_Static_OnPropertyChanged(string propertyName)
  {
    if (ARSM_Static_PropertyChanged != null) {
      // Raised with a null sender; every instance that subscribed in its constructor handles it.
      ARSM_Static_PropertyChanged(null, new PropertyChangedEventArgs(propertyName));
    }
  }

  #endregion AnnualReportSendMuc
}

}
