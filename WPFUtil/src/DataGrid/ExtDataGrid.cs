/*
 * Extends the WPF DataGrid in several ways. Class handlers route row, cell and header events to
 * instance events on the owning grid. ItemsSource can be swapped while sorting is kept.
 * Dispatcher-deferred helpers focus a chosen cell. A list-box mode keeps exactly one tracked cell
 * as the tab stop. A single-click editing handler and a last-column fill helper are also provided.
 * List-box mode subscribes to the grid's own DataGridCell_Loaded event, so it depends on the
 * static class handlers. The private fields lastSelectedRowFirstDataGridCell and selectedColTemp
 * are shared by the selection, cell-load and mouse handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.WindowSupport;

namespace WPFUtil.DataGrid
{
  public class ExtDataGrid : System.Windows.Controls.DataGrid
  {
    /// <summary>
    /// Set to true by the first InitListBox call, which makes any later call do nothing.
    /// </summary>
    public bool isInitListBoxDone;
    private bool isCheckListBox;
    /// <summary>
    /// -1 means the suitable tab-stop column has not been worked out yet. Once
    /// GetSuitableIsTabStopDataGridIndex sets it, nothing in this class resets it.
    /// </summary>
    private int selectedColTemp = -1;
    /// <summary>
    /// The single cell currently given IsTabStop = true. Every path that promotes a new cell first
    /// sets the old one back to false, so at most one tracked cell is a tab stop.
    /// </summary>
    private DataGridCell lastSelectedRowFirstDataGridCell;

    /// <summary>
    /// Set only by InitSingleClickEditing and null before that. It is passed to the single-click
    /// handler on every click.
    /// </summary>
    private PLRecalcableHelper pLRecalcableHelper;

    private bool autoAdjustLastColumnWidthFillUpDataGrid;

    public event RoutedEventHandler DataGridRow_Loaded;
    public event KeyboardFocusChangedEventHandler DataGridRow_PreviewGotKeyboardFocus;
    public event KeyboardFocusChangedEventHandler DataGridRow_GotKeyboardFocus;
    public event RoutedEventHandler DataGridColumnHeader_Loaded;
    public event RoutedEventHandler DataGridCell_Loaded;
    public event KeyEventHandler DataGridCell_PreviewKeyDown;
    public event KeyEventHandler DataGridCell_KeyDown;
    public event MouseButtonEventHandler DataGridCell_PreviewMouseLeftButtonDown;
    public event MouseButtonEventHandler DataGridCell_MouseLeftButtonDown;

    /// <summary>
    /// Raises the row, cell and column header events above for the ExtDataGrid that holds the
    /// element (the nearest DataGrid up the visual tree), with the element as sender.
    /// </summary>
    static ExtDataGrid()
    {
      // A class handler fires for every DataGridRow or DataGridCell in the application, whichever
      // grid holds it. OwnerOf picks the grid, and a null owner drops the event. Registering in
      // the static constructor means this happens once, before the first ExtDataGrid is used.
      EventManager.RegisterClassHandler(typeof(DataGridRow), LoadedEvent, new RoutedEventHandler((s, e) => OwnerOf(s)?.OnDataGridRow_Loaded(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridRow), PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((s, e) => OwnerOf(s)?.OnDataGridRow_PreviewGotKeyboardFocus(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridRow), GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((s, e) => OwnerOf(s)?.OnDataGridRow_GotKeyboardFocus(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridColumnHeader), LoadedEvent, new RoutedEventHandler((s, e) => OwnerOf(s)?.OnDataGridColumnHeader_Loaded(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridCell), LoadedEvent, new RoutedEventHandler((s, e) => OwnerOf(s)?.OnDataGridCell_Loaded(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridCell), PreviewKeyDownEvent, new KeyEventHandler((s, e) => OwnerOf(s)?.OnDataGridCell_PreviewKeyDown(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridCell), KeyDownEvent, new KeyEventHandler((s, e) => OwnerOf(s)?.OnDataGridCell_KeyDown(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridCell), PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => OwnerOf(s)?.OnDataGridCell_PreviewMouseLeftButtonDown(s, e)));
      EventManager.RegisterClassHandler(typeof(DataGridCell), MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => OwnerOf(s)?.OnDataGridCell_MouseLeftButtonDown(s, e)));
    }

    /// <summary>
    /// The as cast yields null when the nearest DataGrid is a plain DataGrid. Cells of a plain grid
    /// nested inside an ExtDataGrid therefore never reach the outer grid's events.
    /// </summary>
    private static ExtDataGrid OwnerOf(object element)
    {
      return (element as UIElement).FindVisualParent<System.Windows.Controls.DataGrid>() as ExtDataGrid;
    }

    /// <summary>
    /// Each On method raises its event only if it has subscribers. They are public so they can also
    /// be called directly with any sender.
    /// </summary>
    public void OnDataGridRow_Loaded(object sender, RoutedEventArgs e)
    {
      if (DataGridRow_Loaded != null)
      {
        DataGridRow_Loaded(sender, e);
      }
    }

    public void OnDataGridRow_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (DataGridRow_PreviewGotKeyboardFocus != null)
      {
        DataGridRow_PreviewGotKeyboardFocus(sender, e);
      }
    }

    public void OnDataGridRow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (DataGridRow_GotKeyboardFocus != null)
      {
        DataGridRow_GotKeyboardFocus(sender, e);
      }
    }

    public void OnDataGridColumnHeader_Loaded(object sender, RoutedEventArgs e)
    {
      if (DataGridColumnHeader_Loaded != null)
      {
        DataGridColumnHeader_Loaded(sender, e);
      }
    }

    public void OnDataGridCell_Loaded(object sender, RoutedEventArgs e)
    {
      if (DataGridCell_Loaded != null)
      {
        DataGridCell_Loaded(sender, e);
      }
    }

    public void OnDataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (DataGridCell_PreviewKeyDown != null)
      {
        DataGridCell_PreviewKeyDown(sender, e);
      }
    }

    public Button DialogCancelButton { get; set; }

    /// <summary>
    /// Subscribers run first. Then Escape inside a WPFUtil.Dialog.Dialog triggers
    /// DialogCancelButton as if it were clicked. Escape outside a dialog, or with no cancel button
    /// set, does nothing more.
    /// </summary>
    public void OnDataGridCell_KeyDown(object sender, KeyEventArgs e)
    {
      DataGridCell dgc = null;
      if (sender is DataGridCell)
      {
        dgc = sender as DataGridCell;
      }
      if (DataGridCell_KeyDown != null)
      {
        DataGridCell_KeyDown(sender, e);
      }

      if (e.Key == Key.Escape)
      {
        WPFUtil.Dialog.Dialog dlg = dgc.FindVisualParent<WPFUtil.Dialog.Dialog>();
        if (dlg != null)
        {
          if (DialogCancelButton != null)
          {
            Type t = typeof(Button);
            // OnClick is protected on Button, so it is reached through reflection with NonPublic |
            // Instance. Invoking it takes the same path as a real click, so Click handlers and a
            // bound Command run.
            MethodInfo m = t.GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            try {
              m.Invoke(DialogCancelButton, new object[0]);
            } catch (Exception ex) {
              // Any exception from the invoke is handed to Debug.ExceptionAlert instead of
              // escaping the key handler.
              Debug.ExceptionAlert(ex);
            }
          }
        }
      }
    }

    public void OnDataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (DataGridCell_PreviewMouseLeftButtonDown != null)
      {
        DataGridCell_PreviewMouseLeftButtonDown(sender, e);
      }
    }

    public void OnDataGridCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (DataGridCell_MouseLeftButtonDown != null)
      {
        DataGridCell_MouseLeftButtonDown(sender, e);
      }
    }

    /// <summary>
    /// Static, so it is shared by every grid. It is true only while SetItemsSourceKeepSorting
    /// re-adds sort descriptions, which lets SelectionChanged handlers ignore the selection changes
    /// that re-sorting causes.
    /// </summary>
    public static bool SkipSelectionChangedDuringSortDescriptionsAdd { get; set; }

    /// <summary>
    /// Assigning a new ItemsSource creates a new default view and drops sorting. This method saves
    /// the sort descriptions, CustomSort and each column's SortDirection first, swaps the source,
    /// then puts them back. For example, a grid sorted by Name ascending with column 2 showing the
    /// ascending arrow is re-sorted by Name after the swap, and column 2's arrow returns.
    /// </summary>
    public void SetItemsSourceKeepSorting(IEnumerable newItemsSource)
    {
      if (this.ItemsSource != null)
      {
        // The direct cast requires the current source's default view to be a ListCollectionView,
        // as it is for an IList source; any other view type throws here.
        ListCollectionView oldItemsSource = (ListCollectionView)CollectionViewSource.GetDefaultView(this.ItemsSource);
        if (oldItemsSource != null)
        {
          IComparer oldCustomSort = oldItemsSource.CustomSort;
          // The descriptions are copied out now because Items.SortDescriptions belongs to the view
          // that the assignment below replaces.
          SortDescriptionCollection sdc = new SortDescriptionCollection();
          if (this.Items != null && this.Items.SortDescriptions.Count > 0)
          {
            foreach (SortDescription sd in this.Items.SortDescriptions)
            {
              sdc.Add(sd);
            }
          }
          // Header arrows (SortDirection) are kept apart from the SortDescriptions, so they are
          // saved per column and restored by index below. This needs Columns to be unchanged
          // during the call.
          List<ListSortDirection?> listSortDirections = new List<ListSortDirection?>();
          foreach (DataGridColumn dgc in Columns)
            listSortDirections.Add(dgc.SortDirection);

          // A null source becomes an empty ArrayList. Its default view is a ListCollectionView, so
          // the cast above still holds on the next call.
          if (newItemsSource == null)
          {
            this.ItemsSource = new ArrayList();
          }
          else
          {
            this.ItemsSource = newItemsSource;
          }
          SkipSelectionChangedDuringSortDescriptionsAdd = true;
          // The index is read after the new source is set and written back after re-sorting. The
          // row position is kept, not the item: index 3 stays index 3 even if a different item
          // sorts into it.
          int old = this.SelectedIndex;
          if (this.Items != null)
          {
            this.Items.SortDescriptions.Clear();
            foreach (SortDescription sd in sdc)
            {
              this.Items.SortDescriptions.Add(sd);
            }
          }
          this.SelectedIndex = old;
          SkipSelectionChangedDuringSortDescriptionsAdd = false;

          // CustomSort goes on the new view, and only when either the old or current value is
          // non-null, which avoids a needless set.
          ListCollectionView newView = CollectionViewSource.GetDefaultView(this.ItemsSource) as ListCollectionView;
          if (newView != null && (newView.CustomSort != null || oldCustomSort != null))
            newView.CustomSort = oldCustomSort;

          // Restored by column position, matching the order in which listSortDirections was
          // filled.
          for (int i = 0; i < Columns.Count; i++)
            Columns[i].SortDirection = listSortDirections[i];
        }
        else
        {
          this.ItemsSource = newItemsSource;
        }
      }
      else
      {
        if (newItemsSource == null)
        {
          this.ItemsSource = new ArrayList();
        }
        else
        {
          this.ItemsSource = newItemsSource;
        }
      }
    }

    public void SetFocusToDataGridCell(int rowIndex, int colIndex)
    {
      SetFocusToDataGridCell(this, rowIndex, colIndex);
    }

    public void SetFocusToFirstRow()
    {
      SetFocusToFirstRow(this);
    }

    public void SetFocusToLastRow()
    {
      SetFocusToLastRow(this);
    }

    /// <summary>
    /// SelectedIndex is set now and again at Background priority, which runs after layout. By then
    /// the row and cell containers exist for Utilities.GetDataGridCell to find. If no cell is
    /// found, only the selection changes.
    /// </summary>
    public static void SetFocusToDataGridCell(System.Windows.Controls.DataGrid dataGrid, int rowIndex, int colIndex)
    {
      dataGrid.SelectedIndex = rowIndex;
      dataGrid.Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate(object param)
      {
        dataGrid.SelectedIndex = rowIndex;
        DataGridCell dgCell = Utilities.GetDataGridCell(dataGrid, rowIndex, colIndex);
        if (dgCell != null)
          dgCell.Focus();
        return null;
      }), DispatcherPriority.Background);
    }

    /// <summary>
    /// An empty grid is left alone; otherwise the cell at row 0, column 0 is focused.
    /// </summary>
    public static void SetFocusToFirstRow(System.Windows.Controls.DataGrid dataGrid)
    {
      if (dataGrid.Items.Count == 0)
        return;
      int colIndex = 0;
      int rowIndex = 0;
      SetFocusToDataGridCell(dataGrid, rowIndex, colIndex);
    }

    /// <summary>
    /// With 5 items, rowIndex is 4 and column 0 of that row gets focus.
    /// </summary>
    public static void SetFocusToLastRow(System.Windows.Controls.DataGrid dataGrid)
    {
      if (dataGrid.Items.Count == 0)
        return;
      int colIndex = 0;
      int rowIndex = dataGrid.Items.Count - 1;
      SetFocusToDataGridCell(dataGrid, rowIndex, colIndex);
    }


    // ソートの方向が変更された可能性
    internal void RaiseSortOrderChangedEvent()
    {

      // The handler is copied into a local before the null check, so one removed between the check
      // and the call cannot cause a null invocation.
      RoutedEventHandler eventHandler = DataGrid_SortOrderChanged;
      if (eventHandler != null)
      {
        eventHandler(this, new RoutedEventArgs());
      }
    }

    public event RoutedEventHandler DataGrid_SortOrderChanged;

    public void InitCheckListBox()
    {
      InitListBox(true);
    }

    public void InitListBox()
    {
      InitListBox(false);
    }

    /// <summary>
    /// Only the first call counts. InitListBox() followed by InitCheckListBox() stays in plain list
    /// mode. Tab-stop tracking is driven by this grid's own DataGridCell_Loaded event and by
    /// SelectionChanged.
    /// </summary>
    public void InitListBox(bool isCheckListBox)
    {
      if (isInitListBoxDone)
        return;
      isInitListBoxDone = true;
      this.isCheckListBox = isCheckListBox;
      DataGridCell_Loaded += new RoutedEventHandler(HandleListBox_DataGridCell_Loaded);

      this.SelectionChanged += new SelectionChangedEventHandler(HandleListBox_SelectionChanged);

      // Deferred to Background priority so rows are generated first. If the grid is not loaded yet
      // the step is skipped, and the cell Loaded handler assigns the tab stop once cells appear.
      this.Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate(object param)
      {
        if (this.IsLoaded)
        {
          SetSelectedIndexIsTabStop();
        }
        return null;
      }), DispatcherPriority.Background);

    }

    /// <summary>
    /// This class never wires this up; a caller attaches it to a check box's Loaded event. An empty
    /// Name works as a marker: it is set to "cb" when the handlers are attached, so a check box
    /// that loads again is not subscribed twice. A check box that already has a name gets no
    /// handlers.
    /// </summary>
    public void HandleListBox_CheckBox_Loaded(object sender, RoutedEventArgs e)
    {
      if (sender is CheckBox)
      {
        CheckBox checkBox = sender as CheckBox;
        if (checkBox.Name == null || checkBox.Name.Length == 0)
        {
          checkBox.Name = "cb";
          checkBox.KeyDown += new KeyEventHandler(HandleListBox_CheckBox_KeyDown);
          checkBox.GotFocus += new RoutedEventHandler(HandleListBox_CheckBox_GotFocus);
        }
      }
    }

    /// <summary>
    /// Moves the selection by one row. Up at index 0 and Down at the last index leave it unchanged,
    /// and the key is not marked handled.
    /// </summary>
    private void HandleListBox_CheckBox_KeyDown(object sender, KeyEventArgs e)
    {
      int newSel = -1;
      if (e.Key == Key.Up)
      {
        if (this.SelectedIndex > 0)
          newSel = this.SelectedIndex - 1;
      }
      else if (e.Key == Key.Down)
      {
        if (this.SelectedIndex < this.Items.Count - 1)
          newSel = this.SelectedIndex + 1;
      }
      if (newSel != -1)
      {
        this.SelectedIndex = newSel;
      }

    }


    /// <summary>
    /// Acts only when the sender is a DataGridCell that is not a tab stop. It then moves the tab
    /// stop to the selected row's suitable cell and focuses that cell.
    /// </summary>
    private void HandleListBox_CheckBox_GotFocus(object sender, RoutedEventArgs e)
    {
      if (sender is DataGridCell && (sender as DataGridCell).IsTabStop == false)
      {
        DataGridCell dataGridCell = SetSelectedIndexIsTabStop();
        if (dataGridCell != null)
        {
          dataGridCell.Focus();
        }
      }
    }

    private void HandleListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (this.SelectedItem == null)
        {
          return;
        }

        // UpdateLayout forces the selected row's container to be generated, if it can be, before
        // the lookup. A row still without a container, such as one virtualized out of view, only
        // loses the old tab stop.
        this.UpdateLayout();
        if ((DataGridRow)ItemContainerGenerator.ContainerFromIndex(SelectedIndex)
            == null)
        {
          if (lastSelectedRowFirstDataGridCell != null)
          {
            lastSelectedRowFirstDataGridCell.IsTabStop = false;
            lastSelectedRowFirstDataGridCell = null;
          }
          return;
        }

        DataGridCell dgc = SetSelectedIndexIsTabStop();
        bool isFocus = IsKeyboardFocusWithin; // 自分がフォーカスを持ってるかどうか

        // A pressed mouse button counts as a reason to take focus only when the pointer is over a
        // cell whose nearest DataGrid is this grid. Clicking row 3 of an unfocused grid therefore
        // moves focus to row 3's suitable cell.
        DataGridCell dgc2 = (Mouse.DirectlyOver as UIElement).FindVisualParent<DataGridCell>();
        if (dgc2 != null)
          if (dgc2.FindVisualParent<System.Windows.Controls.DataGrid>() == sender)
            if (Mouse.LeftButton == MouseButtonState.Pressed ||
              Mouse.RightButton == MouseButtonState.Pressed)
            {
              isFocus = true;
            }
        if (isFocus && dgc != null && dgc != Keyboard.FocusedElement)
        {
          dgc.Focus();
        }
      }
      catch (Exception ex)
      {
        // Exceptions are reported and swallowed, so a failure here never breaks selection.
        Debug.ExceptionAlert(ex);
      }
    }

    /// <summary>
    /// If no suitable cell is found in the selected row, it returns null and leaves the current tab
    /// stop as it is.
    /// </summary>
    private DataGridCell SetSelectedIndexIsTabStop()
    {
      DataGridCell dataGridCell = GetSuitableIsTabStopDataGridCell();

      // 選択行の先頭DataGridCellの IsTabStop = true;
      if (dataGridCell != null)
      {
        if (lastSelectedRowFirstDataGridCell != null)
        {
          lastSelectedRowFirstDataGridCell.IsTabStop = false;
        }
        dataGridCell.IsTabStop = true;
        lastSelectedRowFirstDataGridCell = dataGridCell;
      }
      return dataGridCell;
    }

    /// <summary>
    /// スクロール範囲外になってしまうことを避けられるようにプロパティキャッシュしている
    /// CheckListBox時CheckBoxのセルが対象。
    /// ListBox時ReadOnlyでない先頭のCell。
    /// </summary>
    /// <returns></returns>
    private int GetSuitableIsTabStopDataGridIndex()
    {
      // Zero columns returns 0 without caching, so the index is worked out again once columns
      // exist. The check-box search reads the selected row's existing cells, so its result depends
      // on which cells exist at the first call, and that result stays cached. For example, with
      // column 0 read-only and column 1 editable, list mode gives 1; if every column is read-only,
      // it gives 0.
      if (selectedColTemp == -1)
      {
        if (this.Columns.Count == 0)
        {
          return 0;
        }

        int checkIx = -1, readonlyIx = -1;
        for (int i = 0; i < this.Columns.Count; i++)
        {
          if (isCheckListBox && checkIx == -1)
          {
            DataGridCell dataGridCell = Utilities.GetDataGridCell(this, this.SelectedIndex, i);
            if (dataGridCell != null)
            {
              if (dataGridCell.Content is CheckBox)
              {
                checkIx = i;
              }
            }
          }
          if (readonlyIx == -1 && !Columns[i].IsReadOnly)
          {
            readonlyIx = i;
          }
        }

        // CheckListBoxの場合は、CheckListBoxが存在すればその他の選択可能セルにはフォーカスをあてない
        // isCheckListBoxがfalseの場合はReadOnlyでない先頭のセルにフォーカス
        selectedColTemp = 0;
        if (checkIx != -1)
          selectedColTemp = checkIx;
        else if (readonlyIx != -1)
          selectedColTemp = readonlyIx;
      }
      return selectedColTemp;
    }

    private DataGridCell GetSuitableIsTabStopDataGridCell()
    {
      return Utilities.GetDataGridCell(this, this.SelectedIndex, GetSuitableIsTabStopDataGridIndex());
    }

    /// <summary>
    /// A loading cell becomes the tab stop only if it belongs to the selected item's row and the
    /// suitable column; every other loaded cell is forced off the tab order. In check-list mode
    /// only the suitable column stays focusable, while list mode leaves every cell focusable.
    /// </summary>
    private void HandleListBox_DataGridCell_Loaded(object sender, RoutedEventArgs e)
    {
      if (sender is DataGridCell)
      {
        DataGridCell dataGridCell = sender as DataGridCell;
        int suitableIx = GetSuitableIsTabStopDataGridIndex();
        int i1 = GetColumnIxFromDataGridCell(dataGridCell);
        if (dataGridCell.DataContext == this.SelectedItem && // SelectedItemがdataGridCellに一致していれば
          i1 == suitableIx)
        {
          if (lastSelectedRowFirstDataGridCell != null)
          {
            lastSelectedRowFirstDataGridCell.IsTabStop = false;
          }
          dataGridCell.IsTabStop = true;
          lastSelectedRowFirstDataGridCell = dataGridCell;
        }
        else
        {
          dataGridCell.IsTabStop = false;
        }
        dataGridCell.Focusable = !isCheckListBox || i1 == suitableIx;

        // EventHandlerを設定したらnameは入っているなず。２重設定防止
        if (dataGridCell.Name.IsEmpty())
        {
          dataGridCell.Name = "dgc";
          dataGridCell.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(HandleListBox_PreviewMouseLeftButtonDown);
        }
      }
    }

    /// <summary>
    /// Compares columns by reference and returns -1 for a cell whose column is not in Columns.
    /// </summary>
    private int GetColumnIxFromDataGridCell(DataGridCell dgc)
    {
      int i = 0;
      foreach (DataGridColumn dc in this.Columns)
      {
        if (dc == dgc.Column)
        {
          return i;
        }
        i++;
      }
      return -1;
    }

    private void HandleListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DataGridCell dataGridCell = null;
      if (sender is DataGridCell)
      {
        dataGridCell = sender as DataGridCell;
      }
      // In list mode, the clicked cell becomes the tab stop, and no other step runs.
      if (!isCheckListBox)
      {
        if (dataGridCell != null)
          if (dataGridCell != lastSelectedRowFirstDataGridCell)
          {
            if (lastSelectedRowFirstDataGridCell != null)
            {
              lastSelectedRowFirstDataGridCell.IsTabStop = false;
            }
            dataGridCell.IsTabStop = true;
            lastSelectedRowFirstDataGridCell = dataGridCell;
          }
        return;
      }
      // In check-list mode, a click on a check-box cell is left to the check box.
      if (dataGridCell.Content is CheckBox) // CheckBoxの中身の場合は何もしなくていい
      {
        return;
      }
      UIElement d =
        Mouse.DirectlyOver as UIElement;
      DataGridCell dataGridCell2 = null;
      if (d is DataGridCell)
      {
        dataGridCell2 = d as DataGridCell;
      }
      else if (d is TextBlock || d is Border)
      {
        dataGridCell2 = d.FindVisualParent<DataGridCell>();
      }
      if (dataGridCell2 == null)
      {
        return;
      }

      // Focus moves only when the row under the mouse is already the selected one. Clicks on other
      // rows are handled through SelectionChanged once the selection moves.
      if (DataGridExtension.GetMouseRowItem(this)
        == this.SelectedItem)
      {
        DataGridCell suitableIsTabStopDataGridCell
          = SetSelectedIndexIsTabStop();
        if (suitableIsTabStopDataGridCell != null)
        {
          suitableIsTabStopDataGridCell.Focus();
          if (suitableIsTabStopDataGridCell.Content is CheckBox)
            (suitableIsTabStopDataGridCell.Content as CheckBox).Focus();
        }
      }
    }

    /// <summary>
    /// SingleClickEditing機構初期化。
    /// </summary>
    /// <param name="pLRecalcableHelper"></param>
    public void InitSingleClickEditing(PLRecalcableHelper
      pLRecalcableHelper)
    {
      // Each call adds another subscription, so calling it twice runs single-click handling twice
      // per click.
      this.pLRecalcableHelper = pLRecalcableHelper;
      DataGridCell_PreviewMouseLeftButtonDown +=
        DataGridCell_PreviewMouseLeftButtonDown_SCE;
    }

    private void DataGridCell_PreviewMouseLeftButtonDown_SCE
      (object sender, MouseButtonEventArgs e)
    {
      Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE
        (sender, e, this.pLRecalcableHelper);
    }

    /// <summary>
    /// スタテック関数版　SingleClickEdit系代用
    /// 
    /// ExtDataGridのDataGridCell_PreviewMouseLeftButtonDownイベントにハンドラをインストールしてここの関数を呼びさせる。
    /// 
    /// （使用例）
    ///     private void DataGridCell_PreviewMouseLeftButtonDown_SCE
    ///       (object sender, MouseButtonEventArgs e)
    ///     {
    ///       Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE
    ///         (sender, e);
    ///     }
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public static void
      Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE
      (object sender, MouseButtonEventArgs e)
    {
      Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE
        (sender, e, null);
    }

    /// <summary>
    /// DataGridのSingleClickEditing。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <param name="plRecalcableHelper"></param>
    public static void
      Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE
        (object sender, MouseButtonEventArgs e, PLRecalcableHelper
        plRecalcableHelper)
    {
      DataGridCell dgc = sender as DataGridCell;
      TraceEvent(
        "ExtDataGrid.HandleListBox_DataGridCell_PreviewMouse425LeftButtonDown",
        sender, plRecalcableHelper);
      if (dgc != null && !dgc.IsEditing && !dgc.IsReadOnly)
      {
        TraceEvent(
          "ExtDataGrid.HandleListBox_DataGridCell_PreviewMouse434LeftButtonDown",
          sender, plRecalcableHelper);

        bool processFlag = false;
        if (!dgc.IsFocused)
        {
          TraceEvent(
            "ExtDataGrid.HandleListBox_DataGridCell_PreviewMouse447LeftButtonDown",
            sender, plRecalcableHelper);
          try
          { // DataGridCellのFocus例外が来ることがある、という派手な外見の例外を下記で捕まえる。
            TraceEvent(
              "ExtDataGrid.HandleListBox_DataGridCell_PreviewMouse459LeftButtonDown",
              sender, plRecalcableHelper);
            dgc.Focus();
            TraceEvent(
              "ExtDataGrid.HandleListBox_DataGridCell_PreviewMouse462LeftButtonDown",
              sender, plRecalcableHelper);
          }
          catch (Exception ex)
          {
            ex.ToString();
            // A failed Focus ends the click here: the event is marked handled, and no selection or
            // veto check follows.
            e.Handled = true;
            return;
          }
        }
        if (dgc.Content is CheckBox)
        {
          processFlag = true;
        }

        System.Windows.Controls.DataGrid tempParentDG_ExtDataGrid =
          PLRecalcableHelper.FindVisualParent<System.Windows.Controls.DataGrid>(dgc);
        if (tempParentDG_ExtDataGrid != null)
        {
          if (tempParentDG_ExtDataGrid.SelectionUnit !=
            DataGridSelectionUnit.FullRow)
          {
            if (!dgc.IsSelected)
            {
              // In Single mode, or in Extended mode with no Shift or Ctrl held, SelectedItem is
              // reset to null before the cell is selected. With Ctrl held in Extended mode, the
              // earlier selection is kept and the cell is added to it.
              if (tempParentDG_ExtDataGrid.SelectionMode == DataGridSelectionMode.Single
                || (!Keyboard.IsKeyDown(Key.LeftShift)
                && !Keyboard.IsKeyDown(Key.RightShift)
                && !Keyboard.IsKeyDown(Key.LeftCtrl)
                && !Keyboard.IsKeyDown(Key.RightCtrl)))
                tempParentDG_ExtDataGrid.SelectedItem = null;
              dgc.IsSelected = true;
            }
          }
          else
          {
            DataGridRow dgr =
              PLRecalcableHelper.FindVisualParent<DataGridRow>(dgc);
            if (dgr != null && !dgr.IsSelected)
            {
              if (tempParentDG_ExtDataGrid.SelectionMode == DataGridSelectionMode.Single
                || (!Keyboard.IsKeyDown(Key.LeftShift)
                && !Keyboard.IsKeyDown(Key.RightShift)
                && !Keyboard.IsKeyDown(Key.LeftCtrl)
                && !Keyboard.IsKeyDown(Key.RightCtrl)))
                tempParentDG_ExtDataGrid.SelectedItem = null;

              dgr.IsSelected = true;
            }
          }
        }

        // The helper is asked only for check-box cells and only when one was given; the
        // two-argument overload passes null. If PLQueryChange_Fix returns false, the click is
        // marked handled and does not reach the check box.
        if (processFlag && plRecalcableHelper != null
          && !plRecalcableHelper.PLQueryChange_Fix(sender,
          new RoutedEventArgs()))
        {
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Because of Conditional("DEBUG"), calls to this method, including the evaluation of their
    /// arguments, are removed from non-DEBUG builds.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    static void TraceEvent(string str, object sender,
      PLRecalcableHelper plRecalcableHelper)
    {
      if (plRecalcableHelper != null)
        return;

      if (sender != null)
        str += " sender=" + sender.ToString();
    }

    /// <summary>
    /// 表示部分が広いカラムの幅調整
    /// 
    /// AdjustLastColumnWidthFillUpDataGrid
    /// SizeChanged+=HandleAutoAdjustLastColumnWidthFillUpDataGrid_SizeChanged;
    /// </summary>
    public void SetAutoAdjustLastColumnWidthFillUpDataGrid()
    {
      // Subscribes to SizeChanged; while auto-adjust is on, AdjustLastColumnWidthFillUpDataGrid
      // keeps that handler, so it runs on every size change.
      autoAdjustLastColumnWidthFillUpDataGrid = true;
      // Runs once now, so the last column fits before the first size change. Each call adds
      // another SizeChanged subscription.
      AdjustLastColumnWidthFillUpDataGrid();


      this.SizeChanged +=
        new SizeChangedEventHandler(HandleAutoAdjustLastColumnWidthFillUpDataGrid_SizeChanged);
    }

    private void
      HandleAutoAdjustLastColumnWidthFillUpDataGrid_SizeChanged(object
      sender, SizeChangedEventArgs e)
    {
      if (autoAdjustLastColumnWidthFillUpDataGrid)
        AdjustLastColumnWidthFillUpDataGrid();
    }

    /// <summary>
    /// Grows the last column to fill the space left after the other columns, a scrollbar width and
    /// 3 more pixels. It needs at least one column. For example, ActualWidth 600, other columns 200
    /// + 150 and ScrollWidth 17 give w = 230: a last column of 180 widens to 230, while one of 250
    /// is left as it is.
    /// </summary>
    public void AdjustLastColumnWidthFillUpDataGrid()
    {
      int cnt = Columns.Count;
      double totalWidth = 0;
      for (int i = 0; i < cnt - 1; i++)
      {
        totalWidth += Columns[i].ActualWidth;
      }
      //DataGridを埋めるようにラストカラムを伸ばしましょう
      DataGridColumn lastColumn = Columns[cnt - 1];
      double w = ActualWidth - totalWidth -
        SystemParameters.ScrollWidth - 3;
      if (w > lastColumn.ActualWidth)
      {
        lastColumn.Width = (DataGridLength)w;
        UpdateLayout();
      }
      // Removing a handler that was never attached does nothing, so this is harmless when
      // auto-adjust was never turned on.
      if (!autoAdjustLastColumnWidthFillUpDataGrid)
        SizeChanged -= new
          SizeChangedEventHandler(
            HandleAutoAdjustLastColumnWidthFillUpDataGrid_SizeChanged);
    }

    /// <summary>
    /// MeasureOverrideを呼び出して再計算させる。
    /// </summary>
    public void CallMeasureOverrideFix()
    {
      //MeasureOverrideを起動させると再描画が再計算される。
      Size s = new Size(9999, 9999);
      // Runs the grid's own MeasureOverride directly with a fixed 9999 by 9999 constraint, outside
      // the normal Measure call.
      this.MeasureOverride(s);
    }
  }
}
