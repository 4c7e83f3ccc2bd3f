/*
 * Provides a base screen for editing a list of business objects in place, either as a docked view
 * or as a modal pop-up. The constructor ties a list sub-control to its presentation-layer list,
 * routes both controls' actions to ExecuteCommand and enables the save button when that list
 * reports a change. Deleting a row moves it to the list's DeleteList, and saving first drops blank
 * new rows. It then validates changed rows into row-numbered messages, shows any of them in a
 * dialog, and only then asks the list to save. Derived classes supply the XAML controls by
 * overriding the Get...XamlObject methods, which return null here.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BureauServer.BusinessObjects;
using WPFUtil.CommonDialogs;
using WPFUtil.Message;
using Util.DataClasses;
using Util.Diagnostics;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.MucSupport;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.Events;
using Bureau.UserControls;
using Bureau.BureauUtil;
using System.Reflection;
using System.Text;

namespace Bureau
{
    public class EditListMucBase : ListFormMucBase
    {
        protected PLEditListBase PLEditListBase
        {
            get { return this.pLBase as PLEditListBase; }
        }

        protected SubUserControl SucList
        {
            get { return this.sucList as EditListSucBase; }
        }

        protected virtual string DeleteQuestion
        {
            get { return "Vill du ta bort posten?"; }
        }

        /// <summary>
        /// Validation messages collected by HandleSaveChanges and CheckDuplicates. ResetValidation
        /// empties the list at the start of each save.
        /// </summary>
        private List<ErrorDescription> errorDescriptions = new List<ErrorDescription>();

        public EditListMucBase()
        {
        }

        /// <summary>
        /// Initialize runs before pLBase and sucList are assigned, so overrides of it cannot use
        /// them. GetGridSucXamlObject must be overridden to return a grid, or attaching the context
        /// menu dereferences null.
        /// </summary>
        public EditListMucBase(string hotBarItemName, EditListSucBase listSuc)
        {
            this.errorDescriptions = new List<ErrorDescription>();

            try
            {
				this.Initialize();

                this._hotBarItemName = hotBarItemName;
                
                this.pLBase = listSuc.PLEditListBase;
                this.sucList = listSuc;
                
                this.MucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(ExecuteCommand);
                this.sucList.SucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(ExecuteCommand);
                // Both handlers listen to the same list: the sub-control reacts to property
                // changes, and UpdateSaveButton enables saving.
                this.pLBase.PropertyChanged += new PropertyChangedEventHandler(((EditListSucBase)this.sucList).HandlePLBase_PropertyChanged);
                this.pLBase.PropertyChanged += new PropertyChangedEventHandler(this.UpdateSaveButton);

                ContextMenu cm = new ContextMenu();
                MenuItem mi = new MenuItem();
                mi.Header = "Ta bort...";
                mi.Name = "Delete";
                mi.Click += new RoutedEventHandler(this.Delete);
                cm.Items.Add(mi);
                this.GetGridSucXamlObject().ContextMenu = cm;

                this.ShowSucContent(ChangeContent.OnlyList);
            }
            catch (System.Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        protected virtual void Initialize()
        {
        }

        #region Suc

        protected override ContentControl GetListSucXamlObject()
        {
            return null;
        }

        protected override Grid GetGridSucXamlObject()
        {
            return null;
        }

        protected virtual Button GetSaveButtonXamlObject()
        {
            return null;
        }

        protected virtual ComboBox GetActiveComboBoxXamlObject()
        {
            return null;
        }

        protected virtual Label GetHeadLineXamlObject()
        {
            return null;
        }
        protected virtual Button GetQuitBtnXamlObject()
        {
            return null;
        }
        protected virtual Button GetCancelButtonXamlObject()
        {
            return null;
        }
        /// <summary>
        /// Skips setup when the app is not running or help IDs are being generated. A modal pop-up
        /// gets a height between 400 and 500, loses its headline and quit button, and has its
        /// closing guarded by QuerySave. A docked view hides the cancel button instead.
        /// </summary>
        public void EditList_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    return;
                }

                if (this.IsModalDialog)
                {
                    this.ContainerMucPopUpWindow.MaxHeight = 500;
                    this.GetHeadLineXamlObject().Visibility = Visibility.Collapsed;
                    this.GetQuitBtnXamlObject().Visibility = Visibility.Collapsed;
                    this.ContainerMucPopUpWindow.Closing += ContainerMucPopUpWindow_Closing;
                    this.ContainerMucPopUpWindow.ShowButtonPanel(MucPopUpWindow.ButtonPanelPosition.Right);
                    this.ContainerMucPopUpWindow.WindowStyle = WindowStyle.SingleBorderWindow;

                    this.BorderThickness = new Thickness(0);
                    this.Margin = new Thickness(0);
                    this.ContainerMucPopUpWindow.MinHeight = 400;
                }
                else
                {
                    this.GetCancelButtonXamlObject().Visibility = Visibility.Collapsed;
                }

                this.ListFormMucBase_Loaded(sender, e);
                this.UpdateVisiblePosts();
            }
            catch (System.Exception errorTxt)
            {
                Debug.ExceptionAlert(errorTxt);
                throw errorTxt;
            }
        }

        /// <summary>
        /// During a forced shutdown the window closes without asking. Otherwise a cancelled
        /// QuerySave keeps it open, and in multi-user mode a permitted close releases the
        /// sub-control's lock.
        /// </summary>
        protected void ContainerMucPopUpWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (App.IsDuringForcedShutdown)
            {
                return;
            }

            if (this.QuerySave().IsCanceled)
            {
                e.Cancel = true;
            }
            else if (App.IsMultiUser && this.SucList is EditListSucBase)
            {
                (this.SucList as EditListSucBase).HandleUnlock();
            }
        }

        protected void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsModalDialog)
            {
                this.ContainerMucPopUpWindow.Close();
            }
        }

        #endregion //Suc

        #region Event Handling

        public override void HandleCustomCommandBindings(bool add)
        {
            base.HandleCustomCommandBindings(add);
        }

        /// <summary>
        /// Reloading is skipped if the user cancels QuerySave, because a reload would discard
        /// pending edits. Either way the command is marked handled.
        /// </summary>
        protected override void HandleRefreshExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!this.QuerySave().IsCanceled)
            {
                // Rows queued for deletion must be forgotten before reloading, or a later save
                // would still delete them.
                this.PLEditListBase.DeleteList.Clear();
                this.Refresh();
                this.GetSaveButtonXamlObject().IsEnabled = false;
            }

            e.Handled = true;
        }

        protected override void HandleRefreshCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Disabled for CheckListMuc senders, and whenever the selected index is not in 0..Count-1,
        /// for example -1 with no selection.
        /// </summary>
        protected override void HandleDeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = true;

            canExecute = !(sender is CheckListMuc);
            canExecute = canExecute && this.pLBase.EntityListSelectedIndex >= 0 && this.pLBase.EntityListSelectedIndex < this.pLBase.BusinessObjectList.Count;

            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Queued deletions count as changes even when no remaining row is modified.
        /// </summary>
        protected override bool HasPendingChanges()
        {
            return this.pLBase.IsDataModified || this.PLEditListBase.DeleteList.Count > 0;
        }

        protected override bool SavePendingChanges()
        {
            return this.HandleSaveChanges();
        }

        /// <summary>
        /// Empties the deletion queue and clears every row's modified flag, then lets the
        /// sub-control react before the list is refreshed.
        /// </summary>
        protected override void UndoPendingChanges()
        {
            this.PLEditListBase.DeleteList.Clear();

            foreach (BusinessObject bo in this.pLBase.BusinessObjectList)
            {
                bo.IsBusinessObjectModified = false;
            }

            this.HandleAfterUndo();
            this.PLEditListBase.RefreshAll();
        }

        public override void HandleAfterUndo()
        {
            if (this.SucList != null && this.SucList is EditListSucBase)
            {
                (this.SucList as EditListSucBase).HandleAfterUndo();
            }
        }
        #endregion //Event Handling

        #region Add/Delete

        protected void Delete(object sender, RoutedEventArgs e)
        {
            this.DeleteRecord();
        }

        /// <summary>
        /// The row is only queued for deletion, not removed from storage. Nothing is deleted until
        /// HandleSaveChanges succeeds. Marking the list modified and raising "Delete" is what
        /// enables the save button.
        /// </summary>
        protected override void DeleteRecord()
        {
            BusinessObject bo = this.PLEditListBase.SelectedBase;

            if (bo == null)
            {
                return;
            }

            bo.ToString();

            // The blank row used for entering new posts cannot be deleted.
            if (this.IsEmptyNewItem(bo))
            {
                Message.Error("Den sista, tomma raden är till för att mata in nya poster på. Den går inte att ta bort.");
                return;
            }

            if (Message.Query(this.DeleteQuestion, MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // In multi-user mode the sub-control may refuse the deletion, and then nothing
                // changes.
                if (App.IsMultiUser && !this.CanDeleteRecord())
                {
                    return;
                }

                this.PLEditListBase.DeleteSelectedItem();
                this.PLEditListBase.IsDataModified = true;
                this.UpdateSaveButton(this, new PropertyChangedEventArgs("Delete"));
            }
        }

        /// <summary>
        /// Looks up an IsEmptyNewItem property by reflection, so any business object type can opt
        /// in. Types without that property count as not empty. If the property exists, it must be a
        /// bool, or the cast throws.
        /// </summary>
        private bool IsEmptyNewItem(BusinessObject bo) // finns ingen denna typ av marker i gemensam kod
        {
            PropertyInfo pi = bo.GetType().GetProperty("IsEmptyNewItem");

            if(pi != null)
            {
                return (bool) pi.GetValue(bo, null);
            }

            return false;
        }
        #endregion //Add/Delete

        #region Support Methods for Controls etc

        /// <summary>
        /// Only ever enables the button. Disabling happens after a save, refresh or filter change.
        /// </summary>
        protected void UpdateSaveButton(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsDataModified") || e.PropertyName.Equals("Delete"))
            {
                this.GetSaveButtonXamlObject().IsEnabled = true;
            }
        }

        /// <summary>
        /// If the user cancels QuerySave, the combo box is set back to the filter in use, with
        /// All=0, Active=1 and Inactive=2. This keeps the display matching the unsaved data.
        /// Otherwise the save button is disabled and the list is refiltered and refreshed.
        /// </summary>
        protected void activeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Console.WriteLine("Selectar" + this.GetActiveComboBoxXamlObject().SelectedIndex.ToString());
            if (this.QuerySave().IsCanceled)
            {
                if (this.PLEditListBase.showItems == PLEditListBase.ShowItems.All)
                {
                    this.GetActiveComboBoxXamlObject().SelectedIndex = 0;
                }
                else if (this.PLEditListBase.showItems == PLEditListBase.ShowItems.Active)
                {
                    this.GetActiveComboBoxXamlObject().SelectedIndex = 1;
                }
                else if (this.PLEditListBase.showItems == PLEditListBase.ShowItems.Inactive)
                {
                    this.GetActiveComboBoxXamlObject().SelectedIndex = 2;
                }
                return;
            }

            this.GetSaveButtonXamlObject().IsEnabled = false;
            this.UpdateVisiblePosts();
            this.PLEditListBase.RefreshAll();
        }

        /// <summary>
        /// Maps the combo box index to the list's showItems filter. With no selection (-1), it
        /// selects index 1, sets the filter to Active and returns early.
        /// </summary>
        protected void UpdateVisiblePosts()
        {
            if (this.pLBase != null)
            {
                if (this.GetActiveComboBoxXamlObject().SelectedIndex == -1)
                {
                    this.GetActiveComboBoxXamlObject().SelectedIndex = 1;
                    this.PLEditListBase.showItems = PLEditListBase.ShowItems.Active;

                    return;
                }

                if (this.GetActiveComboBoxXamlObject().SelectedIndex == 0)
                {
                    this.PLEditListBase.showItems = PLEditListBase.ShowItems.All;
                }
                else if (this.GetActiveComboBoxXamlObject().SelectedIndex == 1)
                {
                    this.PLEditListBase.showItems = PLEditListBase.ShowItems.Active;
                }
                else if (this.GetActiveComboBoxXamlObject().SelectedIndex == 2)
                {
                    this.PLEditListBase.showItems = PLEditListBase.ShowItems.Inactive;
                }
            }
        }

        #endregion //Support Methods for Controls etc

		#region Validation

        public List<ErrorDescription> ErrorDescriptions
        {
            get
            {
                return this.errorDescriptions;
            }
        }
        public void ResetValidation()
        {
            this.ErrorDescriptions.Clear();
        }

        /// <summary>
        /// True only if at least one entry has Error severity. Warnings alone give false.
        /// </summary>
        public bool HasError
        {
            get
            {
                foreach (ErrorDescription error in this.ErrorDescriptions)
                {
                    if (error.Severity == ErrorDescription.ErrorSeverity.Error)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Counts every entry, errors included, so it is true whenever anything was reported.
        /// </summary>
        public bool HasWarning
        {
            get { return this.ErrorDescriptions.Count > 0; }
        }

        public void AddErrorDescription(string sourcePropertyName, string text)
        {
            this.ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Error, text));
        }

        public void AddWarningDescription(string sourcePropertyName, string text)
        {
            this.ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Warning, text));
        }

        public string GetErrorTexts()
        {
            return this.GetErrorTexts(false);
        }

        /// <summary>
        /// With line numbers, entries are numbered from 1 and separated by a blank line. Two
        /// entries A and B give "1 - A", an empty line, "2 - B". Without numbers, each text is on
        /// its own line.
        /// </summary>
        public string GetErrorTexts(bool addLineNumbers)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            foreach (ErrorDescription error in this.ErrorDescriptions)
            {
                if (addLineNumbers)
                {
                    i++;
                    if (i > 1)
                    {
                        sb.AppendLine();
                    }

                    sb.AppendLine(i + " - " + error.Text);
                }
                else
                {
                    sb.AppendLine(error.Text);
                }
            }
            return sb.ToString();
        }        

        protected virtual void CheckDuplicates()
        {
        }
        #endregion //Validation       

        #region Undo/Reset/Save

        /// <summary>
        /// Moves the object from the visible list to the deletion queue. It decrements a
        /// non-negative index so a caller's loop position still points at the next row: index 4
        /// becomes 3, and -1 stays -1.
        /// </summary>
        private bool DeleteObjekt(BusinessObject bo, ref int index)
        {
            pLBase.BusinessObjectList.Remove(bo);
            PLEditListBase.DeleteList.Add(bo);
            if (index >= 0)
            {
                index -= 1;
            }
            return true;
        }

        /// <summary>
        /// Returns false and leaves the data unsaved if the user declines the message dialog or the
        /// list's SaveChanges fails. On success it disables the save button, closes a modal pop-up
        /// with OK, and calls HandleAfterSave.
        /// </summary>
        public bool HandleSaveChanges()
        {
            this.ResetValidation();

            int rowCounter = 0;

            // Iterates backwards so RemoveAt does not shift the rows still to be checked. New rows
            // that are still empty are dropped rather than validated.
            for (int i = this.pLBase.BusinessObjectList.Count - 1; i >= 0; i--)
            {
                BusinessObject bo = this.pLBase.BusinessObjectList.GetAt(i);
                if (bo.IsNew && bo.IsEmpty)
                {
                    this.pLBase.BusinessObjectList.RemoveAt(i);
                }
            }

            // rowCounter is the 1-based position among the remaining rows, so messages refer to
            // the row numbers the user sees after blank rows are removed.
            for (int i = 0; i < pLBase.BusinessObjectList.Count; i++)
            {
                BusinessObject bo = pLBase.BusinessObjectList.GetAt(i);

				rowCounter++;

                // Only new non-empty rows and modified rows are validated. Unchanged rows are not
                // checked again.
                if ((bo.IsNew && !bo.IsEmpty) || bo.IsBusinessObjectModified)
                {
                    if (!bo.Validate(null))
                    {
                        foreach (ErrorDescription error in bo.ErrorDescriptions)
                        {
                            // The object's own message text is modified, not a copy. A third-row
                            // message "Fel: X" is stored here as "Rad 3: X", with "3" as the
                            // source property name.
                            error.Text = error.Text.Replace("Fel: ", "");
                            this.ErrorDescriptions.Add(new ErrorDescription(((int)rowCounter).ToString(), error.Severity, string.Format("Rad {0}: {1}", rowCounter, error.Text)));
                        }
                    }
                }
            }

			this.CheckDuplicates();

            // Any message opens the dialog. Continuing is allowed only when all messages are
            // warnings, and anything but Yes aborts the save.
            if (this.HasWarning)
            {
                LogMessageDialog mbox = new LogMessageDialog();
                mbox.Title = string.Empty;
                mbox.AllowContinue = !this.HasError;
                mbox.Header = "Sidan innehåller följande fel eller varningar";

				mbox.Append(this.GetErrorTexts());

				// Called before the dialog is shown, so no separate save prompt is raised while it
				// is open.
				PLRecalcableHelper.SetQuerySaveIsNotNeeded();

                if (mbox.ShowDialog(App.CurrentMuc) != DialogResult.Yes)
                {
                    return false;
                }
            }

            if (!this.PLEditListBase.SaveChanges(this))
            {
                return false;
            }
            GetSaveButtonXamlObject().IsEnabled = false;

            if (this.IsModalDialog)
            {
                if (pLBase.SelectedBase != null)
                {
                    // The selected row's unique ID is handed back to whoever opened the pop-up as
                    // its result.
                    this.ContainerMucPopUpWindow.OutParameter = pLBase.SelectedBase.GetUniqueId();
                }
                this.ContainerMucPopUpWindow.CloseDialog(DialogResult.OK);
            }

            this.HandleAfterSave();

            return true;
        }
        #endregion //Save

        #region Support Method for Class EditList to Erase 
        /// <summary>
        /// False when the sub-control is not an EditListSucBase, so deletion is refused in
        /// multi-user mode.
        /// </summary>
        public override bool CanDeleteRecord()
        {
            return SucList != null && SucList is EditListSucBase && (SucList as EditListSucBase).CanDeleteRecord();
        }
        public override void HandleAfterSave()
        {
            if (SucList != null && SucList is EditListSucBase)
            {
                (SucList as EditListSucBase).HandleAfterSave();
            }
        }
        public void HandleAfterSaveError()
        {
            if (SucList != null && SucList is EditListSucBase)
            {
                (SucList as EditListSucBase).HandleAfterSaveError();
            }
        }
        #endregion //Support Method for Class EditList to Erase 

        /// <summary>
        /// A failed or declined save lets the sub-control react through HandleAfterSaveError.
        /// </summary>
        protected void saveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.HandleSaveChanges())
            {
                this.HandleAfterSaveError();                
                return;
            }
        }
    }  
}
