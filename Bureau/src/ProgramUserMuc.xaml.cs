using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using static BureauServer.ServerBLL;
using BureauServer.BusinessObjects;

using WPFUtil.Message;
using WPFUtil.Events;
using WPFUtil.Controls;
using WPFUtil.DataGrid;
using WPFUtil.Command;

using Util.DataClasses;
using Util.DataTypeExtension;

using ButtonEnabledLogic = WPFUtil.MucSupport.MucPopUpWindow.ButtonPanel.ButtonEnabledLogic;


using Bureau.KlientDLL;
using Bureau.BureauUtil;
using Bureau.Dialogs;

using System.ComponentModel;
using System.Windows.Threading;


namespace Bureau
{
    /// <summary>
    /// Interaction logic for ProgramUserMuc.xaml
    /// </summary>
    public partial class ProgramUserMuc : ListFormMucBase
    {
        #region Member data

        /// <summary>
        /// Set in the finally block of the Loaded handler, so it is false only during the first
        /// Loaded call of this instance, even when that call throws.
        /// </summary>
        private Boolean _isLoadedCalled = false;

        #endregion Member data

        #region MUC Helpers

        private PLProgramUser plProgramUser
        {
            get { return (PLProgramUser)this.pLBase; }
        }
        private ProgramUserListSuc listSuc
        {
            get
            {
                return (ProgramUserListSuc)this.sucList;
            }
        }
        private ProgramUserFormSuc formSuc
        {
            get
            {
                return (ProgramUserFormSuc)this.sucForm;
            }
        }
        #endregion

        #region ListFormMucBase abstract implementations

        protected override Grid GetGridSucXamlObject()
        {
            return this.contentControlGrid;
        }

        protected override ContentControl GetListSucXamlObject()
        {
            return this.listContentControl;
        }

        protected override ContentControl GetFormSucXamlObject()
        {
            return this.formContentControl;
        }

        protected override GridLength GetListFormRatioList()
        {
            return new GridLength(((App)Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioProgramUserList, GridUnitType.Star);
        }

        protected override GridLength GetListFormRatioForm()
        {
            return new GridLength(((App)Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioProgramUserForm, GridUnitType.Star);
        }

        protected override void SetLastListFormMode(ChangeContent cc)
        {
            ((App)Application.Current).LocalSettings.UserInterfaceSettings.LastListFormModeProgramUser = cc;
        }

        protected override RadioButton GetListAndFormRBXamlObject()
        {
            return this.ListAndFormRB;
        }

        protected override RadioButton GetListOnlyRBXamlObject()
        {
            return this.ListOnlyRB;
        }

        protected override RadioButton GetFormOnlyRBXamlObject()
        {
            return this.FormOnlyRB;
        }

        protected override WPFUtil.DBFieldSupport.DBFieldComboDialog GetMucSearchCombo()
        {
            return this.mucSearchCombo;
        }

        public ProgramUserMuc()
        {
            try
            {
                InitializeComponent();

                // Exit if designer
                if (!App.IsRunning) return;
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                // "throw ex" resets the stack trace to this line; the alert above is the only
                // place the original trace is shown.
                throw ex;
            }

            try
            {
                _hotBarItemName = "DisplayProgramUsers";
                pLBase = new PLProgramUser();

                // Init sökkombo
                SetUpSearchCombo("ProgramUserId", new List<ListFieldEntry>()
                {
                    new ListFieldEntry() { Hdr = "Signatur", Fld = "Signature" },
                    new ListFieldEntry() { Hdr = "Förnamn", Fld = "FirstName" },
                    new ListFieldEntry() { Hdr = "Efternamn", Fld = "LastName" }
                });
                // The helper is set here in the constructor, while the columns are initialised
                // with the "PUCD" key in Loaded, so the helper exists before Init uses it.
                GetMucSearchCombo().ColumnUtil.InitHelper(new DataGridColumnUtilHelper());

                sucList = new ProgramUserListSuc(this, plProgramUser);
                sucForm = new ProgramUserFormSuc(this, plProgramUser);

                // Help id generation only needs the controls placed in the content controls; event
                // wiring and restoring the last layout are skipped.
                if (HelpUtil.IsDuringGenerateHelpIdFile)
                {
                    this.listContentControl.Content = sucList;
                    this.formContentControl.Content = sucForm;
                    return;
                }

                // Muc, form and list actions all go to the one ExecuteCommand handler, so a
                // command behaves the same whichever part raised it.
                base.MucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(this.ExecuteCommand);
                this.formSuc.SucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(this.ExecuteCommand);
                this.listSuc.SucExecuteMucAction += new ExecuteMucActionRoutedEventHandler(this.ExecuteCommand);

                // Both sucs listen to the same PL object, so a property change, such as a new
                // selection, reaches the list and the form together.
                plProgramUser.PropertyChanged += new PropertyChangedEventHandler(this.listSuc.HandlePLProgramUser_PropertyChanged);
                plProgramUser.PropertyChanged += new PropertyChangedEventHandler(this.formSuc.HandlePLProgramUser_PropertyChanged);

                // Restores the list/form layout last saved through SetLastListFormMode.
                ShowSucContent(((App)Application.Current).LocalSettings.UserInterfaceSettings.LastListFormModeProgramUser);
            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        private void ProgramUserMuc_Loaded(Object sender, RoutedEventArgs e)
        {
            // Captured by the dispatcher callback below, so the value read there is the one fixed
            // in this Loaded call, not a later one.
            Boolean selectFirstRecordAfterLoad = false;
            try
            {
                // Exit if designer
                if (!App.IsRunning) return;

                // HideContextMenu
                ApplicationMainWindow.HideContextMenu(this.ListAndFormRB.ContextMenu);

                // Set Popup window to dialogstyle
                if (this.ContainerMucPopUpWindow != null)
                {
                    // Only set when the muc is shown in a popup window; embedded in the main
                    // window it has no container window to style.
                    this.ContainerMucPopUpWindow.WindowStyle = System.Windows.WindowStyle.ThreeDBorderWindow;

                    // Visa button panel med OK och Avbryt
                    this.ContainerMucPopUpWindow.ShowButtonPanel(WPFUtil.MucSupport.MucPopUpWindow.ButtonPanelPosition.Bottom);
                }

                // Init base class controls
                base.ListFormMucBase_Loaded(sender, e);

                // Init sökkombo
                this.mucSearchCombo.ColumnUtil.Init(this.mucSearchCombo, "PUCD", null);
                // Starts every load with an empty search text, so a previous search does not
                // filter the new view.
                this.mucSearchCombo.ClearText();

                // When the user is using normal startup flow the EntityListSelectedIndex has not yet
                // been set. Selecting the first record is done in the base class by setting the EntityListSelectedIndex
                // to 0. But base class assumes that the index is already set and does not select it if it 
                // already has a value.
                // New solution: Only if the ModuleControl is created for the first time, selectFirstRecordAfterLoad = true
                // since this is the only time the index may have an undefined value.
                if(!_isLoadedCalled)
                    selectFirstRecordAfterLoad = true;

                // Because the above, this chunk of code should come in the below seemingly incorrect order.
                // The datacontext has to be set before the data is refreshed or new logins won't have
                // any data in the list in the background for a while. The datagrid also isn't refreshed
                // in startup.
                this.Dispatcher.BeginInvoke(new DispatcherOperationCallback(delegate(object param)
                {
                    // The selection seems to be lost sometimes by an earlier event that runs once the window has been loaded, thus
                    // setting the selection again here to the first item.
                    if (this.listSuc.programUserDataGrid.SelectedIndex == -1 || selectFirstRecordAfterLoad == true)
                        this.listSuc.programUserDataGrid.SelectedIndex = 0;
                    return null;
                }),
                DispatcherPriority.Background, null);


            }
            catch (Exception ex)
            {
                Util.Diagnostics.Debug.ExceptionAlert(ex);
                throw ex;
            }
            finally
            {
                _isLoadedCalled = true;
            }
            
        }


        /// <summary>
        /// Stores the star heights of rows 0 and 2 of contentControlGrid, which
        /// GetListFormRatioList/Form read back as star values on the next open. Example: heights 2*
        /// and 1* give a list twice as tall as the form.
        /// </summary>
        override public void Closing()
        {
            ContentControl upper = this.GetListSucXamlObject();
            ContentControl lower = this.GetFormSucXamlObject();

            if (upper != null)
                ((App)Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioProgramUserList = this.contentControlGrid.RowDefinitions[0].Height.Value;
            if (lower != null)
                ((App)Application.Current).LocalSettings.UserInterfaceSettings.ListFormRatioProgramUserForm = this.contentControlGrid.RowDefinitions[2].Height.Value;
        }

        /// <summary>
        /// Only bureaus that use Online sync staff when the muc is activated; the selected user is
        /// passed so it can be handled first.
        /// </summary>
        override public void Activate()
        {
            // If we are logged in and the Bureau uses Online
            if (App.CurrentSession.Bureau != null && App.CurrentSession.Bureau.UsesOnline)
            {
                // If OnlineUtil.ManageEmployees can fix the situation
                Boolean hasUpdated;
                OnlineUtil.ManageEmployees(this, plProgramUser.Selected, out hasUpdated);

                // Do a list refresh if the function has fixed things.
                if (hasUpdated)
                    OnPropertyChanged("BusinessObjectList");
                
            }
        }

        /// <summary>
        /// Print is bound alongside the base bindings; with add false the same binding is removed.
        /// </summary>
        override public void HandleCustomCommandBindings(Boolean add)
        {
            HandleCustomCommandBinding(new CustomCommandBinding(this, CustomCommands.Print,
                new ExecutedRoutedEventHandler(HandlePrintExecuted), new CanExecuteRoutedEventHandler(HandlePrintCanExecute)), add);

            base.HandleCustomCommandBindings(add);
        }

        protected override String ExportListTitle
        {
            get { return "Medarbetare"; }
        }

        #endregion

        #region Customcommand Handlers

        /// <summary>
        /// Kör en utskrift
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandlePrintExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            HandlePrint();
        }

        /// <summary>
        /// Visar utskriftsdialogen och skriver ut valt underlag
        /// </summary>
        private void HandlePrint()
        {
            // Pending edits must be saved or discarded first, so printing reads stored data;
            // Cancel in the save query aborts the print.
            if (this.QuerySave().IsCanceled == true) return;

            PrintSelectionDialog dialog = new PrintSelectionDialog(PrintSelectionDialog.TypeOfPrintSelectionEnum.ProgramUser);
            // Från huvudprogrammet returneras till att börja med, Programanvändaruppgifter. Om programanvändaren
            // har fokus i arbetsuppgiftsfliken då detta val görs så ska det ändras till Sammanställning av vald programanvändares arbetsuppgifter (hanteras i Print.cs också, men
            // det fixar inte om fel utskriftstyp valts).
            //
            if (this.formSuc.ProgramUserWorkItemsTabItemIsSelected == true) // Kolla först om verksamhetstabben är vald. Om det är den, så ska standardval vara en sammanställning av vald programanvändares arbetsuppgifter.
                dialog.SetDefaultProgramUserToDo(); // val på sammanställning av vald programanvändares arbetsuppgifter.

            if (dialog.ShowDialog(this) == WPFUtil.Enums.DialogResult.Cancel)
                return;
            using (new WPFUtil.Cursor.WaitCursor())
            {
                switch (dialog.TypeOfPrint)
                {
                    case PrintSelectionDialog.TypeOfPrintEnum.List:
                        Print.PrintDataGrid(this.listSuc.programUserDataGrid, dialog.PrintSelectedRecord, "Medarbetare",
                            "#ordning#",
                            this.listSuc.showInactiveCheckBox.IsChecked == true ? "Visar även inaktiva medarbetare" : String.Empty,
                            "Vald medarbetare",
                            String.Empty,
                            "Antal medarbetare: %d", false, String.Empty, dialog.OutputDevice, dialog.PrintPreview);
                        break;
                    case PrintSelectionDialog.TypeOfPrintEnum.Form:
                        if (dialog.PrintSelectedRecord == true)
                        {
                            ProgramUserPrint lp = new ProgramUserPrint();

                            var s = new StringBuilder();
                            Print.AddCompanyNameAndOrgNoToSettings(ref s);
                            Print.StrAppendWithSep(s, '\t', "PrintDataHeader=" + "Medarbetare");
                            Print.StrAppendWithSep(s, '\t', "SelectionText=" + "Vald medarbetare");

                            lp.PrintOneItem(s.ToString(), this.listSuc.programUserDataGrid.SelectedItem, dialog.OutputDevice, dialog.PrintPreview, "Medarbetaruppgifter");
                        }
                        else
                        {
                            ProgramUserPrint lp = new ProgramUserPrint();

                            var s = new StringBuilder();
                            Print.AddCompanyNameAndOrgNoToSettings(ref s);
                            Print.StrAppendWithSep(s, '\t', "PrintDataHeader=" + "Medarbetare");
                            Print.StrAppendWithSep(s, '\t', "SelectionText=" + (this.listSuc.showInactiveCheckBox.IsChecked == true ? "Visar även inaktiva medarbetare" : String.Empty));

                            lp.PrintAllDataGridItems(s.ToString(), this.listSuc.programUserDataGrid, dialog.OutputDevice, dialog.PrintPreview, "Medarbetaruppgifter");

                        }
                        break;
                    case PrintSelectionDialog.TypeOfPrintEnum.ProgramUserToDo:
                        List<ColDef> cdefs = Utilities.GetColumnDefinitions(this.formSuc.workItemsUserCtrl.dataGridWorkItems);
                        // Searches from the end and removes only the first "CheckMark" column
                        // found, so the checkbox column is left out of the printed tasks.
                        for (int i = cdefs.Count - 1; i >= 0; i --)
                        {
                            if (cdefs[i].Fld.StrEq("CheckMark"))
                            {
                                cdefs.RemoveAt(i);
                                break;
                            }
                        }
                        if (this.listSuc.programUserDataGrid.SelectedItem == null) break;
                        String text = Utilities.GetItemsAsTabbedString(this.formSuc.workItemsUserCtrl.dataGridWorkItems, cdefs);
                        // Casts SelectedItem to ProgramUser three times for the title, so this
                        // print case needs a selected row.
                        Print.PrintDataGrid(cdefs, text, false, "Arbetsuppgifter för " + ((BureauServer.BusinessObjects.ProgramUser)(this.listSuc.programUserDataGrid.SelectedItem)).FirstName + " " + ((BureauServer.BusinessObjects.ProgramUser)(this.listSuc.programUserDataGrid.SelectedItem)).LastName + " (" + ((BureauServer.BusinessObjects.ProgramUser)(this.listSuc.programUserDataGrid.SelectedItem)).Signature + ")", 
                            "#ordning#",
                            String.Empty,
                            "Vald medarbetare",
                            String.Empty,
                            "Antal: %d", true, String.Empty, dialog.OutputDevice, dialog.PrintPreview);
                        break;

                }
            }

            // Save print settings
            ((App)Application.Current).LocalSettings.PrintSettings.Save();
        }

        private void HandlePrintCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Print is enabled whenever the PL object exists; the row and data checks are made in
            // the print routines.
            e.CanExecute = this.plProgramUser != null;
        }

        #endregion

        /// <summary>
        /// Default NewRecord för BusinessObject:s medarbetarRecord
        /// </summary>
        protected override Boolean NewRecord(Boolean copySelected)
        {
            // The save query is shown only when there are pending changes; cancelling it stops the
            // new record.
            if(this.HasPendingChanges() && QuerySave().IsCanceled == true) return false;

            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
                return false;

            // Kontrollera först att vi inte överskrider antalet licenser.
            if (BureauServer.AppInfo.LicenseInfo.IsMaxUsersExceeded(plProgramUser.BusinessObjectList as ListOfProgramUsers, null))
            {
                // Gå inte vidare, visa felmeddelande.
                Message.Error("Antalet aktiva medarbetare överstiger det tillåtna antalet licenser och fler medarbetare kan därför inte skapas. Medarbetare som inte längre behöver kunna logga in i Nordkontor Pro kan markeras som ej aktiva i medarbetarregistret alternativt kontakta Nordkontor för nytt licensnummer, tel 000-000 00 00.");
                return false;
            }

            // Create an actual new record
            plProgramUser.PrepareNewRecord();
            ProgramUser pu = plProgramUser.ServerBLL.ProgramUsers.GetNew();
            this.plProgramUser.Selected = pu;

            // Start editing the new record
            plProgramUser.Handle_StartEditing(this, new RoutedEventArgs());

            // Automatiskt satt om det är första medarbetaren.
            if (plProgramUser.BusinessObjectList.Count == 0)
                pu.AccessRights = (short)ProgramUser.AccessRightsEnum.BureauAdm;

            // The basic info tab is selected so entry of a new person starts on its first fields.
            this.formSuc.basicInfoTabItem.IsSelected = true;
            return true;
        }

        /// <summary>
        /// Only allow copy if user has authority to do edits in the correct area. Checked here instead of in the propertytrigger
        /// since that would not recheck when logging in as another user.
        /// </summary>
        protected override void HandleCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!App.HasAuthority(AuthorityItemEnum.UpdateOtherProgramUser))
            {
                e.CanExecute = false;
                return;
            }
            base.HandleCopyCanExecute(sender, e);
        }
        protected override void HandleNewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!App.HasAuthority(AuthorityItemEnum.UpdateOtherProgramUser))
            {
                e.CanExecute = false;
                return;
            }
            base.HandleNewCanExecute(sender, e);
        }

        protected override void HandleDeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete is guarded by EditInactiveProgramUser, not EditProgramUser, since a delete
            // may end as inactivation.
            if (!App.HasAuthority(AuthorityItemEnum.UpdateOtherProgramUser))
            {
                e.CanExecute = false;
                return;
            }
            base.HandleDeleteCanExecute(sender, e);
        }
        
        protected override void DeleteRecord()
        {
            ProgramUser pu = this.plProgramUser.BusinessObjectList.GetAt(this.plProgramUser.EntityListSelectedIndex) as ProgramUser;
            if (pu == null) return;

            // In the training database the training signature is locked to the client; it may
            // never be deleted or inactivated. Compared case-insensitively.
            if (BureauServer.Helpers.DatabaseInfoHelper.IsTrainingDatabase(App.CurrentSession.DatabaseName))
            {
                String trainingSignature = BureauServer.Helpers.DatabaseInfoHelper.GetTrainingSignature();

                // Kolla ifall signaturen är den "kända signaturen" som klienten ska låsas till i övningsbolag
                if (pu.Signature.Equals(trainingSignature, StringComparison.OrdinalIgnoreCase))
                {
                    Message.Error(String.Format("Signaturen '{0}' får inte ändras, inaktiveras eller tas bort (gäller övningsbolaget).", trainingSignature));
                    return;
                }
            }


            if (Message.Query("Vill du ta bort '" + pu.DisplayName + "' från medarbetarregistret?", MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // Store the deleted user here since it may be inactivated instead and we may want to know the Online sync status.
                ProgramUser deletedPu = new ProgramUser();
                Util.Object.ObjectHelper.AssignViaReflection(deletedPu, pu);

                BureauServer.OpStatus opStatus = plProgramUser.DeleteBusinessObject(this, App.BureauServerAPI);
                // IsOK here means fully deleted; opStatus is reassigned by the inactivation save,
                // so this flag keeps the first result.
                bool fullyDeleted = opStatus.IsOK; // store this information since we then know if we are inactivatiing the user instead.
                // A failed delete validation means the user is still linked to data in the
                // program, so inactivation is offered instead; any other failure is only reported.
                if (opStatus.ErrorCode == BureauServer.OpStatus.eErrorCode.Referenced)
                {
                    if (Message.Query(String.Format("{0} går inte att ta bort eftersom den här medarbetaren har kopplingar till funktioner i programmet. Du kan däremot byta status på medarbetaren till \"Inaktiv\".Genom att byta status till \"Inaktiv\" kommer {0} att tas bort på de kunder där den här medarbetaren deltar i uppdrag och/eller har program eller tjänster.\r\n\r\nTips! Om du vill se vilka kunders uppdrag den här medarbetaren deltar i, gå till medarbetaren och välj fliken \"Arbetsuppgifter\".\r\n\r\nVill du sätta statusen \"Inaktiv\" på den här medarbetaren?", pu.DisplayName), MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        pu.PrepareForUpdate();
                        pu.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.InActive;

                        // Spara med kvittens
                        opStatus = this.plProgramUser.CommitChangesOrNewRecord(this, pu, this.plProgramUser.EntityListSelectedIndex, true);
                        // SaveButNoListUpdate counts as a successful save, so no error is shown
                        // for it.
                        if (!(opStatus.IsOK) && opStatus.ErrorCode != BureauServer.OpStatus.eErrorCode.SaveButNoListUpdate)
                        {
                            Message.Error(opStatus.ToString());
                        }
                    }
                }
                else if (!(opStatus.IsOK))
                {
                    Message.Error(opStatus.ToString());
                }

                // Working in online mode?
                if ((opStatus.IsOK || opStatus.ErrorCode == BureauServer.OpStatus.eErrorCode.SaveButNoListUpdate) && deletedPu.OnlineUserGuid != null)
                {
                    // Set the Online sync status to flag the user for the right type of deletion
                    if (fullyDeleted)
                        deletedPu.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.Deleted;
                    else
                        deletedPu.ProgramUserStatus = ProgramUser.ProgramUserStatusEnum.InActive;

                    // Make sure ManageEmployees can call IsUpdated
                    deletedPu.OriginalBusinessObject = null;
                    deletedPu.OnlineInactiveSyncPending = true;

                    // Try to delete the user online
                    BureauUtil.OnlineUtil.ManageEmployees(this, deletedPu);
                }
            }
        }

        /// <summary>
        /// If one user was selected, that user is returned, else null is returned
        /// </summary>
        /// <returns></returns>
        public ProgramUser GetCurrentProgramUser()
        {
            // Returns null both when there is no PL object and when nothing is selected.
            ProgramUser prgUser = null;
            if (this.plProgramUser != null)
            {
                if (this.plProgramUser.Selected != null)
                {
                    prgUser = this.plProgramUser.Selected;
                }
            }

            return prgUser;
        }

        /// <summary>
        /// Placera listan upp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestCodeListTop(object sender, RoutedEventArgs e)
        {
            TestCodeArrangeListTop(testCodeListTopMenuItem, testCodeListLeftMenuItem, this.gridSplitter);
        }
        /// <summary>
        /// Placera listan vänster
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestCodeListLeft(object sender, RoutedEventArgs e)
        {
            TestCodeArrangeListLeft(testCodeListTopMenuItem, testCodeListLeftMenuItem, this.gridSplitter);
        }

        public override void HandleAfterSave()
        {
            base.HandleAfterSave();

            // Since we may have edited data for the current user it's possible the data has changed.
            Boolean isLoginSave = App.CurrentSession.ProgramUser == null;

             // Get the save id
            var savedProgramUserId = pLBase.SelectedBase.GetUniqueId();

            // If this is the login save or we are saving the logged in user
            if (isLoginSave || savedProgramUserId.Equals(App.CurrentSession.ProgramUser.ProgramUserId))
            {
                // Update ProgramUser from the saved BusinessObject
                var pu = App.BureauServerAPI.ProgramUsers.Get(savedProgramUserId);
                if (pu != null)
                {
                    App.CurrentSession.ProgramUser = pu; 

                    // The first save during login sets up the client database; later saves of the
                    // logged-in user only update it.
                    if (isLoginSave)
                        ApplicationMainWindow.InitKlientDLLDatabase();
                    else
                        ApplicationMainWindow.UpdateKlientDLLDatabase();

                    // Resets the title if needed and also calls HideAndDisableMenuItems on authority level to clean top items based on authority removed from current user.
                    var amw = Application.Current.MainWindow as ApplicationMainWindow;
                    if (amw != null)
                    {
                        amw.SetTitle();
                        amw.ShowAndEnableMenuItems();
                    }
                }
            }
            // Om användaren loggade in är detta första gången denne registreras i medarbetarregistret, så kommer inte
            // ProgramUserMuc att ha en korrekt inställning av värden i UI:t. Lösningen är att framtvinga
            // en uppdatering av UI:t. Detta sker endast vid login efter att den nya medarbetaren sparats.
            if (isLoginSave)
            {
                // Spara Senast inloggad medarbetare, Senast inloggade databas, senast inloggade server SQL instansnamn
                var loginSettings = ((App)Application.Current).LocalSettings.LoginSettings;
                loginSettings.LastUsedDatabaseName = App.CurrentSession.DatabaseName;
                loginSettings.LastUsedSQLServerInstance = App.CurrentSession.DatabaseServerInstance;
                // Read after the session user was set above; if the reload returned null,
                // ProgramUser is still null here.
                loginSettings.LastUsedSignature = App.CurrentSession.ProgramUser.Signature;

                loginSettings.Save();

                // Forces the list/form layout because the UI was not set up for a logged-in user
                // before this save.
                this.ShowSucContent(ChangeContent.ListUpFormDown);

                // Tell Klient that we are logging in
                ApplicationMainWindow.KlientDLLInstance.UserLock_LoginLock(App.CurrentSession.ProgramUser.ProgramUserId);
                this.formSuc.dbLock = new Bureau.KlientDLL.DBLock(Alsavan.ManagedDBLock.LockType.ProgramUser);
            }

        }

        // Synchronizes the employees with Online before refreshing
        protected override void HandleRefreshExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // If we are logged in and the Bureau uses Online
            if (App.CurrentSession.Bureau != null && App.CurrentSession.Bureau.UsesOnline)
            {
                // If OnlineUtil.ManageEmployees can fix the situation then do it.
                Boolean hasUpdated;
                // Syncs staff with Online before the base refresh reloads the list, so the list
                // shows the synced state.
                OnlineUtil.ManageEmployees(null, null, out hasUpdated);
            }

            base.HandleRefreshExecuted(sender, e);
        }
    }

}
