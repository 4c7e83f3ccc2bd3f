/*
 * Holds the customer record shown by a customer form, handing it to the missions and persons user
 * controls whenever it is replaced, and exposes it to base-class code through GetPLBase. It also
 * keeps the form's lock, edit-mode and tab-selection flags, and checks whether a directory path
 * falls under the selected customer's data directory.
 */
using System;
using System.Windows;
using WPFUtil;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using BureauInterop;
using WinFormsUtil;
using BureauServer;
using Bureau.Mucs;
using System.Windows.Markup;
using WPFUtil.WindowSupport;
using WPFUtil.WindowSupport;

namespace Bureau
{
  public partial class CustomerFormSuc : FormSucBase, INoteUserControlContainer, IDragDropSupport {
    private DragDropSupport _dragDropSupport;

    public MultiLock MultiLock
    {
      get
      {
        return _multiLock;
      }
    }

    private MultiLock _multiLock;

    private PLCustomer _plCustomer;
    /// <summary>
    /// Assign through this property rather than _plCustomer, since the setter is what keeps
    /// customerMissionsUC and customerPersonsUC pointing at the same object; writing the field
    /// directly leaves them on the old one.
    /// </summary>
    private PLCustomer plCustomer
    {
      get
      {
        return _plCustomer;
      }
      set
      {
        _plCustomer = value;
        customerMissionsUC.plCustomer = plCustomer;
        customerPersonsUC.plCustomer = plCustomer;
      }
    }
    private bool isInEditFileNameMode;
    public bool IsInEditFileNameMode
    {
      get { return isInEditFileNameMode; }
      set { isInEditFileNameMode = value; }
    }

    /// <summary>
    /// Public route to the protected override, returning the same plCustomer instance.
    /// </summary>
    public PLBase GetPLBaseFix()
    {
      return GetPLBase();
    }

    protected override PLBase GetPLBase()
    {
      return plCustomer;
    }

    private CustomerMuc _containerMuc;
	private List<CheckPoint> RekoCheckPoints;

    #region Lazy Loading
    private object dummyNode;

    private bool _isLoadedCalled;
	#endregion

	private bool duringCreateFolderMarker = false;

    private bool duringInitDocumentTab;

    private bool fileSystemWatcherBound;

    private bool bStopRec;

    private bool refreshMotherOrgNoComboDialogOnLayoutUpdated;

    private Point startPoint;
    private bool dropInFolder;

    private bool _custStatusTabItemIsSelected;

    private bool _custMoreTabItemIsSelected;

    private bool _custMissionsTabItemIsSelected;

    private bool _custStartTabItemIsSelected;

    private bool _custContactsTabItemIsSelected;

    private bool _custNotesTabItemIsSelected;

    private bool _custSMSTabItemIsSelected;

    private bool _custEmailTabItemIsSelected;

    private bool _custDocumentTabItemIsSelected;

    private object prevSelectedItem;

    private static bool isDoubleClickPressed;

    /// <summary>
    /// True only when a customer is selected and dir contains that customer's directory path, built
    /// from its CustomerNo; the test is a substring match, so the path may sit anywhere in dir. dir
    /// must not be null, or the Contains call throws.
    /// </summary>
    public bool CopyOrMoveBasedOnDirectory(string dir)
    {
      return plCustomer.Selected != null && dir.Contains(App.CurrentSession.DataDirectoryInfo.BureauCustomerDirectory(plCustomer.Selected.CustomerNo));
    }
  }
}
