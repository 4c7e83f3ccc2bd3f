/*
 * Serves as the base user control for editable list screens over a data grid. The constructor
 * calls the virtual Initialize so that subclasses fill FldList and create their XAML. It then
 * builds the columns, sets the grid options and hooks the grid events, using the grid objects that
 * subclasses supply through the Get...XamlObject overrides. On Loaded the grid is bound to
 * PLEditListBase.BusinessObjectList and focused. Text and checkbox cells forward changes to
 * pLRecalcableHelper, Return moves like Tab, and each current cell change starts editing. A DBLock
 * guards edits in multi-user mode, and the count label leaves out a trailing empty new item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Bureau.UserControls;
using DbLock=Alsavan.ManagedDBLock;
using WPFUtil.DataGrid;
using WPFUtil.MucSupport;
using WPFUtil.PLRecalcableSupport;
using Util.Diagnostics;
using BureauServer.BusinessObjects;
using System.ComponentModel;
using WPFUtil.VirtualKeyboard;
using Bureau.KlientDLL;
using System.Windows.Threading;
using WPFUtil.WindowSupport;

namespace Bureau.UserControls
{
   public class EditListSucBase : ListSucBase
   {
      private PLEditListBase _plEditListBase;
      /// <summary>
      /// Created in the constructor with the subclass's lock type and used by HandleLock and
      /// HandleUnlock.
      /// </summary>
      private DBLock dbLock;
      /// <summary>
      /// Must be filled by Initialize before the constructor passes it to Columns.Add.
      /// </summary>
      protected List<ListFieldEntry> FldList;
      /// <summary>
      /// False until the first Loaded has focused the last row.
      /// </summary>
      private bool isLoadedCalled = false;
      /// <summary>
      /// Display index of the column that had focus when focus moved into a menu item; -1 means
      /// none.
      /// </summary>
      private int LastPreviewLostKeyboardFocusIx;
      /// <summary>
      /// Guards dataGrid_CurrentCellChanged against starting BeginEdit while one is running.
      /// </summary>
      private bool isDuringBeginEdit = false;

      public PLEditListBase PLEditListBase
      {
         get
         {
            return _plEditListBase;
         }
         set
         {
            _plEditListBase = value;
         }
      }

      /// <summary>
      /// Defaults to null. HandlePLBase_PropertyChanged uses the result without a null check, so a
      /// subclass that shows a count must override it.
      /// </summary>
      protected virtual Label GetNoOfLabelXamlObject()
      {
         return null;
      }

      /// <summary>
      /// The constructor sets DataContext on the result without a null check, so subclasses using
      /// that constructor must override this.
      /// </summary>
      protected virtual Grid GetSurroundingGridXamlObject()
      {
         return null;
      }

      protected virtual DataGrid GetDataGridXamlObject()
      {
         return null;
      }

      public override bool PLIsListSuc()
      {
         return false;
      }

      #region Constructor, Destructor

      public EditListSucBase()
      {
      }

      public EditListSucBase(DbLock.LockType lockType, PLEditListBase plEditListBase)
      {
         try
         {
            // Order matters: Initialize prepares the XAML and FldList, which the following lines
            // depend on.
            Initialize();
            this._plEditListBase = plEditListBase;
            dbLock = new DBLock(lockType);
            GetSurroundingGridXamlObject().DataContext = this;
            Columns.Add(ListDataGrid, FldList);
            // Users cannot add or delete rows directly; new rows come from AddEmptyNewItem.
            this.ListDataGrid.CanUserAddRows = false;
            this.ListDataGrid.CanUserDeleteRows = false;
            this.ListDataGrid.CanUserSortColumns = true;
            this.ListDataGrid.CanUserReorderColumns = false;
            this.ListDataGrid.CanUserResizeColumns = true;


            ListDataGrid.CurrentCellChanged += new EventHandler<EventArgs>(dataGrid_CurrentCellChanged);

            ListDataGrid.PreviewKeyDown += new KeyEventHandler(dataGrid_PreviewKeyDown);
            ListDataGrid.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(ListDataGrid_GotKeyboardFocus);
            ListDataGrid.GotFocus += new RoutedEventHandler(ListDataGrid_GotFocus);

            ListDataGrid.IsKeyboardFocusedChanged += new DependencyPropertyChangedEventHandler(ListDataGrid_IsKeyboardFocusedChanged);
            IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(EditListSucBase_IsKeyboardFocusWithinChanged);
         }
         catch (Exception exp)
         {
            Debug.ExceptionAlert(exp);
            throw exp;
         }
      }

      void EditListSucBase_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
      }

      void ListDataGrid_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
      }

      internal override void Activate(ActivateMucInfo activateMucInfo)
      {
         base.Activate(activateMucInfo);
      }

      private void ListDataGrid_GotFocus(object sender, RoutedEventArgs e)
      {
      }

      private void ListDataGrid_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
      }

 
      #endregion

      #region Event handlers

      protected virtual void Initialize()
      {
      }

      /// <summary>
      /// Binds the grid to the list on every load. On the first load, or with no selection, focus
      /// goes to the last row; otherwise it goes to the first column of the selected row.
      /// </summary>
      protected void EditListSucBase_Loaded(object sender, RoutedEventArgs e)
      {
         try
         {
            if (App.IsRunning == false)
            {
               return;
            }
            ListDataGrid.ItemsSource = PLEditListBase.BusinessObjectList;

            if ((isLoadedCalled == false) || (ListDataGrid.SelectedIndex == -1))
            {
               ExtDataGrid.SetFocusToLastRow(this.ListDataGrid);
               isLoadedCalled = true;
            }
            else
            {
               ExtDataGrid.SetFocusToDataGridCell(this.ListDataGrid, this.ListDataGrid.SelectedIndex, 0);
            }
            LastPreviewLostKeyboardFocusIx = -1;
            if (ListDataGrid != null)
            {
               // Event handlers are detached before being attached on every Loaded event, so
               // repeated loads keep a single handler.
               ListDataGrid.DataGridCell_PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(DataGridCell_PreviewMouseLeftButtonDown);
               ListDataGrid.DataGridCell_PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DataGridCell_PreviewMouseLeftButtonDown);
            }

            ListDataGrid.ContextMenuOpening -= new ContextMenuEventHandler(ListDataGrid_ContextMenuOpening);
            ListDataGrid.ContextMenuOpening += new ContextMenuEventHandler(ListDataGrid_ContextMenuOpening);
         }
         catch (Exception exp)
         {
            Debug.ExceptionAlert(exp);
            throw exp;
         }
      }

      void ListDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
      }

      /// <summary>
      /// Per-cell editors load repeatedly, so each handler is detached before being attached,
      /// leaving one of each.
      /// </summary>
      protected void DataGridTextBox_Loaded(object sender, RoutedEventArgs e)
      {
         if (sender is TextBox)
         {
            (sender as TextBox).TextChanged -= new TextChangedEventHandler(DataGridCellTextBox_TextChanged);
            (sender as TextBox).TextChanged += new TextChangedEventHandler(DataGridCellTextBox_TextChanged);
            (sender as TextBox).PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(DataGridCellControl_PreviewLostKeyboardFocus);
            (sender as TextBox).PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(DataGridCellControl_PreviewLostKeyboardFocus);
            (sender as TextBox).ContextMenuOpening -= new ContextMenuEventHandler(tb_ContextMenuOpening);
            (sender as TextBox).ContextMenuOpening += new ContextMenuEventHandler(tb_ContextMenuOpening);
            (sender as TextBox).ContextMenuClosing -= new ContextMenuEventHandler(tb_ContextMenuClosing);
            (sender as TextBox).ContextMenuClosing += new ContextMenuEventHandler(tb_ContextMenuClosing);
         }
      }

      void tb_ContextMenuClosing(object sender, ContextMenuEventArgs e)
      {
      }

      void tb_ContextMenuOpening(object sender, ContextMenuEventArgs e)
      {
      }

      protected void DataGridCheckBox_Loaded(object sender, RoutedEventArgs e)
      {
         if (sender is CheckBox)
         {
            (sender as CheckBox).Click -= new RoutedEventHandler(DataGridCheckBox_Click);
            (sender as CheckBox).Click += new RoutedEventHandler(DataGridCheckBox_Click);
            (sender as CheckBox).PreviewLostKeyboardFocus -= new KeyboardFocusChangedEventHandler(DataGridCellControl_PreviewLostKeyboardFocus);
            (sender as CheckBox).PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(DataGridCellControl_PreviewLostKeyboardFocus);
         }
      }

      protected void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         pLRecalcableHelper.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
      }


      /// <summary>
      /// When focus is moving into a menu item, records this control on the main window and the
      /// column's display index.
      /// </summary>
      private void DataGridCellControl_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
      {
         if (e.NewFocus is MenuItem)
         {
            (System.Windows.Application.Current.MainWindow as ApplicationMainWindow).LastGridContainterBeforeMenu = this;
            LastPreviewLostKeyboardFocusIx = ListDataGrid.CurrentCell.Column.DisplayIndex;
         }
      }

      public void RestoreFocus()
      {
         if ((LastPreviewLostKeyboardFocusIx < 0) ||
            (LastPreviewLostKeyboardFocusIx >= ListDataGrid.Columns.Count))
         {
            LastPreviewLostKeyboardFocusIx = 0;
         }
         LastPreviewLostKeyboardFocusIx = -1;
      }

      protected void DataGridCellTextBox_TextChanged(object sender, TextChangedEventArgs e)
      {
         this.pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
      }

      private void DataGridCheckBox_Click(object sender, RoutedEventArgs e)
      {
      }

      protected void DataGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
      {
      }

      /// <summary>
      /// Maps the selected grid item to its index in PLEditListBase. With no business object
      /// selected, the index becomes -1, and IsDataModified is saved and restored around that
      /// assignment so the modified flag stays as it was.
      /// </summary>
      protected void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (this.ListDataGrid.SelectedItem != null &&
            this.ListDataGrid.SelectedItem is BusinessObject)
         {
            PLEditListBase.EntityListSelectedIndex =
              PLEditListBase.GetBOIndexFromBusinessObject(ListDataGrid.SelectedItem);
         }
         else
         {
            bool isDataModified = PLEditListBase.IsDataModified;
            PLEditListBase.EntityListSelectedIndex = -1;
            PLEditListBase.IsDataModified = isDataModified;
         }
      }

      /// <summary>
      /// Return is sent on as Tab, or Shift+Tab while Shift is held, so Enter moves to the next
      /// cell; marking it handled keeps the grid's own Enter behaviour out.
      /// </summary>
      protected void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Return)
         {
            VirtualKeyboard.SendKey(Keyboard.FocusedElement, Key.Tab, ModifierKeys.None, (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)));
            e.Handled = true;
         }
      }

      /// <summary>
      /// BeginEdit is queued at background priority so it runs after the grid has finished changing
      /// the current cell. The flag keeps a nested cell change from starting a second BeginEdit
      /// during the first.
      /// </summary>
      protected void dataGrid_CurrentCellChanged(object sender, EventArgs e)
      {
         this.Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate(object param)
         {
            if (false == isDuringBeginEdit)
            {
               try
               {
                  isDuringBeginEdit = true;
                  ListDataGrid.BeginEdit();
               }
               finally
               {
                  isDuringBeginEdit = false;
               }
            }
            return null;
         }), DispatcherPriority.Background, new object[] { null });
      }

      #endregion PLEditListBase

      #region Update Listbox

      /// <summary>
      /// Updates the list and then the count label. The trailing item is found by reflection, so
      /// any business object type with an IsEmptyNewItem property is handled. For example, 5 items
      /// with a last item flagged empty shows 4; types without the property are counted in full.
      /// </summary>
      public void HandlePLBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         UpdateListboxHandler(sender, e, _plEditListBase);
         if (_plEditListBase.BusinessObjectList != null)
         {
            int Count = _plEditListBase.BusinessObjectList.Count;
            if (Count > 0)
            {
               BusinessObject bo = _plEditListBase.BusinessObjectList.GetAt(Count - 1);
               if (bo != null)
               {
                  PropertyInfo pi = bo.GetType().GetProperty("IsEmptyNewItem");
                  if (pi != null)
                  {
                     if ((bool)pi.GetValue(bo, null) == true)
                     {
                        --Count;
                     }
                  }
               }
            }
            GetNoOfLabelXamlObject().Content = Count.ToString();
         }
      }

      #endregion Update Listbox

      #region Activate / Deactivate mm
      /// <summary>
      /// Returns true when the lock is already held, or when the user is not logged in, or when
      /// AddWaitRegister obtains it. Otherwise it returns false.
      /// </summary>
      public bool HandleLock()
      {
         if (dbLock.IsLocked == true)
         {
            return true;
         }
         if (App.IsLoggedIn == false || dbLock.AddWaitRegister("Registret") == true)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Releases only in multi-user mode and only when the lock is held.
      /// </summary>
      public void HandleUnlock()
      {
         if (App.IsMultiUser == true &&
            dbLock.IsLocked == true)
         {
            dbLock.Release();
         }
      }

      /// <summary>
      /// Already modified data allows deletion without a new lock attempt; otherwise the lock must
      /// be obtained.
      /// </summary>
      internal bool CanDeleteRecord()
      {
         if (PLEditListBase.IsDataModified == true || HandleLock() == true)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Releases the lock and adds a fresh empty row; after a save error only the row is added and
      /// the lock is kept.
      /// </summary>
      internal void HandleAfterSave()
      {
         HandleUnlock();
         PLEditListBase.AddEmptyNewItem();
      }

      internal void HandleAfterSaveError()
      {
         PLEditListBase.AddEmptyNewItem();
      }

      internal void HandleAfterUndo()
      {
         HandleUnlock();
      }
      #endregion Activate / Deactivate mm

      #region Implementation of IPackage members

      public override bool PLQueryChange(object sender, RoutedEventArgs e)
      {
         if (base.PLQueryChange(sender, e) == false)
         {
            return false;
         }

         // In multi-user mode the first change to unmodified data must obtain the lock, or the
         // change is refused; once IsDataModified is true, later changes skip the lock.
         if (App.IsMultiUser == true && PLEditListBase.IsDataModified == false)
         {
            if (HandleLock() == false)
            {
               return false;
            }
         }
         return true;
      }

      public override void PLStartEditing(object sender, RoutedEventArgs e)
      {
         // Takes the before-edit snapshot of the selected item, then marks the data modified.
         PLEditListBase.CloneSelectedItem();
         PLEditListBase.IsDataModified = true;
      }

      public override void PLChange(object sender, RoutedEventArgs e)
      {
         base.PLChange(sender, e);
      }

      public override void PLRecalc(object sender, EventArgs e)
      {
      }

      public override void SetFocusToDefault()
      {
         // Moves focus to the first tab stop only when the grid has no selected row.
         if (this.GetDataGridXamlObject() != null && GetDataGridXamlObject().SelectedItem == null)
         {
            FocusSupport.SetFocusToFirstTabStopSkipTabs(this);
         }
      }

     // Query Save support

      public override bool UsesQuerySave()
      {
         return true;
      }

      public override WPFUtil.QuerySaveResult.QuerySaveResult PLQuerySave()
      {
         return base.PLQuerySave();
      }

      #endregion
   }
}
