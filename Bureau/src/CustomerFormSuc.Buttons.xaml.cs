/*
 * Provides the button handlers and the document tab of the customer form, working on the customer
 * selected in plCustomer and the user selected in CustomerResp. The contact properties read those
 * two selections for XAML bindings, and CustomerResp_SelectionChanged raises their change
 * notifications. The buttons open the SMS dialog, a MAPI mail window, the browser, help topics, or
 * the application and corporate-group dialogs. The folder tree loads subfolders lazily: each
 * folder node starts with a dummyNode child, expanding replaces it with the real subfolders, and
 * collapsing restores it. A folder's open or closed state persists between sessions as a hidden
 * marker file inside that folder; selecting a folder fills filesGrid, and files there can be
 * opened or dragged out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Bureau.BureauUtil;
using Bureau.Dialogs;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using System.Windows.Media.Imaging;
using WPFUtil.WindowSupport;
using Util.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using DataGrid = WPFUtil.DataGrid.ExtDataGrid;
using Debug = Util.Diagnostics.Debug;
using WPFUtil.ValueConverters;
using System.Windows.Documents;
using WPFUtil.DataGrid;
using WPFUtil.MucSupport;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Mail;
using WPFUtil.Message;

namespace Bureau
{
  public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer, WPFUtil.WindowSupport.IDragDropSupport
  {
    /// <summary>
    /// Returns the work address only; when EmailWork is empty the result is an empty string even if
    /// EmailHome is filled.
    /// </summary>
    public string CustomerResponsibleEmail => CustomerResp.SelectedItem is ProgramUser programUser && !programUser.EmailWork.IsEmpty() ? programUser.EmailWork : string.Empty;

    /// <summary>
    /// Unlike CustomerResponsibleEmail, this also counts EmailHome, so it can be true while
    /// CustomerResponsibleEmail returns an empty string.
    /// </summary>
    public bool CustomerResponsibleHasEmail => CustomerResp.SelectedItem is ProgramUser programUser && (!programUser.EmailWork.IsEmpty() || !programUser.EmailHome.IsEmpty());

    public string CustomerResponsiblePhone => CustomerResp.SelectedItem is ProgramUser programUser && !programUser.PhoneWork.IsEmpty() ? programUser.PhoneWork : string.Empty;

    public bool CustomerResponsibleHasPhone => CustomerResp.SelectedItem is ProgramUser programUser && !programUser.PhoneWork.IsEmpty();

    /// <summary>
    /// Unlike the other getters, this returns PhoneMobileWork as is, without an IsEmpty test, when
    /// a ProgramUser is selected; with no selection it gives an empty string.
    /// </summary>
    public string CustomerResponsiblePhoneMobile => !(CustomerResp.SelectedItem is ProgramUser programUser) ? string.Empty : programUser.PhoneMobileWork;

    public bool CustomerResponsibleHasPhoneMobile => CustomerResp.SelectedItem is ProgramUser programUser && !programUser.PhoneMobileWork.IsEmpty();

    /// <summary>
    /// The Display/Has pairs below read plCustomer.Selected and yield an empty string or false when
    /// plCustomer or its selection is null, so bindings can be evaluated before a customer is
    /// loaded.
    /// </summary>
    public string DisplayMainContactName => plCustomer != null && plCustomer.Selected != null ? plCustomer.Selected.CustomerPersonsContactDisplayName : string.Empty;

    public bool MainContactHasName => plCustomer != null && plCustomer.Selected != null && !plCustomer.Selected.CustomerPersonsContactDisplayName.IsEmpty();

    public string DisplayMainContactPhone => plCustomer != null && plCustomer.Selected != null ? plCustomer.Selected.CustomerPersonsContactPhone : string.Empty;

    public bool MainContactHasPhone => plCustomer != null && plCustomer.Selected != null && !plCustomer.Selected.CustomerPersonsContactPhone.IsEmpty();

    public string DisplayMainContactPhoneMobile => plCustomer != null && plCustomer.Selected != null ? plCustomer.Selected.CustomerPersonsContactPhoneMobile : string.Empty;

    public bool MainContactHasPhoneMobile => plCustomer != null && plCustomer.Selected != null && !plCustomer.Selected.CustomerPersonsContactPhoneMobile.IsEmpty();

    public string DisplayMainContactEmail => plCustomer != null && plCustomer.Selected != null ? plCustomer.Selected.CustomerPersonsContactEmail : string.Empty;

    public bool MainContactHasEmail => plCustomer != null && plCustomer.Selected != null && !plCustomer.Selected.CustomerPersonsContactEmail.IsEmpty();

    /// <summary>
    /// A customer whose CustomerId is Guid.Empty is rejected with an error before any dialog is
    /// built.
    /// </summary>
    private void Handle_MotherDaughterBtn(object sender, RoutedEventArgs e)
    {
      if (plCustomer == null || plCustomer.Selected == null)
      {
        PLInformNoDataExist();
      }
      else if (plCustomer.Selected.CustomerId == Guid.Empty)
      {
        Message.Error("Kan inte visa moderföretag och dotterföretag för aktuell kund.");
      }
      else
      {
        // Marks that no save prompt is needed before the modal dialog; applicationButton_Click
        // makes the same call before its dialog.
        WPFUtil.PLRecalcableSupport.PLRecalcableHelper.SetQuerySaveIsNotNeeded();
        CustomerCorpGroupDialog customerCorpGroupDialog = new CustomerCorpGroupDialog(plCustomer.Selected);
        try
        {
          // Called before GetCustomerCorporateStructure, so whatever it updates on the selected
          // customer is in place when the structure is read.
          UpdateSelectedMotherOrgNoFromComboDialog();
          customerCorpGroupDialog.CustomerList = customerCorpGroupDialog.GetCustomerCorporateStructure();
          // An empty list shows an error and no dialog opens.
          if (customerCorpGroupDialog.CustomerList.Count == 0)
          {
            Message.Error("Den aktuella kunden saknar moderföretag och dotterföretag.");
          }
          else
          {
            // Any result other than OK ends here without navigating.
            if (customerCorpGroupDialog.ShowDialog((ContentControl) this) != WPFUtil.Enums.DialogResult.OK)
              return;
            GotoCustomer(customerCorpGroupDialog.SelectedCustomerId);
          }
        }
        catch (Exception ex)
        {
          // Errors from loading the structure or from the dialog are reported through
          // Debug.ExceptionAlert and not rethrown.
          Debug.ExceptionAlert(ex);
        }
      }
    }

    /// <summary>
    /// App.QuerySave runs first; a canceled prompt or a null id stops navigation. The target must
    /// already be in plCustomer's list, and an id not found there is ignored without a message.
    /// </summary>
    private void GotoCustomer(Guid? customerId)
    {
      if (App.QuerySave().IsCanceled || !customerId.HasValue)
        return;
      Customer customerInList = plCustomer.FindCustomerInList(customerId.Value);
      if (customerInList == null)
        return;
      SucOnRaiseExecuteMucAction(WPFUtil.Enums.MainContentAction.SelectCustomer, customerInList);
    }

    public void ContactNamePhoneMobileBtn_Click(object sender, RoutedEventArgs e)
    {
      if (DisplayMainContactPhoneMobile.IsEmpty() || plCustomer == null || plCustomer.Selected == null)
        return;
      // The number and the customer id go in parallel one-element arrays, so the SMS is tied to
      // the current customer.
      SMSSendDialog.ShowSMSSendDialog((ContentControl) this, new string[1]{ DisplayMainContactPhoneMobile }, new Guid[1]{ plCustomer.Selected.CustomerId }, true);
    }

    public void ContactNameEmailBtn_Click(object sender, RoutedEventArgs e)
    {
      if (!MainContactHasEmail)
        return;
      // MainContactHasEmail only shows the text is non-empty; an address failing IsValidEmail
      // gives an error instead of opening the mail window.
      if (DisplayMainContactEmail.IsValidEmail())
      {
        // Builds a message with one To recipient (address and display name) and shows the mail
        // client's compose window; nothing is sent from this code.
        MapiMailMessage mapiMailMessage = new MapiMailMessage();
        mapiMailMessage.Recipients.Add(DisplayMainContactEmail, DisplayMainContactName, MapiMailMessage.RecipientType.To);
        mapiMailMessage.ShowDialog();
      }
      else
      {
        Message.Error("E-postadressen är ofullständig eller inte giltig.");
      }
    }

    public void CustRespPhoneMobileBtn_Click(object sender, RoutedEventArgs e)
    {
      if (CustomerResponsiblePhoneMobile.IsEmpty())
        return;
      // The SMS goes to the responsible user's mobile number but is still linked to the selected
      // customer's id, as with the other SMS buttons.
      SMSSendDialog.ShowSMSSendDialog((ContentControl) this, new string[1]{ CustomerResponsiblePhoneMobile }, new Guid[1]{ plCustomer.Selected.CustomerId }, true);
    }

    public void CustRespEmailBtn_Click(object sender, RoutedEventArgs e)
    {
      if (!CustomerResponsibleHasEmail)
        return;
      // Validity is tested on CustomerResponsibleEmail, which holds only the work address; a user
      // with only a home address gets the error message.
      if (CustomerResponsibleEmail.IsValidEmail())
      {
        MapiMailMessage mapiMailMessage = new MapiMailMessage();
        mapiMailMessage.Recipients.Add(CustomerResponsibleEmail, CustomerResponsibleName, MapiMailMessage.RecipientType.To);
        mapiMailMessage.ShowDialog();
      }
      else
      {
        Message.Error("E-postadressen är ofullständig eller inte giltig.");
      }
    }

    public void PhoneMobileBtn_Click(object sender, RoutedEventArgs e)
    {
      // Validity is read from the PhoneMobile control, while the number sent comes from
      // plCustomer.Selected.PhoneMobile.
      if (!PhoneMobile.HasValidContent)
        return;
      SMSSendDialog.ShowSMSSendDialog((ContentControl) this, new string[1]{ plCustomer.Selected.PhoneMobile }, new Guid[1]{ plCustomer.Selected.CustomerId }, true);
    }

    public void EmailBtn_Click(object sender, RoutedEventArgs e)
    {
      if (!Email.HasValidContent)
        return;
      // The address is checked on Email.Text, but the recipient is taken from
      // plCustomer.Selected.Email.
      if (Email.Text.IsValidEmail())
      {
        MapiMailMessage mapiMailMessage = new MapiMailMessage();
        mapiMailMessage.Recipients.Add(plCustomer.Selected.Email, plCustomer.Selected.DisplayName, MapiMailMessage.RecipientType.To);
        mapiMailMessage.ShowDialog();
      }
      else
      {
        Message.Error("E-postadressen är ofullständig eller inte giltig.");
      }
    }

    private void HomePageBtn_Click(object sender, RoutedEventArgs e)
    {
      if (!HomePage.HasValidContent)
        return;
      // Opens the text of the HomePage field as a URL.
      OnlineUtil.GotoUrl(HomePage.Text);
    }

    /// <summary>
    /// The CustomerResponsible properties are computed from CustomerResp.SelectedItem, so bindings
    /// refresh only when their names are raised here; a new such property needs its name added to
    /// this list.
    /// </summary>
    private void CustomerResp_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      OnPropertyChanged("CustomerResponsibleName");
      OnPropertyChanged("CustomerResponsiblePhone");
      OnPropertyChanged("CustomerResponsiblePhoneMobile");
      OnPropertyChanged("CustomerResponsibleEmail");
      OnPropertyChanged("CustomerResponsibleHasName");
      OnPropertyChanged("CustomerResponsibleHasEmail");
      OnPropertyChanged("CustomerResponsibleHasPhone");
      OnPropertyChanged("CustomerResponsibleHasPhoneMobile");
    }

    /// <summary>
    /// Maps the clicked link's XAML Name to a help topic number for HelpSupport.ShowHelp; for
    /// example "tblReadMoreWebbfaktura" gives 501. An unlisted name leaves num at 0, which is still
    /// passed on.
    /// </summary>
    private void readMoreLink_Click(object sender, RoutedEventArgs e)
    {
      int num = 0;
      switch ((sender as FrameworkElement).Name)
      {
        case "tblReadMoreKundfaktura":
          num = 500;
          break;
        case "tblReadMoreWebbfaktura":
          num = 501;
          break;
        case "tblReadMoreEkonomioversikt":
          num = 502;
          break;
        case "tblReadMoreTegner":
          num = 503;
          break;
        case "tblReadMoreResaStampla":
          num = 504;
          break;
        case "tblReadMoreMobilScanner":
          num = 505;
          break;
        case "tblReadMoreeEFakturering":
          num = 506;
          break;
        case "tblAutoInvoice":
          num = 507;
          break;
        case "tblReadMoreCompanyExpense":
          num = 508;
          break;
      }
      HelpSupport.ShowHelp(num, false);
    }

    private void bringUpCollaborationListLink_Click(object sender, RoutedEventArgs e) => OnlineUtil.BringUpVOCollaborationList();

    private void applicationButton_Click(object sender, RoutedEventArgs e)
    {
      if (plCustomer == null || plCustomer.Selected == null)
      {
        PLInformNoDataExist();
      }
      else
      {
        // Marks that no save prompt is needed before the modal dialog opens.
        WPFUtil.PLRecalcableSupport.PLRecalcableHelper.SetQuerySaveIsNotNeeded();
        // The button's XAML Name selects the application through GetApplicationCodeFromBtnName.
        CustomerApplicationDialog customerApplicationDialog = new CustomerApplicationDialog(plCustomer.Selected, GetApplicationCodeFromBtnName((sender as FrameworkElement).Name));
        // The dialog is subscribed to plCustomer's DataReloadedEvent only while its modal
        // ShowDialog runs. Removing it with a new delegate works because delegates for the same
        // method and target compare equal.
        plCustomer.DataReloadedEvent += new PLBase.DataReloadedHandler(customerApplicationDialog.DataReloadedEventHandler);
        customerApplicationDialog.ShowDialog((ContentControl) this);
        plCustomer.DataReloadedEvent -= new PLBase.DataReloadedHandler(customerApplicationDialog.DataReloadedEventHandler);
      }
    }

    private void inviteButton_Click(object sender, RoutedEventArgs e)
    {
      if (plCustomer == null || plCustomer.Selected == null)
      {
        PLInformNoDataExist();
      }
      else
      {
        OnlineUtil.BringUpVOCollaborationForm(plCustomer.Selected.CustomerId);
      }
    }

    /// <summary>
    /// The button names must match the XAML names exactly; an unknown name gives ApplEnum.Unknown.
    /// </summary>
    private ApplEnum GetApplicationCodeFromBtnName(string applicationBtnName)
    {
      // The match is case-sensitive: "lon600Btn" gives ApplEnum.Lon600, but "Lon600Btn" would give
      // Unknown.
      switch (applicationBtnName)
      {
        case "adminBtn":
          return ApplEnum.Admin;
        case "bravarelBtn":
          return ApplEnum.Bravarel;
        case "compactBtn":
          return ApplEnum.Compact;
        case "firmaBtn":
          return ApplEnum.Firma;
        case "lon600Btn":
          return ApplEnum.Lon600;
        case "lonSpecialBtn":
          return ApplEnum.LonSpecial;
        case "anlaggningBtn":
          return ApplEnum.Anlaggning;
        case "bokslutBtn":
          return ApplEnum.Bokslut;
        case "koncernBtn":
          return ApplEnum.Koncern;
        case "analysBtn":
          return ApplEnum.Analys;
        case "revisionBtn":
          return ApplEnum.Revision;
        case "skattBtn":
          return ApplEnum.Skatt;
        case "kundfakturaBtn":
          return ApplEnum.Kundfaktura;
        case "ekonomioversiktBtn":
          return ApplEnum.Ekonomioversikt;
        case "tegnerBtn":
          return ApplEnum.Tegner;
        case "resaStamplaBtn":
          return ApplEnum.ResaStampla;
        case "companyExpenseBtn":
          return ApplEnum.CompanyExpense;
        case "webbfakturaBtn":
          return ApplEnum.Webbfaktura;
        case "mobilScannerBtn":
          return ApplEnum.MobilScanner;
        case "eEFaktureringBtn":
          return ApplEnum.eEFakturering;
        case "autoInvoiceBtn":
          return ApplEnum.AutoInvoice;
        default:
          return ApplEnum.Unknown;
      }
    }

    public override void ActivateSucWithInfo(ActivateMucInfo activateInfo)
    {
      // The activate info must be a string naming a tab item; null, any other type or an unlisted
      // string leaves the current tab unchanged.
      if (activateInfo == null || activateInfo.ActivateInfo == null || !(activateInfo.ActivateInfo is string))
        return;
      switch (activateInfo.ActivateInfo as string)
      {
        case "custBasicInfoTabItem":
          custBasicInfoTabItem.IsSelected = true;
          break;
        case "custMissionsTabItem":
          custMissionsTabItem.IsSelected = true;
          break;
      }
    }

    /// <summary>
    /// Name of the empty hidden file that marks a folder as collapsed in the document tree; only
    /// its presence carries the state.
    /// </summary>
    public string ClosedFolderMarker => "~P~CLOSED~.TMP";

    public string GetClosedFolderMarkerFileName(string path) => path.AppendToResult(ClosedFolderMarker, "\\");

    /// <summary>
    /// AddDirectoryItem uses this to set each folder's initial IsExpanded: a folder with the marker
    /// starts collapsed.
    /// </summary>
    public bool IsClosedFolder(string path) => File.Exists(GetClosedFolderMarkerFileName(path));

    /// <summary>
    /// duringCreateFolderMarker stays true for the whole write and is reset in finally, even on
    /// failure. An existing marker is not recreated; the Hidden attribute keeps it out of
    /// filesGrid, which skips hidden files.
    /// </summary>
    public void CreateClosedMark(string path)
    {
      duringCreateFolderMarker = true;
      string closedFolderMarkerFileName = GetClosedFolderMarkerFileName(path);
      try
      {
        if (!File.Exists(closedFolderMarkerFileName))
          File.Create(closedFolderMarkerFileName).Close();
        if (File.Exists(closedFolderMarkerFileName))
          File.SetAttributes(closedFolderMarkerFileName, FileAttributes.Hidden);
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
      }
      finally
      {
        duringCreateFolderMarker = false;
      }
    }

    /// <summary>
    /// A missing marker is skipped, and I/O errors are reported instead of thrown, so the expand
    /// handler goes on.
    /// </summary>
    private void RemoveClosedMark(string path)
    {
      string markerFileName = GetClosedFolderMarkerFileName(path);
      try
      {
        if (!File.Exists(markerFileName))
          return;
        File.Delete(markerFileName);
      }
      catch (Exception ex)
      {
        Debug.ExceptionAlert(ex);
      }
    }

    /// <summary>
    /// Collapsing returns the item to its lazy-load state: its children are replaced by dummyNode,
    /// so the next expand rereads the directory. The item becomes selected, the file selection is
    /// cleared and the icon switches to closed. Setting e.Handled stops the routed event from
    /// bubbling to parent items, which subscribe this same handler and would otherwise reset
    /// themselves too.
    /// </summary>
    private void foldersTree_Collapsed(object sender, RoutedEventArgs e)
    {
      TreeViewItem treeViewItem = (TreeViewItem) sender;
      if (!(treeViewItem.Tag is DirectoryTreeInfo))
        return;
      DirectoryTreeInfo tag = treeViewItem.Tag as DirectoryTreeInfo;
      SetSelectedItem(foldersTree.Items, tag.FullPath);
      treeViewItem.Items.Clear();
      treeViewItem.Items.Add(dummyNode);
      filesGrid.UnselectAll();
      if (tag.DirectoryTreeItem == DirectoryTreeItem.Folder)
      {
        tag.IsOpened = false;
        Image image = WPFUtil.WindowSupport.ControlSupport.FindVisualChild<Image>((DependencyObject) treeViewItem, "img");
        if (image != null)
          image.Source = (System.Windows.Media.ImageSource) DirectoryTreeItemToImageConverter.ClosedFolderBitmap;
      }
      // Writing the marker makes the folder start collapsed the next time AddDirectoryItem builds
      // it.
      CreateClosedMark(tag.FullPath);
      e.Handled = true;
    }

    /// <summary>
    /// The dummyNode child makes WPF show an expander before the subfolders are read. The header is
    /// the text after the last backslash; for example "...\Docs\Letters" gives "Letters". Setting
    /// IsExpanded to true for an unmarked folder raises Expanded, and foldersTree_Expanded then
    /// loads its subfolders at once, so the tree reopens as the user left it.
    /// </summary>
    private void AddDirectoryItem(System.Windows.Controls.ItemCollection items, string directory)
    {
      CustomTreeViewItemX treeViewItemX = new CustomTreeViewItemX();
      treeViewItemX.Header = directory.Substring(directory.LastIndexOf("\\") + 1);
      bool flag = !IsClosedFolder(directory);
      treeViewItemX.Tag = new DirectoryTreeInfo(DirectoryTreeItem.Folder, directory, flag);
      treeViewItemX.FontWeight = FontWeights.Normal;
      treeViewItemX.Items.Add(dummyNode);
      treeViewItemX.Expanded += new RoutedEventHandler(foldersTree_Expanded);
      treeViewItemX.Collapsed += new RoutedEventHandler(foldersTree_Collapsed);
      items.Add(treeViewItemX);
      treeViewItemX.IsExpanded = flag;
      treeViewItemX.IsInEditMode = false;
      Guid? rekoActivityId;
      int rekoYear;
      // Only a folder that DataDirectoryInfo recognises as a reko year folder of the selected
      // customer gets checkbox data; for any other folder the method stops here.
      if (!App.CurrentSession.DataDirectoryInfo.IsRekoYearSubMap(directory, plCustomer.Selected.CustomerNo, out rekoActivityId, out rekoYear))
        return;
      treeViewItemX.RekoActivityId = rekoActivityId;
      treeViewItemX.RekoYear = (short) rekoYear;
      CheckPoint rekoCheckPoint = GetRekoCheckPointFromActivityIdAndYear(treeViewItemX.RekoActivityId.Value, treeViewItemX.RekoYear);
      // A missing CheckPoint gives unchecked but active; an existing one supplies both IsChecked
      // and Active.
      treeViewItemX.IsRekoChecked = rekoCheckPoint != null && rekoCheckPoint.IsChecked;
      treeViewItemX.HandleRekoCheckedMethod = new CustomTreeViewItemX.HandleRekoCheckedDelegate(HandleRekoCheckBox);
      treeViewItemX.IsRekoActive = rekoCheckPoint == null || rekoCheckPoint.Active;
    }

    /// <summary>
    /// Linear search over RekoCheckPoints; the first match on activity and period wins, and null is
    /// returned when nothing matches.
    /// </summary>
    private CheckPoint GetRekoCheckPointFromActivityIdAndYear(Guid activityId, int year)
    {
      foreach (CheckPoint rekoCheckPoint in RekoCheckPoints)
      {
        if (rekoCheckPoint.ActivityId.Equals((object) activityId) && rekoCheckPoint.Period == year)
          return rekoCheckPoint;
      }
      return (CheckPoint) null;
    }

    /// <summary>
    /// Runs as the tree item's callback and saves its current IsRekoChecked for the selected
    /// customer. Returns false when the item has no activity id, or when the save fails after the
    /// server's error text is shown; returns true only when the server reports OK.
    /// </summary>
    public bool HandleRekoCheckBox(CustomTreeViewItemX item)
    {
      if (!item.RekoActivityId.HasValue)
        return false;
      BureauServer.OpStatus opStatus = plCustomer.ServerBLL.CheckPoints.SaveRekoCheckPoint(plCustomer.Selected.CustomerId, item.RekoActivityId.Value, item.RekoYear, item.IsRekoChecked);
      if (opStatus.IsOK)
        return true;
      Message.Error(opStatus.ErrorText);
      return false;
    }

    /// <summary>
    /// Comparison for Array.Sort on full folder paths. Folders whose name has a year-map index
    /// other than -1 come first, lower index first; unmapped folders follow, ordered by StrCmp on
    /// the path. For example, indices 2 and 0 put the index-0 folder first, and a mapped folder
    /// against an unmapped one returns -1 for the mapped one. Paths equal by StrEq give 0.
    /// </summary>
    public static int CompareByYearActSpecialOrder(string fileName1, string fileName2)
    {
      if (fileName1.StrEq(fileName2))
        return 0;
      FileInfo fileInfo1 = new FileInfo(fileName1);
      FileInfo fileInfo2 = new FileInfo(fileName2);
      int num1 = App.CurrentSession.DataDirectoryInfo.GetIxRekoYearActMap(fileInfo1.Name);
      int num2 = App.CurrentSession.DataDirectoryInfo.GetIxRekoYearActMap(fileInfo2.Name);
      bool flag1 = num1 != -1;
      bool flag2 = num2 != -1;
      if (flag1 == flag2)
      {
        if (flag1)
        {
          if (num1 < num2)
            return -1;
          return 1;
        }
        return fileName1.StrCmp(fileName2);
      }
      return !flag1 ? 1 : -1;
    }

    /// <summary>
    /// Same ordering as CompareByYearActSpecialOrder, but the indices come from
    /// GetIxRekoGrundActMap.
    /// </summary>
    public static int CompareByGrundActSpecialOrder(string fileName1, string fileName2)
    {
      if (fileName1.StrEq(fileName2))
        return 0;
      FileInfo fileInfo1 = new FileInfo(fileName1);
      FileInfo fileInfo2 = new FileInfo(fileName2);
      int num1 = App.CurrentSession.DataDirectoryInfo.GetIxRekoGrundActMap(fileInfo1.Name);
      int num2 = App.CurrentSession.DataDirectoryInfo.GetIxRekoGrundActMap(fileInfo2.Name);
      bool flag1 = num1 != -1;
      bool flag2 = num2 != -1;
      if (flag1 == flag2)
      {
        if (flag1)
        {
          if (num1 < num2)
            return -1;
          return 1;
        }
        return fileName1.StrCmp(fileName2);
      }
      return !flag1 ? 1 : -1;
    }

    private void foldersTree_Expanded(object sender, RoutedEventArgs e)
    {
      // The wait cursor covers the whole handler, including the early returns.
      using (new WPFUtil.Cursor.WaitCursor())
      {
        TreeViewItem treeViewItem = (TreeViewItem) sender;
        if (!(treeViewItem.Tag is DirectoryTreeInfo))
          return;
        DirectoryTreeInfo tag = treeViewItem.Tag as DirectoryTreeInfo;
        // Subfolders are read only while dummyNode is the single child, so expanding an item that
        // is already loaded keeps its nodes.
        if (treeViewItem.Items.Count == 1 && treeViewItem.Items[0] == dummyNode)
        {
          treeViewItem.Items.Clear();
          try
          {
            string[] directories = System.IO.Directory.GetDirectories(tag.FullPath);
            // Subfolders of the customer's reko year or grund folders get the special orders
            // above; other folders keep the order from GetDirectories.
            if (App.CurrentSession.DataDirectoryInfo.IsCustomerRekoDirectoryYearAkt(tag.FullPath, plCustomer.Selected.CustomerNo))
              Array.Sort<string>(directories, new Comparison<string>(CompareByYearActSpecialOrder));
            else if (App.CurrentSession.DataDirectoryInfo.IsCustomerRekoDirectoryGrundAkt(tag.FullPath, plCustomer.Selected.CustomerNo))
              Array.Sort<string>(directories, new Comparison<string>(CompareByGrundActSpecialOrder));
            foreach (string directory in directories)
              AddDirectoryItem(treeViewItem.Items, directory);
          }
          catch (Exception ex)
          {
            // The dummy is already removed, so a directory that can't be read is left with no
            // children.
            Debug.ExceptionAlert(ex);
          }
        }
        // IsOpened and the opened icon are set only when at least one child exists, so an empty
        // folder keeps the closed image.
        if (tag.DirectoryTreeItem == DirectoryTreeItem.Folder && treeViewItem.Items.Count > 0)
        {
          tag.IsOpened = true;
          Image image = WPFUtil.WindowSupport.ControlSupport.FindVisualChild<Image>((DependencyObject) treeViewItem, "img");
          if (image != null)
            image.Source = (System.Windows.Media.ImageSource) DirectoryTreeItemToImageConverter.OpenedFolderBitmap;
        }
        // While duringInitDocumentTab is true the marker stays on disk; otherwise expanding
        // deletes it, so the folder starts open next time.
        if (duringInitDocumentTab)
          return;
        RemoveClosedMark(tag.FullPath);
      }
    }

    private void foldersTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // A pending file-name edit is canceled before the file list it belongs to is replaced.
      if (IsInEditFileNameMode)
        filesGrid.CancelEdit();
      TreeViewItem selectedItem = (TreeViewItem) ((TreeView) sender).SelectedItem;
      if (selectedItem == null)
        return;
      // An item that has not yet been loaded is expanded only when the mouse is over it. Expanding
      // it loads its subfolders through foldersTree_Expanded.
      TreeViewItem visualParent = ApplicationMainWindow.FindVisualParent<TreeViewItem>(Mouse.DirectlyOver as UIElement);
      if (selectedItem.Items.Count == 1 && selectedItem.Items[0] == dummyNode && selectedItem.Equals((object) visualParent))
        selectedItem.IsExpanded = true;
      string directoryName = string.Empty;
      if (selectedItem.Tag is DirectoryTreeInfo)
        directoryName = (selectedItem.Tag as DirectoryTreeInfo).FullPath;
      // A tag that is not DirectoryTreeInfo leaves the name empty, Directory.Exists is false, and
      // the tab is rebuilt through InitDocumentTab, as it is for a folder that no longer exists on
      // disk.
      if (Directory.Exists(directoryName))
      {
        CurrentFolder.Content = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(plCustomer.Selected.CustomerNo, directoryName);
        if (directoryName.Equals(string.Empty))
          return;
        // The grid is unbound while files is emptied and refilled, then bound again after the
        // loop.
        filesGrid.ItemsSource = null;
        files.Clear();
        try
        {
          foreach (string file in System.IO.Directory.GetFiles(directoryName))
          {
            // Hidden and system files, the closed-folder marker among them, are left out. Each row
            // gets an icon from DirectoryTreeItemToImageConverter plus creation and last-write
            // times.
            if ((System.IO.File.GetAttributes(file) & FileAttributes.Hidden) == 0 && (System.IO.File.GetAttributes(file) & FileAttributes.System) == 0)
              files.Add(new WPFUtil.IO.FileInfoItem((BitmapSource) DirectoryTreeItemToImageConverter.Instance.Convert(new DirectoryTreeInfo(DirectoryTreeItem.File, file), typeof (BitmapSource), null, null), file, System.IO.Directory.GetCreationTime(file), System.IO.Directory.GetLastWriteTime(file)));
          }
          filesGrid.ItemsSource = files;
        }
        catch
        {
          // Any error while listing falls back to rebuilding the whole document tab.
          InitDocumentTab();
        }
      }
      else
        InitDocumentTab();
    }

    private void OpenSelectedFiles()
    {
      // The selection is copied before any file is opened, so the loop works on a fixed list while
      // the dialogs run.
      List<WPFUtil.IO.FileInfoItem> fileInfoItemList = new List<WPFUtil.IO.FileInfoItem>();
      foreach (object selectedItem in filesGrid.SelectedItems)
        fileInfoItemList.Add(selectedItem as WPFUtil.IO.FileInfoItem);
      foreach (WPFUtil.IO.FileInfoItem fileInfoItem in fileInfoItemList)
      {
        try
        {
          WPFUtil.IO.FileInfoItem item = fileInfoItem;
          // BIF files open in SysDocMainDialog; any other file goes to Process.Start, which opens
          // it with its associated program.
          if (IsBIFFileItem(item))
          {
            int selectedIndex = filesGrid.SelectedIndex;
            SysDocMainDialog sysDocMainDialog = new SysDocMainDialog(plCustomer.Selected, item.Path);
            // With no accounting application set for the file, the definition dialog runs first.
            // If that dialog is canceled or still leaves no application, focus returns to the grid
            // and the remaining files stay unopened. Otherwise IsFirstCallForThisFile is set
            // before the main dialog.
            if (!sysDocMainDialog.SysDocDef.Accounting.AppIsSelected)
            {
              if (!sysDocMainDialog.HandleSysDocDefDialog(this) || !sysDocMainDialog.SysDocDef.Accounting.AppIsSelected)
              {
                filesGrid.SetFocusToDataGridCell(selectedIndex, 0);
                return;
              }
              sysDocMainDialog.IsFirstCallForThisFile = true;
            }
            sysDocMainDialog.ShowDialog((ContentControl) this);
            filesGrid.SetFocusToDataGridCell(selectedIndex, 0);
          }
          else
            Process.Start(item.Path);
        }
        catch
        {
          // The first file that fails to open shows its path in an error, and the break skips the
          // rest.
          Message.Error(string.Format("Dokumentet '{0}' gick inte att öppna.", fileInfoItem.Path));
          break;
        }
      }
    }

    private void FilesGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // The flag is set before the checks, so it is set even when nothing is opened.
      isDoubleClickPressed = true;
      if (IsInEditFileNameMode || filesGrid.GetMouseRowItem() == null)
        return;
      OpenSelectedFiles();
    }

    /// <summary>
    /// The position is taken relative to the root element, the same reference the move handler uses
    /// for the drag distance.
    /// </summary>
    private void filesGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => startPoint = e.GetPosition((IInputElement) null);

    private void filesGrid_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      System.Windows.Point position = e.GetPosition((IInputElement) null);
      Vector vector = this.startPoint - position;
      // A drag starts only with the left button held and after the pointer has moved more than 4
      // units from startPoint on either axis; for example, a move of 3 horizontally and 5
      // vertically starts one because 5 > 4.
      if (e.LeftButton != MouseButtonState.Pressed || Math.Abs(vector.X) <= 4.0 && Math.Abs(vector.Y) <= 4.0)
        return;
      DataGrid dataGrid = sender as DataGrid;
      DataGridRow ancestor = FindAnchestor<DataGridRow>(e.OriginalSource as DependencyObject);
      // The drag must begin on a row and needs a selected item.
      if (dataGrid.SelectedItem == null || ancestor == null)
        return;
      List<string> source = new List<string>();
      // BIF files are left out of the dragged paths; when only BIF files are selected no drag
      // starts.
      foreach (WPFUtil.IO.FileInfoItem selectedItem in dataGrid.SelectedItems)
      {
        if (!IsBIFFileItem(selectedItem))
          source.Add(selectedItem.Path);
      }
      if (source.Count == 0)
        return;
      // The paths go out as FileDrop data, the standard format that file-accepting drop targets
      // read.
      DragDrop.DoDragDrop((DependencyObject) ancestor, (object) new DataObject(DataFormats.FileDrop, (object) source.ToArray()), DragDropEffects.All);
    }

    public void CustomerFormSuc_PreviewGiveFeedBack(object sender, RoutedEventArgs e)
    {
    }
  }
}
