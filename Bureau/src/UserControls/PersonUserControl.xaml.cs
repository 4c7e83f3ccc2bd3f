/*
 * Edits a contact person inside a WPF user control and keeps that person in step with customer
 * records on the server. The person is not held here but read from the hosting container, which
 * must be assigned before the control loads and also handles navigation and the last step of
 * creating a customer. Edits reach the code through the PL-named handlers: the query handler can
 * veto a change, and the recalc handler, keyed on which field changed, looks up matching persons
 * or customers and offers to copy their data in. CreateCustomerIfNeeded is public and creates or
 * updates the customer that carries the income-taxes mission.
 */
namespace Bureau.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using WPFUtil;
    using WPFUtil.DBFieldSupport;
    using WPFUtil.Message;
    using WPFUtil.Enums;

    using Bureau.BureauUtil;
    using Bureau.Dialogs;

    using BureauServer;
    using BureauServer.Database;
    using static BureauServer.ServerBLL;
    using BureauServer.BusinessObjects;

    using BureauUtil = Bureau.BureauUtil;
    using Util;
    using Util.DataTypes;
    using Util.Object;
    using Util.DataTypeExtension;
    using Util.Diagnostics;

    public partial class PersonUserControl : UserControl
    {
        private Person _person;

        /// <summary>
        /// Supplies the edited person, navigation and customer creation; most handlers use it
        /// without a null check, so it has to be set before the control loads.
        /// </summary>
        public IPersonUserControlContainer Container { get; set; }
        public Person Person
        {
            get
            {
                // Always read through Container, so the getter throws when Container is null.
                return Container.UCPerson;
            }
            private set
            {
                _person = value;
            }
        }

        public PersonUserControl()
        {
            try
            {
                this.InitializeComponent();
                
                // Handler wiring and server lookups run only while the application is running and
                // help IDs are not being generated; otherwise the control is only laid out.
                if (App.IsRunning && !HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    // The image buttons beside the mobile phone and e-mail fields open the SMS
                    // dialog and the mail dialog.
                    this.PhoneMobile.ImageClickHandler = PhoneMobileBtn_Click;
                    this.Email.ImageClickHandler = EmailBtn_Click;

                    // Each country picker gets its own list from the server, shows the native
                    // country name and binds its selected value to CountryId.
                    this.Country.ItemsSource = App.BureauServerAPI.Countries.GetList();
                    this.Country.DisplayMemberPath = "CountryNative";
                    this.Country.SelectedValuePath = "CountryId";
                    this.Country.DataGridFieldList = new List<WPFUtil.DataGrid.ListFieldEntry>()
                        {
                            new WPFUtil.DataGrid.ListFieldEntry() { Fld = "CountryNative" },
                        };

                    this.AlternativeCountry.ItemsSource = App.BureauServerAPI.Countries.GetList();
                    this.AlternativeCountry.DisplayMemberPath = "CountryNative";
                    this.AlternativeCountry.SelectedValuePath = "CountryId";
                    this.AlternativeCountry.DataGridFieldList = new List<WPFUtil.DataGrid.ListFieldEntry>()
                    {
                        new WPFUtil.DataGrid.ListFieldEntry() { Fld = "CountryNative" },
                    };


                    // The customer number box is capped at the length the database definition
                    // gives for Customers.CustomerNo; a null result leaves the box's default
                    // limit.
                    int? maxLength = AppDatabase.GetTextBoxMaxInputLength((short)DatabaseDefinition.TableId.Customers, "CustomerNo");
                    if (maxLength != null)
                        this.CustomerNo.MaxLength = maxLength.Value;
                }
            }
            catch (Exception exc)
            {
                // Construction failures are alerted and then rethrown, so the caller still sees
                // them.
                Debug.ExceptionAlert(exc);
                throw exc;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.IsRunning)
                    return;

                // The thrown exception is caught below, so a missing container is alerted and the
                // initial recalc is skipped instead of the load failing.
                if (this.Container == null)
                    throw new NullReferenceException();

                // The Loaded sender is none of the watched fields, so this recalc only sets the
                // go-to-customer button and the valid-content flags.
                if (Person != null)
                    UserControl_PLRecalc(sender, e);
            }
            catch (Exception exc)
            {
                Debug.ExceptionAlert(exc);
            }
        }

        private void GotoCustomer_Click(object sender, RoutedEventArgs e)
        {
            Container.GotoCustomer();
        }

        private void GotoCustomerCustomer_Click(object sender, RoutedEventArgs e)
        {
            Container.GotoCustomerCustomer();
        }

        /// <summary>
        /// Hämta personinformation från person som redan finns i systemet med samma personnummer.
        /// </summary>
        private bool GetPersonInfo()
        {
            // Returns true only when the user agreed and a second lookup found exactly one person
            // whose data was copied; the caller uses false to fall through to the customer lookup.
            bool gotValuesFromOtherPerson = false;

            // Only an unsaved person, one with an empty PersonId, is checked, and never when the
            // container is a PersonFormSuc.
            if (Person.PersonId.Equals(Guid.Empty))
            {
                if (!(this.Container is PersonFormSuc))
                {
                    // The count picks the path: 0 does nothing, 1 offers to copy, 2 or more only
                    // shows an error and copies nothing.
                    int count = App.BureauServerAPI.Persons.NoOfPersonsWithPersonalNo(Person.PersonalNo);
                    if (count == 1)
                    {
                        MessageBoxResult res = WPFUtil.Message.Message.Query(
                            "Det finns redan en kontakt med personnummer " +
                            OrgNo.GetOrgNoForDisplay(Person.PersonalNo) +
                            ".\r\n" +
                            "Vill du hämta uppgifter från den befintliga kontakten?",
                            MessageBoxButton.YesNo,
                            MessageBoxResult.Yes);

                        if (res == MessageBoxResult.Yes)
                        {
                            List<Person> pList = App.BureauServerAPI.Persons.FindPersonFromPersonalNo(Person.PersonalNo);
                            // The list is fetched again and must still hold exactly one person;
                            // otherwise nothing is copied and false is returned.
                            if (pList.Count == 1)
                            {
                                Person detPerson = App.BureauServerAPI.Persons.Get(pList[0].PersonId);
                                // The full stored record is fetched by id and its Person
                                // properties are copied onto the edited person.
                                ObjectHelper.AssignViaReflection(Person, detPerson, typeof(Person), typeof(Person));
                                gotValuesFromOtherPerson = true;
                            }
                        }
                    }
                    else if (count > 1)
                    {
                        WPFUtil.Message.Message.Error(
                            "Det finns redan flera kontakter med personnummer " +
                            Person.PersonalNo +
                            ".\r\n" +
                            "Det rekommenderas att du väljer in en av de befintliga istället.");
                    }
                }
            }
            return gotValuesFromOtherPerson;
        }


        /// <summary>
        /// Om angett personnr eller kundnr redan finns i kund, hämta uppgifter från kund. 
        /// </summary>
        /// <param name="sender">Referens till klickad kontroll</param>
        private void GetCustomerInfo(object sender)
        {
            // Customers matching either the personal number or the customer number are fetched
            // first; a null list ends the method without any message.
            List<Customer> customers = App.BureauServerAPI.Customers.GetCustomerFromPersonalNoOrCustomerNo(Person.PersonalNo, Person.CustomerNo, false);

            if (customers != null)
            {
                Customer foundCustomer = null;
                bool personalNoOK = true;

                //Check if there is already a person with the inputed Person.PersonalNo
                if (!Person.PersonalNo.IsEmpty())
                {
                    // Example: 0 matches, or 1 match with this PersonId, keeps personalNoOK; 1
                    // match with another PersonId, or 2 or more, clears it. An empty personal
                    // number skips the check and stays OK.
                    List<Person> foundPersons = App.BureauServerAPI.Persons.FindPersonFromPersonalNo(Person.PersonalNo);
                    if (foundPersons.Count > 1)
                        personalNoOK = false;
                    else if (foundPersons.Count == 1)
                    {
                        if (!Person.PersonId.Equals(foundPersons[0].PersonId))
                            personalNoOK = false;
                    }

                    if (!personalNoOK)
                        WPFUtil.Message.Message.Error("Personnumret används redan på en annan kontakt. Något försök att hitta en kund med inmatat personnummer görs därför inte.");

                }

                if (personalNoOK)
                {
                    // One match is taken directly; several open a selection dialog, and cancelling
                    // it leaves the person untouched. With zero matches foundCustomer stays null
                    // and nothing is asked.
                    if (customers.Count == 1)
                        foundCustomer = customers[0];
                    else if (customers.Count > 1)
                    {
                        SelectIncomeTaxCustomerDialog dlg = new SelectIncomeTaxCustomerDialog(customers);
                        if (dlg.ShowDialog(this) == DialogResult.Cancel)
                            return;

                        foundCustomer = dlg.SelectedCustomer;
                    }
                }

                if (personalNoOK && foundCustomer != null)
                {
                    string theQuestion;
                    // The question names the personal number when one is set, otherwise only the
                    // customer's name and number.
                    if (!Person.PersonalNo.IsEmpty())
                    {
                        theQuestion =
                            "Personnummer " + OrgNo.GetPersonalNoForDisplay(Person.PersonalNo) + " används redan för kunden " + foundCustomer.DisplayName + 
                            " med kundnummer " + foundCustomer.CustomerNo + ".\r\n" +
                            "Vill du hämta uppgifter från den befintliga kunden?";
                    }
                    else
                    {
                        theQuestion =
                            "Det finns redan en kund " + foundCustomer.DisplayName + 
                            " med kundnummer " + foundCustomer.CustomerNo + ".\r\n" +
                            "Vill du hämta uppgifter från den befintliga kunden?";
                    }

                    MessageBoxResult res = WPFUtil.Message.Message.Query(theQuestion, MessageBoxButton.YesNo, MessageBoxResult.Yes);

                    if (res == MessageBoxResult.Yes)
                    {
                        // These values are saved before the reflection copy and written back after
                        // it, so the person keeps its own new/modified state, original snapshot,
                        // user fields and customer links whatever the copy set.
                        bool isNew = Person.IsNew;
                        bool isModified = Person.IsBusinessObjectModified;
                        BusinessObject orig = Person.OriginalBusinessObject;
                        List<UserField> userFields = Person.UserFields;
                        List<CustomerPerson> customerPersons = Person.CustomerPersons;

                        ObjectHelper.AssignViaReflection(Person, foundCustomer, typeof(Person), typeof(Customer));

                        //Restore important settings
                        Person.IsNew = isNew;
                        Person.IsBusinessObjectModified = isModified;
                        Person.OriginalBusinessObject = orig;
                        Person.UserFields = userFields;
                        Person.CustomerPersons = customerPersons;

                        // After the copy the person is linked to the customer as its tax customer
                        // and takes the customer's OrgNo as personal number.
                        Person.CustomerTaxId = foundCustomer.CustomerId;
                        Person.PersonalNo = foundCustomer.OrgNo;
                        // When the IncomeTax box triggered the lookup the flag is already on; for
                        // other senders it is turned on only if the customer already holds the
                        // income-taxes mission, and the mission id must be found in the dictionary
                        // first.
                        if (sender != IncomeTax)
                        {
                            Guid tmpGuid;
                            if (!Person.IncomeTax && BureauServer.ServerBLL.MissionIdFromEnumDictionary.TryGetValue(MissionEnum.IncomeTaxes, out tmpGuid))
                            {
                                Person.IncomeTax = App.BureauServerAPI.CustomerMissions.HasCustomerMission(Person.CustomerTaxId.Value, tmpGuid);
                            }
                        }
                    }
                    else if (sender == CustomerNo)
                    {
                        // Declining after a customer-number entry clears that number; declining
                        // from other fields leaves the data as it is.
                        Person.CustomerNo = String.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Create customer if NOT created and asked to do so.
        /// </summary>
        public bool CreateCustomerIfNeeded()
        {
            // Returns false only when the user cancels the create dialog or the server rejects the
            // insert or update; every other path, including a null person or no income-tax flag,
            // returns true.
            if (Person != null)
            {
                if (Person.IncomeTax)
                {
                    if (Person.CustomerTaxId == null)
                    {
                        List<Customer> customers = App.BureauServerAPI.Customers.GetCustomerFromPersonalNoOrCustomerNo(Person.PersonalNo, Person.CustomerNo, false);

                        // A customer is created when the personal number is not a valid personal
                        // number or no customer matches; with a valid number and at least one
                        // match nothing is done here.
                        if (!Person.PersonalNo.IsPersonalNo() || customers == null || customers.Count == 0)
                        {
                            // An empty customer number is filled with the next number from the
                            // bureau's StartCustomerNo; the dialog then shows it and may replace
                            // it.
                            if (Person.CustomerNo.IsEmpty())
                                Person.CustomerNo = CustomerDataManager.GetNextCustomerNo(App.CurrentSession.Bureau.StartCustomerNo, App.BureauServerAPI);

                            CreateIncomeTaxCustomerDialog dlg = new CreateIncomeTaxCustomerDialog(this.Person.CustomerNo);
                            if (dlg.ShowDialog(this) == DialogResult.Cancel)
                                return false;

                            Person.CustomerNo = dlg.CustomerNo;

                            //Create new Customer
                            PLCustomer custPL = new PLCustomer();
                            Customer customer = custPL.ServerBLL.Customers.GetNew();

                            // Same save-and-restore as in GetCustomerInfo, here around copying the
                            // person onto the new customer with CustomerId passed to the copy.
                            bool isNew = customer.IsNew;
                            bool isModified = customer.IsBusinessObjectModified;
                            BusinessObject orig = customer.OriginalBusinessObject;
                            List<UserField> userFields = customer.UserFields;
                            List<CustomerPerson> contactPersons = customer.CustomerPersons;

                            ObjectHelper.AssignViaReflection(customer, this.Person, "CustomerId");

                            //Restore important settings
                            customer.IsNew = isNew;
                            customer.IsBusinessObjectModified = isModified;
                            customer.OriginalBusinessObject = orig;
                            customer.UserFields = userFields;
                            customer.CustomerPersons = contactPersons;

                            // The customer becomes a private person with the personal number as
                            // OrgNo, the current user as responsible and the civil status chosen
                            // in the dialog.
                            customer.CustomerType = Customer.CustomerTypeEnum.Privatperson;
                            customer.OrgNo = Person.PersonalNo;
                            customer.ResponsibleProgramUserId = App.CurrentSession.ProgramUser.ProgramUserId;
                            customer.CivilStatus = dlg.CivilStatus;
                            
                            customer.MissionSelections.IncomeTaxes.HasMission = true;
                            customer.MissionSelections.IncomeTaxes.Responsible = new CustomerMissionSelections.RoleInfo(null, 
                                App.CurrentSession.ProgramUser.ProgramUserId, App.CurrentSession.ProgramUser.Signature, App.CurrentSession.ProgramUser.OnlineUserGuid, ProgramUser.RoleTypeEnum.Responsible);

                            // Respite follows the bureau default: a collective default gives
                            // BureauRespite, otherwise IndividualRespite; customers for which
                            // IsEnskildFirmaOrPrivatperson is false get ManualSignature.
                            if (customer.IsEnskildFirmaOrPrivatperson)
                                customer.RespiteType = App.CurrentSession.Bureau.DefaultCollectiveRespite ?
                                    Customer.RespiteTypeEnum.BureauRespite : Customer.RespiteTypeEnum.IndividualRespite;
                            else
                                customer.RespiteType = Customer.RespiteTypeEnum.ManualSignature;

                            // DefaultTaxOnADB on the bureau picks SRU; otherwise the media is
                            // PaperForm.
                            customer.RSVMedia = App.CurrentSession.Bureau.DefaultTaxOnADB ? Customer.RSVMediaEnum.SRU : Customer.RSVMediaEnum.PaperForm;

                            customer.ApplicationSelections.Applications[ApplEnum.Skatt].UsesApplication = true;

                            // The first fiscal year is the current calendar year: run in year Y,
                            // it spans 1 January Y to 31 December Y.
                            FiscalYear firstFiscalYear1 = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
                            firstFiscalYear1.StartDate = new DateTime(DateTime.Today.Year, 1, 1);
                            firstFiscalYear1.EndDate = new DateTime(DateTime.Today.Year, 12, 31);
                            customer.CreateFirstFiscalYears(firstFiscalYear1);

                            customer.IntegrateWithOtherApps = true;

                            Guid newCustomerId = Guid.Empty;
                            // Only a successful insert stores the new id on person and customer
                            // and asks the container to finish; a failure shows the status text
                            // and returns false with the person left unlinked.
                            OpStatus status = custPL.ServerBLL.Customers.Insert(customer, out newCustomerId);
                            if (status.IsOK)
                            {
                                Person.CustomerTaxId = newCustomerId;
                                customer.CustomerId = newCustomerId;

                                Container.FinishCreateCustomer(customer);
                            }
                            else
                            {
                                WPFUtil.Message.Message.Error(status.ToString());
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // The person already has a tax customer, which is updated only if it lacks
                        // the income-taxes mission; PrepareForUpdate is called before its fields
                        // change, and it then gets the same mission, responsible, respite and
                        // media settings as a new customer.
                        PLCustomer custPL = new PLCustomer();
                        Customer customer = custPL.ServerBLL.Customers.GetWithChildren(Person.CustomerTaxId.Value);
                        if (customer.MissionSelections.IncomeTaxes.HasMission == false)
                        {
                            customer.PrepareForUpdate();
                            customer.MissionSelections.IncomeTaxes.HasMission = true;
                            customer.MissionSelections.IncomeTaxes.Responsible = new CustomerMissionSelections.RoleInfo(null, 
                                App.CurrentSession.ProgramUser.ProgramUserId, App.CurrentSession.ProgramUser.Signature, App.CurrentSession.ProgramUser.OnlineUserGuid, ProgramUser.RoleTypeEnum.Responsible);

                            if (customer.IsEnskildFirmaOrPrivatperson)
                                customer.RespiteType = App.CurrentSession.Bureau.DefaultCollectiveRespite ?
                                    Customer.RespiteTypeEnum.BureauRespite : Customer.RespiteTypeEnum.IndividualRespite;
                            else
                                customer.RespiteType = Customer.RespiteTypeEnum.ManualSignature;

                            customer.RSVMedia = App.CurrentSession.Bureau.DefaultTaxOnADB ? Customer.RSVMediaEnum.SRU : Customer.RSVMediaEnum.PaperForm;

                            OpStatus status = custPL.ServerBLL.Customers.Update(customer);
                            if (!status.IsOK)
                            {
                                WPFUtil.Message.Message.Error(status.ToString());
                                return false;
                            }
                        }

                    }
                }
            }
            return true;
        }

        public void InvalidatePerson()
        {
            Person = null;
            // The recalc runs with a null sender, so none of the per-field lookups run; only
            // button enablement and the valid-content flags are refreshed.
            UserControl_PLRecalc(null, null);
        }

        /// <summary>
        /// Om du ska ändra grundinfo, använd funktion för att gå till kund eller kontaktkopplad kund.
        /// Inte alltid tillåtet att öppna kund om du saknar rättighet till att ändra information på personen.
        /// </summary>
        private bool UserCanChangePersonConnectedToCustomer()
        {
            // Checks run in order and the first match decides: a modified person, the change
            // authority or no person allow the change without a server call; otherwise the server
            // result decides, and false shows an error.
            if (Person != null && Person.IsBusinessObjectModified)
                return true;

            if (App.HasAuthority(AuthorityItemEnum.IsAllowToChangesPersonConnectedToCustomer))
                return true;

            if (Person == null)
                return true;

            if (!App.BureauServerAPI.Customers.HasRestrictedAccessToCustomer(App.CurrentSession.ProgramUser.ProgramUserId, Person.PersonId))
            {
                WPFUtil.Message.Message.Error(
                    "Du har inte behörighet att ändra kontakten, eftersom kontakten är kopplad till en kund som du inte arbetar med."
                );

                return false;
            }

            return true;
        }

        /// <summary>
        /// Bekräfta om man vill ändra uppdrag som kan få för följd automatiskt ändrad information om kontakt som är privatperson.
        /// </summary>
        public bool UserControl_PLQueryChange(object sender, RoutedEventArgs e)
        {
            // Returning false vetoes the change. Unticking IncomeTax is refused while the person
            // is linked to a tax customer, because the mission must be removed on that customer
            // first.
            if (sender == IncomeTax)
            {
                if (Person != null && Person.IncomeTax)
                {
                    if (Person.CustomerTaxId != null && IncomeTax.IsPressed)
                    {
                        WPFUtil.Message.Message.Error(
                            "Den här kontaktpersonen har även en kundpost med uppdraget deklaration. Om du vill ta bort privatdeklaration på kontakten måste du först välja bort uppdraget på kontaktens kundpost."
                        );
                        return false;
                    }
                }
            }

            // Dessa kan nås om man öppnar en kontakt i kontaktsökningen. Kontroll även nödvändig i PersonFormSUC.
            if (!UserCanChangePersonConnectedToCustomer())  
                return false;

            // För hittade kontakter (på andra bolag), uppdragsvalet ska vara spärrat i kontaktsökningen, men kolla det här också
            if (sender == IncomeTax && !App.HasAuthority(AuthorityItemEnum.NewCustomer))   
            {
                // Any change to the IncomeTax box, on or off, needs the NewCustomer authority.
                WPFUtil.Message.Message.Error("Du kan inte markera privatdeklaration eftersom du inte har behörighet att skapa en ny kund.");
                return false;
            }
            
            return true;
        }

        public void UserControl_PLChange(object sender, RoutedEventArgs e)
        {
            // The valid-content flags, which gate the phone and e-mail image buttons, are updated
            // only when the current main control is a CustomerMuc; otherwise they stay as they
            // were.
            if (App.CurrentMuc is CustomerMuc) // Ej prospekt.
            {
                if (sender == this.PhoneMobile)
                    this.PhoneMobile.HasValidContent = !this.PhoneMobile.Text.IsEmpty();

                if (sender == this.Email)
                    this.Email.HasValidContent = !this.Email.Text.IsEmpty();
            }
        }

        public void UserControl_PLRecalc(object sender, EventArgs e)
        {
            // The go-to-customer button is enabled only for a person linked to a tax customer.
            this.btnGotoCustomer.IsEnabled = this.Person != null && this.Person.CustomerTaxId != null;

            if (App.CurrentMuc is CustomerMuc) // Ej prospekt.
            {
                this.PhoneMobile.HasValidContent = !this.PhoneMobile.Text.IsEmpty();
                this.Email.HasValidContent = !this.Email.Text.IsEmpty();
            }

            // Ticking IncomeTax runs the customer lookup; unticking does nothing here.
            if (sender == this.IncomeTax)
            {
                if (this.Person != null && this.Person.IncomeTax)
                    GetCustomerInfo(sender);
            }

            if (sender == this.PersonalNo)
            {
                if (Person != null && !Person.PersonalNo.IsEmpty())
                {
                    // The person lookup runs first; only when it copied nothing, and the person
                    // has income tax or a tax customer, does the customer lookup follow.
                    if (!GetPersonInfo())
                    {
                        if (Person.IncomeTax || Person.CustomerTaxId != null)
                            GetCustomerInfo(sender);
                    }
                }
            }
            
            if (sender == this.CustomerNo)
            {
                if (Person != null && !Person.CustomerNo.IsEmpty())
                {
                    // Any non-empty customer number triggers the customer lookup, which clears the
                    // number if the user declines.
                    GetCustomerInfo(sender);
                }
            }
        }

        public void UserControl_PLStartEditing(object sender, RoutedEventArgs e)
        {
            return;
        }

        public void PhoneMobileBtn_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the field has content; the customer id array stays null when the
            // container has no current customer, otherwise it holds that one id.
            if (this.PhoneMobile.HasValidContent)
            {
                string[] phoneNrForSend = new string[] { this.Person.PhoneMobile };
                System.Guid[] customerId = null;
                System.Guid? cId = null;

                cId = this.Container.GetCurrentCustomer();

                if (cId != null)
                    customerId = new System.Guid[] { cId.Value };

                SMSSendDialog.ShowSMSSendDialog(this, phoneNrForSend, customerId, true);
            }
        }

        public void EmailBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.Email.HasValidContent)
            {
                // The text in the box is validated, but the recipient address and name come from
                // the Person object.
                if (this.Email.Text.IsValidEmail())
                {
                    Util.Mail.MapiMailMessage msg = new Util.Mail.MapiMailMessage();
                    msg.Recipients.Add(this.Person.Email, this.Person.DisplayName, Util.Mail.MapiMailMessage.RecipientType.To);
                    msg.ShowDialog();
                }
                else
                {
                    WPFUtil.Message.Message.Error("E-postadressen är ofullständig eller inte giltig.");
                }
            }
        }
    }
}
