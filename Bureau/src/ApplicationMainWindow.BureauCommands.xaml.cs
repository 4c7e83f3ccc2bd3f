/*
 * Handles the main window's routed commands for the bureau menu, help and content navigation, and
 * runs the checks that follow a login. Most Execute handlers first call App.QuerySave and stop if
 * the user cancels. They then open a modal dialog, switch the content area through DisplayMuc or
 * CloseMuc (both go through mucContentControl), or run a backup or restore through
 * Bureau.KlientDLL.Backup. CanExecute handlers decide enablement from App.IsLoggedIn, whether the
 * session is on the server database, and App.HasAuthority, and several also set tooltips or
 * menu-item visibility. Operations that need sole access take KlientDLLInstance.ExclusiveLock.
 * Deleting a bureau first checks and removes customer data held by external applications, then
 * deletes the database and its data directory.
 */
using Bureau.Dialogs;
using Bureau.GetStartedWizard;
using Bureau.Settings;
using Alsavan.ManagedBackup;
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Drawing.Printing;
using WPFUtil.Message;
using WPFUtil.Enums;
using WPFUtil;
using WPFUtil.Cursor;
using WPFUtil.PLRecalcableSupport;
using System.Threading;
using BureauInterop.Klient;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Helpers;
using Bureau.KlientDLL;
using Bureau.UserControls;
using Bureau.ExternalAppControl;
using Alsavan;
using Util;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.IO;
using WinFormsUtil;
namespace Bureau
{
    public partial class ApplicationMainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the startup checks after a login attempt: schema update, restored check-outs,
        /// fiscal-year creation, training-database folders, the local-login guard and the info
        /// line. When App.IsLoggedIn is false, only the status bar text is refreshed.
        /// </summary>
        private void OnAfterLogin()
        {
            if (App.IsLoggedIn)
            {
                // The wait cursor lasts for the whole using block and is disposed when the block
                // exits, even if a check throws.
                using (new WPFUtil.Cursor.WaitCursor())
                {
                    StartUpText = "Kontrollerar databasversionen...";
                    // The schema update and the two online-service maintenance calls need
                    // initialized session data and a non-empty database name; otherwise they are
                    // skipped.
                    if (App.BureauServerAPI.IsSessionDataInitialized
                        && !App.CurrentSession.DatabaseName.IsEmpty())
                    {
                        App.BureauServerAPI.UpdateDatabaseTables(App.CurrentSession.DatabaseName);
                        App.BureauServerAPI.CheckLists.RemoveRetiredOnlineServiceColumns();
                        App.BureauServerAPI.Activities.SyncOnlineServiceNames();
                    }
                    // Runs whether or not the database block above ran.
                    CheckForRestoredCheckOuts();

                    StartUpText = "Kontrollerar räkenskapsår...";
                    // Fiscal years are only created when the session is on the server database,
                    // not on a local checked-out copy.
                    if (App.BureauServerAPI.IsSessionDataInitialized
                        && !App.CurrentSession.DatabaseName.IsEmpty()
                        && App.CurrentSession.ServerDatabase)
                    {
                        // On failure the UI thread sleeps one second and tries exactly once more.
                        if (!App.BureauServerAPI.Customers.CheckAndCreateFiscalYears())
                        {
                            System.Threading.Thread.Sleep(1000);
                            if (!App.BureauServerAPI.Customers.CheckAndCreateFiscalYears())
                            {
                                Message.Error("Det gick inte att skapa nya räkenskapsår. På grund av detta kommer bevakningslistorna inte att vara åtkomliga i den aktuella körningen.\r\nOm problemet kvarstår efter en ny inloggning i samma byrå, kontakta Ralverel supportavdelning.");
                                // Turning this flag off makes CanExecuteDisplayCheckLists disable
                                // the check-list command for the rest of this session.
                                App.CurrentSession.OkToUseCheckLists = false;
                            }
                        }
                    }
                    StartUpText = "Kontroll av räkenskapsår klar.";

                    // Only a training database gets App.NewDatabaseHandleFolders here; other
                    // databases skip it.
                    if (DatabaseInfoHelper.IsTrainingDatabase(App.CurrentSession.DatabaseName))
                    {
                        App.NewDatabaseHandleFolders();
                    }

                    // Left Ctrl is ignored while Right Alt is down, so an AltGr press, which
                    // Windows reports as LeftCtrl plus RightAlt, does not count as Ctrl. Right
                    // Ctrl always counts.
                    bool isCtrlKeyDown = (Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightAlt)) || Keyboard.IsKeyDown(Key.RightCtrl);
                    bool isShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                    // The guard applies only to a local (non-server) session whose user has no
                    // local mission data. Holding Ctrl+Shift while this runs skips it, and the
                    // local session is kept even without missions.
                    if (App.BureauServerAPI.IsSessionDataInitialized
                        && !App.CurrentSession.DatabaseName.IsEmpty()
                        && (App.CurrentSession.ServerDatabase == false)
                        && (App.BureauServerAPI.CheckOuts.HasLocalMissionData(App.CurrentSession.ProgramUser.ProgramUserId) == false)
                        && !(isCtrlKeyDown && isShiftKeyDown))
                    {
                        // Staff member started as local, but has no missions checked out which is needed for the local login later
                        App.BureauServerAPI.ResetSessionData();
                        // The session is reset before the message. The next login type is then
                        // switched to Server, and the Open Bureau flow is started at once.
                        Message.Info("Den utcheckade databasen innehåller inte någon kund. Logga in på servern för att arbeta.");
                        ((App)Application.Current).LocalSettings.LoginSettings.LastLoginType = LoginSettings.LoginTypeEnum.Server;
                        // Automatically open "Öppna byrå" so the user gets an understanding of the error.
                        OpenBureau();
                    }
                }

                // Shown for any logged-in session unless the license sets NoInfoline. This runs
                // after the wait cursor has been removed.
                if (!BureauServer.AppInfo.LicenseInfo.NoInfoline)
                {
                    ShowInfoLineFromStart();
                }
            }
            // Runs on both the logged-in and not-logged-in paths.
            App.UpdateStatusBarText();
        }

        #region Bureau event handlers
        /// <summary>
        /// There are two gates: the unsaved-changes prompt, then CloseBureau with its confirmation
        /// question. Open Bureau is shown only when CloseBureau returns true. ExecuteRestore calls
        /// this with null arguments, and neither argument is read.
        /// </summary>
        private void ExecuteOpenBureau(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            if (CloseBureau("Vill du stänga aktuell byrå och gå till Öppna byrå?"))
            {
                OpenBureau();
            }
        }

        /// <summary>
        /// The menu items are refreshed only when the dialog returns OK, because only then can the
        /// settings have changed what the menu shows.
        /// </summary>
        private void ExecuteBureauSettings(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            BureauSettingsDialog bureauSettingsDialog = new BureauSettingsDialog();
            DialogResult dr = bureauSettingsDialog.ShowDialog(this);
            if (dr == WPFUtil.Enums.DialogResult.OK)
            {
                ShowAndEnableMenuItems();
            }
        }

        /// <summary>
        /// Opens the bureau information dialog modally over this window after the save prompt. The
        /// dialog result is not used.
        /// </summary>
        private void ExecuteBureauInformation(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;

            BureauInformationDialog dialog = new BureauInformationDialog();
            DialogResult dr = dialog.ShowDialog(this);
        }

        private void ExecuteDocumentTemplate(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;

            DocumentTemplateDialog dialog = new DocumentTemplateDialog();
            DialogResult dr = dialog.ShowDialog(this);
        }

        /// <summary>
        /// Editing user-field definitions needs an exclusive lock. ExclusiveLock returns false when
        /// other staff are logged in to the bureau, and then nothing is opened.
        /// </summary>
        private void ExecuteUserFieldDefinition(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            if (!KlientDLLInstance.ExclusiveLock())
            {
                Message.Error("Operationen kan inte utföras eftersom det finns andra medarbetare inloggade i byrån.");
                return;
            }
            // Every open content view is closed after the lock is taken and before the dialog
            // opens.
            mucContentControl.CloseAllMucs();
            try
            {
                // The command parameter "Customers" selects the customer field set, and any other
                // value selects the person field set.
                UserFieldDefinitionDialog userFieldDefinitionDialog =
                    new UserFieldDefinitionDialog(
                        e.Parameter.Equals("Customers")
                        ? BureauServer.BusinessObjects.UserFieldDefinition.FieldSetEnum.Customer
                        : BureauServer.BusinessObjects.UserFieldDefinition.FieldSetEnum.Person);
                userFieldDefinitionDialog.ShowDialog(this);
            }
            finally
            {
                // The lock is released whether the dialog closes normally or throws.
                KlientDLLInstance.ExclusiveUnlock();
            }
        }

        /// <summary>
        /// Read from the application config on every access. The property is true only for the
        /// value "1" (exact match) or a value that StrEq matches to "true". For example, "1" gives
        /// true, while "0" or "yes" gives false. It also gates both ExecuteCreateBureau and
        /// CanExecuteCreateBureau under the IsBRASAFENLicense flag.
        /// </summary>
        private bool ShowCreateBureau
        {
            get
            {
                string show = ConfigurationManager.AppSettings["MiriVia.ShowCreateBureau"];
                return ((!show.IsEmpty()) && (show.Equals("1") || show.StrEq("true")));
            }
        }

        /// <summary>
        /// Same parsing as ShowCreateBureau, but for the delete setting. When it is false, the
        /// delete command is hidden and does nothing.
        /// </summary>
        private bool ShowDeleteBureau
        {
            get
            {
                string show = ConfigurationManager.AppSettings["MiriVia.ShowDeleteBureau"];
                return ((!show.IsEmpty()) && (show.Equals("1") || show.StrEq("true")));
            }
        }

        /// <summary>
        /// The checks run in a fixed order: limited subscription, then the license and config gate,
        /// then the save prompt. The user is only asked to save when creation is actually allowed.
        /// </summary>
        private void ExecuteCreateBureau(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
                return;

            // Under an IsBRASAFENLicense license, creating a bureau is possible only when the
            // config setting allows it.
            if ((BureauServer.AppInfo.LicenseInfo.IsBRASAFENLicense) && !ShowCreateBureau)
            { return; }

            if (App.QuerySave().IsCanceled)
                return;
            CreateBureau();
        }

        /// <summary>
        /// Unlike most handlers, this one does not prompt to save. The database name and data path
        /// are read before CloseBureau runs, so DeleteBureau receives the values of the bureau that
        /// was open.
        /// </summary>
        private void ExecuteDeleteBureau(object sender, ExecutedRoutedEventArgs e)
        {
            if (!ShowDeleteBureau)
            { return; }

            string databaseName = App.CurrentSession.DatabaseName;
            string dataPath = App.BureauServerAPI.SessionData.DataDirectoryInfo.BureauDataDirectory;
            // The lock serves only as a check that no other staff are logged in. The finally block
            // calls ExclusiveUnlock straight away, whether or not the lock was obtained, so
            // CloseBureau and the deletion run without it.
            try
            {
                if (!KlientDLLInstance.ExclusiveLock())
                {
                    Message.Error("Operationen kan inte utföras eftersom det finns andra medarbetare inloggade i byrån.");
                    return;
                }
            }
            finally
            {
                KlientDLLInstance.ExclusiveUnlock();
            }
            CloseBureau();
            DeleteBureau(App.BureauServerAPI, databaseName, dataPath);
        }

        /// <summary>
        /// Deletes a bureau in stages. It refuses the training database and asks for confirmation.
        /// It then verifies every external application's customer data and aborts on the first
        /// problem, then removes that external data. Last it deletes the database and data
        /// directory, and only if that deletion succeeds, the extra databases listed in lon600Dbs.
        /// Being static and taking a ServerBLL, it does not depend on this window.
        /// </summary>
        public static void DeleteBureau(ServerBLL serverBLL, string databaseName, string dataPath)
        {
            if (DatabaseInfoHelper.IsTrainingDatabase(databaseName))
            {
                Message.Info("Du får inte ta bort övningsbolaget.");
                return;
            }

            // No is the default button, and any answer other than No goes ahead with the deletion.
            if (Message.Query("Ska byrån verkligen tas bort? Du kommer inte att få några fler varningar!",
                MessageBoxButton.YesNo,
                MessageBoxResult.No) != MessageBoxResult.No)
            {
                // The server instance and the extra-database list are collected up front, because
                // the session is reset once the bureau database has been deleted.
                string databaseServerInstance = serverBLL.SessionData.DatabaseServerInstance;

                StringBuilder lon600Dbs = DatabaseInfoHelper.GetLon600Databases(databaseName, "Dummy");

                // Check if the returned customers exists in other systems or if the user is using them.
                var customerApplicationDatas = DatabaseInfoHelper.GetCustomerApplicationData(databaseName);
                // The first loop only checks and deletes nothing. Any application that reports
                // NotImplemented (shown as not installed), any failed check, or any customer data
                // that is open stops the whole deletion before anything is removed.
                foreach (var customerApplicationData in customerApplicationDatas)
                {
                    bool isDataInUse;
                    // isDataInUse is the out result of the check. It is read only when the loop
                    // has not already returned on a failed result.
                    var result = ExternalAppControl.ExternalAppControl.IsCompanyInUse(customerApplicationData, out isDataInUse);

                    string appName = GetStartedWizard.WizardLogMessageHandler.GetApplicationName(customerApplicationData.Application);

                    if (!result.IsOperationOK)
                    {
                        if (result.CommandResult == ExternalAppControl.ExternalAppControl.ExecuteCommandResultEnum.NotImplemented)
                        {
                            Message.Error(string.Format("Byrån innehåller uppgifter skapade av {0}. Då detta program inte finns installerat på datorn kan byrån inte tas bort.\n\n", appName) + result.ErrorText);
                            return;
                        }

                        if (!result.IsOperationOK)
                        {
                            Message.Error(string.Format("Kan inte kontrollera uppgifter skapade i {2} för '{0}'. Borttagningen avbryts.\n\n{1}", customerApplicationData.Customer.DisplayCustomerNoAndName, result.ErrorText, appName));
                            return;
                        }
                    }

                    if (isDataInUse)
                    {
                        Message.Error(string.Format("Uppgifter för kunden '{0}' är öppna i {1}. Byrån kan därför inte tas bort.", customerApplicationData.Customer.DisplayCustomerNoAndName, appName));
                        return;
                    }
                }

                // Delete external application data
                foreach (var someCustomerApplicationData in customerApplicationDatas)
                {
                    // In this second loop a failed removal is only reported. The loop keeps going,
                    // and the bureau database is still deleted afterwards.
                    var extDeleteResult = ExternalAppControl.ExternalAppControl.RemoveCompany(someCustomerApplicationData);

                    if (!extDeleteResult.IsOperationOK)
                    {
                        string appName = GetStartedWizard.WizardLogMessageHandler.GetApplicationName(someCustomerApplicationData.Application);
                        Message.Error(string.Format("Kan inte ta bort uppgifter skapade i {2} för kund {0}. \n\n{1}", someCustomerApplicationData.Customer.DisplayCustomerNoAndName, extDeleteResult.ErrorText, appName));
                    }
                }

                // The session reset and extra-database cleanup happen only when the bureau
                // database was deleted. A failure to remove the data directory does not change
                // that outcome.
                if (DeleteBureauAndDataDirectory(serverBLL, databaseName, dataPath))
                {
                    // Database deleted successfully.
                    App.BureauServerAPI.ResetSessionData(); //Database login reset 

                    // Also delete the Lon600SKFDB (which was registered during Lön600 installation for this byrå-company)
                    foreach (string line in lon600Dbs.ToString()
                        .Replace("\r\n", "\n") // allow for "\n" and/or "\r\n" as line separator
                        .Split('\n'))
                    {
                        // Skip any empty lines
                        if (!line.IsEmpty())
                        {
                            // Each non-empty line is split on tabs, and the second field is the
                            // database name passed to DeleteDatabase. For example, "a\tDbX"
                            // deletes DbX on the captured server instance. The "\r\n" replacement
                            // above means a mix of line endings still gives one entry per line.
                            string[] parts = line.Split('\t');
                            BureauInterop.Klient.KlientInterop.DeleteDatabase(databaseServerInstance, parts[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when DatabaseInfoHelper.DeleteDatabase succeeds, and false otherwise. The
        /// directory is removed only after a successful database delete. It is skipped when the
        /// path is empty or missing, and any exception from the removal is swallowed, so the result
        /// reflects the database alone.
        /// </summary>
        private static bool DeleteBureauAndDataDirectory(ServerBLL serverBLL, string databaseName, string dataPath)
        {
            bool done = false;
            if (DatabaseInfoHelper.DeleteDatabase(serverBLL, databaseName))
            {        // Database deleted successfully.
                done = true;

                if (!dataPath.IsEmpty() && Directory.Exists(dataPath))
                {
                    try
                    {
                        DirectoryUtil.RemoveDirectoriesAndFiles(dataPath);
                    }
                    catch { }
                }
            }

            return done;
        }

        /// <summary>
        /// All content views are closed before the personal settings dialog opens. The dialog
        /// result is not used.
        /// </summary>
        private void ExecutePersonalSettings(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            mucContentControl.CloseAllMucs();
            PersonalSettingsDialog personalSettingsDialog = new PersonalSettingsDialog();
            DialogResult dr = personalSettingsDialog.ShowDialog(this);
        }

        private void ExecuteProgramPaths(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            ProgramPathsDialog programPathsDialog = new ProgramPathsDialog();
            DialogResult dr = programPathsDialog.ShowDialog(this);
        }

        /// <summary>
        /// The Backup object is created in Backup mode even though only the preparation step runs.
        /// Exceptions are shown through Debug.ExceptionAlert instead of propagating, and the using
        /// block disposes the object either way.
        /// </summary>
        private void ExecutePrepareDataDirectoryForAdvisorConnectImport(object sender, ExecutedRoutedEventArgs e)
        {
            if (false == App.QuerySave().IsCanceled)
            {
                using (Bureau.KlientDLL.Backup localBackup = new Bureau.KlientDLL.Backup(eBackupType.Backup))
                {
                    try
                    {
                        localBackup.DoPrepareDataDirectoryForAdvisorConnectImport();
                    }
                    catch (Exception ex)
                    {
                        Debug.ExceptionAlert(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Holding Ctrl+Shift (with the same AltGr handling as OnAfterLogin) turns the Backup
        /// command into the preparation step that
        /// ExecutePrepareDataDirectoryForAdvisorConnectImport runs. Without those keys, a normal
        /// backup runs.
        /// </summary>
        private void ExecuteBackup(object sender, ExecutedRoutedEventArgs e)
        {
            if (false == App.QuerySave().IsCanceled)
            {
                using (Bureau.KlientDLL.Backup localBackup = new Bureau.KlientDLL.Backup(eBackupType.Backup))
                {
                    try
                    {
                        bool isCtrlKeyDown = (Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightAlt)) || Keyboard.IsKeyDown(Key.RightCtrl);
                        bool isShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                        if ((isCtrlKeyDown) && (isShiftKeyDown))
                        {
                            localBackup.DoPrepareDataDirectoryForAdvisorConnectImport();
                        }
                        else
                        {
                            // The return value of Do is not checked here. The backup settings are
                            // saved after Do in every case where Do did not throw.
                            localBackup.Do();
                            ((App)Application.Current).LocalSettings.BackupSettings.Save(); // Save any new directories

                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.ExceptionAlert(ex);
                    }
                }
            }
        }

        /// <summary>
        /// All content views are closed before the restore. Settings are saved only when Do returns
        /// true. A restored database forces a logout and the Open Bureau flow. A restore that does
        /// not replace the database instead raises data-affected events, so that open views reload.
        /// </summary>
        private void ExecuteRestore(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;

            mucContentControl.CloseAllMucs();
            using (Bureau.KlientDLL.Backup localBackup = new Bureau.KlientDLL.Backup(eBackupType.Restore))
            {
                try
                {
                    if (localBackup.Do())
                    {
                        ((App)Application.Current).LocalSettings.BackupSettings.Save(); // Save any new directories
                        if (localBackup.IsDatabaseRestored())
                        {
                            Message.Info("Du kommer nu att loggas ut automatiskt. Logga in igen för att arbeta med de nya uppgifterna.");
                            ((App)Application.Current).LocalSettings.BackupSettings.Save(); // Save any new directories
                            CloseBureau();
                            // ExecuteOpenBureau runs its own QuerySave and CloseBureau
                            // confirmation again, after the CloseBureau call on the line above.
                            ExecuteOpenBureau(this, null);
                        }
                        else
                        {
                            // One event is raised for each restored data type: Customer,
                            // CustomerPerson, Person and Note. Each event is tagged RestoreBackup.
                            PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup, typeof(Customer)));
                            PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup, typeof(CustomerPerson)));
                            PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup, typeof(Person)));
                            PLBase.RaiseAppDataAffectedEvent(this, new AppDataAffectedEventArgs(AppDataAffectedEventArgs.DataAffectedByEnum.RestoreBackup, typeof(Note)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.ExceptionAlert(ex);
                }
            }
        }
        #endregion Bureau event handlers

        #region Help event handlers

        /// <summary>
        /// The open-help and help commands are enabled in every state, including before login.
        /// </summary>
        public static void OpenHelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static void HelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Static, so it can serve as a shared command handler. It passes the sender on so
        /// ShowMucHelp can fall back to it.
        /// </summary>
        public static void HelpExecuted(object aSender, ExecutedRoutedEventArgs e)
        {
            ShowMucHelp(aSender);
        }

        /// <summary>
        /// Searches help using this window's HelpTxt value.
        /// </summary>
        public void ExecuteOpenHelp(object aSender, ExecutedRoutedEventArgs e)
        {
            WPFUtil.WindowSupport.HelpSupport.SerchHelp(HelpTxt);
        }

        /// <summary>
        /// Context help targets the active content view when there is one, and otherwise the
        /// element that raised the command.
        /// </summary>
        public static void ShowMucHelp(object aSender)
        {
            if (App.CurrentMuc != null)
            {
                WPFUtil.WindowSupport.HelpSupport.HandleContextSensitiveHelp(App.CurrentMuc, false);
            }
            else
            {
                WPFUtil.WindowSupport.HelpSupport.HandleContextSensitiveHelp(aSender, false);
            }
        }

        public static void ViewSupportPage(object aSender, ExecutedRoutedEventArgs e)
        {
            WPFUtil.WindowSupport.HelpSupport.ViewSupportPage();
        }
        #endregion "Help event handlers

        #region CanExecuteXXX event handlers
        private void CanExecuteAlways(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Shared gate for commands that only need some login, whether server or local.
        /// </summary>
        private void CanExecuteLoggedIn(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn;
        }

        /// <summary>
        /// Enabled only when logged in, on the server database, and holding the DocumentTemplate
        /// authority. ShowOnDisabled is turned on for the disabled case, so the reason tooltip
        /// still appears. For example, a local session with the authority is disabled and gets the
        /// text that mentions the server. When enabled, the tooltip is cleared.
        /// </summary>
        private void CanExecuteDocumentTemplate(object sender, CanExecuteRoutedEventArgs e)
        {
            if (App.IsLoggedIn)
                e.CanExecute = App.CurrentSession.ServerDatabase && App.HasAuthority(ServerBLL.AuthorityItemEnum.DocumentTemplate);
            else
                e.CanExecute = false;

            if (e.CanExecute)
            {
                miDocumentTemplate.ToolTip = null;
                ToolTipService.SetShowOnDisabled(miDocumentTemplate, false);
            }
            else
            {
                ToolTipService.SetShowOnDisabled(miDocumentTemplate, true);
                if (App.CurrentSession.ServerDatabase)
                { miDocumentTemplate.ToolTip = "Funktionen är endast tillgänglig då du är inloggad som byråadministratör."; }
                else
                { miDocumentTemplate.ToolTip = "Funktionen är endast tillgänglig då du är inloggad som byråadministratör på servern."; }
            }
        }

        /// <summary>
        /// Same rule and tooltip handling as CanExecuteDocumentTemplate, but with the
        /// UserFieldDefinitions authority. The rule is applied to both the customer and person
        /// field menu items, because they share this command.
        /// </summary>
        private void CanExecuteUserFieldDefinition(object sender, CanExecuteRoutedEventArgs e)
        {
            if (App.IsLoggedIn)
                e.CanExecute = App.CurrentSession.ServerDatabase && App.HasAuthority(ServerBLL.AuthorityItemEnum.UserFieldDefinitions);
            else
                e.CanExecute = false;

            if(e.CanExecute)
            {
                miCustomers.ToolTip = null;
                miPersons.ToolTip = null;
                ToolTipService.SetShowOnDisabled(miCustomers, false);
                ToolTipService.SetShowOnDisabled(miPersons, false);
            }
            else
            {
                ToolTipService.SetShowOnDisabled(miCustomers, true);
                ToolTipService.SetShowOnDisabled(miPersons, true);
                if (App.CurrentSession.ServerDatabase)
                {
                    miCustomers.ToolTip = "Funktionen är endast tillgänglig då du är inloggad som byråadministratör.";
                    miPersons.ToolTip = "Funktionen är endast tillgänglig då du är inloggad som byråadministratör.";
                }
                else
                {
                    miCustomers.ToolTip = "Funktionen är endast tillgänglig då du är inloggad som byråadministratör på servern.";
                    miPersons.ToolTip = "Funktionen är endast tillgänglig då du är inloggad som byråadministratör på servern.";
                }
            }
        }

        /// <summary>
        /// Under the IsBRASAFENLicense flag without the config setting, the menu item is collapsed
        /// and disabled; nothing here makes it visible again. Otherwise a logged-in user needs the
        /// server database and the CreateBureau authority. When nobody is logged in, the command is
        /// enabled.
        /// </summary>
        private void CanExecuteCreateBureau(object sender, CanExecuteRoutedEventArgs e)
        {
            if ((BureauServer.AppInfo.LicenseInfo.IsBRASAFENLicense) && !ShowCreateBureau)
            {
                CreateBureauMenuItem.Visibility = Visibility.Collapsed;
                e.CanExecute = false;
            }
            else if (App.IsLoggedIn)
                e.CanExecute = App.CurrentSession.ServerDatabase && App.HasAuthority(ServerBLL.AuthorityItemEnum.CreateBureau);
            else
                e.CanExecute = true;
        }

        /// <summary>
        /// The item is visible and enabled only when the delete setting is on and a user is logged
        /// in. In every other case it is collapsed and disabled.
        /// </summary>
        private void CanExecuteDeleteBureau(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!ShowDeleteBureau)
            {
                DeleteBureauMenuItem.Visibility = Visibility.Collapsed;
                e.CanExecute = false;
            }
            else if (App.IsLoggedIn)
            {
                DeleteBureauMenuItem.Visibility = Visibility.Visible;
                e.CanExecute = true;
            }
            else
            {
                DeleteBureauMenuItem.Visibility = Visibility.Collapsed;
                e.CanExecute = false;
            }
        }

        private void CanExecuteExport(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export and import share one rule: logged in, on the server database, and holding the
            // ExportImportCustomers authority.
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase && App.HasAuthority(ServerBLL.AuthorityItemEnum.ExportImportCustomers);
        }

        /// <summary>
        /// Reuses the export rule, then also requires the customer list to be the active view. For
        /// example, an authorized user on the person list gets false.
        /// </summary>
        private void CanExecuteExportCustomersAndPersons(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteExport(sender, e);
            e.CanExecute = e.CanExecute
                && App.CurrentMuc != null  
                && App.CurrentMuc is CustomerMuc;            
        }

        private void CanExecuteImport(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase && App.HasAuthority(ServerBLL.AuthorityItemEnum.ExportImportCustomers);
        }

        private void CanExecuteRestore(object sender, CanExecuteRoutedEventArgs e)
        {
            // Restore needs the Restore authority on the server database, while backup is gated by
            // other handlers.
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase && App.HasAuthority(ServerBLL.AuthorityItemEnum.Restore);
        }

        private void CanExecuteLoggedInServer(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase;
        }

        /// <summary>
        /// Times the switch with the trace helper. The content changes only when the save prompt is
        /// not canceled, but the trace is stopped in both cases.
        /// </summary>
        private void DisplayMuc(Type mucType)
        {
            int start = Trace.PerformanceTestStart(String.Format("DisplayMuc({0}) #### ", mucType.ToString()));

            if (!App.QuerySave().IsCanceled)
            {
                mucContentControl.SwitchContent(this, mucType);
            }

            Trace.PerformanceTestStop(start);
        }

        /// <summary>
        /// Same pattern as DisplayMuc, but removes the view of the given type from
        /// mucContentControl.
        /// </summary>
        private void CloseMuc(Type mucType)
        {
            int start = Trace.PerformanceTestStart(String.Format("CloseMuc({0}) #### ", mucType.ToString()));

            if (!App.QuerySave().IsCanceled)
            {
                mucContentControl.CloseMuc(this, mucType);
            }

            Trace.PerformanceTestStop(start);
        }
        /// <summary>
        /// When the start page is already active, it is refreshed in place. Otherwise any existing
        /// start page is closed and a new one is displayed, and each of those two steps runs its
        /// own save prompt.
        /// </summary>
        private void ExecuteDisplayStartPage(object sender, ExecutedRoutedEventArgs e)
        {
            if ((App.CurrentMuc != null) && (App.CurrentMuc is StartMuc))
            {
                (App.CurrentMuc as StartMuc).RefreshPage();
            }
            else
            {
                CloseMuc(typeof(StartMuc));
                DisplayMuc(typeof(StartMuc));
            }
        }

        private void CanExecuteDisplayStartPage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// When no customers exist and the wizard is allowed, installed applications are found and
        /// displayQueryAndGuide is set, the user is asked about importing. Answering Yes runs the
        /// GetStartedWizard command instead of opening the customer list.
        /// </summary>
        private void ExecuteDisplayCustomers(object sender, ExecutedRoutedEventArgs e)
        {
            bool displayCustomerMuc = true;

            if (!App.BureauServerAPI.Customers.CustomerExists() && IsExecuteGetStartedWizardAllowed)
            {
                if (GetStartedWizardDialog.GetInstalledApplications().Count > 0 && displayQueryAndGuide)
                {
                    if (Message.Query("Vill du ha hjälp med att importera programdata till Galbemex Byråstöd från andra Vismaprogram som är installerade på denna dator?", MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        displayCustomerMuc = false;
                        WPFUtil.Command.CustomCommands.GetStartedWizard.Execute(null, this);
                    }
                }
            }
            if (displayCustomerMuc)
            {
                // SetStatusBarText returns the previous text, which is put back once the switch
                // has finished.
                string savedStatusBarMsg = App.SetStatusBarText("Öppnar kundregistret.");
                DisplayMuc(typeof(CustomerMuc));
                App.SetStatusBarText(savedStatusBarMsg);
            }
        }

        private void CanExecuteDisplayCustomers(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn;
        }

        private void ExecuteDisplayCheckLists(object sender, ExecutedRoutedEventArgs e)
        {
            DisplayMuc(typeof(CheckListMuc));
        }

        /// <summary>
        /// OkToUseCheckLists is cleared by OnAfterLogin when fiscal-year creation fails twice.
        /// </summary>
        private void CanExecuteDisplayCheckLists(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.OkToUseCheckLists;
        }

        /// <summary>
        /// Returns at once on a local database. The parameter "PopUp" does nothing here, while null
        /// or any other value shows the check-list editor.
        /// </summary>
        private void ExecuteEditCheckLists(object sender, ExecutedRoutedEventArgs e)
        {
            if (!App.CurrentSession.ServerDatabase) return;         // No option to display it in client environment.
            if (e.Parameter == null || !e.Parameter.Equals("PopUp"))
            {
                DisplayMuc(typeof(CheckListEditMuc));
            }
        }

        private void CanExecuteEditCheckLists(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only display it in Server environment.
            e.CanExecute = App.CurrentSession.ServerDatabase && App.IsLoggedIn;
        }


        /// <summary>
        /// This handler prompts to save, and then DisplayMuc prompts again before it switches. The
        /// same holds for the annual report, task notice and respite handlers.
        /// </summary>
        private void ExecuteIncomeTaxSend(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            DisplayMuc(typeof(IncomeTaxSendMuc));
        }

        private void ExecuteAnnualReportSend(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            DisplayMuc(typeof(AnnualReportSendMuc));
        }

        private void ExecuteTaskNotice(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
                return;
            DisplayMuc(typeof(TaskNoticeMuc));
        }

        private void CanExecuteTaskNotice(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase;
        }

        private void ExecuteRespiteClaiming(object sender, ExecutedRoutedEventArgs e)
        {
            if (App.QuerySave().IsCanceled)
            {
                return;
            }
            DisplayMuc(typeof(RespiteMuc));
        }

        private void CanExecuteRespiteClaiming(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase;
        }

        private void CanExecuteIncomeTaxSend(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase;
        }

        private void CanExecuteAnnualReportSend(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase;
        }

        /// <summary>
        /// The parameter "PopUp" opens a separate window that loads ProgramUserMuc by type name
        /// from the entry assembly. Any other value, or null, switches the main content area
        /// instead.
        /// </summary>
        private void ExecuteDisplayProgramUsers(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null && e.Parameter.Equals("PopUp"))
            {
                OpenPopUpWindow("Medarbetare", "ProgramUserMuc", Assembly.GetEntryAssembly());
            }
            else
            {
                DisplayMuc(typeof(ProgramUserMuc));
            }
        }

        /// <summary>
        /// When nobody is logged in but a database is selected, the command is enabled only while
        /// GetBOList(true) returns no program users.
        /// </summary>
        private void CanExecuteDisplayProgramUsers(object sender, CanExecuteRoutedEventArgs e)
        {
            if (App.IsLoggedIn)
            {
                e.CanExecute = true;
            }
            else
            {
                //In case of a switch of bureau there will not be a login and the mucContentControl will still show the Customer list.
                if (!App.CurrentSession.DatabaseName.IsEmpty())
                    e.CanExecute = (App.BureauServerAPI.ProgramUsers.GetBOList(true).Count == 0);
                else
                    e.CanExecute = false;
            }
        }

        /// <summary>
        /// The cast is safe because CanExecutePrintBinderLabel enables this command only when a
        /// CustomerMuc is active. The count passed is that view's current selection.
        /// </summary>
        private void ExecutePrintBinderLabel(object sender, ExecutedRoutedEventArgs e)
        {
            KlientDLLInstance.PrintBinderLabels((App.CurrentMuc as CustomerMuc).NoOfCustomerInSelection());
        }

        /// <summary>
        /// Disabled when there is no active view, the active view is not the customer list, or its
        /// selection is empty. For example, with 0 customers selected the command is disabled.
        /// </summary>
        private void CanExecutePrintBinderLabel(object sender, CanExecuteRoutedEventArgs e)
        {
            MainUserControl control = App.CurrentMuc;
            e.CanExecute = (control != null) && (control is CustomerMuc) && ((control as CustomerMuc).NoOfCustomerInSelection() > 0);
        }

        /// <summary>
        /// Same "PopUp" handling as ExecuteDisplayProgramUsers, but for PersonMuc.
        /// ExecuteDisplayNotes below does the same for NoteMuc.
        /// </summary>
        private void ExecuteDisplayPersons(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null && e.Parameter.Equals("PopUp"))
            {
                OpenPopUpWindow("Kontakter", "PersonMuc", Assembly.GetEntryAssembly());
            }
            else
            {
                DisplayMuc(typeof(PersonMuc));
            }
        }

        private void CanExecuteDisplayPersons(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase;
        }

        private void ExecuteDisplayNotes(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null && e.Parameter.Equals("PopUp"))
            {
                OpenPopUpWindow("Mina anteckningar", "NoteMuc", Assembly.GetEntryAssembly());
            }
            else
            {
                DisplayMuc(typeof(NoteMuc));
            }
        }

        private void CanExecuteDisplayNotes(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = App.IsLoggedIn && App.CurrentSession.ServerDatabase;
        }

        /// <summary>
        /// The save-query flag is set before the new-note flow starts. Unlike the other handlers,
        /// this one does not call QuerySave.
        /// </summary>
        private void ExecuteNewNote(object sender, ExecutedRoutedEventArgs e)
        {
            PLRecalcableHelper.SetQuerySaveIsNotNeeded();
            NoteDialog.HandleNewNote();
        }

        #endregion CanExecuteXXX event handlers

        /// <summary>
        /// The window closes only when the save prompt is not canceled.
        /// </summary>
        private void ExecuteExit(object sender, ExecutedRoutedEventArgs e)
        {
            if (!App.QuerySave().IsCanceled)
                Close();
        }
        /// <summary>
        /// Only PersonMuc and TaskNoticeMuc can jump to a customer. With any other view, or no
        /// view, the command does nothing.
        /// </summary>
        private void ExecuteGotoCustomer(object sender, ExecutedRoutedEventArgs e)
        {
            MainUserControl control = App.CurrentMuc;
            if (control != null)
            {
                if (control is PersonMuc)
                    (control as PersonMuc).GotoCustomer();

                if (control is TaskNoticeMuc)
                    (control as TaskNoticeMuc).GotoCustomer();
            }
        }
    }
}
