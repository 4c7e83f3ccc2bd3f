/*
 * Drives a WPF check list view: a grid of customer rows against the columns of the selected check
 * list, narrowed by a period and a set of selection filters. The constructor binds the PL object
 * and its CheckListSelection to the panels and fills the filter combos. Whenever a new Selected
 * list is reported, HandlePLCheckList_PropertyChanged rebuilds the period choices, restores the
 * period remembered for that list and reloads the grid; later period, display-mode and filter
 * changes reload it again with flags captured while the periods were built. The selection's
 * LockSelectionUpdate flag and the _stopRec fields keep nested change events from triggering
 * repeated refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using Bureau.Dialogs;
using Bureau.UserControls;
using Bureau.Mucs;
using Bureau.BureauUtil;
using Util.DataClasses;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.Events;
using WPFUtil.MucSupport;
using WPFUtil.Command;
using WPFUtil.Cursor;
using WPFUtil.Message;
using WPFUtil.QuerySaveResult;
using WPFUtil.PLRecalcableSupport;
using db = Alsavan.ManagedDBLock;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for CheckListFormSuc.xaml
    /// </summary>
    public partial class CheckListFormSuc : FormSucBase, ISearchCombo
    {
        /// <summary>
        /// Index 0 must be the All entry: UpdateCombos resets TypeDeliveryCombo to SelectedIndex 0
        /// whenever the selected check list has no VAT and employment taxes mission, which clears
        /// this filter.
        /// </summary>
        private static List<ComboDeliveryTypesEntry> deliveryTypes = new List<ComboDeliveryTypesEntry>
        {
            new ComboDeliveryTypesEntry(CheckListSelection.DeliveryTypesEnum.All), // Först i listan ska vara detta värde
            new ComboDeliveryTypesEntry(CheckListSelection.DeliveryTypesEnum.SKD_Paper_Customer),
            new ComboDeliveryTypesEntry(CheckListSelection.DeliveryTypesEnum.SKD_Paper_Byra),
            new ComboDeliveryTypesEntry(CheckListSelection.DeliveryTypesEnum.eSKD_Customer),
            new ComboDeliveryTypesEntry(CheckListSelection.DeliveryTypesEnum.eSKD_Byra),
            new ComboDeliveryTypesEntry(CheckListSelection.DeliveryTypesEnum.Not_Selected),
        };
        /// <summary>
        /// Combo entry whose Code is the enum value cast to short and whose Text is looked up from
        /// CheckListSelection once, at construction; the empty text given to the base is
        /// overwritten at once. The combos bind DisplayMemberPath Text and SelectedValuePath Code.
        /// </summary>
        private class ComboDeliveryTypesEntry : ComboInfoShortTextEntry
        {
            public ComboDeliveryTypesEntry(CheckListSelection.DeliveryTypesEnum code) : base((short)code, string.Empty)
            {
                Text = CheckListSelection.GetDeliveryTypesName(code);
            }
        }

        /// <summary>
        /// Private static so the nested ComboSubmitIncomeTaxesEntry can reach it; it only forwards
        /// to CheckListSelection for the display text.
        /// </summary>
        private static string SubmitIncomeTaxesName(CheckListSelection.SubmitIncomeTaxesEnum SubmitIncomeTaxesEntry)
        {
            return CheckListSelection.SubmitIncomeTaxesName(SubmitIncomeTaxesEntry);
        }

        /// <summary>
        /// Static, so shared by every form instance; as with the delivery types, index 0 is the All
        /// value that UpdateCombos selects when the list has no income tax mission.
        /// </summary>
        public static List<ComboSubmitIncomeTaxesEntry> SubmitIncomeTaxesTypes = new List<ComboSubmitIncomeTaxesEntry>
        {
            new ComboSubmitIncomeTaxesEntry(CheckListSelection.SubmitIncomeTaxesEnum.All), // Först i listan ska vara detta värde
            new ComboSubmitIncomeTaxesEntry(CheckListSelection.SubmitIncomeTaxesEnum.SRUFile),
            new ComboSubmitIncomeTaxesEntry(CheckListSelection.SubmitIncomeTaxesEnum.Paper),
        };
        /// <summary>
        /// Same pattern as ComboDeliveryTypesEntry, but public and named through the form's private
        /// forwarding method.
        /// </summary>
        public class ComboSubmitIncomeTaxesEntry : ComboInfoShortTextEntry
        {
            public ComboSubmitIncomeTaxesEntry(CheckListSelection.SubmitIncomeTaxesEnum code) : base((short)code, string.Empty)
            {
                Text = CheckListFormSuc.SubmitIncomeTaxesName(code);
            }
        }

        /// <summary>
        /// Private forwarding helper for ComboIncomeTaxRespiteEntry, mirroring
        /// SubmitIncomeTaxesName.
        /// </summary>
        private static string IncomeTaxRespiteName(CheckListSelection.IncomeTaxRespiteEnum IncomeTaxRespiteEntry)
        {
            return CheckListSelection.IncomeTaxRespiteName(IncomeTaxRespiteEntry);
        }

        /// <summary>
        /// UpdateCombos resets IncomeTaxRespiteCombo to index 0 when no column carries the
        /// IncomeTaxes mission, so All must stay first here.
        /// </summary>
        public static List<ComboIncomeTaxRespiteEntry> IncomeTaxRespiteTypes = new List<ComboIncomeTaxRespiteEntry>
        {
            new ComboIncomeTaxRespiteEntry(CheckListSelection.IncomeTaxRespiteEnum.All), // Först i listan ska vara detta värde
            new ComboIncomeTaxRespiteEntry(CheckListSelection.IncomeTaxRespiteEnum.ManualSignature),
            new ComboIncomeTaxRespiteEntry(CheckListSelection.IncomeTaxRespiteEnum.ElectronicSignature),
            new ComboIncomeTaxRespiteEntry(CheckListSelection.IncomeTaxRespiteEnum.Byra),
            new ComboIncomeTaxRespiteEntry(CheckListSelection.IncomeTaxRespiteEnum.Individual),
            new ComboIncomeTaxRespiteEntry(CheckListSelection.IncomeTaxRespiteEnum.No)
        };
        public class ComboIncomeTaxRespiteEntry : ComboInfoShortTextEntry
        {
            public ComboIncomeTaxRespiteEntry(CheckListSelection.IncomeTaxRespiteEnum code) : base((short)code, string.Empty)
            {
                Text = CheckListFormSuc.IncomeTaxRespiteName(code);
            }
        }

        /// <summary>
        /// One row of the period combo or combo dialog. Date and ToDate give the range passed to
        /// CheckListGrid.LoadData together with the two customer-type flags. Year and mission
        /// headers are inserted as items with IsEnabled false and Date equal to ToDate. The long
        /// names identify an item across rebuilds, because StoreSelectedPeriod and
        /// RestoreSelectedPeriod match on LongDisplayName.
        /// </summary>
        public class PeriodItem : IDBFieldComboDialogItem
        {
            private bool _onlyNaturalPersonCustomers;
            private bool _onlyCompanyCustomers;
            private bool _isEnabled = true;

            public string DisplayName { get; set; }
            public string DisplayName2 { get; set; }
            public string DisplayName3 { get; set; }
            public DateTime Date { get; set; }
            public DateTime ToDate { get; set; }

            /// <summary>
            /// Returns the item itself, so with SelectedValuePath "Period" a combo's SelectedValue
            /// is the PeriodItem object; this form casts SelectedValue straight to PeriodItem and
            /// the income builders assign an item to SelectedValue.
            /// </summary>
            public PeriodItem Period
            {
                get
                {
                    return this;
                }
            }

            public string LongDisplayName { get; set; }
            public string LongDisplayName2 { get; set; }
            public string LongDisplayName3 { get; set; }

            /// <summary>
            /// Setting true clears OnlyCompanyCustomers; setting false leaves the other flag alone,
            /// so both can be false but the setters never leave both true. The nested setter call
            /// does not recurse, since it receives false.
            /// </summary>
            public bool OnlyNaturalPersonCustomers
            {
                get
                {
                    return _onlyNaturalPersonCustomers;
                }
                set
                {
                    _onlyNaturalPersonCustomers = value;
                    if (_onlyNaturalPersonCustomers)
                        OnlyCompanyCustomers = false;
                }
            }

            /// <summary>
            /// Mirror of OnlyNaturalPersonCustomers; the P1 to P4 tax periods set it so LoadData is
            /// asked for company customers only.
            /// </summary>
            public bool OnlyCompanyCustomers
            {
                get
                {
                    return _onlyCompanyCustomers;
                }
                set
                {
                    _onlyCompanyCustomers = value;
                    if (_onlyCompanyCustomers)
                        OnlyNaturalPersonCustomers = false;
                }
            }

            /// <summary>
            /// Set false on the year and mission headers that the period builders insert between
            /// real periods.
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    return _isEnabled;
                }
                set
                {
                    _isEnabled = value;
                }
            }

            /// <summary>
            /// Text for the combo dialog's text box: the three long names joined with no separator,
            /// ignoring the column list, separator and format arguments. For a month built with
            /// accounting and salaries both shown this yields "Redovisning: &lt;previous
            /// month&gt;-yy Lön: &lt;month&gt;-yy ", the trailing space of each part acting as
            /// separator; unset parts are null and add nothing.
            /// </summary>
            public string ToComboDialogTextBoxString(List<ColDef> dataGridFieldList, string comboDialogSeparator, string textBoxFormatString)
            {
                return LongDisplayName + LongDisplayName2 + LongDisplayName3;
            }
        }

        /// <summary>
        /// PL object handed in by the container; it owns the selected check list and the
        /// CheckListSelection used as UserSelection.
        /// </summary>
        private PLCheckList plCheckList;
        private CheckListMuc _containerMuc;
        /// <summary>
        /// False until the first Loaded has run; pending data-affected events are replayed only on
        /// later Loaded calls.
        /// </summary>
        private bool isLoadedCalled;

        /// <summary>
        /// Static, so it outlives a single form: maps a check list id to the LongDisplayName of the
        /// period last chosen for that list. ResetStoredPeriodItems empties it for all lists at
        /// once.
        /// </summary>
        private static Dictionary<Guid, string> storedPeriodItems = new Dictionary<Guid, string>();

        /// <summary>
        /// GetPLBase and GetPLCheckList hand out the same PL object; the override exposes it to
        /// FormSucBase.
        /// </summary>
        protected override PLBase GetPLBase()
        {
            return plCheckList;
        }
        public PLBase GetPLCheckList()
        {
            return plCheckList;
        }
        public BureauServer.BusinessObjects.CheckList GetSelected()
        {
            return plCheckList.Selected;
        }

        /// <summary>
        /// Not cached: each access reads CheckListSelection from the PL object. The PropertyChanged
        /// subscription made in the constructor stays on the instance that was current at that
        /// time.
        /// </summary>
        private CheckListSelection UserSelection
        {
            get
            {
                return plCheckList.CheckListSelection;
            }
        }

        protected SearchComboHelper searchComboHelper = new SearchComboHelper();

        /// <summary>
        /// Instance list used by HandleSelectedOtherPeriodInCombo and InsertNewPeriodInCombo; it
        /// starts with six entries and InsertNewPeriodInCombo adds a seventh, OtherSelected, before
        /// Other. The constructor binds ReadyLatestCombo to NoteUserControl.readyLatestTypes2, and
        /// this list is bound only after the Other dialog has run.
        /// </summary>
        public List<NoteUserControl.ComboReadyLatestEntry> readyLatestTypes = new List<NoteUserControl.ComboReadyLatestEntry>()
        {
            new NoteUserControl.ComboReadyLatestEntry(ReadyLatestEnum.None),
            new NoteUserControl.ComboReadyLatestEntry(ReadyLatestEnum.Today),
            new NoteUserControl.ComboReadyLatestEntry(ReadyLatestEnum.OneWeek),
            new NoteUserControl.ComboReadyLatestEntry(ReadyLatestEnum.TwoWeek),
            new NoteUserControl.ComboReadyLatestEntry(ReadyLatestEnum.OneMonth),
            new NoteUserControl.ComboReadyLatestEntry(ReadyLatestEnum.Other),
        };

        /// <summary>
        /// Builds the view, then, when the application is running normally, wires data contexts,
        /// the search combo and all filter combos. Both phases rethrow after Debug.ExceptionAlert,
        /// so a failure aborts construction.
        /// </summary>
        public CheckListFormSuc(CheckListMuc containerMuc, PLCheckList plCheckList) : base(db.LockType.GlobalReadLock)
        {
            int perfId = Trace.PerformanceTestStart("CheckListFormSuc()");

            // This call is required by the designer.
            int perfId2 = Trace.PerformanceTestStart("CheckListFormSuc() InitializeComponent()");
            try
            {
                this.InitializeComponent();
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
            // At design time or while help ids are generated only the visual tree is built; the
            // remaining setup reads App.CurrentSession.
            if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                return;

            try
            {
                // Add any initialization after the InitializeComponent() call.
                Trace.PerformanceTestStop(perfId2);

                plCheckList.IsCheckListEdit = false;

                this.plCheckList = plCheckList;
                _containerMuc = containerMuc;
                // The grid area binds to the PL object itself, while the DB field sub path
                // "Selected." and the CheckList table id are set for the base form's field
                // handling.
                SurroundingGrid.DataContext = plCheckList;
                DBFieldDataContextSubPath = "Selected.";
                DBFieldTableId = (short)db.Table.Id.CheckList;

                // The selection panel binds to CheckListSelection, the grid gets a back reference
                // to this form, and every selection property change is routed to
                // CheckListSelection_PropertyChanged, which refreshes the list unless the
                // selection is locked.
                Selection.DataContext = UserSelection;
                CheckListGrid.checkListFormSuc = this;
                UserSelection.PropertyChanged += new PropertyChangedEventHandler(CheckListSelection_PropertyChanged);

                // The search combo selects by CustomerId and shows number, name and organisation
                // number columns; its items are filled later from the grid rows in
                // HandlePLCheckList_PropertyChanged, and SetSearchComboItemAsSelectedRecord maps
                // its SelectedValue back to a grid row.
                searchComboHelper.SetUpSearchCombo(this, searchCombo, "CustomerId", 
                    new List<ListFieldEntry>()
                    {
                        new ListFieldEntry() { Hdr = "Kundnr", Fld = "CustomerNo" },
                        new ListFieldEntry() { Hdr = "Namn", Fld = "DisplayName" },
                        new ListFieldEntry() { Hdr = "Organisationsnr", Fld = "DisplayOrgNo" },
                    });
                searchCombo.ColumnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());
                // Column order stays as the grid builds it; users cannot drag columns around.
                CheckListGrid.CheckListDataGrid.CanUserReorderColumns = false;

                // Urvalsinställningar
                perfId2 = Trace.PerformanceTestStart("CheckListFormSuc() Urval");

                // InitProgramUser has to run before HandleProgramUserRole below, since the role
                // combo's enabled state depends on the program user chosen on the selection.
                InitProgramUser();

                ProgramUserRoleCombo.InitCombo(CustomerListSuc.programUserRole, "Text", "Code");

                // StatusCombo uses the shared NoteUserControl status list and is enabled only once
                // a column is chosen, see HandleColumnStatus.
                StatusCombo.ItemsSource = NoteUserControl.StatusTypes;
                StatusCombo.DisplayMemberPath = "Text";
                StatusCombo.SelectedValuePath = "Code";

                // Each filter combo shows Text and stores Code into the bound selection property;
                // the delivery, respite and submission lists keep their All entry at index 0.
                customerTypeCombo.InitCombo(CustomerListSuc.customerTypes, "Text", "Code");
                ReadyLatestCombo.InitCombo(NoteUserControl.readyLatestTypes2, "Text", "Code");
                TypeDeliveryCombo.InitCombo(deliveryTypes, "Text", "Code");
                IncomeTaxRespiteCombo.InitCombo(IncomeTaxRespiteTypes, "Text", "Code");
                SubmitIncomeTaxesCombo.InitCombo(SubmitIncomeTaxesTypes, "Text", "Code");

                // Date filter values live on the selection as ISO strings: picker changes go
                // through datePicker_SelectedDateChanged to PLRecalc, which writes them back, and
                // HandlePLCheckList_PropertyChanged parses them into the pickers again.
                this.datePickerUserFieldValueFrom.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(datePicker_SelectedDateChanged);
                this.datePickerUserFieldValueTo.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(datePicker_SelectedDateChanged);
                this.datePickerUserFieldValueFrom.DataContext = UserSelection;
                this.datePickerUserFieldValueTo.DataContext = UserSelection;

                // Fyll användarfältkombon med info
                List<ComboBoxEntryGeneric<Guid, string>> list = new List<ComboBoxEntryGeneric<Guid, string>>();
                // A placeholder entry comes first, then one entry per customer user field
                // definition in the handler's order, with the definition id as value.
                list.Add(new ComboBoxEntryGeneric<Guid, string>(Guid.Empty, "<Inget valt>"));
                foreach (UserFieldDefinition ufd in App.CurrentSession.CustomerUserFieldDefinitionHandler.UserFieldDefinitions)
                {
                    list.Add(new ComboBoxEntryGeneric<Guid, string>(ufd.UserFieldDefinitionId, ufd.Name));
                }
                UserFieldDefinitionIdCombo.ItemsSource = list;
                UserFieldDefinitionIdCombo.DisplayMemberPath = "Text";
                UserFieldDefinitionIdCombo.SelectedValuePath = "Id";

                // Initial enabled state of the role and status combos, then the expander header
                // and summary panel reflect the selection as loaded.
                HandleProgramUserRole();
                HandleColumnStatus();

                UpDateExpanderHeaderText();
                ShowSelectionText();

                Trace.PerformanceTestStop(perfId2);
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
            Trace.PerformanceTestStop(perfId);
        }

        /// <summary>
        /// Returns a one-entry list holding the current program user, or an empty list when the
        /// session has none; inserting at 0 into the new list is the same as adding.
        /// </summary>
        private static List<ComboBoxEntry> GetCurrentProgramUser()
        {
            List<Util.DataClasses.ComboBoxEntry> list = new List<Util.DataClasses.ComboBoxEntry>();
            ProgramUser pu = App.CurrentSession.ProgramUser;
            if (pu != null)
                list.Insert(0, new Util.DataClasses.ComboBoxEntry() { Id = pu.ProgramUserId, Text = pu.DisplayName });
            return list;
        }

        /// <summary>
        /// Fills the program user combo according to the current user's access rights. It sets the
        /// selection's update lock for the duration and restores the caller's value rather than
        /// clearing it, so a caller such as RefreshSuc that already holds the lock keeps it.
        /// </summary>
        private void InitProgramUser()
        {
            bool prev = UserSelection.LockSelectionUpdate;

            UserSelection.LockSelectionUpdate = true;

            ProgramUser.AccessRightsEnum ProgramUserAccessRights = ProgramUser.AccessRightsEnum.User; // Skapa en bokförings/redovisningskonsult som default, detta törs göras om ProgramUser är null
            if (App.CurrentSession.ProgramUser != null)
                ProgramUserAccessRights = (ProgramUser.AccessRightsEnum)App.CurrentSession.ProgramUser.AccessRights;
            // With User rights the selection is forced on and pinned to the current user: the
            // use/don't-use radio buttons are hidden, the combo lists only that user and is
            // disabled, and ProgramUserIsActiveSelection is false. Any other rights get the cached
            // list of all program users and an active selection.
            if (ProgramUserAccessRights.Equals(ProgramUser.AccessRightsEnum.User))
            {
                rbUseSelection.Visibility = Visibility.Collapsed;
                rbNotUseSelection.Visibility = Visibility.Collapsed;
                UserSelection.UseSelection = true;
                UserSelection.ListOfProgramUsers = GetCurrentProgramUser();
                ProgramUserCombo.IsEnabled = false;
                TxtProgramUserCombo.IsEnabled = false;
                UserSelection.ProgramUserIsActiveSelection = false;
                if (App.CurrentSession.ProgramUser != null)
                    UserSelection.ProgramUser = App.CurrentSession.ProgramUser.ProgramUserId;
            }
            else
            {
                UserSelection.ListOfProgramUsers = CustomerListSuc.GetCachedComboSelectionProgramUser();
                UserSelection.ProgramUserIsActiveSelection = true;
            }

            // Empty is not allowed, and the combo's items are the list just put on the selection,
            // so combo and selection offer the same choices.
            ProgramUserCombo.AllowEmpty = false;
            ProgramUserCombo.SetItemsSource(UserSelection.ListOfProgramUsers);
            ProgramUserCombo.DisplayMemberPath = "Text";
            ProgramUserCombo.SelectedValuePath = "Id";
         
            UserSelection.LockSelectionUpdate = prev;
        }

        /// <summary>
        /// The header text is built by CheckListSelection; it is called after each change that can
        /// alter the selection.
        /// </summary>
        private void UpDateExpanderHeaderText()
        {
            selectionExpander.Header = UserSelection.GetExpanderHeaderText();
        }

        /// <summary>
        /// Registers the goto-customer, active/inactive cell, delete-cell and Run commands, then
        /// syncs the selection text, pending events and the program user combo, and finally
        /// prepares the search combo with an empty text.
        /// </summary>
        private void CheckListFormSuc_Loaded(object sender, RoutedEventArgs e)
        {
            int perfId = Trace.PerformanceTestStart("CheckListFormSuc_Loaded()");

            if (!App.IsRunning)
                return;

            CommandBindings.Add(new CommandBinding(WPFUtil.Command.CustomCommands.GotoCustomer, ExecuteGotoCustomer, CanExecuteGotoCustomer));
            CommandBindings.Add(new CommandBinding(WPFUtil.Command.CustomCommands.SetCellActiveNotActive, ExecuteSetCellActiveNotActive, CanExecuteSetCellActiveNotActive));
            CommandBindings.Add(new CommandBinding(WPFUtil.Command.CustomCommands.CheckListDataGridDeleteCell, ExecuteCheckListDataGridDeleteCell, CanExecuteCheckListDataGridDeleteCell));
            CommandBindings.Add(new CommandBinding(CustomCommands.Run, HandleRunExecuted, HandleRunCanExecute));

            // Pending data-affected events are replayed only when a row is selected and this is
            // not the first Loaded.
            if (CheckListGrid.CheckListDataGrid.SelectedItem != null)
            {
                SelectionText.Content = GetSelectionText();
                if (isLoadedCalled)
                    HandlePendingDataAffectedEvents();
            }

            // When the combo shows no item but the selection still holds a program user id, both
            // are cleared so the filter does not apply a user that the combo cannot show.
            if (ProgramUserCombo.SelectedIndex == -1)
            {
                if (UserSelection.ProgramUser != null)
                {
                    UserSelection.ProgramUser = null;
                    ProgramUserCombo.SelectedValue = null;
                }
            }

            isLoadedCalled = true;

            // Column setup for the search combo uses the "CCD" key; its text is cleared on every
            // Loaded.
            searchCombo.ColumnUtil.Init(searchCombo, "CCD", null);
            searchCombo.ClearText();

            Trace.PerformanceTestStop(perfId);
        }

        /// <summary>
        /// Replays Customer events queued in pendingDataAffectedEvents, reloading the list at most
        /// once. handled starts true when App.SkipRefresh is false, and then no reload happens
        /// here; only with SkipRefresh set can a Customer event cause one. Online-sync events
        /// reload only when the selected list has no online activity column, any other Customer
        /// event reloads. The queue is cleared afterwards.
        /// </summary>
        private void HandlePendingDataAffectedEvents()
        {
            bool handled = false;
            if (!App.SkipRefresh)
                handled = true;

            if (pendingDataAffectedEvents != null)
            {
                foreach (DataAffectedEventArgs e in pendingDataAffectedEvents)
                {
                    if (e.AffectedDataType == typeof(Customer))
                    {
                        if (e is AppDataAffectedEventArgs && (e as AppDataAffectedEventArgs).DataAffectedBy == AppDataAffectedEventArgs.DataAffectedByEnum.OnlineSync)
                        {
                            // Find returns null when no column has IsOnlineActivity;
                            // plCheckList.Selected is dereferenced here, so a list must be
                            // selected.
                            if (plCheckList.Selected.CheckListColumns.Find(c => c.IsOnlineActivity) == null && !handled)
                            {
                                // A synthetic "Selected" change reuses the full rebuild path of
                                // periods, combos and grid.
                                HandlePLCheckList_PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                                handled = true;
                            }
                        }
                        else
                        {
                            if (!handled) // Don't need to refresh more than once
                            {
                                HandlePLCheckList_PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                                handled = true;
                            }
                        }
                    }
                }
                pendingDataAffectedEvents = null;
            }
        }

        /// <summary>
        /// Handles queued events after a sub dialog, acting only on the first CheckList event. If
        /// it names the shown list or carries no id, the list is rebuilt; otherwise the PL object's
        /// selection moves to the index found for that id. The queue is cleared afterwards.
        /// </summary>
        private void HandlePendingDataAffectedEventsFromSubDialog()
        {
            if (pendingDataAffectedEvents != null)
            {
                foreach (DataAffectedEventArgs e in pendingDataAffectedEvents)
                {
                    if (e.AffectedDataType == typeof(CheckList))
                    {
                        if (plCheckList.Selected != null && (e.AffectedDataId == null || plCheckList.Selected.CheckListId == e.AffectedDataId))
                            HandlePLCheckList_PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                        else
                            plCheckList.EntityListSelectedIndex = plCheckList.GetBOIndexFromUniqueId(e.AffectedDataId);
                        break;
                    }
                }
                pendingDataAffectedEvents = null;
            }
        }

        /// <summary>
        /// While this form's container is the current one, only CheckList events are acted on:
        /// PLRecalcableHelper.CheckQuerySaveDone is called and the selected list is refreshed if it
        /// has an online column; other event types are dropped. When the container is not current
        /// the base class gets the event. Exceptions are reported and not rethrown.
        /// </summary>
        protected override void Handle_DataAffectedEvent(object sender, DataAffectedEventArgs e)
        {
            try
            {
                if (_containerMuc == App.CurrentMuc)
                {
                    if (e is AppDataAffectedEventArgs && (e as AppDataAffectedEventArgs).AffectedDataType == typeof(CheckList))
                    {
                        PLRecalcableHelper.CheckQuerySaveDone();
                        if (plCheckList.Selected.ContainsOnlineColumn)
                            plCheckList.RefreshSelected();
                    }
                }
                else
                {
                    base.Handle_DataAffectedEvent(sender, e);
                }
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
            }
        }

        /// <summary>
        /// Items of the period control in use. SetPeriodComboContent replaces it with a new list
        /// before one Set* builder appends to it, so each rebuild yields new PeriodItem objects.
        /// </summary>
        List<PeriodItem> PeriodItems;
        /// <summary>
        /// Set by SetPeriodComboContent: true when an active accounting, salaries or VAT column
        /// chose the monthly periods; passed to LoadData.
        /// </summary>
        private bool _accountingPeriod;
        private bool _taxYearMission;
        /// <summary>
        /// The three mission flags are assigned only in SetAccountingPeriod and are passed to every
        /// CheckListGrid.LoadData call.
        /// </summary>
        private bool _accounting;
        private bool _salaries;
        private bool _vatAndEmploymentTaxes;

        /// <summary>
        /// Year-based periods for lists without tax, income-year or contract insurance columns.
        /// Each year from FromDate to ToDate adds a disabled "Bokslutsdatum" header, the full year
        /// and four parts: January to April, May-June, July-August and September-December. The
        /// Standard entry is placed after the current year's header and returned as the default;
        /// selection is left to RestoreSelectedPeriod.
        /// </summary>
        private PeriodItem SetAccountingYearPeriod(DateTime FromDate, DateTime ToDate)
        {
            periodComboBox.Visibility = Visibility.Visible;
            PeriodItem currentAccountingPeriod = null;
            PeriodItem pItem = new PeriodItem();
            pItem = new PeriodItem();
            // Standard spans the first day of the month seven months back to the last day of the
            // month four months ahead, twelve months in all; today in mid-March gives the first of
            // August last year to the end of July this year.
            pItem.Date = DateTime.Today.AddMonths(-7);
            pItem.Date = new DateTime(pItem.Date.Year, pItem.Date.Month, 1);
            pItem.ToDate = DateTime.Today.AddMonths(5);
            pItem.ToDate = new DateTime(pItem.ToDate.Year, pItem.ToDate.Month, 1);
            pItem.ToDate = pItem.ToDate.AddDays(-1);
            pItem.DisplayName = "Standard (" + pItem.Date.ToShortDateString() + " - " + pItem.ToDate.ToShortDateString() + ")";
            pItem.LongDisplayName = "Standard (" + pItem.Date.ToShortDateString() + " - " + pItem.ToDate.ToShortDateString() + ")";
            currentAccountingPeriod = pItem;

            // DateExist is not changed in the loop and each fromDate year is above it, so every
            // year gets a header.
            int DateExist = FromDate.Year - 1;

            // fromDate is January 1 of each year, because SetYearPeriod passes January 1 and the
            // loop steps by whole years; the December 1 bound keeps the last year in.
            for (DateTime fromDate = FromDate; fromDate <= ToDate; fromDate = fromDate.AddYears(1))
            {
                if (fromDate.Year > DateExist)
                {
                    pItem = new PeriodItem();
                    pItem.Date = fromDate;
                    pItem.ToDate = fromDate;
                    pItem.DisplayName = "Bokslutsdatum " + fromDate.Year.ToString();
                    pItem.IsEnabled = false;
                    PeriodItems.Add(pItem);
                    // Standard follows the current year's header, so it sits among that year's
                    // entries.
                    if (fromDate.Year == DateTime.Today.Year)
                    {
                        PeriodItems.Add(currentAccountingPeriod);
                    }
                }
                pItem = new PeriodItem();
                pItem.Date = fromDate;
                pItem.ToDate = new DateTime(fromDate.Year, 12, 31);
                pItem.DisplayName = "Helår";
                pItem.LongDisplayName = "Helår " + fromDate.Year.ToString();
                PeriodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = fromDate;
                pItem.ToDate = new DateTime(fromDate.Year, 04, 30);
                // Month names come from the current culture's "MMMM" format with the first letter
                // raised; the long name adds the year so it stays distinct across years for
                // RestoreSelectedPeriod.
                pItem.DisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst();
                pItem.LongDisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst() + " " + fromDate.Year.ToString();
                PeriodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 05, 01);
                pItem.ToDate = new DateTime(fromDate.Year, 06, 30);
                pItem.DisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst();
                pItem.LongDisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst() + " " + fromDate.Year.ToString();
                PeriodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 07, 01);
                pItem.ToDate = new DateTime(fromDate.Year, 08, 31);
                pItem.DisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst();
                pItem.LongDisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst() + " " + fromDate.Year.ToString();
                PeriodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 09, 01);
                pItem.ToDate = new DateTime(fromDate.Year, 12, 31);
                pItem.DisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst();
                pItem.LongDisplayName = pItem.Date.ToString("MMMM").UppercaseFirst() + "-" + pItem.ToDate.ToString("MMMM").UppercaseFirst() + " " + fromDate.Year.ToString();
                PeriodItems.Add(pItem);
            }
            periodComboBox.ItemsSource = PeriodItems;
            periodComboBox.DisplayMemberPath = "DisplayName";
            periodComboBox.SelectedValuePath = "Period";
            return currentAccountingPeriod;
        }

        /// <summary>
        /// Income-year periods: each loop year Y adds one whole-year item for Y-1, labelled with
        /// Y-1. The default is last year's income year before October and this year's from October
        /// on: in June the loop year equal to today's year, labelling last year, is chosen, in
        /// November the next loop year, labelling this year. SetYearPeriod stretches ToDate at
        /// least two years ahead, so that item exists.
        /// </summary>
        private PeriodItem SetIncomeYearPeriod(DateTime FromDate, DateTime ToDate)
        {
            periodComboBox.Visibility = Visibility.Visible;
            PeriodItem currentAccountingPeriod = null;
            PeriodItem pItem = new PeriodItem();

            for (DateTime fromDate = FromDate; fromDate <= ToDate; fromDate = fromDate.AddYears(1))
            {
                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year -1, 01, 01); //Begin datum för året som kommer i inkomstår
                pItem.ToDate = new DateTime(fromDate.Year - 1, 12, 31);//Slut datum för året som kommer i inkomstår
                pItem.DisplayName = "Inkomstår: " + fromDate.AddYears(-1).ToString("yyyy");
                pItem.DisplayName2 = "#"; 
                pItem.LongDisplayName = "Inkomstår: " + fromDate.AddYears(-1).ToString("yyyy");
                pItem.LongDisplayName2 = "##"; 
                PeriodItems.Add(pItem);
                if (fromDate.Year == DateTime.Today.Year)
                {
                    if (DateTime.Today.Month < 10)
                    {
                        currentAccountingPeriod = pItem;
                    }
                }
                if (fromDate.Year == DateTime.Today.Year + 1)
                {
                    if (DateTime.Today.Month >= 10)
                    {
                        currentAccountingPeriod = pItem;
                    }
                }
            }
            periodComboBox.ItemsSource = PeriodItems;
            periodComboBox.DisplayMemberPath = "DisplayName";
            periodComboBox.SelectedValuePath = "Period";
            // This selection is provisional; RestoreSelectedPeriod later applies a stored choice
            // or this default.
            periodComboBox.SelectedValue = currentAccountingPeriod;
            return currentAccountingPeriod;
        }

        /// <summary>
        /// Shows the plain combo and delegates to the shared static builder with this form's combo
        /// and list.
        /// </summary>
        private PeriodItem SetIncomeTaxPeriod(DateTime FromDate, DateTime ToDate)
        {
            periodComboBox.Visibility = Visibility.Visible;
            return SetIncomeTaxPeriodCommon(ref periodComboBox, ref PeriodItems, FromDate, ToDate);
        }

        /// <summary>
        /// Tax periods, public and static, taking the combo and list as parameters. The Standard
        /// entry covers the twelve months ending with the current month; each year then gets a
        /// disabled header, the full year, company-only parts P1 to P4 and a natural-person-only
        /// December entry, with Standard inserted after one year's header. ItemsSource and
        /// SelectedValue are set here.
        /// </summary>
        public static PeriodItem SetIncomeTaxPeriodCommon(ref ComboBox periodComboBox, ref List<PeriodItem> periodItems, DateTime FromDate, DateTime ToDate)
        {
            PeriodItem currentAccountingPeriod = null;
            PeriodItem pItem = new PeriodItem();
            // Date becomes the first of next month, ToDate the day before it, then Date moves back
            // a year: in March this gives the first of April last year to the end of March this
            // year.
            pItem.Date = DateTime.Today.AddMonths(1);
            pItem.Date = new DateTime(pItem.Date.Year, pItem.Date.Month, 1);
            pItem.ToDate = new DateTime(pItem.Date.Year, pItem.Date.Month, 1).AddDays(-1);
            pItem.Date = pItem.Date.AddYears(-1);
            pItem.DisplayName = "Standard (" + pItem.Date.ToShortDateString() + " - " + pItem.ToDate.ToShortDateString() + ")";
            pItem.LongDisplayName = pItem.DisplayName;
            currentAccountingPeriod = pItem;

            // Standard goes under the header of the year it starts in, or of the next year when it
            // starts in September or later; a November run starts on December 1 last year, so it
            // is placed under this year.
            int DateExist = pItem.Date.Year;
            if (pItem.Date.Month >= 9)
                DateExist++;

            for (DateTime fromDate = FromDate; fromDate <= ToDate; fromDate = fromDate.AddYears(1))
            {
                pItem = new PeriodItem();
                pItem.Date = fromDate;
                pItem.ToDate = fromDate;
                pItem.DisplayName = "Bokslutsdatum " + fromDate.Year.ToString();
                pItem.IsEnabled = false;
                periodItems.Add(pItem);
                if (fromDate.Year == DateExist)
                {
                    periodItems.Add(currentAccountingPeriod);
                }

                // The year items set January 1 explicitly, so they do not depend on fromDate's day
                // or month.
                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 1, 1);
                pItem.ToDate = new DateTime(fromDate.Year, 12, 31);
                pItem.DisplayName = "Helår " + fromDate.Year.ToString();
                pItem.DisplayName2 = "#";
                pItem.LongDisplayName = pItem.DisplayName;
                pItem.LongDisplayName2 = "##"; // Random tal, ska aldrig visas.
                periodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 1, 1);
                pItem.ToDate = new DateTime(fromDate.Year, 04, 30);
                pItem.DisplayName = fromDate.Year.ToString() + " P1";
                // P1 to P4 restrict LoadData to company customers.
                pItem.OnlyCompanyCustomers = true;
                pItem.DisplayName2 = "#";
                pItem.LongDisplayName = pItem.DisplayName;
                pItem.LongDisplayName2 = "##";
                pItem.OnlyCompanyCustomers = true;
                periodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 05, 01);
                pItem.ToDate = new DateTime(fromDate.Year, 06, 30);
                pItem.DisplayName = fromDate.Year.ToString() + " P2";
                pItem.OnlyCompanyCustomers = true;
                pItem.DisplayName2 = "#";
                pItem.LongDisplayName = pItem.DisplayName;
                pItem.LongDisplayName2 = "##";
                periodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 07, 01);
                pItem.ToDate = new DateTime(fromDate.Year, 08, 31);
                pItem.DisplayName = fromDate.Year.ToString() + " P3";
                pItem.OnlyCompanyCustomers = true;
                pItem.DisplayName2 = "#";
                pItem.LongDisplayName = pItem.DisplayName;
                pItem.LongDisplayName2 = "##";
                periodItems.Add(pItem);

                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 09, 01);
                pItem.ToDate = new DateTime(fromDate.Year, 12, 31);
                pItem.DisplayName = fromDate.Year.ToString() + " P4";
                pItem.OnlyCompanyCustomers = true;
                pItem.DisplayName2 = "#";
                pItem.LongDisplayName = pItem.DisplayName;
                pItem.LongDisplayName2 = "##";
                periodItems.Add(pItem);

                // December-only entry for natural persons, taking the P4 label with INK1 appended.
                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 12, 01);
                pItem.ToDate = new DateTime(fromDate.Year, 12, 31);
                pItem.DisplayName = fromDate.Year.ToString() + " P4 INK1";
                pItem.OnlyNaturalPersonCustomers = true;
                pItem.DisplayName2 = "#";
                pItem.LongDisplayName = pItem.DisplayName;
                pItem.LongDisplayName2 = "##";
                periodItems.Add(pItem);
            }
            periodComboBox.ItemsSource = periodItems;
            periodComboBox.DisplayMemberPath = "DisplayName";
            periodComboBox.SelectedValuePath = "Period";
            periodComboBox.SelectedValue = currentAccountingPeriod;
            return currentAccountingPeriod;
        }

        /// <summary>
        /// One item per calendar year, defaulting to the current year; chosen when a contract
        /// insurance column exists and no tax or income-year column does.
        /// </summary>
        private PeriodItem SetCalendarYearPeriod(DateTime FromDate, DateTime ToDate)
        {
            periodComboBox.Visibility = Visibility.Visible;
            PeriodItem currentAccountingPeriod = null;
            PeriodItem pItem = new PeriodItem();
            for (DateTime fromDate = FromDate; fromDate <= ToDate; fromDate = fromDate.AddYears(1))
            {
                pItem = new PeriodItem();
                pItem.Date = new DateTime(fromDate.Year, 1, 1);
                pItem.ToDate = new DateTime(fromDate.Year, 12, 31);
                pItem.DisplayName = fromDate.Year.ToString();
                pItem.DisplayName2 = "#";
                pItem.LongDisplayName = pItem.DisplayName;
                pItem.LongDisplayName2 = "##";

                PeriodItems.Add(pItem);
                if (fromDate.Year == DateTime.Today.Year)
                {
                    currentAccountingPeriod = pItem;
                }
            }
            periodComboBox.ItemsSource = PeriodItems;
            periodComboBox.DisplayMemberPath = "DisplayName";
            periodComboBox.SelectedValuePath = "Period";
            return currentAccountingPeriod;
        }

        /// <summary>
        /// Picks the year-based builder from any column of the selected list, active or not: an
        /// income tax column wins, then the income-year statements, then contract insurance,
        /// otherwise accounting years. The range is the server's registered years plus one, widened
        /// to at least two years either side of today; with current year C and a reported minimum
        /// of C-5 the list starts at C-4, while a reported C becomes C+1 and is pulled down to C-2.
        /// </summary>
        private PeriodItem SetYearPeriod()
        {
            // Calculate from date and to date range.
            int MinYearRegistered = App.BureauServerAPI.CheckPoints.GetMinYearRegisteredForYearPeriod() + 1;
            int MaxYearRegistered = App.BureauServerAPI.CheckPoints.GetMaxYearRegisteredForYearPeriod() + 1;
            if (MinYearRegistered > DateTime.Today.Year - 2)
                MinYearRegistered = DateTime.Today.Year - 2;
            if (MaxYearRegistered < DateTime.Today.Year + 2)
                MaxYearRegistered = DateTime.Today.Year + 2;

            DateTime dtFrom = new DateTime(MinYearRegistered, 1, 1);
            // December 1 of the last year, so yearly steps from January 1 still include that year.
            DateTime dtTo = new DateTime(MaxYearRegistered, 12, 1);

            bool tax = plCheckList.Selected.CheckListColumns.Exists(f => f.MissionCode == MissionEnum.IncomeTaxes);
            // IncomeTaxes also counts here, but that case is already taken by the tax branch.
            bool incomeyear = plCheckList.Selected.CheckListColumns.Exists(f => f.MissionCode == MissionEnum.StatementOfIncome || f.MissionCode == MissionEnum.StatementOfRevenue || f.MissionCode == MissionEnum.StatementOfInterest || f.MissionCode == MissionEnum.DividendLimitSmallCompany || f.MissionCode == MissionEnum.IncomeTaxes);
            bool calendaryear = plCheckList.Selected.CheckListColumns.Exists(f => f.MissionCode == MissionEnum.ContractInsurance);

            if (tax)
            {
                return SetIncomeTaxPeriod(dtFrom, dtTo);
            }
            else if (incomeyear)
            {
                return SetIncomeYearPeriod(dtFrom, dtTo);
            }
            else if (calendaryear)
            {
                return SetCalendarYearPeriod(dtFrom, dtTo);
            }
            return SetAccountingYearPeriod(dtFrom, dtTo);
        }

        /// <summary>
        /// Monthly periods for accounting, salaries and VAT and employment taxes. The three flags
        /// come from all columns; when at least two are set a multi-column combo dialog is filled,
        /// otherwise the plain combo with year headers. Returns the item for the current month, or
        /// null when none matches.
        /// </summary>
        private PeriodItem SetAccountingPeriod()
        {
            PeriodItem currentAccountingPeriod = null;

            _accounting = plCheckList.Selected.CheckListColumns.Exists(f => f.MissionCode == MissionEnum.Accounting);
            _salaries = plCheckList.Selected.CheckListColumns.Exists(f => f.MissionCode == MissionEnum.Salaries);
            _vatAndEmploymentTaxes = plCheckList.Selected.CheckListColumns.Exists(f => f.MissionCode == MissionEnum.VATAndEmploymentTaxes);

            // Unlike SetYearPeriod, the registered years are used without adding one, then widened
            // to at least two years around today.
            int MinYearRegistered = App.BureauServerAPI.CheckPoints.GetMinYearRegisteredForAccountingPeriod();
            int MaxYearRegistered = App.BureauServerAPI.CheckPoints.GetMaxYearRegisteredForAccountingPeriod();
            if (MinYearRegistered > DateTime.Today.Year - 2)
                MinYearRegistered = DateTime.Today.Year - 2;
            if (MaxYearRegistered < DateTime.Today.Year + 2)
                MaxYearRegistered = DateTime.Today.Year + 2;

            DateTime from = new DateTime(MinYearRegistered, 1, 1);
            DateTime to = new DateTime(MaxYearRegistered, 12, 1);
            // Accounting items are named one month before their date, so starting in February
            // makes the first label January of the first year.
            if (_accounting) // Det är överkurs att ha med årsskiftesmånaden högre upp på redovisning
                from = from.AddMonths(1);

            // DateExist is the last year that got a header in the single-mission path; starting
            // one below the first year forces a header before the first month.
            int DateExist = from.Year - 1;

            // The year header names the mission only when exactly one of the three monthly
            // missions is present; with a mix it stays MissionEnum.NotUsed.
            MissionEnum withinHeaderMissionCode = MissionEnum.NotUsed;
            if (_accounting && !_salaries && !_vatAndEmploymentTaxes)
                withinHeaderMissionCode = MissionEnum.Accounting;
            else if (_salaries && !_accounting && !_vatAndEmploymentTaxes)
                withinHeaderMissionCode = MissionEnum.Salaries;
            else if (_vatAndEmploymentTaxes && !_accounting && !_salaries)
                withinHeaderMissionCode = MissionEnum.VATAndEmploymentTaxes;

            // True when at least two of the three flags are set, since each clause fails only when
            // both of its flags are false: accounting with VAT passes, accounting alone does not.
            if ((_accounting || _salaries) && (_accounting || _vatAndEmploymentTaxes) && (_salaries || _vatAndEmploymentTaxes))
            {
                periodComboDialog.Visibility = Visibility.Visible;
                PeriodItem pItem = new PeriodItem();
                bool first = true;
                List<ListFieldEntry> dataGridFieldList = new List<ListFieldEntry>();
                // Each item starts at its month with ToDate two months later; the accounting
                // column names the previous month and the salary column the item's own month, so a
                // March item reads February under Redovisning and March under Lön. VAT adds no
                // column of its own here.
                for (DateTime fromDate = from; fromDate <= to; fromDate = fromDate.AddMonths(1))
                {
                    pItem = new PeriodItem();
                    pItem.Date = fromDate;
                    pItem.ToDate = fromDate.AddMonths(2);

                    if (_accounting)
                    {
                        pItem.DisplayName = fromDate.AddMonths(-1).ToString("MMMM").UppercaseFirst() + "-" + fromDate.AddMonths(-1).ToString("yy");
                        pItem.LongDisplayName = "Redovisning: " + fromDate.AddMonths(-1).ToString("MMMM").UppercaseFirst() + "-" + fromDate.AddMonths(-1).ToString("yy") + " ";
                        // The column list is built from the first item only, one entry per shown
                        // mission.
                        if (first)
                            dataGridFieldList.Add(new ListFieldEntry() { Hdr = "Redovisning", Fld = "DisplayName" });
                    }
                    if (_salaries)
                    {
                        pItem.DisplayName2 = fromDate.ToString("MMMM").UppercaseFirst() + "-" + fromDate.ToString("yy");
                        pItem.LongDisplayName2 = "Lön: " + fromDate.ToString("MMMM").UppercaseFirst() + "-" + fromDate.ToString("yy") + " ";
                        if (first)
                            dataGridFieldList.Add(new ListFieldEntry() { Hdr = "Lön", Fld = "DisplayName2" });
                    }
                    PeriodItems.Add(pItem);

                    // In this path the default is the item dated in today's month, with no
                    // accounting shift.
                    if (fromDate.Year == DateTime.Today.Year)
                    {
                        if (DateTime.Today.Month == fromDate.Month)
                        {
                            currentAccountingPeriod = pItem;
                        }
                    }
                    first = false;
                }
                // The dialog uses LongDisplayName as text and the item itself as value; returning
                // here leaves periodComboBox hidden, so GetPeriodComboBox picks the dialog.
                periodComboDialog.InitCombo(PeriodItems, "LongDisplayName", "Period", dataGridFieldList);
                return currentAccountingPeriod;
            }

            // Single-mission path: a plain combo of month names grouped under year headers; at
            // most one flag is set here, so the header names that mission.
            periodComboBox.Visibility = Visibility.Visible;

            // Make  acounting month the current month
            DateTime currentDate = DateTime.Today;
            if (_accounting)
                currentDate = currentDate.AddMonths(-1);

            // conditionDate is the month an entry is named after, one month before fromDate for
            // accounting. With accounting and a first fromDate of February in year M,
            // conditionDate is January M, which exceeds DateExist M-1, so the header for M comes
            // first and the entry dated February is labelled January.
            for (DateTime fromDate = from; fromDate <= to; fromDate = fromDate.AddMonths(1))
            {
                DateTime conditionDate = fromDate;
                if (_accounting)
                    conditionDate = fromDate.AddMonths(-1);

                PeriodItem pItem = new PeriodItem();
                // A header is inserted when the labelled month enters a new year, and DateExist
                // then moves up by one, matching the single-year step of consecutive months.
                if (conditionDate.Year > DateExist)
                {
                    pItem.Date = fromDate;
                    pItem.ToDate = fromDate;
                    pItem.DisplayName = Mission.GetDisplayName(withinHeaderMissionCode) + " " + conditionDate.Year.ToString();
                    pItem.IsEnabled = false;
                    PeriodItems.Add(pItem);
                    pItem = new PeriodItem();
                    DateExist++;
                }
                pItem.Date = fromDate;
                pItem.ToDate = fromDate;
                pItem.DisplayName = conditionDate.ToString("MMMM").UppercaseFirst();
                // VAT entries read as a due month in lower case, others as a capitalised month;
                // both add the year, keeping long names unique for RestoreSelectedPeriod.
                if (_vatAndEmploymentTaxes)
                    pItem.LongDisplayName = "Förfaller " + conditionDate.ToString("MMMM").ToLower() + " " + conditionDate.Year.ToString();
                else
                    pItem.LongDisplayName = conditionDate.ToString("MMMM").UppercaseFirst() + " " + conditionDate.Year.ToString();
                PeriodItems.Add(pItem);

                // currentDate was moved back one month for accounting, so there the previous month
                // is preselected.
                if (conditionDate.Year == currentDate.Year && conditionDate.Month == currentDate.Month)
                {
                    currentAccountingPeriod = pItem;
                }
            }
            periodComboBox.ItemsSource = PeriodItems;
            periodComboBox.DisplayMemberPath = "DisplayName";
            periodComboBox.SelectedValuePath = "Period";
            return currentAccountingPeriod;
        }

        /// <summary>
        /// SetPeriodComboContent hides both controls and each builder makes one of them visible;
        /// the dialog is returned when it is the visible one.
        /// </summary>
        private ComboBox GetPeriodComboBox()
        {
            if (periodComboDialog.Visibility == Visibility.Visible)
                return periodComboDialog;
            return periodComboBox;
        }

        /// <summary>
        /// Text of the period control in use: the dialog's text box or the combo text.
        /// </summary>
        public string GetPeriodComboBoxText()
        {
            if (periodComboDialog.Visibility == Visibility.Visible)
                return periodComboDialog.TextBoxText;
            return periodComboBox.Text;
        }

        /// <summary>
        /// Rebuilds the period choices for the selected check list. Both controls are hidden first
        /// so that the builder that runs decides which one shows. Monthly periods are used when any
        /// active column belongs to accounting, salaries or VAT, year periods otherwise; the
        /// outcome goes to _accountingPeriod for LoadData, and RestoreSelectedPeriod then selects
        /// the remembered or default item.
        /// </summary>
        private void SetPeriodComboContent()
        {
            PeriodItem currentPeriodItem = null;
            periodComboDialog.Visibility = Visibility.Collapsed;
            periodComboBox.Visibility = Visibility.Collapsed;
            bool accounting = false;
            bool incomeTax = false;

            foreach (CheckListColumn cl in plCheckList.Selected.CheckListColumns)
            {
                if (cl.IsActivity && Mission.IsAccountingSalariesOrVATAndET(cl.MissionCode))
                {
                    accounting = true;
                    break;
                }
            }

            PeriodItems = new List<PeriodItem>();
            if (accounting)
            {
                currentPeriodItem = SetAccountingPeriod();
            }
            else
            {
                currentPeriodItem = SetYearPeriod();
            }
            _accountingPeriod = accounting;
            _taxYearMission = incomeTax;
            ComboBox comboBox = GetPeriodComboBox();
            RestoreSelectedPeriod(currentPeriodItem);
        }

        /// <summary>
        /// False without a selected list; otherwise CheckListColumn decides from the columns.
        /// </summary>
        private bool HasReadyLastestCol()
        {
            if (plCheckList.Selected == null)
                return false;
            return CheckListColumn.HasReadyLastestCol(plCheckList.Selected.CheckListColumns);
        }

        /// <summary>
        /// True when any column has the mission; with no match the projection is empty and
        /// FirstOrDefault yields false.
        /// </summary>
        private bool HasMission(MissionEnum mission)
        {
            if (plCheckList.Selected == null)
                return false;
            return plCheckList.Selected.CheckListColumns.Where(c => c.MissionCode == mission).Select(c => true).FirstOrDefault();
        }

        /// <summary>
        /// Entries for the column filter: each status activity column as "&lt;mission&gt;
        /// &lt;column&gt;" with its ActivityId as value, after an "&lt;Alla&gt;" entry whose Id is
        /// null. As a side effect the same columns are stored on the selection, or null if that
        /// throws.
        /// </summary>
        public List<ComboBoxEntry> GetComboSelectionColumn()
        {
            if (plCheckList.Selected == null)
                return new List<ComboBoxEntry>();

            List<ComboBoxEntry> list = plCheckList.Selected.CheckListColumns.Where(c => c.IsStatusActivity).Select(c => new ComboBoxEntry() { Id = c.ActivityId, Text = c.MissionName + " " + c.DisplayName }).ToList();
            list.Insert(0, new ComboBoxEntry() { Id = null, Text = "<Alla>" });

            try
            {
                UserSelection.CheckListColumns = plCheckList.Selected.CheckListColumns.Where(c => c.IsStatusActivity).ToList();
            }
            catch (Exception)
            {
                UserSelection.CheckListColumns = null;
            }

            return list;
        }

        /// <summary>
        /// Entries for the mission filter, led by "&lt;Alla&gt;" with MissionEnum.NotUsed. Only
        /// consecutive repeats are collapsed, so a mission appears once as long as its mission
        /// columns are adjacent in CheckListColumns.
        /// </summary>
        public List<ComboBoxEntry> GetComboSelectionMission()
        {
            if (plCheckList.Selected == null)
                return new List<ComboBoxEntry>();

            MissionEnum mission = MissionEnum.NotUsed;
            List<ComboBoxEntry> list = new List<ComboBoxEntry>();
            foreach (CheckListColumn c in plCheckList.Selected.CheckListColumns)
            {
                if (c.IsMissionColumn && c.MissionCode != mission)
                {
                    list.Add(new ComboBoxEntry() { Id = c.MissionCode, Text = c.MissionName });
                    mission = c.MissionCode;
                }
            }
            list.Insert(0, new ComboBoxEntry() { Id = MissionEnum.NotUsed, Text = "<Alla>" });

            return list;
        }

        /// <summary>
        /// Rebuilds the mission choices while keeping the earlier choice when it still exists. With
        /// only "&lt;Alla&gt;" that entry is selected and the combo disabled; with one mission that
        /// mission is forced; otherwise a mission that has disappeared falls back to "&lt;Alla&gt;"
        /// and MissionEnum.NotUsed.
        /// </summary>
        private void UpdateCombosMission()
        {
            // The caller's lock state is kept for the finally block, and all combo changes below
            // run locked.
            bool prev = UserSelection.LockSelectionUpdate;
            try
            {
                UserSelection.LockSelectionUpdate = true;
                MissionEnum prevMissionCode = UserSelection.MissionCode;
                List<ComboBoxEntry> comboSelectionMission = GetComboSelectionMission();
                missionCodeCombo.ItemsSource = comboSelectionMission;
                missionCodeCombo.DisplayMemberPath = "Text";
                missionCodeCombo.SelectedValuePath = "Id";

                // count includes "<Alla>": 1 means no mission, 2 exactly one, 3 or more a real
                // choice, and only then is the combo enabled.
                int count = comboSelectionMission.Count();
                missionCodeCombo.IsEnabled = count >= 3;

                if (count == 1)
                {
                    missionCodeCombo.SelectedIndex = 0;
                    missionCodeCombo.IsEnabled = false;
                    return;
                }
                else if (count == 2)
                {
                    missionCodeCombo.SelectedIndex = 1;
                    return;
                }
                else if (prevMissionCode == MissionEnum.NotUsed)
                {
                    missionCodeCombo.SelectedIndex = 0;
                    return;
                }

                int i = 0;
                bool found = false;
                // Looks for the earlier mission among the rebuilt entries by casting each boxed Id
                // back to MissionEnum.
                foreach (ComboBoxEntry cbe in comboSelectionMission)
                {
                    if (cbe.Id != null && (MissionEnum)cbe.Id == prevMissionCode)
                    {
                        missionCodeCombo.SelectedIndex = i;
                        found = true;
                    }
                    i++;
                }
                if (!found)
                {
                    UserSelection.MissionCode = MissionEnum.NotUsed;
                    missionCodeCombo.SelectedIndex = 0;
                }
            }
            finally
            {
                UserSelection.LockSelectionUpdate = prev;
            }
        }

        /// <summary>
        /// Rebuilds the column filter and keeps the earlier column when it is still among the
        /// status activity columns. With no earlier column "&lt;Alla&gt;" is chosen; when it has
        /// gone, the filter is cleared to null, "&lt;Alla&gt;" is selected and HandleColumnStatus
        /// disables the status combo.
        /// </summary>
        private void UpdateCombosColumn()
        {
            bool prev = UserSelection.LockSelectionUpdate;
            try
            {
                UserSelection.LockSelectionUpdate = true;
                Guid? prevColumn = UserSelection.Column;

                List<ComboBoxEntry> comboSelectionColumn = GetComboSelectionColumn();
                ColumnCombo.ItemsSource = comboSelectionColumn;
                ColumnCombo.DisplayMemberPath = "Text";
                ColumnCombo.SelectedValuePath = "Id";

                if (prevColumn == null)
                {
                    ColumnCombo.SelectedIndex = 0;
                    return;
                }

                int i = 0;
                bool found = false;
                foreach (ComboBoxEntry cbe in comboSelectionColumn)
                {
                    if (cbe.Id != null && (Guid?)cbe.Id == prevColumn)
                    {
                        ColumnCombo.SelectedIndex = i;
                        found = true;
                    }
                    i++;
                }
                if (!found)
                {
                    UserSelection.Column = null;
                    ColumnCombo.SelectedIndex = 0;
                    HandleColumnStatus();
                }
            }
            finally
            {
                UserSelection.LockSelectionUpdate = prev;
            }
        }

        /// <summary>
        /// Enables each filter only when the selected list has something to filter on: ready-latest
        /// with a ready-latest column, delivery type with a VAT and employment taxes mission,
        /// respite and submission with an income tax mission. The delivery, respite and submission
        /// filters are reset to index 0, their All entry, before being disabled.
        /// </summary>
        private void UpdateCombos()
        {
            int perfId = Trace.PerformanceTestStart("CheckListFormSuc.UpdateCombos()");

            bool hasReadyLastestCol = HasReadyLastestCol();
            ReadyLatestCombo.IsEnabled = hasReadyLastestCol;
            ReadyLatestName.IsEnabled = hasReadyLastestCol;

            UpdateCombosMission();
            UpdateCombosColumn();

            bool hasHandInTax = HasMission(MissionEnum.VATAndEmploymentTaxes);
            if (!hasHandInTax)
                TypeDeliveryCombo.SelectedIndex = 0;
            TypeDeliveryCombo.IsEnabled = hasHandInTax;
            TypeDeliveryText.IsEnabled = hasHandInTax;

            bool hasIncomeTax = HasMission(MissionEnum.IncomeTaxes);
            if (!hasIncomeTax)
            {
                IncomeTaxRespiteCombo.SelectedIndex = 0;
                SubmitIncomeTaxesCombo.SelectedIndex = 0;
            }
            IncomeTaxRespiteCombo.IsEnabled = hasIncomeTax;
            IncomeTaxRespiteText.IsEnabled = hasIncomeTax;
            SubmitIncomeTaxesCombo.IsEnabled = hasIncomeTax;
            SubmitIncomeTaxesText.IsEnabled = hasIncomeTax;
            Trace.PerformanceTestStop(perfId);

            HandleProgramUserRole();
            HandleColumnStatus();
        }

        /// <summary>
        /// Re-entrancy guard for HandlePLCheckList_PropertyChanged: while a rebuild runs, nested
        /// calls return at once.
        /// </summary>
        bool _stopRecRefresh = false;
        /// <summary>
        /// Set while SetPeriodComboContent fills and selects the period control, so
        /// PeriodComboBox_SelectionChanged does not load the grid; the rebuild loads it once
        /// itself.
        /// </summary>
        bool _stopRecRefreshFromPeriodCombo = false;
        /// <summary>
        /// Acts only on "Selected"; other property names just pass through the trace. With a list
        /// and a selected period it refreshes mission choices, display mode, grid data, filter
        /// combos, summary texts and date pickers in that order; without a list or a period the
        /// grid is reset. The search combo is then refilled from the grid rows and the combo
        /// dialogs are set up again.
        /// </summary>
        public void HandlePLCheckList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_stopRecRefresh)
                return;

            int perfId = Trace.PerformanceTestStart("CheckListFormSuc.Refresh() " + e.PropertyName);

            _stopRecRefresh = true;
            if (e.PropertyName == "Selected")
            {
                // Error marks from the previous list are cleared before the display-mode
                // notifications and the reload.
                UnmarkErrorsAndWarnings(this);
                this.OnPropertyChanged("IsDisplayModeStandard");
                this.OnPropertyChanged("IsDisplayModeShort");
                this.OnPropertyChanged("Selected.IsDisplayModeStandard");
                this.OnPropertyChanged("Selected.IsDisplayModeShort");
                
                if (plCheckList.Selected != null)
                {
                    _stopRecRefreshFromPeriodCombo = true;
                    SetPeriodComboContent();
                    _stopRecRefreshFromPeriodCombo = false;
                    PeriodItem prevpItem = (PeriodItem)GetPeriodComboBox().SelectedValue;
                    if (prevpItem != null)
                    {
                        // Mission choices are updated before LoadData so that a mission the new
                        // list lacks is reset to NotUsed on the selection LoadData receives;
                        // UpdateCombos repeats it afterwards with the other filters.
                        UpdateCombosMission();
                        CheckListGridUserControl.LoadShowMode(plCheckList.Selected);
                        CheckListGrid.LoadData(plCheckList.Selected, _accountingPeriod, _accounting, _salaries, _vatAndEmploymentTaxes, prevpItem.OnlyNaturalPersonCustomers, prevpItem.OnlyCompanyCustomers, prevpItem.Date, prevpItem.ToDate, UserSelection);
                        UpdateCombos();
                        SelectionText.Content = GetSelectionText();
                        ShowSelectionText();
                        UpDateExpanderHeaderText();

                        // The pickers are refilled from the selection's stored strings; dt is
                        // reset before each parse so the To picker never starts from the From
                        // value.
                        DateTime? dt = null;
                        UserSelection.UserFieldValueFrom.TryParseDateTime(ref dt);
                        this.datePickerUserFieldValueFrom.SelectedDate = dt;

                        dt = null;
                        UserSelection.UserFieldValueTo.TryParseDateTime(ref dt);
                        this.datePickerUserFieldValueTo.SelectedDate = dt;
                    }
                    else
                        CheckListGrid.ResetData();
                }
                else
                {
                    CheckListGrid.ResetData();
                }

                // The search combo offers the customer of each grid row, in row order.
                if (CheckListGrid.CheckListMatrix != null)
                {
                    int perfId2 = Trace.PerformanceTestStart("CheckListFormSuc.Refresh SetItemSource");
                    List<Customer> list = new List<Customer>(CheckListGrid.CheckListMatrix.CheckListRows.Count);
                    list = CheckListGrid.CheckListMatrix.CheckListRows.Select(x => x.Customer).ToList();
                    searchCombo.SetItemsSource(list);
                    Trace.PerformanceTestStop(perfId2);
                }

                DBFieldComboDialog.SetUpAllComboDialogs(this);
            }
            _stopRecRefresh = false;
            Trace.PerformanceTestStop(perfId);
        }

        /// <summary>
        /// Re-applies the grid's current sort: the descriptions are copied into a new collection,
        /// which is then handed to the grid's Sort together with CheckListGrid.
        /// </summary>
        public override void SortList()
        {
            if (CheckListGrid.CheckListDataGrid.Items != null && CheckListGrid.CheckListDataGrid.Items.SortDescriptions != null)
            {
                SortDescriptionCollection SortDescriptions = new SortDescriptionCollection();
                foreach (SortDescription sortDescription in CheckListGrid.CheckListDataGrid.Items.SortDescriptions)
                    SortDescriptions.Add(sortDescription);

                CheckListGrid.CheckListDataGrid.Sort(SortDescriptions, CheckListGrid);
            }
        }
        public override void RefreshView()
        {
            SortList();
        }

        /// <summary>
        /// Ignored while a rebuild fills the control; otherwise the chosen period is remembered for
        /// this list and the grid reloaded for its range. Only events whose OriginalSource is a
        /// ComboBox count, so selection changes bubbling up from other controls are skipped.
        /// </summary>
        private void PeriodComboBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (_stopRecRefreshFromPeriodCombo)
                return;

            if (e.OriginalSource is ComboBox)
            {
                PeriodItem pItem = (PeriodItem)GetPeriodComboBox().SelectedValue;
                StoreSelectedPeriod(pItem);
                if (pItem != null)
                {
                    CheckListGrid.LoadData(plCheckList.Selected, _accountingPeriod, _accounting, _salaries, _vatAndEmploymentTaxes, pItem.OnlyNaturalPersonCustomers, pItem.OnlyCompanyCustomers, pItem.Date, pItem.ToDate, UserSelection);
                }
            }
        }

        /// <summary>
        /// Forgets the remembered period of every check list.
        /// </summary>
        public static void ResetStoredPeriodItems()
        {
            storedPeriodItems.Clear();
        }

        /// <summary>
        /// Remembers the chosen period by LongDisplayName rather than by object, because each
        /// rebuild creates new PeriodItem objects; an earlier entry for the same list is replaced.
        /// Nothing is stored when the item or the selected list is null.
        /// </summary>
        private void StoreSelectedPeriod(PeriodItem periodItem)
        {
            if (periodItem == null)
                return;
            if (plCheckList.Selected == null)
                return;

            Guid id = plCheckList.Selected.CheckListId;
            string longDisplayName;
            if (storedPeriodItems.TryGetValue(id, out longDisplayName))
            {
                storedPeriodItems.Remove(id);
            }
            storedPeriodItems.Add(id, periodItem.LongDisplayName);
        }

        /// <summary>
        /// Selects the remembered period for the shown list, matched by LongDisplayName, or else
        /// the builder's default by reference; if neither is found the index is -1, nothing is
        /// selected and HandlePLCheckList_PropertyChanged resets the grid. A remembered Standard
        /// entry carries its dates in its name, so a month later the label differs and the default
        /// is used.
        /// </summary>
        private void RestoreSelectedPeriod(PeriodItem defaultPeriodItem)
        {
            ComboBox comboBox = GetPeriodComboBox();
            List<PeriodItem> comboBoxItemSource = comboBox.ItemsSource as List<PeriodItem>;

            int index = -1;
            Guid id = plCheckList.Selected.CheckListId;
            string longDisplayName;
            if (storedPeriodItems.TryGetValue(id, out longDisplayName)
             && comboBoxItemSource != null)
            {
                index = FindIndexInSelectedItems(comboBoxItemSource, longDisplayName);
            }

            if (index == -1)
                index = FindIndexInSelectedItems(comboBoxItemSource, defaultPeriodItem);

            comboBox.SelectedIndex = index;
        }

        /// <summary>
        /// FindIndex returns the first match, or -1 when none matches.
        /// </summary>
        private int FindIndexInSelectedItems(List<PeriodItem> items, string longDisplayName)
        {
            return items.FindIndex(pi => pi.LongDisplayName == longDisplayName);
        }

        /// <summary>
        /// Reference comparison: PeriodItem does not override equality, so only the object returned
        /// by the builder matches.
        /// </summary>
        private int FindIndexInSelectedItems(List<PeriodItem> items, PeriodItem item)
        {
            return items.FindIndex(pi => pi == item);
        }

        private void CheckListDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        private void CheckListDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void CheckListDataGrid_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Maps the search combo's CustomerId to a grid row by pointing the grid's
        /// SelectedValuePath at the row's customer id, then scrolls the selected row into view;
        /// when no row matches there is nothing to scroll to.
        /// </summary>
        public void SetSearchComboItemAsSelectedRecord(object item)
        {
            CheckListGrid.CheckListDataGrid.SelectedValuePath = "Customer.CustomerId";
            CheckListGrid.CheckListDataGrid.SelectedValue = searchCombo.SelectedValue;
            if (CheckListGrid.CheckListDataGrid.SelectedItem != null)
                CheckListGrid.CheckListDataGrid.ScrollIntoView(CheckListGrid.CheckListDataGrid.SelectedItem);
        }

        /// <summary>
        /// Searching never needs a save first, so the answer is NoSave.
        /// </summary>
        public QuerySaveResult HandleSearchComboQuerySave()
        {
            return new QuerySaveResult(QuerySaveAnswer.NoSave);
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The two user-field date pickers write their date as an ISO string into the selection, or
        /// an empty string when cleared. The standard and short mode radio buttons reload the grid
        /// with the current period and flags, which needs a selected period.
        /// </summary>
        public override void PLRecalc(object sender, System.EventArgs e)
        {
            if (sender == datePickerUserFieldValueFrom)
            {
                if (datePickerUserFieldValueFrom.SelectedDate != null)
                    UserSelection.UserFieldValueFrom = datePickerUserFieldValueFrom.SelectedDate.Value.ToStringISODate();
                else
                    UserSelection.UserFieldValueFrom = string.Empty;
            }
            else if (sender == datePickerUserFieldValueTo)
            {
                if (datePickerUserFieldValueTo.SelectedDate != null)
                    UserSelection.UserFieldValueTo = datePickerUserFieldValueTo.SelectedDate.Value.ToStringISODate();
                else
                    UserSelection.UserFieldValueTo = string.Empty;
            }
            else if (sender == rbStandardMode || sender == rbShortMode)
            {
                PeriodItem prevpItem = (PeriodItem)GetPeriodComboBox().SelectedValue;

                if (prevpItem != null)
                {
                    CheckListGrid.LoadData(plCheckList.Selected, _accountingPeriod, _accounting, _salaries, _vatAndEmploymentTaxes, prevpItem.OnlyNaturalPersonCustomers, prevpItem.OnlyCompanyCustomers, prevpItem.Date, prevpItem.ToDate, UserSelection);
                }
            }
        }

        public override void PLStartEditing(object sender, RoutedEventArgs e)
        {
        }

        public override void ActivateSucWithInfo(ActivateMucInfo activateInfo)
        {
            if (activateInfo != null)
            {
                string recTypeName = activateInfo.ActivateInfo;
            }
        }

        /// <summary>
        /// The selected grid item as a row; null when nothing is selected.
        /// </summary>
        public CheckListRow GetCurrentRow()
        {
            return (CheckListRow)CheckListGrid.CheckListDataGrid.SelectedItem;
        }

        /// <summary>
        /// Customers of the grid's current items in view order, each kept once at its first row;
        /// the dictionary gives constant-time duplicate checks.
        /// </summary>
        public ListOfCustomers GetUniqueCustomerList()
        {
            ListOfCustomers list = new ListOfCustomers();
            Dictionary<Guid, Customer> dic = new Dictionary<Guid, Customer>();
            foreach (CheckListRow cl in CheckListGrid.CheckListDataGrid.Items)
            {
                Customer customer;
                if (!dic.TryGetValue(cl.Customer.CustomerId, out customer))
                {
                    list.Add(cl.Customer);
                    dic.Add(cl.Customer.CustomerId, cl.Customer);
                }
            }
            return list;
        }

        private void ExecuteGotoCustomer(object sender, ExecutedRoutedEventArgs e)
        {
            CheckListGrid.GotoCustomerRecord();
        }

        /// <summary>
        /// Enabled only while the selected grid item is a CheckListRow; the same test guards the
        /// active/not-active command.
        /// </summary>
        private void CanExecuteGotoCustomer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CheckListGrid.CheckListDataGrid.SelectedItem is CheckListRow;
        }

        private void ExecuteSetCellActiveNotActive(object sender, ExecutedRoutedEventArgs e)
        {
            CheckListGrid.SetCellActiveNotActive();
        }

        private void CanExecuteSetCellActiveNotActive(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CheckListGrid.CheckListDataGrid.SelectedItem is CheckListRow;
        }

        private void ExecuteCheckListDataGridDeleteCell(object sender, ExecutedRoutedEventArgs e)
        {
            CheckListGrid.CheckListDataGridDeleteCell();
        }

        /// <summary>
        /// Whether a cell can be deleted is left to the grid control.
        /// </summary>
        private void CanExecuteCheckListDataGridDeleteCell(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CheckListGrid.CanDeleteCell();
        }

        /// <summary>
        /// Run is enabled once the grid reports a selected customer.
        /// </summary>
        private void HandleRunCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CheckListGrid.GetSelectedCustomer() != null;
        }

        /// <summary>
        /// Loads the customer with its children from the server under a wait cursor, fills the
        /// start button's context menu for that customer and opens it below the button. An empty
        /// menu means no programs or services are available, so an error is shown instead; the
        /// using block restores the cursor on that early return too.
        /// </summary>
        private void HandleRunExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                Customer customer = App.BureauServerAPI.Customers.GetWithChildren(CheckListGrid.GetSelectedCustomer().CustomerId);
                ContextMenu startMenu = startBTN.ContextMenu;
                CustomerMuc.FillStartMenu(ref startMenu, customer);
                if (startMenu.Items.Count == 0)
                {
                    Message.Error("Du har inte tillgång till några program eller tjänster för denna kund.\n\nSe över inställningarna på flikarna \"Uppdragsval\" och \"Program och tjänster\" i kundregistret.");
                    return;
                }

                startBTN.ContextMenu.PlacementTarget = startBTN;
                startBTN.ContextMenu.Placement = PlacementMode.Bottom;
                startBTN.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Called when no data exists; asks the user to pick a check list.
        /// </summary>
        public override void PLInformNoDataExist()
        {
            Message.Error("Välj in en bevakningslista, för att kunna använda denna sida.");
        }

        /// <summary>
        /// Collapsed shows the summary text, expanded clears it because the full selection controls
        /// are then visible.
        /// </summary>
        private void CollapseSelection(object sender, RoutedEventArgs e)
        {
            SelectionText.Content = GetSelectionText();
            ShowSelectionText();
        }

        private void ExpandSelection(object sender, RoutedEventArgs e)
        {
            SelectionText.Content = string.Empty;
            ShowSelectionText();
        }

        private string GetSelectionText()
        {
            return UserSelection.SelectionText;
        }

        /// <summary>
        /// The summary panel shows only when the selection is in use and the expander is closed:
        /// with UseSelection true and the expander open it is hidden.
        /// </summary>
        private void ShowSelectionText()
        {
            bool selectionUsedPanelVisible = UserSelection.UseSelection && !selectionExpander.IsExpanded;

            SelectionUsedPanel.Visibility = selectionUsedPanelVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SelectionImage_Click(object sender, MouseButtonEventArgs e)
        {
            selectionExpander.IsExpanded = true;
        }

        /// <summary>
        /// Clears both date pickers and the selection, then refreshes in finally so the list and
        /// header follow the reset even if clearing throws.
        /// </summary>
        private void btnResetSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.datePickerUserFieldValueFrom.SelectedDate = null;
                this.datePickerUserFieldValueTo.SelectedDate = null;
                UserSelection.ResetSelection();
            }
            finally
            {
                UpdateUserSelection();
                UpDateExpanderHeaderText();
            }
        }

        /// <summary>
        /// Reloads the PL object's data, then reads the new summary text.
        /// </summary>
        private void UpdateUserSelection()
        {
            plCheckList.RefreshAll();
            SelectionText.Content = GetSelectionText();
        }

        /// <summary>
        /// Reacts to selection changes in two steps. A change of UserFieldDefinitionId reshapes the
        /// value controls for the chosen field's type, and this runs even while the selection is
        /// locked. Then, unless locked, dependent controls are adjusted under the lock and the list
        /// is refreshed once.
        /// </summary>
        private void CheckListSelection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("UserFieldDefinitionId"))
            {
                // Skapa comboNycklar om det finns
                if (UserSelection.UserFieldDefinition != null && UserSelection.UserFieldDefinition.Type == UserFieldDefinition.DataTypeEnum.Date)
                {
                    // The alternatives string is split on ';' and each part becomes both value and
                    // text, so "A;B" yields two entries.
                    List<ComboBoxEntryGeneric<string, string>> dummy = new List<ComboBoxEntryGeneric<string, string>>();
                    string[] arr = UserSelection.UserFieldDefinition.Alternatives.Split(';');
                    foreach (string s in arr)
                    {
                        dummy.Add(new ComboBoxEntryGeneric<string, string>(s, s));
                    }
                    UserFieldTextValueCombo.ItemsSource = dummy;
                    UserFieldTextValueCombo.DisplayMemberPath = "Text";
                    UserFieldTextValueCombo.SelectedValuePath = "Id";

                    // The field's default value is selected under the lock, saving and restoring
                    // the caller's lock state.
                    bool prev = UserSelection.LockSelectionUpdate;
                    try
                    {
                        UserSelection.LockSelectionUpdate = true;
                        UserFieldTextValueCombo.SelectedValue = UserSelection.UserFieldDefinition.DefaultValue; // Resetta alternatives combo oavsett vad användaren valt innan
                    }
                    finally
                    {
                        UserSelection.LockSelectionUpdate = prev;
                    }
                }

                // Value controls by type: the text box for no field or a text field, enabled only
                // for text; from/to labels for date, amount and number; date pickers for dates;
                // numeric boxes for amount and number. The from-side controls are hidden and keep
                // their space, the to-side ones collapse.
                UserFieldTextValueCombo.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ? Visibility.Visible : Visibility.Hidden;
                UserFieldTextValue.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.NotSelected) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Text) ? Visibility.Visible : Visibility.Hidden;

                UserFieldTextValue.IsEnabled = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Text);

                UserFieldFromLabel.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Hidden;
                datePickerUserFieldValueFrom.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ? Visibility.Visible : Visibility.Hidden;
                UserFieldValueFrom.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Hidden;

                UserFieldToLabel.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Collapsed; //Collapsed, Hidden buggas av okänd anledning
                datePickerUserFieldValueTo.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ? Visibility.Visible : Visibility.Collapsed;
                UserFieldValueTo.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Collapsed;
            }

            // Dependent updates run with the lock set; finally clears it and refreshes list and
            // header once, whatever the outcome.
            if (!UserSelection.IsSelectionLockedForUpdate())
            {
                try
                {
                    UserSelection.LockSelectionUpdate = true;

                    // Turning the selection off forces UseSelectionRB to 0, unless that radio
                    // value is what just changed.
                    if (!UserSelection.UseSelection && !e.PropertyName.Equals("UseSelectionRB"))
                        UserSelection.UseSelectionRB = 0;
                    if (e.PropertyName.Equals("ProgramUser"))
                        HandleProgramUserRole();
                    if (e.PropertyName.Equals("Column"))
                        HandleColumnStatus();
                    if (e.PropertyName.Equals("ReadyLatest"))
                        HandleChangedReadyLatestCombo();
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
        /// Only the Other choice opens the period dialog; other ready-latest values need no extra
        /// input.
        /// </summary>
        private void HandleChangedReadyLatestCombo()
        {
            if (UserSelection.ReadyLatest == (short)ReadyLatestEnum.Other)
                HandleSelectedOtherPeriodInCombo();
        }

        /// <summary>
        /// Guards HandleSelectedOtherPeriodInCombo against being entered again while its dialog or
        /// the updates after it run.
        /// </summary>
        bool _stopRec = false;
        private void HandleSelectedOtherPeriodInCombo()
        {
            if (_stopRec)
                return;

            ComboBox readyLatestCombo = ReadyLatestCombo; // Endast en ComboBox används
            DateTime? _startDate = UserSelection.ReadyLatestStartDate;
            DateTime? _endDate = UserSelection.ReadyLatestEndDate;

            if (readyLatestCombo == null)
            {
                _stopRec = false;
                return;
            }

            _stopRec = true;
            // Without a stored start the dialog opens on today; the end date may stay null.
            if (_startDate == null)
                _startDate = DateTime.Today;

            SelectPeriodDialog dialog = new SelectPeriodDialog(_startDate, _endDate);

            // On OK the dates go to the selection and into an extra combo entry, then the list
            // refreshes. On cancel the items are detached while the previous ReadyLatest is
            // restored, then readyLatestTypes is bound again.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                UserSelection.ReadyLatestStartDate = dialog.datePickerStartDate.SelectedDate;
                UserSelection.ReadyLatestEndDate = dialog.datePickerEndDate.SelectedDate;
                InsertNewPeriodInCombo(ReadyLatestCombo, readyLatestTypes, dialog.datePickerStartDate.SelectedDate, dialog.datePickerEndDate.SelectedDate);
                UpdateUserSelection();
            }
            else
            {
                readyLatestCombo.ItemsSource = null;
                UserSelection.RestoreReadyLatestToPrev();
                readyLatestCombo.ItemsSource = readyLatestTypes;
            }

            _stopRec = false;
        }

        /// <summary>
        /// On leaving a date picker, text that parses is rewritten as a short date, or emptied when
        /// the parse yields no date; text that does not parse is left as typed.
        /// </summary>
        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DatePicker datePicker = sender as DatePicker;
            DateTime? dt = null;
            if (datePicker != null && datePicker.Text.TryParseDateTime(ref dt))
            {
                if (dt != null)
                {
                    datePicker.Text = dt.Value.ToShortDateString();
                }
                else
                {
                    datePicker.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Return, Space and Escape normalise the text the same way, "d" being the short date
        /// pattern, and close the calendar drop-down; events already handled are ignored.
        /// </summary>
        private void datePicker_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            DatePicker datePicker = sender as DatePicker;
            if (datePicker != null && !e.Handled)
            {
                if (e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Escape)
                {
                    DateTime? dt = null;
                    if (datePicker.Text.TryParseDateTime(ref dt))
                    {
                        if (dt != null)
                        {
                            datePicker.Text = dt.Value.ToString("d");
                        }
                        else
                        {
                            datePicker.Text = string.Empty;
                        }
                    }
                    datePicker.IsDropDownOpen = false;
                }
            }
        }

        /// <summary>
        /// Passes the change through the PL helper in query-change, change and recalc order;
        /// PLRecalc handles these pickers as senders.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            pLRecalcableHelper.PLQueryChange_Fix(sender, e);
            pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
            pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
        }

        /// <summary>
        /// Shows a chosen custom range as its own ready-latest entry. With both dates set, the
        /// six-entry list gets an OtherSelected entry at index 5, just before the last entry; later
        /// calls reuse it, since the list then has seven. Its text becomes the range, and index
        /// Count-2, 5 with seven entries, is selected.
        /// </summary>
        private void InsertNewPeriodInCombo(ComboBox comboBox, List<NoteUserControl.ComboReadyLatestEntry> list, DateTime? startDate, DateTime? endDate)
        {
            if (startDate == null || endDate == null)
                return;

            if (list.Count == 6)
                list.Insert(5, new NoteUserControl.ComboReadyLatestEntry(ReadyLatestEnum.OtherSelected)); // Lägg in en rad för perioden i 6-raders combo innan "Egen selektering"

            NoteUserControl.ComboReadyLatestEntry crle;
            crle = list.Where(p => p.Code == (short)ReadyLatestEnum.OtherSelected).First(); // Raden med den valda perioden
            if (crle == null)
                return;

            crle.Text = startDate.ToStringXShortNoSep() + " - " + endDate.ToStringXShortNoSep();

            // Nollställs för att göra en bugg med ComboBox. Sätts tillbaka med 2 rader kvar.
            comboBox.ItemsSource = null;
            comboBox.SelectedIndex = list.Count - 2;
            comboBox.ItemsSource = list;
        }

        /// <summary>
        /// The role filter depends on a program user: enabled without tooltip once one is selected,
        /// otherwise disabled with a tooltip explaining why.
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
                ProgramUserRoleCombo.ToolTip = "Du måste först göra ett val i fältet \"Medarbetare\" innan du gör ditt val i fältet för \"Roll\"";
            }
        }

        /// <summary>
        /// Same rule for the status filter, which depends on a column being chosen.
        /// </summary>
        private void HandleColumnStatus()
        {
            if (UserSelection.ColumnIsSelected())
            {
                StatusCombo.IsEnabled = true;
                StatusCombo.ToolTip = null;
            }
            else
            {
                StatusCombo.IsEnabled = false;
                StatusCombo.ToolTip = "Du måste först göra ett val i fältet \"Kolumn\" innan du gör ditt val i fältet för \"Status\"";
            }
        }

        /// <summary>
        /// Moving focus to the main window and back makes the focused control lose focus, so
        /// bindings that update on lost focus push their value; nothing else is saved and the
        /// answer is SaveWasDone.
        /// </summary>
        public override QuerySaveResult PLQuerySave()
        {
            IInputElement element = Keyboard.FocusedElement;
            if (element != null)
            {
                Application.Current.MainWindow.Focus();
                element.Focus();
            }
            return new QuerySaveResult(QuerySaveAnswer.SaveWasDone);
        }

        #region FormSuc Members

        /// <summary>
        /// Re-applies the program user defaults and summary text under the selection lock,
        /// restoring the caller's lock state afterwards, then updates the role combo's enabled
        /// state outside the lock.
        /// </summary>
        internal override void RefreshSuc()
        {
            bool prev = UserSelection.IsSelectionLockedForUpdate();
            try
            {
                UserSelection.LockSelectionUpdate = true;
                InitProgramUser(); // Vid byte av vallistan, ska programanvändaren direkt återställas till det defaultval som gäller med nya behörigheter. Det kan t.ex. bli så att valet ska återgå till aktuell medarbetare.
                SelectionText.Content = GetSelectionText();
            }
            finally
            {
                UserSelection.LockSelectionUpdate = prev;
            }
            HandleProgramUserRole();
        }

        #endregion
    }
}
