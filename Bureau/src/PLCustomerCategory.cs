/*
 * Keeps the editable list of customer categories. A reload fetches the categories from the server,
 * appends one empty placeholder row for new entries, clears pending deletions and then removes
 * rows that the showItems filter hides. A save collects new non-empty rows and modified rows and
 * sends them with DeleteList in one UpdateList call, then restores the placeholder.
 */
using System.Collections.Generic;
using System.Linq;

using Util.DataClasses;
using BureauServer;
using BureauServer.BusinessObjects;
using System.Windows.Controls;
using WPFUtil.DataGrid;
using Util.DataTypeExtension;
using BureauServer.Selections;

namespace Bureau
  {
  public class PLCustomerCategory : PLEditListBase
    {
    public PLCustomerCategory()
      : base()
      {
      // DeleteList is assigned here so that the typed property casts below have the expected list
      // type.
      DeleteList = new ListOfCustomerCategories();
      }

    /// <summary>
    /// These typed views cast the base fields with 'as', so they yield null if the base holds a
    /// list of a different type.
    /// </summary>
    private ObservableCollectionOfCustomerCategories BusinessObjectList
      {
      get { return base.BusinessObjectList as ObservableCollectionOfCustomerCategories; }
      set { base.BusinessObjectList = value; }
      }
    private ListOfCustomerCategories DeleteList
      {
      get { return base.DeleteList as ListOfCustomerCategories; }
      set { base.DeleteList = value; }
      }

    public CustomerCategory Selected
      {
      get { return (CustomerCategory)base.SelectedBase; }
      set { base.SelectedBase = value; }
      }

    #region Virtuals

    protected override void UpdateBusinessObjectListFromDB()
      {
      using (new WPFUtil.Cursor.WaitCursor())
        {
        // The placeholder is added before filtering, and the filter skips it, so it survives any
        // showItems setting.
        BusinessObjectList = ServerBLL.CustomerCategories.GetBOList(true);
        AddEmptyNewItem();
        DeleteList.Clear();
        RemakeListAccordingToActive();

        SaveSearchComboList();
        }
      }

    public override void AddEmptyNewItem()
      {
      // The placeholder is added only if the list is empty or its last row is not already one, so
      // repeated calls, such as one after each save, do not stack placeholders.
      if (BusinessObjectList.Count == 0 || !BusinessObjectList[BusinessObjectList.Count - 1].IsEmptyNewItem)
        {
        CustomerCategory obj = ServerBLL.CustomerCategories.GetNew();
        obj.Active = false;
        obj.IsEmptyNewItem = true;
        BusinessObjectList.Add(obj);
        }
      }

    internal override bool SaveChanges(ContentControl sender)
      {
      bool changesSaved = false;

      #region Update BusinessObjects

      List<CustomerCategory> updateElements = new List<CustomerCategory>();
      foreach (CustomerCategory updateObj in BusinessObjectList)
        {
        // For example, the untouched placeholder is new but empty and is skipped, while an
        // existing row with edits is included.
        if ((updateObj.IsNew && !updateObj.IsEmpty) || updateObj.IsBusinessObjectModified)
          updateElements.Add(updateObj);
        }

      #endregion Update BusinessObjects
      #region Save in DB

      // On failure the server's status text is shown and IsDataModified keeps its value.
      OpStatus opStatus = App.BureauServerAPI.CustomerCategories.UpdateList(updateElements, DeleteList);
      if (opStatus.IsOK)
        {
        RaiseDataAffectedEvent(sender, typeof(CustomerCategory), null);
        IsDataModified = false;
        changesSaved = true;
        }
      else
        WPFUtil.Message.Message.Error(opStatus.ToString());


      // This runs after both success and failure, so the list always ends with a placeholder.
      AddEmptyNewItem();

      #endregion Save in DB

      return changesSaved;
      }

    #endregion Virtuals

    protected void RemakeListAccordingToActive()
      {
      // With All nothing is removed. Rows are collected first and removed afterwards, because
      // removing from a collection while enumerating it throws.
      if (showItems != ShowItems.All)
        {
          List<CustomerCategory> removeList = new List<CustomerCategory>();
        foreach (CustomerCategory customerCategory in this.BusinessObjectList)
          {
          if (customerCategory.IsEmptyNewItem)
            continue; //Hoppa över tomt nytt element

          if ((showItems == ShowItems.Active && !customerCategory.Active) ||
            (showItems == ShowItems.Inactive && customerCategory.Active))
            removeList.Add(customerCategory);
          }
        foreach (CustomerCategory customerCategory in removeList)
          {
          this.BusinessObjectList.Remove(customerCategory);
          }
        }
      }

    }

  }
