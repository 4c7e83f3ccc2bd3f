/*
 * Lets the user pick a company to link, in one of two modes fixed by the constructor. The response
 * constructor sets isForBureau and fills the combo from CustomerData; OK then stores the selected
 * Guid in BureauGuid. The list constructor keeps customerList, and Loaded picks the layout from
 * its count: one customer turns the dialog into a yes/no question, while more fill the combo with
 * customers not yet linked. OK then stores the chosen customer in Customer. CompanyName is read by
 * Loaded, so callers set it before showing the dialog.
 */
namespace Bureau.Dialogs
{
    using System;
    using System.Windows;
    using WPFUtil.DBFieldSupport;
    using BureauServer.BusinessObjects;
    using BureauUtil;
    using WPFUtil.Enums;
    using WPFUtil.Message;
    using Util.DataTypeExtension;
    using Util.Diagnostics;

    using System.Collections.Generic;
    using Galbemex.Online.Comm.Portal;

    /// <summary>
    /// Interaction logic for OnlineSelectCompanyDialog.xaml
    /// </summary>
    public partial class OnlineSelectCompanyDialog
    {
        /// <summary>
        /// Result for list mode; it is set only when OK closes the dialog.
        /// </summary>
        public Customer Customer;
        /// <summary>
        /// Result for bureau mode; it stays Guid.Empty unless OK closes the dialog with a
        /// selection.
        /// </summary>
        public Guid BureauGuid = Guid.Empty;
        /// <summary>
        /// Placed into the info text in list mode; while it is empty, the text shows an empty name.
        /// </summary>
        public string CompanyName = string.Empty;
        List<Customer> customerList;
        /// <summary>
        /// False by default, so the list constructor leaves the dialog in list mode.
        /// </summary>
        bool isForBureau;

        public OnlineSelectCompanyDialog(GetRelatedCustomersOrgNoResponse responce)
        {
            try
            {
                InitializeComponent();

                if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    isForBureau = true;

                    // Items show CustomerName and use CustomerGuid as the value, which OK_Click
                    // casts to Guid.
                    comboBoxSelectCompany.InitCombo(responce.CustomerData, "CustomerName", "CustomerGuid");
                }
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw;
            }
        }

        public OnlineSelectCompanyDialog(List<Customer> customerList)
        {
            try
            {
                InitializeComponent();

                if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    // In this mode the combo is filled in Loaded rather than here, because the
                    // layout depends on the list count.
                    this.customerList = customerList;
                }
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw;
            }
        }

        private void OnlineSelectCompanyDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) 
                return;

            try
            {

                // Bureau mode is tested first. A list with zero entries falls through to the last
                // branch and gets an empty combo.
                if (isForBureau)
                {
                    textBlockInfo.Text = string.Format("Följande företag på ralverel.se har samma organisationsnummer\n" +
                                                       "som {0}. Välj byrå på ralverel.se\n" +
                                                        "att koppla till.", App.CurrentSession.Bureau.Name);
                }
                else if (customerList.Count == 1)
                {
                    textBlockInfo.Text = string.Format("Företaget {0} på ralverel.se har samma organisations-\n" +
                                                                           "nummer som flera kunder i kundregistret. \n\nVill du koppla ihop {0} (ralverel.se) med \n" +
                                                                           "{1} (Visma Byråstöd)?", CompanyName, customerList[0].CompanyName);
                    // With one candidate the combo is hidden and OK/Cancel act as yes/no. Focus
                    // starts on the declining button.
                    labelSelectCompany.Visibility = Visibility.Hidden;
                    comboBoxSelectCompany.Visibility = Visibility.Hidden;
                    buttonOK.Content = "Ja";
                    buttonCancel.Content = "Nej";
                    buttonCancel.Focus();
                }
                else
                {
                    textBlockInfo.Text = string.Format("Företaget {0} på ralverel.se har samma organisations-\n" +
                                                       "nummer som följande kunder i kundregistret. Välj vilket \nföretag i Visma Byråstöd, som {0} ska kopplas till.", CompanyName);
                    // Customers whose OnlineCompanyGuid already has a value are left out; the
                    // single-customer branch does not apply this filter. OK reads SelectedItem
                    // here, not SelectedValue.
                    comboBoxSelectCompany.InitCombo(customerList.FindAll(x => !x.OnlineCompanyGuid.HasValue), "DisplayName", "Customer");
                    buttonCancel.Content = "Hoppa över";
                    buttonCancel.Focus();
                }
            }
            catch (Exception ex)
            {
                // Any error during setup is shown to the user as the full exception text, and the
                // dialog stays open.
                Message.Error(ex.ToString());
            }

        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (isForBureau)
            {
                // With no selection, the dialog stays open and BureauGuid keeps its old value.
                if (comboBoxSelectCompany.SelectedValue == null)
                {
                    Message.Error("Du måste först välja ett företag att koppla ihop din byrå med.");
                    return;
                }

                BureauGuid = (Guid) comboBoxSelectCompany.SelectedValue;
            }
            else
            {
                // The only customer is taken directly; the hidden combo is never read.
                if (customerList.Count == 1)
                    Customer = customerList[0];
                else
                {
                    if (comboBoxSelectCompany.SelectedItem == null)
                    {
                        Message.Error("Du måste först välja ett företag.");
                        return;
                    }
                    // Items come from customerList, so SelectedItem is a Customer.
                    Customer = (Customer) comboBoxSelectCompany.SelectedItem;
                }
            }
            CloseDialog(DialogResult.OK);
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
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
        }
    }
}
