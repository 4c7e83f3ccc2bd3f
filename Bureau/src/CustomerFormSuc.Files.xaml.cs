/*
 * Runs the document tab of the customer form, which pairs a folder tree (foldersTree, whose items
 * carry DirectoryTreeInfo tags) with a grid of FileInfoItem rows (filesGrid). Most command
 * handlers take the target folder from the selected tree item and the target file from the
 * selected grid row. Each changes the file system, the clipboard, a mail message or the server,
 * and after a file system change it calls InitDocumentTab and then SetSelectedItem or
 * SetSelectedDocument to find the folder or file again. Drag and drop goes through
 * _dragDropSupport under a DBLock of type PICKUP; FilesDropInFolder sets dropDir and dropInFolder
 * so that GetDropDir returns that folder, and FilesDrop clears the flag so GetDropDir falls back
 * to the selected tree folder. CopyToClipboard writes a drop-effect byte that ExecutePasteFile
 * reads back to choose between moving and copying.
 */
using BureauInterop;
using BureauServer;
using BureauServer.BusinessObjects;
using Bureau.KlientDLL;
using Bureau.UserControls;
using Alsavan.ManagedDBLock;
using Util;
using Util.IO;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.IO;
using WPFUtil.Message;
using WPFUtil.WindowSupport;
using Bureau.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using WPFUtil.DataGrid;
using Debug = Util.Diagnostics.Debug;

namespace Bureau
{
    public partial class CustomerFormSuc : Bureau.UserControls.FormSucBase, Bureau.UserControls.INoteUserControlContainer, IDragDropSupport
    {
        #region ===================== FilesDataGrid ====================

        /// <summary>
        /// When Ctrl is held on row 0, focus moves into the first cell. If more than one row ends
        /// up selected and neither Ctrl nor Shift is held, the rows this event added are removed
        /// again, so only the rows selected before remain.
        /// </summary>
        private void filesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (filesGrid.SelectedIndex == 0)
            {
                if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    filesGrid.SetFocusToDataGridCell(0, 0);
                }
            }
            // The cast assumes the handler is attached only to a DataGrid; any other sender throws
            // InvalidCastException.
            DataGrid dataGridSelected = ((DataGrid)sender);
            if (dataGridSelected.SelectedItems.Count > 1)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    return;
                }

                // Fix multiselect current filegrid change event after double click. Maybe bug with WPF or.
                foreach (var item in e.AddedItems)
                {
                    dataGridSelected.SelectedItems.Remove(item);
                }
            }
        }

        #endregion // filesGrid (DataGrid)

        /// <summary>
        /// Walks up the visual tree starting with current itself and returns the first element of
        /// type T, or null once GetParent reaches the root without a match.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Drops are allowed only while a tree item tagged with a DirectoryTreeInfo is selected;
        /// with no selection or another kind of tag the answer is false.
        /// </summary>
        public bool CanDropFiles()
        {         
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            return (tvi != null && tvi.Tag is DirectoryTreeInfo);
        }

        /// <summary>
        /// Accepts every file list and always asks for copying rather than moving.
        /// </summary>
        public bool AcceptsFiles(string[] strfiles, out bool bCopyFiles)
        {
            bCopyFiles = true;

            return true;
        }

        /// <summary>
        /// Empty body; nothing extra happens for dropped file names here.
        /// </summary>
        public void HandleFiles(string[] fileNames)
        {
        }

        /// <summary>
        /// Accepts every mail drop and always asks for copying.
        /// </summary>
        public bool AcceptsMails(DragEventArgs args, out bool bCopyMails)
        {
            bCopyMails = true;
            return true;
        }

        /// <summary>
        /// Empty body; no Outlook item is handled here.
        /// </summary>
        public void HandleOutlookMsg(Object mailItem)
        {

        }

        /// <summary>
        /// Empty body; no step runs after a drop.
        /// </summary>
        public void AfterFilesDrop()
        {
        }

        /// <summary>
        /// The folder chosen by FilesDropInFolder takes priority; otherwise the selected tree
        /// folder is used, and an empty string comes back when neither exists.
        /// </summary>
        public String GetDropDir()
        {
            if (dropInFolder)
            {
                return dropDir;
            }

            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            if (tvi != null && tvi.Tag is DirectoryTreeInfo)
            {
                return (tvi.Tag as DirectoryTreeInfo).FullPath;
            }

            return string.Empty;
        }

        /// <summary>
        /// Ignores drag-over while any modal dialog is open; otherwise _dragDropSupport decides the
        /// drag feedback.
        /// </summary>
        private void FilesDragOver(object sender, DragEventArgs args)
        {
            // denna g com over nr en modal dialog g uppt!            
            if (WindowSupport.ModalDialogIsOpen())
                return;

            _dragDropSupport.FilesDragOver(args);
        }

        /// <summary>
        /// Clears dropInFolder first, so GetDropDir returns the selected tree folder and not a
        /// folder left over from an earlier drop on a tree item.
        /// </summary>
        private void FilesDrop(object sender, DragEventArgs args)
        {
            dropInFolder = false;

            if (WindowSupport.ModalDialogIsOpen())
                return;

            // The drop runs only if AddWait acquires the PICKUP lock under a fresh Guid and the
            // "Registret" key; if it returns false, the drop is dropped silently.
            DBLock dbLock = new DBLock(LockType.PICKUP);
            if (dbLock.AddWait(Guid.NewGuid(), "Registret"))
            {
                try
                {
                    _dragDropSupport.FilesDrop(args);
                }
                finally
                {
                    // Release sits in finally so the lock is freed even when the drop throws.
                    dbLock.Release();
                }
            }
        }

        /// <summary>
        /// Records the tree item under the pointer as the drop target before the modal check, so
        /// dropInFolder stays set until the next FilesDrop clears it, even if this drop is skipped.
        /// </summary>
        private void FilesDropInFolder(object sender, DragEventArgs args)
        {
            CustomTreeViewItemX customerViewItem = sender as CustomTreeViewItemX;
            if (customerViewItem != null && customerViewItem.Tag is DirectoryTreeInfo)
            {
                DirectoryTreeInfo directoryTree = customerViewItem.Tag as DirectoryTreeInfo;
                dropDir = directoryTree.FullPath;
                dropInFolder = true;
            }

            if (WindowSupport.ModalDialogIsOpen())
                return;

            DBLock dbLock = new DBLock(LockType.PICKUP);
            if (dbLock.AddWait(Guid.NewGuid(), "Registret"))
            {
                try
                {
                    _dragDropSupport.FilesDrop(args);
                }
                finally
                {
                    dbLock.Release();
                    // Marking the event handled only after a lock was obtained stops later
                    // handlers without handledEventsToo, such as the outer drop handler, from
                    // processing the same drop a second time.
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Return opens the selected files outside name editing; while a file name is being edited
        /// it commits the row edit instead. Both paths set Handled, so the DataGrid's own Enter
        /// handling, which moves to the next row, does not run.
        /// </summary>
        private void FilesGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return) && !IsInEditFileNameMode)
            {
                if (!IsInEditFileNameMode)
                {
                    OpenSelectedFiles();
                    e.Handled = true;
                } 
            }
            else if (e.Key.Equals(Key.Return))
            {
                if (IsInEditFileNameMode)
                {
                    filesGrid.CommitEdit(DataGridEditingUnit.Row, true);                   
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Runs only when focus arrives from outside a cell and not by a left mouse click. It then
        /// selects row 0 if nothing is selected and the grid has rows, and puts keyboard focus on
        /// the current row so arrow keys work at once.
        /// </summary>
        private void filesGrid_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(e.OldFocus is DataGridCell))
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    if (filesGrid.SelectedIndex == -1 && filesGrid.Items.Count > 0)
                    {
                        filesGrid.SelectedIndex = 0;
                    }

                    FocusSupport.SetFocusToDataGridCurrentRow(filesGrid);
                }
            }

        }

        private void OpenSelectedFile_Click(object sender, RoutedEventArgs e)
        {
            OpenSelectedFiles();
        }

        private void ExecuteOpenDocument(object sender, ExecutedRoutedEventArgs e)
        {
            OpenSelectedFiles();
        }

        private void CanExecuteOpenDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever at least one grid row is selected.
            e.CanExecute = filesGrid.SelectedItems.Count > 0 ? true : false;
        }

        /// <summary>
        /// Builds a MAPI mail with the selected files as attachments and shows it; any exception is
        /// only reported through Debug.ExceptionAlert.
        /// </summary>
        private void ExecuteSendDocument(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                string strMail = String.Empty;
                string strName = String.Empty;

                IList<CustomerPerson> customerPersons = App.BureauServerAPI.CustomerPersons.GetCustomerPersonsFromCustomerId(plCustomer.Selected.CustomerId);
                // Later matches overwrite earlier ones, so the last contact person with a
                // non-empty email becomes the recipient; for contacts A and B that both have
                // emails, B is used. With no such person the mail has no recipient.
                foreach (CustomerPerson customerPerson in customerPersons)
                {
                    if (customerPerson.Contact == true && ((Person)customerPerson).Email.IsEmpty() == false)
                    { 
                        strName = ((Person)customerPerson).DisplayName;
                        strMail = ((Person)customerPerson).Email;
                    }
                }

                Util.Mail.MapiMailMessage msg = new Util.Mail.MapiMailMessage();
                if (strMail.IsEmpty() == false)
                {
                    msg.Recipients.Add(strMail, strName, Util.Mail.MapiMailMessage.RecipientType.To);
                }

                string sSubject = String.Empty;
                // Only FileInfoItem rows are attached, and the subject is built from their file
                // names, without folders, joined by AppendToResult with ", ".
                foreach (object obj in filesGrid.SelectedItems)
                {
                    if (obj is FileInfoItem)
                    {
                        msg.Files.Add((obj as FileInfoItem).Path);
                        sSubject = sSubject.AppendToResult(System.IO.Path.GetFileName((obj as FileInfoItem).Path), ", ");
                    }
                }
                msg.Subject = sSubject;

                msg.ShowDialog();
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }

        private void CanExecuteSendDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = filesGrid.SelectedItems.Count > 0 ? true : false;
        }

        /// <summary>
        /// The dialog either creates a plain subfolder or sets up the next reko year. In both cases
        /// the tab is rebuilt afterwards and the new path, if one was set, is selected in the
        /// rebuilt tree.
        /// </summary>
        private void ExecuteNewDirectory(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;

            if (tvi != null && tvi.Tag is DirectoryTreeInfo)
            {
                string sPath = string.Empty;
                DirectoryTreeInfo tag = tvi.Tag as DirectoryTreeInfo;

                CreateNewDirectoryDialog createNewDir = new CreateNewDirectoryDialog(tag.FullPath, this.plCustomer.Selected.CustomerNo);
                if (createNewDir.ShowDialog(this).Equals(DialogResult.OK))
                {
                    if (createNewDir.CreateDirType == CreateNewDirectoryDialog.CreateDirEnum.CreateDir)
                    {
                        DirectoryInfo dirInfo = null;
                        // The new folder path is the selected folder's full path and the entered
                        // name joined with a backslash by AppendToResult.
                        sPath = tag.FullPath.AppendToResult(createNewDir.newDirectoryName, "\\");
                        try
                        {
                            dirInfo = Directory.CreateDirectory(sPath);
                        }
                        catch (Exception ex)
                        {
                            Debug.ExceptionAlert(ex);
                        }
                        // An error is shown when creation threw (dirInfo is still null) or the
                        // folder does not exist afterwards; the message uses the display part of
                        // the parent path from GetCustomerDocumentShowPart.
                        if (dirInfo == null || !dirInfo.Exists)
                        {
                            string showPart = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(this.plCustomer.Selected.CustomerNo, tag.FullPath);
                            Message.Error(string.Format("Mappen '{0}' kunde inte skapas i '{1}'.", createNewDir.newDirectoryName, showPart));

                        }
                    }
                    else
                    {
                        int nextRekoYear = 0;
                        // nextRekoYear is filled through the out parameter and is used below both
                        // for the folder path and for the customer record.
                        App.CurrentSession.DataDirectoryInfo.GetNextRekoYear(this.plCustomer.Selected.CustomerNo, out nextRekoYear);
                        if (createNewDir.CopyRekoYear)
                        {
                            // In copy mode the year map of the chosen source year is copied to
                            // nextRekoYear, and sPath becomes the localised subpath for the yearly
                            // structure of that year.
                            int nFromYear = createNewDir.GetCopyFromYear();
							var localisedResources = LocalisationInformation.ChartOfAccount.GetLocalisedResources();
							sPath = localisedResources.GetSubpathForYearlyEStructure(nextRekoYear); //Localisation_reference(Clone reko folders)
							App.CurrentSession.DataDirectoryInfo.CopyYearMap(this.plCustomer.Selected.CustomerNo, nFromYear, nextRekoYear);
                        }
                        else
                        {
							var localisedResources = LocalisationInformation.ChartOfAccount.GetLocalisedResources();
							// Without copying, the reko maps for nextRekoYear are created if
							// missing, and sPath is the selected folder combined with the
							// localised folder for the latest reko.
							var sFolder = localisedResources.GetSubpathForLatestReko(nextRekoYear); //Localisation_reference(Clone reko folders)

                            sPath = System.IO.Path.Combine(tag.FullPath, sFolder);

							App.CurrentSession.DataDirectoryInfo.CreateRekoMapsIfNotExistsWithYear(this.plCustomer.Selected, this.plCustomer.Selected.CustomerNo, nextRekoYear); //Localisation_reference(Clone reko folders)
                        }
                        // Both reko branches record nextRekoYear as the customer's latest reko
                        // year on the server.
                        this.plCustomer.ServerBLL.Customers.UpdateLatestRekoYear(this.plCustomer.Selected, nextRekoYear);

                    }
                    // The tree is rebuilt first, so the search for sPath runs over the new items.
                    this.InitDocumentTab();
                    if (!sPath.IsEmpty())
                    {
                        SetSelectedItem(foldersTree.Items, sPath);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search of the tree for an item whose DirectoryTreeInfo.FullPath equals path
        /// by ordinal string comparison. The first match is selected and ends the search with true.
        /// Paths that differ only in case or a trailing backslash do not match, and the foreach
        /// cast throws if a collection holds anything other than TreeViewItem.
        /// </summary>
        private bool SetSelectedItem(ItemCollection itemCollection, string path)
        {
            foreach (TreeViewItem tvi in itemCollection)
            {
                if (tvi != null && tvi.Tag is DirectoryTreeInfo)
                {
                    if ((tvi.Tag as DirectoryTreeInfo).FullPath.Equals(path))
                    {
                        tvi.IsSelected = true;
                        return (tvi.IsSelected);
                    }
                    else if (SetSelectedItem(tvi.Items, path)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Selects the first FileInfoItem row whose Path equals fileName exactly; with no match the
        /// current selection stays as it is.
        /// </summary>
        private void SetSelectedDocument(string fileName)
        {
            foreach (Object item in filesGrid.Items)
            {
                if (item is FileInfoItem && (item as FileInfoItem).Path.Equals(fileName))
                {
                    filesGrid.SelectedItem = item;
                    return;
                }
            }
        }

        private void CanExecuteNewDirectory(object sender, CanExecuteRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            // Enabled only while a folder item is selected in the tree.
            e.CanExecute = (tvi != null && tvi.Tag is DirectoryTreeInfo);
        }

        /// <summary>
        /// Creates a document from a template in the selected folder, provided the template
        /// directory holds at least one file that AcceptFileAsDocumentTemplate accepts.
        /// </summary>
        private void ExecuteNewDocument(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;

            if (tvi != null && tvi.Tag is DirectoryTreeInfo)
            {
                DirectoryTreeInfo tag = tvi.Tag as DirectoryTreeInfo;                   

                string templatDir = App.CurrentSession.DataDirectoryInfo.BureauDocumentTemplateDirectory;
            
                bool templates = false;
                // Any error while listing the template directory, such as a missing directory, is
                // swallowed and counts as having no templates, which leads to the error message
                // below.
                try
                {
                    string[] templatFiles = Directory.GetFiles(templatDir);
                    foreach (var templatFile in templatFiles)
                    {
                        if (CreateNewDocumentDialog.AcceptFileAsDocumentTemplate(templatFile)) //Check if file is eligible for document templates
                        {
                            templates = true;
                            break;
                        }
                    }
                }
                catch
                {

                }

                if (templates == false)
                {
                    //No file was found.
                    Message.Error(string.Format("För att lägga till mallar väljer du Arkiv - Byråunderhåll - Dokumentmallar. (Tänk på att du måste vara inloggad som byråadministratör för att kunna lägga till dokumentmallar.)", templatDir));
                    return;
                }

                CreateNewDocumentDialog createNewDoc = new CreateNewDocumentDialog(tag.FullPath, plCustomer.Selected.CustomerNo);
                DialogResult result = createNewDoc.ShowDialog(this);
                bool accepted = result.Equals(DialogResult.OK);
                bool savedAsAccepted = result.Equals(DialogResult.SavedAs);

                // Both OK and SavedAs copy the template; only OK also opens the new document
                // afterwards.
                if (accepted | savedAsAccepted)
                {
                    string path = tag.FullPath;
                    try
                    {                        
                        // File.Copy does not overwrite, so an existing target throws IOException.
                        // That goes to the general catch, which only alerts, and the File.Exists
                        // check below then decides what the user sees.
                        File.Copy(createNewDoc.templateToUse, createNewDoc.newDocumentFileName);
                    }
                    catch (FileNotFoundException notFoundEx)
                    {
                        Message.Error(string.Format("Det gick inte att kopiera malldokumentet '{0}' till '{1}'.\n\nFelkod: {2}", createNewDoc.templateToUse, createNewDoc.newDocumentFileName, notFoundEx.Message));
                        return;
                    }
                    catch (Exception ex)
                    {
                        Debug.ExceptionAlert(ex);
                    }

                    try
                    {
                        string docName = System.IO.Path.GetFileName(createNewDoc.newDocumentFileName);
                        string showPart = App.CurrentSession.DataDirectoryInfo.GetCustomerDocumentShowPart(this.plCustomer.Selected.CustomerNo, 
                            System.IO.Path.GetDirectoryName(createNewDoc.newDocumentFileName));
                        // Success is judged only by whether the target file exists after the copy
                        // attempt, which shows the error when the file is missing.
                        if (!File.Exists(createNewDoc.newDocumentFileName))
                        {
                            Message.Error(string.Format("Dokumentet '{0}' kunde inte skapas i '{1}'.", docName, showPart));
                        }
                        else
                        {

                            // The rebuild has to come before the selection calls; path was taken
                            // from the tag before the rebuild, so the folder is found again by its
                            // path, and then the new file is selected so OpenSelectedFiles opens
                            // it.
                            this.InitDocumentTab();
                            SetSelectedItem(foldersTree.Items, path);
                            SetSelectedDocument(createNewDoc.newDocumentFileName);

                            if (accepted)
                            {
                                OpenSelectedFiles();
                            }

                        }
                    }
                    catch (System.IO.PathTooLongException tooLong)
                    {
                        Message.Error(string.Format("Sökvägen eller filnamnet är för långt\n\nFelkod: {0}", tooLong.Message));
                    }
                    catch (Exception ex)
                    {
                        Debug.ExceptionAlert(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Both parameter branches set true, so the result depends only on a folder item being
        /// selected in the tree.
        /// </summary>
        private void CanExecuteNewDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            //Dir
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;

            //File
            if (e.Parameter != null && e.Parameter.Equals("InFile"))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute =  true;
                //Folder root Kund                    
            }

            e.CanExecute = e.CanExecute && (tvi != null && tvi.Tag is DirectoryTreeInfo);
        }

        /// <summary>
        /// Process.Start with a directory path lets the shell open that folder; any failure is
        /// shown as an error naming the path.
        /// </summary>
        private void ExecuteOpenExplorer(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;

            if (tvi != null && tvi.Tag is DirectoryTreeInfo)
            {
                DirectoryTreeInfo tag = tvi.Tag as DirectoryTreeInfo;
                try
                {
                    Process.Start(tag.FullPath);                      
                }
                catch
                {
                    Message.Error(string.Format("Det gick inte att öppna '{0}' i utforskaren.", tag.FullPath));
                }
            }
        }

        /// <summary>
        /// Needs the session's ServerDatabase flag and a selected grid row.
        /// </summary>
        private void CanExecuteDeleteDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            //Not allowed in client or popup customerdocuments
            e.CanExecute = App.CurrentSession.ServerDatabase && filesGrid.SelectedItem != null;

        }
        /// <summary>
        /// Identifies the protected system document: its file name must equal
        /// SessionDirUtil.RekoSysDocFileName, and its folder must pass GetValidBIFDir. A null item
        /// is never protected. Delete, cut and copy all check this.
        /// </summary>
        private bool IsBIFFileItem(FileInfoItem item)
        {
            if (item == null)
                return false;

            string sPath = Path.GetDirectoryName(item.Path);

            return (item.FileName.Equals(SessionDirUtil.RekoSysDocFileName) && GetValidBIFDir(item));
        }

        /// <summary>
        /// Splits the file's directory on backslashes. The last segment must equal
        /// SessionDirUtil.RekoSystemDoc, and the first space-separated word of the segment before
        /// it must equal SessionDirUtil.YearAct; for C:\D\A B\C that compares "A" and "C". A path
        /// with fewer than two segments throws inside the try and yields false.
        /// </summary>
        private bool GetValidBIFDir(FileInfoItem item)
        {
            string sPath = Path.GetDirectoryName(item.Path);
            string[] sPathArr = sPath.Split('\\');
            try
            {
                string year = sPathArr[sPathArr.Length - 2].Split(' ')[0];
                string latest = sPathArr[sPathArr.Length - 1];
                return (sPathArr[sPathArr.Length - 1].Equals(SessionDirUtil.RekoSystemDoc) && year.Equals(SessionDirUtil.YearAct));
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Deletes only the single SelectedItem row, after the protected-file check and a
        /// confirmation that defaults to Yes.
        /// </summary>
        private void ExecuteDeleteDocument(object sender, ExecutedRoutedEventArgs e)
        {
            FileInfoItem item = filesGrid.SelectedItem as FileInfoItem;
            if (item != null)
            {
                try
                {
                    if (IsBIFFileItem(item))
                    {
                        Message.Error("Det är inte tillåtet att ta bort samlingsplanen.\n\nFör att radera innehållet i samlingsplanen väljer du att ändra den och går in i steg 1 i guiden och väljer \"Används ej\" i fältet Bokföringsprogram.");
                        return;
                    }

                    if (Message.Query(string.Format("Vill du ta bort {0}?", item.FileName), MessageBoxButton.YesNo, MessageBoxResult.Yes).Equals(MessageBoxResult.Yes))
                    {
                        FileInfo fileInfo = new FileInfo(item.Path);
                        // A read-only file needs a second confirmation, which defaults to No; the
                        // read-only attribute is cleared before Delete, which would otherwise
                        // throw.
                        if (fileInfo.IsReadOnly)
                        {
                            if (Message.Query("Filen är skrivskyddad. Vill du trots det ta bort den?", MessageBoxButton.YesNo, MessageBoxResult.No).Equals(MessageBoxResult.No))
                                return;

                            fileInfo.IsReadOnly = false;
                        }

                        fileInfo.Delete();
                        this.InitDocumentTab();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is reported twice: through ExceptionAlert and as a user message,
                    // which gets the exception text appended when it is non-empty.
                    Debug.ExceptionAlert(ex);
                    string sMsg = "Det gick inte att ta bort filen.";
                    if (ex.Message.IsEmpty() == false)
                    {
                        sMsg = sMsg + "\n\nFelmeddelande från Windows: " + ex.Message;
                    }
                    Message.Error(sMsg);

                }
            }
        }

        /// <summary>
        /// Needs ServerDatabase and a selected CustomTreeViewItemX that represents a reko activity.
        /// </summary>
        private void CanExecuteToggleRekoActiveFlag(object sender, CanExecuteRoutedEventArgs e)
        {
            // Not allowed in client or popup customerdocuments
            e.CanExecute = App.CurrentSession.ServerDatabase && this.foldersTree.SelectedItem != null && this.foldersTree.SelectedItem is CustomTreeViewItemX && (this.foldersTree.SelectedItem as CustomTreeViewItemX).IsRekoActivity;
        }

        /// <summary>
        /// The negated flag is saved on the server first, and the local IsRekoActive is flipped
        /// only when the save reports IsOK, so the tree item and the server agree.
        /// </summary>
        private void ExecuteToggleRekoActiveFlag(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.foldersTree.SelectedItem is CustomTreeViewItemX)
            {
                CustomTreeViewItemX rekoYearItem = this.foldersTree.SelectedItem as CustomTreeViewItemX;
                // only for rekoyears
                if (rekoYearItem.IsRekoActivity)
                {
                    OpStatus opStatus = this.plCustomer.ServerBLL.CheckPoints.SaveRekoCheckPointActiveFlag(this.plCustomer.Selected.CustomerId, rekoYearItem.RekoActivityId.Value,
                                                                                                           rekoYearItem.RekoYear, !rekoYearItem.IsRekoActive);
                    if (opStatus.IsOK)
                    {
                        // update item object
                        rekoYearItem.IsRekoActive = !rekoYearItem.IsRekoActive;

                        //rekooåret ser ut som det ska men inte holllaren
                        //fejkar en treeview-ändring och därmed försöker WPF
                        //uppdatera denlayouten --> det ska denna logik trigga
                        rekoYearItem.IsExpanded = !rekoYearItem.IsExpanded;
                        rekoYearItem.UpdateLayout();
                        rekoYearItem.IsExpanded = !rekoYearItem.IsExpanded;
                        rekoYearItem.UpdateLayout();

                        TreeView fTree = this.foldersTree;
                        //holllarenträdet ska poppas.... men det gör den inte....
                        //därför en fejk-ersättare --> missa inte att sätta attributet FullyPopulatedRoutedSelectedItem="True" i xaml-koden...
                        this.foldersScrollViewer.Content = null;
                        this.foldersScrollViewer.UpdateLayout();
                        this.foldersScrollViewer.Content = fTree;
                        this.foldersScrollViewer.UpdateLayout();

                        // show icon in document tab.
                        this.InitDocumentTab();
                    }
                    else
                    {
                        Message.Error(opStatus.ErrorText);
                    }
                }
            }
        }

        #region === SbProgram ===

        // ===== Check if item is in a directory where an action enabled ========

        bool IsDocumentDirectory(DirectoryTreeInfo dtInfo)
        {
            // A null info is never a document directory; otherwise DataDirectoryInfo checks the
            // path against the current customer's number.
            if (dtInfo == null)
                return false;
            return App.CurrentSession.DataDirectoryInfo.IsCustomerDocumentDirectory(dtInfo.FullPath, this.plCustomer.Selected.CustomerNo);
        }

        /// <summary>
        /// True when the path is either the current customer's reko YearAkt directory or its reko
        /// GrundAkt directory; a null info gives false.
        /// </summary>
        bool IsRekoHeaderDirectory(DirectoryTreeInfo dtInfo)
        {
            if (dtInfo == null)
                return false;

			return App.CurrentSession.DataDirectoryInfo.IsCustomerRekoDirectoryYearAkt(dtInfo.FullPath, this.plCustomer.Selected.CustomerNo)
				|| App.CurrentSession.DataDirectoryInfo.IsCustomerRekoDirectoryGrundAkt(dtInfo.FullPath, this.plCustomer.Selected.CustomerNo);
		}

        /// <summary>
        /// A null info gives false; otherwise DataDirectoryInfo decides whether the path is a reko
        /// directory of the current customer.
        /// </summary>
        bool IsRekoDirectory(DirectoryTreeInfo dtInfo)
        {
            if (dtInfo == null)
                return false;
            return App.CurrentSession.DataDirectoryInfo.IsCustomerRekoDirectory(dtInfo.FullPath, this.plCustomer.Selected.CustomerNo);
        }

        /// <summary>
        /// Pastes clipboard content into the selected tree folder; nothing happens unless the
        /// clipboard holds the FileDrop format.
        /// </summary>
        private void ExecutePasteFile(object sender, ExecutedRoutedEventArgs e)
        {
            IDataObject iData = Clipboard.GetDataObject();

            // Does the data object support File format?
            if (!iData.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            foreach (var dpFormat in iData.GetFormats())
            {
                if (iData.GetDataPresent(dpFormat))
                {
                    // When the clipboard also carries "Object Descriptor", each item in the active
                    // Outlook explorer selection is saved into the selected folder, and the file
                    // list is not processed. Outlook selections are 1-based, hence the loop
                    // bounds.
                    if (dpFormat.Equals("Object Descriptor"))
                    {
                        Microsoft.Office.Interop.Outlook.Application applicationClass = new Microsoft.Office.Interop.Outlook.ApplicationClass();
                        for (int i = 1; i <= applicationClass.ActiveExplorer().Selection.Count; i++)
                        {
                            DirectoryTreeInfo tag = (foldersTree.SelectedItem as TreeViewItem).Tag as DirectoryTreeInfo; // Destination Folder
                            object oFile = applicationClass.ActiveExplorer().Selection[i]; // Source Outlook MsgFile
                            _dragDropSupport.SaveOutlookItemToFile(tag.FullPath, oFile);
                        }
                        return;
                    }
                }
            }

            String[] fileList = (String[])iData.GetData(DataFormats.FileDrop);     // The actual data in the File Drop format
            // The Preferred DropEffect stream's first byte selects the action: 2 moves, 5 copies;
            // any other value leaves the clipboard untouched and pastes nothing. CopyToClipboard
            // writes exactly these two values.
            // Without the drop-effect format the file list is copied.
            MemoryStream dropEffectStream = iData.GetData("Preferred DropEffect", true) as MemoryStream;
            int dropEffect = dropEffectStream != null ? dropEffectStream.ReadByte() : 5;


            switch (dropEffect)
            {
                case 2:   // move
                case 5:   // copy
                    // Each entry's target is the selected folder plus the entry's own name;
                    // directories and files take different paths below.
                    bool m_bMove = dropEffect == 2;
                    foreach (String destinationfile in fileList)
                    {
                        DirectoryTreeInfo tag = (foldersTree.SelectedItem as TreeViewItem).Tag as DirectoryTreeInfo;
                        bool m_bIsFile = !System.IO.Directory.Exists(destinationfile) && System.IO.File.Exists(destinationfile);
                        string destinationFolder = Path.Combine(tag.FullPath, Path.GetFileName(destinationfile));

                        try
                        {
                            if (m_bMove)
                            {
                                if (m_bIsFile)
                                {
                                    // A cut file whose target equals its own full path is already
                                    // in this folder and is left alone; otherwise a name collision
                                    // gets a unique name from GetUniqueFileName before moving.
                                    if (!Path.Combine(tag.FullPath, Path.GetFileName(destinationfile)).Equals(Path.GetFullPath(destinationfile)))
                                    {
                                        if (File.Exists(destinationFolder))
                                        {
                                            destinationFolder = DragDropSupport.GetUniqueFileName(destinationFolder);
                                        }
                                        System.IO.File.Move(destinationfile, destinationFolder);
                                    }
                                }
                                else
                                {
                                    // Directory.Move gets no unique-name handling, so an existing
                                    // target throws IOException, which is reported by the catch
                                    // below.
                                    System.IO.Directory.Move(destinationfile, destinationFolder);
                                }

                                // Cleared after each moved entry; the file list was already read,
                                // so the remaining entries are still moved.
                                Clipboard.Clear();
                            }
                            else
                            {
                                if (m_bIsFile)
                                {
                                    // Copies never overwrite: a colliding target is renamed first
                                    // and File.Copy is called with overwrite false.
                                    if (File.Exists(destinationFolder))
                                    {
                                        destinationFolder = DragDropSupport.GetUniqueFileName(destinationFolder);
                                    }
                                    System.IO.File.Copy(destinationfile, destinationFolder, false);
                                }
                                else
                                {

                                    // Folder copies report failure through the return value of
                                    // DirectoryUtil.CopyDirectory, which is shown as an error
                                    // naming the source folder.
                                    if (!DirectoryUtil.CopyDirectory(destinationfile, destinationFolder, false))
                                    {
                                        Message.Error(string.Format("Det gick inte att klistra in mappen {0} eller någon av filerna i mappen.", destinationfile));
                                    }
                                }
                            }
                        }
                        catch (System.IO.IOException ex)
                        {
                            Message.Error("Det gick inte att klistra in filen eller mappen\n" + ex.Message);
                        }
                    }
                    break;
            }
        }

        private void CanExecutePasteFile(object sender, CanExecuteRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            // Enabled with a folder selected and either a file drop list or the "Filedrop" format
            // on the clipboard.
            e.CanExecute = (tvi != null && tvi.Tag is DirectoryTreeInfo && (System.Windows.Clipboard.ContainsFileDropList() || System.Windows.Clipboard.ContainsData("Filedrop")));
        }

        /// <summary>
        /// Copies only the single SelectedItem row. The path is built from the selected folder and
        /// the row's FileName, not from item.Path.
        /// </summary>
        private void ExecuteCopyFile(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            if (tvi != null && tvi.Tag is DirectoryTreeInfo && filesGrid.SelectedItem is FileInfoItem)
            {
                DirectoryTreeInfo tag = (DirectoryTreeInfo)tvi.Tag;
                StringCollection c = Clipboard.GetFileDropList();
                FileInfoItem selectedItem = filesGrid.SelectedItem as FileInfoItem;
                CopyToClipboard(Path.Combine(tag.FullPath, selectedItem.FileName), false);
            }
        }

        /// <summary>
        /// Puts one path on the clipboard as FileDrop, together with a 4-byte "Preferred
        /// DropEffect" stream whose first byte is 2 for cut and 5 for copy; ExecutePasteFile reads
        /// that byte back. For example, cut writes {2,0,0,0}, and a later paste moves the file.
        /// </summary>
        private void CopyToClipboard(string filepath, bool cut)
        {
            string[] file = new string[1];
            file[0] = filepath;
            if (file != null)
            {
                IDataObject dataObject = new DataObject(DataFormats.FileDrop, file);
                MemoryStream memoryStream = new MemoryStream(4);
                byte[] bytes = new byte[] { (byte)(cut ? 2 : 5), 0, 0, 0 };
                memoryStream.Write(bytes, 0, bytes.Length);
                dataObject.SetData("Preferred DropEffect", memoryStream);
                Clipboard.SetDataObject(dataObject);
            }
        }

        /// <summary>
        /// Same as ExecuteCopyFile but marks the clipboard entry as cut, so the next paste moves
        /// the file.
        /// </summary>
        private void ExecuteCutFile(object sender, ExecutedRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            if (tvi != null && tvi.Tag is DirectoryTreeInfo && filesGrid.SelectedItem is FileInfoItem)
            {
                DirectoryTreeInfo tag = (DirectoryTreeInfo)tvi.Tag;
                StringCollection c = Clipboard.GetFileDropList();
                FileInfoItem selectedItem = filesGrid.SelectedItem as FileInfoItem;
                CopyToClipboard(Path.Combine(tag.FullPath, selectedItem.FileName), true);
            }
        }

        private void CanExecuteCutFile(object sender, CanExecuteRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            // Needs a folder selected and a FileInfoItem row that is not the protected system
            // document.
            e.CanExecute = (tvi != null && tvi.Tag is DirectoryTreeInfo && filesGrid.SelectedItem != null && filesGrid.SelectedItem is FileInfoItem && !IsBIFFileItem(filesGrid.SelectedItem as FileInfoItem));
        }

        private void CanExecuteCopyFile(object sender, CanExecuteRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            // Same conditions as cutting: a folder, a FileInfoItem row, and not the protected
            // system document.
            e.CanExecute = (tvi != null && tvi.Tag is DirectoryTreeInfo && filesGrid.SelectedItem != null && filesGrid.SelectedItem is FileInfoItem && !IsBIFFileItem(filesGrid.SelectedItem as FileInfoItem));
        }

        /// <summary>
        /// Needs ServerDatabase and a selected folder that is neither a customer document directory
        /// nor a reko directory, so those fixed folders cannot be deleted.
        /// </summary>
        private void CanExecuteDeleteDirectory(object sender, CanExecuteRoutedEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)foldersTree.SelectedItem;
            e.CanExecute = App.CurrentSession.ServerDatabase && (tvi != null && tvi.Tag is DirectoryTreeInfo && !IsDocumentDirectory(tvi.Tag as DirectoryTreeInfo) && !IsRekoDirectory(tvi.Tag as DirectoryTreeInfo));
        }

        #endregion // SbProgram

    }
}
