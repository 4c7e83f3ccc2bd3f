/*
 * A dialog that collects a customer number and a civil status, with the dialog itself bound as the
 * field data context against the customers table. The constructor fills the civil-status combo
 * from the customer form's list. The Loaded handler then initializes the combo's column helper.
 * PLChange keeps OK enabled only while a real civil status is chosen and the number box has text.
 */
using System;
using System.Windows;
using Bureau.BureauUtil;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.Dialog;
using WPFUtil.Enums;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateIncomeTaxCustomerDialog.xaml
    /// </summary>
    public partial class CreateIncomeTaxCustomerDialog : Dialog
    {
        public CreateIncomeTaxCustomerDialog(string customerNo):base()
        {
            this.InitializeComponent();
            // At design time or while help ids are generated, the constructor returns here, so no
            // data context, table id or combo setup is done.
            if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                return;

            this.CustomerNo = customerNo;
            // With the dialog as its own data context, bound fields read and write CivilStatus and
            // CustomerNo, whose setters raise PropertyChanged so the controls refresh.
            this.DBFieldDataContext = this;
            this.DBFieldTableId = (short)BureauServer.Database.DatabaseDefinition.TableId.Customers;

            this.civilStatus.InitCombo(CustomerFormSuc.civilStatuses, "Text", "Code");
            civilStatus.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());
        }

        private void CreateIncomeTaxCustomerDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
                return;

            civilStatus.ColumnUtil.Init(civilStatus, "CSCD", null);
        }

        private BureauServer.BusinessObjects.Customer.CivilStatusEnum _civilStatus;
        public BureauServer.BusinessObjects.Customer.CivilStatusEnum CivilStatus
        {
            get
            {
                return this._civilStatus;
            }
            set
            {
                this._civilStatus = value;
                this.OnPropertyChanged("CivilStatus");
            }
        }

        private string _customerNo;
        public string CustomerNo
        {
            get
            {
                return this._customerNo;
            }
            set
            {
                this._customerNo = value;
                this.OnPropertyChanged("CustomerNo");
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.CloseDialog(DialogResult.OK);
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);

            // This reads the customerNo control's text, not the CustomerNo property, so it follows
            // what is typed. For example, a typed number with civil status NotUsed still leaves OK
            // disabled.
            this.buttonOK.IsEnabled = this.CivilStatus.Equals(Customer.CivilStatusEnum.NotUsed) == false && this.customerNo.Text.IsEmpty() == false;
        }
    }
}
