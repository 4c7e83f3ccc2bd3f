/*
 * Builds the customer detail form: the constructor binds every tab to the customer presentation
 * object, fills the lookup combos, sets up the documents grid, folder tree, file watcher and file
 * commands, then hooks session and unload events. The folders tree and files grid context menus
 * are rebuilt or adjusted each time they open, so which items appear follows the current selection
 * and mouse position. RefreshSuc and Handle_DataAffectedEvent run after construction and reload
 * the notes, the group-parent list and the category and line-of-trade combos when related data
 * changes elsewhere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.IO;

using BureauServer.BusinessObjects;
using BureauServer;
using static BureauServer.ServerBLL;
using Bureau.BureauUtil;
using WPFUtil.DataGridColumnUtil;
using Bureau.UserControls;
using Bureau.Dialogs;
using WPFUtil.IO;
using WPFUtil.WindowSupport;
using WPFUtil.Command;
using Util.Diagnostics;
using Util.Object;

using static BureauServer.BusinessObjects.Customer;

namespace Bureau
{
	/// <summary>
	/// Interaction logic for CustomerFormSuc.xaml
	/// </summary>
	public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer, IDragDropSupport
	{
		/// <summary>
		/// Backing collection for the documents grid; it becomes the grid's ItemsSource in the
		/// constructor, so adding or removing items here changes the displayed rows.
		/// </summary>
		private ObservableCollection<FileInfoItem> files = new ObservableCollection<FileInfoItem>();
		private DataGridColumnUtil filesGridColumnUtil = new DataGridColumnUtil();
		/// <summary>
		/// Created unconfigured; the constructor sets its filters and leaves events switched off,
		/// and no path is assigned here.
		/// </summary>
		private FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
		/// <summary>
		/// Fixed choices for the customer type combo, pairing each enum code with its Swedish
		/// display label.
		/// </summary>
		protected List<CustomerTypeEntry> customerTypes = new List<CustomerTypeEntry>()
		{
			new CustomerTypeEntry(CustomerTypeEnum.AB, "Aktiebolag/ek.för"),
			new CustomerTypeEntry(CustomerTypeEnum.Stiftelse, "Ideell förening/Stiftelse"),
			new CustomerTypeEntry(CustomerTypeEnum.HB, "Handels-/Kommanditbolag"),
			new CustomerTypeEntry(CustomerTypeEnum.EnskildFirma, "Enskild firma"),
			new CustomerTypeEntry(CustomerTypeEnum.Privatperson, "Privatperson")
		};
		/// <summary>
		/// Fixed choices for the customer status combo, pairing each status code with its label.
		/// </summary>
		protected List<CustomerStatusEntry> customerStatuses = new List<CustomerStatusEntry>()
		{
			new CustomerStatusEntry(CustomerStatusEnum.Active,     "Aktiv"),
			new CustomerStatusEntry(CustomerStatusEnum.NotActive,    "Inaktiv"),
			new CustomerStatusEntry(CustomerStatusEnum.Prospect, "Presumtiv"),
			new CustomerStatusEntry(CustomerStatusEnum.Stakeholder,  "Intressent")
		};
		/// <summary>
		/// Fixed choices for the VAT period combo, with NotUsed as the "not applicable" option.
		/// </summary>
		protected List<VATPeriodEntry> vATPeriods = new List<VATPeriodEntry>()
		{
			new VATPeriodEntry(VATPeriodEnum.NotUsed,              "Ej aktuellt"),
			new VATPeriodEntry(VATPeriodEnum.OneMonth,  "1 månad efter redovisad period"),
			new VATPeriodEntry(VATPeriodEnum.TwoMonths, "2 månader efter redovisad period"),
			new VATPeriodEntry(VATPeriodEnum.Quarter,            "Kvartalsmoms"),
			new VATPeriodEntry(VATPeriodEnum.Year,               "Årsmoms")
		};
		/// <summary>
		/// Month and Quarter labels come from Customer.GetPeriodicSummaryPeriodName, so they read
		/// the same as wherever else that method supplies the name; only NotUsed has a literal
		/// label.
		/// </summary>
		protected List<PeriodicSummaryEntry> periodicSummaryPeriods = new List<PeriodicSummaryEntry>()
		{
			new PeriodicSummaryEntry(PeriodicSummaryPeriodEnum.NotUsed, "Ej aktuellt"),
			new PeriodicSummaryEntry(PeriodicSummaryPeriodEnum.Month,     Customer.GetPeriodicSummaryPeriodName(PeriodicSummaryPeriodEnum.Month)),
			new PeriodicSummaryEntry(PeriodicSummaryPeriodEnum.Quarter,   Customer.GetPeriodicSummaryPeriodName(PeriodicSummaryPeriodEnum.Quarter))
		};

		string dropDir = string.Empty;
		/// <summary>
		/// Starts true because the basic info tab is treated as selected when the form opens.
		/// </summary>
		private bool _custBasicInfoTabItemIsSelected = true;

		public CustomerFormSuc(CustomerMuc containerMuc, PLCustomer plCustomer)
			: base(Alsavan.ManagedDBLock.LockType.CUSTOMER_SUC)
		{
			// Each PerformanceTestStart returns a key that the matching PerformanceTestStop needs:
			// this outer key is stopped at the end of setup, and the InitializeComponent key is
			// stopped right after the drag-drop and lock objects are created.
			int header_performance_testkey = Trace.PerformanceTestStart("CustomerFormSuc() ##### ");

			int initialize_componen_test_key = Trace.PerformanceTestStart("CustomerFormSuc() InitializeComponent()");
			try
			{
				this.InitializeComponent();
				this.ConnectLayoutEvents();
				// When the application is not running or help ids are being generated, the
				// constructor stops here with only the layout built: no data contexts, combos,
				// handlers or command bindings are set up.
				if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
					return;
			}
			catch (Exception exc)
			{
				Trace.ExceptionWrite("CustomerFormSuc after InitializeComponent", exc);
				Util.Diagnostics.Debug.ExceptionAlert(exc);
				throw exc;
			}

			try
			{

				_dragDropSupport = new DragDropSupport(this);

				// The lock types are combined with a bitwise OR, so one MultiLock covers all three
				// kinds.
				_multiLock = new MultiLock(Alsavan.ManagedDBLock.LockType.CUSTOMER_POC | Alsavan.ManagedDBLock.LockType.CUSTOMER_PERSON | Alsavan.ManagedDBLock.LockType.MISSION_SUC);


				Trace.PerformanceTestStop(initialize_componen_test_key);

				this.plCustomer = plCustomer;

				_containerMuc = containerMuc;

				// Init data-cintext
				this.SurroundingGrid.DataContext = plCustomer;
				// The sub-controls and the note control get this form as their Container, which is
				// how they reach back into it.
				this.customerPersonsUC.Container = this;
				this.customerMissionsUC.Container = this;

				this.noteUC.Container = this;
				this.noteUC.plNote = new PLNote(false);
				this.noteUC.Selection.DataContext = this.noteUC.UserSelection;
				this.DataContext = plCustomer;
				// "Selected." matches plCustomer's Selected member, the current customer that
				// RefreshSuc also reads.
				this.DBFieldDataContextSubPath = "Selected.";
                this.DBFieldTableId = (short)BureauServer.Database.DatabaseDefinition.TableId.Customers;

				// Each tab item gets the form as DataContext while the grid inside it gets
				// plCustomer, so bindings on the tab item resolve against form members and
				// bindings in the tab content resolve against the customer object.
				this.HeaderTab2DockPanel.DataContext = this;
				this.custStatusTabItem.DataContext = this;
				this.custStatusSurroundingGrid.DataContext = plCustomer;

				this.custBasicInfoTabItem.DataContext = this;
				this.custBasicInfoSurroundingGrid.DataContext = plCustomer;

				this.custMoreTabItem.DataContext = this;
				this.custMoreSurroundingDockPanel.DataContext = plCustomer;

				this.custMissionsTabItem.DataContext = this;
				this.custMissionsSurroundingGrid.DataContext = plCustomer;

				this.custStartTabItem.DataContext = this;
				this.custStartSurroundingGrid.DataContext = plCustomer;

				this.custContactsTabItem.DataContext = this;
				this.custContactsSurroundingGrid.DataContext = plCustomer;

				this.custNotesTabItem.DataContext = this;
				this.custNotesSurroundingGrid.DataContext = plCustomer;

				this.custSMSTabItem.DataContext = this;
				this.custSMSSurroundingGrid.DataContext = plCustomer;

				this.custEmailTabItem.DataContext = this;
				this.custEmailSurroundingGrid.DataContext = plCustomer;

				this.custDocumentTabItem.DataContext = this;
				this.custDocumentSurroundingGrid.DataContext = plCustomer;

				// These fields show a clickable image; the handlers run the phone, email and home
				// page actions for the displayed values.
				this.PhoneMobile.ImageClickHandler = this.PhoneMobileBtn_Click;
				this.Email.ImageClickHandler = this.EmailBtn_Click;
				this.HomePage.ImageClickHandler = this.HomePageBtn_Click;

				// The files grid's paste item is added or removed each time its context menu
				// opens; see OpenFilesContextMenuOpening.
				this.filesGrid.ContextMenuOpening += new ContextMenuEventHandler(this.OpenFilesContextMenuOpening);

				this.CustomerType.InitCombo(this.customerTypes, "Text", "Code");
				this.CustomerStatus.InitCombo(this.customerStatuses, "Text", "Code");
				this.CivilStatus.InitCombo(civilStatuses, "Text", "Code");
                // The list is passed as a lambda, so the categories are fetched through
                // plCustomer.ServerBLL when the combo asks for them rather than now.
                this.CustomerCategory.InitCombo(
                   () => plCustomer.ServerBLL.CustomerCategories.GetSelList()
                   , "CustomerCategoryId"
                   , new List<WPFUtil.DataGrid.ListFieldEntry> {
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Kategori", Fld = "Category"},
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Beskrivning", Fld = "Description" }});
                // The edit button is only added when the session uses the server database and the
                // user holds the matching authority; otherwise the combo has no button.
                if (App.CurrentSession.ServerDatabase && App.HasAuthority(AuthorityItemEnum.ShowCustomerCategory))
                    this.CustomerCategory.InitButton("Ny/ändra...", this.customerCategory_ComboDialogClick);

                this.LineOfTrade.InitCombo(
                   () => this.plCustomer.ServerBLL.LinesOfTrade.GetSelList()
                   , "LineOfTradeName"
                   , "LineOfTradeId");
                if (App.CurrentSession.ServerDatabase && App.HasAuthority(AuthorityItemEnum.ShowLinesOfTrade))
                    this.LineOfTrade.InitButton("Ny/ändra...", this.lineOfTrade_ComboDialogClick);

                this.CustomerResp.ResetDisplyLimitation();
				this.CustomerResp.DisplayMemberPath = "DisplayName";
				this.CustomerResp.DataContext = this.plCustomer;
                // The combo starts from the cached program-user list and is also given
                // ReadCustomerRespFromDatabase as a second source.
                this.CustomerResp.InitCombo(CustomerListSuc.GetCachedListOfProgramUsers(), ReadCustomerRespFromDatabase, "ProgramUserId", new List<WPFUtil.DataGrid.ListFieldEntry> {
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Signatur", Fld = "Signature"},
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Förnamn", Fld = "FirstName" },
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Efternamn", Fld = "LastName" }});
				this.CustomerResp.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());

				this.VATPeriod.InitCombo(this.vATPeriods, "Text", "Code");
				this.PeriodicSummaryPeriod.InitCombo(this.periodicSummaryPeriods, "Text", "Code");

				this.GroupParentCustomer.DisplayMemberPath = "DisplayName";
				this.GroupParentCustomer.DataContext = this.plCustomer;
                // Loaded with Guid.Empty at construction; RefreshSuc reloads it with the selected
                // customer's id once one is known.
                this.GroupParentCustomer.InitCombo(
                   () => plCustomer.ServerBLL.Customers.GetPossibleGroupParents(System.Guid.Empty),
                   "CustomerId"
                   , new List<WPFUtil.DataGrid.ListFieldEntry> {
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Kundnr", Fld = "CustomerNo"},
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Namn", Fld = "DisplayName" },
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Organisationsnr", Fld = "DisplayOrgNo" }});
				this.GroupParentCustomer.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());

				// The country list is converted to plain objects so an anonymous entry can be
				// added beside the Country items.
				var _countryList = ObjectHelper.ToListOfBaseClassObjects<Country, object>(ServerBLL.CountryList);
				// Appending an entry with a null CountryId and an empty name gives a blank choice
				// at the end of the list that sets the value to null; if the conversion returns
				// null, no entry is added and ItemsSource is null.
				if (_countryList != null) _countryList.Add(new { CountryId = (System.Guid?)null, CountryNative = string.Empty });
				this.Country.ItemsSource = _countryList;
				this.Country.DisplayMemberPath = "CountryNative";
				this.Country.SelectedValuePath = "CountryId";
				this.Country.DataGridFieldList = new List<WPFUtil.DataGrid.ListFieldEntry> {
														new WPFUtil.DataGrid.ListFieldEntry{ Fld = "CountryNative" }  };

                this.MotherOrgNo.InitCombo(
                   () => plCustomer.ServerBLL.Customers.GetSelBOList(),
                   "OrgNo"
                   , new List<WPFUtil.DataGrid.ListFieldEntry> {
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Organisationsnr", Fld = "DisplayOrgNo" },
														new WPFUtil.DataGrid.ListFieldEntry{ Hdr = "Namn", Fld = "DisplayName" }});
				this.MotherOrgNo.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());
				// The text box shows DisplayOrgNo while the selected value is OrgNo, as set in
				// InitCombo above.
				this.MotherOrgNo.TextBoxFormatString = "DisplayOrgNo";
				this.MotherOrgNo.LayoutUpdated += new EventHandler(this.MotherOrgNo_LayoutUpdated);

				this.userFieldsUserControl.PLRecalcableHelper = this.pLRecalcableHelper;

				// User-field widths follow the basic-info grid: the name width is columns 0 and 1
				// together and the value width is column 2, so columns of 100, 20 and 180 give 120
				// and 180. With fewer than three columns the fixed 120 and 200 are used.
				if (this.GridCustBasicInfo1VU.ColumnDefinitions != null && this.GridCustBasicInfo1VU.ColumnDefinitions.Count > 2)
				{
					this.userFieldsUserControl.NameWidth = this.GridCustBasicInfo1VU.ColumnDefinitions[0].Width.Value + this.GridCustBasicInfo1VU.ColumnDefinitions[1].Width.Value;
					this.userFieldsUserControl.ValueWidth = this.GridCustBasicInfo1VU.ColumnDefinitions[2].Width.Value;
				}
				else
				{
					this.userFieldsUserControl.NameWidth = 120;
					this.userFieldsUserControl.ValueWidth = 200;
				}

				// The user-fields expander is shown only when at least one customer user field
				// definition exists.
				this.userFieldExpander.Visibility = App.CurrentSession.CustomerUserFieldDefinitionHandler.UserFieldDefinitions.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

				// INIT DATA GRID FILE
				List<WPFUtil.DataGrid.ListFieldEntry> filesFieldList = new List<WPFUtil.DataGrid.ListFieldEntry>();
                WPFUtil.DataGrid.Columns.Add(this.filesGrid, filesFieldList);
				// Binding to the ObservableCollection means later changes to files update the grid
				// without resetting ItemsSource.
				this.filesGrid.ItemsSource = this.files;

				this.filesGrid.CanUserAddRows = false;
				this.filesGrid.CanUserDeleteRows = false;
				this.filesGrid.CanUserReorderColumns = false;
				this.filesGrid.CanUserResizeColumns = true;
				this.filesGrid.CanUserResizeRows = false;
				this.filesGrid.CanUserSortColumns = true;
				this.filesGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;
				// Extended full-row selection lets several files be selected at once for the copy,
				// cut and delete commands.
				this.filesGrid.SelectionMode = DataGridSelectionMode.Extended;
				this.filesGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
				this.filesGrid.IsTabStop = false;
				this.filesGrid.Focusable = false;
				this.filesGrid.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(filesGrid_GotKeyboardFocus);
				this.filesGrid.PreviewKeyDown += new KeyEventHandler(FilesGrid_PreviewKeyDown);
				this.filesGrid.MouseDoubleClick += new MouseButtonEventHandler(FilesGrid_MouseDoubleClick);
				this.filesGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(filesGrid_PreviewMouseLeftButtonDown);
				this.filesGrid.PreviewMouseMove += new MouseEventHandler(filesGrid_PreviewMouseMove);

				this.filesGridColumnUtil.InitHelper(new DataGridColumnUtilHelper());
				// The column layout for this grid is stored under the key "CFS_FG".
				this.filesGridColumnUtil.Init(this.filesGrid, null, "CFS_FG", null);

				// Only file and directory name changes are watched, in all subdirectories; events
				// stay off here, so nothing is raised until another part of the form enables them.
				this.fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
				this.fileSystemWatcher.Filter = "*.*";
				this.fileSystemWatcher.IncludeSubdirectories = true;
				this.fileSystemWatcher.EnableRaisingEvents = false;

				// Menu items and key bindings only name routed commands; the executed and
				// can-execute handlers bound here on the form run when those commands bubble up
				// from the grid, tree or menus, and the CanExecute handlers decide whether each
				// item is enabled.
				this.CommandBindings.Add(new CommandBinding(CustomCommands.Open, this.ExecuteOpenDocument, this.CanExecuteOpenDocument));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.Email, this.ExecuteSendDocument, this.CanExecuteSendDocument));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.NewDirectory, this.ExecuteNewDirectory, this.CanExecuteNewDirectory));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.NewDocument, this.ExecuteNewDocument, this.CanExecuteNewDocument));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.OpenExplorer, this.ExecuteOpenExplorer, this.CanExecuteOpenExplorer));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.DeleteDocument, this.ExecuteDeleteDocument, this.CanExecuteDeleteDocument));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.DeleteDirectory, this.ExecuteDeleteDirectory, this.CanExecuteDeleteDirectory));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.EditDirectoryName, this.ExecuteEditDirectory, this.CanExecuteEditDirectory));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.EditFileName, this.ExecuteEditFilename, this.CanExecuteEditFileName));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.ToggleRekoActiveFlag, this.ExecuteToggleRekoActiveFlag, this.CanExecuteToggleRekoActiveFlag));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.FileCut, this.ExecuteCutFile, this.CanExecuteCutFile));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.FileCopy, this.ExecuteCopyFile, this.CanExecuteCopyFile));
				this.CommandBindings.Add(new CommandBinding(CustomCommands.FilePaste, this.ExecutePasteFile, this.CanExecutePasteFile));
				// Ctrl+V pastes from both the tree and the grid, while Ctrl+C and Ctrl+X are only
				// bound on the grid.
				this.foldersTree.InputBindings.Add(new KeyBinding(CustomCommands.FilePaste, new KeyGesture(Key.V, ModifierKeys.Control)));
				this.filesGrid.InputBindings.Add(new KeyBinding(CustomCommands.FilePaste, new KeyGesture(Key.V, ModifierKeys.Control)));
				this.filesGrid.InputBindings.Add(new KeyBinding(CustomCommands.FileCopy, new KeyGesture(Key.C, ModifierKeys.Control)));
				this.filesGrid.InputBindings.Add(new KeyBinding(CustomCommands.FileCut, new KeyGesture(Key.X, ModifierKeys.Control)));
				// The Delete key maps to different commands by focus: document delete in the files
				// grid, directory delete in the folders tree.
				this.filesGrid.InputBindings.Add(new KeyBinding(CustomCommands.DeleteDocument, new KeyGesture(Key.Delete, ModifierKeys.None)));
				this.foldersTree.InputBindings.Add(new KeyBinding(CustomCommands.DeleteDirectory, new KeyGesture(Key.Delete, ModifierKeys.None)));

				// Custom kommando för att utföra klick-metodernan i usercontrol 
				this.customerMissionsUC.PreviewMouseDown += Preview_MouseClick;

				// The form subscribes to the session-wide Bureau object here, and the Unloaded
				// handler is registered right after it.
				App.BureauServerAPI.SessionData.Bureau.PropertyChanged += new PropertyChangedEventHandler(this.HandleBureau_PropertyChangedEvent);
				this.Unloaded += new RoutedEventHandler( this.CustomerFormSuc_Unloaded );

				Trace.PerformanceTestStop(header_performance_testkey);
				// The tree gets an empty context menu here; ContextMenu_Opened fills it each time
				// it opens.
				this.foldersTree.ContextMenu = new ContextMenu();
				this.foldersTree.ContextMenu.Opened += this.ContextMenu_Opened;

			}
			catch (Exception exc)
			{
				Util.Diagnostics.Debug.ExceptionAlert(exc);
				throw exc;
			}
		}

		/// <summary>
		/// Appends a menu item bound to the given routed command; the item's enabled state comes
		/// from that command's CanExecute handler in the form's bindings.
		/// </summary>
		private void AddMenuItem(ContextMenu menu, CustomRoutedUICommand customRoutedUICommand, string menuText)
		{
			MenuItem item = new System.Windows.Controls.MenuItem();

			item.Header = menuText;
			item.Command = customRoutedUICommand;
			menu.Items.Add(item);
		}

		/// <summary>
		/// GetMouseDataGridCell returns null when the right-click is over empty grid space; then a
		/// paste item is added once, and over a cell any existing paste item is removed, so paste
		/// into the folder only appears off the rows.
		/// </summary>
		public void OpenFilesContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (WPFUtil.DataGrid.DataGridExtension.GetMouseDataGridCell(this.filesGrid) == null)
			{
				if (!ExistsInMenu("menuPasteFile", this.filesGrid.ContextMenu))
				{
					MenuItem item = new MenuItem();
					item.Name = "menuPasteFile";
					// The underscore marks the access key in a WPF menu header.
					item.Header = "K_listra in";
					item.Command = CustomCommands.FilePaste;
					// "InFile" is passed to the paste handlers as the command parameter so they
					// can tell where this paste came from.
					item.CommandParameter = "InFile";
					this.filesGrid.ContextMenu.Items.Add(item);
				}
			}
			else
			{
				if (ExistsInMenu("menuPasteFile", this.filesGrid.ContextMenu))
				{
					MenuItem item = GetItemFromContextMenu("menuPasteFile", this.filesGrid.ContextMenu);
					this.filesGrid.ContextMenu.Items.Remove(item);
				}
			}
		}
		/// <summary>
		/// Returns the first item whose Name matches, or null; every item in the menu must be a
		/// MenuItem, because the foreach casts each one.
		/// </summary>
		private MenuItem GetItemFromContextMenu(string name, ContextMenu cm)
		{
			foreach (MenuItem item in cm.Items)
			{
				if (item.Name.Equals(name))
				{
					return item;
				}
			}
			return null;
		}
		/// <summary>
		/// Same name search as GetItemFromContextMenu, but only reports whether a match exists.
		/// </summary>
		private bool ExistsInMenu(string name, ContextMenu cm)
		{
			foreach (MenuItem item in cm.Items)
			{
				if (item.Name.Equals(name))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The menu is cleared and rebuilt on every open, so items never pile up and the toggle
		/// item follows the current tree selection.
		/// </summary>
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = this.foldersTree.ContextMenu;

			if (menu.Items != null)
			{
				menu.Items.Clear();
			}
			AddMenuItem(menu, CustomCommands.NewDirectory, "Ny mapp/årsakt...");
			AddMenuItem(menu, CustomCommands.NewDocument, "Nytt dokument...");
			AddMenuItem(menu, CustomCommands.OpenExplorer, "Öppna i utforskaren");
			AddMenuItem(menu, CustomCommands.EditDirectoryName, "Byt namn");
			AddMenuItem(menu, CustomCommands.DeleteDirectory, "Ta bort...");
			AddMenuItem(menu, CustomCommands.FilePaste, "Klistra in");
			// The toggle item is only added for a CustomTreeViewItemX with IsRekoActivity set; its
			// text depends on IsRekoActive, offering to set the "Ej aktuell" mark when active and
			// to remove it otherwise.
			if (this.foldersTree.SelectedItem is CustomTreeViewItemX)
			{
				CustomTreeViewItemX item = this.foldersTree.SelectedItem as CustomTreeViewItemX;
				if (item.IsRekoActivity)
				{
					string menuMessage;
					if (item.IsRekoActive)
					{
						menuMessage = "Markera som 'Ej aktuell'";
					}
					else
					{
						menuMessage = "Ta bort markeringen 'Ej aktuell'";
					}
					AddMenuItem(menu, CustomCommands.ToggleRekoActiveFlag, menuMessage);
				}
			}
		}

		/// <summary>
		/// Refreshes the note controls and reloads the group-parent choices for the selected
		/// customer, passing Guid.Empty when none is selected, as the constructor does.
		/// </summary>
		internal override void RefreshSuc()
		{
			noteUC.RefreshCtrls();
            GroupParentCustomer.SetItemsSource(plCustomer.ServerBLL.Customers.GetPossibleGroupParents(plCustomer.Selected == null ? System.Guid.Empty : plCustomer.Selected.CustomerId));
		}

		/// <summary>
		/// The form only handles the event itself when its container is the current Muc; otherwise
		/// the base handler runs, and the base is never called for the current Muc.
		/// AppDataAffectedEventArgs is tested first, and those events take no action whatever type
		/// they name.
		/// </summary>
		protected override void Handle_DataAffectedEvent(object sender, WPFUtil.Events.DataAffectedEventArgs e)
		{
			try
			{
				if (_containerMuc == App.CurrentMuc)
				{
					if (e is AppDataAffectedEventArgs)
					{
						if ((e as AppDataAffectedEventArgs).AffectedDataType == typeof(Customer))
						{
						}
					}
					else if (e.Sender is NoteDialog)
					{
						// The notes tab is reloaded for the affected note only while it is the
						// selected tab.
						if (CustNotesTabItemIsSelected)
							this.InitNotesTab(e.AffectedDataId);
					}
                    else if (e.Sender is CustomerFormSuc)
                    {
                        // Medges ändring i den pågående formen
                    }
                    else if (e.Sender is CustomerCategoryMuc)
                    {
                       // A change made in the category editor reloads this combo's choices;
                       // line-of-trade changes do the same for their combo.
                       CustomerCategory.RefreshItemsSource();
                    }
                    else if (e.Sender is LineOfTradeMuc)
                    {
                        LineOfTrade.RefreshItemsSource();
                    }
				}
				else
				{
					base.Handle_DataAffectedEvent(sender, e);
				}
			}
			catch (Exception exc)
			{
				// Exceptions are shown through ExceptionAlert and not rethrown, so a failing
				// refresh does not reach the event's sender.
				Debug.ExceptionAlert(exc);
			}
		}
	}
}
