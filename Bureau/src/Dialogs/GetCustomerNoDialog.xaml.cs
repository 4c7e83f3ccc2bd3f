/*
 * Asks the user for a customer number, showing the name and org number the caller supplies in the
 * header. Setting DBFieldDataContext to the dialog itself binds the input box to the CustomerNo
 * property. When the dialog loads and the caller has not preset a number, the next number from the
 * server is proposed. PLChange and the OK handler both require a non-empty number, and OK trims it
 * before closing.
 */
using BureauServer.BusinessObjects;
using BureauServer.Database;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Util.DataTypeExtension;
using Util.DataTypes;
using Util.Diagnostics;
using WPFUtil.DBFieldSupport;
using WPFUtil.Dialog;
using WPFUtil.Enums;

namespace Bureau.Dialogs
{
    public partial class GetCustomerNoDialog : Dialog
    {
        /// <summary>
        /// Starts empty, so unless the caller presets it, the Loaded handler generates a proposed
        /// number.
        /// </summary>
        private string _customerNo = string.Empty;

        public string CustomerNo
        {
            get { return _customerNo; }
            // Raises the change notification so that a number generated in code appears in the
            // bound text box.
            set { _customerNo = value; OnPropertyChanged("CustomerNo"); }
        }

        /// <summary>
        /// Write-only for callers; both values are read only to fill the header in the Loaded
        /// handler.
        /// </summary>
        public string CustomerName { private get; set; }
        public string OrgNo { private get; set; }

        public GetCustomerNoDialog()
        {
            try
            {
                InitializeComponent();
                if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }
                // Makes the dialog's own properties the binding source for its database-backed
                // fields.
                DBFieldDataContext = this;
            }
            #region ExcCtx
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                throw exc;
            }
            #endregion
        }

        private void GetCustomerNoDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            header.Text = string.Format(header.Text, CustomerName, OrgNo.GetOrgNoForDisplay());
            customerNo.Focus();
            // Limits input length to the size defined for the CustomerNo column of the Customers
            // table.
            customerNo.MaxLength = (int)AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.Customers, "CustomerNo");

            //Generate next customerNo
            if (CustomerNo.IsEmpty())
            {
                // The server proposes the next customer number, starting from the bureau's
                // configured StartCustomerNo.
                CustomerNo = BureauServer.ServerBLL.CustomerDataManager.GetNextCustomerNo(App.CurrentSession.Bureau.StartCustomerNo, App.BureauServerAPI);
            }
            // Selecting all of the text lets the user replace the proposed number just by typing.
            customerNo.SelectAll();

            // If the server returns an empty number, OK stays disabled until the user types one.
            buttonOK.IsEnabled = !CustomerNo.IsEmpty();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Trimming makes input of only spaces count as empty, so the dialog stays open and
            // focus returns to the box.
            CustomerNo = CustomerNo.Trim();
            if (CustomerNo.IsEmpty())
            {
                Keyboard.Focus(customerNo);
                return;
            }
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e))
                return false;

            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            // Updates the OK button from the current CustomerNo after the base has processed a
            // field change.
            buttonOK.IsEnabled = !CustomerNo.IsEmpty();
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }
    }
}
