/*
 * Shows active customers that have a task-notice mission in a grid where each row offers six
 * tax-task checkboxes, and writes the XML task notice file from the same customer data. Filter
 * changes from TaskNoticeSelection flow through LoadTaskNoticeData into TaskNoticeRow objects,
 * whose checkbox setters write each change to the server at once. Creating a file runs a separate
 * unfiltered load into CustomerListForExport, checks bureau and customer data, then writes one
 * member element per program user and inserts, updates or flags stored TaskNotice records. Both
 * loads clear and refill the shared program-user dictionary and duplicate personal-number
 * collections, so whichever load ran last decides what validation and export see.
 */
using Bureau.BureauUtil;
using Bureau.Dialogs;
using Bureau.KlientDLL;
using Bureau.UserControls;
using BureauInterop.Klient;
using BureauServer;
using BureauServer.BusinessObjects;
using static BureauServer.BusinessObjects.Customer;
using static BureauServer.BusinessObjects.ProgramUser;
using BureauServer.Selections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using WPFUtil.Command;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.WindowSupport;
using Util.DataTypes;
using Util.DataTypeExtension;
using Util.DataClasses;
using WPFUtil;
using WPFUtil.Message;
using WPFUtil.Enums;
using WPFUtil.Cursor;
using WPFUtil.CommonDialogs;
using WPFUtil.DataGridColumnUtil;
using Util.CommonDialogSupport;
using WPFUtil.QuerySaveResult;
using WPFUtil.MucSupport;
using System.Windows.Threading;
using Util.Diagnostics;
using System.IO;
using Util;

namespace Bureau
{
	public partial class TaskNoticeMuc : MainUserControl, ISearchCombo
	{
		/// <summary>
		/// Wired to mucSearchCombo in the constructor; the combo is later fed the Customer objects
		/// behind the grid rows and keyed on CustomerId.
		/// </summary>
		protected SearchComboHelper searchComboHelper = new SearchComboHelper();
		/// <summary>
		/// Mission filter choices for task notices, with the NotUsed entry first as the "all"
		/// choice. Only accounting, salaries and income-tax missions are listed, the same three
		/// that CustomerHasTaskNoticeMission accepts.
		/// </summary>
		public static List<CustomerListSuc.MissionSelectionEntry> missionTypesForTaskNotice = new List<CustomerListSuc.MissionSelectionEntry>()
		{
			new CustomerListSuc.MissionSelectionEntry(MissionEnum.NotUsed, "<Alla>"),
			new CustomerListSuc.MissionSelectionEntry(MissionEnum.Accounting, "Redovisning"),
			new CustomerListSuc.MissionSelectionEntry(MissionEnum.Salaries, "Lönehantering"),
			new CustomerListSuc.MissionSelectionEntry(MissionEnum.IncomeTaxes, "Deklaration")
		};

		/// <summary>
		/// Handles the grid's column layout; InitHelper runs in the constructor and Init runs on
		/// every Loaded event.
		/// </summary>
		internal DataGridColumnUtil columnUtil = new DataGridColumnUtil();
		/// <summary>
		/// Maps each association member's displayed personal number to the first program user id
		/// seen with it. TaskNoticeRow fills it while rows are built, and every load clears it
		/// first.
		/// </summary>
		private Dictionary<string, Guid> DictProgramUserPersNr = new Dictionary<string, Guid>();
		/// <summary>
		/// Personal numbers found on more than one program user id. A number is added on every
		/// repeated sighting, so it can appear several times; GetListPersNoNotUniqueAsString
		/// removes the repeats for display, and a non-empty list blocks file creation.
		/// </summary>
		private List<string> ListPersNoNotUnique = new List<string>();
		// ==============

		#region main

		public override void Closing()
		{
			// save user selections
			UserSelection.Store(App.ProgramUserAppSettings);
		}

		#endregion

		// ==========================

		#region taskNoticeSelection

		private TaskNoticeSelection TaskNoticeSelection = new TaskNoticeSelection();

		private List<TaskNoticeRow> CustomerList = new List<TaskNoticeRow>();
		/// <summary>
		/// Unfiltered rows built by LoadTaskNoticeDataForExport. It stays null until the first file
		/// creation and is what validation and XML building read, not the grid list.
		/// </summary>
		private List<TaskNoticeRow> CustomerListForExport;

		/// <summary>
		/// False until the first Loaded event completes. It lets Loaded tell the first display,
		/// which does a full load, from later re-activations, which only process queued data
		/// events.
		/// </summary>
		private bool isLoadedCalled;
		/// <summary>
		/// Program users keyed by id, received as the out value of each server load, so it reflects
		/// whichever load ran last. CreateTaskNotice depends on the export load having just set it.
		/// </summary>
		private Dictionary<Guid, ProgramUser> programUserDictionary;

		/// <summary>
		/// Alias for TaskNoticeSelection; the bound selection panel, the change handler and Closing
		/// all go through it.
		/// </summary>
		private TaskNoticeSelection UserSelection { get { return TaskNoticeSelection; } }

		/// <summary>
		/// When the expander collapses, the selection summary replaces the hidden panel so an
		/// active filter stays visible.
		/// </summary>
		private void CollapseSelection(object sender, RoutedEventArgs e)
		{
			SelectionText.Content = GetSelectionText();
			ShowSelectionText();
		}

		/// <summary>
		/// While the expander is open the full panel is visible, so the summary is cleared.
		/// </summary>
		private void ExpandSelection(object sender, RoutedEventArgs e)
		{
			SelectionText.Content = string.Empty;
			ShowSelectionText();
		}

		private void ShowSelectionText()
		{
			// The summary panel shows only when a filter is in use and the expander is closed.
			// With UseSelection true and the expander expanded it stays collapsed.
			bool showPanel = UserSelection.UseSelection && !selectionExpander.IsExpanded;
			SelectionUsedPanel.Visibility = showPanel ? Visibility.Visible : Visibility.Collapsed;
		}

		private void SelectionImage_Click(object sender, MouseButtonEventArgs e)
		{
			// Clicking the summary image opens the expander, which fires ExpandSelection and hides
			// the summary.
			selectionExpander.IsExpanded = true;
		}

		private string GetSelectionText()
		{
			return UserSelection.SelectionText;
		}

		#endregion


		// ==========================

		#region c-tor

		public TaskNoticeMuc()
		{
			// Order matters here: the saved selection is loaded and bound before PropertyChanged
			// is hooked, so restoring it does not start a reload. Combos and the grid are set up,
			// but no customer data is fetched until Loaded.
			try
			{
				InitializeComponent();

				// Skips all data and binding setup when the application is not running or help ids
				// are being generated, leaving only the built XAML.
				if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
				{
					return;
				}

				UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionTaskNotice);

				Selection.DataContext = UserSelection;
				UserSelection.PropertyChanged += TaskNoticeSelection_PropertyChanged;

				DBFieldComboDialog.SetUpAllComboDialogs(this);

				InitProgramUser();

				// "ProgramUser"
				ProgramUserCombo.AllowEmpty = false;
				ProgramUserCombo.ItemsSource = CustomerListSuc.GetCachedComboSelectionProgramUserMemberFARSRF();
				ProgramUserCombo.DisplayMemberPath = "Text";
				ProgramUserCombo.SelectedValuePath = "Id";

				ProgramUserRoleCombo.ItemsSource = CustomerListSuc.programUserRole;
				ProgramUserRoleCombo.DisplayMemberPath = "Text";
				ProgramUserRoleCombo.SelectedValuePath = "Code";

				customerTypeCombo.ItemsSource = CustomerListSuc.customerTypes;
				customerTypeCombo.DisplayMemberPath = "Text";
				customerTypeCombo.SelectedValuePath = "Code";

				// relay events for property changes in UserSelection to UI
				UpDateExpanderHeaderText();
				SelectionText.Content = GetSelectionText();
				ShowSelectionText();

				// The search combo lists customer number, name and org number, and returns
				// CustomerId as its selected value; SetSearchComboItemAsSelectedRecord maps that
				// id back to a grid row.
				searchComboHelper.SetUpSearchCombo(this, mucSearchCombo, "CustomerId",
							new List<ListFieldEntry>() { 
							new ListFieldEntry() { Hdr = "Kundnr", Fld = "CustomerNo" },
							new ListFieldEntry() { Hdr = "Namn", Fld =  "DisplayName" },
							new ListFieldEntry() { Hdr = "Organisationsnr", Fld =  "DisplayOrgNo" } });
				mucSearchCombo.ColumnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());

				columnUtil.InitHelper(new BureauUtil.DataGridColumnUtilHelper());
				InitGrid();
			}
			catch (Exception ex)
			{
				// Failures are shown through the diagnostic alert and then rethrown, so a broken
				// control is never created silently.
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}

			try
			{
				_hotBarItemName = "TaskNotice";

				// Routes actions sent to this view to ExecuteCommand.
				MucExecuteMucAction += new WPFUtil.Events.ExecuteMucActionRoutedEventHandler(ExecuteCommand);
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Runs after every change to a selection property. It makes sure the filter is switched
		/// on, updates the role combo and then reloads the grid under the current filter.
		/// </summary>
		private void TaskNoticeSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes made while the lock is set, including those this handler makes itself, are
			// ignored, which stops setting UseSelectionRB below from re-entering and reloading
			// twice.
			if (!UserSelection.IsSelectionLockedForUpdate())
			{
				try
				{
					UserSelection.LockSelectionUpdate = true;
					// ensure that UseSelection is marked if defining property is changed
					if (!UserSelection.UseSelection &&
						!e.PropertyName.Equals("UseSelectionRB"))
					{
						// Editing any filter field other than the radio button itself switches the
						// filter on, so the user does not have to pick "use selection" first.
						UserSelection.UseSelectionRB = TaskNoticeSelection.RBUseSelection.UseSelection;
					}

					if (e.PropertyName.Equals("ProgramUser"))
					{
						HandleProgramUserRole();
					}
				}
				catch
				{ /* just ignore */ }
				finally
				{
					// The lock is released before the reload so later edits are handled again. The
					// reload and header update run even when the try block threw and the catch
					// swallowed the error.
					UserSelection.LockSelectionUpdate = false;
					UpdateUserSelection();
					UpDateExpanderHeaderText();
				}
			}
		}

		/// <summary>
		/// Reloads the grid from the server with the current filter, then refreshes the summary
		/// text and whether the role combo may be used.
		/// </summary>
		private void UpdateUserSelection()
		{
			// set selection for client in database
			LoadTaskNoticeData();
			SelectionText.Content = GetSelectionText();
			HandleProgramUserRole();
		}

		private void UpDateExpanderHeaderText()
		{
			selectionExpander.Header = UserSelection.GetExpanderHeaderText();
		}

		/// <summary>
		/// A role can only be chosen once a program user is chosen. Otherwise the role combo is
		/// disabled and its tooltip says so.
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
		
		private void InitGrid()
		{
			// Three read-only text columns come first, followed by six checkbox columns bound to
			// the row's Is...Selected properties; the header texts must match the cases in
			// TaskNoticeColTemplate.
			List<ListFieldEntry> list = new List<ListFieldEntry>
			{
				new ListFieldEntry { Hdr = "Kundnr", Fld = "Customer.CustomerNo", Width = new DataGridLength(100), ReadOnly = true },
				new ListFieldEntry { Hdr = "Namn", Fld = "Customer.DisplayName", Width = new DataGridLength(200), ReadOnly = true },
				new ListFieldEntry { Hdr = "Orgnr/Persnr", Fld = "Customer.DisplayOrgNo", Width = new DataGridLength(100), ReadOnly = true }
			};

			list.Add(GetListFieldEntry("Moms", "IsVATReturnsSelected", 120));
			list.Add(GetListFieldEntry("Arbetsgivaravgift", "IsEmployerContributionsSelected", 120));
			list.Add(GetListFieldEntry("Inkomstskatt", "IsIncomeTaxSelected", 120));
			list.Add(GetListFieldEntry("Kontrolluppgift", "IsStatementOfIncomeSelected", 120));
			list.Add(GetListFieldEntry("Punktskatt", "IsExciseTaxSelected", 120));
			list.Add(GetListFieldEntry("Periodisk sammanställning", "IsPeriodicSummarySelected", 140));

			Columns.Add(TaskNoticeDataGrid, list);
		}

		/// <summary>
		/// Builds a checkbox column whose cell template is chosen later by TaskNoticeColTemplate
		/// from the header text.
		/// </summary>
		private ListFieldEntry GetListFieldEntry(string headerText, string fldName, int width)
		{
			return new ListFieldEntry
			{
				Hdr = headerText,
				Fld = fldName,
				Width = new DataGridLength(width),
				ColumnControl = ColumnControl.CheckBox,
				// decides and set DataTemplate of the column
				ColumnDefinitionHandler = TaskNoticeColTemplate,
			};
		}

		/// <summary>
		/// Picks the cell template resource for a task column by its trimmed header. A header
		/// without a case keeps the column's existing template, so renaming a header in InitGrid
		/// without changing this switch drops the custom template.
		/// </summary>
		private DataGridColumn TaskNoticeColTemplate(DataGridColumn dGC)
		{
			DataGridTemplateColumn templCol = dGC as DataGridTemplateColumn;
			switch ((templCol.Header as string).Trim())
			{
				case "Moms":
					templCol.CellTemplate = muc.FindResource("TaskNoticeVATReturnsTemplate") as DataTemplate;
					break;
				case "Arbetsgivaravgift":
					templCol.CellTemplate = muc.FindResource("TaskNoticeEmployerContributionsTemplate") as DataTemplate;
					break;
				case "Inkomstskatt":
					templCol.CellTemplate = muc.FindResource("TaskNoticeIncomeTaxTemplate") as DataTemplate;
					break;
				case "Kontrolluppgift":
					templCol.CellTemplate = muc.FindResource("TaskNoticeStatementOfIncomeTemplate") as DataTemplate;
					break;
				case "Punktskatt":
					templCol.CellTemplate = muc.FindResource("TaskNoticeExciseTaxTemplate") as DataTemplate;
					break;
				case "Periodisk sammanställning":
					templCol.CellTemplate = muc.FindResource("TaskNoticePeriodicSummaryTemplate") as DataTemplate;
					break;
			}

			return templCol;
		}

		#endregion

		// ==========================

		#region TaskNoticeMuc

		#region Init

		private void TaskNoticeMuc_Loaded(object sender, RoutedEventArgs e)
		{
			// Handles every display of the view: a full data load only the first time, then setup
			// that must be redone each time, such as combo dialogs, field support, column settings
			// and the search text.
			try
			{
				if (!App.IsRunning)
				{
					return;
				}

				// The first display loads data here. Later displays skip this and let
				// HandlePendingDataAffectedEvents decide whether a reload is needed.
				if (!isLoadedCalled)
				{
					InitTaskNoticeData();
				}

				DBFieldComboDialog.SetUpAllComboDialogs(this);
				dBFieldSupportHelper.SetupDBFieldSupport(this);
				mucSearchCombo.ColumnUtil.Init(mucSearchCombo, "CCD");
				mucSearchCombo.ClearText();
				columnUtil.Init(TaskNoticeDataGrid, null, "TNM");

				if (isLoadedCalled)
				{
					// On re-activation, data events queued while another view was on top are
					// applied now, after the grid setup above.
					HandlePendingDataAffectedEvents();
				}
				FocusSupport.SetFocusToControl(TaskNoticeDataGrid);
				HelpSupport.AddFieldHelpToControls(this);

				// Set only after every step has succeeded; if a step throws, the next Loaded event
				// is handled as a first load again.
				isLoadedCalled = true;
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
			}
		}

		/// <summary>
		/// While this view is on top, a change to Customer data reloads the grid and search combo
		/// right away. Otherwise the base class handles the event, which the existing comment ties
		/// to the pending-event queue read in HandlePendingDataAffectedEvents.
		/// </summary>
		protected override void Handle_DataAffectedEvent(object sender, WPFUtil.Events.DataAffectedEventArgs e)
		{
			try
			{
				if (this == App.CurrentMuc)
				{
					// a DataAffectedEvent triggered by a Muc on top of this has arrived. If a new record is added (no filter is affected) should all records be shown. Otherwise should the filter decide what records shall be shown.
					if (e is AppDataAffectedEventArgs &&
						(e as AppDataAffectedEventArgs).AffectedDataType == typeof(Customer))
					{
						InitTaskNoticeData();
						SetSearchComboItemSource();
					}
				}
				else
				{
					base.Handle_DataAffectedEvent(sender, e);     // handle PendingDataAffectedEvent
				}
			}
			catch (Exception ex)
			{
				Util.Diagnostics.Debug.ExceptionAlert(ex);
			}
		}

		/// <summary>
		/// Applies queued data events when the view is shown again. A Customer reload is done at
		/// most once, whether triggered by the refresh setting or by queued Customer events, and
		/// ProgramUser events only refresh the program user combo.
		/// </summary>
		private void HandlePendingDataAffectedEvents()
		{
			bool handledTaskNoticeDataReload = false;
			// Unless the app says to skip refresh, the data is reloaded once up front, and the
			// flag stops queued Customer events from reloading again.
			if (!App.SkipRefresh)
			{
				InitTaskNoticeData();
				SetSearchComboItemSource();
				handledTaskNoticeDataReload = true;
			}
			if (pendingDataAffectedEvents != null)
			{
				foreach (WPFUtil.Events.DataAffectedEventArgs dataAffectedEvent in pendingDataAffectedEvents)
				{
					if (dataAffectedEvent.AffectedDataType == typeof(Customer))
					{
						if (!handledTaskNoticeDataReload)
						{
							InitTaskNoticeData();
							SetSearchComboItemSource();
							handledTaskNoticeDataReload = true;
						}
					}
					else
						if (dataAffectedEvent.AffectedDataType == typeof(ProgramUser))
						{
							//updata combobox ProgramUserCombo
							ProgramUserCombo.SetItemsSource(CustomerListSuc.GetCachedComboSelectionProgramUserMemberFARSRF());
						}
				}
				// The queue is emptied after it has been processed so the same events are not
				// applied on the next activation.
				pendingDataAffectedEvents = null;
			}
		}

		#endregion

		/// <summary>
		/// Builds the grid rows for the current filter. The server returns customers plus a
		/// program-user dictionary; only active customers with an accounting, salaries or
		/// income-tax mission that yield a non-empty row are kept.
		/// </summary>
		private void LoadTaskNoticeData()
		{
			using (new WaitCursor())
			{
				// The grid is detached before the list is replaced, and afterwards it is given a
				// fresh list object.
				TaskNoticeDataGrid.ItemsSource = null;

				CustomerList = new List<TaskNoticeRow>();

				// inits dictionaries for detection of persons not unique in list
				DictProgramUserPersNr.Clear();
				// The duplicate personal-number state is rebuilt from scratch by the rows created
				// below, so earlier loads leave no stale entries.
				ListPersNoNotUnique.Clear();

				CustomerListSelection customerListSelection = new CustomerListSelection();
				customerListSelection.UseSelection = UserSelection.UseSelection;
				// Filter fields are passed only when the filter is switched on; otherwise the
				// selection object sent to the server carries just UseSelection = false.
				if (UserSelection.UseSelection)
				{
					customerListSelection.CustomerType = UserSelection.CustomerType;
					customerListSelection.ProgramUser = UserSelection.ProgramUser;
					customerListSelection.ProgramUserRole = UserSelection.ProgramUserRole;
					customerListSelection.MissionCode = UserSelection.MissionCode;
				}
				foreach (Customer customer in App.BureauServerAPI.Customers.GetListForTaskNotice(customerListSelection, out programUserDictionary))
				{
					// CustomerHasTaskNoticeMission asks the server once for each mission until one
					// matches, so every customer can cost up to three extra calls.
					if (customer.CustomerStatus == CustomerStatusEnum.Active &&
							CustomerHasTaskNoticeMission(customer))
					{
						TaskNoticeRow row = new TaskNoticeRow(this, customer, programUserDictionary, DictProgramUserPersNr, ListPersNoNotUnique);
						// A row is empty when no responsible user or participant with association
						// membership is found in any of the three missions; such customers are
						// left out of the grid.
						if (!row.IsEmptyRow)
						{
							CustomerList.Add(row);
						}
					}
				}
				// The search combo, warning label and row count are refreshed only after the new
				// list is in place.
				TaskNoticeDataGrid.ItemsSource = CustomerList;
				SetSearchComboItemSource();
				UpdateSentExpiresLabels();

				NoOfRowsLabel.Content = CustomerList.Count.ToString();

			}
		}

		/// <summary>
		/// Builds the rows used by file creation. Unlike the grid load, it always ignores the
		/// user's filter and tests the customer's own HasTaskNotice flag instead of asking the
		/// server about missions, so every eligible customer is included.
		/// </summary>
		private void LoadTaskNoticeDataForExport()
		{
			using (new WaitCursor())
			{
				CustomerListForExport = new List<TaskNoticeRow>();

				// inits dictionaries for detection of persons not unique in list
				DictProgramUserPersNr.Clear();
				// Clearing here means validation checks duplicate personal numbers found by this
				// export load, not by the last grid load.
				ListPersNoNotUnique.Clear();

				CustomerListSelection customerListSelection = new CustomerListSelection();
				customerListSelection.UseSelection = false;
				foreach (Customer customer in App.BureauServerAPI.Customers.GetListForTaskNotice(customerListSelection, out programUserDictionary))
				{
					if (customer.CustomerStatus == CustomerStatusEnum.Active &&
							customer.HasTaskNotice)
					{
						TaskNoticeRow row = new TaskNoticeRow(this, customer, programUserDictionary, DictProgramUserPersNr, ListPersNoNotUnique);
						if (!row.IsEmptyRow)
						{
							CustomerListForExport.Add(row);
						}
					}
				}
			}
		}


		private void UpdateSentExpiresLabels()
		{
			// Hidden keeps the warning's layout space when it is not shown, so the sent and expiry
			// labels do not move.
			Visibility visibility = Visibility.Hidden; 
			if (TaskNoticeInfo.IsTaskNoticeDirty())
			{
				visibility = Visibility.Visible;
			}

			LabelWarning1.Visibility = visibility;
			LabelDateTaskNoticeSent.Content = TaskNoticeInfo.GetDateTaskNoticeSent();
			LabelDateTaskNoticeExpires.Content = TaskNoticeInfo.GetDateTaskNoticeExpires();
		}

		/// <summary>
		/// True when the customer has at least one of the three task-notice missions; checks run in
		/// order and stop at the first match.
		/// </summary>
		private bool CustomerHasTaskNoticeMission(Customer customer)
		{
			return HasMission(customer, MissionEnum.Accounting) ||
							HasMission(customer, MissionEnum.Salaries) ||
							HasMission(customer, MissionEnum.IncomeTaxes);
		}

		/// <summary>
		/// Looks up the mission's id from the enum map and asks the server only when a mapping
		/// exists; an unmapped enum value returns false without a server call.
		/// </summary>
		private bool HasMission(Customer customer, MissionEnum missionEnum)
		{
			Guid missionId;
			return ServerBLL.MissionIdFromEnumDictionary.TryGetValue(missionEnum, out missionId) &&
				App.BureauServerAPI.CustomerMissions.HasCustomerMission(customer.CustomerId, missionId);
		}

		/// <summary>
		/// Loads the grid and then sets whether the role combo may be used, for callers that do not
		/// go through UpdateUserSelection.
		/// </summary>
		private void InitTaskNoticeData()
		{
			LoadTaskNoticeData();

			HandleProgramUserRole();
		}

		#endregion

		// ==========================

		#region Custom commands

		public override void HandleCustomCommandBindings(bool add)
		{
			// Adds or removes this view's bindings for close, refresh, print, restoring columns
			// and copying to a spreadsheet, then lets the base class handle its own bindings.
			HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Close,
				HandleCloseExecuted, HandleCloseCanExecute), add);
			HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Refresh,
				HandleRefreshExecuted, HandleRefreshCanExecute), add);
			HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print,
				HandlePrintExecuted, HandlePrintCanExecute), add);
			HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.RestoreColumnSettings,
				HandleRestoreColumnSettingsExecuted, HandleRestoreColumnSettingsCanExecute), add);
			HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.CopyToExcel,
				HandleCopyToExcelExecuted, HandleCopyToExcelCanExecute), add);

			base.HandleCustomCommandBindings(add);
		}

		/// <summary>
		/// Adds a binding only when no equal binding exists and removes one only when it is found.
		/// The main window is told about the command target in every case except removing a binding
		/// that existed, where the early return skips that call.
		/// </summary>
		protected void HandleCustomCommandBinding(CustomCommandBinding commandBinding, bool add)
		{
			foreach (CommandBinding commandBind in CommandBindings)
			{
				if (commandBind is CustomCommandBinding)
				{
					CustomCommandBinding cBind = commandBind as CustomCommandBinding;
					if (cBind.Equals(commandBinding))
					{
						if (!add)
						{
							CommandBindings.Remove(cBind);
						}
						return;
					}
				}
			}
			if (add)
			{
				CommandBindings.Add(commandBinding);
			}
			(Application.Current.MainWindow as ApplicationMainWindow).SetInputElementCommandTarget(commandBinding.Command, this, add);
		}

		private void HandlePrintExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Printing needs a selected row even when the dialog is later set to print all rows;
			// with no selection only the info message is shown.
			if (TaskNoticeDataGrid.SelectedItem == null)
			{
				Message.Info("Det finns inga poster att skriva ut.");
			}
			else
			{
				HandlePrint();
			}
		}

		private void HandlePrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (TaskNoticeDataGrid != null);
		}

		/// <summary>
		/// Asks for a printer and print type, then prints the grid as a landscape list. Only the
		/// list print type produces output here, and print settings are saved unless the dialog was
		/// cancelled.
		/// </summary>
		private void HandlePrint()
		{
			// select printer
			PrintSelectionDialog printSelectionDialog = new PrintSelectionDialog(PrintSelectionDialog.TypeOfPrintSelectionEnum.Respite);
			if (printSelectionDialog.ShowDialog(this) == DialogResult.Cancel)
			{
				return;
			}

			Print.OutputDeviceEnum outputDevice = printSelectionDialog.OutputDevice;

			using (new WaitCursor())
			{
				if (printSelectionDialog.TypeOfPrint == PrintSelectionDialog.TypeOfPrintEnum.List)
				{
					// Short mode is always off; GetColDefs ignores it and returns every grid
					// column definition.
					bool bShortMode = false;
					List<ColDef> colDefs = GetColDefs(TaskNoticeDataGrid, bShortMode);
					string data = GetDataToPrint(TaskNoticeDataGrid, printSelectionDialog.PrintSelectedRecord, bShortMode);
					Print.PrintDataGrid(
						colDefs,                                   // column definitions
						data,                                      // data grid
						printSelectionDialog.PrintSelectedRecord,  // print all records or the selected
						"Uppdragsanmälan",                         // name of the table to use when printing (for list form)
						"#ordning#",                               // list index
						string.Empty,                              // information in header of list
						"Vald kund",                               // search criteria in header of list
						string.Empty,                              // footer of list
						"Antal: %d",                               // number of records
						true,                                      // print in landscape mode
						string.Empty,                              // name of report (not used here)
						outputDevice,                              // name of output device (printer)
						printSelectionDialog.PrintPreview);        // use print preview
				}
			}
			((App)Application.Current).LocalSettings.PrintSettings.Save();
		}

		public static List<ColDef> GetColDefs(System.Windows.Controls.DataGrid DataGrid, bool bShortMode)
		{
			return DataGrid.GetColumnDefinitions();
		}

		public static string GetDataToPrint(System.Windows.Controls.DataGrid dataGrid, bool onlySelectedRecord)
		{
			return GetDataToPrint(dataGrid, onlySelectedRecord, false);
		}

		/// <summary>
		/// Builds the print text with one line per row, separated by newlines, using each row's
		/// tab-separated fields. Rows without any ticked task are left out, so a grid where nothing
		/// is ticked prints no rows.
		/// </summary>
		public static string GetDataToPrint(System.Windows.Controls.DataGrid dataGrid, bool onlySelectedRecord, bool bShortMode)
		{
			StringBuilder data = new StringBuilder();
			IEnumerable<object> items;
			// Printing the selected record uses every selected item of the grid, which may be more
			// than one row.
			if (onlySelectedRecord)
			{
				items = dataGrid.SelectedItems.OfType<object>();
			}
			else
			{
				items = dataGrid.Items.OfType<object>();
			}
			foreach (TaskNoticeRow row in items)
			{
				if (row.HasAnyTaskSelected())
				{
					Print.StrAppendWithSep(data, '\n', row.GetPrintString('\t'));
				}
			}
			return data.ToString();
		}


		private void HandleRestoreColumnSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			columnUtil.HandleRestoreColumns();
		}

		private void HandleRestoreColumnSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (columnUtil != null);
		}

		/// <summary>
		/// Closing goes through the main window, and marking the event handled stops it from
		/// reaching other bindings.
		/// </summary>
		private void HandleCloseExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Quit();
			e.Handled = true;
		}

		private void HandleCloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void HandleCopyToExcelCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
		}

		private void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
		{
		}

		/// <summary>
		/// Asks the main window to close this view; the stored selection is saved by Closing.
		/// </summary>
		protected void Quit()
		{
			MucOnRaiseExecuteAmwAction(MainWindowAction.Close);
		}


		#endregion

		// ==========================

		#region Buttons

		private void btnCreateTaskNotice_Click(object sender, RoutedEventArgs e)
		{
            try
            {			 
			// The file is always built from all customers, so an active filter only triggers this
			// notice and does not change the export.
			if (UserSelection.UseSelection)
			{
				Message.Info("Aktiva urval påverkar inte vilka kunder som kommer med i uppdragsanmälan. Alla kunder skickas varje gång.");
			}

			using (new WaitCursor())
			{
				CreateTaskNotice();
            }
            }
            finally
			{
				// The sent and expiry labels are refreshed even when creation stopped early or
				// threw.
				UpdateSentExpiresLabels();
			}
		}

		private string FileNameExportFileGetDefaultFileName()
		{
			return "uppdragsanmalan.xml";
		}

		/// <summary>
		/// Remembered between calls. When the settings hold a file-transfer path, both fields are
		/// overwritten from settings on each call; otherwise they keep their last values, which
		/// start as null.
		/// </summary>
		private string sruOtherMediaFilePath;
		private string sruFileTransferPath;

		/// <summary>
		/// Works out where to write the file. If no separate other-media path is set, the
		/// file-transfer path is used for both. Returns true with a path only when the dialog is
		/// confirmed and the chosen path is not empty.
		/// </summary>
		private bool FileNameExportFile(ref string filePath, ref bool useSKVFileTransfer)
		{
			if (((App)Application.Current).LocalSettings.PathSettings.FileTransferPath != null)
			{
				sruFileTransferPath = ((App)Application.Current).LocalSettings.PathSettings.FileTransferPath;
				if (((App)Application.Current).LocalSettings.PathSettings.OtherMediaPath.HasValue())
				{
					sruOtherMediaFilePath = ((App)Application.Current).LocalSettings.PathSettings.OtherMediaPath;
				}
				else
				{
					sruOtherMediaFilePath = sruFileTransferPath;
				}

				sruFileTransferPath = KlientInterop.GetFullPath(sruFileTransferPath);
				sruOtherMediaFilePath = KlientInterop.GetFullPath(sruOtherMediaFilePath);
			}

			filePath = string.Empty;
			useSKVFileTransfer = false;

			TaskNoticeSendDialog dlg = new TaskNoticeSendDialog();

			dlg.SRUPath = sruOtherMediaFilePath;

			if (dlg.ShowDialog(System.Windows.Application.Current.MainWindow) == DialogResult.OK)
			{
				// Save current path
				sruOtherMediaFilePath = dlg.SRUPath;

				// The dialog's other-media choice picks the path. Choosing other media also turns
				// off the online transfer step below, even when its checkbox is ticked.
				filePath = dlg.SaveOnOtherMedia ? sruOtherMediaFilePath : sruFileTransferPath;
				if (string.IsNullOrEmpty(filePath))
				{
					Message.Error("Sökväg till mappen för filöverföring saknas. Var vänlig komplettera dessa uppgifter under Arkiv - Byråunderhåll - Programinställningar.");
					return false;
				}
				useSKVFileTransfer = dlg.chbStartService.IsChecked.Value && !dlg.SaveOnOtherMedia;
				return true;
			}

			return false;
		}


		/// <summary>
		/// Creates the task notice file: permission checks, an unfiltered reload, validation, path
		/// choice, then XML writing. One timestamp taken at the start is stamped on every stored
		/// TaskNotice touched in this run, and BuildXML_AddProgramUser uses it to tell current
		/// records from records to unregister.
		/// </summary>
		private void CreateTaskNotice()
		{
			// create ref date time
			DateTime currentDateTimeRef = DateTime.Now;

			// check if create is allowed
			if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
			{
				return;
			}
			if (!App.HasAuthority(ServerBLL.AuthorityItemEnum.CreateCancelRespite))
			{
				Message.Error("Du måste ha behörighet kundadministratör eller byråadministratör för att skapa en uppdragssanmälan.");
				return;
			}

			// load check data from database
			LoadTaskNoticeDataForExport();

			// get all exported taskNotices
			ILookup<Guid, BureauServer.BusinessObjects.TaskNotice> exportedTaskNoticeLookup = App.BureauServerAPI.TaskNotices.GetAllTaskNotices().ToLookup(tn => tn.ProgramUserId);

			// Validation must follow LoadTaskNoticeDataForExport, because it reads
			// CustomerListForExport and the duplicate personal-number list that this load has just
			// refilled.
			if (!IsTaskNoticeCheckedAndCorrect())
			{
				return;
			}

			// file paths
			string filePath = string.Empty;
			bool useSKVFileTransfer = false;

			// may use omitted exportToSKV directory
			if (!FileNameExportFile(ref filePath, ref useSKVFileTransfer))
			{
				return;
			}
			// The file name is fixed, so each run replaces the file written to the same folder
			// before.
			string fileName = Path.Combine(filePath, FileNameExportFileGetDefaultFileName());

			// try create directory and remove old file
			if (!InitFileNames(filePath, fileName))
			{
				// InitFileNames creates the folder and deletes an old file; on failure it has
				// already told the user.
				return;
			}
			// ==========
			// start exporting list to file
			using (new WaitCursor())
			{
				XmlTextWriter w = null;
				try
				{
					// The writer owns the file stream; closing the writer also closes the stream.
					// FileMode.Create would truncate an existing file as well.
					w = new XmlTextWriter(
						new FileStream(fileName, FileMode.Create),       // stream to file
						Encoding.UTF8);             // encoding

					// start XML document
					w.WriteStartDocument();
					w.WriteStartElement("gebein:Uppdragsanmalan");
					// These attributes declare the xsi, gebein and gebeko namespace prefixes and
					// the schema location used by the element names below.
					w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
					w.WriteAttributeString("xsi", "schemaLocation", null, "http://xmls.skatteverket.se/se/skatteverket/bq/instans/gemensamInformationForBeskattning/1.0 Uppdragsanmalan.xsd");
					w.WriteAttributeString("xmlns", "gebein", null, "http://xmls.skatteverket.se/se/skatteverket/bq/instans/gemensamInformationForBeskattning/1.0");
					w.WriteAttributeString("xmlns", "gebeko", null, "http://xmls.skatteverket.se/se/skatteverket/bq/komponent/gemensamInformationForBeskattning/1.0");

					// write information about "Filinlamnaren" (tag Filinlamnare)
					BuildXML_WriteFilinlamnare(w);

					// Program users come from the dictionary set by the export load and are
					// written in display-name order, so the member order in the file does not
					// depend on dictionary order.
					List<ProgramUser> programUserList = programUserDictionary.Values.ToList();
					programUserList.Sort((pu1, pu2) => pu1.DisplayName.StrCmp(pu2.DisplayName));
					foreach (ProgramUser programUser in programUserList)
					{
						// create sub-tree for each program user in bureau
						BuildXML_AddProgramUser(w, programUser, exportedTaskNoticeLookup, currentDateTimeRef);
					}

					// end document
					w.WriteEndElement();
					w.WriteEndDocument();
					w.Close();
				}
				catch (Exception ex)
				{
					// On a write failure the partial file is closed and the method returns before
					// the sent date is saved. Database inserts and updates already made for
					// earlier program users are not undone.
					if (w != null)
					{
						w.Close();
					}
					Util.Diagnostics.Debug.ExceptionAlert(ex);
					Message.Error("Filen för uppdragsanmälan kunde inte skapas.");
					return;
				}
				// save TaskNoticeInfo data
				TaskNoticeInfo.UpDateDateTaskNoticeSent();

				// check the size of the file
				try
				{
					FileInfo fi = new FileInfo(fileName);
					// 5 * 1024 * 1024 is 5,242,880 bytes. A larger file only triggers an error
					// message; it is kept, and the folder is still opened.
					if (fi.Length > 5 * 1024 * 1024)
					{
						Message.Error("OBS! Filen som programmet har skapat är för stor.\nSkatteverket tar ej emot filer större än 5MB.\n");
					}
				}
				catch (Exception)
				{ }
				OpenDirectory(filePath);
				if (useSKVFileTransfer)
				{
					// The transfer page is opened only when the user chose online transfer and did
					// not save to other media.
					OnlineUtil.GotoUrl("http://www.skatteverket.se/filoverforing");
				}
			}
		}

		/// <summary>
		/// Makes sure the folder exists and removes any earlier file of the same name. Each failure
		/// is traced, shown to the user, and returns false so the caller stops.
		/// </summary>
		private static bool InitFileNames(string filePath, string fileName)
		{
			// create candidate directory if it doesn't exist
			if (!Directory.Exists(filePath))
			{
				try
				{
					Directory.CreateDirectory(filePath);
				}
				catch (Exception e)
				{
					Util.Diagnostics.Trace.ExceptionWrite("Fel vid skapande av katalog. Fil för uppdragsanmälan kunde inte skapas.", e);
					Message.Error("Fel vid skapande av katalog. Fil för uppdragsanmälan kunde inte skapas.");
					return false;
				}
			}

			// if file already exist remove it
			if (File.Exists(fileName))
			{
				try
				{
					File.Delete(fileName);
				}
				catch (Exception e)
				{
					Util.Diagnostics.Trace.ExceptionWrite("Fel vid borttagning av fil. Fil för uppdragsanmälan kunde inte skapas.", e);
					Message.Error("Fel vid borttagning av fil. Fil för uppdragsanmälan kunde inte skapas.");
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Writes one element holding a single text value; the writer escapes the value.
		/// </summary>
		private void WriteElement(ref XmlTextWriter w, string element, string value)
		{
			w.WriteStartElement(element);
			w.WriteValue(value);
			w.WriteEndElement();
		}

		private void BuildXML_WriteFilinlamnare(System.Xml.XmlTextWriter w)
		{

			// add information about "filinlämnare" (Bureau) 
			w.WriteStartElement("gebeko:Filinlamnare");
			// The creation time is UTC in the sortable "s" pattern, yyyy-MM-ddTHH:mm:ss, without
			// an offset.
			WriteElement(ref w, "gebeko:Skapad", DateTime.UtcNow.ToString("s"));
			WriteElement(ref w, "gebeko:Orgnr", FormatOrgNo(App.CurrentSession.Bureau.OrgNo));
			WriteElement(ref w, "gebeko:Namn", App.CurrentSession.Bureau.Name);
			WriteElement(ref w, "gebeko:Kontaktperson", App.CurrentSession.ProgramUser.DisplayName);
			// The address element is always written empty; only zip code, city, phone and email
			// come from the bureau record.
			WriteElement(ref w, "gebeko:Adress", string.Empty);
			WriteElement(ref w, "gebeko:Postnummer", App.CurrentSession.Bureau.ZipCode);
			WriteElement(ref w, "gebeko:Postort", App.CurrentSession.Bureau.City);
			WriteElement(ref w, "gebeko:Telefon", App.CurrentSession.Bureau.Phone);
			WriteElement(ref w, "gebeko:Email", App.CurrentSession.Bureau.Email);

			w.WriteEndElement();
		}

		/// <summary>
		/// Normalizes an org number with GetOrgNoForSave and then drops a leading "16". For
		/// example, a normalized value of twelve characters starting with "16" becomes the
		/// remaining ten characters, while a value starting with other digits is returned
		/// unchanged.
		/// </summary>
		private string FormatOrgNo(string orgNo)
		{
			orgNo = OrgNo.GetOrgNoForSave(orgNo);
			if (orgNo.SubstringSafe(0, 2).StrEq("16"))
			{
				orgNo = orgNo.Remove(0, 2);
			}
			return orgNo;
		}

		/// <summary>
		/// Writes one member element for a program user, listing each customer where the user is
		/// responsible, or a participant when participant checks are on, and the customer has the
		/// matching task flags. The user's stored TaskNotices are inserted or restamped, and stored
		/// ones not restamped in this run are written as unregistrations and flagged in the
		/// database.
		/// </summary>
		private void BuildXML_AddProgramUser(XmlTextWriter w, ProgramUser programUser, ILookup<Guid, TaskNotice> taskNoticeLookup, DateTime fileCreateDateTime)
		{
			string membership = programUser.DisplayInterbranchAssociation;
			// Users without membership text or a valid personal number are skipped entirely, so
			// their stored TaskNotices are neither written nor flagged in this run.
			if (membership.IsEmpty() ||
				!programUser.PersonalNo.IsPersonalNo())
			{
				return;
			}

			List<CustomerParticipation> existingCustomerList = new List<CustomerParticipation>();

			// The stored notices of this user are keyed by customer org number. ToDictionary
			// throws if two of them share an org number.
			Dictionary<string, TaskNotice> exportedTaskNoticeDictionary = taskNoticeLookup[programUser.ProgramUserId].ToDictionary(tn => tn.CustomerOrgNo);

			// check if program user has taskNotice-role in customer
			foreach (TaskNoticeRow taskNoticeRow in CustomerListForExport)
			{
				CustomerParticipation customerParticipation = null;

				// Customers with an empty or invalid org number are left out here;
				// IsTaskNoticeCheckedAndCorrect has already counted them.
				if (!taskNoticeRow.Customer.OrgNo.IsEmpty() && IsOrgNoPersonalNoSamordningsNoCorrect(taskNoticeRow.Customer.OrgNo))
				{
					// The same pattern repeats for each mission. In the participation test &&
					// binds tighter than ||, so the responsible user always qualifies, while a
					// participant qualifies only when the bureau's NoParticipantCheck is off.
					if (taskNoticeRow.Customer.MissionSelections.Accounting.HasMission)
					{
						if (taskNoticeRow.Customer.TaskNoticeVATReturns ||
							taskNoticeRow.Customer.TaskNoticePeriodicSummary)
						{
							// check participation
							if (!App.CurrentSession.Bureau.NoParticipantCheck &&
								taskNoticeRow.Customer.MissionSelections.Accounting.Participants.Exists(pu => pu.ProgramUserId == programUser.ProgramUserId) ||
										 taskNoticeRow.Customer.MissionSelections.Accounting.Responsible.ProgramUserId.Equals(programUser.ProgramUserId))
							{
								// A participation holds one customer's task flags for this user;
								// the salary and income-tax blocks below reuse it when it already
								// exists.
								customerParticipation = new CustomerParticipation();
								customerParticipation.customer = taskNoticeRow.Customer;
								customerParticipation.TaskNoticeVATReturns = taskNoticeRow.Customer.TaskNoticeVATReturns;
								customerParticipation.TaskNoticePeriodicSummary = taskNoticeRow.Customer.TaskNoticePeriodicSummary;
							}
						}
					}

					if (taskNoticeRow.Customer.MissionSelections.Salaries.HasMission)
					{
						if (taskNoticeRow.Customer.TaskNoticeStatementOfIncome ||
							taskNoticeRow.Customer.TaskNoticeEmployerContributions)
						{
							// check participation
							if (!App.CurrentSession.Bureau.NoParticipantCheck &&
								taskNoticeRow.Customer.MissionSelections.Salaries.Participants.Exists(pu => pu.ProgramUserId == programUser.ProgramUserId) ||
										taskNoticeRow.Customer.MissionSelections.Salaries.Responsible.ProgramUserId.Equals(programUser.ProgramUserId))
							{
								// A customer reached only through salaries or income taxes gets
								// its participation object here, with the accounting flags left
								// false.
								if (customerParticipation == null)
								{
									customerParticipation = new CustomerParticipation();
									customerParticipation.customer = taskNoticeRow.Customer;
								}
								customerParticipation.TaskNoticeStatementOfIncome = taskNoticeRow.Customer.TaskNoticeStatementOfIncome;
								customerParticipation.TaskNoticeEmployerContributions = taskNoticeRow.Customer.TaskNoticeEmployerContributions;
							}
						}
					}

					if (taskNoticeRow.Customer.MissionSelections.IncomeTaxes.HasMission)
					{
						if (taskNoticeRow.Customer.TaskNoticeExciseTax ||
							taskNoticeRow.Customer.TaskNoticeIncomeTax)
						{
							// check participation
							if (!App.CurrentSession.Bureau.NoParticipantCheck &&
								taskNoticeRow.Customer.MissionSelections.IncomeTaxes.Participants.Exists(pu => pu.ProgramUserId == programUser.ProgramUserId) ||
										taskNoticeRow.Customer.MissionSelections.IncomeTaxes.Responsible.ProgramUserId.Equals(programUser.ProgramUserId))
							{
								if (customerParticipation == null)
								{
									customerParticipation = new CustomerParticipation();
									customerParticipation.customer = taskNoticeRow.Customer;
								}
								customerParticipation.TaskNoticeExciseTax = taskNoticeRow.Customer.TaskNoticeExciseTax;
								customerParticipation.TaskNoticeIncomeTax = taskNoticeRow.Customer.TaskNoticeIncomeTax;
							}
						}
					}

					if (customerParticipation != null)
					{
						// format orgNo
						customerParticipation.customer.OrgNo = FormatOrgNo(customerParticipation.customer.OrgNo);

						TaskNotice exportedTaskNoticeFound;
						if (!exportedTaskNoticeDictionary.TryGetValue(customerParticipation.customer.OrgNo, out exportedTaskNoticeFound))
						{
							exportedTaskNoticeFound = null;
						}
						// add customer to XML
						existingCustomerList.Add(customerParticipation);

						// make/update exportedTaskNotice entry to database
						if (exportedTaskNoticeFound == null)
						{
							// A new stored notice records bureau, org number, user and this run's
							// timestamp. Adding it to the dictionary means a second customer with
							// the same formatted org number takes the update path, and the fresh
							// stamp keeps it out of the unregister loop.
							exportedTaskNoticeFound = new BureauServer.BusinessObjects.TaskNotice();
							exportedTaskNoticeFound.BureauId = App.CurrentSession.Bureau.BureauId;
							exportedTaskNoticeFound.CustomerOrgNo = customerParticipation.customer.OrgNo;
							exportedTaskNoticeFound.ProgramUserId = programUser.ProgramUserId;
							exportedTaskNoticeFound.FileCreated = fileCreateDateTime;
							exportedTaskNoticeFound.Unregister = false;

							Guid exportedTaskNoticeId = Guid.Empty;
							App.BureauServerAPI.TaskNotices.Insert(exportedTaskNoticeFound, out exportedTaskNoticeId);

							exportedTaskNoticeDictionary.Add(exportedTaskNoticeFound.CustomerOrgNo, exportedTaskNoticeFound);
						}
						else
						{
							// update fileCreated
							exportedTaskNoticeFound.PrepareForUpdate();
							// Restamping an existing notice with this run's time keeps it out of
							// the unregister loop below and clears any earlier unregister flag.
							exportedTaskNoticeFound.FileCreated = fileCreateDateTime;
							exportedTaskNoticeFound.Unregister = false;

							App.BureauServerAPI.TaskNotices.Update(exportedTaskNoticeFound);
						}
					}
				}
			}

			// The member element is opened at most once, either for current customers or for the
			// first unregistration, and closed at the end only if it was opened.
			bool programUserTagCreated = false;

			// output program user data
			if (existingCustomerList.Count > 0)
			{
				// Sorting by org number puts customers that format to the same number next to each
				// other, so the loop below only needs to compare neighbours.
				existingCustomerList.Sort((o1, o2) => o1.customer.OrgNo.StrCmp(o2.customer.OrgNo));
				// remove dublets
				for (int i = 0; i < existingCustomerList.Count; i++)
				{
					CustomerParticipation cp = existingCustomerList[i];
					// Neighbours with the same org number are merged into the first by OR-ing each
					// flag and then removed. For example, [A with VAT, A with KU, B] becomes [A
					// with VAT and KU, B].
					int j = i + 1;
					while (j < existingCustomerList.Count && existingCustomerList[j].customer.OrgNo.StrEq(cp.customer.OrgNo))
					{
						cp.TaskNoticeVATReturns = cp.TaskNoticeVATReturns || existingCustomerList[j].TaskNoticeVATReturns;
						cp.TaskNoticePeriodicSummary = cp.TaskNoticePeriodicSummary || existingCustomerList[j].TaskNoticePeriodicSummary;
						
						cp.TaskNoticeStatementOfIncome = cp.TaskNoticeStatementOfIncome || existingCustomerList[j].TaskNoticeStatementOfIncome;
						cp.TaskNoticeEmployerContributions = cp.TaskNoticeEmployerContributions || existingCustomerList[j].TaskNoticeEmployerContributions;

						cp.TaskNoticeExciseTax = cp.TaskNoticeExciseTax || existingCustomerList[j].TaskNoticeExciseTax;
						cp.TaskNoticeIncomeTax = cp.TaskNoticeIncomeTax || existingCustomerList[j].TaskNoticeIncomeTax;

						// Removing at j shifts the next item into j, so j is not advanced.
						existingCustomerList.RemoveAt(j);
					}
				}

				w.WriteStartElement("gebeko:UppgiftOmMedlem");
				WriteElement(ref w, "gebeko:UppgiftslamnarePersonnummerMedSekel", programUser.PersonalNo);
				WriteElement(ref w, "gebeko:Medlemsskap", membership);

				programUserTagCreated = true;
				// Each customer becomes one Kund element with its org number and one Uppgiftstyp
				// element per ticked flag, always in the same order.
				foreach (CustomerParticipation row in existingCustomerList)
				{
					// Program user (Kund) can only have one Organisationsnummer
					w.WriteStartElement("gebeko:Kund");
					WriteElement(ref w, "gebeko:Organisationsnummer", FormatOrgNo(row.customer.OrgNo));
					if (row.TaskNoticeVATReturns)
					{
						WriteElement(ref w, "gebeko:Uppgiftstyp", "MOMS");
					}
					if (row.TaskNoticePeriodicSummary)
					{
						WriteElement(ref w, "gebeko:Uppgiftstyp", "PERIODISKA_SAM");
					}

					if (row.TaskNoticeStatementOfIncome)
					{
						WriteElement(ref w, "gebeko:Uppgiftstyp", "KU");
					}
					if (row.TaskNoticeEmployerContributions)
					{
						WriteElement(ref w, "gebeko:Uppgiftstyp", "ARB_AVG_AVDR_SKATT");
					}

					if (row.TaskNoticeExciseTax)
					{
						WriteElement(ref w, "gebeko:Uppgiftstyp", "PUNKTSKATT");
					}
					if (row.TaskNoticeIncomeTax)
					{
						WriteElement(ref w, "gebeko:Uppgiftstyp", "INK_SKATT");
					}

					w.WriteEndElement();	// Kund
				}
			}
			// add remaining registered customer unregister tags
			// customerOrgNo not needed for unregister
			foreach (TaskNotice registeredCustomer in exportedTaskNoticeDictionary.Values)
			{
				// Any stored notice for this user that was not stamped with this run's time is
				// written as an unregistration. The loop does not look at the Unregister flag, so
				// notices flagged in earlier runs are written and updated again.
				if (registeredCustomer.FileCreated != fileCreateDateTime)
				{
					string customerOrgNo = registeredCustomer.CustomerOrgNo;
					// A stored notice with an empty or invalid org number is not written to the
					// file, but it is still flagged as unregistered below.
					if (!customerOrgNo.IsEmpty() &&
					 IsOrgNoPersonalNoSamordningsNoCorrect(customerOrgNo))
					{
						// A user whose stored notices are all being unregistered still needs a
						// member element, so it is opened here on first use.
						if (!programUserTagCreated)
						{
							// create program user tag
							w.WriteStartElement("gebeko:UppgiftOmMedlem");
							WriteElement(ref w, "gebeko:UppgiftslamnarePersonnummerMedSekel", programUser.PersonalNo);
							WriteElement(ref w, "gebeko:Medlemsskap", membership);

							programUserTagCreated = true;
						}

						// output customer
						w.WriteStartElement("gebeko:Kund");
						WriteElement(ref w, "gebeko:Organisationsnummer", FormatOrgNo(customerOrgNo));
						WriteElement(ref w, "gebeko:Avanmalan", "JA");
						w.WriteEndElement();
					}
					// remove exported taskNotice from database
					registeredCustomer.PrepareForUpdate();
					registeredCustomer.Unregister = true;
					App.BureauServerAPI.TaskNotices.Update(registeredCustomer);
				}
			}

			if (programUserTagCreated)
			{
				w.WriteEndElement();
			}
		}


		/// <summary>
		/// Collects every missing or too-long bureau field into one message instead of stopping at
		/// the first. Limits: name, contact name and email 72 characters, zip code 8, city 36,
		/// phone 12.
		/// </summary>
		public static bool IsBureauInfoCorrect()
		{
			string proposition = string.Empty;
			if (App.CurrentSession.Bureau.Name.IsEmpty())
			{
				proposition += "Namn saknas.\n";
			}
			if (App.CurrentSession.Bureau.Name.Length > 72)
			{
				proposition += "Namn får vara max 72 tecken.\n";
			}
			if (App.CurrentSession.ProgramUser.DisplayName.Length > 72)
			{
				proposition += string.Format("Kontaktpersonens namn ({0}) får vara max 72 tecken.\n", App.CurrentSession.ProgramUser.DisplayName);
			}
			if (App.CurrentSession.Bureau.OrgNo.IsEmpty())
			{
				proposition += "Organisationsnummer saknas.\n";
			}
			if (!App.CurrentSession.Bureau.OrgNo.IsOrgNo())
			{
				proposition += "Organisationsnumret är inkorrekt.\n";
			}
			if (App.CurrentSession.Bureau.ZipCode.IsEmpty())
			{
				proposition += "Postnummer saknas.\n";
			}
			if (App.CurrentSession.Bureau.ZipCode.Length > 8)
			{
				proposition += "Postnummer får vara max 8 tecken.\n";
			}
			if (App.CurrentSession.Bureau.City.IsEmpty())
			{
				proposition += "Ort saknas.\n";
			}
			if (App.CurrentSession.Bureau.City.Length > 36)
			{
				proposition += "Ort får vara max 36 tecken.\n";
			}
			if (App.CurrentSession.Bureau.Phone.IsEmpty())
			{
				proposition += "Telefon saknas.\n";
			}
			if (App.CurrentSession.Bureau.Phone.Length > 12)
			{
				proposition += "Telefon får vara max 12 tecken.\n";
			}
			if (App.CurrentSession.Bureau.Email.IsEmpty())
			{
				proposition += "E-post saknas.\n";
			}
			if (App.CurrentSession.Bureau.Email.Length > 72)
			{
				proposition += "E-post får vara max 72 tecken.\n";
			}

			// On any problem the user may open the bureau information dialog, but the method still
			// returns false, so the user has to start file creation again after fixing the data.
			if (!proposition.IsEmpty())
			{
				if (Message.Query("Byråuppgifter är inte korrekta. Fil för uppdragsanmälan kan inte skapas.\n" +
														proposition +
														"\nVill du öppna Byråuppgifter för att komplettera?",
														MessageBoxButton.OKCancel, MessageBoxResult.OK) == MessageBoxResult.OK)
				{
					BureauInformationDialog dlg = new BureauInformationDialog();
					dlg.ShowDialog(System.Windows.Application.Current.MainWindow);
				}
				return false;
			}
			return true;
		}

		private bool IsOrgNoPersonalNoSamordningsNoCorrect(string orgNo)
		{
			return orgNo.IsOrgNo();
		}

		/// <summary>
		/// Checks the export data before the file is written. Bureau data must be complete, there
		/// must be customers or stored notices, and no personal number may belong to two users. Bad
		/// customer org numbers and the all-participants setting are then shown in a log dialog the
		/// user must confirm.
		/// </summary>
		private bool IsTaskNoticeCheckedAndCorrect()
		{
			int noOfCorrects = 0;
			string badCustomers = string.Empty;
			if (!IsBureauInfoCorrect())
			{
				return false;
			}

			// Creation is refused only when there are no export rows and no stored notices. With
			// stored notices left, it goes on so that they can be written as unregistrations.
			if (CustomerListForExport.Count == 0 && App.BureauServerAPI.TaskNotices.IsEmpty())
			{
				Message.Error("Det finns inte några kunder att skicka uppdragsanmälan för.");
				return false;
			}

			if (ListPersNoNotUnique.Count > 0)
			{
					Message.Error(string.Format("Följande personnummer fanns på olika medarbetare:\n{0}.\n\n", GetListPersNoNotUniqueAsString()));
				return false;
			}

			foreach (TaskNoticeRow row in CustomerListForExport)
			{
				if (row.Customer.OrgNo.IsEmpty())
				{
					badCustomers += string.Format("{0} saknar person-, organisations- eller samordningsnummer.\n\n", row.Customer.DisplayCustomerNoAndName);
				}
				else
					if (!IsOrgNoPersonalNoSamordningsNoCorrect(row.Customer.OrgNo))
					{
						badCustomers += string.Format("{0} har felaktigt person-, organisations- eller samordningsnummer: {1}.\n\n", row.Customer.DisplayCustomerNoAndName, row.Customer.OrgNo);
					}
					else
					{
						noOfCorrects += 1;
					}
			}

			// Rows that are not correct are counted as bad. For example, 10 export rows with 7
			// correct give 3 bad.
			int noOfBad = CustomerListForExport.Count - noOfCorrects;
			if ((noOfBad > 0) || App.CurrentSession.Bureau.NoParticipantCheck)
			{
				LogMessage lm = new LogMessage();
				lm.Header = "Kontrollen vid uppdragsanmälan har upptäckt följande:";
				if (App.CurrentSession.Bureau.NoParticipantCheck)
				{
					lm.Append("Du har \"Alla medarbetare deltar i samtliga uppdrag\" markerat under Byråinställningar. Inställningen gör att endast uppdragsansvarig skickas med i Uppdragsanmälan.\n");
				}
				if (noOfBad > 0)
				{
					lm.Append(string.Format("Följande kunder saknar eller har ej godkänt organisationsnummer och kommer inte med i Uppdragsanmälan.\nEj godkända kunder: {0}\n\n", noOfBad));
					lm.Append(badCustomers);
				}

				LogMessageDialog dlg = new LogMessageDialog(lm);
				dlg.Title = "Kontroll uppdragsanmälan";
				// Continuing is offered only when at least one customer is correct. With 3 rows
				// and 3 bad, or with no rows at all, AllowContinue is never set.
				if (noOfBad < CustomerListForExport.Count)
				{
					dlg.AllowContinue = true;
				}
				dlg.AllowContinueShort = false;
				// Anything other than Yes from the log dialog stops creation.
				if (dlg.ShowDialog(this) != DialogResult.Yes)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Joins the distinct duplicate personal numbers in first-seen order, separated by a comma
		/// and a newline. For example, [A, B, A] gives "A,\nB".
		/// </summary>
		private string GetListPersNoNotUniqueAsString()
		{
			StringBuilder proposition = new StringBuilder();
			bool first = true;
			Dictionary<string, int> personNoKeys = new Dictionary<string, int>();
			foreach (string personNo in ListPersNoNotUnique)
			{
				if (!personNoKeys.ContainsKey(personNo))
				{
					personNoKeys.Add(personNo, 1);
					if (first)
					{
						proposition.Append(String.Format(
									  "{0}",
																			personNo));
						first = false;
					}
					else
					{
						proposition.Append(String.Format(
									  ",\n{0}",
																			personNo));
					}
				}
			}

			return proposition.ToString();
		}

		/// <summary>
		/// Opens the folder in Explorer after the file is written. A failure is reported to the
		/// user and does not affect the file already created.
		/// </summary>
		private void OpenDirectory(string sruFilePath)
		{
			try
			{
				Process proc = new Process();
				proc.StartInfo.FileName = "explorer.exe";
				proc.StartInfo.Arguments = sruFilePath;

				proc.Start();
			}
			catch (Exception e)
			{
				Util.Diagnostics.Debug.ExceptionAlert(e);
				e.ToString();
				Message.Error("Fel vid öppning av utforskaren.");
			}
		}

		#endregion

		// ==========================

		#region RefreshSupport

		private void Refresh()
		{
			// Program user choices are refreshed before the data reload so the combo matches the
			// current users.
			RefreshCtrls();
			InitTaskNoticeData();
		}

		/// <summary>
		/// Restores the lock state seen before InitProgramUser, so a refresh leaves the selection
		/// lock as it found it.
		/// </summary>
		private void RefreshCtrls()
		{
			bool oldLockSelectionUpdate = UserSelection.IsSelectionLockedForUpdate();
			try
			{
				InitProgramUser();
			}
			finally
			{
				UserSelection.LockSelectionUpdate = oldLockSelectionUpdate;
			}
			HandleProgramUserRole();
		}

		/// <summary>
		/// Replaces the program user combo's items while the lock flag checked by
		/// TaskNoticeSelection_PropertyChanged is set, so selection changes raised during the swap
		/// do not start a reload; the previous lock value is then restored.
		/// </summary>
		private void InitProgramUser()
		{
			// ProgramUser
			ProgramUserCombo.AllowEmpty = false;
			bool oldLockSelectionUpdate = UserSelection.LockSelectionUpdate;
			UserSelection.LockSelectionUpdate = true;
			ProgramUserCombo.SetItemsSource(CustomerListSuc.GetCachedComboSelectionProgramUserMemberFARSRF());
			ProgramUserCombo.DisplayMemberPath = "Text";
			ProgramUserCombo.SelectedValuePath = "Id";
			UserSelection.LockSelectionUpdate = oldLockSelectionUpdate;
		}

		private void HandleBrowseRecordExecuted(object sender, ExecutedRoutedEventArgs e)
		{
		}

		private void HandleBrowseRecordCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			int newDataGridIndex;
			e.CanExecute = BrowseSupport(e.Command, out newDataGridIndex);
		}

		/// <summary>
		/// Computes the target row for a browse command and reports whether moving there is
		/// possible. The target must be inside the grid and differ from the current row. With 5
		/// rows and row 4 selected, BrowseNext gives 5 and returns false; BrowseHome on row 0 also
		/// returns false.
		/// </summary>
		private bool BrowseSupport(ICommand command, out int newDataGridIndex)
		{
			newDataGridIndex = -1;

			DataGrid dataGrid = TaskNoticeDataGrid;
			if (dataGrid == null)
			{
				newDataGridIndex = -1;
				return false;
			}

			int currentDataGridIndex = dataGrid.SelectedIndex;
			newDataGridIndex = currentDataGridIndex;

			if (command is CustomRoutedUICommand)
			{
				switch ((command as CustomRoutedUICommand).CommandId)
				{
					case CustomCommands.CommandId.BrowseHome:
						newDataGridIndex = 0;
						break;

					case CustomCommands.CommandId.BrowsePrevious:
						--newDataGridIndex;
						break;

					case CustomCommands.CommandId.BrowseNext:
						++newDataGridIndex;
						break;

					case CustomCommands.CommandId.BrowseEnd:
						newDataGridIndex = TaskNoticeDataGrid.Items.Count - 1;
						break;
				}
			}

			return (newDataGridIndex >= 0 &&
							newDataGridIndex < TaskNoticeDataGrid.Items.Count &&
							!(newDataGridIndex == currentDataGridIndex));
		}

		/// <summary>
		/// The grid's current cell is synced before the full refresh reloads the rows.
		/// </summary>
		protected virtual void HandleRefreshExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DataGrid dataGrid = TaskNoticeDataGrid;
			if (dataGrid != null)
			{
				dataGrid.SyncCurrentGridCell();
			}
			Refresh();
		}

		protected virtual void HandleRefreshCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#endregion

		// ============================

		#region PrintLauncher

		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
			// This view always allows switching the print launcher and reports that data exists,
			// so no "no data" message is shown.
			return true;
		}

		public override bool PLDataExist()
		{
			return true;
		}

		public override void PLInformNoDataExist()
		{
		}

		#endregion

		// ============================

		#region SortList
		public override void SortList()
		{
			if (TaskNoticeDataGrid.Items != null)
			{
				System.ComponentModel.SortDescriptionCollection currentSort = new System.ComponentModel.SortDescriptionCollection();
				foreach (System.ComponentModel.SortDescription sortDesc in TaskNoticeDataGrid.Items.SortDescriptions)
				{
					currentSort.Add(sortDesc);
				}
			}
		}

		#endregion

		// ============================

		#region RefreshView

		public override void RefreshView()
		{
			SortList();
		}

		#endregion

		// ============================

		#region static notify support

		private static event System.ComponentModel.PropertyChangedEventHandler RM_Static_PropertyChanged;
		/// <summary>
		/// Clears all filter fields, then reloads and updates the header directly.
		/// </summary>
		private void btnResetSelection_Click(object sender, RoutedEventArgs e)
		{
			UserSelection.ResetSelection();
			UpdateUserSelection();
			UpDateExpanderHeaderText();
		}

		/// <summary>
		/// Raises the static event with no sender when someone has subscribed.
		/// </summary>
		private static void RM_Static_OnPropertyChanged(string propertyName)
		{
			if (RM_Static_PropertyChanged != null)
			{
				RM_Static_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		// --- ISearchCombo implementation ---

		#region searchCombo support

		private void SetSearchComboItemSource()
		{
			// combo search will use only not registered customers in the customer list, updated with CurrentList
			mucSearchCombo.SetItemsSource(CustomerList);
			// The combo ends up with the Customer objects behind the grid rows, matching the
			// CustomerNo, DisplayName and DisplayOrgNo fields it shows.
			List<Customer> cList = new List<Customer>(CustomerList.Count);
			cList = CustomerList.Select(x => x.Customer).ToList();
			mucSearchCombo.SetItemsSource(cList);
		}

		/// <summary>
		/// The grid's selected value path is set to the row's customer id so the combo's CustomerId
		/// selects the matching row. An id not in the grid leaves no selection and nothing is
		/// scrolled.
		/// </summary>
		public void SetSearchComboItemAsSelectedRecord(object item)
		{
			TaskNoticeDataGrid.SelectedValuePath = "Customer.CustomerId";
			TaskNoticeDataGrid.SelectedValue = mucSearchCombo.SelectedValue;
			if (TaskNoticeDataGrid.SelectedItem != null)
			{
				TaskNoticeDataGrid.ScrollIntoView(TaskNoticeDataGrid.SelectedItem);
			}
		}

		/// <summary>
		/// Each row's checkbox setters already write changes to the server, so there is nothing
		/// left to save when the search combo switches rows.
		/// </summary>
		public QuerySaveResult HandleSearchComboQuerySave()
		{
			// There should never be any need to save the information on TaskNoticeMuc.
			// Therefor will we simply let user change TaskNoticeRecord without querysave.
			return new QuerySaveResult(QuerySaveAnswer.DontSave);
		}

		#endregion

		// ============================

		#region Goto methods

		internal void GotoCustomer()
		{
			try
			{
				// Opens the customer view for the selected row. With no selection nothing happens,
				// and any error while opening is ignored.
				TaskNoticeRow TaskNoticeRec = (TaskNoticeRow)TaskNoticeDataGrid.SelectedItem;

				if (TaskNoticeRec == null)
				{
					return;
				}

				ListFormMucBase.GotoRecord(typeof(CustomerMuc), new ActivateMucInfo(TaskNoticeRec.Customer.CustomerId));
			}
			catch (Exception)
			{ }
		}

		#endregion

		#region TaskNoticeMucRow

		/// <summary>
		/// One grid row per customer. It holds signature texts per mission that decide which task
		/// checkboxes may be used, and checkbox setters that update the Customer object and the
		/// server and then refresh the view's warning label.
		/// </summary>
		public class TaskNoticeRow
		{
			public bool IsEmptyRow = false;

			/// <summary>
			/// The dictionaries and list are shared by reference with the owning view, so every row
			/// built in one load adds to the same duplicate-detection state.
			/// </summary>
			public TaskNoticeRow(TaskNoticeMuc taskNoticeMuc, Customer customer, Dictionary<Guid, ProgramUser> programUserDictionary, Dictionary<string, Guid> programUserPersNrDictionary, List<string> listPersNoNotUnique)
			{
				// ref to own object
				this.taskNoticeMuc = taskNoticeMuc;

				this.programUserDictionary = programUserDictionary;

				this.programUserPersNrDictionary = programUserPersNrDictionary;
				this.ListPersNoNotUnique = listPersNoNotUnique;

				// data
				Customer = customer;

				string accountingSignatures = GetSignaturesForCustomerMission(Customer.MissionSelections.Accounting);
				string salariesSignatures = GetSignaturesForCustomerMission(Customer.MissionSelections.Salaries);
				string declarationSignatures = GetSignaturesForCustomerMission(Customer.MissionSelections.IncomeTaxes);

				// With no signatures in any mission, IsEmptyRow is set and the text and selection
				// fields are left unset; callers drop such rows.
				if (accountingSignatures.IsEmpty() &&
						salariesSignatures.IsEmpty() &&
						declarationSignatures.IsEmpty())
				{
					// return empty row
					IsEmptyRow = true;
					return;
				}

				// The two accounting tasks share one signature text, as do the two salary tasks
				// and the two income-tax tasks, so each pair is enabled or greyed out together.
				VATReturnsSelectedText = accountingSignatures;
				PeriodicSummarySelectedText = accountingSignatures;

				EmployerContributionsSelectedText = salariesSignatures;
				StatementOfIncomeSelectedText = salariesSignatures;

				IncomeTaxSelectedText = declarationSignatures;
				ExciseTaxSelectedText = declarationSignatures;

				// A stored flag is shown as ticked only when its task can be selected. A customer
				// with the flag stored but no eligible signer shows an unticked box, while the
				// stored flag stays unchanged until the user edits the box.
				_isVATReturnsSelected = CanSelectVATReturns && Customer.TaskNoticeVATReturns;
				_isEmployerContributionsSelected = CanSelectEmployerContributions && Customer.TaskNoticeEmployerContributions;
				_isIncomeTaxSelected = CanSelectIncomeTax && Customer.TaskNoticeIncomeTax;

				_isStatementOfIncomeSelected = CanSelectStatementOfIncome && Customer.TaskNoticeStatementOfIncome;
				_isExciseTaxSelected = CanSelectExciseTax && Customer.TaskNoticeExciseTax;

				_isPeriodicSummarySelected = CanSelectPeriodicSummary && Customer.TaskNoticePeriodicSummary;
			}

			/// <summary>
			/// Returns true when the user belongs to either of the two association enum values. As
			/// a side effect it records the user's personal number, and when that number is already
			/// mapped to a different user id it adds the number to the duplicate list.
			/// </summary>
			private bool ProgramUserIsInterbranchAssociation(ProgramUser programUser)
			{
				bool isInterbranchAssociation = programUser != null &&
					(programUser.InterbranchAssociation == (short)InterbranchAssociationEnum.FAR ||
					 programUser.InterbranchAssociation == (short)InterbranchAssociationEnum.SRF);
				if (isInterbranchAssociation)
				{
					Guid eM;
					if (programUserPersNrDictionary.TryGetValue(programUser.DisplayPersonalNo, out eM))
					{
						if (!eM.Equals(programUser.ProgramUserId))
						{
							// person finns som ej unique
							ListPersNoNotUnique.Add(programUser.DisplayPersonalNo);
							// This returns the same value as the final return; the duplicate only
							// adds to the list and does not stop the user's signature from being
							// used.
							return isInterbranchAssociation;
						}
					}
					else
					{
						programUserPersNrDictionary.Add(programUser.DisplayPersonalNo, programUser.ProgramUserId);
					}
				}
				return isInterbranchAssociation;
			}

			/// <summary>
			/// Builds the signature text for one mission: the responsible user's signature if that
			/// user is an association member, then member participants joined by ", " when the
			/// bureau does not treat all users as participants. For example, a non-member
			/// responsible with member participants "AB" and "CD" gives "AB, CD".
			/// </summary>
			private string GetSignaturesForCustomerMission(CustomerMissionSelections.CustomerMissionInfo customerMissionInfo)
			{
				ProgramUser programUser;
				CustomerMissionSelections.RoleInfo roleInfo = customerMissionInfo.Responsible;

				// Without a responsible user the mission yields no text, and its participants are
				// not examined.
				if (roleInfo == null)
				{
					return string.Empty;
				}

				StringBuilder proposition = new StringBuilder();

				programUser = GetProgramUser(roleInfo.ProgramUserId);
				if (ProgramUserIsInterbranchAssociation(programUser))
				{
					proposition.Append(roleInfo.Signature);
				}

				if (!App.CurrentSession.Bureau.NoParticipantCheck)
				{
					foreach (CustomerMissionSelections.RoleInfo ri in customerMissionInfo.Participants)
					{
						programUser = GetProgramUser(ri.ProgramUserId);
						if (ProgramUserIsInterbranchAssociation(programUser))
						{
							// The separator is chosen by whether text already exists, so a
							// participant following a non-member responsible gets no leading
							// comma.
							if (string.Empty.Equals(proposition.ToString()))
							{
								proposition.Append(string.Format("{0}", ri.Signature));
							}
							else
							{
								proposition.Append(string.Format(", {0}", ri.Signature));
							}
						}
					}
				}

				return proposition.ToString();
			}

			/// <summary>
			/// Returns null for an id missing from the dictionary;
			/// ProgramUserIsInterbranchAssociation treats null as not a member.
			/// </summary>
			private ProgramUser GetProgramUser(Guid programUserId)
			{
				ProgramUser programUser = null;

				if (programUserDictionary.TryGetValue(programUserId, out programUser))
				{
					return programUser;
				}
				return null;
			}

			public BureauServer.BusinessObjects.Customer Customer { get; set; }

			/// <summary>
			/// Grey background for task cells that cannot be selected; a selectable cell returns
			/// null and keeps its default background.
			/// </summary>
			private static SolidColorBrush BrushInactive = Brushes.LightGray;

			public SolidColorBrush VATReturnsCellBackground
			{
				get
				{
					return CanSelectVATReturns ? null : BrushInactive;
				}
			}

			public SolidColorBrush EmployerContributionsBackground
			{
				get
				{
					return CanSelectEmployerContributions ? null : BrushInactive;
				}
			}

			public SolidColorBrush IncomeTaxBackground
			{
				get
				{
					return CanSelectIncomeTax ? null : BrushInactive;
				}
			}

			public SolidColorBrush StatementOfIncomeBackground
			{
				get
				{
					return CanSelectStatementOfIncome ? null : BrushInactive;
				}
			}

			public SolidColorBrush ExciseTaxBackground
			{
				get
				{
					return CanSelectExciseTax ? null : BrushInactive;
				}
			}

			public SolidColorBrush PeriodicSummaryBackground
			{
				get
				{
					return CanSelectPeriodicSummary ? null : BrushInactive;
				}
			}

			// ------

			public string VATReturnsSelectedText { get; set; }
			public string EmployerContributionsSelectedText { get; set; }
			public string IncomeTaxSelectedText { get; set; }
			public string StatementOfIncomeSelectedText { get; set; }
			public string ExciseTaxSelectedText { get; set; }
			public string PeriodicSummarySelectedText { get; set; }

			/// <summary>
			/// A task is selectable exactly when its mission produced signature text in the
			/// constructor.
			/// </summary>
			public bool CanSelectVATReturns { get { return !VATReturnsSelectedText.IsEmpty(); } }
			public bool CanSelectEmployerContributions { get { return !EmployerContributionsSelectedText.IsEmpty(); } }
			public bool CanSelectIncomeTax { get { return !IncomeTaxSelectedText.IsEmpty(); } }
			public bool CanSelectStatementOfIncome { get { return !StatementOfIncomeSelectedText.IsEmpty(); } }
			public bool CanSelectExciseTax { get { return !ExciseTaxSelectedText.IsEmpty(); } }
			public bool CanSelectPeriodicSummary { get { return !PeriodicSummarySelectedText.IsEmpty(); } }

			/// <summary>
			/// Used by GetDataToPrint to leave out rows where no task is ticked.
			/// </summary>
			public bool HasAnyTaskSelected()
			{
				return IsVATReturnsSelected || IsEmployerContributionsSelected || IsIncomeTaxSelected || IsStatementOfIncomeSelected || IsExciseTaxSelected || IsPeriodicSummarySelected;
			}

			public bool IsVATReturnsSelected
			{
				get
				{
					return _isVATReturnsSelected;
				}
				set
				{
					_isVATReturnsSelected = value;
					Customer.TaskNoticeVATReturns = value;
					// Every change is written through to the Customer object and straight to the
					// server, then the view's sent and expiry labels are updated; the five setters
					// below follow the same steps.
					App.BureauServerAPI.Customers.UpdateTaskNotice(Customer.CustomerId, _isVATReturnsSelected, Customer.TaskNoticeEnum.VATReturns);
					taskNoticeMuc.UpdateSentExpiresLabels();
				}
			}
			public bool IsEmployerContributionsSelected
			{
				get
				{
					return _isEmployerContributionsSelected;
				}
				set
				{
					_isEmployerContributionsSelected = value;
					Customer.TaskNoticeEmployerContributions = value;
					App.BureauServerAPI.Customers.UpdateTaskNotice(Customer.CustomerId, _isEmployerContributionsSelected, Customer.TaskNoticeEnum.EmployerContributions);
					taskNoticeMuc.UpdateSentExpiresLabels();
				}
			}
			public bool IsIncomeTaxSelected
			{
				get
				{
					return _isIncomeTaxSelected;
				}
				set
				{
					_isIncomeTaxSelected = value;
					Customer.TaskNoticeIncomeTax = value;
					App.BureauServerAPI.Customers.UpdateTaskNotice(Customer.CustomerId, _isIncomeTaxSelected, Customer.TaskNoticeEnum.IncomeTax);
					taskNoticeMuc.UpdateSentExpiresLabels();
				}
			}
			public bool IsStatementOfIncomeSelected
			{
				get
				{
					return _isStatementOfIncomeSelected;
				}
				set
				{
					_isStatementOfIncomeSelected = value;
					Customer.TaskNoticeStatementOfIncome = value;
					App.BureauServerAPI.Customers.UpdateTaskNotice(Customer.CustomerId, _isStatementOfIncomeSelected, Customer.TaskNoticeEnum.StatementOfIncome);
					taskNoticeMuc.UpdateSentExpiresLabels();
				}
			}
			public bool IsExciseTaxSelected
			{
				get
				{
					return _isExciseTaxSelected;
				}
				set
				{
					_isExciseTaxSelected = value;
					Customer.TaskNoticeExciseTax = value;
					App.BureauServerAPI.Customers.UpdateTaskNotice(Customer.CustomerId, _isExciseTaxSelected, Customer.TaskNoticeEnum.ExciseTax);
					taskNoticeMuc.UpdateSentExpiresLabels();
				}
			}
			public bool IsPeriodicSummarySelected
			{
				get
				{
					return _isPeriodicSummarySelected;
				}
				set
				{
					_isPeriodicSummarySelected = value;
					Customer.TaskNoticePeriodicSummary = value;
					App.BureauServerAPI.Customers.UpdateTaskNotice(Customer.CustomerId, _isPeriodicSummarySelected, Customer.TaskNoticeEnum.PeriodicSummary);
					taskNoticeMuc.UpdateSentExpiresLabels();
				}
			}

			// ====

			private TaskNoticeMuc taskNoticeMuc;
			private Dictionary<Guid, ProgramUser> programUserDictionary;
			private Dictionary<string, Guid> programUserPersNrDictionary;
			private List<string> ListPersNoNotUnique;

			private bool _isVATReturnsSelected;
			private bool _isEmployerContributionsSelected;
			private bool _isIncomeTaxSelected;
			private bool _isStatementOfIncomeSelected;
			private bool _isExciseTaxSelected;
			private bool _isPeriodicSummarySelected;

			/// <summary>
			/// Produces nine tab-separated fields in grid column order. A task's signature text is
			/// printed only when that task is ticked, and otherwise the field is left empty.
			/// </summary>
			internal string GetPrintString(char itemSep)
			{
				return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}",
					Customer.CustomerNo,
					Customer.DisplayName,
					Customer.DisplayOrgNo,
					IsVATReturnsSelected ? VATReturnsSelectedText : string.Empty, 
					IsEmployerContributionsSelected ? EmployerContributionsSelectedText : string.Empty, 
					IsIncomeTaxSelected ? IncomeTaxSelectedText : string.Empty, 
					IsStatementOfIncomeSelected ? StatementOfIncomeSelectedText : string.Empty, 
					IsExciseTaxSelected ? ExciseTaxSelectedText : string.Empty, 
					IsPeriodicSummarySelected ? PeriodicSummarySelectedText : string.Empty
					);
			}
		}

		#endregion

		#region CustomerParticipation


		/// <summary>
		/// One customer's task flags for a single program user while the XML is built. Entries with
		/// the same org number are merged by OR-ing these flags before the customer is written.
		/// </summary>
		private class CustomerParticipation
		{
			public Customer customer;

			public bool TaskNoticeVATReturns;
			public bool TaskNoticePeriodicSummary;
			public bool TaskNoticeEmployerContributions;
			public bool TaskNoticeStatementOfIncome;
			public bool TaskNoticeIncomeTax;
			public bool TaskNoticeExciseTax;
		}

		#endregion
	}
}
