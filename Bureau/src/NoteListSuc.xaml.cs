using BureauServer.BusinessObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

using WPFUtil.Command;
using WPFUtil.DataGrid;
using WPFUtil.Enums;
using WPFUtil.WindowSupport;
using Util.DataClasses;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.Events;
using WPFUtil.QuerySaveResult;
using BureauServer;
using WPFUtil.Controls;
using WPFUtil.Message;

namespace Bureau
  {
  /// <summary>
  /// Interaction logic for NoteListSuc.xaml
  /// </summary>
  public partial class NoteListSuc : UserControls.ListSucBase, UserControls.INoteUserControlContainer
    {
    private PLNote _plNote;
    public PLNote plNote
      {
      get { return _plNote; }
      set { _plNote = value; }
      }

    protected override PLBase GetPLBase()
      {
      return _plNote;
      }

    NoteMuc _containerMuc;
    protected ExtDataGrid UCDatagrid;
    private bool isLoadedCalled = false;

    public NoteListSuc(NoteMuc containerMuc, PLNote plNote)
      : base(false)
      {
      try
        {
        InitializeComponent();

        // Outside a running app or while the help-id file is generated, the control is only built
        // visually and never wired to data.
        if (!App.IsRunning || BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
          return;
        }
      catch (Exception ex)
        {
        Debug.ExceptionAlert(ex);
        // Rethrowing with "throw ex" resets the stack trace; the alert above is the only place the
        // original trace is reported.
        throw ex;
        }
      try
        {
        _containerMuc = containerMuc;

        this.plNote = plNote;

        // The grid's bindings resolve against this SUC, so properties such as plNote are reachable
        // from XAML.
        this.surroundingGrid.DataContext = this;

        // The note control calls back through INoteUserControlContainer, so Container must be set
        // before it handles any command.
        NoteUC.Container = this;
        NoteUC.plNote = plNote;

        // ListDataGrid returns this grid, so it stays null if construction returned early above.
        UCDatagrid = NoteUC.UserControl_ListDataGrid;
        }
      catch (Exception ex)
        {
        Debug.ExceptionAlert(ex);
        throw ex;
        }

      }


    private void NoteListSuc_Loaded(object sender, RoutedEventArgs e)
      {
      try
        {
        if (!App.IsRunning)
          return;

        //Har kommit tillbaka till Muc
        if (isLoadedCalled)
          HandlePendingDataAffectedEvents();

        ExtDataGrid extDataGrid = ListDataGrid;
        WPFUtil.WindowSupport.FocusSupport.SetFocusToDataGridCurrentRow(extDataGrid);

        // Set after the first pass so the initial load never triggers a second refresh.
        isLoadedCalled = true;
        }
      catch (Exception ex)
        {
        Debug.ExceptionAlert(ex);
        throw ex;
        }
      }

    public override ExtDataGrid ListDataGrid
      {
      get { return UCDatagrid; }
      }

    public override void SetFocusToDefault()
      {
      WPFUtil.WindowSupport.FocusSupport.SetFocusToDataGridCurrentRow(ListDataGrid);
      }

    //Örvelserna med _containerMuc är till för att ToDoList har en global NoteListSuc i App.cs även när den inte är aktiv MUC
    protected override void Handle_DataAffectedEvent(object sender, WPFUtil.Events.DataAffectedEventArgs e)
      {
      if (_containerMuc == App.CurrentMuc)
        {
        // Only events raised from NoteDialog refresh the list, reselecting the affected id.
        if (e.Sender is Dialogs.NoteDialog)
          {
          plNote.RefreshAll(e.AffectedDataId);
          }
        }
      else
        base.Handle_DataAffectedEvent(sender, e);
      }

    internal override void RefreshSuc()
      {
      NoteUC.RefreshCtrls();
      }

    /// <summary>
    /// A full refresh already covers every pending event, so dataRefreshed makes RefreshAll run at
    /// most once per call.
    /// </summary>
    private void HandlePendingDataAffectedEvents()
      {
      bool dataRefreshed = false;

      // When SkipRefresh is set, a refresh happens only if a pending event concerns notes,
      // customers or program users.
      if (!App.SkipRefresh)
        {
        plNote.RefreshAll();
        dataRefreshed = true;
        }

      if (pendingDataAffectedEvents != null)
        {
        foreach (DataAffectedEventArgs dataAffectedEventArgs in pendingDataAffectedEvents)
          {
          if (dataAffectedEventArgs.AffectedDataType == typeof(Note)
            || dataAffectedEventArgs.AffectedDataType == typeof(Customer)
            || dataAffectedEventArgs.AffectedDataType == typeof(ProgramUser)
            )
            {
            if (!dataRefreshed)
              {
              plNote.RefreshAll();
              dataRefreshed = true;
              }
            }
          }
        // Cleared even when nothing matched, so old events are not handled again on the next load.
        pendingDataAffectedEvents = null;
        }
      }

    #region UpdateListboxHandler

    public void HandlePLNote_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
      UpdateListboxHandler(sender, e, plNote);
      }

    #endregion UpdateListboxHandler

    #region UserControl querying and saving content, must be supplied for each MUC and SUC


    /// <summary>
    /// UserControl querying and saving content.
    ///  - In Dialog
    ///      For each CtrlValidatableDataValueBase data control declare whether data needs/can be saved with declaration method
    ///        Note1Ctrl.QueryNeedsSaveCorrection.
    ///      Then build list of ValidationResult from conditions of controls data control 
    ///      Then exit the Dialog calling ExitDialogLogic.ExitDialog(list, this, App.QueryExit) or if nothing else has to be done only ExitDialogLogic.ExitDialog().
    ///  - In Suc
    ///      Call base first and then local control. Continue only if nothing queried by base. Call SaveChanges if ctrl BusinessObject has to be saved.
    ///  - In Muc
    ///      Call SaveChanges() maybe in a while loop or after call of QueryChange.
    ///      Call QueryChange() to check for unsaved data, maybe inside a while loop.
    ///      Call QueryExistingUnsavedChanges() to check for unsaved data, maybe inside a while loop.
    /// </summary>

    public override bool PLQueryChange(object sender, RoutedEventArgs e)
      {
      // The control is asked first; the && means the base is queried only when the control lets
      // the change go ahead.
      return NoteUC.UserControl_PLQueryChange(sender, e) && base.PLQueryChange(sender, e);
      }
    public override void PLStartEditing(object sender, RoutedEventArgs e)
      {
      NoteUC.UserControl_PLStartEditing(sender, e);
      }

    public override void PLChange(object sender, RoutedEventArgs e)
      {
      NoteUC.UserControl_PLChange(sender, e);
      }

    public override void PLRecalc(object sender, System.EventArgs e)
      {
      NoteUC.UserControl_PLRecalc(sender, e);
      }


    public override QuerySaveResult PLQuerySave()
      {
      return NoteUC.UserControl_PLQuerySave();
      }

    #endregion UserControl querying and saving content, must be supplied for each MUC and SUC


    #region Commands

    private void NoteUC_Loaded(object sender, RoutedEventArgs e)
      {
      if (!App.IsRunning)
        return;

      UCDatagrid.UpdateLayout();
      }

    #endregion Commands

    #region INoteUserControlContainer interface

    public bool IsToDoList()
      {
      return true;
      }

    public bool IsNotInTabOrTabIsSelected()
      {
      return true;
      }

    public void DeleteNote()
      {
      // Deletion goes through the MUC action so that CanDeleteRecord takes the record lock first.
      SucOnRaiseExecuteMucAction(MainContentAction.NoteDelete);
      }

    public void NewNote(object sender, RoutedEventArgs e, bool isNewCorrNote)
      {
      Dialogs.NoteDialog.HandleNewNoteFromToDoList();
      }
    

    public Guid? GetSelectedCustomerId()
      {
      return null; //Alltid null för ToDoList
      }

    //inte relevant för ToDoList
    public Customer GetSelectedCustomer()
      {
      return null;
      }

    #endregion

    public void Cell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
      pLRecalcableHelper.Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
      }

    public void RefreshAll()
      {
      plNote.RefreshAll();
      }

    }
  }
