/*
 * Handles the folder and file commands, tab switching and in-place renaming on a customer form.
 * The document tab shows a folder tree (foldersTree), where each node's Tag holds a
 * DirectoryTreeInfo, and a file grid (filesGrid). Delete and rename both refuse the document and
 * Reko directories. The contacts, notes and document tab setters first ask the container to save
 * and deselect the tab if the user cancels. A FileSystemWatcher on the customer's folder rebuilds
 * the document tab through the UI dispatcher. After a save or delete, the MotherOrgNo combo's
 * customer list is updated in place to match.
 */
using Bureau.Dialogs;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Util;
using Util.DataTypeExtension;
using Util.IO;
using Util.Object;
using WinFormsUtil.CommonDialogs;
using WPFUtil;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.IO;
using WPFUtil.Message;
using WPFUtil.WindowSupport;

namespace Bureau
{
    public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer
    {
        /// <summary>
        /// Deletes the selected folder only after an OK/Cancel prompt whose default is Cancel, then
        /// rebuilds the document tab. Directory.Delete with a single argument does not delete
        /// recursively, so a folder that still holds anything throws. That exception, like any
        /// other here, is caught and shown as an error, with the Windows message appended when it
        /// is not empty.
        /// </summary>
        private void ExecuteDeleteDirectory(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)foldersTree.SelectedItem;
            if (item != null && item.Tag is DirectoryTreeInfo)
            {
                try
                {
                    DirectoryTreeInfo curDir = item.Tag as DirectoryTreeInfo;
                    // Protected folders are skipped silently here; CanExecuteEditDirectory uses
                    // the same two checks to disable rename.
                    if (IsDocumentDirectory(curDir) || IsRekoDirectory(curDir))
                        return;
                    if (Message.Query(String.Format("Vill du ta bort mappen {0}?", curDir.FullPath), MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                    {
                        Directory.Delete(curDir.FullPath);
                        InitDocumentTab();
                    }
                }
                catch (Exception ex)
                {
                    string messageString = "Det gick inte att ta bort mappen.";

                    if (!ex.Message.IsEmpty())
                        messageString += "\n\nFelmeddelande från Windows: " + ex.Message;
                    Message.Error(messageString);
                }
            }
        }

        /// <summary>
        /// Rename is enabled only for a selected folder node that is neither the document nor the
        /// Reko directory. CustDocumentEnterRenameDirectoryMode repeats both checks.
        /// </summary>
        private void CanExecuteEditDirectory(object sender, CanExecuteRoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)foldersTree.SelectedItem;
            e.CanExecute = item != null && item.Tag is DirectoryTreeInfo && !IsDocumentDirectory(item.Tag as DirectoryTreeInfo) && !IsRekoDirectory(item.Tag as DirectoryTreeInfo);
        }

        private void ExecuteEditDirectory(object sender, ExecutedRoutedEventArgs e)
        {
            CustDocumentEnterRenameDirectoryMode();
        }

        private void CanExecuteEditFileName(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null selection fails the type test, so the command is disabled; items that
            // IsBIFFileItem accepts can never be renamed.
            e.CanExecute = filesGrid.SelectedItem is FileInfoItem && !IsBIFFileItem(filesGrid.SelectedItem as FileInfoItem);
        }

        private void ExecuteEditFilename(object sender, ExecutedRoutedEventArgs e)
        {
            CustDocumentEnterRenameFileMode();
        }

        private void CanExecuteOpenExplorer(object sender, CanExecuteRoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)foldersTree.SelectedItem;
            // Unlike delete and rename, opening in Explorer is allowed for every folder node,
            // protected ones included.
            e.CanExecute = item != null && item.Tag is DirectoryTreeInfo;
        }

        public bool IsToDoList()
        {
            return false;
        }

        /// <summary>
        /// For the note container this returns true only while the notes tab is selected.
        /// </summary>
        public bool IsNotInTabOrTabIsSelected()
        {
            return CustNotesTabItemIsSelected;
        }

        public void DeleteNote()
        {
        }

        public void NewNote(object sender, RoutedEventArgs e, bool isNewCorrNote)
        {
            // Nothing happens unless PLQueryChange_Fix returns true; with no selected customer,
            // the user is told there is no data.
            if (pLRecalcableHelper.PLQueryChange_Fix(sender, e))
            {
                if (this.plCustomer.Selected != null)
                {
                    Guid? id;
                    // The dialog returns the id of the new note through id, and the notes tab is
                    // reloaded with it, but only when the dialog result is OK.
                    if (NoteDialog.HandleNewNoteFromCustomerNotes(plCustomer.Selected.CustomerId, plCustomer.Selected, isNewCorrNote, out id) == WPFUtil.Enums.DialogResult.OK)
                        InitNotesTab(id);
                }
                else
                    this.PLInformNoDataExist();
            }
        }

        /// <summary>
        /// When there is no list or no selection the result is Guid.Empty rather than null, so
        /// callers must compare against Guid.Empty and not rely on HasValue.
        /// </summary>
        public Guid? GetSelectedCustomerId()
        {
            if (plCustomer != null && plCustomer.Selected != null)
                return plCustomer.Selected.CustomerId;
            else
                return Guid.Empty;
        }

        public Customer GetSelectedCustomer()
        {
            if (plCustomer != null)
                return plCustomer.Selected;
            else
                return null;
        }

        /// <summary>
        /// Both lists are refreshed, then the note grid is pointed again at
        /// plNote.BusinessObjectList so it shows the list as it stands after the refresh.
        /// </summary>
        public void RefreshAll()
        {
            this.plCustomer.RefreshAll();
            this.noteUC.plNote.RefreshAll();
            this.noteUC.NoteDataGrid.ItemsSource = this.noteUC.plNote.BusinessObjectList;
        }

        public void Cell_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.pLRecalcableHelper.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
        }

        /// <summary>
        /// Each tab flag setter runs its side effects only when set to true; setting it to false
        /// just records the flag. Selecting the status tab hides the save button and does not
        /// update the help context.
        /// </summary>
        public bool CustStatusTabItemIsSelected
        {
            get
            {
                return _custStatusTabItemIsSelected;
            }
            set
            {
                _custStatusTabItemIsSelected = value;

                if (value)
                {
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Collapsed);
                }
            }
        }

        public bool CustBasicInfoTabItemIsSelected
        {
            get
            {
                return _custBasicInfoTabItemIsSelected;
            }
            set
            {
                _custBasicInfoTabItemIsSelected = value;

                if (value)
                {
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Visible);
                    // Points the container's context help at the tab that just became active.
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custBasicInfoTabItem);
                }
            }
        }

        public bool CustMoreTabItemIsSelected
        {
            get
            {
                return _custMoreTabItemIsSelected;
            }
            set
            {
                _custMoreTabItemIsSelected = value;

                if (value)
                {
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Visible);
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custMoreTabItem);
                }
            }
        }

        public bool CustMissionsTabItemIsSelected
        {
            get
            {
                return _custMissionsTabItemIsSelected;
            }
            set
            {
                _custMissionsTabItemIsSelected = value;

                if (value)
                {
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Visible);
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custMissionsTabItem);
                }
            }
        }

        public bool CustStartTabItemIsSelected
        {
            get
            {
                return _custStartTabItemIsSelected;
            }
            set
            {
                _custStartTabItemIsSelected = value;

                if (value)
                {
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Visible);
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custStartTabItem);
                }
            }
        }

        public bool CustContactsTabItemIsSelected
        {
            get
            {
                return _custContactsTabItemIsSelected;
            }
            set
            {
                _custContactsTabItemIsSelected = value;

                if (value)
                {
                    //Sker denna check här och inte i SelectionChanged eller GotFocus, då det inte funkar med kontroll av Detalj-Måste-Valjas i Wizarden
                    if (this._containerMuc.QuerySave().IsCanceled)
                    {
                        // Cancelling the save prompt deselects the tab and returns before the
                        // contact list is refreshed.
                        custContactsTabItem.IsSelected = false;
                        return;
                    }

                    // The contact list is reloaded every time this tab is entered, and the form's
                    // save button is hidden while it is shown.
                    customerPersonsUC.Refresh(this, EventArgs.Empty);
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Collapsed);
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custContactsTabItem);
                }
            }
        }

        public bool CustNotesTabItemIsSelected
        {
            get
            {
                return _custNotesTabItemIsSelected;
            }

            set
            {
                _custNotesTabItemIsSelected = value;

                if (value)
                {
                    //Sker denna check här och inte i SelectionChanged eller GotFocus, då det inte funkar med kontroll av Detalj-Måste-Valjas i Wizarden
                    if (this._containerMuc.QuerySave().IsCanceled)
                    {
                        // Same guard as the contacts tab: a cancelled save prompt leaves the notes
                        // tab unselected and unloaded.
                        custNotesTabItem.IsSelected = false;
                        return;
                    }

                    InitNotesTab();
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custNotesTabItem);
                }
            }
        }

        public bool CustSMSTabItemIsSelected
        {
            get
            {
                return _custSMSTabItemIsSelected;
            }
            set
            {
                _custSMSTabItemIsSelected = value;

                if (value)
                {
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Collapsed);
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custSMSTabItem);
                }
            }
        }

        public bool CustEmailTabItemIsSelected
        {
            get
            {
                return _custEmailTabItemIsSelected;
            }
            set
            {
                _custEmailTabItemIsSelected = value;

                if (value)
                {
                    btnSave.SetValue(Grid.VisibilityProperty, Visibility.Collapsed);
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custEmailTabItem);
                }
            }
        }

        public bool CustDocumentTabItemIsSelected
        {
            get
            {
                return _custDocumentTabItemIsSelected;
            }
            set
            {
                _custDocumentTabItemIsSelected = value;

                if (value)
                {
                    //Sker denna check här och inte i SelectionChanged eller GotFocus, då det inte funkar med kontroll av Detalj-Måste-Valjas i Wizarden
                    if (this._containerMuc.QuerySave().IsCanceled)
                    {
                        custDocumentTabItem.IsSelected = false;
                        return;
                    }
                    // Raising is turned off while Path changes and turned back on afterwards. That
                    // way the watcher stops reporting the previous folder and starts on the
                    // selected customer's directory, derived from CustomerNo. This needs
                    // plCustomer.Selected to be non-null.
                    fileSystemWatcher.EnableRaisingEvents = false;
                    fileSystemWatcher.Path = App.CurrentSession.DataDirectoryInfo.GetCustomerDirectory(this.plCustomer.Selected.CustomerNo);

                    fileSystemWatcher.EnableRaisingEvents = true;

                    InitDocumentTab();
                    HelpSupport.HelpSupport_TabItemIsSelected(_containerMuc, this.custDocumentTabItem);
                }
            }
        }

        /// <summary>
        /// FileSystemWatcher raises its events off the UI thread, so the rebuild is queued on the
        /// dispatcher at Background priority. Creates and deletes are ignored while
        /// duringCreateFolderMarker is set.
        /// </summary>
        private void HandleFileSystemWatcher_CreatedDeleted(object sender, FileSystemEventArgs e)
        {
            if (!duringCreateFolderMarker)
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(state => InitDocumentTab()), null);
        }

        /// <summary>
        /// Unlike create and delete, a rename always queues a rebuild, whatever
        /// duringCreateFolderMarker says.
        /// </summary>
        private void HandleFileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(state => InitDocumentTab()), null);
        }

        private void CustDocumentTabItem_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            object oldFocus = e.OldFocus;
        }

        /// <summary>
        /// A right-click first selects the folder under the pointer, so commands that read
        /// foldersTree.SelectedItem act on the node that was clicked and not on the previous
        /// selection.
        /// </summary>
        private void FoldersTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = e.Source as TreeViewItem;
            if (treeViewItem != null && treeViewItem.Tag is DirectoryTreeInfo)
            {
                DirectoryTreeInfo curDir = treeViewItem.Tag as DirectoryTreeInfo;
                SetSelectedItem(foldersTree.Items, curDir.FullPath);
            }
        }

        /// <summary>
        /// Switches the node into edit mode. UpdateLayout forces the edit template to be built so
        /// FindVisualChild can find the TextBox named txtBox. If that box is not found, edit mode
        /// is undone. Otherwise key and focus-loss handlers are attached, all the text is selected
        /// and the name is capped at 240 characters.
        /// </summary>
        private void CustDocumentEnterRenameDirectoryMode()
        {
            TreeViewItem item = (TreeViewItem)foldersTree.SelectedItem;
            if (item != null && item is CustomTreeViewItemX && item.Tag is DirectoryTreeInfo)
            {
                DirectoryTreeInfo currentDirInfo = item.Tag as DirectoryTreeInfo;

                if (IsDocumentDirectory(currentDirInfo) || IsRekoDirectory(currentDirInfo))
                    return;

                CustomTreeViewItemX treeViewItem = item as CustomTreeViewItemX;
                treeViewItem.IsInEditMode = true;
                item.UpdateLayout();

                TextBox treeViewItemTextBox = ControlSupport.FindVisualChild<TextBox>(item, "txtBox");
                if (treeViewItemTextBox == null)
                {
                    treeViewItem.IsInEditMode = false;
                    return;
                }
                treeViewItemTextBox.KeyDown += this.CustDocumentTreeViewItemTextBox_KeyDown;
                treeViewItemTextBox.PreviewLostKeyboardFocus += this.CustDocumentTreeViewItemTextBox_PreviewLostKeyboardFocus;

                treeViewItemTextBox.Focus();
                treeViewItemTextBox.SelectionStart = 0;
                treeViewItemTextBox.SelectionLength = treeViewItemTextBox.Text.Length;
                treeViewItemTextBox.MaxLength = 240;
            }
        }

        /// <summary>
        /// Escape leaves edit mode without touching the header or the path; Enter goes through
        /// CommitRenamedDirectory.
        /// </summary>
        private void CustDocumentTreeViewItemTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (foldersTree.SelectedItem is CustomTreeViewItemX)
            {
                CustomTreeViewItemX treeViewItem = foldersTree.SelectedItem as CustomTreeViewItemX;

                if (e.Key == Key.Escape)
                {
                    treeViewItem.IsInEditMode = false;
                }
                else if (e.Key == Key.Enter)
                {
                    CommitRenamedDirectory();
                }
            }
        }

        /// <summary>
        /// Avslutar namnbyte
        /// </summary>
        /// <returns>false om avslut misslyckades (namn på nya mappen har ogiltigt format)</returns>
        private bool CommitRenamedDirectory()
        {
            // The new path is the old FullPath with its last backslash segment replaced by the
            // typed text. For example, C:\Data\123\Avtal with the text Kontrakt splits into four
            // parts; the first three are joined and \Kontrakt is appended. An unchanged path skips
            // the disk call but still ends edit mode.
            if (foldersTree.SelectedItem is CustomTreeViewItemX)
            {
                CustomTreeViewItemX treeViewItem = foldersTree.SelectedItem as CustomTreeViewItemX;

                DirectoryTreeInfo dirInfo = treeViewItem.Tag as DirectoryTreeInfo;
                TextBox treeViewItemTextBox = ControlSupport.FindVisualChild<TextBox>(treeViewItem, "txtBox");

                string newFullPath = treeViewItemTextBox.Text;
                string[] path = dirInfo.FullPath.Split('\\');
                newFullPath = String.Join("\\", path, 0, path.Count() - 1) + "\\" + newFullPath;

                if (!dirInfo.FullPath.Equals(newFullPath))
                {
                    bool ok = DirectoryUtil.RenameDirectory(dirInfo.FullPath, newFullPath);
                    if (!ok)
                    {
                        // On failure edit mode ends, the CurrentFolder label is set from
                        // newFullPath, and false is returned so the focus-loss handler can hold
                        // focus.
                        Message.Error("Det gick inte att byta namn på mappen.");
                        treeViewItem.IsInEditMode = false;
                        CurrentFolder.Content = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(this.plCustomer.Selected.CustomerNo, newFullPath);
                        return false;
                    }
                }
                // After a successful or skipped rename the node's header, the stored FullPath and
                // the CurrentFolder label are all brought up to date. GetCustomerDocumentShowPart
                // builds the label text from the customer number and the path.
                treeViewItem.Header = treeViewItemTextBox.Text;

                (treeViewItem.Tag as DirectoryTreeInfo).FullPath = newFullPath;
                treeViewItem.IsInEditMode = false;

                CurrentFolder.Content = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(this.plCustomer.Selected.CustomerNo, newFullPath);
            }
            return true;
        }

        private void CustDocumentTreeViewItemTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus loss commits only while the node is still in edit mode, so after Escape or
            // Enter no second commit runs. Setting Handled on a failed commit cancels the focus
            // change.
            if (foldersTree.SelectedItem is CustomTreeViewItemX && (foldersTree.SelectedItem as CustomTreeViewItemX).IsInEditMode)
                if (!CommitRenamedDirectory())
                    e.Handled = true;
        }
        /// <summary>
        /// Starts editing the current cell of the selected file row; EditFileName_Loaded runs once
        /// the editing TextBox is loaded.
        /// </summary>
        private void CustDocumentEnterRenameFileMode()
        {
            if (filesGrid.SelectedItem is FileInfoItem)
            {
                filesGrid.BeginEdit();
            }
        }

        /// <summary>
        /// Hooks the grid's mouse-down so a click outside the box ends the rename, sets
        /// IsInEditFileNameMode, and selects the whole name.
        /// </summary>
        private void EditFileName_Loaded(object sender, RoutedEventArgs e)
        {
            filesGrid.PreviewMouseLeftButtonDown += filesGrid_PreviewMouseLeftButtonDownRename;

            IsInEditFileNameMode = true;
            TextBox textBoxT = sender as TextBox;
            textBoxT.Focus();
            textBoxT.SelectionStart = 0;
            textBoxT.SelectionLength = textBoxT.Text.Length;
        }

        private void filesGrid_PreviewMouseLeftButtonDownRename(object sender, MouseButtonEventArgs e)
        {
            // TextBoxView is the internal WPF type that draws a TextBox's text, so it can only be
            // matched by its type name. A click inside the box keeps editing; any other click ends
            // the rename.
            if (!Mouse.DirectlyOver.GetType().ToString().Equals("System.Windows.Controls.TextBoxView"))
            {
                EndRenameFileName();
            }
        }

        /// <summary>
        /// The focused element, the row index and the selected item are captured before
        /// InitDocumentTab rebuilds the grid. refocus is true only when the focused TextBox still
        /// holds the item's unchanged base name.
        /// </summary>
        private void EndRenameFileName()
        {
            var isBoxText = Keyboard.FocusedElement;
            var rowIndex = filesGrid.SelectedIndex;
            object selectedFile = filesGrid.SelectedItem;
            bool refocus = false;

            if (isBoxText is TextBox && selectedFile is FileInfoItem && (isBoxText as TextBox).Text.Equals((selectedFile as FileInfoItem).FileNameWithoutExtension))
            {
                refocus = true;
            }

            // The mouse hook is removed each time, and the grid edit is cancelled only while
            // IsInEditFileNameMode is set, which keeps the cancel from repeating.
            filesGrid.PreviewMouseLeftButtonDown -= filesGrid_PreviewMouseLeftButtonDownRename;
            if (IsInEditFileNameMode)
            {
                filesGrid.CancelEdit();
                this.IsInEditFileNameMode = false;
            }
            // After the rebuild the old row is reselected by index. Errors while reselecting are
            // swallowed, and a scroll failure raises a one-time debug alert.
            InitDocumentTab();
            try
            {
                filesGrid.SelectedIndex = rowIndex;
                if (refocus)
                {
                    filesGrid.SetFocusToDataGridCell(rowIndex, 0);
                }

                try
                {
                    filesGrid.ScrollIntoViewSelected();

                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlertOnce(ex);
                }



            }
            catch
            {
            }
        }

        private void EditFileName_UnLoaded(object sender, RoutedEventArgs e)
        {


            // The editing TextBox unloads when the grid leaves edit mode, and that too ends the
            // rename.
            EndRenameFileName();
        }

        /// <summary>
        /// After the base save handling, the saved customer is copied by reflection onto the entry
        /// with the same CustomerId in the MotherOrgNo list. If there is no such entry, a new
        /// Customer copy is appended. The items source is then set again so the combo shows the
        /// change. Any exception raises a debug alert and is rethrown.
        /// </summary>
        internal override void HandleAfterSave()
        {
            base.HandleAfterSave();

            if (this.MotherOrgNo.ItemsSource != null)
            {
                try
                {
                    Guid customerId = this.plCustomer.Selected.CustomerId;
                    ListOfCustomers listOfCustomers = this.MotherOrgNo.ItemsSource as ListOfCustomers;

                    bool refreshed = false;

                    for (int i = 0; i < listOfCustomers.Count; i++)
                    {
                        if (listOfCustomers[i].CustomerId == customerId)
                        {
                            ObjectHelper.AssignViaReflection(listOfCustomers[i], this.plCustomer.Selected);
                            refreshed = true;
                            break;
                        }
                    }
                    if (!refreshed)
                    {
                        Customer customer = new Customer();
                        ObjectHelper.AssignViaReflection(customer, this.plCustomer.Selected);
                        listOfCustomers.Add(customer);
                    }

                    MotherOrgNo.SetItemsSource(listOfCustomers);
                }
                catch (Exception ex)
                {
                    Util.Diagnostics.Debug.ExceptionAlert(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Removes the first entry whose CustomerId matches the deleted id, does nothing if none
        /// matches, and sets the items source again.
        /// </summary>
        internal void HandleAfterDelete(Guid deletedRecordId)
        {
            if (this.MotherOrgNo.ItemsSource != null)
            {
                ListOfCustomers listOfCustomers = this.MotherOrgNo.ItemsSource as ListOfCustomers;
                for (int i = 0; i < listOfCustomers.Count; i++)
                {
                    if (listOfCustomers[i].CustomerId == deletedRecordId)
                    {
                        listOfCustomers.RemoveAt(i);
                        break;
                    }
                }
                this.MotherOrgNo.SetItemsSource(listOfCustomers);
            }
        }

        private void FormSucBase_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        public override bool HandleLock(bool isnew)
        {
            bool bAllLocked = base.HandleLock(isnew);

            if (bAllLocked && this.CustContactsTabItemIsSelected)
            {
                return true;
            }

            return bAllLocked;
        }

        /// <summary>
        /// After the base unlock, every lock held by MultiLock is released too.
        /// </summary>
        public override void HandleUnlock()
        {
            base.HandleUnlock();
            this.MultiLock.UnLockAllLock();
        }


        void customerMissionsUC_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (App.IsRunning)
            {
            }
        }

        public override bool IsModifying(object sender)
        {
            // The form counts as modifying only when none of the document, notes or contacts tabs
            // is selected; those are the tabs that ask to save on entry.
            return !CustDocumentTabItemIsSelected && !CustNotesTabItemIsSelected && !CustContactsTabItemIsSelected;
        }

        /// <summary>
        /// Remembers which row was selected before this press and marks the event handled so it
        /// does not bubble further.
        /// </summary>
        private void FilesDataGridCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.prevSelectedItem = filesGrid.SelectedItem;
            e.Handled = true;
        }


        private void FilesDataGridCell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // isDoubleClickPressed is cleared on every release; if it turns true before the timer
            // ticks, editing does not start.
            isDoubleClickPressed = false;

            // Only a second click on a row that was already selected arms the timer. Its interval
            // is the system double-click time plus 1 ms, for example 500 ms gives 501 ms. The
            // timer is created once and reused, and the grid is stored in a static field for the
            // static tick handler.
            if (WPFUtil.DataGrid.DataGridExtension.GetMouseRowItem(filesGrid) == this.prevSelectedItem)
            {
                currentOrLastFilesDataGrid = filesGrid;
                int doubleClickTimeMs = WinFormsUtil.CommonDialogs.SystemInformationUtil.GetMouseDoubleClickTimeMs();
                if (beginEditWaitTimer == null)
                {
                    beginEditWaitTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, doubleClickTimeMs + 1), DispatcherPriority.Background, beginEditWaitTimer_Tick, Dispatcher.CurrentDispatcher);
                }
                beginEditWaitTimer.Start();
            }
        }

        /// <summary>
        /// Stopping first makes the timer one-shot. Editing begins only if no double-click happened
        /// and neither Shift nor Ctrl is held, so clicks that extend a selection never open the
        /// editor.
        /// </summary>
        private static void beginEditWaitTimer_Tick(object sender, EventArgs e)
        {
            beginEditWaitTimer.Stop();
            if (!isDoubleClickPressed)
            {
                if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    currentOrLastFilesDataGrid.BeginEdit();
                }
            }
        }

        private void custDocumentTabItem_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Preview_MouseClick(object sender, MouseButtonEventArgs e)
        {
            // On a right-click over a non-focusable element, focus is asked to move to the next
            // element after it.
            var element = Mouse.DirectlyOver as UIElement;

            if (element != null)
            {
                if (!element.Focusable)
                {
                    if (e.RightButton.Equals(MouseButtonState.Pressed))
                    {
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }

            }
        }

        private void GroupParentCustomer_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus loss is passed to the DBFieldComboDialog's own handler; any other sender is
            // ignored.
            var sendArg = sender as DBFieldComboDialog;
            if (sendArg != null)
                sendArg.DBFieldComboDialog_LostKeyboardFocus(sender, e);
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An emptied name box is refilled with the selected file's current base name when it
            // loses focus, so an empty name never stays in the box.
            if (sender is TextBox && (sender as TextBox).Text.Equals(""))
            {
                (sender as TextBox).Text = (filesGrid.SelectedItem as FileInfoItem).FileNameWithoutExtension;
            }
        }
    }
}
