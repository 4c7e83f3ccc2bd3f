/*
 * Edits the list of posts: loads them from the server, keeps one empty placeholder row at the end
 * for entering a new post, filters rows by their Active flag, and saves new, changed and deleted
 * posts in one call. Loading runs in a fixed order, so the placeholder exists before filtering and
 * the search-combo list is captured after it.
 */
using BureauServer.BusinessObjects;

using BureauServer;
using WPFUtil.Message;
using System.Collections.Generic;
using System.Windows.Controls;
using WPFUtil.Cursor;

namespace Bureau
{
    public class PLPost : PLEditListBase
    {
        #region Constructors

        public PLPost()
        {
            DeleteList = new ListOfPosts();
        }

        #endregion

        #region Data

        /// <summary>
        /// Hides the base members with typed views; the as-casts give null if the base holds a list
        /// of another type.
        /// </summary>
        private ObservableCollectionOfPosts BusinessObjectList
        {
            get { return (base.BusinessObjectList as ObservableCollectionOfPosts); }
            set { base.BusinessObjectList = value; }
        }
 
        private ListOfPosts DeleteList
        {
            get { return (base.DeleteList as ListOfPosts); }
            set { base.DeleteList = value; }
        }

        public Post Selected
        {
            get { return ((Post)SelectedBase); }
            set { SelectedBase = value; }
        }

        #endregion

        #region Actions

        protected override void UpdateBusinessObjectListFromDB()
        {
            using (new WaitCursor())
            {
                BusinessObjectList = ServerBLL.Posts.GetBOList(true);

                AddEmptyNewItem();
                DeleteList.Clear();
                // The filter skips the placeholder, so the placeholder stays visible even though
                // it is inactive.
                RemakeListAccordingToActive();
                SaveSearchComboList();
            }
        }

        public override void AddEmptyNewItem()
        {
            // Adds a placeholder only when the list is empty or its last row is not one, so
            // repeated calls keep a single trailing placeholder; for three posts ending in a
            // placeholder, nothing is added.
            if (BusinessObjectList.Count == 0 || !BusinessObjectList[BusinessObjectList.Count - 1].IsEmptyNewItem)
            {
                Post emptyNewItem = ServerBLL.Posts.GetNew();
                emptyNewItem.Active = false;
                emptyNewItem.IsEmptyNewItem = true;

                BusinessObjectList.Add(emptyNewItem);
            }
        }

        internal override bool SaveChanges(ContentControl sender)
        {
            bool isModified = false;
            List<Post> toSave = new List<Post>();
            foreach (Post post in BusinessObjectList)
            {
                // && binds tighter than ||, so this selects new posts that are not empty, plus any
                // post marked modified.
                if (post.IsNew && !post.IsEmpty || post.IsBusinessObjectModified)
                    toSave.Add(post);
            }

            OpStatus operationStatus = App.BureauServerAPI.Posts.SaveList(toSave, DeleteList);
            if (operationStatus.IsOK)
            {
                RaiseDataAffectedEvent(sender, typeof(Post), null);

                IsDataModified = false;
                isModified = true;
            }
            else
                Message.Error(operationStatus.ToString());

            // Runs after both success and failure, so the entry row is back in place.
            AddEmptyNewItem();

            return isModified;
        }

        /*
         * updates the list of what has to be displayed according to the showItems selection
         */
        protected void RemakeListAccordingToActive()
        {
            if (showItems != ShowItems.All)
            {
                // Removals are collected first because removing from a collection while
                // enumerating it throws.
                List<Post> toRemove = new List<Post>();
                foreach (Post post in BusinessObjectList)
                {
                    if (!post.IsEmptyNewItem)
                    {
                        // With Active shown, a list of one active post, one inactive post and the
                        // placeholder loses only the inactive post.
                        if (showItems == ShowItems.Active && !post.Active)
                            toRemove.Add(post);
                        else if (showItems == ShowItems.Inactive && post.Active)
                            toRemove.Add(post);
                    }
                }
                foreach (Post post in toRemove)
                    BusinessObjectList.Remove(post);

            }
        }
        #endregion
        }
}
