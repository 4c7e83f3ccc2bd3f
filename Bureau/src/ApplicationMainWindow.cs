/*
 * Handles the main window's silent login, bureau creation and two customer-register exports.
 * Silent login takes the last-used database from local settings and matches the Windows account
 * name to an active program user. In multi-user mode it also takes a user lock before the bureau
 * is initialised. Bureau creation makes a new database, may restore a backup into it, and opens
 * the program user form for the first user. One export writes a tab-separated file of customers
 * and their contacts on a worker thread; ExportCustomersAndPersons passes it the target file and
 * the active customer view through fields and reads back a success flag. The other export builds
 * an XML document with one Record per customer. Login and creation both end by reloading settings,
 * the title and menu items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BureauServer.BusinessObjects;
using BureauServer.Selections;
using WinFormsUtil.CommonDialogs;
using WPFUtil.Cursor;
using WPFUtil.CommonDialogs;
using WPFUtil.Dialog;
using WPFUtil.MucSupport;
using WPFUtil.WindowSupport;
using WPFUtil.Message;
using System.Diagnostics;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using BureauServer;
using Util.IO;
using Util.DataTypeExtension;
using WPFUtil.Enums;
using Util.CommonDialogSupport;
using Bureau.KlientDLL;
using Alsavan;
using System.Security.Cryptography;
using BureauInterop.Klient;

namespace Bureau
{
    ///////////////////////////////////////////////////////////////////////////
    public partial class ApplicationMainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /////////////////////////////////////////////////////////////////////////
        private bool LoginWindowsUser()
        {
            // Tries to log in without a dialog. It returns true only when all of these hold: a
            // database name is stored and lacks the refused prefix, a bureau is found, the
            // database version is accepted, the Windows user maps to an active program user whose
            // signature fits, the client DLL database opens, and in multi-user mode the lock call
            // returns 0. In every other case it returns false.
            int performanceTest = Util.Diagnostics.Trace.PerformanceTestStart("LoginWindowsUser()");

            // Holding either Shift key skips the automatic login entirely, so the caller falls
            // back to its normal login path.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                return false;
            }

            /////////////
            bool ok = false;
            /////////////

            string databaseName = string.Empty;
            Bureau.Settings.LoginSettings loginSettings = App.CurrentApp.LocalSettings.LoginSettings;
            // The login type remembered from the last session decides below whether the server API
            // is initialised in server mode, unless a startup flag overrides it.
            Bureau.Settings.LoginSettings.LoginTypeEnum loginType = loginSettings.LastLoginType;

            // StartWithoutLocal is checked first, so if both startup flags are set the Server
            // login type wins over CheckedOut.
            if (BureauServer.AppInfo.StartWithoutLocal)
            {
                loginType = Settings.LoginSettings.LoginTypeEnum.Server;
            }
            else if (BureauServer.AppInfo.StartWithoutServer)
            {
                loginType = Settings.LoginSettings.LoginTypeEnum.CheckedOut;
            }

            try
            {
                databaseName = loginSettings.LastUsedDatabaseName;
                // With no stored database name nothing is opened; ok stays false, so session data
                // is reset and the window is refreshed in its logged-out state.
                if (!databaseName.IsEmpty())
                {
                    // This return leaves the method before the session reset and the settings,
                    // title and menu refresh that follow the inner block.
                    if (databaseName.StartsWith("Visma_"))
                    {
                        // Förhindra öppning av kanalregister utan att användaren fått data 
                        // förda med sig genom konvertering
                        return false;
                    }

                    // The argument is true only for the Server login type, so checked-out logins
                    // initialise the API in its non-server mode.
                    App.InitDefaultBureauServerAPI(loginType == Settings.LoginSettings.LoginTypeEnum.Server);

                    // The database name must be set on the session first, because the next calls
                    // read App.CurrentSession.DatabaseName.
                    App.CurrentSession.SetDatabaseName(databaseName);

                    // Environment.UserName gives the account name without its domain, and this is
                    // the key matched against program users below.
                    string username = System.Environment.UserName;
                    Util.Diagnostics.Trace.Write("LoginWindowsUser DBName=" + databaseName + ", user=" + username);

                    // Runs against the chosen database before the bureau is read, so the later
                    // reads see any fields it adds.
                    App.BureauServerAPI.AddBureauFieldsIfNeededYYMMDD(App.CurrentSession.DatabaseName);

                    BureauServer.BusinessObjects.Bureau bureau = App.BureauServerAPI.Bureaus.Get(Guid.Empty, true);

                    // A null bureau leaves ok false and falls through to the reset below without
                    // any message.
                    if (bureau != null)
                    {
                        BureauServer.ServerBLL.DBVersionEnum dbVersion = App.BureauServerAPI.CheckDBVersion(bureau.BureauId);
                        // Only the Current and Updateable database versions allow login; any other
                        // result is treated like a failed open.
                        bool dbOK =                            
                            (dbVersion == BureauServer.ServerBLL.DBVersionEnum.Current) ||
                            (dbVersion == BureauServer.ServerBLL.DBVersionEnum.Updateable);
                        if (dbOK)
                        {
                            ProgramUser programUser = App.BureauServerAPI.ProgramUsers.GetProgramUserByWindowsUserName(bureau.BureauId, username, null);
                            // An unknown Windows user, or a program user whose status is not
                            // Active, ends the attempt silently with ok false.
                            if (programUser != null && programUser.ProgramUserStatus == ProgramUser.ProgramUserStatusEnum.Active)
                            {
                                var lastUsedSignature = loginSettings.LastUsedSignature;
                                // When a signature from the last login is stored, the mapped user
                                // must carry that same signature. With nothing stored, any active
                                // mapped user is accepted.
                                if (lastUsedSignature.IsEmpty() || lastUsedSignature.Equals(programUser.Signature))
                                {
                                    // The session gets its user and bureau before the data
                                    // directory check and the client DLL database initialisation
                                    // that follow.
                                    App.CurrentSession.ProgramUser = programUser;
                                    App.CurrentSession.Bureau = bureau;
                                    
                                    var dataDirectory = App.CurrentSession.DataDirectoryInfo.BureauDataDirectoryNoCreate;
                                    // A missing data directory is first created if possible, and
                                    // otherwise reported in detail. Login continues in both cases.
                                    if (!System.IO.Directory.Exists(dataDirectory))
                                    {
                                        // Försök att skapa utbildningsbyråns mapp och tillhörande undermappar om möjligt
                                        if (!Dialogs.LoginDialog.CreateTrainingDataDirectoryIfMissing(databaseName, dataDirectory))
                                        {
                                            // Gör en rejäl felhantering av anledningen till att datamappen inte kunde hittas
                                            Dialogs.LoginDialog.HandleBureauDataDirectoryMissing(databaseName, dataDirectory, loginType == Settings.LoginSettings.LoginTypeEnum.Server);
                                        }
                                    }

                                    // A failure here returns false at once, skipping the session
                                    // reset and the window refresh at the end of the try block.
                                    if (!InitKlientDLLDatabase())
                                    {
                                        return false;
                                    }

                                    // The user lock is taken only in multi-user mode; single-user
                                    // mode initialises the bureau directly.
                                    if (App.IsMultiUser)
                                    {
                                        // Set user lock to stop others from acceessing this users data
                                        int klientDLLResult = KlientDLLInstance.UserLock_LoginLock(programUser.ProgramUserId);
                                        // The lock result decides the outcome. Only 0 completes
                                        // the login, 4 means the user is already logged in, and
                                        // any other value is logged and shown as a lock error with
                                        // its code.
                                        switch (klientDLLResult)
                                        {
                                            // No error
                                            case 0:
                                                App.InitBureau(Guid.Empty);
                                                ok = true;
                                                break;

                                            // User already logged in
                                            case 4:
                                                // An already logged-in user gets no message; ok
                                                // stays false, so session data is reset below.
                                                break;

                                            default:
                                                Util.Diagnostics.Trace.Write("Låsningsfel, det gick inte att logga in. Felkod: " + klientDLLResult.ToString());
                                                Message.Error("Låsningsfel, det gick inte att logga in. Felkod: " + klientDLLResult.ToString());
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        App.InitBureau(Guid.Empty);
                                        ok = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                }

                // Every path that reaches here without a completed login clears the server API's
                // session data, so no half-opened bureau remains.
                if (!ok)
                {
                    // DB open Error => reset bureauserverapi and djbinfo
                    App.BureauServerAPI.ResetSessionData();
                }
                
                // These three calls run on both success and failure, so the title and menu items
                // always match the resulting logged-in or logged-out state.
                LoadSettings();
                SetTitle();
                ShowAndEnableMenuItems();
                
                // Updating the client DLL databases is done only after a successful login.
                if (ok)
                {
                    // Update lånebibliotek databases and other info
                    UpdateKlientDLLDatabase();
                }
            }
            catch (System.Data.SqlClient.SqlException sqlException)
            {
                // A known database name means the server could not reach that particular database,
                // so the name is shown in the error.
                if (!databaseName.IsEmpty())
                {
                    Message.Error(string.Format("Programmet kan inte få kontakt med databasen {0} på SQL-servern {1}. Kontrollera att SQL-servern är korrekt installerad och att databasen finns.", databaseName, App.CurrentSession.DatabaseServerInstance));
                    Util.Diagnostics.Trace.Write(string.Format("The application is unable to contact the database {0} on the SQL-server {1}. Check that the server is correctly installed and that the database exists.\n\nException: {2}", databaseName, App.CurrentSession.DatabaseServerInstance, sqlException.ToString()));
                    // Clearing the stored database name and saving it stops the next start from
                    // retrying the same unreachable database automatically.
                    loginSettings.LastUsedDatabaseName = string.Empty;
                    loginSettings.Save();
                }
                else
                {
                    // With no database name, the failure concerns the SQL server itself, so only
                    // the server instance is reported.
                    Message.Error(string.Format("Programmet kan inte få kontakt med SQL-servern {0}. Kontrollera att SQL-servern är korrekt installerad.", App.CurrentSession.DatabaseServerInstance));
                    Util.Diagnostics.Trace.Write(string.Format("The application is unable to contact the SQL-server {0}. Check that the server is correctly installed.\n\nException: {1}", App.CurrentSession.DatabaseServerInstance, sqlException.ToString()));
                }
            }
            catch (System.Exception)
            {
                // DB open Error => reset bureauserverapi and djbinfo
                App.BureauServerAPI.ResetSessionData();
                // Any other exception is treated like a failed open and produces no message to the
                // user.
                ok = false;
            }

            Util.Diagnostics.Trace.PerformanceTestStop(performanceTest);

            return ok;
        }

        /////////////////////////////////////////////////////////////////////////
        private void CreateBureau()
        {
            // Creates a new bureau database after closing the current bureau, and on a limited
            // subscription it returns at once because that check has already shown its own error
            // message.
            if (App.CheckIsLimitedSubscriptionApplicationWithErrorMessage())
            {
                return;
            }

            // CloseBureau asks the given question first; if it returns false the current bureau
            // stays open and nothing is created.
            if (CloseBureau("Vill du stänga aktuell byrå och gå till Skapa byrå?"))
            {
                Dialogs.BureauCreateDialog dialog = new Dialogs.BureauCreateDialog();
                WPFUtil.Enums.DialogResult result = dialog.ShowDialog(this);

                // Redraws the main window after the modal dialog has closed.
                WindowSupport.InvalidateWindow(this);

                // Any result other than Canceled creates the database; Ok together with
                // RestoreOnCreate also restores a backup into it, and a database left without a
                // restore (a plain create) then opens the program user form for its first user.
                if (result != WPFUtil.Enums.DialogResult.Canceled)
                {
                    // Creation always runs against the server API, whatever login type was last
                    // used.
                    App.SetBureauServerAPI(true);
                    App.InitDefaultBureauServerAPI(true);

                    // An empty name from GetUniqueDBName stops creation before any database
                    // exists.
                    string databaseName = BureauServer.Helpers.DatabaseInfoHelper.GetUniqueDBName(App.BureauServerAPI);

                    if (databaseName.IsEmpty())
                    {
                        Util.Diagnostics.Trace.Write("GetUniqueDBName failed.\n\n");
                        Message.Error("Skapa byrå misslyckades.");
                        return;
                    }
                    // The bureau's name and organisation number are read directly from the
                    // dialog's text boxes.
                    App.CreateBureauDatabase(databaseName, dialog.name.Text, dialog.orgNo.Text);

                    if (result == WPFUtil.Enums.DialogResult.Ok && dialog.RestoreOnCreate)
                    {
                        // The client DLL database must be initialised before a restore can run; if
                        // that fails the method returns without the settings and menu refresh
                        // below.
                        if (!InitKlientDLLDatabase(true, false, false))
                        {
                            return;
                        }

                        // The using block disposes the backup object on every exit from the
                        // restore, including the early returns.
                        using (KlientDLL.Backup backup = new KlientDLL.Backup(Alsavan.ManagedBackup.eBackupType.OPENINGDATABASECREATEDFROMENTERPRISEMANAGER))
                        {
                            try
                            {
                                // When the restore fails, the new database and its data directory
                                // are removed again.
                                if (!backup.Do())
                                {
                                    Message.Info("Återställningen misslyckades. Databasen tas bort igen.");
                                    // The data directory path is read before CloseBureau runs, and
                                    // then passed to the delete together with the database name.
                                    string dataDirectory = App.BureauServerAPI.SessionData.DataDirectoryInfo.BureauDataDirectory;
                                    CloseBureau();
                                    DeleteBureauAndDataDirectory(App.BureauServerAPI, databaseName, dataDirectory);
                                    return;
                                }

                                // The backup settings are saved before the bureau is closed and
                                // reopened.
                                App.CurrentApp.LocalSettings.BackupSettings.Save();
                                CloseBureau();
                                // Need to log back in after backup/restore, since login will be lost otherwise
                                ExecuteOpenBureau(this, null);
                                // This return skips the refresh below and the program user form,
                                // because the bureau is reopened through ExecuteOpenBureau
                                // instead.
                                return;
                            }
                            catch (Exception exception)
                            {
                                // After an exception the alert is shown and execution continues to
                                // the refresh below. For an Ok result this also opens the program
                                // user form.
                                Util.Diagnostics.Debug.ExceptionAlert(exception);
                            }
                        }
                    }

                    // Reloads settings, the title and menu items for the newly created bureau
                    // before any form is opened.
                    LoadSettings();
                    SetTitle();
                    ShowAndEnableMenuItems();

                    if (result == WPFUtil.Enums.DialogResult.Ok)
                    {
                        // Opens the program user list with the FirstLoginNewDb activation info, so
                        // the first program user can be set up in the new database.
                        ListFormMucBase.GotoRecord(typeof(ProgramUserMuc), new ActivateMucInfo("FirstLoginNewDb"));
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////
        private void Window_Activated(object sender, EventArgs e)
        {
        }

        /////////////////////////////////////////////////////////////////////////
        private void Window_Deactivated(object sender, EventArgs e)
        {
        }

        /////////////////////////////////////////////////////////////////////////
        private void Window_StateChanged(object sender, EventArgs e)
        {
        }


        /////////////////////////////////////////////////////////////////////////
        private void DoExportCustomersAndPersons(IProgressContext progressContext)
        {
            // Runs on a worker thread under the progress dialog. It reads the target file and the
            // customer view from fields set by ExportCustomersAndPersons, writes a UTF-16
            // tab-separated file, and sets the success flag only when writing completes. The file
            // has two header rows: a group row (Kund/Kontakt) and a field-name row. Each contact
            // then gets its own row that repeats its customer's columns. A customer without
            // contacts gets a single row padded with empty contact columns.
            CustomerListSuc suc = exportCustomersAndPersonsCustomerMuc.sucList as CustomerListSuc;
            try
            {
                // Exportfilens namn
                using (StreamWriter sw = new StreamWriter(exportCustomersAndPersonsFile, false, Encoding.Unicode))
                {
                    // Skriv rubriker
                    StringBuilder customerFieldNames = new StringBuilder();
                    // The two header builders grow in step, so every field name has a group label
                    // directly above it.
                    StringBuilder fieldNames = new StringBuilder();

                    //Rubriker för kundfälten
                    customerFieldNames.Append("Kund\tKund\tKund\tKund\tKund\tKund\tKund\tKund\tKund\tKund\tKund\tKund\tKund");
                    // Thirteen fixed customer columns, matching the thirteen Kund labels above and
                    // the thirteen values appended per customer below.
                    fieldNames.Append("Kundnummer\tOrg nr\tNamn\tPostadress\tPostadress 2\tPostnummer\tOrt\tLand\tE-post\tStatus\tKundansvarig\tKundkategorikod\tKundkategori");

                    //Användardefinierade fält av typen text för kunder
                    foreach (UserFieldDefinition ufd in App.BureauServerAPI.SessionData.CustomerUserFieldDefinitionHandler.UserFieldDefinitions)
                    {
                        // Only user field definitions of the Text type become columns; other data
                        // types are left out of both headers and rows.
                        if ((ufd.DataType == UserFieldDefinition.DataTypeEnum.Text))
                        {
                            customerFieldNames.Append("\tKund");
                            fieldNames.Append("\t");
                            fieldNames.Append(ufd.Name);
                        }
                    }

                    //Just for some spare lines in export sheet.
                    string tabCustomerFieldsNames = "\t\t\t\t\t\t\t\t\t\t\t";

                    //Rubrik för kontaktfälten
                    customerFieldNames.Append("\tKontakt\tKontakt\tKontakt\tKontakt\tKontakt\tKontakt\tKontakt\tKontakt\tKontakt\tKontakt\tKontakt");
                    fieldNames.Append("\tPers nr\tFörnamn\tEfternamn\tPostadress\tPostadress 2\tPostnummer\tOrt\tLand\tE-post\tHuvudkontakt\tRoll hos kund");

                    //Användardefinierade fält av typen text för kontakter
                    foreach (UserFieldDefinition ufd in App.BureauServerAPI.SessionData.PersonUserFieldDefinitionHandler.UserFieldDefinitions)
                    {
                        if ((ufd.DataType == UserFieldDefinition.DataTypeEnum.Text))
                        {
                            // The padding for customers without contacts grows by one tab per
                            // contact text field. It starts at eleven tabs, which is one leading
                            // separator plus ten between the eleven fixed contact fields. For
                            // example, with two contact text fields the padding is 13 tabs, the
                            // same number a contact row contributes.
                            tabCustomerFieldsNames += "\t";
                            customerFieldNames.Append("\tKontakt");
                            fieldNames.Append("\t");
                            fieldNames.Append(ufd.Name);
                        }
                    }

                    // Both header rows are written before any data rows.
                    sw.WriteLine(customerFieldNames.ToString());
                    sw.WriteLine(fieldNames.ToString());

                    // Loopa genom kundbaslistan

                    // Hämta infon om de antal vi ska loopa
                    double totalCustomers = suc.plCustomer.CustomerList.Count;
                    // Progress is reported before each customer is processed, starting at 1. With
                    // four customers the dialog shows 0.25, 0.5, 0.75 and 1.0.
                    double i = 1;

                    // The categories are loaded once and copied into a List, which GetCategoryCode
                    // and GetCategoryName search for each customer.
                    ObservableCollectionOfCustomerCategories categoryOC = App.BureauServerAPI.CustomerCategories.GetBOList(true);
                    List<CustomerCategory> customerCategoryList = new List<CustomerCategory>();
                    foreach (CustomerCategory cc in categoryOC)
                    {
                        customerCategoryList.Add(cc);
                    }

                    // CustomerBase
                    foreach (Customer c in suc.plCustomer.CustomerList)
                    {
                        progressContext.UpdateProgress(i++ / totalCustomers);
                        // On cancel the method returns while the success flag is still false, so
                        // the caller deletes the partly written file.
                        if (progressContext.Canceled)
                        {
                            return;
                        }

                        // The list entry is reloaded in full so its user fields and contacts are
                        // available. A null result writes no row but still counts towards
                        // progress.
                        Customer customer = App.BureauServerAPI.Customers.GetComplete(c.CustomerId);
                        if (customer != null)
                        {
                            StringBuilder customerRow = new StringBuilder();
                            //Kundnummer
                            customerRow.Append(customer.CustomerNo);
                            customerRow.Append("\t");

                            //Orgnr
                            customerRow.Append(Util.DataTypes.OrgNo.GetOrgNoForDisplay(customer.OrgNo));
                            customerRow.Append("\t");

                            //Namn
                            customerRow.Append(customer.DisplayName);
                            customerRow.Append("\t");

                            //Postadress
                            customerRow.Append(customer.Address);
                            customerRow.Append("\t");

                            //Postadress 2
                            customerRow.Append(customer.Address2);
                            customerRow.Append("\t");

                            //Postnummer
                            customerRow.Append(customer.ZipCode);
                            customerRow.Append("\t");

                            //Ort
                            customerRow.Append(customer.City);
                            customerRow.Append("\t");

                            //Land
                            customerRow.Append(customer.DisplayCountryName);
                            customerRow.Append("\t");

                            //Epost
                            customerRow.Append(customer.Email);
                            customerRow.Append("\t");

                            //Status
                            customerRow.Append(customer.DisplayCustomerStatus);
                            customerRow.Append("\t");

                            //Ansvarig
                            customerRow.Append(customer.ResponsibleProgramUser.DisplayName);
                            customerRow.Append("\t");

                            //Kundkategori
                            customerRow.Append(GetCategoryCode(customer.CustomerCategoryId, customerCategoryList));
                            customerRow.Append("\t");

                            // The category name is the last fixed column and gets no trailing tab;
                            // each customer text field that follows brings its own leading tab.
                            customerRow.Append(GetCategoryName(customer.CustomerCategoryId, customerCategoryList));

                            //Användardefinierade fält av typen text för kunder
                            foreach (UserField ufd in customer.UserFields)
                            {
                                // Customer user fields are filtered by the same Text type check as
                                // the header loop.
                                if (ufd.Definition.DataType == UserFieldDefinition.DataTypeEnum.Text)
                                {
                                    customerRow.Append("\t");
                                    customerRow.Append(ufd.DisplayValue);
                                }
                            }

                            // Kundpersoner
                            if (customer.CustomerPersons.Count == 0)
                            {
                                // The customer row plus the padding ends the line, so the contact
                                // columns are empty for this customer.
                                sw.Write(customerRow.ToString());
                                sw.WriteLine(tabCustomerFieldsNames);
                            }
                            else
                            {
                                foreach (CustomerPerson cp in customer.CustomerPersons)
                                {
                                    // A contact row starts with a tab that separates it from the
                                    // last customer column it is written after.
                                    StringBuilder contactRow = new StringBuilder();
                                    //Ska blanksteg för kundrad

                                    contactRow.Append("\t");
                                    //Personnr
                                    contactRow.Append(Util.DataTypes.OrgNo.GetOrgNoForDisplay(cp.PersonalNo));
                                    contactRow.Append("\t");

                                    //Förnamn
                                    contactRow.Append(cp.FirstName);
                                    contactRow.Append("\t");

                                    //Efternamn
                                    contactRow.Append(cp.LastName);
                                    contactRow.Append("\t");

                                    //Postadress
                                    contactRow.Append(cp.Address);
                                    contactRow.Append("\t");

                                    //Postadress 2
                                    contactRow.Append(cp.Address2);
                                    contactRow.Append("\t");

                                    //Postnummer
                                    contactRow.Append(cp.ZipCode);
                                    contactRow.Append("\t");

                                    //Ort
                                    contactRow.Append(cp.City);
                                    contactRow.Append("\t");

                                    //Land
                                    contactRow.Append(cp.DisplayCountryName);
                                    contactRow.Append("\t");

                                    //Epost
                                    contactRow.Append(cp.Email);
                                    contactRow.Append("\t");

                                    //Huvudkontakt
                                    contactRow.Append(cp.DisplayContact);
                                    contactRow.Append("\t");

                                    //Roll hos kund
                                    contactRow.Append(cp.DisplayFunction);

                                    //Användardefinierade fält av typen text för kontakter
                                    foreach (UserField ufd in cp.UserFields)
                                    {
                                        if (ufd.Definition.DataType == UserFieldDefinition.DataTypeEnum.Text)
                                        {
                                            contactRow.Append("\t");
                                            contactRow.Append(ufd.DisplayValue);
                                        }
                                    }
                                    // The full customer row is written again in front of each
                                    // contact, so a customer with three contacts produces three
                                    // lines.
                                    sw.Write(customerRow.ToString());
                                    sw.WriteLine(contactRow.ToString());
                                }
                            }
                        }
                    }

                }

                // Reached only after the using block has closed the writer without an exception,
                // which is what the caller checks before offering to open the folder.
                exportCustomersAndPersonsCustomerOk = true;
            }
            catch (Exception e)
            {
                // The exception is traced and shown in the progress dialog, and the flag stays
                // false, so the caller removes the file and reports the export as cancelled.
                Util.Diagnostics.Trace.ExceptionWrite("Export av adressuppgifter misslyckades", e);
                progressContext.MessageError("Exporten misslyckades. Fel: " + e.ToString());
            }
            // Tells the progress dialog that the work is done so it can close.
            progressContext.Finish();
        }

        /////////////////////////////////////////////////////////////////////////
        private void ExportCustomersAndPersons()
        {
            // Lets the user pick a file, then runs DoExportCustomersAndPersons in a progress
            // dialog and reports the result. The file name field is filled by the picker through
            // its out parameter before the worker reads it.
            if (!ExportCustomersAndPersonsSelectFile(out exportCustomersAndPersonsFile))
            {
                return;
            }

            // The worker reads this view's list, so the customers exported are those in the list
            // of the current customer view, not a fresh query. A current view of any other type
            // gives null here.
            exportCustomersAndPersonsCustomerMuc = App.CurrentMuc as CustomerMuc;

            // The flag is reset before every run, so a result from an earlier export cannot be
            // mistaken for this one.
            exportCustomersAndPersonsCustomerOk = false;

            // ShowDialog blocks until the worker finishes or is cancelled, so the flag is final
            // when it is read below.
            ProgressDialog dialog = new ProgressDialog(DoExportCustomersAndPersons, ProgressDialog.ThreadingType.OtherThread);
            dialog.Title = "Export av adressuppgifter";
            dialog.ShowDialog(this);

            if (exportCustomersAndPersonsCustomerOk)
            {
                int messageBoxResult = Message.Info("Export av adressuppgifter är klar.", "OK|_Öppna mapp", 1, 1);
                // Button 2 is the second button, Öppna mapp, and opens the folder that contains
                // the exported file in Explorer.
                if (messageBoxResult == 2) // Öppna mapp
                {
                    string pathToFolder = Path.GetDirectoryName(exportCustomersAndPersonsFile);
                    Process.Start("explorer.exe", pathToFolder);
                }
            }
            else
            {
                // A cancelled or failed export leaves no partial file behind.
                DirectoryUtil.RemoveFile(exportCustomersAndPersonsFile);
                Message.Info("Exporten avbruten.");
            }
        }

        /////////////////////////////////////////////////////////////////////////
        private bool ExportCustomersAndPersonsSelectFile(out string fileName)
        {
            // Returns true and the chosen path only when the user confirms the save dialog;
            // otherwise the path is empty.
            fileName = string.Empty;

            SaveFileDialog d = new SaveFileDialog();
            d.FileName = "Kund- och kontaktregister.txt";
            // The dialog starts in the same export folder that the XML export uses.
            d.InitialDirectory = ExportCustomersGetInitialDirectory();
            d.Filter = "TXT-filer|*.txt";
            d.AddExtension = true;
            d.CheckPathExists = true;
            d.CreatePrompt = false;
            d.DefaultExt = "txt";
            // Choosing an existing file asks before overwriting it.
            d.OverwritePrompt = true;
            d.SupportMultiDottedExtensions = true;

            if (d.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                fileName = d.FileName;
                return true;
            }
            else
            {
                return false;
            }
        }

        /////////////////////////////////////////////////////////////////////////
        private void ExportCustomers()
        {
            // Pending edits must be saved or discarded first; cancelling that question stops the
            // export before any file dialog appears.
            if (App.QuerySave().IsCanceled)
            {
                return;
            }

            string fileName = string.Empty;
            // The ref argument is overwritten by the picker, so its value going in does not
            // matter.
            if (!ExportCustomersSelectFile(ref fileName))
            {
                return;
            }

            // The wait cursor stays on while the list is fetched, the XML is built and the file is
            // written, and is restored when the using block ends.
            using (new WaitCursor())
            {
                // The categories are copied into a List for the code and name lookups made for
                // each customer record.
                var categories = App.BureauServerAPI.CustomerCategories.GetBOList(true);
                var ccList = new List<CustomerCategory>();
                foreach (var c in categories)
                {
                    ccList.Add(c);
                }

                // Hämta alla kunder (även de med status Raderad)
                CustomerListSelection selection = new CustomerListSelection();
                // An empty selection is passed to ask for every customer, including those with
                // status Raderad.
                ListOfCustomers customerList = App.BureauServerAPI.Customers.GetListForExport(selection);

                // A null document means building it failed. The builder has already shown its own
                // error, and this method shows a second one.
                XDocument customersDoc = ExportCustomersCreateDataSet(customerList, ccList);

                // Exportera till xml-fil
                if (customersDoc == null)
                {
                    Message.Error("Export av kundregister misslyckades.");
                    return;
                }

                // FileMode.Create replaces any existing file. The writer is given ISO-8859-1 as
                // its encoding, which the saved document uses.
                try
                {
                    // Skapa filhanterare
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(new FileStream(fileName, FileMode.Create), Encoding.GetEncoding("ISO-8859-1"));

                    // Spara xml-dokumentet till fil
                    customersDoc.Save(xmlTextWriter);

                    // Stäng filen
                    xmlTextWriter.Close();

                    // The completion message is shown only after the file has been closed.
                    int messageBoxResult = Message.Info("Export av kundregister är klar.", "OK|_Öppna mapp", 1, 1);
                    if (messageBoxResult == 2) // Öppna mapp
                    {
                        string pathToFolder = Path.GetDirectoryName(fileName);
                        Process.Start("explorer.exe", pathToFolder);
                    }
                }
                catch (Exception e)
                {
                    // Errors in creating or writing the file are shown with their message, and the
                    // export ends there.
                    Message.Error("Kan ej skapa fil för export av kundregister. Felorsak: " + e.Message);
                }
            }
        }

        /////////////////////////////////////////////////////////////////////////
        private XElement ExportCustomersGetCustomerElement(string fieldName, object Value)
        {
            // A null value or an empty string becomes a RecordCol marked xsi:nil="true". This
            // keeps the column present with its Name but without content.
            if ((Value == null) || ((Value is string) && ((string)Value).Equals(String.Empty)))
            {
                XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
                return new XElement("RecordCol", new XAttribute(xsi + "nil", "true"), new XAttribute("Name", fieldName));
            }
            else
            {
                // Values that are not strings, such as numbers, become the element's text through
                // LINQ to XML's own conversion.
                return new XElement("RecordCol", Value, new XAttribute("Name", fieldName));
            }
        }

        /////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the signature of the program user with the specified object id.
        /// </summary>
        private string GetResponsibleProgramUserSignature(Guid? ResponsibleProgramUserId)
        {
            // Customers with no responsible user export an empty signature, which the element
            // helper turns into a nil column.
            if (!ResponsibleProgramUserId.HasValue)
            {
                return string.Empty;
            }
            // The signature comes from the program user loaded by this id.
            return App.BureauServerAPI.ProgramUsers.Get(ResponsibleProgramUserId.Value).Signature;
        }
        /// <summary>
        /// Returnerar typ av bolag för export.
        /// </summary>
        /// <param name="customerType"></param>
        private string GetTypeOfCompanyForExport(Customer.CustomerTypeEnum customerType)
        {
            // Only five customer types have an export name; any other type returns an empty string
            // and so is exported as nil.
            switch (customerType)
            {

                case Customer.CustomerTypeEnum.AB:
                    return "JointStockCompany";
                case Customer.CustomerTypeEnum.HB:
                    return "Partnership";
                case Customer.CustomerTypeEnum.Stiftelse:
                    return "Foundation";
                case Customer.CustomerTypeEnum.EnskildFirma:
                    return "Trader";
                case Customer.CustomerTypeEnum.Privatperson:
                    return "Person";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets current fiscal year for current customer.
        /// </summary>
        /// <param name="c"></param>
        private string GetCurrentFiscalYear(Customer c)
        {
            // A missing start or end date gives an empty result.
            if (!c.CurrentFiscalYearStartDate.HasValue || !c.CurrentFiscalYearEndDate.HasValue)
            {
                return string.Empty;
            }
            // Removing the dashes from the ISO form leaves eight digits, year first, so
            // Substring(4) keeps month and day.
            string fromDate = c.CurrentFiscalYearStartDate.ToStringISODate().Replace("-", "");
            string toDate = c.CurrentFiscalYearEndDate.ToStringISODate().Replace("-", "");

            // Any date text that does not come out at eight digits gives an empty result instead
            // of a wrong period.
            if (fromDate.Length != 8 || toDate.Length != 8)
            {
                return string.Empty;
            }
            // A fiscal year running from 1 July to 30 June gives 0701-0630.
            return fromDate.Substring(4) + "-" + toDate.Substring(4);
        }

        /// <summary>
        /// Returns the code of the first category with this id, or an empty string when the id is
        /// null or not in the list.
        /// </summary>
        private string GetCategoryCodeFromCCId(List<CustomerCategory> ccList, Guid? ccId)
        {
            if(ccId != null)
            {
                var cat = ccList.Find(cc => cc.CustomerCategoryId == ccId);
                if(cat != null)
                {
                    return cat.Category;
                }
                
            }
            return String.Empty;
        }
        private void GetCategoryCodeName(Guid? CustomerCategoryId, List<CustomerCategory> ccList, out string categoryCode, out string categoryName)
        {
            // Both outputs start empty, so every early exit leaves empty code and name.
            categoryCode = string.Empty;
            categoryName = string.Empty;
            if (CustomerCategoryId == null)
                return;
            
            try
            {
                // Single throws when the id matches no category or more than one, and the catch
                // turns either case into empty values.
                CustomerCategory cc = ccList.Where(lt => lt.CustomerCategoryId == CustomerCategoryId).Single();
                categoryCode = cc.Category;
                categoryName = cc.Description;
            }
            catch (Exception)
            {
                return;

            }
        }

        private string GetCategoryCode(Guid? CustomerCategoryId, List<CustomerCategory> ccList)
        {
            string categoryCode; string categoryName;
            // Only the code is kept. GetCategoryName repeats the same lookup just for the name.
            GetCategoryCodeName(CustomerCategoryId, ccList, out categoryCode, out categoryName);
            return categoryCode;
        }

        private string GetCategoryName(Guid? CustomerCategoryId, List<CustomerCategory> ccList)
        {
            string categoryCode; string categoryName;
            GetCategoryCodeName(CustomerCategoryId, ccList, out categoryCode, out categoryName);
            return categoryName;
        }
        /////////////////////////////////////////////////////////////////////////
        private XDocument ExportCustomersCreateDataSet(List<Customer> customerList, List<CustomerCategory> ccList)
        {
            // Create xml document
            XDocument doc = null;
            try
            {
                // The root declares the xsi prefix, so the nil attributes added per column are
                // written as xsi:nil. MiscData holds the bureau's name and organisation number,
                // and the Customer table holds one Record per customer in list order.
                doc = new XDocument(
                    new XElement("BRANELIAInhouse",
                        new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                        new XElement("MiscData",
                            new XElement("Record",
                            new XAttribute("Name", "CompanyData"),
                            new XElement("RecordCol", App.CurrentSession.Bureau.Name, new XAttribute("Name", "Name")),
                                new XElement("RecordCol", Util.DataTypes.OrgNo.GetOrgNoForDisplay(App.CurrentSession.Bureau.OrgNo), new XAttribute("Name", "CompanyNo"))
                        )),
                        new XElement("Tables",
                            new XElement("Table",
                            new XAttribute("Name", "Customer"),
                                from c in customerList
                                select new XElement("Record",
                                    ExportCustomersGetCustomerElement("CustomerNo", c.CustomerNo),
                                    ExportCustomersGetCustomerElement("Name", c.NameForXML),
                                    ExportCustomersGetCustomerElement("FirstName", c.FirstName),
                                    ExportCustomersGetCustomerElement("LastName", c.LastName),
                                    ExportCustomersGetCustomerElement("ShortName", c.ShortName),
                                    ExportCustomersGetCustomerElement("Address1", c.Address),
                                    ExportCustomersGetCustomerElement("Address2", c.Address2),
                                    ExportCustomersGetCustomerElement("Address3", c.VisitingAddress),
                                    ExportCustomersGetCustomerElement("PostCode", c.ZipCode),
                                    ExportCustomersGetCustomerElement("PostOffice", c.City),
                                    ExportCustomersGetCustomerElement("CountryCode", c.Country == null ? null : c.Country.CountryCode),
                                    ExportCustomersGetCustomerElement("CountryName", c.Country == null ? null : c.Country.CountryName),
                                    ExportCustomersGetCustomerElement("Telephone1", c.Phone),
                                    ExportCustomersGetCustomerElement("Telephone2", c.Phone2),
                                    ExportCustomersGetCustomerElement("Telefax", c.Fax),
                                    ExportCustomersGetCustomerElement("Mobile", c.PhoneMobile),
                                    ExportCustomersGetCustomerElement("Internet", c.HomePage),
                                    ExportCustomersGetCustomerElement("Email", c.Email),
                                    ExportCustomersGetCustomerElement("Reference", c.GetCustomerContactNameForXML(true)),
                                    ExportCustomersGetCustomerElement("CompanyNo", Util.DataTypes.OrgNo.GetOrgNoForDisplay(c.OrgNo)),
                                    ExportCustomersGetCustomerElement("VATRegNo", c.VAT),
                                    ExportCustomersGetCustomerElement("EANLocationNo", c.EAN),
                                    ExportCustomersGetCustomerElement("CustomerTypeCode", GetCategoryCode(c.CustomerCategoryId, ccList)),
                                    ExportCustomersGetCustomerElement("CustomerTypeName", GetCategoryName(c.CustomerCategoryId, ccList)),
                                    ExportCustomersGetCustomerElement("TypeOfCompany", GetTypeOfCompanyForExport(c.CustomerType)),
                                    ExportCustomersGetCustomerElement("DistrictNo", c.DistrictCode),
                                    ExportCustomersGetCustomerElement("BankAccount", c.BG),
                                    ExportCustomersGetCustomerElement("PostAccount", c.PG),
                                    ExportCustomersGetCustomerElement("SortName", c.SortKey),
                                    ExportCustomersGetCustomerElement("InvoiceDiscount", "0"),
                                    ExportCustomersGetCustomerElement("CreditLimit", c.CreditLimit),
                                    ExportCustomersGetCustomerElement("Active", "T"),
                                    ExportCustomersGetCustomerElement("IndustryName", c.GetLineOfTradeName()),
                                    ExportCustomersGetCustomerElement("RespForCustomer", GetResponsibleProgramUserSignature(c.ResponsibleProgramUserId)),
                                    ExportCustomersGetCustomerElement("FinancialYear", GetCurrentFiscalYear(c)),
                                    ExportCustomersGetCustomerElement("ExecutiveBase", c.BoardSite),
                                    ExportCustomersGetCustomerElement("EmployeeWomen", c.FemaleEmpl),
                                    ExportCustomersGetCustomerElement("EmployeeMen", c.MaleEmpl),
                                    ExportCustomersGetCustomerElement("MotherCompanyNo", Util.DataTypes.OrgNo.GetOrgNoForDisplay(c.MotherOrgNo))
                                )
                            )
                        )
                    )
                );
            }
            catch (Exception exception)
            {
                // Any exception while building is shown to the user, and null is returned so the
                // caller stops before creating a file.
                Message.Error("Kan ej skapa fil för export av kundregister. Felorsak: " + exception.Message);
                doc = null;
            }

            return doc;
        }

        /// <summary>
        /// Gets the default file name for the customer register export.
        /// </summary>
        private string ExportCustomersGetDefaultFileName()
        {
            // The bureau's organisation number is part of the default name, in display form.
            return "Kundregister_" + Util.DataTypes.OrgNo.GetOrgNoForDisplay(App.CurrentSession.Bureau.OrgNo) + ".xml";
        }

        /// <summary>
        /// Gets the path to the export folder among the common documents.
        /// </summary>
        private string ExportCustomersGetInitialDirectory()
        {
            // The initial folder is BRANELIA under the common documents, joined with a backslash.
            return KlientInterop.GetPathCommonDocuments().AppendToResult("BRANELIA", "\\");
        }

        /////////////////////////////////////////////////////////////////////////
        private bool ExportCustomersSelectFile(ref string fileName)
        {
            // The ref argument is cleared first, so a cancelled dialog leaves it empty.
            fileName = string.Empty;

            SaveFileDialog d = new SaveFileDialog();
            // The default name includes the bureau's organisation number.
            d.FileName = ExportCustomersGetDefaultFileName();
            d.InitialDirectory = ExportCustomersGetInitialDirectory();
            d.Filter = "XML-filer|*.xml";
            d.AddExtension = true;
            d.CheckPathExists = true;
            d.CreatePrompt = false;
            // DefaultExt together with AddExtension appends the extension when the user types a
            // name without one.
            d.DefaultExt = "XML";
            d.OverwritePrompt = true;
            d.SupportMultiDottedExtensions = true;

            // Only an OK result hands back the chosen path.
            if (d.ShowDialog() == WinFormsUtil.CommonDialogs.DialogResult.OK)
            {
                fileName = d.FileName;
                return true;
            }
            else
            {
                return false;
            }
        }

        /////////////////////////////////////////////////////////////////////////
        private void ExecuteExportCustomers(object sender, ExecutedRoutedEventArgs e)
        {
            // Handler for the routed export command; all the work is in ExportCustomers.
            ExportCustomers();
        }
    }
}
