/*
 * Lets the user choose a customer type and, for EnskildFirma or Privatperson, a civil status, and
 * enables OK only once those choices are complete. The constructor takes the item lists from the
 * given CustomerFormSuc and binds the grid to this dialog. Loaded starts with civil status and the
 * other-text hidden and OK disabled. The overridden PLRecalc then switches fiscal-year controls
 * and visibility by the selected type, and PLChange recomputes whether OK is enabled.
 */
using static BureauServer.BusinessObjects.Customer;
using Bureau.BureauUtil;
using System.Windows;

namespace Bureau.Dialogs
{
    public partial class CustomerCreateDialog : WPFUtil.Dialog.Dialog
    {
        protected CustomerFormSuc _customerFormSuc;

        private CustomerTypeEnum _customerType;
        public CustomerTypeEnum CustomerType
        {
            get { return _customerType; }
            set { _customerType = value; }
        }

        private CivilStatusEnum _civilStatus;
        public CivilStatusEnum CivilStatus
        {
            get { return _civilStatus; }
            set { _civilStatus = value; }
        }

        public CustomerCreateDialog(CustomerFormSuc customerFormSuc)
        {
            InitializeComponent();
            // Setup runs only in the running app outside help-id generation; otherwise
            // _customerFormSuc stays null and the combo boxes get no items.
            if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
            {
                _customerFormSuc = customerFormSuc;
                
                surroundingGrid.DataContext = this;

                customerType.ItemsSource = customerFormSuc.CustomerType.ItemsSource;
                customerType.DisplayMemberPath = "Text";
                // SelectedValue becomes the entry's Code, which PLChange casts to CivilStatusEnum
                // for the civil status box.
                customerType.SelectedValuePath = "Code";
                civilStatus.ItemsSource = customerFormSuc.CivilStatus.ItemsSource;
                civilStatus.DisplayMemberPath = "Text";
                civilStatus.SelectedValuePath = "Code";
            }
        }

        private void CustomerCreateDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
            {
                return;
            }

            HandleShowCivilStatus(false);
            HandleShowOtherText(false);
            buttonOK.IsEnabled = false;
        }

        private void HandleShowCivilStatus(bool enskOrPrivat)
        {
            civilStatusText.Visibility = enskOrPrivat ? Visibility.Visible : Visibility.Collapsed;
            civilStatus.Visibility = enskOrPrivat ? Visibility.Visible : Visibility.Collapsed;
        }

        private void HandleShowOtherText(bool enskOrPrivat)
        {
            Visibility otherTextVisibility = Visibility.Collapsed;
            // The other-text shows only when the other fiscal-year option is checked and the type
            // is not EnskildFirma or Privatperson.
            if (fyOtherRadioButton.IsChecked.Value && !enskOrPrivat)
            {
                otherTextVisibility = Visibility.Visible;
            }
            otherText1.Visibility = otherTextVisibility;
        }

        private bool isEnskOrPrivatSelected
        {
            get
            {
                if (customerType.SelectedItem != null
                    && customerType.SelectedItem is CustomerFormSuc.CustomerTypeEntry)
                {
                    var ct = customerType.SelectedItem as CustomerFormSuc.CustomerTypeEntry;
                    return ct.Code == (short)CustomerTypeEnum.EnskildFirma || ct.Code == (short)CustomerTypeEnum.Privatperson;
                }

                return false;
            }
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
            // For example, Privatperson with NotUsed or no civil status leaves OK disabled, while
            // any other selected type enables it regardless of civil status.
            this.buttonOK.IsEnabled = customerType.SelectedIndex >= 0 && (!isEnskOrPrivatSelected || (civilStatus.SelectedIndex >= 0 && (CivilStatusEnum)civilStatus.SelectedValue != CivilStatusEnum.NotUsed));
        }

        public override void PLRecalc(object sender, System.EventArgs e)
        {
            // For EnskildFirma or Privatperson, fiscal-year choices are disabled and civil status
            // is shown instead.
            var ep = isEnskOrPrivatSelected;
            fyTextBlock.IsEnabled = !ep;
            fy1231RadioButton.IsEnabled = !ep;
            fy0430RadioButton.IsEnabled = !ep;
            fy0630RadioButton.IsEnabled = !ep;
            fy0831RadioButton.IsEnabled = !ep;
            fyOtherRadioButton.IsEnabled = !ep;
            HandleShowCivilStatus(ep);
            HandleShowOtherText(ep);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(WPFUtil.Enums.DialogResult.ok);
        }
    }
}
