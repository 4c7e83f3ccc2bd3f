/*
 * Lets the user pick a person from the full person list to add as a customer contact person, and
 * refuses anyone already in the customer's list. The constructor loads every person from the
 * server into both the grid and the search combo, which share the same four columns. Picking in
 * the search combo selects the matching grid row by PersonId through the ISearchCombo callback.
 * OK, a double-click on a data row and Return all go through OK_Click's duplicate check, and the
 * caller reads SelectedPerson after the dialog closes with Ok.
 */
using Bureau.BureauUtil;
using BureauServer.BusinessObjects;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.DBFieldSupport;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using WPFUtil.QuerySaveResult;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomerPersonSelectDialog.xaml
    /// </summary>
    public partial class CustomerPersonSelectDialog : Dialog, ISearchCombo
    {
        /// <summary>
        /// The customer's current contact persons, used only to reject a pick whose PersonId is
        /// already among them.
        /// </summary>
        private ListOfCustomerPersons CustomerPersons { get; set; }

        private ListOfPersons ExistingPersons { get; set; }

        public CustomerPersonSelectDialog(ListOfCustomerPersons customerPersons)
        {
            InitializeComponent();
            // When the app isn't running or help ids are being generated, the constructor stops
            // after InitializeComponent, so the lists and the grid source stay unset.
            if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
            {
                return;
            }

            CustomerPersons = customerPersons;
            // DataGridFldList is set by an instance field initializer, and initializers run before
            // the constructor body, so the list is already filled here.
            Columns.Add(dataGrid1, DataGridFldList);
            ExistingPersons = App.BureauServerAPI.Persons.GetList();
            dataGrid1.ItemsSource = ExistingPersons;
            searchComboHelper.SetUpSearchCombo((ISearchCombo)this, searchField, "PersonId", 
                new List<ListFieldEntry>()
                {
                    new ListFieldEntry() { Hdr = "Förnamn", Fld = "FirstName", Width = new DataGridLength(150) },
                    new ListFieldEntry() { Hdr = "Efternamn", Fld = "LastName", Width = new DataGridLength(150) },
                    new ListFieldEntry() { Hdr = "Telefon", Fld = "Phone", Width = new DataGridLength(130) },
                    new ListFieldEntry() { Hdr = "Mobil", Fld = "PhoneMobile", Width = new DataGridLength(130) },
                });

            searchField.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());
            // The search combo gets its own List holding the same persons, while the grid stays
            // bound to ExistingPersons itself.
            List<Person> list = ExistingPersons.ToList();
            searchField.SetItemsSource(list);
            // Preselecting the first row raises SelectionChanged, which enables OK, and gives
            // Return a row to act on as soon as the dialog opens.
            if (dataGrid1.SelectedIndex == -1)
            {
                dataGrid1.SelectedIndex = 0;
                ExtDataGrid.SetFocusToDataGridCell(dataGrid1, 0, 0);
            }
        }

        public List<ListFieldEntry> DataGridFldList = new List<ListFieldEntry>
        {
            new ListFieldEntry() { Hdr = "Förnamn", Fld = "FirstName", Width = new DataGridLength(150) },
            new ListFieldEntry() { Hdr = "Efternamn", Fld = "LastName", Width = new DataGridLength(150) },
            new ListFieldEntry() { Hdr = "Telefon", Fld = "Phone", Width = new DataGridLength(130) },
            new ListFieldEntry() { Hdr = "Mobil", Fld = "PhoneMobile", Width = new DataGridLength(130) },
        };

        protected SearchComboHelper searchComboHelper = new SearchComboHelper();

        private void CustomerPersonSelectDialog_Loaded(object sender, RoutedEventArgs e)
        {
            dataGrid1.InitListBox();

            searchField.ColumnUtil.Init(searchField, "PCD", null);
        }

        public Person SelectedPerson { get { return dataGrid1.SelectedItem as Person; } }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // A person whose PersonId matches an existing contact person is refused with an error
            // and the dialog stays open; otherwise it closes with Ok and SelectedPerson holds the
            // pick.
            if (CustomerPersons.FindIndex(p => p.PersonId == (dataGrid1.SelectedItem as Person).PersonId) >= 0)
            {
                Message.Error("Personen finns redan som kontaktperson. Välj en annan person eller klicka på Avbryt.");
                return;
            }

            CloseDialog(DialogResult.Ok);
        }

        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While Up or Down is held, the scroll and refocus are skipped, so stepping through
            // rows with the arrow keys doesn't pull focus back to the first cell on every step.
            if (dataGrid1.SelectedItem != null && !(Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.Up)))
            {
                buttonOK.IsEnabled = true;
                DataGridExtension.ScrollIntoViewSelected(dataGrid1);
                dataGrid1.SetFocusToDataGridCell(dataGrid1.SelectedIndex, 0);
            }
        }

        private void dataGrid1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks on a data row count, not clicks on headers or empty space, and
            // they go through the same duplicate check as OK.
            if (sender is DataGrid && DataGridExtension.GetDoubleClickSource(sender as DataGrid, e) == DataGridExtension.DoubleClickSource.DataRow)
            {
                OK_Click(sender, e);
            }
        }

        private void dataGrid1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && dataGrid1.SelectedItem != null)
            {
                OK_Click(sender, e);
            }
        }

        public void SetSearchComboItemAsSelectedRecord(object item)
        {
            // The item argument is not used; the row is found by matching PersonId against the
            // search combo's SelectedValue, and the new selection in turn raises SelectionChanged.
            dataGrid1.SelectedValuePath = "PersonId";
            dataGrid1.SelectedValue = searchField.SelectedValue;
        }

        public QuerySaveResult HandleSearchComboQuerySave()
        {
            // Always answers Yes, so the search combo never waits on a save question from this
            // dialog.
            return new QuerySaveResult(QuerySaveAnswer.Yes);
        }
    }
}
