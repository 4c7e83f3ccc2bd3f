/*
 * Sets up the to-do list view of notes. The constructor creates a PLNote and a NoteListSuc that
 * gets this view as its container, routes actions from both to ExecuteCommand and forwards the
 * note list's property changes to the list. It then limits the selection to open notes of the
 * session's program user. The Print command asks for print options and prints the list's grid. In
 * multi-user mode a delete first takes a DBLock on the selected note through CanDeleteRecord, and
 * HandleAfterDeleteRecord releases it. Closing saves the list's selection.
 */
using Bureau.KlientDLL;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WPFUtil.Command;
using WPFUtil.DataGrid;
using WPFUtil.Events;
using WPFUtil.WindowSupport;
using WPFUtil.Cursor;
using WPFUtil.Enums;
using WPFUtil.QuerySaveResult;
using Util;
using WPFUtil.Controls;
using WPFUtil.Message;
using System.Windows.Input;
using Bureau.Dialogs;
using WPFUtil.MucSupport;
using System;
using System.Windows.Controls.Primitives;
using Util.Diagnostics;

namespace Bureau
  {
  /// <summary>
  /// Interaction logic for NoteMuc.xaml
  /// </summary>
  public partial class NoteMuc : ListFormMucBase
    {
    /// <summary>
    /// The cast returns null until the constructor assigns pLBase, so anything that reads it before
    /// then sees no note list.
    /// </summary>
    private PLNote plNote
      {
      get { return (PLNote)pLBase; }
      }

    private NoteListSuc listSuc
      {
      get { return (NoteListSuc)sucList; }
      }

    protected override ContentControl GetListSucXamlObject()
      {
      return listContentControl;
      }

    protected override Grid GetGridSucXamlObject()
      {
      return contentControlGrid;
      }

    private DBLock dbLock;

    public NoteMuc()
      : base()
      {
      // The lock is created before InitializeComponent, so it exists even when the constructor
      // returns early.
      dbLock = new DBLock(Alsavan.ManagedDBLock.LockType.Note);
      try
        {
        InitializeComponent();

        // When the app is not running, the constructor stops here, leaving pLBase, sucList and all
        // event wiring unset.
        if (!App.IsRunning)
          return;
        }
      catch (Exception ex)
        {
        Debug.ExceptionAlert(ex);
        throw ex;
        }
      try
        {
        _hotBarItemName = "ToDoList";

        pLBase = new PLNote(true);
        // The order matters: NoteListSuc receives plNote, which is read from pLBase, so pLBase
        // must be assigned first.
        sucList = new NoteListSuc(this, plNote);

        //Är den aktiv i MucMainWindow? (används när man blir klar med den i debugekonomin för att inte bryta annan pågående verksamhet)
        UserControlSupport.HandleMenuText(this, _hotBarItemName);

        // While the help id file is being generated, the content is only placed and the
        // constructor returns, so no handlers are attached and the selection is left as it was.
        if (BureauUtil.HelpUtil.IsDuringGenerateHelpIdFile)
          {
          listContentControl.Content = sucList;
          formContentControl.Content = sucForm;
          return;
          }

        // Actions raised by this view and by the list both go to ExecuteCommand.
        this.MucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(this.ExecuteCommand);
        listSuc.SucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(this.ExecuteCommand);
        plNote.PropertyChanged += new PropertyChangedEventHandler(listSuc.HandlePLNote_PropertyChanged);

        ShowSucContent(ChangeContent.OnlyList);

        //För ToDoList och Kundanteckningar används var sin selection. 
        //När ToDoList aktiveras så ska ToDoList borde resetta till udda värden och då ska urvalet nollställas här
        plNote.CustomerNotesSelection.ResetSelection();
        // After the reset, the saved customer-notes selection is loaded only when the selection is
        // not in to-do mode. Each combo that then shows no item (SelectedIndex -1) is forced to
        // its first entry.
        if (!plNote.CustomerNotesSelection.IsToDoList)
          {
          plNote.CustomerNotesSelection.LoadSelection(App.ProgramUserAppSettings.SelectionCustomerNotes);
          if (listSuc.NoteUC.CustomerCombo.SelectedIndex == -1)
            listSuc.NoteUC.CustomerCombo.SelectedIndex = 0;
          if (listSuc.NoteUC.ProgramUserCombo.SelectedIndex == -1)
            listSuc.NoteUC.ProgramUserCombo.SelectedIndex = 0;
          }
        // These three settings run in both branches, so they override any user and status values
        // loaded above.
        plNote.CustomerNotesSelection.UseSelection = true;
        plNote.CustomerNotesSelection.ProgramUser = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;
        plNote.CustomerNotesSelection.Status = CustomerNotesSelection.eStatus.Open;

        //Om det blir "Please drag a column header here to group by that column" i Anteckningar så kan det tex bero på att nya variabler i BO i mina egna Suc:ar varit felnamngivna
        if (listSuc != null && listSuc.ListDataGrid != null)
          listSuc.ListDataGrid.AllowDrop = false;

        }
      catch (Exception ex)
        {
        Debug.ExceptionAlert(ex);
        throw ex;
        }
      }
    private void NoteMuc_Loaded(object sender, RoutedEventArgs e)
      {
      try
        {
        if (!App.IsRunning)
          return;

        // Window styling applies only when the view is hosted in a pop-up window; the base loaded
        // logic runs in either case.
        if (ContainerMucPopUpWindow != null)
          {
          ContainerMucPopUpWindow.WindowStyle = WindowStyle.ThreeDBorderWindow;
          ContainerMucPopUpWindow.ShowButtonPanel(MucPopUpWindow.ButtonPanelPosition.Above);
          }

        ListFormMucBase_Loaded(sender, e);
        }
      catch (Exception ex)
        {
        Debug.ExceptionAlert(ex);
        throw ex;
        }
      }

    /// <summary>
    /// The same call adds or removes bindings depending on add, and the print binding is handled
    /// before the base class bindings.
    /// </summary>
    public override void HandleCustomCommandBindings(bool add)
      {
      HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print, HandlePrintExecuted, HandlePrintCanExecute), add);
      base.HandleCustomCommandBindings(add);
      }

    protected override string ExportListTitle
      {
      get
        {
        return "Mina anteckningar";
        }
      }

    private void HandlePrintExecuted(object sender, ExecutedRoutedEventArgs e)
      {
      HandlePrint();
      }

    private void HandlePrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
      {
      // Print stays disabled until the list's grid exists.
      e.CanExecute = listSuc.NoteUC.UserControl_ListDataGrid != null;
      }

    private void HandlePrint()
      {
      PrintSelectionDialog dlg = new PrintSelectionDialog(PrintSelectionDialog.TypeOfPrintSelectionEnum.Note);

      // A cancel returns before the wait cursor is shown and before the print settings are saved.
      if (dlg.ShowDialog(this) == WPFUtil.Enums.DialogResult.Cancel)
        return;

      using (new WaitCursor())
        {
        // Only the list print type prints anything; any other choice reaches only the settings
        // save.
        if (dlg.TypeOfPrint == PrintSelectionDialog.TypeOfPrintEnum.List)
          {
          string leftHeaderText = "#ordning#", rightHeaderText = listSuc.NoteUC.SelectionText.Content.ToString(),
                footerCenterText = "Vald anteckning", footerLeftText = string.Empty, footerRightText = "Antal anteckningar: %d";
          bool printDateInFooter = true;
          string pageScale = string.Empty;
          Print.PrintDataGrid(listSuc.NoteUC.UserControl_ListDataGrid, dlg.PrintSelectedRecord, "Mina anteckningar", leftHeaderText, rightHeaderText, footerCenterText,
            footerLeftText, footerRightText, printDateInFooter, pageScale, dlg.OutputDevice, dlg.PrintPreview);
          }
        }
      ((App)System.Windows.Application.Current).LocalSettings.PrintSettings.Save();
      }
    protected override bool NewRecord(bool copySelected)
      {
      // The new note is created through the dialog, so true is returned whatever the dialog does.
      Dialogs.NoteDialog.HandleNewNoteFromToDoList();

      return true;
      }

    protected override void DeleteRecord()
      {
      // The selected note's text is passed on for the confirmation question, so a note must be
      // selected.
      listSuc.NoteUC.DeleteNoteWithQuery(plNote.SelectedNote.Text);
      }

    private void saveButton_Click(object sender, RoutedEventArgs e)
      {
      }

    internal void UpdateListSuc(Guid? tryToSelectUniqueId)
      {
      plNote.RefreshAll(tryToSelectUniqueId);
      }

    public override void Closing()
      {
      // The selection is saved so that it can be loaded again the next time the view is built.
      listSuc.NoteUC.SaveSelection();
      }

    protected override bool HasPendingChanges()
      {
      return false;
      } 
    #region LockHandling

    public DBLock GetDBLock()
      {
      return dbLock;
      }

    public override bool CanDeleteRecord()
      {
      return HandleLock();
      }
    public override void HandleAfterDeleteRecord()
      {
      HandleUnlock();
      }

    public bool HandleLock()
      {
      // This returns true without locking in single-user mode, or when there is no lock, no note
      // list or no selected note. Otherwise the result of AddWait on the selected NoteId decides
      // whether the delete may go ahead.
      return (!App.IsMultiUser || GetDBLock() == null || listSuc.plNote == null || listSuc.plNote.SelectedNote == null ? true : GetDBLock().AddWait(listSuc.plNote.SelectedNote.NoteId, "Posten"));
      }

    public void HandleUnlock()
      {
      // Release is done only in multi-user mode, matching the cases where HandleLock could have
      // taken the lock.
      if (App.IsMultiUser && GetDBLock() != null)
        GetDBLock().Release();
      }
    #endregion LockHandling

    }
  }
