/*
 * Shows one program user's roles at each customer in a grid, with one column per mission kind, and
 * lets the user jump to the selected customer. The data and settings come from the container
 * assigned to IUserControlContainer, which must be set before the Loaded event fires. Loaded sets
 * up the grid and builds its columns once, adjusts the context menus for dialog hosts, and then
 * calls Refresh to bind the container's ProgramUserRoles. Role values are shown as short codes
 * through RoleToShortTextCodeConverter, and three small code/text pair classes follow the control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BureauServer;
using BureauServer.BusinessObjects;
using static BureauServer.BusinessObjects.ProgramUser;
using Util.Diagnostics;
using WPFUtil;
using WPFUtil.DataGrid;
using WPFUtil.MucSupport;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.Validation;
using ValueConverters = WPFUtil.ValueConverters;
using System.Windows.Data;

namespace Bureau
{
	/// <summary>
	/// Interaction logic for ProgramUserWorkItemsUserControl.xaml
	/// </summary>
	public partial class ProgramUserWorkItemsUserControl : UserControl
	{
		private const int MissionColDefWidth = 60;

		/// <summary>
		/// Loaded, Refresh and PLRecalcableHelper all dereference this without a null check, so it
		/// must be assigned before the control loads.
		/// </summary>
		internal IProgramUserWorkItemsUserControlContainer IUserControlContainer { get; set; }

		public ProgramUserWorkItemsUserControl()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception exc)
			{
				Debug.ExceptionAlert(exc);
				throw;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// When App.IsRunning is false, no columns are built and no data is bound.
			if (!App.IsRunning)
			{
				return;
			}

			dataGridWorkItems.CanUserAddRows = false;
			dataGridWorkItems.CanUserDeleteRows = false;
			dataGridWorkItems.SelectionMode = DataGridSelectionMode.Single;

			// The grid is editable only when the container asks for a check mark, so that the
			// CheckMark column can be toggled; every other column is marked ReadOnly on its own.
			dataGridWorkItems.IsReadOnly = !IUserControlContainer.IsDataGridCheckMarkRequired;
			dataGridWorkItems.SelectionChanged += new SelectionChangedEventHandler(dataGridWorkItems_SelectionChanged);

			// Columns are built only while the grid has none, so a later Loaded event does not add
			// them a second time.
			if (dataGridWorkItems.Columns.Count == 0)
			{
				var lfe = new List<ListFieldEntry>();
				lfe.Add(new ListFieldEntry() { Hdr = "Kundnr", Fld = "CustomerNo", Width = new DataGridLength(50), ReadOnly = true });
				lfe.Add(new ListFieldEntry() { Hdr = "Namn", Fld = "CustomerDisplayName", Width = new DataGridLength(150), ReadOnly = true });
				// Sorting uses the xIsResponsible member rather than the displayed field.
				lfe.Add(new ListFieldEntry() { Hdr = "Kundansv.", Fld = "IsResponsible", Width = new DataGridLength(60), ReadOnly = true, ValueConverter = ValueConverters.BoolConverter.YesEmpty, SortMemberPath = "xIsResponsible" });

				// Each PUWILfe takes its header from the mission's short name and its field from
				// the property name; for example, ColFld = "Salaries" gives Fld "Salaries" and
				// SortMemberPath "xSalaries".
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.Accounting, ColFld = nameof(ProgramUserCustomerRoles.Accounting) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.Salaries, ColFld = nameof(ProgramUserCustomerRoles.Salaries) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.VATAndEmploymentTaxes, ColFld = nameof(ProgramUserCustomerRoles.VATAndEmploymentTaxes) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.AnnualAccounting, ColFld = nameof(ProgramUserCustomerRoles.AnnualAccounting) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.CorpGroupAccounting, ColFld = nameof(ProgramUserCustomerRoles.CorpGroupAccounting) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.Auditing, ColFld = nameof(ProgramUserCustomerRoles.Auditing) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.IncomeTaxes, ColFld = nameof(ProgramUserCustomerRoles.IncomeTaxes) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.StatementOfIncome, ColFld = nameof(ProgramUserCustomerRoles.StatementOfIncome) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.ContractInsurance, ColFld = nameof(ProgramUserCustomerRoles.ContractInsurance) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.StatementOfRevenue, ColFld = nameof(ProgramUserCustomerRoles.StatementOfRevenue) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.StatementOfInterest, ColFld = nameof(ProgramUserCustomerRoles.StatementOfInterest) });
				lfe.Add(new PUWILfe() { ColMsn = MissionEnum.DividendLimitSmallCompany, ColFld = nameof(ProgramUserCustomerRoles.DividendLimitSmallCompany) });

				WPFUtil.DataGrid.Columns.Add(dataGridWorkItems, lfe);

				if (IUserControlContainer.IsDataGridCheckMarkRequired)
				{
					// Added after the mission columns, so it is always the last column.
					WPFUtil.DataGrid.Columns.Add(dataGridWorkItems, new ListFieldEntry() { Hdr = "Markering", Fld = "CheckMark", ColumnControl = ColumnControl.NoYes });
				}
			}

			// When the control is hosted in a Dialog, customer navigation and the second context
			// menu are turned off.
			if (IUserControlContainer is WPFUtil.Dialog.Dialog) //Vi kan inte visa kunden
			{
				menuGotoCustomer.IsEnabled = false;
				// Användaren (just nu) förväntar sig inte att det ska gå att klicka på en kunds uppdrag
				contextMenu2.IsEnabled = false;
			}

			// Binding happens last, once the columns exist.
			Refresh(sender, e);
		}
		// ----------------------
		private class PUWILfe : ListFieldEntry
		{
			/// <summary>
			/// Defaults shared by every mission column: width 60, read-only, and role values shown
			/// as short codes.
			/// </summary>
			public PUWILfe()
			{
				Width = new DataGridLength(60);
				ReadOnly = true;
				ValueConverter = RoleToShortTextCodeConverter.Conv;
			}

			/// <summary>
			/// Only the setters matter, because they write through to the base entry's properties;
			/// the getters return fixed values, not what was set.
			/// </summary>
			public MissionEnum ColMsn
			{
				get	{
					return MissionEnum.NotUsed;
				}
				set {
					Hdr = Mission.GetDisplayShortName(value);
				}
			}
			public string ColFld
			{
				get
				{
					return "??";
				}
				set {
					Fld = value;
					SortMemberPath = "x" + value;
				}
			}
		}

		private void dataGridWorkItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Read from the container on each access, not cached.
		/// </summary>
		private PLRecalcableHelper PLRecalcableHelper
		{
			get { return IUserControlContainer.PLRecalcableHelper; }
		}

		public void Refresh(object sender, EventArgs e)
		{
			dataGridWorkItems.ItemsSource = IUserControlContainer.ProgramUserRoles;
		}

		private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// This runs on the Preview event, so the container's helper sees the click before the
			// grid handles it.
			PLRecalcableHelper.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
		}

		private void GotoSelectedCustomer()
		{
			var selectedObject = dataGridWorkItems.SelectedItem;

			// Does nothing when no row is selected or the row is not a ProgramUserCustomerRoles.
			if (selectedObject != null && selectedObject is ProgramUserCustomerRoles)
			{
				//Vi förväntar oss att kunden ska anges
				var p = selectedObject as ProgramUserCustomerRoles;
				// Opens the customer record by its id, passing "custMissionsTabItem" along in the
				// activation info.
				ListFormMucBase.GotoRecord(typeof(CustomerMuc), new ActivateMucInfo(p.CustomerId, "custMissionsTabItem"));
				return;
			}
		}

		private void GotoCustomer_Click(object sender, RoutedEventArgs e)
		{
			GotoSelectedCustomer();
		}
		// -----------

		[ValueConversion(typeof(RoleTypeEnum), typeof(string))]
		public class RoleToShortTextCodeConverter : IValueConverter
		{
			/// <summary>
			/// The single shared instance that each PUWILfe column uses.
			/// </summary>
			public static RoleToShortTextCodeConverter Conv = new RoleToShortTextCodeConverter();

			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureDontUse)
			{
				// Any value that is not an ExtRoleTypeEnum becomes null through the as cast before
				// it reaches GetRoleShortName.
				return ProgramUserCustomerRoles.GetRoleShortName(value as ExtRoleTypeEnum?);
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo cultureDontUse)
			{
				// Returns the value unchanged; the columns that use this converter are read-only.
				return value;
			}
		}
	}

	/// <summary>
	/// A plain pair of a short code and its display text.
	/// </summary>
	public class ComboInfoShortTextEntry
	{
		public ComboInfoShortTextEntry(short code, string text)
		{
			Code = code;
			Text = text;
		}

		public short Code { get; set; }
		public string Text { get; set; }
	}

	/// <summary>
	/// The same pair as above, keyed by an int code.
	/// </summary>
	public class ComboInfoIntTextEntry
	{
		public ComboInfoIntTextEntry(int code, string text)
		{
			Code = code;
			Text = text;
		}
		public int Code { get; set; }
		public string Text { get; set; }
	}

	/// <summary>
	/// The same pair as above, keyed by a string code.
	/// </summary>
	public class ComboInfoStringTextEntry
	{
		public ComboInfoStringTextEntry(string code, string text)
		{
			Code = code;
			Text = text;
		}
		public string Code { get; set; }
		public string Text { get; set; }
	}
}
