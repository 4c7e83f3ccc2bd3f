/*
 * Holds the notes shown for one customer, or for the current program user when no customer id is
 * set. The query uses a selection object that the constructor marks as a to-do list or not.
 * Setting SelectedCustomerId calls RefreshAll. UpdateBusinessObjectListFromDB picks the customer
 * or user query from that id and also stores the loaded list in a static field shared by every
 * instance for the search combo. The selected note is located by the list's selected index, and it
 * can be reloaded from the server, snapshotted, saved or deleted by id. Saves and deletes raise a
 * data-affected event carrying the Note type.
 */
using System;
using BureauServer.BusinessObjects;

namespace Bureau
{
    public class PLNote : PLBase
    {
        public PLNote(bool isToDoList)
        {
            // The selection object already exists here because the field initializer runs before
            // the constructor body.
            this.CustomerNotesSelection.IsToDoList = isToDoList;
        }

        #region Private

        BureauServer.Selections.CustomerNotesSelection _customerNotesSelection = new BureauServer.Selections.CustomerNotesSelection();
        Guid? _selectedCustomerId = null;

        /// <summary>
        /// This field is static, so the last list loaded by any PLNote instance is what
        /// GetViewForSearchCombo returns from every instance.
        /// </summary>
        static BureauServer.BusinessObjects.IListOfSomeBusinessObjects SearchComboList = null;

        #endregion

        #region Property

        /// <summary>
        /// CustomerNotesSelection
        /// </summary>
        public BureauServer.Selections.CustomerNotesSelection CustomerNotesSelection
        {
            get { return _customerNotesSelection; }
            set { _customerNotesSelection = value; }
        }

        /// <summary>
        /// BusinessObjectList
        /// </summary>
        private ListOfNotes BusinessObjectList
        {
            get { return base.BusinessObjectList as ListOfNotes; }
            set { base.BusinessObjectList = value; }
        }

        /// <summary>
        /// Hämta kundens id som ska visas
        /// </summary>
        public Guid? SelectedCustomerId
        {
            get { return _selectedCustomerId; }
            set 
            { 
                _selectedCustomerId = value;
                // Setting the id to null does not reload. The current list stays until the next
                // refresh, which then queries by program user.
                if (_selectedCustomerId != null)
                {
                    this.RefreshAll();
                }
            }
        }

        /// <summary>
        /// SelectedNote
        /// </summary>
        public BureauServer.BusinessObjects.Note SelectedNote
        {
            get 
            {
                // Both bounds are checked, so an index of -1, or one left over from a longer list,
                // yields null instead of an exception.
                if (this.EntityListSelectedIndex >= 0 && this.EntityListSelectedIndex < this.BusinessObjectList.Count)
                {
                    return this.BusinessObjectList[this.EntityListSelectedIndex]; 
                }
                return null;
            }
        }

        /// <summary>
        /// Selected
        /// </summary>
        public new BureauServer.BusinessObjects.Note Selected
        {
            get { return (BureauServer.BusinessObjects.Note)base.SelectedBase; }
            set { base.SelectedBase = value; }
        }

        /// <summary>
        /// True if valid data 
        /// </summary>
        public override bool IsValidData
        {
            get 
            {
                // This uses the same bounds as SelectedNote, so data counts as valid only while
                // the selected index points inside the list.
                return this.EntityListSelectedIndex >= 0 && this.EntityListSelectedIndex < this.BusinessObjectList.Count;
            }
        }

        /// <summary>
        /// CloneSelectedItem
        /// </summary>
        public BureauServer.BusinessObjects.Note CloneSelectedItem()
        {
            BureauServer.BusinessObjects.Note note = this.SelectedNote;
            if (note != null)
            {
                // The snapshot is made once. A reflection copy of the note's current state is
                // stored on the note itself, and later calls return that same copy even after the
                // note has been edited.
                if (note.OriginalBusinessObject == null)
                {
                    BureauServer.BusinessObjects.Note newNote = new BureauServer.BusinessObjects.Note();
                    Util.Object.ObjectHelper.AssignViaReflection(newNote, note);
                    note.OriginalBusinessObject = newNote;
                }
                return note.OriginalBusinessObject as BureauServer.BusinessObjects.Note;
            }
            return null;
        }

        #endregion

        #region Update

        /// <summary>
        /// UpdateBusinessObjectListFromDB
        /// </summary>
        protected override void UpdateBusinessObjectListFromDB()
        {
            using (new WPFUtil.Cursor.WaitCursor())
            {
                if (this.SelectedCustomerId != null)
                {
                    // The customer id takes precedence. Without it, notes for the signed-in
                    // program user are loaded with the same selection filter.
                    this.BusinessObjectList = ServerBLL.Notes.GetListByCustomer((Guid)this.SelectedCustomerId, this.CustomerNotesSelection);
                }
                else
                {
                    this.BusinessObjectList = ServerBLL.Notes.GetListByProgramUser(App.CurrentSession.ProgramUser.ProgramUserId, this.CustomerNotesSelection);
                }
                this.SaveSearchComboList();
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Uppdatera vald post
        /// </summary>
        public override void RefreshSelected()
        {
            using (new WPFUtil.Cursor.WaitCursor())
            {
                if (this.SelectedNote != null && this.EntityListSelectedIndex >= 0 && this.EntityListSelectedIndex < this.BusinessObjectList.Count)
                {
                    // Only this note is reloaded by id and replaced at the same index.
                    // PropertyChanged is then raised for BusinessObjectList so that bindings
                    // re-read the list.
                    BureauServer.BusinessObjects.Note note = App.BureauServerAPI.Notes.Get(this.SelectedNote.NoteId);
                    if (note != null)
                    {
                        this.BusinessObjectList[this.EntityListSelectedIndex] = note;
                        OnPropertyChanged("BusinessObjectList");
                    }
                    else
                    {
                        // When the server returns no note for the id, the whole list is reloaded
                        // instead.
                        this.RefreshAll();
                    }
                }
            }
        }

        /// <summary>
        /// DeleteBusinessObjectFromDBCallBack
        /// </summary>
        public override BureauServer.OpStatus DeleteBusinessObjectFromDBCallBack(System.Windows.Controls.ContentControl sender, Guid UniqueId)
        {
            BureauServer.OpStatus opStatus = ServerBLL.Notes.Delete(UniqueId);
            // The event is raised whatever the delete's status, and that status is returned for
            // the caller to act on.
            this.RaiseDataAffectedEvent(sender, typeof(BureauServer.BusinessObjects.Note), UniqueId);

            return opStatus;
        }

        /// <summary>
        /// SaveSearchComboList
        /// </summary>
        protected void SaveSearchComboList()
        {
            // A null list leaves the previously saved combo list in place.
            if (this.BusinessObjectList != null)
                PLNote.SearchComboList = this.BusinessObjectList as ListOfNotes;
        }

        /// <summary>
        /// Fetch Search combo list
        /// </summary>
        /// <returns>Saved list of notes</returns>
        public BureauServer.BusinessObjects.IListOfSomeBusinessObjects GetViewForSearchCombo()
        {
            return PLNote.SearchComboList;
        }
        #endregion


        #region Save
        /// <summary>
        /// SaveChanges
        /// </summary>
        internal void SaveChanges(System.Windows.Controls.ContentControl sender)
        {
            BureauServer.OpStatus opStatus = App.BureauServerAPI.Notes.Update(this.SelectedNote);
            // Only the selected note is sent. The event is raised before the status is checked, so
            // it fires even when the update fails, and failures are shown as an error message.
            this.RaiseDataAffectedEvent(sender, typeof(BureauServer.BusinessObjects.Note), this.SelectedNote.NoteId);
            if (opStatus.IsOK == false)
            {
                WPFUtil.Message.Message.Error(opStatus.ToString());
            }
        }
        #endregion
    }
}
