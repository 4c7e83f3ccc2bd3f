/*
 * A dialog for choosing and ordering list columns. The left list shows every column and the right
 * list the chosen ones. Both are observable copies of the caller's lists, with fixed entries
 * hidden from view. The add, delete, move and restore buttons change the chosen collection
 * directly, and EnableDisableButtons recomputes which buttons work after each change. Selecting
 * items in one list clears the selection in the other. OK runs the optional validation delegate on
 * SelectedColumns and closes only if it returns true.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using WPFUtil.Dialog;
using WPFUtil.DataGrid;
using WPFUtil.Message ;
using WPFUtil.Enums;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System;

namespace WPFUtil.DataGridColumnUtil
{
    public partial class SelectListColumnsDialog : WPFUtil.Dialog.Dialog
    {
        /// <summary>
        /// Returning false keeps the dialog open after OK.
        /// </summary>
        public delegate bool ValidateSelectedColumnsDelegate(IEnumerable<ListFieldEntry> selectedColumns);   
        /// <summary>
        /// Limits how many user-field entries the chosen list may hold through the add button.
        /// </summary>
        public const int MaxNoOfUserFieldColumns = 10;

        /// <summary>
        /// Both lists are new collections, so adding, removing and moving entries does not change
        /// the caller's lists. The entries themselves are shared.
        /// </summary>
        private ObservableCollection<ListFieldEntry> completeList;
        private ObservableCollection<ListFieldEntry> selectedList;
        /// <summary>
        /// Kept as passed in and copied into the chosen collection by the restore button.
        /// </summary>
        private List<ListFieldEntry> defaultList;
        private ValidateSelectedColumnsDelegate validateSelectedColumnsHandler;

        /// <summary>
        /// Returns a new list on each call, in the current order, including fixed entries hidden
        /// from view.
        /// </summary>
        public List<ListFieldEntry> SelectedColumns
        {
            get
            {
                return selectedList.ToList();
            }
        }

        private SelectListColumnsDialog()
        {
            InitializeComponent();
        }

        public SelectListColumnsDialog(List<ListFieldEntry> completeList, List<ListFieldEntry> selectedList, List<ListFieldEntry> defaultList, ValidateSelectedColumnsDelegate validateSelectedColumnsHandler)
        {
            InitializeComponent();

            this.completeList = ToObservableCollection(completeList);
            this.selectedList = ToObservableCollection(selectedList);
            this.defaultList = defaultList;
            this.validateSelectedColumnsHandler = validateSelectedColumnsHandler;

            choosableColumns.ItemsSource = this.completeList;
            choosableColumns.SelectedValuePath = "Hdr";
            choosableColumns.DisplayMemberPath = "Hdr";

            // The filter only hides fixed entries from view; they stay in both collections and
            // keep their positions in selectedList.
            ListCollectionView columnsView = CollectionViewSource.GetDefaultView(choosableColumns.ItemsSource) as ListCollectionView;
            if (columnsView != null)
                columnsView.Filter = NotFixed;

            choosenColumns.ItemsSource = this.selectedList;
            choosenColumns.SelectedValuePath = "Hdr";
            choosenColumns.DisplayMemberPath = "Hdr";

            columnsView = CollectionViewSource.GetDefaultView(choosenColumns.ItemsSource) as ListCollectionView;
            if (columnsView != null)
                columnsView.Filter = NotFixed;

            EnableDisableButtons();

            buttonCancel.Focus();
        }

        private bool NotFixed(object o)
        {
            return !(o as ListFieldEntry).IsFixed;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(IEnumerable<T> sourceList)
        {
            ObservableCollection<T> observableCollecton = new ObservableCollection<T>();

            foreach (T n in sourceList)
            {
                observableCollecton.Add(n);
            }

            return observableCollecton;
        }

        /// <summary>
        /// Only newly added selections clear the other list, so deselecting here leaves the other
        /// list as it is.
        /// </summary>
        private void choosableColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
                choosenColumns.SelectedItems.Clear();

            EnableDisableButtons();
        }

        private void choosenColumns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
                choosableColumns.SelectedItems.Clear();

            EnableDisableButtons();
        }

        private void EnableDisableButtons()
        {
            addButton.IsEnabled = choosableColumns.SelectedItems.Count > 0;
            deleteButton.IsEnabled = choosenColumns.SelectedItems.Count > 0;
            // Move up is off when the first entry of the whole collection is selected, and move
            // down when the last is, since neither can move further.
            moveUpButton.IsEnabled = choosenColumns.SelectedItems.Count > 0 && selectedList.Count > 0 && choosenColumns.SelectedItems.IndexOf(selectedList[0]) == -1;
            moveDownButton.IsEnabled = choosenColumns.SelectedItems.Count > 0 && selectedList.Count > 0 && choosenColumns.SelectedItems.IndexOf(selectedList[selectedList.Count - 1]) == -1;
            // OK needs two or more chosen entries, or exactly one whose Hdr is not empty.
            buttonOK.IsEnabled = selectedList.Count > 1 || (selectedList.Count == 1 && !selectedList[0].Hdr.Equals(string.Empty));
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            bool showWarning = false;

            // Counting starts from user fields already chosen. For example, with 9 chosen and
            // three user fields selected to add, the first is added as the 10th and the other two
            // are skipped with a warning.
            int noOfUserFieldColumns = selectedList.Count(lfe => lfe.IsUserField);
            List<ListFieldEntry> handledList = new List<ListFieldEntry>();
            foreach (ListFieldEntry lfe in choosableColumns.SelectedItems)
            {
                if (selectedList.IndexOf(lfe) == -1)
                {
                    if (lfe.IsUserField)
                    {
                        noOfUserFieldColumns++;
                        if (noOfUserFieldColumns > MaxNoOfUserFieldColumns)
                        {
                            showWarning = true;
                            continue;
                        }
                    }
                    selectedList.Add(lfe);
                }
                // Skipped entries never reach this line and so are not selected on the right;
                // entries already chosen are still reselected there.
                handledList.Add(lfe);
            }

            // Reselecting on the right fires its SelectionChanged, which clears the left
            // selection.
            choosenColumns.SelectedItems.Clear(); 
            foreach (ListFieldEntry lfe in handledList)
            {
                choosenColumns.SelectedItems.Add(lfe);
                // Any exception from scrolling is swallowed, so one failure does not stop the
                // remaining entries being selected.
                try
                {
                    choosenColumns.ScrollIntoView(lfe);
                }
                catch
                {
                }
            }

            if (showWarning)
            {
                WPFUtil.Message.Message.Error(String.Format("Det går inte att välja in fler än {0} kolumner med egna uppgifter i listan.", MaxNoOfUserFieldColumns));
            }

            EnableDisableButtons();
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing entries from the source also removes
            // them from SelectedItems, and a collection cannot change while a foreach enumerates
            // it.
            List<ListFieldEntry> handledList = new List<ListFieldEntry>();
            foreach (ListFieldEntry lfe in choosenColumns.SelectedItems)
            {
                handledList.Add(lfe);
            }

            foreach (ListFieldEntry lfe in handledList)
            {
                selectedList.Remove(lfe);
            }

            choosenColumns.SelectedItems.Clear();
            choosableColumns.SelectedItems.Clear();

            // The removed entries become the left list's selection, showing where they went back
            // to.
            foreach (ListFieldEntry lfe in handledList)
            {
                choosableColumns.SelectedItems.Add(lfe);
                try
                {
                    choosableColumns.ScrollIntoView(lfe);
                }
                catch
                {
                }
            }

            EnableDisableButtons();
        }

        private void moveUpButton_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedItems(-1);
        }

        private void moveDownButton_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedItems(+1);
        }

        /// <summary>
        /// Entries are visited against the direction of movement so an entry is never moved twice.
        /// For example, when moving down, a scan from the top would find an entry again at its new
        /// index and push it further. The target index skips fixed entries. With [A, F(fixed), B,
        /// C] and B moving up, j passes F and B swaps with A, giving [B, F, A, C].
        /// </summary>
        private void MoveSelectedItems(int offset)
        {
            List<ListFieldEntry> selectedItems = new List<ListFieldEntry>();
            foreach (ListFieldEntry lfe in choosenColumns.SelectedItems)
            {
                selectedItems.Add(lfe);
            }             

            choosenColumns.SelectedItems.Clear();

            int start, stop, step;
            if (offset < 0)
            {
                start = 0;
                stop = selectedList.Count;
                step = 1;
            }
            else
            {
                start = selectedList.Count - 1;
                stop = -1;
                step = -1;
            }

            for (int i = start; i != stop; i += step)
            {
                foreach (ListFieldEntry lfe in selectedItems)
                {
                    if (selectedList[i] == lfe)
                    {
                        // If only fixed entries or the list edge lie in that direction, the method
                        // returns at once and leaves the rest unmoved.
                        int j = i + offset;
                        while (j >= 0 && j < selectedList.Count && selectedList[j].IsFixed)
                            j += offset;
                        if (j < 0 || j >= selectedList.Count)
                        {
                            return;
                        }
                        else
                        {
                            ListFieldEntry tmp = selectedList[i];
                            selectedList[i] = selectedList[j];
                            selectedList[j] = tmp;
                            // Stops checking other selected entries against this index once one
                            // has been swapped.
                            break;
                        }
                    }
                }
            }

            choosenColumns.SelectedIndex = -1; // Must clear internal state of choosenColumns:SelectedItems ?? That internal state is not world visible.

            // The saved entries are reselected at their new positions.
            foreach (ListFieldEntry lfe in selectedItems)
            {
                choosenColumns.SelectedItems.Add(lfe);
                choosenColumns.ScrollIntoView(lfe);
            }

            EnableDisableButtons();
        }

        private void choosableColumns_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on parts of the list other than a TextBlock, such as empty space, do
            // nothing.
            if (addButton.IsEnabled && Mouse.DirectlyOver is TextBlock)
                addButton_Click(sender, e);
        }

        private void choosenColumns_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (deleteButton.IsEnabled && Mouse.DirectlyOver is TextBlock)
                deleteButton_Click(sender, e);
        }

        private void restoreButton_Click(object sender, RoutedEventArgs e)
        {
            choosableColumns.SelectedItems.Clear();
            choosenColumns.SelectedItems.Clear();

            // Replaces the chosen entries with the default list, in the default order.
            selectedList.Clear();
            foreach (ListFieldEntry lfe in defaultList)
            {
                selectedList.Add(lfe);
            }

            EnableDisableButtons();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (validateSelectedColumnsHandler != null)
            {
                // The delegate gets a fresh copy of the chosen entries, fixed ones included.
                if (!validateSelectedColumnsHandler.Invoke(SelectedColumns))
                    return;
            }

            CloseDialog(DialogResult.OK);
        }
    }
}
