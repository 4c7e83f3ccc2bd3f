/*
 * Hosts the check list editor: a list control and a form control that share one PLCheckList, laid
 * out as fixStartContent says or, in a modal pop-up, as the form only. The constructor creates the
 * shared PLCheckList, routes the action events of the muc and of both controls to ExecuteCommand,
 * and subscribes both controls to the PLCheckList's property changes. On Loaded it chooses a
 * record to activate, runs the base load and, in a pop-up opened with New or Copy, starts a new
 * record. NewRecord builds blank or copied check lists, and the pop-up Save, OK and Cancel paths
 * save or query, report the list id through OutParameter and release the multi-user lock.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BureauServer;
using BureauServer.BusinessObjects;
using WPFUtil;
using WPFUtil.Command;
using WPFUtil.Events;
using WPFUtil.MucSupport;
using WPFUtil.DataGrid;
using Util.Diagnostics;
using Util.DataTypeExtension;
using Microsoft.Win32;
using Galbemex.Online.Comm;
using System.Diagnostics;
using Bureau.Mucs;

namespace Bureau
{
    public partial class CheckListEditMuc : ListFormMucBase
    {
        /// <summary>
        /// Static, so the same start layout applies to every instance; OnlyForm also hides the
        /// header panel in the constructor.
        /// </summary>
        public static ChangeContent fixStartContent = ChangeContent.ListUpFormDown;

        ///////////////////////////////////////////////////////////////

        private PLCheckList plCheckList
        {
            // These three properties give typed views of the base class fields; each one is null
            // if its field holds another type.
            get { return pLBase as PLCheckList; }
        }

        private CheckListEditListSuc listSuc
        {
            get { return sucList as CheckListEditListSuc; }
        }

        private CheckListEditFormSuc formSuc
        {
            get { return sucForm as CheckListEditFormSuc; }
        }

        /// <summary>
        /// The title to use for the user created export lists
        /// By default, the title of the muc is used.
        /// </summary>
        protected override string ExportListTitle
        {
            get  
            {
                return "Anpassa bevakningslista";
            }
        }

        ///////////////////////////////////////////////////////////////
        #region Protected methods

        protected override Grid GetGridSucXamlObject()
        {
            // These overrides give the base class the named XAML elements it works with: the grid,
            // the two content hosts and the three layout radio buttons.
            return contentControlGrid as Grid;
        }
        protected override ContentControl GetListSucXamlObject()
        {
            return listContentControl as ContentControl;
        }
        protected override ContentControl GetFormSucXamlObject()
        {
            return formContentControl as ContentControl;
        }
        protected override RadioButton GetListAndFormRBXamlObject()
        {
            return ListAndFormRB as RadioButton;
        }
        protected override RadioButton GetListOnlyRBXamlObject()
        {
            return ListOnlyRB as RadioButton;
        }
        protected override RadioButton GetFormOnlyRBXamlObject()
        {
            return FormOnlyRB as RadioButton;
        }
        #endregion Protected methods

        ///////////////////////////////////////////////////////////////
        #region Muc methods

        public CheckListEditMuc()
        {
            try
            {
                this.InitializeComponent();  
                // In the designer the constructor stops here, so no PLCheckList and no child
                // controls are created.
                if (App.IsRunning == false)
                {
                    return; // Avsluta konstruktorn (gäller för IDE)
                }
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }              

            try
            {
                // One PLCheckList is passed to both controls, so the list selection and the form
                // work on the same record.
                this.pLBase = new PLCheckList();
                this.sucList = new CheckListEditListSuc((PLCheckList)this.pLBase);
                this.sucForm = new CheckListEditFormSuc(this, (PLCheckList)this.pLBase);

                // While the help id file is being generated, the controls are only placed in their
                // hosts; no events are wired and no layout is applied.
                if (BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    this.listContentControl.Content = this.sucList;
                    this.formContentControl.Content = this.sucForm;
                    return;
                }
    
                this.MucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(ExecuteCommand);
                this.formSuc.SucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(ExecuteCommand);
                this.listSuc.SucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(ExecuteCommand);

                // Both controls react to PropertyChanged on the shared PLCheckList; the list
                // reloads on ShowInactive and passes other changes on.
                this.plCheckList.PropertyChanged += new PropertyChangedEventHandler(this.listSuc.HandlePLCheckList_PropertyChanged);
                this.plCheckList.PropertyChanged += new PropertyChangedEventHandler(this.formSuc.HandlePLCheckList_PropertyChanged);

                if (CheckListEditMuc.fixStartContent == ChangeContent.OnlyForm)
                {
                    this.HeaderStackPanel.Visibility = Visibility.Collapsed;
                }

                this.ShowSucContent(CheckListEditMuc.fixStartContent);
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }

        }

        private void CheckListEditMuc_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsRunning == false)
            {
                return; // Avsluta konstruktorn (gäller för IDE)
            }

            // In a modal pop-up the window gets a bottom button panel, OK and Cancel are wired to
            // PopUpOKHandler and PopUpCancelHandler, and only the form is shown; outside a pop-up
            // the form's own Cancel button is hidden.
            if (this.IsModalDialog == true)
            {
                this.ContainerMucPopUpWindow.WindowStyle = WindowStyle.ThreeDBorderWindow;
                this.ContainerMucPopUpWindow.ShowButtonPanel(MucPopUpWindow.ButtonPanelPosition.OnBottom);
                this.ShowSucContent(ChangeContent.OnlyForm);
                this.ContainerMucPopUpWindow.SetOKHandler(this.PopUpOKHandler);
                this.ContainerMucPopUpWindow.SetCancelHandler(this.PopUpCancelHandler);
            }
            else
            {
                this.formSuc.btnCancel.Visibility = Visibility.Collapsed;
            }

            // With no explicit activation request, the check list last selected in the list is
            // activated; the stored text must parse as a Guid, because the Guid constructor throws
            // on any other text.
            if (this.ActivateMucInfo == null &&
                App.ProgramUserAppSettings.LastUsedCheckList.Length > 0)
            {
                Guid lastUsedId = new Guid(App.ProgramUserAppSettings.LastUsedCheckList);
                this.ActivateMucInfo = new ActivateMucInfo(lastUsedId, null);

                // A pop-up opened for New replaces the last used id with Guid.Empty, so that id is
                // not the one activated.
                if (this.IsModalDialog == true &&
                    this.ContainerMucPopUpWindow.InParameter == (object)CustomCommands.New)
                {
                    this.ActivateMucInfo.Id = Guid.Empty;
            }
            }

            // ActivateMucInfo is settled before the base load runs.
            this.ListFormMucBase_Loaded(sender, e);

            if (this.IsModalDialog == true)
            {
                // InParameter is compared by reference against the CustomCommands objects, so New
                // starts a blank record and Copy starts a copy.
                if (this.ContainerMucPopUpWindow.InParameter == (object)CustomCommands.New)
                {
                    this.HandleNew(false);
                }
                else if (this.ContainerMucPopUpWindow.InParameter == (object)CustomCommands.Copy)
                {
                    this.HandleNew(true);
                }
            }

        }


        public override void HandleCustomCommandBindings(bool add)
        { 
            // In a pop-up only the Save command is bound here; everywhere else the base class
            // bindings are used.
            if (this.IsModalDialog == true)
            {
                this.HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Save, this.HandleSaveExecuted, this.HandleSaveCanExecute), add);                
            }
            else
            {
                base.HandleCustomCommandBindings(add); 
            }      
        }


        protected override void HandleSaveExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            // After a successful save in a pop-up, the saved list's id goes back in OutParameter
            // and the dialog closes with the Cancel result; a failed save leaves the dialog open.
            bool saved = this.SaveRecord();
            if (saved == true && this.ContainerMucPopUpWindow != null)
            {
                this.ContainerMucPopUpWindow.OutParameter = this.plCheckList.Selected.CheckListId;
                this.ContainerMucPopUpWindow.CloseDialog(WPFUtil.Enums.DialogResult.Cancel);
            }
        }


        private void PopUpOKHandler()
        {
            // OK closes the window only when the save succeeds, so after a failed save the user
            // stays in the form.
            bool saved = this.SaveRecord();
            if (saved == true)
            {
                this.ContainerMucPopUpWindow.Close();
            }
        }


        private bool PopUpCancelHandler()
        {
            // Every path that ends the dialog unlocks and returns true, and only a Cancel answer
            // to the save query returns false; with nothing selected there is nothing to query.
            if (this.plCheckList.Selected == null)
            {
                this.UnlockBeforeClose();
                return true;
            }

            // An unmodified record needs no query, so its id is returned in OutParameter with the
            // Cancel result.
            if (!this.plCheckList.Selected.IsBusinessObjectModified)
            {
                this.ContainerMucPopUpWindow.OutParameter = this.plCheckList.Selected.CheckListId;
                this.ContainerMucPopUpWindow.SetDialogResult(WPFUtil.Enums.DialogResult.Cancel);
                this.UnlockBeforeClose();
                return true;
            }

            // The new flag and the id are read before QuerySave runs, so the No branch works from
            // the record as it was before the query.
            Boolean isNewCheckList = this.plCheckList.Selected.IsNew;
            Guid oldId = this.plCheckList.Selected.CheckListId;

            switch (this.QuerySave().QuerySaveAnswer)
            {
                case WPFUtil.Enums.QuerySaveAnswer.Yes:

                    this.ContainerMucPopUpWindow.OutParameter = this.plCheckList.Selected.CheckListId;
                    this.ContainerMucPopUpWindow.SetDialogResult(WPFUtil.Enums.DialogResult.Cancel);

                    this.UnlockBeforeClose();

                    break;
                case WPFUtil.Enums.QuerySaveAnswer.No:
                    // if it is a new checklist - remove stored columnwidths
                    if (isNewCheckList)
                    {
                        // New lists and copies have widths stored under their new id (copies
                        // through CopyStoredColumnWidths in NewRecord), so discarding one drops
                        // them; no OutParameter is set for such a list.
                        CheckListGridUserControl.DeleteStoredColumnWidths(oldId);
                    }
                    else
                    {
                        // A discarded existing list still reports its id as it was before the
                        // query.
                        this.ContainerMucPopUpWindow.OutParameter = oldId;
                        this.ContainerMucPopUpWindow.SetDialogResult(WPFUtil.Enums.DialogResult.Cancel);
                    }
                    this.UnlockBeforeClose();

                    break;
                case WPFUtil.Enums.QuerySaveAnswer.Cancel:
                default:
                    // Cancel, or any other answer, returns false without unlocking.
                    return false;
            }

            return true;
        }

        private void UnlockBeforeClose()
        {
            // Only in multi-user mode is the form asked to release its lock, and only if the form
            // exists.
            if (App.IsMultiUser == true && this.formSuc != null)
            {
                this.formSuc.HandleUnlock();
        }
        }
        #endregion Muc methods

        ///////////////////////////////////////////////////////////////
        #region Other methods

        public void CopySelectedCheckList()
        {   
            // Once the copy has started, the whole name text is selected, so typing replaces the
            // '<Kopia av ...>' name.
            this.NewRecord(true);             
            this.formSuc.CheckListName.SelectionStart  = 0;
            this.formSuc.CheckListName.SelectionLength = this.formSuc.CheckListName.Text.Length;
            this.formSuc.SetFocusToDefault();
        }

        protected override bool NewRecord(bool copySelected)
        {            
            // Unsaved edits must be dealt with first; cancelling the query returns false and no
            // record is created.
            if (this.HasPendingChanges() == true)
            {
                if (this.QuerySave().IsCanceled == true)
                {
                    return false;
                }
            }

            CheckList oldChecklist = this.plCheckList.Selected;

            if (oldChecklist == null)
            {
                // No record is selected, i.e. checked off in the list. But we might be in form mode.
                // This means that we are creating a new one, but the new one should be create using the real partner as copy source.
                int selectedIndex = this.listSuc.CheckListDataGrid.SelectedIndex;

                // An index of -1 means no grid row is selected, so there is no source and a copy
                // falls back to a blank list.
                if (selectedIndex != -1)
                {
                    CheckList clTemp = (CheckList)this.plCheckList.BusinessObjectList.GetAt(selectedIndex);

                    if (clTemp != null)
                    {
                        // The copy source is fetched from the server by its id instead of using
                        // the grid's row object.
                        oldChecklist = App.BureauServerAPI.CheckLists.Get(clTemp.CheckListId);
                    }
                }
            }

            // PrepareNewRecord runs before the new object is built and assigned to Selected.
            this.plCheckList.PrepareNewRecord();

            CheckList newChecklist;

            // A blank list is also built when a copy was asked for but no source was found.
            if (copySelected == false || oldChecklist == null)
            {
                newChecklist = this.plCheckList.ServerBLL.CheckLists.GetNew();                
                newChecklist.CheckListId = Guid.NewGuid();

                // A new list starts with three columns numbered 0 to 2, Activity, CustomerNo and
                // CustomerName, each at its default width.
                CheckListColumn col;
                col = new CheckListColumn();
                col.ColumnType = (short)CheckListColumn.ColumnTypeEnum.Activity;
                col.ColumnWidth = CheckListColumn.GetDefaultWidth(CheckListColumn.ColumnTypeEnum.Activity);
                col.ColumnNo = 0;
                newChecklist.CheckListColumns.Add(col);
                col = new CheckListColumn();
                col.ColumnType = (short)CheckListColumn.ColumnTypeEnum.CustomerNo;
                col.ColumnWidth = CheckListColumn.GetDefaultWidth(CheckListColumn.ColumnTypeEnum.CustomerNo);
                col.ColumnNo = 1;
                newChecklist.CheckListColumns.Add(col);
                col = new CheckListColumn();
                col.ColumnType = (short)CheckListColumn.ColumnTypeEnum.CustomerName;
                col.ColumnNo = 2;
                col.ColumnWidth = CheckListColumn.GetDefaultWidth(CheckListColumn.ColumnTypeEnum.CustomerName);
                newChecklist.CheckListColumns.Add(col);

            }
            else
            {
                //When creating a copy of this checklist the name might be too long and that would cause a failure when trying to save.
                // Therefore it must be prevented.
                int maxLen = CheckList.DbTableDefinition.GetTextBoxMaxInputLength("CheckListName").Value;
                

                newChecklist = this.plCheckList.ServerBLL.CheckLists.GetNewCopy(oldChecklist);
                newChecklist.CheckListId = Guid.NewGuid();
                // For example, a source named 'Moms' becomes '<Kopia av Moms>' (15 characters),
                // and SubstringSafe cuts it to maxLen characters when it is longer.
                newChecklist.CheckListName = ("<Kopia av " + newChecklist.CheckListName + ">").SubstringSafe(0, maxLen);
                // Copies of type 10 or 0 become Private; every other type is kept.
                if (newChecklist.CheckListType == 10 || newChecklist.CheckListType == 0)
                {
                    newChecklist.CheckListType = (short)BureauServer.BusinessObjects.CheckList.CheckListTypeEnum.Private;
                }

                // Column widths stored under the source id are copied to the new id.
                CheckListGridUserControl.CopyStoredColumnWidths(newChecklist.CheckListId, oldChecklist.CheckListId);
                //Restore column widths to the copy that was not saved to the persit data
                //This is performed to prevent the copied list to change back to the standard width of data
                if (this.formSuc != null && this.formSuc.IsVisible)
                { 
                    this.formSuc.CheckListGrid.RestoreColumnWidths(false);
                }

            }

            // The new list becomes Selected and is flagged IsNew before editing starts;
            // PopUpCancelHandler later reads IsNew to decide whether to drop its stored widths.
            this.plCheckList.Selected = newChecklist;
            newChecklist.IsNew = true;
            this.plCheckList.Handle_StartEditing(this, new RoutedEventArgs());


            return true;  // Open for new record
        }


        protected override void DeleteRecord()
        {
           
            string s = "";
            // The record to delete is the row at EntityListSelectedIndex, which the list control
            // keeps in step with the grid selection; if there is no such row, nothing happens and
            // nothing is shown.
            CheckList checklist = this.plCheckList.BusinessObjectList.GetAt(this.plCheckList.EntityListSelectedIndex) as CheckList;
            if (checklist == null)
            {
                return;
            }
            // The confirmation defaults to No, and only Yes deletes; a failed delete is shown as
            // an error with the status text.
            if (WPFUtil.Message.Message.Query("Vill du ta bort bevakningslistan '" + checklist.CheckListName + "'?", MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                OpStatus opStatus = this.plCheckList.DeleteBusinessObject(this, App.BureauServerAPI);
                if (opStatus.IsOK == false)
                {
                    WPFUtil.Message.Message.Error(opStatus.ToString());
                    s = opStatus.ErrorText;
                }
            }
            else
            {
                s = checklist.CheckListName + " inte borttagen";
            }       
        }

        #endregion Other methods

    }
}
