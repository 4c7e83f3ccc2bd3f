/*
 * Drives a screen that pairs a record list with an optional edit form over one shared data object,
 * pLBase, which holds the business object list, the selected index and object, and the modified
 * and valid flags. The static GotoRecord either retargets the active screen of the requested type
 * or switches the main window to a new one and leaves an ActivateMucInfo that the Loaded handler
 * uses to refresh and select the record. Command bindings route New, Copy, Save, Delete, browse,
 * layout and column commands to handlers. Most data-changing paths first pass through QuerySave,
 * which lets the user save, discard or cancel the selected object's pending changes.
 * ShowSucContent places the list and form children into subclass-supplied XAML parts and shrinks
 * grid rows and columns to show the list, the form or both. The nested PrintHelper stores what to
 * print and dispatches to overridable print methods.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BureauServer;
using BureauServer.BusinessObjects;
using WPFUtil;
using WPFUtil.Command;
using WPFUtil.DataGrid;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.Events;
using WPFUtil.MucSupport;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.QuerySaveResult;
using WPFUtil.Validation;
using WPFUtil.WindowSupport;
using Util.DataClasses;
using Bureau.KlientDLL;
using Bureau.BureauUtil;
using System.Collections.Generic;
using System.Collections;
using WPFUtil.Cursor;

namespace Bureau
{
    public partial class ListFormMucBase : Bureau.UserControls.MainUserControl, ISearchCombo
    {
        /// <summary>
        /// Shared by every instance. GotoRecord creates it on first use, then resets and restarts
        /// it each time it switches to a different screen type, so it measures the time since the
        /// latest such switch. Reusing the already active screen does not touch it.
        /// </summary>
        public static Stopwatch LastGotoRecordCall;

        /// <summary>
        /// The data layer behind both children. Loaded, the command handlers and QuerySave
        /// dereference it without null checks, so a subclass has to assign it before the control
        /// loads.
        /// </summary>
        protected PLBase pLBase = null;
        /// <summary>
        /// List child, placed into the list content control by ShowSucContent. Activation setup
        /// calls it without a null check, unlike sucForm.
        /// </summary>
        public Bureau.UserControls.ListSucBase sucList = null;
        /// <summary>
        /// Optional form child. HasForm is simply whether this is non-null, and every form-related
        /// step checks that first.
        /// </summary>
        public Bureau.UserControls.FormSucBase sucForm = null;

        // Called after new PL has loaded.
        bool _isLoadedCalled = false;

        /// <summary>
        /// Convenience overload that wraps the id in an ActivateMucInfo and delegates to the
        /// overload below.
        /// </summary>
        public static void GotoRecord(Type mucType, Guid uniqueId)
        {
            GotoRecord(mucType, new ActivateMucInfo(uniqueId));
        }

        /// <summary>
        /// Resolves pending changes first, then reuses the active screen when it is exactly
        /// mucType, or switches content and hands the target over for Loaded to consume. When the
        /// main window is not an ApplicationMainWindow, or the new active screen is not a
        /// ListFormMucBase, the casts throw, and the catch below ends the call with the error
        /// message.
        /// </summary>
        public static void GotoRecord(Type mucType, ActivateMucInfo activateInfo)
        {
            try
            {
                ApplicationMainWindow amw = (ApplicationMainWindow)Application.Current.MainWindow;
                if (amw == null)
                {
                    return;
                }
                // The user can cancel the save question. Navigation then stops with nothing
                // changed.
                if (App.QuerySave().IsCanceled)
                {
                    return;
                }

                ListFormMucBase muc = App.CurrentMuc as ListFormMucBase;
                // GetType is compared exactly, so a subclass of mucType does not count as the same
                // screen and gets a content switch instead.
                if (muc != null && muc.GetType() == mucType)
                {
                    // Cleared because this instance is not reloaded. A later Loaded event
                    // therefore does not refresh again with a stale target id.
                    muc.ActivateMucInfo = null;

                    // If the GotoRecord are called several times synchronously, this will result in that the latest of these needs the right index
                    // because of this the index must be changed.
                    if (activateInfo.Id.HasValue && muc.pLBase.BusinessObjectList != null)
                    {
                        // GetBOIndexFromUniqueId maps the id to a list position, so a list must
                        // already be loaded. That is why the BusinessObjectList null check comes
                        // first.
                        muc.pLBase.EntityListSelectedIndex = muc.pLBase.GetBOIndexFromUniqueId(activateInfo.Id);
                    }
                    if (muc.sucList != null)
                    {
                        // Both children are retargeted so the visible list row and the form show
                        // the same record.
                        muc.sucList.ActivateSucWithInfo(activateInfo);
                    }
                    if (muc.sucForm != null)
                    {
                        muc.sucForm.ActivateSucWithInfo(activateInfo);
                    }
                }
                else
                {
                    // SwitchContent replaces the main window content with a screen of mucType.
                    // GetActiveMuc then returns it, and a null result ends the call quietly.
                    amw.mucContentControl.SwitchContent(amw, mucType);
                    muc = (ListFormMucBase)amw.mucContentControl.GetActiveMuc();
                    if (muc == null)
                    {
                        return;
                    }
                    // Consumed in ListFormMucBase_Loaded. An Id of Guid.Empty there means refresh
                    // without restoring any selection.
                    muc.ActivateMucInfo = activateInfo;
                    if (LastGotoRecordCall == null)
                    {
                        LastGotoRecordCall = new Stopwatch();
                    }
                    LastGotoRecordCall.Reset();
                    LastGotoRecordCall.Start();
                }
            }
            catch
            {
                // Every exception in the sequence ends in this single message. The exception is
                // not rethrown, so callers cannot tell failure from success.
                WPFUtil.Message.Message.Error("Programmet misslyckades med att gå till vald post.");
                return;
            }
        }


        /// <summary>
        /// Holds the search combo setup done by SetUpSearchCombo. Each instance gets its own
        /// helper.
        /// </summary>
        protected SearchComboHelper searchComboHelper = new SearchComboHelper();


        public ListFormMucBase()
        {
            // Registered once per instance. Escape is then handled by muc_KeyDown for as long as
            // the control lives.
            this.KeyDown += new KeyEventHandler(muc_KeyDown);
        }

        #region Public properties

        protected bool HasForm
        {
            get
            {
                // Every form-dependent branch keys off this rather than off the form content
                // control.
                return sucForm != null;
            }
        }
        public bool IsListVisible
        {
            get
            {
                // Stays false while a subclass leaves GetListSucXamlObject at its base null.
                return this.GetListSucXamlObject() != null && this.GetListSucXamlObject().Visibility == Visibility.Visible;
            }
        }
        public bool IsFormVisible
        {
            get
            {
                // Requires both a form child and a form content control that is currently Visible;
                // Collapsed or Hidden both count as not visible.
                return HasForm && this.GetFormSucXamlObject() != null && this.GetFormSucXamlObject().Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Subclasses return the grid with three rows and three columns: list, splitter, form.
        /// While this stays null, ShowSucContent skips all size limits.
        /// </summary>
        protected virtual Grid GetGridSucXamlObject()
        {
            return null;
        }

        /// <summary>
        /// ShowSucContent, IsListVisible and GetListDataGrid read this; ShowSucContent dereferences
        /// it without a check, so any subclass that shows content must override it.
        /// </summary>
        protected virtual ContentControl GetListSucXamlObject()
        {
            return null;
        }

        /// <summary>
        /// Same contract as the list getter. ShowSucContent uses it without a check in the
        /// ListUpFormDown and OnlyForm modes.
        /// </summary>
        protected virtual ContentControl GetFormSucXamlObject()
        {
            return null;
        }

        /// <summary>
        /// The three radio-button getters back the layout switch. ShowSucContent sets their
        /// IsChecked in every mode that has a form, so they must be overridden there.
        /// </summary>
        protected virtual RadioButton GetListAndFormRBXamlObject()
        {
            return null;
        }

        protected virtual RadioButton GetListOnlyRBXamlObject()
        {
            return null;
        }

        protected virtual RadioButton GetFormOnlyRBXamlObject()
        {
            return null;
        }


        #region ListFormRatio Stuff

        /// <summary>
        /// If the muc does not override this the rows for list and form will share 50%/50% of the height when shown  
        /// </summary>
        protected virtual GridLength GetListFormRatioList()
        {
            // With the form's default of 1 star, each row gets half the height left after the
            // splitter row. A subclass returning 2 stars here would give the list two thirds, for
            // example 400 of 600 pixels.
            return new GridLength(1, GridUnitType.Star);
        }
        /// <summary>
        /// If the muc does not override this the rows for list and form will share 50%/50% of the height when shown  
        /// </summary>
        protected virtual GridLength GetListFormRatioForm()
        {
            // Applied to grid row 2 only when ShowSucContent switches to ListUpFormDown.
            return new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Hook that ShowSucContent calls after each layout change that reaches the grid step.
        /// GotoForm itself skips it and reaches it only through its recursive OnlyForm call.
        /// </summary>
        protected virtual void SetLastListFormMode(ChangeContent cc)
        {
        }

        #endregion

        #endregion

        // Virtual ################
        protected virtual DBFieldComboDialog GetMucSearchCombo()
        {
            // Null means the screen has no search combo. Every caller in this class checks for
            // that before use.
            return null;
        }

        protected ExtDataGrid GetListDataGrid()
        {
            // Reads whatever ShowSucContent last placed in the list content control. Before that
            // assignment the content is null and so is the result. The call needs
            // GetListSucXamlObject to be overridden.
            Bureau.UserControls.ListSucBase s = (Bureau.UserControls.ListSucBase)this.GetListSucXamlObject().Content;
            if (s != null)
            {
                return s.ListDataGrid;
            }
            return null;
        }

        // Mucs are responsible for changing the value
        protected ChangeContent contentMode
        {
            // Derived from the children's actual IsVisible state, which is false whenever the
            // screen itself is not shown. It returns None when either child is missing or both are
            // hidden. For example, form visible and list collapsed gives OnlyForm.
            get
            {
                if (sucForm != null && sucList != null)
                {
                    if (sucForm.IsVisible && sucList.IsVisible)
                    {
                        return ChangeContent.ListUpFormDown;
                    }
                    else if (sucForm.IsVisible && !sucList.IsVisible)
                    {
                        return ChangeContent.OnlyForm;
                    }
                    else if (!sucForm.IsVisible && sucList.IsVisible)
                    {
                        return ChangeContent.OnlyList;
                    }
                }
                return ChangeContent.None;
            }
        }

        /// <summary>
        /// Decides how to refresh the data each time WPF raises Loaded. An explicit target
        /// refreshes and selects it. Without one, only the first load refreshes, so a control that
        /// re-enters the visual tree keeps its loaded data.
        /// </summary>
        protected void ListFormMucBase_Loaded(object sender, RoutedEventArgs e)
        {
            int perfTest1 = Util.Diagnostics.Trace.PerformanceTestStart("ListFormMucBase_Loaded() #### ");

            // When the application is not running, nothing is refreshed and _isLoadedCalled stays
            // false, so the next Loaded still does the first-load refresh.
            if (!App.IsRunning)
            {
                return;
            }

            HelpSupport.AddFieldHelpToControls(this);

            int perfTest2 = Util.Diagnostics.Trace.PerformanceTestStart("ListFormMucBase_Loaded() RefreshAll");
            if (ActivateMucInfo != null && ActivateMucInfo.Id.HasValue)
            {
                if (ActivateMucInfo.Id.Equals(Guid.Empty))
                {
                    // A target of Guid.Empty refreshes the list but does not restore the previous
                    // selection.
                    pLBase.RefreshAllNoSelectedRestore();
                }
                else
                {
                    pLBase.RefreshAll(ActivateMucInfo.Id);
                }
            }
            else
            {
                if (!this._isLoadedCalled)
                {
                    // Without an activation target, the data is refreshed only on the first Loaded
                    // event; later Loaded events keep what is loaded.
                    pLBase.RefreshAll();
                }
            }
            this._isLoadedCalled = true;
            Util.Diagnostics.Trace.PerformanceTestStop(perfTest2);

            // Runs after the refresh, so the combo dialogs are set up against freshly loaded data.
            DBFieldComboDialog.SetUpAllComboDialogs(this);

            // For now overiding
            if (!IsListVisible && IsFormVisible)
            {
                // In a form-only layout the list cannot take focus, so the form gets its default
                // focus.
                sucForm.SetFocusToDefault();
            }

            Util.Diagnostics.Trace.PerformanceTestStop(perfTest1);
        }


        /// <summary>
        /// Pass true to register these bindings and false to remove them. The three display
        /// commands share one handler pair and so do the four browse commands, which tell commands
        /// apart by CommandId. The base call comes last so its own bindings follow these.
        /// </summary>
        public override void HandleCustomCommandBindings(bool add)
        {
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Close, new ExecutedRoutedEventHandler(HandleCloseExecuted), new CanExecuteRoutedEventHandler(HandleCloseCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.New, new ExecutedRoutedEventHandler(HandleNewExecuted), new CanExecuteRoutedEventHandler(HandleNewCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Copy, new ExecutedRoutedEventHandler(HandleCopyExecuted), new CanExecuteRoutedEventHandler(HandleCopyCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Save, new ExecutedRoutedEventHandler(HandleSaveExecuted), new CanExecuteRoutedEventHandler(HandleSaveCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Delete, new ExecutedRoutedEventHandler(HandleDeleteExecuted), new CanExecuteRoutedEventHandler(HandleDeleteCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.OpenForm, new ExecutedRoutedEventHandler(HandleOpenFormExecuted), new CanExecuteRoutedEventHandler(HandleOpenFormCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.DisplayListUpFormDown, new ExecutedRoutedEventHandler(HandlePageViewExecuted), new CanExecuteRoutedEventHandler(HandlePageViewCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.DisplayListOnly, new ExecutedRoutedEventHandler(HandlePageViewExecuted), new CanExecuteRoutedEventHandler(HandlePageViewCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.DisplayFormOnly, new ExecutedRoutedEventHandler(HandlePageViewExecuted), new CanExecuteRoutedEventHandler(HandlePageViewCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.FirstRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.PreviousRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.NextRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.LastRecord, new ExecutedRoutedEventHandler(HandleBrowseRecordExecuted), new CanExecuteRoutedEventHandler(HandleBrowseRecordCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Refresh, new ExecutedRoutedEventHandler(HandleRefreshExecuted), new CanExecuteRoutedEventHandler(HandleRefreshCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.ColumnSettings, new ExecutedRoutedEventHandler(HandleColumnSettingsExecuted), new CanExecuteRoutedEventHandler(HandleColumnSettingsCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.RestoreColumnSettings, new ExecutedRoutedEventHandler(HandleRestoreColumnSettingsExecuted), new CanExecuteRoutedEventHandler(HandleRestoreColumnSettingsCanExecute)), add);
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.CopyToExcel, new ExecutedRoutedEventHandler(HandleCopyToExcelExecuted), new CanExecuteRoutedEventHandler(HandleCopyToExcelCanExecute)), add);
            base.HandleCustomCommandBindings(add);
        }

        /// <summary>
        /// Finds a binding equal to the given one. If one exists, add does nothing and remove
        /// deletes it; either way the method returns at once. Returning straight after Remove means
        /// the foreach never continues over the changed collection. The main window command target
        /// is updated only when no equal binding was found.
        /// </summary>
        protected void HandleCustomCommandBinding(CustomCommandBinding commandBinding, bool add)
        {
            foreach (CommandBinding cb in this.CommandBindings)
            {
                if (cb is CustomCommandBinding)
                {
                    CustomCommandBinding cc = cb as CustomCommandBinding;
                    if (cc.Equals(commandBinding))
                    {
                        if (!add)
                        {
                            this.CommandBindings.Remove(cc);
                        }
                        return;
                    }
                }
            }
            if (add)
            {
                // Reached only when no equal binding exists, so repeated add calls never register
                // a command twice.
                this.CommandBindings.Add(commandBinding);
            }
            (Application.Current.MainWindow as ApplicationMainWindow).SetInputElementCommandTarget(commandBinding.Command, this, add);
        }

        /// <summary>
        /// Forwards to whichever children exist, then to the base class.
        /// </summary>
        public override void HandleCustomEventSetup(bool add)
        {
            if (sucList != null)
            {
                sucList.HandleCustomEventSetup(add);
            }
            if (sucForm != null)
            {
                sucForm.HandleCustomEventSetup(add);
            }
            base.HandleCustomEventSetup(add);
        }

        /// <summary>
        /// Called when the screen is activated or deactivated. sucList is used without a null
        /// check, so it must be set by then; sucForm is optional.
        /// </summary>
        public override void HandleCustomEventSetupOnActivation(bool add)
        {
            sucList.HandleCustomEventSetupOnActivation(add);
            if (sucForm != null)
            {
                sucForm.HandleCustomEventSetupOnActivation(add);
            }

            base.HandleCustomEventSetupOnActivation(add);
        }



        #region Private Event handlers

        /// <summary>
        /// Shared path for New and Copy: resolve pending changes, lock the form record, then let
        /// NewRecord build the record. If NewRecord returns false, as the base version does, the
        /// lock taken just before is released.
        /// </summary>
        internal void HandleNew(bool copySelected)
        {
            if (QuerySave().IsCanceled)
            {
                return;
            }
            // In multi-user mode HandleLock can refuse, and then no record is created.
            if (sucForm != null && !sucForm.HandleLock(true))
            {
                return;
            }

            if (NewRecord(copySelected))
            {
                // Since new records does not get valid at once
                // its easier to show only forms when we create a new record for ex.
                if (GetFormSucXamlObject() != null)
                {
                    if (HasForm && !this.IsFormVisible)
                    {
                        // Raised as an action, not called directly. ExecuteCommand handles
                        // ExecuteChangeContent by calling ShowSucContent while the screen is
                        // active.
                        MucOnRaiseExecuteMucAction(MainContentAction.ExecuteChangeContent, new ChangeContentObj(ChangeContent.OnlyForm));
                    }
                    sucForm.SetFocusToDefault();
                }
            }
            else
            {
                if (sucForm != null)
                {
                    sucForm.HandleUnlock();
                }

            }
        }


        // Diffrent muc on this level need to override these
        // Not doing anything is disable command in amw
        private void HandleCloseExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            // Quit asks about saving first, so closing never silently drops changes.
            Quit();
            e.Handled = true;
        }
        private void HandleCloseCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        protected virtual void HandleNewExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            // New and Copy differ only in the copySelected flag passed to HandleNew.
            HandleNew(false);
        }
        protected virtual void HandleCopyExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            HandleNew(true);
        }
        /// <summary>
        /// Only the session flag decides; selection and modification state play no part.
        /// </summary>
        protected virtual void HandleNewCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // You can add new assets even if you have no premissions to modify
            e.CanExecute = App.CurrentSession.ServerDatabase;
        }
        /// <summary>
        /// Copy needs a selected object. With none, it is still allowed when a form exists and its
        /// content control is Collapsed; for example, an empty list in list-only mode still enables
        /// Copy.
        /// </summary>
        protected virtual void HandleCopyCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // You can add new assets even if you have no premissions to modify
            if (!App.CurrentSession.ServerDatabase)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = this.pLBase.SelectedBase != null;
            if (!e.CanExecute)
            {
                bool canExecute = HasForm && this.GetFormSucXamlObject() != null && this.GetFormSucXamlObject().Visibility.Equals(Visibility.Collapsed);  //No items == form hidden 
                e.CanExecute = canExecute;
            }
        }
        /// <summary>
        /// Moving focus forward and then back makes the focused editor lose focus, so a binding
        /// that updates on lost focus writes its value before SavePendingChanges reads the data.
        /// </summary>
        protected virtual void HandleSaveExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            // Preserv focus to get focused control to updata, by using prop. changed for Save/Undo buttons in muc
            FocusNavigationDirection fnd = FocusNavigationDirection.Next;
            IInputElement ie = Keyboard.FocusedElement;
            this.MoveFocus(new TraversalRequest(fnd));

            if (ie is FrameworkElement)
            {
                (ie as FrameworkElement).Focusable = true;
                Keyboard.Focus(ie);
            }

            // The boolean result is ignored; SaveRecord shows its own validation and commit
            // messages.
            SavePendingChanges();
            e.Handled = true;
        }

        protected void HandleSaveCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Save is enabled only while pLBase reports modifications.
            e.CanExecute = pLBase.IsDataModified;
        }

        protected virtual void HandleOpenFormExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            ShowSucContent(ChangeContent.OnlyForm);
            e.Handled = true;
        }

        /// <summary>
        /// Enabled only in list-only mode, with the selected index inside the list. The selection
        /// must also be empty, or valid and unmodified. For example, index 0 with an empty list
        /// gives 0 &lt; 0, which is false.
        /// </summary>
        protected virtual void HandleOpenFormCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            if (!contentMode.Equals(ChangeContent.OnlyList))
            {
                e.CanExecute = false;
                return;
            }

            bool earg = true;
            // Must dupl this in SucList >>
            earg = earg && this.pLBase.EntityListSelectedIndex >= 0 && this.pLBase.EntityListSelectedIndex < this.pLBase.BusinessObjectList.Count;
            // Or nothing is selected or a valid and non modified item is selected
            earg = earg && (this.pLBase.SelectedBase == null || (this.pLBase.IsValidData && !this.pLBase.IsDataModified));
            e.CanExecute = earg;
        }


        /// <summary>
        /// In multi-user mode the form must allow the delete first. DeleteRecord then runs before
        /// HandleAfterDeleteRecord, which forwards to the form when one exists.
        /// </summary>
        private void HandleDeleteExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            if (App.IsMultiUser && !CanDeleteRecord())
            {
                return;
            }
            // muc has to save its state after delete
            DeleteRecord(); // Delete calls NotifyMUCModified() causing savebutton to become enabeled. Must be called before save!
            HandleAfterDeleteRecord();
            e.Handled = true;
        }

        /// <summary>
        /// Allowed on a server database, or on CustomerMuc regardless of that flag. The index and
        /// validity rule is the same one OpenForm uses.
        /// </summary>
        protected virtual void HandleDeleteCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            if (!App.CurrentSession.ServerDatabase && !(this is CustomerMuc))
            {
                e.CanExecute = false;
                return;
            }
            // To many null prop. Must be made mandatory in set.
            e.CanExecute = this.pLBase.EntityListSelectedIndex >= 0 && this.pLBase.EntityListSelectedIndex < this.pLBase.BusinessObjectList.Count && (this.pLBase.SelectedBase == null || (this.pLBase.IsValidData && !this.pLBase.IsDataModified));
        }

        /// <summary>
        /// Switches layout only after pending changes are resolved. A cancelled save question still
        /// marks the command handled, so it does not bubble further. Commands that are not
        /// CustomRoutedUICommand are left unhandled.
        /// </summary>
        private void HandlePageViewExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command is CustomRoutedUICommand)
            {
                if (!QuerySave().IsCanceled)
                {
                    switch ((e.Command as CustomRoutedUICommand).CommandId)
                    {
                        case CustomCommands.CommandId.DisplayFormOnly:
                            MucOnRaiseExecuteMucAction(MainContentAction.ExecuteChangeContent, new ChangeContentObj(ChangeContent.OnlyForm));
                            break;
                        case CustomCommands.CommandId.DisplayListOnly:
                            MucOnRaiseExecuteMucAction(MainContentAction.ExecuteChangeContent, new ChangeContentObj(ChangeContent.OnlyList));
                            break;
                        case CustomCommands.CommandId.DisplayListUpFormDown:
                            MucOnRaiseExecuteMucAction(MainContentAction.ExecuteChangeContent, new ChangeContentObj(ChangeContent.ListUpFormDown));
                            break;
                    }
                }
                e.Handled = true;
            }
        }

        private void HandlePageViewCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Target index comes from BrowseSupport, which the CanExecute handler also uses. Pending
        /// changes are resolved before the grid selection moves.
        /// </summary>
        private void HandleBrowseRecordExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            int newDataGridIndex;
            if (BrowseSupport(e.Command, out newDataGridIndex))
            {
                // Handle pending changes, User canseled by esc!
                if (QuerySave().IsCanceled)
                {
                    return;
                }
                ExtDataGrid listDataGrid = this.GetListDataGrid();
                if (listDataGrid == null)
                {
                    return;
                }
                listDataGrid.SelectedIndex = newDataGridIndex;
                if (this.IsListVisible)
                {
                    // Done only while the list is shown, so the grid's current cell follows the
                    // new selection.
                    Utilities.SyncCurrentGridCell(listDataGrid);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shares BrowseSupport with the executed handler, so for example Next is disabled on the
        /// last row and First on the first.
        /// </summary>
        private void HandleBrowseRecordCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            int newDataGridIndex;
            e.CanExecute = BrowseSupport(e.Command, out newDataGridIndex);
        }

        /// <summary>
        /// Returns true only for a real move inside the list. With 5 items and row 4 selected, Next
        /// gives 5, which fails 5 &lt; 5; Previous on row 0 gives -1; First on row 0 equals the old
        /// index. All three return false.
        /// </summary>
        private bool BrowseSupport(ICommand command, out int newDataGridIndex)
        {
            newDataGridIndex = -1;

            if (this.IsFormVisible)
            {
                // If no current item (list is empty) new can be executed
                // We can no move if the current item is new
                if (pLBase.SelectedBase == null || (pLBase.SelectedBase != null && pLBase.SelectedBase.IsNew))
                {
                    return false;
                }
            }
            ExtDataGrid listDataGrid = this.GetListDataGrid();
            if (listDataGrid == null)
            {
                newDataGridIndex = -1;
                return false;
            }
            int oldIndex = listDataGrid.SelectedIndex;

            // Starting from the old index means an unknown command leaves the two equal, and the
            // final check then returns false.
            newDataGridIndex = oldIndex;
            if (command is CustomRoutedUICommand)
            {
                switch ((command as CustomRoutedUICommand).CommandId)
                {
                    case CustomCommands.CommandId.FirstRecord:
                        newDataGridIndex = 0;
                        break;
                    case CustomCommands.CommandId.PreviousRecord:
                        newDataGridIndex--;
                        break;
                    case CustomCommands.CommandId.NextRecord:
                        newDataGridIndex++;
                        break;
                    case CustomCommands.CommandId.LastRecord:
                        if (this.pLBase.BusinessObjectList != null)
                        {
                            // A null list leaves the old index in place. The final check then
                            // fails on the null list anyway.
                            newDataGridIndex = this.pLBase.BusinessObjectList.Count - 1;
                        }
                        break;
                }
            }
            return (this.pLBase.BusinessObjectList != null && newDataGridIndex >= 0 && newDataGridIndex < this.pLBase.BusinessObjectList.Count && newDataGridIndex != oldIndex);
        }

        protected virtual void HandleRefreshExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            // Skips silently when modified; HandleRefreshCanExecute already disables the command
            // in that state.
            if (!pLBase.IsDataModified)
            {
                Refresh();
            }
        }

        protected virtual void HandleRefreshCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (!pLBase.IsDataModified);
        }

        /// <summary>
        /// Acts only on the active screen and marks every action handled, including ones with no
        /// case below. The Delete action calls DeleteRecord directly, without the multi-user check
        /// or the after-delete step that HandleDeleteExecuted runs.
        /// </summary>
        public override void ExecuteCommand(object sender, ExecuteMucActionRoutedEventArgs e)
        {
            if (this.IsActive)
            {
                e.Handled = true;
                switch (e.Action)
                {
                    case MainContentAction.ExecuteChangeContent:
                        // e.Data must be a ChangeContentObj; anything else gives null, and reading
                        // cco.Data then throws.
                        ChangeContentObj cco = e.Data as ChangeContentObj;
                        ShowSucContent(cco.Data);
                        break;
                    // Actions from rbMenu ->
                    // Select
                    case MainContentAction.SelectInListOrGrid:
                        if (this.sucList != null)
                        {
                            ExtDataGrid lDG = this.sucList.ListDataGrid;
                            if (lDG != null)
                            {
                                // e.Data is cast directly to BusinessObject, so this action
                                // requires exactly that type.
                                lDG.SelectedItem = (BusinessObject)e.Data;
                            }
                        }

                        break;
                    case MainContentAction.SelectId:
                        if (this.sucList != null)
                        {
                            ExtDataGrid lDG = this.sucList.ListDataGrid;
                            if (lDG != null)
                            {
                                // e.Data carries a nullable Guid that is looked up in pLBase's
                                // list. The result is assigned as the grid selection.
                                BusinessObject bo = pLBase.FindBusinessObjectInList((Guid?)e.Data);
                                lDG.SelectedItem = bo;
                            }
                        }

                        break;
                    case MainContentAction.Delete:
                        DeleteRecord();
                        break;
                }
            }
        }

        private void HandleColumnSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Both column commands delegate to the list's column helper when it exists.
            if (this.sucList != null && this.sucList.columnUtil != null)
            {
                this.sucList.columnUtil.HandleSelectColumns();
            }
        }
        private void HandleColumnSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only while the list is shown and its column helper reports that it can show
            // settings.
            e.CanExecute = this.IsListVisible && this.sucList.columnUtil != null && this.sucList.columnUtil.CanHandleColumnSettings;
        }

        protected virtual void HandleCopyToExcelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export needs a list grid with at least one row.
            e.CanExecute = this.GetListDataGrid() != null && this.GetListDataGrid().Items.Count > 0;
        }

        protected virtual string ExportListTitle
        {
            // Empty by default; subclasses supply the title passed to the export.
            get { return string.Empty; }
        }

        protected virtual void HandleCopyToExcelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ExtDataGrid dgSource = this.GetListDataGrid();
            bool addAssetInfoToHeader = false;
            // The header flag is false; the 0 and false arguments are passed as they stand.
            ExcelUtil.CreateNewExcelFromDataGrid(dgSource, addAssetInfoToHeader, 0, false, ExportListTitle);
        }

        private void HandleRestoreColumnSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.sucList != null && this.sucList.columnUtil != null)
            {
                this.sucList.columnUtil.HandleRestoreColumns();
            }
        }
        private void HandleRestoreColumnSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsListVisible && this.sucList.columnUtil != null;
        }

        #endregion Event handlers

        /// <summary>
        /// Assigns both children to their content controls on every call, then sets visibility,
        /// radio buttons, focus, the form border and grid limits. Rows and columns 0, 1 and 2 are
        /// list, splitter and form. Limits go on rows and columns alike, so both TestCode
        /// arrangements collapse the same way.
        /// </summary>
        internal virtual void ShowSucContent(ChangeContent cc)
        {

            try
            {
                ContentControl listSucXamlObject = this.GetListSucXamlObject();
                ContentControl formSucXamlObject = this.GetFormSucXamlObject();
                Grid grid = this.GetGridSucXamlObject();

                // Max size for row and column 0, the list side. It is unlimited unless OnlyForm
                // sets a cap.
                double tempMaxSize = double.PositiveInfinity;
                // Max size for row and column 2, the form side. OnlyList caps it at 0 so the form
                // takes no space.
                double tempMaxSizeForReset = double.PositiveInfinity;

                // Max size of the splitter row and column. It stays 3 only when both parts are
                // shown.
                double gridSpliterHight = 3;

                // >>
                RadioButton rb1 = this.GetListAndFormRBXamlObject();
                RadioButton rb2 = this.GetListOnlyRBXamlObject();
                RadioButton rb3 = this.GetFormOnlyRBXamlObject();


                listSucXamlObject.Content = sucList;
                if (HasForm)
                {
                    formSucXamlObject.Content = sucForm;
                }

                // Thickness is a struct, so this is a copy. The form's border changes only when
                // the copy is assigned back after the switch.
                Thickness pThickness = new Thickness();
                if (sucForm != null)
                {
                    pThickness = sucForm.BorderThickness;
                    pThickness.Top = 1;
                    pThickness.Bottom = 1;
                }

                switch (cc)
                {
                    case ChangeContent.ListUpFormDown:
                        listSucXamlObject.Visibility = Visibility.Visible;
                        formSucXamlObject.Visibility = Visibility.Visible;
                        rb1.IsChecked = true;
                        rb2.IsChecked = false;
                        rb3.IsChecked = false;
                        try
                        {
                            // Set in every visible mode, so changing the selected index also loads
                            // the selected object.
                            pLBase.LoadSelectedOnSelectedIndexChanges = true;
                        }
                        catch (Exception e)
                        {
                            Util.Diagnostics.Trace.Write("Exception in ShowSucContent, see LoadSelectedOnSelectedIndexChanges and .");
                            Util.Diagnostics.Debug.ExceptionAlert(e);
                            throw e;
                        }
                        sucList.SetFocusToDefault();
                        break;
                    case ChangeContent.OnlyList:
                        listSucXamlObject.Visibility = Visibility.Visible;
                        if (HasForm)
                        {
                            formSucXamlObject.Visibility = Visibility.Collapsed;
                            rb1.IsChecked = false;
                            rb2.IsChecked = true;
                            rb3.IsChecked = false;
                            try
                            {
                                pLBase.LoadSelectedOnSelectedIndexChanges = true;
                            }
                            catch (Exception e)
                            {
                                Util.Diagnostics.Trace.Write("Exception in ShowSucContent, see LoadSelectedOnSelectedIndexChanges and .");
                                Util.Diagnostics.Debug.ExceptionAlert(e);
                                throw e;
                            }
                        }

                        // OnlyList caps the form side and the splitter at 0, while the list side
                        // stays unlimited and takes the whole grid.
                        tempMaxSizeForReset = 0;
                        gridSpliterHight = 0;
                        sucList.SetFocusToDefault();

                        if (HasForm)
                        {
                            // This little fix beacuse of the scrolling bug in the datagrid.
                            // Dont know why this works.
                            // Have to dupliacte this here becuass when datagrid completly is setting up form is visible
                            sucList.datagrid_ScrollFix();
                        }
                        break;
                    case ChangeContent.OnlyForm:
                        listSucXamlObject.Visibility = Visibility.Collapsed;
                        formSucXamlObject.Visibility = Visibility.Visible;
                        // OnlyForm removes the splitter. CheckListEditMuc caps the list side at 0,
                        // and other screens cap it at 62 and drop the form's top border.
                        tempMaxSize = 0;
                        gridSpliterHight = 0;

                        if (!(this is CheckListEditMuc))
                        {
                            tempMaxSize = 62; // Two row heigth
                            pThickness.Top = 0;
                        }
                        rb1.IsChecked = false;
                        rb2.IsChecked = false;
                        rb3.IsChecked = true;
                        pLBase.LoadSelectedOnSelectedIndexChanges = true;
                        sucForm.SetFocusToDefault();
                        break;
                    // GotoForm only focuses the form if it is already shown. Otherwise it recurses
                    // into OnlyForm and returns, so it never reaches the border and grid steps on
                    // its own.
                    case ChangeContent.GotoForm:
                        if (formSucXamlObject.Visibility == Visibility.Visible)
                        {
                            sucForm.SetFocusToDefault();
                        }
                        else
                        {
                            ShowSucContent(ChangeContent.OnlyForm);
                        }
                        return;
                }

                if (sucForm != null)
                {
                    sucForm.BorderThickness = pThickness;
                }
                // Also reached for None, which changes no visibility but resets the limits to
                // infinity and 3.
                SetLastListFormMode(cc);
                if (grid != null)
                {
                    // Only the split mode resets the star heights. Other modes keep the heights
                    // and rely on the max limits, so a row capped at 0 takes no space.
                    if (cc == ChangeContent.ListUpFormDown)
                    {
                        grid.RowDefinitions[0].Height = GetListFormRatioList();
                        grid.RowDefinitions[2].Height = GetListFormRatioForm();
                    }
                    // Let the new sizes/ ratio take presedence over default ones.
                    grid.RowDefinitions[0].MaxHeight = tempMaxSize;
                    grid.RowDefinitions[1].MaxHeight = gridSpliterHight;
                    grid.RowDefinitions[2].MaxHeight = tempMaxSizeForReset;

                    // Column limits copy the row limits so a side-by-side arrangement collapses in
                    // the same way.
                    grid.ColumnDefinitions[0].MaxWidth = tempMaxSize;
                    grid.ColumnDefinitions[1].MaxWidth = gridSpliterHight;
                    grid.ColumnDefinitions[2].MaxWidth = tempMaxSizeForReset;
                }
            }
            catch (Exception e)
            {
                // Every failure is reported through ExceptionAlert and then rethrown to the
                // caller.
                Util.Diagnostics.Debug.ExceptionAlert(e);
                throw e;
            }
        }

        protected void Quit()
        {
            // The close request reaches the main window only when the user does not cancel the
            // save question.
            if (!QuerySave().IsCanceled)
            {
                MucOnRaiseExecuteAmwAction(MainWindowAction.Quit);
            }
        }

        // Null is nothing to save
        // NewRecord called from List or Form.
        // No diff to changed if new is colled before someting has been changed (is there?)
        // Diffs when new is called from a form, then fields must be enabled for new input.
        // Diff if form has new as defult focus.
        // If list has focus a record can be opened for edit after new
        // No diff, the set IsDataModified = true to give this behavior in list
        // When edit isnew cleared set to modified
        // Do we have to convert a new item for this
        // return true if possible to create new record else record selected and ask for save if needed
        // then return true.
        protected virtual bool NewRecord(bool copySelected)
        {
            // Base screens cannot create records; HandleNew then releases the lock it just took.
            return false;
        }

        /// <summary>
        /// Empty here. Both delete paths call it, and subclasses do the actual removal.
        /// </summary>
        protected virtual void DeleteRecord()
        {
        }

        // This refresh listsuc, formsuc and pl. But NOT from Deveoper menus
        // 
        protected virtual void Refresh()
        {
            // Children are refreshed before pLBase and the view, and focus then returns to
            // whichever child is visible. A cancelled save question skips all of it.
            int perfTest = Util.Diagnostics.Trace.PerformanceTestStart("ListFormMucBase.Refresh()");
            if (!QuerySave().IsCanceled)
            {
                FocusSupport.SetFocusToFirstTabStop(this);

                if (sucList != null)
                {
                    sucList.RefreshSuc();
                }
                if (sucForm != null)
                {
                    sucForm.RefreshSuc();
                }
                pLBase.RefreshAll();
                RefreshView();
                if (IsListVisible)
                {
                    sucList.SetFocusToDefault();
                }
                else if (IsFormVisible)
                {
                    sucForm.SetFocusToDefault();
                }
            }
            Util.Diagnostics.Trace.PerformanceTestStop(perfTest);
        }

        // Hanterar ev recordlocks, skriver till databasen autoid regnas ev ut, standardfält hanteras
        // kollar om det finns fel innan sparsa
        // Is called from form ex (user)
        internal bool SaveRecord()
        {
            #region Last prepare >>
            // Steps run in a fixed order: prepare, validate, prepare again, commit, then the
            // after-save hooks. Any false result ends the save and returns false.
            if (!pLBase.PrepareForSaveBeforeValidate(this))
            {
                return false;
            }

            #endregion

            #region Validate >>
            // A failed validation marks the fields on the form and shows the error dialog. When
            // ShowErrorDlg returns true, saving goes on past validation; when it returns false,
            // focus moves to the first error and nothing is saved.
            if (!pLBase.Validate())
            {
                if (sucForm != null)
                {
                    sucForm.MarkErrorsAndWarnings();
                }

                if (!ShowErrorDlg("Sidan innehåller följande fel eller varningar"))
                {
                    // Only the first error description is used to place focus.
                    if (pLBase.SelectedBase.ErrorDescriptions.Count > 0)
                    {
                        ErrorDescription ed = pLBase.SelectedBase.ErrorDescriptions[0];
                        TabItem tabItemToSelect;
                        // Finds the control bound to the error's property and the tab item that
                        // holds it, if any.
                        IErrorSupport es = Bureau.UserControls.FormSucBase.FindErrorElement(sucForm, ed.SourcePropertyName, out tabItemToSelect);  // Deduce sourcePropertyName from form instead.
                        if (es != null)
                        {
                            if (tabItemToSelect != null)
                            {
                                // Without this == false, because show... makes two selecteds - one outside and one is dulplicated of your choose
                                tabItemToSelect.IsSelected = true;
                                // Run after selecting the tab so its content is laid out before
                                // focus moves into it.
                                sucForm.UpdateLayout();
                            }
                            if (es is Control)
                            {
                                FocusSupport.SetFocusToControl(es as Control);
                            }
                        }
                    }
                    return false;
                }
            };
            #endregion

            #region Save, commit and refresh. Then message if any exeptions

            if (!pLBase.PrepareForSaveAfterValidate(this))
            {
                return false;
            }

            bool hasSortedOrGroupedListChanged = false;
            {
                // Read before the commit; after a successful save it decides whether a full
                // refresh and re-sort are needed.
                if (sucList is IGroupable)
                {
                    // HACK after 2 years. To continue with users as they have been used ...
                    hasSortedOrGroupedListChanged = (sucList as IGroupable).HasGroupChanged();
                }
            }

            // The using block disposes the WaitCursor on both the failure return and the normal
            // exit.
            using (new WaitCursor())
            {
                // Here we either update record. Throw and error mesage or return with item is connceled.
                OpStatus opStat = pLBase.CommitChangesOrNewRecord(this);
                // A failed commit shows the status text and leaves the pending changes in place.
                if (!opStat.IsOK)
                {
                    WPFUtil.Message.Message.Error(opStat.ToString());
                    return false;
                }
            }

            // Prepare for reset of command source (savebutton) after updates of backend commit
            if (Keyboard.FocusedElement is Button)
            {
                // Only when focus sits on a button bound to the Save command does focus move to
                // the form's default control.
                Button p = Keyboard.FocusedElement as Button;
                if (p.Command != null && p.Command is CustomRoutedUICommand)
                {
                    if ((p.Command as CustomRoutedUICommand).CommandId == CustomCommands.CommandId.Save)
                    {
                        sucForm.SetFocusToDefault();
                    }
                }
            }

            // Runs before any refresh, so the form's after-save handling sees the committed state.
            HandleAfterSave();

            // Have to do complete refresh when sorted and group conditions changed.
            if (hasSortedOrGroupedListChanged)
            {

                // Refresh reloads the data, and SortList then reapplies the list's sorting.
                Refresh();

                sucList.SortList();
            }

            #endregion
            return true;
        }


        #region IPLRecalcable methods

        /// <summary>
        /// Records on the helper that a save query happened, then asks Yes, No or Cancel with
        /// Cancel as the default.
        /// </summary>
        public QuerySaveResult QuerySave()
        {
            PLRecalcableHelper.SetQuerySaveDone();
            return HandleQuerySave(true);
        }

        /// <summary>
        /// Offers only OK and Cancel. OK is mapped to Yes, so this variant has no discard path.
        /// </summary>
        public QuerySaveResult QuerySaveYesCancel()
        {
            PLRecalcableHelper.SetQuerySaveDone();
            return HandleQuerySave(false);
        }

        // Virtual
        protected virtual bool HasPendingChanges()
        {
            // Only the selected object counts, so changes to other list entries do not trigger the
            // question.
            return this.pLBase.SelectedBase != null && this.pLBase.GetIsModifiedFromBusinessObject(this.pLBase.SelectedBase);
        }

        protected virtual bool SavePendingChanges()
        {
            // Subclasses can override this; QuerySave and the Save command both go through it.
            return SaveRecord();
        }

        protected virtual void UndoPendingChanges()
        {
            // Undo runs before the after-undo hook, so the form sees restored values.
            pLBase.UndoChanges();
            HandleAfterUndo();
        }

        /// <summary>
        /// Without pending changes it returns No and reports no user interaction. Otherwise Yes
        /// followed by a successful save gives Yes, and a failed save gives Cancel. No undoes the
        /// changes and gives No; any other result, such as closing the dialog, gives Cancel.
        /// </summary>
        private QuerySaveResult HandleQuerySave(bool bWithNoButton)
        {
            QuerySaveResult qs = new QuerySaveResult();
            qs.QuerySaveAnswer = QuerySaveAnswer.No;
            qs.UserInteractionDone = false;
            if (HasPendingChanges())
            {
                qs.UserInteractionDone = true;
                MessageBoxResult r;
                if (bWithNoButton)
                {
                    r = WPFUtil.Message.Message.Query("Vill du spara ändringarna?", MessageBoxButton.YesNoCancel, MessageBoxResult.Cancel);
                }
                else
                {
                    r = WPFUtil.Message.Message.Query("Vill du spara ändringarna?", MessageBoxButton.OKCancel, MessageBoxResult.None);
                    if (r == MessageBoxResult.OK)
                    {
                        r = MessageBoxResult.Yes;
                    }
                }
                if (r == MessageBoxResult.Yes)
                {
                    if (!SavePendingChanges())
                    {
                        qs.QuerySaveAnswer = QuerySaveAnswer.Cancel;
                    }
                    else
                    {
                        qs.QuerySaveAnswer = QuerySaveAnswer.Yes;
                    }
                }
                else if (r == MessageBoxResult.No)
                {
                    UndoPendingChanges();
                    qs.QuerySaveAnswer = QuerySaveAnswer.No;
                }
                else
                {
                    qs.QuerySaveAnswer = QuerySaveAnswer.Cancel;
                }
            }
            return qs;
        }

        protected bool IsMultiUserLocked()
        {
            // True only in multi-user mode with a form whose database lock exists and is held.
            return App.IsMultiUser && sucForm != null && sucForm.GetDBLock() != null && sucForm.GetDBLock().IsLocked;
        }

        #endregion

        #region Test Codes

        /// <summary>
        /// The local sucList and sucForm here are the content controls, not the child fields.
        /// ShowSucContent runs first to release the grid limits; then list, splitter and form are
        /// stacked in rows 0 to 2 across all three columns, with a 3-pixel horizontal splitter.
        /// </summary>
        protected void TestCodeArrangeListTop(MenuItem testCodeListTopMenuItem, MenuItem testCodeListLeftMenuItem, GridSplitter gridSplitter)
        {
            if (!HasForm)
            {
                return;
            }

            ContentControl sucList = this.GetListSucXamlObject();
            ContentControl sucForm = this.GetFormSucXamlObject();

            ShowSucContent(ChangeContent.ListUpFormDown);

            Grid.SetRow(sucList, 0);
            Grid.SetRow(gridSplitter, 1);
            Grid.SetRow(sucForm, 2);

            Grid.SetColumn(sucList, 0);
            Grid.SetColumn(gridSplitter, 0);
            Grid.SetColumn(sucForm, 0);

            Grid.SetRowSpan(sucList, 1);
            Grid.SetRowSpan(gridSplitter, 1);
            Grid.SetRowSpan(sucForm, 1);

            Grid.SetColumnSpan(sucList, 3);
            Grid.SetColumnSpan(gridSplitter, 3);
            Grid.SetColumnSpan(sucForm, 3);

            gridSplitter.VerticalAlignment = VerticalAlignment.Center;
            gridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;

            // NaN width lets the horizontal splitter stretch across the full row.
            gridSplitter.Width = Double.NaN;
            gridSplitter.Height = 3;

            testCodeListTopMenuItem.IsChecked = true;
            testCodeListLeftMenuItem.IsChecked = false;
        }

        /// <summary>
        /// Mirror of the top arrangement: list, splitter and form go into columns 0 to 2 across all
        /// three rows, and the splitter becomes vertical.
        /// </summary>
        protected void TestCodeArrangeListLeft(MenuItem testCodeListTopMenuItem, MenuItem testCodeListLeftMenuItem, GridSplitter gridSplitter)
        {
            if (!HasForm)
            {
                return;
            }

            ContentControl sucList = this.GetListSucXamlObject();
            ContentControl sucForm = this.GetFormSucXamlObject();

            ShowSucContent(ChangeContent.ListUpFormDown);

            Grid.SetRow(sucList, 0);
            Grid.SetRow(gridSplitter, 0);
            Grid.SetRow(sucForm, 0);

            Grid.SetColumn(sucList, 0);
            Grid.SetColumn(gridSplitter, 1);
            Grid.SetColumn(sucForm, 2);

            Grid.SetRowSpan(sucList, 3);
            Grid.SetRowSpan(gridSplitter, 3);
            Grid.SetRowSpan(sucForm, 3);

            Grid.SetColumnSpan(sucList, 1);
            Grid.SetColumnSpan(gridSplitter, 1);
            Grid.SetColumnSpan(sucForm, 1);

            gridSplitter.VerticalAlignment = VerticalAlignment.Stretch;
            gridSplitter.HorizontalAlignment = HorizontalAlignment.Center;

            // A 3-pixel width matches the splitter column limit that ShowSucContent sets for the
            // split mode.
            gridSplitter.Width = 3;
            gridSplitter.Height = Double.NaN;


            testCodeListTopMenuItem.IsChecked = false;
            testCodeListLeftMenuItem.IsChecked = true;
        }
        #endregion


        #region Private and rd. methods


        #region Key handler

        /// <summary>
        /// Escape on unmodified data closes the screen through Quit. With modifications it asks
        /// only the save question and the screen stays open. The key event is not marked handled.
        /// </summary>
        protected void muc_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (!pLBase.IsDataModified)
                {
                    Quit();
                }
                else
                {
                    QuerySave();
                }
            }
        }

        #endregion


        public virtual void MakeRecordVisible(object bo)
        {
            if (this.sucList != null)
            {
                // Delegates to the list child; screens without a list do nothing.
                this.sucList.MakeRecordVisible(bo);
            }
        }

        #endregion Private methods
        #region Search Combobox

        protected void SetUpSearchCombo(string selectedValuePath, List<ListFieldEntry> dataGridFieldList)
        {
            // When the helper reports that setup did not happen, the list change subscription is
            // skipped.
            if (!searchComboHelper.SetUpSearchCombo(this, GetMucSearchCombo(), selectedValuePath, dataGridFieldList))
            {
                return;
            }
            // Rfresh list
            pLBase.PropertyChanged += new PropertyChangedEventHandler(MucSearchCombo_UpdateList);
        }

        /// <summary>
        /// Reacts only to a BusinessObjectList change notification. It copies the list into a new
        /// List&lt;object&gt; and hands that to the search combo.
        /// </summary>
        protected void MucSearchCombo_UpdateList(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("BusinessObjectList"))
            {
                return;
            }
            if (pLBase.BusinessObjectList != null && GetMucSearchCombo() != null)
            {
                List<object> objs = new List<object>();
                foreach (object o in pLBase.BusinessObjectList)
                {
                    objs.Add(o);
                }
                GetMucSearchCombo().SetItemsSource(objs);
            }
        }

        public void SetSearchComboItemAsSelectedRecord(object item)
        {
            // Maps the search combo's current selection to its list index, so the list and form
            // follow the combo.
            pLBase.EntityListSelectedIndex = pLBase.GetBOIndexFromBusinessObject(this.GetMucSearchCombo().SelectedItem);

            // A little breach with protection, but hey we know no one else can interfer
            if (IsListVisible)
            {
                sucList.SetFocusToDefault();
            }
            else if (IsFormVisible)
            {
                sucForm.SetFocusToDefault();
            }
        }

        public QuerySaveResult HandleSearchComboQuerySave()
        {
            // Same save question as QuerySave, made available to the search combo.
            return QuerySave();
        }

        #endregion

        #region IPLRecalcable Members

        /// <summary>
        /// Closes this screen's own search combo drop-down, then asks the list and the form in that
        /// order. The first cancel stops and returns Cancel; otherwise the answer is Yes.
        /// </summary>
        public override QuerySaveResult PLQuerySave()
        {
            // MUC can contain SearchComboboxes that must be able to QuerySave, and contain his own DropDowns!
            if (GetMucSearchCombo() != null && GetMucSearchCombo().IsDropDownOpen)
            {
                GetMucSearchCombo().IsDropDownOpen = false;     // Close muc combobox's own dropdown
            }

            // Dont have to test pl
            // this can be for mucs with only list suc (no form)
            QuerySaveResult qsr = new QuerySaveResult(QuerySaveAnswer.Cancel, false);
            if (this.sucList != null && (this.sucList as IPLRecalcable).PLQuerySave().IsCanceled)
            {
                qsr.QuerySaveAnswer = QuerySaveAnswer.Cancel;
                return qsr;
            }
            if (this.sucForm != null && (this.sucForm as IPLRecalcable).PLQuerySave().IsCanceled)
            {
                qsr.QuerySaveAnswer = QuerySaveAnswer.Cancel;
                return qsr;
            }

            qsr.QuerySaveAnswer = QuerySaveAnswer.Yes;
            return qsr;
        }

        #endregion

        #region IErrorReporter Members

        public override bool HasError()
        {
            // Reports the selected object's error state.
            return this.pLBase.SelectedBase.HasError;
        }

        public override string GetErrorTexts(bool addLineNumbers)
        {
            // Returns the selected object's error texts, called with true.
            return this.pLBase.SelectedBase.GetErrorTexts(true);
        }

        #endregion


        #region Virtual methods for sub mucs that wants to override behaviour to the right (and left) when deleting or saving
        // If form DeleteRecord()
        public virtual bool CanDeleteRecord()
        {
            // Without a form the answer is false, so HandleDeleteExecuted blocks deletes in
            // multi-user mode.
            return HasForm && sucForm.CanDeleteRecord();
        }

        public virtual void HandleAfterDeleteRecord()
        {
            // Forwarded to the form when one exists. Screens without a form do nothing here.
            if (HasForm)
            {
                this.sucForm.HandleAfterDeleteRecord();
                return;
            }
        }

        public virtual void HandleAfterSave()
        {
            // Called by SaveRecord after a successful commit and before any refresh.
            if (HasForm)
            {
                this.sucForm.HandleAfterSave();
            }
        }

        public virtual void HandleAfterUndo()
        {
            // Called by UndoPendingChanges right after pLBase discards the changes.
            if (HasForm)
            {
                this.sucForm.HandleAfterUndo();
            }
        }

        #endregion

        /// <summary>
        /// One instance can print a single item, a data grid or an object list. Each public entry
        /// stores its target and calls DoPrintObject, and PrintData then picks the stored target.
        /// </summary>
        protected class PrintHelper : Print
        {
            /// <summary>
            /// The single-item target is never cleared by PrintData; the grid and list targets are
            /// cleared after use.
            /// </summary>
            object itemToPrint;
            DataGrid dataGridToPrint;
            IEnumerable<object> objectsToPrint;

            public void PrintOneItem(string settings, object itemToPrint, OutputDeviceEnum outputDevice, bool printPreview, string title)
            {
                this.itemToPrint = itemToPrint;
                DoPrintObject(settings, outputDevice, printPreview, title);
            }

            public void PrintAllDataGridItems(string settings, DataGrid dataGrid, OutputDeviceEnum outputDevice, bool printPreview, string title)
            {
                this.dataGridToPrint = dataGrid;
                DoPrintObject(settings, outputDevice, printPreview, title);
            }

            public void PrintItems(string settings, IEnumerable<object> objects, OutputDeviceEnum outputDevice, bool printPreview, string title)
            {
                this.objectsToPrint = objects;
                DoPrintObject(settings, outputDevice, printPreview, title);
            }

            protected void PrintField(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld)
            {
                // Prints the label at posLabel and the value at posFld, both left-aligned, and
                // stays on the same line.
                PrintField(PrintValueLabel, PrintValueFld, posLabel, posFld, false, true);
            }
            protected void PrintFieldNLIfValueExists(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld)
            {
                // A non-empty value prints label and value and ends the line. An empty value
                // prints only a blank line, label included, so the layout keeps its line count.
                if (PrintValueFld != String.Empty)
                {
                    PrintField(PrintValueLabel, PrintValueFld, posLabel, posFld, true, true);
                }
                else
                {
                    LPNewLine();
                }
            }
            protected void PrintFieldNL(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld)
            {
                // Same as the short overload but ends the line afterwards.
                PrintField(PrintValueLabel, PrintValueFld, posLabel, posFld, true, true);
            }
            /// <summary>
            /// Prints nothing when PrintMe is false, so callers can pass a condition instead of
            /// wrapping the call in an if.
            /// </summary>
            protected void PrintField(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld, bool NewLine, bool PrintMe)
            {
                if (PrintMe)
                {
                    LPLeft(posLabel, PrintValueLabel);
                    LPLeft(posFld, PrintValueFld);
                    if (NewLine)
                    {
                        LPNewLine();
                    }
                }
            }

            /// <summary>
            /// Same as PrintField except the value is right-aligned at posFld.
            /// </summary>
            protected void PrintFieldRight(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld, bool NewLine, bool PrintMe)
            {
                if (PrintMe)
                {
                    LPLeft(posLabel, PrintValueLabel);
                    LPRight(posFld, PrintValueFld);
                    if (NewLine)
                    {
                        LPNewLine();
                    }
                }
            }

            /// <summary>
            /// Two label and value pairs on one line, followed by a single line break.
            /// </summary>
            protected void PrintRow(string PrintValueLabel1, string PrintValueFld1, int posLabel1, int posFld1, string PrintValueLabel2, string PrintValueFld2, int posLabel2, int posFld2)
            {
                PrintField(PrintValueLabel1, PrintValueFld1, posLabel1, posFld1, false, true);
                PrintField(PrintValueLabel2, PrintValueFld2, posLabel2, posFld2, false, true);
                LPNewLine();
            }

            /// <summary>
            /// Section headers always start at position 0.
            /// </summary>
            protected void PrintSectionHeader(string SectionHeader)
            {
                LPLeft(0, SectionHeader);
                LPNewLine();
            }

            protected void PrintSectionHeader(string sectionHeader1, string sectionHeader2, int pos2)
            {
                LPLeft(0, sectionHeader1);
                LPLeft(pos2, sectionHeader2);
                LPNewLine();
            }

            /// <summary>
            /// Chooses by priority: the data grid first, then the object list, then the single
            /// item. The grid target is cleared after use in both collection branches.
            /// </summary>
            public override bool PrintData(int printInfo)
            {
                if (this.dataGridToPrint != null)
                {
                    bool rv = PrintDataAllDataGridItems(this.dataGridToPrint, printInfo);
                    this.dataGridToPrint = null;
                    return rv;
                }
                if (this.objectsToPrint != null)
                {
                    bool rv = PrintDataObjects(this.objectsToPrint, printInfo);
                    // The object list field is cleared after printing, so a later single-item print
                    // on the same helper does not reuse it.
                    this.dataGridToPrint = null;
                    this.objectsToPrint = null;
                    return rv;
                }
                return PrintDataOneItem(this.itemToPrint, printInfo);
            }

            protected virtual bool PrintDataOneItem(object selectedItem, int printInfo)
            {
                // Base versions print nothing and return false; subclasses override the ones they
                // use.
                return false;
            }

            protected virtual bool PrintDataAllDataGridItems(DataGrid dataGrid, int printInfo)
            {
                return false;
            }

            protected virtual bool PrintDataObjects(IEnumerable<object> objectsToPrint, int printInfo)
            {
                return false;
            }
        }
    }
}
