/*
 * Exposes host-application state and services to its base class's callers by overriding its
 * methods: data and document folders, the main window handle, a reference-counted wait cursor, the
 * selected customer in the customer view, per-user and per-database settings, and customer
 * creation. It also drives backup and restore of external-application companies.
 * CallExternalAppDataToFile writes a marker file per customer and application,
 * CallExternalAppFileToApplicationData reads it during restore, and
 * CallExternalAppCleanTempApplicationData deletes it. BackupConnectInfoForExternalApp must run
 * before a full restore so the restore can compare connector rows before and after. Most data
 * comes from the static App session, so results depend on who is logged in and which view is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Alsavan.KlientDLL;
using Util.DataTypes;
using Util.DataTypeExtension;
using Util.StringUtil;
using WPFUtil.Message;
using System.Linq;
using Util.Diagnostics;
using GalbemexLön600;
using BureauServer;
using Bureau.ExternalAppControl;
using BureauServer.BusinessObjects;
using static BureauServer.ServerBLL;
using WPFUtil.WindowSupport;
using WPFUtil.Cursor;
using BureauServer.Database;
using Bureau.BureauUtil;
using Bureau.GetStartedWizard;
using WPFUtil.Enums;
using Bureau.Dialogs;
using Util.Assembly;
using Bureau.Settings;

namespace Bureau.KlientDLL
{
    /// <summary>
    /// Instance state is limited to the wait-cursor pair and the UpdateCustomerMucInCreateCustomer
    /// flag. The connector snapshot is static, so every instance shares it.
    /// </summary>
    public class KlientDLL : KlientDLLWrapper
    {
        ///<summary> 
        /// Används i Kort kommando för att tillåta (systemansvarig - inte handläggare) att uppdatera dbf-tabeller manuellt. Isf får bureauID loggas. Skall sättas till 9 tecken
        ///</summary> 
        private const int LEN_KORTRAKAR = 9;

        /// <summary>
        /// Picks the common data folder. A local request, or running without a server, always gives
        /// the checked-out folder. Otherwise the server folder is preferred, but only if it is
        /// configured and exists on disk.
        /// </summary>
        public override string GetAppCommonDataDir(bool localPath)
        {
            if (localPath || AppInfo.StartWithoutServer)
            {
                return AppInfo.AppDirUtil.CheckOutCommonDataDirectory;
            }
            else
            {
                string path = AppInfo.AppDirUtil.ServerCommonDataDirectory;
                // Falls back when the server folder is blank or unreachable, for example when a
                // share is not mounted. Callers therefore always get a usable path rather than one
                // that does not exist.
                if (path.IsEmptyTrimEnd() || !Directory.Exists(path))
                {
                    path = AppInfo.AppDirUtil.CheckOutCommonDataDirectory;
                }
                return path;
            }       
        }

        /// <summary>
        /// Returns the handle boxed as a ValueType. Callers get IntPtr.Zero when there is no
        /// running application or no main window yet. WindowInteropHelper.Handle is also zero if
        /// the main window's native window has not been created.
        /// </summary>
        public override ValueType GetMainWindowHandle()
        {
            if (Application.Current == null || Application.Current.MainWindow == null)
            {
                return IntPtr.Zero;
            }

            WindowInteropHelper w = new WindowInteropHelper(Application.Current.MainWindow);
            return w.Handle;
        }

        /// <summary>
        /// Cursor object owned by this instance. It is created by the first ShowWaitCursor, and
        /// ExitWaitCursor disposes it and sets it back to null when the count returns to zero.
        /// </summary>
        private WaitCursor WaitCursor
        {
            get;
            set;
        }

        /// <summary>
        /// Number of outstanding ShowWaitCursor calls not yet matched by ExitWaitCursor. Nested
        /// show and exit pairs therefore share one cursor object.
        /// </summary>
        private int WaitCursorCount
        {
            get;
            set;
        }

        /// <summary>
        /// The first call creates the cursor object and each later call re-shows the existing one.
        /// Every call raises the count, so each call needs a matching ExitWaitCursor.
        /// </summary>
        public override void ShowWaitCursor()
        {
            if (WaitCursor == null)
            {
                WaitCursor = new WaitCursor();
            }
            else
            {
                WaitCursor.ShowCursor();
            }
            WaitCursorCount++;
        }

        /// <summary>
        /// Re-shows the existing cursor, for example after another window changed it. Call it only
        /// between ShowWaitCursor and the final ExitWaitCursor, while WaitCursor is non-null.
        /// </summary>
        public override void RestoreWaitCursor()
        {
            WaitCursor.ShowCursor();
        }

        /// <summary>
        /// Lowers the count, never below zero, and disposes the cursor only when the count reaches
        /// zero. Example: Show, Show, Exit leaves the count at 1 and keeps the cursor; a second
        /// Exit brings it to 0 and disposes it.
        /// </summary>
        public override void ExitWaitCursor()
        {
            if (WaitCursorCount > 0)
            {
                WaitCursorCount--;
            }

            if (WaitCursorCount == 0)
            {
                WaitCursor.Dispose();
                WaitCursor = null;
            }
        }

        /// <summary>
        /// The abort dialog is allowed unless the main window is an ApplicationMainWindow whose
        /// startup window is still showing. Any other kind of main window always gives true.
        /// </summary>
        public override bool CheckIfAbortDlgShouldBeVisible()
        {
            Window app = Application.Current.MainWindow;
            return !(app is ApplicationMainWindow) || !(app as ApplicationMainWindow).StartUpWindowVisible;
        }

        /// <summary>
        /// Turns the application's save query into a yes/no result. Only a cancelled query yields
        /// false; saving or declining to save both let the caller continue.
        /// </summary>
        public override bool HandleQuerySave()
        {
            return !App.QuerySave().IsCanceled;
        }

        // returns the exe path for the program corresponding to the given application enum
        public override string GetExePath(int application)
        {
            // Cast to App to reach the local path settings. Callers pass an ApplEnum value as a
            // plain int.
            App app = (App)Application.Current;

            // The int is cast straight to ApplEnum with no range check. The lookup of the program
            // path belongs entirely to PathSettings.
            return app.LocalSettings.PathSettings.GetProgramPath((ApplEnum)application);
        }

        public override string GetCreateScript()
        {
            // Supplies the database creation script from DatabaseDefinition's backup variant.
            return DatabaseDefinition.GetCreateScript_Backup();
        }

        public override string GetPersonalFilesDirPDFPrint()
        {
            // The user's Documents folder (SpecialFolder.Personal), used unchanged for PDF
            // printing.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Builds Documents plus a fixed vendor and product subfolder, then adds one more level
        /// named after the current bureau's organisation number when that number is set. Two
        /// bureaus on the same Windows account therefore get separate folders; without an org
        /// number the shared subfolder is used.
        /// </summary>
        public override string GetPersonalFilesDir()
        {
            string myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            myDocuments = Path.Combine(myDocuments, @"BRANELIA\Galbemex Byråstöd");
            if (!App.CurrentSession.Bureau.OrgNo.IsEmpty())
            {
                myDocuments = Path.Combine(myDocuments, App.CurrentSession.Bureau.OrgNo);
            }
            return myDocuments;
        }

        public override void ShowHelpForDLL(string Id)
        {
            // The help id arrives as text. int.Parse throws FormatException for a non-numeric id,
            // and nothing here catches it.
            HelpSupport.ShowHelp(int.Parse(Id), false);
        }

        /// <summary>
        /// Fills both ref arguments with data folders that end in a directory separator. Example: a
        /// folder without a trailing separator gets one appended, while an empty folder stays
        /// empty. The alternative folder comes from the second server connection and is always
        /// assigned, as an empty string when there is no such connection.
        /// </summary>
        public override void GetDataDirectories(ref string loggedInDataDirectory, ref string altDataDirectory)
        {
            string s = App.CurrentSession.DataDirectoryInfo.BureauDataDirectory;
            // A one-character string holding the platform separator, so EndsWith and the append
            // use the same character.
            string bsp = new string(Path.DirectorySeparatorChar, 1);
            if (!s.IsEmpty() && !s.EndsWith(bsp))
            {
                s += bsp;
            }
            loggedInDataDirectory = s;
            // The alternative connection is optional. Without it the caller still gets a defined
            // empty value instead of whatever it passed in.
            if (App.AltServerBLLObject != null)
            {
                s = App.AltServerBLLObject.SessionData.DataDirectoryInfo.BureauDataDirectory;
                if (!s.IsEmpty() && !s.EndsWith(bsp))
                {
                    s += bsp;
                }
                altDataDirectory = s;
            }
            else
            {
                altDataDirectory = string.Empty;
            }
        }

        // Functions for getting the selected customer from CustomerMuc.

        public override string GetCurrentCustomerCustomerNo()
        {
            // The getters from here down to GetCurrentCustomerCurrentFiscalYearEndDate follow one
            // pattern: they read only when the active view is a CustomerMuc with a selected
            // customer. Otherwise they return an empty string, except GetCurrentCustomerType,
            // which returns "A".
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    return customer.CustomerNo;
                }
            }
            return string.Empty;
        }

        public override string GetCurrentCustomerOrgNo(bool displayFormat)
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    // displayFormat chooses between the organisation number's display form and its
                    // storage form, both produced by OrgNo from the stored value.
                    if (displayFormat)
                    {
                        return OrgNo.GetOrgNoForDisplay(customer.OrgNo);
                    }
                    else
                    {
                        return OrgNo.GetOrgNoForSave(customer.OrgNo);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Produces the display name for the selected customer. Private persons and sole traders
        /// show as last name, then a comma and the first name. Other types show the company name.
        /// Example: last name B and first name A give "B, A"; with no first name the result is just
        /// "B".
        /// </summary>
        public override string GetCurrentCustomerName()
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                string text = string.Empty;
                if (customer != null)
                {
                    // Only these two types are named by person. Every other CustomerTypeEnum value
                    // falls to CompanyName, which may itself be empty.
                    if (customer.CustomerType == Customer.CustomerTypeEnum.EnskildFirma ||
                        customer.CustomerType == Customer.CustomerTypeEnum.Privatperson)
                    {
                        text = customer.LastName;
                        if (!customer.FirstName.IsEmpty())
                        {
                            text = text + ", " + customer.FirstName;
                        }
                    }
                    else
                    {
                        text = customer.CompanyName;
                    }
                }
                return text;
            }
            return string.Empty;
        }

        public override string GetCurrentCustomerCompanyName()
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    return customer.CompanyName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the customer id converted with ToString, or empty when no customer is available.
        /// </summary>
        public override string GetCurrentCustomerCustomerId()
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    return customer.CustomerId.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the enum to a one-letter code through CharFromCustomerType. "A" is returned both
        /// for AB customers and when no customer is selected, so callers cannot tell those two
        /// cases apart.
        /// </summary>
        public override string GetCurrentCustomerType()
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    return CharFromCustomerType(customer.CustomerType).ToString();
                }
            }
            return "A";
        }

        /// <summary>
        /// Lists all fiscal years as ISO start and end dates with their dashes removed, joined by a
        /// hyphen. AppendToResult puts semicolons between the periods. A customer with no fiscal
        /// years yields an empty string.
        /// </summary>
        public override string GetCurrentCustomerFiscalYears()
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    string result = string.Empty;
                    foreach (FiscalYear fiscalYear in customer.FiscalYears)
                    {
                        // The inner dashes are removed first, so the single hyphen in the format
                        // is the only one left in each period.
                        string s = string.Format("{0}-{1}", fiscalYear.StartDate.ToStringISODate().Replace("-", string.Empty), fiscalYear.EndDate.ToStringISODate().Replace("-", string.Empty));
                        result = result.AppendToResult(s, ";");
                    }
                    return result;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Scans fiscal years from last to first and returns the start of the first period, seen
        /// from the end, that contains today, inclusive at both ends. Overlapping periods therefore
        /// resolve to the later list entry. Empty when no period covers today.
        /// </summary>
        public override string GetCurrentCustomerCurrentFiscalYearStartDate()
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    DateTime today = DateTime.Today;
                    // The backward loop must stay in step with
                    // GetCurrentCustomerCurrentFiscalYearEndDate, so both always report the same
                    // period.
                    for (int i = customer.FiscalYears.Count - 1; i >= 0; i--)
                    {
                        if ((customer.FiscalYears[i].StartDate <= today) && (today <= customer.FiscalYears[i].EndDate))
                        {
                            return customer.FiscalYears[i].StartDate.ToStringISODate().Replace("-", string.Empty);
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same search as the start-date method, returning the end date of the matching period in
        /// compact form.
        /// </summary>
        public override string GetCurrentCustomerCurrentFiscalYearEndDate()
        {
            if (App.CurrentMuc is CustomerMuc)
            {
                Customer customer = (App.CurrentMuc as CustomerMuc).GetCurrentCustomer();
                if (customer != null)
                {
                    DateTime today = DateTime.Today;
                    for (int i = customer.FiscalYears.Count - 1; i >= 0; i--)
                    {
                        if ((customer.FiscalYears[i].StartDate <= today) && (today <= customer.FiscalYears[i].EndDate))
                        {
                            return customer.FiscalYears[i].EndDate.ToStringISODate().Replace("-", string.Empty);
                        }
                    }
                }
            }
            return string.Empty;
        }

        // ------------------------ Binder ---------------------

        public override bool GetBinderCustomerInfo(int index,
                                                    ref string displayName,
                                                        ref string customerNo,
                                                            ref string orgNo,
                                                                ref string fiscalYearStart,
                                                                    ref string fiscalYearEnd)
        {
            // Reads one entry of the customer view's list by position rather than the selected
            // customer. On false the ref arguments keep the caller's values. On true all five are
            // assigned, and missing fiscal-year dates become empty strings.
            if (!(App.CurrentMuc is CustomerMuc))
            {
                return false;
            }

            Customer customer = (App.CurrentMuc as CustomerMuc).GetListCustomer(index);
            if (customer == null)
            {
                return false;
            }

            displayName = customer.DisplayName;
            customerNo = customer.CustomerNo;
            orgNo = customer.DisplayOrgNo;
            fiscalYearStart = string.Empty;
            fiscalYearEnd = string.Empty;

            // The current fiscal-year dates are nullable. ToShortDateString follows the thread
            // culture, unlike the compact ISO form used by the getters above.
            if (customer.CurrentFiscalYearStartDate.HasValue)
            {
                fiscalYearStart = customer.CurrentFiscalYearStartDate.Value.ToShortDateString();
            }
            if (customer.CurrentFiscalYearEndDate.HasValue)
            {
                fiscalYearEnd = customer.CurrentFiscalYearEndDate.Value.ToShortDateString();
            }
            return true;
        }

        // utility
        public override string GetProgramVersion()
        {
            // Version text of the entry assembly as supplied by AssemblyInfo.
            return AssemblyInfo.EntryAssemblyVersion;
        }

        // Functions for managing external applications.

        // Calls GalbemexLön600/GalbemexLön800 for backup (Special).
        public override uint CallLonAppBackup(string backupFileName,
                                                    string server,
                                                        string dbName,
                                                            string klientDataPath,
                                                                string signature,
                                                                    string userName,
                                                                        bool force)
        {
            // A new ICLonAutomation object is created for every call. Its int result is cast to
            // uint, which in C#'s default unchecked context keeps the bit pattern of negative
            // codes. Any exception, including failure to create the object, is traced and turned
            // into the fixed code 0x80004005.
            try
            {
                ICLonAutomation app = new ApplicationClass();
                // Convert.ToInt32 turns force into 1 or 0 for the automation interface.
                return (uint)app.Backup(backupFileName,
                                            server,
                                                dbName,
                                                    klientDataPath,
                                                        signature,
                                                            userName,
                                                                Convert.ToInt32(force));
            }
            catch (Exception exc)
            {
                Trace.ExceptionWrite("Error in CallLonAppBackup", exc);
            }
            return 0x80004005;
        }

        // Calls GalbemexLön600/GalbemexLön800 for restore (Special).
        public override uint CallLonAppRestore(string backupFileName,
                                                    string server,
                                                        string dbName,
                                                            string klientDataPath,
                                                                string signature,
                                                                    string userName)
        {
            // Same pattern as CallLonAppBackup: a fresh automation object, the result passed
            // through as uint, and any exception traced and mapped to 0x80004005.
            try
            {
                ICLonAutomation app = new ApplicationClass();
                return (uint)app.Restore(backupFileName,
                                            server,
                                                dbName,
                                                    klientDataPath,
                                                        signature,
                                                            userName);
            }
            catch (Exception exc)
            {
                Trace.ExceptionWrite("Error in CallLonAppRestore", exc);
            }
            return 0x80004005;
        }

        // Calls GalbemexLön600/GalbemexLön800 to copy common data files (Special).
        public override uint CallLonAppCopyCommonDataFiles(string destPath, bool fromServer)
        {
            // fromServer is passed as 1 or 0. Errors are handled exactly as in the backup and
            // restore calls.
            try
            {
                ICLonAutomation app = new ApplicationClass();
                return (uint)app.CopyCommonDataFiles(destPath, Convert.ToInt32(fromServer));
            }
            catch (Exception exc)
            {
                Trace.ExceptionWrite("Error in CallLonAppCopyCommonDataFiles", exc);
            }
            return 0x80004005;
        }

        /// <summary>
        /// Returns true when an operation must not go ahead: a connected external company is open,
        /// or a check could not be done. An empty customerNo checks the connector rows of every
        /// customer; otherwise only the first customer with that number is checked. Rows without
        /// application data are skipped.
        /// </summary>
        public override bool CallIsExternalAppCompanyInUse(string customerNo)
        {
            ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus status = null;
            bool opened = false;
            string customerName = string.Empty;
            List<CustomerApplicationData> customerApplicationsData;
            if (!customerNo.IsEmpty())
            {
                List<Customer> customers = App.BureauServerAPI.Customers.GetCustomerFromCustomerNo(customerNo, false);
                if (customers == null || customers.Count == 0)
                {
                    return false; // Should never happen
                }
                customerApplicationsData = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList(customers[0]);
            }
            else
            {
                customerApplicationsData = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList();
            }

            // Stops at the first open company after telling the user which customer and
            // application it concerns, so at most one such message appears.
            foreach (CustomerApplicationData customerApplicationData in customerApplicationsData)
            {
                if (customerApplicationData.ApplicationData != null)
                {
                    // IsCompanyInUse reports through the status and the out flag. opened is only
                    // meaningful when the status is OK.
                    status = ExternalAppControl.ExternalAppControl.IsCompanyInUse(customerApplicationData, out opened);
                    if (!status.IsOperationOK)
                    {
                        string s = WizardLogMessageHandler.GetApplicationName(customerApplicationData.Application);
                        // A missing application blocks the operation with a user message, because
                        // its companies cannot be checked.
                        if (!status.IsInstalled)
                        {
                            Message.Error(string.Format("Det finns företag skapade med {0} kopplade till de befintliga kunderna. Då senaste versionen av {0} inte är installerad på datorn kan inte säkerhetskopian återställas i det här företaget.", s));
                            return true;
                        }
                        // Other failures are only traced, but still return true so the caller
                        // stops.
                        Trace.WriteRaw("Error in KlientDLL operation: CallIsExternalAppCompanyInUse: " + status.ErrorText);
                        return true;
                    }
                    else if (opened)
                    {
                        // The customer's number and name are copied for the message below; the
                        // loop then breaks, so opened stays true.
                        customerName = customerApplicationData.Customer.DisplayCustomerNoAndName;
                        Message.Error(string.Format("Kunden {0} är öppen i {1}. Operationen avbryts.", customerName, WizardLogMessageHandler.GetApplicationName(customerApplicationData.Application)));
                        break;
                    }
                }
            }

            return opened;
        }

        /// <summary>
        /// Name of the marker file placed in a customer's application folder to record that
        /// external-application data was exported for backup.
        /// </summary>
        private const string backupExistsMarkFile = "_E_#_K3412.MRK";

        /// <summary>
        /// Builds the marker path inside the customer's folder for the given application.
        /// createIfNotExists is passed to GetApplicationDirectory. An empty folder result is traced
        /// and returned as an empty string, which every caller treats as "no marker".
        /// </summary>
        private string GetAppMarkupFile(ApplEnum applEnum, Customer customer, bool createIfNotExists)
        {
            string appPath = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(customer.CustomerNo, applEnum, createIfNotExists);
            if (appPath.IsEmpty())
            {
                Trace.Write("Empty Path in GetAppMarkupFile. Customer: " + customer.CustomerNo);
                return string.Empty;
            }
            return Path.Combine(appPath, backupExistsMarkFile);
        }

        private bool SqlAdminCompanyExists(string CustomerNo)
        {
            // Some BRANELIA Klient users has removed FTG.INI in Admin, both in backup path must check if DB-name are available but also if content by other exists.
            string appPath = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(CustomerNo, ApplEnum.Admin, false);
            // The ini file sits directly in the Admin application folder of the customer.
            string localIniFile = Path.Combine(appPath, "ftg.ini");
            string DBName;
            // The company counts as existing only if the ini file is present and has a non-empty
            // DBName. The && chain means DBName is only read after GetIniFileValue reports
            // success.
            return File.Exists(localIniFile) && BureauUtil.FileUtil.GetIniFileValue(localIniFile, "DBName", out DBName) && !DBName.IsEmpty();
        }

        // Calls TCManager to get customer/company data. Must already be fully updated. (In TR Batch this is done by the batch).
        public override bool CallExternalAppDataToFile(string customerNo)
        {
            // Prepares external-application data for a backup. For one customer number, or for all
            // connector rows when it is empty, it asks each external application to write its data
            // to file, then writes the marker file. The first failure returns false; rows already
            // handled keep their export and marker.
            ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus status = null;
            List<CustomerApplicationData> customerApplicationsData;
            if (!customerNo.IsEmpty())
            {
                List<Customer> customers = App.BureauServerAPI.Customers.GetCustomerFromCustomerNo(customerNo, false);
                // Exactly one customer must match, so a duplicate or unknown number stops before
                // anything is exported.
                if (customers == null || customers.Count > 1 || customers.Count == 0)
                {
                    Message.Error(string.Format("Kundnumret {0} är felaktigt.", customerNo));
                    return false;
                }
                customerApplicationsData = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList(customers[0]);
            }
            else
            {
                customerApplicationsData = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList();
            }

            foreach (CustomerApplicationData customerApplicationData in customerApplicationsData)
            {
                // An Admin connector row without an SQL database is removed from the connector
                // table instead of being exported. A later restore will not find it in that table.
                if (customerApplicationData.Application == ApplEnum.Admin && !SqlAdminCompanyExists(customerApplicationData.Customer.CustomerNo))
                {
                    App.BureauServerAPI.CustomerApplicationsData.DeleteCustomerApplicationData(customerApplicationData.Application, customerApplicationData.CustomerId);
                    continue; // Not in use. Remove the company in the connector database by not calling the connector.
                }

                // Export work is done by ExternalAppControl; this loop only reacts to its status.
                status = ExternalAppControl.ExternalAppControl.ApplicationDataToFile(customerApplicationData);
                if (!status.IsOperationOK)
                {
                    string s = WizardLogMessageHandler.GetApplicationName(customerApplicationData.Application);
                    // A missing application stops the backup with a user message. Other failures
                    // are only traced, but they still return false.
                    if (!status.IsInstalled)
                    {
                        Message.Error(string.Format("Det finns företag skapade med {0} att säkerhetskopiera. Då senaste version av {0} inte är installerad på datorn kan säkerhetskopieringen inte slutföras.", s));
                        return false;
                    }
                    Trace.WriteRaw("Error in KlientDLL operation: CallExternalAppDataToFile: " + status.ErrorText);
                    return false;
                }

                // Create _E_#_K3412.MRK to identified that if it is a sql app.
                string markupFile = GetAppMarkupFile(customerApplicationData.Application, customerApplicationData.Customer, true);
                // With no resolvable application folder there is nowhere to put the marker, so the
                // backup stops without a user message.
                if (markupFile.IsEmpty())
                {
                    return false;
                }
                try
                {
                    // The marker's presence is what matters; restore and cleanup only test
                    // File.Exists. Its text is never read.
                    File.WriteAllText(markupFile, "markup file");
                }
                catch (Exception exc)
                {
                    Trace.ExceptionWrite(string.Format("Error writing {0}.", markupFile), exc);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Static snapshot of all connector rows taken before a restore.
        /// CallExternalAppFileToApplicationData reads it to find what changed. It is not cleared
        /// there, so it stays until the next snapshot replaces it.
        /// </summary>
        private static List<CustomerApplicationData> connectInfoBeforeRestore;
        /// <summary>
        /// Must run before a full restore so that the cleanup at the end of
        /// CallExternalAppFileToApplicationData has a "before" list.
        /// </summary>
        public override void BackupConnectInfoForExternalApp()
        {
            connectInfoBeforeRestore = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList();
        }

        /// <summary>
        /// Decides whether an Admin company should be restored. The folder and its ftg.ini must
        /// both exist. An SQL company, one whose ini has a non-empty DBName, also needs the marker
        /// file. A non-SQL company needs prm.dbf instead. Example: DBName set and marker missing
        /// gives false; DBName empty and prm.dbf present gives true.
        /// </summary>
        private bool RestoreSqlAdmin(string CustomerNo, string markupFile)
        {
            try
            {
                string appPath = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(CustomerNo, ApplEnum.Admin, false);
                string localIniFile = Path.Combine(appPath, "ftg.ini");

                if (!Directory.Exists(appPath) || !File.Exists(localIniFile))
                {
                    return false;
                }

                string DBName;
                bool isSqlApp = BureauUtil.FileUtil.GetIniFileValue(localIniFile, "DBName", out DBName) && !DBName.IsEmpty();

                if (!isSqlApp && !File.Exists(Path.Combine(appPath, "prm.dbf")))
                {
                    return false;
                }

                if (isSqlApp && !File.Exists(markupFile))
                {
                    return false;
                }
            }
            catch 
            { 
            }

            return true;
        }

        // Calls TCManager to copy customer/company data to the connector.
        public override bool CallExternalAppFileToApplicationData(string customerNo, bool restoreExternalAppCompanies)
        {
            // Restores external-application data after a backup is read back, for one customer or
            // all customers. When restoreExternalAppCompanies is set, each customer's Admin and
            // Lon600 data is handed to the external application and failures are reported. A full
            // restore without that flag instead reconciles connector rows against the snapshot.
            // After the customer-number check, the result is always true.
            ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus status = null;
            List<Customer> customers;
            if (customerNo.IsEmpty())
            {
                customers = App.BureauServerAPI.Customers.GetList(true);
            }
            else
            {
                customers = App.BureauServerAPI.Customers.GetCustomerFromCustomerNo(customerNo, false);
                // Same one-match rule as CallExternalAppDataToFile, with the same Swedish message.
                if (customers == null || customers.Count > 1 || customers.Count == 0)
                {
                    Message.Error(string.Format("Kundnummret {0} är felaktigt.", customerNo));
                    return false;
                }
            }

            if (restoreExternalAppCompanies)
            {
                // Records applications already reported as not installed. The info message and the
                // connector purge then happen once per application, not once per customer.
                List<ApplEnum> reportedNotInstalledApps = new List<ApplEnum>();
                foreach (Customer customer in customers)
                {
                    // Set when a not-installed Admin application had a company in the backup. It
                    // keeps the temporary Admin folder below from being moved into place.
                    bool GalbemexAdminCompanyInBackupFile = false;
                    // Only these two applications are restored this way; other connector rows are
                    // left as they are.
                    List<ApplEnum> applEnums = new List<ApplEnum>();
                    applEnums.Add(ApplEnum.Admin);
                    applEnums.Add(ApplEnum.Lon600);
                    foreach (ApplEnum applEnum in applEnums)
                    {
                        string markupFile = GetAppMarkupFile(applEnum, customer, false);
                        bool appCompanyInBackupFile = !markupFile.IsEmpty() && File.Exists(markupFile);
                        // Admin passes when RestoreSqlAdmin accepts it or its marker exists.
                        // Lon600 passes only when its marker exists.
                        if (((applEnum == ApplEnum.Admin && RestoreSqlAdmin(customer.CustomerNo, markupFile)) || appCompanyInBackupFile))
                        {
                            CustomerApplicationData customerApplicationData = App.BureauServerAPI.CustomerApplicationsData.Get(applEnum, customer);
                            // FileToApplicationData reads back the file written by
                            // ApplicationDataToFile during backup.
                            status = ExternalAppControl.ExternalAppControl.FileToApplicationData(customerApplicationData);
                            if (!status.IsOperationOK)
                            {
                                string s = WizardLogMessageHandler.GetApplicationName(customerApplicationData.Application);
                                if (!status.IsInstalled)
                                {
                                    // Always traced; the trace notes when an SQL company, one with
                                    // a marker, was skipped.
                                    Trace.WriteRaw("CallExternalAppFileToApplicationData: " + s + " is not installed, so it was not called for customer no " + customer.CustomerNo + (appCompanyInBackupFile ? ". The sql company is not restored." : ".") + "\r\n");
                                    // The user is told, and connectors are purged, only when the
                                    // backup really held a company for the missing application. An
                                    // Admin company accepted only by RestoreSqlAdmin is traced and
                                    // nothing more.
                                    if (appCompanyInBackupFile)
                                    {
                                        // Inform only for industry debezer.
                                        if (!reportedNotInstalledApps.Contains(applEnum))
                                        {
                                            reportedNotInstalledApps.Add(applEnum);
                                            Message.Info(string.Format("Det finns företag skapade med {0} i säkerhetskopian. Dessa kan inte återställas då senaste versionen av {0} inte är installerad på den här datorn.", s));
                                            // Delete company connectors for debezers not installed
                                            foreach (CustomerApplicationData createdbyapp in App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList(applEnum))
                                            {
                                                App.BureauServerAPI.CustomerApplicationsData.DeleteCustomerApplicationData(applEnum, createdbyapp.Customer.CustomerId);
                                            }
                                        }
                                        if (applEnum == ApplEnum.Admin)
                                        {
                                            GalbemexAdminCompanyInBackupFile = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // On any other failure the user sees the error. Only this
                                    // customer's connector row for the application is deleted, and
                                    // the loop goes on with the next application.
                                    Trace.WriteRaw("Error in KlientDLL operation: CallExternalAppFileToApplicationData: " + status.ErrorText);
                                    Message.Error(string.Format("Fel vid anrop till {0} för att återställa {1}. Data tillhörande {0} kommer inte att vara tillgängligt för detta företag.\n\n{2}", s, customerApplicationData.Customer.DisplayCustomerNoAndName, status.ErrorText));
                                    App.BureauServerAPI.CustomerApplicationsData.DeleteCustomerApplicationData(applEnum, customerApplicationData.Customer.CustomerId);
                                    continue;
                                }
                            }
                        }
                    }

                    // Temporary Admin folder under the customer's Bokf folder in the bureau data
                    // directory; it is handled right after the application loop.
                    string tempDataDir = Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, Path.Combine(customer.CustomerNo, @"Bokf\~TMP~Admin~TMP~"));
                    string adminDataDir = App.CurrentSession.DataDirectoryInfo.GetApplicationBaseDirectory(customer.CustomerNo, ApplEnum.Admin);
                    // Skipped when the Admin company could not be restored because its application
                    // is missing. Otherwise an existing Admin folder wins and the temporary copy
                    // is deleted; if there is no Admin folder, the temporary one is renamed into
                    // its place.
                    if (!GalbemexAdminCompanyInBackupFile && Directory.Exists(tempDataDir))
                    {
                        // Rename the folder 
                        try
                        {
                            if (Directory.Exists(adminDataDir))
                            {
                                Directory.Delete(tempDataDir, true);
                            }
                            else
                            {
                                Directory.Move(tempDataDir, adminDataDir);
                            }
                        }
                        catch { }
                    }
                }
            }

            // Cleanup after restore only company or restore companies
            if (customerNo.IsEmpty() && !restoreExternalAppCompanies && connectInfoBeforeRestore != null)
            {
                // Runs only for a full restore without external-company restore and after a
                // snapshot exists. It compares connector rows before and after by CustomerId
                // alone, ignoring the application.
                List<CustomerApplicationData> customerApplicationDataAfter = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList();
                // Remove the Lönefil er/företag connector
                foreach (CustomerApplicationData applBefore in connectInfoBeforeRestore)
                {
                    // Customers that had a connector before but have none now are removed from the
                    // external application. Example: customer ids before {1,2}, after {2}, so 1 is
                    // removed there.
                    bool remove = true;
                    foreach (CustomerApplicationData info in customerApplicationDataAfter)
                    {
                        if (applBefore.CustomerId.Equals(info.CustomerId))
                        {
                            remove = false;
                            break;
                        }
                    }
                    if (remove)
                    {
                        status = ExternalAppControl.ExternalAppControl.RemoveCompany(applBefore);
                    }
                }
                // Also deleted (company is not in the backupfile)
                foreach (CustomerApplicationData info in customerApplicationDataAfter)
                {
                    // Connector rows whose customer had none before, and so were not in the
                    // backup, are deleted from the connector table. Example: before {1,2}, after
                    // {2,3}, so the row for 3 is deleted.
                    bool delete = true;
                    foreach (CustomerApplicationData applBefore in connectInfoBeforeRestore)
                    {
                        if (applBefore.CustomerId.Equals(info.CustomerId))
                        {
                            delete= false;
                        }
                    }
                    if (delete)
                    {
                        App.BureauServerAPI.CustomerApplicationsData.DeleteCustomerApplicationData(info.Application, info.CustomerId);
                    }
                }
            }
            return true;
        }

        // Cleans up on all customers/login.
        public override bool CallExternalAppRemoveAllCompanies()
        {
            // Asks each external application to drop every connected company. Only a
            // NotImplemented result stops the loop and returns false, because it means the needed
            // version is missing. Other failures are traced and the loop continues.
            ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus status = null;
            List<CustomerApplicationData> customerApplicationsData = App.BureauServerAPI.CustomerApplicationsData.GetCustomerApplicationDataList();
            foreach (CustomerApplicationData customerApplicationData in customerApplicationsData)
            {
                status = ExternalAppControl.ExternalAppControl.RemoveCompany(customerApplicationData);
                if (!status.IsOperationOK)
                {
                    string s = WizardLogMessageHandler.GetApplicationName(customerApplicationData.Application);
                    if (status.CommandResult == ExternalAppControl.ExternalAppControl.ExecuteCommandResultEnum.NotImplemented)
                    {
                        Message.Error(string.Format("Det finns företag skapade med {0} kopplade till byråns kunder. För att återställa säkerhetskopian måste därför senatse versionen av {0} vara installerad på datorn.", s));
                        return false;
                    }
                    else
                    {
                        Trace.WriteRaw("Error in KlientDLL operation: CallExternalAppRemoveAllCompanies: " + status.ErrorText);
                    }
                }
            }
            return true;
        }

        public override void CallExternalAppCleanTempApplicationData(string customerNo)
        {
            // For each customer, or only the one whose number is given, and for the Admin and
            // Lon600 applications, it looks for the marker left by a backup. When the marker
            // exists it is deleted and the application's temporary data is cleaned. Applications
            // without a marker are left as they are.
            ExternalAppControl.ExternalAppControl.ExternalAppOperationStatus statuss = null;
            List<Customer> customers;
            if (customerNo.IsEmpty())
            {
                customers = App.BureauServerAPI.Customers.GetList(true);
            }
            else
            {
                customers = App.BureauServerAPI.Customers.GetCustomerFromCustomerNo(customerNo, false);
                // An unknown or ambiguous number shows an error and returns without cleaning
                // anything.
                if (customers == null || customers.Count > 1 || customers.Count == 0)
                {
                    Message.Error(string.Format("Kundnummret {0} är felaktigt.", customerNo));
                    return;
                }
            }

            foreach (Customer customer in customers)
            {
                // Remove the markup files
                List<ApplEnum> applEnums = new List<ApplEnum>();
                applEnums.Add(ApplEnum.Admin);
                applEnums.Add(ApplEnum.Lon600);
                foreach (ApplEnum applEnum in applEnums)
                {
                    string markupFile = GetAppMarkupFile(applEnum, customer, false);
                    if (!markupFile.IsEmpty() && File.Exists(markupFile))
                    {
                        try
                        {
                            // A failed delete is only traced; cleanup of the temporary data still
                            // runs for that application.
                            File.Delete(markupFile);
                        }
                        catch (Exception exc)
                        {
                            Trace.ExceptionWrite(string.Format("Error deleting {0}.", markupFile), exc);
                        }
                        // Errors reported by CleanTempApplicationData are traced and never shown
                        // to the user.
                        statuss = ExternalAppControl.ExternalAppControl.CleanTempApplicationData(App.BureauServerAPI.CustomerApplicationsData.Get(applEnum, customer));
                        if (!statuss.IsOperationOK)
                        {
                            Trace.WriteRaw("Error in KlientDLL operation: CallExternalAppCleanTempApplicationData: " + statuss.ErrorText);
                        }
                    }
                }
            }
        }

        // Calls GalbemexLön600/GalbemexLön800 for deactivate user (Special).
        public override uint CallLonAppDeactivateUser(string server,
                                                            string dbName,
                                                                string klientDataPath,
                                                                    string signatures)
        {
            // Same exception and result handling as the other ICLonAutomation calls: a fresh
            // object, the result cast to uint, and 0x80004005 on any exception.
            try
            {
                ICLonAutomation app = new ApplicationClass();
                return (uint)app.DeactivateUser(server,
                                                    dbName,
                                                        klientDataPath,
                                                            signatures);
            }
            catch (Exception exc)
            {
                Trace.ExceptionWrite("Error in CallLonAppDeactivateUser", exc);
            }
            return 0x80004005;
        }

        /// <summary>
        /// Checks the general right to create customers; CreateCustomerSub uses it before making a
        /// new customer.
        /// </summary>
        private bool AuthorizedToCreateCustomer()
        {
            return App.HasAuthority(AuthorityItemEnum.NewCustomer);
        }

        /// <summary>
        /// Customer-scoped variant of the create right, used when deciding whether an existing
        /// customer may be updated.
        /// </summary>
        private bool AuthorizedToCreateCustomer(Customer customer)
        {
            return App.HasAuthority(AuthorityItemEnum.NewCustomer, customer);
        }

        /// <summary>
        /// The create right for the customer is enough. Without it, only users whose access level
        /// is exactly AccessRightsEnum.User are refused, so any other access level is allowed to
        /// update.
        /// </summary>
        private bool Authorized(Customer customer, string missionOrApplication)
        {
            if (AuthorizedToCreateCustomer(customer))
            {
                return true;
            }

            if (App.CurrentSession.ProgramUser.AccessRights == (int)ProgramUser.AccessRightsEnum.User)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the one-letter civil-status code from the create arguments to the enum. Any other
        /// letter, empty or null, yields NotUsed.
        /// </summary>
        private Customer.CivilStatusEnum CivilStatusFromChar(string oldCivilStatus)
        {
            Customer.CivilStatusEnum result = Customer.CivilStatusEnum.NotUsed;
            switch (oldCivilStatus)
            {
                case "G":
                    result = Customer.CivilStatusEnum.Married;
                    break;
                case "O":
                    result = Customer.CivilStatusEnum.Unmarried;
                    break;
                case "B":
                    result = Customer.CivilStatusEnum.CohabitationWithChild;
                    break;
                case "U":
                    result = Customer.CivilStatusEnum.Partnership;
                    break;
                case "R":
                    result = Customer.CivilStatusEnum.Cohabitation;
                    break;
                case "D":
                    result = Customer.CivilStatusEnum.DecedentEstate;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps status letters A, E, P and I. Anything else, including an empty code, falls back to
        /// Active.
        /// </summary>
        private Customer.CustomerStatusEnum CustomerStatusFromChar(string oldCustomerStatus)
        {
            Customer.CustomerStatusEnum result = Customer.CustomerStatusEnum.Active;
            switch (oldCustomerStatus)
            {
                case "A":
                    result = Customer.CustomerStatusEnum.Active;
                    break;
                case "E":
                    result = Customer.CustomerStatusEnum.NotActive;
                    break;
                case "P":
                    result = Customer.CustomerStatusEnum.Prospect;
                    break;
                case "I":
                    result = Customer.CustomerStatusEnum.Stakeholder;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps type letters A, S, H, E and P. An unknown or empty letter gives AB, which is also
        /// what "A" maps to.
        /// </summary>
        private Customer.CustomerTypeEnum CustomerTypeFromChar(string oldCustomerType)
        {

            Customer.CustomerTypeEnum result = Customer.CustomerTypeEnum.AB;
            switch (oldCustomerType)
            {
                case "A":
                    result = Customer.CustomerTypeEnum.AB;
                    break;
                case "S":
                    result = Customer.CustomerTypeEnum.Stiftelse;
                    break;
                case "H":
                    result = Customer.CustomerTypeEnum.HB;
                    break;
                case "E":
                    result = Customer.CustomerTypeEnum.EnskildFirma;
                    break;
                case "P":
                    result = Customer.CustomerTypeEnum.Privatperson;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Inverse of CustomerTypeFromChar for the five known types, so a type survives a round
        /// trip: EnskildFirma gives 'E', which maps back to EnskildFirma. Any other enum value
        /// gives 'A'.
        /// </summary>
        private char CharFromCustomerType(Customer.CustomerTypeEnum customerType)
        {
            switch (customerType)
            {
                case Customer.CustomerTypeEnum.AB:
                    return 'A';
                case Customer.CustomerTypeEnum.EnskildFirma:
                    return 'E';
                case Customer.CustomerTypeEnum.HB:
                    return 'H';
                case Customer.CustomerTypeEnum.Privatperson:
                    return 'P';
                case Customer.CustomerTypeEnum.Stiftelse:
                    return 'S';
            }
            return 'A';
        }

        /// <summary>
        /// Opens the customer-number dialog over the main window, pre-filled with the number, name
        /// and org number. customerNo is replaced only on OK, so on cancel the caller keeps its
        /// previous number.
        /// </summary>
        private DialogResult ShowGetCustomerNoDialog(ref string customerNo, string name, string orgNo)
        {
            GetCustomerNoDialog getCustomerNoDialog = new GetCustomerNoDialog();
            getCustomerNoDialog.CustomerNo = customerNo;
            getCustomerNoDialog.CustomerName = name;
            getCustomerNoDialog.OrgNo = orgNo;
            DialogResult result = getCustomerNoDialog.ShowDialog(Application.Current.MainWindow);
            if (result == DialogResult.OK)
            {
                customerNo = getCustomerNoDialog.CustomerNo;
            }
            return result;
        }

        /// <summary>
        /// Gives a new customer its fiscal years from arg.FiscalYear, always ensuring one period
        /// covers today and one follows it. An empty value, or one exactly LEN_KORTRAKAR long,
        /// produces three consecutive yearly periods around today. Any other value is read as a
        /// tab-separated list of start-end pairs and then extended where needed.
        /// </summary>
        private void HandleFiscalYear(Customer customer, CreateCustomerArg arg)
        {
            DateTime today = DateTime.Today;
            DateTime start = new DateTime(today.Year, 1, 1);
            DateTime end = new DateTime(today.Year, 12, 31);

            // The short form carries two four-character parts at offsets 0 and 5. If either fails
            // TryParseDateTimeISO, the current calendar year is used.
            if (arg.FiscalYear.IsEmpty() || arg.FiscalYear.Length == LEN_KORTRAKAR )
            {
                if (!arg.FiscalYear.IsEmpty())
                {
                    if (!arg.FiscalYear.SubstringSafe(5, 4).TryParseDateTimeISO(ref end) ||
                        !arg.FiscalYear.SubstringSafe(0, 4).TryParseDateTimeISO(ref start))
                    {
                        start = new DateTime(today.Year, 1, 1);
                        end = new DateTime(today.Year, 12, 31);
                    }
                    // A start after the end means the period runs across a year boundary. Example:
                    // start May 1 of year Y and end April 30 of Y become May 1 of Y-1 to April 30
                    // of Y.
                    if (start > end)
                    {
                        start = new DateTime(start.Year - 1, start.Month, start.Day);
                    }
                }
                DateTime fyBegin;
                DateTime fyEnd;
                // If today is inside start to end, that period is used. If today is before start,
                // the year ending the day before start is used. If today is after end, the year
                // starting the day after end is used. Example: January 1 to December 31 of Y with
                // today in Y+1 gives January 1 to December 31 of Y+1.
                if ((today >= start && today <= end) )
                {
                    fyBegin = start;
                    fyEnd = end;
                }
                else if (today < start)
                {
                    fyBegin = new DateTime(start.Year - 1, start.Month, start.Day);
                    fyEnd = start.AddDays(-1);
                }
                else
                {
                    fyBegin = end.AddDays(1);
                    fyEnd = fyBegin.AddYears(1).AddDays(-1);
                }
                // Adds the year before the chosen period, the period itself and the year after, in
                // that order. Each is derived from fyBegin and fyEnd, so the three are contiguous.
                FiscalYear previousFY = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
                previousFY.StartDate = fyBegin.AddYears(-1);
                previousFY.EndDate = fyBegin.AddDays(-1);
                customer.FiscalYears.Add(previousFY);

                FiscalYear currentFY = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
                currentFY.StartDate = fyBegin;
                currentFY.EndDate = fyEnd;
                customer.FiscalYears.Add(currentFY);

                FiscalYear nextFY = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
                nextFY.StartDate = fyEnd.AddDays(1);
                nextFY.EndDate = fyEnd.AddDays(1).AddYears(1).AddDays(-1);
                customer.FiscalYears.Add(nextFY);
                return ;
            }

      // List mode: each tab-separated entry becomes one fiscal year as given, and flags record
      // whether any period contains today or starts after it.
      bool fiscalYearInRange = false;
      bool fiscalYearAfter = false;

      // nextFYEnd holds the latest end among periods that ended before today. prevFYStart holds
      // the earliest start among periods that begin after today.
      DateTime? nextFYEnd = null;
      DateTime? prevFYStart = null;
      // End of the period that covers today, either from the list or added later. The year after
      // it is built from this date when no later period exists.
      DateTime fiscalYearTo = new DateTime();
      string[] tabSep = arg.FiscalYear.Split('\t');
      // Split never returns an empty array, so at least one period is added. If no period covers
      // today, some period has ended or some starts later, so one of the two nullable bounds is
      // always set.
      for (int i = 0; i < tabSep.Count(); i++)
      {
        string[] fySep = tabSep[i].Split('-');
        // An entry that fails to parse becomes the current calendar year instead of being skipped.
        if (!fySep[0].TryParseDateTimeISO(ref start) || !fySep[1].TryParseDateTimeISO(ref end))
        {
          start = new DateTime(today.Year, 1, 1);
          end = new DateTime(today.Year, 12, 31);
        }
        FiscalYear fiscalYear = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
        fiscalYear.StartDate = start;
        fiscalYear.EndDate = end;
        customer.FiscalYears.Add(fiscalYear);

        // The first listed period that contains today fixes fiscalYearTo; later overlapping ones
        // do not change it.
        if (!fiscalYearInRange)
        {
          fiscalYearInRange = start <= today && today <= end;
          if (fiscalYearInRange)
          {
            fiscalYearTo = end;
          }
        }

        if (!fiscalYearAfter)
        {
          fiscalYearAfter = start > today;
        }

        if (end < today)
        {
          if (!nextFYEnd.HasValue || end > nextFYEnd.Value)
          {
            nextFYEnd = end;
          }

        }
        if (start > today)
        {
          if (!prevFYStart.HasValue || start < prevFYStart.Value)
          {
            prevFYStart = start;
          }
        }
      }

      // Add extra fiscal years to make sure current is present.
      if (!fiscalYearInRange)
      {
        // Walks forward year by year from the latest past end until a period reaches today, adding
        // each one. Example: latest end December 31 of Y-2 with today in mid-Y adds Y-1 and then
        // Y, and fiscalYearTo becomes December 31 of Y.
        if (nextFYEnd.HasValue)
        {
          while (nextFYEnd.Value < today)
          {
            FiscalYear fiscalYear = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
            fiscalYear.StartDate = nextFYEnd.Value.AddDays(1);
            fiscalYear.EndDate = nextFYEnd.Value.AddDays(1).AddYears(1).AddDays(-1);
            nextFYEnd = fiscalYear.EndDate;
            customer.FiscalYears.Add(fiscalYear);
          }
          fiscalYearTo = nextFYEnd.Value;

          // Also adds the year after the new current one when the list had nothing later. It then
          // sets the flag so the final block does not add it a second time.
          if (!fiscalYearAfter)
          {
            FiscalYear fiscalYear = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
            fiscalYear.StartDate = nextFYEnd.Value.AddDays(1);
            fiscalYear.EndDate = nextFYEnd.Value.AddDays(1).AddYears(1).AddDays(-1);
            customer.FiscalYears.Add(fiscalYear);
            fiscalYearAfter = true;
          }
        }
        else
        {
          // Reached only when every listed period starts after today, so prevFYStart is set. Each
          // step adds the year ending the day before the earliest start, until a start is on or
          // before today; that period's end becomes fiscalYearTo.
          while (prevFYStart.Value > today)
          {
            fiscalYearTo = prevFYStart.Value.AddDays(-1);
            FiscalYear fiscalYear = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);
            fiscalYear.EndDate = prevFYStart.Value.AddDays(-1);
            fiscalYear.StartDate = prevFYStart.Value.AddYears(-1);
            prevFYStart = fiscalYear.StartDate;
            customer.FiscalYears.Add(fiscalYear);
          }
        }
      }

      // Guarantees a period after the current one. With a listed period covering today and nothing
      // later, this adds the year starting the day after that period's end.
      if (!fiscalYearAfter)
      {
        FiscalYear fiscalYear = App.BureauServerAPI.FiscalYears.GetNew(customer.CustomerId);

        fiscalYear.StartDate = fiscalYearTo.AddDays(1);
        fiscalYear.EndDate = fiscalYearTo.AddDays(1).AddYears(1).AddDays(-1);
        customer.FiscalYears.Add(fiscalYear);
      }
    }

    /// <summary>
    /// When true, CreateCustomerSub refreshes and selects the customer in the customer view.
    /// CreateCustomerWizard turns it off during its call.
    /// </summary>
    public bool UpdateCustomerMucInCreateCustomer { get; set; } = true;
        // If called via KlientDLL.CreateCustomer this is true otherwise false.
        public bool CreateCustomerWizard(CreateCustomerArg arg, 
                                                ref string customerNo, 
                                                        ref string customerGuid, 
                                                            bool alwaysCreateCustomerWithGivenGuaranteedUniqueCustomerNo,
                                                                bool searchByCustomerNo,
                                                                    out string errorMessage)
        {
            // The flag is cleared only around this call. CreateCustomerSub catches all exceptions,
            // so the reset below always runs.
            UpdateCustomerMucInCreateCustomer = false;
            bool result = CreateCustomerSub(arg, ref customerNo, ref customerGuid, alwaysCreateCustomerWithGivenGuaranteedUniqueCustomerNo, searchByCustomerNo, true /*createCustomerFromWizard*/, out errorMessage);
            UpdateCustomerMucInCreateCustomer = true;
            return result;
        }

        /// <summary>
        /// Interactive entry point. Messages and dialogs are shown to the user, and the error text
        /// is thrown away.
        /// </summary>
        public override bool CreateCustomer(CreateCustomerArg arg, 
                                                ref string customerNo, 
                                                        ref string customerGuid, 
                                                            bool alwaysCreateCustomerWithGivenGuaranteedUniqueCustomerNo,
                                                                bool searchByCustomerNo)
        {
            string errorMessage;
            return CreateCustomerSub(arg, ref customerNo, ref customerGuid, alwaysCreateCustomerWithGivenGuaranteedUniqueCustomerNo, searchByCustomerNo, false /*createCustomerFromWizard*/, out errorMessage);
        }

        /// <summary>
        /// Finds the customer by Guid, or otherwise by org number or customer number, then creates
        /// a new one or updates the match. On success the ref arguments hold the final number and
        /// Guid. On failure or an exception both are emptied in the finally block. With
        /// createCustomerFromWizard set, errors go only to errorMessage and no dialogs open.
        /// </summary>
        private bool CreateCustomerSub(CreateCustomerArg arg, 
                                                ref string customerNo, 
                                                        ref string customerGuid,
                                                            bool alwaysCreateCustomerWithGivenGuaranteedUniqueCustomerNo,
                                                                bool searchByCustomerNo,
                                                                   bool createCustomerFromWizard,
                                                                    out string errorMessage)
        {
            errorMessage = string.Empty;
            bool succeeded = false;
            Guid newCustomerGuid = Guid.Empty;
            try
            {
                if (!customerGuid.IsEmpty())
                {
                    // new Guid throws FormatException on text that is not a Guid; the outer catch
                    // reports it and the call returns false. An all-zero Guid is treated as no
                    // Guid, so the org-number search is used instead.
                    newCustomerGuid = new Guid(customerGuid);
                    if (newCustomerGuid.Equals(Guid.Empty))
                    {
                        customerGuid = string.Empty;
                    }
                }

                string orgNo = OrgNo.GetOrgNoForDisplay(arg.OrgNo);
                string createInFolder = string.Empty;
                // The customer number is used as a search key only when there is no org number.
                if (orgNo.IsEmpty())
                {
                    createInFolder = customerNo;
                }
                List<Customer> customers;
                if (!customerGuid.IsEmpty())
                {
                    customers = App.BureauServerAPI.Customers.GetCustomerFromCustomerIdForCreateCustomer(newCustomerGuid);
                }
                else
                {
                    customers = App.BureauServerAPI.Customers.GetCustomerFromPersonalNoOrCustomerNo(orgNo, createInFolder, true);
                }

                // && binds tighter than ||, so a new customer is created when creation is forced,
                // when searching by number with no number given, or when nothing matched.
                if (alwaysCreateCustomerWithGivenGuaranteedUniqueCustomerNo ||
                    searchByCustomerNo && customerNo.IsEmpty() ||
                        customers == null || customers.Count == 0)
                {
                    // New customers can only be created against the server database; a checked-out
                    // session is refused.
                    if (!App.CurrentSession.ServerDatabase)
                    {
                        errorMessage = "Du kan inte skapa nya kunder i utcheckat läge";
                        if (!createCustomerFromWizard)
                        {
                            Message.Error(errorMessage);
                        }
                        return false;
                    }
                    if (!AuthorizedToCreateCustomer())
                    {
                        errorMessage = "Behörighet saknas för att skapa en kund.";
                        if (!createCustomerFromWizard)
                        {
                            Message.Error(errorMessage);
                        }
                        return false;
                    }
                    Customer customer = App.BureauServerAPI.Customers.GetNew();
                    bool isCompany = false;
                    switch (arg.Type)
                    {
                        case eCreateCustomerType.BestMatch:
                            // BestMatch treats anything that is neither a valid personal identity
                            // number nor a valid samordningsnummer as a company.
                            isCompany = !OrgNo.IsValidPersonalNo(orgNo) && !OrgNo.IsValidSamordningsNo(orgNo);
                            break;
                        case eCreateCustomerType.Company:
                            isCompany = true;
                            break;
                        case eCreateCustomerType.PrivatePerson:
                            isCompany = false;
                            break;
                    }

                    // ********** Basic customer properties **********

                    // Status.
                    customer.CustomerStatus = CustomerStatusFromChar(arg.CustomerStatus);

                    // Customer type.
                    customer.CustomerType = Customer.CustomerTypeEnum.Privatperson;
                    // The type starts as Privatperson. The letter code is used only for companies
                    // or when it is "E", so a private person passed as "A" stays Privatperson.
                    if (isCompany || arg.CustomerType.StrEq("E"))
                    {
                        customer.CustomerType = CustomerTypeFromChar(arg.CustomerType);  // Type can be provided when uppdating customers.
                    }

                    // Civil status.
                    customer.CivilStatus = Customer.CivilStatusEnum.NotUsed;
                    // Civil status only applies to persons and sole traders; companies keep
                    // NotUsed.
                    if (!isCompany || customer.CustomerType == Customer.CustomerTypeEnum.EnskildFirma)
                    {
                        customer.CivilStatus = CivilStatusFromChar(arg.CivilStatus);
                    }

                    // Customer name.
                    string companyName = arg.Name;
                    if (isCompany || customer.CustomerType == Customer.CustomerTypeEnum.EnskildFirma)
                    {
                        customer.CompanyName = companyName;
                        // For a sole trader, the personal name splits on spaces. The first word
                        // becomes FirstName and the second LastName, and further words are
                        // dropped. Example: "A B C" gives first name A and last name B; a single
                        // word becomes the last name.
                        if (customer.CustomerType == Customer.CustomerTypeEnum.EnskildFirma && !arg.PrivatePersonFirstName.IsEmpty())
                        {
                            string[] firstNameLastName = arg.PrivatePersonFirstName.Split((char)' ');
                            if (firstNameLastName.Count() > 1)
                            {
                                customer.FirstName = firstNameLastName[0];
                                customer.LastName = firstNameLastName[1];
                            }
                            else
                            {
                                customer.LastName = arg.PrivatePersonFirstName;
                            }
                        }
                    }
                    else
                    {
                        if (arg.PrivatePersonFirstName.IsEmpty())
                        {
                            // Without a separate first name, Name is read as last name, a tab,
                            // then first name.
                            string[] firstNameLastName = companyName.Split((char)'\t');
                            customer.LastName = firstNameLastName[0];
                            if (firstNameLastName.Count() > 1)
                            {
                                customer.FirstName = firstNameLastName[1];
                            }
                        }
                        else
                        {
                            customer.FirstName = arg.PrivatePersonFirstName;
                            customer.LastName = companyName;
                        }
                    }

                    // Check that mandatory values are not empty.
                    if (isCompany || customer.CustomerType == Customer.CustomerTypeEnum.EnskildFirma)
                    {
                        // Name fields that must be filled get the placeholder "<Saknas>" rather
                        // than staying empty.
                        if (customer.CompanyName.IsEmpty())
                        {
                            customer.CompanyName = "<Saknas>";
                        }
                    }
                    if (!isCompany || customer.CustomerType == Customer.CustomerTypeEnum.EnskildFirma)
                    {
                        if (customer.LastName.IsEmpty())
                        {
                            customer.LastName = "<Saknas>";
                        }
                    }

                    // A number made only of question marks in display form is treated as no org
                    // number.
                    if (orgNo.Equals("??????-????"))
                    {
                        orgNo = string.Empty;
                    }

                    customer.OrgNo = orgNo;
                    customer.Address = arg.Address;
                    customer.Address2 = arg.Address2;
                    string zipCode = string.Empty;
                    string city = string.Empty;
                    // Postaladdress holds postcode and city together; StringUtil splits it.
                    StringUtil.SplitZipCodeAndCity(arg.Postaladdress, ref zipCode, ref city);
                    customer.ZipCode = zipCode;
                    customer.City = city;
                    customer.VisitingAddress = arg.VisitingAddress;
                    customer.BoardSite = arg.BoardCity;
                    customer.Phone = arg.Phone;
                    customer.Phone2 = arg.Phone2;
                    customer.PhoneMobile = arg.Mobile;
                    customer.Fax = arg.Fax;
                    customer.Email = arg.Email;
                    customer.HomePage = arg.Web;
                    customer.SpousePNo = arg.SpousePNo;
                    customer.BG = arg.Bankgiro;
                    customer.PG = arg.Plusgiro;
                    customer.VAT = arg.VAT;
                    customer.EAN = arg.EAN;
                    // An unknown country or line of trade comes back as Guid.Empty and is stored
                    // as null.
                    customer.CountryId = App.BureauServerAPI.Countries.FindCountryId(arg.CountryCode);
                    if (customer.CountryId.Equals(Guid.Empty))
                    {
                        customer.CountryId = null;
                    }
                    customer.LineOfTradeId = App.BureauServerAPI.LinesOfTrade.FindLineOfTradeId(arg.LineOfTrade);
                    if (customer.LineOfTradeId.Equals(Guid.Empty))
                    {
                        customer.LineOfTradeId = null;
                    }

                    // Retries until a customer is inserted or the user or wizard gives up. Each
                    // break leaves succeeded false unless the insert worked.
                    while (true)
                    {
                        if (customerNo.IsEmpty() && !createCustomerFromWizard)
                        {
                            // Interactive calls without a number ask for one first; cancelling the
                            // dialog ends the attempt.
                            if (ShowGetCustomerNoDialog(ref customerNo, arg.Name, arg.OrgNo) != DialogResult.OK)
                            {
                                break;
                            }
                        }

                        bool customerNoValid = false;
                        while (!customerNoValid)
                        {
                            // Guid.Empty as the id means any existing customer with this number
                            // counts as a clash.
                            if (App.BureauServerAPI.Customers.CustomerNoExists(Guid.Empty, customerNo))
                            {
                                errorMessage = string.Format("Det gick inte att skapa en ny kund, kundnummer '{0}' används redan.", customerNo);
                                if (!createCustomerFromWizard)
                                {
                                    Message.Error(errorMessage);
                                }
                                // The wizard gives up at once, while interactive use asks for
                                // another number and checks it again.
                                if (createCustomerFromWizard ||
                                    ShowGetCustomerNoDialog(ref customerNo, arg.Name, arg.OrgNo) != DialogResult.OK)
                                {
                                    break;
                                }
                                continue;
                            }

                            // These are characters Windows forbids in file names; the number is
                            // also used as a folder name, as the createInFolder search above
                            // shows.
                            if (customerNo.IndexOfAny("<>:\"/\\|*?".ToCharArray()) > -1)
                            {
                                errorMessage = "Kundnumret innehåller något av de otillåtna tecknen <>:\"/\\|?*";
                                if (!createCustomerFromWizard)
                                {
                                    Message.Error(errorMessage);
                                }
                                if (createCustomerFromWizard ||
                                    ShowGetCustomerNoDialog(ref customerNo, arg.Name, arg.OrgNo) != DialogResult.OK)
                                {
                                    break;
                                }
                                continue;
                            }

                            customerNoValid = true;
                        }
                        // Reached only after the dialog was cancelled or a wizard check failed; no
                        // customer is created.
                        if (!customerNoValid)
                        {
                            break;
                        }

                        customer.CustomerNo = customerNo;

                        // The responsible employee must exist in this bureau. If not, the call
                        // fails without a message even when interactive, and the finally block
                        // clears the ref arguments.
                        ProgramUser programUser = App.BureauServerAPI.ProgramUsers.GetProgramUserBySignature(App.CurrentSession.Bureau.BureauId, arg.Responsible);
                        if (programUser == null)
                        {
                            errorMessage = string.Format("Angiven kundansvarig ({0}) fanns ej i medarbetarregistret.", arg.Responsible);
                            return false;
                        }

                        customer.ResponsibleProgramUserId = programUser.ProgramUserId;

                        // Mission.
                        if (!arg.Mission.IsEmpty())
                        {
                            // The mission code drives both mission and application selections,
                            // with the responsible employee recorded on them.
                            customer.MissionSelections.SetMissionFromBackupModule(arg.Mission, programUser);
                            customer.ApplicationSelections.SetApplicationFromBackupModule(arg.Mission, arg.AlternativeProgram, programUser);
                        }

                        // ********** Customer person **********

                        CustomerPerson customerPerson = null;
                        // The contact person is prepared here but inserted only after the customer
                        // exists, because it needs the new customer id.
                        if (!arg.Contact.IsEmpty() && customer.CustomerPersons.Count == 0)
                        {
                            customerPerson = App.BureauServerAPI.CustomerPersons.GetNew();
                            customerPerson.LastName = arg.Contact;
                        }

                        // ********** Note **********

                        if (!arg.Comment.IsEmpty() && customer.Notes != null && customer.Notes.Count == 0)
                        {
                            // The comment becomes the first note, dated today and owned by the
                            // responsible employee.
                            Note note = App.BureauServerAPI.Notes.GetNew();

                            note.ProgramUserId = programUser.ProgramUserId;
                            note.Date = DateTime.Today;

                            note.Text = arg.Comment;
                            customer.Notes.Add(note);
                        }

                        // ********** Fiscal years **********

                        if (customer.FiscalYears.Count == 0)
                        {
                            // Only a customer without fiscal years gets the generated or parsed
                            // periods.
                            HandleFiscalYear(customer, arg);
                        }

                        // RespiteType do not handled in create customer..
                        if (customer.IsEnskildFirmaOrPrivatperson)
                        {
                            // Persons and sole traders get the bureau's default respite type; all
                            // other types get ManualSignature. The same rule is repeated in the
                            // update path for mission "SK".
                            customer.RespiteType = App.CurrentSession.Bureau.DefaultCollectiveRespite ?
                                                            Customer.RespiteTypeEnum.BureauRespite :
                                                                Customer.RespiteTypeEnum.IndividualRespite;
                        }
                        else
                        {
                            customer.RespiteType = Customer.RespiteTypeEnum.ManualSignature;
                        }

                        // Tax media.
                        customer.RSVMedia = App.CurrentSession.Bureau.DefaultTaxOnADB ? Customer.RSVMediaEnum.SRU : Customer.RSVMediaEnum.PaperForm;

                        // The customer is marked for integration with other applications before
                        // Insert is called.
                        customer.IntegrateWithOtherApps = true;
                        // newCustomerGuid receives the id of the inserted customer and becomes
                        // customerGuid on success.
                        OpStatus opStatus = App.BureauServerAPI.Customers.Insert(customer, out newCustomerGuid, true);

                        if (opStatus.IsOK)
                        {
                            if (customerPerson != null)
                            {
                                // The contact's insert reuses opStatus, so the customer counts as
                                // created even if this second insert fails.
                                customerPerson.CustomerId = newCustomerGuid;
                                Guid dummy1 = Guid.Empty;
                                Guid dummy2 = Guid.Empty;
                                opStatus = App.BureauServerAPI.CustomerPersons.Insert(customerPerson, out dummy1, out dummy2);
                            }

                            // Update MUC with the new customer.
                            if (UpdateCustomerMucInCreateCustomer && App.CurrentMuc is CustomerMuc)
                            {
                                (App.CurrentMuc as CustomerMuc).RefreshAll();
                            }

                            // Leaving the loop with succeeded set hands over to the selection step
                            // after the if-else.
                            succeeded = true;
                            break;
                        }
                        else
                        {
                            // The error says "number in use" when another customer now has the
                            // number, and a general failure otherwise. Any server error text is
                            // added after a blank line.
                            string s = string.Empty;
                            if (App.BureauServerAPI.Customers.CustomerNoExists(customer.CustomerId, customerNo))
                            {
                                s = string.Format("Det gick inte att skapa en ny kund, kundnummer '{0}' används redan.", customerNo);
                            }
                            else
                            {
                                s = string.Format("Det gick inte att skapa en ny kund med kundnumret '{0}'.", customerNo);
                            }
                            s = s.AppendToResult(opStatus.ErrorText, "\r\n\r\n");
                            if (createCustomerFromWizard)
                            {
                                errorMessage = s;
                                break;
                            }
                            // Declining the retry ends the attempt. Accepting resets the proposed
                            // number to the org number in display form, or to empty, and asks
                            // again below.
                            if (Message.Query(string.Format(s + "\r\nFörsök igen?", customerNo), MessageBoxButton.YesNo, MessageBoxResult.No) == MessageBoxResult.No)
                            {
                                break;
                            }
                            if (orgNo.IsEmpty())
                            {
                                customerNo = string.Empty;
                            }
                            else
                            {
                                customerNo = OrgNo.GetOrgNoForDisplay(orgNo);
                            }
                        }

                        // Reached only after a failed insert the user chose to retry; cancelling
                        // here ends the loop.
                        if (ShowGetCustomerNoDialog(ref customerNo, arg.Name, arg.OrgNo) != DialogResult.OK)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Update the existing customer.
                    Customer customerToUpdate;
                    // Exactly one match is updated directly. Several matches need a choice, which
                    // the wizard cannot make, so it fails with errorMessage set.
                    if (customers.Count == 1)
                    {
                        customerToUpdate = customers[0];
                    }
                    else
                    {
                        // Several existing customers with the given orgNo to save the file to.
                        // So let the operator select the correct one in the dialog.
                        if (createCustomerFromWizard)
                        {
                            errorMessage = "Det fanns flera existerande kunder att knyta kunden till.";
                            return succeeded; // Created from wizard and then to several customers to choose from and should already have been updated from wizard.
                        }

                        SelectAmbiguousCustomerDialog selectAmbiguousCustomerDialog = new SelectAmbiguousCustomerDialog();
                        selectAmbiguousCustomerDialog.Customers = customers;
                        string fileCustomerName = arg.Name;
                        if (!arg.PrivatePersonFirstName.IsEmpty())
                        {
                            if (!fileCustomerName.IsEmpty())
                            {
                                fileCustomerName += ", ";
                            }
                            fileCustomerName += arg.PrivatePersonFirstName;
                        }
                        selectAmbiguousCustomerDialog.FileCustomerName = fileCustomerName;
                        selectAmbiguousCustomerDialog.FileCustomerOrgNo = arg.OrgNo;
                        // The dialog shows the file's name, with the personal name appended after
                        // a comma, and org number next to the candidates. Cancel returns without
                        // changes.
                        if (selectAmbiguousCustomerDialog.ShowDialog(Application.Current.MainWindow) == DialogResult.Cancel)
                        {
                            return succeeded;
                        }
                        customerToUpdate = selectAmbiguousCustomerDialog.SelectedCustomer;
                    }

                    // The chosen customer's id and number are passed back even if the update fails
                    // later. The finally block clears them in that case.
                    newCustomerGuid = customerToUpdate.CustomerId;
                    customerNo = customerToUpdate.CustomerNo;
                    if (Authorized(customerToUpdate, arg.Mission))
                    {
                        // PrepareForUpdate runs before any property changes, and the status is
                        // then always set back to Active.
                        customerToUpdate.PrepareForUpdate();
                        customerToUpdate.CustomerStatus = Customer.CustomerStatusEnum.Active;

                        ProgramUser programUser = App.CurrentSession.ProgramUser;
                        // Unlike creation, an unknown responsible signature does not fail here;
                        // the logged-in user is used instead.
                        if (!arg.Responsible.Equals(App.CurrentSession.ProgramUser.Signature))
                        {
                            ProgramUser tempProgramUser = App.BureauServerAPI.ProgramUsers.GetProgramUserBySignature(arg.Responsible);
                            if (tempProgramUser != null)
                            {
                                programUser = tempProgramUser;
                            }
                        }

                        // Mission.
                        if (!arg.Mission.IsEmpty())
                        {
                            customerToUpdate.MissionSelections.SetMissionFromBackupModule(arg.Mission, programUser);
                            customerToUpdate.ApplicationSelections.SetApplicationFromBackupModule(arg.Mission, arg.AlternativeProgram, programUser);

                            // Tax-return settings are filled in only for mission "SK" and only
                            // while RSVMedia is still NotUsed, so values already set are kept.
                            if (arg.Mission.StrEq("SK") && customerToUpdate.RSVMedia == Customer.RSVMediaEnum.NotUsed)
                            {
                                if (customerToUpdate.IsEnskildFirmaOrPrivatperson)
                                {
                                    customerToUpdate.RespiteType = App.CurrentSession.Bureau.DefaultCollectiveRespite ?
                                                                        Customer.RespiteTypeEnum.BureauRespite :
                                                                                Customer.RespiteTypeEnum.IndividualRespite;
                                }
                                else
                                {
                                    customerToUpdate.RespiteType = Customer.RespiteTypeEnum.ManualSignature;
                                }
                                customerToUpdate.RSVMedia = App.CurrentSession.Bureau.DefaultTaxOnADB ? Customer.RSVMediaEnum.SRU : Customer.RSVMediaEnum.PaperForm;
                            }
                        }

                        customerToUpdate.IntegrateWithOtherApps = true;
                        // Passes true to Update, matching the Insert call above.
                        OpStatus opStatus = App.BureauServerAPI.Customers.Update(customerToUpdate, true);
                        if (!opStatus.IsOK)
                        {
                            errorMessage = string.Format("Det gick inte att uppdatera kunden med kundnummer '{0}'.\r\n{1}", customerNo, opStatus.ErrorText);
                            if (!createCustomerFromWizard)
                            {
                                Message.Error(errorMessage);
                            }
                            return false;
                        }
                        succeeded = true;
                    }
                    else
                    {
                        errorMessage = "Kundens status och uppdrag har inte ändrats eftersom behörighet saknas.";
                        if (!createCustomerFromWizard)
                        {
                            Message.Error(errorMessage);
                        }
                        return false;
                    }
                }

                // Update the MUC with the selected customer.
                if (succeeded)
                {
                    // Both paths come here on success: new customers keep the Guid from Insert,
                    // updated ones their own id.
                    customerGuid = newCustomerGuid.ToString();
                    if (UpdateCustomerMucInCreateCustomer && App.CurrentMuc is CustomerMuc)
                    {
                        (App.CurrentMuc as CustomerMuc).SelectCustomer(new Guid(customerGuid));
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception is reported through Debug.ExceptionAlert and the method returns
                // false.
                Debug.ExceptionAlert(exc);
            }
            finally
            {
                // Ref arguments are emptied on every failure, so callers never receive a
                // half-valid number and Guid pair.
                if (!succeeded)
                {
                    // Nothing to do with these if create customer failed.
                    customerGuid = string.Empty;
                    customerNo = string.Empty;
                }
            }
            return succeeded;
        }

        public override string GetBureauName()
        {
            // The getters from here to GetProgramUserLastName return empty when there is no
            // session, or no bureau or program user in it.
            if ((App.CurrentSession != null) && (App.CurrentSession.Bureau != null))
            {
                return App.CurrentSession.Bureau.Name;
            }
            return string.Empty;
        }

        public override string GetBureauOrgNo()
        {
            if ((App.CurrentSession != null) && (App.CurrentSession.Bureau != null))
            {
                return App.CurrentSession.Bureau.OrgNo;
            }
            return string.Empty;
        }

        public override string GetProgramUserSignature()
        {
            if ((App.CurrentSession != null) && (App.CurrentSession.ProgramUser != null))
            {
                return App.CurrentSession.ProgramUser.Signature;
            }
            return string.Empty;
        }

        public override string GetProgramUserFirstName()
        {
            if ((App.CurrentSession != null) && (App.CurrentSession.ProgramUser != null))
            {
                return App.CurrentSession.ProgramUser.FirstName;
            }
            return string.Empty;
        }

        public override string GetProgramUserLastName()
        {
            if ((App.CurrentSession != null) && (App.CurrentSession.ProgramUser != null))
            {
                return App.CurrentSession.ProgramUser.LastName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps a few integer settings in section "Klient" onto LocalSettings. Any other section or
        /// entry returns nDefault cast to uint, which in C#'s default unchecked context turns -1
        /// into 4294967295.
        /// </summary>
        public override uint GetUserProfileInt(string section, string entry, int nDefault)
        {
            LocalSettings localSettings = ((App)Application.Current).LocalSettings;
            uint result = (uint)nDefault;
            if (section == "Klient")
            {
                switch (entry)
                {
                    case "BackupTo":
                        result = (uint)localSettings.BackupSettings.BackupTo;
                        break;
                    case "LastInvoiceType":
                        result = (uint)localSettings.SendReceiveSettings.LastInvoiceType;
                        break;
                    case "CheckUnc":
                        // CheckUnc is fixed at 1 whatever is stored.
                        result = 1;
                        break;
                    case "UseLon600BackupCheckInOut":
                        //// ExternalAppControl.CallCheckInOutInForeignProgram ska anropa GalbemexLon600.exe /CheckOut r eller /CheckIn som för Lon600 ska anropa MMLogon.exe TK USER
                        //// istället för TCManager.exe klienterna.
                        //// Detta är nödvändigt till dess version 704 eller liknande är implementerad (kan ej köpas).
                        {
                            // The value is read from the application's config file. Only "1" or
                            // "True" gives 1; any other value, or a missing key, leaves nDefault
                            // in place rather than 0.
                            string UseLon600BackupCheckInOutString = "MiriVia.UseLon600BackupCheckInOut";
                            if (ConfigurationManager.AppSettings[UseLon600BackupCheckInOutString] != null &&
                                (ConfigurationManager.AppSettings[UseLon600BackupCheckInOutString].StrEq("1") || ConfigurationManager.AppSettings[UseLon600BackupCheckInOutString].StrEq("True")))
                            {
                                result = 1;
                            }
                        }
                        break;
                    case "StartWithoutServer":
                        // Reports whether the application was started without a server, as 1 or 0.
                        result = (uint)(AppInfo.StartWithoutServer ? 1 : 0);
                        break;
                }
            }
            return result;

        }

        /// <summary>
        /// Writes only BackupTo and LastInvoiceType in section "Klient"; any other entry or section
        /// returns false.
        /// </summary>
        public override bool WriteUserProfileInt(string section, string entry, int nValue)
        {
            LocalSettings localSettings = ((App)Application.Current).LocalSettings;
            if (section == "Klient")
            {
                switch (entry)
                {
                    case "BackupTo":
                        // Enum.Parse accepts the number as text, so any integer is stored as a
                        // BackupToEnum value, even one the enum does not define.
                        localSettings.BackupSettings.BackupTo = (BackupSettings.BackupToEnum) Enum.Parse(typeof(BackupSettings.BackupToEnum), nValue.ToString());
                        break;
                    case "LastInvoiceType":
                        localSettings.SendReceiveSettings.LastInvoiceType = nValue;
                        break;
                    default:
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps text settings in section "Klient" onto LocalSettings, SQL instance and config
        /// values.
        /// </summary>
        public override string GetUserProfileString(string section, string entry, string defaultValue)
        {
            LocalSettings localSettings = ((App)Application.Current).LocalSettings;
            string result = defaultValue;
            if (section == "Klient")
            {
                switch (entry)
                {
                    case "BackupPath":
                        result = localSettings.BackupSettings.BackupPath;
                        break;
                    case "LastCustomerImportFile":
                        result = localSettings.ImportSettings.LastCustomerImportFile;
                        break;
                    case "LastTextCustomerImportTemplate":
                        result = localSettings.ImportSettings.LastTextCustomerImportTemplate;
                        break;
                    case "LastXMLCustomerImportTemplate":
                        result = localSettings.ImportSettings.LastXMLCustomerImportTemplate;
                        break;
                    case "ReceiveAdminPath":
                        result = localSettings.SendReceiveSettings.ReceiveAdminPath;
                        break;
                    case "ReceiveFirmaPath":
                        result = localSettings.SendReceiveSettings.ReceiveFirmaPath;
                        break;
                    case "ReceiveEABPath":
                        result = localSettings.SendReceiveSettings.ReceiveEABPath;
                        break;
                    case "ReceiveLonSpecialPath":
                        result = localSettings.SendReceiveSettings.ReceiveLonSpecialPath;
                        break;
                    case "ReceiveLon600Path":
                        result = localSettings.SendReceiveSettings.ReceiveLon600Path;
                        break;
                    case "ReceiveAnlaggningPath":
                        result = localSettings.SendReceiveSettings.ReceiveAnlaggningPath;
                        break;
                    case "ReceiveBokslutPath":
                        result = localSettings.SendReceiveSettings.ReceiveBokslutPath;
                        break;
                    case "ReceiveRevisionPath":
                        result = localSettings.SendReceiveSettings.ReceiveRevisionPath;
                        break;
                    case "SendRevisionPath":
                        result = localSettings.SendReceiveSettings.SendRevisionPath;
                        break;
                    case "LastInvoiceDir":
                        result = localSettings.SendReceiveSettings.LastInvoiceDir;
                        break;
                    case "SkattTransferPath":
                        result = localSettings.SendReceiveSettings.SkattTransferPath;
                        break;
                    case "ReceiveSRUPath":
                        result = localSettings.SendReceiveSettings.ReceiveSRUPath;
                        break;
                    case "PrintToExcelPathTR":
                        result = localSettings.PrintSettings.Print2ExcelPath;
                        break;
                    case "PrintToPdfPathTR":
                        result = localSettings.PrintSettings.Print2PdfPath;
                        break;
                    case "SQLLocalInstance":
                        result = AppInfo.LocalDBServerInstanceName;
                        break;
                    case "LicServer":
                        result = ConfigurationManager.AppSettings["MiriVia.LicServer"];
                        break;
                }
            }
            // An empty stored value is replaced by defaultValue, so a setting that is really empty
            // cannot be told apart from one that is absent.
            if (result.IsEmpty())
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Mirror of GetUserProfileString, minus SQLLocalInstance and LicServer, which cannot be
        /// written. Returns false for those and for any other unknown entry.
        /// </summary>
        public override bool WriteUserProfileString(string section, string entry, string value)
        {
            LocalSettings localSettings = ((App)Application.Current).LocalSettings;
            if (section == "Klient")
            {
                switch (entry)
                {
                    case "BackupPath":
                        localSettings.BackupSettings.BackupPath = value;
                        break;
                    case "LastCustomerImportFile":
                        localSettings.ImportSettings.LastCustomerImportFile = value;
                        break;
                    case "LastTextCustomerImportTemplate":
                        localSettings.ImportSettings.LastTextCustomerImportTemplate = value;
                        break;
                    case "LastXMLCustomerImportTemplate":
                        localSettings.ImportSettings.LastXMLCustomerImportTemplate = value;
                        break;
                    case "ReceiveAdminPath":
                        localSettings.SendReceiveSettings.ReceiveAdminPath = value;
                        break;
                    case "ReceiveFirmaPath":
                        localSettings.SendReceiveSettings.ReceiveFirmaPath = value;
                        break;
                    case "ReceiveEABPath":
                        localSettings.SendReceiveSettings.ReceiveEABPath = value;
                        break;
                    case "ReceiveLonSpecialPath":
                        localSettings.SendReceiveSettings.ReceiveLonSpecialPath = value;
                        break;
                    case "ReceiveLon600Path":
                        localSettings.SendReceiveSettings.ReceiveLon600Path = value;
                        break;
                    case "ReceiveAnlaggningPath":
                        localSettings.SendReceiveSettings.ReceiveAnlaggningPath = value;
                        break;
                    case "ReceiveBokslutPath":
                        localSettings.SendReceiveSettings.ReceiveBokslutPath = value;
                        break;
                    case "ReceiveRevisionPath":
                        localSettings.SendReceiveSettings.ReceiveRevisionPath = value;
                        break;
                    case "SendRevisionPath":
                        localSettings.SendReceiveSettings.SendRevisionPath = value;
                        break;
                    case "LastInvoiceDir":
                        localSettings.SendReceiveSettings.LastInvoiceDir = value;
                        break;
                    case "SkattTransferPath":
                        localSettings.SendReceiveSettings.SkattTransferPath = value;
                        break;
                    case "ReceiveSRUPath":
                        localSettings.SendReceiveSettings.ReceiveSRUPath = value;
                        break;
                    case "PrintToExcelPathTR":
                        localSettings.PrintSettings.Print2ExcelPath = value;
                        break;
                    case "PrintToPdfPathTR":
                        localSettings.PrintSettings.Print2PdfPath = value;
                        break;
                    default:
                        return false;
                }
                return true;
            }
            return false;
        }

        [Obsolete("Use GetUserProfileInt")]
        public override uint GetComputerProfileInt(string section, string entry, int nDefault)
        {
            // Computer-level settings and per-user settings share storage; the four obsolete
            // methods only forward.
            return GetUserProfileInt(section, entry, nDefault);
        }

        [Obsolete("Use WriteUserProfileInt")]
        public override bool WriteComputerProfileInt(string section, string entry, int nValue)
        {
            return WriteUserProfileInt(section, entry, nValue);
        }


        [Obsolete("Use GetUserProfileString")]
        public override string GetComputerProfileString(string section, string entry, string defaultValue)
        {
            return GetUserProfileString(section, entry, defaultValue);

        }

        [Obsolete("Use WriteUserProfileString")]
        public override bool WriteComputerProfileString(string section, string entry, string value)
        {
            return WriteUserProfileString(section, entry, value);
        }

        /// <summary>
        /// Per-user database settings are reached through ProgramUserAppSettings; only FolderWide
        /// is an integer. Other entries return nDefault cast to uint.
        /// </summary>
        public override uint GetUserDatabaseProfileInt(string section, string entry, int nDefault, bool useLoginConnection)
        {
            uint result = (uint)nDefault;
            switch (entry)
            {
                case "FolderWide":
                    result = (uint)(App.ProgramUserAppSettings.GetBinderWide() ? 1 : 0);
                    break;
            }
            return result;
        }

        public override bool WriteUserDatabaseProfileInt(string section, string entry, int nValue, bool useLoginConnection)
        {
            switch (entry)
            {
                case "FolderWide":
                    // SetBinderLabelSettings always takes all seven binder values, so a single
                    // value is changed by re-reading the other six and passing them back
                    // unchanged.
                    App.ProgramUserAppSettings.SetBinderLabelSettings(App.ProgramUserAppSettings.GetBinderHeaderText(), App.ProgramUserAppSettings.GetBinderText1(), App.ProgramUserAppSettings.GetBinderText2(), App.ProgramUserAppSettings.GetBinderText3(), App.ProgramUserAppSettings.GetBinderFooterText(), App.ProgramUserAppSettings.GetBinderLogotypePath(), nValue != 0);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the requested binder label text; unknown entries return defaultValue.
        /// </summary>
        public override string GetUserDatabaseProfileString(string section, string entry, string defaultValue, bool useLoginConnection)
        {
            string result = defaultValue;
            switch (entry)
            {
                case "FolderHeader":
                    result = App.ProgramUserAppSettings.GetBinderHeaderText();
                    break;
                case "FolderText1":
                    result = App.ProgramUserAppSettings.GetBinderText1();
                    break;
                case "FolderText2":
                    result = App.ProgramUserAppSettings.GetBinderText2();
                    break;
                case "FolderText3":
                    result = App.ProgramUserAppSettings.GetBinderText3();
                    break;
                case "FolderFooter":
                    result = App.ProgramUserAppSettings.GetBinderFooterText();
                    break;
                case "FolderLogoTypePath":
                    result = App.ProgramUserAppSettings.GetBinderLogotypePath();
                    break;
            }
            return result;
        }

        public override bool WriteUserDatabaseProfileString(string section, string entry, string value, bool useLoginConnection)
        {
            switch (entry)
            {
                case "FolderHeader":
                    // Each case rewrites all binder settings, swapping in value at the position
                    // that matches its entry. The argument order must match the getters listed in
                    // GetUserDatabaseProfileString.
                    App.ProgramUserAppSettings.SetBinderLabelSettings(value, App.ProgramUserAppSettings.GetBinderText1(), App.ProgramUserAppSettings.GetBinderText2(), App.ProgramUserAppSettings.GetBinderText3(), App.ProgramUserAppSettings.GetBinderFooterText(), App.ProgramUserAppSettings.GetBinderLogotypePath(), App.ProgramUserAppSettings.GetBinderWide());
                    break;
                case "FolderText1":
                    App.ProgramUserAppSettings.SetBinderLabelSettings(App.ProgramUserAppSettings.GetBinderHeaderText(), value, App.ProgramUserAppSettings.GetBinderText2(), App.ProgramUserAppSettings.GetBinderText3(), App.ProgramUserAppSettings.GetBinderFooterText(), App.ProgramUserAppSettings.GetBinderLogotypePath(), App.ProgramUserAppSettings.GetBinderWide());
                    break;
                case "FolderText2":
                    App.ProgramUserAppSettings.SetBinderLabelSettings(App.ProgramUserAppSettings.GetBinderHeaderText(), App.ProgramUserAppSettings.GetBinderText1(), value, App.ProgramUserAppSettings.GetBinderText3(), App.ProgramUserAppSettings.GetBinderFooterText(), App.ProgramUserAppSettings.GetBinderLogotypePath(), App.ProgramUserAppSettings.GetBinderWide());
                    break;
                case "FolderText3":
                    App.ProgramUserAppSettings.SetBinderLabelSettings(App.ProgramUserAppSettings.GetBinderHeaderText(), App.ProgramUserAppSettings.GetBinderText1(), App.ProgramUserAppSettings.GetBinderText2(), value, App.ProgramUserAppSettings.GetBinderFooterText(), App.ProgramUserAppSettings.GetBinderLogotypePath(), App.ProgramUserAppSettings.GetBinderWide());
                    break;
                case "FolderFooter":
                    App.ProgramUserAppSettings.SetBinderLabelSettings(App.ProgramUserAppSettings.GetBinderHeaderText(), App.ProgramUserAppSettings.GetBinderText1(), App.ProgramUserAppSettings.GetBinderText2(), App.ProgramUserAppSettings.GetBinderText3(), value, App.ProgramUserAppSettings.GetBinderLogotypePath(), App.ProgramUserAppSettings.GetBinderWide());
                    break;
                case "FolderLogoTypePath":
                    App.ProgramUserAppSettings.SetBinderLabelSettings(App.ProgramUserAppSettings.GetBinderHeaderText(), App.ProgramUserAppSettings.GetBinderText1(), App.ProgramUserAppSettings.GetBinderText2(), App.ProgramUserAppSettings.GetBinderText3(), App.ProgramUserAppSettings.GetBinderFooterText(), value, App.ProgramUserAppSettings.GetBinderWide());
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// No database-level integer settings exist, so nDefault is always returned.
        /// </summary>
        public override uint GetDatabaseProfileInt(string entry, int nDefault, bool useLoginConnection)
        {
            uint result = (uint)nDefault;
            return result;
        }

        /// <summary>
        /// No database-level integer can be written, so the result is always false.
        /// </summary>
        public override bool WriteDatabaseProfileInt(string entry, int nValue, bool useLoginConnection)
        {
            return false;
        }

        public override string GetDatabaseProfileString(string entry, string defaultValue, bool useLoginConnection)
        {
            string result = defaultValue;
            switch (entry)
            {
                case "DataPath":
                    // An empty DataPath setting leaves defaultValue in place.
                    if (!App.CurrentSession.Galbemex_BureauAppSettings.DataPath.IsEmpty())
                    {
                        result = App.CurrentSession.Galbemex_BureauAppSettings.DataPath;
                    }
                    break;
                case "DefaultLocalBaseDataDir":
                    result = AppInfo.AppDirUtil.CheckOutBaseDataDirectory;
                    break;
                case "DefaultBaseDataDir":
                    // Here defaultValue carries a server name. A mismatch with the configured
                    // server is only traced, and the server base data folder is returned anyway.
                    if (!defaultValue.StrEq(AppInfo.ServerDatabaseServer))
                    {
                        Trace.Write(string.Format("GetDatabaseProfileString(\"DefaultBaseDataDir\", ServerName ...) called with ServerName = '{0}'. Differs from expected '{1}'.", defaultValue, AppInfo.ServerDatabaseServer));
                    }

                    result = AppInfo.AppDirUtil.ServerBaseDataDirectory;
                    break;
                case "DBId":
                    // useLoginConnection picks the logged-in session's bureau; otherwise the
                    // second server connection, which must exist.
                    if (useLoginConnection)
                    {
                        result = App.CurrentSession.Bureau.DatabaseId.ToString();
                    }
                    else
                    {
                        result = App.AltServerBLLObject.SessionData.Bureau.DatabaseId.ToString();
                    }
                    break;
            }
            return result;
        }

        public override bool WriteDatabaseProfileString(string entry, string value, bool useLoginConnection)
        {
            // null is stored as an empty string so DataPath is never null.
            if (value == null)
            {
                value = string.Empty;
            }

            switch (entry)
            {
                case "DataPath":
                    // The same login-versus-alternative connection choice as in
                    // GetDatabaseProfileString, here for writing DataPath.
                    if (useLoginConnection)
                    {
                        App.CurrentSession.Galbemex_BureauAppSettings.DataPath = value;
                    }
                    else
                    {
                        App.AltServerBLLObject.SessionData.Galbemex_BureauAppSettings.DataPath = value;
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }

        public override string GetVersionString()
        {
            // Display form of the entry assembly version, as opposed to the raw version from
            // GetProgramVersion.
            return AssemblyInfo.DisplayEntryAssemblyVersion;
        }
        public int UserLock_LoginLock(Guid programUserId)
        {
            // Takes the program user's Guid and passes its text form to the base implementation,
            // which expects a string id.
            return base.UserLock_LoginLock(programUserId.ToString());
        }

        public new bool ExclusiveLock()
        {
            // Re-declared with new and forwarding to the base, so callers holding this type reach
            // the base locking; the same goes for the two members below.
            return base.ExclusiveLock();
        }

        public new void ExclusiveUnlock()
        {
            base.ExclusiveUnlock();
        }

        public new bool IsExclusiveLockedByMe()
        {
            return base.IsExclusiveLockedByMe();
        }
    }
}
