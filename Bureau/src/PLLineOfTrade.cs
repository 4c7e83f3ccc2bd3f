/*
 * Backs an editable list of lines of trade. The list is loaded from the server, and a blank
 * placeholder row is kept at its end for entering a new item. Rows are hidden by their Active flag
 * according to the base class's show mode. SaveChanges sends new and modified rows, together with
 * the queued deletions, in one update call. The typed properties wrap the base class's storage, so
 * the load, filter and save steps all act on the collection the base class holds.
 */
using BureauServer.BusinessObjects;
using System.Collections.Generic;
using System.Windows.Controls;
using WPFUtil.Cursor;

namespace Bureau
{
    public class PLLineOfTrade : PLEditListBase
    {
        public PLLineOfTrade()
        {
            // The delete list is created here, before any load, so SaveChanges always has a list
            // to send and the reload always has a list to clear.
            base.DeleteList = new ListOfLinesOfTrade();
        }

        /// <summary>
        /// BusinessObjectList
        /// </summary>
        private ObservableCollectionOfLinesOfTrade BusinessObjectList
        {
            // The as cast yields null, not an exception, when the base holds a collection of
            // another type.
            get { return base.BusinessObjectList as ObservableCollectionOfLinesOfTrade; }
            set { base.BusinessObjectList = value; }
        }

        private ListOfLinesOfTrade DeleteList
        {
            get { return base.DeleteList as ListOfLinesOfTrade; }
            set { base.DeleteList = value; }
        }

        public new BureauServer.BusinessObjects.LineOfTrade Selected
        {
            get { return (BureauServer.BusinessObjects.LineOfTrade)base.SelectedBase; }
            set { base.SelectedBase = value; }
        }

        /// <summary>
        /// UpdateBusinessObjectListFromDB
        /// </summary>
        protected override void UpdateBusinessObjectListFromDB()
        {
            using (new WaitCursor())
            {
                // Order matters. The placeholder row is appended before filtering, and
                // RemakeListAccordingToActive skips placeholder rows, so the blank row survives
                // even though it is created with Active set to false. Clearing the delete list
                // drops deletions queued against the previous load.
                this.BusinessObjectList = ServerBLL.LinesOfTrade.GetBOList(true);

                AddEmptyNewItem();
                this.DeleteList.Clear();

                this.RemakeListAccordingToActive();
                this.SaveSearchComboList();
            }
        }

        public override void AddEmptyNewItem()
        {
            // A placeholder is appended only when the list is empty or its last row is not already
            // one, so repeated calls add at most one. For rows [A, B] a blank row P is added; a
            // second call sees P last and does nothing.
            if (this.BusinessObjectList.Count == 0 || BusinessObjectList[BusinessObjectList.Count - 1].IsEmptyNewItem == false)
            {
                BureauServer.BusinessObjects.LineOfTrade lineOfTrade = ServerBLL.LinesOfTrade.GetNew();
                lineOfTrade.Active = false;
                lineOfTrade.IsEmptyNewItem = true;

                BusinessObjectList.Add(lineOfTrade);
            }
        }

        /// <summary>
        /// SaveChanges
        /// </summary>
        internal override bool SaveChanges(ContentControl sender)
        {
            bool stat = false;

            List<BureauServer.BusinessObjects.LineOfTrade> newList = new List<BureauServer.BusinessObjects.LineOfTrade>();
            foreach (BureauServer.BusinessObjects.LineOfTrade lineOfTrade in BusinessObjectList)
            {
                // && binds tighter than ||, so a row is sent when it is new and not empty, or
                // whenever it is modified. An untouched blank placeholder is new but empty, so it
                // is left out.
                if (lineOfTrade.IsNew && lineOfTrade.IsEmpty == false ||
                    lineOfTrade.IsBusinessObjectModified)
                {
                    newList.Add(lineOfTrade);
                }
            }

            // New and changed rows and the queued deletions go to the server in a single call, and
            // its status decides the result.
            BureauServer.OpStatus op = App.BureauServerAPI.LinesOfTrade.UpdateList(newList, this.DeleteList);

            if (op.IsOK == true)
            {
                this.RaiseDataAffectedEvent(sender, typeof(BureauServer.BusinessObjects.LineOfTrade), null);
                this.IsDataModified = false;
                stat = true;
            }
            else
            {
                WPFUtil.Message.Message.Error(op.ToString());
            }
            // This runs after both success and failure. It adds a row only if the last row is no
            // longer a blank placeholder, for example after the placeholder was filled in.
            AddEmptyNewItem();

            return stat;
        }

        protected void RemakeListAccordingToActive()
        {
            if (this.showItems != PLEditListBase.ShowItems.All)
            {
                // Rows to hide are gathered first and removed in a second loop, since removing
                // from the collection while enumerating it would throw.
                List<BureauServer.BusinessObjects.LineOfTrade> deleteFromView = new List<BureauServer.BusinessObjects.LineOfTrade>();
                foreach (BureauServer.BusinessObjects.LineOfTrade lineOfTrade in this.BusinessObjectList)
                {
                    if (lineOfTrade.IsEmptyNewItem == false)
                    {
                        if (this.showItems == PLEditListBase.ShowItems.Active && lineOfTrade.Active == false)
                            deleteFromView.Add(lineOfTrade);

                        if (this.showItems == PLEditListBase.ShowItems.Inactive && lineOfTrade.Active == true)
                            deleteFromView.Add(lineOfTrade);
                    }
                }
                // In All mode nothing is removed, and placeholder rows are never removed in any
                // mode.
                foreach (BureauServer.BusinessObjects.LineOfTrade inActiveAccount in deleteFromView)
                {
                    BusinessObjectList.Remove(inActiveAccount);
                }
            }
        }

    }
}
