/*
 * Lets the user edit the user-defined field definitions of one field set, customers or persons
 * ("Kontakter"), in a four-column grid, and saves them through the server API. The constructor
 * clones the session's handler for that set and fills the observable collection that feeds the
 * grid. AddEmptyNewItem keeps a blank placeholder row at the end, and that row becomes a real
 * definition once PLChange sees it edited. Grid and cell handlers steer focus and edit mode by
 * column display index. Buttons reorder and delete rows, load or save .fld templates, and OK
 * validates, checks stored alternative values, renumbers Sort and sends the list together with
 * DeletedUserFieldDefinitions; the typeChangeRejected flag links PLRecalc to OK_Click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WPFUtil.DataGrid;
using System.Windows.Threading;
using Util.Object;
using Util.Diagnostics;
using WPFUtil.Enums;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Database;
using Util.DataClasses;
using Util.DataTypeExtension;
using WinFormsUtil.CommonDialogs;
using Util.Assembly;
using Bureau.BureauUtil;
using DialogResult = WPFUtil.Enums.DialogResult;
using Message = WPFUtil.Message;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for UserFieldDefinitionDialog.xaml
    /// </summary>
    public partial class UserFieldDefinitionDialog : WPFUtil.Dialog.Dialog
    {
        #region privat klass för typkolumnens ComboBox
        /// <summary>
        /// One item of the type column's ComboBox, pairing the Swedish display name with the enum
        /// value that the bound definition's Type takes.
        /// </summary>
        private class FieldTypeEntry
        {
            public string FieldTypeName { get; set; }
            public UserFieldDefinition.DataTypeEnum FieldTypeEnum { get; set; }
        }
        #endregion privat klass för typkolumnens ComboBox

        #region deklarationer
        /// <summary>
        /// Items source of the grid: the working definitions in display order, normally followed by
        /// the placeholder row that AddEmptyNewItem appends; row order here becomes the Sort order
        /// on OK.
        /// </summary>
        private ObservableCollectionOfUserFieldDefinitions userFieldDefinitions = new ObservableCollectionOfUserFieldDefinitions();
        /// <summary>
        /// Rows removed by DeleteField_Click; OK_Click hands them to UpdateList next to the
        /// remaining rows.
        /// </summary>
        private List<UserFieldDefinition> deletedUserFieldDefinitions = new List<UserFieldDefinition>();
        private WPFUtil.DataGridColumnUtil.DataGridColumnUtil columnUtil = new WPFUtil.DataGridColumnUtil.DataGridColumnUtil();
        /// <summary>
        /// Type ComboBox that last gained keyboard focus, so DataGrid_PreviewKeyDown can close its
        /// dropdown and return focus to it on Escape or Return.
        /// </summary>
        private ComboBox lastUsedComboBox = null;
        /// <summary>
        /// The first entry uses the value -1, which AddEmptyNewItem also gives the placeholder row,
        /// so its combo shows "&lt;Välj typ&gt;". PLRecalc finds display names here by enum value
        /// when building its error text.
        /// </summary>
        private List<FieldTypeEntry> fieldTypeEntries = new List<FieldTypeEntry>
        { 
            new FieldTypeEntry(){FieldTypeName = "<Välj typ>", FieldTypeEnum = (UserFieldDefinition.DataTypeEnum)(-1)},
            new FieldTypeEntry(){FieldTypeName = "Text", FieldTypeEnum = UserFieldDefinition.DataTypeEnum.Text},
            new FieldTypeEntry(){FieldTypeName = "Datum", FieldTypeEnum = UserFieldDefinition.DataTypeEnum.Date},
            new FieldTypeEntry(){FieldTypeName = "Belopp", FieldTypeEnum = UserFieldDefinition.DataTypeEnum.Amount},
            new FieldTypeEntry(){FieldTypeName = "Tal", FieldTypeEnum = UserFieldDefinition.DataTypeEnum.Number},
            new FieldTypeEntry(){FieldTypeName = "Alternativ", FieldTypeEnum = UserFieldDefinition.DataTypeEnum.Alternative}
        };

        /// <summary>
        /// Fixed in the constructor. It chooses the session handler to clone and later reset, the
        /// column-width settings key, the TableName written to templates and the matching rule used
        /// when templates are read.
        /// </summary>
        private UserFieldDefinition.FieldSetEnum FieldSet { get; set; }
        /// <summary>
        /// Clone of the session handler taken in the constructor; its definitions fill the grid,
        /// and its definition count times 1000 is the last argument of UpdateList.
        /// </summary>
        private UserFieldDefinitionHandler UserFieldDefinitionHandlerWorkCopy { get; set; }
        private ObservableCollectionOfUserFieldDefinitions UserFieldDefinitions { get { return userFieldDefinitions; } }
        private List<UserFieldDefinition> DeletedUserFieldDefinitions { get { return deletedUserFieldDefinitions; } }
        /// <summary>
        /// Type of the selected row, recorded each time a type ComboBox changes selection.
        /// </summary>
        private UserFieldDefinition.DataTypeEnum currentSelectedType { get; set; }
        /// <summary>
        /// The current placeholder row, kept so that template import and OK_Click can remove
        /// exactly that object before working on the real rows.
        /// </summary>
        private UserFieldDefinition EmptyUserFieldDefinition { get; set; }
        #endregion deklarationer

        #region konstruktion och håndtering av datagrid
        /// <summary>
        /// Builds the grid, wires its events and loads the definitions of the given field set. Any
        /// exception is reported and then thrown on to the caller.
        /// </summary>
        public UserFieldDefinitionDialog(UserFieldDefinition.FieldSetEnum fieldSet)
        {
            try
            {
                // The dialog is its own binding source, set before the XAML loads, so bindings
                // such as IsMoveUpEnabled or IsDeleteEnabled resolve against these properties.
                DataContext = this;
                InitializeComponent();

                // Without a running App only the XAML is built; no session, database or server
                // data is touched.
                if (!App.IsRunning) { return; }

                FieldSet = fieldSet;
                string FieldSetString = String.Empty;

                if (FieldSet == UserFieldDefinition.FieldSetEnum.Customer)
                {
                    UserFieldDefinitionHandlerWorkCopy = (UserFieldDefinitionHandler)App.CurrentSession.CustomerUserFieldDefinitionHandler.Clone();
                    FieldSetString = "Kunder";
                }
                else
                {
                    UserFieldDefinitionHandlerWorkCopy = (UserFieldDefinitionHandler)App.CurrentSession.PersonUserFieldDefinitionHandler.Clone();
                    FieldSetString = "Kontakter";
                }

                // Title and header text from the XAML contain a {0} placeholder that is filled
                // here with "Kunder" or "Kontakter"; the header gets the lower-case form.
                Title = String.Format(Title, FieldSetString);
                UserFieldHeader.Text = String.Format(UserFieldHeader.Text, FieldSetString.ToLower());

                // Column order sets the display indices the focus code relies on: 0 name, 1 type,
                // 2 alternatives, 3 description. The two text columns are capped at the database
                // column length of the UserFieldDefinitions table. The two template columns get
                // their cell templates through ColumnDefinitionHandler.
                List<ListFieldEntry> listFieldEntries =
                    new List<ListFieldEntry>
                    {
                        new ListFieldEntry() {Hdr = "Fältnamn", Fld = "Name", 
                            Width = new DataGridLength(130), MaxLength = AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.UserFieldDefinitions,
                            "Name").Value},
                        new ListFieldEntry() {Hdr= "Fälttyp", Fld = "Type", Width = new DataGridLength(130), ColumnControl = ColumnControl.TemplateColumn, 
                            ColumnDefinitionHandler = AddTypeColumn},
                        new ListFieldEntry() { Hdr = "Alternativ", Fld = "Alternatives", Width = new DataGridLength(130), ColumnControl = ColumnControl.TemplateColumn, 
                            ColumnDefinitionHandler = AddAlternativeColumn},
                        new ListFieldEntry() {Hdr = "Beskrivning", Fld = "Description", 
                            Width = new DataGridLength(179), MaxLength = AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.UserFieldDefinitions,
                            "Description").Value}
                    };

                Columns.Add(dataGrid, listFieldEntries);

                // New rows come only from the placeholder and deletions only from
                // DeleteField_Click, which records them. Sorting and column reordering are off
                // because row order is saved as Sort and focus handling depends on fixed display
                // indices.
                dataGrid.CanUserAddRows = false;
                dataGrid.CanUserDeleteRows = false;
                dataGrid.SelectionMode = DataGridSelectionMode.Single;
                dataGrid.CanUserSortColumns = false;
                dataGrid.CanUserReorderColumns = false;

                // Each definition from the clone is prepared for update and added in the handler's
                // order, before the placeholder is appended.
                foreach (UserFieldDefinition dbUFD in UserFieldDefinitionHandlerWorkCopy.UserFieldDefinitions)
                {
                    dbUFD.PrepareForUpdate();
                    UserFieldDefinitions.Add(dbUFD);
                }
                    
                // The placeholder is added before ItemsSource is set, so the grid opens with it as
                // its last row.
                AddEmptyNewItem();

                dataGrid.ItemsSource = UserFieldDefinitions;
                dataGrid.PreparingCellForEdit += DataGrid_PreparingCellForEdit;
                dataGrid.CurrentCellChanged += DataGrid_CurrentCellChanged;
                dataGrid.PreviewKeyDown += DataGrid_PreviewKeyDown;
                dataGrid.DataGridCell_Loaded += DataGridCell_Loaded;
                dataGrid.DataGridCell_PreviewKeyDown += DataGridCell_PreviewKeyDown;
                dataGrid.DataGridCell_PreviewMouseLeftButtonDown += DataGridCell_PreviewMouseLeftButtonDown;
                dataGrid.RowHeight = 22;

                // Lägg till stöd för sparande av kolumnbredd
                this.columnUtil.InitHelper(new Bureau.BureauUtil.DataGridColumnUtilHelper());
                // The key becomes "CUFDD_DG" or "PUFDD_DG", so customer and person dialogs keep
                // their column widths apart.
                this.columnUtil.Init(this.dataGrid, null, $"{((FieldSet == UserFieldDefinition.FieldSetEnum.Customer) ? "C" : "P")}UFDD_DG",  null);

            }
            catch (Exception e)
            {
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// Column handler for "Fälttyp": fills the template column with the resource
        /// "fieldTypeDataTemplate".
        /// </summary>
        private DataGridColumn AddTypeColumn(DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn(dGC, "fieldTypeDataTemplate");
        }

        /// <summary>
        /// Column handler for "Alternativ": fills the template column with the resource
        /// "alternativeDataTemplate".
        /// </summary>
        private DataGridColumn AddAlternativeColumn(DataGridColumn dGC)
        {
            return PrepareDataGridTemplateColumn(dGC, "alternativeDataTemplate");
        }

        /// <summary>
        /// Looks the template up from surroundingGrid's resources and sets it as the cell template.
        /// The column passed in is expected to be a DataGridTemplateColumn, as the
        /// ColumnControl.TemplateColumn entries declare.
        /// </summary>
        private DataGridColumn PrepareDataGridTemplateColumn(DataGridColumn dGC, string templateName)
        {
            (dGC as DataGridTemplateColumn).CellTemplate = surroundingGrid.FindResource(templateName) as DataTemplate;
            return (dGC as DataGridTemplateColumn);
        }

        /// <summary>
        /// Runs each time a cell's editor is prepared, so every text editor in the grid opens
        /// without the standard edit context menu.
        /// </summary>
        private void DataGrid_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            //Följande rader 'stänger av' textrutans popupmeny med Cut/Copy/Paste/Undo vid redigering.
            if (e.EditingElement is TextBox)
            {
                (e.EditingElement as TextBox).ContextMenu = null;
            }
        }

        /// <summary>
        /// Focus goes to the last row, which is the placeholder after construction, so the user can
        /// start typing a new field name at once.
        /// </summary>
        private void UserFieldDefinitionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning) { return; }

            dataGrid.SetFocusToLastRow();
        }
        #endregion konstruktion och håndtering av datagrid

        #region alla begivenheter som handlar om datagrid och kolumnen alternativ
        /// <summary>
        /// Runs for each type-cell ComboBox as it loads: gives it the shared entry list and hooks
        /// focus tracking and key handling on that instance.
        /// </summary>
        private void typeColumnComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox)
            {
                (sender as ComboBox).ItemsSource = fieldTypeEntries;
                (sender as ComboBox).IsKeyboardFocusWithinChanged += cb_IsKeyboardFocusedChanged;
                (sender as ComboBox).KeyDown += DataGridComboBox_KeyDown;
            }
        }

        /// <summary>
        /// Fires on gaining and on losing focus within the ComboBox; only gaining updates
        /// lastUsedComboBox, so the field keeps the last focused one.
        /// </summary>
        private void cb_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((sender as ComboBox).IsKeyboardFocusWithin)
            {
                lastUsedComboBox = sender as ComboBox;
            }

        }

        private void DataGridComboBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Reads the type from the grid's selected row, not from the ComboBox that raised the
        /// event.
        /// </summary>
        private void typeColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UserFieldDefinition ufd = (dataGrid.SelectedItem as UserFieldDefinition);
            if (ufd != null)
            {
                currentSelectedType = ufd.Type;
            }
        }

        /// <summary>
        /// Raised when the ComboBox binding has written the chosen type into the definition.
        /// PLChange marks that row modified, then PLRecalc decides whether an existing field may
        /// take the new type.
        /// </summary>
        private void typeColumnComboBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            PLChange(dataGrid, e);
            PLRecalc(dataGrid, e);
        }

        /// <summary>
        /// Picks the row an edit belongs to. For DataTransferEventArgs whose target element is
        /// bound to a definition, that definition is used; otherwise the selected row.
        /// MoveFieldUp_Click, for example, passes a plain RoutedEventArgs, so the selected row is
        /// taken.
        /// </summary>
        private UserFieldDefinition GetChangedDefinition(EventArgs e)
        {
            // Kommer ändringen från en cell eller från raden?
            DataTransferEventArgs dte = e as DataTransferEventArgs;
            FrameworkElement fe = dte == null ? null : dte.TargetObject as FrameworkElement;
            if (fe != null && fe.DataContext is UserFieldDefinition)
            {
                // Ändringen kommer från cellen
                return fe.DataContext as UserFieldDefinition;
            }
            else
            {
                // Ändringen kommer från raden
                return dataGrid.SelectedItem as UserFieldDefinition;
            }
        }

        private bool isDuringBeginEdit = false;
        /// <summary>
        /// Entering the type column (display index 1) starts no edit mode; every other current-cell
        /// change, including a null column, schedules BeginEdit.
        /// </summary>
        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (dataGrid.CurrentColumn != null && dataGrid.CurrentColumn.DisplayIndex == 1) return;
            DispatcherBeginInvokeBeginEdit();

        }

        /// <summary>
        /// BeginEdit is queued at Background priority so it runs after the grid has finished moving
        /// the current cell; called inside CurrentCellChanged it would act on the cell being left.
        /// </summary>
        private void DispatcherBeginInvokeBeginEdit()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate(object param)
               {
                   if (isDuringBeginEdit == false)
                   {
                       try
                       {
                           dataGrid.BeginEdit();
                       }
                       finally
                       {
                           isDuringBeginEdit = false;
                       }
                   }
                   return null;
               }
               ), null);
        }

        /// <summary>
        /// Raises change notifications so the Move up, Move down and Delete buttons bound to these
        /// properties re-read their state for the new selection.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnPropertyChanged("IsMoveUpEnabled");
            OnPropertyChanged("IsMoveDownEnabled");
            OnPropertyChanged("IsDeleteEnabled");
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Escape with an item of an open type dropdown focused closes the dropdown and refocuses
        /// the type cell of the selected row; any other Escape cancels the dialog. Return on a
        /// dropdown item selects it, closes the list and moves on. Any other Return moves focus to
        /// the next element and is marked handled, so the grid never gets it.
        /// </summary>
        private void DataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ComboBoxItem cbi = System.Windows.Input.Keyboard.FocusedElement as ComboBoxItem;
            switch (e.Key)
            {
                case Key.Escape:
                    if (cbi != null && lastUsedComboBox != null && lastUsedComboBox.IsDropDownOpen)
                    {
                        lastUsedComboBox.IsDropDownOpen = false;
                        lastUsedComboBox.Focus();
                        dataGrid.SetFocusToDataGridCell(dataGrid.SelectedIndex, 1);
                        e.Handled = true;
                    }
                    else
                    {
                        Cancel_Click(sender, new RoutedEventArgs());
                    }
                    break;
                case Key.Return:
                    if (cbi != null && lastUsedComboBox != null)
                    {
                        cbi.IsSelected = true;
                        lastUsedComboBox.IsDropDownOpen = false;
                        lastUsedComboBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                    else
                    {
                        System.Windows.IInputElement fe = System.Windows.Input.Keyboard.FocusedElement;
                        if (fe is System.Windows.UIElement)
                        {
                            (fe as System.Windows.UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Each cell as it loads: only name (0) and description (3) are tab stops, and each cell
        /// hooks the focus handler that passes focus out of the type and alternatives cells.
        /// </summary>
        private void DataGridCell_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGridCell)
            {
                DataGridCell dgc = sender as DataGridCell;
                dgc.IsKeyboardFocusedChanged += dgc_IsKeyboardFocusedChanged;
                dgc.IsTabStop = (dgc.Column.DisplayIndex == 0 || dgc.Column.DisplayIndex == 3);
                dgc.Margin = new Thickness(0);
                dgc.Padding = new Thickness(0);
            }
        }

        /// <summary>
        /// When the focus state of a type (1) or alternatives (2) cell changes, focus moves on to
        /// the next element, so the cell itself does not keep it; the controls inside those cells
        /// take input instead.
        /// </summary>
        private void dgc_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is DataGridCell)
            {
                DataGridCell dgc = sender as DataGridCell;
                if (dgc.Column.DisplayIndex == 1 || dgc.Column.DisplayIndex == 2)
                {
                    (sender as UIElement).MoveFocus(
                            new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next)
                        );
                }
            }
        }

        /// <summary>
        /// Return inside any cell moves focus to the next element and is consumed, instead of the
        /// grid moving down a row.
        /// </summary>
        private void DataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    (sender as UIElement).MoveFocus(
                            new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next)
                        );
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// The test uses the grid's current column, that is the column current before this click;
        /// clicks are passed to the shared single-click-edit handling only when that column is not
        /// the type column.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (dataGrid.CurrentColumn != null && dataGrid.CurrentColumn.DisplayIndex != 1)
            {
                Handle_DataGridCell_PreviewMouseLeftButtonDown_SCE(sender, e);
            }
        }
        #endregion alla begivenheter som handlar om datagrid och kolumnen alternativ

        #region Flytta upp, Flytta ner och Ta bort (fält)
        /// <summary>
        /// True when the selected row has a row above and is not the placeholder. With rows A, B
        /// and the placeholder, index 1 gives true, while index 0 and index 2 give false.
        /// </summary>
        public bool IsMoveUpEnabled
        {
            get
            {
                int i = dataGrid.SelectedIndex;
                return i > 0 && i < UserFieldDefinitions.Count && !UserFieldDefinitions[i].IsEmptyNewItem;
            }
        }

        /// <summary>
        /// True only when the row below the selection is a real row, so nothing can move past the
        /// placeholder. With A, B and the placeholder, index 0 gives true and index 1 gives false.
        /// </summary>
        public bool IsMoveDownEnabled
        {
            get
            {
                int i = dataGrid.SelectedIndex;
                return i >= 0 && i < UserFieldDefinitions.Count - 1 && !UserFieldDefinitions[i + 1].IsEmptyNewItem;
            }
        }

        /// <summary>
        /// Any row but the last one, which is normally the placeholder. With A, B and the
        /// placeholder, indices 0 and 1 give true, index 2 gives false, and no selection (-1) gives
        /// false.
        /// </summary>
        public bool IsDeleteEnabled
        {
            get
            {
                int i = dataGrid.SelectedIndex;
                return i >= 0 && i < UserFieldDefinitions.Count - 1;
            }
        }

        /// <summary>
        /// Removes the selected row and inserts it one place higher, then reselects it. PLChange
        /// with plain RoutedEventArgs marks that row modified and enables OK; Sort values are
        /// renumbered only in OK_Click.
        /// </summary>
        private void MoveFieldUp_Click(object sender, RoutedEventArgs e)
        {
            int i = dataGrid.SelectedIndex;
            if (i > 0 && i < UserFieldDefinitions.Count)
            {
                UserFieldDefinition UserFieldDefinition = UserFieldDefinitions[i];
                UserFieldDefinitions.RemoveAt(i);
                UserFieldDefinitions.Insert(i - 1, UserFieldDefinition);
                dataGrid.SelectedIndex = i - 1;
                PLChange(dataGrid, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Mirror of MoveFieldUp_Click: the selected row moves one place down and stays selected.
        /// </summary>
        private void MoveFieldDown_Click(object sender, RoutedEventArgs e)
        {
            int i = dataGrid.SelectedIndex;
            if (i >= 0 && i < UserFieldDefinitions.Count - 1)
            {
                UserFieldDefinition UserFieldDefinition = UserFieldDefinitions[i];
                UserFieldDefinitions.RemoveAt(i);
                UserFieldDefinitions.Insert(i + 1, UserFieldDefinition);
                dataGrid.SelectedIndex = i + 1;
                PLChange(dataGrid, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// After a Yes to the question, the row is recorded in DeletedUserFieldDefinitions so
        /// UpdateList can remove it, and it is removed from the grid. PLChange then works on
        /// whatever row is selected afterwards.
        /// </summary>
        private void DeleteField_Click(object sender, RoutedEventArgs e)
        {
            int i = dataGrid.SelectedIndex;
            if (i >= 0 && i < UserFieldDefinitions.Count)
            {
                UserFieldDefinition UserFieldDefinition = UserFieldDefinitions[i];
                if (UserFieldDefinition != null)
                {
                    if (
                            Message.Message.Query(
                                String.Format("Ska fältet '{0}' tas bort?", UserFieldDefinition.Name),
                                MessageBoxButton.YesNo, MessageBoxResult.Yes)
                        == MessageBoxResult.Yes
                    )
                    {
                        DeletedUserFieldDefinitions.Add(UserFieldDefinition);
                        UserFieldDefinitions.RemoveAt(i);
                        PLChange(dataGrid, new RoutedEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Hooks the alternatives button of each cell as it loads, so that a press opens the
        /// alternatives dialog at once.
        /// </summary>
        private void showAltButton_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                (sender as Button).PreviewMouseLeftButtonDown += ShowAltButton_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Handling the press here marks the mouse event handled, so it goes no further to the
        /// grid.
        /// </summary>
        private void ShowAltButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HandleShowAltButton_Click();
            e.Handled = true;
        }

        private void alternativeBtn_Click(object sender, RoutedEventArgs e)
        {
            HandleShowAltButton_Click();
        }

        /// <summary>
        /// Opens the alternatives dialog for the selected row, not for the button's own row. On OK
        /// the row is marked changed. Focus always goes back to the alternatives cell (index 2) of
        /// the selected row.
        /// </summary>
        private void HandleShowAltButton_Click()
        {
            int i = dataGrid.SelectedIndex;
            if (i >= 0 && i < UserFieldDefinitions.Count)
            {
                UserFieldDefinitionAlternativesDialog ufadlg = new UserFieldDefinitionAlternativesDialog(UserFieldDefinitions[i]);
                if (ufadlg.ShowDialog(this) == DialogResult.OK)
                {
                    PLChange(dataGrid, new RoutedEventArgs());
                }
            }
            dataGrid.SetFocusToDataGridCell(dataGrid.SelectedIndex, 2);
        }
        #endregion Flytta upp, Flytta ner och Ta bort (fält))

        #region Hämta från mall, Spara som mall, OK och Avbryt
        /// <summary>
        /// Imports field definitions from a .fld template file and appends them as new rows. The
        /// base helper may refuse the change first, and the import stops there.
        /// </summary>
        private void getTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (!pLRecalcableHelper.PLQueryChange_Fix(sender, e )) {  return; }

            OpenFileDialog ofd = new OpenFileDialog();
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            if (folder != null && !folder.IsEmpty())
            {
                ofd.InitialDirectory = folder;
            }
            ofd.Filter = "Egna fält (*.fld)|*.fld|Alla filer (*.*)|*.*||";

            if (ofd.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                try
                {
                    // The file must name one of the two accepted programs, have Type "UserFields"
                    // and a TableName of Customer, Person or CustomerPerson; any other file gets
                    // the same error message.
                    FILEINFO fileInfo = FILEINFO.Deserialize(ofd.FileName);

                    if (fileInfo.ProgramName.StrEq("Galbemex Klient") || fileInfo.ProgramName.StrEq("Galbemex Byråstöd"))
                    {
                        if (fileInfo.Type.StrEq("UserFields"))
                        {
                            if (
                                    (fileInfo.TableName.StrEq("Customer") ||
                                     fileInfo.TableName.StrEq("Person") ||
                                     fileInfo.TableName.StrEq("CustomerPerson")))
                            {
                                // "Customer" files match the customer set, and "Person" and
                                // "CustomerPerson" files match the person set. A file from the
                                // other set is read only after the user answers the question with
                                // an option other than 2, "Avbryt".
                                if (
                                        (fileInfo.TableName.StrEq("Customer") 
                                        && FieldSet == UserFieldDefinition.FieldSetEnum.Customer)
                                        ||
                                        (!fileInfo.TableName.StrEq("Customer") 
                                        && FieldSet == UserFieldDefinition.FieldSetEnum.Person)
                                        ||
                                        (fileInfo.TableName.StrEq("Customer") 
                                        && FieldSet == UserFieldDefinition.FieldSetEnum.Person 
                                        && Message.Message.Query("Uppgifterna i filen kommer från Egna uppgifter - Kunder." + 
                                        " Vill du trots det läsa in dem här?",
                                            "Läs in ändå|Avbryt", 2, 2) != 2)
                                        ||
                                        (!fileInfo.TableName.StrEq("Customer")
                                        && FieldSet == UserFieldDefinition.FieldSetEnum.Customer
                                        && Message.Message.Query("Uppgifterna i filen kommer från Egna uppgifter - Kontakter." + 
                                        " Vill du trots det läsa in dem här?",
                                            "Läs in ändå|Avbryt", 2, 2) != 2)
                                    )
                                {
                                    try
                                    {
                                        // The placeholder is removed so imported rows follow the
                                        // real rows, with Sort continuing from the remaining
                                        // count: with three rows the new ones get 3, 4 and so on.
                                        // The finally block puts a placeholder back even when the
                                        // import fails.
                                        UserFieldDefinitions.Remove(EmptyUserFieldDefinition);
                                        Int32 sortNo = UserFieldDefinitions.Count;
                                        foreach (FILEINFO.Field field in fileInfo.Fields)
                                        {
                                            UserFieldDefinition UserFieldDefinition = new UserFieldDefinition();
                                            UserFieldDefinitions.Add(UserFieldDefinition);
                                            UserFieldDefinition.Sort = sortNo++;
                                            UserFieldDefinition.FieldSet = FieldSet;
                                            // Copies the matching properties of the file entry
                                            // onto the new definition. IsNew marks it as a new
                                            // field, so PLRecalc's type rules and OK_Click's
                                            // stored-value check do not apply to it.
                                            ObjectHelper.AssignViaReflection(UserFieldDefinition, field, typeof(UserFieldDefinition), typeof(FILEINFO.Field));
                                            UserFieldDefinition.IsNew = true;
                                        }
                                        // Raising change and recalc through the helper marks the
                                        // dialog changed once for the whole import.
                                        pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
                                        pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
                                    }
                                    finally
                                    {
                                        AddEmptyNewItem();
                                    }
                                }

                            }

                            else
                            {
                                Message.Message.Error("Den valda filen var inte en mallfil för egna uppgifter.");
                            }
                        }
                        else
                        {
                            Message.Message.Error("Den valda filen var inte en mallfil för egna uppgifter.");
                        }
                    }
                    else
                    {
                        Message.Message.Error("Den valda filen var inte en mallfil för egna uppgifter.");
                    }
                }
                catch (Exception ex)
                {
                    // Errors while reading or importing go only to the trace log; the user sees no
                    // message.
                    Trace.ExceptionWrite("Error in getTemplate_Click.", ex);
                }
            }
        }

        /// <summary>
        /// Writes the current real rows to a .fld file with a header naming this program, version,
        /// build date, today's ISO date, Type "UserFields" and the field set's enum name as
        /// TableName, the same values the import checks.
        /// </summary>
        private void saveTemplate_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            if (folder != null && !folder.IsEmpty())
            {
                sfd.InitialDirectory = folder;
            }

            sfd.DefaultExt = "fld";
            sfd.Filter = "Egna fält (*.fld)|*.fld";

            if (sfd.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                try
                {
                    FILEINFO fileInfo = new FILEINFO();
                    fileInfo.ProgramName = AssemblyInfo.EntryAssemblyProduct;
                    fileInfo.Version = AssemblyInfo.DisplayEntryAssemblyVersion + " " + AssemblyInfo.EntryAssemblyDateCreated;
                    fileInfo.Created = DateTime.Today.ToStringISODate();
                    fileInfo.Type = "UserFields";
                    fileInfo.TableName = FieldSet.ToString();
                    // The array is one shorter than the row count, leaving out the placeholder row
                    // that the loop skips.
                    fileInfo.Fields = new FILEINFO.Field[UserFieldDefinitions.Count - 1];
                    int i = 0;
                    foreach (UserFieldDefinition UserFieldDefinition in UserFieldDefinitions)
                    {
                        if (!UserFieldDefinition.IsEmptyNewItem)
                        {
                            fileInfo.Fields[i] = new FILEINFO.Field();
                            ObjectHelper.AssignViaReflection(fileInfo.Fields[i++], UserFieldDefinition, typeof(FILEINFO.Field), typeof(UserFieldDefinition));
                        }
                    }

                    FILEINFO.Serialize(fileInfo, sfd.FileName);
                }
                catch (Exception ex)
                {
                    Trace.ExceptionWrite("Error in saveTemplate_Click.", ex);
                }
            }
        }

        /// <summary>
        /// Saves the edited definitions. It commits pending edits, validates, asks about warnings
        /// and stored values, renumbers Sort and sends everything to the server. Any refusal or
        /// failure jumps to noUpdate and leaves the dialog open with its placeholder restored.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Committing the row and pushing the selected row's binding group may run PLRecalc for
            // a type change that is still pending; if that rejected the change, saving stops here
            // while the queued type restore runs.
            typeChangeRejected = false;
            dataGrid.CommitEdit(DataGridEditingUnit.Row, true);

            DataGridRow dgr = dataGrid.SelectedItem == null ? null : dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) as DataGridRow;
            if (dgr != null && dgr.BindingGroup != null)
            {
                dgr.BindingGroup.UpdateSources();
            }

            if (typeChangeRejected) { return; }

            // The placeholder is taken out, so it is neither validated nor sent to the server.
            UserFieldDefinitions.Remove(EmptyUserFieldDefinition);

            ResetValidation();
            int lineNo = 0;
            // Duplicate names are checked by exact, case-sensitive string match with a 1-based row
            // number. With rows A, B, A only row 3 gets "Rad 3: Fältnamnet 'A' får bara förekomma
            // en gång."
            Dictionary<string, int> names = new Dictionary<string, int>();
            foreach (UserFieldDefinition ufd in UserFieldDefinitions)
            {
                lineNo++;
                if (!ufd.IsEmptyNewItem)
                {
                    int i;
                    if (names.TryGetValue(ufd.Name, out i))
                    {
                        ErrorDescriptions.Add(new ErrorDescription(lineNo.ToString(), ErrorDescription.ErrorSeverity.Error, String.Format("Rad {0}: {1}", lineNo, String.Format("Fältnamnet '{0}' får bara förekomma en gång.", ufd.Name))));
                    }
                    else
                    {
                        names.Add(ufd.Name, 1);
                    }

                    // The definition's own validation messages are copied in with their "Fel: "
                    // prefix removed and a "Rad n: " prefix added, keeping their severity.
                    if (!ufd.Validate(null))
                    {
                        foreach (ErrorDescription ed in ufd.ErrorDescriptions)
                        {
                            ed.Text = ed.Text.Replace("Fel: ", "");
                            ErrorDescriptions.Add(new ErrorDescription(lineNo.ToString(), ed.Severity, String.Format("Rad {0}: {1}", lineNo, ed.Text)));
                        }
                    }
                }
            }
            // Any entry, error or warning, opens the log dialog. Continuing is offered only when
            // there are no errors, and only the result Two goes on to save.
            if (HasWarning)
            {
                var warningDlg = new WPFUtil.CommonDialogs.LogMessageDialog()
                                     {
                                         Title = "Egna uppgifter",
                                         AllowContinue = !HasError,
                                         Header = "Sidan innehåller följande fel eller varningar"
                                     };
                warningDlg.Append(GetErrorTexts(false));
                if (warningDlg.ShowDialog(this) != DialogResult.Two)
                {
                    goto noUpdate;
                }
            }

            // For existing Alternative fields with a non-empty list, each value stored in the
            // register must still be an allowed alternative. With "Ja;Nej", stored "Ja" matches
            // because ";Ja;Nej;" contains ";Ja;", while stored "Kanske" needs an OK from the user.
            // An empty stored value matches only if the list starts or ends with ';'. Any answer
            // other than OK cancels saving.
            foreach (UserFieldDefinition ufd in UserFieldDefinitions)
            {
                if (!ufd.IsNew && ufd.Type == UserFieldDefinition.DataTypeEnum.Alternative && !ufd.Alternatives.IsEmpty())
                {
                    foreach (string s in App.BureauServerAPI.UserFieldDefinitions.GetUsedAlternatives(FieldSet, ufd.UserFieldDefinitionId))
                    {
                        Boolean matched = true;
                        if (s.IsEmpty())
                        {
                            matched = ufd.Alternatives.StartsWith(";") || ufd.Alternatives.EndsWith(";");
                        }
                        else
                        {
                            matched = (";" + ufd.Alternatives + ";").Contains(";" + s + ";");
                        }
                        if (!matched)
                        {
                            if (Message.Message.Query(String.Format("Fält '{0}' har poster med värdet '{1}' i registret, men det finns inte längre med bland de angivna alternativen. Eftersom alla poster måste ha något av de tillåtna värdena kommer '{1}' att ersättas av det förvalda värdet '{2}'.", ufd.Name, s, ufd.DefaultValue),
                                    MessageBoxButton.OKCancel, MessageBoxResult.Cancel) != MessageBoxResult.OK)
                            {
                                goto noUpdate;
                            }
                        }
                    }
                }
            }
            // Sort becomes the grid position counting from 0, and every row is flagged modified,
            // so the whole list is sent, not only edited rows.
            int sortNo = 0;
            foreach (UserFieldDefinition ufd in UserFieldDefinitions)
            {
                ufd.Sort = sortNo++;
                ufd.IsBusinessObjectModified = true;
            }

            OpStatus ret = App.BureauServerAPI.UserFieldDefinitions.UpdateList(UserFieldDefinitions.ToList<UserFieldDefinition>(),
                DeletedUserFieldDefinitions, FieldSet, 1000 * UserFieldDefinitionHandlerWorkCopy.UserFieldDefinitions.Count);

            // On failure the status goes to the trace, the user gets an error and the dialog stays
            // open.
            if (!ret.IsOK)
            {
                Trace.Write(ret.ToString());
                Message.Message.Error("Det gick inte att spara definitionerna av de egna uppgifterna.");
            }
            else 
            {
                // On success the session's handler for this field set is reset before the dialog
                // closes with OK.
                if (FieldSet == UserFieldDefinition.FieldSetEnum.Customer)
                {
                    App.CurrentSession.ResetCustomerUserFieldDefinitionHandler();
                }
                else
                {
                    App.CurrentSession.ResetPersonUserFieldDefinitionHandler();
                }
                CloseDialog(DialogResult.OK);
                return;
            }

            // Reached after a refusal or a failed save: the placeholder comes back so the grid can
            // be edited again.
            noUpdate:
            AddEmptyNewItem();
        }

        /// <summary>
        /// Appends a placeholder only when the list is empty or its last row is not one already.
        /// [A, B] gets one, while [A, placeholder] stays as it is. The new row comes from the
        /// server API, belongs to this field set, and has type -1, which shows "&lt;Välj typ&gt;".
        /// </summary>
        private void AddEmptyNewItem()
        {
            int check = UserFieldDefinitions.Count - 1;
            if (check == -1 || check >= 0 && !UserFieldDefinitions[check].IsEmptyNewItem)
            {
                EmptyUserFieldDefinition = App.BureauServerAPI.UserFieldDefinitions.GetNew();
                EmptyUserFieldDefinition.FieldSet = FieldSet;
                EmptyUserFieldDefinition.Type = (UserFieldDefinition.DataTypeEnum)(-1);
                EmptyUserFieldDefinition.IsEmptyNewItem = true;
                UserFieldDefinitions.Add(EmptyUserFieldDefinition);
            }
        }
        #endregion Hämta från mall, Spara som mall, OK och Avbryt

        #region håndtera events
        /// <summary>
        /// Adds no checks of its own; the answer is the base class's.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Marks the affected row modified and enables OK. An edited placeholder stops being one,
        /// and PLRecalc's closing AddEmptyNewItem then appends a fresh placeholder.
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            UserFieldDefinition ufd = GetChangedDefinition(e);
            if (ufd != null)
            {
                if (ufd.IsEmptyNewItem)
                {
                    ufd.IsEmptyNewItem = false;
                }
                ufd.IsBusinessObjectModified = true;
            }

            buttonOK.IsEnabled = true;
            base.PLChange(sender, e);
        }

        /// <summary>
        /// Set when PLRecalc turns down a type change and cleared at the start of OK_Click, which
        /// stops saving when it is set.
        /// </summary>
        private bool typeChangeRejected = false;
        /// <summary>
        /// For fields that already exist, a type change is allowed only to the same type, to Text
        /// or to Alternative. Date to Text passes, while Date to Amount is refused with an error.
        /// Leaving Alternative with alternatives set asks whether to clear them. Changing to
        /// Alternative offers the values stored in the register as the new list.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            UserFieldDefinition ufd = GetChangedDefinition(e);
            if (ufd != null)
            {
                if (!ufd.IsNew)
                {
                    UserFieldDefinition.DataTypeEnum originalType = (ufd.OriginalBusinessObject as UserFieldDefinition).Type;
                    Boolean rejected = false;

                    if (!(originalType == ufd.Type || ufd.Type == UserFieldDefinition.DataTypeEnum.Text || ufd.Type == UserFieldDefinition.DataTypeEnum.Alternative))
                    {
                        Message.Message.Error(string.Format("Det är inte tillåtet att byta mellan fälttyperna {0} och {1} på fältet {2}.",
                            fieldTypeEntries.Find(delegate(FieldTypeEntry fte) { return fte.FieldTypeEnum == originalType; }).FieldTypeName,
                            fieldTypeEntries.Find(delegate(FieldTypeEntry fte) { return fte.FieldTypeEnum == ufd.Type; }).FieldTypeName,
                            ufd.Name)
                            );
                        rejected = true;
                    }

                    if (originalType != ufd.Type && originalType == UserFieldDefinition.DataTypeEnum.Alternative && !ufd.Alternatives.IsEmpty() && !rejected)
                    {
                        if (Message.Message.Query("Ska de alternativ som angivits för fältet tas bort?", MessageBoxButton.OKCancel, MessageBoxResult.OK) != MessageBoxResult.OK)
                        {
                            rejected = true;
                        }
                        else
                        {
                            ufd.Alternatives = String.Empty;
                            ufd.DefaultValue = String.Empty;
                        }
                    }
                    else if (originalType != ufd.Type && ufd.Type == UserFieldDefinition.DataTypeEnum.Alternative)
                    {
                        List<string> usedAlternatives = App.BureauServerAPI.UserFieldDefinitions.GetUsedAlternatives(FieldSet, ufd.UserFieldDefinitionId);
                        if (usedAlternatives.Count > 0)
                        {
                            // A register that holds only empty values gets the list ";", a single
                            // empty alternative, with no default.
                            if (usedAlternatives.Count == 1 && usedAlternatives[0].IsEmpty())
                            {
                                ufd.Alternatives = ";";
                                ufd.DefaultValue = String.Empty;
                            }
                            else
                            {
                                // Yes builds the list from the stored values joined with ';', with
                                // the first non-empty value as default and a trailing ';' when an
                                // empty value was stored. For "Röd", "" and "Blå" that gives
                                // "Röd;Blå;" with default "Röd". No keeps the current list, and
                                // Cancel refuses the change.
                                MessageBoxResult mbr = Message.Message.Query("Du har valt fälttyp 'Alternativ' och det finns redan värden inmatade i registret. Ska de redan inmatade värdena läggas in som tillåtna alternativ?",
                                    MessageBoxButton.YesNoCancel, MessageBoxResult.Yes);
                                if (mbr != MessageBoxResult.Cancel)
                                {
                                    if (mbr == MessageBoxResult.Yes)
                                    {
                                        Boolean hasEmptyAlternative = false;
                                        ufd.Alternatives = String.Empty;
                                        ufd.DefaultValue = String.Empty;
                                        foreach (string s in usedAlternatives)
                                        {
                                            if (s.IsEmpty())
                                            {
                                                hasEmptyAlternative = true;
                                            }
                                            else
                                            {
                                                ufd.Alternatives = ufd.Alternatives.AppendToResult(s, ";");
                                                if (ufd.DefaultValue.IsEmpty())
                                                {
                                                    ufd.DefaultValue = s;
                                                }
                                            }
                                        }
                                        if (hasEmptyAlternative)
                                        {
                                            ufd.Alternatives = ufd.Alternatives + ";";
                                        }
                                    }
                                }
                                else
                                {
                                    rejected = true;
                                }
                            }
                        }
                    }

                    // The restore is queued at Background priority so it runs after this binding
                    // update has finished.
                    if (rejected)
                    {   // Can not reject changes if done in the called event.
                        // Have to wait until this event is done to shut off change.
                        typeChangeRejected = true;
                        // Call dispatcher for the reject of change.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate(object param)
                           {
                               ufd.Type = originalType;
                               return null;
                           }
                           ), null);
                    }

                }

            }

            // Restores a trailing placeholder when the edited row was the placeholder, which has
            // now become a real row.
            AddEmptyNewItem();
        }

        #region events för validering

        #region validering
        /// <summary>
        /// Filled by OK_Click during validation and emptied by ResetValidation at the start of each
        /// validation pass.
        /// </summary>
        public List<ErrorDescription> ErrorDescriptions
        {
            get { return this.errorDescriptions; }
        }

        public void ResetValidation()
        {
            ErrorDescriptions.Clear();
        }

        /// <summary>
        /// True when any entry has Error severity.
        /// </summary>
        public bool HasError
        {
            get
            {
                foreach (ErrorDescription ed in ErrorDescriptions)
                {
                    if (ed.Severity == ErrorDescription.ErrorSeverity.Error)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// True for any entry at all, errors included, which is why OK_Click shows its log dialog
        /// for errors as well.
        /// </summary>
        public bool HasWarning
        {
            get { return ErrorDescriptions.Count > 0; }
        }

        public void AddErrorDescription(string sourcePropertyName, string text)
        {
            ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Error, text));
        }

        public void AddWarningDescription(string sourcePropertyName, string text)
        {
            ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Warning, text));
        }

        List<ErrorDescription> errorDescriptions = new List<ErrorDescription>();


        public string GetErrorTexts()
        {
            return GetErrorTexts(false);
        }

        /// <summary>
        /// With line numbers each entry reads "n - text", and entries after the first are set off
        /// by a blank line. Without them there is one text per line. OK_Click uses the unnumbered
        /// form.
        /// </summary>
        public override string GetErrorTexts(Boolean addLineNumbers)
        {
            int ix = 0;
            StringBuilder sb = new StringBuilder();
            foreach (ErrorDescription ed in ErrorDescriptions)
            {
                if (addLineNumbers)
                {
                    ix++;
                    if (ix > 1) { sb.AppendLine(); }
                    sb.AppendLine(ix.ToString() + " - " + ed.Text);
                }
                else
                {
                    sb.AppendLine(ed.Text);
                }
            }
            return sb.ToString();
        }
        #endregion validering
        #endregion events för validering
        #endregion håndtera events
    }
}
