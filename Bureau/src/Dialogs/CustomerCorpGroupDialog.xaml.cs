/*
 * Shows a customer's corporate group as rows marked 'M' for the mother company and 'D' for
 * daughter companies, and lets the user pick a row that has a customer id.
 * GetCustomerCorporateStructure builds the rows from the server's structure list. Nothing in this
 * class assigns CustomerList, so the caller must set it before the dialog loads. The Loaded
 * handler checks the customer, formats the header, binds the grid and only then attaches the
 * selection handler. The handler keeps SelectedCustomerId and the OK button in step with the
 * selected row, and OK closes the dialog so the caller can read SelectedCustomerId.
 */
using BureauServer.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Util.DataTypeExtension;
using Util.DataTypes;
using WPFUtil.DataGrid;
using WPFUtil.Dialog;
using WPFUtil.Enums;

namespace Bureau.Dialogs
{
    public partial class CustomerCorpGroupDialog : Dialog
    {
        /// <summary>
        /// Written into StructureType and shown in the "M/D" column.
        /// </summary>
        public const char MotherIndicator = 'M';
        public const char DaughterIndicator = 'D';

        public Customer Customer { get; set; }

        /// <summary>
        /// Stays null until a row is selected. Selecting the placeholder mother row also sets it
        /// back to null, because that row has no id.
        /// </summary>
        public Guid? SelectedCustomerId { get; set; }

        /// <summary>
        /// Bound as the grid source in the Loaded handler; a null list leaves the grid empty.
        /// </summary>
        public List<CustomerStructureEntry> CustomerList;

        /// <summary>
        /// Fixed-width columns; the org number column binds the formatted DisplayOrgNo instead of
        /// the raw OrgNo.
        /// </summary>
        public List<ListFieldEntry> DataGridFldList = new List<ListFieldEntry>
        {
            new ListFieldEntry {Hdr = "M/D", Fld = "StructureType", Width = new DataGridLength(35)},
            new ListFieldEntry {Hdr = "Kundnr", Fld = "CustomerNo", Width = new DataGridLength(100)},
            new ListFieldEntry {Hdr = "Namn", Fld = "CustomerName", Width = new DataGridLength(250)},
            new ListFieldEntry {Hdr = "Org.nr", Fld = "DisplayOrgNo", Width = new DataGridLength(100)}
        };

        public CustomerCorpGroupDialog(Customer customer)
        {
            InitializeComponent();
            if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
            {
                return;
            }
            Customer = customer;

            dataGrid.IsReadOnly = true;
            dataGrid.CanUserAddRows = false;
            dataGrid.CanUserDeleteRows = false;
            dataGrid.SelectionMode = DataGridSelectionMode.Single;
            WPFUtil.DataGrid.Columns.Add(dataGrid, DataGridFldList);

            SelectedCustomerId = null;
        }

        private void CustomerCorpGroupDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                return;

            // A missing customer or an empty customer number stops the dialog with an exception
            // when it loads, not when it is constructed.
            if (Customer == null || !Customer.CustomerNo.HasValue() || Customer.CustomerNo.Equals(string.Empty))
            {
                throw new ArgumentException("CustomerNo not assigned on CustomerCorpGroupDialog.ShowDialog.");
            }

            // The header's XAML text is used as a format string filled with the name and the
            // formatted org number.
            header.Text = string.Format(header.Text, Customer.DisplayName + " (" + Customer.DisplayOrgNo + ")");

            dataGrid.ItemsSource = CustomerList;
            // Selection is cleared before the handler is attached, so clearing it cannot trigger
            // HandleSelectionChanged or set SelectedCustomerId.
            dataGrid.SelectedIndex = -1;
            dataGrid.SelectionChanged += HandleSelectionChanged;
        }

        public List<CustomerStructureEntry> GetCustomerCorporateStructure()
        {
            return GetCustomerCorporateStructure(Customer);
        }

        /// <summary>
        /// Example: the customer has OrgNo Y and MotherOrgNo X. If the returned list holds a
        /// customer whose OrgNo equals X in save format, an M row is added first. Every customer
        /// whose MotherOrgNo equals Y becomes a D row, except the first one whose id matches that
        /// mother. If the mother is never found, a placeholder M row without an id is appended
        /// last.
        /// </summary>
        public static List<CustomerStructureEntry> GetCustomerCorporateStructure(Customer customer)
        {
            // Starts true only when a mother org number exists. It is cleared once the mother is
            // found, and any value still true at the end produces the placeholder row.
            bool isMotherNeededOnList = !customer.MotherOrgNo.IsEmpty();
            // The mother is matched against the save format of its org number, so the returned
            // OrgNo values must use that same format to match.
            string motherOrgNoSaveFormatted = OrgNo.GetOrgNoForSave(customer.MotherOrgNo);


            List<Customer> customerList = App.BureauServerAPI.Customers.GetCustomerStructureList(motherOrgNoSaveFormatted, customer.OrgNo);

            var listOfCustomerStructure = new List<CustomerStructureEntry>();
            // An empty result skips both the mother and daughter searches, but the placeholder can
            // still be added below.
            if (customerList.Count != 0)
            {
                listOfCustomerStructure.Clear();
                Guid? mother = null;

                if (isMotherNeededOnList)
                {
                    var moderCustomer = customerList.Where(c => c.OrgNo == motherOrgNoSaveFormatted).FirstOrDefault();//Är det mother på denna kund?
                    if (moderCustomer != null)
                    {
                        listOfCustomerStructure.Add(new CustomerStructureEntry(MotherIndicator, moderCustomer.CustomerNo, moderCustomer.DisplayName, moderCustomer.DisplayOrgNo, moderCustomer.CustomerId));
                        isMotherNeededOnList = false;
                        mother = moderCustomer.CustomerId;
                    }
                }

                // Daughters are matched by comparing their MotherOrgNo with this customer's OrgNo
                // as stored, with no conversion to save format.
                foreach (var dcustomer in customerList.Where(c => c.MotherOrgNo == customer.OrgNo)) //kolla alla som har denna kund som mother.
                {
                    if (mother.HasValue && mother.Equals(dcustomer.CustomerId)) //I fall den aktuella kunden ligger som lägst i structure, men har flera dötterbolag (tre led eller mer)
                    {
                        // Setting mother to null means only the first daughter that matches the
                        // mother's id is skipped.
                        mother = null;  //skall tabort mother i listan eftersom denna redan ligger och är head customer
                    }
                    else
                    {
                        listOfCustomerStructure.Add(new CustomerStructureEntry(DaughterIndicator, dcustomer.CustomerNo, dcustomer.DisplayName, dcustomer.DisplayOrgNo, dcustomer.CustomerId));
                    }
                }
            }
            // The placeholder has an empty customer number and a null id, so
            // HandleSelectionChanged keeps OK disabled for it.
            if (isMotherNeededOnList)
            {
                listOfCustomerStructure.Add(new CustomerStructureEntry(MotherIndicator, "", "<Moderföretaget finns inte i kundregistret>", customer.MotherOrgNo, null));
            }

            return listOfCustomerStructure;
        }

        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK requires a row that has an id, which excludes the placeholder mother row.
            buttonOK.IsEnabled = dataGrid.SelectedItem is CustomerStructureEntry && ((CustomerStructureEntry)dataGrid.SelectedItem).CustomerId.HasValue;
            // When the selection is cleared, SelectedItem is not an entry, so the previous
            // SelectedCustomerId is kept.
            if (dataGrid.SelectedItem is CustomerStructureEntry)
                SelectedCustomerId = ((CustomerStructureEntry)dataGrid.SelectedItem).CustomerId;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        /// <summary>
        /// One grid row; CustomerId is null only for the placeholder mother row.
        /// </summary>
        public class CustomerStructureEntry
        {
            public CustomerStructureEntry(char structureType, string customerNo, string customerName, string orgNo, Guid? customerId)
            {
                StructureType = structureType;
                CustomerNo = customerNo;
                CustomerName = customerName;
                OrgNo = orgNo;
                CustomerId = customerId;
            }

            public char StructureType { get; set; }
            public string CustomerNo { get; set; }
            public string CustomerName { get; set; }
            public string OrgNo { get; set; }

            public Guid? CustomerId { get; set; }

            /// <summary>
            /// Formats the stored OrgNo for display; the grid binds this property instead of OrgNo.
            /// </summary>
            public string DisplayOrgNo { get { return OrgNo.GetOrgNoForDisplay(); } }
        }
        /// <summary>
        /// Has an empty body; selection is handled by HandleSelectionChanged, which is attached in
        /// Loaded.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
