/*
 * Manages the document template files kept in the bureau's template directory. The files are
 * listed in a read-only grid, and the user can copy in a chosen file, open one with its associated
 * program, or delete one. After each add or delete, the list is rebuilt from
 * CreateNewDocumentDialog.GetDocumentTemplates, and the previous selection is restored where
 * possible. Changes routed through PLQueryChange require the DocumentTemplate authority and, with
 * several users, an exclusive lock. That lock is released when the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BureauServer.BusinessObjects;
using BureauServer.Helpers;
using static BureauServer.ServerBLL;

using Bureau.KlientDLL;

using Util.DataTypeExtension;
using Util.Diagnostics;

using WinFormsUtil.CommonDialogs;

using WPFUtil.DataGrid;
using WPFUtil.Dialog;
using WPFUtil.Message;
using WPFUtil.Enums;
using WPFUtil.Cursor;

using Bureau.BureauUtil;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for DocumentTemplateDialog.xaml
    /// </summary>
    public partial class DocumentTemplateDialog : Dialog
    {
        public BureauServer.BusinessObjects.Bureau BureauWorkCopy
        {
            get;
            set;
        }

        public bool TimeIntegrationPossible
        {
            get;
            set;
        }

        /// <summary>
        /// Set once in the constructor. Every add, open and delete resolves file names against this
        /// directory.
        /// </summary>
        private string templateDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// A single grid column, labelled with the bureau's templates header, showing each
        /// template's File at width 400.
        /// </summary>
        private List<ListFieldEntry> DocumentListInfo = new List<ListFieldEntry>();
        /// <summary>
        /// The grid's item source. It is cleared and refilled on every refresh rather than
        /// replaced.
        /// </summary>
        private ObservableCollection<DocumentTemplate> DocumentTemplateList = new ObservableCollection<DocumentTemplate>();

        public DocumentTemplateDialog()
        {
            try
            {
                InitializeComponent();
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile) { return; }

                templateDirectory = App.CurrentSession.DataDirectoryInfo.BureauDocumentTemplateDirectory;

                // Replaces the list created by the field initializer before the one column entry
                // is added.
                DocumentListInfo = new List<ListFieldEntry>();
                DocumentListInfo.Add(new ListFieldEntry
                {
                    Hdr = "Byråns mallar",
                    Fld = "File",
                    Width = 400
                });

                // Builds the grid's columns from the entry list.
                Columns.Add(documentDataGrid, DocumentListInfo);
                documentDataGrid.IsReadOnly = true;
                documentDataGrid.CanUserAddRows = false;
                documentDataGrid.CanUserDeleteRows = true;
                documentDataGrid.SelectionMode = DataGridSelectionMode.Single;

                // The list is filled before SelectionChanged is hooked, and EnableButtons then
                // sets the initial button state, with nothing selected.
                UpdateDocumentTemplateList();
                documentDataGrid.SelectionChanged += new SelectionChangedEventHandler(documentDataGrid_SelectionChanged);
                EnableButtons();
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        private void UpdateDocumentTemplateList()
        {
            // The selection is captured first, because clearing the collection drops the grid's
            // selection.
            DocumentTemplate selectedItem = documentDataGrid.SelectedValue as DocumentTemplate;
            int selectedIx = documentDataGrid.SelectedIndex;

            DocumentTemplateList.Clear();

            string[] documentTemplates = CreateNewDocumentDialog.GetDocumentTemplates(templateDirectory);

            for (int i = 0; i < documentTemplates.Length; i++)
            {
                // The previously selected file keeps its old instance, so that SetSelectedItem can
                // find it again by reference.
                if (selectedItem != null && selectedItem.File.StrEq(documentTemplates[i]))
                {
                    DocumentTemplateList.Add(selectedItem);
                }
                else
                {
                    DocumentTemplateList.Add(new DocumentTemplate(documentTemplates[i]));
                }
            }

            // Resetting to null before reassigning forces the grid to rebind to the refilled
            // collection.
            documentDataGrid.ItemsSource = null;
            documentDataGrid.ItemsSource = DocumentTemplateList;

            SetSelectedItem(selectedItem, selectedIx, documentTemplates.Length);
        }

        private void documentDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableButtons();
        }

        /// <summary>
        /// Delete depends on the selected index and Open on the selected item. Both are off when no
        /// row is selected.
        /// </summary>
        private void EnableButtons()
        {
            buttonDelete.IsEnabled = (documentDataGrid.SelectedIndex != -1);
            buttonOpen.IsEnabled = documentDataGrid.SelectedItem != null;
        }

        private void DocumentTemplateDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // During a forced shutdown the unlock is skipped.
            if (App.IsDuringForcedShutdown) { return; }

            if (App.IsMultiUser)
            {
                // Releases the exclusive lock that LockExlusive may have taken.
                ApplicationMainWindow.KlientDLLInstance.ExclusiveUnlock();
            }
        }

        #region Command implementation

        private void newTemplateButtomButton_Click(object sender, RoutedEventArgs e)
        {
            // Every file type is offered. The accepted formats are checked after the user picks a
            // file.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Alla filer|*.*";
            fileDialog.InitialDirectory = string.Empty;

            if (fileDialog.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                // Only the file name is kept, so the copy lands directly in the template directory
                // under its original name.
                string fileName = Path.GetFileName(fileDialog.FileName);
                string targetFileName = Path.Combine(templateDirectory, fileName);

                // The format check runs first. Its message says only ordinary Word, Excel and
                // PowerPoint files are accepted, not template formats such as .dot or .dotx.
                if (!CreateNewDocumentDialog.AcceptFileAsDocumentTemplate(fileDialog.FileName))
                {
                    Message.Error("I Galbemex Byråstöd kan endast ordinarie filformat för Word, Excel och Powerpoint användas som malldokument. Mallfiler av typen .dot, .dotx m fl är ej tillåtna.");
                    return;
                }

                // An existing template is never overwritten; the user gets an error instead.
                if (File.Exists(targetFileName))
                {
                    Message.Error(string.Format("Dokumentet '{0}' finns redan.", targetFileName));
                    return;
                }

                try
                {
                    File.Copy(fileDialog.FileName, targetFileName);
                    UpdateDocumentTemplateList();
                }
                catch (FileNotFoundException fnfEx)
                {
                    Message.Error(string.Format("Det gick inte att kopiera malldokumentet '{0}' till '{1}'.\n\nFelkod: {2}", fileDialog.FileName, targetFileName, fnfEx.Message));
                }
                catch (Exception ex)
                {
                    Debug.ExceptionAlert(ex);
                }
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            string fileNameFullPath = FileNameFullPathSelected();
            if (fileNameFullPath.IsEmpty()) { return; }

            try
            {
                // Passing a file path makes the shell open it with the program associated with its
                // extension.
                System.Diagnostics.Process.Start(fileNameFullPath);
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            string fileNameFullPath = FileNameFullPathSelected();
            if (fileNameFullPath.IsEmpty()) { return; }

            try
            {
                File.Delete(fileNameFullPath);
                UpdateDocumentTemplateList();
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }

        #endregion Command implementation

        #region Private methods

        /// <summary>
        /// Returns an empty string rather than null when nothing usable is selected, so callers
        /// only need to test IsEmpty.
        /// </summary>
        private string FileNameFullPathSelected()
        {
            DocumentTemplate selectedItem = documentDataGrid.SelectedItem as DocumentTemplate;

            if (selectedItem == null ||
                selectedItem.File.IsEmpty()) { return string.Empty; }

            try
            {
                // Path.Combine can throw on invalid path characters, and the catch below turns
                // that into an empty result.
                return Path.Combine(templateDirectory, selectedItem.File);
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Restores the selection in three steps: by the same instance, then by the old index, then
        /// the last row. For example, with A, B and C and B selected at index 1, deleting B leaves
        /// A and C, and index 1 selects C. If the old index selects nothing, the last row is
        /// chosen.
        /// </summary>
        private void SetSelectedItem(DocumentTemplate selectedItem, int selectedIx, int numberOfItems)
        {
            // When nothing was selected before the refresh, nothing is selected after it.
            if (selectedItem == null) { return; }

            documentDataGrid.SelectedValue = selectedItem;

            if (documentDataGrid.SelectedValue == null)
            {
                documentDataGrid.SelectedIndex = selectedIx;
            }

            if (documentDataGrid.SelectedValue == null && numberOfItems > 0)
            {
                documentDataGrid.SelectedIndex = (numberOfItems - 1);
            }
        }

        #endregion Private methods

        #region Dialog implementation

        private void DocumentTemplateDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) { return; }

            // Runs the recalc once on load; PLRecalc here has no body.
            this.PLRecalc(sender, e);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Shows a wait cursor for as long as the dialog takes to close.
            using (new WaitCursor())
            {
                this.CloseDialog(WPFUtil.Enums.DialogResult.OK);
            }
        }

        /// <summary>
        /// Outside multi-user mode this always returns true. Otherwise it tries the lock only
        /// before the first modification and only if the lock is not already held by this client. A
        /// failed attempt shows a message and returns false.
        /// </summary>
        private bool LockExlusive()
        {
            // Vid multiuser: Ta fram exclusive lock.
            if (App.IsMultiUser)
            {
                if (!IsModified && ApplicationMainWindow.KlientDLLInstance.IsExclusiveLockedByMe() == false &&
                    ApplicationMainWindow.KlientDLLInstance.ExclusiveLock() == false)
                {
                    Message.Info("Galbemex Byråstöd används just nu av en eller flera medarbetare.\r\nFör att göra förändringen måste du vara ensam inloggad i Galbemex Byråstöd.\r\n");

                    return false;
                }
            }

            return true;
        }

        public override void PLRecalc(object sender, System.EventArgs e)
        {
        }

        private bool HasAuthorityAndLockExclusive()
        {
            if (!App.HasAuthority(AuthorityItemEnum.DocumentTemplate))
            {
                Message.Error("Behörighet saknas för att ändra inställningen. Kontakta din Byråadministratör.");
                return false;
            }

            return LockExlusive();
        }

        /// <summary>
        /// The authority check and the lock come before the base change check. The lock is tried
        /// again after the base approves, and any failure refuses the change.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!HasAuthorityAndLockExclusive())
            {
                return false;
            }

            // Kolla ev förändring
            bool rc = base.PLQueryChange(sender, e);
            if (rc && !LockExlusive())
            {
                return false;
            }

            return rc;
        }

        /// <summary>
        /// Opens an external home page through OnlineUtil.
        /// </summary>
        private void ClickUrlFARHomePage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnlineUtil.GotoUrl("www.far.se");
        }

        private void ClickUrlSRFHomePage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnlineUtil.GotoUrl("www.srfkonsult.se");
        }

        #endregion Dialog implementation

        /// <summary>
        /// A grid row that holds only the template's file name, relative to the template directory.
        /// </summary>
        private class DocumentTemplate
        {
            public DocumentTemplate(string file)
            {
                File = file;
            }

            public string File
            {
                get;
                set;
            }
        }

    }
}
