/*
 * Shows a customer's notes and correspondence, or a to-do list of notes, in a data grid backed by
 * a PLNote presentation object, with a collapsible panel of filter combos bound to its
 * CustomerNotesSelection. The Container decides the mode through IsToDoList. UserControl_Loaded
 * builds the columns and the selection panel once, then reloads data and sort order on every load.
 * Filter changes raise PropertyChanged, which is handled under the selection's LockSelectionUpdate
 * flag and ends by refreshing the list, the expander header and the top-bar icon. Ticking the
 * Ready checkbox goes through the PL hooks: UserControl_PLStartEditing clones the note, and
 * UserControl_PLRecalc saves it and recolours the row. Files and Outlook mails dropped on the
 * control are copied into the customer's attachment directory and inserted as new correspondence
 * notes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using Bureau.BureauUtil;
using Bureau.Dialogs;
using Bureau.KlientDLL;
using Util;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.Message;
using Util.DataClasses;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil.Command;
using WPFUtil.Enums;
using WPFUtil.IO;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.QuerySaveResult;
using WPFUtil.WindowSupport;
using IO = System.IO;
using Outlook = Microsoft.Office.Interop.Outlook;
using Debug = Util.Diagnostics.Debug;
using Trace = Util.Diagnostics.Trace;

namespace Bureau.UserControls
{
    /// <summary>
    /// Interaction logic for NoteUserControl.xaml
    /// </summary>
    public partial class NoteUserControl : System.Windows.Controls.UserControl, IDragDropSupport 
    {
        #region Common data

        /// <summary>
        /// Static, so the saved sort survives across instances of the control. There is one slot
        /// for the customer-notes grid and one for the to-do grid. Each is captured before the
        /// grid's source is replaced and reapplied afterwards.
        /// </summary>
        private static List<SortDescription> nuc_cndgSortDescriptions;
        private static List<SortDescription> nuc_tdldgSortDescriptions;
        /// <summary>
        /// Set by the first Loaded event, so that column and selection setup runs only once; later
        /// Loaded events only refresh data and sort state.
        /// </summary>
        private bool isLoadedCalled;
        /// <summary>
        /// Re-entry guard for HandleSelectedOtherPeriodInCombo. While it is true, a nested
        /// selection change that lands on "Other" again does not open a second period dialog.
        /// </summary>
        private bool _stopRec;
        /// <summary>
        /// In to-do mode this instance is handed to a NoteListSuc container (see
        /// UserControl_Loaded), so both act on the same column and sort state.
        /// </summary>
        private WPFUtil.DataGridColumnUtil.DataGridColumnUtil columnUtil = new WPFUtil.DataGridColumnUtil.DataGridColumnUtil();
        private Brush DateColor = Brushes.Black;

        /// <summary>
        /// Record lock taken per note id before a delete and probed in UserControl_PLQueryChange.
        /// AddWait acquires it and Release frees it.
        /// </summary>
        private DBLock dblock = new DBLock(Alsavan.ManagedDBLock.LockType.ldltBlockTypeInfo);

        #endregion

        #region New with new user control

        #region User control properties

        /// <summary>
        /// Supplies the mode, the selected customer and the new-note action. Most members
        /// dereference it without a null check, so it has to be set before the control loads.
        /// </summary>
        public INoteUserControlContainer Container { get; set; }

        /// <summary>
        /// Holds the note list, the selected note and index, the modified flag and the filter.
        /// UserSelection and ListOfNotes read through it, so it must be set before Loaded runs.
        /// </summary>
        public PLNote plNote { get; set; }

        /// <summary>
        /// Returnerar listan med anteckningar från plNote.
        /// </summary>
        public List<BureauServer.BusinessObjects.Note> ListOfNotes
        {
            // The as-cast yields null when the underlying list is not a List<Note>.
            get { return plNote.BusinessObjectList as List<BureauServer.BusinessObjects.Note>; }
        }

        #endregion

        #region Selection

        /// <summary>
        /// Returnerar aktuellt urval
        /// </summary>
        public BureauServer.Selections.CustomerNotesSelection UserSelection
        {
            get
            {
                // All filter state lives on plNote; this control keeps no copy of it.
                return plNote.CustomerNotesSelection;
            }
        }

        /// <summary>
        /// Subscribed in UserControl_Loaded after the stored selection has been loaded. The lock
        /// check makes nested PropertyChanged events return at once: the assignments below, and
        /// those made by the period dialog handlers, raise further events while the lock is set.
        /// RefreshCtrls uses the same lock to change the selection without triggering a refresh.
        /// </summary>
        void CustomerNotesSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (UserSelection.IsSelectionLockedForUpdate())
            {
                return;
            }
            try
            {
                // The lock is set before any selection property is touched, so the events those
                // writes raise stop at the check above instead of recursing.
                UserSelection.LockSelectionUpdate = true;

                // When the selection is switched off, a filter change sets the radio value to
                // UseSelection. A change to UseSelectionRB_2 itself is excluded so it is not
                // overwritten while being set.
                if (UserSelection.UseSelection == false && e.PropertyName.Equals("UseSelectionRB_2") == false)
                    UserSelection.UseSelectionRB_2 = BureauServer.Selections.SelectionBase.RBUseSelection.UseSelection;

                //Hantera saker via e.PropertyName...
                if (e.PropertyName.Equals("ReadyLatest"))
                {
                    // For ReadyLatest, Date and Remind, each handler opens the period dialog only
                    // when the new value is "Other"; any other value just falls through to the
                    // refresh in finally.
                    HandleChangedReadyLatestCombo();
                }
                if (e.PropertyName.Equals("Date"))
                {
                    HandleChangedDateCombo();
                }
                if (e.PropertyName.Equals("Remind"))
                {
                    HandleChangedRemindCombo();
                }
                if (e.PropertyName.Equals("Type"))
                {
                    // A type change re-evaluates which combos may be used, because user and
                    // ready-latest filters apply only to All or Note.
                    HandleProgramUser();
                    HandleReadyLatest();
                }
            }
            finally
            {
                // The lock is cleared before refreshing. Because this is a finally block, the
                // list, header and icon are refreshed after every unlocked change, even one whose
                // property name matched none of the branches or whose handler threw.
                UserSelection.LockSelectionUpdate = false;

                UpdateUserSelection();

                UpDateExpanderHeaderText();

                UpdateMuc();
            }
        }

        /// <summary>
        /// Enables the program-user combo for All or Note types only. Any other type disables it
        /// and sets a tooltip that states the rule; clearing the tooltip again on re-enable removes
        /// that hint.
        /// </summary>
        private void HandleProgramUser()
        {
            if (UserSelection.Type == (int )Note.TypeOfNoteEnum.All || UserSelection.Type == (int )Note.TypeOfNoteEnum.Note)
            {
                ProgramUserCombo.IsEnabled = true;
                ProgramUserCombo.ToolTip = null;
            }
            else
            {
                ProgramUserCombo.IsEnabled = false;
                ProgramUserCombo.ToolTip = "Medarbetare kan bara väljas om \"Typ\" är <Alla> eller Anteckning.";
            }
        }

        /// <summary>
        /// Same rule as HandleProgramUser, applied to the ready-latest combo.
        /// </summary>
        private void HandleReadyLatest()
        {
            if (UserSelection.Type == (int )Note.TypeOfNoteEnum.All || UserSelection.Type == (int )Note.TypeOfNoteEnum.Note)
            {
                ReadyLatestCombo.IsEnabled = true;
                ReadyLatestCombo.ToolTip = null;
            }
            else
            {
                ReadyLatestCombo.IsEnabled = false;
                ReadyLatestCombo.ToolTip = "\"Klar senast\" kan bara väljas om \"Typ\" är <Alla> eller Anteckning.";
            }
        }

        /// <summary>
        /// Uppdaterar ikonen för anteckningar i toppen av fönstret
        /// </summary>
        void UpdateMuc()
        {
            // Does nothing unless the top-bar control currently shown is a NoteMuc; its header
            // label gets the program-user text of the current selection.
            if (!(App.CurrentMuc is NoteMuc))
                return;

            String usedSelections = UserSelection.ProgramUserText(true);
            (App.CurrentMuc as NoteMuc).hdrProgramUserName.Content = usedSelections;
        }
        
        public static String GetReadyLatestName(ReadyLatestEnum readyLatest)
        {
            return Note.GetReadyLatestName(readyLatest);
        }

        /// <summary>
        /// Returnerar innehåll för kundcombon i urvalet.
        /// </summary>
        /// <returns>Ny lista som kan användas i comboboxens ItemsSource</returns>
        public static List<ComboBoxEntry> GetComboSelectionCustomer()
        {
            // Each customer becomes an entry keyed by CustomerId, which matches CustomerCombo's
            // SelectedValuePath "Id".
            List<ComboBoxEntry> list = App.BureauServerAPI.Customers.GetSelBOList().Select(p => new ComboBoxEntry()
            {
                Id = p.CustomerId,
                Text = p.DisplayName
            })
                .ToList();

            // The "<Alla>" entry sits at index 0 with a null Id, so choosing it puts null into the
            // bound customer filter.
            list.Insert(0, new ComboBoxEntry 
            { 
                Id = null,  
                Text = "<Alla>"
            });

            return list;
        }
        
        #region Selection part

        /// <summary>
        /// Returnerar innehåll för statuscombon i urvalet
        /// </summary>
        public static List<ComboStatusEntry> StatusTypes = new List<ComboStatusEntry>
        {
            new ComboStatusEntry((short)0, "<Alla>"),
            new ComboStatusEntry(Note.StatusEnum.NotReady, Note.GetStatusName(Note.StatusEnum.NotReady)),
            new ComboStatusEntry(Note.StatusEnum.Ready, Note.GetStatusName(Note.StatusEnum.Ready))
        };

        /// <summary>
        /// The short-code constructor exists alongside the enum one so that the "&lt;Alla&gt;"
        /// entry in StatusTypes can use code 0, which is not passed as a StatusEnum.
        /// </summary>
        public class ComboStatusEntry : ComboInfoShortTextEntry
        {
            public ComboStatusEntry(Note.StatusEnum code, string text)
                : base((short) code, text)
            {
            }

            public ComboStatusEntry(short code, string text)
                : base(code, text)
            {
            }
        }

        /// <summary>
        /// Static and shared by every instance; each text comes from Note.GetTypeOfNoteName, and
        /// the list index order is the order shown in TypeCombo.
        /// </summary>
        public static List<ComboTypeEntry> NoteTypes = new List<ComboTypeEntry>
        {
            new ComboTypeEntry(Note.TypeOfNoteEnum.All),
            new ComboTypeEntry(Note.TypeOfNoteEnum.Note),
            new ComboTypeEntry(Note.TypeOfNoteEnum.Email),
            new ComboTypeEntry(Note.TypeOfNoteEnum.SMS),
            new ComboTypeEntry(Note.TypeOfNoteEnum.Other),
            new ComboTypeEntry(Note.TypeOfNoteEnum.Corr)
        };

        public class ComboTypeEntry : ComboInfoShortTextEntry
        {
            public ComboTypeEntry(Note.TypeOfNoteEnum code)
                : base((short) code, Note.GetTypeOfNoteName(code))
            {
            }
        }

        /// <summary>
        /// Returnerar innehåll för klar senast-combon i urvalet
        /// </summary>
        public List<ComboReadyLatestEntry> readyLatestTypes = new List<ComboReadyLatestEntry>
        {
            new ComboReadyLatestEntry(ReadyLatestEnum.None),
            new ComboReadyLatestEntry(ReadyLatestEnum.Today),
            new ComboReadyLatestEntry(ReadyLatestEnum.OneWeek),
            new ComboReadyLatestEntry(ReadyLatestEnum.TwoWeek),
            new ComboReadyLatestEntry(ReadyLatestEnum.OneMonth),
            new ComboReadyLatestEntry(ReadyLatestEnum.Other)
        };

        /// <summary>
        /// Built with empty text, which is then replaced by Note.GetReadyLatestName. The instance
        /// lists readyLatestTypes and remindTypes hold six of these, ending in Other.
        /// InsertNewPeriodInCombo inserts an OtherSelected entry at index 5 into them, so each
        /// control keeps its own custom period.
        /// </summary>
        public class ComboReadyLatestEntry : ComboInfoShortTextEntry
        {
            public ComboReadyLatestEntry(ReadyLatestEnum code)
                : base((short) code, String.Empty)
            {
                this.Text = (string) Note.GetReadyLatestName(code);
            }
        }

        public static List<ComboReadyLatestEntry> readyLatestTypes2 = new List<ComboReadyLatestEntry>
        {
            new ComboReadyLatestEntry(ReadyLatestEnum.None),
            new ComboReadyLatestEntry(ReadyLatestEnum.Today),
            new ComboReadyLatestEntry(ReadyLatestEnum.OneWeek),
            new ComboReadyLatestEntry(ReadyLatestEnum.TwoWeek),
            new ComboReadyLatestEntry(ReadyLatestEnum.OneMonth),
            new ComboReadyLatestEntry(ReadyLatestEnum.Other)
        };

        /// <summary>
        /// Returnerar innehåll för påminn-combon i urvalet
        /// </summary>
        public List<ComboReadyLatestEntry> remindTypes = new List<ComboReadyLatestEntry>
        {
            new ComboReadyLatestEntry(ReadyLatestEnum.None),
            new ComboReadyLatestEntry(ReadyLatestEnum.Today),
            new ComboReadyLatestEntry(ReadyLatestEnum.OneWeek),
            new ComboReadyLatestEntry(ReadyLatestEnum.TwoWeek),
            new ComboReadyLatestEntry(ReadyLatestEnum.OneMonth),
            new ComboReadyLatestEntry(ReadyLatestEnum.Other)
        };

        /// <summary>
        /// Returnerar innehåll för datum-combon i urvalet
        /// </summary>
        public List<ComboDateSelectionEntry> dateTypes =
            new List<ComboDateSelectionEntry>
            {
                new ComboDateSelectionEntry(DateSelectionEnum.None),
                new ComboDateSelectionEntry(DateSelectionEnum.Today),
                new ComboDateSelectionEntry(DateSelectionEnum.LastWeek),
                new ComboDateSelectionEntry(DateSelectionEnum.Last2Week),
                new ComboDateSelectionEntry(DateSelectionEnum.LastMonth),
                new ComboDateSelectionEntry(DateSelectionEnum.Other)
            };
        
        /// <summary>
        /// Same pattern as ComboReadyLatestEntry, with the text from Note.GetDateSelectionName. The
        /// instance list dateTypes also starts with six entries and gets OtherSelected inserted by
        /// InsertNewPeriodInComboDate.
        /// </summary>
        public class ComboDateSelectionEntry : ComboInfoShortTextEntry
        {
            public ComboDateSelectionEntry(DateSelectionEnum code)
                : base((short) code, String.Empty)
            {
                this.Text = (string) Note.GetDateSelectionName(code);
            }
        }

        #endregion

        #endregion
        #region PL

        #region Property and Init

        /// <summary>
        /// Exceptions in either phase are reported through Debug.ExceptionAlert and then thrown
        /// again, so a failed construction still surfaces to the caller.
        /// </summary>
        public NoteUserControl()
        {
            try
            {
                InitializeComponent();
                // When the application is not running, only the XAML tree is built and the setup
                // below, which needs App state, is skipped.
                if (App.IsRunning == false)
                    return;

            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }

            try
            {

                // Drag-and-drop handling is delegated to DragDropSupport, which calls back through
                // the IDragDropSupport members further down.
                _dragDropSupport = new DragDropSupport(this);

                // These are static on Note, so the colours apply to every note in the application,
                // not only to this grid.
                Note.BrushLate = Brushes.Red;
                Note.BrushNormal = Brushes.Black;
                Note.BrushToday = Brushes.Blue;

                // XAML bindings inside surroundingGrid resolve against this control, so its public
                // lists and properties are reachable from there.
                surroundingGrid.DataContext = this;

                columnUtil.InitHelper(new DataGridColumnUtilHelper());

                // Each combo shows Text and binds Code (or Id for the customer combo). DateCombo
                // and RemindCombo get their ItemsSource later in UserControl_Loaded, because the
                // mode decides which of them is shown.
                MissionCodeCombo.ItemsSource = CustomerListSuc.missionTypes;
                MissionCodeCombo.DisplayMemberPath = "Text";
                MissionCodeCombo.SelectedValuePath = "Code";

                StatusCombo.ItemsSource = StatusTypes;
                StatusCombo.DisplayMemberPath = "Text";
                StatusCombo.SelectedValuePath = "Code";

                TypeCombo.ItemsSource = NoteTypes;
                TypeCombo.DisplayMemberPath = "Text";
                TypeCombo.SelectedValuePath = "Code";

                // With AllowEmpty false, the customer combo relies on the "<Alla>" entry with a
                // null Id to express "no customer filter".
                CustomerCombo.AllowEmpty = false;
                CustomerCombo.DisplayMemberPath = "Text";
                CustomerCombo.SelectedValuePath = "Id";

                ReadyLatestCombo.ItemsSource = readyLatestTypes;
                ReadyLatestCombo.DisplayMemberPath = "Text";
                ReadyLatestCombo.SelectedValuePath = "Code";

                DateCombo.DisplayMemberPath = "Text";
                DateCombo.SelectedValuePath = "Code";

                RemindCombo.DisplayMemberPath = "Text";
                RemindCombo.SelectedValuePath = "Code";

                // The menu starts empty; its items are rebuilt each time it opens in
                // ContextMenu_Opened, so their enabled state follows the current row.
                var cm = new System.Windows.Controls.ContextMenu();
                NoteDataGrid.ContextMenu = cm;

                cm.Opened += ContextMenu_Opened;

                NoteDataGrid.CanUserAddRows = false;
                NoteDataGrid.CanUserDeleteRows = false;
                NoteDataGrid.CanUserSortColumns = true;
                NoteDataGrid.CanUserReorderColumns = true;
                NoteDataGrid.CanUserResizeColumns = true;

                // Each cell wires its key, mouse-down and mouse-move handlers as it loads; see
                // DataGridCell_Loaded.
                NoteDataGrid.DataGridCell_Loaded += DataGridCell_Loaded;

                NoteDataGrid.RowHeight = 16;

                // Note obtains file-type icons through this static delegate, so it resolves
                // through whichever NoteUserControl instance assigned it last.
                Note.GetIconObjectFromExtensionMethod = GetIconObjectFromExtension;

                // New2 creates a correspondence note (the true flag in ExecuteNewCorrNote).
                // DeleteNote goes through the same path as the delete button.
                this.CommandBindings.Add(new CommandBinding(CustomCommands.New2, ExecuteNewCorrNote, CanExecuteNewCorrNote));
                this.CommandBindings.Add(new CommandBinding(CustomCommands.DeleteNote, ExecuteDeleteNote, CanExecuteDeleteNote));

                NoteDataGrid.InitCheckListBox();
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// The extension gets an "X" prefix before the lookup; for example ".pdf" becomes "X.pdf".
        /// </summary>
        public object GetIconObjectFromExtension(string extension)
        {
            return IconGetter.GetIconObject("X" + extension, false, true);
        }

        void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var cm = NoteDataGrid.ContextMenu;
            // Clearing first keeps the items from piling up across openings.
            cm.Items.Clear();

            var item = new System.Windows.Controls.MenuItem();
            item.Header = "Öppna...";
            item.Name = "ChangeNote";
            item.Click += ChangeSelectedNote;
            cm.Items.Add(item);

            item = new System.Windows.Controls.MenuItem();
            // "Open attached file" is enabled only when a Note row is selected and it is
            // correspondence with a non-empty attached file name.
            item.IsEnabled = NoteDataGrid.SelectedItem != null && NoteDataGrid.SelectedItem is Note &&
                             plNote.SelectedNote.IsCorr && plNote.SelectedNote.AttachedFile.IsEmpty() == false;
            item.Header = "Öppna bifogad fil";
            item.Name = "OpenAttachment";
            item.Click += OpenAttachment;
            cm.Items.Add(item);


            // The delete item's IsEnabled is bound to btnDelete.IsEnabled, so the menu and the
            // button stay in step without a separate CanDeleteNote call here.
            var bi = new Binding();
            bi.Source = btnDelete;
            bi.Path = new PropertyPath(IsEnabledProperty);
            item = new System.Windows.Controls.MenuItem();
            item.Header = "Ta bort...";
            item.Name = "DeleteNote";
            item.SetBinding(IsEnabledProperty, bi);

            item.Click += DeleteNote_Click;
            cm.Items.Add(item);
        }

        /// <summary>
        /// Column definitions built once in UserControl_Loaded; the to-do and customer-notes
        /// layouts differ.
        /// </summary>
        private List<WPFUtil.DataGrid.ListFieldEntry> NoteFldList;

        private void ExecuteNewCorrNote(object sender, ExecutedRoutedEventArgs e)
        {
            // The third argument true asks the container for a correspondence note;
            // HandleNewExecuted passes false for a plain note.
            Container.NewNote(sender, e, true);
        }

        private void CanExecuteNewCorrNote(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecuteDeleteNote(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteNote_Click(sender, e);
        }

        private void CanExecuteDeleteNote(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanDeleteNote();
        }

        /// <summary>
        /// Returns false when no row is selected. With a selected row, it returns true when there
        /// is no selected customer or no session program user, and also for any access right other
        /// than User. A plain User may delete only if authorised to work with the note's customer.
        /// </summary>
        private bool CanDeleteNote()
        {
            if (NoteDataGrid == null || NoteDataGrid.SelectedIndex == -1)
                return false;

            var customer = Container.GetSelectedCustomer();
            
            if(customer == null || App.BureauServerAPI.SessionData.ProgramUser == null)
                return true;

            if (App.CurrentSession.ProgramUser.AccessRights.Equals((short)ProgramUser.AccessRightsEnum.User) == false)
                return true;

            return customer.UserIsAuthorizedToWorkWithCustomer(App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId, true);

        }

        /// <summary>
        /// Builds the full path from the customer number and the stored file name. An empty path
        /// returns false, and a missing file shows an error and returns false. Otherwise the file
        /// opens with the program associated with its type. Any exception ends in the outer catch,
        /// which shows a generic error and returns false, so callers never see an exception from
        /// here.
        /// </summary>
        private bool OpenAttachedFile(Note note)
        {
            try
            {
                string attachedFile = App.CurrentSession.DataDirectoryInfo.GetFullAttachFileName(note.Customer.CustomerNo,
                                                                                                  note.AttachedFile);

                if (attachedFile.IsEmpty())
                    return false;

                try
                {
                    if (IO.File.Exists(attachedFile) == false)
                    {
                        Message.Error(string.Format("Filen {0} går inte att öppna.", note.AttachedFile));
                        return false;
                    }

                    Process.Start(attachedFile);
                }
                catch (Exception e)
                {
                    Debug.ExceptionAlert(e);
                    throw e;
                }

                return true;
            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                Trace.Write("OpenAttachedFile: " + e.Message);
                Message.Error("Ett fel uppstod vid försök att öppna den bifogade filen.");
                return false;
            }
        }

        /// <summary>
        /// Stores the grid's current sort into the static slot for the current mode, so it can be
        /// reapplied after the items are rebound.
        /// </summary>
        private void GetSortOrderFromDataGrid()
        {
            if (Container.IsToDoList())
                nuc_tdldgSortDescriptions = columnUtil.CollectSortOrder();
            else
                nuc_cndgSortDescriptions = columnUtil.CollectSortOrder();
        }

        /// <summary>
        /// Reapplies the saved sort for the current mode; the slot is null until the first capture.
        /// </summary>
        private void RestoreSortOrder()
        {
            if (Container.IsToDoList())
                columnUtil.RestoreSortOrder(nuc_tdldgSortDescriptions);
            else
                columnUtil.RestoreSortOrder(nuc_cndgSortDescriptions);
        }

        /// <summary>
        /// In to-do mode the use/not-use radio buttons are hidden and UseSelection is forced on.
        /// Administrators get the full cached user list and may pick any user. Other users get a
        /// one-entry list containing only themselves, with both combo controls disabled and the
        /// filter fixed to their own id. Customer-notes mode always offers the full list.
        /// </summary>
        private void InitProgramUser()
        {
            ProgramUserCombo.AllowEmpty = false;

            if (Container.IsToDoList())
            {
                rbUseSelection_2.Visibility = Visibility.Collapsed;
                rbNotUseSelection_2.Visibility = Visibility.Collapsed;
                UserSelection.UseSelection = true;

                if (App.CurrentSession.IsLoggedInAsAdmin)
                {
                    UserSelection.ListOfProgramUsers = CustomerListSuc.GetCachedComboSelectionProgramUser();
                    UserSelection.ProgramUserIsActiveSelection = true;
                }
                else
                {
                    UserSelection.ListOfProgramUsers = GetCurrentProgramUser();
                    ProgramUserCombo.IsEnabled = false;
                    TxtProgramUserCombo.IsEnabled = false;

                    UserSelection.ProgramUserIsActiveSelection = false;
                    UserSelection.ProgramUser = App.CurrentSession.ProgramUser.ProgramUserId;
                }
            }
            else
            {
                UserSelection.ListOfProgramUsers = CustomerListSuc.GetCachedComboSelectionProgramUser();
            }

            ProgramUserCombo.SetItemsSource(UserSelection.ListOfProgramUsers);
            ProgramUserCombo.DisplayMemberPath = "Text";
            ProgramUserCombo.SelectedValuePath = "Id";
        }

        /// <summary>
        /// A one-entry list with the logged-in user, used when a non-administrator may only see
        /// their own to-do items.
        /// </summary>
        private static List<ComboBoxEntry> GetCurrentProgramUser()
        {
            List<ComboBoxEntry> list = new List<ComboBoxEntry>();

            ProgramUser user = App.CurrentSession.ProgramUser;
            list.Insert(0, new ComboBoxEntry
            {
                Id = user.ProgramUserId,
                Text = user.DisplayName
            });

            return list;
        }

        /// <summary>
        /// The first call sets up selection, columns and combos. Every call then reloads data
        /// (to-do mode) or re-initialises columns (customer mode when visible), selects the first
        /// visible row and drops stale user or customer filters. Exceptions are alerted and thrown
        /// again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (App.IsRunning == false)
                    return;

                if (isLoadedCalled == false)
                {
                    isLoadedCalled = true;

                    // The selection panel binds to the filter object, and the expander starts
                    // collapsed so the summary text can be shown.
                    Selection.DataContext = UserSelection;
                    selectionExpander.IsExpanded = false;

                    InitProgramUser();

                    if (Container.IsToDoList())
                    {
                        // The stored to-do selection is loaded first and then overridden:
                        // UseSelection is forced on, the user falls back to the logged-in user
                        // when none was stored, and Status is forced to NotReady so the list opens
                        // on unfinished notes.
                        UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionToDoList);

                        UserSelection.UseSelection = true;

                        if (!UserSelection.ProgramUser.HasValue)
                            UserSelection.ProgramUser = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;

                        UserSelection.Status = ((short) Note.StatusEnum.NotReady);

                        // In to-do mode the new-note button runs CustomCommands.New through
                        // HandleNewExecuted.
                        btnNewNote.CommandBindings.Add(new CommandBinding(CustomCommands.New, HandleNewExecuted));
                    }
                    else
                    {
                        UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionCustomerNotes);
                    }

                    // The summary text panel shows only when the selection is in use and the
                    // expander is collapsed (ShowSelectionText).
                    SelectionText.Content = GetSelectionText();
                    SelectionUsedPanel.Visibility = ShowSelectionText() ? Visibility.Visible : Visibility.Collapsed;

                    // Subscribing after the stored selection is loaded and the forced values are
                    // set keeps those assignments from triggering the handler and its refreshes.
                    UserSelection.PropertyChanged += CustomerNotesSelection_PropertyChanged;

                    //Hantera datagriden

                    if (Container.IsToDoList())
                    {
                        // The first three columns of the selection grid are collapsed to zero
                        // width in to-do mode.
                        SelectionGrid.ColumnDefinitions[0].Width = new GridLength(0);
                        SelectionGrid.ColumnDefinitions[1].Width = new GridLength(0);
                        SelectionGrid.ColumnDefinitions[2].Width = new GridLength(0);



                        // The to-do layout leads with assignee, due and remind dates;
                        // TextBlock_Loaded colours those three cells by date. The Ready column
                        // combines the grid's own checkbox handler with CheckBox_Loaded.
                        NoteFldList = new List<WPFUtil.DataGrid.ListFieldEntry>
                        {
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Tilldelad",
                                                                Fld = "DisplayAssignedToProgramUserName",
                                                                PixWidth = 60,
                                                                ReadOnly = true,
                                                                LoadedEventHandler = TextBlock_Loaded
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Klar senast",
                                                                Fld = "DueDate",
                                                                PixWidth = 100,
                                                                StringFormat = "d",
                                                                ReadOnly = true,
                                                                LoadedEventHandler = TextBlock_Loaded
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Påminn",
                                                                Fld = "RemindDate",
                                                                PixWidth = 100,
                                                                StringFormat = "d",
                                                                ReadOnly = true,
                                                                LoadedEventHandler = TextBlock_Loaded
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Text",
                                                                Fld = "DisplayText",
                                                                PixWidth = 200,
                                                                ReadOnly = true
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Klar",
                                                                Fld = "Ready",
                                                                PixWidth = 60,
                                                                ReadOnly = false,
                                                                ColumnControl = WPFUtil.DataGrid.ColumnControl.CheckBox,
                                                                HeaderHorizontalAlignment =
                                                                    System.Windows.HorizontalAlignment.Center,
                                                                LoadedEventHandler = (RoutedEventHandler)NoteDataGrid.HandleListBox_CheckBox_Loaded + CheckBox_Loaded
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Kundnr",
                                                                Fld = "DisplayCustomerNo",
                                                                PixWidth = 60,
                                                                ReadOnly = true
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Namn",
                                                                Fld = "DisplayCustomerName",
                                                                PixWidth = 200,
                                                                ReadOnly = true
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Uppdrag",
                                                                Fld = "DisplayMissionName",
                                                                PixWidth = 100,
                                                                ReadOnly = true
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Skapad av",
                                                                Fld = "DisplayProgramUserSign",
                                                                PixWidth = 60,
                                                                ReadOnly = true
                                                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                                                            {
                                                                Hdr = "Skapad",
                                                                Fld = "Date",
                                                                PixWidth = 100,
                                                                StringFormat = "d",
                                                                ReadOnly = true
                                                            }
                        };

                        // Correspondence and delete buttons are hidden in to-do mode. The customer
                        // and remind filters are shown, and the customer list is loaded here
                        // because it depends on the current customer register.
                        btnNewCorrNote.Visibility = Visibility.Collapsed;
                        btnDelete.Visibility = Visibility.Collapsed;

                        labelSelectionCustomer.Visibility = Visibility.Visible;
                        CustomerCombo.SetItemsSource(GetComboSelectionCustomer());
                        CustomerCombo.Visibility = Visibility.Visible;

                        labelSelectionRemind.Visibility = Visibility.Visible;
                        RemindCombo.Visibility = Visibility.Visible;
                        RemindCombo.ItemsSource = remindTypes;
                    }
                    else
                    {
                        // Customer-notes mode filters by date, so DateCombo gets the date-period
                        // list here.
                        labelSelectionDate.Visibility = Visibility.Visible;
                        DateCombo.Visibility = Visibility.Visible;
                        DateCombo.ItemsSource = dateTypes;

                        NoteFldList = new List<WPFUtil.DataGrid.ListFieldEntry>
                        {
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                // The type column is built by AddImageColumn as an icon and sorts
                                // on SortType; the date column likewise sorts on SortDateAndTime
                                // rather than on the displayed text.
                                Hdr = "Typ",
                                Fld = "DisplayType",
                                PixWidth = 30,
                                ReadOnly = true,
                                ColumnControl = WPFUtil.DataGrid.ColumnControl.Other,
                                ColumnDefinitionHandler = AddImageColumn,
                                SortMemberPath = "SortType"
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Datum",
                                Fld = "DateAndTime",
                                PixWidth = 70,
                                ReadOnly = true,
                                SortMemberPath = "SortDateAndTime"
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Text",
                                Fld = "DisplayText",
                                PixWidth = 200,
                                ReadOnly = true
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Uppdrag",
                                Fld = "DisplayMissionName",
                                PixWidth = 100,
                                ReadOnly = true,
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Tilldelad",
                                Fld = "DisplayAssignedToProgramUserSignature",
                                PixWidth = 60,
                                ReadOnly = true,
                                LoadedEventHandler = TextBlock_Loaded
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Klar senast",
                                Fld = "DueDate",
                                PixWidth = 70,
                                StringFormat = "d",
                                ReadOnly = true,
                                LoadedEventHandler = TextBlock_Loaded
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Klar",
                                Fld = "Ready",
                                PixWidth = 40,
                                ReadOnly = false,
                                ColumnControl = WPFUtil.DataGrid.ColumnControl.CheckBox,
                                HeaderHorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                                LoadedEventHandler = (RoutedEventHandler)NoteDataGrid.HandleListBox_CheckBox_Loaded + CheckBox_Loaded
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Bifogad fil",
                                Fld = "AttachedFile",
                                PixWidth = 100,
                                ReadOnly = true,
                                SortMemberPath = "AttachedFile",
                                ColumnControl = WPFUtil.DataGrid.ColumnControl.Other,
                                ColumnDefinitionHandler = AddFileNameColumn
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Avsändare",
                                Fld = "DisplaySender",
                                PixWidth = 100,
                                ReadOnly = true
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Mottagare",
                                Fld = "DisplayReceiver",
                                PixWidth = 100,
                                ReadOnly = true
                            },
                            new WPFUtil.DataGrid.ListFieldEntry()
                            {
                                Hdr = "Skapad av",
                                Fld = "DisplayProgramUserSign",
                                PixWidth = 60,
                                ReadOnly = true
                            }
                        };

                        labelSelectionType.Visibility = Visibility.Visible;
                        TypeCombo.Visibility = Visibility.Visible;

                        labelSelectionDate.Visibility = Visibility.Visible;
                        DateCombo.Visibility = Visibility.Visible;
                    }

                    // Creates the grid columns from whichever field list was chosen above.
                    Columns.Add(NoteDataGrid, NoteFldList);

                    UpDateExpanderHeaderText();
                    ShowSelectionText();
                }
                else
                {
                    // On later loads in to-do mode only the customer list is reloaded, so
                    // customers added since the last load appear in the filter.
                    if (Container.IsToDoList())
                        CustomerCombo.SetItemsSource(GetComboSelectionCustomer());
                }

                if (Container.IsToDoList())
                {
                    // On each load in to-do mode the notes are reloaded and the column helper is
                    // initialised under the to-do key with the saved to-do sort.
                    InitNotesData();
                    columnUtil.Init(NoteDataGrid, null, "NUC_NDG" + "_TDL", nuc_tdldgSortDescriptions);

                    // A NoteListSuc container gets the same column helper, so both work on one
                    // column state.
                    if (Container is NoteListSuc)
                    {
                        (Container as NoteListSuc).columnUtil = columnUtil;
                    }
                }
                else
                {
                    // In customer-notes mode the columns are initialised only when this control is
                    // visible (no tab, or its tab selected).
                    if (Container.IsNotInTabOrTabIsSelected())
                    {
                        columnUtil.Init(NoteDataGrid, null, "NUC_NDG" + "_CN", nuc_cndgSortDescriptions);
                    }
                }
                // Se till att någon alltid är vald...
                if (NoteDataGrid.ItemsSource != null)
                {
                    // Selects the first item in view order, which after sorting may not be list
                    // index 0. The unique id is mapped back to the business-object index.
                    // Assigning -1 first means the final assignment always moves from -1 to the
                    // found index.
                    int selIndex = -1;

                    System.Windows.Data.ListCollectionView cvs = (System.Windows.Data.ListCollectionView)
                                                                 System.Windows.Data.CollectionViewSource.GetDefaultView(
                                                                     NoteDataGrid.ItemsSource);

                    cvs.MoveCurrentToFirst();

                    if (cvs.CurrentItem != null)
                    {
                        selIndex = plNote.GetBOIndexFromUniqueId(((BusinessObject)cvs.CurrentItem).GetUniqueId());
                        if (selIndex != -1)
                        {
                            plNote.EntityListSelectedIndex = -1;
                        }
                        plNote.EntityListSelectedIndex = selIndex;


                    }
                }

                // A stored user that is not in the combo's list leaves the index at -1; the filter
                // is then cleared so it does not filter on an invisible value.
                if (ProgramUserCombo.SelectedIndex == -1)
                {
                    UserSelection.ProgramUser = null;
                    ProgramUserCombo.SelectedValue = null;
                }

                // Same clean-up for the customer filter, done only when a customer value is
                // actually set.
                if (CustomerCombo.SelectedIndex == -1)
                {
                    if (UserSelection.Customer.HasValue)
                    {
                        UserSelection.Customer = null;
                        CustomerCombo.SelectedValue = null;
                    }
                }

                // In to-do mode the list is refreshed with the final filter and the header and
                // top-bar icon are updated. The PropertyChanged handler was not yet subscribed
                // when the filter was loaded, so this refresh is done here directly.
                if (Container.IsToDoList())
                {
                    UpdateUserSelection();
                    UpDateExpanderHeaderText();

                    UpdateMuc();
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets the static image paths on Note, then gives the template column a cell template with
        /// an Image bound one-way to TypeImage. It expects a DataGridTemplateColumn, which the
        /// ColumnControl.Other entry supplies.
        /// </summary>
        private DataGridColumn AddImageColumn(DataGridColumn dGC)
        {
            Note.TypeImageNote = "/Resources/Images/Note.PNG";
            Note.TypeImageSMS = "/Resources/Images/CorrNoteSMS.PNG";
            Note.TypeImageEmail = "/Resources/Images/CorrNoteEmail.PNG";
            Note.TypeImageOther = "/Resources/Images/CorrNoteOther.PNG";

            DataGridTemplateColumn dgtc = dGC as DataGridTemplateColumn;
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            Binding value = new Binding("TypeImage");
            value.Mode = BindingMode.OneWay;
            image.SetValue(System.Windows.Controls.Image.SourceProperty, value);
            DataTemplate imageTemplate = new DataTemplate();
            imageTemplate.VisualTree = image;
            dgtc.CellTemplate = imageTemplate;
            return dgtc;
        }

        /// <summary>
        /// The cell template comes from the "fileNameColumnTemplate" resource, looked up from
        /// surroundingGrid; WPF's FindResource throws when the key is not found.
        /// </summary>
        private DataGridColumn AddFileNameColumn(DataGridColumn dGC)
        {
            (dGC as DataGridTemplateColumn).CellTemplate =
                surroundingGrid.FindResource("fileNameColumnTemplate") as DataTemplate;
            return dGC as DataGridTemplateColumn;
        }

        #endregion

        /// <summary>
        /// The sort is captured, the customer id is pushed into plNote, and the grid is rebound to
        /// the note list, after which the sort is reapplied. With no row selected, the current item
        /// of the default view moves to the first entry. Last, the user and ready-latest combos are
        /// re-enabled or disabled for the current type.
        /// </summary>
        public void InitNotesData()
        {
            GetSortOrderFromDataGrid();

            plNote.SelectedCustomerId = Container.GetSelectedCustomerId();
            NoteDataGrid.ItemsSource = plNote.BusinessObjectList;

            RestoreSortOrder();

            if(NoteDataGrid.SelectedIndex == -1)
            {
                ListCollectionView cvs = (ListCollectionView)
                                              CollectionViewSource.GetDefaultView(plNote.BusinessObjectList);

                if (cvs != null)
                {
                    cvs.MoveCurrentToFirst();
                }
            }

            HandleProgramUser();
            HandleReadyLatest();
        }

        protected virtual void HandleNewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // false asks the container for a plain note rather than correspondence.
            Container.NewNote(sender, e, false);
        }         

        /// <summary>
        /// Refuses in a checked-out bureau (ServerDatabase false) and when CanDeleteNote says no.
        /// The note is locked by id, and the lock is released after the query whether or not the
        /// user confirmed. After a delete the list is reloaded, the sort restored and the old index
        /// clamped. For example, deleting row 4 of 5 leaves 4 rows, so index 3 is selected.
        /// </summary>
        private void DeleteNote_Click(object sender, RoutedEventArgs e)
        {
            if (App.CurrentSession.ServerDatabase == false)
            {
                Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
                return;
            }

            if (!CanDeleteNote())
                return;

            if (NoteDataGrid != null && NoteDataGrid.SelectedIndex != -1 && dblock.AddWait(plNote.SelectedNote.NoteId, "Posten"))
            {
                GetSortOrderFromDataGrid();

                int indexToSelect = NoteDataGrid.SelectedIndex;
                if (DeleteNoteWithQuery(plNote.SelectedNote.Text))
                {
                    plNote.RefreshAll();

                    int selIndex = -1;
                    RefreshCustomerNotesGrid(ref selIndex);

                    RestoreSortOrder();

                    if (indexToSelect >= NoteDataGrid.Items.Count)
                        indexToSelect = NoteDataGrid.Items.Count - 1;

                    NoteDataGrid.SelectedIndex = indexToSelect;
                }

                dblock.Release();
            }
        }

        /// <summary>
        /// Only acts in customer-notes mode. Setting ItemsSource to null and back forces the grid
        /// to re-read the list. If the index now points past the end, it is moved back by one.
        /// </summary>
        private void RefreshCustomerNotesGrid(ref int selectedIndex)
        {
            if (Container.IsToDoList() == false)
            {
                NoteDataGrid.ItemsSource = null;
                NoteDataGrid.ItemsSource = plNote.BusinessObjectList;

                if (plNote.BusinessObjectList.Count <= selectedIndex)
                    selectedIndex = selectedIndex - 1;

                NoteDataGrid.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Rebinds the grid and restores the selection from plNote.EntityListSelectedIndex when
        /// that index is non-negative.
        /// </summary>
        private void RefreshCustomerNotesGrid()
        {
            NoteDataGrid.ItemsSource = null;
            NoteDataGrid.ItemsSource = plNote.BusinessObjectList;

            int selIndex = plNote.EntityListSelectedIndex;
            if (selIndex >= 0 && selIndex <= plNote.BusinessObjectList.Count)
                NoteDataGrid.SelectedItem = plNote.BusinessObjectList.GetAt(selIndex);

        }

        /// <summary>
        /// Asks with a caption that depends on whether the note is a plain note or correspondence,
        /// with No as the default. The attachment path is built from the note being deleted before
        /// DeleteBusinessObject runs. A failed delete shows the status and returns false. The file
        /// is removed only after the record is gone, and a failure there is only alerted while the
        /// method still returns true.
        /// </summary>
        public bool DeleteNoteWithQuery(string strName)
        {
            OpStatus opStatus = new OpStatus();

            if (plNote.SelectedNote == null)
                return false;

            string queryText;
            string caption;
            if (plNote.SelectedNote.Type == Note.TypeEnum.Note)
            {
                queryText = "Vill du ta bort anteckningen?";
                caption = "Ta bort anteckning";
            }
            else
            {
                queryText = "Vill du ta bort korrespondensraden?";
                caption = "Ta bort korrespondens";
            }

            if (Message.Query(queryText,
                             caption,
                             MessageBoxButton.YesNo,
                             MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                string fileFullPath = string.Empty;
                if (plNote.SelectedNote.IsCorr && plNote.SelectedNote.AttachedFile.IsEmpty() == false)
                {
                    fileFullPath = App.CurrentSession.DataDirectoryInfo.GetFullAttachFileName(plNote.SelectedNote.Customer.CustomerNo,
                                                                                               plNote.SelectedNote.AttachedFile);
                }
                opStatus = plNote.DeleteBusinessObject(App.CurrentMuc, App.BureauServerAPI);
                if(!opStatus.IsOK)
                {
                    Message.Error(opStatus.ToString());
                    return false;
                }

                try
                {
                    if (string.IsNullOrEmpty(fileFullPath) == false)
                        IO.File.Delete(fileFullPath);
                }
                catch (Exception ex)
                {
                    // Den bifogade filen kunde inte tas bort.
                    Debug.ExceptionAlert(ex);
                }

                return true;
            }
            
            return false;
        }

        #region IControlUserControlProperty

        /// <summary>
        /// Vi får tillgång till datagriden på utsidan...
        /// </summary>
        public ExtDataGrid UserControl_ListDataGrid
        {
            get { return NoteDataGrid; }
        }


        /// <summary>
        /// Moving the selection updates plNote's index but keeps IsDataModified as it was, so
        /// selecting another row is not taken for an edit.
        /// </summary>
        private void NoteDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool dataWasModified = plNote.IsDataModified;
            plNote.EntityListSelectedIndex = plNote.GetBOIndexFromBusinessObject(NoteDataGrid.SelectedItem);
            plNote.IsDataModified = dataWasModified;
        }

        /// <summary>
        /// True only for a cell whose nearest ExtDataGrid ancestor is this grid and whose column
        /// sorts on "Ready".
        /// </summary>
        private bool IsSenderReadyColumn(DataGridCell sender)
        {
            bool ret = false;
            if (sender != null && FindVisualParent<WPFUtil.DataGrid.ExtDataGrid>(sender) == NoteDataGrid)
            {
                if (sender.Column.SortMemberPath.StrEq("Ready"))
                    ret = true;
            }
            return ret;
        }


        /// <summary>
        /// For the grid or one of its cells, the selected note's lock is taken and released at
        /// once, as a probe. The result is false while another holder has the note locked. Other
        /// senders are always allowed.
        /// </summary>
        public bool UserControl_PLQueryChange(object sender, RoutedEventArgs e)
        {
            bool ret = true;

            if (sender == NoteDataGrid || sender is DataGridCell)
            {
                if (ret)
                {
                    ret = dblock.AddWait(plNote.SelectedNote.NoteId, "Posten");
                    if (ret)
                        dblock.Release();
                }
            }

            return ret;
        }

        /// <summary>
        /// Only a checkbox sitting directly in a grid cell counts. Cloning the selected item keeps
        /// the pre-edit values in OriginalBusinessObject for the comparison in
        /// UserControl_PLRecalc, and the modified flag marks the note as edited.
        /// </summary>
        public void UserControl_PLStartEditing(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox)
            {
                Object orgObject;
                if (!(((System.Windows.Controls.CheckBox)sender).Parent is DataGridCell))
                    return;
                orgObject = ((Note)plNote.SelectedNote).OriginalBusinessObject;
                plNote.CloneSelectedItem();
                plNote.IsDataModified = true;
            }
        }

        public void UserControl_PLChange(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Saves only when Ready differs from the original clone. For example, ticking and
        /// unticking the box brings Ready back to its original value, and nothing is saved. After a
        /// save the flag is cleared and the row's date colours are recomputed for the new Ready
        /// state.
        /// </summary>
        public void UserControl_PLRecalc(object sender, EventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox)
            {
                if (!(((System.Windows.Controls.CheckBox)sender).Parent is DataGridCell))
                    return;

                if (plNote.IsDataModified &&
                    ((Note)plNote.SelectedNote).Ready != ((Note)((Note)plNote.SelectedNote).OriginalBusinessObject).Ready)
                {
                    plNote.SaveChanges(App.CurrentMuc);
                    plNote.IsDataModified = false;
                    ChangeTextColor(sender);
                }
            }

        }

        /// <summary>
        /// Always answers No; the only edit, the Ready checkbox, is already saved in
        /// UserControl_PLRecalc.
        /// </summary>
        public QuerySaveResult UserControl_PLQuerySave()
        {
            QuerySaveResult result = new QuerySaveResult(QuerySaveAnswer.No);

            return result;
        }
        
        #endregion

        #region NoteDataGrid

        /// <summary>
        /// A double-click on an attachment cell opens the file only when that cell shows the hand
        /// cursor, which NoteCellMouseMove sets when a file name is present. Any other cell
        /// double-click opens the note dialog.
        /// </summary>
        private void NoteDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (NoteDataGrid.GetDoubleClickSource(e) == DataGridExtension.DoubleClickSource.DataGridCell)
            {
                DataGridCell cell = NoteDataGrid.GetMouseDataGridCell();
                if (cell != null && cell.Column.SortMemberPath.StrEq("AttachedFile") && cell.Cursor == System.Windows.Input.Cursors.Hand)
                {
                    if (NoteDataGrid.SelectedItem != null && NoteDataGrid.SelectedItem is Note)
                    {
                        this.OpenAttachedFile(plNote.SelectedNote);
                    }
                    e.Handled = true;
                    return;
                }

                ShowSelectedNote();
            }
        }

        /// <summary>
        /// A single click in the file-name column opens the attachment of the row under the mouse,
        /// which may differ from the selected row.
        /// </summary>
        private void FileNameColumn_Click(object sender, MouseButtonEventArgs e)
        {
            object selectedItem = NoteDataGrid.GetMouseRowItem();
            if (selectedItem is Note)
            {
                Note note = selectedItem as Note;

                if (note.AttachedFile.IsEmpty() == false)
                {
                    OpenAttachedFile(note);
                }
            }

        }

        private void NoteDataGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return opens the selected note; marking it handled stops the grid's own Enter
            // handling.
            if (e.Key == Key.Return)
            {
                ShowSelectedNote();
                e.Handled = true;
            }
        }

        private void OpenAttachment(object sender, RoutedEventArgs e)
        {
            if (NoteDataGrid.SelectedItem != null && NoteDataGrid.SelectedItem is Note)
                OpenAttachedFile(plNote.SelectedNote);

        }

        private void ChangeSelectedNote(object sender, RoutedEventArgs e)
        {
            if (NoteDataGrid.SelectedItem != null && NoteDataGrid.SelectedItem is Note)
                ShowSelectedNote();

        }

        /// <summary>
        /// The note is re-read from the server unless App.SkipRefresh is set, and an error is shown
        /// if it is gone. The dialog edits plNote.SelectedNote, and the customer id is remembered
        /// first. If the note still exists with the same customer, only the grid items are
        /// refreshed (customer-notes mode) and the method returns. Otherwise the whole list is
        /// reloaded.
        /// </summary>
        private void ShowSelectedNote()
        {
            int selIndex = NoteDataGrid.SelectedIndex;

            if (plNote.SelectedNote == null)
            {
                Message.Error("Anteckningen hittades inte. Tryck F5 för att uppdatera listan.");
                return;
            }

            Note cn;
            if (App.SkipRefresh == false)
            {
                cn = App.BureauServerAPI.Notes.Get(plNote.SelectedNote.NoteId);
                if (cn == null)
                {
                    Message.Error("Anteckningen hittades inte. Troligen har den tagits bort av en annan användare.");
                    return;
                }
            }
            else
            {
                cn = plNote.SelectedNote;
            }
            PLRecalcableHelper.SetQuerySaveIsNotNeeded();

            Guid? customerId = cn.CustomerId;

            NoteDialog noteDialog = new NoteDialog(plNote, plNote.SelectedNote, plNote.SelectedNote.IsCorr);
            DialogResult dlgres = noteDialog.ShowDialog(this);
            if (dlgres != DialogResult.Cancel)
            {
                plNote.RefreshSelected();

                if (plNote.SelectedNote != null)
                {
                    if (plNote.SelectedNote.CustomerId.Equals(customerId) == true)
                    {
                        if (Container.IsToDoList() == false)
                        {
                            NoteDataGrid.Items.Refresh();
                            NoteDataGrid.SelectedIndex = selIndex;
                        }
                        return;
                    }
                }

                plNote.RefreshAll();
                RefreshCustomerNotesGrid(ref selIndex);
            }
        }

        #region GridTransforms

        private void NoteDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Walks logical parents and matches the exact type only, so a subclass of targetType is
        /// not found.
        /// </summary>
        private FrameworkElement GetParent(FrameworkElement child, Type targetType)
        {
            object o = child.Parent;
            if (o != null)
                if (o.GetType() == targetType)
                    return (FrameworkElement)o;
                else
                    return GetParent((FrameworkElement)o, targetType);
            return null;
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Container.Cell_PreviewMouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// Starts with the element itself, so an element that already is a T is returned as is;
        /// null when the visual root is reached without a match.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        /// <summary>
        /// In customer-notes mode the Ready checkbox is disabled for notes without a due date. In
        /// both modes the checkbox gets handlers that swallow the space key.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Container.IsToDoList())
            {
                CheckBox cb = sender as CheckBox;

                DependencyObject parent = cb.Parent;
                if (parent is DataGridCell)
                {
                    DataGridRow parentRow = FindVisualParent<DataGridRow>(parent as DataGridCell);

                    if (parentRow != null)
                    {
                        if (parentRow.Item is Note)
                        {
                            if ((parentRow.Item as Note).DueDate == null)
                            {
                                cb.IsEnabled = false;
                            }
                        }
                    }
                }
            }

            if (sender is System.Windows.Controls.CheckBox)
            {
                (sender as CheckBox).Click += cbx_Click;
                (sender as CheckBox).PreviewKeyDown += cbx_PreviewKeyDown;
                (sender as CheckBox).PreviewKeyUp += cbx_PreviewKeyUp;
            }
        }

        /// <summary>
        /// Space is swallowed on both key-up and key-down, so the keyboard cannot toggle the Ready
        /// checkbox.
        /// </summary>
        private void cbx_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void cbx_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void cbx_Click(object sender, RoutedEventArgs e)
        {
        }



        /// <summary>
        /// Colours a date cell of an unfinished note when its text parses as a date: before today
        /// it turns red, today it turns blue. Later dates and text that does not parse as a date,
        /// such as a user name, are left unchanged.
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBlock)
            {
                TextBlock tb = sender as TextBlock;

                DateTime dt = new DateTime();
                DependencyObject parent = (sender as TextBlock).Parent;
                if (parent is DataGridCell)
                {
                    var cell = (parent as DataGridCell);
                    DataGridRow parentRow = FindVisualParent<DataGridRow>(cell);

                    
                    if (parentRow != null)
                    {
                        if (parentRow.Item is Note)
                        {
                            if ((parentRow.Item as Note).Ready == false)
                            {
                                if (tb.Text.TryParseDateTime(out dt))
                                {
                                    if (dt < DateTime.Today)
                                    {
                                        cell.Foreground = Brushes.Red;
                                        return;
                                    }
                                    else if (dt == DateTime.Today)
                                    {
                                        cell.Foreground = Brushes.Blue;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a Ready change. For a note still not ready, a due or remind date before today
        /// turns red and one equal to today turns blue. For a ready note, a remind date on or
        /// before today blackens the whole row, a later one blackens only the due column, and no
        /// remind date changes nothing.
        /// </summary>
        private void ChangeTextColor(object obj)
        {
            if (obj is System.Windows.Controls.CheckBox)
            {
                DependencyObject parent = (obj as System.Windows.Controls.CheckBox).Parent;
                if (parent is DataGridCell)
                {
                    DataGridRow parentRow = FindVisualParent<DataGridRow>(parent as DataGridCell);

                    if (parentRow != null)
                    {
                        if (parentRow.Item is Note)
                        {
                            Note note = parentRow.Item as Note;

                            if (note.Ready == false)
                            {
                                if (note.DueDate != null)
                                    if (@note.DueDate < DateTime.Today)
                                        ColorDateCell(parentRow, Brushes.Red, "Klar senast", false);

                                if(note.RemindDate != null)
                                    if (@note.RemindDate < DateTime.Today)
                                        ColorDateCell(parentRow, Brushes.Red, "Påminn", false);

                                if (note.DueDate != null)
                                    if (@note.DueDate == DateTime.Today)
                                        ColorDateCell(parentRow, Brushes.Blue, "Klar senast", false);

                                if (note.RemindDate != null)
                                    if (@note.RemindDate == DateTime.Today)
                                        ColorDateCell(parentRow, Brushes.Blue, "Påminn", false);
                            
                            }
                            else
                            {
                                if (note.RemindDate != null)
                                    if (@note.RemindDate <= DateTime.Today)
                                        ColorDateCell(parentRow, Brushes.Black, "Påminn", true);
                                    else
                                        ColorDateCell(parentRow, Brushes.Black, "Klar senast", false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Colours cells whose column header matches headerText after trimming, or every cell when
        /// colorAllCells is set. A cell not yet generated because of virtualisation comes back
        /// null, so its column is scrolled into view and the lookup is repeated.
        /// </summary>
        void ColorDateCell(DataGridRow row, Brush brush, string headerText, bool colorAllCells)
        {
            for (int i = 0; i < NoteDataGrid.Columns.Count(); i++)
            {
                if (NoteDataGrid.Columns[i].Header.ToString().Trim().Equals(headerText.Trim()) || colorAllCells)
                {
                    var rowp = this.GetVisualChild<DataGridCellsPresenter>(row);
                    var cell = (DataGridCell)rowp.ItemContainerGenerator.ContainerFromIndex(i);

                    if (cell == null)
                    {
                        NoteDataGrid.ScrollIntoView(row, NoteDataGrid.Columns[i]);
                        cell = (DataGridCell)rowp.ItemContainerGenerator.ContainerFromIndex(i);
                        cell.Foreground = brush;
                    }
                    else
                    {
                        cell.Foreground = brush;
                    }
                }
            }

        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T; the default value when
        /// none is found.
        /// </summary>
        public T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Plain string equality, so two nulls count as equal.
        /// </summary>
        private bool IsBGColorEqual(string bgColor1, string bgColor2)
        {
            if (bgColor1 == bgColor2)
                return true;

            return false;
        }

        #endregion
        #region OnClick
        private void btnNewNote_Click(object sender, RoutedEventArgs e)
        {
            Container.NewNote(sender, e, false);
            // After the container creates the note, focus goes to the first cell of whatever row
            // is then selected.
            NoteDataGrid.SetFocusToDataGridCell(NoteDataGrid.SelectedIndex, 0);
        }

        private void btnNewCorrNote_Click(object sender, RoutedEventArgs e)
        {
            Container.NewNote(sender, e, true);
            NoteDataGrid.SetFocusToDataGridCell(NoteDataGrid.SelectedIndex, 0);
        }

        private void btnResetSelection_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // If the reset throws, the exception is alerted and thrown again, and the refresh
                // below is skipped.
                UserSelection.ResetSelection();

            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }

            UpdateUserSelection();

            UpDateExpanderHeaderText();
        }

        #endregion
        /// <summary>
        ///  Funktion för att visa valen i Expanderns Header när expandern är dold.
        /// </summary>
        private void CollapseSelection(object sender, RoutedEventArgs e)
        {
            // Collapsing shows a summary of the active filters in the header area.
            SelectionText.Content = GetSelectionText();
            SelectionUsedPanel.Visibility = ShowSelectionText() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Funktion för att dölja valen i Expanderns Header när expandern är visad.
        /// </summary>
        private void ExpandSelection(object sender, RoutedEventArgs e)
        {
            // Expanding clears the summary, since the filters themselves are then visible.
            SelectionText.Content = string.Empty;
            SelectionUsedPanel.Visibility = ShowSelectionText() ? Visibility.Visible : Visibility.Collapsed;
        }
        private string GetSelectionText()
        {
            return UserSelection.SelectionText;
        }
        
        private void UpdateUserSelection()
        {
            // The list is reloaded with the current filter, then the grid is rebound and the
            // previously selected index restored.
            plNote.RefreshAll();
            RefreshCustomerNotesGrid();

            SelectionText.Content = GetSelectionText();
        }

        /// <summary>
        /// Uppdaterar texten i urvalets header text med antal valda urval.
        /// </summary>
        private void UpDateExpanderHeaderText()
        {
            // In to-do mode the header comes from the selection. Otherwise it only says whether a
            // selection is used; the underscore in "Ur_val" marks the WPF access key.
            if (Container.IsToDoList())
                selectionExpander.Header = UserSelection.GetExpanderHeaderText();
            else
            {
                if (UserSelection.UseSelection)
                    selectionExpander.Header = "Ur_val används";
                else
                    selectionExpander.Header = "Ur_val";
            }
        }

        private bool ShowSelectionText()
        {
            // The summary panel shows only when the selection is in use and the expander is
            // collapsed.
            return UserSelection.UseSelection && !selectionExpander.IsExpanded;
        }

        /// <summary>
        /// Settningen för visning av urvalets 'panel' vars syfte är att ge information 
        /// angående tillgången till urvalets expanderdel.
        /// </summary>
        private void SelectionImage_Click(object sender, MouseButtonEventArgs e)
        {
            selectionExpander.IsExpanded = true;
        }
        /// <summary>
        /// Variabel för klassändringsmetod.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // Raises PropertyChanged only when there are subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }

        private void HandleChangedDateCombo()
        {
            // Opens the period dialog only when the chosen value is Other; the same pattern is
            // used for ready-latest and remind below.
            if (UserSelection.Date == (int)DateSelectionEnum.Other)
                HandleSelectedOtherPeriodInCombo(SelectionComboId.Date);
        }

        private void HandleChangedReadyLatestCombo()
        {
            if (UserSelection.ReadyLatest == (int)ReadyLatestEnum.Other)
                HandleSelectedOtherPeriodInCombo(SelectionComboId.ReadyLatest);
        }

        private void HandleChangedRemindCombo()
        {
            if (UserSelection.Remind == (int)ReadyLatestEnum.Other)
                HandleSelectedOtherPeriodInCombo(SelectionComboId.Remind);
        }

        /// <summary>
        /// Does nothing when either date is null. A list still at its six base entries gets
        /// OtherSelected inserted at index 5, just before Other. Later calls find seven entries and
        /// reuse that entry, only replacing its text. The source is detached and reattached so the
        /// combo rereads the text, and index Count - 2 selects the custom entry: with 7 entries,
        /// index 5.
        /// </summary>
        private void InsertNewPeriodInComboDate(System.Windows.Controls.ComboBox comboBox, List<ComboDateSelectionEntry> list, DateTime? startDate, DateTime? endDate)
        {
            if (startDate == null || endDate == null)
                return;

            if (list.Count == 6)
                list.Insert(5, new ComboDateSelectionEntry(DateSelectionEnum.OtherSelected));

            ComboDateSelectionEntry qCombo =
                list.Where(p => p.Code == (int)DateSelectionEnum.OtherSelected).First();
            if (qCombo == null)
                return;

            qCombo.Text = startDate.ToStringXShortNoSep() + " - " +
                          endDate.ToStringXShortNoSep();

            comboBox.ItemsSource = null;

            comboBox.SelectedIndex = list.Count - 2;

            comboBox.ItemsSource = list;
        }

        /// <summary>
        /// Same steps as InsertNewPeriodInComboDate for the ready-latest and remind lists, whose
        /// custom entry is ReadyLatestEnum.OtherSelected.
        /// </summary>
        private void InsertNewPeriodInCombo(System.Windows.Controls.ComboBox comboBox, List<ComboReadyLatestEntry> list, DateTime? startDate, DateTime? endDate)
        {
            if (startDate == null || endDate == null)
                return;

            if (list.Count == 6)
                list.Insert(5, new ComboReadyLatestEntry(ReadyLatestEnum.OtherSelected));

            ComboReadyLatestEntry qCombo =
                list.Where(p => p.Code == (int)ReadyLatestEnum.OtherSelected).First();
            if (qCombo == null)
                return;

            qCombo.Text = startDate.ToStringXShortNoSep() + " - " +
                          endDate.ToStringXShortNoSep();

            comboBox.ItemsSource = null;

            comboBox.SelectedIndex = list.Count - 2;

            comboBox.ItemsSource = list;
        }

        /// <summary>
        /// Called from the PropertyChanged handler, so selection writes made here do not re-enter
        /// it. Ready-latest and remind default a missing start date to today, and the date filter
        /// defaults a missing end date to today. OK stores the chosen dates and shows them as a
        /// custom entry. Cancel restores the previous value and reattaches the untouched list.
        /// </summary>
        private void HandleSelectedOtherPeriodInCombo(SelectionComboId selectionComboId)
        {
            if (_stopRec)
                return;

            System.Windows.Controls.ComboBox comboBox;
            DateTime? startDate;
            DateTime? endDate;
            bool dateType = false;
            bool periodType = false;
            switch (selectionComboId)
            {
                case SelectionComboId.ReadyLatest:
                    comboBox = ReadyLatestCombo;
                    startDate = UserSelection.ReadyLatestStartDate;
                    endDate = UserSelection.ReadyLatestEndDate;
                    dateType = true;
                    break;
                case SelectionComboId.Remind:
                    comboBox = RemindCombo;
                    startDate = UserSelection.RemindStartDate;
                    endDate = UserSelection.RemindEndDate;
                    dateType = true;
                    break;
                case SelectionComboId.Date:
                    comboBox = DateCombo;
                    startDate = UserSelection.DateStartDate;
                    endDate = UserSelection.DateEndDate;
                    periodType = true;
                    break;
                default:
                    return;
            }
            if (comboBox == null)
                return;

            // Set before the dialog opens and cleared in finally, so a nested call that lands on
            // Other again returns early.
            _stopRec = true;
            try
            {
                if (dateType)
                {
                    if (startDate == null)
                        startDate = DateTime.Today;
                }
                if (periodType)
                {
                    if (endDate == null)
                        endDate = DateTime.Today;
                }
                SelectPeriodDialog periodDialog = new SelectPeriodDialog(startDate, endDate);
                DialogResult dlgresult = periodDialog.ShowDialog(this);
                if (dlgresult.Equals(DialogResult.OK))
                {
                    switch (selectionComboId)
                    {
                        case SelectionComboId.ReadyLatest:
                            UserSelection.ReadyLatestStartDate = periodDialog.datePickerStartDate.SelectedDate;
                            UserSelection.ReadyLatestEndDate = periodDialog.datePickerEndDate.SelectedDate;
                            InsertNewPeriodInCombo(ReadyLatestCombo, readyLatestTypes, periodDialog.datePickerStartDate.SelectedDate,
                                                    periodDialog.datePickerEndDate.SelectedDate);
                            break;
                        case SelectionComboId.Remind:
                            UserSelection.RemindStartDate = periodDialog.datePickerStartDate.SelectedDate;
                            UserSelection.RemindEndDate = periodDialog.datePickerEndDate.SelectedDate;
                            InsertNewPeriodInCombo(RemindCombo, remindTypes, periodDialog.datePickerStartDate.SelectedDate,
                                                    periodDialog.datePickerEndDate.SelectedDate);
                            break;
                        case SelectionComboId.Date:
                            UserSelection.DateStartDate = periodDialog.datePickerStartDate.SelectedDate;
                            UserSelection.DateEndDate = periodDialog.datePickerEndDate.SelectedDate;
                            InsertNewPeriodInComboDate(DateCombo, dateTypes, periodDialog.datePickerStartDate.SelectedDate,
                                                    periodDialog.datePickerEndDate.SelectedDate);
                            break;
                    }
                }
                else
                {
                    comboBox.ItemsSource = null;

                    switch (selectionComboId)
                    {
                        case SelectionComboId.ReadyLatest:
                            UserSelection.RestoreReadyLatestToPrev();
                            comboBox.ItemsSource = readyLatestTypes;
                            break;
                        case SelectionComboId.Remind:
                            UserSelection.RestoreRemindToPrev();
                            comboBox.ItemsSource = remindTypes;
                            break;
                        case SelectionComboId.Date:
                            UserSelection.RestoreDateToPrev();
                            comboBox.ItemsSource = dateTypes;
                            break;
                    }
                }
            }
            finally
            {
                _stopRec = false;
            }

        }

        /// <summary>
        /// Tells the period handler which combo, list and selection dates to use.
        /// </summary>
        enum SelectionComboId
        {
            ReadyLatest,
            Remind,
            Date
        }

        public void SaveSelection()
        {
            // Persists the current filter into the program user's application settings, from which
            // UserControl_Loaded later reloads it.
            UserSelection.Store(App.ProgramUserAppSettings);
        }

        /// <summary>
        /// Denna kod finns för att stoppa tooltipen från "NoteDataGrid" att visa texten en 
        /// extra gång då man drar musen snabbt ovanför en ny cell.
        /// </summary>
        private void NoteCellMouseMove(object sender, RoutedEventArgs e)
        {
            // Builds a cell tooltip from the full value behind the column: text, assignee name
            // (for plain notes only), file name, date, sender or receiver. The attachment column
            // also gets a hand cursor when a file name exists, which the double-click handler
            // checks. An empty result leaves the cell's existing tooltip unchanged.
            Note cell = NoteDataGrid.GetMouseRowItem() as Note;

            if (cell == null)
            {
                return;
            }

            DataGridCell thisCell = NoteDataGrid.GetMouseDataGridCell();

            if (thisCell == null)
            {
                return;
            }

            string strToolTipText = string.Empty;

            if (thisCell.Column.SortMemberPath.StrEq("DisplayText"))
            {
                strToolTipText = cell.Text;
            }
            else if (!cell.IsCorr && thisCell.Column.SortMemberPath.StrEq("DisplayAssignedToProgramUserSignature"))
            {
                strToolTipText = cell.DisplayAssignedToProgramUserName;
            }
            else if (thisCell.Column.SortMemberPath.StrEq("AttachedFile"))
            {
                strToolTipText = cell.AttachedFile;
                if (cell.AttachedFile.IsEmpty() == false)
                {
                    thisCell.Cursor = System.Windows.Input.Cursors.Hand;
                }
                else
                {
                    thisCell.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            else if (thisCell.Column.SortMemberPath.StrEq("SortDateAndTime"))
            {
                strToolTipText = cell.DateAndTime;
            }
            else if (thisCell.Column.SortMemberPath.StrEq("DisplaySender"))
            {
                strToolTipText = cell.Sender;
            }
            else if (thisCell.Column.SortMemberPath.StrEq("DisplayReceiver"))
            {
                strToolTipText = cell.Receiver;
            }

            if (strToolTipText.IsEmpty() == false)
            {
                ToolTip tt = new ToolTip();
                tt.Content = strToolTipText;
                thisCell.ToolTip = tt;
            }
        }

        private void NoteDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Outside a cell, for example on a header or empty area, the context menu is
            // suppressed.
            if (NoteDataGrid.GetMouseDataGridCell() == null)
            {
                e.Handled = true;
            }
        }

        protected void DataGridCell_Loaded(object sender, RoutedEventArgs e)
        {
            // Each loaded cell gets handlers that swallow space, forward left mouse-down to the
            // container, and set tooltips on mouse move.
            if (sender is DataGridCell)
            {
                (sender as DataGridCell).PreviewKeyDown += dgc_PreviewKeyDown;
                (sender as DataGridCell).PreviewKeyUp += dgc_PreviewKeyUp;
                (sender as DataGridCell).PreviewMouseLeftButtonDown += DataGridCell_PreviewMouseLeftButtonDown;
                (sender as DataGridCell).MouseMove += NoteCellMouseMove;
            }

        }

        /// <summary>
        /// Space is swallowed in both directions on grid cells, matching the checkbox handlers.
        /// </summary>
        void dgc_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        void dgc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Space)
                e.Handled = true;

        }
        #endregion

        #region Public methods
        internal void RefreshCtrls()
        {
            // The previous lock state is saved and restored rather than cleared, so a call made
            // while the handler holds the lock keeps it locked. The changes made here therefore do
            // not trigger a list refresh.
            bool oldLocked = UserSelection.IsSelectionLockedForUpdate();
            try
            {
                UserSelection.LockSelectionUpdate = true;

                if (Container.IsToDoList())
                    CustomerCombo.SetItemsSource(GetComboSelectionCustomer());
                InitProgramUser();

                SelectionText.Content = GetSelectionText();

            }
            finally
            {
                UserSelection.LockSelectionUpdate = oldLocked;
            }

            // Runs after the lock is restored, so the combo enabling reflects the current type.
            HandleProgramUser();
            HandleReadyLatest();
        }
        #endregion

        #region Drag and drop
        private DragDropSupport _dragDropSupport;
        #region IDragDropSupport Members

        public bool CanDropFiles()
        {
            // Drops are always accepted; whether a drop is allowed is decided in FilesDrop.
            return true;
        }

        public bool AcceptsFiles(string[] strfiles, out bool bCopyFiles)
        {
            bCopyFiles = false;
            return true;
        }

        public bool AcceptsMails(DragEventArgs args, out bool bCopyMails)
        {
            bCopyMails = false;
            return true;
        }

        /// <summary>
        /// Needs a selected customer and an attachment directory under it. Each file is copied
        /// there, and the copy may report a changed name. A copied file becomes an OtherCorr note
        /// dated now, whose attached file is the final name and whose text is that name without
        /// extension. For example, Offert.pdf gives the text "Offert".
        /// </summary>
        public void HandleFiles(string[] fileNames)
        {
            Customer customer = Container.GetSelectedCustomer();
            if (customer == null)
                return;

            string baseDirForAttachedFiles = App.CurrentSession.DataDirectoryInfo.BureauCustomerDirectory(
                customer.CustomerNo, "Attachments");

            if (baseDirForAttachedFiles.IsEmpty())
                return;

            foreach (string file in fileNames)
            {
                string newFileName = Path.Combine(baseDirForAttachedFiles, Path.GetFileName(file));
                string changedName = string.Empty;
                if (DragDropSupport.CopyFile(file, newFileName, true, out changedName))
                {
                    Note note = new Note();
                    note.Type = Note.TypeEnum.OtherCorr;
                    note.Date = DateTime.Now;
                    note.AttachedFile = Path.GetFileName(changedName);
                    note.Text = System.IO.Path.GetFileNameWithoutExtension(changedName);

                    this.SaveNote(note, changedName);
                }
            }
        }

        


        /// <summary>
        /// Needs a selected customer, a MailItem, and a sender address and name. The mail is saved
        /// as a file in the customer's attachment directory. The note is dated at receipt, its
        /// sender is built from name and address, and body, sender and receiver are trimmed by
        /// Note.AdjustLength. Any exception is only alerted.
        /// </summary>
        public void HandleOutlookMsg(object obj)
        {
            try
            {
                if (Container == null || Container.GetSelectedCustomer() == null)
                    return;
                Customer selectedCustomer = Container.GetSelectedCustomer();

                Outlook._MailItem mail = obj as Outlook.MailItem;
                if (mail == null)
                    return;

                if (mail.SenderEmailAddress == null || mail.SenderName == null)
                {
                    Message.Error("Gick inte att skapa en korrespondens eftersom e-postmeddelandet inte innehöll en avsändare.");
                    return;
                }

                string subject = mail.Subject;
                string senderEmail = mail.SenderEmailAddress;
                string senderName = mail.SenderName;
                string to = mail.To;
                string body = mail.Body;
                DateTime dtReceived = mail.ReceivedTime;

                var customerDir = App.CurrentSession.DataDirectoryInfo.BureauCustomerDirectory(
                    selectedCustomer.CustomerNo, "Attachments");
                
                string destinationFile = _dragDropSupport.SaveOutlookItemToFile(customerDir, obj);
                Note note = new Note();
                note.Type = Note.TypeEnum.Mail;
                note.Date = dtReceived;

                note.Sender = NoteSelectCustomersDialog.GetSender(senderName, senderEmail);
                string sender = note.Sender;

                Note.AdjustLength(ref subject, ref body, ref sender, ref to);

                note.Text = body;
                note.Sender = sender;
                note.Receiver = to;
                note.AttachedFile = Path.GetFileName(destinationFile);

                note.CustomerId = selectedCustomer.CustomerId;
                note.ProgramUserId = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;
                this.SaveNote(note, destinationFile);
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }

        /// <summary>
        /// Sets the selected customer and the session user on the note, then inserts it. On success
        /// the new id is stored on the note. On failure the copied attachment is deleted so no file
        /// is left without a note, and the status is shown.
        /// </summary>
        private void SaveNote(Note note, string newFileName)
        {
            Guid noteId;
            Customer customer = Container.GetSelectedCustomer();
            note.CustomerId = customer.CustomerId;
            note.ProgramUserId = App.BureauServerAPI.SessionData.ProgramUser.ProgramUserId;
            
            OpStatus os = App.BureauServerAPI.Notes.Insert(note, out noteId);
            if (os.IsOK)
                note.NoteId = noteId;
            else
            {
                if (!string.IsNullOrEmpty(newFileName))
                    IO.File.Delete(newFileName);
                Message.Error(os.ToString());
            } 
        }

        public void AfterFilesDrop()
        {
            // After a drop the list is reloaded so the inserted notes appear.
            InitNotesData();
        }
    
        public string GetDropDir()
        {
            return String.Empty;
        }
        #endregion

        private void FilesDragOver(object sender, DragEventArgs args)
        {
            // Drag-over feedback is ignored while a modal dialog is open.
            if (WindowSupport.ModalDialogIsOpen())
                return;

            _dragDropSupport.FilesDragOver(args);
        }

        private void FilesDrop(object sender, DragEventArgs args)
        {
            // Refused in a checked-out bureau. The drop runs under a lock on a fresh id, released
            // in finally even if the drop throws.
            if (App.CurrentSession.ServerDatabase == false)
            {
                Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
                return;
            }

            if (WindowSupport.ModalDialogIsOpen())
                return;

            DBLock dbl = new DBLock(Alsavan.ManagedDBLock.LockType.ldltBlockTypeInfo);

            if (dbl.AddWait(Guid.NewGuid(), "Registret"))
            {
                try
                {
                    _dragDropSupport.FilesDrop(args);
                }
                finally
                {
                    dbl.Release();
                }
            }
        }

        public bool CopyOrMoveBasedOnDirectory(string dir)
        {
            // Always false, for every directory.
            return false;
        }
        #endregion

        /// <summary>
        /// Ett 'workaround för'/fix som ska leda till att fokus ej är kvar på grid-raden och 
        /// alltså gör att användaren kan skifta vy med snabbtangent medan detta ej är fallet.
        /// </summary>
        private void NoteDataGrid_DataGridRow_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When the row receiving keyboard focus is not visible, the selected row is scrolled
            // back into view through the grid's helper.
            if (sender is DataGridRow && ((DataGridRow)sender).IsVisible == false)
            {
                NoteDataGrid.ScrollIntoViewSelectedFix();
            }
        }

        #endregion

        #endregion

    }
}
