/*
 * Lets the user pick at most one group parent for a given customer. The constructor fills
 * customerList from the server's customer list, leaves out the customer itself and pre-checks its
 * current parent. That list is bound to both the grid and the search combo. Checking a row
 * unchecks every other row through UncheckList, which every entry's PropertyChanged feeds.
 * OK_Click reads the checked entry, writes its id and display text into ChildCustomer when it
 * differs from the current parent, and closes the dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using WPFUtil.Dialog;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.QuerySaveResult;
using Bureau.BureauUtil;
using WPFUtil.PLRecalcableSupport;

namespace Bureau.Dialogs
{

    /// <summary>
    /// Interaction logic for CustomerGroupDialog.xaml
    /// </summary>
    public partial class CustomerGroupDialog : Dialog, ISearchCombo
    {

        #region fields/ consts

        protected SearchComboHelper searchComboHelper;

        #endregion // fields/ consts

        #region properties

        /// <summary>
        /// The customer being edited; OK_Click writes its GroupParentCustomerId and display text,
        /// and the constructor throws if it is null.
        /// </summary>
        public BureauServer.BusinessObjects.Customer ChildCustomer
        {
            get;
            set;
        }

        /// <summary>
        /// Only the checkbox column, bound to IsChecked, is marked editable; each Fld names a
        /// GroupCustomerEntry property.
        /// </summary>
        public List<ListFieldEntry> DataGridFldList = new List<ListFieldEntry>
        {
            new ListFieldEntry
            {
                Hdr = "",
                Fld = "IsChecked",
                Width = new DataGridLength(25),
                ReadOnly = false,
                ColumnControl = ColumnControl.Checkbox
            },
            new ListFieldEntry
            {
                Hdr = "Kundnr",
                Fld = "CustomerNo",
                Width = new DataGridLength(50),
            },

            new ListFieldEntry
            {
                Hdr = "Namn",
                Fld = "CustomerName",
                Width = new DataGridLength(150),
            },
        };

        /// <summary>
        /// One entry per other customer, walked in order by UncheckList and OK_Click, so its order
        /// decides which checked entry OK_Click meets first.
        /// </summary>
        public List<GroupCustomerEntry> customerList = new List<GroupCustomerEntry>();

        #endregion // properties

        /// <summary>
        /// Row model for one candidate parent; only IsChecked raises PropertyChanged, so changes to
        /// id, number or name after binding are not announced.
        /// </summary>
        public class GroupCustomerEntry :
            INotifyPropertyChanged
        {
            private bool _isChecked;
            private Guid _customerId;
            private string _customerNo;
            private string _customerName;

            public GroupCustomerEntry(bool check, Guid customerId, string customerNo, string customerName)
            {
                IsChecked = check;
                CustomerId = customerId;
                CustomerNo = customerNo;
                CustomerName = customerName;
            }
            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    // The guard means setting the same value raises nothing, so unchecking an
                    // already unchecked row does not re-run UncheckList.
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        OnPropertyChanged("IsChecked");
                    }
                }
            }
            public Guid CustomerId
            {
                get { return _customerId; }
                set
                {
                    _customerId = value;
                }
            }
            public string CustomerNo
            {
                get { return _customerNo; }
                set
                {
                    _customerNo = value;
                }
            }
            public string CustomerName
            {
                get { return _customerName; }
                set
                {
                    _customerName = value;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public CustomerGroupDialog(BureauServer.BusinessObjects.Customer customer)
        {
            InitializeComponent();

            // Stops right after InitializeComponent in the designer or during help-id generation,
            // before any customer or server call is needed.
            if (!App.IsRunning) // Designer?
                return;

            if (BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                return;

            ChildCustomer = customer;

            IsPLRecalcableSubDialog = true;

            // Checked only after those early returns, so the designer can build the dialog with a
            // null customer.
            if (ChildCustomer == null) { throw new ArgumentException("ChildCustomer not assigned on CustomerGroupDialog.ShowDialog."); }

            BureauServer.BusinessObjects.ListOfCustomers customers = (BureauServer.BusinessObjects.ListOfCustomers)App.BureauServerAPI.Customers.GetSelBOList();

            customerList.Clear();

            foreach (BureauServer.BusinessObjects.Customer customerInList in customers)
            {
                // Skipping the customer itself keeps it from choosing itself as parent; an entry
                // whose id equals the current GroupParentCustomerId starts checked.
                if (!customerInList.CustomerId.Equals(ChildCustomer.CustomerId))
                    customerList.Add(new GroupCustomerEntry(customerInList.CustomerId.Equals(customer.GroupParentCustomerId), customerInList.CustomerId, customerInList.CustomerNo, customerInList.DisplayName));
            }

            ResizeMode = ResizeMode.CanResizeWithGrip;

            // header.Content is used as a format string; its placeholder gets the customer number,
            // or "kunden" when the number has no value or is empty.
            if (Util.DataTypeExtension.StringExtension.HasValue(ChildCustomer.CustomerNo) && !ChildCustomer.CustomerNo.Equals(string.Empty))
                header.Content = string.Format(header.Content.ToString(), ChildCustomer.CustomerNo);
            else
                header.Content = string.Format(header.Content.ToString(), "kunden");

            dataGrid.CanUserAddRows = false;
            dataGrid.CanUserDeleteRows = false;
            dataGrid.SelectionMode = DataGridSelectionMode.Single;

            WPFUtil.DataGrid.Columns.Add(dataGrid, DataGridFldList);

            // Subscribing every entry makes the checkboxes act like radio buttons: checking one
            // row runs UncheckList, which clears the rest.
            foreach(GroupCustomerEntry entry in customerList)
            {
                entry.PropertyChanged += UncheckList;
            }

            dataGrid.ItemsSource = customerList;

            searchComboHelper = new SearchComboHelper();

            searchComboHelper.SetUpSearchCombo(this,
            comboSearchCustNo, "CustomerId", new List<ListFieldEntry>
            {
                new ListFieldEntry
                {
                    Hdr = "Kundnr",
                    Fld = "CustomerNo",
                },
                new ListFieldEntry
                {
                    Hdr = "Namn",
                    Fld = "CustomerName",
                }
            });

            // ToList copies the list but not the entries, so combo and grid hold separate lists of
            // the same objects.
            List<GroupCustomerEntry> input = customerList.ToList<GroupCustomerEntry>();

            comboSearchCustNo.SetItemsSource(input);

        }

        /// <summary>
        /// Acts only when the sender has just become checked, then unchecks every other entry.
        /// Example: with B checked, checking C sets B to false, which re-enters this handler for B
        /// with IsChecked false and does nothing more.
        /// </summary>
        private void UncheckList(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as GroupCustomerEntry;

            if (item != null)
            {
                if (item.IsChecked)
                {
                    foreach (GroupCustomerEntry entry in customerList)
                    {
                        if (!entry.Equals(item))
                        {
                            if (entry.IsChecked)
                            {
                                entry.IsChecked = false;
                            }
                        }
                    }
                }
            }
        }

        private void CustomerGroupDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsRunning)
            {

                // The selection is cleared before the handler is attached, so this change does not
                // reach HandleSelectionChanged.
                dataGrid.SelectedIndex = -1;

                dataGrid.SelectionChanged += HandleSelectionChanged;
            }
        }

        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            buttonOK.IsEnabled = true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // When the dialog sits under a CustomerFormSuc, that form's PL base is told editing
            // starts before ChildCustomer is changed below.
            var IPLtest = GetIPLRecalcableParent(this);

            if (IPLtest != null && IPLtest is CustomerFormSuc)
            {
                (IPLtest as CustomerFormSuc).GetPLBaseFix().Handle_StartEditing(this, new RoutedEventArgs());
            }

            // Stays null when no row is checked, which clears an existing parent below.
            Guid? childParentId = null;
            string parentName = string.Empty;

            for (int i = 0; i < customerList.Count; i++)
            {
                GroupCustomerEntry entry = customerList[i];

                // A checked entry equal to the current parent does not end the scan, so a later
                // checked entry wins. Example: A (current parent) and B both checked gives
                // childParentId = B; every row after B is then unchecked and the loop breaks.
                if (entry.IsChecked)
                {
                    childParentId = entry.CustomerId;
                    parentName = string.Format("{0} - {1}", entry.CustomerNo, entry.CustomerName);

                    if (!entry.CustomerId.Equals(ChildCustomer.GroupParentCustomerId))
                    {
                        i++;
                        for (; i < customerList.Count; i++)
                        {
                            customerList[i].IsChecked = false;
                        }
                        break;
                    }
                }
            }

            // ChildCustomer is written only when the chosen parent differs, so OK with no change
            // leaves it untouched; parentName is the "number - name" text built above.
            if (!childParentId.Equals(ChildCustomer.GroupParentCustomerId))
            {
                ChildCustomer.GroupParentCustomerId = childParentId;
                ChildCustomer.SetDisplayGroupParent(parentName);
            }

            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        private void dataGrid_KeyDown(object sender, KeyEventArgs e)
        {
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);
        }

        public override void PLRecalc(object sender, EventArgs e)
        {
            return;
        }

        #region Event handlers

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            this.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
        }

        #endregion // Event handlers

        #region ISearchCombo Members

        /// <summary>
        /// Selects the grid row whose CustomerId equals the value picked in comboSearchCustNo, the
        /// key the combo was set up with.
        /// </summary>
        void ISearchCombo.SetSearchComboItemAsSelectedRecord(object item)
        {
            dataGrid.SelectedValuePath = "CustomerId";
            dataGrid.SelectedValue = comboSearchCustNo.SelectedValue;
        }

        /// <summary>
        /// Always answers Yes, whatever the dialog's state.
        /// </summary>
        QuerySaveResult ISearchCombo.HandleSearchComboQuerySave()
        {
            return new QuerySaveResult(QuerySaveAnswer.Yes);
        }
        #endregion
    }
}
