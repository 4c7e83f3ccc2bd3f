/*
 * Implements a WPF dialog that edits one contact person of the selected customer, plus a small
 * status window that only closes on OK. The dialog works on a clone of the given person, keeps
 * user edits in that clone, and writes it back only in OK_Click. That save runs inside one SQL
 * transaction, which also updates the sibling persons that were demoted, refreshes the customer's
 * cached contact fields and, when the contact flag moved, updates the customer itself. A
 * person-level database lock is taken lazily once editing or a person search starts. The dialog
 * keeps that lock until the window closes. PLRecalc marks the demoted siblings; OK_Click persists
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BureauInterop;
using BureauServer.BusinessObjects;
using Alsavan.ManagedDBLock;
using Util.Transactions;
using WPFUtil.DBFieldSupport;
using WPFUtil.Dialog;
using WPFUtil.Enums;
using WPFUtil.Message;
using Bureau.BureauUtil;
using Bureau.KlientDLL;
using BureauServer;
using Bureau.UserControls;
using System.Windows.Controls;
using System.Transactions;

namespace Bureau.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomerPerson dialog
    /// </summary>
    public partial class CustomerPersonDialog : Dialog, IPersonUserControlContainer
    {
        #region Members

        /// <summary>
        /// Set at the end of the first Loaded pass, so user-field layout runs only once even if
        /// Loaded fires again.
        /// </summary>
        private bool _isLoadedCalled;
        /// <summary>
        /// Lock on the edited person's PersonId. It is null until HandleLock succeeds and is
        /// cleared again by HandleUnlock on Closing.
        /// </summary>
        private DBLock dbLockCustomerPerson = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Public flag with no reader in this class; callers set it before showing the dialog.
        /// </summary>
        public bool IsChangeDialog { get; set; }
        private PLCustomer PLCustomer { get; set; }
        private Customer Customer { get; set; }

        /// <summary>
        /// The working copy bound to the controls. It is replaced wholesale by FillDialogData, so
        /// bindings need the OnPropertyChanged raised there.
        /// </summary>
        public CustomerPerson CustomerPerson {get;set;}
        /// <summary>
        /// The customer's full person list, passed in by the caller. PLQueryChange and PLRecalc
        /// scan it for an existing main contact or chairman, and OK_Click saves each entry flagged
        /// as modified.
        /// </summary>
        private ListOfCustomerPersons CustomerPersons { get; set; }

        /// <summary>
        /// When true, the first Activated event opens the person search immediately.
        /// </summary>
        public bool SelectExistingPerson { get; set; }


        /// <summary>
        /// Builds a new list on every read, one combo entry per RolePost in
        /// CustomerPerson.AllPosts. It is read once, when the constructor fills RoleGroups.
        /// </summary>
        private List<PostEntry> PostEntriesList
        {
            get
            {
                var postEntryList = new List<PostEntry>();
                foreach (var o in CustomerPerson.AllPosts)
                    postEntryList.Add(new PostEntry(o));
                return postEntryList;
            }
        }


        /// <summary>
        /// Adapts a RolePost to the combo's short-code entry: the post enum value cast to short
        /// becomes the code, and its Name becomes the text.
        /// </summary>
        public class PostEntry : ComboInfoShortTextEntry
        {
            public PostEntry(CustomerPerson.RolePost rolePost)
                : base((short)rolePost.Post, rolePost.Name)
            {
            }
        }

        /// <summary>
        /// Setup only runs while the application is live and not generating help ids; otherwise
        /// just the XAML is initialized. Any exception is reported through ExceptionAlert and then
        /// rethrown to the caller.
        /// </summary>
        public CustomerPersonDialog(PLCustomer plCustomer, ListOfCustomerPersons customerPersons, CustomerPerson customerPerson)
        {
            try
            {
                InitializeComponent();

                if (App.IsRunning && HelpUtil.IsDuringGenerateHelpIdFile == false)
                {
                    PLCustomer = plCustomer;
                    Customer = plCustomer.Selected;
                    CustomerPersons = customerPersons;

                    // The user-field control shares the dialog's recalc helper and binds to the
                    // dialog itself, so its fields are reached through the CustomerPerson
                    // property.
                    userFieldsUserControl.PLRecalcableHelper = pLRecalcableHelper;
                    userFieldsUserControl.DataContext = this;

                    // Identifies the database table whose field definitions the base DBField
                    // support uses for this dialog's controls.
                    DBFieldTableId = (short)BureauServer.Database.DatabaseDefinition.TableId.CustomerPersons;

                    StocksA.MaxLength = 10;
                    StocksB.MaxLength = 10;
                    Votes.MaxLength = 12;
                    PersonUC.Container = this;

                    Closing += CustomerPersonDialog_Closing;

                    DBFieldDataContext = this;
                    PersonUC.DataContext = this;
                    // Bound DB fields are resolved under this dialog's CustomerPerson property,
                    // which matches DBFieldDataContext being the dialog itself.
                    DBFieldDataContextSubPath = "CustomerPerson.";

                    surrScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    // The height cap is the smaller of the screen work area and the main window
                    // height. Example: a work area 1040 high with a main window 900 high gives
                    // MaxHeight 900, and the scroll viewer takes the overflow.
                    Rect workingArea = SystemParameters.WorkArea;
                    int newHeight = (int)workingArea.Height;
                    if (newHeight > Application.Current.MainWindow.ActualHeight)
                        newHeight = (int)Application.Current.MainWindow.ActualHeight;

                    MaxHeight = newHeight;
                    // Must run before RoleGroups.InitCombo, because PostEntriesList reads
                    // CustomerPerson.AllPosts and CustomerPerson is null until it is filled.
                    FillDialogData(customerPerson);

                    RoleGroups.InitCombo(PostEntriesList, "Text", "Code");
                }
            }
            catch (Exception e)
            {
                Util.Diagnostics.Debug.ExceptionAlert(e);
                throw e;
            }
        }

        /// <summary>
        /// Throws on null and otherwise always returns true. The dialog edits the clone, so the
        /// caller's instance stays as it was unless OK_Click saves.
        /// </summary>
        private bool FillDialogData(CustomerPerson customerPerson)
        {
            if (customerPerson == null)
                throw new ArgumentNullException();

            CustomerPerson = (CustomerPerson)customerPerson.Clone();
            OnPropertyChanged("CustomerPerson");
            return true;
        }

        #endregion

        #region DataReloaded

        /// <summary>
        /// Handler for SuC's DataReloaded-method
        /// </summary>
        /// <param name="businessObject"></param>
        public void DataReloadedEventHandler(BusinessObject businessObject)
        {
            // A reload that delivers anything other than a Customer cannot be matched, so the
            // dialog asks the base form to refuse the pending change and closes without saving.
            if (businessObject is Customer == false)
            {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
                ForceClose();
                return;
            }

            Customer = businessObject as Customer;
            // Finds the edited person in the reloaded customer by CustomerPersonId. When there is
            // no match, including when the reloaded list is null, the person is treated as removed
            // and the dialog force-closes.
            Guid customerPersonId = CustomerPerson.CustomerPersonId;
            CustomerPerson customerPerson = null;
            if (Customer.CustomerPersons != null)
            {
                foreach (CustomerPerson customerPersonItr in Customer.CustomerPersons)
                {
                    if (customerPersonItr.CustomerPersonId.Equals(customerPersonId))
                    {
                        customerPerson = customerPersonItr;
                        break;
                    }
                }
            }
            if (customerPerson == null)
            {
                FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
                ForceClose();
                return;
            }
            // Replaces the working copy with a clone of the reloaded person, so unsaved edits in
            // the dialog are discarded.
            if (!FillDialogData(customerPerson)) FormSucBase.DoReturnFalseInReloadSelectedFirstInPLQueryChange = true;
        }
        #endregion


        #region Event handlers and other methods
        /// <summary>
        /// The recalc fix is raised on every Loaded event, while user fields are set up only on the
        /// first one. Top is clamped so the title bar is never placed above the screen.
        /// </summary>
        private void CustomerPersonDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
            {
                pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);

                if (!_isLoadedCalled)
                    InitUserFields();

                if (Top < 0)
                    Top = 0;
                _isLoadedCalled = true;

                RoleGroups.AdjustLastColumnWidthFillUp();
            }
        }

        private void CustomerPersonDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            HandleUnlock();
        }



        /// <summary>
        /// Runs from Loaded so the person grid's ActualWidth values are already laid out. When the
        /// grid has at least six columns, the name width is columns 0+1 and the value width is
        /// columns 2..5. Example: widths 100,20,50,50,50,50 give 120 and 200. With fewer columns
        /// the fixed 120/200 apply. When CustomerPerson exists but has no UserFields, nothing is
        /// initialized.
        /// </summary>
        private void InitUserFields()
        {
            if (CustomerPerson != null)
            {
                if (CustomerPerson.UserFields != null)
                {
                    if (PersonUC.surroundingGrid.ColumnDefinitions != null
                        && PersonUC.surroundingGrid.ColumnDefinitions.Count > 5)
                    {
                        userFieldsUserControl.NameWidth = PersonUC.surroundingGrid.ColumnDefinitions[0].ActualWidth + PersonUC.surroundingGrid.ColumnDefinitions[1].ActualWidth;
                        userFieldsUserControl.ValueWidth = PersonUC.surroundingGrid.ColumnDefinitions[2].ActualWidth
                            + PersonUC.surroundingGrid.ColumnDefinitions[3].ActualWidth
                            + PersonUC.surroundingGrid.ColumnDefinitions[4].ActualWidth
                            + PersonUC.surroundingGrid.ColumnDefinitions[5].ActualWidth;
                    }
                    else
                    {
                        userFieldsUserControl.NameWidth = 120;
                        userFieldsUserControl.ValueWidth = 200;
                    }
                    userFieldsUserControl.InitUserFieldData(App.CurrentSession.PersonUserFieldDefinitionHandler, "CustomerPerson");
                    DBFieldComboDialog.SetUpAllComboDialogs(userFieldsUserControl);
                }
            }
            else
                userFieldsUserControl.InitUserFieldData(null, string.Empty);
        }

        /// <summary>
        /// Searches persons.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomerPersonDialog_Activated(object sender, EventArgs e)
        {
            // The flag is reset before the search opens. Activated fires again when the search
            // dialog closes, and without the reset the search would reopen in a loop.
            if (SelectExistingPerson)
            {
                SelectExistingPerson = false; //Lock flag
                FindExisting_Click(this, new RoutedEventArgs());
            }

        }


        /// <summary>
        /// Returns false only when the person fails validation and the error dialog then returns
        /// false. If ShowErrorDlg returns true, the save continues despite the findings.
        /// </summary>
        private bool Validate()
        {
            if (!CustomerPerson.Validate(App.BureauServerAPI))
            {
                if (!ShowErrorDlg("Sidan innehåller följande fel eller varningar"))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the dialog window and updates or inserts a CustomerPerson.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!Validate())
                return;

            // The person control may need to create a customer first; a false result aborts the
            // save without touching the database.
            if (!PersonUC.CreateCustomerIfNeeded())
                return;

            Guid customerPersonId;
            Guid versionNum;
            OpStatus opStatus;

            // Everything below runs in one SQL transaction. Any return before Complete leaves the
            // scope uncommitted when it is disposed, and the dialog stays open.
            using ( TransactionScope transactionScope = TransactionUtil.CreateSQLTransaction(App.BureauServerAPI.SessionData.SqlConnection) ) // Transaction updates Customer.
            {
                bool hadOldContactPerson = false;
                // A person with no id yet is inserted under the current customer. For a new
                // person, the customer needs re-saving exactly when the new person is the contact.
                if (CustomerPerson.IsNew || CustomerPerson.CustomerPersonId.Equals(Guid.Empty))
                {
                    CustomerPerson.CustomerId = Customer.CustomerId;

                    opStatus = App.BureauServerAPI.CustomerPersons.Insert(CustomerPerson, out customerPersonId, out versionNum);
                    hadOldContactPerson = CustomerPerson.Contact;
                }
                else
                {
                    // For an existing person, the customer is re-saved only when the Contact flag
                    // differs from the original loaded object. If there is no original to compare,
                    // nothing is re-saved.
                    hadOldContactPerson = CustomerPerson.OriginalBusinessObject != null
                                          && CustomerPerson.Contact
                                          != ((CustomerPerson)CustomerPerson.OriginalBusinessObject).Contact;
                    opStatus = App.BureauServerAPI.CustomerPersons.Update(CustomerPerson);
                }

                if (opStatus.IsOK)
                {
                    // Saves the siblings that PLRecalc demoted (former main contact or chairman).
                    // The first failure stops the loop and leaves opStatus failed, so the commit
                    // is skipped.
                    foreach (var customerPersonItr in CustomerPersons)
                    {
                        if (customerPersonItr.IsBusinessObjectModified)
                        {
                            opStatus = opStatus = App.BureauServerAPI.CustomerPersons.Update(customerPersonItr);
                            if (!opStatus.IsOK)
                            {
                                Message.Error("Det gick inte att spara en tidigare huvudkontakt eller styrelseordförande.");
                                break;
                            }
                        }
                    }
                }
                else
                {
                    Message.Error("Det gick inte att spara kontaktpersonen.");
                }

                if (opStatus.IsOK)
                {
                    // Keeps the customer's cached contact data in step. A contact person becomes
                    // the only entry in Customer.CustomerPersons and its name, phones and email
                    // are copied over. Otherwise the list is emptied and all cached contact fields
                    // are blanked.
                    if (CustomerPerson.Contact)
                    {
                        if (Customer.CustomerPersons == null)
                            Customer.CustomerPersons = new ListOfCustomerPersons();
                        else
                            Customer.CustomerPersons.Clear();
                        Customer.CustomerPersons.Add(this.CustomerPerson);
                        Customer.CustomerPersonsContactFirstName = CustomerPerson.FirstName;
                        Customer.CustomerPersonsContactLastName = CustomerPerson.LastName;
                        Customer.CustomerPersonsContactPhone1 = CustomerPerson.Phone;
                        Customer.CustomerPersonsContactPhone2 = CustomerPerson.Phone2;
                        Customer.CustomerPersonsContactPhoneMobile = CustomerPerson.PhoneMobile;
                        Customer.CustomerPersonsContactEmail = CustomerPerson.Email;
                    }
                    else
                    {
                        if (Customer.CustomerPersons != null)
                            Customer.CustomerPersons.Clear();

                        Customer.CustomerPersonsContactFirstName = string.Empty;
                        Customer.CustomerPersonsContactLastName = string.Empty;
                        Customer.CustomerPersonsContactPhone1 = string.Empty;
                        Customer.CustomerPersonsContactPhone2 = string.Empty;
                        Customer.CustomerPersonsContactPhoneMobile = string.Empty;
                        Customer.CustomerPersonsContactEmail = string.Empty;
                    }

                    if (hadOldContactPerson)
                    {
                        // Pushes the new person list into the customer row shown in the list, when
                        // a row is selected, and raises a property change so that row's displayed
                        // contact name refreshes.
                        if (PLCustomer.EntityListSelectedIndex != -1)
                        {
                            var customerIndex = ((Customer)PLCustomer.BusinessObjectList.GetAt(PLCustomer.EntityListSelectedIndex));
                            customerIndex.CustomerPersons = Customer.CustomerPersons;
                            customerIndex.OnPropertyChanged("DisplayFirstCustomerPersonDisplayName");
                        }
                        // IntegrateWithOtherApps is raised only around this Update call. On
                        // failure the method returns here, so the transaction is never completed.
                        Customer.IntegrateWithOtherApps = true;
                        Customer.PrepareForUpdate();         // Vi anropar bara BS för att synka mot ekonomisystemet
                        opStatus = PLCustomer.ServerBLL.Customers.Update(Customer);
                        Customer.IntegrateWithOtherApps = false;
                        if (!opStatus.IsOK)
                        {
                            Message.Error("Det gick inte att spara kunden.");
                            return;
                        }
                    }
                    // Commits only after the person, the siblings and, when needed, the customer
                    // were all saved. The dialog then closes with OK.
                    transactionScope.Complete();
                    CloseDialog(DialogResult.OK);
                }
            }
        }

        /// <summary>
        /// A search over unsaved edits first asks whether to replace them; answering No keeps the
        /// current data. A chosen person must be lockable before anything is copied.
        /// </summary>
        private void FindExisting_Click(object sender, RoutedEventArgs e)
        {
            if (PLDataModified() &&
                Message.Query("Vill du ersätta gjorda ändringar?", "Kontakter", MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            var customerPersonSelectDialog = new CustomerPersonSelectDialog(CustomerPersons);
            if (customerPersonSelectDialog.ShowDialog(this).Equals(DialogResult.OK))
            {
                if (this.HandleLock(customerPersonSelectDialog.SelectedPerson.PersonId))
                {
                    pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
                    // The reflection copy overwrites the person's state flags, so IsNew and
                    // IsBusinessObjectModified are saved beforehand and restored afterwards. This
                    // keeps OK_Click choosing insert or update as before.
                    var isNew = this.CustomerPerson.IsNew;
                    var isModified = CustomerPerson.IsBusinessObjectModified;
                    var person = App.BureauServerAPI.Persons.Get(customerPersonSelectDialog.SelectedPerson.PersonId);
                    Util.Object.ObjectHelper.AssignViaReflection(CustomerPerson, person, typeof(CustomerPerson), typeof(Person));
                    this.CustomerPerson.IsNew = isNew;
                    this.CustomerPerson.IsBusinessObjectModified = isModified;
                    if (person.UserFields != null)
                    {
                        // User fields are cloned instead of shared, so edits here do not change
                        // the fetched Person object.
                        this.CustomerPerson.UserFields = BusinessObject.CloneList<UserField>(person.UserFields);
                    }
                    //render changes in textboxes etc
                    OnPropertyChanged("CustomerPerson");
                    PLStartEditing(sender, e);
                    pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
                }
            }
        }

        /// <summary>
        /// Checks dialog data and handles locks. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool PLQueryChange(object sender, RoutedEventArgs e)
        {
            // In a checked-out bureau (no server database) every edit is refused before the person
            // control is asked.
            if (!App.CurrentSession.ServerDatabase)
            {
                Message.Error("Ändringen är inte tillåten i en utcheckad byrå.");
                return false;
            }
            if (PersonUC.UserControl_PLQueryChange(sender, e))
            {
                // Unchecking is not the case here: this runs when Contact is clicked while the
                // person is not yet contact, i.e. it is being made main contact. isMouse is true
                // when the checkbox is pressed or the event is not a mouse-button event. The
                // question appears for another person that is already contact; answering No
                // refuses the change.
                if ((sender == this.Contact) && (!CustomerPerson.Contact))
                {
                    foreach (CustomerPerson customerPerson in this.CustomerPersons)
                    {
                        // Only proceed if click from mouse (tab, enter or arrow key changes immediately)
                        // and different amongst customer persons and mouse
                        var checkbox = sender as DBFieldCheckBox;
                        bool isMouse = checkbox != null && checkbox.IsPressed || (!(e is System.Windows.Input.MouseButtonEventArgs));
                        if ((customerPerson.Contact && customerPerson.CustomerPersonId != CustomerPerson.CustomerPersonId) && isMouse )
                        {
                            if (Message.Query(string.Format("Nuvarande huvudkontakt är {0}. Vill du byta huvudkontaktperson?", customerPerson.DisplayName),
                                MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                                break;

                            return false;
                        }
                    }
                }
                base.PLQueryChange(sender, e);
                // A person without a PersonId has no database row to lock, so editing is allowed
                // at once. Otherwise editing needs the person lock, which HandleLock keeps once it
                // is taken.
                return CustomerPerson.PersonId.Equals(Guid.Empty) || HandleLock(CustomerPerson.PersonId);
            }
            return false;
        }


        /// <summary>
        /// Enables the buttons and lock the business object
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void PLStartEditing(object sender, RoutedEventArgs e)
        {
            // Save is enabled as soon as editing begins. An existing person is prepared for update
            // first so its original state is kept for later comparison, such as the Contact check
            // in OK_Click.
            buttonOK.IsEnabled = true;
            if (!CustomerPerson.IsNew)
                CustomerPerson.PrepareForUpdate();
            PersonUC.UserControl_PLStartEditing(sender, e);
            base.PLStartEditing(sender, e);
        }

        /// <summary>
        /// Handles recalculation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void PLChange(object sender, RoutedEventArgs e)
        {
            // Any change, including one made only in the person control, enables OK.
            PersonUC.UserControl_PLChange(sender, e);
            buttonOK.IsEnabled = true;
            base.PLChange(sender, e);
        }

        /// <summary>
        /// Called repeatedly when changes are made in the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void PLRecalc(object sender, EventArgs e)
        {
            PersonUC.UserControl_PLRecalc(sender, e);

            // Making this person main contact demotes every other contact in the list without
            // asking, because PLQueryChange already asked. The demoted entries are flagged
            // modified so OK_Click saves them.
            if (sender == Contact && CustomerPerson.Contact)
            {
                foreach (CustomerPerson customerPerson in this.CustomerPersons)
                {
                    if (customerPerson.Contact && customerPerson.CustomerPersonId != CustomerPerson.CustomerPersonId)
                    {
                        customerPerson.PrepareForUpdate();
                        customerPerson.Contact = false;
                        customerPerson.IsBusinessObjectModified = true;
                    }
                }
            }

            // Choosing chairman asks about each other chairman. Yes demotes that person to NoPost
            // and marks them for saving; No resets this person's post to NoPost instead.
            if (sender == RoleGroups && CustomerPerson.Post == CustomerPerson.PostEnum.ChairMan)
            {
                foreach (CustomerPerson customerPerson in this.CustomerPersons)
                {
                    if (customerPerson.Post == CustomerPerson.PostEnum.ChairMan && customerPerson.CustomerPersonId != CustomerPerson.CustomerPersonId)
                    {
                        if (Message.Query(string.Format("Nuvarande styrelseordförande är {0}. Vill du byta styrelseordförande?", customerPerson.DisplayName),
                            MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                        {
                            customerPerson.PrepareForUpdate();
                            customerPerson.Post = CustomerPerson.PostEnum.NoPost;
                            customerPerson.IsBusinessObjectModified = true;
                        }
                        else
                        {
                            CustomerPerson.Post = CustomerPerson.PostEnum.NoPost;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Error state comes only from the person object. The dialog adds no errors of its own.
        /// </summary>
        public override bool HasError()
        {
            return CustomerPerson.HasError;
        }

        public override string GetErrorTexts(bool addLineNumbers)
        {
            return CustomerPerson.GetErrorTexts(true);
        }

        /// <summary>
        ///    Properties needed by the <c>IPersonUserControlContainer</c> interface, which is used
        ///    by the <c>PersonUserControl</c> class.
        /// </summary>
        /// <remarks>
        ///    <para>
        ///       The purpose of using an interface here is to avoid coupling
        ///       between the <c>Bureau</c> and <c>Bureau.UserControls</c>
        ///       namespaces. If the <c>PersonUserControl</c> had
        ///       contained a specific reference to the <c>PersonDialog</c>
        ///       class, this wouldn't have been possible.
        ///    </para>
        ///    <para>
        ///       If this interface is used by other parties in the future, it
        ///       will probably need to be extended with e.g. lists of registered
        ///       persons and customers.
        ///    </para>
        /// </remarks>
        public Person UCPerson { get { return CustomerPerson; } }

        /// <summary>
        ///    Properties needed by the <c>IPersonUserControlContainer</c> interface, which is used
        ///    by the <c>PersonUserControl</c> class.
        /// </summary>
        public bool GotoCustomer()
        {
            // Only a person that passes Validate lets the dialog close with the create-customer
            // result; otherwise the dialog stays open and false is returned.
            if (Validate())
            {
                this.CloseDialog(DialogResult.BackAndCreateCustomer);
                return true;
            }
            return false;
        }
        /// <summary>
        /// This dialog never supports going to a customer's customer.
        /// </summary>
        public bool GotoCustomerCustomer()
        {
            return false;
        }

        /// <summary>
        ///    Properties needed by the <c>IPersonUserControlContainer</c> interface, which is used
        ///    by the <c>PersonUserControl</c> class.
        /// </summary>
        public void FinishCreateCustomer(Customer customer)
        {
            // Records the newly created customer on the current customer and adds it to the list.
            // The property-change notification makes bound views show the new entry.
            this.Customer.AffectedCustomerPersonCustomers.Add(customer.CustomerId);
            this.PLCustomer.BusinessObjectList.Add(customer);
            this.PLCustomer.OnPropertyChanged("BusinessObjectList");
        }

        /// <summary>
        /// Null when there is no list or no selected customer; otherwise the selected customer's
        /// id.
        /// </summary>
        public Guid? GetCurrentCustomer()
        {
            return this.PLCustomer != null && this.PLCustomer.Selected != null ? (Guid?)this.PLCustomer.Selected.CustomerId : null;

        }


        /// <summary>
        /// Idempotent: once a lock is held, further calls return true without contacting the
        /// database. A failed AddWait leaves the field null, so a later call tries again.
        /// </summary>
        public virtual bool HandleLock(Guid personId)
        {
            if (dbLockCustomerPerson != null)
                return true;

            dbLockCustomerPerson = new DBLock(LockType.Person);
            if (!dbLockCustomerPerson.AddWait(personId, "Kontakten"))
            {
                dbLockCustomerPerson = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on Closing. Clearing the field makes a second call harmless and lets HandleLock
        /// lock again.
        /// </summary>
        public virtual void HandleUnlock()
        {
            if (dbLockCustomerPerson != null)
            {
                dbLockCustomerPerson.Release();
                dbLockCustomerPerson = null;
            }
        }



        #endregion
    }

    public partial class CustomerCheckListStatusDialog : Window
    {
        public CustomerCheckListStatusDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK only closes this window.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

}
