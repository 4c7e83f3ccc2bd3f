/*
 * Presentation logic shared by the list/form modules: it holds a list of business objects, the
 * list index of the selected entry and the selected object itself, and raises PropertyChanged so
 * the UI can bind to them. Setting EntityListSelectedIndex is the central path: depending on two
 * flags, it loads a fresh copy from the database by unique id, takes the list entry itself, or
 * clears the selection, and then raises DataReloadedEvent. Refresh, delete, commit and undo all
 * work by moving that index, often to -1 first, because the setter reloads nothing when the index
 * is unchanged. Subclasses supply database access through the virtual Get/Update/Insert/Delete
 * callbacks. Each of the two prepare-for-save pipelines runs a pre event, a virtual hook and a
 * post event, and any of them can abort. DataAffectedEvent and SavedEvent are static, so they are
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using WPFUtil;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using Util.Object;

namespace Bureau
{
    /// <summary>
    /// Basklass för alla PLxxxxxx-moduler. 
    /// Innehåller allmän funktionalitet.
    /// </summary>
    public class PLBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Position in BusinessObjectList of the selected entry, or -1 when nothing is selected. A
        /// few methods write it directly so that the setter's reload and DataReloadedEvent are
        /// bypassed.
        /// </summary>
        private int _entityListSelectedIndex = -1;
        /// <summary>
        /// Denna ska endast ändras i PrepareNewRecord()
        /// </summary>
        private int _previousSelectedIndex = -1;
        /// <summary>
        /// Set once in the constructor from App.BureauServerAPI and exposed read-only through
        /// ServerBLL.
        /// </summary>
        private ServerBLL _serverBLL = null;
        /// <summary>
        /// Supplies the column entries that GetListOfColumnsToDisplay splits into common and user
        /// fields; when null, both lists stay empty.
        /// </summary>
        private GetListOfColumnsToDisplayDelegate getListOfColumnsToDisplayHandler;
        /// <summary>
        /// Backing flag for IsDataModified; the setter also copies it onto
        /// SelectedBase.IsBusinessObjectModified, and the refresh methods check that object flag.
        /// </summary>
        private bool _isDataModified = false;
        /// <summary>
        /// The setter keeps Handle_Selected_PropertyChanged subscribed to this object only.
        /// </summary>
        protected BusinessObject _selectedBase;
        private IListOfSomeBusinessObjects _businessObjectList;
        /// <summary>
        /// True only while the EntityListSelectedIndex setter is replacing SelectedBase for a
        /// changed index, including while the notifications of that replacement are raised.
        /// </summary>
        public bool bDuringGetEntityFromDB = false;
        /// <summary>
        /// When true, a changed index reloads the entry from the database by unique id. This flag
        /// is checked before UseBusinessObjectListForSelected and wins over it.
        /// </summary>
        private bool _LoadSelectedOnSelectedIndexChanges = false;
        /// <summary>
        /// When true, and LoadSelectedOnSelectedIndexChanges is false, the list entry object itself
        /// becomes SelectedBase, so edits to the selection change the list entry directly.
        /// </summary>
        private bool _useBusinessObjectListForSelected = false;
        /// <summary>
        /// True while RefreshAllNoSelectedRestore runs UpdateBusinessObjectListFromDB; while it is
        /// set, index changes clear SelectedBase instead of loading an entry.
        /// </summary>
        private bool _isDuringRefreshAllUpdateBusinessObjectListFromDB = false;
        /// <summary>
        /// When true, RefreshAllNoSelectedRestore returns at once and the current list is kept.
        /// </summary>
        private bool skipRefreshTemporarily = false;


        //Delegate som initieras med en metod som returnerar en lista med WPFUtil.DataGrid.ListFieldEntry med de fält som ska visas i listboxen/datagriden.
        public delegate List<ListFieldEntry> GetListOfColumnsToDisplayDelegate();

        /// <summary>
        /// Raised at the end of every EntityListSelectedIndex assignment and of RefreshSelected,
        /// with the new SelectedBase, which may be null.
        /// </summary>
        public event DataReloadedHandler DataReloadedEvent;
        public delegate void DataReloadedHandler(BusinessObject businessObject);

        public PLBase()
        {
            _serverBLL = App.BureauServerAPI;
        }

        /// <summary>
        /// Re-raises a change inside the selected object under a prefixed name, e.g. a change of
        /// "Name" is reported as "Selected.Name", so bindings on this object see nested changes.
        /// </summary>
        private void Handle_Selected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Selected." + e.PropertyName.ToString());
        }

        /// <summary>
        /// Static, so subscribers receive the changes raised by every PLBase instance and by
        /// RaiseAppDataAffectedEvent.
        /// </summary>
        public static event WPFUtil.Events.DataAffectedEventHandler DataAffectedEvent;

        /// <summary>
        /// The event's sender is this presentation object; the control, the affected type and the
        /// optional id travel in the arguments.
        /// </summary>
        public void RaiseDataAffectedEvent(ContentControl sender, Type affectedDataType, Guid? uniqueId)
        {
            if (DataAffectedEvent != null)
            {
                DataAffectedEvent(this, new WPFUtil.Events.DataAffectedEventArgs(sender, affectedDataType, uniqueId));
            }
        }

        /// <summary>
        /// Lets code that has no PLBase instance raise the shared event with its own sender,
        /// converting the app-level arguments to the WPFUtil argument type.
        /// </summary>
        internal static void RaiseAppDataAffectedEvent(object raisedBy, AppDataAffectedEventArgs appDataAffectedEventArgs)
        {
            if (DataAffectedEvent != null)
            {
                DataAffectedEvent(raisedBy, (WPFUtil.Events.DataAffectedEventArgs)appDataAffectedEventArgs);
            }
        }

        /// <summary>
        /// Static; CommitChangesOrNewRecord raises it after each successful insert or update.
        /// </summary>
        public static event WPFUtil.Events.SavedEventHandler SavedEvent;

        public void RaiseSavedEvent()
        {
            if (SavedEvent != null)
            {
                SavedEvent();
            }
        }


        #region Properties
       
        public ServerBLL ServerBLL
        {
            get 
            {
                return _serverBLL;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GetListOfColumnsToDisplayDelegate GetListOfColumnsToDisplayHandler
        {
            get
            {
                return getListOfColumnsToDisplayHandler;
            }
            set
            {
                getListOfColumnsToDisplayHandler = value;
            }
        }


        /// <summary>
        /// All change notifications of this class and its subclasses go through here, including the
        /// "Selected." prefixed names.
        /// </summary>
        public void OnPropertyChanged(String propertyName)
        {
            // Implementerar INotifyPropertyChanged
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Selected")
            {
                if (SelectedBase != null)
                {
                }
            }
        }

        /// <summary>
        /// The setter raises the notification only when the value changes, but it copies the value
        /// onto SelectedBase on every set. Setting false therefore also clears the object's own
        /// flag, which RefreshAll, RefreshAllNoSelectedRestore and RefreshSelected test before
        /// overwriting anything.
        /// </summary>
        public bool IsDataModified
        {
            get 
            {
                return _isDataModified;
            }
            set   
            {
                if (_isDataModified != value)
                {
                    _isDataModified = value;
                    OnPropertyChanged("IsDataModified");
                }
                if (SelectedBase != null)
                {
                    SelectedBase.IsBusinessObjectModified = value;
                }
            }
        }


        /// <summary>
        /// The setter moves the nested-change subscription from the old object to the new one, then
        /// raises "Selected" and "IsValidData" even when the same object is assigned again.
        /// </summary>
        public BusinessObject SelectedBase
        {
            get
            {
                return _selectedBase;
            }
            set
            {
                if (_selectedBase != null)
                {
                    _selectedBase.PropertyChanged -= new PropertyChangedEventHandler(Handle_Selected_PropertyChanged);
                }

                _selectedBase = value;

                if (_selectedBase != null)
                {
                    _selectedBase.PropertyChanged += new PropertyChangedEventHandler(Handle_Selected_PropertyChanged);
                }

                OnPropertyChanged("Selected");
                OnPropertyChanged("IsValidData");
            }
        }

        /// <summary>
        /// Replacing the list raises a notification but leaves the selected index as it is; callers
        /// reset the index themselves.
        /// </summary>
        public IListOfSomeBusinessObjects BusinessObjectList
        {
            get
            {
                return _businessObjectList;
            }
            set
            {
                _businessObjectList = value;
                OnPropertyChanged("BusinessObjectList");
            }
        }

        /// <summary>
        /// Chooses, together with UseBusinessObjectListForSelected, how the EntityListSelectedIndex
        /// setter fills SelectedBase.
        /// </summary>
        public bool LoadSelectedOnSelectedIndexChanges
        {
            get
            {
                return _LoadSelectedOnSelectedIndexChanges;
            }
            set
            {
                bool toFalse = _LoadSelectedOnSelectedIndexChanges;
                _LoadSelectedOnSelectedIndexChanges = value;
                if ((toFalse == true) && (value == false))
                {
                }

            }
        }

        public bool UseBusinessObjectListForSelected
        {
            get
            {
                return _useBusinessObjectListForSelected;
            }
            set
            {
                _useBusinessObjectListForSelected = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public int EntityListSelectedIndex
        {
            get
            {
                return _entityListSelectedIndex;
            }
            // A value outside 0..Count-1, including -1 and any value on an empty list, clears the
            // index, SelectedBase and the modified flag. BusinessObjectList must be set for a
            // non-negative value, because Count is read then.
            set
            {
                //<PERF>
                Util.Diagnostics.Timer timer = new Util.Diagnostics.Timer();
                int traceEntityListSelectedIndex = Util.Diagnostics.Trace.PerformanceTestStart("EntityListSelectedIndex set");
                // </PERF>
                if ((value >= 0) &&                                    // Fix problem when delete last entry in the list 
                     (value < BusinessObjectList.Count))               // Fix problem when delete last entry in the list 
                {
                    // Assigning the current index reloads nothing and only raises the notification
                    // and DataReloadedEvent, which is why callers assign -1 first when they need a
                    // reload.
                    if (_entityListSelectedIndex != value)
                    {
                        //<PERF>
                        Util.Diagnostics.Timer timer1 = new Util.Diagnostics.Timer();
                        // </PERF>
                        using (new WPFUtil.Cursor.WaitCursor())
                        {
                            // Visa vilken entry som är selected i den BO-Lista som appen borde ha visat i en lista
                            if (App.CurrentMuc is ListFormMucBase)
                            {
                                (App.CurrentMuc as ListFormMucBase).MakeRecordVisible(BusinessObjectList.GetAt(value));
                            }
                            // The index is stored before SelectedBase is replaced, so handlers of
                            // the "Selected" notification already see the new index.
                            _entityListSelectedIndex = value;

                            bDuringGetEntityFromDB = true;
                            // During a list refresh no entry is loaded; that case falls through to
                            // the last branch and clears the selection.
                            if (LoadSelectedOnSelectedIndexChanges && !_isDuringRefreshAllUpdateBusinessObjectListFromDB)
                            {
                                // Example: at index 2 the list entry's id is read and a separate
                                // copy is fetched from the database; clearing IsDataModified
                                // afterwards resets the new copy's modified flag.
                                BusinessObject bo = BusinessObjectList.GetAt(value);
                                Guid uniqueId = GetUniqueIdFromBusinessObject(bo);
                                SelectedBase = GetBusinessObjectFromDB(uniqueId);
                                IsDataModified = false;
                            }
                            else if (UseBusinessObjectListForSelected && !_isDuringRefreshAllUpdateBusinessObjectListFromDB)
                            {
                                // The selection and the list entry are the same instance in this
                                // branch.
                                BusinessObject bo = BusinessObjectList.GetAt(value);
                                SelectedBase = bo;
                            }
                            else
                            {
                                // Taken when neither flag is set or when a list refresh is in
                                // progress.
                                SelectedBase = null;

                                IsDataModified = false;
                            }
                            bDuringGetEntityFromDB = false;
                        }
                    }
                }
                else
                {
                    _entityListSelectedIndex = -1;
                    SelectedBase = null;
                    IsDataModified = false;
                }
                //<PERF>
                int traceEntityListSelectedIndexOnPropChanged
                = Util.Diagnostics.Trace.PerformanceTestStart("EntityListSelectedIndex set OnPropertyChanged EntityListSelectedIndex");
                //</PERF>
                OnPropertyChanged("EntityListSelectedIndex");

                // Raised on every assignment, including an unchanged or out-of-range index.
                if (DataReloadedEvent != null) DataReloadedEvent(SelectedBase);

                //<PERF>
                Util.Diagnostics.Trace.PerformanceTestStop(traceEntityListSelectedIndexOnPropChanged);
                Util.Diagnostics.Trace.PerformanceTestStop(traceEntityListSelectedIndex);
                //</PERF>
            }
        }

        /// <summary>
        /// Handlers set aborted to true to cancel. With several subscribers, the same variable is
        /// passed to each in turn, so a later handler sees the value left by an earlier one.
        /// </summary>
        public delegate void PrepareForSaveHandler(ref bool aborted);

        /// <summary>
        /// Slängs innan någon annan check i PrepareForSaveBeforeValidate
        /// </summary>
        public event PrepareForSaveHandler PrePrepareForSaveBeforeValidateEvent;

        /// <summary>
        /// Slängs i slutet av PrepareForSaveBeforeValidate
        /// </summary>
        public event PrepareForSaveHandler PostPrepareForSaveBeforeValidateEvent;

        /// <summary>
        /// Slängs innan någon annan check i PrepareForSaveAfterValidate
        /// </summary>
        public event PrepareForSaveHandler PrePrepareForSaveAfterValidateEvent;
        /// <summary>
        /// Slängs i slutet av PrepareForSaveAfterValidate
        /// </summary>
        public event PrepareForSaveHandler PostPrepareForSaveAfterValidateEvent;

        #endregion

        #region Events for status of data

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Handle_StartEditing(object sender, System.Windows.RoutedEventArgs e)
        {
            // Don't do the cloning step if we're working with a new record
            // and SelectedBase can be null
            if ((SelectedBase != null) && (!GetIsNewFromBusinessObject(SelectedBase)))
            {
                // The first edit of an existing record asks the subclass to keep an original copy;
                // new records have nothing to restore. The base CloneSelected returns null and
                // keeps nothing.
                CloneSelected();
            }

            // This also sets SelectedBase.IsBusinessObjectModified, which makes RefreshAll and
            // RefreshSelected leave the selection untouched until it is saved or undone.
            IsDataModified = true;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool IsValidData
        {
            // The base only requires a selection; the SelectedBase setter raises the matching
            // notification.
            get
            {
                return SelectedBase != null;
            }
        }

        /// <summary>
        /// Subclasses override this to keep an original copy when editing starts; the base creates
        /// nothing.
        /// </summary>
        protected virtual BusinessObject CloneSelected()
        {
            // should never be used
            return null;
        }

        /// <summary>
        /// Denna metod ska inte skapa en ny instans av businessObject
        /// </summary>
        /// <param name="businessObject"></param>
        /// <returns></returns>
        protected virtual Guid GetUniqueIdFromBusinessObject(BusinessObject businessObject)
        {
            // Overriding this changes the id used by the selection, refresh, delete check and
            // commit paths. GetBOIndexFromUniqueId, FindBusinessObjectInList and the view-to-list
            // mapping in RefreshAll and HandleDeleteBusinessObject call GetUniqueId directly
            // instead.
            return businessObject.GetUniqueId();
        }

        public virtual bool GetIsModifiedFromBusinessObject(BusinessObject businessObject)
        {
            // Virtual so a subclass can take the modified state from elsewhere; the refresh
            // methods and CommitChangedOrNewRecords use this.
            return businessObject.IsBusinessObjectModified;
        }

        protected virtual bool GetIsNewFromBusinessObject(BusinessObject businessObject)
        {
            // Decides between insert and update in CommitChangesOrNewRecord, and whether
            // Handle_StartEditing clones.
            return businessObject.IsNew;
        }

        #endregion

        #region Methods for crud-support

        /// <summary>
        /// 
        /// </summary>
        /// <param name="UniqueId"></param>
        /// <returns></returns>
        protected virtual BusinessObject GetBusinessObjectFromDB(Guid UniqueId)
        {
            // Should not be used!
            return null;
        }


        /// <summary>
        /// 
        /// </summary>
        protected virtual void UpdateBusinessObjectListFromDB()
        {
        }

        /// <summary>
        /// The base returns a failing status with code Unknown, so HandleDeleteBusinessObject
        /// leaves the list unchanged unless a subclass overrides this.
        /// </summary>
        public virtual OpStatus DeleteBusinessObjectFromDBCallBack(ContentControl sender, Guid UniqueId)
        {
            return new OpStatus(OpStatus.eErrorCode.Unknown, "#error N.Y.I", string.Empty);
        }

        /// <summary>
        /// Runs the pre event, the virtual hook and the post event in that order. The first stage
        /// that aborts stops the later ones, e.g. a pre handler that sets aborted means
        /// PrepareSaveBeforeValidate is never called. Returns true when nothing aborted.
        /// </summary>
        public bool PrepareForSaveBeforeValidate(ListFormMucBase muc)
        {
            bool aborted = false;

            if (!aborted && (PrePrepareForSaveBeforeValidateEvent != null))
            {
                PrePrepareForSaveBeforeValidateEvent(ref aborted);
            }

            // Hook on bool Aborted abstract derived class before, here
            // and after PrepareSaveBeforeValidate.
            if (!aborted)
            {
                if (!PrepareSaveBeforeValidate(muc))
                { aborted = true; }
            }

            if (!aborted && (PostPrepareForSaveBeforeValidateEvent != null))
            {
                PostPrepareForSaveBeforeValidateEvent(ref aborted);
            }

            return (!aborted);
        }

        /// <summary>
        /// Needs a non-null SelectedBase, since AdjustBeforeSave is called on it directly.
        /// </summary>
        public virtual bool PrepareSaveBeforeValidate(ListFormMucBase muc)
        {
            // Adjust data here before it is validated
            SelectedBase.AdjustBeforeSave(ServerBLL);
            return true;
        }

        /// <summary>
        /// Same three-stage pattern as PrepareForSaveBeforeValidate, with its own pair of events
        /// and the PrepareSaveAfterValidate hook.
        /// </summary>
        public bool PrepareForSaveAfterValidate(ListFormMucBase muc)
        {
            bool aborted = false;

            if (!aborted && (PrePrepareForSaveAfterValidateEvent != null))
            {
                PrePrepareForSaveAfterValidateEvent(ref aborted);
            }

            // Hook on bool Aborted abstract derived class before, here
            // and after PrepareSaveAfterValidate.
            if (!aborted)
            {
                if (!PrepareSaveAfterValidate(muc))
                { aborted = true; }
            }

            if (!aborted && (PostPrepareForSaveAfterValidateEvent != null))
            {
                PostPrepareForSaveAfterValidateEvent(ref aborted);
            }


            return (!aborted);
        }

        public virtual bool PrepareSaveAfterValidate(ListFormMucBase muc)
        {
            return true;
        }



        /// <summary>
        /// The base passes null to Validate; PLCheckList passes the server API instead.
        /// </summary>
        public virtual bool Validate()
        {
            return SelectedBase.Validate(null);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="businessObject"></param>
        /// <param name="newUniqueId"></param>
        /// <returns></returns>
        protected virtual OpStatus InsertToDBCallBack(ContentControl sender, BusinessObject businessObject, out Guid newUniqueId)
        {
            // On failure, the out id stays Guid.Empty for the caller.
            newUniqueId = Guid.Empty;

            return new OpStatus(OpStatus.eErrorCode.Unknown, "#error N.Y.I", string.Empty);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="newUniqueId"></param>
        /// <returns></returns>
        protected virtual OpStatus InsertSelectedToDBCallBack(ContentControl sender, out Guid newUniqueId)
        {
            newUniqueId = Guid.Empty;

            return new OpStatus(OpStatus.eErrorCode.Unknown, "#error N.Y.I", string.Empty);
        }

        protected virtual OpStatus UpdateInDBCallBack(ContentControl sender, BusinessObject businessObject, int index)
        {
            return new OpStatus(OpStatus.eErrorCode.Unknown, "#error N.Y.I", string.Empty);
        }


        protected virtual OpStatus UpdateSelectedInDBCallBack(ContentControl sender)
        {
            return new OpStatus(OpStatus.eErrorCode.Unknown, "#error N.Y.I", string.Empty);
        }

        /// <summary>
        /// Picks the record to reselect after the reload: the selected object if there is one,
        /// otherwise the list entry at the current index, otherwise none. With no id,
        /// RefreshAll(Guid?) falls back to the first entry in view order.
        /// </summary>
        public void RefreshAll()
        {
            Guid? refreshedUniqueId = null;
            BusinessObject businessObject = null;
            if (SelectedBase != null)
            {
                businessObject = SelectedBase as BusinessObject;
            }
            else
            {
                if ((EntityListSelectedIndex >= 0) &&
                    (EntityListSelectedIndex < BusinessObjectList.Count))
                {
                    businessObject = BusinessObjectList.GetAt(EntityListSelectedIndex) as BusinessObject;
                }
            }

            if (businessObject != null)
            {
                refreshedUniqueId = GetUniqueIdFromBusinessObject(businessObject);
            }

            RefreshAll(refreshedUniqueId);
        }

        /// <summary>
        /// 
        /// </summary>
        public void RefreshAll(Guid? uniqueId)
        {
            int PerfTstInx1 = Util.Diagnostics.Trace.PerformanceTestStart("RefreshAll(id)");
            // A modified selection blocks the whole refresh, including the reselection below, so
            // unsaved edits are never overwritten.
            if (SelectedBase != null && GetIsModifiedFromBusinessObject(SelectedBase))
            {
                return;
            }

            using (new WPFUtil.Cursor.WaitCursor())
            {
                // Tabort befintliga data och läs in på nytt
                RefreshAllNoSelectedRestore();

                // Välj businessobject i entitylistan som ska vara den valda nu
                int PerfTstInx2 = Util.Diagnostics.Trace.PerformanceTestStart("UpdateUserSelection återst akt post");
                if ((BusinessObjectList != null) && (BusinessObjectList.Count > 0))
                {
                    // Find index for the object to refresh
                    int index = -1;
                    bool found = false;
                    // Searches the default collection view, i.e. the sorted and filtered order the
                    // UI shows, so index is a view position and not a list index.
                    ListCollectionView objectInListView = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(BusinessObjectList);
                    // Re-applies sorting and filtering to the freshly loaded list before positions
                    // are counted.
                    objectInListView.Refresh();
                    if (uniqueId.HasValue)
                    {
                        foreach (BusinessObject temp in objectInListView)
                        {
                            index++;
                            if (GetUniqueIdFromBusinessObject(temp).Equals(uniqueId))
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    // An unknown or missing id selects the first entry of the view.
                    if (!found)
                    {
                        index = 0; // Select first object in the list
                    }

                    // move focus to correct index in collection
                    int PerfTstInx3 = Util.Diagnostics.Trace.PerformanceTestStart("UpdateUserSelection återst akt post SelIx");
                    int ixView = -1;
                    objectInListView.MoveCurrentToPosition(index);
                    if (objectInListView.CurrentItem != null)
                    {
                        // Maps the view position back to a list index by unique id. Example: if
                        // sorting shows list entry 4 first, position 0 maps to list index 4.
                        ixView = GetBOIndexFromUniqueId(((BusinessObject)objectInListView.CurrentItem).GetUniqueId());
                    }

                    // When the index must change, the selection first passes through -1 (cleared,
                    // DataReloadedEvent with null) before the target entry is loaded; ixView -1
                    // simply clears.
                    if (EntityListSelectedIndex != ixView)
                    {
                        if (ixView != -1)
                        {
                            EntityListSelectedIndex = -1;
                        }
                        EntityListSelectedIndex = ixView;
                    }
                    Util.Diagnostics.Trace.PerformanceTestStop(PerfTstInx3);
                }
                Util.Diagnostics.Trace.PerformanceTestStop(PerfTstInx2);
            }
            Util.Diagnostics.Trace.PerformanceTestStop(PerfTstInx1);
        }

        /// <summary>
        /// While true, RefreshAll still runs its reselection, but against the existing list.
        /// </summary>
        public bool SkipRefreshTemporarily
        {
            get
            {
                return skipRefreshTemporarily;
            }
            set
            {
                skipRefreshTemporarily = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void RefreshAllNoSelectedRestore()
        {
            // The same guard as in RefreshAll(Guid?), so a direct call does not overwrite a
            // modified selection either.
            if (SelectedBase != null && GetIsModifiedFromBusinessObject(SelectedBase))
            {
                return;
            }

            // Refresh was temporarily disabled
            if (this.SkipRefreshTemporarily)
                return;

            // Clears the selection through the setter before the list is replaced, so SelectedBase
            // does not refer to an entry of the old list.
            EntityListSelectedIndex = -1;

            // Update datasources       
            _isDuringRefreshAllUpdateBusinessObjectListFromDB = true;
            // The previous status text and the during-refresh flag are restored after the load,
            // also when the load throws.
            string prevStatusBarMessageText = App.SetStatusBarText("Läser in data från databasen.");
            try
            {
                UpdateBusinessObjectListFromDB();
            }
            finally
            {
                App.SetStatusBarText(prevStatusBarMessageText);
                // Written directly, without the setter, so the index ends at -1 after the load and
                // no reload or DataReloadedEvent follows.
                _entityListSelectedIndex = -1;
                _isDuringRefreshAllUpdateBusinessObjectListFromDB = false;
            }
        }

        /// <summary>
        /// OBS skriver över ev osparade ändringar i selected
        /// Används för att läsa in en uppdatering av den valda (klassen BusinessObject)
        /// Använd inte klassen Selection eller subklasser för samma funktion (den metoden 
        /// använder en tidigare funktionalitet)
        /// </summary>
        public virtual void RefreshSelected()
        {
            // Re-reads only the selected record from the database and leaves the index and the
            // list unchanged. The id comes from SelectedBase or, when nothing is selected, from
            // the list entry at the current index.
            Guid uniqueId = Guid.Empty;
            if (SelectedBase != null)
            {
                if (GetIsModifiedFromBusinessObject(SelectedBase))
                {
                    // Lämna ändrade entries som de är
                    return;
                }
                else
                {
                    uniqueId = GetUniqueIdFromBusinessObject(SelectedBase);
                }
            }
            else if ((EntityListSelectedIndex >= 0) &&
                (EntityListSelectedIndex < BusinessObjectList.Count))
            {
                uniqueId = GetUniqueIdFromBusinessObject(BusinessObjectList.GetAt(EntityListSelectedIndex));
            }
            if (uniqueId != Guid.Empty)
            {
                // The list entry itself is not updated here; only SelectedBase is replaced.
                SelectedBase = GetBusinessObjectFromDB(uniqueId);
            }
            else
            {
                SelectedBase = null;
            }

            if (DataReloadedEvent != null)
            {
                DataReloadedEvent(SelectedBase);
            }
        }

        /// <summary>
        /// The serverBLL argument, not this object's ServerBLL, is what ValidateBeforeDelete
        /// receives.
        /// </summary>
        public OpStatus DeleteBusinessObject(ContentControl sender, ServerBLL serverBLL)
        {
            OpStatus status;
            using (new WPFUtil.Cursor.WaitCursor())
            {
                status = HandleDeleteBusinessObject(sender, serverBLL);
            }
            return status;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private OpStatus HandleDeleteBusinessObject(ContentControl sender, ServerBLL serverBLL)
        {
            // An index outside the list yields a failing status and nothing is deleted.
            int ix = EntityListSelectedIndex;
            if ((ix < 0) ||
                (ix >= BusinessObjectList.Count))
            {
                return new OpStatus(OpStatus.eErrorCode.Unknown, "Hittar inte post att ta bort.");
            }

            BusinessObject businessObject = BusinessObjectList.GetAt(ix);
            // When an object is selected, it must be the same record as the list entry at the
            // index; a mismatch throws instead of deleting a different record.
            if (SelectedBase != null && GetUniqueIdFromBusinessObject(businessObject) != GetUniqueIdFromBusinessObject(SelectedBase))
            {
                throw new Exception("Error in BusinessObjectList");
            }

            OpStatus status;
            string errorMessage ;
            // The object itself can veto deletion with a message, in which case the database is
            // not called.
            if (!businessObject.ValidateBeforeDelete(serverBLL, out errorMessage))
            {
                status = new OpStatus(OpStatus.eErrorCode.Unknown, errorMessage);
            }
            else
            {
                status = DeleteBusinessObjectFromDBCallBack(sender, businessObject.GetUniqueId());
            }

            if (status.IsOK)
            {
                ListCollectionView objectInListView = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(BusinessObjectList);
                if (objectInListView != null)
                {
                    // Find the new position (index) in view
                    int newIx = objectInListView.CurrentPosition;
                    // The new position is computed before RemoveAt changes Count. Example: with 5
                    // entries in view and position 4 current, newIx becomes 3; at position 2 it
                    // stays 2, which after removal shows the entry that followed. With a single
                    // entry, newIx becomes -1 and nothing is selected.
                    if (objectInListView.CurrentPosition >= objectInListView.Count - 1)
                    {
                        newIx -= 1;
                    }

                    // Tabort från listan
                    BusinessObjectList.RemoveAt(ix);

                    OnPropertyChanged("BusinessObjectList");

                    int newinxm = -1;
                    if (newIx >= 0)
                    {
                        objectInListView.MoveCurrentToPosition(newIx);
                        // Maps the view position back to a list index by unique id, as in
                        // RefreshAll.
                        newinxm = GetBOIndexFromUniqueId(((BusinessObject)objectInListView.CurrentItem).GetUniqueId());
                    }
                    // Going through -1 first makes the setter load the entry even if the new list
                    // index equals the old one.
                    if (newinxm != -1)
                    {
                        EntityListSelectedIndex = -1;
                    }
                    EntityListSelectedIndex = newinxm;
                }
            }

            return status;
        }

        /// <summary>
        /// Denna ska endast uppdatera objekten i BusinessObjectList som finns i databasen.
        /// Eventuella nya ska inte tas med pga detta kan genera felaktiga resultat vid sökningar.
        /// </summary>
        /// <returns></returns>
        public string CommitChangedOrNewRecords(ContentControl sender)
        {
            // Commits every modified entry with affectEntityList false, so the index is not moved
            // and no new entry is appended. It stops at the first failure and returns the message;
            // records saved before it stay saved. An empty string means success.
            try
            {
                for (int i = 0; i < BusinessObjectList.Count; i++)
                {
                    BusinessObject bo = BusinessObjectList.GetAt(i);
                    if (GetIsModifiedFromBusinessObject(bo))
                    {
                        // Do not affect Listbox since we're already under listbox;
                        // below

                        OpStatus status = CommitChangesOrNewRecord(sender, bo, i, false);
                        // CommitChangesOrNewRecord turns exceptions into a status, so a failure
                        // normally arrives here as a status that is not OK.
                        if (status == null || !status.IsOK)
                        {
                            return "Ändringarna gick inte att spara";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                
                throw (ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public OpStatus CommitChangesOrNewRecord(ContentControl sender,
            BusinessObject businessObject, int businessObjectListindex, bool affectEntityList)
        {
            // Inserts new objects and updates existing ones through the virtual callbacks. With
            // affectEntityList, the selection and the list are synchronised from the database
            // afterwards. Exceptions are caught and returned as a status.
            OpStatus status = null;
            try
            {
                if (GetIsNewFromBusinessObject(businessObject))
                {
                    Guid newUniqueId;
                    // The count is taken before the insert, to tell whether the list grew while
                    // the insert ran.
                    int count = BusinessObjectList.Count;
                    status = InsertToDBCallBack(sender, businessObject, out newUniqueId);
                    if (status.IsOK)
                    {
                        if (affectEntityList)
                        {
                            // Set directly to the position the new entry will take when appended,
                            // bypassing the setter's reload. The "EntityListSelectedIndex"
                            // notification follows below instead.
                            _entityListSelectedIndex = BusinessObjectList.Count;

                            SelectedBase = GetBusinessObjectFromDB(newUniqueId);

                            // Lägg till i listan med lijnummer om inte det är gjort via 
                            // refresh
                            if (count == BusinessObjectList.Count)
                            {
                                BusinessObjectList.Add(SelectedBase);
                                UpdateBusinessObjectListEntry();
                            }

                        }

                        // Clears the modified flag on SelectedBase, so the refresh methods work on
                        // it again.
                        IsDataModified = false;

                        OnPropertyChanged("BusinessObjectList");
                        if (affectEntityList)
                        {
                            OnPropertyChanged("EntityListSelectedIndex");
                        }
                    }
                }
                else
                {
                    status = UpdateInDBCallBack(sender, businessObject, businessObjectListindex);

                    if (status.IsOK)
                    {
                        if (affectEntityList)
                        {
                            // Reloads the saved record into SelectedBase and copies it onto its
                            // list entry.
                            UpdateObjectInListFromModifiedObject(businessObjectListindex);
                        }

                        IsDataModified = false;

                        OnPropertyChanged("BusinessObjectList");
                        if (affectEntityList)
                        {
                            OnPropertyChanged("EntityListSelectedIndex");
                        }
                    }
                }

                if (status.IsOK)
                {
                    // SavedEvent fires only for successful saves.
                    RaiseSavedEvent();
                }
            }
            catch (Exception ex)
            {
                // The exception text goes into the status's third argument; the user-facing
                // message is fixed.
                status = new OpStatus(OpStatus.eErrorCode.Unknown, "Ändringarna gick inte att spara",
                                            "Exception in CommitChangesOrNewRecord: " + ex.ToString());
            }

            return status;
        }

        /// <summary>
        /// Denna uppdaterar object i listan och därmed synkronisera listan med 
        /// det nya objectet.
        /// </summary>
        public virtual void UpdateObjectInListFromModifiedObject(int businessObjectListindex)
        {
            // Replaces SelectedBase with a fresh database copy of the entry at the given index.
            // UpdateBusinessObjectListEntry then writes into the entry at EntityListSelectedIndex,
            // so both indexes are expected to match.
            SelectedBase = GetBusinessObjectFromDB(GetUniqueIdFromBusinessObject(BusinessObjectList.GetAt(businessObjectListindex)));
            // Update entry in list
            UpdateBusinessObjectListEntry();
        }

        protected virtual void UpdateBusinessObjectListEntry()
        {
            // Uppdatera indexlistan med ev nytillsatt eller ändrat object
            BusinessObject bo = BusinessObjectList.GetAt(EntityListSelectedIndex);
            if (bo != null)
            {
                ObjectHelper.AssignViaReflection(bo, SelectedBase);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public OpStatus CommitChangesOrNewRecord(ContentControl sender)
        {
            // Commits the current selection at the current index and updates the list entry as
            // well.
            return CommitChangesOrNewRecord(sender, SelectedBase, EntityListSelectedIndex, true);
        }


        /// <summary>
        /// 
        /// </summary>
        public void PrepareNewRecord()
        {
            // Remembers the current entry for UndoChanges and clears the selection so a new record
            // can be entered.
            _previousSelectedIndex = EntityListSelectedIndex;
            EntityListSelectedIndex = -1;
        }

        /// <summary>
        /// OBS skriver över ev osparade ändringar i selected
        /// OBS gäller endast klassen BusinessObject för de som fortfarande använder den 
        /// föråldrade subklassen Selection gäller det i dessa.
        /// </summary>
        public void UndoChanges()
        {
            // Clears the modified flag first, so the object's flag no longer blocks refreshes.
            IsDataModified = false;

            // Restore entry from save with help of the index to the proper select button

            // First undo - the current item is a new record and will dissapear when undo
            if (EntityListSelectedIndex == -1)
            {
                // New record to be undone, "Set correct index for next undo state"
                EntityListSelectedIndex = _previousSelectedIndex;
                // Avvakta databindning                
                return;
            }

            // Example: at index 3, the index goes to -1 and back to 3, which makes the setter load
            // entry 3 again and drop the edits held in SelectedBase.
            int prevInx = EntityListSelectedIndex;
            EntityListSelectedIndex = -1;
            EntityListSelectedIndex = prevInx; // Set correct index for next undo state
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objectToFind"></param>
        /// <returns></returns>
        public int GetBOIndexFromBusinessObject(object objectToFind)
        {
            // Finds a list position by Equals; null and DataGridColumnUtilItem values, and objects
            // not in the list, give -1.
            if (objectToFind == null || objectToFind is WPFUtil.DataGridColumnUtil.DataGridColumnUtil.DataGridColumnUtilItem)
            {
                return -1;
            }

            int iBO = 0;
            foreach (BusinessObject bo in BusinessObjectList)
            {
                if (bo != null && bo.Equals(objectToFind))
                {
                    return iBO;
                }

                iBO++;
            }

            return -1;
        }

        public BusinessObject FindBusinessObjectInList(Guid? uniqueId)
        {
            // A missing id gives null. A missing list is loaded through RefreshAll before the
            // search.
            if (!uniqueId.HasValue)
            {
                return null;
            }

            if (BusinessObjectList == null)
            {
                RefreshAll();
            }

            foreach (BusinessObject bo in BusinessObjectList)
            {
                if (bo.GetUniqueId() == uniqueId)
                {
                    return bo;
                }
            }

            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <returns></returns>
        public int GetBOIndexFromUniqueId(Guid? uniqueId)
        {
            // Same lookup as FindBusinessObjectInList, but returns the list position, or -1 when
            // not found.
            if (!uniqueId.HasValue)
            {
                return -1;
            }

            if (BusinessObjectList == null)
            {
                RefreshAll();
            }

            int iBO = 0;
            foreach (BusinessObject bo in BusinessObjectList)
            {
                if (bo.GetUniqueId() == uniqueId)
                {
                    return iBO;
                }

                iBO++;
            }

            return -1;
        }


        /// <summary>
        /// Common fields are collected in the handler's order. User fields are collected by display
        /// name in the order UserField0 to UserField9. Example: entries UserField3 "Region" and
        /// UserField1 "Owner" give userFields Owner, Region. User fields with other names are left
        /// out, and duplicate names are added once per entry.
        /// </summary>
        protected void GetListOfColumnsToDisplay(out List<string> commonFields, out List<string> userFields)
        {
            commonFields = new List<string>();
            userFields = new List<string>();

            if (GetListOfColumnsToDisplayHandler != null)
            {
                bool isAFld;
                bool isUserFld = false;
                List<ListFieldEntry> listFldEntry = GetListOfColumnsToDisplayHandler();
                foreach (ListFieldEntry i in listFldEntry)
                {
                    isAFld = !i.IsUserField;

                    if (isAFld)
                    {
                        commonFields.Add(i.Fld);
                    }
                    else
                    {
                        isUserFld = true;
                    }
                }

                if (isUserFld)
                {
                    for (int iFld = 0; iFld < 10; iFld++)
                    {
                        foreach (ListFieldEntry j in listFldEntry)
                        {
                            if (j.IsUserField && j.Fld.Equals("UserField" + iFld.ToString()))
                            {
                                userFields.Add(j.UserFieldName);
                            }
                        }
                    }
                }
            }
        }
    }
}
