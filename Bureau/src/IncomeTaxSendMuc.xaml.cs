/*
 * Drives a screen for sending many customers' income tax returns. It loads a checklist of
 * customers for a chosen period and filter and lets the user mark rows. It then validates the
 * marked rows, gathers each accepted customer's SRU files into a temporary folder, has a generator
 * build one submission file from them, and records an exported checkpoint per customer. Alongside,
 * it shows submission statistics for four consecutive periods and compares bureau respite claims
 * with submitted returns, redrawing both when checkpoint or customer data changes. Shared state is
 * the filter object UserSelection, selectedPeriod and the grid's row list; period changes, filter
 * changes and refreshes all end in LoadCheckListData, and the create flow needs
 * IsIncomeTaxSendCheckedAndCorrect to fill filesToCopy before any file is copied or generated.
 */
using Bureau.KlientDLL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Bureau.Dialogs;
using Bureau.ExternalAppControl;
using Bureau.BureauUtil;
using Alsavan;
using Util;
using Util.CommonDialogSupport;
using Util.DataClasses;
using Util.DataTypes;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.IO;
using Util.Object;
using WPFUtil.Command;
using WPFUtil.CommonDialogs;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.MucSupport;
using WPFUtil.Message;
using WPFUtil.WindowSupport;
using BureauInterop.Klient;
using WPFUtil.Controls;
using WPFUtil.Cursor;
using WPFUtil.Dialog;
using BureauServer.Selections;
using static BureauServer.ServerBLL;
using Bureau.UserControls;
using Bureau.Mucs;
using WPFUtil.Events;
using WPFUtil.QuerySaveResult;
using BureauServer.BusinessObjects;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for IncomeTaxSendMuc.xaml
    /// </summary>
    public partial class IncomeTaxSendMuc: MainUserControl, ISearchCombo
    {
        /// <summary>
        /// Helper that ties the search combo to this control; the constructor gives it three
        /// columns and CustomerId as the key field.
        /// </summary>
        protected SearchComboHelper searchComboHelper = new SearchComboHelper();
        /// <summary>
        /// Name of the combined submission file that is looked for in the target folder and moved
        /// aside before a new one is made; set in the constructor.
        /// </summary>
        private string sruFileDocument;
        /// <summary>
        /// Name of the info file that is moved to the old folder together with the submission file.
        /// </summary>
        private string sruFileInfoDocument;
        /// <summary>
        /// Full path of the configured file transfer folder, resolved in CreateIncomeTaxSend; it is
        /// the target unless the user picks other media.
        /// </summary>
        private string sruFileTransferPath;
        /// <summary>
        /// Folder offered in the step one dialog; it falls back to the transfer folder when no
        /// other media path is configured, and afterwards keeps the user's last choice.
        /// </summary>
        private string sruOtherMediaFilePath;
        /// <summary>
        /// Set when the user asks for the online transfer service while saving to the transfer
        /// folder; after a successful run a web page is then opened.
        /// </summary>
        private bool useSKVFileTransfer;
        /// <summary>
        /// False until the first Loaded event has finished; it decides between first-time setup and
        /// handling pending data events on later loads.
        /// </summary>
        private bool isLoadedCalled;
        /// <summary>
        /// Holds one database lock per customer in a create run, taken with the one-minute lifetime
        /// type; UnLockAllLock releases all of them at once.
        /// </summary>
        private MultiLock multiLock = new MultiLock(Alsavan.ManagedDBLock.LockType.ttlOneMinute);
        /// <summary>
        /// Statistics for four submit periods; it is the DataContext of SubmitGrid, so property
        /// changes show up in the view.
        /// </summary>
        private SubmitHandler submitPeriodHandler = new SubmitHandler();
        /// <summary>
        /// Checklist definition fetched from the server in InitIncomeTaxSendData and handed to the
        /// grid each time rows are loaded.
        /// </summary>
        private CheckList checkList;
        /// <summary>
        /// Rows the create flow works on. After a load it is the grid's own row list;
        /// IsIncomeTaxSendCheckedAndCorrect replaces it with the marked rows sorted by org no,
        /// GenerateSRUFiles narrows it to accepted rows, and UpdateBureauIncomeTaxSendDate then
        /// marks exactly those as exported.
        /// </summary>
        private List<CheckListRow> sortedIncomeTaxSendListRows;
        /// <summary>
        /// Combo entry whose short Id holds the numeric value of a note status, so the combo's
        /// selected value can be compared with status codes.
        /// </summary>
        private class ComboStatusEntry: ComboInfoShortTextEntry
        {
            public ComboStatusEntry(Note.StatusEnum code, string text)
              : base((short)code, text)
            {
            }
        }
        /// <summary>
        /// Choices for the ready-for-export filter combo: the first entry uses NotUsed as its code
        /// with a text meaning all, the other two show ready and not ready under their status
        /// names.
        /// </summary>
        private static List<IncomeTaxSendMuc.ComboStatusEntry> ReadyExportTypes = new List<IncomeTaxSendMuc.ComboStatusEntry>() {
      new IncomeTaxSendMuc.ComboStatusEntry(Note.StatusEnum.NotUsed, "<Alla>"),
      new IncomeTaxSendMuc.ComboStatusEntry(Note.StatusEnum.Ready, Note.GetStatusName(Note.StatusEnum.Ready)),
      new IncomeTaxSendMuc.ComboStatusEntry(Note.StatusEnum.NotReady, Note.GetStatusName(Note.StatusEnum.NotReady))
    };
        /// <summary>
        /// Files to place in the temporary SRU folder, filled by SRUFileCustomerExists during
        /// validation and applied in CreateIncomeTaxSend just before generation; entries flagged
        /// not to copy delete their target path instead.
        /// </summary>
        private List<FileCopyingInfo> filesToCopy;

        /// <summary>
        /// Filter settings for this screen, reached through UserSelection, bound to the Selection
        /// panel and stored on Closing. It also owns a respite period handler that is filled next
        /// to the control's own.
        /// </summary>
        private IncomeTaxSendSelection IncomeTaxSendSelection = new IncomeTaxSendSelection();

        /// <summary>
        /// Period chosen in the period combo; null until the combo has a value, and the loading and
        /// respite methods return early or skip work while it is null.
        /// </summary>
        private CheckListFormSuc.PeriodItem selectedPeriod;
        /// <summary>
        /// Default period returned when the combo is filled; the cancel dialog receives its date
        /// range.
        /// </summary>
        private CheckListFormSuc.PeriodItem defaultPeriod;
        /// <summary>
        /// Respite statistics for the two respite periods; rebuilt in FillDeliveredIncomeTaxTable
        /// and updated in place by RefreshNoOfSentIncomeTaxes.
        /// </summary>
        private CheckListSelection.RespitePeriodHandler respitePeriodHandler;
        private List<CheckListFormSuc.PeriodItem> PeriodItems;

        public override void PLRecalc(object sender, EventArgs e)
        {
            base.PLRecalc(sender, e);
        }

        public IncomeTaxSendMuc()
        {
            try
            {
                InitializeComponent();
                // Stops right after InitializeComponent when the application isn't running or only
                // help ids are being generated, so no server calls or bindings are made then.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                // The default media for customers is SRU when the bureau files electronically by
                // default and paper form otherwise; the server call checks and updates customers
                // against that default.
                App.BureauServerAPI.Customers.CheckAndUpdateRSVMedia(App.CurrentSession.Bureau.DefaultTaxOnADB ? Customer.RSVMediaEnum.SRU : Customer.RSVMediaEnum.PaperForm);
                sruFileDocument = "Blanketter.sru";
                sruFileInfoDocument = "Info.sru";
                btnCreateIncomeTaxSend.ToolTip = null;
                // The stored selection is loaded before it becomes DataContext and before the
                // PropertyChanged handler is attached, so loading it doesn't trigger a reload of
                // rows.
                UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionIncomeTaxSend);

                searchComboHelper.SetUpSearchCombo(this, mucSearchCombo, "CustomerId", new List<ListFieldEntry>()
          {
            new ListFieldEntry() { Hdr = "Kundnr", Fld = "CustomerNo" },
            new ListFieldEntry() { Hdr = "Namn", Fld = "DisplayName" },
            new ListFieldEntry() { Hdr = "Organisationsnr", Fld = "DisplayOrgNo" }
          });
                mucSearchCombo.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());
                // Column order stays fixed in the grid; users cannot drag columns around.
                CheckListGrid.CheckListDataGrid.CanUserReorderColumns = false;

                DBFieldComboDialog.SetUpAllComboDialogs(this);

                Selection.DataContext = UserSelection;
                UserSelection.PropertyChanged += IncomeTaxSendSelection_PropertyChanged;

                // Runs after the handler is attached, but InitProgramUser locks selection updates
                // itself while it assigns values.
                InitProgramUser();
                ProgramUserRoleCombo.ItemsSource = CustomerListSuc.programUserRole;
                ProgramUserRoleCombo.DisplayMemberPath = "Text";
                ProgramUserRoleCombo.SelectedValuePath = "Code";

                customerTypeCombo.ItemsSource = CustomerListSuc.customerTypes;
                customerTypeCombo.DisplayMemberPath = "Text";
                customerTypeCombo.SelectedValuePath = "Code";

                IncomeTaxRespiteCombo.InitCombo(CheckListFormSuc.IncomeTaxRespiteTypes, "Text", "Code");
                SubmitIncomeTaxesCombo.InitCombo(CheckListFormSuc.SubmitIncomeTaxesTypes, "Text", "Code");
                SubmitIncomeTaxesDateCombo.ItemsSource = GetComboSelectionSubmitIncomeTaxesDates();
                SubmitIncomeTaxesDateCombo.DisplayMemberPath = "Text";
                SubmitIncomeTaxesDateCombo.SelectedValuePath = "Id";
                ReadyForExportCombo.ItemsSource = IncomeTaxSendMuc.ReadyExportTypes;
                ReadyForExportCombo.DisplayMemberPath = "Text";
                ReadyForExportCombo.SelectedValuePath = "Id";

                UpDateExpanderHeaderText();

                CheckListGrid.SettingsLabel = BureauServer.BusinessObjects.ProgramUserAppSettings.GroupIncomeTaxCustomersLabel;
                SubmitGrid.DataContext = SubmitPeriodHandler;

                // The event is static and shared by all instances, so grouping toggled in any
                // instance updates column visibility in every subscribed one.
                ITSM_Static_PropertyChanged += IncomeTaxSendMuc_PropertyChanged;
                // Keeps the create button's enabled state and tooltip in step with the grid's
                // marked rows.
                this.CheckListGrid.CheckListDataGrid.SelectionChanged += this.CheckListDataGrid_SelectionChanged;
            }
            catch (Exception e)
            {
                // Each try block reports the exception through Debug.ExceptionAlert and then
                // rethrows it, so construction still fails.
                Debug.ExceptionAlert(e);
                throw e;
            }
            try
            {
                _hotBarItemName = "IncomeTaxSend";
                // Actions raised for this control are routed to ExecuteCommand.
                this.MucExecuteMucAction += ExecuteCommand;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// Pairs a source SRU file with its path in the temporary folder; CopySRUFile true copies
        /// the source there, false deletes that path.
        /// </summary>
        public class FileCopyingInfo
        {
            public string SRUFileName
            {
                get;
                set;
            }

            public string SRUFilePath
            {
                get;
                set;
            }

            public bool CopySRUFile
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Id and text pair used by combos whose SelectedValuePath is Id and DisplayMemberPath is
        /// Text.
        /// </summary>
        public class ComboInfoShortTextEntry
        {
            private short _id;
            private string _text;

            public ComboInfoShortTextEntry()
            {
            }

            public ComboInfoShortTextEntry(short id, string text)
            {
                this._id = id;
                this.Text = text;
            }

            public short Id
            {
                get
                {
                    return this._id;
                }
                set
                {
                    this._id = value;
                }
            }

            public string Text
            {
                get
                {
                    return this._text;
                }
                set
                {
                    this._text = value;
                }
            }
        }

        /// <summary>
        /// Statistics for four consecutive submit periods, shown in SubmitGrid and reused by the
        /// printed summary.
        /// </summary>
        public class SubmitHandler
        {
            public SubmitPeriod[] SubmitPeriods
            {
                get;
                set;
            }

            public SubmitHandler()
            {
                // The array always has four entries; LoadData and the print text index them 0 to
                // 3.
                SubmitPeriods = new SubmitPeriod[4];
                for (int i = 0; i < 4; i++)
                {
                    SubmitPeriods[i] = new SubmitPeriod();
                }
            }

            /// <summary>
            /// Names the period by the month of toDate and fills counts from the server. Months
            /// before 5 give P1, before 7 P2, before 9 P3, else P4, prefixed by toDate's year, so
            /// an end in June gives the year followed by " P2". The percentage uses integer
            /// division: 40 in total with 30 submitted gives 10 not submitted and 10*100/40 = 25.
            /// With no returns at all the percentage stays 0, so nothing is divided by zero.
            /// </summary>
            private void SetSubmitPeriodData(DateTime fromDate, DateTime toDate, SubmitPeriod submitPeriod)
            {
                if (toDate.Month < 5)
                    submitPeriod.PeriodName = " P1";
                else if (toDate.Month < 7)
                    submitPeriod.PeriodName = " P2";
                else if (toDate.Month < 9)
                    submitPeriod.PeriodName = " P3";
                else
                    submitPeriod.PeriodName = " P4";
                submitPeriod.PeriodName = toDate.Year.ToString() + submitPeriod.PeriodName;

                int totalNumber;
                int forms;
                int eSigned;
                int submitted;
                App.BureauServerAPI.CheckPoints.GetIncomeTaxSubmitStatistics(fromDate, toDate, out totalNumber, out forms, out eSigned, out submitted);
                submitPeriod.TotalNumber = totalNumber;
                submitPeriod.Forms = forms;
                submitPeriod.ESigned = eSigned;
                submitPeriod.NotSubmitted = totalNumber - submitted;
                submitPeriod.NotSubmittedPercent = 0;
                if (totalNumber != 0)
                    submitPeriod.NotSubmittedPercent = submitPeriod.NotSubmitted * 100 / totalNumber;
                submitPeriod.Visible = true;
            }

            /// <summary>
            /// Hides all four entries, then fills them by the kind of period. Private-person-only
            /// periods fill none and only ask for the respite table; company-only periods fill the
            /// first entry with the period's own dates and hide respite; other periods start at the
            /// window that holds period.Date and fill four consecutive windows.
            /// </summary>
            public void LoadData(CheckListFormSuc.PeriodItem period, out bool showRespite)
            {
                showRespite = false;
                foreach (SubmitPeriod submitPeriod in SubmitPeriods)
                {
                    submitPeriod.Reset();
                }

                if (period.OnlyNaturalPersonCustomers)
                {
                    showRespite = true;
                    return;
                }

                if (period.OnlyCompanyCustomers)
                {
                    SetSubmitPeriodData(period.Date, period.ToDate, SubmitPeriods[0]);
                    return;
                }

                showRespite = true;
                DateTime fromDate;
                DateTime toDate;
                // Windows are Jan–Apr, May–Jun, Jul–Aug and Sep–Dec of period.Date's year; a date
                // in March starts the run at Jan 1 to Apr 30.
                if (period.Date.Month < 5)
                {
                    fromDate = new DateTime(period.Date.Year, 1, 1);
                    toDate = new DateTime(period.Date.Year, 4, 30);
                }
                else if (period.Date.Month < 7)
                {
                    fromDate = new DateTime(period.Date.Year, 5, 1);
                    toDate = new DateTime(period.Date.Year, 6, 30);
                }
                else if (period.Date.Month < 9)
                {
                    fromDate = new DateTime(period.Date.Year, 7, 1);
                    toDate = new DateTime(period.Date.Year, 8, 31);
                }
                else
                {
                    fromDate = new DateTime(period.Date.Year, 9, 1);
                    toDate = new DateTime(period.Date.Year, 12, 31);
                }

                // Each step moves both dates to the next window. From Jan–Apr, toDate Apr 30 plus
                // one day is May 1, plus two months Jul 1, minus one day Jun 30. A run starting in
                // Jul–Aug goes Jul–Aug, Sep–Dec, then Jan–Apr and May–Jun of the next year: Sep 1
                // plus four months crosses into the next year, and Dec 31 plus one day plus four
                // months minus one day gives Apr 30.
                for (int i = 0; i < 4; i++)
                {
                    SetSubmitPeriodData(fromDate, toDate, SubmitPeriods[i]);
                    if (fromDate.Month < 5)
                    {
                        fromDate = fromDate.AddMonths(4);
                        toDate = toDate.AddDays(1).AddMonths(2).AddDays(-1);
                    }
                    else if (fromDate.Month < 6)
                    {
                        fromDate = fromDate.AddMonths(2);
                        toDate = toDate.AddDays(1).AddMonths(2).AddDays(-1);
                    }
                    else if (fromDate.Month < 8)
                    {
                        fromDate = fromDate.AddMonths(2);
                        toDate = toDate.AddDays(1).AddMonths(4).AddDays(-1);
                    }
                    else
                    {
                        fromDate = fromDate.AddMonths(4);
                        toDate = toDate.AddDays(1).AddMonths(4).AddDays(-1);
                    }
                }
            }

            /// <summary>
            /// One period's row of statistics; each setter raises PropertyChanged for its property,
            /// even when the value is unchanged.
            /// </summary>
            public class SubmitPeriod: INotifyPropertyChanged
            {
                private bool visible;
                private string periodName = string.Empty;
                private int totalNumber;
                private int forms;
                private int eSigned;
                private int notSubmitted;
                private int notSubmittedPercent;

                public event PropertyChangedEventHandler PropertyChanged;

                public bool Visible
                {
                    get { return visible; }
                    set
                    {
                        visible = value;
                        OnPropertyChanged("Visible");
                    }
                }

                public string PeriodName
                {
                    get { return periodName; }
                    set
                    {
                        periodName = value;
                        OnPropertyChanged("PeriodName");
                    }
                }

                public int TotalNumber
                {
                    get { return totalNumber; }
                    set
                    {
                        totalNumber = value;
                        OnPropertyChanged("TotalNumber");
                    }
                }

                public int Forms
                {
                    get { return forms; }
                    set
                    {
                        forms = value;
                        OnPropertyChanged("Forms");
                    }
                }

                public int ESigned
                {
                    get { return eSigned; }
                    set
                    {
                        eSigned = value;
                        OnPropertyChanged("ESigned");
                    }
                }

                public int NotSubmitted
                {
                    get { return notSubmitted; }
                    set
                    {
                        notSubmitted = value;
                        OnPropertyChanged("NotSubmitted");
                    }
                }

                public int NotSubmittedPercent
                {
                    get { return notSubmittedPercent; }
                    set
                    {
                        notSubmittedPercent = value;
                        OnPropertyChanged("NotSubmittedPercent");
                    }
                }

                /// <summary>
                /// Only hides the row; the counts keep their old values until SetSubmitPeriodData
                /// overwrites them.
                /// </summary>
                public void Reset()
                {
                    Visible = false;
                }

                protected void OnPropertyChanged(string propertyName)
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// Builds a list that holds only the signed-in program user, or an empty list when nobody
        /// is signed in.
        /// </summary>
        private static List<ComboBoxEntry> GetCurrentProgramUser()
        {
            List<ComboBoxEntry> programUserComboList = new List<ComboBoxEntry>();
            ProgramUser programUser = App.CurrentSession.ProgramUser;
            if (programUser != null)
                programUserComboList.Insert(0, new ComboBoxEntry() { Id = programUser.ProgramUserId, Text = programUser.DisplayName });
            return programUserComboList;
        }
        /// <summary>
        /// Limits the program user filter by access rights. Plain users lose the radio buttons,
        /// always filter, and can only pick themselves from a disabled combo; higher rights get the
        /// cached list of all program users. Selection updates are locked while values are assigned
        /// and the earlier lock state is restored at the end, so these assignments don't reload
        /// rows. Without a signed-in user the rights default to plain user.
        /// </summary>
        private void InitProgramUser()
        {
            this.ProgramUserCombo.AllowEmpty = false;
            bool lockSelectionUpdate = this.UserSelection.LockSelectionUpdate;
            this.UserSelection.LockSelectionUpdate = true;
            ProgramUser.AccessRightsEnum accessRightsEnum = ProgramUser.AccessRightsEnum.User;
            if (App.CurrentSession.ProgramUser != null)
                accessRightsEnum = (ProgramUser.AccessRightsEnum)App.CurrentSession.ProgramUser.AccessRights;
            if (accessRightsEnum.Equals(ProgramUser.AccessRightsEnum.User))
            {
                this.rbUseSelection.Visibility = Visibility.Collapsed;
                this.rbNotUseSelection.Visibility = Visibility.Collapsed;
                this.UserSelection.UseSelection = true;
                this.UserSelection.ListOfProgramUsers = IncomeTaxSendMuc.GetCurrentProgramUser();
                this.ProgramUserCombo.IsEnabled = false;
                this.TxtProgramUserCombo.IsEnabled = false;
                this.UserSelection.ProgramUserIsActiveSelection = false;
                this.UserSelection.ProgramUser = App.CurrentSession.ProgramUser != null ? new Guid?(App.CurrentSession.ProgramUser.ProgramUserId) : null;
            }
            else
            {
                this.UserSelection.ListOfProgramUsers = CustomerListSuc.GetCachedComboSelectionProgramUser();
                this.UserSelection.ProgramUserIsActiveSelection = true;
            }
            this.ProgramUserCombo.SetItemsSource(this.UserSelection.ListOfProgramUsers);
            this.ProgramUserCombo.DisplayMemberPath = "Text";
            this.ProgramUserCombo.SelectedValuePath = "Id";
            this.UserSelection.LockSelectionUpdate = lockSelectionUpdate;
        }
        /// <summary>
        /// Attaches or detaches handlers on static events. Removing them again with add false
        /// matters, because a static event would otherwise keep calling this instance.
        /// </summary>
        public override void HandleCustomEventSetup(bool add)
        {
            if (add)
            {
                CheckListGridUserControl.CheckPointDataAffectedEvent += CheckListGridUserControl_CheckPointDataAffectedEvent;
                PLBase.DataAffectedEvent += CheckListGridUserControl_DataAffectedEvent;
            }
            else
            {
                CheckListGridUserControl.CheckPointDataAffectedEvent -= CheckListGridUserControl_CheckPointDataAffectedEvent;
                PLBase.DataAffectedEvent -= CheckListGridUserControl_DataAffectedEvent;
            }

            base.HandleCustomEventSetup(add);
        }

        /// <summary>
        /// Rebuilds the submit date combo only while this screen is the current one, keeping the
        /// selected index; setting ItemsSource to null first makes the combo take the fresh list.
        /// </summary>
        private void CheckListGridUserControl_DataAffectedEvent(object sender, DataAffectedEventArgs e)
        {
            if (App.CurrentMuc == this)
            {
                //Filled one customer to be read or ready for export. Update combo to reflect these changes.
                int currentIndex = SubmitIncomeTaxesDateCombo.SelectedIndex;
                SubmitIncomeTaxesDateCombo.ItemsSource = null;
                SubmitIncomeTaxesDateCombo.ItemsSource = GetComboSelectionSubmitIncomeTaxesDates();
                SubmitIncomeTaxesDateCombo.SelectedIndex = currentIndex;
            }
        }
        /// <summary>
        /// After a checkpoint change, sent counts are recomputed from the grid plus the cached
        /// server difference, the submit table is reloaded and the respite labels are redrawn.
        /// </summary>
        private void CheckListGridUserControl_CheckPointDataAffectedEvent(object sender, DataAffectedEventArgs e)
        {
            RefreshNoOfSentIncomeTaxes();
            FillDeliveredIncomeTaxTable();
            RefreshDeliveredIncomeTaxControls();
        }

        /// <summary>
        /// Opens the start menu for the customer of the marked row. Pending edits are offered for
        /// saving first, and a cancel there stops the action. The full customer is fetched because
        /// the menu is built from its application selections; an empty menu means no access and
        /// shows an error instead.
        /// </summary>
        private void HandleRunExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (CheckListGrid.CheckListDataGrid.SelectedItem is CheckListRow)
            {
                Customer customer = (CheckListGrid.CheckListDataGrid.SelectedItem as CheckListRow).Customer;

                if (!(App.QuerySave().IsCanceled))
                {
                    ContextMenu myFileMenu = startBTN.ContextMenu;

                    Customer _customer = App.BureauServerAPI.Customers.GetComplete(customer.CustomerId);

                    myFileMenu.Items.Clear();

                    CustomerMuc.FillStartMenu(ref myFileMenu, _customer);

                    if (myFileMenu.Items.Count == 0)
                    {
                        try
                        {
                            WPFUtil.Message.Message.Error("Du har inte tillgång till några program eller tjänster för denna kund." + "\n" + "\n" +
                              "Se över inställningarna på flikarna \"Uppdragsval\" och \"Program och tjänster\".");
                        }
                        catch (Exception er)
                        {
                            Debug.ExceptionAlert(er);
                        }
                    }
                    else
                    {
                        // The menu is placed below the start button before it is opened.
                        startBTN.ContextMenu.PlacementTarget = (Button)startBTN;
                        startBTN.ContextMenu.Placement = PlacementMode.Bottom;
                        startBTN.ContextMenu.IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when the selected item is a checklist row that has a customer.
        /// </summary>
        private void HandleRunCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (CheckListGrid.CheckListDataGrid.SelectedItem is CheckListRow)
            {
                Customer customer = (CheckListGrid.CheckListDataGrid.SelectedItem as CheckListRow).Customer;

                e.CanExecute = (customer != null); // With permission
            }
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Adds one start menu item for the given application when the customer uses it, the
        /// mission is NotUsed or belongs to that application, and participant checks are off or the
        /// user may start the program for this customer. The item carries application and customer
        /// in its CommandParameter and reuses the customer screen's click handler. Nothing is added
        /// when the customer or its application selections are null.
        /// </summary>
        private static void FillStartMenu(ref ContextMenu contextMenu, Customer selectedCustomer, MissionEnum mission, ApplEnum application, CustomerApplicationSelections.CustomerApplicationInfo caiChosen)
        {
            if (selectedCustomer == null ||
                selectedCustomer.ApplicationSelections == null)
                return;

            Customer selectedCustomerComplete = selectedCustomer;

            CustomerApplicationSelections.ListOfCustomerApplicationInfo ai = selectedCustomerComplete.ApplicationSelections.Applications;

            if (caiChosen.UsesApplication)
            {
                if ((mission == MissionEnum.NotUsed || caiChosen.IsMissionApp(mission)))
                {
                    if ((App.CurrentSession.Bureau.NoParticipantCheck || selectedCustomer.HasProgramStart(App.CurrentSession.ProgramUser.ProgramUserId, application)))
                    {
                        MenuItem menuItem = new MenuItem();
                        menuItem.Name = "programStart" + application.ToString();
                        menuItem.Header = selectedCustomerComplete.ApplicationSelections.Applications[application].ApplicationName;
                        menuItem.IsEnabled = true;
                        string gesture = selectedCustomerComplete.ApplicationSelections.Applications[application].ApplicationInputGesture;
                        if (!(gesture.IsEmpty()))
                            menuItem.InputGestureText = (gesture);
                        menuItem.CommandParameter = new StartMenuData(application, selectedCustomer);
                        menuItem.Click += new RoutedEventHandler(CustomerMuc.HandleStartMenu_Click);

                        contextMenu.Items.Add(menuItem);
                    }
                }
            }
        }

        /// <summary>
        /// The first load fetches the checklist, fills the period combo, the submit table and the
        /// selection's respite handler; later loads apply a refresh and pending data events
        /// instead. Field support, the search columns and focus are set up on every load.
        /// </summary>
        private void IncomeTaxSendMuc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.IsRunning)
                    return;

                if (!isLoadedCalled)
                {
                    InitIncomeTaxSendData();
                    SetPeriodComboContent();
                    FillDeliveredIncomeTaxTable();

                    FillRespiteHandler(ref this.IncomeTaxSendSelection.respitePeriodHandler);
                }

                dBFieldSupportHelper.SetupDBFieldSupport(this);

                mucSearchCombo.ColumnUtil.Init(mucSearchCombo, "CCD", null);

                mucSearchCombo.ClearText();

                if (isLoadedCalled)
                    HandlePendingDataAffectedEvents();
                SelectionText.Content = GetSelectionText();
                ShowSelectionText();
                // With no program user shown in the combo, both the filter and the combo are
                // cleared, so the filter doesn't keep a user the combo cannot display.
                if (ProgramUserCombo.SelectedIndex == -1)
                {
                    UserSelection.ProgramUser = null;
                    ProgramUserCombo.SelectedValue = null;
                }
                // Applies the current grouping to column visibility, as if the grouping property
                // had just changed.
                IncomeTaxSendMuc_PropertyChanged(this, new PropertyChangedEventArgs("GroupCustomers"));

                FocusSupport.SetFocusToControl(CheckListGrid.CheckListDataGrid);
                HelpSupport.AddFieldHelpToControls(this);
                this.isLoadedCalled = true;
            }
            catch (Exception x)
            {
                Debug.ExceptionAlert(x);
                throw x;
            }
        }

        /// <summary>
        /// Entries are 0 for all, −1 for not submitted, then 1 and 2 for the bureau's two respite
        /// dates.
        /// </summary>
        public static List<ComboInfoShortTextEntry> GetComboSelectionSubmitIncomeTaxesDates()
        {
            List<ComboInfoShortTextEntry> SubmitDateList = new List<ComboInfoShortTextEntry>();
            SubmitDateList.Add(new ComboInfoShortTextEntry() { Id = 0, Text = "<Alla>" });
            SubmitDateList.Add(new ComboInfoShortTextEntry() { Id = -1, Text = "Inte inlämnade" });
            AddDateSelectionSubmitIncomeTaxes(ref SubmitDateList);

            return SubmitDateList;
        }

        private static void AddDateSelectionSubmitIncomeTaxes(ref List<ComboInfoShortTextEntry> SubmitDateList)
        {
            AddDateSelectionSubmitIncomeTaxes(SubmitDateList, App.CurrentSession.Bureau.RespiteDate1, 1);
            AddDateSelectionSubmitIncomeTaxes(SubmitDateList, App.CurrentSession.Bureau.RespiteDate2, 2);
        }

        /// <summary>
        /// A respite date that is an empty string adds no entry.
        /// </summary>
        private static void AddDateSelectionSubmitIncomeTaxes(List<ComboInfoShortTextEntry> SubmitDateList, string respiteDate, short id)
        {
            if (respiteDate == string.Empty)
                return;
            SubmitDateList.Add(new ComboInfoShortTextEntry() { Id = id, Text = respiteDate });
        }

        /// <summary>
        /// Reloads data on reactivation unless App.SkipRefresh is set. Pending events are then
        /// scanned: a Customer event reloads rows and the submit date list only if nothing was
        /// reloaded yet, so several such events cause at most one reload. The pending list is
        /// cleared afterwards either way.
        /// </summary>
        private void HandlePendingDataAffectedEvents()
        {
            bool hasRefreshed = false;

            if (!App.SkipRefresh)
            {
                InitIncomeTaxSendData();
                RefreshDeliveredIncomeTaxControls();
                hasRefreshed = true;
            }

            // Handle pendingDataAffectedEvents
            if (pendingDataAffectedEvents != null)
            {
                foreach (DataAffectedEventArgs e in pendingDataAffectedEvents)
                {
                    if (e.AffectedDataType == typeof(Customer) && !hasRefreshed)
                    {
                        InitIncomeTaxSendData();
                        SubmitIncomeTaxesDateCombo.ItemsSource = IncomeTaxSendMuc.GetComboSelectionSubmitIncomeTaxesDates();
                        RefreshDeliveredIncomeTaxControls();
                        hasRefreshed = true;
                    }
                }
                pendingDataAffectedEvents = null;
            }
        }

        private void CheckListDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Update_btnCreateIncomeTaxSend();
        }

        /// <summary>
        /// Enabled only while at least one row is marked; otherwise the tooltip says rows must be
        /// marked first.
        /// </summary>
        private void Update_btnCreateIncomeTaxSend()
        {
            btnCreateIncomeTaxSend.IsEnabled = CheckListGrid.CheckListDataGrid.SelectedItems.Count > 0;
            btnCreateIncomeTaxSend.ToolTip = null;
            if (!btnCreateIncomeTaxSend.IsEnabled)
                btnCreateIncomeTaxSend.ToolTip = "Du måste markera en eller flera kunder" + "\n" + "innan du kan klicka på knappen Skapa filer.";
        }

        /// <summary>
        /// Central reload used by period changes, filter changes and refreshes. It does nothing
        /// until the period combo has a value; then it loads rows for the period's dates and
        /// customer kinds under the current filter, sorts them, and updates the search combo,
        /// buttons, submit table and selection text.
        /// </summary>
        private void LoadCheckListData()
        {
            selectedPeriod = (CheckListFormSuc.PeriodItem)periodComboBox.SelectedValue;

            if (selectedPeriod == null)
                return;

            CheckListGrid.LoadData
              (checkList, false,
              false,
              false,
              false,
              selectedPeriod.OnlyNaturalPersonCustomers, selectedPeriod.OnlyCompanyCustomers,
              selectedPeriod.Date, selectedPeriod.ToDate,
              this.UserSelection);
            // Sorting happens before sortedIncomeTaxSendListRows takes the list, so both share
            // this order.
            CheckListGrid.CheckListMatrix.CheckListRows.Sort(CompareByReadyExportedAndFiled);
            CheckListGrid.IsEnabled = true;

            // Takes the grid's row list itself, since assigning a List copies only the reference.
            sortedIncomeTaxSendListRows = CheckListGrid.CheckListMatrix.CheckListRows;
            HandleProgramUserRole();
            SetSearchComboItemSource();
            Update_btnCreateIncomeTaxSend();
            btnCancelIncomeTaxSend.IsEnabled = CheckListGrid.IsEnabled;
            FillDeliveredIncomeTaxTable();
            SelectionText.Content = GetSelectionText();
        }

        /// <summary>
        /// Fetches the checklist definition anew on each call, so changes saved elsewhere are
        /// picked up.
        /// </summary>
        private void InitIncomeTaxSendData()
        {
            checkList = App.BureauServerAPI.CheckLists.Get(CheckList.IncomeTaxSendListId);
            LoadCheckListData();
        }

        /// <summary>
        /// Offers periods from Jan 1 two years back to Dec 1 two years ahead; the shared helper
        /// fills the combo and returns the default period.
        /// </summary>
        private void SetPeriodComboContent()
        {
            DateTime begDate = new DateTime(DateTime.Today.Year - 2, 1, 1);
            DateTime endDate = new DateTime(DateTime.Today.Year + 2, 12, 1);
            PeriodItems = new List<CheckListFormSuc.PeriodItem>();

            defaultPeriod = CheckListFormSuc.SetIncomeTaxPeriodCommon(ref this.periodComboBox, ref this.PeriodItems, begDate, endDate);
        }

        private void PeriodComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            selectedPeriod = (CheckListFormSuc.PeriodItem)periodComboBox.SelectedValue;
            if (selectedPeriod != null)
                LoadCheckListData();
        }
        /// <summary>
        /// The search combo lists the customers of the rows currently loaded, in grid order.
        /// </summary>
        private void SetSearchComboItemSource()
        {
            List<Customer> customers = new List<Customer>(CheckListGrid.CheckListMatrix.CheckListRows.Count);

            customers = CheckListGrid.CheckListMatrix.CheckListRows.Select(x => x.Customer).ToList();

            mucSearchCombo.SetItemsSource(customers);
        }

        /// <summary>
        /// Selects the grid row whose customer id equals the search combo value and scrolls it into
        /// view when one is found.
        /// </summary>
        public void SetSearchComboItemAsSelectedRecord(object item)
        {
            this.CheckListGrid.CheckListDataGrid.SelectedValuePath = "Customer.CustomerId";
            this.CheckListGrid.CheckListDataGrid.SelectedValue = this.mucSearchCombo.SelectedValue;

            if (this.CheckListGrid.CheckListDataGrid.SelectedItem != null)
                CheckListGrid.CheckListDataGrid.ScrollIntoView(this.CheckListGrid.CheckListDataGrid.SelectedItem);
        }

        /// <summary>
        /// Always answers Yes, so a search never stops for a save question.
        /// </summary>
        public QuerySaveResult HandleSearchComboQuerySave()
        {
            return new QuerySaveResult(WPFUtil.Enums.QuerySaveAnswer.Yes);
        }

        /// <summary>
        /// Registers or removes the bindings for close, browsing, refresh, print, column restore,
        /// Excel copy and grouping, and passes the same flag to the base class.
        /// </summary>
        public override void HandleCustomCommandBindings(bool add)
        {
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Close, new ExecutedRoutedEventHandler(HandleCloseExecuted), new CanExecuteRoutedEventHandler(HandleCloseCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.FirstRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.PreviousRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.NextRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.LastRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Refresh, new ExecutedRoutedEventHandler(HandleRefreshExecuted), new CanExecuteRoutedEventHandler(HandleRefreshCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print, new ExecutedRoutedEventHandler(HandlePrintExecuted), new CanExecuteRoutedEventHandler(HandlePrintCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.RestoreColumnSettings, new ExecutedRoutedEventHandler(HandleRestoreColumnSettingsExecuted), new CanExecuteRoutedEventHandler(HandleRestoreColumnSettingsCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.CopyToExcel, new ExecutedRoutedEventHandler(HandleCopyToExcelExecuted), new CanExecuteRoutedEventHandler(HandleCopyToExcelCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.GroupList, this.ExecuteGroupList, this.CanExecuteGroupList), add);

            // Handled in the base class
            base.HandleCustomCommandBindings(add);
        }

        /// <summary>
        /// An equal custom binding already present is not added twice; with add false it is
        /// removed. Either way the method returns right there, so the Run binding and the main
        /// window's command target are only handled for bindings not yet present.
        /// </summary>
        protected void HandleCustomCommandBinding(CustomCommandBinding commandBinding, bool add)
        {
            foreach (CommandBinding tmp in this.CommandBindings)
            {
                if (tmp is CustomCommandBinding)
                {
                    CustomCommandBinding ccb = tmp as CustomCommandBinding;
                    if (ccb.Equals(commandBinding))
                    {
                        if (!add)
                            this.CommandBindings.Remove(ccb);
                        return;
                    }
                }
            }

            if (add)
                this.CommandBindings.Add(commandBinding);

            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Run, new ExecutedRoutedEventHandler(HandleRunExecuted), new CanExecuteRoutedEventHandler(HandleRunCanExecute)), add);

            (System.Windows.Application.Current.MainWindow as ApplicationMainWindow).SetInputElementCommandTarget(commandBinding.Command, this, add);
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

        /// <summary>
        /// Returns an empty string while the status expander is collapsed, so the printout leaves
        /// this block out. Otherwise it builds pipe-separated rows joined by newlines: counts for
        /// the four submit periods on the left, the respite table beside them.
        /// </summary>
        private string GetIncomeTaxDeliveredData()
        {
            if ((!statusExpander.IsExpanded))
            {
                return string.Empty;
            }

            StringBuilder incomeTaxDeliveredData = new StringBuilder();

            Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', "Inlämnade deklarationer och byråanstånd");
            // The fifth header cell reuses the fourth period's name as the heading of the respite
            // column.
            string incomeTaxDeliveredHeader = string.Format("{0}||{1}||{2}||{3}||{4} Ink1 Byrånstånd|||", this.SubmitPeriodHandler.SubmitPeriods[0].PeriodName, this.SubmitPeriodHandler.SubmitPeriods[1].PeriodName, SubmitPeriodHandler.SubmitPeriods[2].PeriodName, SubmitPeriodHandler.SubmitPeriods[3].PeriodName, this.SubmitPeriodHandler.SubmitPeriods[3].PeriodName);
            string incomeTaxDeliveredTotal = string.Format("Antal:|{0}|Antal:|{1}|Antal:|{2}|Antal:|{3}|", this.SubmitPeriodHandler.SubmitPeriods[0].TotalNumber, this.SubmitPeriodHandler.SubmitPeriods[1].TotalNumber, SubmitPeriodHandler.SubmitPeriods[2].TotalNumber, SubmitPeriodHandler.SubmitPeriods[3].TotalNumber);
            string incomeTaxDeliveredForm = string.Format("Blankett:|{0}|Blankett:|{1}|Blankett:|{2}|Blankett:|{3}|", this.SubmitPeriodHandler.SubmitPeriods[0].Forms, this.SubmitPeriodHandler.SubmitPeriods[1].Forms, SubmitPeriodHandler.SubmitPeriods[2].Forms,  SubmitPeriodHandler.SubmitPeriods[3].Forms);
            string incomeTaxDeliveredEsigned = string.Format("E-signatur:|{0}|E-signatur:|{1}|E-signatur:|{2}|E-signatur:|{3}|", this.SubmitPeriodHandler.SubmitPeriods[0].ESigned, this.SubmitPeriodHandler.SubmitPeriods[1].ESigned, SubmitPeriodHandler.SubmitPeriods[2].ESigned, SubmitPeriodHandler.SubmitPeriods[3].ESigned);
            string incomeTaxDeliveredNotSubmitted = string.Format("Ej inlämnade:|{0}|Ej inlämnade:|{1}|Ej inlämnade:|{2}|Ej inlämnade:|{3}|", this.SubmitPeriodHandler.SubmitPeriods[0].NotSubmitted, this.SubmitPeriodHandler.SubmitPeriods[1].NotSubmitted, SubmitPeriodHandler.SubmitPeriods[2].NotSubmitted, SubmitPeriodHandler.SubmitPeriods[3].NotSubmitted);
            string emptyString = "||||||||";
            Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', incomeTaxDeliveredHeader);
            Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', incomeTaxDeliveredTotal + string.Format("{0}|{1}|{2}|{3}|{4}", new object[]
            {
                "Tidsplan för byråanstånd",
                string.Empty,
                string.Empty,
                "Inlämnade deklarationer",
                string.Empty
            }));
            Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', string.Format("" + incomeTaxDeliveredForm + "{0}|{1}|{2}|{3}|{4}", new object[]
            {
                "Datum",
                "Antal",
                string.Empty,
                "Antal",
                string.Empty
            }));
            // A respite row whose label Height is 0 was hidden by FillRow; its line, including the
            // period counts on it, is then left out.
            if (this.txtTimePlanDate0.Height != 0.0)
            {
                Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', string.Format("" + incomeTaxDeliveredEsigned + "{0}|{1}|{2}|{3}|{4}", new object[]
                {
                    this.txtTimePlanDate0.Content.ToString(),
                    this.txtTimeNumber0.Content.ToString(),
                    string.Empty,
                    this.txtTimeDeliveredNumber0.Content.ToString(),
                    string.Empty
                }));
            }
            if (this.txtTimePlanDate1.Height != 0.0)
            {
                Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', string.Format("" + incomeTaxDeliveredNotSubmitted + "{0}|{1}|{2}|{3}|{4}", new object[]
                {
                    this.txtTimePlanDate1.Content.ToString(),
                    this.txtTimeNumber1.Content.ToString(),
                    string.Empty,
                    this.txtTimeDeliveredNumber1.Content.ToString(),
                    string.Empty
                }));
            }
            // Sum and difference rows are padded with empty cells so their values line up under
            // the respite columns.
            Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', emptyString + string.Format("{0}|{1}|{2}|{3}|{4}", new object[]
            {
                this.txtTimeDeliveredTxtSum.Content.ToString(),
                this.txtTimeNumberSum.Content.ToString(),
                string.Empty,
                this.txtTimeDeliveredNumberSum.Content.ToString(),
                string.Empty
            }));
            Print.StrAppendWithSep(incomeTaxDeliveredData, '\n', emptyString + string.Format("{0}|{1}|{2}|{3}|{4}", new object[]
            {
                this.txtTimeDeliveredTxtDiff.Text,
                this.txtTimeDeliveredNumberDiff.Content.ToString(),
                string.Empty,
                string.Empty,
                string.Empty
            }));
            return incomeTaxDeliveredData.ToString();
        }

        /// <summary>
        /// Only the list print type is handled. Columns and data come from the grid; a non-empty
        /// delivered block is passed as tab-joined ApplicationPrint settings. Selection text is
        /// printed only while the use-selection radio button is checked, and print settings are
        /// saved after printing but not after a cancelled dialog.
        /// </summary>
        private void HandlePrint()
        {
            PrintSelectionDialog printSelectionDialog = new PrintSelectionDialog(PrintSelectionDialog.TypeOfPrintSelectionEnum.IncomeTaxSend);

            if (printSelectionDialog.ShowDialog(this) == DialogResult.Cancel)
                return;

            Print.OutputDeviceEnum outputDevice = printSelectionDialog.OutputDevice;

            using (WaitCursor waitCursor = new WaitCursor())
            {
                switch (printSelectionDialog.TypeOfPrint)
                {
                    case PrintSelectionDialog.TypeOfPrintEnum.List:
                        short? excludedColumns = (short)0;
                        bool includeFirstColumn = false;
                        List<ColDef> colDefs = CheckListMuc.GetColDefs(CheckListGrid.CheckListDataGrid, excludedColumns, includeFirstColumn);
                        string dataToPrint = CheckListMuc.GetDataToPrint(CheckListGrid.CheckListDataGrid, printSelectionDialog.PrintSelectedRecord, excludedColumns, includeFirstColumn);
                        StringBuilder stringBuilder = new StringBuilder();
                        string incomeTaxDeliveredData = this.GetIncomeTaxDeliveredData();
                        if (!incomeTaxDeliveredData.IsEmpty())
                        {
                            Print.StrAppendWithSep(stringBuilder, '\t', "ApplicationPrint=IncomeTax");
                            Print.StrAppendWithSep(stringBuilder, '\t', string.Format("ApplicationPrintData={0}", incomeTaxDeliveredData));
                        }
                        Print.PrintDataGrid(colDefs, dataToPrint, printSelectionDialog.PrintSelectedRecord, "Deklarationer", "#ordning#", rbUseSelection.IsChecked == true ? this.SelectionText.Content.ToString() : string.Empty, "Vald kund", this.periodComboBox.Text, "Antal kunder: %d", true, stringBuilder.ToString(), outputDevice, printSelectionDialog.PrintPreview);
                        break;
                }
            }
            ((App)System.Windows.Application.Current).LocalSettings.PrintSettings.Save();
        }

        /// <summary>
        /// Print subclass whose PrintData prints a customer number label with an empty value.
        /// </summary>
        protected class MyPrint: Bureau.KlientDLL.Print
        {
            private IncomeTaxSendMuc item;

            public MyPrint(IncomeTaxSendMuc item)
            {
                this.item = item;
            }

            /// <summary>
            /// The label starts at column 0 and the value at column 25 on the same line, then a new
            /// line follows.
            /// </summary>
            private void PrintField(string PrintValueLabel, string PrintValueFld)
            {
                LPLeft(0, PrintValueLabel);
                LPLeft(25, PrintValueFld);
                LPNewLine();
            }

            public override bool PrintData(int printInfo)
            {
                PrintField("Kundnummer:", string.Empty);
                return true;
            }
        }

        /// <summary>
        /// Stores the grouping choice in the user settings and groups rows when checked. It then
        /// notifies all instances through the static event so each updates column visibility,
        /// re-sorts, and keeps the selected row in view.
        /// </summary>
        private void ExecuteGroupList(object sender, ExecutedRoutedEventArgs e)
        {
            bool isGroupChecked = this.GroupList.IsChecked.HasValue && this.GroupList.IsChecked.Value;
            App.ProgramUserAppSettings.StoreGroupCustomers(BureauServer.BusinessObjects.ProgramUserAppSettings.GroupIncomeTaxCustomersLabel, isGroupChecked);

            if (isGroupChecked)
            {
                CheckListGrid.DoGroupCheckList();
            }

            ITSM_Static_OnPropertyChanged("GroupCustomers");

            this.RefreshView();

            CheckListGrid.CheckListDataGrid.ScrollIntoViewSelected();
        }

        private void CanExecuteGroupList(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled once the grid has a matrix with a row list.
            e.CanExecute = (this.CheckListGrid.CheckListMatrix != null) && (this.CheckListGrid.CheckListMatrix.CheckListRows != null);
        }

        private void HandleRestoreColumnSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.CheckListGrid != null && this.CheckListGrid.columnUtil != null)
                this.CheckListGrid.columnUtil.HandleRestoreColumns();
        }

        private void HandleRestoreColumnSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.CheckListGrid != null && this.CheckListGrid.columnUtil != null);
        }


        private void HandleCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Marked handled so the close command goes no further.
            Quit();
            e.Handled = true;
        }

        private void HandleCloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // true - with permission
            e.CanExecute = true;
        }
        private void HandleCopyToExcelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            this.CheckListGrid.HandleCopyToExcelCanExecute(sender, e);
        }

        private void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.CheckListGrid.HandleCopyToExcelExecuted(sender, e, "Deklarationer");
        }

        protected void Quit()
        {
            // Asks the main window to release this control.
            MucOnRaiseExecuteAmwAction(MainWindowAction.ReleaseMuc);
        }

        private void btnMarkAll_Click(object sender, RoutedEventArgs e)
        {
            // Marking or unmarking all rows fires SelectionChanged, which updates the create
            // button.
            CheckListGrid.CheckListDataGrid.SelectAll();
        }

        private void btnUnmarkAll_Click(object sender, RoutedEventArgs e)
        {
            CheckListGrid.CheckListDataGrid.UnselectAll();
        }
        #region Planera Sändning

        #region CreateIncomeTaxSend

        /// <summary>
        /// Needs correct bureau information and locks on all marked customers before any file is
        /// made. The finally block releases the locks and reloads rows and respite labels whatever
        /// the outcome.
        /// </summary>
        private void btnCreateIncomeTaxSend_Click(object sender, RoutedEventArgs e)
        {
            if (!RespiteMuc.IsBureauInfoCorrect(false))
            {
                return;
            }
            if (!LockAllSelectedCustomers())
            {
                return;
            }

            try
            {
                CreateIncomeTaxSend();
            }
            finally
            {
                UnLockCustomers();
                InitIncomeTaxSendData();
                RefreshDeliveredIncomeTaxControls();
            }
        }

        /// <summary>
        /// Steps: check the transfer path, prepare an empty temporary folder, and validate the
        /// marked rows, which also collects their files. It then asks for the target folder, moves
        /// an existing submission file aside if the user agrees, copies the collected files,
        /// generates, records exported checkpoints, and reports. Each failure or cancel stops the
        /// run.
        /// </summary>
        private void CreateIncomeTaxSend()
        {
            if (((App)System.Windows.Application.Current).LocalSettings.PathSettings.FileTransferPath == null)
            {
                UnLockCustomers();
                Message.Error("Sökväg för SRU-filer saknas. Var vänlig komplettera dessa uppgifter under Arkiv - Byråunderhåll - Programinställningar.");
                return;
            }
            // Temporary folder under the transfer path where the chosen per-customer SRU files are
            // gathered for the generator.
            string tmpSruDir = Path.Combine(((App)System.Windows.Application.Current).LocalSettings.PathSettings.FileTransferPath, "SRUTMP");
            bool incomeTaxSendFileSizeExceeded = false;

            if (((App)System.Windows.Application.Current).LocalSettings.PathSettings.FileTransferPath != null)
            {
                this.sruFileTransferPath = ((App)System.Windows.Application.Current).LocalSettings.PathSettings.FileTransferPath;
                // Other media falls back to the transfer path when no other media path is set.
                if (((App)System.Windows.Application.Current).LocalSettings.PathSettings.OtherMediaPath.HasValue())
                {
                    this.sruOtherMediaFilePath = ((App)System.Windows.Application.Current).LocalSettings.PathSettings.OtherMediaPath;
                }
                else
                {
                    this.sruOtherMediaFilePath = this.sruFileTransferPath;
                }

                this.sruFileTransferPath = KlientInterop.GetFullPath(this.sruFileTransferPath);
                this.sruOtherMediaFilePath = KlientInterop.GetFullPath(this.sruOtherMediaFilePath);
            }
            tmpSruDir = KlientInterop.GetFullPath(tmpSruDir);
            // Create directory for temporary SRU-files
            try
            {
                // An existing folder is emptied so files from an earlier run don't end up in the
                // new file.
                if (Directory.Exists(tmpSruDir))
                {
                    DirectoryUtil.RemoveFiles(tmpSruDir);
                }
                else
                {
                    Directory.CreateDirectory(tmpSruDir);
                }
            }
            catch (Exception er)
            {
                Debug.ExceptionAlert(er);
                Util.Diagnostics.Trace.Write(er.ToString());
                Message.Error(string.Format("Det går inte att skapa eller tömma mappen '{0}'.", tmpSruDir));
                return;
            }

            if (IsIncomeTaxSendCheckedAndCorrect(tmpSruDir))
            {
                string sruFilePath = string.Empty;
                IncomeTaxRespiteSendCreateStepOneDialog ds1 = new IncomeTaxRespiteSendCreateStepOneDialog(false);
                ds1.SRUPath = sruOtherMediaFilePath;
                if (ds1.ShowDialog(System.Windows.Application.Current.MainWindow) == DialogResult.OK)
                {
                    sruOtherMediaFilePath = ds1.SRUPath;
                    // The dialog's path is used only when saving on other media was chosen;
                    // otherwise the transfer path is the target.
                    sruFilePath = ds1.SaveOnOtherMedia ? ds1.SRUPath : sruFileTransferPath;

                    if (string.IsNullOrEmpty(sruFilePath))
                    {
                        UnLockCustomers();
                        Message.Error("Sökväg för SRU-filer saknas. Var vänlig komplettera dessa uppgifter under Arkiv - Byråunderhåll - Programinställningar.");
                        return;
                    }

                    // The transfer service applies only when files go to the transfer path.
                    useSKVFileTransfer = ds1.chbStartService.IsChecked.Value && !ds1.SaveOnOtherMedia;

                    // An existing submission file in the target is moved with its info file to the
                    // old folder only after the user confirms; otherwise the run stops.
                    if (SRUFileExists(sruFilePath))
                    {
                        IncomeTaxRespiteSendPlaceFileDialog ds = new IncomeTaxRespiteSendPlaceFileDialog { SRUFile = Path.Combine(sruFilePath, sruFileDocument) };
                        if (ds.ShowDialog(System.Windows.Application.Current.MainWindow) == DialogResult.OK)
                        {
                            if (!MoveFileToOldDirectory(sruFilePath))
                            {
                                UnLockCustomers();
                                return;
                            }
                        }
                        else
                        {
                            // Cancel
                            UnLockCustomers();
                            return;
                        }
                    }

                    // Create SRU-file
                    bool generateFileIsOK;
                    try
                    {
                        // First Move or Delete SRU-files that is to be collected.
                        foreach (FileCopyingInfo fci in filesToCopy)
                        {

                            if (fci.CopySRUFile)
                            {
                                File.Copy(fci.SRUFileName, fci.SRUFilePath);
                            }
                            else
                            {
                                File.Delete(fci.SRUFilePath);
                            }
                        }
                        // Any exception while copying or generating is logged and counted as a
                        // failed generation.
                        generateFileIsOK = GenerateSRUFiles(sruFilePath, tmpSruDir, out incomeTaxSendFileSizeExceeded);
                    }
                    catch (Exception x)
                    {
                        Debug.ExceptionAlert(x);

                        Trace.Write("Exception in IncomeTaxSendMuc: " + x.ToString());

                        generateFileIsOK = false;
                    }


                    if (!generateFileIsOK)
                    {
                        UnLockCustomers();
                        Message.Error("Problem med att generera SRU-fil. Processen avbryts.");
                        return;
                    }

                    //Lyckats skapa filer. Nu kan datum noteras i DB
                    string strSizeError = "";
                    // The generator's size flag becomes a warning placed before the result text.
                    if (incomeTaxSendFileSizeExceeded)
                        strSizeError = "OBS! En av filerna som programmet har skapat är för stor." + "\n" +
                          "Skatteverket tar ej emot filer större än 5MB." + "\n";
                    // Checkpoints are written only after generation succeeded.
                    UpdateBureauIncomeTaxSendDate();

                    // Locks are released before the result dialog, so customers aren't held while
                    // the user reads it.
                    UnLockCustomers();

                    IncomeTaxRespiteSendCreateStepTwoDialog ds2 = new IncomeTaxRespiteSendCreateStepTwoDialog(false);

                    string okData = strSizeError + "De har sparats i mappen " + sruFilePath + ".";
                    ds2.lblSavedPath.Content = okData;

                    if (ds2.ShowDialog(System.Windows.Application.Current.MainWindow) == DialogResult.OpenFolder)
                        OpenDirectory(sruFilePath);

                    if (this.useSKVFileTransfer)
                        OnlineUtil.GotoUrl("http://www.skatteverket.se/filoverforing");
                }
                else
                {
                    // Cancel
                    return;
                }
            }
            else
            {
                // Cancel
                return;
            }
        }
        /// <summary>
        /// Takes a lock per marked customer, walking the selection from last to first. If one lock
        /// cannot be taken, every lock taken so far is released and false is returned; a null lock
        /// from GetLock is skipped.
        /// </summary>
        private bool LockAllSelectedCustomers()
        {
            for (int i = CheckListGrid.CheckListDataGrid.SelectedItems.Count; i > 0; i--)
            {
                CheckListRow selectedRow = (CheckListRow)CheckListGrid.CheckListDataGrid.SelectedItems[i - 1];
                Guid rowLockObject = selectedRow.CustomerId;
                DBLock rowLock = multiLock.GetLock(rowLockObject);
                if (rowLock != null && !rowLock.AddWait(selectedRow.CustomerId, "Kunden"))
                {
                    multiLock.UnLockAllLock();
                    return false;
                }
            }
            return true;
        }
        private void UnLockCustomers()
        {
            multiLock.UnLockAllLock();
        }

        /// <summary>
        /// Validates the marked rows and collects their files. Each row is rejected with a log line
        /// for paper filing, a missing ready-for-export checkpoint, an existing exported or
        /// submitted checkpoint, a missing or invalid org no, a duplicate org no, or missing files;
        /// accepted rows get IsCheckedAndOKForRespite. With no marked row, the list left by
        /// LoadCheckListData is checked as it stands.
        /// </summary>
        private bool IsIncomeTaxSendCheckedAndCorrect(string tmpSruDir)
        {
            int checkedCustomers = 0;
            int checkedAndCorrectCustomers = 0;
            StringBuilder log = new StringBuilder();
            StringBuilder logOK = new StringBuilder();
            LogMessage logMessage = new LogMessage();

            if (CheckListGrid.CheckListDataGrid.SelectedItems.Count > 0)
            {
                this.sortedIncomeTaxSendListRows = new List<CheckListRow>();
                // Reads the selection backwards into a new list; the order is set by the sort
                // below.
                for (int i = CheckListGrid.CheckListDataGrid.SelectedItems.Count; 0 < i; i--)
                {
                    CheckListRow ruleRow = (CheckListRow)CheckListGrid.CheckListDataGrid.SelectedItems[i - 1];
                    this.sortedIncomeTaxSendListRows.Add(ruleRow);
                }

                // Only SRU or paper customers stay; paper customers are then rejected with a note
                // in the loop.
                this.sortedIncomeTaxSendListRows = this.sortedIncomeTaxSendListRows.FindAll(clr => { return (clr.Customer.RSVMedia == Customer.RSVMediaEnum.SRU || clr.Customer.RSVMedia == Customer.RSVMediaEnum.PaperForm); });
                sortedIncomeTaxSendListRows.Sort(CompareByOrgNo);

                // When nothing is left, the message depends on whether one row or several were
                // marked.
                if (this.sortedIncomeTaxSendListRows.Count == 0)
                {
                    if (CheckListGrid.CheckListDataGrid.SelectedItems.Count > 1)
                        Message.Error("De markerade kunderna saknar deklarationer klara för inlämning.");
                    else
                        Message.Error("Den markerade kunden saknar deklaration klar för inlämning.");

                    return false;
                }
            }

            CheckListRow prevCheckListRow = null;
            int prevFilesToCopyCount = 0;

            this.filesToCopy = new List<FileCopyingInfo>();

            foreach (CheckListRow clr in this.sortedIncomeTaxSendListRows)
            {
                // Reset first, so flags left from an earlier run don't survive into this one.
                clr.IsCheckedAndOKForRespite = false;

                checkedCustomers += 1;
                Customer checkedCustomer = clr.Customer;

                // The predicate ignores the cell and tests the customer's media, so it is true
                // whenever the row has at least one cell and the customer files on paper.
                if (clr.CheckListCells.Exists(cc => { return clr.Customer.RSVMedia == Customer.RSVMediaEnum.PaperForm; }))
                {
                    log.Append(string.Format("{0}  - lämnar in deklaration på blankett." + "\n", checkedCustomer.DisplayCustomerNoAndName));
                }
                else if (!clr.CheckListCells.Exists(cc => { return !cc.CheckPoint.IsNull() && cc.CheckPoint.ActivityId == Activity.IncomeTaxesReadyToExport; }))
                {
                    log.Append(string.Format("{0} har inte status Klar för export." + "\n", checkedCustomer.DisplayCustomerNoAndName));
                }
                else if (clr.CheckListCells.Exists(cc => { return !cc.CheckPoint.IsNull() && (cc.CheckPoint.ActivityId == Activity.IncomeTaxesExported || cc.CheckPoint.ActivityId == Activity.IncomeTaxesSubmitted); }))
                {
                    log.Append(string.Format("{0} har status Exporterad och/eller Inlämnad till Skatteverket. " + "För att skicka om filen, måste du först ta bort status vid Exporterad och Inlämnad till Skatteverket."+ "\n", checkedCustomer.DisplayCustomerNoAndName));
                }
                else if (checkedCustomer.OrgNo.IsEmpty())
                {
                    log.Append(string.Format("{0} saknar person-, organisations- eller samordningsnummer." + "\n", checkedCustomer.DisplayCustomerNoAndName));
                }
                else if (!IsOrgNoPersonalNoSamordningsNoCorrect(checkedCustomer.OrgNo))
                {
                    log.Append(string.Format("{0}: Har felaktigt person-, organisations- eller samordningsnummer: {1}." + "\n", checkedCustomer.DisplayCustomerNoAndName, checkedCustomer.DisplayOrgNo));
                }
                else
                {
                    // Check for equal OrgNos
                    if (prevCheckListRow != null && checkedCustomer.OrgNo.Equals(prevCheckListRow.Customer.OrgNo))
                    {
                        if (prevCheckListRow.IsCheckedAndOKForRespite == true)
                        {
                            prevCheckListRow.IsCheckedAndOKForRespite = false;
                            this.filesToCopy.RemoveRange(prevFilesToCopyCount, this.filesToCopy.Count - prevFilesToCopyCount);
                            checkedAndCorrectCustomers -= 1;
                        }
                        log.Append(string.Format("{0} och {1} har samma person-, organisations- eller samordningsnummer : '{2}'." + "\n", checkedCustomer.DisplayCustomerNoAndName, prevCheckListRow.Customer.DisplayCustomerNoAndName, checkedCustomer.DisplayOrgNo));
                    }
                    else
                    {
                        // Check if SRU-files exists.
                        prevFilesToCopyCount = this.filesToCopy.Count;
                        if (SRUFileCustomerExists(clr.Customer, log, logOK, tmpSruDir))
                        {
                            clr.IsCheckedAndOKForRespite = true;
                            checkedAndCorrectCustomers += 1;
                        }
                    }
                }
                prevCheckListRow = clr;
            }

            // Visa problem/frågor, om något finns. Inlämning kan göras av godkända kunder.
            if (log.Length > 0 || logOK.Length > 0)
            {
                logMessage.Header = "Inlämningskontrollen har upptäckt följande";
                logMessage.Append((string.Format("Kontrollerade kunder: {0}" + "\n" + "Klara att skicka: {1}" + "\n" + "Ej godkända: {2}" + "\n" + "\n",
                  checkedCustomers,
                  checkedAndCorrectCustomers,
                  checkedCustomers - checkedAndCorrectCustomers)));
                if (log.Length > 0)
                {
                    logMessage.Append("Ej godkända kunder:" + "\n" + "\n" + log);
                }
                if (logOK.Length > 0)
                {
                    logMessage.Append("Godkända kunder med anmärkning:" + "\n" + "\n" + logOK + "\n" + "\n");
                }

                LogMessageDialog logMessageDialog = new LogMessageDialog(logMessage);
                if (checkedAndCorrectCustomers > 0)
                {
                    logMessageDialog.AllowContinueShort = true;
                }
                logMessageDialog.Title = "Inlämningskontroll";
                logMessageDialog.ExtraInfo = "Inlämningsfil skapas för de kunder som är godkända.";
                logMessageDialog.ExtraInfo2 = "Ej godkända kunder kommer inte med i filen.";
                return logMessageDialog.ShowDialog(this) == DialogResult.Continue;
            }

            return true;
        }

        /// <summary>
        /// Orders by org no, then by customer number for equal org nos. Placing equal org nos side
        /// by side lets the duplicate check compare neighbours only; ObjectHelper decides the
        /// result when a row is null.
        /// </summary>
        public static int CompareByOrgNo(CheckListRow o1, CheckListRow o2)
        {
            int resultCompare;
            if (!ObjectHelper.IsAnyObjectNullComparer(o1, o2, out resultCompare))
            {
                resultCompare = o1.Customer.OrgNo.CompareTo(o2.Customer.OrgNo);

                // Vid samma orgno sorteras på kundnr.
                if (resultCompare == 0)
                {
                    resultCompare = o1.Customer.CustomerNo.CompareTo(o2.Customer.CustomerNo);
                }
            }

            return resultCompare;
        }

        /// <summary>
        /// Orders loaded rows by CompareValue4, then CompareValue5, then CompareValue6, each step
        /// used only on a tie.
        /// </summary>
        public static int CompareByReadyExportedAndFiled(CheckListRow o1, CheckListRow o2)
        {
            int resultCompare;
            if (!ObjectHelper.IsAnyObjectNullComparer(o1, o2, out resultCompare))
            {
                resultCompare = o1.CompareValue4.CompareTo(o2.CompareValue4);
                if (resultCompare == 0)
                {
                    resultCompare = o1.CompareValue5.CompareTo(o2.CompareValue5);
                    if (resultCompare == 0)
                        resultCompare = o1.CompareValue6.CompareTo(o2.CompareValue6);
                }
            }
            return resultCompare;
        }

        /// <summary>
        /// Validity of person, organisation or coordination numbers is left to the IsOrgNo
        /// extension.
        /// </summary>
        private bool IsOrgNoPersonalNoSamordningsNoCorrect(string orgNo)
        {
            return (orgNo.IsOrgNo());
        }

        /// <summary>
        /// True when the submission file name exists in the given folder.
        /// </summary>
        private bool SRUFileExists(string sruFilePath)
        {
            if (File.Exists(Path.Combine(sruFilePath, sruFileDocument)))
                return true;
            return false;
        }

        /// <summary>
        /// Reads the file with code page 850 and checks the first #BLANKETT line whose ending has
        /// one of two forms. If the fifth-last character is '-', the last four characters are
        /// compared with period; if the seventh-last is, the last six. For example, a line ending
        /// "-ABCD" compares "ABCD". Read errors show a message and give false, as does reaching the
        /// end without such a line.
        /// </summary>
        private bool IsPeriodInSRUFile(string path, string period)
        {
            try
            {
                StreamReader fileReader = new StreamReader(path, Encoding.GetEncoding(850));
                while (fileReader.EndOfStream == false)
                {
                    string line = fileReader.ReadLine();
                    if (line.StartsWith("#BLANKETT"))
                    {
                        int iMax = line.Length;

                        if (line[iMax - 5] == '-')
                        {
                            line = line.SubstringSafe(iMax - 4, 4);
                            fileReader.Close();
                            return (period.Equals(line));
                        }
                        if (line[iMax - 7] == '-')
                        {
                            line = line.SubstringSafe(iMax - 6, 6);
                            fileReader.Close();
                            return (period.Equals(line));
                        }
                    }
                }
                fileReader.Close();
            }
            catch (Exception fileReaderException)
            {
                Debug.ExceptionAlert(fileReaderException);
                fileReaderException.ToString();
                Message.Error(string.Format("Fel när beskattningsår ska läsas ur filen {0}.\r\n{1} ", path, fileReaderException.ToString()));
            }
            return false;
        }

        /// <summary>
        /// Checks which of the customer's SRU files in its tax application folder belong to its
        /// current submit period and queues them. Names come from the org no in save form: "S_",
        /// characters 2–7, a dot, then characters 8–10 for the single file or 8–9 plus A or B for
        /// the pair. For example, "ab123456cdef" gives S_123456.cde, S_123456.cdA and S_123456.cdB.
        /// A file counts only if it exists and its form line carries the period; true means files
        /// were queued.
        /// </summary>
        private bool SRUFileCustomerExists(Customer customer, StringBuilder logString, StringBuilder logStringOK, string tmpSruDir)
        {
            string srcDir = App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customer.CustomerNo, ApplEnum.Skatt);
            string orgNoForSave = customer.IsPrivatperson ? OrgNo.GetPersonalNoForSave(customer.OrgNo) : OrgNo.GetOrgNoForSave(customer.OrgNo);
            string sruBaseFileName = "S_" + orgNoForSave.SubstringSafe(2, 6) + "." + orgNoForSave.SubstringSafe(8, 3);
            string sruBaseFileNameA = "S_" + orgNoForSave.SubstringSafe(2, 6) + "." + orgNoForSave.SubstringSafe(8, 2) + "A";
            string sruBaseFileNameB = "S_" + orgNoForSave.SubstringSafe(2, 6) + "." + orgNoForSave.SubstringSafe(8, 2) + "B";
            string sruFileName = Path.Combine(srcDir, sruBaseFileName);
            string sruFileNameA = Path.Combine(srcDir, sruBaseFileNameA);
            string sruFileNameB = Path.Combine(srcDir, sruBaseFileNameB);
            bool singleTaxationFileExists = false;
            bool doubleTaxationFileAExists = false;
            bool doubleTaxationFileBExists = false;

            // Only shown as the year in the choice dialog.
            int currentTaxYear = (selectedPeriod.Date.Year + 1);

            string periodInSRUFileName = (customer.CurrentIncomeTaxSubmitPeriodInSRUFile);
            
            if (File.Exists(sruFileName))
            {
                singleTaxationFileExists = IsPeriodInSRUFile(sruFileName, periodInSRUFileName);
            }

            if (File.Exists(sruFileNameA))
            {
                doubleTaxationFileAExists = IsPeriodInSRUFile(sruFileNameA, periodInSRUFileName);
            }

            if (File.Exists(sruFileNameB))
            {
                doubleTaxationFileBExists = IsPeriodInSRUFile(sruFileNameB, periodInSRUFileName);
            }

            // SRU-file with the correct period found.  
            try
            {
                // Single file plus both pair files lets the user choose; single plus only one pair
                // file takes the single and notes it; single alone is taken. Both pair files
                // without the single take the pair; one pair file alone or no file rejects the
                // customer.
                if (singleTaxationFileExists)
                {
                    if (doubleTaxationFileAExists && doubleTaxationFileBExists)
                    {
                        IncomeTaxRespiteSendChooseSRUFileDialog incomeTaxRespiteSendChooseSRUFileDialog = new IncomeTaxRespiteSendChooseSRUFileDialog();
                        incomeTaxRespiteSendChooseSRUFileDialog.DisplayCustomerNoAndName = customer.DisplayCustomerNoAndName;
                        incomeTaxRespiteSendChooseSRUFileDialog.CurrentTaxYear = currentTaxYear;
                        DialogResult result = incomeTaxRespiteSendChooseSRUFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow);
                        // Cancel
                        if (result == DialogResult.Cancel)
                        {
                            logString.Append(string.Format("{0} har både SRU-filer för enkel och dubbla taxeringar, men du har valt att inte ta med någon av dem i sändningen." + "\n", customer.DisplayCustomerNoAndName));
                            return false;
                        }
                        // OpenFolder with ButtonResult 1 keeps the single file and 2 keeps the
                        // pair; the other variant is queued for deletion from the temporary
                        // folder, and any other button rejects the customer.
                        if (result == DialogResult.OpenFolder)
                        {
                            // A = 1
                            if (incomeTaxRespiteSendChooseSRUFileDialog.ButtonResult == 1)
                            {
                                string sruTmpFileName = Path.Combine(tmpSruDir, sruBaseFileName);
                                string sruTmpFileNameA = Path.Combine(tmpSruDir, sruBaseFileNameA);
                                string sruTmpFileNameB = Path.Combine(tmpSruDir, sruBaseFileNameB);

                                FileCopyingInfo fci = new FileCopyingInfo();
                                fci.SRUFileName = sruFileName;
                                fci.SRUFilePath = sruTmpFileName;
                                fci.CopySRUFile = true;
                                filesToCopy.Add(fci);

                                fci = new FileCopyingInfo();
                                fci.SRUFileName = sruFileNameA;
                                fci.SRUFilePath = sruTmpFileNameA;
                                fci.CopySRUFile = false;
                                filesToCopy.Add(fci);

                                fci = new FileCopyingInfo();
                                fci.SRUFileName = sruFileNameB;
                                fci.SRUFilePath = sruTmpFileNameB;
                                fci.CopySRUFile = false;
                                filesToCopy.Add(fci);

                            }
                            else if (incomeTaxRespiteSendChooseSRUFileDialog.ButtonResult == 2)
                            {
                                string sruTmpFileName = Path.Combine(tmpSruDir, sruBaseFileName);
                                string sruTmpFileNameA = Path.Combine(tmpSruDir, sruBaseFileNameA);
                                string sruTmpFileNameB = Path.Combine(tmpSruDir, sruBaseFileNameB);

                                FileCopyingInfo fci = new FileCopyingInfo();
                                fci.SRUFileName = sruFileNameA;
                                fci.SRUFilePath = sruTmpFileNameA;
                                fci.CopySRUFile = true;
                                filesToCopy.Add(fci);

                                fci = new FileCopyingInfo();
                                fci.SRUFileName = sruFileNameB;
                                fci.SRUFilePath = sruTmpFileNameB;
                                fci.CopySRUFile = true;
                                filesToCopy.Add(fci);

                                fci = new FileCopyingInfo();
                                fci.SRUFileName = sruFileName;
                                fci.SRUFilePath = sruTmpFileName;
                                fci.CopySRUFile = false;
                                filesToCopy.Add(fci);

                            }
                            else
                            {
                                // Cancel file
                                return false;
                            }
                        }
                    }
                    else if (doubleTaxationFileAExists || doubleTaxationFileBExists)
                    {
                        logStringOK.Append(string.Format("{0} har en SRU-fil för enkel taxering och endast en av de två filer, som krävs för dubbla taxeringar. Endast SRU-filen för enkel taxering kommer med i sändningen." + "\n", customer.DisplayCustomerNoAndName));
                        string sruTmpFileName = Path.Combine(tmpSruDir, sruBaseFileName);

                        FileCopyingInfo fci = new FileCopyingInfo();
                        fci.SRUFileName = sruFileName;
                        fci.SRUFilePath = sruTmpFileName;
                        fci.CopySRUFile = true;
                        filesToCopy.Add(fci);

                    }
                    else

                    {
                        string sruTmpFileName = Path.Combine(tmpSruDir, sruBaseFileName);

                        FileCopyingInfo fci = new FileCopyingInfo();
                        fci.SRUFileName = sruFileName;
                        fci.SRUFilePath = sruTmpFileName;
                        fci.CopySRUFile = true;
                        filesToCopy.Add(fci);

                    }
                    return true;
                }
                else if (doubleTaxationFileAExists && doubleTaxationFileBExists)
                {
                    string sruTmpFileNameA = Path.Combine(tmpSruDir, sruBaseFileNameA);
                    string sruTmpFileNameB = Path.Combine(tmpSruDir, sruBaseFileNameB);

                    FileCopyingInfo fci = new FileCopyingInfo();
                    fci.SRUFileName = sruFileNameA;
                    fci.SRUFilePath = sruTmpFileNameA;
                    fci.CopySRUFile = true;
                    filesToCopy.Add(fci);

                    fci = new FileCopyingInfo();
                    fci.SRUFileName = sruFileNameB;
                    fci.SRUFilePath = sruTmpFileNameB;
                    fci.CopySRUFile = true;
                    filesToCopy.Add(fci);

                    return true;
                }
                else if (doubleTaxationFileAExists || doubleTaxationFileBExists)
                {
                    logString.Append(string.Format("{0} har endast en av de två filer, som krävs för dubbla taxeringar. Filen kommer inte med i sändningen." + "\n", customer.DisplayCustomerNoAndName));
                }
                else
                {
                    logString.Append(string.Format("{0} saknar SRU-fil aktuellt beskattningsår. SRU-filen skapar du i deklarationsprogrammet." + "\n", customer.DisplayCustomerNoAndName));
                }

                return false;
            }
            catch (Exception copyFileException)
            {
                // Any exception is reported and the customer is rejected.
                Debug.ExceptionAlert(copyFileException);
                Message.Error("Fel vid kopiering av SRU-fil." + "\n" +
                  copyFileException.ToString());
                return false;
            }
        }

        /// <summary>
        /// Opens the folder in Explorer; the path is quoted so spaces in it survive.
        /// </summary>
        private void OpenDirectory(string sruFilePath)
        {
            try
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.FileName = "explorer.exe";
                info.Arguments = "\"" + sruFilePath + "\"";
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception openException)
            {
                Debug.ExceptionAlert(openException);
                openException.ToString();
                Message.Error("Fel vid öppning av utforskaren.");
            }
        }

        /// <summary>
        /// Moves the submission file and its info file into the subfolder SRUold, creating it when
        /// needed and replacing earlier copies there. On any error a message is shown and false is
        /// returned; a move done before the error stays done.
        /// </summary>
        private bool MoveFileToOldDirectory(string sruFilePath)
        {
            try
            {
                string sruFileDoc1 = Path.Combine(sruFilePath, this.sruFileDocument);
                string sruFileDirOld1 = Path.Combine(sruFilePath, "SRUold");
                string sruFileDoc2 = Path.Combine(sruFileDirOld1, this.sruFileDocument);

                string sruFileInfoDoc1 = Path.Combine(sruFilePath, this.sruFileInfoDocument);
                string sruFileInfoDirOld = Path.Combine(sruFileDirOld1, this.sruFileInfoDocument);

                if (!Directory.Exists(sruFileDirOld1))
                {
                    Directory.CreateDirectory(sruFileDirOld1);
                }
                if (File.Exists(sruFileDoc2))
                {
                    File.Delete(sruFileDoc2);
                }
                File.Move(sruFileDoc1, sruFileDoc2);
                if (File.Exists(sruFileInfoDirOld))
                {
                    File.Delete(sruFileInfoDirOld);
                }
                File.Move(sruFileInfoDoc1, sruFileInfoDirOld);
            }
            catch (Exception deleteException)
            {
                Debug.ExceptionAlert(deleteException);
                deleteException.ToString();
                Message.Error("Fel vid borttagning av fil. Inlämningsfil kunde inte skapas.");

                return false;
            }

            return true;
        }
        /// <summary>
        /// Keeps only accepted rows in sortedIncomeTaxSendListRows, which
        /// UpdateBureauIncomeTaxSendDate walks later, then has the generator build the file from
        /// the temporary folder into the target. The temporary folder is removed after success or
        /// an exception; when the generator reports false, the method returns before that.
        /// </summary>
        private bool GenerateSRUFiles(string sruFilePath, string tmpSruDir, out bool fileSizeExceeded)
        {
            bool generatedFileIsOK = true;
            fileSizeExceeded = false;

            try
            {
                SruManagerUtil sruManager = new SruManagerUtil();
                this.sortedIncomeTaxSendListRows = this.sortedIncomeTaxSendListRows.FindAll(clr => { return (clr.IsCheckedAndOKForRespite); });

                if (!sruManager.CreateIncomeTaxFile(tmpSruDir, sruFilePath, out fileSizeExceeded))
                {
                    return false;
                }
            }
            catch (Exception x)
            {
                Debug.ExceptionAlert(x);
                x.ToString();
                Message.Error("Problem med att generera SRU-fil.");
                generatedFileIsOK = false;
            }
            // Clear directory
            DirectoryUtil.RemoveDirectoriesAndFiles(tmpSruDir);

            return generatedFileIsOK;
        }
        /// <summary>
        /// For each accepted row, writes an active exported checkpoint signed now by the current
        /// user and deletes a submitted checkpoint of the same customer and period, so submission
        /// must be marked again after a resend. Rows without a current fiscal year are skipped with
        /// a message, and the first database error stops the loop; rows and respite labels are
        /// reloaded afterwards.
        /// </summary>
        private void UpdateBureauIncomeTaxSendDate()
        {
            DateTime sendDate = DateTime.Now;
            Guid newCheckPoint = new Guid();

            try
            {
                foreach (CheckListRow sortedCheckPointRow in sortedIncomeTaxSendListRows)
                {
                    if (!sortedCheckPointRow.Customer.CurrentFiscalYearEndDate.HasValue)
                    {
                        Message.Error(string.Format("{0} saknar aktuellt räkenskapsår och har inte markerats som exporterad.", sortedCheckPointRow.Customer.DisplayCustomerNoAndName));
                        continue;
                    }
                    // Save the checkpoint "Exporterad" for the current fiscal year
                    CheckPoint checkPoint = new CheckPoint();
                    checkPoint.ActivityId = Activity.IncomeTaxesExported;
                    checkPoint.CustomerId = sortedCheckPointRow.Customer.CustomerId;
                    DateTime fiscalYearEndDate = sortedCheckPointRow.Customer.CurrentFiscalYearEndDate.Value;
                    // Encodes the fiscal year end as yyyymmdd: (Y*100 + 8)*100 + 31 = Y*10000 +
                    // 831, so a year Y ending Aug 31 gives Y0831.
                    checkPoint.Period = (fiscalYearEndDate.Year * 100 + fiscalYearEndDate.Month) * 100 + fiscalYearEndDate.Day;
                    checkPoint.SignedDate = sendDate;
                    checkPoint.ProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId;
                    checkPoint.Active = true;
                    if (!App.BureauServerAPI.CheckPoints.Insert(checkPoint, out newCheckPoint).IsOK)
                    {
                        Message.Error("Fel uppstod i databasen och datum kunde inte uppdateras. Ångra och skapa ny inlämningsfil.");
                        return;
                    }
                    // ..and remove the checkpoint "Inlämnad" for the same period
                    if (!App.BureauServerAPI.CheckPoints.DeleteCheckPointByCustomerActivityAndPeriod(checkPoint.CustomerId.Value, Activity.IncomeTaxesSubmitted, checkPoint.Period).IsOK)
                    {
                        Message.Error("Fel uppstod i databasen och vissa värden kunde inte uppdateras.");
                        return;
                    }
                }
            }
            catch (Exception x)
            {
                Debug.ExceptionAlert(x);
            }
            InitIncomeTaxSendData();
            RefreshDeliveredIncomeTaxControls();
        }

        #endregion CreateIncomeTaxSend

        #region Cancel IncomeTaxSend

        /// <summary>
        /// Only users with the cancel authority may undo a send. The dialog gets the default
        /// period's date range, and rows are reloaded only when it returns OK.
        /// </summary>
        private void btnCancelIncomeTaxSend_Click(object sender, RoutedEventArgs e)
        {
            if (!App.HasAuthority(AuthorityItemEnum.CancelIncomeTaxSend))
            {
                Message.Error("Endast kund- och byråadministratörer har behörighet att ångra sändning.");
                return;
            }

            SendCancelDialog sendCancelDialog = new SendCancelDialog(SendCancelDialog.SendTypeEnum.IncomeTax, this.defaultPeriod.Date, this.defaultPeriod.ToDate);
            if (sendCancelDialog.ShowDialog(System.Windows.Application.Current.MainWindow) == DialogResult.OK)
            {
                // Refresh BLL
                InitIncomeTaxSendData();
                RefreshDeliveredIncomeTaxControls();
            }
        }
        #endregion CancelIncomeTaxSend

        #endregion Planera Sändning

        #region Byråanstånd

        /// <summary>
        /// Lists customers of the selected year who claimed respite but have no submitted return.
        /// Each line gets at most one remark, checked in order: not active, no fiscal years, no tax
        /// mission. The total at the end is the claimed sum held in respitePeriodHandler.
        /// </summary>
        private void btnShowNotDelivered_Click(object sender, RoutedEventArgs e)
        {
            List<Customer> customerList = App.BureauServerAPI.Customers.GetCustomerWithRespiteClaimedAndIncomeTaxesNotSubmitted(selectedPeriod.Date.Year);
            LogMessageDialog myDlg = new LogMessageDialog();
            myDlg.Title = string.Empty;
            myDlg.AllowContinue = false;
            myDlg.Header = "För följande kunder har byråanstånd sökts men ingen deklaration har lämnats in:";
            foreach (Customer c in customerList)
            {
                string separatorText = c.DisplayCustomerNoAndName;
                if (!(c.CustomerStatus == Customer.CustomerStatusEnum.Active))
                {
                    separatorText += " (ej aktiv)";
                }
                else if (c.FiscalYears.Count == 0)
                {
                    separatorText += string.Format(" (räkenskapsår för {0} saknas)", selectedPeriod.Date.Year);
                }
                else if (!c.HasMissionIncomeTaxes)
                {
                    separatorText += " (saknar uppdraget Deklaration)";
                }
                myDlg.Append(separatorText);
            }
            myDlg.Append("\r\n");
            myDlg.Append("Totalt antal beviljade byråanstånd: " + this.respitePeriodHandler.SumNumberOfClaimedIn.ToString());
            myDlg.ShowDialog(App.CurrentMuc);
        }
        /// <summary>
        /// Shows a respite row when a period is selected and the date text isn't empty, giving the
        /// labels the first date label's height if they have none yet. Otherwise the date and
        /// delivered labels get height 0, which GetIncomeTaxDeliveredData reads as hidden;
        /// UpdateLayout refreshes ActualHeight for the next call.
        /// </summary>
        private void FillRow(int rowIx, Label respiteDateLabel, string respiteDate, Label noOfClaimedLabel, int noOfClaimed, Label noOfDeliveredLabel, int noOfDelivered)
        {
            if (selectedPeriod != null && !respiteDate.IsEmpty())
            {
                respiteDateLabel.Content = respiteDate;
                noOfClaimedLabel.Content = (noOfClaimed.ToString());
                noOfDeliveredLabel.Content = noOfDelivered.ToString();
                if (!(respiteDateLabel.Content.ToString()).IsEmpty() && respiteDateLabel.ActualHeight == 0)
                {
                    respiteDateLabel.Height = txtTimePlanDate0.Height;
                    noOfDeliveredLabel.Height = respiteDateLabel.Height;
                }
            }
            else
            {
                respiteDateLabel.Height = 0;
                noOfDeliveredLabel.Height = 0;
            }

            this.UpdateLayout();
        }

        /// <summary>
        /// Full count per respite period: the server count of submitted returns with claimed
        /// respite (the first period passes true), the server count of claims, and how many
        /// submitted returns are missing from the loaded rows, kept as NumberOfSentNotRead. For
        /// example, 10 on the server and 7 in the rows give 3 not read.
        /// </summary>
        private void GetNumberOfSentIncomeTaxes()
        {
            // Number of Checkpoint signings
            respitePeriodHandler.SumNumberOfSentIn = 0;
            // Number of Checkpoint requests
            respitePeriodHandler.SumNumberOfClaimedIn = 0;

            GetNoOfSentIncomeTaxesFromMatrix();
            int i = 0;
            foreach (CheckListSelection.RespitePeriodHandler.RespitePeriod rPeriod in respitePeriodHandler.Periods)
            {
                int numberOfSent = App.BureauServerAPI.CheckPoints.GetRespiteClaimedAndIncomeTaxesSubmittedList(selectedPeriod.Date.Year, (i == 0)).Count();
                // Number of checkpoint signings that is not yet in cache.
                respitePeriodHandler.NumberOfSentNotRead[i] = numberOfSent - respitePeriodHandler.NumberOfSentFromMatrix[i];
                respitePeriodHandler.NumberOfSent[i] = numberOfSent;
                respitePeriodHandler.NumberOfClaimed[i] = GetNoOfRespiteClaimed(i == 0);
                respitePeriodHandler.SumNumberOfSentIn += respitePeriodHandler.NumberOfSent[i];
                respitePeriodHandler.SumNumberOfClaimedIn += respitePeriodHandler.NumberOfClaimed[i];
                i++;
            }
        }

        /// <summary>
        /// Recounts sent returns without asking the server: the rows' count plus the saved not-read
        /// difference. If one more row becomes submitted, 8 + 3 gives 11; claimed counts stay as
        /// they were.
        /// </summary>
        private void RefreshNoOfSentIncomeTaxes()
        {
            GetNoOfSentIncomeTaxesFromMatrix();
            int i = 0;
            respitePeriodHandler.SumNumberOfSentIn = 0;
            foreach (CheckListSelection.RespitePeriodHandler.RespitePeriod rPeriod in respitePeriodHandler.Periods)
            {
                respitePeriodHandler.NumberOfSent[i] = respitePeriodHandler.NumberOfSentNotRead[i] + respitePeriodHandler.NumberOfSentFromMatrix[i];
                respitePeriodHandler.SumNumberOfSentIn += respitePeriodHandler.NumberOfSent[i];
                i++;
            }
        }
        /// <summary>
        /// For each period, counts rows that have a respite claimed checkpoint for the selected
        /// year and a submitted checkpoint for that year signed between the period's start and end,
        /// both included. It also zeroes NumberOfSent, which the callers then set again.
        /// </summary>
        private void GetNoOfSentIncomeTaxesFromMatrix()
        {
            int i = 0;
            foreach (CheckListSelection.RespitePeriodHandler.RespitePeriod rPeriod in respitePeriodHandler.Periods)
            {
                respitePeriodHandler.NumberOfSent[i] = 0;
                respitePeriodHandler.NumberOfSentFromMatrix[i] = 0;

                foreach (CheckListRow checkListRow in this.CheckListGrid.CheckListMatrix.CheckListRows)
                {
                    CheckPoint checkPoint = checkListRow.CheckListCells[6].CheckPoint;

                    if (checkListRow.CheckListCells.Exists(cc => { return (!cc.CheckPoint.IsNull() && (cc.CheckPoint.ActivityId == Activity.IncomeTaxesRespiteClaimed && cc.CheckPoint.Period == this.selectedPeriod.Date.Year)); }))
                    {
                        if (checkListRow.CheckListCells.Exists(cc => { return !(cc.CheckPoint.IsNull()) && (cc.CheckPoint.ActivityId == Activity.IncomeTaxesSubmitted && cc.CheckPoint.Period == this.selectedPeriod.Date.Year && cc.CheckPoint.SignedDate >= rPeriod.StartDate && cc.CheckPoint.SignedDate <= rPeriod.EndDate); }))
                        {
                            respitePeriodHandler.NumberOfSentFromMatrix[i] += 1;
                        }
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// Zero without a period; otherwise the server count of claims for the year, on paper or
        /// not.
        /// </summary>
        private int GetNoOfRespiteClaimed(bool onPaper)
        {
            if (selectedPeriod == null)
                return 0;

            return App.BureauServerAPI.CheckPoints.GetRespiteClaimedList(selectedPeriod.Date.Year, onPaper).Count();
        }

        public SubmitHandler SubmitPeriodHandler
        {
            get { return submitPeriodHandler; }
        }

        /// <summary>
        /// Appends two periods for the current calendar year: from 0101 to respite date 1 with the
        /// paper flag, then from respite date 1 to respite date 2. The counts that follow are
        /// filled into the control's own handler whichever handler was passed; Refresh clears the
        /// selection's period list before this runs again.
        /// </summary>
        private void FillRespiteHandler(ref CheckListSelection.RespitePeriodHandler rPHandler)
        {
            int currentYear = DateTime.Today.Year;
            rPHandler.AddPeriod(true, currentYear, "0101", App.CurrentSession.Bureau.RespiteDate1);
            rPHandler.AddPeriod(false, currentYear, App.CurrentSession.Bureau.RespiteDate1, App.CurrentSession.Bureau.RespiteDate2);
            GetNumberOfSentIncomeTaxes();
        }

        /// <summary>
        /// Rebuilds the control's respite handler from scratch and refills the selection's one,
        /// then loads submit statistics for the selected period. The respite grid is shown only
        /// when LoadData asks for it; with no selected period it stays visible.
        /// </summary>
        private void FillDeliveredIncomeTaxTable()
        {
            bool showRespite = true;

            respitePeriodHandler = new CheckListSelection.RespitePeriodHandler();
            FillRespiteHandler(ref respitePeriodHandler);                                           // Egna "cachen" med uppgifter byråanstånd och inlämnade INK1
            FillRespiteHandler(ref this.IncomeTaxSendSelection.respitePeriodHandler);

            if (selectedPeriod != null)
            {
                SubmitPeriodHandler.LoadData(selectedPeriod, out showRespite);
                GetNumberOfSentIncomeTaxes();
            }

            if (showRespite)
            {
                RefreshDeliveredIncomeTaxControls();
                respiteGrid.Visibility = Visibility.Visible;
            }
            else
            {
                respiteGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Expects selectedPeriod to be set. Fills the first row from respite date 1 marked as
        /// paper form and the second from respite date 2 marked as SRU file, then shows the sums
        /// and the claimed minus sent difference.
        /// </summary>
        private void RefreshDeliveredIncomeTaxControls()
        {
            txtHdrInlCol5.Content = (selectedPeriod.Date.Year.ToString() + " P4 INK1 Byråanstånd");

            int rowIx = 0;

            FillRow(rowIx, txtTimePlanDate0, App.CurrentSession.Bureau.RespiteDate1 + " Blankett", txtTimeNumber0, respitePeriodHandler.NumberOfClaimed[0], txtTimeDeliveredNumber0, respitePeriodHandler.NumberOfSent[0]);

            FillRow(rowIx, txtTimePlanDate1, App.CurrentSession.Bureau.RespiteDate2 + " SRU-fil", txtTimeNumber1, respitePeriodHandler.NumberOfClaimed[1], txtTimeDeliveredNumber1, respitePeriodHandler.NumberOfSent[1]);

            txtTimeNumberSum.Content = respitePeriodHandler.SumNumberOfClaimedIn.ToString();
            txtTimeDeliveredNumberSum.Content = respitePeriodHandler.SumNumberOfSentIn.ToString();
            txtTimeDeliveredNumberDiff.Content = (respitePeriodHandler.SumNumberOfClaimedIn - respitePeriodHandler.SumNumberOfSentIn).ToString();
        }

        #endregion Byråanstånd

        #region SelectionPanel

        private void ExpandSelection(object sender, RoutedEventArgs e)
        {
            // An expanded panel shows the filter itself, so the summary text is cleared.
            SelectionText.Content = string.Empty;
            ShowSelectionText();
        }

        private void CollapseSelection(object sender, RoutedEventArgs e)
        {
            // A collapsed panel shows the filter as summary text instead.
            SelectionText.Content = GetSelectionText();
            ShowSelectionText();
        }

        private void ShowSelectionText()
        {
            // The summary panel is visible only while filtering is on and the panel is collapsed.
            if (UserSelection.UseSelection && !selectionExpander.IsExpanded)
            {
                SelectionUsedPanel.Visibility = Visibility.Visible;
            }
            else
            {
                SelectionUsedPanel.Visibility = Visibility.Collapsed;
            }
        }
        private void SelectionImage_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking the image opens the filter panel.
            selectionExpander.IsExpanded = true;
        }
        private string GetSelectionText()
        {
            return UserSelection.SelectionText;
        }

        private IncomeTaxSendSelection UserSelection
        {
            get
            {
                return IncomeTaxSendSelection;
            }
        }


        /// <summary>
        /// Resets the filter, reloads rows and updates the expander header.
        /// </summary>
        private void btnResetSelection_Click(object sender, RoutedEventArgs e)
        {
            UserSelection.ResetSelection();
            UpdateUserSelection();
            UpDateExpanderHeaderText();
        }

        private void UpdateUserSelection()
        {
            //Ny selection - hämta nu värden för CheckList
            LoadCheckListData();
        }

        private void UpDateExpanderHeaderText()
        {
            selectionExpander.Header = UserSelection.GetExpanderHeaderText();
        }

        /// <summary>
        /// Reacts to filter changes unless updates are locked. The lock is held while adjusting, so
        /// assigning UseSelectionRB does not re-enter here; a program user change also updates the
        /// role combo. Exceptions are ignored, and the finally block clears the lock, reloads rows
        /// and updates the header, so every unlocked change reloads.
        /// </summary>
        private void IncomeTaxSendSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!UserSelection.IsSelectionLockedForUpdate())
            {
                try
                {
                    UserSelection.LockSelectionUpdate = true;
                    // When filtering is off, a filter change sets the radio value to use the
                    // selection, unless that radio is the property being changed right now.
                    if (!UserSelection.UseSelection)
                    {
                        if(!e.PropertyName.Equals("UseSelectionRB"))
                            UserSelection.UseSelectionRB = CheckListSelection.RBUseSelection.UseSelection;
                    }
                    if (e.PropertyName.Equals("ProgramUser") )
                    {
                        HandleProgramUserRole();
                    }
                }
                catch
                {
                }
                finally
                {
                    UserSelection.LockSelectionUpdate = false;
                    UpdateUserSelection();
                    UpDateExpanderHeaderText();
                }
            }
        }

        /// <summary>
        /// A role can be picked only once a program user is chosen; otherwise the role combo is
        /// disabled with a tooltip saying so.
        /// </summary>
        private void HandleProgramUserRole()
        {
            if (UserSelection.ProgramUserIsSelected())
            {
                ProgramUserRoleCombo.IsEnabled = true;
                ProgramUserRoleCombo.ToolTip = null;
            }
            else
            {
                ProgramUserRoleCombo.IsEnabled = false;
                ProgramUserRoleCombo.ToolTip = @"Du måste först göra ett val i fältet ""Medarbetare"" innan du gör ditt val i fältet för ""Roll""";
            }
        }
        #endregion SelectionPanel

        #region ISaveable Members

        public override void Closing()
        {
            // Saves the filter to the user's settings when the screen closes.
            UserSelection.Store(App.ProgramUserAppSettings);
        }
        #endregion

        #region Uppdatera
        /// <summary>
        /// Full refresh under a selection lock, restoring the earlier lock state at the end. It
        /// clears the selection's respite periods before FillDeliveredIncomeTaxTable appends them
        /// again, rebuilds the submit date combo keeping its index, then reloads rows and respite
        /// labels.
        /// </summary>
        private void Refresh()
        {
            bool isLocked = UserSelection.IsSelectionLockedForUpdate();
            try
            {
                UserSelection.LockSelectionUpdate = true;
                InitProgramUser();
                SelectionText.Content = GetSelectionText();
                this.IncomeTaxSendSelection.respitePeriodHandler.Periods.Clear();
                FillDeliveredIncomeTaxTable();
                int currentIndex;
                currentIndex = SubmitIncomeTaxesDateCombo.SelectedIndex;
                SubmitIncomeTaxesDateCombo.ItemsSource = null;
                SubmitIncomeTaxesDateCombo.ItemsSource = IncomeTaxSendMuc.GetComboSelectionSubmitIncomeTaxesDates();
                SubmitIncomeTaxesDateCombo.SelectedIndex = currentIndex;
                InitIncomeTaxSendData();
                RefreshDeliveredIncomeTaxControls();
            }
            finally
            {
                UserSelection.LockSelectionUpdate = isLocked;
            }
            // Runs after the lock is restored, so the role combo follows the final program user
            // choice.
            HandleProgramUserRole();
        }
        #endregion

        #region HandleBrowseRecord
        
        /// <summary>
        /// Moves the selection to the index found by BrowseSupport and syncs the grid's current
        /// cell with it.
        /// </summary>
        private void HandleBrowseRecordExecuted(object sender, ExecutedRoutedEventArgs e)
        {
             int newDataGridIndex;
           if (this.BrowseSupport(e.Command,out newDataGridIndex))
            {
                DataGrid currentDataGrid = CheckListGrid.CheckListDataGrid;

                if (currentDataGrid == null)
                    return;
                currentDataGrid.SelectedIndex = newDataGridIndex;
                WPFUtil.DataGrid.Utilities.SyncCurrentGridCell(currentDataGrid);

                e.Handled = true;
            }
        }

        private void HandleBrowseRecordCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            int newDataGridIndex;
            e.CanExecute = this.BrowseSupport(e.Command, out newDataGridIndex);
        }

        /// <summary>
        /// Based on 'command' return the new DataGrid index in 'newDataGridindex'. Return true if 'newDataGridIndex' points to a new record.
        /// </summary>
        private bool BrowseSupport(ICommand command, out int newDataGridIndex)
        {
            newDataGridIndex = -1;

            DataGrid currentDataGrid = this.CheckListGrid.CheckListDataGrid;
            if (currentDataGrid == null)
            {
                newDataGridIndex = -1;
                return false;
            }

            int prevDataGridIndex = currentDataGrid.SelectedIndex;
            newDataGridIndex = prevDataGridIndex;

            // Commands that aren't custom leave the index unchanged, which makes the result false.
            CustomRoutedUICommand customRoutedUICommand = command as CustomRoutedUICommand;
            if (customRoutedUICommand != null)
            {
                switch (customRoutedUICommand.CommandId)
                {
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

            // With 5 rows and row 4 selected, LastRecord gives 4, the same row, so false;
            // PreviousRecord from row 0 gives −1, also false.
            return (newDataGridIndex >= 0 && newDataGridIndex < CheckListGrid.CheckListMatrix.CheckListRows.Count && newDataGridIndex != prevDataGridIndex);
        }

        #endregion

        #region HandleRefresh

        protected virtual void HandleRefreshExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Refresh();
        }

        protected virtual void HandleRefreshCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region MakeDataGrid
        /// <summary>
        /// Reapplies the grid's current sort by copying its sort descriptions into a new collection
        /// and sorting through the grid extension.
        /// </summary>
        public override void SortList()
        {
            if (CheckListGrid.CheckListDataGrid.Items != null)
            {
                SortDescriptionCollection sortDescriptionCollection = new SortDescriptionCollection();
                foreach (SortDescription sortDescription in CheckListGrid.CheckListDataGrid.Items.SortDescriptions)
                {
                    sortDescriptionCollection.Add(sortDescription);
                }
                CheckListGrid.CheckListDataGrid.Sort(sortDescriptionCollection, this.CheckListGrid);
            }
        }

        public override void RefreshView()
        {
            this.SortList();
        }

        public void IncomeTaxSendMuc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the grouping property changes column visibility.
            if (e.PropertyName.Equals("GroupCustomers"))
            {
                this.CheckListGrid.HandleColumnVisibility();
            }
        }

        /// <summary>
        /// Static, so a toggle in one instance reaches every instance that subscribed in its
        /// constructor; it is raised with a null sender.
        /// </summary>
        private static event PropertyChangedEventHandler ITSM_Static_PropertyChanged;

        private static void ITSM_Static_OnPropertyChanged(string propertyName)
        {
            if (IncomeTaxSendMuc.ITSM_Static_PropertyChanged != null)
                IncomeTaxSendMuc.ITSM_Static_PropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
