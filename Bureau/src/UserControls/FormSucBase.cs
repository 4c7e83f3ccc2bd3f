/*
 * Base control for record forms. It clears and marks validation errors on controls in its logical
 * tree, decides whether an edit may start, and manages a database record lock in multi-user mode.
 * Validation results come from the selected business object's ErrorDescriptions and are matched to
 * IErrorSupport controls by SourcePropertyName. A control's normal tooltip is stashed while the
 * error text is shown and restored on reset. PLQueryChange gates editing by taking the lock for an
 * existing record through HandleLock; HandleUnlock releases it after save, delete or undo.
 * ReloadSelectedFirstInPLQueryChange refreshes the selected record while keeping the focused
 * control's state, and reports whether editing may continue.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using Bureau.Dialogs;
using System.Diagnostics;
using System.Threading;

using Bureau.KlientDLL;
using Util.DataTypeExtension;

using WPFUtil.Validation;

#endregion

namespace Bureau.UserControls
{
    /// <summary>
    /// Base class for forms, has some validation stuff.
    /// </summary>
    public class FormSucBase : SubUserControl
    {
        /// <summary>
        /// Lock for the record being edited. It is null unless the lock-type constructor ran while
        /// App.IsRunning. Lock members read it through GetDBLock, and a null lock makes them skip
        /// locking: IsLocked and HandleLock both return true.
        /// </summary>
        public Bureau.KlientDLL.DBLock dbLock;

        /// <summary>
        /// Static, so every form shares it. It is set while ReloadSelectedFirstInPLQueryChange
        /// refreshes and cleared in that method's finally block.
        /// </summary>
        public static bool isDuringReloadSelectedFirstInPLQueryChange = false;
        /// <summary>
        /// Cleared at the start of each reload. If code run during RefreshSelected sets it to true,
        /// the reload returns false.
        /// </summary>
        public static bool DoReturnFalseInReloadSelectedFirstInPLQueryChange = false;
        /// <summary>
        /// Combo box with an open drop-down inside a data grid cell, set outside this class. When
        /// it is non-null, the reload restores the grid row and column and reopens the drop-down,
        /// instead of saving keyboard focus state.
        /// </summary>
        public static ComboBox ComboBoxDuringDropDownInDataGrid = null;
        /// <summary>
        /// Per-instance guard against re-entry. A nested call made during a reload returns true at
        /// once.
        /// </summary>
        private bool stopRecReload = false;

        #region Constructors

	        public FormSucBase()
            : base()
        {

            this.dbLock = null;
        }

        public FormSucBase(Alsavan.ManagedDBLock.LockType lockType) : this()
        {
            // When the application is not running, no lock is created and dbLock stays null, so
            // locking is skipped for this form.
            if (!App.IsRunning)
            {
                return;
            }

            this.dbLock = new Bureau.KlientDLL.DBLock(lockType);
        }

        #endregion Constructors


        #region Thread management

        /// <summary>
        /// Virtual, so a derived form can supply a different lock. All locking members below read
        /// the lock through this method, not through the field.
        /// </summary>
        public virtual DBLock GetDBLock()
        {
            return this.dbLock;
        }

        #endregion Thread management


        #region Validation

        public override void PLValidate(Object sender, System.EventArgs e)
        {
            // Resets only the sender's error and warning state and restores its tooltip; no
            // validation rules run here.
            ResetErrorsAndWarnings(sender);
        }

        /// <summary>
        /// Mark up validation errors and warnings on controls bound to group controls.
        /// </summary>
        public void MarkErrorsAndWarnings()
        {
            // Clears every mark in the form first, so errors fixed since the last pass disappear.
            // Each ErrorDescription then marks the first matching control found by a depth-first
            // search, and descriptions with no matching control are skipped.
            this.UnmarkErrorsAndWarnings(this);
            foreach (Util.DataClasses.ErrorDescription err in this.GetPLBase().SelectedBase.ErrorDescriptions)
            {
                IErrorSupport error = FindErrorElement(this, err.SourcePropertyName);
                if (error != null)
                {
                    error.HasError = (err.Severity == Util.DataClasses.ErrorDescription.ErrorSeverity.Error);
                    error.HasWarning = (err.Severity == Util.DataClasses.ErrorDescription.ErrorSeverity.Warning);
                    error.ErrorText = err.Text;
                    // Appends the error text to any existing tooltip, with a blank line between
                    // them. For example, tooltip "Amount" and error "Required" give
                    // "Amount\r\n\r\nRequired". The original tooltip is stored so
                    // ResetErrorsAndWarnings can put it back; when there was none, the "#null#"
                    // marker is stored instead.
                    if (error is FrameworkElement)
                    {
                        FrameworkElement fwe = error as FrameworkElement;

                        string toolTip = String.Empty;

                        if (fwe.ToolTip != null)
                        {
                            toolTip = fwe.ToolTip.ToString();
                            if (toolTip.Length > 0)
                            {
                                toolTip += "\r\n\r\n";
                            }
                        }

                        toolTip += err.Text;

                        if (fwe.ToolTip != null)
                        {
                            error.ToolTipNormalStoredDuringError = fwe.ToolTip;
                        }
                        else
                        {
                            error.ToolTipNormalStoredDuringError = "#null#";
                        }
                        fwe.ToolTip = toolTip;
                    }
                }
            }
        }

        /// <summary>
        /// Unmark validation errors and warnings for controls bound to group controls.
        /// </summary>
        protected void ResetErrorsAndWarnings(Object obj)
        {
            // Objects that are not IErrorSupport are ignored. A stored "#null#" marker means the
            // control had no tooltip, so null is restored. A null stored value leaves the current
            // tooltip unchanged.
            if (obj is IErrorSupport)
            {
                IErrorSupport error = obj as IErrorSupport;

                error.HasError = false;
                error.HasWarning = false;
                error.ErrorText = null;
                if (error is FrameworkElement)
                {
                    FrameworkElement fwe = error as FrameworkElement;

                    if (error.ToolTipNormalStoredDuringError != null)
                    {
                        if (error.ToolTipNormalStoredDuringError.Equals("#null#"))
                        {
                            fwe.ToolTip = null;
                        }
                        else
                        {
                            fwe.ToolTip = error.ToolTipNormalStoredDuringError;
                        }
                    }
                    error.ToolTipNormalStoredDuringError = null;
                }
            }
        }

        /// <summary>
        /// Resets this element, then recurses through its logical children. Elements that are not
        /// in the logical tree are not visited.
        /// </summary>
        protected void UnmarkErrorsAndWarnings(FrameworkElement fwe)
        {
            if (fwe == null)
            {
                return;
            }

            ResetErrorsAndWarnings(fwe);

            foreach (Object child in LogicalTreeHelper.GetChildren(fwe))
            {
                if (child is FrameworkElement)
                {
                    UnmarkErrorsAndWarnings(child as FrameworkElement);
                }
            }
        }


        /// <summary>
        /// Find an error variable attached to a certain control.
        /// </summary>
        /// <param name="fwe">The control to start looking from. Should be control where validation
        /// events routed to.</param>
        /// <param name="sourcePropertyName">Property name to look for</param>
        /// <returns>Found error variable, or null.</returns>
        public static IErrorSupport FindErrorElement(FrameworkElement fwe, string sourcePropertyName)
        {
            TabItem tabItem = null;
            return FindErrorElement(fwe, sourcePropertyName, out tabItem);
        }

        public static IErrorSupport FindErrorElement(FrameworkElement fwe, string sourcePropertyName, out TabItem tabItem)
        {
            tabItem = null;

            // Returns null for a null start element or an empty property name. The search is
            // depth-first in logical-tree order, tests the start element first, and stops at the
            // first element whose SourcePropertyName equals the given name.
            if (fwe == null || sourcePropertyName.IsEmpty())
            {
                return null;
            }

            // tabItem ends up holding the innermost TabItem on the path from the start element to
            // the match, because a TabItem found by a deeper recursive call replaces one set here.
            // On a miss it may still hold the start element, if that element is a TabItem.
            if (fwe is TabItem)
            {
                tabItem = fwe as TabItem;
            }

            if (fwe is IErrorSupport)
            {
                IErrorSupport error = fwe as IErrorSupport;
                if (sourcePropertyName.Equals(error.SourcePropertyName))
                {
                    return error;
                }
            }

            foreach (Object child in LogicalTreeHelper.GetChildren(fwe))
            {
                if (child is FrameworkElement)
                {
                    TabItem tabItem2;
                    IErrorSupport error = FindErrorElement((child as FrameworkElement), sourcePropertyName, out tabItem2);
                    if (error != null)
                    {
                        if (tabItem2 != null)
                        {
                            tabItem = tabItem2;
                        }
                        return error;
                    }
                }
            }

            // Not found.
            return null;
        }
        #endregion Validation

        /// <summary>
        /// Sorts the shown list if one exists.
        /// </summary>
        public virtual void SortList()
        {
        }

        /// <summary>
        /// Refreshes the view if the view exists.
        /// </summary>
        public virtual void RefreshView()
        {
        }

        internal override void Activate(WPFUtil.MucSupport.ActivateMucInfo activateMucInfo)
        {
            // Activation only moves focus to the form's default control.
            this.SetFocusToDefault();
        }

        public override bool PLQueryChange(Object sender, RoutedEventArgs e)
        {
            // Returns false when the base check refuses. In multi-user mode, a selected record
            // that is not new and not yet locked must get its lock through HandleLock whenever
            // IsModifying reports the sender as modifying; a failed lock returns false. IsLocked
            // returns true when there is no lock object or no record, so in those cases locking is
            // skipped and the method returns true.
            if (base.PLQueryChange(sender, e) == false)
            {
                return false;
            }

            if (App.IsMultiUser && this.GetBusinessObject != null && !this.GetBusinessObject.IsNew)
            {
                if (this.IsLocked() == false)
                {
                    if (this.IsModifying(sender))
                    {
                        // lock changes data
                        if (this.HandleLock(false) == false)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        protected bool ReloadSelectedFirstInPLQueryChange()
        {
            try
            {
                // Reloads the selected record before an edit. Returns false when the edit should
                // stop: the record vanished or changed identity, the flag was raised, a restored
                // grid cell is read-only, or the focused control shows a different value after the
                // reload. Nothing is reloaded when nothing is selected, the record already has
                // unsaved changes, or App.SkipRefresh is set.
                if (stopRecReload == true)
                {
                    return true;
                }

                // Guard against recursion, Refresh -> Activate -> Refresh might occur.

                stopRecReload = true;
                DoReturnFalseInReloadSelectedFirstInPLQueryChange = false;
                if (GetPLBase().SelectedBase != null && !GetPLBase().SelectedBase.IsBusinessObjectModified
                    && !App.SkipRefresh)
                {

                    // While another window is active, the reload happens only if that window is
                    // the main window or one of the listed customer dialogs; otherwise the method
                    // returns true without refreshing.
                    if (WPFUtil.WindowSupport.WindowSupport.GetActiveWindow() != System.Windows.Application.Current.MainWindow
                        && !(WPFUtil.WindowSupport.WindowSupport.GetActiveWindow() is Bureau.Dialogs.CustomerFiscalYearDialog)
                        && !(WPFUtil.WindowSupport.WindowSupport.GetActiveWindow() is Bureau.Dialogs.CustomerApplicationDialog)
                        && !(WPFUtil.WindowSupport.WindowSupport.GetActiveWindow() is Bureau.Dialogs.CustomerRoleDialog)
                        && !(WPFUtil.WindowSupport.WindowSupport.GetActiveWindow() is Bureau.Dialogs.CustomerMissionDescriptionDialog)
                        && !(WPFUtil.WindowSupport.WindowSupport.GetActiveWindow() is Bureau.Dialogs.CustomerPersonDialog))
                    {
                        return true;
                    }

                    // Before refreshing, records what the reload may disturb. For an open combo
                    // box in a grid: its row index and column display index. For a focused text
                    // box: its text and selection, plus the grid position when it sits in a grid
                    // cell. For a check box or radio button: its IsChecked value. Other focused
                    // elements, including those in the empty branches, record nothing.
                    using (new WPFUtil.Cursor.WaitCursor())
                    {
                        try
                        {
                            isDuringReloadSelectedFirstInPLQueryChange = true;

                            DataGridCell commboBoxDuringDropDownParent = null;
                            DataGrid commboBoxDuringDropDownDatagrid = null;
                            int commboBoxDuringDropDownDatagridSelectedIndex = -1;
                            int commboBoxDuringDropDownDatagridDisplayIndex = -1;

                            int focusedTextBoxSelectionStart = 0;
                            int focusedTextBoxSelectionLength = 0;

                            IInputElement focusedElement = System.Windows.Input.Keyboard.FocusedElement;
                            Object saveObject = null;

                            if (ComboBoxDuringDropDownInDataGrid != null)
                            {
                                ComboBox combBox = ComboBoxDuringDropDownInDataGrid;

                                if (combBox.Parent is DataGridCell)
                                {
                                    commboBoxDuringDropDownParent = (combBox.Parent as DataGridCell);
                                    commboBoxDuringDropDownDatagrid = WPFUtil.WindowSupport.ControlSupport.FindVisualParent<DataGrid>(commboBoxDuringDropDownParent);

                                    if (commboBoxDuringDropDownDatagrid != null)
                                    {
                                        commboBoxDuringDropDownDatagridSelectedIndex = commboBoxDuringDropDownDatagrid.SelectedIndex;
                                    }
                                    else
                                    {
                                        commboBoxDuringDropDownDatagridSelectedIndex = -1;
                                    }

                                    if (commboBoxDuringDropDownParent.Column != null)
                                    {
                                        commboBoxDuringDropDownDatagridDisplayIndex = commboBoxDuringDropDownParent.Column.DisplayIndex;
                                    }
                                }

                            }
                            else if (focusedElement is TextBox)
                            {
                                TextBox textBox = focusedElement as TextBox;
                                saveObject = textBox.Text;
                                focusedTextBoxSelectionStart = textBox.SelectionStart;
                                focusedTextBoxSelectionLength = textBox.SelectionLength;

                                if (textBox.Parent is DataGridCell)
                                {
                                    commboBoxDuringDropDownParent = textBox.Parent as DataGridCell;
                                    commboBoxDuringDropDownDatagrid = WPFUtil.WindowSupport.ControlSupport.FindVisualParent<DataGrid>(commboBoxDuringDropDownParent);

                                    if (commboBoxDuringDropDownDatagrid != null)
                                    {
                                        commboBoxDuringDropDownDatagridSelectedIndex = commboBoxDuringDropDownDatagrid.SelectedIndex;
                                    }
                                    else
                                    {
                                        commboBoxDuringDropDownDatagridSelectedIndex = -1;
                                    }

                                    if (commboBoxDuringDropDownParent.Column != null)
                                    {
                                        commboBoxDuringDropDownDatagridDisplayIndex = commboBoxDuringDropDownParent.Column.DisplayIndex;
                                    }
                                }
                            }
                            else if (focusedElement is CheckBox)
                            {
                                saveObject = (focusedElement as CheckBox).IsChecked;
                            }
                            else if (focusedElement is RadioButton)
                            {
                                saveObject = (focusedElement as RadioButton).IsChecked;
                            }
                            else if (focusedElement is DataGridCell)
                            {
                            }
                            else if (focusedElement is ComboBoxItem)
                            {
                            }
                            else if (focusedElement is Button && this is CustomerFormSuc && ((CustomerFormSuc)this).CustContactsTabItemIsSelected == true)
                            {
                            }
                            else if (focusedElement is Button && this is CustomerFormSuc && ((CustomerFormSuc)this).CustNotesTabItemIsSelected == true)
                            {
                            }


                            // The unique id is read before RefreshSelected so a change of record
                            // can be detected. If the refresh leaves a different record selected,
                            // the ids differ and the method returns false.
                            Guid id = this.GetPLBase().SelectedBase.GetUniqueId();

                            this.GetPLBase().RefreshSelected();

                            if (DoReturnFalseInReloadSelectedFirstInPLQueryChange == true)
                            {
                                return false;
                            }

                            if (GetPLBase().SelectedBase == null || id != GetPLBase().SelectedBase.GetUniqueId())
                            {
                                return false;
                            }

                            // With a combo box drop-down recorded, the grid row and cell are
                            // focused again. If the cell's column is missing or read-only, the
                            // method returns false; otherwise the drop-down is reopened. When no
                            // grid was found, only the drop-down is reopened.
                            if (ComboBoxDuringDropDownInDataGrid != null)
                            {
                                if (commboBoxDuringDropDownDatagrid != null)
                                {
                                    WPFUtil.DataGrid.Utilities.SetFocusToGridCell(
                                      commboBoxDuringDropDownDatagrid,
                                      commboBoxDuringDropDownDatagridSelectedIndex,
                                      commboBoxDuringDropDownDatagridDisplayIndex);
                                    commboBoxDuringDropDownDatagrid.SelectedIndex = commboBoxDuringDropDownDatagridSelectedIndex;

                                    if (commboBoxDuringDropDownDatagrid.CurrentCell.Column == null || commboBoxDuringDropDownDatagrid.CurrentCell.Column.IsReadOnly)
                                    {
                                        return false;
                                    }
                                }
                                ComboBoxDuringDropDownInDataGrid.IsDropDownOpen = true;
                            }
                            else if (commboBoxDuringDropDownDatagrid != null && commboBoxDuringDropDownDatagrid.Name.Equals("UserFieldsDataGrid"))
                            {
                                WPFUtil.DataGrid.Utilities.SetFocusToGridCell(
                                  commboBoxDuringDropDownDatagrid,
                                  commboBoxDuringDropDownDatagridSelectedIndex,
                                  commboBoxDuringDropDownDatagridDisplayIndex);
                                commboBoxDuringDropDownDatagrid.SelectedIndex = commboBoxDuringDropDownDatagridSelectedIndex;

                                if (commboBoxDuringDropDownDatagrid.CurrentCell.Column == null || commboBoxDuringDropDownDatagrid.CurrentCell.Column.IsReadOnly)
                                {
                                    return false;
                                }
                                commboBoxDuringDropDownDatagrid.BeginEdit();

                                IInputElement focusedElement2 = System.Windows.Input.Keyboard.FocusedElement;
                                if (focusedElement2 is TextBox)
                                {
                                    TextBox txb = focusedElement2 as TextBox;
                                    if (txb.Text.Equals(saveObject as String) == false)
                                    {
                                        return false;
                                    }
                                    txb.SelectionStart = focusedTextBoxSelectionStart;
                                    txb.SelectionLength = focusedTextBoxSelectionLength;
                                }
                            }
                            else if (focusedElement is TextBox)
                            {
                                // Any other focused text box only needs to show the saved text.
                                // Its selection is restored only when the box is named
                                // PART_EditableTextBox2.
                                TextBox txb = focusedElement as TextBox;
                                if (txb.Text.Equals(saveObject as String) == false)
                                {
                                    return false;
                                }

                                if ((txb.Name.StrEq("PART_EditableTextBox2")))
                                {
                                    txb.SelectionStart = focusedTextBoxSelectionStart;
                                    txb.SelectionLength = focusedTextBoxSelectionLength;
                                }
                            }
                            else if (focusedElement is CheckBox)
                            {
                                // For check boxes and radio buttons, a different IsChecked value
                                // after the reload, such as true turning into false, returns
                                // false.
                                if ((focusedElement as CheckBox).IsChecked.Equals(saveObject) == false)
                                {
                                    return false;
                                }
                            }
                            else if (focusedElement is RadioButton)
                            {
                                if ((focusedElement as RadioButton).IsChecked.Equals(saveObject) == false)
                                {
                                    return false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception during the reload is reported and turns into false, so
                            // the edit does not go ahead. The finally block clears the shared flag
                            // on every path, including early returns.
                            Util.Diagnostics.Debug.ExceptionAlert(ex);
                            return false;
                        }
                        finally
                        {
                            isDuringReloadSelectedFirstInPLQueryChange = false;
                        }
                    }
                }
                return true;
            }
            finally
            {
                // Clears the re-entry guard on every exit, so the next call can reload again.
                stopRecReload = false;
            }
        }


        #region BusinessObject related accessors

        /// <summary>
        /// Gets whether the selected BusinessObject is modified.
        /// </summary>
        public bool IsBusinessObjectModified
        {
            get
            {
                // False when there is no presentation layer or no selected record.
                if (this.GetPLBase() == null || this.GetPLBase().SelectedBase == null)
                {
                    return false;
                }
                else
                {
                    return this.GetPLBase().SelectedBase.IsBusinessObjectModified;
                }
            }
        }

        /// <summary>
        /// Returns the selected record, or null when there is no presentation layer. The lock
        /// members test it to decide whether there is anything to lock.
        /// </summary>
        BureauServer.BusinessObjects.BusinessObject GetBusinessObject
        {
            get
            {
                if (GetPLBase() != null)
                {
                    return GetPLBase().SelectedBase;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion BusinessObject related accessors



        #region Locking


        /// <summary>
        /// Check if the selected record is locked.
        /// </summary>
        public virtual bool IsLocked()
        {
            // True means no lock needs to be taken. Single-user mode, no lock object, no selected
            // record, or a lock already held all count as locked. Only a multi-user form with a
            // lock object, a record and no held lock returns false.
            if (!App.IsMultiUser || this.GetDBLock() == null
                || this.GetBusinessObject == null || this.GetDBLock().IsLocked)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the record lock through AddWait and returns its boolean result. With isnew true, a
        /// freshly generated Guid is used as the id. Single-user mode, no lock object, or no record
        /// with isnew false all return true without locking.
        /// </summary>
        public virtual bool HandleLock(bool isnew)
        {
            if (App.IsMultiUser && this.GetDBLock() != null)
            {
                if (isnew || this.GetBusinessObject != null)
                {
                    Guid id;
                    if (isnew == true)
                    {
                        id = Guid.NewGuid();
                    }
                    else
                    {
                        id = this.GetBusinessObject.GetUniqueId();
                    }

                    return this.GetDBLock().AddWait(id, "Posten är låst");
                }
            }
            return true;
        }

        public virtual bool IsModifying(object sender)
        {
            // The base version reports every sender as modifying, so PLQueryChange always tries to
            // lock. Derived forms can override this to exempt some senders.
            return true;
        }

        public virtual void HandleUnlock()
        {
            // Releases the lock only while one is held. Does nothing in single-user mode or
            // without a lock object.
            if (App.IsMultiUser && this.GetDBLock() != null)
            {
                if (this.GetDBLock().IsLocked)
                {
                    this.GetDBLock().Release();
                }
            }
        }

        internal virtual void HandleAfterSave()
        {
            // Releases the record lock after a save, but only in multi-user mode.
            if (App.IsMultiUser == true)
            {
                this.HandleUnlock();
            }
        }

        public bool CanDeleteRecord()
        {
            // Deletion may go ahead in single-user mode, when the record already has unsaved
            // changes, or when the lock is obtained. Evaluation stops at the first true condition,
            // so HandleLock runs only in multi-user mode for an unmodified record; there,
            // HandleLock returning false gives false.
            if (App.IsMultiUser == false
                || IsBusinessObjectModified == true
                || HandleLock(false) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
            
        }

        public void HandleAfterDeleteRecord()
        {
            // Releases the lock after a delete. HandleAfterUndo does the same after an undo.
            this.HandleUnlock();
        }

        internal void HandleAfterUndo()
        {
            this.HandleUnlock();
        }
        #endregion Locking


    }
}
