/*
 * Check-list presentation logic built on PLBase: it loads the list and single check lists from
 * ServerBLL.CheckLists and writes inserts, updates and deletes there, raising DataAffectedEvent
 * for CheckList after each database call. When editing starts, it keeps a copy of the selected
 * check list, with its own column list, on the object. Each loaded list is also stored in a static
 * field shared by all instances and handed out for a search combo.
 */
using System;
using System.Windows.Controls;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;

namespace Bureau
{
    /// <summary>
    /// PresentationLogik för CheckLists
    /// </summary>
    public class PLCheckList : PLBase
    {
        #region Instance variables

        private CheckListSelection _checkListSelection = new CheckListSelection();
        private bool _isCheckListEdit = false;
        /// <summary>
        /// Static: holds the last non-null list loaded by any PLCheckList instance.
        /// </summary>
        private static IListOfSomeBusinessObjects SearchComboList;
        /// <summary>
        /// Only true includes inactive check lists; null is treated like false when the list is
        /// loaded.
        /// </summary>
        private bool? _showInactive = false;

        #endregion  // Instance variables

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public PLCheckList()
            : base()
        {
        }

        // Use this instead of base.BusinessObjectList to avoid excessive casts.
        private ListOfCheckLists BusinessObjectList
        {
            // The "as" cast yields null if the base list holds another list type; code in PLBase
            // still uses the base property.
            get { return base.BusinessObjectList as ListOfCheckLists; }
            set { base.BusinessObjectList = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public CheckListSelection CheckListSelection
        {
            get
            {
                return _checkListSelection;
            }
            set
            {
                _checkListSelection = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool IsCheckListEdit
        {
            get
            {
                return _isCheckListEdit;
            }
            set
            {
                _isCheckListEdit = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public bool? ShowInactive
        {
            get
            {
                return _showInactive;
            }
            set
            {
                // Raises the notification only on a real change; the list is reloaded by the next
                // refresh, not here.
                if (value != _showInactive)
                {
                    _showInactive = value;
                    OnPropertyChanged("ShowInactive");
                }
            }
        }


        /// <summary>
        /// 
        /// </summary>
        public CheckList Selected
        {
            get
            {
                // The direct cast throws if SelectedBase holds a non-CheckList object; null passes
                // through.
                return (CheckList)SelectedBase;
            }
            set
            {
                SelectedBase = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ix"></param>
        /// <returns></returns>
        public CheckList GetCheckListFromList(int ix)
        {
            // ix is a list position, as used by EntityListSelectedIndex.
            return (BusinessObjectList)[ix];
        }

        #endregion  // Constructor

        #region Methods

        /// <summary>
        /// 
        /// </summary>
        protected override BusinessObject CloneSelected()
        {
            // An existing original is returned as is, so repeated calls to Handle_StartEditing
            // keep the first copy.
            if (Selected.OriginalBusinessObject != null)
            {
                return Selected.OriginalBusinessObject;
            }

            CheckList orgBusinessObject = new CheckList();

            Util.Object.ObjectHelper.AssignViaReflection(orgBusinessObject, Selected);

            // The column list is replaced with the result of BusinessObject.CloneList instead of
            // the reference that the reflection copy took over.
            orgBusinessObject.CheckListColumns = BusinessObject.CloneList(Selected.CheckListColumns);
            Selected.OriginalBusinessObject = orgBusinessObject;

            return orgBusinessObject;
        }


        /// <summary>
        /// 
        /// </summary>
        protected override BusinessObject GetBusinessObjectFromDB(Guid UniqueId)
        {
            return ServerBLL.CheckLists.Get(UniqueId);
        }


        /// <summary>
        /// 
        /// </summary>
        protected override void UpdateBusinessObjectListFromDB()
        {
            using (new WPFUtil.Cursor.WaitCursor())
            {
                // ShowInactive == true maps null to false.
                BusinessObjectList = ServerBLL.CheckLists.GetBOList((ShowInactive == true));
                // Save the list for the searchCombo
                SaveSearchComboList();
            }
        }
        #endregion  // Methods

        #region Interface methods

        public override bool PrepareSaveBeforeValidate(ListFormMucBase muc)
        {
            // Overrides the base so that AdjustBeforeSave is not called for check lists.
            return true;
        }

        public override bool Validate()
        {
            // Unlike the base, this validates against the server API.
            return Selected.Validate(App.BureauServerAPI);
        }

        protected override OpStatus InsertToDBCallBack(ContentControl sender, BusinessObject businessObject, out Guid newUniqueId)
        {
            OpStatus status = ServerBLL.CheckLists.Insert((CheckList)businessObject, out newUniqueId);

            // The event is raised whether or not the insert succeeded, with the id the insert
            // returned.
            RaiseDataAffectedEvent(sender, typeof(CheckList), newUniqueId);

            return status;
        }

        protected override OpStatus InsertSelectedToDBCallBack(ContentControl sender, out Guid newUniqueId)
            {
            return InsertToDBCallBack(sender, Selected, out newUniqueId);
            }

        protected override OpStatus UpdateInDBCallBack(ContentControl sender, BusinessObject businessObject, int index)
        {
            OpStatus status = ServerBLL.CheckLists.Update((CheckList)businessObject);

            // The id comes from CheckListId rather than GetUniqueIdFromBusinessObject.
            RaiseDataAffectedEvent(sender, typeof(CheckList), ((CheckList)businessObject).CheckListId);

            return status;
        }

        protected override OpStatus UpdateSelectedInDBCallBack(ContentControl sender)
        {
            return UpdateInDBCallBack(sender, Selected, EntityListSelectedIndex);
        }

        public override OpStatus DeleteBusinessObjectFromDBCallBack(ContentControl sender, Guid UniqueId)
        {
            // The event is raised after the delete call regardless of its status.
            OpStatus status = ServerBLL.CheckLists.Delete(UniqueId);
            RaiseDataAffectedEvent(sender, typeof(CheckList), UniqueId);
            return status;
        }

        protected void SaveSearchComboList()
        {
            // A null list leaves the previously saved list in place.
            if (BusinessObjectList != null)
            {
               SearchComboList = BusinessObjectList;
            }
        }

        #endregion  // Interface methods

        #region Access methods

        public IListOfSomeBusinessObjects GetViewForSearchCombo()
        {
            // Null until some PLCheckList instance has loaded a list.
            return SearchComboList;
        }
        #endregion // Access methods
    }
}
