/*
 * Base for list-style sub user controls that show a PLBase's business object list in an
 * ExtDataGrid and keep the grid's selection in step with the PLBase's EntityListSelectedIndex.
 * Subclasses supply the grid by overriding ListDataGrid; on the first Loaded the base hooks its
 * context menu, row, cell and selection handlers and initialises the list box.
 * UpdateListboxHandler answers PLBase property changes by rebinding, reselecting and filtering.
 * Return or an in-grid double click raises a page action that goes to the form. The field
 * lastTabStopCell is shared by the cell-loaded, selection and focus handlers to keep one read-only
 * cell as the grid's tab stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;

using WPFUtil;
using WPFUtil.Enums;
using WPFUtil.QuerySaveResult;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.DataGrid;
using WPFUtil.WindowSupport;
using WPFUtil.MucSupport;
using Bureau.UserControls;
using System.Diagnostics.CodeAnalysis;

namespace Bureau.UserControls
{
  public class ListSucBase : SubUserControl
  {
    /// <summary>
    /// Subclasses must override this to return their grid; the base returns null, and the Loaded,
    /// selection, focus and column code all dereference it.
    /// </summary>
    public virtual ExtDataGrid ListDataGrid
    {
      get { return null; }
    }

    /// <summary>
    /// Sort order is collected from this helper when UpdateListboxHandler rebinds the list.
    /// </summary>
    internal DataGridColumnUtil columnUtil = new DataGridColumnUtil();
    /// <summary>
    /// Passed to ExtDataGrid.InitListBox on first load; it is set only through the bool
    /// constructor.
    /// </summary>
    private bool isCheckListBox = false;
    protected bool TabInsideGrid = false;

    public ListSucBase()
    {
      this.Loaded += new RoutedEventHandler(ListSucBase_Loaded);
    }

    public ListSucBase(bool isCheckListBox)
    {
      this.isCheckListBox = isCheckListBox;
      this.Loaded += new RoutedEventHandler(ListSucBase_Loaded);
    }

    /// <summary>
    /// True only when the direct parent is a visible ContentControl; any other parent type counts
    /// as hidden, so the control doesn't take focus on load.
    /// </summary>
    protected bool IsListVisible
    {
      get 
      {
        return (this.Parent != null && 
                this.Parent is ContentControl &&
                (this.Parent as ContentControl).Visibility == Visibility.Visible);
      }
    }

    /// <summary>
    /// Loaded fires again each time the control re-enters the visual tree; this flag keeps the grid
    /// handlers from being subscribed twice, which would run each handler twice per event.
    /// </summary>
    bool isLoadedCalled = false;
    private void ListSucBase_Loaded(object sender, RoutedEventArgs e)
    {
      if (!App.IsRunning)
        return;

      if (IsListVisible)
      {
        if (this is ProgramUserListSuc)
        {
          IInputElement currentFocus = System.Windows.Input.Keyboard.FocusedElement;
        }

        SetFocusToDefault();

        if (this is ProgramUserListSuc)
        {
          IInputElement currentFocus = System.Windows.Input.Keyboard.FocusedElement;
        }
      }

      if (!isLoadedCalled)
      {
        isLoadedCalled = true;
        ListDataGrid.ContextMenuOpening += new ContextMenuEventHandler(ListDataGrid_ContextMenuOpening);

        ExtDataGrid edg = this.ListDataGrid;
        if (edg != null)
        {
          edg.DataGridRow_Loaded += new RoutedEventHandler(DataGridRow_Loaded);
          edg.SelectionChanged += new SelectionChangedEventHandler(dg_SelectionChanged);
          edg.DataGridCell_Loaded += new RoutedEventHandler(DataGridCell_Loaded);
        }

        // Initialisation is skipped when the grid reports it is already done.
        if (!ListDataGrid.isInitListBoxDone)
          ListDataGrid.InitListBox(isCheckListBox);
      }
    }

    /// <summary>
    /// Ctrl+click is swallowed, so the grid never toggles multi-selection. Otherwise App.QuerySave
    /// lets the open form save or cancel first; the clicked row is selected only if not cancelled,
    /// and the click is marked handled whenever the user answered a dialog.
    /// </summary>
    protected void ListSucDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      {
        e.Handled = true;
        return;
      }

      object relevantBo = ListDataGrid.GetMouseRowItem();
      if (relevantBo != null)
      {
        QuerySaveResult qsr = App.QuerySave();
        if (!qsr.IsCanceled)
        {
          ListDataGrid.SelectedItem = relevantBo;
          FocusSupport.SetFocusToFirstTabStop(ListDataGrid);
        }

        if (qsr.UserInteractionDone)
          e.Handled = true;
      }
    }

    protected void ProgramUserListSuc_Unloaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// The base keeps no sort descriptions and its setter discards the value.
    /// </summary>
    protected virtual List<System.ComponentModel.SortDescription> SortDescriptions
    {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Handles PLBase PropertyChanged. A BusinessObjectList change rebinds the grid, reselects by
    /// EntityListSelectedIndex and applies FilterList; an EntityListSelectedIndex change only moves
    /// the selection. Out-of-range indexes clear it: with 3 items, index 3 gives SelectedItem null.
    /// </summary>
    protected void UpdateListboxHandler(object sender, PropertyChangedEventArgs e, PLBase plBase)
    {
      if (plBase == null)
        return;

      if (e.PropertyName.Equals("BusinessObjectList"))
      {
        try
        {
          if (plBase.BusinessObjectList != null)
            if (plBase.BusinessObjectList.Count > 0 &&
                plBase.EntityListSelectedIndex >= 0 &&
                plBase.EntityListSelectedIndex < plBase.BusinessObjectList.Count)
            {
              object o = plBase.BusinessObjectList.GetAt(plBase.EntityListSelectedIndex);
            }

          int cc = columnUtil.CollectSortOrder().Count;

          ListDataGrid.SetItemsSourceKeepSorting(plBase.BusinessObjectList);
          ListDataGrid.ItemsSource = plBase.BusinessObjectList;
          ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(ListDataGrid.ItemsSource);

          if (plBase.BusinessObjectList != null && plBase.EntityListSelectedIndex >= 0 && plBase.EntityListSelectedIndex < plBase.BusinessObjectList.Count)
          {
            ListDataGrid.SelectedItem = plBase.BusinessObjectList.GetAt(plBase.EntityListSelectedIndex);
          }
          else
          {
            ListDataGrid.SelectedItem = null;
          }

          if (lcv == null)
            return;

          // The filter is set after the new source is bound, because a new source gets a new
          // default view; Refresh calls FilterList once per item.
          lcv.Filter = new Predicate<object>(FilterList);
          try
          {
            lcv.Refresh();
          }
          catch (Exception ex)
          {
            Util.Diagnostics.Debug.ExceptionAlertOnce(ex);
          }
        }
        catch (Exception ex)
        {
          throw ex;
        }

        // An index left beyond the rebound list is reset, e.g. index 5 against 2 items becomes -1.
        if (plBase.EntityListSelectedIndex >= plBase.BusinessObjectList.Count)
        {
          plBase.EntityListSelectedIndex = -1;
          return;
        }
      }
      else if (e.PropertyName.Equals("EntityListSelectedIndex"))
      {
        if (plBase.EntityListSelectedIndex >= 0 && plBase.EntityListSelectedIndex < plBase.BusinessObjectList.Count)
        {
          ListDataGrid.SelectedItem = plBase.BusinessObjectList.GetAt(plBase.EntityListSelectedIndex);
        }
        else
        {
          ListDataGrid.SelectedItem = null;
        }
      }
    }

    protected virtual bool FilterList(object o)
    {
      return true;
    }

    public virtual void RefreshView()
    {
    }

    /// <summary>
    /// False only when a PLBase exists but its list is null; unlike the base version, no selected
    /// item is required.
    /// </summary>
    public override bool PLDataExist()
    {
      return GetPLBase() == null || (GetPLBase() != null && GetPLBase().BusinessObjectList != null);
    }

    internal override void Activate(ActivateMucInfo activateMucInfo)
    {
      SetFocusToDefault();
    }

    /// <summary>
    /// Only double clicks the grid classifies as InGrid open the form; the click is then consumed.
    /// </summary>
    protected void HandleDataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (ListDataGrid.GetDoubleClickSource(e) == DataGridExtension.DoubleClickSource.InGrid)
      {
        ActivateForm();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Return is never Tab, so it always reaches the inner check; it opens the form and is
    /// consumed, so the grid doesn't also move to the next row.
    /// </summary>
    protected void HandleDataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key != Key.Tab || !this.ListDataGrid.IsReadOnly)
      {
        if (e.Key == Key.Return)
        {
          ActivateForm();
          e.Handled = true;
        }
      }
    }

    private void ActivateForm()
    {
      // Bubbles SucExecuteMucActionEvent up to the hosting container with a GotoForm request.
      this.SucOnRaiseExecuteMucAction(MainContentAction.mucaActivatePage, new ChangeContentObj(ChangeContent.GotoForm));
    }

    public virtual void SortList()
    {
    }

    public override void SetFocusToDefault()
    {
      FocusSupport.SetFocusToDataGridCurrentRow(ListDataGrid);
    }

    /// <summary>
    /// Example: a grid whose columns are all read-only gives -1 from GetFirstNotReadOnlyColumnIx,
    /// which becomes 0.
    /// </summary>
    public int GetFirstNotReadOnlyColumnIxOr0()
    {
      int firstNotReadOnlyColumnIx = this.GetFirstNotReadOnlyColumnIx();
      if (firstNotReadOnlyColumnIx == -1)
      {
        firstNotReadOnlyColumnIx = 0;
      }
      return firstNotReadOnlyColumnIx;
    }

    /// <summary>
    /// Walks Columns in collection order but returns the DisplayIndex of the first editable column,
    /// or -1 when every column is read-only.
    /// </summary>
    public int GetFirstNotReadOnlyColumnIx()
    {
      int result = -1;
      foreach (DataGridColumn dgc in this.ListDataGrid.Columns)
      {
        if (!dgc.IsReadOnly)
        {
          result = dgc.DisplayIndex;
          break;
        }
      }

      return result;
    }

    protected void DataGridRow_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// The read-only cell currently acting as the grid's tab stop.
    /// </summary>
    DataGridCell lastTabStopCell;
    protected void DataGridCell_Loaded(object sender, RoutedEventArgs e)
    {
      // Edit lists keep the grid's own tab behaviour.
      if (this is EditListSucBase)
        return;

      if (sender is DataGridCell)
      {
        DataGridCell dgCell = sender as DataGridCell;
        // Editable cells are always tab stops. Among read-only cells, the first loaded one in a
        // grid with no editable column becomes the tab stop, and other cells are cleared.
        if (!dgCell.IsReadOnly)
        {
          dgCell.IsTabStop = true;
        }
        else
        {
          if (lastTabStopCell == null && GetFirstNotReadOnlyColumnIx() == -1)
          {
            dgCell.IsTabStop = true;
            lastTabStopCell = dgCell;
          }
          // Only one Cell (in whole grid) should be a tab stop
          else if (lastTabStopCell != dgCell)
          {
            dgCell.IsTabStop = false;
          }

          // Lets a read-only cell that receives focus take over the tab stop.
          dgCell.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(HandleDataGridCell_GotKeyboardFocus);
        }
      }
    }

    /// <summary>
    /// Moves the tab stop to the selected row's first editable column, or column 0, and resets the
    /// previous cell's flag to match its editability.
    /// </summary>
    private void dg_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if ((this is EditListSucBase) || (this is NoteListSuc))
        return;

      int firstNotReadOnlyColumnIx = this.GetFirstNotReadOnlyColumnIxOr0();
      int selectedIndex = this.ListDataGrid.SelectedIndex;

      if (this.ListDataGrid.CurrentItem == null || selectedIndex < 0)
        return;

      DataGridCell selectedCell = Utilities.GetDataGridCell(this.ListDataGrid, selectedIndex, firstNotReadOnlyColumnIx);

      if (selectedCell != null)
      {
        if (lastTabStopCell != null)
        {
          lastTabStopCell.IsTabStop = !lastTabStopCell.IsReadOnly;
        }

        lastTabStopCell = selectedCell;
        lastTabStopCell.IsTabStop = true;
      }

    }

    /// <summary>
    /// Acts only in fully read-only grids: the focused cell becomes the single tab stop and the
    /// previous one is released.
    /// </summary>
    protected void HandleDataGridCell_GotKeyboardFocus(object sender, RoutedEventArgs e)
    {
      if (sender is DataGridCell)
      {
        DataGridCell dgCell = sender as DataGridCell;
        if (GetFirstNotReadOnlyColumnIx() == -1)
        {
          if (lastTabStopCell != dgCell || !lastTabStopCell.IsTabStop)
          {
            if (lastTabStopCell != null && lastTabStopCell != dgCell)
            {
              lastTabStopCell.IsTabStop = !lastTabStopCell.IsReadOnly;
            }

            lastTabStopCell = dgCell;
            lastTabStopCell.IsTabStop = true;
          }
        }
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
    public virtual void MakeRecordVisible(object bo)
    {
    }

    /// <summary>
    /// Suppresses the context menu when the mouse isn't over a cell, e.g. over a header or empty
    /// space.
    /// </summary>
    void ListDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      if (ListDataGrid.GetMouseDataGridCell() == null)
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Adds one hidden entry per user field; Fld holds the marker "#UserField#" while UserFieldName
    /// carries the real name, and Amount and Number columns are right-aligned.
    /// </summary>
    protected void AddUserFieldAsListFieldEntries(List<ListFieldEntry> listFields, List<BureauServer.BusinessObjects.UserFieldDefinition> userFieldDefinitions)
    {
      int num = 0;
      foreach (BureauServer.BusinessObjects.UserFieldDefinition ufd in userFieldDefinitions)
      {
        ListFieldEntry lfe = new ListFieldEntry();
        lfe.Hdr = ufd.Name;
        lfe.Fld = "#UserField#";
        lfe.UserFieldName = ufd.Name;
        lfe.Visible = false;

        lfe.CSType = GetCSTypeForUserField(ufd.DataType);

        if (ufd.DataType == BureauServer.BusinessObjects.UserFieldDefinition.DataTypeEnum.Amount || ufd.DataType == BureauServer.BusinessObjects.UserFieldDefinition.DataTypeEnum.Number)
        {
          lfe.HeaderHorizontalAlignment = HorizontalAlignment.Right;
          lfe.HorizontalAlignment = HorizontalAlignment.Right;
        }

        listFields.Add(lfe);
        num++;
      }
    }

    /// <summary>
    /// Date, Amount and Number each get their own CSType code; every other data type falls back to
    /// 1.
    /// </summary>
    private static int GetCSTypeForUserField(BureauServer.BusinessObjects.UserFieldDefinition.DataTypeEnum dataType)
    {
      switch (dataType)
      {
        case BureauServer.BusinessObjects.UserFieldDefinition.DataTypeEnum.Date:
          return 6;
        case BureauServer.BusinessObjects.UserFieldDefinition.DataTypeEnum.Amount:
          return 10;
        case BureauServer.BusinessObjects.UserFieldDefinition.DataTypeEnum.Number:
          return 3;
        default:
          return 1;
      }
    }

    /// <summary>
    /// Scrolls alternately up and down one line three times, ending on LineDown; nothing happens if
    /// the grid has no ScrollViewer.
    /// </summary>
    public void datagrid_ScrollFix()
    {
      ScrollViewer scrollViewer = DataGridExtension.FindVisualChild<ScrollViewer>(ListDataGrid);
      if (scrollViewer != null)
      {
        scrollViewer.LineUp();
        scrollViewer.LineDown();
        scrollViewer.LineUp();
        scrollViewer.LineDown();
        scrollViewer.LineUp();
        scrollViewer.LineDown();
      }
    }
  }
}
