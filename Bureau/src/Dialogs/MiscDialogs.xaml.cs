/*
 * Holds two dialogs. ProgramUserGroupDialog only builds its XAML content.
 * SelectIncomeTaxCustomerDialog shows the customers it is given in a read-only grid, stores the
 * row the user selects in SelectedCustomer and enables OK. OK closes with an OK result, after
 * which the caller can read SelectedCustomer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;


using BureauServer;
using BureauServer.BusinessObjects;

using WPFUtil.Enums;

using Util;

using Util.DataTypeExtension;
using WPFUtil.DBFieldSupport;
using WPFUtil.DataGrid;



namespace Bureau.Dialogs
{
    #region ProgramUserGroupDialog

    public partial class ProgramUserGroupDialog : Window
    {
        public ProgramUserGroupDialog()
        {
            InitializeComponent();
            if (App.IsRunning) // Designer?
            {
                if (BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                    return;
            }
        }
    }

    #endregion ProgramUserGroupDialog

    #region SelectIncomeTaxCustomerDialog

    /// <summary>
    /// Interaction logic for SelectIncomeTaxCustomerDialog.xaml
    /// </summary>
    public partial class SelectIncomeTaxCustomerDialog : WPFUtil.Dialog.Dialog
    {
        /// <summary>
        /// Passes null, so the grid gets a null ItemsSource and shows no rows.
        /// </summary>
        public SelectIncomeTaxCustomerDialog() : this(null)
        {
        }

        public SelectIncomeTaxCustomerDialog(List<Customer> customers)
        {
            try
            {
                InitializeComponent();

                // Leaves the grid unconfigured in the designer or during help-id generation.
                if (!App.IsRunning // Designer?
                    || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                    return;

                // All three columns are read-only, so the grid serves only for choosing a row.
                List<ListFieldEntry> fldList = new List<ListFieldEntry>
                {
                    new ListFieldEntry
                    {
                        Hdr = "Kundnummer",
                        Fld = "CustomerNo",
                        ReadOnly = true
                    },
                    new ListFieldEntry
                    {
                        Hdr = "Förnamn",
                        Fld = "FirstName",
                        ReadOnly = true,
                        MinWidth = 150
                    },
                    new ListFieldEntry
                    {
                        Hdr = "Efternamn",
                        Fld = "LastName",
                        ReadOnly = true,
                        MinWidth = 150
                    }
                };
                WPFUtil.DataGrid.Columns.Add(infoDataGrid, fldList);
                infoDataGrid.ItemsSource = customers;

                infoDataGrid.CanUserAddRows = false;
                infoDataGrid.CanUserDeleteRows = false;
            }
            catch (Exception Ex)
            {
                // Shows the exception through ExceptionAlert and rethrows it, so construction
                // still fails for the caller.
                Util.Diagnostics.Debug.ExceptionAlert(Ex);
                throw Ex;
            }
        }

        private void SelectIncomeTaxCustomerDialog_Loaded(object sender,
            RoutedEventArgs e)
        {
            if (!App.IsRunning) // Designer?
                return;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        private void HandleSelectionChangedEvent(object sender,
            SelectionChangedEventArgs e)
        {
            this.buttonOK.IsEnabled = true;
            // The cast yields null when the selection is cleared, so SelectedCustomer can be null
            // even though OK is enabled.
            this.SelectedCustomer = (Customer)this.infoDataGrid.SelectedItem;
        }

        /// <summary>
        /// Refuses only when the base class refuses; no checks of its own are added.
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
        /// Does nothing, so no recalculation runs for this dialog.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            return;
        }

        /// <summary>
        /// Null until a row is selected; set only by HandleSelectionChangedEvent.
        /// </summary>
        public Customer SelectedCustomer
        {
            get;
            private set;
        }
    }

    #endregion SelectIncomeTaxCustomerDialog
}
