/*
 * Helpers that move keyboard focus to DataGrid rows and cells, and that export grid contents as
 * tab-separated text. Cell lookup goes from GetDataGridCell to GetDataGridRow and then to the
 * row's DataGridCellsPresenter. A container may not exist yet at any step, so each step calls
 * UpdateLayout or ScrollIntoView and asks again. Failures are reported through
 * Debug.ExceptionAlert or ExceptionAlertOnce and turn into null or a fallback focus move instead
 * of being thrown. For export, GetColumnDefinitions builds one ColDef per column in display order,
 * and GetIEnumerableAsTabbedString formats each row with those definitions, refining their CSType
 * from the values it meets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Util.DataTypeExtension;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Util.Diagnostics;
using Util.Object;
using Util.DataClasses;

namespace WPFUtil.DataGrid
{
    public static class Utilities
    {
        public static void SetFocusToGridCell(System.Windows.Controls.DataGrid dg, int rowIx, int colIx)
        {
            // UpdateLayout runs first so the lookup sees current containers; nothing is focused
            // when there are no columns or rowIx is outside Items.
            dg.UpdateLayout();
            if (dg.Columns.Count == 0)
                return;

            if (rowIx >= 0 && rowIx < dg.Items.Count)
            {
                var dgc = GetDataGridCell(dg, rowIx, colIx);
                if (dgc != null)
                {
                    dgc.Focus();
                }
                else
                {
                    // If no cell container can be obtained, focus falls back to the row, or to the
                    // next tab stop after the grid.
                    SetFocusToGridRowOrNextTabStop(dg, rowIx);
                }
            }
        }

        public static void SyncCurrentGridCell(this System.Windows.Controls.DataGrid dg)
        {
            dg.UpdateLayout();

            // The row comes from SelectedIndex, so with no selection (-1) the guarded block below
            // is skipped.
            var rowIx = dg.SelectedIndex;
            int colIx = 0;
            var tmp = dg.CurrentCell;
            // colIx is the current cell's display position; it is reset to 0 when there is no
            // current column or it is out of range.
            if (dg.CurrentCell.Column != null)
            {
                colIx = dg.CurrentCell.Column.DisplayIndex;
            }

            if (colIx < 0 || colIx >= dg.Columns.Count)
                colIx = 0;
#pragma warning disable CA1031 // Do not catch general exception types
            try
#pragma warning restore CA1031 // Do not catch general exception types
            {
                if (dg.Items != null && rowIx >= 0 && rowIx < dg.Items.Count)
                {
                    // The element that had keyboard focus is kept so focus can be handed back
                    // after MoveFocus moves it into the row.
                    var o = Keyboard.FocusedElement;
                    dg.SelectedItem = dg.Items[rowIx];
                    // If the row has no generated container, the as-cast on the next line yields
                    // null, the MoveFocus call throws, and the catch reports it.
                    dg.ScrollIntoView(dg.Items[rowIx]);
                    (dg.ItemContainerGenerator.ContainerFromItem(dg.Items[rowIx]) as DataGridRow).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    // Focus returns only to a previous Control that is not a DataGridCell, so
                    // focus that was on a cell stays in the selected row.
                    if (o is Control && !(o is DataGridCell))
                    {
                        (o as Control).Focus();
                    }
                }
#pragma warning disable CA1031 // Do not catch general exception types
            }
            catch (Exception ex)
#pragma warning restore CA1031 // Do not catch general exception types
            {
                Debug.ExceptionAlertOnce(ex);
            }
        }

        public static void SetFocusToGridRowOrNextTabStop(System.Windows.Controls.DataGrid dg, int rowIx)
        {
            dg.UpdateLayout();
            try
            {
                // With no Items or an index outside them, focus moves from the grid itself to the
                // next element in tab order.
                if (dg.Items == null || rowIx < 0 || rowIx >= dg.Items.Count)
                {
                    dg.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else
                {
                    // Selects, scrolls and focuses in the same order as SyncCurrentGridCell, but
                    // does not restore the previous focus.
                    dg.SelectedItem = dg.Items[rowIx];
                    dg.ScrollIntoView(dg.Items[rowIx]);
                    (dg.ItemContainerGenerator.ContainerFromItem(dg.Items[rowIx]) as DataGridRow).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
#pragma warning disable CA1031 // Do not catch general exception types
            }
            catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types
            {
                // Any failure in the row path, including a missing row container, falls back to
                // moving focus past the grid; only a failure of that fallback is reported.
                try
                {
                    dg.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                catch (Exception ex)
                {
                    Debug.ExceptionAlertOnce(ex);
                }
            }

            var o = Keyboard.FocusedElement;
        }

        public static DataGridRow GetDataGridRow(System.Windows.Controls.DataGrid dg, int index)
        {
#pragma warning disable CA1031 // Do not catch general exception types
            // Unexpected exceptions anywhere in the method are reported through
            // Debug.ExceptionAlert, not the Once variant, and give null.
            try
#pragma warning restore CA1031 // Do not catch general exception types
            {
                // Out-of-range indexes return null without touching layout.
                if (index >= 0 && index < dg.Items.Count)
                {
                    DataGridRow row = null;
#pragma warning disable CA1031 // Do not catch general exception types
                    try
#pragma warning restore CA1031 // Do not catch general exception types
                    {
                        dg.UpdateLayout();
                        // ContainerFromIndex returns null for an item whose row has not been
                        // generated.
                        row = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(index);
#pragma warning disable CA1031 // Do not catch general exception types
                    }
                    catch (Exception ex)
#pragma warning restore CA1031 // Do not catch general exception types
                    {
                        Debug.ExceptionAlertOnce(ex);
                    }
                    // With no container yet, the item is scrolled into view, with one more attempt
                    // if the first throws, and then the generator is asked again.
                    if (row == null)
                    {
#pragma warning disable CA1031 // Do not catch general exception types
                        try
#pragma warning restore CA1031 // Do not catch general exception types
                        {

                            dg.ScrollIntoView(dg.Items[index]);
#pragma warning disable CA1031 // Do not catch general exception types
                        }
                        catch (Exception ex)
#pragma warning restore CA1031 // Do not catch general exception types
                        {
                            Debug.ExceptionAlertOnce(ex);
#pragma warning disable CA1031 // Do not catch general exception types
                            try
#pragma warning restore CA1031 // Do not catch general exception types
                            {
                                dg.ScrollIntoView(dg.Items[index]);
#pragma warning disable CA1031 // Do not catch general exception types
                            }
                            catch (Exception ex2)
#pragma warning restore CA1031 // Do not catch general exception types
                            {
                                Debug.ExceptionAlertOnce(ex2);
                            }
                        }
                        // This second lookup can still return null, and that null goes back to the
                        // caller.
                        row = (DataGridRow)dg.ItemContainerGenerator.ContainerFromIndex(index);
                    }
                    return row;
                }
                else
                {
                    return null;
                }
#pragma warning disable CA1031 // Do not catch general exception types
            }
            catch (Exception ex) { Debug.ExceptionAlert(ex); return null; }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        public static DataGridCell GetDataGridCell(System.Windows.Controls.DataGrid dg, int rowIx, int colIx)
        {
#pragma warning disable CA1031 // Do not catch general exception types
            try
#pragma warning restore CA1031 // Do not catch general exception types
            {
                // colIx is checked against Columns.Count and then used both as the container index
                // in the row's cell presenter and as the Columns index.
                if (dg == null ||
                    rowIx < 0 || rowIx >= (dg.Items.Count) ||
                    colIx < 0 || colIx >= dg.Columns.Count
                   )
                    return null;
                DataGridRow row = GetDataGridRow(dg, rowIx);
                if (row == null)
                {
                    return null;
                }

                // Try to get the cell
                DataGridCellsPresenter dgcp = GetVisualChild<DataGridCellsPresenter>(row);
                // When the row has no cell presenter yet, its item is scrolled into view and the
                // search is repeated once before giving up.
                if (dgcp == null)
                {
                    dg.ScrollIntoView(dg.Items[rowIx]);
                    dgcp = GetVisualChild<DataGridCellsPresenter>(row);
                    if (dgcp == null)
                        return null;
                }
                DataGridCell dgc = (DataGridCell)dgcp.ItemContainerGenerator.ContainerFromIndex(colIx);
                // A null cell means no container exists for that column yet; the grid is asked to
                // scroll to the column, the presenter is queried again, and the result may still
                // be null.
                if (dgc == null)
                {
                    dg.ScrollIntoView(row, dg.Columns[colIx]);
                    dgc = (DataGridCell)dgcp.ItemContainerGenerator.ContainerFromIndex(colIx);
                }
                return dgc;
#pragma warning disable CA1031 // Do not catch general exception types
            }
            catch (Exception ex) { Debug.ExceptionAlert(ex); return null; }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        /// <summary>
        /// Searches depth-first below parent, not parent itself. It checks each child before that
        /// child's subtree and finishes a whole subtree before later siblings, returning the first
        /// T or null.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {

            T childControl = null;

            int totalChildren = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < totalChildren; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                childControl = child as T;
                if (childControl == null)
                {
                    childControl = GetVisualChild<T>(child);
                }
                if (childControl != null)
                {
                    break;
                }
            }

            return childControl;
        }

        /// <summary>
        /// The same search specialized to DataGridCellsPresenter; each child is cast to Visual, so
        /// a child that is not a Visual makes the cast throw.
        /// </summary>
        private static DataGridCellsPresenter GetVisualChildDGCP(Visual parent)
        {

            DataGridCellsPresenter childControl = null;

            int totalChildren = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < totalChildren; i++)
            {
                Visual child = (Visual)VisualTreeHelper.GetChild(parent, i);
                childControl = child as DataGridCellsPresenter;
                if (childControl == null)
                {
                    childControl = GetVisualChildDGCP(child);
                }
                if (childControl != null)
                {
                    break;
                }
            }

            return childControl;
        }

        public static List<ColDef> GetColumnDefinitions(this System.Windows.Controls.DataGrid dataGrid)
        {
            // Keeps columns whose Fld stays null.
            return GetColumnDefinitions(dataGrid, false);
        }

        public static List<ColDef> GetColumnDefinitions(this System.Windows.Controls.DataGrid dataGrid, bool skipColWithFldNull)
        {
            List<ColDef> ret = new List<ColDef>();

            //destroy column IsGroupParent
            int numberOfColumns = dataGrid.Columns.Count;
            // At most one column is excluded: the first whose SortMemberPath matches either name
            // as compared by StrEq.
            const string IsGroupParentFld = "IsGroupParent";
            const string IsGroupParentFldFromErp = "Customer.IsGroupParent";
            // -1 means no column was excluded and turns off the index shift below.
            int displayIndexRemoved = -1;
            foreach (DataGridColumn dgc in dataGrid.Columns)
            {
                if (dgc.SortMemberPath.StrEq(IsGroupParentFld) ||
                    dgc.SortMemberPath.StrEq(IsGroupParentFldFromErp)
                    )
                {
                    numberOfColumns--;
                    displayIndexRemoved = dgc.DisplayIndex;
                    break;
                }
            }

            //Init ColDef
            for (int cid = 0; cid < numberOfColumns; cid++)
            {
                // The list is filled in advance so columns can be written by display position
                // whatever order Columns is in.
                ret.Add(new ColDef());
            }
            foreach (DataGridColumn dgc in dataGrid.Columns)
            {
                if (displayIndexRemoved != -1 && dgc.DisplayIndex == displayIndexRemoved)
                    continue;
                // Example: four columns with display indexes 0 to 3 and the excluded one at 1 give
                // three slots; display index 2 goes to slot 1 and 3 to slot 2. This needs display
                // indexes without gaps.
                int columnDisplayIndex = dgc.DisplayIndex;
                if (displayIndexRemoved != -1 && columnDisplayIndex > displayIndexRemoved)
                    columnDisplayIndex--;
                ColDef colDef = ret[columnDisplayIndex];
                // Hdr is null for headers that are not strings; Width is the rendered ActualWidth,
                // not the declared width.
                colDef.Hdr = dgc.Header as string;
                colDef.Width = dgc.ActualWidth;

                //Get the binding
                DataGridBoundColumn dgbc = dgc as DataGridBoundColumn;
                if (dgbc != null)
                {
                    // do not use XamlHelper.GetBindngPath here, as we must display it precisely as was shown in the DataGrid and exported to Excel
                    if (dgbc.Binding is System.Windows.Data.Binding)
                    {
                        Binding bnd = dgbc.Binding as Binding;
                        // Fld, Converter, culture and parameter are set only from a plain Binding
                        // with a Path; other columns do not set them here.
                        if (bnd.Path != null)
                        {
                            colDef.Fld = bnd.Path.Path;
                            colDef.Converter = bnd.Converter;
                            colDef.CultureInfo = bnd.ConverterCulture;
                            colDef.ConverterParameter = bnd.ConverterParameter;
                        }
                    }
                }

                // A type code of 0 from Columns.GetCSType leaves the ColDef's own CSType in place.
                int csType = Columns.GetCSType(dgc);
                if (csType != 0)
                    colDef.CSType = csType;

                if (dgc is DataGridCheckBoxColumn)
                {
                    colDef.CheckBoxCol = true;
                }
            }
            if (skipColWithFldNull)
            {
                // remove all columns where the Fld is null - these are currently commands columns
                for (int i = ret.Count - 1; i >= 0; i--)
                {
                    // Removing from the end backwards keeps the remaining indexes valid as the
                    // list shrinks.
                    if (ret[i].Fld == null)
                        ret.RemoveAt(i);
                }
            }

            return ret;
        }

        public static string GetItemsAsTabbedString(this System.Windows.Controls.DataGrid dataGrid, List<ColDef> colDefs, bool onlySelectedRecord = false)
        {
            IEnumerable<object> collection;
            if (onlySelectedRecord)
            {
                // Selected items keep SelectedItems order; the full export follows the grid's
                // current view order without the new-item placeholder row.
                collection = dataGrid.SelectedItems.OfType<object>();
            }
            else
            {
                collection = dataGrid.Items.OfType<object>().Where(o => o != CollectionView.NewItemPlaceholder);
            }
            return GetIEnumerableAsTabbedString(collection, colDefs);
        }
        /// <summary>
        /// Each value is followed by a tab and each row by '\n', so two columns holding 1 and "a"
        /// give "1\ta\t\n".
        /// </summary>
        public static string GetIEnumerableAsTabbedString(this IEnumerable<object> items, List<ColDef> colDefs)
        {
            StringBuilder stbResult = new StringBuilder();

            object val;
            foreach (object rowObj in items)
            {
                foreach (ColDef colDef in colDefs)
                {
                    // A column without a field still emits an empty cell so later columns stay
                    // aligned, and '?' marks a field that reflection could not read.
                    if (colDef.Fld == null)
                    {
                        stbResult.Append(string.Empty);
                    }
                    else if (!rowObj.GetValueViaReflection(colDef.Fld, out val))
                    {
                        stbResult.Append('?');
                    }
                    else
                    {
                        // delay CStype evaluation to actual value if the type is undef and no converter is used
                        if (colDef.Converter == null && !colDef.CheckBoxCol && colDef.CSType == ColDef.CSTypes.Text)
                        {
                            // The ColDef is changed in place, so the change carries to later rows
                            // and back to the caller. While CSType is still Text it is rechecked
                            // on every row, and the first Date, Int or Numeric value fixes it: a
                            // null, then 5, gives Int.
                            colDef.CSType = GetCSTypeForValue(val);
                        }
                        if (colDef.Converter is IValueConverter)
                        {
                            // The converter is called with string as the target type, plus the
                            // column's parameter and culture.
                            val = (colDef.Converter as IValueConverter).Convert(val, typeof(string), colDef.ConverterParameter, colDef.CultureInfo);
                        }
                        // Dates, raw or returned by the converter, are written with
                        // ToShortDateString, which follows the current culture.
                        if (val is DateTime)
                        {
                            val = ((DateTime)val).ToShortDateString();
                        }
                        // Checkbox columns write "X" for true and an empty cell for false; values
                        // that are not bool pass through unchanged.
                        if (colDef.CheckBoxCol && val is bool)
                        {
                            if ((val as bool?).GetValueOrDefault())
                                val = "X";
                            else
                                val = "";
                        }
                        // StringBuilder.Append(object) adds nothing for null, so a null value
                        // becomes an empty cell.
                        stbResult.Append(val);
                    }
                    stbResult.Append('\t');
                }
                stbResult.Append('\n');
            }

            return stbResult.ToString();
        }

        private static int GetCSTypeForValue(object value)
        {
            // Whole-number types map to Int, decimal and floating types to Numeric, and everything
            // else, bool, strings and null included, to Text.
            if (value is DateTime)
                return ColDef.CSTypes.Date;
            if (value is int || value is long || value is short || value is byte) // in order to exclude bool Values
                return ColDef.CSTypes.Int;
            if (value is decimal || value is double || value is float)
                return ColDef.CSTypes.Numeric;
            return ColDef.CSTypes.Text;
        }

        public static List<Guid> GetItemsSourceGuids(System.Windows.Controls.DataGrid dataGrid, string guidFieldName)
        {
            List<Guid> guids = new List<Guid>();
            // Items follows the grid's view, so the Guids come in the current sort order and leave
            // out filtered-out rows.
            foreach (object rowObj in dataGrid.Items)
            {
                if (rowObj == CollectionView.NewItemPlaceholder)
                    continue;
                object o;
                // One row without a readable Guid field makes the whole result null, not a partial
                // list; an empty grid gives an empty list.
                if (!rowObj.GetValueViaReflection(guidFieldName, out o) || !(o is Guid))
                {
                    return null;
                }
                guids.Add((Guid)o);
            }
            return guids;
        }
    }
}
