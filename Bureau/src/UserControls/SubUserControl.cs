using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;

using WPFUtil;
using WPFUtil.Enums;
using WPFUtil.QuerySaveResult;
using WPFUtil.MucSupport;
using WPFUtil.DBFieldSupport;
using WPFUtil.Events;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.WindowSupport;
using Bureau.UserControls;
using System.Diagnostics.CodeAnalysis;

namespace Bureau.UserControls
{
  /// <summary>
  /// An abstract User Control that all user controls inherit from. Defines uniform methods
  /// that are used by the framework.
  /// </summary>
  public abstract class SubUserControl : UserControl,
    IPLRecalcable,
    IDBFieldSupport,
    INotifyPropertyChanging, INotifyPropertyChanged
  {
    /// <summary>
    /// Abstract base for every embedded screen part. On Loaded it sets up combo dialogs, DB field
    /// bindings and recalculation handlers, then activates with the current main content's info.
    /// </summary>
    protected SubUserControl ActivatingSuc { get; set; }

    public event ExecuteMucActionRoutedEventHandler SucExecuteMucAction
    {
      add { AddHandler(SucExecuteMucActionEvent, value); }
      remove { RemoveHandler(SucExecuteMucActionEvent, value); }
    }

    public static readonly RoutedEvent SucExecuteMucActionEvent =
      EventManager.RegisterRoutedEvent("SucExecuteMucActionEvent",
      RoutingStrategy.Bubble, typeof(ExecuteMucActionRoutedEventHandler), typeof(SubUserControl));


    /// <summary>
    /// At design time, or when the app is not running, no Loaded handler is attached, so none of
    /// the setup runs.
    /// </summary>
    protected SubUserControl()
    {
      if (!App.IsRunning)
        return;

      this.Loaded += new RoutedEventHandler(SubUserControl_Loaded);
    }

    // Helper fields with helper methods that reduce code duplication when implementing
    // IDBFieldSupport and IPLRecalcable
    protected DBFieldSupportHelper dBFieldSupportHelper = new DBFieldSupportHelper();
    public PLRecalcableHelper pLRecalcableHelper = new PLRecalcableHelper();

    bool _isLoadedCalled = false;
    void SubUserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Skipped while the help id file is being generated, so no data binding or activation takes
      // place then.
      if (!App.IsRunning || Bureau.BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
        return;

      // Find any fe-s that need special setup, for example combo dialogs

      DBFieldComboDialog.SetUpAllComboDialogs(this);

      // Setup DBField support
      dBFieldSupportHelper.SetupDBFieldSupport(this);
      // Setup recalc support
      pLRecalcableHelper.SetupStandardEventHandlers(this);

      // Refresh suc.
      if (App.CurrentMuc != null)
        ActivateSucWithInfo(App.CurrentMuc.ActivateMucInfo);

      _isLoadedCalled = true;
    }

    internal virtual void RefreshSuc()
    {
    }

    /// <summary>
    /// Raises the SucExecuteMucAction routed event.
    /// </summary>
    /// <param name="e"></param>
    protected void SucOnRaiseExecuteMucAction(MainContentAction e)
    {
      if (SucExecuteMucActionEvent != null)
      {
        RaiseEvent(new ExecuteMucActionRoutedEventArgs(SucExecuteMucActionEvent, this, e));
      }
    }

    /// <summary>
    /// Raises the SucExecuteMucAction routed event.
    /// </summary>
    /// <param name="e"></param>
    protected void SucOnRaiseExecuteMucAction(MainContentAction e, object data)
    {
      if (SucExecuteMucActionEvent != null)
      {
        RaiseEvent(new ExecuteMucActionRoutedEventArgs(SucExecuteMucActionEvent, this, e, data));
      }
    }

    #region INotifyPropertyChanging, INotifyPropertyChanged
    public event PropertyChangingEventHandler PropertyChanging;
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "OnPropertyChanging")]
    protected void OnPropertyChanging(string propertyName)
    {
      if (PropertyChanging != null)
      {
        PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "OnPropertyChanged")]
    public void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    protected virtual PLBase GetPLBase()
    {
      return null;
    }

    /// <summary>
    /// Stub that should be overridden.
    /// Activation method used for controlling editing focus etc. 
    /// </summary>
    internal virtual void Activate(ActivateMucInfo activateMucInfo)
    {
    }

    public virtual void ActivateSucWithInfo(ActivateMucInfo activateMucInfo)
    {
    }

    /// <summary>
    /// Walks the logical parents upward, starting above child, and returns the nearest
    /// IPLRecalcable. Returns null for a null child or when none is found.
    /// </summary>
    public static IPLRecalcable GetIPLRecalcableParent(FrameworkElement child)
    {
      FrameworkElement currentParent = child;
      if (currentParent != null)
      {
        // We skip child self, since it might be iplrecalcable... as in for example RecalcableTxtBox..
        currentParent = child.Parent as FrameworkElement;
        while (currentParent != null)
        {
          if (currentParent is IPLRecalcable)
            return currentParent as IPLRecalcable;

          currentParent = currentParent.Parent as FrameworkElement;
        }
      }

      return null;
    }


    #region IPLRecalcable Members

    /// <summary>
    /// Stub that should be overridden if needed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <returns></returns>
    public virtual bool PLQueryChange(object sender, RoutedEventArgs e)
    {
      return true;
    }

    /// <summary>
    /// Stub that should be overridden.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public virtual void PLChange(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Stub that should be overridden.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public virtual void PLRecalc(object sender, System.EventArgs e)
    {

    }

    /// <summary>
    /// Returns false for list user controls.
    /// </summary>
    public virtual bool UsesQuerySave()
    {
      return !PLIsListSuc();
    }

    /// <summary>
    /// List parts answer qsaNo, so they never prompt. Other parts defer to the nearest
    /// ListFormMucBase ancestor, and return qsaUnused if there is none.
    /// </summary>
    public virtual QuerySaveResult PLQuerySave()
    {
      QuerySaveResult qsr = new QuerySaveResult(QuerySaveAnswer.qsaUnused, false);
      if (PLIsListSuc())
      {
        qsr.QuerySaveAnswer = QuerySaveAnswer.qsaNo;
        return qsr;
      }

      FrameworkElement currentParent = this;
      while (currentParent != null)
      {
        currentParent = currentParent.Parent as FrameworkElement;

        // Ask the most local parent form
        if (currentParent is ListFormMucBase)
          return ((ListFormMucBase)currentParent).QuerySave();
      }

      qsr.QuerySaveAnswer = QuerySaveAnswer.qsaUnused;
      return qsr;
    }

    /// <summary>
    /// Stub that should be overridden.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public virtual void PLValidate(object sender, System.EventArgs e)
    {

    }

    /// <summary>
    /// Should be overridden if needed.
    /// </summary>
    /// <returns></returns>
    public virtual bool PLDataModified()
    {
      return GetPLBase() != null && GetPLBase().IsDataModified;
    }

    /// <summary>
    /// Should be overridden if needed. Returns false when there is no selected data.
    /// </summary>
    /// <returns></returns>
    public virtual bool PLDataExist()
    {
      if (GetPLBase() == null || GetPLBase().SelectedBase == null)
        return false;

      return true;
    }

    /// <summary>
    /// Stub that should be overridden.
    /// </summary>
    public virtual void PLInformNoDataExist()
    {

    }

    /// <summary>
    /// Returns true for list user controls.
    /// </summary>
    public virtual bool PLIsListSuc()
    {
      return (this is ListSucBase);
    }

    /// <summary>
    /// To make form fields begin editing.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public virtual void PLStartEditing(object sender, RoutedEventArgs e)
    {
      if (GetPLBase() != null)
        GetPLBase().Handle_StartEditing(sender, e);
    }

    #endregion 

    #region IDBFieldSupport Members

    private Nullable<short> _dBTableId;
    public Nullable<short> DBFieldTableId
    {
      get { return _dBTableId; }
      set { _dBTableId = value; }
    }

    private object _dBFieldDataContext;
    public object DBFieldDataContext
    {
      get { return _dBFieldDataContext; }
      set { _dBFieldDataContext = value; }
    }
    private string _dBFieldDataContextSubPath = string.Empty;
    public string DBFieldDataContextSubPath
    {
      get { return _dBFieldDataContextSubPath; }
      set { _dBFieldDataContextSubPath = value; }
    }

    /// <summary>
    /// Override in user control if some specific binding must be made only when specific fe is found in SubUserControl.
    /// </summary>
    /// <param name="fwe"></param>
    public virtual void DBFieldSetupBindingsCallback(FrameworkElement fwe)
    {
      dBFieldSupportHelper.DBFieldSetupBindingsCallback(fwe);
    }

    #endregion

    /// <summary>
    /// Should be overridden.
    /// Sets focus to what should be the default focused field on activation.
    /// </summary>
    public virtual void SetFocusToDefault()
    {
      FocusSupport.SetFocusToFirstTabStopSkipTabs(this);
    }

    /// <summary>
    /// Sets or resets handling of data affected events. May be overridden.
    /// </summary>
    /// <param name="add">Sets /resets event handling.</param>
    public virtual void HandleCustomEventSetup(bool add)
    {
      // The handler is attached to a static event. A part that adds it must remove it again,
      // otherwise the static event keeps the part alive and it keeps collecting events.
      if (add)
        PLBase.DataAffectedEvent += new DataAffectedEventHandler(Handle_DataAffectedEvent);
      else
        PLBase.DataAffectedEvent -= new DataAffectedEventHandler(Handle_DataAffectedEvent);
    }

    /// <summary>
    /// Stub that should be overridden if needed.
    /// </summary>
    /// <param name="add">Sets /resets event handling.</param>
    public virtual void HandleCustomEventSetupOnActivation(bool add)
    {
    }

    /// <summary>
    /// Collects pending data affected events. May be overridden.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected virtual void Handle_DataAffectedEvent(object sender, DataAffectedEventArgs e)
    {
      // Merges events: only one plain DataAffectedEventArgs is kept per data type. If a second one
      // names a different id, the id is set to null, meaning "several records of this type".
      // Derived argument types are always queued separately.
      if (pendingDataAffectedEvents == null)
        pendingDataAffectedEvents = new List<DataAffectedEventArgs>();

      bool done = false;
      foreach (DataAffectedEventArgs dae in pendingDataAffectedEvents)
      {
        if (dae.GetType() == typeof(DataAffectedEventArgs) &&
            e.GetType() == typeof(DataAffectedEventArgs) &&
            dae.AffectedDataType == e.AffectedDataType)
        {
          // We have handled one event of the same type, just reset its id:
          if (!dae.AffectedDataId.Equals(e.AffectedDataId))
            dae.AffectedDataId = null;
          done = true;
        }
      }

      if (!done)
        pendingDataAffectedEvents.Add(e);
    }


    protected List<DataAffectedEventArgs> pendingDataAffectedEvents;

    /// <summary>
    /// Drops all pending events for dataType, including derived argument types. It iterates
    /// backwards so RemoveAt does not skip entries.
    /// </summary>
    protected void RemoveDataAffectedEvent(Type dataType)
    {
      if (pendingDataAffectedEvents != null)
      {
        for (int i = pendingDataAffectedEvents.Count - 1; i >= 0; i--)
        {
          if (pendingDataAffectedEvents[i].AffectedDataType == dataType)
          {
            pendingDataAffectedEvents.RemoveAt(i);
          }
        }
      }
    }

  }
}
