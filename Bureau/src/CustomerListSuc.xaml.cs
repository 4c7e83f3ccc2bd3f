/*
 * Shows the customer list in a WPF data grid, with a filter panel above it whose controls are
 * bound to the `CustomerListSelection` of a `PLCustomer`. The constructor builds the grid columns,
 * fills the filter combos and loads the saved selection. From then on, a change to any filter
 * property goes through `CustomerListSelection_PropertyChanged`, which reloads `plCustomer` and
 * re-sorts. `SortList`, `FilterList` and `RefreshView` together control what the grid shows. When
 * the stored grouping setting is on, only group parents, ungrouped customers and members of
 * expanded or frozen parents pass the filter. Expansion state lives in `expandedCustomers` and is
 * toggled from the image column. Several handlers set `LockSelectionUpdate` so that changes made
 * by code don't start another reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BureauServer;
using BureauServer.BusinessObjects;
using WPFUtil.DataGrid;
using BureauServer.Selections;
using Util;
using Util.Diagnostics;
using Util.DataTypeExtension;
using WPFUtil;
using WPFUtil.Command;
using System.Collections;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.MucSupport;


namespace Bureau {
    /// <summary>
    /// Interaction logic for CustomerListSuc.xaml
    /// </summary>
    public partial class CustomerListSuc : Bureau.UserControls.ListSucBase, IGroupable {
        /// <summary>
        /// Set in the constructor to the grid of the most recently built instance, so each new
        /// instance overwrites it.
        /// </summary>
        private static ExtDataGrid staticListDataGrid = null;

        /// <summary>
        /// Shared by every instance; null means the program users must be fetched from the server
        /// on the next `GetCachedListOfProgramUsers` call.
        /// </summary>
        private static ListOfProgramUsers CachedListOfProgramUsers = null;
        /// <summary>
        /// Clears the shared cache so the next read goes back to the server; the constructor calls
        /// this, so each new list control starts with a fresh user list.
        /// </summary>
        public static void ResetCachedListOfProgramUsers() {
            CachedListOfProgramUsers = null;
        }

        /// <summary>
        /// Fetches the program-user list lazily and keeps it for later calls until
        /// `ResetCachedListOfProgramUsers` clears it.
        /// </summary>
        public static ListOfProgramUsers GetCachedListOfProgramUsers() {
            if (CachedListOfProgramUsers == null) {
                CachedListOfProgramUsers = App.BureauServerAPI.ProgramUsers.GetSelBOList();
            }

            return CachedListOfProgramUsers;
        }

        /// <summary>
        /// Ska anropas när någon används ändrat i listan med medarbetare
        /// </summary>
        public static void ResetCachedComboSelectionProgramUser() {
            // Only clears the cache; the combo lists are rebuilt from the cached users on each
            // call and are never stored themselves.
            ResetCachedListOfProgramUsers();
        }

        /// <summary>
        /// Hämtar en lista med medarbetares id och uppvisningsnamn som kan användas vid valmöjligheter för projektledare i urvalskontrollen
        /// Indexerar med medarbetarens programUserId
        /// </summary>
        public static List<Util.DataClasses.ComboBoxEntry> GetCachedComboSelectionProgramUser() {
            // Each call projects the cached users into a new list, so inserting the "<Alla>"
            // ("all") entry below never changes the cache. With three users the result has four
            // entries, and the first has a null Id.
            List<Util.DataClasses.ComboBoxEntry> SelList = (from p in GetCachedListOfProgramUsers()
                                                            select new Util.DataClasses.ComboBoxEntry() { Id = p.ProgramUserId, Text = p.DisplayName }).ToList();
            SelList.Insert(0, new Util.DataClasses.ComboBoxEntry() { Id = null, Text = "<Alla>" });
            return SelList;
        }

        /// <summary>
        /// Same shape as `GetCachedComboSelectionProgramUser`, but keeps only users whose
        /// `InterbranchAssociation` differs from the `No` enum value; the null-Id "&lt;Alla&gt;"
        /// entry is still put first.
        /// </summary>
        public static List<Util.DataClasses.ComboBoxEntry> GetCachedComboSelectionProgramUserMemberFARSRF() {
            List<Util.DataClasses.ComboBoxEntry> SelList = (from p in GetCachedListOfProgramUsers()
                                                            where p.InterbranchAssociation != (short)BureauServer.BusinessObjects.ProgramUser.InterbranchAssociationEnum.No
                                                            select new Util.DataClasses.ComboBoxEntry() { Id = p.ProgramUserId, Text = p.DisplayName }).ToList();
            SelList.Insert(0, new Util.DataClasses.ComboBoxEntry() { Id = null, Text = "<Alla>" });
            return SelList;
        }

        /// <summary>
        /// Unlike the cached variants, this calls the server every time and neither reads nor fills
        /// the shared cache.
        /// </summary>
        public static List<Util.DataClasses.ComboBoxEntry> GetComboSelectionProgramUser() {
            List<Util.DataClasses.ComboBoxEntry> SelList = (from p in App.BureauServerAPI.ProgramUsers.GetSelBOList()
                                                            select new Util.DataClasses.ComboBoxEntry() { Id = p.ProgramUserId, Text = p.DisplayName }).ToList();
            SelList.Insert(0, new Util.DataClasses.ComboBoxEntry() { Id = null, Text = "<Alla>" });
            return SelList;
        }

        /// <summary>
        /// The list model that backs the grid and owns the `CustomerListSelection` used by the
        /// filter controls. The constructor assigns it only partway through, so `UserSelection`
        /// can't be read before that point.
        /// </summary>
        public PLCustomer plCustomer { get; set; }

        /// <summary>
        /// Builds a new column definition list on each call; the constructor uses it to create the
        /// grid columns and the Loaded handler hands it to `columnUtil`. Entry order is the default
        /// column order. The first entry is the fixed 32-pixel image column, drawn by
        /// `AddImageColumn` and sorted on `IsGroupParent`. Entries with `Visible=false` exist but
        /// start hidden.
        /// </summary>
        private List<ListFieldEntry> GetCompleteCustomerFldList() {
            List<ListFieldEntry> fldList = new List<ListFieldEntry>() {
                new ListFieldEntry() { Hdr="", Fld="", IsFixed=true, PixWidth=32, ReadOnly=true, ColumnControl=ColumnControl.Optional, ColumnDefinitionHandler=AddImageColumn, SortMemberPath="IsGroupParent" },
                new ListFieldEntry() { Hdr="Kundnr", Fld="CustomerNo", PixWidth=60 },
                new ListFieldEntry() { Hdr="Namn", Fld="DisplayName", PixWidth=200 },
                 new ListFieldEntry() { Hdr="Förnamn", Fld="FirstName", PixWidth=200, Visible=false },
                  new ListFieldEntry() { Hdr="Efternamn", Fld="LastName", PixWidth=200, Visible=false },
                new ListFieldEntry() { Hdr="Orgnr/Persnr", Fld="DisplayOrgNo", PixWidth=110 },
                new ListFieldEntry() { Hdr = "Kundstatus", Fld="DisplayCustomerStatus", PixWidth=100 },
                new ListFieldEntry() { Hdr="Typ", Fld="DisplayCustomerType", Visible=false },
                new ListFieldEntry() { Hdr="Kundansvarig", Fld="DisplayResponsibleProgramUser", Visible=false },
                new ListFieldEntry() { Hdr="Postadress rad 1", Fld="Address", Visible=false },
                new ListFieldEntry() { Hdr="Postadress rad 2", Fld="Address2", Visible=false },
                new ListFieldEntry() { Hdr="Besöksadress", Fld="VisitingAddress", Visible=false },
                new ListFieldEntry() { Hdr="Postnummer", Fld="ZipCode", Visible=false },
                new ListFieldEntry() { Hdr="Ort", Fld="City",  PixWidth=100, Visible=false },
                new ListFieldEntry() { Hdr="Land", Fld="DisplayCountryName", PixWidth=100, Visible=false},
                new ListFieldEntry() { Hdr="Telefon", Fld="Phone", PixWidth=100 },
                new ListFieldEntry() { Hdr="Telefon 2", Fld="Phone2", Visible=false },
                new ListFieldEntry() { Hdr="Mobiltelefon", Fld="PhoneMobile", PixWidth=100 },
                new ListFieldEntry() { Hdr="Fax", Fld="Fax",  PixWidth=100, Visible=false },

                new ListFieldEntry() { Hdr="E-post", Fld="Email",  PixWidth=200, Visible=false },
                new ListFieldEntry() { Hdr="Webbadress", Fld="HomePage",  PixWidth=110, Visible=false },

                new ListFieldEntry() { Hdr="Kundkategori", Fld="DisplayCustomerCategory", Visible=false },
                new ListFieldEntry() { Hdr="Bransch", Fld="DisplayLineOfTrade", PixWidth=100, Visible=false },
                new ListFieldEntry() { Hdr = "Kontaktperson", Fld = "DisplayFirstCustomerPersonDisplayName", PixWidth=200 },
                new ListFieldEntry() { Hdr="Bokslutsdatum", Fld="CurrentFiscalYearEndDate",  PixWidth=100, StringFormat = "d" },
                new ListFieldEntry() { Hdr="Räkenskapsår", Fld="DisplayCurrentFiscalYear", Visible=false },
                new ListFieldEntry() { Hdr="Momsperiod", Fld="DisplayVATPeriod", Visible=false },
                new ListFieldEntry() { Hdr="Redovisning", Fld="HasMissionAccounting", PixWidth=110, Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Lönehantering", Fld="HasMissionSalaries", PixWidth=110, Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Skattedeklaration", Fld="HasMissionVATAndEmploymentTaxes", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Bokslut", Fld="HasMissionAnnualAccounting", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Koncernbokslut", Fld="HasMissionCorpGroupAccounting", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Revision", Fld="HasMissionAuditing", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Deklaration", Fld="HasMissionIncomeTaxes", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Kontrolluppgift löner", Fld="HasMissionStatementOfIncome", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Avtalsförsäkringar", Fld="HasMissionContractInsurance", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Kontrolluppgift utdelning", Fld="HasMissionStatementOfRevenue", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Kontrolluppgift ränta", Fld="HasMissionStatementOfInterest", PixWidth=110,Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo },
                new ListFieldEntry() { Hdr="Utdelningsutrymme fåmansbolag", Fld="HasMissionDividendLimitSmallCompany", PixWidth=110, Visible=false, ValueConverter = WPFUtil.ValueConverters.BoolConverter.YesNo}
                };
            // The checked-out column is added only when check-in/out is possible or the database
            // records that checkout has been used.
            if (BureauServer.AppInfo.IsCheckInOutPossible || App.CurrentSession.Galbemex_BureauAppSettings.CheckoutUsedInDatabase) {
                fldList.Add(new ListFieldEntry() { Hdr="Utcheckad", Fld="DisplayCheckedOut",  PixWidth=100 });
            }
            // Appends one column for each customer user field definition of the current session,
            // after all fixed columns.
            AddUserFieldAsListFieldEntries(fldList, App.CurrentSession.CustomerUserFieldDefinitionHandler.UserFieldDefinitions);

            return fldList;
        }

#region ProgramUserRolesSelectionEntry class

        /// <summary>
        /// Combo entry for the role filter; the enum constructor stores the enum value as a short
        /// code.
        /// </summary>
        public class ProgramUserRolesSelectionEntry : ComboInfoShortTextEntry {
            public ProgramUserRolesSelectionEntry(ProgramUser.ExtRoleTypeEnum code, string text) : base((short)code, text) { }
            public ProgramUserRolesSelectionEntry(short code, string text) : base(code, text) { }
        }

        /// <summary>
        /// Role choices bound through `SelectedValuePath` "Code". Code 0 is the "all roles" entry,
        /// and code 2 is given as a raw short instead of an enum member.
        /// </summary>
        public static List<ProgramUserRolesSelectionEntry> programUserRole = new List<ProgramUserRolesSelectionEntry>() { 
            new ProgramUserRolesSelectionEntry(  (short)0, "<Alla roller>" ), 
            new ProgramUserRolesSelectionEntry(  (short)2, "Kundansvarig" ), 
            new ProgramUserRolesSelectionEntry(  ProgramUser.ExtRoleTypeEnum.Responsible, "Uppdragsansvarig" ), 
            new ProgramUserRolesSelectionEntry(  ProgramUser.ExtRoleTypeEnum.Participant, "Deltar" )};
         #endregion

        #region CustomerTypesSelectionEntry class

        /// <summary>
        /// Combo entry for the customer type filter; its `Code` is the short value of
        /// `Customer.CustomerTypeEnum`.
        /// </summary>
        public class CustomerTypesSelectionEntry : ComboInfoShortTextEntry {
            public CustomerTypesSelectionEntry(Customer.CustomerTypeEnum code, string text) : base((short)code, text) { }
            public CustomerTypesSelectionEntry(short code, string text) : base(code, text) { }
        }

         /// <summary>
         /// Shared static list; `Customer.CustomerTypeEnum.All` comes first, as "&lt;Alla&gt;".
         /// </summary>
         public static List<CustomerTypesSelectionEntry> customerTypes = new List<CustomerTypesSelectionEntry>() { 
            new CustomerTypesSelectionEntry(  Customer.CustomerTypeEnum.All, "<Alla>" ), 
            new CustomerTypesSelectionEntry(  Customer.CustomerTypeEnum.AB, "Aktiebolag/Ek. för." ), 
            new CustomerTypesSelectionEntry(  Customer.CustomerTypeEnum.Stiftelse, "Ideella föreningar/Stiftelser" ), 
            new CustomerTypesSelectionEntry(  Customer.CustomerTypeEnum.HB, "Handels-/Kommanditbolag" ), 
            new CustomerTypesSelectionEntry(  Customer.CustomerTypeEnum.EnskildFirma, "Enskilda firmor" ), 
            new CustomerTypesSelectionEntry(  Customer.CustomerTypeEnum.Privatperson, "Privatpersoner" ), 
            new CustomerTypesSelectionEntry(  Customer.CustomerTypeEnum.Foretag, "Företag" )};

 #endregion

        #region CustomerStatusSelectionEntry class

        /// <summary>
        /// Combo entry for the customer status filter; its `Code` is the short value of
        /// `Customer.CustomerStatusEnum`.
        /// </summary>
        public class CustomerStatusSelectionEntry : ComboInfoShortTextEntry {
            public CustomerStatusSelectionEntry(Customer.CustomerStatusEnum code, string text) : base((short)code, text) { }
            public CustomerStatusSelectionEntry(short code, string text) : base(code, text) { }
        }

        /// <summary>
        /// Unlike the role, type and mission lists, this list is an instance field, so each control
        /// gets its own copy.
        /// </summary>
        protected List<CustomerStatusSelectionEntry> customerStatuses = new List<CustomerStatusSelectionEntry>() { 
            new CustomerStatusSelectionEntry(  Customer.CustomerStatusEnum.All, "<Alla>" ), 
            new CustomerStatusSelectionEntry(  Customer.CustomerStatusEnum.Active, "Aktiva" ), 
            new CustomerStatusSelectionEntry(  Customer.CustomerStatusEnum.NotActive, "Inaktiva" ), 
            new CustomerStatusSelectionEntry(  Customer.CustomerStatusEnum.Prospect, "Presumtiva" ), 
            new CustomerStatusSelectionEntry(  Customer.CustomerStatusEnum.Stakeholder, "Intressenter" )};
#endregion

        #region MissionSelectionEntry class
        /// <summary>
        /// Combo entry for the mission filter; it has only the enum constructor, so every code
        /// comes from `MissionEnum`.
        /// </summary>
        public class MissionSelectionEntry : ComboInfoShortTextEntry {
            public MissionSelectionEntry(MissionEnum code, string text) : base((short)code, text) { }
        }

        /// <summary>
        /// MissionEnum.NotUsed stands for "&lt;Alla&gt;", meaning no mission filter.
        /// </summary>
        public static List<MissionSelectionEntry> missionTypes = new List<MissionSelectionEntry>() { 
            new MissionSelectionEntry(  MissionEnum.NotUsed, "<Alla>" ), 
            new MissionSelectionEntry(  MissionEnum.Accounting, "Redovisning" ), 
            new MissionSelectionEntry(  MissionEnum.Salaries, "Lönehantering" )   ,                         
            new MissionSelectionEntry(  MissionEnum.VATAndEmploymentTaxes  , "Skattedeklaration" ),
            new MissionSelectionEntry(  MissionEnum.AnnualAccounting, "Bokslut" ),
            new MissionSelectionEntry(  MissionEnum.CorpGroupAccounting, "Koncern" ), 
            new MissionSelectionEntry(  MissionEnum.Auditing, "Revision" ),
            new MissionSelectionEntry(  MissionEnum.IncomeTaxes, "Deklaration" ),
            new MissionSelectionEntry(  MissionEnum.StatementOfIncome, "Kontrolluppgift löner" ),
            new MissionSelectionEntry(  MissionEnum.ContractInsurance, "Avtalsförsäkringar" ),
            new MissionSelectionEntry(  MissionEnum.StatementOfRevenue, "Kontrolluppgift utdelning" ),
            new MissionSelectionEntry(  MissionEnum.StatementOfInterest, "Kontrolluppgift ränta" ),
            new MissionSelectionEntry( MissionEnum.DividendLimitSmallCompany, "Utdelningsutrymme fåmansbolag")

        };

#endregion

        /// <summary>
        /// Static, so the sort order is shared by all instances of this control and outlives any
        /// one of them.
        /// </summary>
        private static List<SortDescription> cdgSortDescriptions;

        /// <summary>
        /// Overrides the base property, so the base class reads and writes the shared static sort
        /// list instead of state on this instance.
        /// </summary>
        protected override List<SortDescription> SortDescriptions {
            get {
                return CustomerListSuc.cdgSortDescriptions;
            }
            set {
                cdgSortDescriptions = value;
            }
        }
        /// <summary>
        /// Ids of group parents the user has expanded. `FilterList` shows a member only when its
        /// parent's id is here or the parent is frozen open.
        /// </summary>
        private HashSet<Guid> expandedCustomers = new HashSet<Guid>();

        private HashSet<Guid> ExpandedCustomers {
            get { return expandedCustomers; }
        }
        /// <summary>
        /// Reads through `plCustomer`, so it is null-unsafe until the constructor has assigned
        /// `plCustomer`.
        /// </summary>
        private CustomerListSelection UserSelection { get { return this.plCustomer.CustomerListSelection; } }

        /// <summary>
        /// The container passed to the constructor. `Handle_DataAffectedEvent` compares it with
        /// `App.CurrentMuc` to decide whether to refresh at once.
        /// </summary>
        private CustomerMuc _containerMuc;

        /// <summary>
        /// Wires the grid, the filter controls and their data sources. Order matters: the grid's
        /// `ItemsSource` and the selection `DataContext` come from the `plCustomer` parameter, but
        /// `UserSelection` is only usable after `this.plCustomer` is assigned. Each combo gets its
        /// `ItemsSource` before the saved selection is loaded, so loaded values can match entries.
        /// Any exception is reported through `Debug.ExceptionAlert` and then thrown again.
        /// </summary>
        public CustomerListSuc(CustomerMuc containerMuc, PLCustomer plCustomer) {
            try {
                // Forces the user combo below to be built from freshly fetched users.
                ResetCachedListOfProgramUsers();
                int t0 = Trace.PerformanceTestStart("CustomerListSuc() ##### ");
                int t00 = Trace.PerformanceTestStart("CustomerListSuc() InitializeComponent()");
                InitializeComponent();
                // When the application isn't running, or help ids are being generated, only the
                // XAML is initialized and the rest of the setup is skipped.
                if(!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) return;
                Trace.PerformanceTestStop(t00);
                staticListDataGrid = customerDataGrid;
                this.DataContext = this;
                // Uses the parameter directly because `this.plCustomer` is still unset here.
                Selection.DataContext = plCustomer.CustomerListSelection;
                columnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());

                customerDataGrid.SelectionMode = DataGridSelectionMode.Single;
                customerDataGrid.CanUserAddRows = false;
                // The grid is disabled while `WPFUtil.DataGrid.Columns.Add` creates the columns,
                // and enabled again afterwards.
                customerDataGrid.IsEnabled = false;
                WPFUtil.DataGrid.Columns.Add(customerDataGrid, GetCompleteCustomerFldList());
                customerDataGrid.IsEnabled = true;
                customerDataGrid.ItemsSource = plCustomer.BusinessObjectList;
                // These two handlers keep the image column at display index 0.
                customerDataGrid.ColumnReordering += customerDataGrid_ColumnReordering;
                customerDataGrid.ColumnReordered += customerDataGrid_ColumnReordered;

                customerDataGrid.ContextMenu = new ContextMenu();
                customerDataGrid.ContextMenu.Opened += new RoutedEventHandler(ContextMenu_Opened);
                customerDataGrid.DataGridColumnHeader_Loaded += new RoutedEventHandler(customerDataGrid_DataGridColumnHeader_Loaded);
                customerDataGrid.DataGrid_SortOrderChanged += new RoutedEventHandler(customerDataGrid_DataGrid_SortOrderChanged);
                // Subscribes to a static event and then calls the handler once, so the grouping
                // images match the current setting before any change is raised.
                CustomerMuc.CM_Static_PropertyChanged += CustomerMuc_PropertyChanged;
                CustomerMuc_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("GroupCustomers"));
                // From here on, `UserSelection` resolves.
                this.plCustomer = plCustomer;
                _containerMuc = containerMuc;

                // Every filter property change now reloads the list, unless the selection is
                // locked for update.
                UserSelection.PropertyChanged += CustomerListSelection_PropertyChanged;

                datePickerAccountingDate.SelectedDateChanged += datePicker_SelectedDateChanged;
                datePickerAccountingDate.DataContext = UserSelection;

                // The user combo always offers a choice, with the null-Id "<Alla>" entry at index
                // 0.
                ProgramUserCombo.AllowEmpty = false;

                ProgramUserCombo.ItemsSource = GetCachedComboSelectionProgramUser();
                ProgramUserCombo.DisplayMemberPath = "Text";
                ProgramUserCombo.SelectedValuePath = "Id";

                ProgramUserRoleCombo.ItemsSource = programUserRole;
                ProgramUserRoleCombo.DisplayMemberPath = "Text";
                ProgramUserRoleCombo.SelectedValuePath = "Code";

                datePickerUserFieldValueFrom.SelectedDateChanged += datePicker_SelectedDateChanged;
                datePickerUserFieldValueTo.SelectedDateChanged += datePicker_SelectedDateChanged;
                datePickerUserFieldValueFrom.DataContext = UserSelection;
                datePickerUserFieldValueTo.DataContext = UserSelection;
                // The user-field combo starts with a `Guid.Empty` entry labelled "<Inget valt>",
                // followed by one entry for each user field definition, using its id and name.
                List<Util.DataClasses.ComboBoxEntryGeneric<Guid, string>> defs = new List<Util.DataClasses.ComboBoxEntryGeneric<Guid, string>>();
                defs.Add(new Util.DataClasses.ComboBoxEntryGeneric<Guid, string>(Guid.Empty, "<Inget valt>"));
                foreach(UserFieldDefinition def in App.CurrentSession.CustomerUserFieldDefinitionHandler.UserFieldDefinitions) {
                    defs.Add(new Util.DataClasses.ComboBoxEntryGeneric<Guid, string>(def.UserFieldDefinitionId, def.Name));
                }
                UserFieldDefinitionIdCombo.ItemsSource = defs;
                UserFieldDefinitionIdCombo.DisplayMemberPath = "Text";
                UserFieldDefinitionIdCombo.SelectedValuePath = "Id";

                // Raised once by hand so the user-field value controls get their visibility and
                // alternatives for the current definition. Unless the selection is locked, this
                // also reloads the list.
                this.CustomerListSelection_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UserFieldDefinitionId"));

                customerStatusCombo.ItemsSource = customerStatuses;
                customerStatusCombo.DisplayMemberPath = "Text";
                customerStatusCombo.SelectedValuePath = "Code";

                customerTypeCombo.ItemsSource = customerTypes;
                customerTypeCombo.DisplayMemberPath = "Text";
                customerTypeCombo.SelectedValuePath = "Code";

                missionCodeCombo.ItemsSource = missionTypes;
                missionCodeCombo.DisplayMemberPath = "Text";
                missionCodeCombo.SelectedValuePath = "Code";

                // Loads the filter values saved in the program user's settings; `SaveSelection`
                // writes them back.
                UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionCustomer);
                // Brings the role combo state, the expander header and the summary panel in line
                // with the loaded selection.
                HandleProgramUserRole();
                UpDateExpanderHeaderText();
                ShowSelectionText();
                Trace.PerformanceTestStop(t0);
                this.Unloaded += CustomerListSuc_Unloaded;
            }
            catch(Exception ex) {
                // Reports the error and lets it propagate, so a failed setup doesn't produce a
                // half-built control silently.
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Cancels any attempt to drag the column at display index 0.
        /// </summary>
        private void customerDataGrid_ColumnReordering(object sender, System.Windows.Controls.DataGridColumnReorderingEventArgs e) {
            e.Cancel = e.Column.DisplayIndex == 0;
        }

        /// <summary>
        /// Another column can still be dropped in front of the image column, so after any reorder
        /// the first column is put back at display index 0.
        /// </summary>
        private void customerDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e) {
            customerDataGrid.Columns[0].DisplayIndex = 0;
        }

        /// <summary>
        /// Walks the rows in their sorted view order and sets `IsLastGrouped` on each customer that
        /// ends a run of members of the same group. Example: rows A and B have parent P and the
        /// next row C has parent Q. B gets true, but A gets false because its parent equals B's.
        /// The last row gets true when it is a group member whose `GroupParent` isn't itself.
        /// </summary>
        private void customerDataGrid_DataGrid_SortOrderChanged(object sender, RoutedEventArgs e) {
            if(sender is ExtDataGrid && (sender as ExtDataGrid).Items != null) {
                ExtDataGrid xdg = sender as ExtDataGrid;
                Customer prevCustomer = null;
                foreach(Customer pl in xdg.Items) {
                    if(prevCustomer != null) {
                        prevCustomer.IsLastGrouped = prevCustomer.IsGroupMember && prevCustomer.GroupParent != null && !prevCustomer.GroupParent.Equals(pl.GroupParent);
                    }
                    prevCustomer = pl;
                }
                if(prevCustomer != null)
                    prevCustomer.IsLastGrouped = prevCustomer.IsGroupMember && prevCustomer.GroupParent != prevCustomer;
            }
        }

        /// <summary>
        /// Header images for the two grouping states. They are created when the image column's
        /// header loads and are recreated if it loads again.
        /// </summary>
        private Image groupColumnHeaderImageGrouped;
        private Image groupColumnHeaderImageUngrouped;

        /// <summary>
        /// Only the header of the image column (sort path `IsGroupParent` or
        /// `Customer.IsGroupParent`) is handled. Its content is replaced by two images that share
        /// one click handler, and only the image for the current `UseGrouping` state is visible.
        /// </summary>
        private void customerDataGrid_DataGridColumnHeader_Loaded(object sender, RoutedEventArgs e) {
            if(sender is System.Windows.Controls.Primitives.DataGridColumnHeader) {
                System.Windows.Controls.Primitives.DataGridColumnHeader dgch = sender as System.Windows.Controls.Primitives.DataGridColumnHeader;
                if(dgch.Column != null) {
                    if(dgch.Column.SortMemberPath.StrEq("IsGroupParent") || dgch.Column.SortMemberPath.StrEq("Customer.IsGroupParent")) {
                        StackPanel sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;
                        sp.Margin = new Thickness(-2, 0, 0, 0);

                        // Skapa de kolumnrubriker
                        groupColumnHeaderImageGrouped = new Image();
                        // Pack URI for an image resource compiled into the application.
                        groupColumnHeaderImageGrouped.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/GroupHeaderOn.png", UriKind.RelativeOrAbsolute));

                        // Lägg till EventHandlern. 
                        groupColumnHeaderImageGrouped.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(groupColumnHeaderImage_PreviewMouseLeftButtonDown);
                        groupColumnHeaderImageGrouped.ToolTip = "Klicka här för att välja bort visning av grupperade kunder";
                        groupColumnHeaderImageGrouped.Cursor = System.Windows.Input.Cursors.Hand;
                        // Hidden when grouping is off, so only the "ungrouped" image shows.
                        if(!UseGrouping)
                            groupColumnHeaderImageGrouped.Visibility = Visibility.Collapsed;
                        sp.Children.Add(groupColumnHeaderImageGrouped);

                        groupColumnHeaderImageUngrouped = new Image();
                        groupColumnHeaderImageUngrouped.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/GroupHeaderOff.png", UriKind.RelativeOrAbsolute));

                        // Add mouse down event handler
                        groupColumnHeaderImageUngrouped.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(groupColumnHeaderImage_PreviewMouseLeftButtonDown);
                        groupColumnHeaderImageUngrouped.ToolTip = "Klicka här för att visa kunder grupperade";
                        groupColumnHeaderImageUngrouped.Cursor = System.Windows.Input.Cursors.Hand;
                        // Hidden when grouping is on, the reverse of the image above.
                        if(UseGrouping)
                            groupColumnHeaderImageUngrouped.Visibility = Visibility.Collapsed;
                        sp.Children.Add(groupColumnHeaderImageUngrouped);

                        dgch.Content = sp;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles grouping under a wait cursor. Marking the preview event handled keeps the press
        /// from going on to the column header.
        /// </summary>
        void groupColumnHeaderImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            using(new WPFUtil.Cursor.WaitCursor()) {
                GroupList_Click(sender, e);
                this.UpdateLayout();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Does nothing unless the current container is a `CustomerMuc`. It sets `UseGrouping` to
        /// the opposite of the `GroupList` check state, which also updates the header images, and
        /// then runs the shared `GroupList` command with this control as target.
        /// </summary>
        private void GroupList_Click(object sender, RoutedEventArgs e) {
            CustomerMuc muc = App.CurrentMuc as CustomerMuc;
            if(muc != null) {
                UseGrouping = !(muc.GroupList.IsChecked.HasValue && muc.GroupList.IsChecked.Value);
                WPFUtil.Command.CustomCommands.GroupList.Execute(null, this);
            }
        }

        /// <summary>
        /// The user combo's items are replaced under a selection lock, so the selected value
        /// changing during the swap doesn't reload the list. The earlier lock state is restored
        /// even if the swap throws.
        /// </summary>
        internal override void RefreshSuc() {
            bool oldLockSelectionUpdate = UserSelection.IsSelectionLockedForUpdate();
            try {
                UserSelection.LockSelectionUpdate = true;
                ProgramUserCombo.SetItemsSource(CustomerListSuc.GetCachedComboSelectionProgramUser());
            }
            finally {
                UserSelection.LockSelectionUpdate = oldLockSelectionUpdate;
            }
            HandleProgramUserRole();
        }

        private void CustomerListSuc_Unloaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Sets the checked-out cell's tooltip from the customer under the mouse; other columns are
        /// ignored.
        /// </summary>
        private void DataGridCell_MouseEnter(object sender, MouseEventArgs e) {
            if(sender is DataGridCell) {
                DataGridCell cell = sender as DataGridCell;
                if(cell.Column.SortMemberPath.Equals("DisplayCheckedOut")) {
                    Customer cust = customerDataGrid.GetMouseRowItem() as Customer;
                    if(cust != null) {
                        cell.ToolTip = cust.CheckedOutToolTip;
                    }
                }
            }
        }

        #region Tools for column grouping

        /// <summary>
        /// Column definition handler for the first field entry. It expects a
        /// `DataGridTemplateColumn` and gives it a cell template holding an 18-pixel-high `Image`.
        /// The image source is bound one way to the customer's `GroupImage`, and a click on it
        /// toggles group expansion. `Customer.SetGroupImages` is called first so the bound images
        /// have values.
        /// </summary>
        private DataGridColumn AddImageColumn(DataGridColumn dGC) {
            Customer.SetGroupImages();
            DataGridTemplateColumn dgTemplateColumn = dGC as DataGridTemplateColumn;

            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            factory.AddHandler(Image.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ImageColumn_MouseLeftButtonDown));
            Binding bind = new Binding("GroupImage");
            bind.Mode = BindingMode.OneWay;
            factory.SetValue(Image.SourceProperty, bind);

            // Any exception from setting the height or margin is swallowed, and the column is
            // still returned without them.
            try {
                factory.SetValue(Image.HeightProperty, 18.0);
                factory.SetValue(Image.MarginProperty, new Thickness(0, -1.0, 0, -1.0));
            }
            catch {
            }

            DataTemplate dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = factory;
            dgTemplateColumn.CellTemplate = dataTemplate;

            return dgTemplateColumn;
        }


        /// <summary>
        /// Toggles expansion only for a group parent with a `GroupParent` set, and never for one in
        /// the `ExpandedFrozen` state. Its id is added to or removed from `ExpandedCustomers`, the
        /// parent's state moves between `ExpandedDynamic` and `Collapsed`, and `RefreshView` runs
        /// so `FilterList` shows or hides the members.
        /// </summary>
        private void ImageColumn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            Customer cust = customerDataGrid.GetMouseRowItem() as Customer;
            if(cust != null && cust.IsGroupParent && cust.GroupParent != null && cust.IsGroupParentExpanded != Customer.GroupParentExpanded.ExpandedFrozen) {
                if(ExpandedCustomers.Contains(cust.CustomerId)) {
                    ExpandedCustomers.Remove(cust.CustomerId);
                    cust.IsGroupParentExpanded = Customer.GroupParentExpanded.Collapsed;
                }
                else {
                    ExpandedCustomers.Add(cust.CustomerId);
                    cust.IsGroupParentExpanded = Customer.GroupParentExpanded.ExpandedDynamic;
                }
                this.RefreshView(); // Resort everything.
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the menu on every open, so the items reflect the current session. "Open" and
        /// "Delete" always appear. When check-in or check-out is possible, a server database adds
        /// "check out", while a non-server database adds "check in" and "update from server". The
        /// start menu entries for the selected customer are then appended.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e) {
            ContextMenu cm = customerDataGrid.ContextMenu;
            cm.Items.Clear();
            MenuItem mi = new MenuItem();
            mi.Header = "Öppna";
            mi.ToolTip = "Öppna den markerade kunden.";
            mi.Command = WPFUtil.Command.CustomCommands.OpenForm;
            cm.Items.Add(mi);
            mi = new MenuItem();
            mi.Header = "Ta bort...";
            mi.ToolTip = "Ta bort den markerade kunden.";
            mi.Command = WPFUtil.Command.CustomCommands.Delete;
            
            cm.Items.Add(mi);
            cm.Items.Add(new Separator());
            if(App.CheckInPossible || App.CheckOutPossible) {
                if(App.CurrentSession.ServerDatabase) {
                    mi = new MenuItem();
                    mi.Header = "Checka ut...";
                    mi.ToolTip = "Checka ut den markerade kunden.";
                    mi.Command = WPFUtil.Command.CustomCommands.CheckOut;
                    cm.Items.Add(mi);
                }
                if(!App.CurrentSession.ServerDatabase) {
                    mi = new MenuItem();
                    mi.Header = "Checka in...";
                    mi.ToolTip = "Checka in den markerade kunden.";
                    mi.Command = WPFUtil.Command.CustomCommands.CheckIn;
                    cm.Items.Add(mi);
                    mi = new MenuItem();
                    mi.Header = "Uppdatera kunduppgifter från server";
                    mi.ToolTip = "Uppdatera kunduppgifter från server för den markerade kunden.";
                    mi.Command = WPFUtil.Command.CustomCommands.UpdateCheckOut;

                    cm.Items.Add(mi);
                }

                cm.Items.Add(new Separator());
            }
            CustomerMuc.FillStartMenuWithoutClearing(ref cm, this.plCustomer.Selected);
        }
        /// <summary>
        /// Reloads `plCustomer` under the current filter. It re-sorts only when the stored grouping
        /// setting is on, because grouped order depends on the sort, and then refreshes the summary
        /// text.
        /// </summary>
        private void UpdateUserSelection() {
            int t0 = Trace.PerformanceTestStart("UpdateUserSelection RefreshAll");
            plCustomer.RefreshAll();
            if(App.ProgramUserAppSettings.GetGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel))
                SortList();
            Trace.PerformanceTestStop(t0);
            int t1 = Trace.PerformanceTestStart("UpdateUserSelection SelectionText");
            SelectionText.Content = GetSelectionText();
            Trace.PerformanceTestStop(t1);
        }

        /// <summary>
        /// The header text comes from the selection, so it must be refreshed after every filter
        /// change or reset.
        /// </summary>
        private void UpDateExpanderHeaderText() {
            selectionExpander.Header = UserSelection.GetExpanderHeaderText();
        }

        /// <summary>
        /// The role filter is enabled only when a program user is chosen, because a role without a
        /// user has nothing to apply to; when disabled, a tooltip says why.
        /// </summary>
        private void HandleProgramUserRole() {
            if(UserSelection.ProgramUserIsSelected()) {
                ProgramUserRoleCombo.IsEnabled = true;
                ProgramUserRoleCombo.ToolTip = null;
            }
            else {
                ProgramUserRoleCombo.IsEnabled = false;
                ProgramUserRoleCombo.ToolTip = "Du måste först göra ett val i fältet \"Medarbetare\" innan du gör ditt val i fältet för \"Roll\"";
            }
        }

        /// <summary>
        /// Handles every filter property change. When `UserFieldDefinitionId` changes, it shows the
        /// value controls that fit the definition's type. If the type is `Alternative`, it also
        /// fills the alternatives combo and preselects the default. When the selection isn't
        /// locked, it locks it, switches to "use selection" if needed and updates the role combo.
        /// The `finally` block then unlocks and reloads the list.
        /// </summary>
        private void CustomerListSelection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if(e.PropertyName.Equals("UserFieldDefinitionId")) {
                if(this.UserSelection.UserFieldDefinition != null && this.UserSelection.UserFieldDefinition.Type == UserFieldDefinition.DataTypeEnum.Alternative) {
                    List<Util.DataClasses.ComboBoxEntryGeneric<string, string>> list = new List<Util.DataClasses.ComboBoxEntryGeneric<string, string>>();
                    // Alternatives are split on ';', with each piece used as both id and text.
                    // "A;B" gives two entries, and an empty string gives one empty entry.
                    foreach(string alternative in this.UserSelection.UserFieldDefinition.Alternatives.Split(';')) {
                        list.Add(new Util.DataClasses.ComboBoxEntryGeneric<string, string>(alternative, alternative));
                    }
                    UserFieldTextValueCombo.ItemsSource = list;
                    UserFieldTextValueCombo.DisplayMemberPath = "Text";
                    UserFieldTextValueCombo.SelectedValuePath = "Id";
                    // Locked while the default value is set, so that setting it doesn't reload the
                    // list; the earlier lock value is restored afterwards.
                    bool oldLockSelectionUpdate;
                    oldLockSelectionUpdate = UserSelection.LockSelectionUpdate;
                    try {
                        UserSelection.LockSelectionUpdate = true;
                        UserFieldTextValueCombo.SelectedValue = this.UserSelection.UserFieldDefinition.DefaultValue;
                    }
                    finally {
                        UserSelection.LockSelectionUpdate = oldLockSelectionUpdate;
                    }
                }

                // The visibility rules come from `IsUserFieldValueControlVisible`. Controls made
                // invisible here use `Hidden`, which keeps their layout space, and the "to"
                // controls below use `Collapsed`, which frees it.
                UserFieldTextValueCombo.Visibility = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Alternative) ? Visibility.Visible : Visibility.Hidden;
                UserFieldTextValue.Visibility = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.NotSelected) || this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Text) ? Visibility.Visible : Visibility.Hidden;
                UserFieldTextValue.IsEnabled = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Text);
                UserFieldFromLabel.Visibility =
                    this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ||
                    this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) ||
                    this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number)
                    ? Visibility.Visible : Visibility.Hidden;

                datePickerUserFieldValueFrom.Visibility = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ? Visibility.Visible : Visibility.Hidden;
                UserFieldValueFrom.Visibility = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Hidden;

                UserFieldToLabel.Visibility = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) || this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Collapsed;
                datePickerUserFieldValueTo.Visibility = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ? Visibility.Visible : Visibility.Collapsed;
                UserFieldValueTo.Visibility = this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || this.UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Collapsed;
            }
            // When the selection is locked, the change has come from code that is already
            // updating, so it must not start another reload.
            if(!UserSelection.IsSelectionLockedForUpdate()) {
                int t0 = Trace.PerformanceTestStart("CustomerListSelection_PropertyChanged");
                try {
                    UserSelection.LockSelectionUpdate = true;
                    // Any change to a filter field while selection is off switches the radio
                    // button to "use selection". The radio button's own change is left out so the
                    // user's choice is not overwritten.
                    if(!UserSelection.UseSelection && !e.PropertyName.Equals("UseSelectionRB"))
                        UserSelection.UseSelectionRB = CustomerListSelection.RBUseSelection.UseSelection;

                    // A change of program user can enable or disable the role combo.
                    if(e.PropertyName.Equals("ProgramUser")) {
                        HandleProgramUserRole();
                    }
                }
                catch { }
                finally {
                    // Sets the lock to false rather than restoring an earlier value, because this
                    // block only runs after the lock was found to be off.
                    UserSelection.LockSelectionUpdate = false;
                    int t1 = Trace.PerformanceTestStart("CustomerListSelection_PropertyChanged UpdateUserSelection");
                    UpdateUserSelection();
                    Trace.PerformanceTestStop(t1);
                    int t2 = Trace.PerformanceTestStart("CustomerListSelection_PropertyChanged UpDateExpanderHeaderText");
                    UpDateExpanderHeaderText();
                    Trace.PerformanceTestStop(t2);
                    // Keeps the selected row in view after the list has been reloaded and
                    // re-sorted.
                    customerDataGrid.ScrollIntoViewSelectedFix(); // För rät radselektion
                }
                Trace.PerformanceTestStop(t0);
            }
        }

        private string GetSelectionText() {
            return UserSelection.SelectionText;
        }

        /// <summary>
        /// The summary panel shows only when a selection is in use and the expander is collapsed,
        /// since an open expander already shows the filter fields.
        /// </summary>
        private void ShowSelectionText() {
            bool isVisible = UserSelection.UseSelection && !selectionExpander.IsExpanded;
            SelectionUsedPanel.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Clicking the selection image opens the filter expander.
        /// </summary>
        private void SelectionImage_Click(object sender, MouseButtonEventArgs e) {
            selectionExpander.IsExpanded = true;
        }
/// <summary>
/// Set at the end of the first Loaded call. Later Loaded calls, such as when the control re-enters
/// the visual tree, then process data changes queued while it was away.
/// </summary>
private bool isLoadedCalled = false;
        /// <summary>
        /// `SkipRefreshTemporarily` is on for the whole handler and cleared in `finally`, even on
        /// failure. The first row is selected if none is. The column utility gets its settings key,
        /// sort list and callbacks. If the user combo has no match, the selection's program user is
        /// forced to null. The group images follow `UseGrouping`.
        /// </summary>
        private void CustomerListSuc_Loaded(object sender, RoutedEventArgs e) {
            try {
                int t0 = Trace.PerformanceTestStart("CustomerListSuc_Loaded()");
                if(!App.IsRunning) return;

                plCustomer.SkipRefreshTemporarily = true;

                if(customerDataGrid.SelectedIndex == -1) {
                    customerDataGrid.SelectedIndex = 0;
                }
                if(isLoadedCalled) {
                    UserSelection.LockSelectionUpdate = true;
                    // Pending events are handled under a selection lock, so the combo rebuild
                    // inside can't reload the list through the selection handler.
                    HandlePendingDataAffectedEvents();
                    UserSelection.LockSelectionUpdate = false;
                }

                SelectionText.Content = GetSelectionText();
                ShowSelectionText();

                // Gives `plCustomer` the column utility's list of columns to display.
                plCustomer.GetListOfColumnsToDisplayHandler = columnUtil.GetListOfColumnsToDisplayHandler;
                ConvertColumnSettingsIfNeeded("CLS_CDG"); // Column widths are shown differently so a fix is needed.

                columnUtil.OriginalListFieldEntries = GetCompleteCustomerFldList();
                columnUtil.Init(customerDataGrid, this, "CLS_CDG", CustomerListSuc.cdgSortDescriptions, ValidateSelectedColumnsHandler, DataGridColumnsChangedHandler);
                columnUtil.HandleColumnVisibility = HandleColumnVisibility; 
                // Säkerställ korrekt urval på programanvändare
                if(ProgramUserCombo.SelectedIndex == -1) {
                    this.UserSelection.ProgramUser = null;
                    ProgramUserCombo.SelectedValue = null;
                }
                isLoadedCalled = true;
                if(UseGrouping) {
                    Customer.SetGroupImages();
                }
                else {
                    Customer.ClearGroupImages();
                }
                Trace.PerformanceTestStop(t0);
            }
            catch(Exception ex) {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
            finally {
                plCustomer.SkipRefreshTemporarily = false;
            }
        }

        #region WPFUtil.DataGridColumnUtil.DataGridColumnUtil handling

        /// <summary>
        /// Accepts a column choice only if it includes `CustomerNo` or `DisplayName`, so every row
        /// stays identifiable. An empty choice fails, shows an error and returns false.
        /// </summary>
        internal bool ValidateSelectedColumnsHandler(IEnumerable<WPFUtil.DataGrid.ListFieldEntry> selectedColumns) {
            bool gotInfoKey = false;
            foreach(WPFUtil.DataGrid.ListFieldEntry lfe in selectedColumns) {
                if(lfe.Fld.StrEq("CustomerNo") || lfe.Fld.StrEq("DisplayName")) {
                    gotInfoKey = true;
                    break;
                }
            }
            if(!gotInfoKey) {
                WPFUtil.Message.Message.Error("Någon av kolumnerna Kundnummer eller Namn måste finnas med i listan över valda kolumner.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called after the column choice changes. It reloads through `plCustomer`, which was given
        /// the column handler in Loaded, and then re-sorts and refilters.
        /// </summary>
        internal void DataGridColumnsChangedHandler() {
            plCustomer.RefreshAll();
            this.RefreshView();
        }
        #endregion

        /// <summary>
        /// Acts only while the first column is the image column. It sets or clears the customers'
        /// group images from the stored grouping setting, keeps that column visible and shows the
        /// header image matching the setting. Both header images are created together, so checking
        /// one for null covers both.
        /// </summary>
        private void HandleColumnVisibility() {
            if(customerDataGrid != null && customerDataGrid.Columns != null && customerDataGrid.Columns.Count > 0 && customerDataGrid.Columns[0].SortMemberPath.Equals("IsGroupParent")) {
                bool use = App.ProgramUserAppSettings.GetGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel);
                if(use) {
                    Customer.SetGroupImages();
                }
                else {
                    Customer.ClearGroupImages();
                }
                customerDataGrid.Columns[0].Visibility = Visibility.Visible;
                if(groupColumnHeaderImageGrouped != null) {
                    if(use) {
                        groupColumnHeaderImageGrouped.Visibility = Visibility.Visible;
                        groupColumnHeaderImageUngrouped.Visibility = Visibility.Collapsed;
                    }
                    else {
                        groupColumnHeaderImageGrouped.Visibility = Visibility.Collapsed;
                        groupColumnHeaderImageUngrouped.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Only the `GroupCustomers` property matters here; the constructor and the `UseGrouping`
        /// setter also call this directly.
        /// </summary>
        private void CustomerMuc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("GroupCustomers")) {
                HandleColumnVisibility();
            }
        }

        /// <summary>
        /// Stored settings that don't start with '=' get a fixed prefix and are saved back. "abc"
        /// becomes "=23|abc", so the next call sees '=' and leaves it alone. Empty settings are
        /// skipped.
        /// </summary>
        private void ConvertColumnSettingsIfNeeded(string dataGridKey) {
            string settings = App.ProgramUserAppSettings.GetColumnSettings(dataGridKey);
            if (!settings.IsEmpty() && settings[0] != '=') {
                settings = "=23|" + settings;
                App.ProgramUserAppSettings.StoreColumnSettings(dataGridKey, settings);
            }
        }

        /// <summary>
        /// Reloads the customers; when the container has a form open, it also removes the pending
        /// `Customer` data event.
        /// </summary>
        private void Handle_DataAffectedEvent_Customer() {
            plCustomer.RefreshAll();
            if(_containerMuc.sucForm != null)
                RemoveDataAffectedEvent(typeof(Customer));
        }

        /// <summary>
        /// While this control's container is the current one, a `Customer` data change triggers a
        /// save check. The list then reloads and re-sorts only if `plCustomer` has no unsaved
        /// changes, so a refresh can't discard edits. Other event types are ignored in this case.
        /// When the container isn't current, the base class handles the event. Errors are reported
        /// and not thrown again.
        /// </summary>
        protected override void Handle_DataAffectedEvent(object sender, WPFUtil.Events.DataAffectedEventArgs e) {
            try {
                if(_containerMuc == App.CurrentMuc) {
                    if(e is AppDataAffectedEventArgs && (e as AppDataAffectedEventArgs).AffectedDataType == typeof(Customer)) {
                        WPFUtil.PLRecalcableSupport.PLRecalcableHelper.CheckQuerySaveDone();
                        if(!plCustomer.IsDataModified) {
                            plCustomer.RefreshAll();
                            this.RefreshView();
                            customerDataGrid.ScrollIntoViewSelectedFix();
                        }
                    }
                }
                else {
                    base.Handle_DataAffectedEvent(sender, e);
                }
            }
            catch(Exception ex) {
                Debug.ExceptionAlert(ex);
            }
        }

        /// <summary>
        /// Runs on Loaded calls after the first. The customer list is reloaded unless
        /// `App.SkipRefresh` is set, and a queued `Customer` event reloads it only if that hasn't
        /// happened yet. A queued `ProgramUser` event rebuilds the user combo once, no matter how
        /// many such events there are. The queue is then set to null.
        /// </summary>
        private void HandlePendingDataAffectedEvents() {
            bool didRefresh = false;
            bool didRefreshUserList = false;
            if(!App.SkipRefresh) {
                plCustomer.RefreshAll();
                didRefresh = true;
            }
            if(pendingDataAffectedEvents != null) {
                foreach(WPFUtil.Events.DataAffectedEventArgs e in pendingDataAffectedEvents) {
                    if(e.AffectedDataType == typeof(Customer)) {
                        if(!didRefresh) {
                            plCustomer.RefreshAll();
                            didRefresh = true;
                        }
                    }
                    else if(e.AffectedDataType == typeof(ProgramUser)) {
                        if(!didRefreshUserList) {
                            ProgramUserCombo.SetItemsSource(CustomerListSuc.GetCachedComboSelectionProgramUser());
                            didRefreshUserList = true;
                        }
                    }
                }
                pendingDataAffectedEvents = null;
            }
        }

        /// <summary>
        /// The grid the base class works on.
        /// </summary>
        public override ExtDataGrid ListDataGrid {
            get { return customerDataGrid; }
        }

        /// <summary>
        /// Lets the base class update the grid, then shows the current row count.
        /// </summary>
        public void HandlePLCustomer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            UpdateListboxHandler(sender, e, plCustomer);
            if (plCustomer.BusinessObjectList != null) {
                NoOfCustomersLabel.Content = plCustomer.BusinessObjectList.Count.ToString();
            }

        }

        /// <summary>
        /// If the view has no sort, the saved order is restored; if that is also empty, rows sort
        /// by `DisplayName` ascending. If a sort exists, it is copied and applied again through
        /// `customerDataGrid.Sort`, so a reload or grouping change keeps the user's order. The copy
        /// means `Sort` gets a separate collection from the view's own `SortDescriptions`.
        /// </summary>
        public override void SortList() {
            if(customerDataGrid.Items != null) {
                if(customerDataGrid.Items.SortDescriptions.Count == 0) {
                    columnUtil.RestoreSortOrder(customerDataGrid);
                    if(customerDataGrid.Items.SortDescriptions.Count == 0) {
                        SortDescriptionCollection sds = new SortDescriptionCollection();
                        if(sds.Count == 0) {
                            sds.Add(new SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));
                        }
                        customerDataGrid.Sort(sds, this);
                    }
                }
                else {


                    SortDescriptionCollection sds = new SortDescriptionCollection();
                    foreach(SortDescription sd in customerDataGrid.Items.SortDescriptions) {
                        sds.Add(sd);
                    }
                    customerDataGrid.Sort(sds,this);
                }
            }
        }

        /// <summary>
        /// With grouping on, a customer passes when it has a `GroupParent` and is a group parent,
        /// isn't a group member, or has a parent that is expanded or `ExpandedFrozen`. A member
        /// whose parent is collapsed is hidden, and a customer with a null `GroupParent` never
        /// shows. With grouping off, every row passes.
        /// </summary>
        protected override bool FilterList(object o) {
            if(App.ProgramUserAppSettings.GetGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel)) {
                Customer cust = o as Customer;
                return cust != null && cust.GroupParent != null && (cust.IsGroupParent || !cust.IsGroupMember || ExpandedCustomers.Contains(cust.GroupParent.CustomerId) || cust.GroupParent.IsGroupParentExpanded == Customer.GroupParentExpanded.ExpandedFrozen);
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Used when a customer has to be shown. If its `IsGroupParentRead` is set and its parent
        /// is neither expanded nor frozen, the parent is added to `ExpandedCustomers`, marked
        /// `ExpandedDynamic` in `plCustomer.CustomerList` and the view is refreshed. This requires
        /// `GroupParentCustomerId` to have a value and `GroupParent` to be set.
        /// </summary>
        public override void MakeRecordVisible(object bo) {
            if(this != null && bo is Customer) {
                Customer cust = bo as Customer;
                if(cust.IsGroupParentRead) {
                    if(!ExpandedCustomers.Contains(cust.GroupParentCustomerId.Value) && cust.GroupParent.IsGroupParentExpanded != Customer.GroupParentExpanded.ExpandedFrozen) {
                        ExpandedCustomers.Add(cust.GroupParentCustomerId.Value);
                        plCustomer.CustomerList[plCustomer.GetBOIndexFromUniqueId(cust.GroupParentCustomerId)].IsGroupParentExpanded = Customer.GroupParentExpanded.ExpandedDynamic;
                        this.RefreshView(); // Resort everything.
                    }
                }
            }
        }

        /// <summary>
        /// The sort must come first because grouped and ungrouped orders differ. Assigning `Filter`
        /// afterwards makes the default collection view apply `FilterList` again.
        /// </summary>
        public override void RefreshView() {
            this.SortList(); // Påverkas av group vs ej
            ListCollectionView lcv = System.Windows.Data.CollectionViewSource.GetDefaultView(this.customerDataGrid.ItemsSource) as System.Windows.Data.ListCollectionView;
            lcv.Filter = FilterList;
        }

        #region ListSucBase (static and abstract methods ovrerride)

        /// <summary>
        /// Passes the press to the shared handler in the base class.
        /// </summary>
        private void CustomerDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            ListSucDataGrid_PreviewMouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// Sort changes can raise selection changes while sort descriptions are being added; those
        /// are ignored, so `plCustomer`'s selected index only follows real user selections.
        /// </summary>
        private void CustomerDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if(ExtDataGrid.SkipSelectionChangedDuringSortDescriptionsAdd)
                return;
            Timer t = new Timer();
            plCustomer.EntityListSelectedIndex = plCustomer.GetBOIndexFromBusinessObject(customerDataGrid.SelectedItem);
            t.DebugWrite("CustomerDataGrid_SelectionChanged");
        }
        /// <summary>
        /// `ActivatingSuc` keeps the activation from re-entering itself. For an id, the list is
        /// loaded if needed and the matching customer selected. If that customer isn't selected
        /// afterwards, for example because the filter hides it, and a go-to-record call started
        /// less than 1000 ms ago, an error is shown and that timer is stopped and cleared.
        /// `ActivatingSuc` is set back to null in `finally`.
        /// </summary>
        public override void ActivateSucWithInfo(ActivateMucInfo activateInfo) {
            try {
                if(ActivatingSuc == null) {
                    ActivatingSuc = this;
                    if(activateInfo != null && activateInfo.Id != null) {
                        if(plCustomer.BusinessObjectList == null)
                            plCustomer.RefreshAll();
                        plCustomer.EntityListSelectedIndex = plCustomer.GetBOIndexFromUniqueId(activateInfo.Id);
                        if (plCustomer.Selected == null || !plCustomer.Selected.CustomerId.Equals(activateInfo.Id)) {
                            if (ListFormMucBase.LastGotoRecordCall != null && ListFormMucBase.LastGotoRecordCall.ElapsedMilliseconds < 1000) {
                                WPFUtil.Message.Message.Error("Du kan inte gå direkt till kunden. Det kan bero på att du använder urval i kundregistret.");
                                ListFormMucBase.LastGotoRecordCall.Stop();
                                ListFormMucBase.LastGotoRecordCall = null;
                            }
                        }
                    }
                }
            }
            finally {
                ActivatingSuc = null;
            }
        }
        #endregion

        /// <summary>
        /// Asks to save pending changes first and stops if the user cancels. It clears the three
        /// date pickers and resets the selection, then reloads the list and header outside the try
        /// block. An exception is reported and thrown again, so the reload is skipped.
        /// </summary>
        private void btnResetSelection_Click(object sender, RoutedEventArgs e) {
            try {
                if(App.QuerySave().IsCanceled) return;
                datePickerUserFieldValueFrom.SelectedDate = null;
                datePickerUserFieldValueTo.SelectedDate = null;
                datePickerAccountingDate.SelectedDate = null;
                UserSelection.ResetSelection();
            }
            catch (Exception ex) {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
            UpdateUserSelection();
            UpDateExpanderHeaderText();
        }

        /// <summary>
        /// A collapsed expander shows the summary text instead of the fields.
        /// </summary>
        private void CollapseSelection(object sender, RoutedEventArgs e) { // Expander collapse eventhandler
            SelectionText.Content = GetSelectionText();
            ShowSelectionText();
        }

        /// <summary>
        /// The summary is emptied while the expander is open because the fields themselves are
        /// visible.
        /// </summary>
        private void ExpandSelection(object sender, RoutedEventArgs e) { // Expander expand eventhandler
            SelectionText.Content = string.Empty;
            ShowSelectionText();
        }

        /// <summary>
        /// Writes the current filter to the program user's settings, which the constructor reads
        /// back through `LoadSelection`.
        /// </summary>
        public void SaveSelection() {
            UserSelection.Store(App.ProgramUserAppSettings);
        }

        /// <summary>
        /// Opens the collaboration form for the selected customer's id; this requires a selected
        /// customer.
        /// </summary>
        private void menuItemInviteToVismaOnline_Click(object sender, RoutedEventArgs e) {
            Bureau.BureauUtil.OnlineUtil.BringUpVOCollaborationForm(this.plCustomer.Selected.CustomerId);
        }
       

        #region DatePicker stuff

        /// <summary>
        /// When focus leaves a date picker, text that parses is rewritten as a short date, and text
        /// that parses to null is cleared. Text that doesn't parse is left as typed.
        /// </summary>
        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            DatePicker dp = sender as DatePicker;
            DateTime? dt = null;
            if(dp != null && StringExtension.TryParseDateTime(dp.Text, ref dt)) {
                if(dt != null)
                    dp.Text = dt.Value.ToShortDateString();
                else
                    dp.Text = string.Empty;
            }
        }

        /// <summary>
        /// Return, Space or Escape normalizes the typed date in the same way, using the "d" format,
        /// and always closes the dropdown. Events already handled are ignored.
        /// </summary>
        private void datePicker_PreviewKeyDown(object sender, KeyEventArgs e) {
            DatePicker dp = sender as DatePicker;
            if(dp != null && !e.Handled) {
                if(e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.Escape) {
                    DateTime? dt = null;
                    if(StringExtension.TryParseDateTime(dp.Text, ref dt)) {
                        if(dt != null)
                            dp.Text = dt.Value.ToString("d");
                        else
                            dp.Text = string.Empty;
                    }
                    dp.IsDropDownOpen = false;
                }
            }
        }

        /// <summary>
        /// Sends date changes through the helper in a fixed order: query change (which may ask to
        /// save), change, then recalc. The recalc step ends in `PLRecalc` below, which copies the
        /// date into the selection.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
            this.pLRecalcableHelper.PLQueryChange_Fix(sender, e);
            this.pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
            this.pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
        }

        public override void PLChange(object sender, RoutedEventArgs e) {
            base.PLChange(sender, e);
        }

        /// <summary>
        /// Förändrat värde i kontroll kan ev. behöva sparas eller visas annat värde om värde förändras.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override bool PLQueryChange(object sender, RoutedEventArgs e) {
            // Unsaved changes must be saved or discarded first; a cancel returns false so the
            // control change is refused.
            if(App.QuerySave().IsCanceled) return false;
            return base.PLQueryChange(sender, e);
        }

        /// <summary>
        /// När värde i sida förändras i ett event som inte anropas efter förändring av tex text i textboxen, utan ska göra om kontropps utseende eller om man vill göra gränsfall innan data utöver rekalk sparas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void PLRecalc(object sender, EventArgs e) {
            // Copies the changed date picker into the selection after the base recalc. The
            // user-field from/to values are stored as ISO date strings, or an empty string when
            // cleared. The accounting date is stored as a nullable date. Each setter raises a
            // selection change, which reloads the list.
            base.PLRecalc(sender, e);
            if (sender == datePickerUserFieldValueFrom) {
                if (datePickerUserFieldValueFrom.SelectedDate.HasValue)
                    UserSelection.UserFieldValueFrom = datePickerUserFieldValueFrom.SelectedDate.Value.ToStringISODate();
                else
                    UserSelection.UserFieldValueFrom = string.Empty;
            }
            else if(sender == datePickerUserFieldValueTo) {
                if(datePickerUserFieldValueTo.SelectedDate.HasValue)
                    UserSelection.UserFieldValueTo = datePickerUserFieldValueTo.SelectedDate.Value.ToStringISODate();
                else
                    UserSelection.UserFieldValueTo = string.Empty;
            }
            else if(sender == datePickerAccountingDate) {
                if(datePickerAccountingDate.SelectedDate.HasValue)
                    UserSelection.AccountingDate = datePickerAccountingDate.SelectedDate.Value;
                else
                    UserSelection.AccountingDate = null;
            }
        }

        /// <summary>
        /// Callback för start av editering (oftast första tecknet i Textbox)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void PLStartEditing(object sender, RoutedEventArgs e) {
            base.PLStartEditing(sender, e);
        }

        #endregion

        #region IGroupable Members

        /// <summary>
        /// Settings key the grouping setting is stored under.
        /// </summary>
        public string Label {
            get { return ProgramUserAppSettings.GroupCustomersLabel; }
        }

        /// <summary>
        /// Reads and writes the `GroupList` check state of the current `CustomerMuc`. Without one,
        /// the getter returns false and the setter does nothing. Setting it also updates the column
        /// images through `CustomerMuc_PropertyChanged`.
        /// </summary>
        public bool UseGrouping {
            get {
                CustomerMuc cm = App.CurrentMuc as CustomerMuc; 
                return cm == null ? false : cm.GroupList.IsChecked.HasValue && cm.GroupList.IsChecked.Value;
            }
            set {
                CustomerMuc cm = App.CurrentMuc as CustomerMuc; 
                if(cm != null) {
                    cm.GroupList.IsChecked = value;
                    CustomerMuc_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("GroupCustomers"));
                }
            }
        }

        /// <summary>
        /// With grouping on, it returns the property names that link a customer to its group parent
        /// and the unique field, and returns true. With grouping off, all three outputs are empty
        /// strings and it returns false.
        /// </summary>
        public bool GetGroupInfo(out string groupParentPropertyName, out string groupParentIdField, out string uniqueField) {
            if(App.ProgramUserAppSettings.GetGroupCustomers(ProgramUserAppSettings.GroupCustomersLabel)) {
                groupParentPropertyName = "GroupParent";
                groupParentIdField = "GroupParentCustomerId";
                uniqueField = "CustomerNo";
                return true;
            }
            else {
                groupParentPropertyName = string.Empty;
                groupParentIdField = string.Empty;
                uniqueField = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Compares the selected customer's group parent id with its original copy. Original null
        /// and current X gives true, both null gives false, and both X gives false. Without an
        /// original, any parent id counts as a change, and with no selection it returns false.
        /// </summary>
        public bool HasGroupChanged() {
            if(plCustomer.Selected != null) {
                Guid? p1;
                if(plCustomer.Selected.OriginalBusinessObject != null) {
                    p1 = plCustomer.Selected.GroupParentCustomerId;
                    Guid? p2 = (plCustomer.Selected.OriginalBusinessObject as Customer).GroupParentCustomerId;
                    if(p1.HasValue != p2.HasValue)
                        return true;
                    else if(!p1.HasValue)
                        return false;
                    else
                        return p1.GetValueOrDefault() != p2.GetValueOrDefault();
                }
                else {
                    p1 = plCustomer.Selected.GroupParentCustomerId;
                    return p1.HasValue;
                }
            }
            return false;
        }
        #endregion
    }
}
