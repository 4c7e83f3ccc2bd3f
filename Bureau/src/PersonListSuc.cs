/*
 * Shows a filterable list of persons in a data grid, with filter controls bound to the
 * PersonListSelection held by the PLPerson passed to the constructor. The constructor builds the
 * grid columns from a fixed field list plus the session's user field definitions, fills the combo
 * boxes and restores the stored selection from the app settings. Any selection property change
 * reaches PersonListSelection_PropertyChanged, which calls plPerson.RefreshAll and updates the
 * header and summary text. LockSelectionUpdate guards that path so that programmatic changes to
 * combos and properties do not start extra refreshes. The Loaded handler sets up column
 * persistence through columnUtil and, on later loads, processes data changes that were queued
 * while the control was not shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bureau.BureauUtil;
using System.Collections;
using System.Diagnostics;
using System.Windows.Documents;
using System.ComponentModel;
using Bureau.UserControls;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using Util.DataClasses;
using Util.DataTypeExtension;
using WPFUtil.DataGrid;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for PersonListSuc.xaml
    /// Selection and list suc
    /// </summary>
    public partial class PersonListSuc : ListSucBase
    {
        /// <summary>
        /// Set only by the constructor, and only after the early return for design or
        /// help-generation runs, so it stays null in those runs.
        /// </summary>
        private PLPerson _plPerson = null;
        public PLPerson plPerson {
            get { return _plPerson; }
            set { _plPerson = value; }
        }

        /// <summary>
        /// Reads through plPerson on every access, so it throws a NullReferenceException whenever
        /// plPerson is null.
        /// </summary>
        private PersonListSelection UserSelection { get { return plPerson.PersonListSelection; } }

        /// <summary>
        /// Static, so every instance of this control shares one sort order, which columnUtil.Init
        /// receives on each load.
        /// </summary>
        private static List<SortDescription> pldgSortDescriptions = null;
        protected override List<SortDescription> SortDescriptions
        {
            get { return pldgSortDescriptions; }
            set { pldgSortDescriptions = value; }
        }


        /// <summary>
        /// Hdr is the column header and Fld the bound property name; entries with Visible = false
        /// start hidden but can be chosen in the column dialog. The constructor appends user-field
        /// entries to this list before the columns are built, and Loaded hands the same list to
        /// columnUtil as the original set.
        /// </summary>
        public List<WPFUtil.DataGrid.ListFieldEntry> personFldList = new List<WPFUtil.DataGrid.ListFieldEntry>() {
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Förnamn", Fld = "FirstName", PixWidth = 200 },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Efternamn", Fld = "LastName", PixWidth = 200 },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Postadress rad 1", Fld = "Address", Visible = false },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Postadress rad 2", Fld = "Address2", Visible = false },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Postnummer", Fld = "ZipCode", Visible = false },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Ort", Fld = "City", Visible = false },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Land", Fld = "DisplayCountryName", PixWidth = 100, Visible = false },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Telefon", Fld = "Phone", PixWidth = 100 },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Telefon 2", Fld = "Phone2", Visible = false },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Mobiltelefon", Fld = "PhoneMobile", PixWidth = 100 },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Fax", Fld = "Fax", PixWidth = 100, Visible = false },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "E-post", Fld = "Email", PixWidth = 200 },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Personnummer", Fld = "PersonalNo", Visible = false, ValueConverter = WPFUtil.ValueConverters.OrgNoConverter.NullablePersNo },
            new WPFUtil.DataGrid.ListFieldEntry() { Hdr = "Privatdeklaration", Fld = "DisplayIncomeTax", Visible = false, ReadOnly = true, HorizontalAlignment = System.Windows.HorizontalAlignment.Center },
            };

        public PersonListSuc(PLPerson plPerson)
        {
            try
            {
                InitializeComponent();
                // Outside a running app, or while help ids are generated, only the XAML is built:
                // no data context, events or grid source are wired.
                if (!App.IsRunning || HelpUtil.IsDuringGenerateHelpIdFile)
                    return;
            }
            catch (System.Exception e)
            {
                // The exception is reported and then thrown again, so a failed construction still
                // fails for the caller.
                Util.Diagnostics.Debug.ExceptionAlert(e);
                throw e;
            }

            try
            {
                // Lets bindings in the XAML resolve against members of this control.
                surroundingElement.DataContext = this;

                this.plPerson = plPerson;
                Selection.DataContext = this.plPerson.PersonListSelection;
                columnUtil.InitHelper(new DataGridColumnUtilHelper());

                // Must come before Columns.Add so the grid also gets one column for each user
                // field definition.
                AddUserFieldAsListFieldEntries(personFldList, App.CurrentSession.PersonUserFieldDefinitionHandler.UserFieldDefinitions);

                personDataGrid.CanUserAddRows = false;
                personDataGrid.SelectionMode = DataGridSelectionMode.Single;

                WPFUtil.DataGrid.Columns.Add(personDataGrid, personFldList);

                personDataGrid.ItemsSource = plPerson.BusinessObjectList;

                // Subscribed before the manual call below and before LoadSelection, so the
                // property changes that follow go through the same handler.
                UserSelection.PropertyChanged += PersonListSelection_PropertyChanged;

                // Both pickers share one handler; PLRecalc later tells them apart by comparing the
                // sender.
                datePickerUserFieldValueFrom.SelectedDateChanged += datePicker_SelectedDateChanged;
                datePickerUserFieldValueTo.SelectedDateChanged += datePicker_SelectedDateChanged;

                datePickerUserFieldValueFrom.DataContext = UserSelection;
                datePickerUserFieldValueTo.DataContext = UserSelection;

                // The first entry, with Guid.Empty as its id, stands for no user field being
                // chosen and precedes the session's definitions in their given order.
                List<ComboBoxEntryGeneric<Guid, string>> userFieldDefinitionIdComboSource = new List<ComboBoxEntryGeneric<Guid, string>>();
                userFieldDefinitionIdComboSource.Add(new ComboBoxEntryGeneric<Guid, string>(Guid.Empty, "<Inget valt>"));

                foreach (UserFieldDefinition userFieldDefinition in App.CurrentSession.PersonUserFieldDefinitionHandler.UserFieldDefinitions)
                    userFieldDefinitionIdComboSource.Add(new ComboBoxEntryGeneric<Guid, string>(userFieldDefinition.UserFieldDefinitionId, userFieldDefinition.Name));

                UserFieldDefinitionIdCombo.ItemsSource = userFieldDefinitionIdComboSource;
                UserFieldDefinitionIdCombo.DisplayMemberPath = "Text";
                UserFieldDefinitionIdCombo.SelectedValuePath = "Id";

                // Raised by hand so the value controls get the visibility that matches the current
                // definition before the user touches anything. If the selection is not locked,
                // this also passes through the refresh part of the handler.
                PersonListSelection_PropertyChanged(this, new PropertyChangedEventArgs("UserFieldDefinitionId"));


                // Each entry pairs a RoleEnum value (Id, bound through SelectedValuePath) with the
                // label the combo shows (Text).
                List<ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>> comboSource = new List<ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>>() {
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.All, "<Alla>"), 
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.MainContact, "Huvudkontakt"), 
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.CEO, "VD"), 
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.ViceCEO, "Vice VD"),
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.FinanceManager, "Ekonomiansvarig"),
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.Authorized2Sign, "Firmatecknare"),
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.CompanyOwner, "Ägare/delägare"),
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.ChairMan, "Styrelseordförande"),
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.BoardMember, "Styrelseledamot"),  
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.DeputyBoardMember, "Styrelsesuppleant"),  
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.EmployeeRepresentative, "Arbetstagarrepresentant"),  
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.AuthorizedAuditor, "Auktoriserad revisor"),  
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.ApprovedAuditor, "Godkänd revisor"),  
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.DeputyAuditor, "Revisorssuppleant"),
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.AccountAuditor, "Redovisningskonsult"),  
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.Board, "Styrelse"),  
                    new ComboBoxEntryGeneric<PersonListSelection.RoleEnum, string>(PersonListSelection.RoleEnum.Auditors, "Revisorer")
                    };
                RoleCombo.ItemsSource = comboSource;
                RoleCombo.DisplayMemberPath = "Text";
                RoleCombo.SelectedValuePath = "Id";


                List<ComboBoxEntryGeneric<PersonListSelection.IncomeTaxEnum, string>> incomeTaxComboSource = new List<ComboBoxEntryGeneric<PersonListSelection.IncomeTaxEnum, string>>() {
                    new ComboBoxEntryGeneric<PersonListSelection.IncomeTaxEnum, string>(PersonListSelection.IncomeTaxEnum.All, "<Alla>"), 
                    new ComboBoxEntryGeneric<PersonListSelection.IncomeTaxEnum, string>(PersonListSelection.IncomeTaxEnum.Checked, "Ja"), 
                    new ComboBoxEntryGeneric<PersonListSelection.IncomeTaxEnum, string>(PersonListSelection.IncomeTaxEnum.NotChecked, "Nej")
                    };
                incomeTaxCombo.ItemsSource = incomeTaxComboSource;
                incomeTaxCombo.DisplayMemberPath = "Text";
                incomeTaxCombo.SelectedValuePath = "Id";


                // Fills the city combo from the server's saved cities. The display and value paths
                // are set right after, on the same Text/Id pattern as the other combos.
                SetupCityCombo();
                cityCombo.DisplayMemberPath = "Text";
                cityCombo.SelectedValuePath = "Id";



                // Restores the selection stored by SaveSelection in the program's user app
                // settings.
                UserSelection.LoadSelection(App.ProgramUserAppSettings.SelectionPerson);

                UpDateExpanderHeaderText();
                ShowSelectionText();
                Unloaded += PersonListSuc_Unloaded;
            }
            catch (Exception e)
            {
                Util.Diagnostics.Debug.ExceptionAlert(e);
                throw e;
            }
        }

        private void PersonListSuc_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// False until the first successful Loaded, which lets a later Loaded tell that the control
        /// is being shown again rather than for the first time.
        /// </summary>
        bool isLoadedCalled = false;
        private void PersonListSuc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.IsRunning)
                    return;

                // Suppresses plPerson refreshes while the control sets itself up; the finally
                // block turns this off again even after an exception.
                plPerson.SkipRefreshTemporarily = true;

                if (isLoadedCalled)
                {
                    // Locked so that property changes during the catch-up refresh do not start a
                    // second refresh through PersonListSelection_PropertyChanged.
                    UserSelection.LockSelectionUpdate = true;
                    HandlePendingDataAffectedEvents();
                    UserSelection.LockSelectionUpdate = false;
                }

                SelectionText.Content = GetSelectionText();
                ShowSelectionText();
                // Selects the first row when nothing is selected, so the grid opens with a current
                // person.
                if (personDataGrid.SelectedIndex == -1)
                    personDataGrid.SelectedIndex = 0;
                // plPerson asks columnUtil which columns to display, which ties the data it loads
                // to the user's column choice.
                plPerson.GetListOfColumnsToDisplayHandler = columnUtil.GetListOfColumnsToDisplayHandler;

                columnUtil.OriginalListFieldEntries = personFldList;
                // Passes the shared static sort descriptions, a validator that runs when columns
                // are chosen, and a callback that runs after the columns change. No grouping
                // source is given.
                columnUtil.Init(personDataGrid,
                                null, //No IGroupable
                                "PLS_PDG",
                                pldgSortDescriptions,
                                new WPFUtil.DataGridColumnUtil.SelectListColumnsDialog.ValidateSelectedColumnsDelegate(ValidateSelectedColumnsHandler),
                                new WPFUtil.DataGridColumnUtil.DataGridColumnUtil.DataGridColumnsChanged(DataGridColumnsChangedHandler));
                isLoadedCalled = true;
            }
            catch (System.Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
            finally
            {
                plPerson.SkipRefreshTemporarily = false;
            }
        }

        /// <summary>
        /// Returns true when at least one selected column has Fld FirstName or LastName. For
        /// example, a choice of only Phone and Email shows an error and returns false, as does an
        /// empty selection.
        /// </summary>
        internal bool ValidateSelectedColumnsHandler(IEnumerable<WPFUtil.DataGrid.ListFieldEntry> selectedColumns)
        {
            bool foundFirstNameColumn = false;
            foreach (WPFUtil.DataGrid.ListFieldEntry listFieldEntry in selectedColumns)
            {
                if (listFieldEntry.Fld.StrEq("FirstName") || listFieldEntry.Fld.StrEq("LastName"))
                    foundFirstNameColumn = true;
            }
            if (!foundFirstNameColumn)
            {
                WPFUtil.Message.Message.Error("Någon av kolumnerna Förnamn eller Efternamn måste finnas med i listan över valda kolumner.");
                return false;
            }
            return true; 
        }


        internal void DataGridColumnsChangedHandler()
        {
            // plPerson reads the displayed columns through GetListOfColumnsToDisplayHandler, so
            // the list is reloaded after each column change.
            plPerson.RefreshAll();
        }

        /// <summary>
        /// Rebuilds the city items from the saved cities on the server, with "&lt;Alla&gt;" first
        /// as the entry for all cities, and keeps the previous choice when it is still present.
        /// </summary>
        private void SetupCityCombo()
        {
            List<string> cities = App.BureauServerAPI.Persons.GetSavedCities();

            //Refresh cities 
            List<ComboBoxEntryGeneric<string, string>> comboCitySource = new List<ComboBoxEntryGeneric<string, string>>();
            comboCitySource.Add(new ComboBoxEntryGeneric<string, string>("<Alla>", "<Alla>"));

            foreach (String city in cities)
                comboCitySource.Add(new ComboBoxEntryGeneric<string, string>(city, city));

            // With nothing chosen yet, "<Alla>" is used, so the first fill selects the all-cities
            // entry.
            string selected = "<Alla>";
            if (cityCombo.SelectedValue != null)
                selected = cityCombo.SelectedValue.ToString();

            // The caller's lock state is saved and restored instead of being reset to false, so a
            // call made while the selection is already locked stays locked.
            bool temporarySkipSelectionPropertyChanged = UserSelection.LockSelectionUpdate;
            UserSelection.LockSelectionUpdate = true;
            cityCombo.ItemsSource = comboCitySource;
            // If the previously chosen city is no longer among the saved cities, no entry matches
            // and SelectedValue is not set here.
            foreach (ComboBoxEntryGeneric<String, String> comboBoxEntry in comboCitySource)
                if (comboBoxEntry.Id.Equals(selected))
                {
                    cityCombo.SelectedValue = selected;
                    break;
                }
            UserSelection.LockSelectionUpdate = temporarySkipSelectionPropertyChanged;
        }

        internal override void RefreshSuc()
        {
            // A refresh request from outside only reloads the city list.
            SetupCityCombo();
        }


        private void UpdateUserSelection()
        {
            int refreshAllTrace;
            // Each of the two steps sits between a PerformanceTestStart/Stop pair, which times the
            // refresh and the text update separately.
            refreshAllTrace = Util.Diagnostics.Trace.PerformanceTestStart("UpdateUserSelection RefreshAll");
            plPerson.RefreshAll();
            Util.Diagnostics.Trace.PerformanceTestStop(refreshAllTrace);

            int selectionTextTrace;
            selectionTextTrace = Util.Diagnostics.Trace.PerformanceTestStart("UpdateUserSelection SelectionText");
            SelectionText.Content = GetSelectionText();
            Util.Diagnostics.Trace.PerformanceTestStop(selectionTextTrace);
        }

        private void UpDateExpanderHeaderText()
        {
            selectionExpander.Header = UserSelection.GetExpanderHeaderText();
        }

        private void PersonListSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This first part only reacts to a change of the chosen user field definition and sets
            // up which value controls fit its data type.
            if (e.PropertyName.Equals("UserFieldDefinitionId"))
            {
                if (UserSelection.UserFieldDefinition != null && UserSelection.UserFieldDefinition.Type == UserFieldDefinition.DataTypeEnum.Alternative)
                {
                    List<ComboBoxEntryGeneric<string, string>> comboSource = new List<ComboBoxEntryGeneric<string, string>>();
                    // Alternatives are separated by ';'. For example, "A;B;C" gives three entries
                    // with equal Id and Text, and "A;;B" gives an empty entry in the middle.
                    foreach (string alternative in UserSelection.UserFieldDefinition.Alternatives.Split(';'))
                        comboSource.Add(new ComboBoxEntryGeneric<string, string>(alternative, alternative));

                    UserFieldTextValueCombo.ItemsSource = comboSource;
                    UserFieldTextValueCombo.DisplayMemberPath = "Text";
                    UserFieldTextValueCombo.SelectedValuePath = "Id";
                    // The default value is set under lock, and the earlier lock state is restored
                    // in finally, so this programmatic choice does not start a refresh.
                    bool selectionLocked = UserSelection.LockSelectionUpdate;
                    try
                    {
                        UserSelection.LockSelectionUpdate = true;
                        UserFieldTextValueCombo.SelectedValue = UserSelection.UserFieldDefinition.DefaultValue;
                    }
                    finally
                    {
                        UserSelection.LockSelectionUpdate = selectionLocked;
                    }
                }

                // Alternative uses the combo; Text and NotSelected show the text box, but it is
                // enabled only for Text.
                UserFieldTextValueCombo.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Alternative) ? Visibility.Visible : Visibility.Hidden;
                UserFieldTextValue.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Text) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.NotSelected) ? Visibility.Visible : Visibility.Hidden;
                UserFieldTextValue.IsEnabled = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Text);

                // Date, Amount and Number show the From/To labels. Date uses the date pickers,
                // Amount and Number use the text boxes. From controls use Hidden and keep their
                // layout space; To controls use Collapsed. For example, a Date field shows both
                // labels and both pickers and hides UserFieldValueFrom/To.
                UserFieldFromLabel.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Hidden;
                datePickerUserFieldValueFrom.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ? Visibility.Visible : Visibility.Hidden;
                UserFieldValueFrom.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Hidden;
                UserFieldToLabel.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Collapsed;
                datePickerUserFieldValueTo.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Date) ? Visibility.Visible : Visibility.Collapsed;
                UserFieldValueTo.Visibility = UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Amount) || UserSelection.IsUserFieldValueControlVisible(UserFieldDefinition.DataTypeEnum.Number) ? Visibility.Visible : Visibility.Collapsed;
            }

            // This second part runs for every property, including UserFieldDefinitionId, unless
            // the selection is locked.
            if (!UserSelection.IsSelectionLockedForUpdate())
            {
                int perfTest = Util.Diagnostics.Trace.PerformanceTestStart("PersonListSelection_PropertyChanged");
                try
                {
                    // Locked while UseSelectionRB is set, so the change it raises re-enters this
                    // handler without refreshing.
                    UserSelection.LockSelectionUpdate = true;
                    // When the filter is not in use, any change except the radio button itself
                    // sets the radio button to "use selection", so the changed filter applies.
                    if (!UserSelection.UseSelection && !e.PropertyName.Equals("UseSelectionRB"))
                        UserSelection.UseSelectionRB = PersonListSelection.RBUseSelection.UseSelection;
                }
                catch
                {
                }
                finally
                {
                    // The refresh, header update and scroll run in finally, so they happen even
                    // when setting the radio button fails, whose exception the empty catch drops.
                    UserSelection.LockSelectionUpdate = false;
                    int updateUserSelectionTrace = Util.Diagnostics.Trace.PerformanceTestStart("PersonListSelection_PropertyChanged UpdateUserSelection");
                    UpdateUserSelection();
                    Util.Diagnostics.Trace.PerformanceTestStop(updateUserSelectionTrace);
                    int expanderHeaderTrace = Util.Diagnostics.Trace.PerformanceTestStart("PersonListSelection_PropertyChanged UpDateExpanderHeaderText");
                    UpDateExpanderHeaderText();
                    Util.Diagnostics.Trace.PerformanceTestStop(expanderHeaderTrace);
                    // Keeps the selected row visible after the list has been reloaded.
                    personDataGrid.ScrollIntoViewSelectedFix();
                }
                Util.Diagnostics.Trace.PerformanceTestStop(perfTest);

            }
        }


        /// <summary>
        /// Handles incoming 'SavedEvent' notification, added by AddCustomEventHandlers.
        /// </summary>
        public override void HandleCustomEventSetup(bool add)
        {
            // SavedEvent is static on PLBase and holds a reference to this control while
            // subscribed, so a call with add = false is needed to detach it.
            if (add)
                PLBase.SavedEvent += Handle_SavedEvent;
            else
                PLBase.SavedEvent -= Handle_SavedEvent;
            base.HandleCustomEventSetup(add);
        }
        /// <summary>
        /// Called by the 'Saved' event inside Persons.
        /// </summary>
        public void Handle_SavedEvent()
        {
            // Rebuilds the city list from the server when the Contains check on the combo's items
            // fails for the selected person's city.
            if (plPerson.Selected != null && !cityCombo.Items.Contains(plPerson.Selected.City))
            {
                SetupCityCombo();
            }
        }

        /// <summary>
        /// When focus leaves, the typed text is normalized: a parsed date is shown in short date
        /// form, a parsed empty value clears the text, and text that does not parse is left as
        /// typed.
        /// </summary>
        private void datePicker_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DatePicker datePicker = sender as DatePicker;
            DateTime? dateTime = null;
            if ((datePicker != null) && datePicker.Text.TryParseDateTime(ref dateTime))
            {
                if (dateTime.HasValue)
                    datePicker.Text = dateTime.Value.ToShortDateString();
                else
                    datePicker.Text = string.Empty;
            }
        }

        private void datePicker_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DatePicker datePicker = sender as DatePicker;
            if (datePicker != null && !e.Handled)
            {
                // Enter, Space and Escape apply the same normalization as losing focus, with the
                // "d" pattern, which is the current culture's short date form, and then close the
                // drop-down.
                if (e.Key == Key.Enter || e.Key == Key.Space || e.Key == Key.Escape)
                {
                    DateTime? dateTime = null;
                    if (datePicker.Text.TryParseDateTime(ref dateTime))
                    {
                        if (dateTime.HasValue)
                            datePicker.Text = dateTime.Value.ToString("d");
                        else
                            datePicker.Text = string.Empty;
                    }
                    datePicker.IsDropDownOpen = false;
                }
            }
        }


        /// <summary>
        /// Passes the change through pLRecalcableHelper's query, change and recalc steps in that
        /// order; the PLRecalc override below copies the picked dates into the selection.
        /// </summary>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            pLRecalcableHelper.PLQueryChange_Fix(sender, e);
            pLRecalcableHelper.PLChange_Raise_Fix(sender, e);
            pLRecalcableHelper.PLRecalc_Raise_Fix(sender, e);
        }

        private string GetSelectionText()
        {
            return UserSelection.SelectionText;
        }

        private void ShowSelectionText()
        {
            // The summary panel shows only while a selection is in use and the expander is
            // collapsed; with no selection in use, or with the expander open, it is collapsed.
            bool condition = UserSelection.UseSelection && !selectionExpander.IsExpanded;
            SelectionUsedPanel.Visibility = condition ? Visibility.Visible : Visibility.Collapsed;
        }

        //Argument -selection box becomes visible
        private void SelectionImage_Click(object sender, MouseButtonEventArgs e)
        {
            selectionExpander.IsExpanded = true;
        }

        private void btnResetSelection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the user cancels the save prompt, nothing is reset.
                if (App.QuerySave().IsCanceled)
                    return;

                // The pickers are cleared by hand before ResetSelection; PLRecalc later turns a
                // cleared picker into an empty value string.
                datePickerUserFieldValueFrom.SelectedDate = null;
                datePickerUserFieldValueTo.SelectedDate = null;

                UserSelection.ResetSelection();
            }
            catch (System.Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
            // Reached only when the reset succeeded, since an exception is thrown again above.
            UpdateUserSelection();
            UpDateExpanderHeaderText();
        }

        private void CollapseSelection(object sender, RoutedEventArgs e)
        {
            // The selection text is shown only while collapsed, and ExpandSelection clears it.
            SelectionText.Content = GetSelectionText();
            ShowSelectionText();
        }

        private void ExpandSelection(object sender, RoutedEventArgs e)
        {
            SelectionText.Content = string.Empty;
            ShowSelectionText();
        }


        public void SaveSelection()
        {
            // Counterpart of LoadSelection in the constructor; the settings object is cast to the
            // concrete ProgramUserAppSettings type.
            UserSelection.Store((ProgramUserAppSettings)App.ProgramUserAppSettings);
        }

        /// <summary>
        /// Called when the control is loaded again, refreshes the list if needed.
        /// </summary>
        private void HandlePendingDataAffectedEvents()
        {
            // Refreshes at most once. If App.SkipRefresh is false, it refreshes unconditionally;
            // otherwise it refreshes only when some queued event concerns Person. For example,
            // with SkipRefresh set and three queued Person events, RefreshAll runs once.
            bool hasCalledAnyRefresh = false;
            if (!App.SkipRefresh)
            {
                plPerson.RefreshAll();
                hasCalledAnyRefresh = true;
            }
            if (pendingDataAffectedEvents != null)
            {
                foreach (WPFUtil.Events.DataAffectedEventArgs daea in pendingDataAffectedEvents)
                {
                    if (daea.AffectedDataType == typeof(BureauServer.BusinessObjects.Person) && !hasCalledAnyRefresh)
                    {
                        plPerson.RefreshAll();
                        hasCalledAnyRefresh = true;
                    }
                }
                // The queue is cleared whether or not a refresh ran, so each queued event is
                // handled by one load only.
                pendingDataAffectedEvents = null;
            }
        }
        
        public override ExtDataGrid ListDataGrid
        {
            get { return personDataGrid; }
        }

        /// <summary>
        /// Handles PropertyChanged event of the underlying BusinessObject.
        /// </summary>
        public void HandlePLPerson_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateListboxHandler( sender, e, plPerson);
            // Updates the row count label after each property change of the list model.
            if (plPerson.BusinessObjectList != null)
                NoOfPersonsLabel.Content = plPerson.BusinessObjectList.Count.ToString();
        }

        private void PersonDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListSucDataGrid_PreviewMouseLeftButtonDown(sender, e);
        }

        private void PersonDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised while sort descriptions are added are ignored, so they do
            // not move the model's current person.
            if (ExtDataGrid.SkipSelectionChangedDuringSortDescriptionsAdd)
                return;
            // Keeps plPerson's selected index in step with the grid by mapping the selected row
            // back to its position in the business object list.
            plPerson.EntityListSelectedIndex = plPerson.GetBOIndexFromBusinessObject(personDataGrid.SelectedItem);
        }

        private void DataGridAddColumn(object sender, RoutedEventArgs e)
        {
        }


		public override bool PLQueryChange(object sender, RoutedEventArgs e)
		{
            // Returning false stops the change when the user cancels the save prompt; otherwise
            // the base decides.
            if (App.QuerySave().IsCanceled)
                return false;
			return base.PLQueryChange(sender, e);
		}
        public override void PLRecalc(object sender, EventArgs e)
        {
            // The base runs first. Then a changed date picker is written into the selection as ISO
            // date text, and a cleared picker is written as an empty string, which raises the
            // selection's property change and refreshes the list.
            base.PLRecalc(sender, e);
            if (sender == datePickerUserFieldValueFrom)
            {
                if (datePickerUserFieldValueFrom.SelectedDate.HasValue)
                    UserSelection.UserFieldValueFrom = datePickerUserFieldValueFrom.SelectedDate.Value.ToStringISODate();
                else
                    UserSelection.UserFieldValueFrom = string.Empty;
            }
            else if (sender == datePickerUserFieldValueTo)
            {
                if (datePickerUserFieldValueTo.SelectedDate.HasValue)
                    UserSelection.UserFieldValueTo = datePickerUserFieldValueTo.SelectedDate.Value.ToStringISODate();
                else
                    UserSelection.UserFieldValueTo = string.Empty;
            }
        }
    }
}
