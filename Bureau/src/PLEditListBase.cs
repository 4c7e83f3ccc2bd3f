/*
 * Manages the state shared by list editors: a list of removed items awaiting deletion, a display
 * filter, and a search-combo list held in a static field. Deleting a saved item moves it to the
 * delete list, or moves the snapshot that CloneItem stored in OriginalBusinessObject if the item
 * was modified. New items are simply dropped.
 */
using System;
using System.Collections.Generic;

using BureauServer.BusinessObjects;
using BureauServer;
using System.Windows.Controls;

namespace Bureau
{
    public class PLEditListBase : PLBase
    {
        /// <summary>
        /// Holds saved items removed from the visible list so that a later save can delete them;
        /// subclasses create the concrete list.
        /// </summary>
        private IListOfSomeBusinessObjects _deleteList;
        public enum ShowItems { All, Active, Inactive };
        public ShowItems showItems = ShowItems.All;
        /// <summary>
        /// Static, so one value is shared by every instance of this class and its subclasses, and
        /// the last list saved replaces any earlier one.
        /// </summary>
        private static IListOfSomeBusinessObjects SearchComboList;

        public PLEditListBase()
        {
            UseBusinessObjectListForSelected = true;
        }

        #region Data

        public IListOfSomeBusinessObjects DeleteList
        {
            get { return _deleteList; }
            set { _deleteList = value; OnPropertyChanged("DeleteList"); }
        }

        #endregion

        #region Actions

        public virtual void CloneSelectedItem()
        {
            BusinessObject toClone = SelectedBase;
            if (toClone != null)
                CloneItem(toClone);
        }

        public virtual void AddEmptyNewItem()
        {}

        /// <summary>
        /// Takes a snapshot only of items already stored, and only once, so the first state before
        /// any edit is kept across later edits; items that are not ICloneable get no snapshot.
        /// </summary>
        protected void CloneItem(BusinessObject selected)
        {
            if (!selected.IsNew)
            {
                if (selected.OriginalBusinessObject != null)
                    return;

                if (selected is ICloneable)
                    selected.OriginalBusinessObject = (selected as ICloneable).Clone() as BusinessObject;
            }
        }

        internal void DeleteSelectedItem()
        {
            BusinessObject toDelete = SelectedBase;
            if (toDelete == null)
                return;

            if (!toDelete.IsNew)
            {
                // A modified item is queued for deletion through its stored original rather than
                // its edited copy.
                if (toDelete.IsBusinessObjectModified)
                    DeleteList.Add(toDelete.OriginalBusinessObject);
                else
                    DeleteList.Add(toDelete);
            }
            if (BusinessObjectList.Remove(SelectedBase))
            {
                EntityListSelectedIndex = -1;

                OnPropertyChanged("BusinessObjectList");
            }
        }

        internal virtual bool SaveChanges(ContentControl sender)
        { 
            return false;
        }

        protected void SaveSearchComboList()
        {
            if (BusinessObjectList != null)
                SearchComboList = BusinessObjectList;
        }
        public IListOfSomeBusinessObjects GetViewForSearchCombo()
        {
            return SearchComboList;
        }
        #endregion
    }
}
