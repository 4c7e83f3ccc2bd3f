/*
 * Drives the customer register screen. It pairs a customer list and a customer form over one
 * shared PLCustomer, routes their commands to ExecuteCommand, and adds the customer commands:
 * starting installed programs and online services, checking customers out to a local bureau and
 * back in, sending and receiving backups and files, grouping, printing, group messages and
 * deleting. The start, send and receive menus are rebuilt from the selected customer each time
 * their button command runs. Most entries take their enabled state from the user's mission
 * check-outs on a checked-out bureau, or from participation and program-start rights on the
 * server. Check-out work switches App.BureauServerAPI to an alternate API and back. The nested
 * CustomerPrint class turns customers into printed customer sheets.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using WPFUtil.DBFieldSupport;
using WPFUtil.DataGrid;
using WPFUtil.Events;
using WPFUtil.Command;
using Bureau.BureauUtil;
using BureauInterop;
using Util.Diagnostics;
using WPFUtil.MucSupport;
using BureauServer;
using BureauServer.BusinessObjects;
using WPFUtil.Message;
using static BureauServer.ServerBLL;
using WPFUtil.Cursor;
using static BureauServer.BusinessObjects.CustomerMissionSelections;
using Bureau.ExternalAppControl;
using Util.Assembly;
using Bureau.Dialogs;
using WPFUtil.Enums;
using static Bureau.Dialogs.CustomerCorpGroupDialog;
using System.Windows.Documents;
using Util.SystemUtil;
using System.Text;
using System.Diagnostics;
using System.IO;
using static BureauServer.BusinessObjects.CustomerApplicationSelections;
using OpStatus = BureauServer.OpStatus;
using Trace = Util.Diagnostics.Trace;
using Debug = Util.Diagnostics.Debug;
using System.Windows.Threading;
using Alsavan.ManagedBackup;
using Alsavan.ManagedImportSRU;
using Util.DataTypeExtension;
using System.Linq;
using System.Runtime.InteropServices;
using BureauInterop.Klient;
using Microsoft.Win32;
using Galbemex.Online.Comm;
using static BureauServer.BusinessObjects.ProgramUser;
using Util.DataClasses;
using Util.Object;


namespace Bureau
{
  /// <summary>
  /// Interaction logic for CustomerMuc.xaml
  /// </summary>
  public partial class CustomerMuc : ListFormMucBase
  {

    /// <summary>
    /// Typed views of the presenter and the two sub-controls held by the base class. Each cast
    /// gives null if the base holds another type, so these are usable only after the constructor
    /// has assigned pLBase, sucList and sucForm.
    /// </summary>
    private new PLCustomer plCustomer
    {
      get { return pLBase as PLCustomer; }
    }

    private new CustomerListSuc listSuc
    {
      get { return sucList as CustomerListSuc; }
    }

    private new CustomerFormSuc formSuc
    {
      get { return sucForm as CustomerFormSuc; }
    }

    /// <summary>
    /// These overrides hand the base class the XAML elements it arranges. Closing reads the row
    /// heights of the grid returned here to store the list/form ratio.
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

    /// <summary>
    /// The list and form share the grid through star sizing, and the saved ratios become the star
    /// weights. For example, stored values 2 and 1 give the list two thirds of the height. Closing
    /// writes these values back from grid rows 0 and 2.
    /// </summary>
    protected override GridLength GetListFormRatioList()
    {
      return new GridLength((Application.Current as App).LocalSettings.UserInterfaceSettings.ListFormRatioCustomerList, GridUnitType.Star);
    }

    protected override GridLength GetListFormRatioForm()
    {
      return new GridLength((Application.Current as App).LocalSettings.UserInterfaceSettings.ListFormRatioCustomerForm, GridUnitType.Star);
    }

    /// <summary>
    /// Stores the layout the user chose. The constructor passes it to ShowSucContent the next time
    /// the control is created.
    /// </summary>
    protected override void SetLastListFormMode(ChangeContent cc)
    {
      (Application.Current as App).LocalSettings.UserInterfaceSettings.LastListFormModeCustomer = cc;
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

    protected override DBFieldComboDialog GetMucSearchCombo()
    {
      return mucSearchCombo;
    }

    /// <summary>
    /// These are kept as fields because the SIE4 send path fills them in one method and
    /// UploadSIEFile reads them in another. MinValue means no period was chosen, and the
    /// six-argument call to the external program then sends an empty period.
    /// </summary>
    private DateTime SIE4FilePeriod = DateTime.MinValue;
    private bool SIE4AutoGenerate = false;

    #region Constructor

    /// <summary>
    /// Creates the presenter and both sub-controls, then wires events. SkipRefreshTemporarily stays
    /// true from the presenter's creation until the finally block, so setup triggers no refreshes.
    /// When the app isn't running, only InitializeComponent runs. During help-id generation the
    /// controls are placed into their hosts but no events are wired.
    /// </summary>
    public CustomerMuc()
    {
      SIE4FilePath = string.Empty;

      // id0 times the whole constructor, and id1 is reused for each measured step. Each step's id
      // has to be stopped before id1 is overwritten by the next start.
      int id0 = Trace.PerformanceTestStart("CustomerMuc()");

      int id1 = Trace.PerformanceTestStart("CustomerMuc() InitializeComponent()");

      try
      {
        InitializeComponent();
        // When the application isn't running, the constructor stops after building the XAML and no
        // presenter exists. CustomerMuc_Loaded makes the same check before it touches plCustomer.
        if (!App.IsRunning)
          return;
      }
      catch (Exception e)
      {
        Debug.ExceptionAlert(e);
        throw;
      }

      try
      {
        Trace.PerformanceTestStop(id1);

        _hotBarItemName = "DisplayCustomers";

        // The skip flag is set right after the presenter is created and cleared in the finally
        // block, even when a later step throws or the help-id branch returns early.
        pLBase = new PLCustomer();
        plCustomer.SkipRefreshTemporarily = true;
        // The search combo is keyed on CustomerId and shows customer number, name and organisation
        // number. The column helper is attached here, and CustomerMuc_Loaded initialises it later.
        SetUpSearchCombo("CustomerId",
          new List<ListFieldEntry>
          {
            new ListFieldEntry() {Hdr = "Kundnr", Fld = "CustomerNo"},
            new ListFieldEntry() {Hdr = "Namn", Fld = "DisplayName"},
            new ListFieldEntry() {Hdr = "Organisationsnr", Fld = "DisplayOrgNo"}
          }
        );
        GetMucSearchCombo().ColumnUtil.InitHelper(new Bureau.BureauUtil.DataGridColumnUtilHelper());

        id1 = Trace.PerformanceTestStart("CustomerMuc() new CustomerListSuc()");
        sucList = new CustomerListSuc(this, plCustomer);
        Trace.PerformanceTestStop(id1);

        id1 = Trace.PerformanceTestStart("CustomerMuc() new CustomerFormSuc()");
        sucForm = new CustomerFormSuc(this, plCustomer);
        Trace.PerformanceTestStop(id1);

        // In help-id generation mode the sub-controls are only placed. The return still runs the
        // finally block, which clears the skip flag.
        if (HelpUtil.IsDuringGenerateHelpIdFile)
        {
          listContentControl.Content = sucList;
          formContentControl.Content = sucForm;
          return;
        }

        // Commands raised by this control and by both sub-controls all end up in ExecuteCommand.
        MucExecuteMucAction += ExecuteCommand;
        formSuc.SucExecuteMucAction += ExecuteCommand;
        listSuc.SucExecuteMucAction += ExecuteCommand;

        // Both sub-controls listen to the same presenter. A raised property change, such as
        // BusinessObjectList after a check-out, therefore reaches the list and the form together.
        plCustomer.PropertyChanged += listSuc.HandlePLCustomer_PropertyChanged;
        plCustomer.PropertyChanged += formSuc.HandlePLCustomer_PropertyChanged;

        // Restores the list/form layout last stored through SetLastListFormMode.
        ShowSucContent((App.Current as App).LocalSettings.UserInterfaceSettings.LastListFormModeCustomer);

        Trace.PerformanceTestStop(id0);
      }
      catch (Exception e)
      {
        Debug.ExceptionAlert(e);
        throw;
      }
      finally
      {
        plCustomer.SkipRefreshTemporarily = false;
      }

    }

    #endregion

    #region Handle commands

    #region Database - Display accounts chart (Kopplingstabell)

    /// <summary>
    /// Path of the SIE4 file to upload. The send dialog sets it when the user picks a file, and
    /// GetSIE4FileFromStandardAccAppl sets it to a temp file when the data is generated.
    /// UploadSIEFile deletes the file afterwards only in the generated case.
    /// </summary>
    private string SIE4FilePath;

    /// <summary>
    /// Enabled only when a customer is selected. The execute handler repeats the selection check
    /// before it opens the chart.
    /// </summary>
    private void CanExecuteDisplayAccountsChart(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = plCustomer != null && plCustomer.Selected != null;
    }

    private void ExecuteDisplayAccountsChart(object sender, ExecutedRoutedEventArgs e)
    {

      if (plCustomer.Selected == null)
        return;

      // The chart is opened through the SendReceive helper. The selected customer is not passed to
      // it.
      var sr = new KlientDLL.SendReceive();
      sr.ShowKopplingstabell();

    }

    #endregion

    #region Load

    /// <summary>
    /// Marks that Loaded has run at least once. It is set in the finally block, so a first load
    /// that throws still counts as done.
    /// </summary>
    private bool _isLoadedCalled;

    /// <summary>
    /// WPF can raise Loaded again when the control re-enters the visual tree. Only the first load
    /// forces selection of row 0; later loads keep the current selection unless nothing is
    /// selected. Setup runs with refresh suppressed, and the data refresh is deferred to the
    /// dispatcher.
    /// </summary>
    private void CustomerMuc_Loaded(object sender, RoutedEventArgs e)
    {
      bool selectFirstRecordAfterLoad;
      try
      {
        if (!App.IsRunning)
          return;

        plCustomer.SkipRefreshTemporarily = true;

        // Restores the per-user grouping choice that ExecuteGroupList stores.
        GroupList.IsChecked = App.ProgramUserAppSettings.GetGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel);

        ApplicationMainWindow.HideContextMenu(ListAndFormRB.ContextMenu);

        ListFormMucBase_Loaded(sender, e);

        GetMucSearchCombo().ColumnUtil.Init(
          GetMucSearchCombo(), "CCD");

        GetMucSearchCombo().ClearText();

        // Refresh is enabled again before the deferred RefreshAll is queued, so the dispatcher
        // callback runs with refresh on.
        plCustomer.SkipRefreshTemporarily = false;

        // Captured before the finally block sets _isLoadedCalled, so the deferred delegate still
        // knows whether this was the first load. It is true on the first Loaded and false on later
        // ones.
        selectFirstRecordAfterLoad = !_isLoadedCalled;

        // Background priority lets the dispatcher finish higher-priority work such as layout and
        // rendering first. The list is then refreshed and a row selected after the control is on
        // screen.
        Dispatcher.BeginInvoke(
          new DispatcherOperationCallback(
          delegate
          {
            plCustomer.RefreshAll();

            listSuc.RefreshView();

            // Without a record to activate, row 0 is selected on the first load or when no row is
            // selected. When ActivateMucInfo carries an Id, GotoRecord positions on that record
            // instead. Focus goes to the list's default element in both cases.
            if (ActivateMucInfo == null || !ActivateMucInfo.Id.HasValue)
            {
              if (listSuc.customerDataGrid.SelectedIndex == -1 || selectFirstRecordAfterLoad)
                listSuc.customerDataGrid.SelectedIndex = 0;
            }
            else
            {
              ListFormMucBase.GotoRecord(this.GetType(), ActivateMucInfo);
            }
            listSuc.SetFocusToDefault();
            return null;
          }), DispatcherPriority.Background, (object)null);

      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
        throw;
      }
      finally
      {
        plCustomer.SkipRefreshTemporarily = false;
        _isLoadedCalled = true;
      }
    }

    #endregion

    #region Routed commands

    #region CanExecuteRoutedCommands

    /// <summary>
    /// Binds each customer command with its execute and can-execute handlers, or unbinds them when
    /// add is false. SendToGroup reuses the print can-execute rule. The base call then handles the
    /// shared list commands, so the base bindings are handled after these.
    /// </summary>
    public override void HandleCustomCommandBindings(bool add)
    {
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.CheckOut, HandleCheckOutExecuted, HandleCheckOutCanExecute), add);
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.CheckIn, HandleCheckInExecuted, HandleCheckInCanExecute), add);
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.RestoreCheckOut, HandleRestoreCheckOutExecuted, HandleRestoreCheckOutCanExecute), add);
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.UpdateCheckOut, HandleUpdateCheckOutExecuted, HandleUpdateCheckOutCanExecute), add);

      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Run, HandleRunExecuted, HandleRunCanExecute), add);
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Send, HandleSendExecuted, HandleSendCanExecute), add);
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Receive, HandleReceiveExecuted, HandleReceiveCanExecute), add);

      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print, HandlePrintExecuted, HandlePrintCanExecute), add);

      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.SendToGroup, HandleSendToGroupExecuted, HandlePrintCanExecute), add);

      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.DisplayAccountsChart, ExecuteDisplayAccountsChart, CanExecuteDisplayAccountsChart), add);

      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.GroupList, ExecuteGroupList, CanExecuteGroupList), add);

      base.HandleCustomCommandBindings(add);
    }

    internal override void ShowSucContent(ChangeContent cc)
    {
      base.ShowSucContent(cc);
    }

    #region Connecting to Online-knapp

    /// <summary>
    /// Adds the start items for one application to a menu. ResaStampla and Webbfaktura each get two
    /// entries that share the same CommandParameter, and HandleStartMenu_Click tells them apart by
    /// the item Name, so those names must stay in step with the handler. An enabled Skatt item also
    /// adds a SkattPrivat item right after itself through one recursive call.
    /// </summary>
    public static void AddStartMenuItem(MenuBase menu, ApplEnum applicationCode, Customer customer,
      bool isEnabled)
    {
      if (applicationCode == ApplEnum.ResaStampla)
      {
        var item = new MenuItem();
        item.Name = "programStartTimeClock";
        item.Header = "Anställd";
        item.IsEnabled = isEnabled;
        item.CommandParameter = new ExternalAppControl.StartMenuData(applicationCode, customer);
        item.Click += HandleStartMenu_Click;
        menu.Items.Add(item);

        // A missing setting, or any value other than "1" or one that matches "true" through StrEq,
        // keeps only the first of the two entries.
        string startTravelOnFalse = ConfigurationManager.AppSettings["MiriVia.ShowStartTravel"];
        if (!startTravelOnFalse.IsEmpty() && (startTravelOnFalse.Equals("1") || startTravelOnFalse.StrEq("true")))
        {
          // Kolla om MiriVia.ShowStartTravel är satt i app.config, om ja visas Resor & Utlägg i startmenyn
          item = new MenuItem();
          item.Name = "programStartTravel";
          item.Header = "Resor & Utlägg";
          item.IsEnabled = isEnabled;
          item.CommandParameter = new ExternalAppControl.StartMenuData(applicationCode, customer);
          item.Click += HandleStartMenu_Click;
          menu.Items.Add(item);
        }


        return;
      }
      else if (applicationCode == ApplEnum.Webbfaktura)
      {
        var item3 = new MenuItem();
        item3.Name = "programStartOrangeBureau";
        item3.Header = "Statusläge Webbfakturering";
        item3.IsEnabled = isEnabled;
        item3.CommandParameter = new ExternalAppControl.StartMenuData(
          applicationCode, customer);
        item3.Click += HandleStartMenu_Click;
        menu.Items.Add(item3);

        var item4 = new MenuItem();
        item4.Name = "programStartOrangeCustomer";
        item4.Header = "Visma Webbfakturering";
        item4.IsEnabled = isEnabled;
        item4.CommandParameter = new ExternalAppControl.StartMenuData(
          applicationCode, customer);
        item4.Click += HandleStartMenu_Click;
        menu.Items.Add(item4);
        return;
      }

      // Default path. The item name is built from the enum name, so Skatt gives
      // "programStartSkatt". Header and the optional shortcut text come from the customer's
      // application info for that code.
      var item5 = new MenuItem();
      item5.Name = "programStart" + applicationCode.ToString();
      item5.Header = customer.ApplicationSelections.Applications[applicationCode].ApplicationName;
      item5.IsEnabled = isEnabled;

      string inputGestureText = customer.ApplicationSelections.Applications[applicationCode].ApplicationInputGesture;
      if (!inputGestureText.IsEmpty())
      {
        item5.InputGestureText = inputGestureText;
      }

      item5.CommandParameter = new ExternalAppControl.StartMenuData(applicationCode, customer);
      item5.Click += HandleStartMenu_Click;
      menu.Items.Add(item5);

      // Only an enabled Skatt item adds the SkattPrivat item. When Skatt is disabled, SkattPrivat
      // is left out entirely rather than shown disabled.
      if (applicationCode == ApplEnum.Skatt
          && isEnabled)
      {
        AddStartMenuItem(menu, ApplEnum.SkattPrivat, customer,
          isEnabled);
      }
    }

    /// <summary>
    /// Adds the two online-collaboration items, preceded by a separator when the menu already has
    /// entries. The invite item needs an online bureau and one of these: full invite authority, the
    /// bureau-wide skip of participant checks, or participation in the customer. The
    /// collaboration-list item needs only an online bureau. Both carry application code -1; their
    /// click handlers use only the customer from the data.
    /// </summary>
    private static void AddInviteToVismaOnlineMenuItem(ContextMenu contextMenu, Customer customer)
    {
      if (contextMenu.Items.Count > 0)
      {
        var separator = new Separator();
        contextMenu.Items.Add(separator);
      }

      var item = new MenuItem();
      item.Header = "Aktivera samarbete med kunden...";
      item.CommandParameter = new ExternalAppControl.StartMenuData(
        (ApplEnum)(-1), customer);
      item.Click += HandleInviteToVismaOnlineMenu_Click;
      item.IsEnabled = App.CurrentSession.Bureau.UsesOnline &&
                       (App.HasAuthority(AuthorityItemEnum
                                           .FullInviteRightToOnline)
                        ||
                        App.CurrentSession.Bureau.NoParticipantCheck ||
                        ParticipateOrHasMissionForCustomer(customer));
      contextMenu.Items.Add(item);

      item = new MenuItem();
      item.Header = "Avsluta och ändra samarbeten...";
      item.CommandParameter = new ExternalAppControl.StartMenuData(
        (ApplEnum)(-1), customer);
      item.Click += HandleGotoCollaborationList_Click;
      item.IsEnabled = App.CurrentSession.Bureau.UsesOnline;
      contextMenu.Items.Add(item);
    }

    /// <summary>
    /// Adds one item that stays in the menu but is collapsed when the bureau doesn't use online
    /// services or the customer has no online company id.
    /// </summary>
    private static void AddMiriViaMenuItem(ContextMenu contextMenu, Customer cu)
    {
      // Visa Bureau uppgifterna i Online har samma id som kunden i Byrån
      // Online kundid: Customers.Id
      var item = new MenuItem();
      item.Header = "Visma Byråstöd";
      item.CommandParameter = new ExternalAppControl.StartMenuData(
        (ApplEnum)(-1), cu);
      item.Click += HandleMiriViaMenu_Click;
      item.Visibility =
        (!App.CurrentSession.Bureau.UsesOnline || (cu.OnlineCompanyGuid == null))
          ? Visibility.Collapsed
          : Visibility.Visible;
      contextMenu.Items.Add(item);
    }

    /// <summary>
    /// Shared click handler for every start item. Pending edits are offered for saving first, and a
    /// cancel aborts. Online services open through OnlineUtil and need the customer's online
    /// company id; without one, nothing happens. On the server database, installed programs are
    /// blocked when their mission is checked out. Otherwise ExecutePrograms launches them with the
    /// item's own application code.
    /// </summary>
    public static void HandleStartMenu_Click(object sender, RoutedEventArgs e)
    {
      if (App.QuerySave().IsCanceled)
        return;

      if (e.Source is MenuItem)
      {
        MenuItem clickedItem = (e.Source as MenuItem);

        if (clickedItem.CommandParameter is ExternalAppControl.StartMenuData)
        {
          ExternalAppControl.StartMenuData startMenuData =
            (clickedItem.CommandParameter as ExternalAppControl.StartMenuData);

          ApplEnum applCode;
          // SkattPrivat's item is added right after Skatt's, and its settings are read from
          // Skatt's application entry here. The launch below still passes SkattPrivat to
          // ExecuteProgram.
          if (startMenuData.ApplicationCode == ApplEnum.SkattPrivat)
          {
            applCode = ApplEnum.Skatt;
          }
          else
          {
            applCode = startMenuData.ApplicationCode;
          }

          var applInfo = startMenuData.Customer.ApplicationSelections.Applications[applCode];
          if (applInfo.IsOnlineService)
          {
            if (startMenuData.Customer.OnlineCompanyGuid != null)
            {
              // showOldWay stays true for services without a special case. It also stays true for
              // a Webbfaktura item other than "programStartOrangeCustomer". Those fall back to the
              // service's relative address or to the customer's main online form.
              bool showOldWay = true;
              if (applInfo.Application == ApplEnum.ResaStampla)
              {
                string onlineUri;
                // The two ResaStampla items resolve different base addresses from the service
                // directory. The choice follows the item name set in AddStartMenuItem.
                if (clickedItem.Name.StrEq("programStartTimeClock"))
                {
                  OnlineServiceDirectory.Instance.GetOnlineUriFromId("BaseUrl.Timeclock.Azure", out onlineUri);
                }
                else
                {
                  OnlineServiceDirectory.Instance.GetOnlineUriFromId("BaseUrl.Travel", out onlineUri);
                }

                OnlineUtil.ShowOnline(onlineUri, startMenuData.Customer.OnlineCompanyGuid);
                showOldWay = false;
              }
              else if (applInfo.Application == ApplEnum.Webbfaktura)
              {
                if (clickedItem.Name.StrEq("programStartOrangeCustomer"))
                {
                  OnlineUtil.ShowOnline("SingleSignOnRedirect.aspx?sitename=orange",
                    startMenuData.Customer.OnlineCompanyGuid);
                  showOldWay = false;
                }
              }
              else if (applInfo.Application == ApplEnum.CompanyExpense)
              {
                string onlineUri;
                OnlineServiceDirectory.Instance.GetOnlineUriFromId(string.Format("BaseUrl.CompanyExpense&customerId={0}", startMenuData.Customer.OnlineCompanyGuid), out onlineUri);
                OnlineUtil.GotoUrl(onlineUri);
                showOldWay = false;
              }

              if (showOldWay)
              {
                // RelativeUrl is used as a format string, with the bureau's online id as argument
                // 0 and the company id text as argument 1. Kundfaktura and Webbfaktura are shown
                // without a company id; other services pass it on to ShowOnline.
                if (applInfo.OnlineService.RelativeUrl != null)
                {
                  var url = string.Format(applInfo.OnlineService.RelativeUrl,
                    App.CurrentSession.Bureau.OnlineBureauGuid,
                    startMenuData.Customer.OnlineCompanyGuid == null
                      ? string.Empty
                      : startMenuData.Customer.OnlineCompanyGuid.Value.ToString());
                  OnlineUtil.ShowOnline(url,
                    applInfo.Application != ApplEnum.Kundfaktura &&
                    applInfo.Application != ApplEnum.Webbfaktura
                      ? (Guid?)startMenuData.Customer.OnlineCompanyGuid
                      : null);
                }
                else
                {
                  // Without a relative address, the customer's main online form opens. The Value
                  // access relies on the OnlineCompanyGuid check that guards this whole branch.
                  OnlineUtil.BringUpCustomerMainVOForm(
                    startMenuData.Customer.OnlineCompanyGuid.Value);
                }
              }
            }
          }
          else
          {
            // On the server database, the customer's check-outs are reloaded and replace the
            // cached list. The program is blocked when its mission is checked out by any user,
            // including the current one. Applications without a mapped mission give Guid.Empty and
            // only match check-outs whose mission id is empty.
            if (App.CurrentSession.ServerDatabase)
            {
              startMenuData.Customer.CheckOuts =
                App.BureauServerAPI.CheckOuts.GetCheckOuts(startMenuData.Customer
                  .CustomerId);
              if (startMenuData.Customer.CheckOuts != null &&
                  startMenuData.Customer.CheckOuts.Count > 0)
              {
                Guid missionId = GetMissionIDFromApplEnum(applInfo.Application);

                CheckOut coCheckOut = null;
                // The first matching check-out is enough to block the start, so the loop stops
                // there.
                foreach (var co in startMenuData.Customer.CheckOuts.Where(co =>
                           co.CheckedOut && co.MissionId != null &&
                           co.MissionId == missionId))
                {
                  coCheckOut = co;
                  break;
                }

                if (coCheckOut != null)
                {
                  // The message names the signature of the program user who holds the check-out.
                  ProgramUser programUser =
                    App.BureauServerAPI.ProgramUsers.Get(coCheckOut.ProgramUserId);
                  Message.Info(string.Format(
                    "Uppdraget är utcheckat av {0}. Programmet kan därför inte startas.",
                    programUser.Signature));
                  return;
                }
              }
            }

            // ExecuteProgram reports failure by returning false, and only then is the generic
            // error shown.
            if (!ExternalAppControl.ExecutePrograms.ExecuteProgram(
                  startMenuData.ApplicationCode, startMenuData.Customer.CustomerId))
            {
              Message.Error("Programmet kunde inte startas.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Opens the collaboration form for the customer in the item's data, after offering to save
    /// pending edits.
    /// </summary>
    private static void HandleInviteToVismaOnlineMenu_Click(object sender,
      RoutedEventArgs e)
    {
      if (App.QuerySave().IsCanceled)
        return;

      if (e.Source is MenuItem)
      {
        MenuItem clickedItem = (e.Source as MenuItem);

        if (clickedItem.CommandParameter is ExternalAppControl.StartMenuData)
        {
          OnlineUtil.BringUpVOCollaborationForm(
            (clickedItem.CommandParameter as ExternalAppControl.StartMenuData)
            .Customer.CustomerId);
        }
      }
    }

    /// <summary>
    /// Opens the collaboration list. The item's data is checked for its type, but the customer in
    /// it is not used.
    /// </summary>
    private static void HandleGotoCollaborationList_Click(object sender, RoutedEventArgs e)
    {
      if (App.QuerySave().IsCanceled)
        return;

      if (e.Source is MenuItem)
      {
        MenuItem clickedItem = (e.Source as MenuItem);

        if (clickedItem.CommandParameter is ExternalAppControl.StartMenuData)
        {
          OnlineUtil.BringUpVOCollaborationList();
        }
      }
    }

    /// <summary>
    /// Opens a customer's online page. A Tag on the item holds a relative address for ShowOnline;
    /// without a Tag, the main online form opens. Customers without an online company id are
    /// ignored.
    /// </summary>
    private static void HandleVismaOnlineMenu_Click(object sender, RoutedEventArgs e)
    {
      if (App.QuerySave().IsCanceled)
        return;

      if (e.Source is MenuItem)
      {
        MenuItem clickedItem = (e.Source as MenuItem);

        if (clickedItem.CommandParameter is ExternalAppControl.StartMenuData)
        {
          ExternalAppControl.StartMenuData startMenuData =
            (clickedItem.CommandParameter as ExternalAppControl.StartMenuData);
          if (startMenuData.Customer.OnlineCompanyGuid != null)
          {
            if (clickedItem.Tag != null)
            {
              OnlineUtil.ShowOnline(clickedItem.Tag.ToString(),
                (Guid?)startMenuData.Customer.OnlineCompanyGuid.Value);
            }
            else
            {
              OnlineUtil.BringUpCustomerMainVOForm(startMenuData.Customer.OnlineCompanyGuid.Value);
            }
          }
        }
      }
    }

    /// <summary>
    /// Opens the customer's main online form by the local CustomerId rather than by
    /// OnlineCompanyGuid.
    /// </summary>
    private static void HandleMiriViaMenu_Click(object sender, RoutedEventArgs e)
    {
      if (App.QuerySave().IsCanceled)
        return;

      if (e.Source is MenuItem)
      {
        MenuItem clickedItem = (e.Source as MenuItem);

        if (clickedItem.CommandParameter is ExternalAppControl.StartMenuData)
        {
          ExternalAppControl.StartMenuData startMenuData =
            (clickedItem.CommandParameter as ExternalAppControl.StartMenuData);

          OnlineUtil.BringUpCustomerMainVOForm(startMenuData.Customer.CustomerId);
        }
      }
    }

    #endregion
    #region Start Menu


    /// <summary>
    /// Fills the menu for all missions, because MissionEnum.NotUsed turns off the mission filter in
    /// FillStartMenuWithoutClearing.
    /// </summary>
    public static void FillStartMenu(ref ContextMenu contextMenu, Customer selectedCustomer)
    {
      FillStartMenu(ref contextMenu, selectedCustomer, MissionEnum.NotUsed);
    }

    /// <summary>
    /// Appends to the existing items. The fresh Menu only collects alternative programs, which end
    /// up under their own submenu item.
    /// </summary>
    public static void FillStartMenuWithoutClearing(ref ContextMenu contextMenu, Customer selectedCustomer)
    {
      FillStartMenuWithoutClearing(contextMenu, selectedCustomer, MissionEnum.NotUsed, new Menu());
    }


    /// <summary>
    /// Clears the menu first, then fills it for the given mission. subMenu collects the items that
    /// belong under the alternative-programs entry.
    /// </summary>
    public static void FillStartMenu(ref ContextMenu contextMenu, Customer selectedCustomer, MissionEnum mission)
    {
      Menu subMenu = new Menu();
      contextMenu.Items.Clear();
      FillStartMenuWithoutClearing(contextMenu, selectedCustomer, mission, subMenu);
    }

    /// <summary>
    /// Guid.Empty covers applications with no mapped mission, and those are always enabled. On the
    /// server database every item is enabled. In a checked-out bureau an item needs a check-out of
    /// that mission by the current user; for example, a salaries program is disabled when only
    /// accounting is checked out to the user.
    /// </summary>
    private static bool StartMenuItemActive(Customer selectedCustomer, Guid missionGuid)
    {
      if (missionGuid == Guid.Empty)
      {
        return true;
      }
      else
      {
        bool isEnabled = true;
        if (!App.CurrentSession.ServerDatabase)
        {
          isEnabled = HasProgramUserCheckedOutItems(selectedCustomer, missionGuid);
        }

        return isEnabled;
      }
    }

    /// <summary>
    /// Maps an installed program to the mission whose check-out governs it. Four accounting
    /// programs share one mission, and the two salary programs share another. Any other code,
    /// including online services, gives Guid.Empty. StartMenuItemActive treats that as always
    /// enabled, and HandleStartMenu_Click matches it only against check-outs with an empty mission
    /// id.
    /// </summary>
    private static Guid GetMissionIDFromApplEnum(ApplEnum applEnum)
    {
      Guid missionID = Guid.Empty;

      switch (applEnum)
      {
        case ApplEnum.Admin:
        case ApplEnum.Firma:
        case ApplEnum.Bravarel:
        case ApplEnum.Compact:
          missionID = Mission.AccountingId;
          break;
        case ApplEnum.Lon600:
        case ApplEnum.LonSpecial:
          missionID = Mission.SalariesId;
          break;
        case ApplEnum.Bokslut:
          missionID = Mission.AnnualAccountingId;
          break;
        case ApplEnum.Koncern:
          missionID = Mission.CorpGroupAccountingId;
          break;
        case ApplEnum.Revision:
          missionID = Mission.AuditingId;
          break;
        case ApplEnum.Skatt:
          missionID = Mission.IncomeTaxesId;
          break;
        case ApplEnum.Analys:
          missionID = Mission.AnalysisId;
          break;
        case ApplEnum.Anlaggning:
          missionID = Mission.InventoriesId;
          break;
      }
      return missionID;
    }

    /// <summary>
    /// Maps a mission to its id. MissionEnum.NotUsed and unlisted values give Guid.Empty. In
    /// HasProgramUserCheckedOutItems that then matches only check-outs whose MissionId is also
    /// empty.
    /// </summary>
    private static Guid GetMissionIDFromMissionEnum(MissionEnum missionEnum)
    {
      Guid missionID = Guid.Empty;

      switch (missionEnum)
      {
        case MissionEnum.Accounting:
          missionID = Mission.AccountingId;
          break;
        case MissionEnum.Salaries:
          missionID = Mission.SalariesId;
          break;
        case MissionEnum.VATAndEmploymentTaxes:
          missionID = Mission.VATAndEmploymentTaxesId;
          break;
        case MissionEnum.Inventories:
          missionID = Mission.InventoriesId;
          break;
        case MissionEnum.AnnualAccounting:
          missionID = Mission.AnnualAccountingId;
          break;
        case MissionEnum.CorpGroupAccounting:
          missionID = Mission.CorpGroupAccountingId;
          break;
        case MissionEnum.Analysis:
          missionID = Mission.AnalysisId;
          break;
        case MissionEnum.Auditing:
          missionID = Mission.AuditingId;
          break;
        case MissionEnum.IncomeTaxes:
          missionID = Mission.IncomeTaxesId;
          break;
        case MissionEnum.StatementOfIncome:
          missionID = Mission.StatementOfIncomeId;
          break;
        case MissionEnum.ContractInsurance:
          missionID = Mission.ContractInsuranceId;
          break;
        case MissionEnum.StatementOfRevenue:
          missionID = Mission.StatementOfRevenueId;
          break;
        case MissionEnum.StatementOfInterest:
          missionID = Mission.StatementOfInterestId;
          break;
        case MissionEnum.DividendLimitSmallCompany:
          missionID = Mission.DividendLimitSmallCompanyId;
          break;
      }

      return missionID;
    }


    /// <summary>
    /// Builds the start menu in two passes. The first pass covers the installed Visma programs,
    /// with the non-standard accounting and payroll variants moved into a submenu. The second pass
    /// covers the online services. Menu order follows CustomerApplicationInfo.GalbemexApplications and
    /// then the customer's application list.
    /// </summary>
    private static void FillStartMenuWithoutClearing(ContextMenu contextMenu,
      Customer selectedCustomer, MissionEnum mission, Menu subMenu)
    {
      // No customer, or no application selections, leaves the menu as it was. Callers that cleared
      // it first then see an empty menu.
      if (selectedCustomer == null || selectedCustomer.ApplicationSelections == null)
        return;

      var appInfos = selectedCustomer.ApplicationSelections.Applications;

      // First pass, in the fixed order of the application list. Each program needs to be in use
      // for the customer, match the mission filter, and have a program-start right for the user,
      // unless the bureau skips participant checks.
      foreach (var vismaApplication in CustomerApplicationInfo.GalbemexApplications)
      {
        var applInfo = selectedCustomer.ApplicationSelections.Applications[vismaApplication.ApplicationCode];

        if (!applInfo.UsesApplication)
          continue;

        if (mission != MissionEnum.NotUsed && !applInfo.IsMissionApp(mission))
          continue;

        if (!App.CurrentSession.Bureau.NoParticipantCheck &&
            !HasProgramStart(applInfo.Application, selectedCustomer))
          continue;

        // The customer's standard accounting program goes straight into the menu, and the other
        // accounting programs go to subMenu. The salary programs below follow the same rule with
        // the standard salaries program.
        if (applInfo.Application.Equals(ApplEnum.Admin) ||
            applInfo.Application.Equals(ApplEnum.Firma) ||
            applInfo.Application.Equals(ApplEnum.Bravarel) ||
            applInfo.Application.Equals(ApplEnum.Compact))
        {
          if (applInfo.Application.Equals(
                selectedCustomer.StandardAccountingApplication))
          {
            AddStartMenuItem(contextMenu, applInfo.Application, selectedCustomer,
              StartMenuItemActive(selectedCustomer, Mission.AccountingId));
          }
          else
          {
            AddStartMenuItem(subMenu, applInfo.Application, selectedCustomer,
              StartMenuItemActive(selectedCustomer, Mission.AccountingId));
          }
        }
        else if (applInfo.Application.Equals(ApplEnum.Lon600) ||
                 applInfo.Application.Equals(ApplEnum.LonSpecial))
        {
          if (applInfo.Application.Equals(
                selectedCustomer.StandardSalariesApplication))
          {
            AddStartMenuItem(contextMenu, applInfo.Application, selectedCustomer,
              StartMenuItemActive(selectedCustomer, Mission.SalariesId));
          }
          else
          {
            AddStartMenuItem(subMenu, applInfo.Application, selectedCustomer,
              StartMenuItemActive(selectedCustomer, Mission.SalariesId));
          }
        }
        else if (!applInfo.IsOnlineService)
        {
          Guid missionId = GetMissionIDFromApplEnum(applInfo.Application);
          AddStartMenuItem(contextMenu, applInfo.Application, selectedCustomer,
            StartMenuItemActive(selectedCustomer, missionId));
        }
      }

      //Now add items for online applications
      foreach (var applInfo in appInfos)
      {
        if (!applInfo.UsesApplication)
          continue;

        if (mission != MissionEnum.NotUsed && !applInfo.IsMissionApp(mission))
          continue;

        if (!App.CurrentSession.Bureau.NoParticipantCheck &&
            !HasProgramStart(applInfo.Application, selectedCustomer))
          continue;

        if (applInfo.IsOnlineService && App.CurrentSession.Bureau.UsesOnline &&
            applInfo.Application != ApplEnum.ManagementReport &&
            applInfo.Application != ApplEnum.PayrollOnline)
        {
          Guid missionId = GetMissionIDFromApplEnum(applInfo.Application);
          AddStartMenuItem(contextMenu, applInfo.Application, selectedCustomer,
            StartMenuItemActive(selectedCustomer, missionId));
        }
      }

      // The collected alternatives are moved under one item after a separator. Each item is
      // removed from subMenu before it is added, because a WPF element can have only one logical
      // parent at a time.
      if (subMenu.Items.Count > 0)
      {
        contextMenu.Items.Add(new Separator());
        var item = new MenuItem();
        item.Header = "Alternativa program";
        while (subMenu.Items.Count > 0)
        {
          MenuItem subItem = subMenu.Items.GetItemAt(0) as MenuItem;
          subMenu.Items.RemoveAt(0);
          item.Items.Add(subItem);
        }

        contextMenu.Items.Add(item);
      }

      // The online-collaboration items come last, after a separator when the menu already has
      // entries.
      if (App.CurrentSession.Bureau.UsesOnline)
      {
        AddInviteToVismaOnlineMenuItem(contextMenu, selectedCustomer);
      }
    }

    #endregion
    #region Databas - Check in/check out

    /// <summary>
    /// Runs the check-out and then always restores the main server API and drops the alternate one.
    /// This finally block also covers the return after an SQL error, which doesn't switch back by
    /// itself.
    /// </summary>
    private void HandleCheckOutExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        HandleCheckOut();
      }
      finally
      {
        App.SetBureauServerAPI(true);
        App.ExitAltBureauServerAPI();
      }
      return;
    }

    /// <summary>
    /// Tests write access by creating a scratch file in the directory, writing one byte, closing it
    /// and deleting it. Any exception, including one from the delete, is logged and reported as no
    /// access.
    /// </summary>
    private bool VerifyFileAccessRights(string dirName)
    {
      string testFile = string.Empty;
      try
      {
        DirectoryInfo dInfo = new DirectoryInfo(dirName);
        testFile = Path.Combine(dirName, "tmp23.bin");
        FileStream FS1 = File.Create(testFile);
        FS1.WriteByte(1);
        FS1.Close();
        File.Delete(testFile);
        return true;
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
        Trace.Write("VerifyFileAccessRights failed: " + testFile + ". Felkod" + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Checks the selected customer out of the server database. It prepares the alternate API on
    /// the same database name and verifies write access to the check-out directory. It creates the
    /// bureau database if needed and brings its tables to the current version. Only then does it
    /// switch back to the main API and let CheckInOut do the check-out. Afterwards the cached
    /// check-outs of the customer and of the spouse are reloaded, so menus and can-execute rules
    /// see the new state.
    /// </summary>
    private void HandleCheckOut()
    {
      if (App.QuerySave().IsCanceled)
        return;

      // Return if customer already is checked out.
      if (!App.CurrentSession.ServerDatabase)
        return;

      // WaitCursor is disposed when the using block ends, and that includes every early return.
      using (new WaitCursor())
      {
        // Save off database name
        string databaseName = App.CurrentSession.DatabaseName;

        // Save off bureau id
        Guid bureauId = App.CurrentSession.Bureau.BureauId;

        // Create AltAPI
        App.InitAltBureauServerAPI(false);
        // The alternate API gets the session's database name. SetBureauServerAPI(false) then
        // selects it, and each early return inside the following try calls
        // SetBureauServerAPI(true) before leaving.
        App.AltServerBLLObject.SessionData.SetDatabaseName(databaseName);
        App.SetBureauServerAPI(false);

        Customer customer;
        try
        {
          // Before performing check out operations, verify that the program may create files in the check out directory
          string workingDirectory = BureauServer.AppInfo.AppDirUtil.CheckOutBaseDataDirectory;
          // This is checked before any database work, so a missing write right stops the check-out
          // before anything is created.
          if (!VerifyFileAccessRights(workingDirectory))
          {
            Message.Error(string.Format("Programmet har inte rättigheter att skapa filer i katalogen {0}. Kontrollera att programmet är korrekt installerad.\n\n", workingDirectory));
            App.SetBureauServerAPI(true);
            return;
          }

          // Create the database if needed
          App.CreateBureauDatabase(App.CurrentSession.DatabaseName);

          // Check the version of the local database
          switch (App.BureauServerAPI.CheckDBVersion(bureauId))
          {
            // NotSupported and Newer abort the check-out. Updateable and NotFullySupported have
            // their tables updated first. Current, or any other value, continues without changes.
            case DBVersionEnum.NotSupported:
              Message.Error("Den utcheckade byrån är antingen skadad eller skapad med en så tidig betaversion att den inte längre går att använda.");
              App.SetBureauServerAPI(true);
              return;

            case DBVersionEnum.Updateable:
            case DBVersionEnum.NotFullySupported:
              // Check if update of local database and update if needed
              App.BureauServerAPI.UpdateDatabaseTables(App.CurrentSession.DatabaseName);
              break;

            case DBVersionEnum.Newer:
              Message.Error("Den utcheckade byråns databas har uppdaterats till en senare version. Du måste installera en nyare version av programmet för att kunna logga in i byrån.");
              App.SetBureauServerAPI(true);
              return;
          }
        }
        catch (System.Data.SqlClient.SqlException e)
        {
          // An SqlException from any step in the try ends the check-out with a message that names
          // the server instance. The full exception text goes to the trace.
          Message.Error(String.Format("Programmet kan inte få kontakt med SQL-servern {0}. Kontrollera att den är korrekt installerad.", App.CurrentSession.DatabaseServerInstance));
          Trace.Write(String.Format("The application is unable to contact the SQL-server {0}. Check that the server is correctly installed.\n\nException: {1}", App.CurrentSession.DatabaseServerInstance, e.ToString()));
          return;
        }

        // Reset the API for using the selected database
        App.SetBureauServerAPI(true);

        // Turn on same settings in the database too
        if (!App.CurrentSession.Galbemex_BureauAppSettings.CheckoutUsedInDatabase)
          App.CurrentSession.Galbemex_BureauAppSettings.CheckoutUsedInDatabase = true;

        // The complete customer is loaded from the server API, not taken from the list entry,
        // before it is handed to CheckInOut.
        customer = App.BureauServerAPI.Customers.GetComplete((Guid)plCustomer.Selected.CustomerId);

        var checkInOut = new KlientDLL.CheckInOut(customer);

        checkInOut.CheckOut();

        // The list entry at the selected index gets fresh check-outs.
        // HasProgramUserCheckedOutItems and the menus then see the new state without a full
        // reload.
        var cu = plCustomer.BusinessObjectList.GetAt(plCustomer.EntityListSelectedIndex) as Customer;
        if (cu != null)
          cu.CheckOuts = App.BureauServerAPI.CheckOuts.GetCheckOuts(cu.CustomerId);

        // When a spouse personal number is set, the first customer found with that number also
        // gets its list entry's check-outs reloaded. GetBOIndexFromUniqueId picks the entry, and a
        // null result is skipped.
        if (!customer.SpousePNo.IsEmpty())
        {
          List<Customer> cus =
            App.BureauServerAPI.Customers.GetCustomerFromPersonalNo(customer.SpousePNo, false);
          if (cus.Count >= 1)
          {
            int index = plCustomer.GetBOIndexFromUniqueId(cus[0].CustomerId);
            Customer r = plCustomer.BusinessObjectList.GetAt(index) as Customer;
            if (r != null)
              r.CheckOuts = App.BureauServerAPI.CheckOuts.GetCheckOuts(r.CustomerId);
          }
        }

        // Raising BusinessObjectList updates both sub-controls. InvalidateRequerySuggested makes
        // WPF re-run every CanExecute, so the check-in and check-out commands switch state at
        // once.
        plCustomer.OnPropertyChanged("BusinessObjectList");
        CommandManager.InvalidateRequerySuggested();
      }
    }

    /// <summary>
    /// Exceptions are shown through ExceptionAlert and then rethrown to the command system.
    /// </summary>
    private void HandleCheckInExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        HandleCheckIn();
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
        throw;
      }
      return;
    }

    /// <summary>
    /// Checks the selected customer in from a checked-out bureau. The alternate API is opened with
    /// the current database name, and both databases must report the Current version. After CheckIn
    /// the list is refreshed and the alternate API closed. If the current user then has no local
    /// mission data left, the next login type becomes Server and the main window reopens the
    /// bureau.
    /// </summary>
    private void HandleCheckIn()
    {
      if (App.QuerySave().IsCanceled)
        return;

      // Return if customer already is checked in.
      if (App.CurrentSession.ServerDatabase)
        return;

      using (new WaitCursor())
      {
        // Save off database name
        string databaseName = App.CurrentSession.DatabaseName;

        // Save off bureau id
        Guid bureauId = App.CurrentSession.Bureau.BureauId;

        // Create AltAPI
        App.InitAltBureauServerAPI(true, databaseName);

        // Check that the version of the local database is the same as the version in the server database

        if (App.AltServerBLLObject.CheckDBVersion(bureauId) != DBVersionEnum.Current)
        {
          Message.Error("Den utcheckade byrån och byrån på servern har olika versionsdatum. Prova att logga in på servern.");
          App.SetBureauServerAPI(true);
          return;
        }

        var checkInOut = new KlientDLL.CheckInOut(plCustomer.Selected);

        checkInOut.CheckIn();

        Refresh();

        plCustomer.OnPropertyChanged("BusinessObjectList");
        CommandManager.InvalidateRequerySuggested();

        // The alternate API is closed here on the success path. The version-mismatch return above
        // only switches back with SetBureauServerAPI(true).
        App.ExitAltBureauServerAPI();

        // Close the checked out bureau when the current user has no more local mission data.
        if (App.BureauServerAPI.CheckOuts.HasLocalMissionData(App.CurrentSession.ProgramUser.ProgramUserId)) return;

        // No mission data remains to check in to server or send back to bureau
        (Application.Current as App).LocalSettings.LoginSettings.LastLoginType = Settings.LoginSettings.LoginTypeEnum.Server;

        Message.Info("Eftersom det inte finns någon mer utcheckad kund kommer den utcheckade byrån att stängas.");
        (Application.Current.MainWindow as ApplicationMainWindow).OpenBureau();
      }
    }

    /// <summary>
    /// Refresh and the property change run after the restore, so the list and the command states
    /// show the restored check-out state. Exceptions are alerted and rethrown.
    /// </summary>
    private void HandleRestoreCheckOutExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        HandleRestoreCheckOut();
        Refresh();
        plCustomer.OnPropertyChanged("BusinessObjectList");
        CommandManager.InvalidateRequerySuggested();
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
        throw;
      }
      return;
    }

    /// <summary>
    /// Restores a check-out from the server side. It runs only on the server database and only with
    /// a selected customer.
    /// </summary>
    private void HandleRestoreCheckOut()
    {
      if (App.QuerySave().IsCanceled)
        return;

      // Return if customer already is checked in.
      if (!App.CurrentSession.ServerDatabase)
        return;

      if (plCustomer == null || plCustomer.Selected == null)
        return;

      var checkInOut = new KlientDLL.CheckInOut(plCustomer.Selected);

      // After the restore the cached CheckOuts are cleared, so HasProgramUserCheckedOutItems loads
      // them again on its next call.
      checkInOut.RestoreCheckOut();

      // Clear memory value for optimisation
      if (plCustomer.Selected != null)
        plCustomer.Selected.CheckOuts = null;
    }

    private void HandleUpdateCheckOutExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        HandleUpdateCheckOut();
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
        throw;
      }
      return;
    }

    /// <summary>
    /// Refreshes an existing check-out from a checked-out bureau. It makes the same version check
    /// as check-in, and it reloads the customer complete before calling UpdateCheckOut. It does
    /// nothing on the server database.
    /// </summary>
    private void HandleUpdateCheckOut()
    {
      if (App.QuerySave().IsCanceled)
        return;

      // Return if customer already is checked in.
      if (App.CurrentSession.ServerDatabase)
        return;

      // Save off database name
      string databaseName = App.CurrentSession.DatabaseName;

      // Save off bureau id
      Guid bureauId = App.CurrentSession.Bureau.BureauId;

      // Create AltAPI
      App.InitAltBureauServerAPI(true, databaseName);

      // Check that the version of the local database is the same as the version in the server database

      if (App.AltServerBLLObject.CheckDBVersion(bureauId) != DBVersionEnum.Current)
      {
        Message.Error("Den utcheckade byrån och byrån på servern har olika versionsdatum. Prova att logga in på servern.");
        App.SetBureauServerAPI(true);
        return;
      }

      var checkInOut =
        new KlientDLL.CheckInOut(
          App.BureauServerAPI.Customers.GetComplete(plCustomer.Selected.CustomerId));

      checkInOut.UpdateCheckOut();

      plCustomer.OnPropertyChanged("BusinessObjectList");

      Refresh();

      CommandManager.InvalidateRequerySuggested();

      App.ExitAltBureauServerAPI();
    }

    /// <summary>
    /// Check-out needs the app-level possibility flag and a selected customer that belongs to a
    /// bureau (non-empty BureauId). It also needs participation, unless the bureau skips
    /// participant checks.
    /// </summary>
    private void HandleCheckOutCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = App.CheckOutPossible && plCustomer.Selected != null &&
                     plCustomer.Selected.BureauId != Guid.Empty &&
                     (App.CurrentSession.Bureau.NoParticipantCheck ||
                      ParticipateOrHasMissionForCustomer());
    }

    /// <summary>
    /// Check-in is offered only when the current user holds at least one check-out of the selected
    /// customer, for any mission, because null is passed as the mission.
    /// </summary>
    private void HandleCheckInCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      bool hasCheckOuts = false;
      if (plCustomer.Selected != null)
      {
        hasCheckOuts = HasProgramUserCheckedOutItems(null);
      }
      e.CanExecute = App.CheckInPossible && hasCheckOuts &&
                     (App.CurrentSession.Bureau.NoParticipantCheck ||
                      ParticipateOrHasMissionForCustomer());
    }

    private bool HasProgramUserCheckedOutItems(Guid? MissionId)
    {
      if (plCustomer == null || plCustomer.Selected == null)
        return false;
      return HasProgramUserCheckedOutItems(plCustomer.Selected, MissionId);
    }

    /// <summary>
    /// Loads the customer's check-outs on first use and caches them on the customer, then reports
    /// whether any belongs to the current program user. A null MissionId accepts every mission;
    /// otherwise only check-outs with that mission id count. For example, with Accounting checked
    /// out by the current user and Salaries by another user, SalariesId gives false and null gives
    /// true.
    /// </summary>
    private static bool HasProgramUserCheckedOutItems(Customer selectedCustomer, Guid? MissionId)
    {
      if (selectedCustomer.CheckOuts == null)
      {
        selectedCustomer.CheckOuts =
          App.BureauServerAPI.CheckOuts.GetCheckOuts(selectedCustomer.CustomerId);
      }

      ProgramUser programUser = (ProgramUser)App.CurrentSession.ProgramUser;

      var checkOuts = selectedCustomer.CheckOuts;

      if (checkOuts == null || programUser == null)
      {
        return false;
      }

      foreach (var checkOut in checkOuts)
      {
        if (MissionId != null && MissionId != checkOut.MissionId)
        {
          continue;
        }
        if (checkOut.ProgramUserId == programUser.ProgramUserId)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Copying and creating customers both need NewCustomer authority. Without it the command is
    /// off, and with it the base rule decides.
    /// </summary>
    protected override void HandleCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!App.HasAuthority(AuthorityItemEnum.NewCustomer))
      {
        e.CanExecute = false;
        return;
      }
      base.HandleCopyCanExecute(sender, e);
    }

    protected override void HandleNewCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!App.HasAuthority(AuthorityItemEnum.NewCustomer))
      {
        e.CanExecute = false;
        return;
      }

      base.HandleNewCanExecute(sender, e);
    }

    /// <summary>
    /// Delete needs a selected customer and DeleteCustomer authority for that specific customer
    /// before the base rule is asked.
    /// </summary>
    protected override void HandleDeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (plCustomer.Selected == null ||
          !App.HasAuthority(AuthorityItemEnum.DeleteCustomer, plCustomer.Selected))
      {
        e.CanExecute = false;
        return;
      }

      base.HandleDeleteCanExecute(sender, e);
    }

    /// <summary>
    /// Restore is guarded by RestoreCheckOut authority and the check-out possibility flag.
    /// Participation is not checked.
    /// </summary>
    private void HandleRestoreCheckOutCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = App.CheckOutPossible && plCustomer.Selected != null &&
                     App.HasAuthority(AuthorityItemEnum.RestoreCheckOut);
    }

    /// <summary>
    /// Update uses the check-in possibility flag, matching HandleUpdateCheckOut, which does nothing
    /// on the server database.
    /// </summary>
    private void HandleUpdateCheckOutCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = plCustomer.Selected != null && App.CheckInPossible &&
                     (App.CurrentSession.Bureau.NoParticipantCheck ||
                      ParticipateOrHasMissionForCustomer());
    }

    /// <summary>
    /// These instance wrappers resolve the selected customer and return false when there is none.
    /// </summary>
    public bool HasProgramStart(ApplEnum application)
    {
      if (plCustomer == null || plCustomer.Selected == null)
        return false;
      return HasProgramStart(application, plCustomer.Selected);
    }

    public bool ParticipateOrHasMissionForCustomer(MissionEnum mission)
    {
      if (plCustomer == null || plCustomer.Selected == null)
        return false;
      return ParticipateOrHasMissionForCustomer(mission, plCustomer.Selected);
    }

    #endregion
    #region Databas - Programstart

    /// <summary>
    /// Asks the customer whether the current program user may start the application. A null
    /// customer gives false.
    /// </summary>
    public static bool HasProgramStart(ApplEnum application, Customer customer)
    {
      if (customer == null)
        return false;

      return customer.HasProgramStart(App.CurrentSession.ProgramUser.ProgramUserId,
        application);
    }

    /// <summary>
    /// Mission-specific authorization for the current user. The Customer-only overload below checks
    /// the customer as a whole instead.
    /// </summary>
    public static bool ParticipateOrHasMissionForCustomer(MissionEnum mission,
      Customer customer)
    {
      if (customer == null)
        return false;

      return customer.UserIsAuthorizedToWorkWithCustomerForCertainMission(
        App.CurrentSession.ProgramUser.ProgramUserId,
        mission);
    }

    public bool ParticipateOrHasMissionForCustomer()
    {
      if (plCustomer == null || plCustomer.Selected == null)
        return false;
      return ParticipateOrHasMissionForCustomer(plCustomer.Selected);
    }

    public static bool ParticipateOrHasMissionForCustomer(Customer customer)
    {
      if (customer == null)
        return false;

      return customer.UserIsAuthorizedToWorkWithCustomer(
        App.CurrentSession.ProgramUser.ProgramUserId, true);
    }

    /// <summary>
    /// Rebuilds the start button's context menu for the selected customer and opens it below the
    /// button. An empty menu shows an error about missing programs and services instead. Failures
    /// while showing that message are only alerted.
    /// </summary>
    private void HandleRunExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (!App.QuerySave().IsCanceled)
      {
        ContextMenu contextMenu = startBTN.ContextMenu;
        FillStartMenu(ref contextMenu, plCustomer.Selected);
        if (contextMenu.Items.Count == 0)
        {
          try
          {
            Message.Error("Du har inte tillgång till några program eller tjänster för denna kund.\n\n" +
                          "Se över inställningarna på flikarna \"Uppdragsval\" och \"Program och tjänster\".");
          }
          catch (Exception ex)
          {
            Debug.ExceptionAlert(ex);
          }
          return;
        }
        startBTN.ContextMenu.PlacementTarget = startBTN;
        startBTN.ContextMenu.Placement = PlacementMode.Bottom;
        startBTN.ContextMenu.IsOpen = true;
      }
    }

    private void HandleRunCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = (plCustomer != null && plCustomer.Selected != null);
    }

    #endregion

    #region Databas - Skicka

    /// <summary>
    /// Send items are told apart by their Name. SieFile leads to the online SIE4 send, and every
    /// other name uses a SendReceive helper that is disposed at the end. The send/receive settings
    /// are saved afterwards, whichever path ran.
    /// </summary>
    private void HandleSendMenu_Click(object sender, RoutedEventArgs e)
    {
      if (App.QuerySave().IsCanceled)
        return;

      if (e.Source is MenuItem)
      {
        MenuItem clickedItem = (e.Source as MenuItem);
        if (!clickedItem.Name.Equals("SieFile"))
        {
          using (KlientDLL.SendReceive sr = new KlientDLL.SendReceive())
          {
            switch (clickedItem.Name)
            {
              case "NewSalariesBackup": sr.SendLon();
                break;

              case "AnnualAccounting": sr.SendBokslut();
                break;

              case "CorpGroupAccounting": sr.SendKoncern();
                break;

              case "AuditingBase": sr.SendRevisionsunderlag();
                break;

              case "Auditing": sr.SendRevisionsakt();
                break;

              // AccountingBackup needs the external application DLL. Without it only an
              // informational message is shown and nothing is sent.
              case "AccountingBackup":
                if (ExternalAppControl.ExternalAppControl.IsExcternalAppDllPresent(ApplEnum.Admin))
                {
                  BravarelHelper.SendExternalAppBackup(plCustomer.Selected,
                    ApplEnum.Admin);
                }
                else
                {
                  Message.Info(
                    "För att kunna välja detta menyval måste Visma Administration uppdateras till senaste version. I annat fall måste säkerhetskopian skapas inifrån Visma Administration.");
                }
                break;

              case "BravarelBackup":
                BravarelHelper.SendExternalAppBackup(plCustomer.Selected, ApplEnum.Bravarel);
                break;
            }
          }
        }
        else
        {
          HandleSendVismaOnline();
        }
        (Application.Current as App).LocalSettings.SendReceiveSettings.Save();
      }
    }

    #endregion

    #region Databas - Receive

    /// <summary>
    /// Receive items are told apart by their Name. Limited-subscription installations stop with a
    /// message before any receive. After the switch, the settings are saved and four data-affected
    /// events are raised, for customers, customer persons, persons and notes, so listeners can
    /// reload that data.
    /// </summary>
    private void HandleReceiveMenu_Click(object sender, RoutedEventArgs e)
    {
      if (App.QuerySave().IsCanceled)
        return;

      if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
        return;

      if (e.Source is MenuItem)
      {
        MenuItem clickedItem = (e.Source as MenuItem);

        ExternalAppControl.ExternalAppControl externalAppControl = new ExternalAppControl.ExternalAppControl();

        using (KlientDLL.SendReceive sr = new KlientDLL.SendReceive())
        {
          switch (clickedItem.Name)
          {
            case "AccountingBackup":
              if (ExternalAppControl.ExternalAppControl.IsExcternalAppDllPresent(
                    ApplEnum.Admin))
              {
                // An empty receive folder defaults to the user's Documents folder
                // (SpecialFolder.Personal). That value is stored and saved with the settings after
                // the switch.
                if (((App.Current as App).LocalSettings.SendReceiveSettings.ReceiveAdminPath)
                    .IsEmpty())
                  (Application.Current as App).LocalSettings.SendReceiveSettings
                      .ReceiveAdminPath =
                    Environment.GetFolderPath(
                      Environment.SpecialFolder.Personal);

                BravarelHelper.ReceiveExternalAppBackup(plCustomer.Selected,
                  ApplEnum.Admin,
                  (Application.Current as App).LocalSettings.SendReceiveSettings
                  .ReceiveAdminPath);
              }
              else
              {
                sr.ReceiveAdmBup();
              }

              break;

            case "BravarelBackup":
              if (((App.Current as App).LocalSettings.SendReceiveSettings.ReceiveBravarelPath)
                  .IsEmpty())
                (Application.Current as App).LocalSettings.SendReceiveSettings
                    .ReceiveBravarelPath =
                  Environment.GetFolderPath(
                    Environment.SpecialFolder.Personal);
              BravarelHelper.ReceiveExternalAppBackup(plCustomer.Selected,
                ApplEnum.Bravarel,
                (Application.Current as App).LocalSettings.SendReceiveSettings.ReceiveBravarelPath);

              break;

            case "FirmaBackup":
              sr.ReceiveFirma(new KlientDLL.Backup(eBackupType.BACKUP));

              break;

            case "OldSalariesBackup":
              sr.ReceiveLonBup();
              break;

            case "NewSalariesBackup":
              sr.ReceiveLon(new KlientDLL.Backup(eBackupType.BACKUP));

              break;

            case "InventoryBackup":
              sr.ReceiveAnlBup();
              break;

            case "AnnualAccounting":
              sr.ReceiveBokslut();

              break;

            case "CorpGroupAccounting":
              sr.ReceiveKoncern();

              break;

            case "AuditingBase":
              sr.ReceiveRevisionsunderlag();

              break;

            case "Auditing":
              sr.ReceiveRevisionsakt();

              break;

            // ImportSIE is called with an empty name rather than with a path chosen here.
            case "SIE":
              string fakeFileName = string.Empty;
              sr.ImportSIE(fakeFileName);
              break;

            case "Time":
              sr.ReceiveFaktura();
              break;

            case "IncomeTax":
              sr.TransferSkatt();
              break;

            // The flag is turned off for the import and turned back on in the finally block, so a
            // failing import doesn't leave it off. RefreshAll then reloads all customers once.
            case "SRU":
              // No need to update
              ApplicationMainWindow.KlientDLLInstance.UpdateCustomerMucInCreateCustomer = false;
              try
              {
                sr.ImportSRU(new KlientDLL.ImportSRU());
              }
              finally
              {
                ApplicationMainWindow.KlientDLLInstance.UpdateCustomerMucInCreateCustomer = true;
                RefreshAll();
              }
              break;
          }
        }
        (Application.Current as App).LocalSettings.SendReceiveSettings.Save();
        PLBase.RaiseAppDataAffectedEvent(this,
          new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup,
            typeof(Customer)));
        PLBase.RaiseAppDataAffectedEvent(this,
          new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup,
            typeof(CustomerPerson)));
        PLBase.RaiseAppDataAffectedEvent(this,
          new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup,
            typeof(Person)));
        PLBase.RaiseAppDataAffectedEvent(this,
          new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup,
            typeof(Note)));
      }
    }


    #endregion

    /// <summary>
    /// Sends SIE4 data for the selected customer online. The dialog chooses between a file the user
    /// picks and auto-generation. Auto-generation first tries the external integration program, and
    /// stops when that ran. Otherwise the standard accounting program writes the file to the temp
    /// folder. A generation failure shows a message built for that program and skips the upload.
    /// </summary>
    private void HandleSendVismaOnline()
    {
      OnlineSummaryOfEconomyDialog sendDialog =
        new OnlineSummaryOfEconomyDialog();

      //default menuitem/fileformat
      sendDialog.StandardAccountingAppl = plCustomer.Selected.StandardAccountingApplication;

      if (sendDialog.ShowDialog(Application.Current.MainWindow) == DialogResult.OK)
      {
        using (new WaitCursor())
        {
          SIE4FilePath = sendDialog.SIEFilePath;
          SIE4FilePeriod = sendDialog.ShowPeriod;
          // IsChecked is nullable, and only an explicit true counts.
          SIE4AutoGenerate = sendDialog.radiobuttonAutoGenerate.IsChecked.HasValue
                             && sendDialog.radiobuttonAutoGenerate.IsChecked.Value;
          // standardprogram är VA, EF eller Bravarel
          string errorFormat = string.Empty;
          bool printError = false;

          if (SIE4AutoGenerate)
          {
            //om VA/EF: föregående år eller innevarande
            bool getPrevYear = (plCustomer.Selected.StandardAccountingApplication == ApplEnum.Admin
                                || plCustomer.Selected.StandardAccountingApplication ==
                                ApplEnum.Firma) &&
                               sendDialog.radiobuttonAutoGeneratePrevYear.IsChecked.HasValue
                               && sendDialog.radiobuttonAutoGeneratePrevYear.IsChecked.Value;

            // The previous-year choice only applies to ApplEnum.Admin and ApplEnum.Firma; for
            // other standard programs getPrevYear is false whatever the dialog says.
            string errorMessage = string.Empty;
            var appName = plCustomer.Selected.ApplicationSelections
              .Applications[plCustomer.Selected.StandardAccountingApplication].ApplicationName;
            // A true result means the external program was started and has exited. Its upload
            // replaces UploadSIEFile, so the method returns without calling it.
            if (GenerateAndUploadViaExternProgram(plCustomer.Selected.StandardAccountingApplication,
                  getPrevYear, SIE4FilePeriod))
            {
              return;
            }

            if (!GetSIE4FileFromStandardAccAppl(out errorMessage, getPrevYear))
            {
              if (plCustomer.Selected.StandardAccountingApplication == ApplEnum.Admin
                  ||
                  plCustomer.Selected.StandardAccountingApplication ==
                  ApplEnum.Firma)
              {
                errorFormat =
                  "Fel vid generering av SIE4-fil, överföringen avbryts.\r\n\r\nDetta kan bero på att:\r\n\r\n- du har {0} öppet i annat fönster. Avsluta programmet och prova att skicka SIE-filen igen.\r\n\r\n- du inte har lagt upp kundens företag i {0}. Starta programmet från Visma Byråstöd och lägg upp företaget. Stäng sedan {0} och prova att skicka SIE-filen igen.\r\n\r\n- du inte har skapat innevarande räkenskapsår i {0}.\r\n\r\n- företaget är utcheckat.";
              }
              else if (plCustomer.Selected.StandardAccountingApplication ==
                       ApplEnum.Bravarel)
              {
                errorFormat = "Fel vid generering av SIE4-fil, överföringen avbryts.\r\n\r\n";
                if (errorMessage.IsEmptyTrimEnd())
                {
                  errorFormat +=
                    "Detta kan bero på att:\r\n\r\n- du har {0} öppet i annat fönster. Avsluta programmet och prova att skicka SIE-filen igen.\r\n\r\n- du inte har lagt upp kundens företag i {0}. Starta programmet från Visma Byråstöd och lägg upp företaget. Stäng sedan {0} och prova att skicka SIE-filen igen.\r\n\r\n- företaget är utcheckat.\n";
                }
                else
                {
                  errorFormat += errorMessage;
                }
              }
              else
              {
                errorFormat = "Felaktigt angivet standardprogram för uppdraget Redovisning.";
              }

              // {0} in every message is filled with the name of the standard accounting
              // application. The Bravarel text taken from errorMessage is also passed through
              // Format, so braces in it would be read as format items.
              errorFormat = string.Format(errorFormat, appName);
              printError = true;
            }
          }

          // Uploads a file the user picked, or one that was generated without error. errorFormat
          // stays empty when there was no failure.
          if (!printError) UploadSIEFile();

          if (errorFormat.Length > 0)
            Message.Error(errorFormat);
        }
      }
    }


    /// <summary>
    /// Reads a value from the 32-bit App Paths registry entry for the integration executable. An
    /// empty keyName reads the key's default value. A missing key, or any exception, leaves the
    /// result empty.
    /// </summary>
    private string GetRegistryKeyAdminEcoIntegration(string keyName)
    {
      string value = string.Empty;

      try
      {
        RegistryKey key =
          Util.SystemUtil.SystemUtility.GetLocalMachineSoftwareKey32(false)
            .OpenSubKey("Microsoft\\Windows\\CurrentVersion\\App Paths\\AdminEcoIntegration.exe", false);
        if (key != null)
        {
          value = (string)key.GetValue(keyName);
          key.Close();
        }
      }
      catch
      {
        
      }

      return value;
    }

    /// <summary>
    /// Each argument is wrapped in double quotes on the command line, so quotes inside the value
    /// are removed; a"b becomes ab. Null stays null.
    /// </summary>
    private static string StripQuotes(string value)
    {
      return value == null ? null : value.Replace("\"", string.Empty);
    }

    /**
     * Generate file and upload via external program
     */
    private bool GenerateAndUploadViaExternProgram(ApplEnum accountingAppl, bool bGetPrevYear, DateTime SIE4FilePeriod)
    {
      // Only ApplEnum.Admin with an installed program uses the external program. False tells the
      // caller to generate the file itself.
      if (accountingAppl != ApplEnum.Admin ||
          !(Application.Current as App).LocalSettings.PathSettings.IsApplicationInstalled(accountingAppl))
      {
        return false;
      }

      try
      {
        var customer = plCustomer.Selected;

        // The executable's path comes from the registry. Without it, the executable is looked for
        // in the accounting program's own directory.
        var adminEcoIntegrationPath = GetRegistryKeyAdminEcoIntegration(string.Empty);
        if (adminEcoIntegrationPath.IsEmpty())
        {
          adminEcoIntegrationPath = Path.Combine(
            Path.GetDirectoryName(
              (Application.Current as App).LocalSettings.PathSettings.GetProgramPath(
                accountingAppl)),
            "AdminEcoIntegration.exe");
        }

        // This is the customer's data directory for the program. Trailing backslashes are trimmed
        // from both directory arguments below.
        string pathToCustomerDir =
          App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customer.CustomerNo,
            accountingAppl).AppendToResult(string.Empty, @"\");
        string pathToAdminDir =
          App.CurrentSession.Bureau.CommonFilesPathAdmin;

        // A missing executable returns false, so the caller falls back to generating the file
        // itself.
        if (!File.Exists(adminEcoIntegrationPath))
        {
          return false;
        }

        // Today's date is sent unless the previous year is asked for. In that case the end date of
        // the last fiscal year that ended before today is parsed, and a missing or unparsable date
        // returns false.
        DateTime dtDate = DateTime.Today; /* defaultvärdet om funktionen inte kan läsa ut datum från fil */

        if (bGetPrevYear)
        {
          string ISODate =
            GetDatePrevAccountingYear(); /* funktionen returnerar datumformatet med streck mellan talen */

          if (ISODate.IsEmpty() ||
              !ISODate.TryParseDateTimeISO(out dtDate))
          {
            return false;
          }
        }

        ProcessStartInfo processStartInfo = new ProcessStartInfo();
        processStartInfo.FileName = adminEcoIntegrationPath;
        var fvi = FileVersionInfo.GetVersionInfo(adminEcoIntegrationPath);
        // The executable's file version decides the argument count. Versions 1.0 and 0.0 get six
        // arguments; 1.1, 2.0 and later get a seventh, the main window handle. The period is the
        // first seven characters of its ISO date, and only the six-argument form sends an empty
        // string when no period was chosen.
        if (fvi.FileMajorPart > 1 || fvi.FileMinorPart > 0)
        {
          /* arguments ska skickas som 7 argument */
          processStartInfo.Arguments = string.Format(
            "\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" \"{6}\"",
            pathToAdminDir.TrimEnd('\\'), pathToCustomerDir.TrimEnd('\\'),
            StripQuotes(App.CurrentSession.ProgramUser.EmailWork),
            customer.OnlineCompanyGuid.ToString(), dtDate.ToJulianDate().ToString(),
            SIE4FilePeriod.ToStringISODate().SubstringSafe(0, 7),
            new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle.ToString());
        }
        else
        {
          processStartInfo.Arguments = string.Format(
            "\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\"", pathToAdminDir.TrimEnd('\\'),
            pathToCustomerDir.TrimEnd('\\'), StripQuotes(App.CurrentSession.ProgramUser.EmailWork),
            customer.OnlineCompanyGuid.ToString(), dtDate.ToJulianDate().ToString(),
            SIE4FilePeriod == DateTime.MinValue ? "" : SIE4FilePeriod.ToStringISODate().SubstringSafe(0, 7));
        }
        processStartInfo.WorkingDirectory = pathToCustomerDir;
        // WaitForExit blocks the UI thread until the external program ends.
        Process process = Process.Start(processStartInfo);
        process.WaitForExit();
      }
      catch (Exception exc)
      {
        // Any failure is alerted and traced and returns false, so the caller falls back to
        // generating the file itself.
        Debug.ExceptionAlert(exc);
        Trace.ExceptionWrite("GenerateAndUploadViaExternProgram failed", exc);
        return false;
      }
      return true;
    }

    /**
       * Funktionen returnerar datumformatet med streck mellan talen
       */
    private string GetDatePrevAccountingYear()
    {
      // Finds the end date of the last fiscal year, in list order, that ended before today.
      // FindLast returns null when none did, and the resulting exception is caught, giving the
      // empty string the callers test for.
      DateTime now = DateTime.Today;
      try
      {
        return plCustomer.Selected.FiscalYears.FindLast(fy => fy.EndDate < now).EndDate
          .ToStringISODate();
      }
      catch
        (Exception)
      {
        return "";
      }
    }


    /// <summary>
    /// Generates the SIE4 file for the standard accounting program in the temp folder and points
    /// SIE4FilePath at it. errorMessage is filled only by the paths that use ExternalAppControl,
    /// with a generic text when they report none. Unsupported standard programs return false with
    /// no message.
    /// </summary>
    public bool GetSIE4FileFromStandardAccAppl(out string errorMessage, bool bGetPrevYear)
    {
      errorMessage = string.Empty;

      // The name pattern is SIE4_<customer number>_YYYYMMDDhhmmss-style: dashes and colons are
      // removed from the ISO date-time and the T becomes an underscore, giving YYYYMMDD_hhmmss.
      string filename = string.Format("SIE4_{0}_{1}.se", plCustomer.Selected.CustomerNo,
        DateTime.Now.ToStringISODateTime().Replace("-", "").Replace("T", "_").Replace(":", string.Empty));
      SIE4FilePath = Path.Combine(Path.GetTempPath(), filename);

      // Admin uses ExternalAppControl when its DLL is present; that path always passes today's
      // date. Otherwise the interop call gets the database folder and the common-files folder, and
      // with bGetPrevYear also the previous fiscal year's end date.
      if (plCustomer.Selected.StandardAccountingApplication.Equals(ApplEnum.Admin))
      {
        if (ExternalAppControl.ExternalAppControl.IsExcternalAppDllPresent(ApplEnum.Admin))
        {
          var operationStatus =
            ExternalAppControl.ExternalAppControl.GetSIEFile(ApplEnum.Admin, plCustomer.Selected, DateTime.Today,
              SIE4FilePath);
          if (operationStatus.IsOperationOK)
          {
            return true;
          }

          if (operationStatus.IsInstalled)
          {
            errorMessage = operationStatus.ErrorText;
          }
          else
          {
            errorMessage = "Applikationen är inte installerad.";
          }

          if (errorMessage.IsEmpty())
            errorMessage = "Okänt fel.";

          return false;
        }
        else
        {
          string adminDbPath =
            App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(
              plCustomer.Selected.CustomerNo, ApplEnum.Admin);
          string commonFilesPath =
            App.CurrentSession.Bureau.CommonFilesPathAdmin;

          if (bGetPrevYear)
          {
            string prevPeriodDate = GetDatePrevAccountingYear();
            if (prevPeriodDate.IsEmpty())
            {
              return false;
            }

            return KlientInterop.GetSIEFileFromAdminSpecificDate(
              AssemblyInfo.EntryAssemblyProduct, adminDbPath,
              commonFilesPath, filename, Path.GetTempPath(), prevPeriodDate);
          }

          return KlientInterop.GetSIEFileFromAdmin(AssemblyInfo.EntryAssemblyProduct,
            adminDbPath, commonFilesPath, filename, Path.GetTempPath());
        }
      }
      else if (plCustomer.Selected.StandardAccountingApplication.Equals(ApplEnum.Bravarel))
      {
        var operationStatus =
          ExternalAppControl.ExternalAppControl.GetSIEFile(ApplEnum.Bravarel, plCustomer.Selected, DateTime.Today,
            SIE4FilePath);
        if (operationStatus.IsOperationOK)
        {
          return true;
        }

        if (operationStatus.IsInstalled)
        {
          errorMessage = operationStatus.ErrorText;
        }
        else
        {
          errorMessage = "Applikationen är inte installerad.";
        }

        if (errorMessage.IsEmpty())
          errorMessage = "Okänt fel.";

        return false;
      }
      else if (plCustomer.Selected.StandardAccountingApplication.Equals(ApplEnum.Firma))
      {
        // Firma passes the program's directory, that is, the program path without its file name.
        // An empty program path is passed on unchanged.
        string compactDbPath =
          App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(
            plCustomer.Selected.CustomerNo, ApplEnum.Firma);
        string compactPath =
          (Application.Current as App).LocalSettings.PathSettings.GetProgramPath(
            ApplEnum.Firma);
        if (!compactPath.IsEmpty())
        {
          compactPath = Path.GetDirectoryName(compactPath);
        }

        if (bGetPrevYear)
        {
          string prevPeriodDate = GetDatePrevAccountingYear();
          if (prevPeriodDate.IsEmpty())
          {
            return false;
          }

          return KlientInterop.GetSIEFileFromCompactSpecificDate(
            compactPath, compactDbPath, filename, Path.GetTempPath(), prevPeriodDate);
        }

        return KlientInterop.GetSIEFileFromCompact(
          compactPath, compactDbPath, filename, Path.GetTempPath());
      }
      else
      {
        return false;
      }
    }


    public bool UploadSIEFile()
    {
      bool bOk =
        OnlineUtil.ConnectUsersToCollaborationService(plCustomer.Selected, false);
      if (bOk)
      {
        bOk = OnlineUtil.UploadSIEFile(SIE4FilePath, plCustomer.Selected, SIE4FilePeriod);
      }

      if (SIE4AutoGenerate)
      {
        //Radera genererad fil
        try
        {
          File.Delete(SIE4FilePath);
        }
        catch (Exception)
        {
        }
      }

      return bOk;
    }

    #region Databas FillMenu

    /// <summary>
    /// Adds an enabled top-level item and returns it, so submenu items can be added under it.
    /// </summary>
    private MenuItem AddMenuItem(ref ContextMenu contextMenu, string name, string header)
    {
      MenuItem item = new MenuItem();
      item.Name = name;
      item.Header = header;
      item.IsEnabled = true;
      contextMenu.Items.Add(item);
      return item;
    }

    /// <summary>
    /// The tooltip is attached only when the item is disabled. SetShowOnDisabled is needed because
    /// WPF shows no tooltips on disabled elements by default.
    /// </summary>
    private void AddMenuItem(ref ContextMenu contextMenu, string name, string header,
      bool isEnabled, string toolTip, RoutedEventHandler clickHandler)
    {
      MenuItem item = new MenuItem();
      item.Name = name;
      item.Header = header;
      item.IsEnabled = isEnabled;
      if (!toolTip.IsEmpty() && !item.IsEnabled)
      {
        ToolTipService.SetShowOnDisabled(item, true);
        item.ToolTip = toolTip;
      }

      item.Click += clickHandler;
      contextMenu.Items.Add(item);
    }

    private void AddSubMenuItem(ref MenuItem menuItem, string name, string header, bool isEnabled,
      string toolTip, RoutedEventHandler clickHandler)
    {
      MenuItem item = new MenuItem();
      item.Name = name;
      item.Header = header;
      item.IsEnabled = isEnabled;
      if (!toolTip.IsEmpty() && !item.IsEnabled)
      {
        ToolTipService.SetShowOnDisabled(item, true);
        item.ToolTip = toolTip;
      }

      item.Click += clickHandler;
      menuItem.Items.Add(item);
    }

    /// <summary>
    /// Rebuilds the send menu from fixed groups. Each entry's enabled state comes from
    /// SendItemActive, while its tooltip only reflects a missing mission, so a disabled entry whose
    /// customer has the mission shows no tooltip. The final SieFile entry needs an online bureau,
    /// online ids for both customer and user, the Ekonomioversikt application in use, and a
    /// program-start right unless participant checks are skipped.
    /// </summary>
    public void FillSendMenu(ref ContextMenu contextMenu, Customer selectedCustomer)
    {
      contextMenu.Items.Clear();
      MenuItem mainItem = AddMenuItem(ref contextMenu, "menuItemBackup", "Säkerhetskopior");

      AddSubMenuItem(ref mainItem, "NewSalariesBackup",
        "Visma Lön 100, 300, 600",
        SendItemActive(ApplEnum.Lon600, MissionEnum.Salaries,
          MissionEnum.VATAndEmploymentTaxes),
        selectedCustomer.MissionSelections.Salaries.HasMission
          ? String.Empty
          : "Menyvalet kan inte väljas eftersom aktuell kund saknar uppdraget Lönehantering.",
        HandleSendMenu_Click);
      AddSubMenuItem(ref mainItem, "AccountingBackup",
        "Visma Administration",
        SendItemActive(ApplEnum.Admin, MissionEnum.Accounting,
          MissionEnum.VATAndEmploymentTaxes),
        selectedCustomer.MissionSelections.Accounting.HasMission
          ? String.Empty
          : "Menyvalet kan inte väljas eftersom aktuell kund saknar uppdraget Redovisning.",
        HandleSendMenu_Click);
      AddSubMenuItem(ref mainItem, "BravarelBackup",
        "Visma Bravarel Ekonomi",
        SendItemActive(ApplEnum.Bravarel, MissionEnum.Accounting,
          MissionEnum.VATAndEmploymentTaxes),
        selectedCustomer.MissionSelections.Accounting.HasMission
          ? String.Empty
          : "Menyvalet kan inte väljas eftersom aktuell kund saknar uppdraget Redovisning.",
        HandleSendMenu_Click);

      contextMenu.Items.Add(new Separator());

      mainItem = AddMenuItem(ref contextMenu, "menuItemAnnualAccounting", "Bokslut");
      AddSubMenuItem(ref mainItem, "AnnualAccounting",
        "Visma Bokslut",
        SendItemActive(ApplEnum.Bokslut, MissionEnum.AnnualAccounting),
        selectedCustomer.MissionSelections.AnnualAccounting.HasMission
          ? String.Empty
          : "Menyvalet kan inte väljas eftersom aktuell kund saknar uppdraget Bokslut.",
        HandleSendMenu_Click);
      AddSubMenuItem(ref mainItem, "CorpGroupAccounting",
        "Visma Koncern",
        SendItemActive(ApplEnum.Koncern, MissionEnum.CorpGroupAccounting),
        selectedCustomer.MissionSelections.CorpGroupAccounting.HasMission
          ? String.Empty
          : "Menyvalet kan inte väljas eftersom aktuell kund saknar uppdraget Koncernbokslut.",
        HandleSendMenu_Click);

      contextMenu.Items.Add(new Separator());

      mainItem = AddMenuItem(ref contextMenu, "menuItemAuditing", "Revision");
      // AuditingBase is enabled by the annual-accounting rule, not by the auditing one.
      AddSubMenuItem(ref mainItem, "AuditingBase",
        "Revisionsunderlag",
        SendItemActive(ApplEnum.Bokslut, MissionEnum.AnnualAccounting),
        selectedCustomer.MissionSelections.AnnualAccounting.HasMission
          ? String.Empty
          : "Menyvalet kan inte väljas eftersom aktuell kund saknar uppdraget Bokslut.",
        HandleSendMenu_Click);
      AddSubMenuItem(ref mainItem, "Auditing",
        "Revisionsakt",
        SendItemActive(ApplEnum.Revision, MissionEnum.Auditing),
        selectedCustomer.MissionSelections.Auditing.HasMission
          ? String.Empty
          : "Menyvalet kan inte väljas eftersom aktuell kund saknar uppdraget Revision.",
        HandleSendMenu_Click);

      contextMenu.Items.Add(new Separator());

      // The SieFile tooltip is chosen only by whether the bureau uses online services. Every other
      // missing condition gets the collaboration text.
      string toolTip = string.Empty;
      if (!App.CurrentSession
            .Bureau
            .UsesOnline
         )
      {
        toolTip = "Menyvalet kan inte väljas eftersom byrån inte är ansluten till Vismas internettjänster.";
      }
      else
      {
        toolTip = "Menyvalet kan inte väljas eftersom byrån och kunden inte samarbetar om denna tjänst.";
      }

      var strSieFile = "SieFile";
      var strMenuItemDescription = "Skicka uppgifter till Ekonomiöversikt, Budget & Prognos";

      AddMenuItem(ref contextMenu, strSieFile, strMenuItemDescription,
        App.CurrentSession.Bureau.UsesOnline && selectedCustomer.OnlineCompanyGuid != null &&
        App.CurrentSession.ProgramUser.OnlineUserGuid != null &&
        selectedCustomer.ApplicationSelections.Applications.Ekonomioversikt.UsesApplication &&
        (App.CurrentSession.Bureau.NoParticipantCheck ||
         HasProgramStart(ApplEnum.Ekonomioversikt, selectedCustomer)), toolTip,
        HandleSendMenu_Click);
    }

    /// <summary>
    /// Rebuilds the receive menu, with no tooltips. Both auditing entries share one enabled flag,
    /// and the SIE file entry is always enabled. Time is enabled through either of two accounting
    /// programs, and SRU also needs CanReceiveSRU authority.
    /// </summary>
    public void FillReceiveMenu(ref ContextMenu contextMenu)
    {
      contextMenu.Items.Clear();
      MenuItem mainItem = AddMenuItem(ref contextMenu, "menuItemBackup", "Säkerhetskopior");
      AddSubMenuItem(ref mainItem, "AccountingBackup",
        "Visma Administration",
        ReceiveItemIsActive(ApplEnum.Admin, MissionEnum.Accounting,
          MissionEnum.VATAndEmploymentTaxes), string.Empty,
        HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "BravarelBackup",
        "Visma Bravarel Ekonomi",
        ReceiveItemIsActive(ApplEnum.Bravarel, MissionEnum.Accounting,
          MissionEnum.VATAndEmploymentTaxes), string.Empty,
        HandleReceiveMenu_Click);
      // This entry for the Enskild Firma backup is gated by the Bravarel_Firma application.
      AddSubMenuItem(ref mainItem, "FirmaBackup", 
        "Visma Enskild Firma",
        ReceiveItemIsActive(ApplEnum.Firma, MissionEnum.Accounting,
          MissionEnum.VATAndEmploymentTaxes), string.Empty,
        HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "OldSalariesBackup",
        "Visma Lön Special",
        ReceiveItemIsActive(ApplEnum.LonSpecial, MissionEnum.Salaries,
          MissionEnum.VATAndEmploymentTaxes), string.Empty,
        HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "NewSalariesBackup",
        "Visma Lön 100, 300, 600",
        ReceiveItemIsActive(ApplEnum.Lon600, MissionEnum.Salaries,
          MissionEnum.VATAndEmploymentTaxes), string.Empty,
        HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "InventoryBackup",
        "Visma Anläggningsregister",
        ReceiveInventoriesItemIsActive(), string.Empty,
        HandleReceiveMenu_Click);

      contextMenu.Items.Add(new Separator());

      mainItem = AddMenuItem(ref contextMenu, "menuItemAnnualAccounting", "Bokslut");
      AddSubMenuItem(ref mainItem, "AnnualAccounting",
        "Visma Bokslut",
        ReceiveItemIsActive(ApplEnum.Bokslut, MissionEnum.AnnualAccounting),
        string.Empty, HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "CorpGroupAccounting",
        "Visma Koncern",
        ReceiveItemIsActive(ApplEnum.Koncern, MissionEnum.CorpGroupAccounting), string.Empty,
        HandleReceiveMenu_Click);

      contextMenu.Items.Add(new Separator());

      mainItem = AddMenuItem(ref contextMenu, "menuItemAuditing", "Revision");
      bool active = ReceiveItemIsActive(ApplEnum.Revision, MissionEnum.Auditing);
      AddSubMenuItem(ref mainItem, "AuditingBase",
        "Revisionsunderlag",
        active, string.Empty, HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "Auditing",
        "Revisionsakt",
        active, string.Empty, HandleReceiveMenu_Click);

      contextMenu.Items.Add(new Separator());

      mainItem = AddMenuItem(ref contextMenu, "menuItemOtherFiles", "Övriga filer");
      AddSubMenuItem(ref mainItem, "SIE", "SIE-fil till kundmapp", true,
        string.Empty, HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "Time",
        "Uppgifter från Visma Tid",
        ReceiveItemIsActive(ApplEnum.Admin, ApplEnum.Firma,
          MissionEnum.Accounting, MissionEnum.VATAndEmploymentTaxes), string.Empty,
        HandleReceiveMenu_Click);
      bool skatt = ReceiveItemIsActive(ApplEnum.Skatt, MissionEnum.IncomeTaxes);
      AddSubMenuItem(ref mainItem, "IncomeTax",
        "Deklarationsfil från Visma Skatt Proffs", skatt,
        string.Empty, HandleReceiveMenu_Click);
      AddSubMenuItem(ref mainItem, "SRU", "SRU-fil från skatteprogram",
        skatt && App.HasAuthority(AuthorityItemEnum.CanReceiveSRU), string.Empty,
        HandleReceiveMenu_Click);
    }

    /// <summary>
    /// On the server database, users with CanReceiveItems authority always get the item. Others
    /// need the bureau-wide skip, a program-start right or participation in the mission. In a
    /// checked-out bureau only the user's own check-out of the mission counts, and the application
    /// is not consulted.
    /// </summary>
    private bool ReceiveItemIsActive(ApplEnum application, MissionEnum mission)
    {
      bool enabled = true;
      if (App.CurrentSession.ServerDatabase)
      {
        if (!App.HasAuthority(AuthorityItemEnum.CanReceiveItems))
          enabled = App.CurrentSession.Bureau.NoParticipantCheck || HasProgramStart(application) ||
                    ParticipateOrHasMissionForCustomer(mission);
      }
      else
      {
        enabled = HasProgramUserCheckedOutItems(GetMissionIDFromMissionEnum(mission));
      }

      return enabled;
    }

    /// <summary>
    /// Same rule with two missions, either of which is enough. For example, in a checked-out bureau
    /// a check-out of VAT and employment taxes alone enables the accounting backup items.
    /// </summary>
    private bool ReceiveItemIsActive(ApplEnum application, MissionEnum mission1,
      MissionEnum mission2)
    {
      bool enabled = true;
      if (App.CurrentSession.ServerDatabase)
      {
        if (!App.HasAuthority(AuthorityItemEnum.CanReceiveItems))
          enabled = App.CurrentSession.Bureau.NoParticipantCheck || HasProgramStart(application) ||
                    ParticipateOrHasMissionForCustomer(mission1) ||
                    ParticipateOrHasMissionForCustomer(mission2);
      }
      else
      {
        enabled = HasProgramUserCheckedOutItems(GetMissionIDFromMissionEnum(mission1)) ||
                  HasProgramUserCheckedOutItems(GetMissionIDFromMissionEnum(mission2));
      }

      return enabled;
    }

    /// <summary>
    /// Two applications and two missions; on the server any one of them enables the item for users
    /// without CanReceiveItems.
    /// </summary>
    private bool ReceiveItemIsActive(ApplEnum application1, ApplEnum application2,
      MissionEnum mission1, MissionEnum mission2)
    {
      bool enabled = true;
      if (App.CurrentSession.ServerDatabase)
      {
        if (!App.HasAuthority(AuthorityItemEnum.CanReceiveItems))
          enabled = App.CurrentSession.Bureau.NoParticipantCheck ||
                    HasProgramStart(application1) ||
                    HasProgramStart(application2) ||
                    ParticipateOrHasMissionForCustomer(mission1) ||
                    ParticipateOrHasMissionForCustomer(mission2);
      }
      else
      {
        enabled = HasProgramUserCheckedOutItems(GetMissionIDFromMissionEnum(mission1)) ||
                  HasProgramUserCheckedOutItems(GetMissionIDFromMissionEnum(mission2));
      }

      return enabled;
    }

    /// <summary>
    /// On the server, for users without CanReceiveItems, inventory receive depends only on the
    /// program-start right for Anlaggning. Participation and the bureau-wide skip are not checked.
    /// </summary>
    private bool ReceiveInventoriesItemIsActive()
    {
      bool enabled = true;
      if (App.CurrentSession.ServerDatabase)
      {
        if (!App.HasAuthority(AuthorityItemEnum.CanReceiveItems))
          enabled = HasProgramStart(ApplEnum.Anlaggning);
      }
      else
      {
        Guid missionID = GetMissionIDFromMissionEnum(MissionEnum.Inventories);
        enabled = HasProgramUserCheckedOutItems(missionID);
      }

      return enabled;
    }

    /// <summary>
    /// Unlike the receive rules, no authority bypasses this check on the server.
    /// </summary>
    private bool SendItemActive(ApplEnum application, MissionEnum mission)
    {
      bool enabled = true;
      if (App.CurrentSession.ServerDatabase)
      {
        enabled = App.CurrentSession.Bureau.NoParticipantCheck || HasProgramStart(application) ||
                  ParticipateOrHasMissionForCustomer(mission);
      }
      else
      {
        Guid missionID = GetMissionIDFromMissionEnum(mission);
        enabled = HasProgramUserCheckedOutItems(missionID);
      }

      return enabled;
    }

    private bool SendItemActive(ApplEnum application, MissionEnum mission1,
      MissionEnum mission2)
    {
      bool enabled = true;
      if (App.CurrentSession.ServerDatabase)
      {
        enabled = App.CurrentSession.Bureau.NoParticipantCheck ||
                  HasProgramStart(application) ||
                  ParticipateOrHasMissionForCustomer(mission1) ||
                  ParticipateOrHasMissionForCustomer(mission2);
      }
      else
      {
        enabled = HasProgramUserCheckedOutItems(GetMissionIDFromMissionEnum(mission1)) ||
                  HasProgramUserCheckedOutItems(GetMissionIDFromMissionEnum(mission2));
      }

      return enabled;
    }


    #endregion

    #region Databas Send

    /// <summary>
    /// A new ContextMenu is built on every run and assigned to the button before it is filled.
    /// </summary>
    private void HandleSendExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ContextMenu contextMenu = new ContextMenu();
      buttonSend.ContextMenu = contextMenu;
      FillSendMenu(ref contextMenu, plCustomer.Selected);
      if (contextMenu.Items.Count == 0)
      {
        Message.Error(
          "Det finns inga menyval under Skicka för denna kund.\n\n" +
          "För att ....."
        );
        return;
      }

      buttonSend.ContextMenu.PlacementTarget = buttonSend;
      buttonSend.ContextMenu.Placement = PlacementMode.Bottom;
      buttonSend.ContextMenu.IsOpen = true;
    }

    private void HandleSendCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = (plCustomer != null && plCustomer.Selected != null);
    }

    #endregion

    #region Databas Receive

    /// <summary>
    /// There is no empty-menu check here, because FillReceiveMenu adds its items unconditionally.
    /// </summary>
    private void HandleReceiveExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ContextMenu contextMenu = new ContextMenu();
      buttonReceive.ContextMenu = contextMenu;
      FillReceiveMenu(ref contextMenu);
      buttonReceive.ContextMenu.PlacementTarget = buttonReceive;
      buttonReceive.ContextMenu.Placement = PlacementMode.Bottom;
      buttonReceive.ContextMenu.IsOpen = true;
    }

    /// <summary>
    /// Receive is always available, and each entry decides its own enabled state.
    /// </summary>
    private void HandleReceiveCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    #endregion

    protected override string ExportListTitle
    {
      get { return "Kundlista"; }
    }

    private void HandlePrintExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      HandlePrint();
    }

    private void HandleSendToGroupExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      HandleSendToGroup();
    }

    /// <summary>
    /// Collects message recipients and hands them to the dialog. With only the selected record, the
    /// row has to be a Customer, and it is reloaded with children. Otherwise each chosen customer
    /// is reloaded, with children only when the message goes to persons rather than to the customer
    /// itself. Customers that can't be loaded are skipped.
    /// </summary>
    private void HandleSendToGroup()
    {
      if (QuerySave().IsCanceled)
        return;

      var dlg = new SendToGroupDialog(listSuc.ListDataGrid.Items,
        SendToGroupDialog.TypeOfGroupEnum.Customer);
      if (dlg.ShowDialog(this) == DialogResult.Cancel)
      {
        return;
      }

      using (new WaitCursor())
      {
        List<SendToGroupDialog.MessageRecipient> recipients = new List<SendToGroupDialog.MessageRecipient>();
        if (dlg.OnlySelectedRecord)
        {
          if (!(listSuc.customerDataGrid.SelectedItem is Customer c))
            return;

          // Handle the fact that Customer is proxied on client side
          c = App.BureauServerAPI.Customers.GetWithChildren(c.CustomerId);

          if (c != null)
          {
            GetCustomerSendToData(c, dlg.SendTo, dlg.TypeOfMessage, ref recipients);
          }
        }
        else
        {
          foreach (Customer c in dlg.SelectedObjects)
          {
            Customer cs;
            if (dlg.SendTo == SendToGroupDialog.SendToEnum.Customer)
            {
              cs = App.BureauServerAPI.Customers.Get(c.CustomerId);
            }
            else
            {
              cs = App.BureauServerAPI.Customers.GetWithChildren(c.CustomerId);
            }

            if (cs != null)
            {
              GetCustomerSendToData(cs, dlg.SendTo, dlg.TypeOfMessage, ref recipients);
            }
          }
        }

        dlg.Send(this, recipients);
      }
    }

    /// <summary>
    /// Appends recipients for one customer: the e-mail address or the mobile number, depending on
    /// the message type, tagged with the customer's id and number. Sending to the customer adds one
    /// entry. Otherwise the customer's persons are loaded and filtered by role, and AllContacts or
    /// any target not listed keeps them all.
    /// </summary>
    public static void GetCustomerSendToData(Customer c, SendToGroupDialog.SendToEnum sendTo,
      SendToGroupDialog.TypeOfMessageEnum typeOfMessage,
      ref List<SendToGroupDialog.MessageRecipient> recipients)
    {
      SendToGroupDialog.MessageRecipient recipient = null;

      if (sendTo == SendToGroupDialog.SendToEnum.Customer)
      {
        if (typeOfMessage == SendToGroupDialog.TypeOfMessageEnum.EMail)
        {
          recipient = new SendToGroupDialog.MessageRecipient(c.DisplayName, c.Email, c.CustomerId, c.CustomerNo);
        }
        else
        {
          recipient = new SendToGroupDialog.MessageRecipient(c.DisplayName, c.PhoneMobile, c.CustomerId,
            c.CustomerNo);
        }

        recipients.Add(recipient);
        return;
      }

      List<CustomerPerson> customerPersons =
        App.BureauServerAPI.CustomerPersons
          .GetCustomerPersonsFromCustomerId(c.CustomerId);


      if (sendTo != SendToGroupDialog.SendToEnum.AllContacts)
      {
        if (sendTo == SendToGroupDialog.SendToEnum.MainContact)
        {
          customerPersons = customerPersons.FindAll(p => p.Contact);
        }
        else if (sendTo == SendToGroupDialog.SendToEnum.CEO)
        {
          customerPersons = customerPersons.FindAll(p => p.CEO);
        }
        else if (sendTo == SendToGroupDialog.SendToEnum.ViceCEO)
        {
          customerPersons = customerPersons.FindAll(p => p.ViceCEO);
        }
        else if (sendTo == SendToGroupDialog.SendToEnum.FinanceManager)
        {
          customerPersons = customerPersons.FindAll(p => p.FinanceManager);
        }
        else if (sendTo == SendToGroupDialog.SendToEnum.BoardMembers)
        {
          // Board recipients cover board members, the chair, employee representatives and
          // deputies. Auditors cover authorized, approved and deputy auditors.
          customerPersons = customerPersons.FindAll(p =>
            p.Post == CustomerPerson.PostEnum.BoardMember
            || p.Post == CustomerPerson.PostEnum.ChairMan
            || p.Post == CustomerPerson.PostEnum.EmployeeRepresentative
            || p.Post == CustomerPerson.PostEnum.DeputyBoardMember);
        }
        else if (sendTo == SendToGroupDialog.SendToEnum.Auditors)
        {
          customerPersons = customerPersons.FindAll(p =>
            p.Post == CustomerPerson.PostEnum.AuthorizedAuditor
            || p.Post == CustomerPerson.PostEnum.DeputyAuditor
            || p.Post == CustomerPerson.PostEnum.ApprovedAuditor);
        }
      }

      var name = new StringBuilder();
      if (customerPersons != null)
      {
        Guid? cid = c.CustomerId;
        string customerNo = c.CustomerNo;
        foreach (var p in customerPersons)
        {
          if (typeOfMessage == SendToGroupDialog.TypeOfMessageEnum.EMail)
          {
            recipient = new SendToGroupDialog.MessageRecipient(p.DisplayName, p.Email, cid, customerNo);
          }
          else
          {
            recipient = new SendToGroupDialog.MessageRecipient(p.DisplayName, p.PhoneMobile, cid, customerNo);
          }

          recipients.Add(recipient);
        }
      }
    }


    /// <summary>
    /// Prints customers as a list, as customer sheets or as labels, after offering to save pending
    /// edits. A cancelled dialog returns early; otherwise the print settings are saved, whatever
    /// kind of print ran.
    /// </summary>
    private void HandlePrint()
    {
      if (QuerySave().IsCanceled)
      {
        return;
      }

      var dlg = new PrintSelectionDialog(listSuc.customerDataGrid.Items,
        PrintSelectionDialog.TypeOfPrintSelectionEnum.Customer);
      if (dlg.ShowDialog(this) == DialogResult.Cancel)
      {
        return;
      }

      using (new WaitCursor())
      {
        switch (dlg.TypeOfPrint)
        {
          case PrintSelectionDialog.TypeOfPrintEnum.List:
            // The list print reuses the grid's columns. The selection text is included only when
            // the list is filtered by a selection (rbUseSelection).
            KlientDLL.Print.PrintDataGrid(listSuc.customerDataGrid, dlg.SelectedObjects,
              dlg.PrintSelectedRecord, "Kundlista", "#ordning#",
              listSuc.rbUseSelection.IsChecked == true
                ? listSuc.SelectionText.Content.ToString()
                : string.Empty, "Vald kund", "", "Antal kunder: %d", false, "", dlg.OutputDevice,
              dlg.PrintPreview, true);
            break;

          case PrintSelectionDialog.TypeOfPrintEnum.Form:
            // Sheet printing takes the contact-grid columns and the user-field columns from the
            // form control.
            var customerPersonsDataGridColDefs =
              Utilities.GetColumnDefinitions(
                formSuc.customerPersonsUC.customerPersonsDataGrid);
            var userFieldsColDefs =
              formSuc.userFieldsUserControl.GetColDefs(App.CurrentSession
                .CustomerUserFieldDefinitionHandler);

            if (dlg.PrintSelectedRecord)
            {
              CustomerPrint printHelper =
                new CustomerPrint(customerPersonsDataGridColDefs, userFieldsColDefs);
              // Settings are tab-separated key=value entries. A single selected record gets a
              // fixed selection text instead of the list's.
              StringBuilder sb0 = new StringBuilder();
              KlientDLL.Print.AddCompanyNameAndOrgNoToSettings(ref sb0);
              KlientDLL.Print.StrAppendWithSep(sb0, '\t', "PrintDataHeader=Kunduppgifter");
              KlientDLL.Print.StrAppendWithSep(sb0, '\t', "SelectionText=Vald kund");
              printHelper.PrintOneItem(sb0.ToString(),
                listSuc.customerDataGrid.SelectedItem, dlg.OutputDevice, dlg.PrintPreview,
                "Kunduppgifter");
              break;
            }

            CustomerPrint printHelper2 =
              new CustomerPrint(customerPersonsDataGridColDefs, userFieldsColDefs);
            StringBuilder sb = new StringBuilder();
            KlientDLL.Print.AddCompanyNameAndOrgNoToSettings(ref sb);
            KlientDLL.Print.StrAppendWithSep(sb, '\t', "PrintDataHeader=Kunduppgifter");
            KlientDLL.Print.StrAppendWithSep(sb, '\t',
              $"SelectionText={(listSuc.rbUseSelection.IsChecked == true ? listSuc.SelectionText.Content.ToString() : string.Empty)}");
            printHelper2.PrintItems(sb.ToString(), dlg.SelectedObjects, dlg.OutputDevice,
              dlg.PrintPreview, "Kunduppgifter");
            break;

          case PrintSelectionDialog.TypeOfPrintEnum.Label:
            PrintCustomerLabel(dlg.PrintSelectedRecord, dlg.SelectedObjects,
              dlg.SendTo, dlg.NoOfCols, dlg.NoOfRows, dlg.LeftMargin, dlg.RightMargin,
              dlg.TopMargin, dlg.BottomMargin, dlg.OutputDevice, dlg.PrintPreview);
            break;
        }
      }

      (Application.Current as App).LocalSettings.PrintSettings.Save();
    }

    /// <summary>
    /// Builds newline-separated label blocks for the selected customer or for all chosen ones, then
    /// prints them in the given grid of columns and rows with the given margins. Each customer is
    /// reloaded with children first. For several customers, empty label data is skipped.
    /// </summary>
    private void PrintCustomerLabel(bool onlySelectedRecord, IEnumerable<object> selectedObjects,
      PrintSelectionDialog.SendToEnum sendTo, int noOfCols, int noOfRows, int LeftMargin,
      int RightMargin, int TopMargin, int BottomMargin,
      KlientDLL.Print.OutputDeviceEnum outputDevice, bool printPreview)
    {
      StringBuilder sb = new StringBuilder();
      if (onlySelectedRecord)
      {
        if (!(listSuc.customerDataGrid.SelectedItem is Customer c))
          return;

        // Handle the fact that Customer is proxied on client side
        c = App.BureauServerAPI.Customers.GetWithChildren(c.CustomerId);

        if (c != null)
        {
          KlientDLL.Print.StrAppendWithSep(sb, '\n', GetCustomerLabelData(c, sendTo));
        }
      }
      else
      {
        foreach (var o in selectedObjects)
        {
          Customer c = o as Customer;
          Customer cs = App.BureauServerAPI.Customers.GetWithChildren(c.CustomerId);
          if (cs != null)
          {
            var data = GetCustomerLabelData(cs, sendTo);
            if (!data.IsEmpty())
            {
              KlientDLL.Print.StrAppendWithSep(sb, '\n', data);
            }
          }
        }
      }

      KlientDLL.Print.DoPrintLabel(noOfCols, noOfRows, LeftMargin, RightMargin, TopMargin,
        BottomMargin,
        sb.ToString(), outputDevice, printPreview, "Kundetiketter");
    }

    /// <summary>
    /// Label text for one customer. Customer labels use the company address. Among persons, main
    /// contacts and CEOs get the company address with their own name as the first line, while other
    /// persons get their own address. The country line is left out for Sweden (code SE) or when no
    /// country is set.
    /// </summary>
    private string GetCustomerLabelData(Customer c, PrintSelectionDialog.SendToEnum sendTo)
    {
      if (sendTo == PrintSelectionDialog.SendToEnum.Customer)
      {
        return KlientDLL.Print.GetLabelData(String.Empty, c.DisplayName, c.Address, c.Address2,
          c.ZipCode, c.City,
          c.Country == null || c.Country.CountryCode.StrEq("SE") ? string.Empty : c.Country.CountryName);
      }
      else
      {
        List<CustomerPerson> customerPersons =
          App.BureauServerAPI.CustomerPersons
            .GetCustomerPersonsFromCustomerId(c.CustomerId);


        if (sendTo == PrintSelectionDialog.SendToEnum.MainContact)
        {
          customerPersons = customerPersons.FindAll(p => p.Contact);
        }
        else if (sendTo == PrintSelectionDialog.SendToEnum.CEO)
        {
          customerPersons = customerPersons.FindAll(p => p.CEO);
        }
        else if (sendTo != PrintSelectionDialog.SendToEnum.AllContacts)
        {
          if (sendTo == PrintSelectionDialog.SendToEnum.BoardMembers)
          {
            customerPersons = customerPersons.FindAll(p =>
              p.Post == CustomerPerson.PostEnum.BoardMember
              || p.Post == CustomerPerson.PostEnum.ChairMan
              || p.Post == CustomerPerson.PostEnum.EmployeeRepresentative
              || p.Post == CustomerPerson.PostEnum.DeputyBoardMember);
          }
          else if (sendTo == PrintSelectionDialog.SendToEnum.Auditors)
          {
            customerPersons = customerPersons.FindAll(p =>
              p.Post == CustomerPerson.PostEnum.AuthorizedAuditor
              || p.Post == CustomerPerson.PostEnum.ApprovedAuditor
              || p.Post == CustomerPerson.PostEnum.DeputyAuditor);
          }
        }

        if (customerPersons != null)
        {
          StringBuilder sb = new StringBuilder();
          foreach (var p in customerPersons)
          {
            if (p.Contact || p.CEO)
            {
              KlientDLL.Print.StrAppendWithSep(sb, '\n',
                KlientDLL.Print.GetLabelData(p.DisplayName, c.DisplayName, c.Address, c.Address2,
                  c.ZipCode, c.City,
                  c.Country == null || c.Country.CountryCode.StrEq("SE")
                    ? String.Empty
                    : c.Country.CountryName
                )
              );
            }
            else
            {
              KlientDLL.Print.StrAppendWithSep(sb, '\n',
                KlientDLL.Print.GetLabelData(String.Empty, p.DisplayName, p.Address, p.Address2, p.ZipCode, p.City,
                  p.Country == null || p.Country.CountryCode.StrEq("SE")
                    ? string.Empty
                    : p.Country.CountryName
                ));
            }
          }

          return sb.ToString();
        }
      }

      return string.Empty;
    }



    /// <summary>
    /// Print and send-to-group need only a presenter, not a selection.
    /// </summary>
    private void HandlePrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = plCustomer != null;
    }

    /// <summary>
    /// Stores the grouping choice per user and groups the list only when grouping was turned on. It
    /// tells listeners through the static event, then refreshes the list and scrolls the selected
    /// row back into view.
    /// </summary>
    private void ExecuteGroupList(object sender, ExecutedRoutedEventArgs e)
    {
      var b = GroupList.IsChecked == true;
      App.ProgramUserAppSettings.StoreGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel, b);

      if (b)
      {
        plCustomer.DoGroupBusinessObjectList();
      }

      CM_Static_OnPropertyChanged("GroupCustomers");

      if (sucList is CustomerListSuc customerListSuc)
      {
        customerListSuc.RefreshView();
      }

      WPFUtil.DataGrid.DataGridExtension.ScrollIntoViewSelected(sucList.ListDataGrid);
    }

    /// <summary>
    /// Grouping is blocked while the current record has unsaved changes.
    /// </summary>
    private void CanExecuteGroupList(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = plCustomer != null && !plCustomer.IsDataModified;
    }

    #endregion

    #endregion

    #endregion

    /// <summary>
    /// Creates a new customer through the create dialog. The number is the next free one counted
    /// from the bureau's start number, and the current user becomes the responsible user. If the
    /// dialog is cancelled, pending changes are undone and false tells the base that no record was
    /// added. The save button is made visible on both paths.
    /// </summary>
    protected override bool NewRecord(bool copySelected)
    {
      if (HasPendingChanges() && QuerySave().IsCanceled)
        return false;

      if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
        return false;

      plCustomer.PrepareNewRecord();

      var cu = plCustomer.ServerBLL.Customers.GetNew();
      cu.CustomerNo =
        CustomerDataManager.GetNextCustomerNo(App.CurrentSession.Bureau.StartCustomerNo,
          App.BureauServerAPI);
      cu.ResponsibleProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId;
      plCustomer.Selected = cu;

      plCustomer.Handle_StartEditing(this, new RoutedEventArgs());

      formSuc.custBasicInfoTabItem.IsSelected = true;


      if (!ShowCustomerCreateDialog())
      {
        formSuc.btnSave.Visibility = Visibility.Visible;
        UndoPendingChanges();
        return false;
      }

      formSuc.btnSave.Visibility = Visibility.Visible;

      return true;
    }

    public Customer GetCurrentCustomer()
    {
      Customer cu = null;
      if (plCustomer != null && plCustomer.Selected != null)
        cu = plCustomer.Selected;

      return cu;
    }


    public override void RefreshView()
    {
      listSuc.RefreshView();
    }

    public void RefreshAll()
    {
      plCustomer.RefreshAll();
    }

    public void SelectCustomer(Guid customerId)
    {
      plCustomer.EntityListSelectedIndex = plCustomer.GetBOIndexFromUniqueId(customerId);
    }

    /// <summary>
    /// Applies the create dialog to the new customer: its type, the civil status for private
    /// persons and sole traders, and a first fiscal year. Other types pick a year end of 30 April,
    /// 30 June, 31 August or the default 31 December. A year end other than December starts in the
    /// month after it: with a 30 April end and today in March of year Y, the year runs from 1 May
    /// Y-1 to 30 April Y; in September of year Y it runs from 1 May Y to 30 April Y+1.
    /// </summary>
    public bool ShowCustomerCreateDialog()
    {
      var dlg = new CustomerCreateDialog(this.formSuc);
      if (dlg.ShowDialog(this) == DialogResult.OK)
      {
        var cu = plCustomer.Selected as Customer;

        #region fyscal year
        cu.CustomerType = dlg.CustomerType;
        int fyMonth = 12;
        int fyDay = 31;

        if (dlg.CustomerType != Customer.CustomerTypeEnum.Privatperson
            && dlg.CustomerType != Customer.CustomerTypeEnum.EnskildFirma)
        {
          if (dlg.fy0430RadioButton.IsChecked.Equals(true))
          {
            fyMonth = 4;
            fyDay = 30;
          }
          else if (dlg.fy0630RadioButton.IsChecked.Equals(true))
          {
            fyMonth = 6;
            fyDay = 30;
          }
          else if (dlg.fy0831RadioButton.IsChecked.Equals(true))
          {
            fyMonth = 8;
            fyDay = 31;
          }
        }
        else
        {
          cu.CivilStatus = dlg.CivilStatus;
        }

        DateTime now = DateTime.Today;
        FiscalYear fisc = App.BureauServerAPI.FiscalYears.GetNew(cu.CustomerId);

        // December is handled separately because fyMonth + 1 would be month 13. It gives today's
        // calendar year.
        if (fyMonth != 12)
        {
          if (now <= new DateTime(now.Year, fyMonth, fyDay))
          {
            fisc.StartDate = new DateTime(now.Year - 1, fyMonth + 1, 1);
            fisc.EndDate = new DateTime(now.Year, fyMonth, fyDay);
          }
          else
          {
            fisc.StartDate = new DateTime(now.Year, fyMonth + 1, 1);
            fisc.EndDate = new DateTime(now.Year + 1, fyMonth, fyDay);
          }
        }
        else
        {
          fisc.StartDate = new DateTime(now.Year, 1, 1);
          fisc.EndDate = new DateTime(now.Year, 12, 31);
        }

        // Makes sure the list exists before CreateFirstFiscalYears runs.
        if (cu.FiscalYears == null)
          cu.FiscalYears = new List<FiscalYear>();

        cu.CreateFirstFiscalYears(fisc);

        // The display properties are raised by name, so the form shows the new fiscal year.
        plCustomer.Selected.OnPropertyChanged("DisplayFiscalYearStart");
        plCustomer.Selected.OnPropertyChanged("DisplayFiscalYearEnd");
        #endregion

        formSuc.pLRecalcableHelper.PLRecalc_Raise_Fix(this, new RoutedEventArgs());
        formSuc.SetFocusToDefault();
        return true;
      }

      return false;
    }

    public override void HandleAfterSave()
    {
      if (HasForm)
        formSuc.HandleAfterSave();
    }

    /// <summary>
    /// Deletes the selected customer after a chain of checks. The customer must be on the server
    /// database, have no check-outs and not be a group parent, and the user must confirm twice.
    /// Online collaborators are removed, and the company must not be open in either of two external
    /// applications. Any failed check returns with the customer kept.
    /// </summary>
    protected override void DeleteRecord()
    {
      string sListEntryText = string.Empty;
      var cu = plCustomer.BusinessObjectList.GetAt(plCustomer.EntityListSelectedIndex) as Customer;
      if (cu == null)
        return;

      if (App.CurrentSession.ServerDatabase)
      {
        // Any check-out by any user blocks deletion.
        if (App.BureauServerAPI.CheckOuts.GetCheckOuts(cu.CustomerId).Count > 0)
        {
          Message.Info("Du får inte ta bort kunden eftersom den har utcheckade uppdrag.");
          return;
        }
      }
      else
      {
        Message.Info("Du får inte ta bort kunder i en utcheckad byrå.");
        return;
      }

      if (cu.IsGroupParent)
      {
        Message.Info("Kunden är huvudkund till andra kunder och får därför inte tas bort.");
        return;
      }

      if (Message.Query(String.Format("Vill du ta bort '{0} - {1}' från kundregistret?",
            cu.CustomerNo, cu.DisplayName),
            MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.Yes)
      {
        if (Message.Query(
              "Kundens anteckningar, bevakningsinformation och alla datafiler kommer att tas bort.\r\n\r\n" +
              "Tips! Om du vill spara informationen kan du sätta kunden som inaktiv istället.\r\n\r\n" +
              "Är du säker på att du vill du ta bort kunden?",
              MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.Yes)
        {
          if (cu.OnlineCompanyGuid != null)
          {
            if (!OnlineUtil.ConnectUsersToCollaborationService(cu, true))
            {
              Message.Error("Kan ej ta bort medarbetarna från samarbetena med kunden.");
              sListEntryText = cu.DisplayName + " ej borttagen";
              return;
            }
          }

          // Computed before deletion. It is true when grouping is on, the customer is a group
          // member and no other listed customer shares its group parent, so the group goes away
          // with it. In that case the list is refreshed and re-sorted after the delete.
          var updateListMucSupport = App.ProgramUserAppSettings.GetGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel)
                                     && cu.IsGroupMember
                                     && !(((List<Customer>)plCustomer.CustomerList).FindAll(c =>
                                       c.GroupParentCustomerId == cu.GroupParentCustomerId).Count > 1);

          CustomerApplicationData adminCa = null;
          try
          {
            // A database error on either lookup aborts the delete before anything is changed.
            adminCa = App.BureauServerAPI.CustomerApplicationsData.Get(
              ApplEnum.Bravarel, cu);
          }
          catch (Exception e)
          {
            Message.Error("Fel vid databasanrop");
            Trace.ExceptionWrite(
              "Error in CustomerMuc CustomerApplicationsData.Get \n", e);
            return;
          }

          ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus bravarelOs = null;
          // Visma Bravarel Ekonomi is only checked here: the company is removed from it after the
          // customer row has been deleted, further down.
          if (adminCa.ApplicationData != null)
          {
            bool inUse = false;
            // The returned status tells whether the application is installed, and inUse tells
            // whether the company is open in it. Linked data for an application that isn't
            // installed refuses the delete.
            bravarelOs = ExternalAppControl.ExternalAppControl.IsCompanyInUse(adminCa, out inUse);
            if (bravarelOs.IsInstalled)
            {
              if (inUse)
              {
                Message.Error(
                  "Det går inte att ta bort kunden eftersom företaget är startat i Visma Bravarel Ekonomi. Stäng Visma Bravarel Ekonomi och försök igen.");
                sListEntryText = string.Format("Det gick inte att ta bort {0}.", cu.DisplayName);
                return;
              }
            }
            else
            {
              Message.Error(
                "Kan inte ta bort kunden eftersom den är knuten till Visma Bravarel Ekonomi som inte är installerat.");
              return;
            }
          }

          CustomerApplicationData adminCaEcoEnterprise = null;
          try
          {
            adminCaEcoEnterprise = App.BureauServerAPI.CustomerApplicationsData.Get(
              ApplEnum.Admin, cu);
          }
          catch (Exception e)
          {
            Message.Error("Fel vid databasanrop");
            Trace.ExceptionWrite(
              "Error in CustomerMuc CustomerApplicationsData.Get \n", e);
            return;
          }

          ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus ecoEnterpriseOs = null;
          // Unlike Bravarel, the company in Visma Administration is removed before the customer is
          // deleted. If that removal fails, the customer is kept.
          if (adminCaEcoEnterprise.ApplicationData != null)
          {
            bool inUse = false;
            ecoEnterpriseOs =
              ExternalAppControl.ExternalAppControl.IsCompanyInUse(adminCaEcoEnterprise, out inUse);
            if (ecoEnterpriseOs.IsInstalled)
            {
              if (inUse)
              {
                Message.Error(
                  "Det går inte att ta bort kunden eftersom företaget är startat i Visma Administration. Stäng Visma Administration och försök igen.");
                sListEntryText = string.Format("Det gick inte att ta bort {0}.", cu.DisplayName);
                return;
              }
            }
            else
            {
              Message.Error("Kan inte ta bort kunden eftersom den är knuten till Visma Administration som inte är installerat.");
              return;
            }
            if (adminCaEcoEnterprise.ApplicationData != null && ecoEnterpriseOs.IsInstalled)
            {
              ecoEnterpriseOs = ExternalAppControl.ExternalAppControl.RemoveCompany(adminCaEcoEnterprise);
              if (!ecoEnterpriseOs.IsOperationOK)
              {
                Trace.WriteRaw("Error in CustomerMuc operation: DeleteRecord:" + ecoEnterpriseOs.ErrorText);
                Message.Error("Borttagning av företaget i Visma Administration misslyckades.");
                return;
              }
            }
          }

          // On failure the status text is shown. On success the after-delete notification has
          // already run inside DeleteCustomerNoQuestionAsked.
          OpStatus opStat = DeleteCustomerNoQuestionAsked(cu.CustomerId);
          if (!opStat.IsOK)
          {
            Message.Error(opStat.ToString());
            string errorText = opStat.ErrorText;
          }
          else
          {
            // The Bravarel company is removed only after the customer delete has succeeded. A
            // failure here is only traced, because the customer is already gone.
            if (adminCa.ApplicationData != null && bravarelOs.IsInstalled)
            {
              bravarelOs = ExternalAppControl.ExternalAppControl.RemoveCompany(adminCa);
              if (!bravarelOs.IsOperationOK)
              {
                Trace.WriteRaw("Error in CustomerMuc operation: DeleteRecord:" + bravarelOs.ErrorText);
              }
            }
          }

          if (updateListMucSupport)
          {
            Refresh();
            listSuc.SortList();
          }
        }
        else
        {
          sListEntryText = cu.DisplayName + " ej borttagen";
        }
      }
    }

    /// <summary>
    /// Forwards to the form only when a form is present.
    /// </summary>
    protected void HandleAfterDelete(Guid deletedRecordId)
    {
      if (HasForm)
        formSuc.HandleAfterDelete(deletedRecordId);
    }

    /// <summary>
    /// Deletes through the presenter with the main server API. customerId is not passed to the
    /// delete call; it is used only for HandleAfterDelete, after a successful delete.
    /// </summary>
    public OpStatus DeleteCustomerNoQuestionAsked(Guid customerId)
    {
      OpStatus opStatus = plCustomer.DeleteBusinessObject(this, App.BureauServerAPI);
      if (opStatus.IsOK)
      {
        HandleAfterDelete(customerId);
      }

      return opStatus;
    }

    private void TestCodeListTop(object sender, RoutedEventArgs e)
    {
      TestCodeArrangeListTop(testCodeListTopMenuItem, testCodeListLeftMenuItem, gridSplitter);
    }

    private void TestCodeListLeft(object sender, RoutedEventArgs e)
    {
      TestCodeArrangeListLeft(testCodeListTopMenuItem, testCodeListLeftMenuItem, gridSplitter);
    }

    /// <summary>
    /// Saves the list and note selections, then stores the heights of grid rows 0 and 2.
    /// GetListFormRatioList and GetListFormRatioForm read these back as star weights.
    /// </summary>
    public override void Closing()
    {
      listSuc.SaveSelection();
      formSuc.noteUC.SaveSelection();

      ContentControl conListSuc = GetListSucXamlObject();
      ContentControl conFormSuc = GetFormSucXamlObject();

      if (conListSuc != null)
      {
        (Application.Current as App).LocalSettings.UserInterfaceSettings
          .ListFormRatioCustomerList =
          contentControlGrid.RowDefinitions[0].Height.Value;
      }

      if (conFormSuc != null)
      {
        (Application.Current as App).LocalSettings.UserInterfaceSettings
          .ListFormRatioCustomerForm =
          contentControlGrid.RowDefinitions[2].Height.Value;
      }
    }

    /// <summary>
    /// Static, so listeners need no instance. It is raised with a null sender.
    /// </summary>
    internal static event System.ComponentModel.PropertyChangedEventHandler
      CM_Static_PropertyChanged;

    private static void CM_Static_OnPropertyChanged(string propertyName)
    {
      if (CM_Static_PropertyChanged != null)
      {
        CM_Static_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Set around the online collaboration calls in Activate and HandleRefreshExecuted.
    /// </summary>
    public bool DuringCustomerCollaborationsUpdate { get; set; }

    /// <summary>
    /// With online services enabled, fetches the selected customer's collaborations. When that
    /// succeeds and reports a locked or inactive collaboration, users are reconnected for all
    /// customers.
    /// </summary>
    public override void Activate()
    {
      if (App.CurrentSession.Bureau.UsesOnline)
      {
        DuringCustomerCollaborationsUpdate = true;
        bool lockedOrInactive = false;
        if (OnlineUtil.GetCustomerCollaborations(this.plCustomer.Selected, out lockedOrInactive) &&
            lockedOrInactive)
        {
          OnlineUtil.ConnectUsersToCollaborationService(null); // null means all customers
        }

        DuringCustomerCollaborationsUpdate = false;
      }
    }

    /// <summary>
    /// Does the same for the selected customer only, then runs the base refresh, which also happens
    /// when online is off.
    /// </summary>
    protected override void HandleRefreshExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (App.CurrentSession.Bureau.UsesOnline)
      {
        DuringCustomerCollaborationsUpdate = true;
        bool lockedOrInactive = false;
        if (OnlineUtil.GetCustomerCollaborations(this, this.plCustomer.Selected,
              out lockedOrInactive) && lockedOrInactive)
        {
          OnlineUtil.ConnectUsersToCollaborationService(this.plCustomer.Selected);
        }

        DuringCustomerCollaborationsUpdate = false;
      }

      base.HandleRefreshExecuted(sender, e);
    }

    internal Guid? GetSelectedCustomer()
    {
      if (plCustomer != null && plCustomer.Selected != null)
      {
        return plCustomer.Selected.CustomerId;
      }

      return null;
    }

    /// <summary>
    /// A negative index returns the selected customer. An index past the end, or a missing
    /// presenter, returns null.
    /// </summary>
    public Customer GetListCustomer(int index)
    {
      Customer cu = null;
      if (plCustomer != null)
      {
        if (index < 0)
        {
          cu = plCustomer.Selected;
        }
        else
        {
          var customers = plCustomer.CustomerList;
          if (index < customers.Count)
          {
            cu = customers[index];
          }
        }
      }

      return cu;
    }

    public int NoOfCustomerInSelection()
    {
      if (plCustomer != null && plCustomer.CustomerList != null)
        return plCustomer.CustomerList.Count;
      return 0;
    }

    /// <summary>
    /// Prints customer sheets with the LP print calls of PrintHelper. Each customer is reloaded
    /// with its children and printed section by section, from basic information to missions and
    /// contacts. Printing several customers starts a new page after each one.
    /// </summary>
    private class CustomerPrint : PrintHelper
    {
      private List<ColDef> customerPersonsColDefs;
      private List<ColDef> shortCustomerPersonsColDefs;
      private List<ColDef> userFieldsColDefs;

      /// <summary>
      /// The short column list, used as the table header in PrintCustomerPersons, drops the first
      /// and last contact columns and renames the new first one. GetRange copies only references,
      /// so the rename also changes element 1 of customerPersonsColDefs. At least two columns are
      /// required.
      /// </summary>
      public CustomerPrint(List<ColDef> customerPersonsColDefs, List<ColDef> userFieldsColDefs)
      {
        this.customerPersonsColDefs = customerPersonsColDefs;
        this.shortCustomerPersonsColDefs = (List<ColDef>)this.customerPersonsColDefs.GetRange(0, this.customerPersonsColDefs.Count);
        this.shortCustomerPersonsColDefs.RemoveAt(0);
        this.shortCustomerPersonsColDefs[0].Hdr = "Namn";
        this.shortCustomerPersonsColDefs.RemoveAt(this.shortCustomerPersonsColDefs.Count - 1);
        this.userFieldsColDefs = userFieldsColDefs;
      }

      /// <summary>
      /// A non-Customer item prints nothing and returns false. Otherwise the customer is reloaded
      /// with its children before printing.
      /// </summary>
      protected override bool PrintDataOneItem(object selectedItem, int printInfo)
      {
        if (!(selectedItem is Customer c))
          return false;

        // Handle the fact that Customer is proxied on client side
        Customer cu = App.BureauServerAPI.Customers.GetWithChildren(c.CustomerId);

        LPPrintCustomer(cu);

        return true;
      }

      /// <summary>
      /// Each object has to be a Customer. A page break follows each one, including the last.
      /// </summary>
      protected override bool PrintDataObjects(IEnumerable<object> objectsToPrint, int printInfo)
      {
        foreach (Customer cs in objectsToPrint)
        {
          // Handle the fact that Customer is proxied on client side
          Customer cu = App.BureauServerAPI.Customers.GetWithChildren(cs.CustomerId);

          LPPrintCustomer(cu);
          LPNewPage();
        }
        return true;
      }

      /// <summary>
      /// Prints the fiscal years as a two-column table. It needs the caller's flag and a non-empty
      /// list.
      /// </summary>
      private void PrintFiscalYearDialog(List<FiscalYear> FiscalYearList, bool PrintMe)
      {
        if (PrintMe && FiscalYearList.Count > 0)
        {
          List<ColDef> colDefs = new List<ColDef>();
          colDefs.Add(new ColDef() { Hdr = "Startdatum", Fld = "GridStartDate", Width = 15 });
          colDefs.Add(new ColDef() { Hdr = "Slutdatum", Fld = "GridEndDate", Width = 15 });

          StringBuilder sb = new StringBuilder();
          KlientDLL.Print.StrAppendWithSep(sb, '|', "Header=Räkenskapsår");
          KlientDLL.Print.StrAppendWithSep(sb, '|', "UseBoldFont=false");
          LPTable(sb.ToString(), colDefs, FiscalYearList.OfType<object>(), true);

          LPNewLine();
        }
      }

      /// <summary>
      /// Lists the customers returned for this customer's organisation or personal number, with
      /// main contact, role, shares and votes. The Num0 entries refer to columns by header text, so
      /// they must match colDefs 5 to 7.
      /// </summary>
      private void PrintBoardCommissionDialog(string CustomerOrgNo, bool PrintMe)
      {
        if (PrintMe && !CustomerOrgNo.IsEmpty())
        {
          List<Customer> boardCustomers =
            App.BureauServerAPI.Customers.GetCustomerListByPersonalNo(CustomerOrgNo);

          if (boardCustomers.Count > 0)
          {
            List<ColDef> colDefs = new List<ColDef>();
            colDefs.Add(new ColDef() { Hdr = "Kundnr", Fld = "CustomerNo", Width = 9 });
            colDefs.Add(new ColDef() { Hdr = "Namn", Fld = "DisplayName", Width = 18 });
            colDefs.Add(new ColDef() { Hdr = "Org.nr", Fld = "DisplayOrgNo", Width = 14 });
            colDefs.Add(new ColDef() { Hdr = "Huvudkontakt", Fld = "DisplayFirstCustomerPersonContact", Width = 16 });
            colDefs.Add(new ColDef() { Hdr = "Roll", Fld = "DisplayFirstCustomerPersonFunction", Width = 17 });
            colDefs.Add(new ColDef() { Hdr = "A-aktier", Fld = "DisplayFirstCustomerPersonStocksA", Width = 9, RightAlign = true });
            colDefs.Add(new ColDef() { Hdr = "B-aktier", Fld = "DisplayFirstCustomerPersonStocksB", Width = 9, RightAlign = true });
            colDefs.Add(new ColDef() { Hdr = "Röster", Fld = "DisplayFirstCustomerPersonVotes", Width = 8, RightAlign = true });

            StringBuilder sb = new StringBuilder();
            KlientDLL.Print.StrAppendWithSep(sb, '|', "Header=Styrelseuppdrag");
            KlientDLL.Print.StrAppendWithSep(sb, '|', "UseBoldFont=false");
            KlientDLL.Print.StrAppendWithSep(sb, '|', "Num0=" + colDefs[5].Hdr);
            KlientDLL.Print.StrAppendWithSep(sb, '|', "Num0=" + colDefs[6].Hdr);
            KlientDLL.Print.StrAppendWithSep(sb, '|', "Num0=" + colDefs[7].Hdr);
            LPTable(sb.ToString(), colDefs, boardCustomers.OfType<object>(), true);

            LPNewLine();
          }
        }
      }

      /// <summary>
      /// The structure is fetched before the flag is checked, so it is loaded even when it isn't
      /// printed.
      /// </summary>
      private void PrintCustomerCorporateStructure(Customer customer, bool PrintMe)
      {
        var customerStructureEntries = GetCustomerCorporateStructure(customer);

        if (PrintMe && customerStructureEntries.Count > 0)
        {
          List<ColDef> colDefs = new List<ColDef>();
          colDefs.Add(new ColDef() { Hdr = "M/D", Fld = "StructureType", Width = 5 });
          colDefs.Add(new ColDef() { Hdr = "Kundnr", Fld = "CustomerNo", Width = 20 });
          colDefs.Add(new ColDef() { Hdr = "Namn", Fld = "CustomerName", Width = 40 });
          colDefs.Add(new ColDef() { Hdr = "Org.nr", Fld = "DisplayOrgNo", Width = 20 });

          StringBuilder sb = new StringBuilder();
          KlientDLL.Print.StrAppendWithSep(sb, '|', "Header=Moder/dotter");
          KlientDLL.Print.StrAppendWithSep(sb, '|', "UseBoldFont=false");
          LPTable(sb.ToString(), colDefs, customerStructureEntries.OfType<object>(), true);

          LPNewLine();
        }
      }


      /// <summary>
      /// Row object for the small tables. The column definitions read its properties by name, Col1
      /// to Col4.
      /// </summary>
      public class SimplePrintData
      {
        private string _col1;
        private string _col2;
        private string _col3;
        private string _col4;

        public string Col1
        {
          get { return _col1; }
          set { _col1 = value; }
        }

        public string Col2
        {
          get { return _col2; }
          set { _col2 = value; }
        }

        public string Col3
        {
          get { return _col3; }
          set { _col3 = value; }
        }

        public string Col4
        {
          get { return _col4; }
          set { _col4 = value; }
        }
      }

      /// <summary>
      /// Printed only when the employee total is above zero; a null total counts as zero.
      /// </summary>
      private void PrintEmployeeInfo(Customer customer, bool PrintMe)
      {
        if (PrintMe && (customer.SumOfEmployees ?? 0) > (decimal)0)
        {
          List<ColDef> colDefs = new List<ColDef>();
          colDefs.Add(new ColDef() { Hdr = "", Fld = "Col1", Width = 10 });
          colDefs.Add(new ColDef() { Hdr = "Antal", Fld = "Col2", Width = 12, RightAlign = true });

          List<SimplePrintData> prData = new List<SimplePrintData>();
          prData.Add(new SimplePrintData() { Col1 = "Kvinnor:", Col2 = customer.FemaleEmpl.ToString() });
          prData.Add(new SimplePrintData() { Col1 = "Män:", Col2 = customer.MaleEmpl.ToString() });
          prData.Add(new SimplePrintData() { Col1 = "Summa:", Col2 = customer.SumOfEmployees.ToString() });

          StringBuilder sb = new StringBuilder();
          KlientDLL.Print.StrAppendWithSep(sb, '|', "UseBoldFont=false");
          KlientDLL.Print.StrAppendWithSep(sb, '|', "Num2=" + colDefs[1].Hdr);
          LPTable(sb.ToString(), colDefs, prData.OfType<object>(), true);

          LPNewLine();
        }
      }


      /// <summary>
      /// A share class counts as present when any of its count, votes or nominal value is set. Both
      /// rows are printed once either class is present.
      /// </summary>
      private void PrintStockInfo(Customer customer, bool PrintMe)
      {
        bool cpyHasAStocks = customer.StocksA != null || customer.VotesA != null || customer.NomValueA != null;
        bool cpyHasBStocks = customer.StocksB != null || customer.VotesB != null || customer.NomValueB != null;

        if (PrintMe && (cpyHasAStocks || cpyHasBStocks))
        {
          List<ColDef> colDefs = new List<ColDef>();
          colDefs.Add(new ColDef() { Hdr = "", Fld = "Col1", Width = 10 });
          colDefs.Add(new ColDef() { Hdr = "Antal", Fld = "Col2", Width = 15, RightAlign = true });
          colDefs.Add(new ColDef() { Hdr = "Röster/aktie", Fld = "Col3", Width = 15, RightAlign = true });
          colDefs.Add(new ColDef() { Hdr = "Kvotvärde", Fld = "Col4", Width = 15, RightAlign = true });

          List<SimplePrintData> prData = new List<SimplePrintData>();
          prData.Add(new SimplePrintData() { Col1 = "A-aktier:", Col2 = customer.StocksA.ToString(), Col3 = customer.VotesA.ToString(), Col4 = customer.NomValueA.ToString() });
          prData.Add(new SimplePrintData() { Col1 = "B-aktier:", Col2 = customer.StocksB.ToString(), Col3 = customer.VotesB.ToString(), Col4 = customer.NomValueB.ToString() });
          string hdrsFmt = "Num0=" + colDefs[1].Hdr + '|' + "Num0=" + colDefs[2].Hdr + '|' + "Num0=" + colDefs[3].Hdr;

          StringBuilder sb = new StringBuilder();
          KlientDLL.Print.StrAppendWithSep(sb, '|', "UseBoldFont=false");
          KlientDLL.Print.StrAppendWithSep(sb, '|', hdrsFmt);
          LPTable(sb.ToString(), colDefs, prData.OfType<object>(), true);

          LPNewLine();
        }
      }

      /// <summary>
      /// Two-column layout at the given label and field positions. Personnummer and Förnamn are
      /// each passed twice, with IsEnskildFirma as the last argument in one call and its negation
      /// in the other, so their row depends on the customer type.
      /// </summary>
      private void PrintBasicInfoCustomerInformationPrivatpersonEnskildFirma(Customer customer, int posLabel1, int posFld1, int posLabel2, int posFld2)
      {
        PrintRow("Kundnummer:", customer.CustomerNo, posLabel1, posFld1,
          "Status:", customer.DisplayCustomerStatus,
          posLabel2, posFld2);


        PrintField("Firmanamn:", LPTruncate(customer.CompanyName, posFld1, posLabel2,
          KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1, false, customer.IsEnskildFirma);
        PrintField("Personnummer:", customer.DisplayOrgNo, posLabel1, posFld1, false, !customer.IsEnskildFirma);

        PrintField("Typ:", customer.DisplayCustomerType, posLabel2, posFld2, true, true);
        PrintField("Personnummer:", customer.DisplayOrgNo, posLabel1, posFld1, false, customer.IsEnskildFirma);
        PrintField("Förnamn:", LPTruncate(customer.FirstName, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left),
          posLabel1, posFld1, false, !customer.IsEnskildFirma);

        string aggregatedAndTruncatedProgramUserString = GetProgramUserString(customer.ResponsibleProgramUserId);
        PrintField("Kundansvarig:", LPTruncate(aggregatedAndTruncatedProgramUserString, posFld2, 100,
          KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2, true, true);

        PrintField("Förnamn:", LPTruncate(customer.FirstName, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left),
          posLabel1, posFld1, true, customer.IsEnskildFirma);
        PrintField("Efternamn:", LPTruncate(customer.LastName, posFld1, posFld2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1, true, true);
        LPNewLine();
        LPNewLine();
      }

      /// <summary>
      /// Company layout: number and status, name and type, then organisation number and the
      /// responsible user, each field truncated to its column.
      /// </summary>
      private void PrintBasicInfoCustomerInformationABHBStift(Customer customer, int posLabel1, int posFld1, int posLabel2, int posFld2)
      {
        PrintRow("Kundnummer:", LPTruncate(customer.CustomerNo, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1,
          "Status:", customer.DisplayCustomerStatus, posLabel2, posFld2);

        PrintRow("Namn:", LPTruncate(customer.DisplayName, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1,
          "Typ:", LPTruncate(customer.DisplayCustomerType, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);

        PrintField("Organisationsnr:", customer.DisplayOrgNo, posLabel1, posFld1);

        string aggregatedAndTruncatedProgramUserString = GetProgramUserString(customer.ResponsibleProgramUserId);
        PrintField("Kundansvarig:", LPTruncate(aggregatedAndTruncatedProgramUserString, posFld2, 100,
          KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2, true, true);
        LPNewLine();
        LPNewLine();
      }

      /// <summary>
      /// Address fields on the left, phone, fax, e-mail and web on the right. Left fields are
      /// truncated at the right column's label position, and right fields at position 100.
      /// </summary>
      private void PrintBasicInfoAddressInformation(Customer customer, int posLabel1, int posFld1, int posLabel1b, int posFld1b, int posLabel2, int posFld2)
      {
        PrintRow("Postadress:", LPTruncate(customer.Address, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1,
          posFld1, "Telefon:", LPTruncate(customer.Phone, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);
        PrintRow("Postadress 2:", LPTruncate(customer.Address2, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1,
          posFld1, "Telefon 2:", LPTruncate(customer.Phone2, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);
        PrintRow("Besöksadress:", LPTruncate(customer.VisitingAddress, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left),
          posLabel1, posFld1, "Mobiltelefon:", LPTruncate(customer.PhoneMobile, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);
        PrintRow("Postnr:", LPTruncate(customer.ZipCode, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1,
          "Fax:", LPTruncate(customer.Fax, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);
        PrintRow("Ort:", LPTruncate(customer.City, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left),
          posLabel1, posFld1, "E-post:", LPTruncate(customer.Email, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);
        PrintRow("Land:", LPTruncate(customer.DisplayCountryName, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1,
          "Webbadress:", LPTruncate(customer.HomePage, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);
        LPNewLine();
        LPNewLine();
      }

      private void PrintBasicInfoOtherInformation(Customer customer, int posLabel1, int posFld1, int posLabel2, int posFld2)
      {
        PrintRow("Kundkategori:", GetCustomerCategoryString(customer.CustomerCategoryId), posLabel1, posFld1,
          "VAT-nr:", LPTruncate(customer.VAT, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);

        string aggregatedAndTruncatedLineOfTradeString = GetLineOfTradeString(customer.LineOfTradeId);
        PrintRow("Bransch:", LPTruncate(aggregatedAndTruncatedLineOfTradeString, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1,
          "Kreditgräns:",
          LPTruncate(customer.CreditLimit.ToStringEconomicShort(), posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);

        PrintRow("Sorteringsbegrepp:", LPTruncate(customer.SortKey, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1,
          "Bankgiro:", customer.BG, posLabel2, posFld2);
        PrintRow("Kortnamn:", customer.ShortName, posLabel1, posFld1,
          "Plusgiro:", customer.PG, posLabel2, posFld2);
        PrintRow("Distriktskod:", LPTruncate(customer.DistrictCode, posFld1, posLabel2, KlientDLL.Print.TruncateTypeEnum.left), posLabel1, posFld1,
          "GLN-lokaliseringsnr:", LPTruncate(customer.EAN, posFld2, 100, KlientDLL.Print.TruncateTypeEnum.left), posLabel2, posFld2);
        LPNewLine();
        LPNewLine();
      }

      /// <summary>
      /// Prints the remaining facts, each PrintField gated by customer type. Then come the
      /// employee, board-commission, share and group-structure tables, and finally the user fields
      /// in 8 pt Arial before switching back to 10 pt.
      /// </summary>
      private void PrintMoreCustomerInformation(Customer customer, int posLabel1, int posFld1, int posLabel2, int posFld2)
      {
        bool abhbStif = customer.IsAB || customer.IsHB;

        PrintField("Moms:", customer.DisplayVATPeriod, posLabel1, posFld1, true, !customer.IsPrivatperson);
        PrintField("Periodisk sammanställning:", customer.DisplayPeriodicSummaryPeriod, posLabel1, posFld1, true, !customer.IsPrivatperson);
        PrintField("Moderbolagets org.nr:", customer.DisplayMotherOrgNo, posLabel1, posFld1, true, abhbStif);
        PrintField("Styrelsens säte:", customer.BoardSite, posLabel1, posFld1, true, abhbStif);
        LPNewLine();

        PrintField("Räkenskapsår:", customer.DisplayFiscalYearStart + " - " + customer.DisplayFiscalYearEnd, posLabel1, posFld1, true, customer.IsABOrHBOrStiftelse);
        PrintField("Civilstånd:", customer.DisplayCivilStatus, posLabel1, posFld1, true, customer.IsEnskildFirmaOrPrivatperson);
        PrintField(customer.DisplaySpousePNoText, customer.DisplaySpousePNo, posLabel1, posFld1, true, customer.IsEnskildFirmaOrPrivatperson && customer.IsGiftOrPartnerOrSambo);
        LPNewLine();

        PrintEmployeeInfo(customer, !customer.IsPrivatperson);

        PrintBoardCommissionDialog(customer.OrgNo, customer.IsEnskildFirmaOrPrivatperson);

        PrintStockInfo(customer, customer.IsAB);

        PrintCustomerCorporateStructure(customer, abhbStif);

        LPNewLine();

        if (userFieldsColDefs != null && customer.UserFields.Count > 0)
        {
          StringBuilder sb = new StringBuilder();
          KlientDLL.Print.StrAppendWithSep(sb, '|', "Header=Egna uppgifter");
          KlientDLL.Print.StrAppendWithSep(sb, '|', "UseBoldFont=false");
          LPSelectFont("Arial", KlientDLL.Print.FontFamily.Swiss, 8, false, false, false);
          LPTable(
            sb.ToString(),
            userFieldsColDefs, customer.UserFields.OfType<object>()
            , false);

          LPNewLine();
          LPSelectFont("Arial", KlientDLL.Print.FontFamily.Swiss, 10, false, false, false);
        }

      }


      /// <summary>
      /// Heading line for a mission group with its column titles, followed by a line drawn from 0
      /// to 90 and a new line.
      /// </summary>
      private void PrintMissionRowHeader(string header,
        int posName, int posResp, int posParticip, int posInclChkLists, int posDescr)
      {
        /* set heading for the mission */
        LPLeft(posName, header);

        /* set header headings */
        LPLeft(posResp, "Ansvarig");
        LPLeft(posResp, "Ansvarig");
        LPLeft(posParticip, "Deltar");
        LPLeft(posInclChkLists, "Bevakas");
        LPLeft(posDescr, "Beskrivning");
        LPNewLine();
        LPDrawLine(0, 90);
        LPNewLine();
      }

      /// <summary>
      /// Each cell is truncated where the next column starts, and the description runs to position
      /// 100.
      /// </summary>
      private void PrintMissionRow(string Name, string Responsible, string Participants,
        bool bIncludeInChecklists, string Description,
        int posName, int posResp, int posParticip, int posInclChkLists, int posDescr)
      {
        LPLeft(posName, LPTruncate("- " + Name, posName, posResp, KlientDLL.Print.TruncateTypeEnum.left));
        LPLeft(posResp, LPTruncate(Responsible, posResp, posParticip, KlientDLL.Print.TruncateTypeEnum.left));
        LPLeft(posParticip, LPTruncate(Participants, posParticip, posInclChkLists, KlientDLL.Print.TruncateTypeEnum.left));
        LPLeft(posInclChkLists, bIncludeInChecklists ? "Ja" : "Nej");
        LPLeft(posDescr, LPTruncate(Description, posDescr, 100, KlientDLL.Print.TruncateTypeEnum.left));
        LPNewLine();
      }

      /// <summary>
      /// Prints the missions in five fixed groups. The headers in missionHeaders follow the order
      /// of missionCollections, so both lists must change together. Before each group, the lines it
      /// needs are reserved: 3 for header and rule, 2 more for the groups with extra delivery
      /// lines, and one per mission the customer has. A first group with accounting and with VAT
      /// and employment taxes therefore asks for 7 lines. Groups with no mission print nothing.
      /// </summary>
      private void PrintMissions(Customer customer)
      {
        bool bIsFirstRow = true;
        int posName = 0;
        int posResp = 24;
        int posParticip = 36;
        int posInclChkLists = 53;
        int posDescr = 63;
        int noOfLinesNeeded; /* used when deciding if we need to print on a new page */
        List<string> missionHeaders = new List<string>
        {
          "Löpande redovisning",
          "Bokslut",
          "Revision",
          "Deklaration",
          "Övriga årsuppgifter"
        };

        List<MissionEnum> ABOrganizationMissions = new List<MissionEnum>()
        {
          MissionEnum.Accounting,
          MissionEnum.Salaries,
          MissionEnum.VATAndEmploymentTaxes
        };

        List<MissionEnum> ECOrganizationMissions = new List<MissionEnum>()
        {
          MissionEnum.AnnualAccounting,
          MissionEnum.CorpGroupAccounting
        };

        List<MissionEnum> AuditingMissions = new List<MissionEnum>()
        {
          MissionEnum.Auditing
        };

        List<MissionEnum> IncomeMissions = new List<MissionEnum>()
        {
          MissionEnum.IncomeTaxes
        };

        List<MissionEnum> AGMissions = new List<MissionEnum>()
        {
          MissionEnum.StatementOfIncome,
          MissionEnum.ContractInsurance,
          MissionEnum.StatementOfRevenue,
          MissionEnum.StatementOfInterest,
          MissionEnum.DividendLimitSmallCompany
        };

        List<List<MissionEnum>> missionCollections = new List<List<MissionEnum>>
        {
          ABOrganizationMissions,
          ECOrganizationMissions,
          AuditingMissions,
          IncomeMissions,
          AGMissions
        };

        PrintSectionHeader("Uppdragsval");

        LPNewLine();
        LPSelectFont("Arial", KlientDLL.Print.FontFamily.Swiss, 8, false, false, false); /* "Arial", 8 pt font */

        /* loop through the collections of missions, accounting, yearly section... */
        for (int i = 0; i < missionCollections.Count; i++)
        {

          bIsFirstRow = true;
          noOfLinesNeeded = 3; /* rows for heading and line below heading */

          if (missionCollections[i] == ABOrganizationMissions /* mission includes delivery type */
              || missionCollections[i] == IncomeMissions)
          {
            noOfLinesNeeded += 2;
          }

          foreach (MissionEnum m in missionCollections[i]) /* count number of rows for this category */
          {
            if (customer.MissionSelections.HasMission(m))
              noOfLinesNeeded++;
          }

          LPNeededLines(noOfLinesNeeded); /* for to know if we should print on next page */

          /* loop through the missions in the category */
          foreach (MissionEnum m in missionCollections[i])
          {
            if (customer.MissionSelections.HasMission(m))
            {
              if (bIsFirstRow) /* heading */
              {
                PrintMissionRowHeader(missionHeaders[i],
                  posName, posResp, posParticip, posInclChkLists, posDescr);
                bIsFirstRow = false;
              }

              CustomerMissionInfo cmi = customer.MissionSelections.GetMissionInfo(m);

              PrintMissionRow(Mission.GetDisplayName(m),
                cmi.DisplayResponsible,
                cmi.DisplayParticipants,
                customer.MissionSelections.IncludeInChecklists(m),
                cmi.Description,
                posName, posResp, posParticip, posInclChkLists, posDescr);
            }
          }

          // The extra lines print for the first group only when VAT and employment taxes is
          // selected, and for the income group only when income taxes is selected.
          if (missionCollections[i] == ABOrganizationMissions &&
              customer.MissionSelections.HasMission(MissionEnum.VATAndEmploymentTaxes))
          {
            PrintField("Inlämning:", Customer.GetSkdTypeName(customer.SkdType),
              posResp, posParticip, true, true); /* delivery type */
            PrintField("E-legitimation:", GetProgramUserString(customer.SkdProgramUserId),
              posResp, posParticip, true, true);
          }
          else if (missionCollections[i] == IncomeMissions && customer.MissionSelections.HasMission(MissionEnum.IncomeTaxes))
          {
            LPLeft(posResp, Customer.GetRespiteTypeName(customer.RespiteType));
            LPNewLine();
            LPLeft(posResp, "Inlämning till Skatteverket via: " + Customer.GetRSVMediaName(customer.RSVMedia));
            LPNewLine();
          }

          if (!bIsFirstRow) /* mission(s) written */
            LPNewLine();

        }

        LPSelectFont("Arial", KlientDLL.Print.FontFamily.Swiss, 10, false, false, false); /* "Arial", 10 pt font */
        LPNewLine();
        LPNewLine();
      }

      /// <summary>
      /// Builds tab-separated rows by reading each column's field through reflection; an unreadable
      /// field gives "?". Converters, dates and checkbox columns are turned into text. FirstName is
      /// held back and put in front of the LastName cell. A DisplayContact value of "Ja" becomes "
      /// *" inserted before the previous cell's tab. For columns FirstName, LastName, Email and
      /// DisplayContact and a main contact F, L, E, the row is "F L&lt;tab&gt;E *&lt;tab&gt;".
      /// </summary>
      private string GetDataToPrint(List<ColDef> colDefs, IEnumerable<object> items)
      {
        StringBuilder sb = new StringBuilder();
        object val;
        bool bAppendVal = true;
        string firstName = String.Empty;

        foreach (object a in items)
        {
          foreach (ColDef c in colDefs)
          {
            if (!ObjectHelper.GetValueViaReflection(a, c.Fld, out val))
            {
              sb.Append('?');
              sb.Append('\t');
            }
            else
            {
              bAppendVal = true;
              if (c.Converter is IValueConverter)
                val = (c.Converter as IValueConverter).Convert(
                  val, typeof(string), c.ConverterParameter,
                  c.CultureInfo);

              if (val is DateTime) val = ((DateTime)val).ToShortDateString();

              if (c.CheckBoxCol && val is bool)
              {
                if ((val as bool?).GetValueOrDefault())
                  val = "X";
                else
                  val = "";
              }

              if (c.Fld.Equals("FirstName"))
              {
                firstName = (string)val + ' ';
                bAppendVal = false;
              }
              else if (c.Fld.Equals("LastName") &&
                       !firstName.Equals(string.Empty))
              {
                sb.Append(firstName);
                firstName = string.Empty;
              }
              else if (c.Fld.Equals("DisplayContact"))
              {
                if (val.Equals("Ja"))
                {
                  sb.Insert(sb.Length - 1, " *");
                  bAppendVal = false;
                }
              }

              if (bAppendVal)
              {
                sb.Append(val);
                sb.Append('\t');
              }
            }
          }

          sb.Append('\n');
        }

        return sb.ToString();
      }

      /// <summary>
      /// True when any person is a main contact; this decides whether the footnote line is printed.
      /// </summary>
      bool HasContact(List<CustomerPerson> customerPersons)
      {
        foreach (var customerPerson in customerPersons)
        {
          if (customerPerson.Contact) return true;
        }

        return false;
      }

      /// <summary>
      /// Prints the contacts table in 8 pt, using the short header list and the rows from
      /// GetDataToPrint. It adds the footnote when a main contact exists and switches back to 10
      /// pt.
      /// </summary>
      private void PrintCustomerPersons(List<CustomerPerson> customerPersons)
      {
        if (customerPersonsColDefs != null && shortCustomerPersonsColDefs != null &&
            customerPersons.Count > 0)
        {
          LPSelectFont("Arial", KlientDLL.Print.FontFamily.Swiss, 8, false, false, false);
          var items = GetDataToPrint(customerPersonsColDefs, customerPersons.OfType<object>());
          StringBuilder sb = new StringBuilder();
          KlientDLL.Print.StrAppendWithSep(sb, '|', "Header=Kontakter");
          KlientDLL.Print.StrAppendWithSep(sb, '|', "UseBoldFont=false");
          LPTable(sb.ToString(), shortCustomerPersonsColDefs, items, false);
          if (HasContact(customerPersons))
          {
            LPLeft(0, "* = Huvudkontakt");
          }
          LPSelectFont("Arial", KlientDLL.Print.FontFamily.Swiss, 10, false, false, false);
          LPNewLine();
        }
      }

      /// <summary>
      /// Section order: basic information, addresses, other information, more information,
      /// missions, contacts. Customer types other than the five listed skip only the first block.
      /// </summary>
      private void LPPrintCustomer(Customer customer)
      {
        LPSelectFont("Arial", KlientDLL.Print.FontFamily.Swiss, 10, false, false, false); /* fixed "Arial", 10 pt font */
        PrintSectionHeader("Grunduppgifter");
        LPNewLine();

        switch (customer.CustomerType)
        {
          case Customer.CustomerTypeEnum.Privatperson:
          case Customer.CustomerTypeEnum.EnskildFirma:
            PrintBasicInfoCustomerInformationPrivatpersonEnskildFirma(customer, 0, 28, 55, 77);

            break;

          case Customer.CustomerTypeEnum.HB:
          case Customer.CustomerTypeEnum.AB:
          case Customer.CustomerTypeEnum.Stiftelse: /* stiftelse */
            PrintBasicInfoCustomerInformationABHBStift(customer, 0, 28, 55, 77);

            break;

          default:
            break;
        }

        PrintBasicInfoAddressInformation(customer, 0, 28, 10, 25, 55, 77);
        PrintBasicInfoOtherInformation(customer, 0, 28, 55, 77);
        PrintMoreCustomerInformation(customer, 0, 28, 55, 77);
        PrintMissions(customer);

        List<CustomerPerson> customerPersons = App.BureauServerAPI.CustomerPersons.GetCustomerPersonsFromCustomerId(customer.CustomerId);
        PrintCustomerPersons(customerPersons);
      }
    }
  }
}
