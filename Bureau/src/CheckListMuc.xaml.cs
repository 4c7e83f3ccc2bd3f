/*
 * Runs a list-and-detail screen for checklists: the upper list picks a checklist and the lower
 * form shows its rows for each customer in a grid. The constructor creates one PLCheckList
 * presentation layer and hands it to both the list and the form sub-controls, so a selection made
 * in one is seen by the other. Both also subscribe to its PropertyChanged. Commands cover
 * printing, Excel export, sending messages to the customers in the grid, grouping, opening a
 * pop-up editor for new, copied or edited checklists, and deleting. A private static event passes
 * the "GroupCustomers" change to every open instance, so each one updates its grid columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using Bureau.BureauUtil;
using Bureau.Dialogs;
using Bureau.KlientDLL;
using BureauServer;
using BureauServer.BusinessObjects;
using Microsoft.Win32;
using Util;
using Util.DataClasses;
using WPFUtil;
using WPFUtil.Command;
using WPFUtil.Controls;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Events;
using WPFUtil.MucSupport;
using WPFUtil.PLRecalcableSupport;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Text;
using WPFUtil.Cursor;
using System.Collections;
using WPFUtil.Message;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.DataGridColumnUtil;
using Util.Diagnostics;

namespace Bureau
{
  /// <summary>
  /// Interaction logic for CheckListMuc.xaml
  /// </summary>
  public partial class CheckListMuc : ListFormMucBase
  {
    /// <summary>
    /// Typed views of the base-class fields pLBase, sucList and sucForm. They cast to the concrete
    /// types the constructor assigns and return null until it has run.
    /// </summary>
    private PLCheckList plCheckList
    {
      get { return (PLCheckList) pLBase; }
    }

    private CheckListListSuc listSuc
    {
      get { return (CheckListListSuc) sucList; }
    }

    private CheckListFormSuc formSuc
    {
      get { return (CheckListFormSuc) sucForm; }
    }

    #region ListFormMucBase stuff


    /// <summary>
    /// The overrides in this region give the base class the XAML elements it lays out and the
    /// per-user settings that set the split between the list pane and the form pane.
    /// </summary>
    protected override Grid GetGridSucXamlObject()
    {
      return contentControlGrid;
    }

    protected override ContentControl GetListSucXamlObject()
    {
      return listContentControl;
    }

    protected override ContentControl GetFormSucXamlObject()
    {
      return formContentControl;
    }

    protected override RadioButton GetListAndFormRBXamlObject()
    {
      return ListAndFormRB;
    }

    protected override RadioButton GetListOnlyRBXamlObject()
    {
      return ListOnlyRB;
    }

    protected override RadioButton GetFormOnlyRBXamlObject()
    {
      return FormOnlyRB;
    }

    /// <summary>
    /// A star-sized row height read from local settings; Closing writes the current heights back,
    /// so the split is restored the next time the screen is created.
    /// </summary>
    protected override GridLength GetListFormRatioList()
    {
      return new GridLength(((App) Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioCheckListList, GridUnitType.Star);
    }

    protected override GridLength GetListFormRatioForm()
    {
      return new GridLength(((App)Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioCheckListForm, GridUnitType.Star);
    }

    /// <summary>
    /// Stores the chosen pane mode; the constructor passes the stored value to ShowSucContent, so
    /// the same mode comes back next time.
    /// </summary>
    protected override void SetLastListFormMode(ChangeContent cc)
    {
      ((App)Application.Current).LocalSettings.UserInterfaceSettings.LastListFormModeCheckList = cc;
    }

    protected override DBFieldComboDialog GetMucSearchCombo()
    {
      return mucSearchCombo;
    }


    #endregion ListFormMucBase stuff

    public CheckListMuc() 
    {
      var ptsm = Trace.PerformanceTestStart("CheckListMuc()");
      var ptsmInit = Trace.PerformanceTestStart("CheckListMuc() InitializeComponent()");
      #region Init

      try 
      {
        InitializeComponent();

        // When the application is not running, construction stops after the visual tree is built,
        // and the presentation layer, sub-controls and handlers stay unset.
        if (!App.IsRunning) return;

      }
      catch (Exception ex) 
      {
        Debug.ExceptionAlert(ex);
        throw ex;
      }

      #endregion Init

      try
      {
        Trace.PerformanceTestStop(ptsmInit);

        _hotBarItemName = "Bevakningslista";

        pLBase = new PLCheckList();

        // The search combo uses CheckListId as its key and shows the single column CheckListName.
        SetUpSearchCombo("CheckListId", new List<ListFieldEntry>
        {
        new ListFieldEntry() { Hdr =  "Namn", Fld = "CheckListName" }
        });
        GetMucSearchCombo().ColumnUtil.InitHelper(new DataGridColumnUtilHelper());


        // Both sub-controls get the same PLCheckList instance, which is the shared state between
        // the list and the form.
        sucList = new CheckListListSuc(plCheckList);
        sucForm = new CheckListFormSuc(this, plCheckList);

        // While help ids are being generated, only the content is attached; no handlers are wired
        // and no saved layout is applied.
        if (HelpUtil.IsDuringGenerateHelpIdFile)
        {
          listContentControl.Content = sucList;
          formContentControl.Content = sucForm;
          return;
        }
        else
        {
          MucExecuteMucAction += ExecuteCommand;
          formSuc.SucExecuteMucAction += ExecuteCommand;
          listSuc.SucExecuteMucAction += ExecuteCommand;

          plCheckList.PropertyChanged += listSuc.HandlePLCheckList_PropertyChanged;
          plCheckList.PropertyChanged += formSuc.HandlePLCheckList_PropertyChanged;

          formSuc.CheckListGrid.SettingsLabel = ProgramUserAppSettings.GroupCheckListCustomersLabel;

          // Subscribes to the static event shared by all instances; the direct call then sets the
          // grouping column visibility once at start-up.
          CLM_Static_PropertyChanged += new PropertyChangedEventHandler(CheckListMuc_PropertyChanged);
          CheckListMuc_PropertyChanged(this, new PropertyChangedEventArgs("GroupCustomers"));
          ShowSucContent(((App) Application.Current).LocalSettings.UserInterfaceSettings.LastListFormModeCheckList);

        }
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
        throw ex;
      }

      Trace.PerformanceTestStop(ptsm);
    }

    /// <summary>
    /// If nothing else asked to activate a checklist and a last-used id is stored, that id is set
    /// for activation before the base Loaded handler runs, unless it is already selected. new Guid
    /// throws FormatException on a stored string that is not a valid Guid.
    /// </summary>
    private void CheckListMuc_Loaded(object sender, RoutedEventArgs e)
    {
      var ptsm = Trace.PerformanceTestStart("CheckListMuc_Loaded()");
      if (!App.IsRunning) return;
     
      if (ActivateMucInfo == null)
        if (App.ProgramUserAppSettings.LastUsedCheckList.Length > 0)
        {
          Guid uniqueId = new Guid(App.ProgramUserAppSettings.LastUsedCheckList);
          if (plCheckList.Selected == null || !plCheckList.Selected.CheckListId.Equals(uniqueId))
          {
            ActivateMucInfo = new ActivateMucInfo(uniqueId, null);
          }
        }
          
      ListFormMucBase_Loaded(sender, e);


      // The search combo columns are set up with the key "CLCD" only after the base load, and any
      // leftover text is cleared.
      GetMucSearchCombo().ColumnUtil.Init(GetMucSearchCombo(), "CLCD", null);
      GetMucSearchCombo().ClearText();

      Trace.PerformanceTestStop(ptsm);
    }

    #region Custom Commands
    /// <summary>
    /// Adds the four bindings specific to this screen, or removes them when add is false, and then
    /// lets the base class handle the common ones.
    /// </summary>
    public override void HandleCustomCommandBindings(bool add)
    {
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print, HandlePrintExecuted, HandlePrintCanExecute), add);
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.EditCheckLists, HandleEditCheckListExecuted, HandleEditCheckListCanExecute), add);
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.SendToGroup, HandleSendToGroupExecuted, HandleSendToGroupCanExecute), add);

      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.GroupList, ExecuteGroupList, CanExecuteGroupList), add);

      base.HandleCustomCommandBindings(add);
    }

    private void HandleSendToGroupCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Sending is enabled only while the form has a current row.
      e.CanExecute = plCheckList != null && formSuc != null && formSuc.GetCurrentRow() != null;
    }

    private void HandleSendToGroupExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      HandleSendToGroup();
    }

    private void HandleSendToGroup()
    {
      // Any unsaved changes go through QuerySave first; cancelling there stops the send before the
      // dialog opens.
      if (QuerySave().IsCanceled) return;
      var customers = formSuc.GetUniqueCustomerList();
      var dialog = new SendToGroupDialog(customers, SendToGroupDialog.TypeOfGroupEnum.Customer);
      if (dialog.ShowDialog(this) == DialogResult.Cancel) return;

      using (var wc = new WaitCursor())
      {
        var messageReceipients = new List<SendToGroupDialog.MessageRecipient>();
        // Recipients are collected into messageReceipients through the ref parameter: either for
        // the single customer on the current row or for each customer the user ticked in the
        // dialog. dialog.Send then runs once with the whole list.
        if (dialog.OnlySelectedRecord)
        {
          // The current row may be gone after the dialog closes; in that case the user is told and
          // nothing is sent.
          if (formSuc.GetCurrentRow() == null)
          {
            Message.Info("Ingen aktuell rad vald.");
            return;
          }
          Customer customer = formSuc.GetCurrentRow().Customer;
          if (customer == null)
            return;
          // The customer is reloaded from the server with its children. If the server returns
          // null, no recipients are added, but Send still runs with an empty list.
          customer = App.BureauServerAPI.Customers.GetWithChildren(customer.CustomerId);
          if (customer != null)
            CustomerMuc.GetCustomerSendToData(customer, dialog.SendTo, dialog.TypeOfMessage, ref messageReceipients);
        }
        else
        {
          foreach (Customer customer in dialog.SelectedObjects)
          {
            Customer customerWithChildren;
            // If SendTo casts to zero, only the customer itself is fetched; for any other value it
            // is fetched with its children. Customers the server does not return are skipped.
            if ((short)dialog.SendTo == 0)
              customerWithChildren = App.BureauServerAPI.Customers.Get(customer.CustomerId);
            else
              customerWithChildren = App.BureauServerAPI.Customers.GetWithChildren(customer.CustomerId);
            if (customerWithChildren != null)
              CustomerMuc.GetCustomerSendToData(customerWithChildren, dialog.SendTo, dialog.TypeOfMessage, ref messageReceipients);
          }
        }
        dialog.Send(this, messageReceipients);
      }
    }

    protected override void HandleCopyToExcelCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      CheckListFormSuc formSuc = this.sucForm as CheckListFormSuc;
      DataGrid checkListDataGrid = formSuc.CheckListGrid.CheckListDataGrid;

      // Whether export is enabled is decided entirely by the form's checklist grid.
      formSuc.CheckListGrid.HandleCopyToExcelCanExecute(sender, e);
    }

    protected override void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Export needs a checklist selected in the list with a non-null CheckListType, because
      // .Value is read without a check. The short-mode radio state decides how the cells are
      // rendered.
      CheckListFormSuc formSuc = this.sucForm as CheckListFormSuc;
      CheckList selectedCheckList = listSuc.CheckListDataGrid.SelectedItem as CheckList;
      short? checkShortType = selectedCheckList.CheckListType.Value;
      bool isShortMode = formSuc.rbShortMode.IsChecked.GetValueOrDefault();
      ExcelUtil.CreateNewExcelFromDataGrid(formSuc.CheckListGrid.CheckListDataGrid, true, checkShortType, isShortMode, ExportListTitle);
    }
    #endregion Custom Commands


    /// <summary>
    /// Sorting and refreshing act only on the form's checklist grid.
    /// </summary>
    public override void SortList()
    {
      formSuc.SortList();
    }

    public override void RefreshView()
    {
      formSuc.RefreshView();
    }

    public void CheckListMuc_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only "GroupCustomers" is handled; other property names are ignored. It is raised by
      // ExecuteGroupList in any instance and called once by the constructor.
      if (e.PropertyName.Equals("GroupCustomers"))
      {
        formSuc.CheckListGrid.HandleColumnVisibility();
      }
    }

    protected override string ExportListTitle
    {
      get
      {
        // The export title is the name of the selected checklist, or an empty string when none is
        // selected.
        CheckList cl = listSuc.CheckListDataGrid.SelectedItem as CheckList;
        if (cl == null) return string.Empty;

        return cl.CheckListName;
      }
    }


    private void HandlePrintExecuted(object sender, ExecutedRoutedEventArgs e)
    {

      // Printing needs a selected checklist; otherwise the user gets an info message and nothing
      // is printed.
      if (listSuc.CheckListDataGrid.SelectedItem == null)
      {
        Message.Info("Du har inte valt någon bevakningslista att skriva ut.");
        return;
      }

      HandlePrint();
    }

    private void HandlePrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
			// Print is enabled whenever the form grid exists; the selection is checked only when
			// the command runs.
			e.CanExecute = (formSuc.CheckListGrid.CheckListDataGrid != null);
    }

    public static List<ColDef> GetColDefs(DataGrid checkListDataGrid)
    {
      // Uses -1 as the checklist type and turns short mode off.
      return GetColDefs(checkListDataGrid, -1, false);
    }

    /// <summary>
    /// Starts from the generic column definitions and then adjusts them from the cells of the first
    /// row, matched to the definitions by position. The cell at index i changes coldefs[i].
    /// Example: in short mode, a template named "chkActivity" makes a checkbox column, while
    /// "rbActivity" does so in either mode. Every column that has a cell gets a gray background. An
    /// empty grid returns the definitions unchanged.
    /// </summary>
    public static List<ColDef> GetColDefs(DataGrid checkListDataGrid, short? checkListType, bool bShortMode)
    {
      List<ColDef> coldefs = Utilities.GetColumnDefinitions(checkListDataGrid);
      //Lägg till grå bakgrund och kolla efter checkbox i short mode
      if (checkListDataGrid.Items.Count > 0)
      {
        CheckListRow row = checkListDataGrid.Items[0] as CheckListRow;

        int i = 0;
        foreach (CheckListCell cell in row.CheckListCells)
        {
          string name = cell.CheckListColumn.GetTemplateName(i, checkListType, bShortMode);
          if ((name.Equals("chkActivity") & bShortMode) || name.Equals("rbActivity"))
            coldefs[i].CheckBoxCol = true;
          if (cell.CheckListColumn.IsFiscalYearEndDate || name.Equals("editDate") || name.Equals("editDatePicker"))
          {
            coldefs[i].CSType = 6; //Datetime
          }
          coldefs[i++].GrayBackground = true;
        }
      }

      return coldefs;
    }

    public static string GetDataToPrint(DataGrid checkListDataGrid, bool onlySelectedRecord)
    {
      // Same defaults as the short GetColDefs overload: type -1, short mode off.
      return GetDataToPrint(checkListDataGrid, onlySelectedRecord, -1, false);
    }

    /// <summary>
    /// Builds tab-separated cells per row and joins the rows with newlines. The rows are either all
    /// grid items or the selection.
    /// </summary>
    public static string GetDataToPrint(DataGrid checkListDataGrid, bool onlySelectedRecord, short? checkListType, bool bShortMode)
    {
      StringBuilder printBuilder = new StringBuilder();

      IEnumerable<object> checkListEnumerable;
      if (onlySelectedRecord)
      {
        // With more than one row selected, the rows are gathered in grid order, not in the order
        // they were selected. Example: selecting the fifth row and then the second prints the
        // second row first. The scan stops as soon as every selected row has been found.
        if (checkListDataGrid.SelectedItems.Count > 1)
        {
          List<CheckListRow> selectedCheckLists = new List<CheckListRow>();
          foreach (CheckListRow item in checkListDataGrid.Items)
          {
            foreach (CheckListRow selectedItem in checkListDataGrid.SelectedItems)
            {
              if (item == selectedItem)
              {
                selectedCheckLists.Add(selectedItem);
                break;
              }
            }
            if (selectedCheckLists.Count == checkListDataGrid.SelectedItems.Count)
              break;
          }
          checkListEnumerable = selectedCheckLists.OfType<object>();
        }
        else
          checkListEnumerable = checkListDataGrid.SelectedItems.OfType<object>();
      }
      else
        checkListEnumerable = checkListDataGrid.Items.OfType<object>();

      foreach (CheckListRow row in checkListEnumerable)
      {
        StringBuilder rowBuilder = new StringBuilder();

        int i = 0;
        foreach (CheckListCell cell in row.CheckListCells)
        {
          // Each cell renders its own print string from its column index, the checklist type and
          // the short-mode flag.
          rowBuilder.StrAppendWithSep('\t', cell.GetPrintString(i++, checkListType, bShortMode));
        }

        printBuilder.StrAppendWithSep('\n', rowBuilder.ToString());
      }

      return printBuilder.ToString();
    }

    private void HandlePrint()
    {
      PrintSelectionDialog dialog = new PrintSelectionDialog(PrintSelectionDialog.TypeOfPrintSelectionEnum.CheckList);

      // Cancelling skips everything, including saving the print settings.
      if (dialog.ShowDialog(this) == DialogResult.Cancel) return;

      Print.OutputDeviceEnum outputDevice = dialog.OutputDevice;

      using (new WaitCursor())
      {
        // Only the List print type produces output; for other types the settings are still saved
        // afterwards.
        if (dialog.TypeOfPrint == PrintSelectionDialog.TypeOfPrintEnum.List)
        {
          // Assumes a checklist is selected in the list, which HandlePrintExecuted has already
          // checked.
          short? checkListType =
            (listSuc.CheckListDataGrid.SelectedItem as CheckList).CheckListType.Value;
          bool isShortMode = formSuc.rbShortMode.IsChecked.GetValueOrDefault();
          List<ColDef> coldefs = GetColDefs(formSuc.CheckListGrid.CheckListDataGrid, checkListType, isShortMode);
          string printString = GetDataToPrint(formSuc.CheckListGrid.CheckListDataGrid, dialog.PrintSelectedRecord, checkListType, isShortMode);
          // The selection text is printed only when rbUseSelection is checked; otherwise an empty
          // string is passed.
          Print.PrintDataGrid(coldefs, printString, dialog.PrintSelectedRecord, (listSuc.CheckListDataGrid.SelectedItem as CheckList).CheckListName, "#ordning#",
                              (formSuc.rbUseSelection.IsChecked.GetValueOrDefault() ? formSuc.SelectionText.Content.ToString() : string.Empty), "Vald kund", formSuc.GetPeriodComboBoxText(), "Antal kunder: %d", true, string.Empty, dialog.OutputDevice, dialog.PrintPreview);
        }
      }

      ((App)Application.Current).LocalSettings.PrintSettings.Save();
    }

    private void ExecuteGroupList(object sender, ExecutedRoutedEventArgs e)
    {
      // A null IsChecked counts as not grouped. The choice is stored in the user settings before
      // it is applied, so it outlasts this session.
      bool bGroup = formSuc.GroupList.IsChecked.HasValue && formSuc.GroupList.IsChecked.Value;
      App.ProgramUserAppSettings.StoreGroupCustomers(ProgramUserAppSettings.GroupCheckListCustomersLabel, bGroup);

      if (bGroup)
        formSuc.CheckListGrid.DoGroupCheckList();

      //Skicka meddelande till alla som lyssnar på begreppet GroupCustomers, dvs Rapportgruppbrytningen i detaljkontrollen
      //för bevakningslista, samt för dialogen för export till bevakningslista
      CLM_Static_OnPropertyChanged("GroupCustomers");
      // The broadcast comes before the refresh, so every instance has updated its column
      // visibility by the time this form redraws.
      if (this.sucForm is CheckListFormSuc)
        formSuc.RefreshView();

      DataGridExtension.ScrollIntoViewSelected(listSuc.ListDataGrid);
    }

    private void CanExecuteGroupList(object sender, CanExecuteRoutedEventArgs e)
    {
      // Grouping is enabled only when the grid has a matrix with at least one row.
      if (formSuc != null && formSuc.CheckListGrid != null && formSuc.CheckListGrid.CheckListMatrix != null)      
        e.CanExecute = formSuc.CheckListGrid.CheckListMatrix.CheckListRows.Count > 0;
      else
        e.CanExecute = false;
    }

    protected override void HandleNewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // New, Copy and Edit all open the same pop-up editor, which receives the command as its
      // in-parameter.
      OpenCheckListEditMucDialog(CustomCommands.New);
    }

    protected override void HandleCopyExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      OpenCheckListEditMucDialog(CustomCommands.Copy);
    }

    protected void HandleEditCheckListExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      OpenCheckListEditMucDialog(CustomCommands.Edit);
    }

    protected void HandleEditCheckListCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Editing needs a server database session and a selected checklist.
      e.CanExecute = App.CurrentSession.ServerDatabase && pLBase.SelectedBase != null;
    }


    /// <summary>
    /// Tänk på att samma metod finns i sucList, för reload efter Mucs slutförande
    /// </summary>
    /// <param name="cmd"></param>
    public void OpenCheckListEditMucDialog(WPFUtil.Command.CustomRoutedUICommand cmd)
    {
      // fixStartContent is static and is set to OnlyForm only while the editor is open; the
      // finally block restores ListUpFormDown even after an early return or an exception.
      if (!App.CurrentSession.ServerDatabase) return;

      CheckListEditMuc.fixStartContent = ChangeContent.OnlyForm;
      try
      {
        PLRecalcableHelper.SetQuerySaveDone();

        bool edit = cmd.Equals(CustomCommands.Edit);

        // New and Copy are blocked under a limited subscription; the called method shows the
        // message.
        if (!edit && App.CheckIsLimitedSubscriptionApplicationWithErrorMessage()) return;

        string title = "";
        string error;
        // If a checklist fails validation and the user is not an admin, it cannot be edited. The
        // user may instead switch the command to Copy by answering OK; Cancel returns without
        // opening the editor.
        if (edit && !plCheckList.Selected.ValidateBeforeEdit(out error) && !App.CurrentSession.IsLoggedInAsAdmin)
        {
          if (Message.Query(error + "\n\n" + "Om du vill kan du kopiera bevakningslistan och ändra i kopian." + "\n" + "Vill du göra en kopia av bevakningslistan?",
            MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.OK)
          {
            cmd = CustomCommands.Copy;
          }
          else
            return;
        }

        if (edit)
          title = "Redigera bevakningslista";
        else
          title = "Ny bevakningslista";

        // The editor window is built by name from the entry assembly and opened as a modal dialog
        // owned by this screen.
        MucPopUpWindow win = ((App)Application.Current).BuildPopUp(Application.Current.MainWindow, title, "CheckListEditMuc", Assembly.GetEntryAssembly());
        win.InParameter = cmd;
        win.SizeToContent = SizeToContent.Manual;
        win.Height = Application.Current.MainWindow.ActualHeight - 100;
        win.ResizeMode = ResizeMode.CanResize;
        win.Height = 600;
        win.Width = 1024;

        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;

        win.ShowDialog(this);

        // If the out-parameter is not a Guid, it becomes null, which leads to a full refresh.
        Guid? uniqueId = win.OutParameter as Guid?;
        HandleChangedCheckListFromSubDialog(uniqueId);

      }
      finally
      {
        CheckListEditMuc.fixStartContent = ChangeContent.ListUpFormDown;
      }

    }


    /// <summary>
    /// För att uppdatera ListSuc och uppdatera alla förändrade objekt i Session
    /// </summary>
    private void HandleChangedCheckListFromSubDialog(Guid? uniqueId)
    {
      // With an id, the list refreshes around that checklist; without one, everything is reloaded.
      if (uniqueId != null)
        plCheckList.RefreshAll(uniqueId);
      else
      {
        // Hämta om listan och scrolla så att raden som blivit ändrad syns
        plCheckList.RefreshAll();
      }
      try
      {
        if (listSuc != null && listSuc.ListDataGrid != null && listSuc.ListDataGrid.Items.Count > 0)
        {
          // UpdateLayout comes first so the refreshed rows exist before ScrollIntoView is called.
          // Exceptions here are reported once and not rethrown.
          listSuc.ListDataGrid.UpdateLayout();
          listSuc.ListDataGrid.ScrollIntoView(listSuc.ListDataGrid.SelectedItem);
        }
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlertOnce(ex, "D:\\BuildAgent\\work\\a1f40df1b8732d46\\Source\\Bureau\\Mucs\\CheckListMuc.xaml.cs", 761);
      }
    }

    public override void Closing()
    {
      // These locals are the XAML content controls, not the typed sub-controls with the same
      // names. Grid rows 0 and 2 hold the star heights for the list and form panes.
      ContentControl listSuc = GetListSucXamlObject();
      ContentControl formSuc = GetFormSucXamlObject();

      if (listSuc != null)
        ((App)Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioCheckListList = contentControlGrid.RowDefinitions[0].Height.Value;
      if (formSuc != null)
        ((App)Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioCheckListForm = contentControlGrid.RowDefinitions[2].Height.Value;

    }

    protected override void DeleteRecord()
    {
      // A null selection is reported as a checklist that may have been deleted by another user.
      if (plCheckList == null || plCheckList.Selected == null)
      {
        Message.Error("Bevakningslistan kan inte tas bort. Den kan vara borttagen av en annan användare.");
        return;
      }
      string error;
      if (plCheckList.Selected.ValidateBeforeDelete(App.BureauServerAPI, out error))
      {
        string confirmationText = string.Empty;
        // A NonPrivate, shared checklist gets a warning that its removal affects everyone who uses
        // it. Yes is the default answer to both prompts.
        if (plCheckList.Selected.CheckListType == (short) CheckList.CheckListTypeEnum.NonPrivate) // group checklist
          confirmationText =
            string.Format(
              "Bevakningslistan är gemensam och om den tas bort påverkas alla som använder den.\r\nVill du ta bort bevakningslistan {0}?", (plCheckList.Selected).CheckListName);
        else
          confirmationText = string.Format("Vill du ta bort bevakningslistan {0}?", (plCheckList.Selected).CheckListName);

        if (Message.Query(confirmationText, MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.Yes)
        {
          // A failed delete shows the returned status as an error.
          OpStatus status = plCheckList.DeleteBusinessObject(this, App.BureauServerAPI);

          if (!status.IsOK)
          {
            Message.Error(status.ToString());
            return;
          }
        }
      }
      else
        Message.Warning(error);
    }

    #region Interface Implementations

    public CheckListFormSuc GetFormSuc()
    {
      return formSuc;
    }
    #endregion Interface Implementations

    /// <summary>
    /// The static event is shared by all instances and raised with a null sender. Each instance
    /// subscribes in its constructor, so one grouping change reaches every open checklist screen.
    /// </summary>
    private static event PropertyChangedEventHandler CLM_Static_PropertyChanged;
    private static void CLM_Static_OnPropertyChanged(String propertyName)
    {
      if (CheckListMuc.CLM_Static_PropertyChanged != null)
        CheckListMuc.CLM_Static_PropertyChanged(null, new PropertyChangedEventArgs(propertyName));
    }
  }
}
