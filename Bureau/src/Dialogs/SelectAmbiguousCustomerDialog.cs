/*
 * Lets the user choose one Customer from a list the caller supplies, next to the org number and
 * name taken from a file for comparison. The caller must set Customers, FileCustomerOrgNo and
 * FileCustomerName before the dialog loads, because only the Loaded handler reads them. The picked
 * row is exposed through SelectedCustomer after the dialog closes.
 */
namespace Bureau.Dialogs {
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;

	using BureauServer.BusinessObjects;

	using WPFUtil.Dialog;
	using WPFUtil.Enums;
	using WPFUtil.DataGrid;

	using Util;
	using Util.DataTypes;
	using Util.DataTypeExtension;
	using Util.Diagnostics;

	/// <summary>
	/// Interaction logic for SelectAmbiguousCustomerDialog.xaml.
	/// </summary>
	public partial class SelectAmbiguousCustomerDialog : Dialog {
		/// <summary>
		/// These inputs can only be written from outside; the dialog reads them itself when it
		/// loads.
		/// </summary>
		public string FileCustomerOrgNo { private get; set; }
		public string FileCustomerName { private get; set; }
		public List<Customer> Customers { private get; set; }

		public Customer SelectedCustomer { get; private set; }

		public SelectAmbiguousCustomerDialog() {
			try {
				InitializeComponent();

				if(!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile) { return; }
			}
			catch(Exception excp) {
				Debug.ExceptionAlert(excp);
				throw excp;
			}
		}

		private void SelectAmbiguousCustomerDialog_Loaded(object sender, RoutedEventArgs e) {
			if(!App.IsRunning) { return; }

			// Rows come straight from Customers, and users can neither add nor delete them.
			CustomerList.ItemsSource = Customers;
			CustomerList.CanUserAddRows = false;
			CustomerList.CanUserDeleteRows = false;
			CustomerList.SelectionChanged += HandleCustomerList_SelectionChanged;

			// CustomerNo and DisplayName must be Customer properties, because the columns bind by
			// these names.
			List<ListFieldEntry> fldList = new List<ListFieldEntry> {
				new ListFieldEntry{ Hdr = "Kundnr", Fld = "CustomerNo", ReadOnly=true, MinWidth = 100 },
				new ListFieldEntry{ Hdr = "Namn", Fld = "DisplayName", ReadOnly=true, MinWidth = 200, Width=ListFieldEntry.Star }
			};

			WPFUtil.DataGrid.Columns.Add(CustomerList, fldList);

			FileCustomerOrgNoText.Text = OrgNo.GetOrgNoForDisplay(FileCustomerOrgNo);
			// An empty file name shows a placeholder text instead of a blank field.
			FileCustomerNameText.Text = FileCustomerName.IsEmpty() ? "<uppgift saknas>" : FileCustomerName; 
		}

		/// <summary>
		/// OK becomes enabled on the first selection change and stays enabled. SelectedCustomer
		/// follows every change and is null if the selected item is not a Customer.
		/// </summary>
		private void HandleCustomerList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			buttonOK.IsEnabled = true;

			SelectedCustomer = CustomerList.SelectedItem as Customer;
		}

		private void OK_Click(object sender, RoutedEventArgs e) {
			CloseDialog(DialogResult.OK);
		}

		/// <summary>
		/// Defers entirely to the base class.
		/// </summary>
		public override bool PLQueryChange(object sender, RoutedEventArgs e) {
			if (!base.PLQueryChange(sender, e)) {
				return false;
			}

			return true;
		}

		public override void PLChange(object sender, RoutedEventArgs e) {
			base.PLChange(sender, e);
		}

		/// <summary>
		/// Nothing here needs recalculation.
		/// </summary>
		public override void PLRecalc(object sender, EventArgs e) {
		}
	}
}
