/*
 * Shows, read-only, the customers that a lookup on the given customer's OrgNo returns, and lets
 * the user open the selected one. The constructor stores the customer, locks the grid against
 * edits and defines its columns. The Loaded handler then fills the grid from the server API. A
 * selection change enables the go-to button, and the button's handler closes the dialog, asks the
 * application to save, and navigates to the chosen customer.
 */
using BureauServer.BusinessObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using Util.Diagnostics;
using WPFUtil.DataGrid;
using WPFUtil.Dialog;

namespace Bureau.Dialogs
{
    public partial class CustomerBoardCommissionDialog : Dialog
    {
        /// <summary>
        /// Assigned only when the constructor runs fully, so it stays null during help-id
        /// generation; the Loaded handler clears the grid in that case.
        /// </summary>
        private Customer Customer { get; set; }

        public CustomerBoardCommissionDialog(Customer customer)
        {
            try
            {
                InitializeComponent();

                // When the application is not running or help ids are being generated, the
                // constructor stops after InitializeComponent. The grid then has no columns and
                // Customer stays null.
                if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }
                Customer = customer;
                dataGrid1.CanUserAddRows = false;
                dataGrid1.CanUserDeleteRows = false;
                dataGrid1.AutoGenerateColumns = false;
                dataGrid1.CanUserReorderColumns = false;
                dataGrid1.IsReadOnly = true;

                // The XAML header text is used as a composite format string, so a {0} placeholder
                // in it receives the customer's number and name.
                grpBox.Header = string.Format(grpBox.Header.ToString(), customer.DisplayCustomerNoAndName);
                // Each entry maps a column header to a property name on the bound Customer rows;
                // the stock and vote columns are right-aligned.
                var lff = new System.Collections.Generic.List<ListFieldEntry>
                {
                        new ListFieldEntry {Hdr = "Kundnr", Fld = "CustomerNo", MinWidth = 80},
                        new ListFieldEntry {Hdr = "Namn", Fld = "DisplayName", MinWidth = 200},
                        new ListFieldEntry {Hdr = "Org.nr", Fld = "DisplayOrgNo", MinWidth = 80},
                        new ListFieldEntry {Hdr = "Huvudkontakt", Fld = "DisplayFirstCustomerPersonContact", MinWidth = 200},
                new ListFieldEntry {Hdr = "Roll", Fld = "DisplayFirstCustomerPersonFunction",MinWidth=200},
                new ListFieldEntry {Hdr = "A-aktier", Fld = "DisplayFirstCustomerPersonStocksA", HorizontalAlignment=System.Windows.HorizontalAlignment.Right,MinWidth=70},
                new ListFieldEntry {Hdr = "B-aktier", Fld = "DisplayFirstCustomerPersonStocksB", HorizontalAlignment=System.Windows.HorizontalAlignment.Right,MinWidth=70},
                new ListFieldEntry {Hdr = "Röster", Fld = "DisplayFirstCustomerPersonVotes", HorizontalAlignment=System.Windows.HorizontalAlignment.Right,MinWidth=70},
                };

                WPFUtil.DataGrid.Columns.Add(dataGrid1, lff);
            }
            #region ExcCtx
            catch (Exception exc)
            {
                // The exception is reported and then rethrown, so the dialog is never half-built
                // without notice.
                Debug.ExceptionAlert(exc);
                throw exc;
            }
            #endregion
        }

        private void CustomerBoardCommissionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            // The grid lists whatever customers the API returns for this customer's OrgNo; with no
            // customer the grid is cleared instead of left stale.
            if (Customer != null)
                dataGrid1.ItemsSource = App.BureauServerAPI.Customers.GetCustomerListByPersonalNo(Customer.OrgNo);
            else
                dataGrid1.ItemsSource = null;

        }

        /// <summary>
        /// Adds no checks of its own, so a change is accepted exactly when the base accepts it.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e))
                return false;

            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
        }

        /// <summary>
        /// Left empty because this dialog has no derived values to recalculate.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
        }

        private void buttonGoTo_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is closed before QuerySave, so if the user cancels saving, the dialog is
            // already gone and no navigation happens.
            if (dataGrid1.SelectedItem is Customer)
            {
                CloseDialog(WPFUtil.Enums.DialogResult.OK);
                if (App.QuerySave().IsCanceled)
                    return;

                ListFormMucBase.GotoRecord(typeof(CustomerMuc), ((Customer)dataGrid1.SelectedItem).CustomerId);
            }
        }

        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the same Customer type test as buttonGoTo_Click, so the button is enabled only
            // when its handler can act.
            buttonGoTo.IsEnabled = dataGrid1.SelectedItem is Customer;
        }
    }
}
