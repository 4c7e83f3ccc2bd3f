/*
 * Shows a modal dialog that creates or edits a note. A note is either a plain note linked to a
 * customer, a mission and a reminder, or a correspondence note with a type, date, time, sender,
 * receiver and an attached file. The static HandleNewNote entry points take a write lock, build a
 * new Note and show the dialog. The constructor fills the combo boxes, and the Loaded handler
 * pushes the note's values into the controls. Each edit then passes through PLQueryChange, which
 * checks the session, applies the reminder-date rule and takes a per-note lock, and then through
 * PLChange and PLRecalc, which keep check boxes, date pickers and attachment state in step.
 * SaveNote copies control values back into the note, validates it, moves the attached file and
 * inserts or updates the note through the server API; closing the dialog releases the lock in
 * multi-user mode.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Text;
using System.IO;
using Bureau.BureauUtil;
using WPFUtil.Dialog;
using WPFUtil.Message;
using WPFUtil.Cursor;
using WPFUtil.DBFieldSupport;
using WPFUtil.Enums;
using WPFUtil.DataGrid;
using WPFUtil.DataGridColumnUtil;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.Object;
using Util.DataClasses;
using BureauServer.BusinessObjects;
using Alsavan.ManagedDBLock;
using Bureau.KlientDLL;
using CustomerMissionInfo = BureauServer.BusinessObjects.CustomerMissionSelections.CustomerMissionInfo;
using RoleInfo = BureauServer.BusinessObjects.CustomerMissionSelections.RoleInfo;
using DateTimeExtension = Util.DataTypeExtension.DateTimeExtension;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for NoteDialog.xaml
    /// </summary>
    public partial class NoteDialog : Dialog
    {
        private const string SenderReceiverSeparator = "\u00A0-\u00A0";

        /// <summary>
        /// Used only after a successful insert or update, to raise the data-affected event for the
        /// saved note id.
        /// </summary>
        PLNote plNote;
        /// <summary>
        /// The working note. Controls bind to it through DBFieldDataContext, SaveNote writes it to
        /// the server, and HandleNewNote reads its NoteId after OK.
        /// </summary>
        Note _note;
        /// <summary>
        /// Blank entry added to the customer combo so the user can choose no customer. It carries
        /// the empty Guid, which SaveNote turns back into a null CustomerId.
        /// </summary>
        Customer _emptyCustomer = new Customer();
        /// <summary>
        /// Blank entry for the mission combo, handled the same way as the empty customer: its empty
        /// Guid is stored as a null MissionId.
        /// </summary>
        Mission _emptyMission = new Mission();
        /// <summary>
        /// Write lock for an existing note. HandleLock takes it on the first change, and the
        /// Closing handler releases it in multi-user mode.
        /// </summary>
        DBLock? dbLock;

        /// <summary>
        /// Re-entrancy guard for PLRecalc. PLRecalc sets check boxes and date pickers itself, and
        /// those changes would otherwise start nested recalculations.
        /// </summary>
        bool stopRec;


        /// <summary>
        /// True only while PLRecalc clears the remind date after the due date was removed. It stops
        /// PLQueryChange from showing its "no due date yet" error for that change made by code.
        /// </summary>
        bool isDuringRemindDateReset;

        /// <summary>
        /// Passes nulls for both arguments. The main constructor returns right after
        /// InitializeComponent when the application isn't running, before it uses either argument.
        /// </summary>
        public NoteDialog() :
            this(null, null, false)
        {

        }

        /// <summary>
        /// Opens the dialog for a new plain note with no preset customer, assignee or
        /// correspondence mode; the result is discarded.
        /// </summary>
        internal static void HandleNewNote()
        {
            HandleNewNote(false, null, null, false, out _);
        }
        /// <summary>
        /// Same as HandleNewNote, except that the new note is assigned to the current program user.
        /// </summary>
        internal static void HandleNewNoteFromToDoList()
        {
            HandleNewNote(true, null, null, false, out _);
        }
        /// <summary>
        /// Opens a new note preset to the given customer, optionally in correspondence mode.
        /// Returns the dialog result, and newNoteId is set only when the user saved.
        /// </summary>
        internal static DialogResult HandleNewNoteFromCustomerNotes(Guid defaultCustomerId, Customer customer, bool isCorrNote, out Guid? newNoteId)
        {
            return HandleNewNote(false, defaultCustomerId, customer, isCorrNote, out newNoteId);
        }

        /// <summary>
        /// Returns Cancel without showing anything when the subscription is limited or the write
        /// lock can't be obtained. Otherwise it shows the dialog modally over the main window and
        /// returns its result. newNoteId stays null unless the result is OK.
        /// </summary>
        private static DialogResult HandleNewNote(bool isFromToDoList, Guid? defaultCustomerId, Customer? customer, bool isCorrNote, out Guid? newNoteId)
        {
            newNoteId = null;
            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
            {
                return DialogResult.Cancel;
            }

            DBLock dbLock = new DBLock(LockType.Write);

            // The note has no id yet, so a freshly generated Guid serves as the lock key. A false
            // return from AddWait ends the call with Cancel.
            if (!dbLock.AddWait(Guid.NewGuid(), "Registret"))
            {
                return DialogResult.Cancel;
            }

            DialogResult result;
            try
            {
                Note note = App.BureauServerAPI.Notes.GetNew();
                note.ProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId;
                if (isFromToDoList)
                    note.AssignedToProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId;

                // The customer object is attached only together with a customer id. A customer
                // passed without defaultCustomerId is ignored.
                if (defaultCustomerId != null)
                {
                    note.CustomerId = defaultCustomerId;
                    if (customer != null)
                    {
                        note.Customer = customer;
                    }
                }

                // PLNote is told whether the current Muc is a NoteMuc. The dialog's _note field
                // still holds the saved note after ShowDialog returns, which is how the new id is
                // read.
                NoteDialog noteDialog = new NoteDialog(new PLNote(App.CurrentMuc is NoteMuc), note, isCorrNote);
                result = noteDialog.ShowDialog((ContentControl)Application.Current.MainWindow);
                if (result == DialogResult.OK)
                {
                    newNoteId = noteDialog._note.NoteId;
                }
            }
            finally
            {
                // Runs even if building or showing the dialog throws, so the lock taken above is
                // always released.
                dbLock.Release();
            }

            return result;
        }

        private string? AttachedFilePath { get; set; }
        private bool IsCorrNote { get; set; }
        private string? LastValidAttachedFileName { get; set; }
        private bool ChangedAttachedFile { get; set; }

        /// <summary>
        /// plNote and note may be passed as null only when the early return below is taken; after
        /// that point both are dereferenced.
        /// </summary>
        public NoteDialog(PLNote? plNote, Note note, bool isCorrNote)
        {
            using (new WaitCursor())
            {
                try
                {
                    InitializeComponent();
                    // When the application isn't running or help ids are being generated, the
                    // constructor stops here. Every field, combo and handler below is then left
                    // unset.
                    if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                        return;
                }
                catch (Exception exc)
                {
                    Debug.ExceptionAlert(exc);
                    throw exc;
                }
                try
                {
                    this.dbLock = new DBLock(LockType.Write);
                    this.plNote = plNote!;
                    // A new note is used as is and marked modified. An existing note's values are
                    // copied by reflection into a fresh Note, and its customer is reloaded with
                    // children, because SendersReceivers reads the customer's MissionSelections.
                    if (note!.IsNew)
                    {
                        this._note = note;
                        this.IsModified = true;
                    }
                    else
                    {
                        this._note = new Note();
                        Util.Object.ObjectHelper.AssignViaReflection(_note, note);
                        if (note.Customer != null)
                            this._note.Customer = App.BureauServerAPI.Customers.GetWithChildren(note.Customer.CustomerId);
                    }

                    IsCorrNote = isCorrNote;
                    // Correspondence mode is fixed here for the dialog's life. A note that isn't
                    // already correspondence starts as SMS.
                    if (IsCorrNote)
                    {
                        this.Title = "Dokumentera korrespondens";
                        if (!this._note.IsCorr)
                        {
                            this._note.Type = Note.TypeEnum.SMS;
                        }

                        this._note.Type = this._note.Type;

                        this.textBoxAttachedFile.Text = this._note.AttachedFile;
                        this.LastValidAttachedFileName = this.textBoxAttachedFile.Text;

                        this.datePickerCorrNoteDate.SelectedDate = this._note.Date;

                        // A new correspondence note starts with the current time; an existing one
                        // shows its stored time part.
                        if (this._note.IsNew)
                        {
                            this.CorrNoteTime.Text = Note.GetTime(DateTime.Now, true);
                        }
                        else
                        {
                            this.CorrNoteTime.Text = this._note.DateTimePart;
                        }

                        // Validates the time text when focus leaves it; see
                        // HandlePreviewLostKeyboardFocusEvent.
                        this.CorrNoteTime.PreviewLostKeyboardFocus += HandlePreviewLostKeyboardFocusEvent;
                    }


                    // Binds the DB fields to the working note. The due-date picker gets its own
                    // DataContext.
                    this.DBFieldDataContext = this._note;

                    this.datePickerDueDate.DataContext = this._note;


                    // Both lists start empty; UpdateComboboxSenderReceiver fills them at the end
                    // of the constructor and again whenever the type changes.
                    comboBoxSender.InitCombo(new List<SenderReceiverComboBoxEntry>(), "DisplayText", "Id",
                        new List<ListFieldEntry>() { new ListFieldEntry() { Hdr = " ", Fld = "Text1" }, new ListFieldEntry() { Hdr = " ", Fld = "Text2" } });
                    comboBoxReceiver.InitCombo(new List<SenderReceiverComboBoxEntry>(), "DisplayText", "Id",
                        new List<ListFieldEntry>() { new ListFieldEntry() { Hdr = " ", Fld = "Text1" }, new ListFieldEntry() { Hdr = " ", Fld = "Text2" } });

                    this.assignedToProgramUserComboBox.InitCombo(App.BureauServerAPI.ProgramUsers.GetSelBOList(), "DisplayName", "ProgramUserId",
                        new List<ListFieldEntry>() { new ListFieldEntry() { Hdr = "Signatur", Fld = "Signature" }, new ListFieldEntry() { Hdr = "Förnamn", Fld = "FirstName" }, new ListFieldEntry() { Hdr = "Efternamn", Fld = "LastName" } });
                    this.assignedToProgramUserComboBox.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());

                    // The blank customer is appended after the server list, so it appears as an
                    // extra choice with the empty Guid as its id.
                    ListOfCustomers allCustomers = App.BureauServerAPI.Customers.GetSelBOList();
                    this._emptyCustomer.CompanyName = "";
                    this._emptyCustomer.CustomerId = new Guid();
                    allCustomers.Add(this._emptyCustomer);

                    this.comboBoxCustomer.InitCombo(allCustomers, "DisplayName", "CustomerId",
                        new List<ListFieldEntry>() { new ListFieldEntry() { Hdr = "Kundnr", Fld = "CustomerNo" }, new ListFieldEntry() { Hdr = "Namn", Fld = "DisplayName" }, new ListFieldEntry() { Hdr = "Organisationsnr", Fld = "DisplayOrgNo" } });
                    this.comboBoxCustomer.ColumnUtil.InitHelper(new DataGridColumnUtilHelper());

                    List<Mission> missions = App.BureauServerAPI.Missions.GetList();
                    // Drops missions whose name exactly equals either of the two excluded names,
                    // then appends the blank mission entry.
                    missions = missions.FindAll(m => { return !m.Name.Equals("Analys") && !m.Name.Equals("Anläggning"); });
                    this._emptyMission.Name = "";
                    this._emptyMission.MissionId = new Guid();
                    missions.Add(this._emptyMission);
                    this.comboBoxMission.InitCombo(missions, "Name", "MissionId");

                    // Only two status choices exist, and SaveNote maps them to the note's Ready
                    // flag.
                    List<ComboBoxEntryGeneric<Note.StatusEnum, string>> statusTypes = new List<ComboBoxEntryGeneric<Note.StatusEnum, string>>() {
                    new ComboBoxEntryGeneric<Note.StatusEnum, string>(Note.StatusEnum.NotReady, Note.GetStatusName(Note.StatusEnum.NotReady)),
                    new ComboBoxEntryGeneric<Note.StatusEnum, string>(Note.StatusEnum.Ready, Note.GetStatusName(Note.StatusEnum.Ready))};
                    this.comboBoxStatus.InitCombo(statusTypes, "Text", "Id");

                    // Only relevant types are visible as choices.
                    List<ComboBoxEntryGeneric<Note.TypeEnum, string>> noteTypes = new List<ComboBoxEntryGeneric<Note.TypeEnum, string>>() {
                        new ComboBoxEntryGeneric<Note.TypeEnum, string>(Note.TypeEnum.SMS, Note.GetTypeName(Note.TypeEnum.SMS)),
                        new ComboBoxEntryGeneric<Note.TypeEnum, string>(Note.TypeEnum.Mail, Note.GetTypeName(Note.TypeEnum.Mail)),
                        new ComboBoxEntryGeneric<Note.TypeEnum, string>(Note.TypeEnum.OtherCorr, Note.GetTypeName(Note.TypeEnum.OtherCorr))
                };
                    this.comboBoxType.InitCombo(noteTypes, "Text", "Id");
                    // The type must be selected before UpdateComboboxSenderReceiver runs, because
                    // that method reads the type back through GetTypeFromCombo.
                    this.comboBoxType.SelectedValue = this._note.Type;

                    UpdateComboboxSenderReceiver();

                    // Hooked last, so the lock is released on close only for a dialog whose
                    // construction got this far.
                    this.Closing += NoteDialog_Closing;
                }
                catch (Exception exc)
                {
                    Debug.ExceptionAlert(exc);
                    throw exc;
                }
            }
        }

        /// <summary>
        /// Checks the correspondence time when focus leaves the time box. Empty or blank text is
        /// accepted without a check. Text that ValidTime rejects opens an OK/Cancel query. Cancel
        /// throws AbortUserActionException, which per its message keeps the user in the box; OK
        /// clears the time instead.
        /// </summary>
        private void HandlePreviewLostKeyboardFocusEvent(object sender, KeyboardFocusChangedEventArgs e)
        {
            string timeString = this.CorrNoteTime.Text;
            timeString = timeString.Trim();
            if (timeString.IsEmpty())
                return;

            string? recvDateTimeErrMsg = null;
            string msgInfoCont = "\r\n\r\nFortsätta ändå?";

            if (!this._note.ValidTime(timeString))
            {
                recvDateTimeErrMsg = string.Format("Felaktigt tid angiven '{0}'.\n\nAnge tid i formatet HH:MM.", timeString);
            }

            if (recvDateTimeErrMsg == null)
                return;

            if (WPFUtil.Message.Message.Query(recvDateTimeErrMsg + msgInfoCont, MessageBoxButton.OKCancel, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
            {
                throw new WPFUtil.AbortUserActionException("NoteDialog.HandlePreviewLostKeyboardFocusEvent says error and 'stay in textbox'.");
            }
            else
            {
                this.CorrNoteTime.Text = string.Empty;
            }
        }

        /// <summary>
        /// Rebuilds the sender and receiver choices for the current type and selects the note's
        /// stored values. For plain notes both lists stay empty, and the stored texts are only
        /// written into the combo text.
        /// </summary>
        private void UpdateComboboxSenderReceiver()
        {
            List<SenderReceiverComboBoxEntry> senders = new List<SenderReceiverComboBoxEntry>();
            List<SenderReceiverComboBoxEntry> receivers = new List<SenderReceiverComboBoxEntry>();

            string senderText = this._note.Sender;
            if (senderText.EndsWith(SenderReceiverSeparator))
            {
                senderText = senderText.Substring(0, senderText.Length - SenderReceiverSeparator.Length);
            }
            string receiverText = this._note.Receiver;
            if (receiverText.EndsWith(SenderReceiverSeparator))
            {
                receiverText = receiverText.Substring(0, receiverText.Length - SenderReceiverSeparator.Length);
            }

            if (IsCorrNote)
            {
                // Both lists get the same candidates; the type decides which contact field each
                // entry shows.
                senders = SendersReceivers(GetTypeFromCombo());
                receivers = SendersReceivers(GetTypeFromCombo());

                // Lägg till texten i senders/receivers om den inte redan finns i listan
                if (!senderText.IsEmpty() && !senders.Exists(s => s.DisplayText.StrEq(senderText)))
                    SplitAndAddSenderReceiver(senders, senderText);
                // A stored receiver that isn't among the candidates is added the same way as the
                // sender above, so the combo can still select it.
                if (!receiverText.IsEmpty() && !receivers.Exists(s => s.DisplayText.StrEq(receiverText)))
                    SplitAndAddSenderReceiver(receivers, receiverText);

            }
            // The lists are set before selecting, because the indexes found below refer to these
            // lists.
            comboBoxSender.SetItemsSource(senders);
            comboBoxReceiver.SetItemsSource(receivers);

            // For correspondence notes the stored text is always found, since it was added above
            // if missing. The Text fallback applies to plain notes, whose lists are empty.
            if (!senderText.IsEmpty())
            {
                int index = senders.FindIndex(s => s.DisplayText.StrEq(senderText));
                if (index >= 0)
                    this.comboBoxSender.SelectedIndex = index;
                else
                    this.comboBoxSender.Text = senderText;

            }
            if (!receiverText.IsEmpty())
            {
                int index = receivers.FindIndex(s => s.DisplayText.StrEq(receiverText));
                if (index >= 0)
                    this.comboBoxReceiver.SelectedIndex = index;
                else
                    this.comboBoxReceiver.Text = receiverText;
            }
        }

        private void SplitAndAddSenderReceiver(List<SenderReceiverComboBoxEntry> sendersOrReceivers, string text)
        {
            // Split text at the separator into two parts text1 text2. 
            var textParts = text.Split(new string[] { SenderReceiverSeparator }, StringSplitOptions.None);
            if (textParts.Length != 2)
            {
                sendersOrReceivers.Add(new SenderReceiverComboBoxEntry(text, string.Empty));
            }
            else
            {
                sendersOrReceivers.Add(new SenderReceiverComboBoxEntry(textParts[0], textParts[1]));
            }
        }


        /// <summary>
        /// Collects the contacts linked to the note's customer: the customer itself, its persons,
        /// its responsible program user, and the responsible user and participants of each mission
        /// selection. idsInList removes repeats by id string, so a user who is responsible for
        /// several missions is listed once; its values aren't used. With no customer the list is
        /// empty. Any exception is reported, and whatever was collected so far is still returned.
        /// </summary>
        private List<SenderReceiverComboBoxEntry> SendersReceivers(Note.TypeEnum typeEnum)
        {
            List<SenderReceiverComboBoxEntry> senderReceivers = new List<SenderReceiverComboBoxEntry>();
            Dictionary<string, int> idsInList = new Dictionary<string, int>();
            int dummyVariable;
            try
            {
                if (_note.Customer == null)
                    return senderReceivers;

                // The customer is always the first entry and also takes an id slot, so no person
                // or user with the same id string is added after it.
                idsInList.Add(_note.Customer.CustomerId.ToString(), 0);
                senderReceivers.Add(BuildComboboxEntryCustomer(_note.Customer.CustomerId, typeEnum));


                ListOfCustomerPersons customerPersons = App.BureauServerAPI.CustomerPersons.GetCustomerPersonsFromCustomerId(_note.Customer.CustomerId);

                if (customerPersons != null)
                {
                    foreach (CustomerPerson customerPerson in customerPersons)
                    {
                        if (!idsInList.TryGetValue(customerPerson.CustomerPersonId.ToString(), out dummyVariable))
                        {
                            idsInList.Add(customerPerson.CustomerPersonId.ToString(), 0);
                            senderReceivers.Add(BuildComboboxEntryCustomerPerson(customerPerson, typeEnum));
                        }
                    }
                }

                Guid? guid = _note.Customer.ResponsibleProgramUserId;
                if (guid != null)
                {
                    if (!idsInList.TryGetValue(guid.Value.ToString(), out dummyVariable))
                    {
                        // The key gets an empty string appended, which leaves it equal to the
                        // plain id string used by the other checks.
                        idsInList.Add(guid.Value.ToString() + "", 0);
                        senderReceivers.Add(BuildComboboxEntry(guid.Value, typeEnum));
                    }
                }

                if (_note.Customer.MissionSelections != null && _note.Customer.MissionSelections.MissionInfoList != null)
                {
                    foreach (CustomerMissionInfo cmi in _note.Customer.MissionSelections.MissionInfoList)
                    {
                        if (cmi.Responsible != null)
                        {
                            if (!idsInList.TryGetValue(cmi.Responsible.ProgramUserId.ToString(), out dummyVariable))
                            {
                                idsInList.Add(cmi.Responsible.ProgramUserId.ToString(), 0);
                                senderReceivers.Add(BuildComboboxEntry(cmi.Responsible.ProgramUserId, typeEnum));
                            }
                        }
                        foreach (RoleInfo ri in cmi.Participants)
                        {
                            if (!idsInList.TryGetValue(ri.ProgramUserId.ToString(), out dummyVariable))
                            {
                                idsInList.Add(ri.ProgramUserId.ToString(), 0);
                                senderReceivers.Add(BuildComboboxEntry(ri.ProgramUserId, typeEnum));
                            }
                        }
                    }
                }


            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
            }

            // Builders can return null entries, for example for a deleted program user. They
            // are removed before sorting, since the comparer would throw on them.
            senderReceivers.RemoveAll(s => s == null);
            // Sorts by DisplayText with string.CompareTo, which compares using the current
            // culture.
            senderReceivers.Sort(CompareSendersReceivers);

            return senderReceivers;
        }
        /// <summary>
        /// Orders entries by their displayed text, the same text that Id returns.
        /// </summary>
        public static int CompareSendersReceivers(SenderReceiverComboBoxEntry o1, SenderReceiverComboBoxEntry o2)
        {
            return o1.DisplayText.CompareTo(o2.DisplayText);
        }


        /// <summary>
        /// Builds the entry for a customer person. SMS shows the mobile number with the name as
        /// second part, Mail shows the email with the name, and OtherCorr shows only the name. When
        /// the number or email is empty, the two-argument constructor moves the name into Text1.
        /// Any other type gives an entry with both parts empty. A null person or an exception gives
        /// null.
        /// </summary>
        private SenderReceiverComboBoxEntry? BuildComboboxEntryCustomerPerson(CustomerPerson? cp, Note.TypeEnum typeEnum)
        {
            try
            {
                string displayText = string.Empty;
                string key = string.Empty;
                if (cp == null)
                    return null;

                switch (typeEnum)
                {
                    case Note.TypeEnum.SMS:
                        displayText = cp.PhoneMobile;
                        key = cp.DisplayName;
                        break;
                    case Note.TypeEnum.Mail:
                        displayText = cp.Email;
                        key = cp.DisplayName;
                        break;
                    case Note.TypeEnum.OtherCorr:
                        displayText = cp.DisplayName;
                        break;
                }
                return new SenderReceiverComboBoxEntry(displayText, key);
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
            }
            return null;
        }


        public static string GetSenderReceiverId(string? field1, string? field2)
        {
            if (field1.IsEmpty())
                return field2;
            if (field2.IsEmpty())
                return field1;

            return $"{field1}{SenderReceiverSeparator}{field2}";
        }


        /// <summary>
        /// Same mapping as for customer persons, but it uses the program user's work mobile and
        /// work email, and the signature for OtherCorr. It returns null when the server has no user
        /// with that id.
        /// </summary>
        private SenderReceiverComboBoxEntry? BuildComboboxEntry(Guid programUserId, Note.TypeEnum typeEnum)
        {
            try
            {
                string displayText = string.Empty;
                string key = string.Empty;


                ProgramUser? pu = App.BureauServerAPI.ProgramUsers.Get(programUserId);
                if (pu == null)
                    return null;

                switch (typeEnum)
                {
                    case Note.TypeEnum.SMS:
                        displayText = pu.PhoneMobileWork;
                        key = pu.DisplayName;
                        break;
                    case Note.TypeEnum.Mail:
                        displayText = pu.EmailWork;
                        key = pu.DisplayName;
                        break;
                    case Note.TypeEnum.OtherCorr:
                        displayText = pu.Signature;
                        break;
                }
                return new SenderReceiverComboBoxEntry(displayText, key);
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
            }
            return null;
        }

        /// <summary>
        /// Entry for the note's customer, loaded again by id. It uses the customer's mobile, email
        /// or display name in the same way as the person builder.
        /// </summary>
        private SenderReceiverComboBoxEntry? BuildComboboxEntryCustomer(Guid customerId, Note.TypeEnum typeEnum)
        {
            try
            {
                string displayText = string.Empty;
                string key = string.Empty;


                Customer? cp = App.BureauServerAPI.Customers.Get(customerId);
                if (cp == null)
                    return null;

                switch (typeEnum)
                {
                    case Note.TypeEnum.SMS:
                        displayText = cp.PhoneMobile;
                        key = cp.DisplayName;
                        break;
                    case Note.TypeEnum.Mail:
                        displayText = cp.Email;
                        key = cp.DisplayName;
                        break;
                    case Note.TypeEnum.OtherCorr:
                        displayText = cp.DisplayName;
                        break;
                }
                return new SenderReceiverComboBoxEntry(displayText, key);
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
            }
            return null;
        }

        /// <summary>
        /// Fills the controls from the note once the window has loaded. The order matters: the
        /// selections and date pickers are set first, and the date-change handlers are attached
        /// only afterwards. That way loading values doesn't pass through PLQueryChange or take the
        /// note lock.
        /// </summary>
        private void NoteDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (!App.IsRunning)
            {
                return;
            }

            this.ShowHideRelevantFields();

            // A reminder exists when the note has an assignee, a due date or a remind date; this
            // sets the initial state of the reminder check box.
            bool hasReminder = this._note.AssignedToProgramUserId != null;

            this.assignedToProgramUserComboBox.ColumnUtil.Init(this.assignedToProgramUserComboBox, "PUCD");
            this.comboBoxCustomer.ColumnUtil.Init(this.comboBoxCustomer, "CCD");

            this.comboBoxStatus.SelectedValue = this._note.Ready ? Note.StatusEnum.Ready : Note.StatusEnum.NotReady;
            this.comboBoxCustomer.SelectedValue = this._note.CustomerId;
            this.comboBoxType.SelectedValue = this._note.Type;
            this.assignedToProgramUserComboBox.SelectedValue = this._note.AssignedToProgramUserId;
            if (this._note.DueDate != null)
            {
                this.datePickerDueDate.SelectedDate = this._note.DueDate.Value;
                hasReminder = true;
            }
            if (this._note.RemindDate != null)
            {
                this.datePickerRemindDate.SelectedDate = this._note.RemindDate.Value;
                hasReminder = true;
            }

            this.datePickerDueDate.SelectedDateChanged += datePicker_SelectedDateChanged;
            this.datePickerRemindDate.SelectedDateChanged += datePicker_SelectedDateChanged;


            // The customer check box reflects only whether a customer is selected. PLRecalc later
            // also counts a selected mission.
            this.checkBoxCustomer.IsChecked = this.comboBoxCustomer.SelectedValue != null;
            this.checkBoxCreateReminder.IsChecked = hasReminder;

            this.buttonBrowseAttachedFile.IsEnabled = true;
            // The attachment button opens the stored file for a saved correspondence note that has
            // one, and lets the user choose a file otherwise. The text box is read-only only in
            // the open case; buttonBrowseAttachedFile_Click checks the same conditions.
            if (IsCorrNote && this._note.IsNew)
            {
                this.buttonBrowseAttachedFile.Content = "Välj";
                this.textBoxAttachedFile.IsReadOnly = false;
            }
            else if (IsCorrNote && !this._note.IsNew && !this.textBoxAttachedFile.Text.IsEmpty())
            {
                this.buttonBrowseAttachedFile.Content = "Öppna";
                this.textBoxAttachedFile.IsReadOnly = true;
            }
            else if (IsCorrNote && !this._note.IsNew && this.textBoxAttachedFile.Text.IsEmpty())
            {
                this.buttonBrowseAttachedFile.Content = "Välj";
                this.textBoxAttachedFile.IsReadOnly = false;
            }


            this.PLRecalc(sender, e);
        }

        /// <summary>
        /// Shows the correspondence fields or the plain-note fields, each group hidden when the
        /// other is shown. The attachment row belongs to the correspondence group.
        /// </summary>
        private void ShowHideRelevantFields()
        {
            Visibility notForCorrsVisibility;
            Visibility corrsVisibility;

            if (IsCorrNote)
            {
                notForCorrsVisibility = Visibility.Collapsed;
                corrsVisibility = Visibility.Visible;
            }
            else
            {
                notForCorrsVisibility = Visibility.Visible;
                corrsVisibility = Visibility.Collapsed;
            }

            this.labelType.Visibility = corrsVisibility;
            this.comboBoxType.Visibility = corrsVisibility;
            this.labelCorrNoteDate.Visibility = corrsVisibility;
            this.labelCorrNotetime.Visibility = corrsVisibility;
            this.datePickerCorrNoteDate.Visibility = corrsVisibility;
            this.CorrNoteTime.Visibility = corrsVisibility;
            this.labelSender.Visibility = corrsVisibility;
            this.comboBoxSender.Visibility = corrsVisibility;
            this.labelReceiver.Visibility = corrsVisibility;
            this.comboBoxReceiver.Visibility = corrsVisibility;

            this.checkBoxCustomer.Visibility = notForCorrsVisibility;
            this.labelCustomer.Visibility = notForCorrsVisibility;
            this.comboBoxCustomer.Visibility = notForCorrsVisibility;

            // Mission label and combo move to grid columns 0 and 1 for correspondence notes.
            // Nothing moves them back, which holds because IsCorrNote never changes after
            // construction.
            if (IsCorrNote)
            {
                Grid.SetColumn(this.labelMission, 0);
                Grid.SetColumn(this.comboBoxMission, 1);
            }

            this.checkBoxCreateReminder.Visibility = notForCorrsVisibility;
            this.labelAssignedToProgremUser.Visibility = notForCorrsVisibility;
            this.assignedToProgramUserComboBox.Visibility = notForCorrsVisibility;
            this.labelStatus.Visibility = notForCorrsVisibility;
            this.comboBoxStatus.Visibility = notForCorrsVisibility;
            this.labelDueDate.Visibility = notForCorrsVisibility;
            this.datePickerDueDate.Visibility = notForCorrsVisibility;
            this.labelRemindDate.Visibility = notForCorrsVisibility;
            this.datePickerRemindDate.Visibility = notForCorrsVisibility;

            this.labelAttachedFile.Visibility = corrsVisibility;
            this.gridAttachedFile.Visibility = corrsVisibility;
            this.buttonBrowseAttachedFile.Visibility = corrsVisibility;
        }

        /// <summary>
        /// Skipped during a forced shutdown. Otherwise, in multi-user mode, the note lock is
        /// released whether or not HandleLock ever acquired it.
        /// </summary>
        private void NoteDialog_Closing(object? sender, CancelEventArgs e)
        {
            if (App.IsDuringForcedShutdown)
                return;

            if (App.IsMultiUser)
            {
                this.HandleUnlock();
            }

        }

        /// <summary>
        /// Runs only after the change passes the query gate, which can take the lock or refuse in a
        /// checked-out session. It then copies the picked date into the note and raises change and
        /// recalc, so the reminder logic in PLChange and PLRecalc sees the new value.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
             if (this.pLRecalcableHelper.PLQueryChange_Fix(sender, e))
             {
                 if (sender == this.datePickerDueDate)
                 {
                     this._note.DueDate = this.datePickerDueDate.SelectedDate;
                 }
                 if (sender == this.datePickerRemindDate)
                 {
                     this._note.RemindDate = this.datePickerRemindDate.SelectedDate;
                 }

                 this.pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
                 this.pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
             }
        }

        /// <summary>
        /// Validate records errors and warnings on the note. The error dialog then decides: the
        /// save continues only when ShowErrorDlg returns true.
        /// </summary>
        private bool ValidateCheck()
        {
            if (!this._note.Validate(App.BureauServerAPI))
            {
                if (!ShowErrorDlg("Vid kontroll upptäcktes följande fel eller varningar"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Falls back to OtherCorr when nothing of the enum type is selected. The type combo only
        /// offers SMS, Mail and OtherCorr.
        /// </summary>
        public Note.TypeEnum GetTypeFromCombo()
        {
            if (this.comboBoxType.SelectedValue is Note.TypeEnum)
            {
                return (Note.TypeEnum)this.comboBoxType.SelectedValue;
            }
            return Note.TypeEnum.OtherCorr;
        }

        /// <summary>
        /// The new file is copied before the old one is deleted, so a failed copy leaves the note
        /// with its old file. With no new path the text box keeps its value, which PLRecalc has emptied
        /// for a removal.
        /// </summary>
        private void HandleChangedAttachedFile()
        {
            try
            {
                if (!this.ChangedAttachedFile)
                    return;

                string existingFilePath = string.Empty;
                string newFilePath = string.Empty;
                // The path of the current attachment is resolved from the stored name before
                // anything changes, so it can be deleted after the copy.
                if (!this._note.AttachedFile.IsEmpty())
                {
                    existingFilePath = GetFullAttachFileName(this._note.AttachedFile);
                }

                // The target lies in the customer's attachment location, under the file name of
                // the chosen source. It is passed through FileUtil.GetUniqueFileName before the
                // copy.
                newFilePath = GetFullAttachFileName(Path.GetFileName(this.AttachedFilePath));

                if (!AttachedFilePath!.IsEmpty() && File.Exists(AttachedFilePath))
                {
                    newFilePath = GetUniqueFileName(newFilePath);
                    // The copy overwrites whatever path GetUniqueFileName returned. Afterwards the
                    // text box and AttachedFilePath refer to the copy, not the source.
                    File.Copy(AttachedFilePath, newFilePath, true);
                    this.AttachedFilePath = newFilePath;
                    this.textBoxAttachedFile.Text = Path.GetFileName(newFilePath);
                }

                // Delete the existing attached file
                if (!existingFilePath!.IsEmpty() && File.Exists(existingFilePath))
                {
                    File.Delete(existingFilePath);
                }

                // The stored name ends up as the text box value: the copy's name after a new file,
                // or empty after a removal.
                this._note.AttachedFile = string.Empty;
                this._note.AttachedFile = this.textBoxAttachedFile.Text;
            }
            catch (Exception exc)
            {
                // A failure is reported and swallowed, so SaveNote goes on to save the note with
                // whatever AttachedFile value it holds by then.
                Debug.ExceptionAlert(exc);
            }
        }

        private string GetUniqueFileName(string newFileName)
        {
            return FileUtil.GetUniqueFileName(newFileName);
        }

        /// <summary>
        /// Needs the note's customer to be set, because the attachment location is derived from the
        /// customer number.
        /// </summary>
        private string GetFullAttachFileName(string fileName)
        {
            return App.CurrentSession.DataDirectoryInfo!.GetFullAttachFileName(this._note.Customer!.CustomerNo,fileName); 
        }


        /// <summary>
        /// Copies the correspondence controls into the note; it does nothing for plain notes.
        /// Sender and receiver come from the combo text boxes rather than the selected items, so
        /// free text the user typed is kept. A missing date becomes the default DateTime.
        /// </summary>
        private void TransferCorrValues()
        {
            if (IsCorrNote)
            {
                this._note.Type = GetTypeFromCombo();
                this._note.Sender = comboBoxSender.GetComboDialogTextBox().Text;
                this._note.Receiver = comboBoxReceiver.GetComboDialogTextBox().Text;
                if (this.datePickerCorrNoteDate.SelectedDate != null)
                {
                    this._note.Date = this.datePickerCorrNoteDate.SelectedDate.Value;
                }
                else
                {
                    this._note.Date = new DateTime();
                }
                this._note.DateTimePart = this.CorrNoteTime.Text;

                // Only the print value is set here; the stored AttachedFile changes in
                // HandleChangedAttachedFile during save.
                this._note.Value2PrintAttachedFile = this.textBoxAttachedFile.Text;
            }
        }

        /// <summary>
        /// Saves in a fixed order: check the links, set the type, status and reminder fields,
        /// validate, move the attachment, turn the blank ids into null, then insert or update and
        /// notify plNote. The file is moved only after validation passes, so a rejected note leaves
        /// the files alone. Any exception shows a generic error and returns false, which keeps the
        /// dialog open.
        /// </summary>
        private bool SaveNote()
        {
            Guid guid = new Guid();
            try
            {

                // A note must be linked to a customer, a program user or both. For correspondence
                // notes both check boxes are hidden, and the customer box keeps the value Loaded
                // gave it.
                if (this.checkBoxCustomer.IsChecked != true && this.checkBoxCreateReminder.IsChecked != true)
                {

                    Message.Error("Du måste koppla anteckningen till en kund, medarbetare eller både och.");
                    return false;
                }

                if (this.IsCorrNote)
                {
                    this.TransferCorrValues();
                }
                else
                {
                    this._note.Type = Note.TypeEnum.Note;
                }

                // Correspondence notes hide the status combo, so they usually reach this default
                // and are saved as not ready.
                if (this.comboBoxStatus.SelectedValue == null)
                {
                    this.comboBoxStatus.SelectedValue = Note.StatusEnum.NotReady;
                }

                Note.StatusEnum status = (Note.StatusEnum)this.comboBoxStatus.SelectedValue;

                this._note.Ready = (status == Note.StatusEnum.Ready);


                // An unchecked reminder box clears the assignee and both dates, even if they were
                // filled in earlier.
                if (this.checkBoxCreateReminder.IsChecked == false)
                {
                    this._note.RemindDate = null;
                    this._note.DueDate = null;

                    this._note.AssignedToProgramUserId = null;
                }
                else
                {
                    this._note.DueDate = this.datePickerDueDate.SelectedDate;
                    this._note.RemindDate = this.datePickerRemindDate.SelectedDate;


                    // Refuses a reminder only when all three are missing; any one of assignee, due
                    // date or remind date is enough.
                    if (this._note.AssignedToProgramUserId == null && this._note.RemindDate == null && this._note.DueDate == null)
                    {
                        Message.Error("Det saknas tilldelad medarbetare. Anteckningen kan inte sparas.");
                        return false;
                    }
                }

                //Check data validity
                if (!ValidateCheck())
                {
                    return false;
                }

                // If text attached file has changed, handle that.
                if (this.IsCorrNote)
                {
                    this.HandleChangedAttachedFile();
                }

                // The blank combo entries carry the empty Guid. Any id equal to it is stored as
                // null rather than as a real reference.
                if (this._note.CustomerId.Equals(this._emptyCustomer.CustomerId))
                {
                    this._note.CustomerId = null;
                }
                if (this._note.MissionId.Equals(this._emptyMission.MissionId))
                {
                    this._note.MissionId = null;
                }

                BureauServer.OpStatus os;
                if (this._note.IsNew)
                {
                    // For an insert, the server returns the new id through guid. It is copied to
                    // the note so HandleNewNote can pass it to the caller.
                    os = App.BureauServerAPI.Notes.Insert(this._note, out guid);
                    if (os.IsOK)
                    {
                        this._note.NoteId = guid;
                    }
                    else
                    {
                        Message.Error(os.ToString());
                        return false;
                    }
                    this.plNote.RaiseDataAffectedEvent(this, typeof(Note), this._note.NoteId);
                }
                else
                {
                    os = App.BureauServerAPI.Notes.Update(this._note);

                    if (!os.IsOK)
                    {
                        Message.Error(os.ToString());
                        return false;
                    }
                    this.plNote.RaiseDataAffectedEvent(this, typeof(Note), this._note.NoteId);
                }
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                Message.Error("Oväntat fel, kan ej spara.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the stored attachment from the customer's attachment location with the system's
        /// default handling for the file. A missing file gets its own message. Other errors are
        /// reported by the inner handler, then rethrown to the outer one, which logs them and shows
        /// a generic message; the method then returns false.
        /// </summary>
        private bool OpenAttachedFile(Note note)
        {
            try
            {
                string filePath = App.CurrentSession.DataDirectoryInfo!.GetFullAttachFileName(note.Customer!.CustomerNo, note.AttachedFile); 
                if (filePath.IsEmpty())
                    return false;

                try
                {
                    if (!File.Exists(filePath))
                    {
                        WPFUtil.Message.Message.Error(string.Format("Filen {0} går inte att öppna.", note.AttachedFile));
                        return false;
                    }

                    // Process.Start is given the file path itself, not an executable.
                    System.Diagnostics.Process.Start(filePath);
                }
                catch (Exception exc)
                {
                    Debug.ExceptionAlert(exc);
                    throw exc;
                }
                return true;
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
                Util.Diagnostics.Trace.Write("OpenAttachedFile: " + exc.Message);
                Message.Error("Ett fel uppstod vid försök att öppna den bifogade filen.");
            }
            return false;
        }

        /// <summary>
        /// For a saved correspondence note with a file, the button opens it. Otherwise it lets the
        /// user choose a file, which is refused in a checked-out session. Choosing only records the
        /// source path and sets ChangedAttachedFile; the file is copied in SaveNote, so cancelling
        /// the dialog leaves the files untouched.
        /// </summary>
        private void buttonBrowseAttachedFile_Click(object sender, RoutedEventArgs e)
        {
            if (IsCorrNote && !this._note.IsNew && !this.textBoxAttachedFile.Text.IsEmpty())
            {
                this.OpenAttachedFile(this._note);
                return;
            }
            if (this.IsCorrNote && !App.CurrentSession.ServerDatabase)
            {
                Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
                return;
            }

            WinFormsUtil.CommonDialogs.OpenFileDialog openFileDialog = new WinFormsUtil.CommonDialogs.OpenFileDialog();
            openFileDialog.Filter = "Alla filer|*.*";
            // Starts browsing in the customer's document directory, so the note must have a
            // customer.
            openFileDialog.InitialDirectory = App.CurrentSession.DataDirectoryInfo!.GetCustomerDocumentDirectory(this._note.Customer.CustomerNo);
            WinFormsUtil.CommonDialogs.DialogResult dlgRes = openFileDialog.ShowDialog();
            if (dlgRes == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                // The same query gate as other edits, so the lock is taken before the attachment
                // is marked as changed.
                if (!this.pLRecalcableHelper.PLQueryChange_Fix(this, new RoutedEventArgs()))
                    return;

                this.pLRecalcableHelper.PLChange_Raise_Fix(this, new RoutedEventArgs());
                this.pLRecalcableHelper.PLRecalc_Raise_Fix(this, new RoutedEventArgs());

                this.textBoxAttachedFile.Text = Path.GetFileName(openFileDialog.FileName);
                // The file name becomes the new valid name; PLRecalc restores this value if the
                // user tries to rename it by typing.
                this.LastValidAttachedFileName = this.textBoxAttachedFile.Text;
                this.ChangedAttachedFile = true;
                this.AttachedFilePath = openFileDialog.FileName;

            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with OK only when the save succeeded; on failure it stays open
            // with the user's input.
            if (this.SaveNote())
            {
                this.CloseDialog(DialogResult.OK);
            }
        }

        /// <summary>
        /// Prints the note as shown in the dialog. TransferCorrValues writes the current
        /// correspondence controls into _note before printing. NotePrint keeps the same Note
        /// reference, so it sees those values even though it was created first.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            NotePrint print = new NotePrint(this._note);

            StringBuilder data = new StringBuilder();
            Bureau.KlientDLL.Print.AddCompanyNameAndOrgNoToSettings(ref data);
            string header;
            if (this._note.IsCorr)
            {
                header = "PrintDataHeader=Korrespondens";
            }
            else
            {
                header = "PrintDataHeader=Anteckning";
            }
            if (this._note.IsCorr)
            {
                this.TransferCorrValues();
            }

            // The header is added to the tab-separated settings after the company name and
            // organisation number.
            Bureau.KlientDLL.Print.StrAppendWithSep(data, '\t', header);

            print.DoPrintObject(data.ToString(), Bureau.KlientDLL.Print.OutputDeviceEnum.Printer, true, "Korrespondens");
        }

        /// <summary>
        /// Gate for every edit. It returns false when the base refuses or when the session is
        /// checked out. A remind date entered without a due date is cleared with an error, but the
        /// change still passes. In multi-user mode the first change to an existing, unmodified note
        /// must obtain the note lock; new notes are not locked here.
        /// </summary>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            if (!base.PLQueryChange(sender, e))
            {
                return false;
            }
            if (!App.CurrentSession.ServerDatabase)
            {
                Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
                return false;
            }
            if (sender == this.datePickerRemindDate!)
            {
                // The check is skipped during PLRecalc's own reset of the remind date, which
                // happens exactly when the due date has just become empty.
                if (this.datePickerDueDate.SelectedDate == null && !this.isDuringRemindDateReset)
                {
                    Message.Error("Det går inte att mata in ett datum för påminnelse innan fältet Klar senast fyllts i.");
                    this.datePickerRemindDate.SelectedDate = null;
                }
            }

            // Get write lock on the note.
            // If it fails a message is raised and we return false.
            if (App.IsMultiUser && !this.IsModified && !this._note.IsNew)
            {
                if (!this.HandleLock())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs after an accepted change. It enables the remind picker only when a due date exists.
        /// For example, with no due date selected, typing into a date text box enables it only if
        /// the due date text parses as a date. Any other sender with no due date disables it, and a
        /// set due date always enables it.
        /// </summary>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            base.PLChange(sender, e);

            DateTime dateval = new DateTime();

            if (sender is System.Windows.Controls.Primitives.DatePickerTextBox || this.datePickerDueDate.SelectedDate == null)
            {
                this.datePickerRemindDate.IsEnabled = sender is System.Windows.Controls.Primitives.DatePickerTextBox && datePickerDueDate.Text.TryParseDateTime(out dateval);
            }
            else
            {
                this.datePickerRemindDate.IsEnabled = true;
            }

            // A new correspondence type changes which contact field each entry shows, so both
            // lists are rebuilt.
            if (sender == this.comboBoxType)
            {
                UpdateComboboxSenderReceiver();
            }

            this.btnSave.IsEnabled = true;
        }

        /// <summary>
        /// Keeps dependent controls consistent after a change. The sender decides which rule runs,
        /// and stopRec blocks the nested calls caused by the values set here. The early returns
        /// inside the try still reach the finally block, so the guard is always cleared.
        /// </summary>
        public override void PLRecalc(object sender, EventArgs e)
        {
            if (this.stopRec)
            {
                return;
            }
            try
            {
                this.stopRec = true;

                // The attachment name can only be cleared, never edited. Clearing marks the
                // attachment for removal on save; any other text is replaced by the last valid
                // name after an error.
                if (sender == this.textBoxAttachedFile)
                {
                    if (this.textBoxAttachedFile.Text.IsEmpty())
                    {
                        this.LastValidAttachedFileName = string.Empty;
                        this.AttachedFilePath = string.Empty;
                        this.ChangedAttachedFile = true;
                    }
                    else
                    {
                        Message.Error("Du kan inte byta namn på bifogad fil.\r\nFilnamnet återställs fill det ursprungliga namnet.");
                        this.textBoxAttachedFile.Text = this.LastValidAttachedFileName;
                    }
                }
                else if (sender == this.checkBoxCustomer)
                {
                    // Unchecking with a customer or mission selected asks first. No re-checks the
                    // box; Yes clears both combos. Unchecking with nothing selected skips the
                    // question.
                    if (!this.checkBoxCustomer.IsChecked ?? false)
                    {
                        if (this.comboBoxCustomer.SelectedValue != null || this.comboBoxMission.SelectedValue != null)
                        {
                            if (Message.Query("Kund- och uppdragsfältet kommer att tömmas. Vill du fortsätta?", "Anteckningar", MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.No)
                            {
                                this.checkBoxCustomer.IsChecked = true;
                            }
                            else
                            {
                                this.comboBoxCustomer.SelectedValue = null;
                                this.comboBoxMission.SelectedValue = null;
                            }
                            return;
                        }
                    }
                    // When a customer is selected in the current Muc and the combo is empty, the
                    // note takes that customer's id.
                    if (App.CurrentMuc is CustomerMuc && this.comboBoxCustomer.SelectedValue == null)
                    {
                        // If customer is selected, clicking on CheckBox will insert selected customer.
                        this._note.CustomerId = ((CustomerMuc)App.CurrentMuc).GetSelectedCustomer();
                    }
                }
                else if (sender == this.comboBoxCustomer || sender == this.comboBoxMission)
                { // note, customer or mission changed
                    // The customer box follows the combos and counts a selected mission as well.
                    this.checkBoxCustomer.IsChecked = this.comboBoxCustomer.SelectedValue != null || this.comboBoxMission.SelectedValue != null;
                }
                else if (sender == this.checkBoxCreateReminder)
                {
                    // Unchecking asks for confirmation; Yes clears both dates and the assignee, No
                    // re-checks the box. Checking assigns the note to the current program user.
                    if (this.checkBoxCreateReminder.IsChecked != true)
                    {
                        if (MessageBoxResult.No == Message.Query("Fälten för att koppla till medarbetare kommer att tömmas. Vill du fortsätta?", "Anteckningar",
                            MessageBoxButton.YesNo, MessageBoxResult.No))
                        {
                            this.checkBoxCreateReminder.IsChecked = true;
                        }
                        else
                        {
                            this.datePickerRemindDate.SelectedDate = null;
                            this.datePickerDueDate.SelectedDate = null;
                            this._note.AssignedToProgramUserId = null;
                        }
                    }
                    else
                    {
                        this._note.AssignedToProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId;
                    }
                }
                else if (sender == this.assignedToProgramUserComboBox || sender == this.comboBoxStatus || 
                         sender == this.datePickerDueDate || sender == this.datePickerRemindDate)
                { // When these fields change, update checkBoxCreateReminder
                    // The box is checked when there is an assignee, a due date or a remind date.
                    // The status combo is also a trigger, but its value isn't part of the test.
                    this.checkBoxCreateReminder.IsChecked = (this.assignedToProgramUserComboBox.SelectedItem != null || this.datePickerDueDate.SelectedDate != null || this.datePickerRemindDate.SelectedDate != null);

                    // If DueDate is set, set the reminder date the configured number of days before it.
                    if (sender == this.datePickerDueDate)
                    {
                        if (this.datePickerDueDate.SelectedDate != null)
                        {
                            DateTime d1 = this.datePickerDueDate.SelectedDate.Value;
                            // ReminderDaysBefore is a string setting. Double.Parse uses the
                            // current culture and throws if the text isn't a number. For example,
                            // with "3" the remind date becomes three days before the due date.
                            double days = Double.Parse(App.ProgramUserAppSettings.ReminderDaysBefore);
                            DateTime d2 = d1.AddDays(-days);
                            this.datePickerRemindDate.SelectedDate = d2;
                        }

                        // Nollställ påminnelsedatum om klardatumet tagits bort
                        if (this.datePickerDueDate.SelectedDate == null && this.datePickerRemindDate.SelectedDate != null)
                        {
                            // Clearing the remind date raises its change handler and PLQueryChange
                            // again. The flag stops that check from reporting a missing due date.
                            this.isDuringRemindDateReset = true;
                            this.datePickerRemindDate.SelectedDate = null;
                            this.isDuringRemindDateReset = false;
                        }
                    }
                }

            }
            finally
            {
                this.stopRec = false;
            }

        }

        /// <summary>
        /// Marks the dialog modified, which also stops PLQueryChange from asking for the lock
        /// again, and snapshots the note before the first edit.
        /// </summary>
        public override void PLStartEditing(object sender, RoutedEventArgs e)
        {
            this.IsModified = true;
            CloneSelected();
        }
        /// <summary>
        /// Takes the snapshot once; later calls see OriginalBusinessObject already set and leave it
        /// unchanged.
        /// </summary>
        private void CloneSelected()
        {
            //This is done before delayed loading of referred data so thath right data is compared at Save

            if (this._note.OriginalBusinessObject == null)
            {
                this._note.OriginalBusinessObject = new Note();
                Util.Object.ObjectHelper.AssignViaReflection(this._note.OriginalBusinessObject, this._note);
            }
        }


        /// <summary>
        /// The error state comes from the note; Validate in ValidateCheck fills it.
        /// </summary>
        public override bool HasError()
        {
            return _note.HasError;
        }

        /// <summary>
        /// Forwards to the note's error texts, always with line numbers turned on.
        /// </summary>
        public override string GetErrorTexts(bool addLineNumbers)
        {
            return _note.GetErrorTexts(true);
        }

        /// <summary>
        /// Rewrites a typed date in short-date form when focus leaves the picker. Text that doesn't
        /// parse is left as typed.
        /// </summary>
        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DatePicker? datePicker = sender as DatePicker;
            DateTime? resultValue = null;

            if (datePicker != null)
            {
                if (datePicker.Text.TryParseDateTime(out resultValue) && resultValue != null)
                {
                    datePicker.Text = resultValue.Value.ToShortDateString();
                }
            }
        }

        /// <summary>
        /// Tries to lock the note's id for writing. In single-user mode it always succeeds without
        /// taking a lock.
        /// </summary>
        public bool HandleLock()
        {
            if (App.IsMultiUser && !this.dbLock!.AddWait(this._note.NoteId, "Registret"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the dialog's lock in multi-user mode; the Closing handler calls it.
        /// </summary>
        public void HandleUnlock()
        {
            if (App.IsMultiUser)
            {
                this.dbLock!.Release();
            }
        }

        #region SenderReceiverComboBoxEntry
        /// <summary>
        /// A combo choice for sender or receiver. Id and the displayed text are both the joined
        /// Text1 and Text2, so two entries with the same text count as the same choice.
        /// </summary>
        public class SenderReceiverComboBoxEntry : IDBFieldComboDialogItem
        {
            /// <summary>
            /// The id argument isn't stored; Id is always derived from the two texts.
            /// </summary>
            public SenderReceiverComboBoxEntry(string id, string? text1, string? text2)
            {
                Text1 = text1;
                Text2 = text2;
            }

            /// <summary>
            /// Normalises empty parts. ("", "B") gives Text1 "B" and Text2 "", and ("A", null)
            /// gives Text1 "A" and Text2 "". SendersReceivers relies on this when a contact lacks a
            /// number or email.
            /// </summary>
            public SenderReceiverComboBoxEntry(string? field1, string? field2)
            {
                if (field1.IsEmpty())
                {
                    Text1 = field2;
                    Text2 = string.Empty;
                }
                else
                {
                    Text1 = field1;
                    if (field2.IsEmpty())
                        Text2 = string.Empty;
                    else
                        Text2 = field2;
                }
            }

            public string Id
            {
                get { return DisplayText; }
            }

            public string? DisplayText
            {
                get
                {
                    return NoteDialog.GetSenderReceiverId(Text1, Text2);
                }
            }

            public string? Text1 { get; set; }
            public string? Text2 { get; set; }

            /// <summary>
            /// The combo text box shows the joined text whatever columns or format are passed, and
            /// TransferCorrValues saves that text.
            /// </summary>
            public string ToComboDialogTextBoxString(List<ColDef> dataGridFieldList, string comboDialogSeparator, string textBoxFormatString)
            {
                return DisplayText;
            }
        }

        #endregion
        #region NotePrint
        /// <summary>
        /// Prints one note through the shared print base, reading the note at print time.
        /// </summary>
        public class NotePrint : Bureau.KlientDLL.Print
        {
            private Note Note { get; set; }
            public NotePrint(Note note)
            {
                this.Note = note;
            }

            /// <summary>
            /// Skips only values equal to string.Empty; a null value is still passed to PrintField.
            /// </summary>
            protected void PrintFieldNLIfValueExists(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld)
            {
                if (PrintValueFld != string.Empty)
                {
                    this.PrintField(PrintValueLabel, PrintValueFld, posLabel, posFld, true, true);
                }
            }
            protected void PrintFieldNL(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld)
            {
                this.PrintField(PrintValueLabel, PrintValueFld, posLabel, posFld, true, true);
            }

            /// <summary>
            /// Writes the label and the value left-aligned at their two positions, then ends the
            /// line if NewLine is set. Nothing is written when PrintMe is false.
            /// </summary>
            protected void PrintField(string PrintValueLabel, string PrintValueFld, int posLabel, int posFld, bool NewLine, bool PrintMe)
            {
                if (!PrintMe)
                {
                    return;
                }

                this.LPLeft(posLabel, PrintValueLabel);
                this.LPLeft(posFld, PrintValueFld);

                if (NewLine)
                {
                    this.LPNewLine();
                }
            }

            /// <summary>
            /// Prints the note text first, followed by three blank lines, then one line per field
            /// with labels at position 0 and values at position 15. Correspondence notes print
            /// type, date, sender, receiver, mission and attachment. Plain notes print date,
            /// customer and mission, plus assignee, status and dates only when the note is a
            /// reminder. It always returns true.
            /// </summary>
            public override bool PrintData(int printInfo)
            {
                int labelPos = 0;
                int fieldPos = labelPos + 15;
                Note selectedNote = this.Note;

                Note.StatusEnum stat;
                // The status name is derived from the Ready flag, just as SaveNote maps the status
                // combo to Ready.
                if (selectedNote.Ready)
                {
                    stat = Note.StatusEnum.Ready;
                }
                else
                {
                    stat = Note.StatusEnum.NotReady;
                }

                if (selectedNote.Text != string.Empty)
                {
                    // The text passes through FixEscapeCodes before it is drawn as multi-line text
                    // in Arial 10.
                    string noteText = NotePrint.FixEscapeCodes(selectedNote.Text);

                    this.LPMLDrawText(noteText, "Arial", 10, 0, 87);
                    this.LPNewLine();
                    this.LPNewLine();
                    this.LPNewLine();
                }

                if (selectedNote.IsCorr)
                {
                    this.PrintFieldNLIfValueExists("Typ:", Note.GetTypeName(selectedNote.Type), labelPos, fieldPos);
                    this.PrintFieldNLIfValueExists("Datum:", selectedNote.DateAndTime, labelPos, fieldPos);
                    this.PrintFieldNLIfValueExists("Avsändare:", selectedNote.DisplaySender, labelPos, fieldPos);
                    this.PrintFieldNLIfValueExists("Mottagare:", selectedNote.DisplayReceiver, labelPos, fieldPos);
                    this.PrintFieldNLIfValueExists("Uppdrag:", selectedNote.DisplayMissionName, labelPos, fieldPos);
                    this.PrintFieldNLIfValueExists("Bifogad fil:", selectedNote.Value2PrintAttachedFile, labelPos, fieldPos);
                }
                else
                {
                    this.PrintFieldNLIfValueExists("Datum:", selectedNote.DateAndTime, labelPos, fieldPos);
                    this.PrintFieldNLIfValueExists("Kund:", GetCustomerNoNameOrgNoString(selectedNote.CustomerId), labelPos, fieldPos);
                    this.PrintFieldNLIfValueExists("Uppdrag:", selectedNote.DisplayMissionName, labelPos, fieldPos);
                    // Medarbetare och statusinformation ska ej skrivas ut om den inte är ett reminder
                    if (selectedNote.IsReminder)
                    {
                        this.PrintFieldNLIfValueExists("Tilldelad:", GetProgramUserString(selectedNote.AssignedToProgramUserId), labelPos, fieldPos);
                        this.PrintFieldNLIfValueExists("Status:", Note.GetStatusName(stat), labelPos, fieldPos);
                        this.PrintFieldNLIfValueExists("Klar senast:", selectedNote.DueDate.ToStringISODate(), labelPos, fieldPos);
                        this.PrintFieldNLIfValueExists("Påminnelse:", selectedNote.RemindDate.ToStringISODate(), labelPos, fieldPos);
                    }
                }

                return true;
            }

        }
        #endregion
    }
}
