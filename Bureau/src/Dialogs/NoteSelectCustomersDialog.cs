/*
 * Shows a dialog in which each mail read from an XML stream becomes a grid row, and every row must
 * be linked to a customer before the dialog closes with OK. The constructor reads the stream into
 * row entries and collects the distinct sender addresses. It then asks the server once for
 * customers linked to those addresses and pre-fills a row's customer when exactly one customer
 * matches. The grid shows four read-only text columns plus a customer column from a XAML template,
 * whose combo boxes load the customer list once and share it. Enter moves to the next field,
 * Escape cancels, and OK refuses to close while any row has no customer; callers read the result
 * through GetList.
 */
namespace Bureau.Dialogs
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Threading;
    using System.Xml;
    using System.IO;
    using System.Windows.Input;

    using BureauServer;
    using BureauServer.BusinessObjects;
    using BureauServer.DAL;
    using Bureau.BureauUtil;

    using Util;
    using Util.DataClasses;
    using Util.DataTypeExtension;
    using Util.Diagnostics;

    using WPFUtil;
    using WPFUtil.DataGrid;
    using WPFUtil.DBFieldSupport;
    using WPFUtil.Enums;
    using WPFUtil.Message;
    using WPFUtil.VirtualKeyboard;



    #endregion using directives

    /// <summary>
    /// Interaction logic for NoteSelectCustomersDialog.xaml
    /// </summary>
    public partial class NoteSelectCustomersDialog : WPFUtil.Dialog.Dialog
    {
        /// <summary>
        /// Rows shown in the grid, built once by ReadListFromFile in the constructor; the grid
        /// binds to this same list, so customer choices made in the grid land in these entries.
        /// </summary>
        List<NoteSelectCustomersEntry> NoteSelectCustomersList;
        /// <summary>
        /// Customer choices shared by every customer combo box in the grid; filled on the first
        /// combo Loaded event and reused afterwards, so the server is asked only once per dialog.
        /// </summary>
        private List<CustComboBoxEntry> comboBoxCustomers;

        /// <summary>
        /// Stream holding the XML mail data; ReadListFromFile reads it from its current position
        /// and it must be set before that call.
        /// </summary>
        private FileStream Fs { get; set; }

        /// <summary>
        /// Used as a set of sender addresses, with empty values; StringDictionary compares keys
        /// case-insensitively, so addresses differing only in letter case are kept once.
        /// </summary>
        StringDictionary UsedEmailsCollection = new StringDictionary();

        /// <summary>
        /// Validation messages read by HasError, HasWarning and GetErrorTexts; cleared by
        /// ResetValidation before the dialog closes with OK.
        /// </summary>
        private List<ErrorDescription> errorDescriptions = new List<ErrorDescription>();

        /// <summary>
        /// One grid row per mail; CustomerId stays null until a unique sender match or a user
        /// choice sets it, and OK_Click refuses to close while any row still has null.
        /// </summary>
        public class NoteSelectCustomersEntry
        {
            public DateTime Date { get; set; }
            public string Sender { get; set; }
            public string Receiver { get; set; }
            public string Subject { get; set; }
            public string Text { get; set; }
            private Guid? _guid = null;
            public Guid? CustomerId
            {
                get { return _guid; }
                set { _guid = value; }
            }
            public string FileName { get; set; }
            public string SenderEmailAddress { get; set; }
            public string DisplayDate
            {
                get
                {
                    // Adding 30 seconds before formatting makes the minute-only time round to the
                    // nearest minute instead of truncating, e.g. 10:14:45 becomes 10:15:15 and
                    // shows as 10:15.
                    DateTime d = Date.AddSeconds(30);
                    return string.Format("{0} {1}", d.ToShortDateString(), d.ToShortTimeString());
                }
            }
        };

        public class MailInfo
        {
            public string Subject;
            public string Body;
            public DateTime Date;
            public string SenderName;
            public string SenderEmailAddress;
            public string Receiver;
            public string FileName;
        }

        private class CustComboBoxEntry : ComboBoxEntry
        {
            public string CustomerNo { get; set; }
            public string DisplayName { get; set; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so after OK the caller sees each row's chosen
        /// CustomerId.
        /// </summary>
        public List<NoteSelectCustomersEntry> GetList() { return NoteSelectCustomersList; }

        public NoteSelectCustomersDialog(System.IO.FileStream fs)
        {
            try
            {
                Fs = fs;
                // The list is read before InitializeComponent and DataContext is set first, so
                // bindings created while the XAML loads already see the data.
                NoteSelectCustomersList = ReadListFromFile();
                DataContext = this;

                InitializeComponent();

                // When App.IsRunning is false, only the list and XAML are set up; the header,
                // columns, item source and event handlers below are skipped.
                if (!App.IsRunning)
                {
                    return;
                }

                // The count appears as a Swedish number word for 1 to 12 and as digits otherwise,
                // so an empty or failed read shows "0".
                headerText.Text =
                    string.Format(
                        "{0} mejl har markerats för kopiering till Galbemex Byråstöd.\nKontrollera och välj vilken kund som respektive mejl avser.",
                        GetNumberAsString(NoteSelectCustomersList.Count));


                // Four read-only text columns bound to NoteSelectCustomersEntry properties; Date
                // uses DisplayDate so it shows rounded to the minute.
                List<ListFieldEntry> entries = new List<ListFieldEntry> 
                {
                    new ListFieldEntry { Hdr = "Datum", Fld = "DisplayDate", Width = new DataGridLength(115), ReadOnly = true},
                    new ListFieldEntry { Hdr = "Avsändare", Fld = "Sender", Width = new DataGridLength(120), ReadOnly = true},
                    new ListFieldEntry { Hdr = "Mottagare", Fld = "Receiver", Width = new DataGridLength(120), ReadOnly = true},
                    new ListFieldEntry { Hdr = "Ämne", Fld = "Subject", Width = new DataGridLength(180), ReadOnly = true },
                };

                WPFUtil.DataGrid.Columns.Add(dataGrid, entries);

                DataGridTemplateColumn col = new DataGridTemplateColumn();
                // DisplayIndex equals the number of text columns (4), which places the editable
                // customer column last; NoteSelectCustomersDialog_Loaded relies on this when it
                // focuses Columns.Count - 1.
                col.DisplayIndex = entries.Count;
                col.Header = "Kund *";
                col.Width = new DataGridLength(40);
                // The cell template comes from the XAML resources of surroundingGrid; it holds the
                // combo box whose Loaded handler is customerColumnComboBox_Loaded.
                DataTemplate dt = surroundingGrid.FindResource("selectCustomerDataEditTemplate") as DataTemplate;
                col.CellTemplate = dt;
                col.IsReadOnly = false;
                dataGrid.Columns.Add(col);

                dataGrid.CanUserAddRows = false;
                dataGrid.CanUserDeleteRows = false;
                dataGrid.SelectionMode = DataGridSelectionMode.Single;
                dataGrid.CanUserSortColumns = true;
                dataGrid.CanUserReorderColumns = false;
                dataGrid.ItemsSource = NoteSelectCustomersList;
                dataGrid.CurrentCellChanged += new EventHandler<EventArgs>(dataGrid_CurrentCellChanged);
                dataGrid.PreviewKeyDown += new KeyEventHandler(dataGrid_PreviewKeyDown);
                dataGrid.DataGridCell_Loaded += new RoutedEventHandler(DataGridCell_Loaded);
                dataGrid.DataGridCell_PreviewKeyDown += new KeyEventHandler(DataGridCell_PreviewKeyDown);
                dataGrid.DataGridCell_PreviewMouseLeftButtonDown +=
                    new MouseButtonEventHandler(DataGridCell_PreviewMouseLeftButtonDown);
                // The fixed 18-pixel row height goes with the zero margin and padding set on each
                // cell in DataGridCell_Loaded.
                dataGrid.RowHeight = 18;
                buttonOK.IsEnabled = true;
            }
            catch (Exception e)
            {
                // The exception is reported and then rethrown, so the caller never receives a
                // half-built dialog.
                Debug.ExceptionAlert(e);
                throw e;
            }
        }

        private string GetNumberAsString(int number)
        {
            // Numbers outside 1 to 12, including zero and negative counts, are returned as plain
            // digits.
            if (number <= 0 || number > 12)
            {
                return number.ToString();
            }

            switch (number)
            {
                case 1: return "Ett";
                case 2: return "Två";
                case 3: return "Tre";
                case 4: return "Fyra";
                case 5: return "Fem";
                case 6: return "Sex";
                case 7: return "Sju";
                case 8: return "Åtta";
                case 9: return "Nio";
                case 10: return "Tio";
                case 11: return "Elva";
                case 12: return "Tolv";
                default: return number.ToString();
            }
        }

        public static string GetSender(string senderName, string senderEmailAddress)
        {
            string sender;
            if (senderEmailAddress.Contains('@') && !senderEmailAddress.StrEq(senderName))
            {
                sender = string.Format("{0} - {1}", senderEmailAddress, senderName);
                // A combined text longer than 100 characters is replaced by the address alone, so
                // the address is kept and the name dropped.
                if (sender.Length > 100)
                {
                    sender = senderEmailAddress;
                }
            }
            else
            {
                sender = senderName;
            }
            return sender;
        }

        /// <summary>
        /// Reads every MailCol element into an entry and then fills in default customers from one
        /// server lookup; any exception is reported and an empty list is returned, so the dialog
        /// opens with no rows instead of failing.
        /// </summary>
        private List<NoteSelectCustomersEntry> ReadListFromFile()
        {
            List<NoteSelectCustomersEntry> list = new List<NoteSelectCustomersEntry>();
            try
            {
                XmlReader r = XmlReader.Create(Fs);

                // Walks every node of the stream; only MailCol elements start an entry, and all
                // other nodes are passed over.
                while(r.Read()) //Tegelkod läs kolumnerna
                {
                    // Reset for each node, so a mail without a SenderEmailAddress column gets an
                    // empty address, and GetSender then falls back to the sender name.
                    string SenderEmailAddress = string.Empty;

                    if(!r.Name.IsEmpty() && r.Name.Equals("MailCol"))
                    {
                        NoteSelectCustomersEntry nsce = new NoteSelectCustomersEntry();
                        // Each step reads the current column's content, which moves the reader on,
                        // and then takes the Name attribute of the next column; the columns are
                        // therefore expected in the order tested below, starting with Subject.
                        string s = r.GetAttribute("Name");
                        string o = r.ReadElementContentAsString();
                        if(s.StrEq("Subject")) { nsce.Subject = o; s = r.GetAttribute("Name"); }
                        if(s.StrEq("Body")) { nsce.Text = r.ReadElementContentAsString(); s = r.GetAttribute("Name"); }
                        // The Date column holds a tick count; it is parsed as an unsigned 64-bit
                        // value and cast to Int64 for the DateTime constructor.
                        if(s.StrEq("Date")) { nsce.Date = new DateTime((Int64)Convert.ToUInt64(r.ReadElementContentAsString())); s = r.GetAttribute("Name"); }

                        if(s.StrEq("SenderName")) { nsce.Sender = r.ReadElementContentAsString(); s = r.GetAttribute("Name"); }
                        if(s.StrEq("SenderEmailAddress")) { SenderEmailAddress = r.ReadElementContentAsString(); s = r.GetAttribute("Name"); }
                        if(s.StrEq("Receiver")) { nsce.Receiver = r.ReadElementContentAsString(); s = r.GetAttribute("Name"); }

                        if(s.StrEq("FileName")) { nsce.FileName = r.ReadElementContentAsString(); s = r.GetAttribute("Name"); }

                        // Must run after both SenderName and SenderEmailAddress are read, because
                        // the shown sender combines the two.
                        nsce.Sender = GetSender(nsce.Sender, SenderEmailAddress);

                        string subject = nsce.Subject;
                        string Text = nsce.Text;
                        string senderName = nsce.Sender;
                        string receiver = nsce.Receiver;

                        // Note.AdjustLength takes the four text fields by ref, so they are copied
                        // into locals and the adjusted values are written back to the entry.
                        BureauServer.BusinessObjects.Note.AdjustLength(ref subject, ref Text, ref senderName, ref receiver);

                        nsce.Subject = subject;
                        nsce.Text = Text;
                        nsce.Sender = senderName;
                        nsce.Receiver = receiver;
                        nsce.SenderEmailAddress = SenderEmailAddress;

                        // Collects the address for the single server lookup below; addresses
                        // without '@' are not added.
                        AddSenderToEmailsUsed(nsce.SenderEmailAddress);

                        list.Add(nsce);
                    }
                }

                // When no address with '@' was collected, the string is empty, the server is not
                // called and every CustomerId stays null.
                string searches = GetUsedEmailsCollectionAsSQLInString();
                if(!searches.IsEmpty())
                {
                    List<CustomerEmailItem> customerEmails = App.BureauServerAPI.Customers.GetCustomerIDFromPersonEmail(searches);

                    foreach(NoteSelectCustomersEntry nsce in list)
                    {
                        // Each row is matched against the same result list, so rows from one
                        // sender all get the same default customer.
                        nsce.CustomerId = GetDefaultCustomerID(nsce.SenderEmailAddress, customerEmails);
                    }
                }
            }
            catch ( Exception ex )
            {
                Debug.ExceptionAlert(ex);
                return new List<NoteSelectCustomersEntry>();
            }
            return list;
        }

        private Guid? GetDefaultCustomerID(string SenderEmailAddress, List<CustomerEmailItem> customerEmails)
        {
            int i = 0;
            Guid? guid = null;
            foreach(CustomerEmailItem cei in customerEmails)
            {
                if(SenderEmailAddress.StrEq(cei.Email)) { i++; guid = cei.CustomerId; }
                // Stops at the second match, because an address linked to several customers gives
                // no usable default.
                if(i > 1)
                {
                    return null;
                }
            }
            return guid;
        }

        private string GetUsedEmailsCollectionAsSQLInString()
        {
            StringBuilder sb = new StringBuilder();
            if(UsedEmailsCollection.Count == 0)
            {
               return string.Empty;
            }

            int i = 0;
            foreach(string str in UsedEmailsCollection.Keys)
            {
                // Doubles each single quote so an apostrophe in an address stays inside its quoted
                // SQL literal.
                string escaped = str.Replace("'", "''");
                if(i == 0)
                {
                    // The first item opens the parenthesis and each later item is prefixed with a
                    // comma, so no trailing comma has to be removed.
                    sb.Append(string.Format("('{0}'", escaped));
                }
                else
                {
                    sb.Append(string.Format(", '{0}'", escaped));
                }
                i++;
            }
            sb.Append(")");

            return sb.ToString();
        }

        private void AddSenderToEmailsUsed(string senderEmailAddress)
        {
            // Only strings containing '@' count as addresses; names or empty strings are not
            // looked up.
            if(!senderEmailAddress.Contains('@')) return;

            // The ContainsKey check keeps duplicates out, and any exception from Add is swallowed,
            // so a bad address never stops reading the file.
            if(!UsedEmailsCollection.ContainsKey(senderEmailAddress))
            {
                try
                {
                    UsedEmailsCollection.Add(senderEmailAddress, string.Empty);
                }
                catch(Exception)
                { }
            }
        }

        private Guid? DefaultCustomerFromSender(string senderEmailAddress)
        {
            if(!senderEmailAddress.Contains('@')) return null;
            return null;
        }

        /// <summary>
        /// Runs once the dialog is shown: it lets the last column fill the grid width and then puts
        /// focus on the customer cell of the first row.
        /// </summary>
        private void NoteSelectCustomersDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if(!App.IsRunning)
            {
                return;
            }

            dataGrid.SetAutoAdjustLastColumnWidthFillUpDataGrid();
            ExtDataGrid.SetFocusToDataGridCell(dataGrid, 0, dataGrid.Columns.Count - 1);
            HandleActivateCell();
        }

        /// <summary>
        /// Handles what cell should be activate when the dialog opens.
        /// </summary>
        private void HandleActivateCell()
        {
            // Queued at Background priority so the focus move runs after pending layout and the
            // focus set just before it, then moves focus one element forward from the grid.
            Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate
            {
                dataGrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return null;
            }), DispatcherPriority.Background, new object[] { null });
        }

        /// <summary>
        /// Fires for each customer cell's combo box as it loads; the ItemsSource check makes sure a
        /// combo already filled is not set up again when Loaded fires another time.
        /// </summary>
        private void customerColumnComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            if(sender is ComboBox && (sender as ComboBox).ItemsSource == null)
            {
                // The customer list is loaded from the server only for the first combo; later
                // combos reuse the cached list.
                if(comboBoxCustomers == null)
                {
                    ListOfCustomers customers = App.BureauServerAPI.Customers.GetCustomerIdNoAndDisplayNameList();
                    comboBoxCustomers = customers.Select(c => new CustComboBoxEntry
                                                                  {
                                                                      Id = c.CustomerId,
                                                                      Text = c.CustomerNo + " " + c.DisplayName,
                                                                      CustomerNo = c.CustomerNo,
                                                                      DisplayName = c.DisplayName
                                                                  }).ToList();
                    // Index 0 is a placeholder with a null Id, so choosing it leaves the row
                    // without a customer.
                    comboBoxCustomers.Insert(0,
                                             new CustComboBoxEntry
                                                 {
                                                     Id = null,
                                                     Text = "<Välj kund>",
                                                     CustomerNo = "<Välj kund>",
                                                     DisplayName = string.Empty
                                                 });
                }
                // DBFieldComboDialog gets the multi-column drop-down set up through InitCombo,
                // SetUp and ColumnUtil, while a plain ComboBox just gets its own copy of the list
                // as ItemsSource.
                if(sender is DBFieldComboDialog)
                {
                    DBFieldComboDialog combo = sender as DBFieldComboDialog;
                    // A combo without a name is given "CDInGrid" before its column helper is set
                    // up.
                    if(combo.Name.Equals(string.Empty)) combo.Name = "CDInGrid";

                    combo.SetDisplyLimitation();

                    // Shows "Text" in the box and uses "Id" as the value; the three list entries
                    // give the drop-down columns and their headers.
                    combo.InitCombo(comboBoxCustomers,
                                   "Text",
                                   "Id",
                                   new List<ListFieldEntry>
                                           {
                                               new ListFieldEntry
                                               {
                                                   Hdr = "Kundnr",
                                                   Fld = "CustomerNo"
                                               },
                                               new ListFieldEntry
                                               {
                                                   Hdr = "Namn",
                                                   Fld = "DisplayName"
                                               },
                                               new ListFieldEntry
                                               {
                                                   Hdr = "Organisationsnr",
                                                   Fld = "DisplayOrgNo"
                                               }
                                           });
                    combo.SetUp();

                    combo.ColumnUtil.InitHelper(new global::Bureau.BureauUtil.DataGridColumnUtilHelper());
                    combo.ColumnUtil.Init(combo, "CCD", null);
                }
                else
                {
                    (sender as ComboBox).ItemsSource = comboBoxCustomers.ToList();
                }
            }
        }

        private void customerColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) { }
        private void customerColumnComboBox_SourceUpdated(object sender, DataTransferEventArgs e) { }

        private void dataGrid_CurrentCellChanged(object sender, EventArgs e) { }
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) { }
        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) { }

        /// <summary>
        /// Preview handler on the whole grid, so it sees Escape and Enter before the focused editor
        /// does.
        /// </summary>
        private void dataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels the dialog from anywhere in the grid.
            if(e.Key == Key.Escape)
            {
                this.Cancel_Click(sender, new RoutedEventArgs());
                return;
            }

            // Enter acts like Tab so the user moves field by field, except when an open drop-down
            // list has to be closed first.
            if(e.Key == Key.Return)
            {
                //om en DBComboDialog är aktiv och dropdown öppen så ska inte Enter göra nåt här.
                object focusedElement = Keyboard.FocusedElement;
                // The focused TextBox belongs to a DBFieldComboDialog when that combo is its
                // TemplatedParent; if its drop-down is open, Enter only closes it and the key is
                // consumed.
                if(focusedElement is TextBox &&
                    (focusedElement as TextBox).TemplatedParent is DBFieldComboDialog &&
                    ((focusedElement as TextBox).TemplatedParent as DBFieldComboDialog).IsDropDownOpen)
                {
                    ((focusedElement as TextBox).TemplatedParent as DBFieldComboDialog).IsDropDownOpen = false;
                    e.Handled = true;
                    return;
                }
                // Sends Tab to the focused element, as Shift+Tab when either Shift key is held, so
                // Enter and Shift+Enter move forward and back.
                VirtualKeyboard.SendKey(Keyboard.FocusedElement,
                                        Key.Tab,
                                        ModifierKeys.None,
                                        Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each cell gets a focus-change handler, loses its tab stop so Tab reaches the editor
        /// inside the cell, and has margin and padding removed to fit the 18-pixel rows.
        /// </summary>
        private void DataGridCell_Loaded(object sender, RoutedEventArgs e)
        {
            if(sender is DataGridCell)
            {
                (sender as DataGridCell).IsKeyboardFocusedChanged += dgc_IsKeyboardFocusedChanged;
                (sender as DataGridCell).IsTabStop = false;
                (sender as DataGridCell).Margin = new Thickness(0);
                (sender as DataGridCell).Padding = new Thickness(0);
            }
        }

        private void dgc_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        { ; }

        /// <summary>
        /// Enter in a cell moves focus to the next element and is marked handled.
        /// </summary>
        private void DataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                (sender as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selects the row under the mouse before the click reaches the cell's control, so clicking
        /// straight into a combo box also selects that row.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // GetMouseRowItem can return null, e.g. for a click outside any row, and then the
            // selection is left unchanged.
            object o = WPFUtil.DataGrid.DataGridExtension.GetMouseRowItem(dataGrid);
            if (o != null && dataGrid.SelectedItem != o)
            {
                dataGrid.SelectedItem = o;
            }
        }

        /// <summary>
        /// Closes with OK only when every row has a customer; otherwise an error message is shown
        /// and the dialog stays open.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Any row whose CustomerId is null, including rows left on the placeholder entry,
            // blocks closing.
            if (NoteSelectCustomersList.Where(n => n.CustomerId == null).ToArray().Count() > 0)
            {
                Message.Error("Det fanns e-post som inte kopplats till någon kund.");
                return;
            }

            // Validation messages are cleared before closing, so the dialog framework sees no
            // errors or warnings on OK.
            ResetValidation();
            CloseDialog(WPFUtil.Enums.DialogResult.OK);
        }

        #region IDialog

        /// <summary>
        /// Callback - called by the dialog manager before CloseDialog() is applied.
        /// Returns false if we should stay open.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            // Adds no check of its own, so the base class alone decides whether the dialog may
            // close.
            if (!base.PLQueryChange(sender, e)) return false;

            return true;
        }

        public override void PLChange(object sender, RoutedEventArgs e)
        {
            // Any reported property change re-enables OK before the base handling runs.
            buttonOK.IsEnabled = true;
            base.PLChange(sender, e);
        }

        /// <summary>
        /// Callback - some GUI property values has changed
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        { }

        #endregion IDialog

        #region IMessageDialogBox

        /// <summary>
        /// Exposes the field itself, so items added here or through AddErrorDescription and
        /// AddWarningDescription go into one shared list.
        /// </summary>
        public List<ErrorDescription> ErrorDescriptions
        {
            get { return errorDescriptions; }
        }

        /// <summary />
        public void ResetValidation()
        {
            ErrorDescriptions.Clear();
        }

        /// <summary />
        public bool HasError
        {
            get
            {
                // Only descriptions with Error severity count here.
                foreach (ErrorDescription e in ErrorDescriptions)
                {
                    if (e.Severity == ErrorDescription.ErrorSeverity.Error)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary />
        public bool HasWarning
        {
            get
            {
                // True for any description, errors included, so HasWarning is true whenever
                // HasError is.
                return ErrorDescriptions.Count > 0;
            }
        }

        /// <summary />
        public void AddErrorDescription(string sourcePropertyName, string text)
        {
            ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Error, text));
        }

        /// <summary />
        public void AddWarningDescription(string sourcePropertyName, string text)
        {
            ErrorDescriptions.Add(new ErrorDescription(sourcePropertyName, ErrorDescription.ErrorSeverity.Warning, text));
        }

        /// <summary />
        public string GetErrorTexts()
        {
            return GetErrorTexts(false);
        }

        /// <summary>
        /// Joins the description texts one per line; with numbering, two entries "a" and "b" give
        /// "1 - a", a blank line, then "2 - b".
        /// </summary>
        public override string GetErrorTexts(bool addLineNumbers)
        {
            int nr = 0;
            StringBuilder sb = new StringBuilder();
            foreach (ErrorDescription e in ErrorDescriptions)
            {
                if (addLineNumbers)
                {
                    nr++;
                    // The blank line goes before every numbered entry except the first, so
                    // numbered texts are separated without an extra leading line.
                    if (nr > 1) sb.AppendLine();
                    sb.AppendLine(nr.ToString() + " - " + e.Text);
                }
                else
                {
                    sb.AppendLine(e.Text);
                }
            }
            return sb.ToString();
        }

        #endregion IMessageDialogBox
    }
}
