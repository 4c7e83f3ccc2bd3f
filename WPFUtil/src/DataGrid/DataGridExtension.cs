/*
 * Extension helpers for the WPF DataGrid that clear and find columns, sort, tell what the mouse is
 * over, and scroll. The Sort overloads all lead to one method. It updates the grid's
 * SortDescriptions and header arrows (finding columns through GetColumn), then sets a Sorting
 * comparer on the items' ListCollectionView, with extra keys when an IGroupable supplies group
 * info. The mouse helpers walk up the visual tree from the element under the pointer or from the
 * event source. Every scroll helper ends in ScrollIntoViewSafe, which queues the scroll on the
 * dispatcher, so scrolling happens after the caller returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using WPFUtil.Cursor;
using System.Windows.Threading;
using Util.Diagnostics;

namespace WPFUtil.DataGrid
{
    public static class DataGridExtension
    {
        public static void ClearColumns(
            this System.Windows.Controls.DataGrid dataGrid
            )
        {
            // ColumnFromDisplayIndex(0) is called only when at least one column exists, and any
            // exception it throws is discarded, so Columns.Clear runs in every case.
            if (dataGrid.Columns.Count > 0)
            {
                try
                {
                    dataGrid.ColumnFromDisplayIndex(0);
                }
                catch
                {
                }
            }
            dataGrid.Columns.Clear();
        }

        public static void Sort(
            this System.Windows.Controls.DataGrid dataGridObject,
            System.ComponentModel.SortDescription sortDescription
            )
        {
            SortDescriptionCollection sortdescriptions = new SortDescriptionCollection();
            sortdescriptions.Add(sortDescription);
            // Wraps the single description in a one-element collection, so the result equals
            // sorting by that list with no grouping.
            Sort(
                dataGridObject,
                sortdescriptions
                );
        }

        public static void Sort(
            this System.Windows.Controls.DataGrid dataGridObject,
            IEnumerable<System.ComponentModel.SortDescription> sortDescriptions
            )
        {
            // A null IGroupable makes the main overload copy the descriptions unchanged into the
            // custom sort.
            Sort(
                dataGridObject,
                sortDescriptions,
                null
                );
        }

        /// <summary>
        /// sortDescriptions is enumerated up to three times, so it must yield the same sequence on
        /// every pass. The cast below throws if the default view of ItemsSource is not a
        /// ListCollectionView.
        /// </summary>
        public static void Sort(
            this System.Windows.Controls.DataGrid dataGridObject,
            IEnumerable<System.ComponentModel.SortDescription> sortDescriptions,
            IGroupable groupableObject
            )
        {
            using (new WaitCursor())
            {
                ListCollectionView ldgp_collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridObject.ItemsSource);
                // A null ItemsSource gives a null default view, and then nothing is changed and no
                // event is raised.
                if (ldgp_collectionView != null)
                {
                    // DeferRefresh holds back the view's refresh until this block is disposed, so
                    // clearing, adding descriptions and setting CustomSort cause one refresh
                    // instead of one per change.
                    using (ldgp_collectionView.DeferRefresh())
                    {
                        // Old descriptions and all header arrows are cleared first, so columns not
                        // named in the new list show no sort mark.
                        dataGridObject.Items.SortDescriptions.Clear();

                        foreach (DataGridColumn column in dataGridObject.Columns)
                        {
                            column.SortDirection = null;
                        }

                        foreach (var sortDescription in sortDescriptions)
                        {
                            dataGridObject.Items.SortDescriptions.Add(sortDescription);

                            // Apply sort direction also to column to show the sort direction mark in the header
                            DataGridColumn column2Sort = dataGridObject.GetColumn(sortDescription.PropertyName);
                            // A description whose PropertyName matches no column's SortMemberPath
                            // still goes into the sort but shows no arrow.
                            if (column2Sort != null)
                            {
                                column2Sort.SortDirection = sortDescription.Direction;
                            }
                        }

                        var gridSort = new SortDescriptionCollection();

                        string groupPropertyName;
                        string groupPrefix;
                        string lastPropertyName;

                        // With no groupable object, or when GetGroupInfo returns false, the
                        // comparer keys are exactly the given descriptions.
                        if (groupableObject == null ||
                            !groupableObject.GetGroupInfo(out groupPropertyName, out groupPrefix, out lastPropertyName))
                        {
                            foreach (SortDescription sortDescription in sortDescriptions)
                            {
                                gridSort.Add(sortDescription);
                            }
                        }
                        else
                        {
                            // Example with group property "G", prefix "P", last property "L" and
                            // one description Name descending: gridSort becomes G.Name desc, G.L
                            // asc, P asc, Name desc, L asc.
                            var prefix = groupPropertyName + ".";

                            foreach (SortDescription sortDescription in sortDescriptions)
                            {
                                gridSort.Add(new SortDescription(prefix + sortDescription.PropertyName, sortDescription.Direction));
                            }

                            gridSort.Add(new SortDescription(prefix + lastPropertyName, ListSortDirection.Ascending));

                            gridSort.Add(new SortDescription(groupPrefix, ListSortDirection.Ascending));

                            foreach (SortDescription sortDescription in sortDescriptions)
                            {
                                gridSort.Add(new SortDescription(sortDescription.PropertyName, sortDescription.Direction));
                            }

                            gridSort.Add(new SortDescription(lastPropertyName, ListSortDirection.Ascending));
                        }
                        
                        // The comparer is built from gridSort, which for grouped items holds more
                        // keys than the descriptions added to Items above.
                        ldgp_collectionView.CustomSort = new Sorting(gridSort);
                    }


                    // The event is raised only for ExtDataGrid instances, and only after the
                    // deferred refresh has ended.
                    ExtDataGrid extDataGridObject = dataGridObject as ExtDataGrid;
                    if (extDataGridObject != null)
                    {
                        extDataGridObject.RaiseSortOrderChangedEvent();
                    }
                }
            }
        }

        public static System.Windows.Controls.DataGridColumn GetColumn(
            this System.Windows.Controls.DataGrid dataGridObject,
            string sortMemberPath
            )
        {
            // A null or empty path returns null at once, rather than matching a column whose
            // SortMemberPath is also empty.
            if (sortMemberPath == null || sortMemberPath.Length == 0)
            {
                return null;
            }

            // Matching is an ordinal, case-sensitive comparison, and the first column in Columns
            // collection order wins, not in display order.
            foreach (DataGridColumn dataGridColumn in dataGridObject.Columns)
            {
                if (sortMemberPath.Equals(dataGridColumn.SortMemberPath))
                {
                    return dataGridColumn;
                }
            }
            return null;
        }

        public static string GetBindingPath(
            this System.Windows.Controls.DataGrid dataGridObject,
            int columnNo
            )
        {
            // columnNo indexes the Columns collection, not DisplayIndex; an out-of-range value
            // throws from the indexer.
            DataGridBoundColumn dgc = dataGridObject.Columns[columnNo] as DataGridBoundColumn;
            if (dgc != null)
            {
                // Only a plain Binding with a non-null Path yields a path; any other binding, or
                // an unbound column, yields String.Empty.
                if (dgc.Binding is System.Windows.Data.Binding)
                {
                    Binding bnd = dgc.Binding as Binding;
                    if (bnd.Path != null)
                    {
                        return bnd.Path.Path;
                    }
                }
            }
            return String.Empty;
        }

        public static string GetColumnHeaderKey(this System.Windows.Controls.DataGridColumn column)
        {
            return WPFUtil.DataGridColumnUtil.DataGridColumnUtil.GetColumnHeaderKey(column);
        }

        /// <summary>
        /// The search tests element itself first, then walks up through visual parents. It returns
        /// null when the chain ends or a parent is not a UIElement, and a null element returns null
        /// without looping.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        public static DataGridCell GetMouseDataGridCell(
            this System.Windows.Controls.DataGrid dataGridObject
            )
        {
            var source = Mouse.DirectlyOver as UIElement;
            return FindVisualParent<DataGridCell>(source);
        }

        public static Object GetMouseRowItem(
            this System.Windows.Controls.DataGrid dataGridObject
            )
        {
            // The row is found by walking up from the element under the pointer; null means the
            // pointer is not over a row, or Mouse.DirectlyOver is not a UIElement.
            var source = Mouse.DirectlyOver as UIElement;
            DataGridRow row = FindVisualParent<DataGridRow>(source);
            if (row != null)
            {
                return row.Item;
            }
            return null;
        }

        /// <summary>
        /// The aliases share Row's underlying value, so DoubleClickSource.DataGridCell ==
        /// DoubleClickSource.Row is true and comparisons cannot tell them apart.
        /// </summary>
        public enum DoubleClickSource
        {
            Row,
            Header,
            Other,
            // Other names the callers use for a double click on a row.
            InGrid = Row,
            DataRow = Row,
            DataGridRow = Row,
            DataGridCell = Row,
        }

        public static DoubleClickSource
        GetDoubleClickSource(
            this System.Windows.Controls.DataGrid dataGridObject,
            MouseButtonEventArgs e
            )
        {
            // Other is the answer when the walk runs off the top of the tree without meeting a
            // cell or a header.
            DoubleClickSource result = DoubleClickSource.Other;
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) &&
                  !(dep is DataGridCell) &&
                  !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                // A TextBlock or Border with no visual parent counts as a row hit at once and ends
                // the walk there.
                if (dep is TextBlock ||
                    dep is Border)
                {
                    if (VisualTreeHelper.GetParent(dep) == null)
                    {
                        return DoubleClickSource.Row;
                    }
                }

                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep is null)
                return result;

            if (dep is System.Windows.Controls.Primitives.DataGridColumnHeader)
            {
                result = DoubleClickSource.Header;
            }

            if (dep is DataGridCell)
            {
                result = DoubleClickSource.Row;
            }
            return result;
        }

        // Bugfix for loosing selected item's vertical position after scroll bar tumb
        // https://stackoverflow.com/questions/1632092/wpf-datagrid-is-automatically-scrolling-to-the-top-when-the-selecteditem-change
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
           where childItem : DependencyObject
        {
            // Depth-first, pre-order search: a match inside an earlier child's subtree beats a
            // later sibling, and obj itself is never tested.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        // https://stackoverflow.com/questions/1632092/wpf-datagrid-is-automatically-scrolling-to-the-top-when-the-selecteditem-change
        public static void ScrollIntoViewSelectedFix(this System.Windows.Controls.DataGrid dataGridObject)
        {
            // Nothing happens when there is no selection or no ScrollViewer is found in the grid's
            // visual tree.
            if (dataGridObject.SelectedItem != null)
            {
                var scrollViewer = FindVisualChild<ScrollViewer>(dataGridObject);
                if (scrollViewer != null)
                {
                    // ScrollToTop runs immediately, while ScrollIntoViewSafe only queues its
                    // scroll, so the selected item is brought into view starting from the top
                    // position.
                    scrollViewer.ScrollToTop();
                    dataGridObject.ScrollIntoViewSafe(dataGridObject.SelectedItem);
                }
            }
        }

        public static void ScrollIntoViewSelected(this System.Windows.Controls.DataGrid dataGridObject)
        {
            dataGridObject.ScrollIntoViewSafe(dataGridObject.SelectedItem);
        }

        //https://stackoverflow.com/questions/4309979/issue-in-wpf-datagrid-when-calling-scrollintoview?answertab=votes#tab-top
        public static void ScrollIntoViewSafe(
             this System.Windows.Controls.DataGrid dataGridObject,
             object item
             )
        {
            // BeginInvoke returns at once; the delegate runs later at Background priority, after
            // work queued at higher priorities, and it scrolls to the captured item as the grid
            // stands then.
            dataGridObject.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new DispatcherOperationCallback(
                    delegate
                    {
                        try
                        {
                            dataGridObject.ScrollIntoView(item);
                            return null;
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from ScrollIntoView go to Debug.ExceptionAlertOnce
                            // instead of reaching the dispatcher; the delegate returns null either
                            // way.
                            Debug.ExceptionAlertOnce(ex);
                            return null;
                        }
                    }),
                null);
        }

        public static void ScrollIntoViewIndex(
            this System.Windows.Controls.DataGrid dataGridObject,
            int index
            )
        {
            int itemsCount = dataGridObject.Items.Count;
            if (itemsCount <= 0)
            {
                return;
            }
            int newIndex;
            // The index is clamped into range: with 5 items, -2 becomes 0 and 7 becomes 4. An
            // empty grid returns above without scrolling.
            if (index < 0)
            {
                newIndex = 0;
            }
            else if (index < itemsCount)
            {
                newIndex = index;
            }
            else
            {
                newIndex = itemsCount - 1;
            }

            dataGridObject.ScrollIntoViewSafe(dataGridObject.Items[newIndex]);
        }
    }
}
