/*
 * Turns a combo box into a search field over a data grid: the user types into a text box in the
 * template, the typed text filters the grid rows, and the chosen row's value is written into the
 * DataContext by reflection. SetUp looks up the template parts and wires the handlers once; when
 * the template has not produced the grid yet, it retries from LayoutUpdated. The combo and the
 * grid bind the same items source, so they share its default collection view, and the text filter
 * narrows both lists at once. A set of isDuring flags marks which handler is changing which
 * control, so that the combo, grid, text box and DataContext PropertyChanged handlers don't echo
 * each other's changes. An optional item limit holds back lists that are too long until typing
 * narrows them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;
using System.Reflection;
using WPFUtil.DataGrid;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Data;
using System.ComponentModel;
using Util.DataTypeExtension;
using Util.DataClasses;
using Util.Diagnostics;
using Util.Object;
using WPFUtil.DataGridColumnUtil;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.WindowSupport;

namespace WPFUtil.DBFieldSupport
{
    /// <summary>
    /// Derives from DBFieldComboBox and depends on template parts named itemsDataGrid,
    /// PART_EditableTextBox2, ToggleButtonEditable, ToggleButton and extraButton, which SetUp finds
    /// by name.
    /// </summary>
    public class DBFieldComboDialog : DBFieldComboBox
    {
        // ReSharper disable once UnusedMember.Global
        public static readonly DependencyProperty HasEditButtonProperty =
            DependencyProperty.RegisterAttached("HasEditButton", typeof(bool), typeof(DBFieldComboDialog), new FrameworkPropertyMetadata(null));


        /// <summary>
        /// Shared by all instances; an instance only uses it after SetDisplyLimitation copies it.
        /// </summary>
        public static int MaxNoOfItemInCD { get; set; }

        /// <summary>
        /// Per-instance item limit; -1 (set by the constructor and ResetDisplyLimitation) means no
        /// limit. Example: with a limit of 50, SetItemsSource shows a list of 30 items but holds
        /// back a list of 200 until typing narrows it.
        /// </summary>
        private int MaxNoOfItemInThisCD { get; set; }

        /// <summary>
        /// Copies the static value at call time, so later changes to MaxNoOfItemInCD don't reach
        /// this instance until it is called again.
        /// </summary>
        public void SetDisplyLimitation()
        {
            MaxNoOfItemInThisCD = MaxNoOfItemInCD;
        }

        public void ResetDisplyLimitation()
        {
            MaxNoOfItemInThisCD = -1;
        }


        // ReSharper disable once UnassignedField.Global
        public string DBFieldDataContextSubPath;

        [System.Diagnostics.Conditional("DEBUG")]
        private static void cdTrace(string str)
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void cdTrace2(string str)
        {
        }

        /// <summary>
        /// Wraps a plain string so it can serve as an item with a bindable Value property; ToString
        /// returns the same text for display.
        /// </summary>
        public class StringEntry
        {
            private string value;

            public StringEntry(string str)
            {
                value = str;
            }

            public string Value
            {
                get
                {
                    return value;
                }
                set
                {
                    this.value = value;
                }
            }

            public override string ToString()
            {
                return value;
            }
        }

        /// <summary>
        /// Becomes true, and SetupCompleted is raised, on the first SetUp pass that finds the grid
        /// and completes without an exception.
        /// </summary>
        public bool IsSetupCompleted { get; set; }

        public event EventHandler SetupCompleted;

        private void RaiseSetupCompleted()
        {
            var handler = SetupCompleted;
            handler?.Invoke(this, new EventArgs());
        }




        public delegate void BtnClickHandler(object sender, RoutedEventArgs e);


        /// <summary>
        /// Entry point for a whole form: walks the logical tree below the container and sets up
        /// every combo dialog found there.
        /// </summary>
        public static void SetUpAllComboDialogs(FrameworkElement container)
        {
            SetUpAllComboDialogs(container, container);
        }

        /// <summary>
        /// A combo without a DataContext receives the nearest ancestor DataContext seen on the
        /// walk. The walk starts with the container object itself as that value, so a combo with no
        /// DataContext above it gets the container as its DataContext. Only logical children are
        /// visited.
        /// </summary>
        private static void SetUpAllComboDialogs(FrameworkElement fwe, object prevDataContext)
        {
            if (fwe == null)
            {
                return;
            }

            // Once assigned (or already present), the combo's own DataContext is handed on to its
            // children by the step below.
            if (fwe is DBFieldComboDialog)
            {
                var dbFieldComboDialog = fwe as DBFieldComboDialog;
                if (fwe.DataContext == null)
                {
                    fwe.DataContext = prevDataContext;
                }
                dbFieldComboDialog.SetUp();
            }

            if (fwe.DataContext != null)
            {
                prevDataContext = fwe.DataContext;
            }

            foreach (var child in LogicalTreeHelper.GetChildren(fwe))
            {
                if (child is FrameworkElement)
                {
                    SetUpAllComboDialogs(child as FrameworkElement, prevDataContext);
                }
            }
        }

        /// <summary>
        /// Only a type test; any DBFieldComboDialog counts, whatever state it is in.
        /// </summary>
        public static bool IsUsedAsComboDialog(FrameworkElement fwe)
        {
            if (!(fwe is DBFieldComboDialog))
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Reflects the button's actual Visibility, which SetUp sets to collapsed and InitButton
        /// sets to visible.
        /// </summary>
        public bool HasEditButton
        {
            get
            {
                return comboDialogButton.Visibility == Visibility.Visible;
            }
            set
            {
                SetValue(HasEditButtonProperty, value);
            }
        }

        private bool _isMucSearchCombo;
        /// <summary>
        /// When true, a grid selection only copies the index to the combo and skips the text update
        /// and closing the drop-down; KeyDown also ignores Return.
        /// </summary>
        public bool IsMucSearchCombo
        {
            get
            {
                return _isMucSearchCombo;
            }
            set
            {
                _isMucSearchCombo = value;
            }
        }
        private bool _allowOtherValues;
        public bool AllowOtherValues
        {
            get
            {
                return _allowOtherValues;
            }
            set
            {
                _allowOtherValues = value;
            }
        }

        private string _textBoxFormatString;
        /// <summary>
        /// Passed only to IDBFieldComboDialogItem.ToComboDialogTextBoxString; items without that
        /// interface ignore it.
        /// </summary>
        public string TextBoxFormatString
        {
            get
            {
                return _textBoxFormatString;
            }
            set
            {
                _textBoxFormatString = value;
            }
        }

        /// <summary>
        /// Built from the grid's selected item, not read from the text box, so it can differ from
        /// what the user is typing.
        /// </summary>
        public string TextBoxText
        {
            get
            {
                return GetSelectedItemAsTextBoxString();
            }
        }

        /// <summary>
        /// The change fires comboDialogTextBox_TextChanged, which clears the selection and writes
        /// SelectedValue to the bound field, unless a guard flag is set at that moment.
        /// </summary>
        public void ClearText()
        {
            TextBox textBox = GetComboDialogTextBox();
            if (textBox != null)
            {
                textBox.Text = string.Empty;
            }
        }

        public TextBox GetComboDialogTextBox()
        {
            return comboDialogTextBox;
        }

        /// <summary>
        /// The text box, button and grid are template parts that SetUp fills in; they are null
        /// until the template has been applied.
        /// </summary>
        private TextBox comboDialogTextBox;
        private Button comboDialogButton;
        public ExtDataGrid ComboDialogDataGrid;

        /// <summary>
        /// Default view of the grid's items, replaced each time SetItemsSourcePrivate runs while
        /// the grid exists; the text filter is installed on it.
        /// </summary>
        private ListCollectionView comboDialogLCView;

        /// <summary>
        /// Returns the items, which the control then assigns itself through SetItemsSource.
        /// </summary>
        public delegate IEnumerable ReadItemsSourceDelegate();
        private ReadItemsSourceDelegate _readItemsSourceDelegate;

        /// <summary>
        /// Returns nothing, so whatever it does to the items happens inside the delegate; the
        /// control only calls it.
        /// </summary>
        public delegate void ReadItemsSourceMethodDelegate();
        private ReadItemsSourceMethodDelegate _readItemsSourceMethodDelegate;




        // ReSharper disable once InconsistentNaming
        public WPFUtil.DataGridColumnUtil.DataGridColumnUtil ColumnUtil = new WPFUtil.DataGridColumnUtil.DataGridColumnUtil();

        private List<ListFieldEntry> _dataGridFieldList;
        /// <summary>
        /// Column definitions used for three things: the grid columns, the text shown for a
        /// selected item, and the text that typing searches. When it is null at SetUp, it is built
        /// from DisplayMemberPath.
        /// </summary>
        public List<ListFieldEntry> DataGridFieldList
        {
            get
            {
                return _dataGridFieldList;
            }
            set
            {
                _dataGridFieldList = value;
            }
        }


        /// <summary>
        /// The default style (Themes/Generic.xaml) holds the template with the parts SetUp looks up.
        /// </summary>
        static DBFieldComboDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DBFieldComboDialog), new FrameworkPropertyMetadata(typeof(DBFieldComboDialog)));
        }

        /// <summary>
        /// A new instance starts without an item limit.
        /// </summary>
        public DBFieldComboDialog()
        {
            ResetDisplyLimitation();
        }

        // ReSharper disable once UnusedMethodReturnValue.Global
        public bool InitCombo(IEnumerable itemsSource, string displayMemberPath, string selectedValuePath, List<ListFieldEntry> dataGridFieldList)
        {
            // Unlike the other overloads, this one leaves the stored reader delegates untouched,
            // so a later RefreshItemsSource still uses any set by an earlier call.
            DisplayMemberPath = displayMemberPath;
            SelectedValuePath = selectedValuePath;

            DataGridFieldList = dataGridFieldList;
            SetItemsSource(itemsSource);
            SetUp(true);
            return true;
        }

        /// <summary>
        /// Goes through InitComboSub with no delegates, which also clears any reader delegates
        /// stored before.
        /// </summary>
        public override bool InitCombo(IEnumerable itemsSource, string displayMemberPath, string selectedValuePath)
        {
            return InitComboSub(itemsSource, null, null, displayMemberPath, selectedValuePath, null);
        }

        // ReSharper disable once UnusedMember.Global
        public bool InitCombo(ReadItemsSourceDelegate readItemsSourceDelegate, string displayMemberPath, string selectedValuePath)
        {
            return InitComboSub(null, readItemsSourceDelegate, null, displayMemberPath, selectedValuePath, null);
        }

        // ReSharper disable once UnusedMember.Global
        public bool InitCombo(ReadItemsSourceDelegate readItemsSourceDelegate, string selectedValuePath, List<ListFieldEntry> dataGridFieldList)
        {
            // The display path stays empty, so the supplied column list alone drives the grid and
            // the text box.
            return InitComboSub(null, readItemsSourceDelegate, null, "", selectedValuePath, dataGridFieldList);
        }

        /// <summary>
        /// Precedence: a supplied items source is used at once. Otherwise the method delegate runs
        /// now, but only when there is no returning delegate; a returning delegate is left for
        /// SetUp, which calls it when no list is being held back and ItemsSource is still null.
        /// SetUp(true) then rebuilds the columns even if the control was set up before.
        /// </summary>
        private bool InitComboSub(IEnumerable itemsSource, ReadItemsSourceDelegate readItemsSourceDelegate, ReadItemsSourceMethodDelegate readItemsSourceMethodDelegate, string displayMemberPath, string selectedValuePath, List<ListFieldEntry> dataGridFieldList)
        {
            DisplayMemberPath = displayMemberPath;
            SelectedValuePath = selectedValuePath;
            _readItemsSourceDelegate = readItemsSourceDelegate;
            _readItemsSourceMethodDelegate = readItemsSourceMethodDelegate;
            DataGridFieldList = dataGridFieldList;
            if (itemsSource != null)
            {
                SetItemsSource(itemsSource);
            }
            else if (_readItemsSourceDelegate == null && _readItemsSourceMethodDelegate != null)
            {
                _readItemsSourceMethodDelegate();
            }
            SetUp(true);
            return true;
        }
        /// <summary>
        /// Uses the given list now and keeps the method delegate for later RefreshItemsSource
        /// calls.
        /// </summary>
        public bool InitCombo(IEnumerable itemsSource, ReadItemsSourceMethodDelegate readItemsSourceMethodDelegate, string selectedValuePath, List<ListFieldEntry> dataGridFieldList)
        {
            return InitComboSub(itemsSource, null, readItemsSourceMethodDelegate, "", selectedValuePath, dataGridFieldList);
        }

        /// <summary>
        /// After the first complete setup, this only looks up the grid and text box again and then
        /// returns.
        /// </summary>
        public bool SetUp()
        {
            return SetUp(false);
        }


        /// <summary>
        /// Set at the end of every SetUp pass that found the grid, including one whose exception
        /// was caught. The blocks guarded by its negation, which subscribe the event handlers,
        /// therefore run at most once.
        /// </summary>
        bool _isSetUpCalledBefore;
        public bool SetUp(bool forceNewSetup)
        {
            try
            {
                // Before the template exists, SetUp subscribes to LayoutUpdated once and reports
                // success; DBFieldComboDialog_LayoutUpdated then calls SetUp again until the grid
                // is found.
                ComboDialogDataGrid = Template.FindName("itemsDataGrid", this) as ExtDataGrid;
                if (ComboDialogDataGrid == null)
                {
                    if (!layoutUpdateEventSet)
                    {
                        LayoutUpdated += DBFieldComboDialog_LayoutUpdated;
                        layoutUpdateEventSet = true;
                    }
                    return true;
                }
                // Looked up on every pass that found the grid, including the early return below.
                comboDialogTextBox = Template.FindName("PART_EditableTextBox2", this) as TextBox;

                if (_isSetUpCalledBefore && !forceNewSetup)
                {
                    return true;
                }

                if (!_isSetUpCalledBefore)
                {
                    // The subscription is made only on the first setup, so it stays on the
                    // DataContext object that was current at that moment.
                    if (DataContext is INotifyPropertyChanged)
                    {
                        (DataContext as INotifyPropertyChanged).PropertyChanged += DBFieldComboDialog_PropertyChanged;
                    }
                    SelectionChanged += DBFieldComboDialog_SelectionChanged;
                    PreviewKeyDown += DBFieldComboDialog_PreviewKeyDown;
                    KeyDown += DBFieldComboDialog_KeyDown;
                    DropDownOpened += DBFieldComboDialog_DropDownOpened;
                    DropDownClosed += DBFieldComboDialog_DropDownClosed;
                }

                // Selection is kept in step by the handlers below, not by the collection view's
                // current item.
                IsSynchronizedWithCurrentItem = false;
                Focusable = true;

                GotKeyboardFocus += DBFieldComboDialog_GotKeyboardFocus;

                IsEditable = true;
                // Example: with DisplayMemberPath "Name", the list becomes one column with field
                // "Name" and an empty header, so the headers are hidden below.
                if (DataGridFieldList == null)
                {
                    if (!DisplayMemberPath.IsEmpty())
                    {
                        DataGridFieldList = CreateDataGridFieldListFromDisplayMemberPath();
                    }
                    else
                    {
                        DataGridFieldList = new List<ListFieldEntry>();
                    }
                }

                // For a single column, the minimum width is the combo width less the scrollbar
                // width and 2, e.g. 200 - 17 - 2 = 181.
                if (DataGridFieldList.Count == 1)
                {
                    DataGridFieldList[0].MinWidth = ActualWidth - SystemParameters.ScrollWidth - 2;
                    if (DataGridFieldList[0].Hdr.IsEmpty())
                    {
                        ComboDialogDataGrid.HeadersVisibility = System.Windows.Controls.DataGridHeadersVisibility.None;
                    }
                }

                // Columns are rebuilt on every forced setup, so changes to DataGridFieldList take
                // effect through SetUp(true).
                ComboDialogDataGrid.ClearColumns();
                WPFUtil.DataGrid.Columns.Add(ComboDialogDataGrid, DataGridFieldList);

                // The grid shares the combo's DataContext, so column bindings resolve against the
                // same object.
                ComboDialogDataGrid.DataContext = DataContext;

                // A non-null originalItemSource means a list is being held back for its length, so
                // it is not reloaded here. Otherwise the returning delegate fills an empty
                // ItemsSource, and SetItemsSource passes it through the limit check and into the
                // grid.
                if (originalItemSource == null)
                {
                    if (_readItemsSourceDelegate != null && ItemsSource == null)
                    {
                        ItemsSource = _readItemsSourceDelegate();
                    }
                    SetItemsSource(ItemsSource);
                }

                (Template.FindName("ToggleButtonEditable", this) as System.Windows.Controls.Primitives.ToggleButton).Focusable = false;
                (Template.FindName("ToggleButton", this) as System.Windows.Controls.Primitives.ToggleButton).Focusable = false;

                // The button stays collapsed until InitButton shows it; once InitButton has run,
                // later setups leave its visibility alone.
                comboDialogButton = Template.FindName("extraButton", this) as Button;
                if (comboDialogButton != null && !_isInitButtonInitializedBefore)
                {
                    comboDialogButton.Visibility = Visibility.Collapsed;
                }

                if (!_isSetUpCalledBefore)
                {
                    ComboDialogDataGrid.PreviewMouseLeftButtonDown += comboDialogDataGrid_PreviewMouseLeftButtonDown; ;
                    ComboDialogDataGrid.PreviewMouseLeftButtonUp += comboDialogDataGrid_PreviewMouseLeftButtonUp; ;

                    ComboDialogDataGrid.SelectionChanged += comboDialogDataGrid_SelectionChanged;
                    LostKeyboardFocus += DBFieldComboDialog_LostKeyboardFocus;
                }
                // Keyboard input stays in the text box; arrow keys reach the grid through
                // comboDialogTextBox_PreviewKeyDown.
                ComboDialogDataGrid.Focusable = false;

                ComboDialogDataGrid.CanUserAddRows = false;
                ComboDialogDataGrid.CanUserDeleteRows = false;

                // Removes any leftover text filter so the full list is visible after setup.
                if (comboDialogLCView != null)
                {
                    comboDialogLCView.Filter = null;
                }

                // These subscriptions need the text box; if the template lacks it, the exception
                // is caught below and the pass ends there.
                if (!_isSetUpCalledBefore)
                {
                    comboDialogTextBox.PreviewMouseDown += comboDialogTextBox_PreviewMouseDown; ;

                    comboDialogTextBox.GotKeyboardFocus += comboDialogTextBox_GotKeyboardFocus;
                    comboDialogTextBox.TextChanged += comboDialogTextBox_TextChanged;
                    comboDialogTextBox.PreviewKeyDown += comboDialogTextBox_PreviewKeyDown;

                    comboDialogTextBox.KeyUp += comboDialogTextBox_KeyUp;
                }

                // The flag makes DBFieldComboDialog_SelectionChanged ignore the echo, and makes
                // the grid handler skip grabbing focus when the selection is empty.
                isDuringSelectionChanged = true;
                try
                {
                    ComboDialogDataGrid.SelectedIndex = SelectedIndex;
                }
                finally
                {
                    isDuringSelectionChanged = false;
                }

                // Replays an InitButton call that arrived before the button existed.
                if (_pending_ButtonText != null)
                {
                    InitButton(_pending_ButtonText, _pending_ClickHandler);
                    _pending_ButtonText = null;
                    _pending_ClickHandler = null;
                }

                if (!_isSetUpCalledBefore)
                {
                    IsSetupCompleted = true;
                    RaiseSetupCompleted();
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }

            _isSetUpCalledBefore = true;
            return true;
        }

        /// <summary>
        /// Ensures LayoutUpdated is subscribed only once. It stays true after the handler
        /// unsubscribes, so no second subscription is ever made.
        /// </summary>
        bool layoutUpdateEventSet;

        /// <summary>
        /// Moves focus from the combo itself to its text box, where all typing is handled.
        /// </summary>
        private void DBFieldComboDialog_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            comboDialogTextBox.Focus();
        }

        /// <summary>
        /// LayoutUpdated fires often; each call retries SetUp and unsubscribes once the grid has
        /// been found.
        /// </summary>
        private void DBFieldComboDialog_LayoutUpdated(object sender, EventArgs e)
        {
            // also called when window is collapsed

            SetUp();


            if (ComboDialogDataGrid != null)
            {
                LayoutUpdated -= DBFieldComboDialog_LayoutUpdated;
            }
        }

        public bool IsDuringTextChanged
        {
            get
            {
                return isDuringTextChanged;
            }
        }

        /// <summary>
        /// Optional. When it is set, grid clicks and arrow moves must first be allowed by
        /// PLQueryChange_Fix, and user-made selections raise PLChange_Raise_Fix and
        /// PLRecalc_Raise_Fix.
        /// </summary>
        protected PLRecalcableHelper _pLRecalcableHelper;
        public void SetupPLRecalcableHelper(PLRecalcableHelper pl)
        {
            _pLRecalcableHelper = pl;
        }


        /// <summary>
        /// Text and handler kept from an InitButton call made before SetUp found the button.
        /// </summary>
        string _pending_ButtonText;
        BtnClickHandler _pending_ClickHandler;
        bool _isInitButtonInitializedBefore;
        /// <summary>
        /// Only the first call that finds the button attaches a click handler; later calls change
        /// the caption and show the button, but keep the first handler.
        /// </summary>
        public void InitButton(string buttonText, BtnClickHandler clickHandler)
        {
            if (comboDialogButton == null)
            {
                _pending_ButtonText = buttonText;
                _pending_ClickHandler = clickHandler;
                return;
            }

            if (comboDialogButton == null)
            {
                return;
            }
            comboDialogButton.Visibility = Visibility.Visible;
            comboDialogButton.Content = buttonText;
            if (!_isInitButtonInitializedBefore)
            {
                comboDialogButton.Click += new RoutedEventHandler(clickHandler);//code behind hookup
                _isInitButtonInitializedBefore = true;
            }
        }

        /// <summary>
        /// The method delegate takes precedence. The returning delegate's result goes through
        /// SetItemsSource, so the item limit applies to it.
        /// </summary>
        public void RefreshItemsSource()
        {
            if (_readItemsSourceMethodDelegate != null)
            {
                _readItemsSourceMethodDelegate();
            }
            else if (_readItemsSourceDelegate != null)
            {
                SetItemsSource(_readItemsSourceDelegate());
            }
        }

        /// <summary>
        /// The full list held back because it had more items than the limit;
        /// comboDialogTextBox_TextChanged brings it back to filter it.
        /// </summary>
        IEnumerable originalItemSource;

        /// <summary>
        /// Clears any held-back list first. Without a limit, or with a null source, the list is
        /// applied directly. Otherwise the items are counted: through Count for an
        /// ICollection&lt;object&gt;, else by enumerating once (a List&lt;string&gt; is not an
        /// ICollection&lt;object&gt;, so it is enumerated). With a limit of 50, a list of exactly
        /// 50 is shown; a list of 51 is stored in originalItemSource, and both controls get null.
        /// </summary>
        public override void SetItemsSource(IEnumerable newItemsSource)
        {
            originalItemSource = null;
            if (MaxNoOfItemInThisCD < 0)
            {
                SetItemsSourcePrivate(newItemsSource);
                return;
            }

            var itemsCollection = newItemsSource as ICollection<object>;
            if (newItemsSource == null)
            {
                SetItemsSourcePrivate(newItemsSource);
                return;
            }

            int noOfItems;
            if (itemsCollection == null)
            {
                noOfItems = 0;
                // ReSharper disable once UnusedVariable
                foreach (object o in newItemsSource)
                {
                    noOfItems++;
                }
            }
            else
            {
                noOfItems = itemsCollection.Count;
            }

            if (noOfItems > MaxNoOfItemInThisCD)
            {
                originalItemSource = newItemsSource;
                SetItemsSourcePrivate(null);
            }
            else
            {
                SetItemsSourcePrivate(newItemsSource);
            }
        }

        /// <summary>
        /// Swaps the list in both controls under isDuringSelectionChanged and keeps the selected
        /// value across the swap. Because both controls bind the same source, they share one
        /// default view.
        /// </summary>
        public void SetItemsSourcePrivate(IEnumerable newItemsSource)
        {
            object oldSelectedValue = SelectedValue;

            isDuringSelectionChanged = true;
            try
            {

                // Clears the filter on the old view before the source changes, since the view is
                // about to be replaced.
                if (comboDialogLCView != null)
                {
                    comboDialogLCView.Filter = null;
                }

                ItemsSource = newItemsSource;

                if (ComboDialogDataGrid != null)
                {
                    ComboDialogDataGrid.ItemsSource = newItemsSource;
                    comboDialogLCView = (ListCollectionView)CollectionViewSource.GetDefaultView(ComboDialogDataGrid.ItemsSource);
                }
            }
            finally
            {
                isDuringSelectionChanged = false;
            }

            // If the new list changed the selected value, it is set back to the old one; nothing
            // happens when both are null. Example: 5 was selected and the new list resets
            // SelectedValue, so 5 is assigned again.
            if ((SelectedValue != null) || (oldSelectedValue != null))
            {
                if (SelectedValue == null)
                {
                    SelectedValue = oldSelectedValue;
                }
                else if (!SelectedValue.Equals(oldSelectedValue))
                {
                    SelectedValue = oldSelectedValue;
                }
            }
            // The text box is refreshed only when the grid has a selected row and the combo index
            // is not -1.
            if (comboDialogTextBox != null)
            {
                if (ComboDialogDataGrid.SelectedItem != null)
                {
                    if (SelectedIndex != -1)
                    {
                        comboDialogTextBox.Text = GetSelectedItemAsTextBoxString();
                    }
                }
            }
        }

        /// <summary>
        /// isDuringResetUserInput stops ShowDropDown from refocusing the text box and makes
        /// TextChanged ignore the cleared text, so no value is written to the bound field.
        /// </summary>
        public void ResetUserInput()
        {
            isDuringResetUserInput = true;
            try
            {
                ShowDropDown(false);
                if (comboDialogTextBox != null)
                {
                    comboDialogTextBox.Text = string.Empty;
                    this.SelectedItem = null;
                    ComboDialogDataGrid.SelectedItem = null;
                }
            }
            finally
            {
                isDuringResetUserInput = false;
            }
        }

        /// <summary>
        /// Starts from the text box normally, and from the combo itself while a Shift key is held;
        /// FocusSupport chooses the target from there.
        /// </summary>
        public void SetFocusToTabStopAfterComboDialog()
        {
            Control ctrl4next;

            if (!(Keyboard.IsKeyDown(Key.LeftShift)) && !(Keyboard.IsKeyDown(Key.RightShift)))
            {
                ctrl4next = comboDialogTextBox;
            }
            else
            {
                ctrl4next = this;
            }
            FocusSupport.SetFocusToNextTabStop(ctrl4next);
        }

        /// <summary>
        /// UpdateLayout creates the rows before scrolling to the selected one; focus then returns
        /// to the text box so typing can continue.
        /// </summary>
        protected void DBFieldComboDialog_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                if (ComboDialogDataGrid.SelectedItem != null)
                {
                    ComboDialogDataGrid.UpdateLayout();
                    ComboDialogDataGrid.ScrollIntoViewSelected();
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlertOnce(ex);
            }
            Keyboard.Focus(comboDialogTextBox);
        }

        private void DBFieldComboDialog_DropDownClosed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With a helper: a click outside any row is passed on unchanged. On a row, the grid's own
        /// click handling is suppressed, and the row is selected only if the helper allows it.
        /// Clearing a row that is already selected first forces a SelectionChanged even for the
        /// same row. Without a helper, the click is only marked as user selection until the mouse
        /// button is released.
        /// </summary>
        protected void comboDialogDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_pLRecalcableHelper != null)
            {
                object item = ComboDialogDataGrid.GetMouseRowItem();
                if (item == null)
                {
                    return;
                }
                if (_pLRecalcableHelper.PLQueryChange_Fix(this, e))
                {
                    isDuringUserSelection = true;
                    try
                    {
                        if (ComboDialogDataGrid.SelectedItem == item)
                        {
                            ComboDialogDataGrid.SelectedItem = null;
                        }
                        ComboDialogDataGrid.SelectedItem = item;
                    }
                    finally
                    {
                        isDuringUserSelection = false;
                    }
                }
                e.Handled = true;
            }
            else
            {
                isDuringUserSelection = true;
            }
        }

        /// <summary>
        /// Ends the user-selection span begun on mouse down.
        /// </summary>
        private void comboDialogDataGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDuringUserSelection = false;
        }

        [System.Diagnostics.Conditional("DEBUG")]
        void AddDebugFields(List<ListFieldEntry> dataGridFieldList)
        {
            var rec = new ListFieldEntry();
            rec.Hdr = "[Debug] " + SelectedValuePath;
            rec.Fld = SelectedValuePath;
        }

        /// <summary>
        /// One column for DisplayMemberPath with an empty header; SetUp hides the grid headers for
        /// it.
        /// </summary>
        protected List<ListFieldEntry> CreateDataGridFieldListFromDisplayMemberPath()
        {
            var ret = new List<ListFieldEntry>();
            ListFieldEntry lfe = new ListFieldEntry();
            lfe.Hdr = string.Empty;
            lfe.Fld = DisplayMemberPath;
            ret.Add(lfe);
            return ret;
        }

        /// <summary>
        /// Returns false without touching the DataContext when DBFieldName is null; otherwise reads
        /// DBFieldDataContextSubPath + DBFieldName by reflection.
        /// </summary>
        private bool GetBoundValue(out object value)
        {
            if (DBFieldName == null)
            {
                value = null;
                return false;
            }
            return DataContext.GetValueViaReflection(DBFieldDataContextSubPath + DBFieldName, out value);
        }

        /// <summary>
        /// Writes through the same combined path that GetBoundValue reads.
        /// </summary>
        private bool SetBoundValue(object value)
        {
            return DataContext.SetValueViaReflection(DBFieldDataContextSubPath + DBFieldName, value);
        }

        /// <summary>
        /// Matching ignores case, and each column counts on its own: the text must start a column
        /// value, or, after a leading "*" (which is dropped), appear anywhere in it. Example: "ber"
        /// matches "Berlin" but not "Number"; "*ber" matches both. Empty text matches every item.
        /// </summary>
        private bool FindEditTextInItem(object item)
        {
            string searchText = comboDialogTextBox.Text.ToLower();
            bool isSubStringSearch = searchText.StartsWith("*");
            if (isSubStringSearch)
            {
                searchText = searchText.SubstringSafe(1, searchText.Length - 1);
            }
            string[] cols = GetItemAsTabbedString(item).ToLower().Split('\t');
            foreach (string col in cols)
            {
                if ((!isSubStringSearch && col.StartsWith(searchText)) || (isSubStringSearch && col.Contains(searchText)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the controls in step when the bound field changes from outside. Outside changes
        /// are detected because the flags checked below are all clear at that point.
        /// </summary>
        public void DBFieldComboDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_isSetUpCalledBefore || (ComboDialogDataGrid == null))
            {
                return;
            }
            // With a sub path set, only notifications named "Selected" get past here.
            if ((!(DBFieldDataContextSubPath.IsEmpty())) && (!e.PropertyName.Equals("Selected")))
            {
                return;
            }

            string strippedDataContextSubPath = null;
            if (!(DBFieldDataContextSubPath.IsEmpty()))
            {
                strippedDataContextSubPath = DBFieldDataContextSubPath.Replace(".", string.Empty);
            }
            bool isDataContextSubPathField = e.PropertyName.Equals(strippedDataContextSubPath);
            if (isDuringTextChanged || isDuringDataGrid_SelectionChanged || isDuring_SelectSingleListItem)
            {
                return;
            }
            // First, the grid index and the text follow the combo's selection, or the text is
            // cleared when nothing is selected. Then the bound value is searched for in
            // ItemsSource.
            if (e.PropertyName.Equals(DBFieldName) || ((!strippedDataContextSubPath.IsEmpty()) && e.PropertyName.Equals(strippedDataContextSubPath)))
            {
                bool isTextBoxEmptyBefore = false;
                isDuringDataGrid_SelectionChanged = true;

                try
                {
                    if (comboDialogLCView != null)
                    {
                        if (comboDialogLCView.Filter != null)
                        {
                            comboDialogLCView.Filter = null;
                        }
                    }

                    if (SelectedItem != null)
                    {
                        if (ComboDialogDataGrid.SelectedIndex != SelectedIndex)
                        {
                            ComboDialogDataGrid.SelectedIndex = SelectedIndex;
                        }
                        if (comboDialogTextBox != null)
                        {
                            if (!comboDialogTextBox.Text.Equals(GetSelectedItemAsTextBoxString()))
                            {
                                comboDialogTextBox.Text = GetSelectedItemAsTextBoxString();
                            }
                        }
                    }
                    else
                    {
                        if (comboDialogTextBox != null)
                        {
                            comboDialogTextBox.Text = string.Empty;
                            isTextBoxEmptyBefore = true;
                        }
                    }
                }
                finally
                {
                    isDuringDataGrid_SelectionChanged = false;
                }

                object boundValue;
                // The search compares the item property named by SelectedValuePath with Equals, so
                // the types must match: a bound int 5 does not equal an item's long 5. GetProperty
                // takes a single property name, so a dotted path finds nothing.
                if (GetBoundValue(out boundValue) && (boundValue != null))
                {
                    if (ItemsSource != null)
                    {
                        int index = 0;
                        foreach (object item in ItemsSource)
                        {
                            PropertyInfo pInfo = item.GetType().GetProperty(SelectedValuePath);
                            if (pInfo != null)
                            {
                                object pValue = pInfo.GetValue(item, null);
                                if ((pValue == null && boundValue == null) || (pValue != null && pValue.Equals(boundValue)))
                                {
                                    if (isDataContextSubPathField && isTextBoxEmptyBefore)
                                    {
                                        // weird: why is this block necessary when we were in another: if ((SelectedItem != null)) { if ((!comboDialogTextBox.Text.Equals(GetSelectedItemAsTextBoxString()))) { comboDialogTextBox.Text = GetSelectedItemAsTextBoxString(); }}}
                                        // it seems to fix: XFocus.SetFocusAfterTabFromForm cannot focus to first DBFieldStandardTextBox
                                        SelectedIndex = index;
                                        // The filter can hide the row, so a selection that did not
                                        // take is retried after the filter is cleared.
                                        if (SelectedIndex != index)
                                        {
                                            if (comboDialogLCView != null)
                                            {
                                                comboDialogLCView.Filter = null;
                                            }
                                            SelectedIndex = index;
                                        }
                                        ComboDialogDataGrid.SelectedIndex = index;
                                    }
                                    return;
                                }
                            }
                            index++;
                        }
                    }
                    // The value is not in the current list (or no list is shown), so the list is
                    // reloaded from the reader delegate.
                    if ((_readItemsSourceDelegate != null) || (_readItemsSourceMethodDelegate != null))
                    {
                        RefreshItemsSource();
                    }
                }
            }
        }

        /// <summary>
        /// Joins with tab separators the values of those columns whose field can be resolved on the
        /// item. Example: fields Code and Name on an item with "A1" and "Apple" give "A1\tApple".
        /// </summary>
        private string GetItemAsTabbedString(object item)
        {
            string retVal = string.Empty;
            foreach (var lfe in DataGridFieldList)
            {
                PropertyInfo pInfo;
                object targetObject;
                if (item.GetPropertyInfo(lfe.Fld, out pInfo, out targetObject))
                {
                    retVal = retVal.AppendToResult(Convert.ToString(pInfo.GetValue(targetObject, null)), "\t");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Non-breaking spaces around a hyphen. When the text box contains this, the text came from
        /// a selected item rather than from typing, so filtering and the first-row check are
        /// skipped.
        /// </summary>
        public const string strComboDialogSeparator = "\u00A0-\u00A0";
        // ReSharper disable once MemberCanBeMadeStatic.Local
        private string GetItemAsTextBoxString(object item)
        {
            if (item is IDBFieldComboDialogItem)
            {
                List<ColDef> cols = new List<ColDef>();
                foreach (var lfe in DataGridFieldList)
                {
                    ColDef colDef = new ColDef();
                    colDef.Hdr = lfe.Hdr;
                    colDef.Fld = lfe.Fld;
                    colDef.CheckBoxCol = (lfe.ColumnControl.GetValueOrDefault() == ColumnControl.CheckBox);
                    colDef.RightAlign = (lfe.HorizontalAlignment.GetValueOrDefault() == HorizontalAlignment.Right);
                    cols.Add(colDef);
                }
                return (item as IDBFieldComboDialogItem).ToComboDialogTextBoxString(cols, strComboDialogSeparator, TextBoxFormatString);
            }
            else
            {
                return GetItemAsTabbedString(item).Replace("\t", strComboDialogSeparator);
            }
        }

        /// <summary>
        /// Based on the grid's selection, not on the combo's.
        /// </summary>
        private string GetSelectedItemAsTextBoxString()
        {
            return GetItemAsTextBoxString(ComboDialogDataGrid.SelectedItem);
        }

        /// <summary>
        /// Each flag is set while a handler changes another control, so that control's handler
        /// returns early instead of sending the change back.
        /// </summary>
        bool isDuringSelectionChanged;
        bool isDuringDataGrid_SelectionChanged;
        bool isDuringTextChanged;
        bool isDuringTabOrReturn;
        bool isDuringUserSelection;
        bool isDuringKeyMove;
        bool isDuringResetUserInput;
        /// <summary>
        /// Automatic opening of the drop-down in TextChanged happens only while this is set, from a
        /// key press until its KeyUp.
        /// </summary>
        bool isDuringTextBoxKeyDown;    // separate var to handle strange layout effect on first key down when dropdown is hidden

        /// <summary>
        /// Public so that callers can check it; SelectSingleListItem sets it only for its own
        /// duration.
        /// </summary>
        public bool isDuring_SelectSingleListItem;

        /// <summary>
        /// Copies the combo index to the grid unless the change came from the grid, from typing, or
        /// from Tab/Return.
        /// </summary>
        private void DBFieldComboDialog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDuringSelectionChanged)
            {
                return;
            }
            if (!isDuringDataGrid_SelectionChanged && !isDuringTextChanged && !isDuringTabOrReturn)
            {
                isDuringSelectionChanged = true;
                if (ComboDialogDataGrid != null)
                {
                    ComboDialogDataGrid.SelectedIndex = SelectedIndex;
                }
                isDuringSelectionChanged = false;
            }
            // The helper events are raised only for user or single-item selections, and not while
            // the grid's own selection handler is running.
            if (_pLRecalcableHelper != null)
            {
                if (isDuringUserSelection || isDuring_SelectSingleListItem)
                {
                    if (!isDuringDataGrid_SelectionChanged)
                    {
                        _pLRecalcableHelper.PLChange_Raise_Fix(this, e);
                        _pLRecalcableHelper.PLRecalc_Raise_Fix(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the grid index to the combo, shows the row's text, and closes the drop-down
        /// unless an arrow key caused the move. Typing and Tab/Return changes are left alone so the
        /// text they produce is kept.
        /// </summary>
        private void comboDialogDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // independent on IsDuringUserSelection
            if (isDuringDataGrid_SelectionChanged)
            {
                return;
            }
            if (!isDuringTextChanged && !isDuringTabOrReturn)
            {
                isDuringDataGrid_SelectionChanged = true;

                SelectedIndex = ComboDialogDataGrid.SelectedIndex;

                // MUC search combos keep their own text and keep the drop-down open.
                if (IsMucSearchCombo)
                {
                    isDuringDataGrid_SelectionChanged = false;
                    e.Handled = true;
                    return;
                }

                if (ComboDialogDataGrid.SelectedItem != null)
                {
                    comboDialogTextBox.Text = GetSelectedItemAsTextBoxString();
                    try
                    {
                        if (IsDropDownOpen)
                        {
                            ComboDialogDataGrid.ScrollIntoView(ComboDialogDataGrid.SelectedItem);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.ExceptionAlertOnce(ex);
                    }   // it happened that dataGrid.SelectedIndex can return an index out of range
                }
                else
                {
                    comboDialogTextBox.Text = string.Empty;
                    if (!isDuringSelectionChanged)
                    {
                        Keyboard.Focus(comboDialogTextBox);
                    }
                }
                if (!isDuringKeyMove)
                {
                    ShowDropDown(false);
                }
                comboDialogTextBox.SelectAll();
                comboDialogTextBox.ScrollToHome();

                isDuringDataGrid_SelectionChanged = false;
            }
        }

        /// <summary>
        /// Arrow keys open the drop-down and move the grid row one step, if the helper allows.
        /// Example: with nothing selected (-1), Down selects row 0. On the last row, Down changes
        /// nothing but is still handled.
        /// </summary>
        private void comboDialogTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            isDuringTextBoxKeyDown = true;
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                ShowDropDown(true);
                isDuringUserSelection = true;
                if (e.Key == Key.Down)
                {
                    if (ComboDialogDataGrid.SelectedIndex < ComboDialogDataGrid.Items.Count - 1)
                    {
                        if (_pLRecalcableHelper == null || _pLRecalcableHelper.PLQueryChange_Fix(this, e))
                        {
                            isDuringKeyMove = true;
                            ComboDialogDataGrid.SelectedIndex++;

                            try
                            {
                                ComboDialogDataGrid.ScrollIntoView(ComboDialogDataGrid.SelectedItem);
                            }
                            catch (Exception ex)
                            {
                                Debug.ExceptionAlertOnce(ex);
                            }   // it happened that dataGrid.SelectedIndex can return an index out of range

                            isDuringKeyMove = false;
                        }
                    }
                    // do it always to release the down key
                    e.Handled = true;
                }
                else if (e.Key == Key.Up)
                {
                    if (ComboDialogDataGrid.SelectedIndex > 0)
                    {
                        if (_pLRecalcableHelper == null || _pLRecalcableHelper.PLQueryChange_Fix(this, e))
                        {
                            isDuringKeyMove = true;
                            ComboDialogDataGrid.SelectedIndex--;
                            try
                            {
                                ComboDialogDataGrid.ScrollIntoView(ComboDialogDataGrid.SelectedItem);
                            }
                            catch (Exception ex)
                            {
                                Debug.ExceptionAlertOnce(ex);
                            }   // it happened that dataGrid.SelectedIndex can return an index out of range

                            isDuringKeyMove = false;
                        }
                    }
                    // do it always to release the up key
                    e.Handled = true;
                }
                isDuringUserSelection = false;
            }
        }

        /// <summary>
        /// Ends the key-down span, so text set by code afterwards does not open the drop-down.
        /// </summary>
        private void comboDialogTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            isDuringTextBoxKeyDown = false;
        }

        /// <summary>
        /// Opening or closing the drop-down can move focus and selection, so the text selection is
        /// saved and restored around it. The application option briefly empties the grid while the
        /// drop-down toggles, then restores its items and selected row under the grid guard flag.
        /// Closing always removes the filter.
        /// </summary>
        private void ShowDropDown(bool bShow)
        {
            if (IsDropDownOpen != bShow)
            {
                int selectionStart = comboDialogTextBox.SelectionStart;
                int selectionLength = comboDialogTextBox.SelectionLength;

                IEnumerable fixApplicationItemsSource = null;
                object fixApplicationSelectedItem = null;
                bool wasDuringDataGridSelectionChanged = isDuringDataGrid_SelectionChanged;
                bool useApplicationFix = false;
                var winApp = Application.Current as IDBFieldApplication;
                if (winApp != null)
                {
                    useApplicationFix = winApp.UseComboDialogFix;
                }

                if (useApplicationFix)
                {
                    fixApplicationItemsSource = ComboDialogDataGrid.ItemsSource;
                    fixApplicationSelectedItem = ComboDialogDataGrid.SelectedItem;
                    isDuringDataGrid_SelectionChanged = true;
                    ComboDialogDataGrid.ItemsSource = new List<object>();   // Bug - Fix, because the textbox gets focus when showing/hiding this app triggers a new layout. The fix works, however the grid briefly shows empty
                }

                IsDropDownOpen = bShow;

                if (useApplicationFix)
                {
                    ComboDialogDataGrid.ItemsSource = fixApplicationItemsSource;
                    ComboDialogDataGrid.SelectedItem = fixApplicationSelectedItem;
                    isDuringDataGrid_SelectionChanged = wasDuringDataGridSelectionChanged;
                }

                if (!isDuringResetUserInput)
                {
                    comboDialogTextBox.Focus();
                }

                comboDialogTextBox.SelectionStart = selectionStart;
                comboDialogTextBox.SelectionLength = selectionLength;

                if (!isDuringResetUserInput)
                {
                    Keyboard.Focus(comboDialogTextBox);
                }
            }
            if (!bShow)
            {
                if (comboDialogLCView != null)
                {
                    if (comboDialogLCView.Filter != null)
                    {
                        comboDialogLCView.Filter = null;
                    }
                }
            }
        }

        /// <summary>
        /// The first click into an unfocused text box only focuses it, so the SelectAll from
        /// GotKeyboardFocus is not undone by caret placement.
        /// </summary>
        private void comboDialogTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.FocusedElement != comboDialogTextBox)
            {
                Keyboard.Focus(comboDialogTextBox);
                e.Handled = true;
            }
        }

        private void comboDialogTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            comboDialogTextBox.ScrollToHome();
            comboDialogTextBox.SelectAll();
        }

        /// <summary>
        /// Runs only for typed text; changes made by code under the grid or Tab/Return flags, or by
        /// ResetUserInput, return at once. Clearing SelectedIndex means typing writes null to the
        /// bound field (or the blank row's value) until a row is chosen.
        /// </summary>
        private void comboDialogTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isDuringDataGrid_SelectionChanged || isDuringTabOrReturn)
            {
                return;
            }

            if (isDuringResetUserInput)
            {
                return;
            }

            isDuringTextChanged = true;

            // InitCombo zeigt alle und gibt Enter frei, danach F3 eingeben und gleich wieder Focus verlieren führt zu crash

            SelectedIndex = -1; // bugfix? textbox text would not change on some cases even if the bound property does
            // Brings back the held-back list so that the filter can narrow it.
            if (originalItemSource != null)
            {
                SetItemsSourcePrivate(originalItemSource); //reread
            }
            if (comboDialogLCView != null)
            {
                comboDialogLCView.Filter = FilterComboDialogItem;
            }
            // Still too many after filtering: the list is dropped again, while originalItemSource
            // keeps it. Example with a limit of 50 and 200 items: "b" leaving 80 shows nothing,
            // and "be" leaving 12 shows those 12.
            if (MaxNoOfItemInThisCD > 0 && Items.Count > MaxNoOfItemInThisCD)
            {
                SetItemsSourcePrivate(null);
            }

            if (isDuringTextBoxKeyDown)
            {
                if (ItemsSource == null)
                {
                    ShowDropDown(false);
                }
                else
                {
                    ShowDropDown(true);
                }
            }

            // For typed text with visible matches, the grid selection is cleared so that no row is
            // taken over without the user choosing it.
            if (!isDuringSelectionChanged && !isDuringDataGrid_SelectionChanged && !isDuringTabOrReturn && comboDialogTextBox.Text.Length > 0 && !comboDialogTextBox.Text.Contains(strComboDialogSeparator) && ComboDialogDataGrid.Items.Count >= 1 && FindEditTextInItem(ComboDialogDataGrid.Items[0]))
            {
                ComboDialogDataGrid.SelectedIndex = -1;
            }
            else if (comboDialogTextBox.Text.Length == 0 && ComboDialogDataGrid.Items.Count > 0)
            {
                int lastItemIndex = ComboDialogDataGrid.Items.Count - 1;
                object lastItem = ComboDialogDataGrid.Items[lastItemIndex];
                if (GetItemAsTabbedString(lastItem).Length == 0)
                {
                    SelectedIndex = lastItemIndex;
                    ComboDialogDataGrid.SelectedIndex = SelectedIndex;
                }
            }

            SetBoundValue(SelectedValue);
            isDuringTextChanged = false;
        }

        /// <summary>
        /// Installed as the view filter by TextChanged; text containing the separator shows all
        /// rows.
        /// </summary>
        public bool FilterComboDialogItem(object item)
        {
            if (comboDialogTextBox.Text.Contains(strComboDialogSeparator))
            {
                return true; // skip filtering if comboDialogTextBox contains "original/selected" values
            }
            return FindEditTextInItem(item);
        }

        /// <summary>
        /// Return with the drop-down open picks the only remaining row, if there is exactly one. It
        /// then refreshes the text under isDuringTabOrReturn so TextChanged ignores it, and closes
        /// the drop-down.
        /// </summary>
        private void DBFieldComboDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && IsDropDownOpen)
            {
                isDuringTabOrReturn = true;
                SelectSingleListItem();
                if (ComboDialogDataGrid.SelectedItem != null)
                {
                    comboDialogTextBox.Text = GetSelectedItemAsTextBoxString();
                }
                isDuringTabOrReturn = false;
                ShowDropDown(false);
                comboDialogTextBox.SelectAll();
                e.Handled = true;
            }
        }


        /// <summary>
        /// Example: typing "ber" leaves only "Berlin" visible, so that row is selected in both the
        /// combo and the grid. Nothing happens with empty text, an existing selection, or more than
        /// one row left.
        /// </summary>
        public void SelectSingleListItem()
        {
            try
            {
                isDuring_SelectSingleListItem = true;
                if (!comboDialogTextBox.Text.IsEmpty() && ComboDialogDataGrid.SelectedItem == null && ComboDialogDataGrid.Items.Count == 1)
                {
                    SelectedItem = ComboDialogDataGrid.Items[0];
                    ComboDialogDataGrid.SelectedItem = SelectedItem;
                }
            }
            finally
            {
                isDuring_SelectSingleListItem = false;
            }
        }

        /// <summary>
        /// Arrow keys are marked handled here because the text box's preview handler has already
        /// moved the grid selection.
        /// </summary>
        private void DBFieldComboDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return) && IsMucSearchCombo)
            {
                return;
            }
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                e.Handled = true;
            }
            if (e.Key == Key.Tab)
            {
                if (ComboDialogDataGrid.SelectedItem != null)
                {
                    isDuringTabOrReturn = true;
                    comboDialogTextBox.Text = GetSelectedItemAsTextBoxString(); // to set internal "original" value
                    isDuringTabOrReturn = false;
                }

                // workaround: tab navigation element must be textbox and not combo itself
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    e.Handled = true;
                }
            }
        }

        public void SetFocusToTextBox(bool focus)
        {
            Keyboard.Focus(comboDialogTextBox);
        }

        /// <summary>
        /// Shows the beginning of a long item text, such as "Code - Name", after focus leaves.
        /// </summary>
        public void DBFieldComboDialog_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            comboDialogTextBox.ScrollToHome();
        }
        /// <summary>
        /// Needs SetUp to have found the grid; before that, ComboDialogDataGrid is null.
        /// </summary>
        public void AdjustLastColumnWidthFillUp()
        {
            ComboDialogDataGrid.SetAutoAdjustLastColumnWidthFillUpDataGrid();
        }


    }
}
