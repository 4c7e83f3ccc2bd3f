/*
 * Holds the choices and customer list gathered by the get-started wizard and does the import work
 * behind each step. Customers is filled first, either from an exported XML document
 * (ImportAdminXMLData, after CheckXmlDocument accepts XmlDocument) or from the server database
 * (GetDataFromDataBase). DoStep then walks the checked customers: it assigns customer numbers,
 * merges update rows with an earlier row that has the same org no, creates or updates each
 * customer through the client instance, and passes each to the copy method for the step's
 * application. Copy methods refuse to overwrite existing data, roll back on failure, and mark
 * sources with an ".Imported" timestamp when RenameImportedData is set. Outcomes collect in
 * LogHandler, which SaveLogOnDisk writes to disk.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using BureauInterop.Klient;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.ConvertDatabase;
using BureauServer.Selections;
using static BureauServer.ServerBLL;
using Alsavan.KlientDLL;
using Util.CommonDialogSupport;
using Util.DataTypeExtension;
using Util.Diagnostics;
using Util.IO;
using WPFUtil;
using DataTypes = Util.DataTypes;
using System.Windows;
using Util;

#endregion

namespace Bureau.GetStartedWizard
{
    /// <summary>
    /// Contains data collected in GetStarted wizard steps, and used in the steps and the Finish step
    /// </summary>
    public class GetStartedData : INotifyPropertyChanged
    {
        #region DLL Interop

        /// <summary>
        /// Native entry point using ANSI strings and cdecl. CopyLon600Data calls it with the
        /// database server, the source database name, a new database name derived from the customer
        /// id, and the path of the backup copy. A false return is logged as a failed restore.
        /// </summary>
        [DllImport("KlientDLL.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetStartedWizardRestoreLon600Database( String ServerName, String OldDatabaseName, String NewDatabaseName, String SqlBackupName);

        /// <summary>
        /// Native entry point using ANSI strings and cdecl. CopyLon600Data calls it on the backup
        /// file path right after the backup is written, before that file is copied on.
        /// </summary>
        [DllImport("KlientDLL.DLL", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsValidFileCached(string FilePath);

        #endregion DLL Interop

        /// <summary>
        /// Backing fields for the Import* properties. Each setter stores the value and then raises
        /// PropertyChanged with its own property name, so bound check boxes refresh.
        /// </summary>
        private bool importAdmin;
        /// <summary>
        /// Static and nullable, so one cache is shared by every instance. It stays null until
        /// ImportAdminEnabled is first read, then keeps that answer for the rest of the process.
        /// </summary>
        private static bool? importAdminEnabled;
        private bool importLon;
        private bool importLon600;
        private bool importAnlaggning;
        private bool importBokslut;
        private bool importKoncern;
        private bool importAnalys;
        private bool importSkatt;

        /// <summary>
        /// Starts with an empty, non-null customer list, so DoStep and the numbering helpers can
        /// enumerate it before any import runs. Also creates a fresh log handler and turns renaming
        /// of imported source data on by default.
        /// </summary>
        public GetStartedData()
        {
            _customers = new List<CreateCustomerWizardArg>();
            LogHandler = new WizardLogMessageHandler();
            RenameImportedData = true;
        }

        /// <summary>
        /// Contains data for customers from XML-file.
        /// </summary>
        public XDocument XmlDocument { get; set; }

        /// <summary>
        /// Indicates whether the imported data directory shall be renamed after copying.
        /// </summary>
        public bool RenameImportedData { get; set; }

        /// <summary>
        /// Gets or sets the Lön600 SQL server.
        /// </summary>
        /// <value>
        /// The Lön600 SQL server.
        /// </value>
        public String Lon600SQLServer { get; set; }

        /// <summary>
        /// Gets or sets the Lön600 default base data directory.
        /// </summary>
        /// <value>
        /// The Lön600 default base data directory.
        /// </value>
        public String Lon600DefaultBaseDataDir { get; set; }

        /// <summary>
        /// Handler for the import log. To be used for plugging in import steps.
        /// </summary>
        public WizardLogMessageHandler LogHandler { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether administration should be imported.
        /// </summary>
        /// <value>
        /// True if administration shall be imported.
        /// </value>
        public bool ImportAdmin
        {
            get { return importAdmin; }
            set
            {
                importAdmin = value;
                // The string must match the property name exactly. Bindings listen for that name
                // and will not refresh on any other text. The same holds for every Import* setter
                // below.
                OnPropertyChanged("ImportAdmin");
            }
        }

        /// <summary>
        /// Gets whether it shall be possible to import administration.
        /// </summary>
        /// <value>
        /// True if it shall be possible to import administration.
        /// </value>
        public static bool ImportAdminEnabled
        {
            get
            {
                // Depends on the SQL administrator state. Cache the value.
                if (!importAdminEnabled.HasValue)
                    importAdminEnabled = !KlientInterop.IsSqlAdmin();
                return importAdminEnabled.Value;
            }
        }

        /// <summary>
        /// Gets visibility value for the control (check box, label) for importing e-conomic administration.
        /// </summary>
        public Visibility ImportAdminVisibility
        {
            // Collapsed rather than Hidden, so the check box and label take no layout space when
            // admin import is not offered. No change notification is raised for this property, so
            // bindings evaluate it once.
            get { return ImportAdminEnabled ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Lön should be imported.
        /// </summary>
        /// <value>
        /// True if Lön shall be imported.
        /// </value>
        public bool ImportLon
        {
            get { return importLon; }
            set
            {
                importLon = value;
                OnPropertyChanged("ImportLon");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Lon600 should be imported.
        /// </summary>
        /// <value>
        /// True if Lon600 shall be imported.
        /// </value>
        public bool ImportLon600
        {
            get { return importLon600; }
            set
            {
                importLon600 = value;
                OnPropertyChanged("ImportLon600");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether Anlaggning should be imported.
        /// </summary>
        /// <value>
        /// True if Anlaggning should be imported.
        /// </value>
        public bool ImportAnlaggning
        {
            get { return importAnlaggning; }
            set
            {
                importAnlaggning = value;
                OnPropertyChanged("ImportAnlaggning");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Bokslut should be imported.
        /// </summary>
        /// <value>
        /// True if Bokslut shall be imported.
        /// </value>
        public bool ImportBokslut
        {
            get { return importBokslut; }
            set
            {
                importBokslut = value;
                OnPropertyChanged("ImportBokslut");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Koncern should be imported.
        /// </summary>
        /// <value>
        /// True if Koncern shall be imported.
        /// </value>
        public bool ImportKoncern
        {
            get { return importKoncern; }
            set
            {
                importKoncern = value;
                OnPropertyChanged("ImportKoncern");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Analys should be imported.
        /// </summary>
        /// <value>
        /// True if Analys shall be imported.
        /// </value>
        public bool ImportAnalys
        {
            get { return importAnalys; }
            set
            {
                importAnalys = value;
                OnPropertyChanged("ImportAnalys");
            }
        }
       
        /// <summary>
        /// Gets or sets a value indicating whether Skatt should be imported.
        /// </summary>
        /// <value>
        /// True if Skatt shall be imported.
        /// </value>
        public bool ImportSkatt
        {
            get { return importSkatt; }
            set
            {
                importSkatt = value;
                OnPropertyChanged("ImportSkatt");
            }
        }

        private List<AppData> AppDataList { get; set; }

        /// <summary>
        /// Filled by ImportAdminXMLData from the CompanyData record of the XML. It is replaced with
        /// a new, empty instance at the start of every XML import, even if parsing then fails.
        /// </summary>
        public CompanyData ByraCompany { get; set; }
        private List<CreateCustomerWizardArg> _customers;
        /// <summary>
        /// The shared work list for all wizard steps. DoStep changes entries in place and removes
        /// ignored rows at its end. The setter swaps the reference without raising a change
        /// notification.
        /// </summary>
        public List<CreateCustomerWizardArg> Customers
        {
            get { return _customers; }
            set
            {
                _customers = value;
            }
        }

        /// <summary>
        /// Performs job for the step, if it needs to.
        /// </summary>
        public void DoStep(StepBaseUserControl step)
        {
            // Steps that do not report progress have no import work. They return before any
            // customer is touched.
            var progressContext = step as IProgressContext;
            if (progressContext == null) return;
            // Resets the progress bar and status text so a step that is run again starts from
            // zero.
            progressContext.UpdateProgress(0d);
            progressContext.UpdateStatus(String.Empty);

            // Only Step5UserControl carries an application. For any other step, currApp stays
            // Unknown: customers are still created or updated, but the guard before CopyData skips
            // the data copy.
            BureauServer.BusinessObjects.ApplEnum currApp = BureauServer.BusinessObjects.ApplEnum.Unknown;
            if (step is Step5UserControl)
                currApp = ((Step5UserControl)step).ApplEnum;

            // Counted once, before the loop, as the denominator for progress. For example, 4
            // checked rows out of 10 give progress values 0.25, 0.5, 0.75 and 1.0.
            int selectedCustomerCount = Customers.Count(c => c.IsChecked);
            int progressCount = 0;
            // Collects rows to drop from Customers at the end: failed creations, unchecked rows
            // sharing an org no with a saved customer, and unchecked rows holding data for this
            // application. Removal waits until both loops finish, because changing Customers while
            // foreach enumerates it would throw.
            List<CreateCustomerWizardArg> duplicateCustomersIgnored =  new List<CreateCustomerWizardArg>();
            foreach (CreateCustomerWizardArg c in Customers)
            {
                // Checked before each customer. Customers already processed stay created, and
                // their copied data is kept.
                if (progressContext.Canceled)
                    break;

                if (c.IsChecked)
                {
                    // A number assigned here is stored on c before the next iteration.
                    // GetMaxUsedCustomerNo scans Customers, so the next empty row gets a higher
                    // number.
                    if (c.CustomerNo.IsEmpty())
                        c.CustomerNo = GetNextCustomerNo();

                    if (c.Update)
                    {
                        // Take over values from the first customer with identical org no and valid id.
                        CreateCustomerWizardArg cust = Customers.First(cust1 =>
                            !ReferenceEquals(cust1, c) && DataTypes.OrgNo.Equals(cust1.OrgNo, c.OrgNo) && !cust1.CustomerId.Equals(Guid.Empty));

                        // Store stuff that shall not be copied from cust.
                        List<String> paths = c.Paths;
                        // These fields describe where c's own data comes from. CopyWizardArgValues
                        // overwrites c with cust's values, and restoring these fields afterwards
                        // lets the copy step still use c's paths, program name, mission and spouse
                        // fields.
                        DateTime lastEdited = c.LastEdited;
                        string programCustomerName = c.ProgramCustomerName;
                        string mission = c.Mission;
                        int alternativeProgram = c.AlternativeProgram;
                        string spouseName = c.SpouseName;
                        string spousePNo = c.SpousePNo;

                        // Copy <owerwrite with:) values from cust.
                        c.CopyWizardArgValues(cust);

                        // Restore values that shall not be copied from cust.
                        c.LastEdited = lastEdited;
                        c.Paths = paths;
                        c.ProgramCustomerName = programCustomerName;
                        c.Mission = mission;
                        c.AlternativeProgram = alternativeProgram;
                        c.SpouseName = spouseName;
                        c.SpousePNo = spousePNo;
                        // Indicate data imported for the current application and make it checked for import.
                        c.SetIsDataImported(currApp, true);
                        c.IsChecked = true;

                    }

                    // Falls back to the signature of the logged-in program user, so every saved
                    // customer has a responsible.
                    if (c.Responsible.IsEmpty())
                    {
                        c.Responsible = App.CurrentSession.ProgramUser.Signature;
                    }

                    // Only the status text shows tabs as ", ", for example "Name\tDept" becomes
                    // "Name, Dept". c.Name keeps its tabs.
                    string name = c.Name.Replace("\t", ", ");
                    progressContext.UpdateStatus(string.Format("Skapar kund {0} - {1} - {2}...", c.CustomerNo, name, c.OrgNo));

                    // Both strings are passed by ref, so CreateCustomerWizard can return the
                    // number and id it actually used. customerId is parsed back into c.CustomerId
                    // on success.
                    string customerId = c.CustomerId.ToString();
                    string customerNo = c.CustomerNo;

                    // Shortens c.Name to 50 characters before the record is sent, so the name
                    // shown in the status line above can be longer than what is saved.
                    CheckFieldLength(c, "Name", 50, currApp, "Namnet");

                    string errorString;
                    // On true, customerId holds the saved customer's id. On false, errorString
                    // holds the text appended to the error log entry.
                    if (ApplicationMainWindow.KlientDLLInstance.CreateCustomerWizard(c, ref customerNo, ref customerId, false, false, out errorString))
                    {
                        // new Guid throws FormatException if the returned text is not a GUID.
                        // Nothing in DoStep catches it.
                        c.CustomerId = new Guid(customerId);

                        if (!c.Update)
                            LogHandler.AddCreateCustomerOK(currApp, c, String.Empty);
                        else
                            LogHandler.AddUpdateCustomerOK(currApp, c, String.Empty);

                        // Get other customers that has the same orgno, to inform about partly copying.
                        foreach (CreateCustomerWizardArg cust in Customers)
                        {
                            if (DataTypes.OrgNo.Equals(cust.OrgNo, c.OrgNo) && !cust.IsChecked &&
                                !duplicateCustomersIgnored.Contains(cust))
                            {
                                if (cust.IsDataImported(currApp))
                                    LogHandler.AddDuplicateCustomerIgnoredWarning(currApp, cust, String.Empty);
                                duplicateCustomersIgnored.Add(cust);
                            }
                        }

                        // A cancel here leaves the customer created but with no data copied.
                        if (progressContext.Canceled)
                            break;

                        progressContext.UpdateStatus(string.Format("Kopierar data för kund {0} - {1} - {2}...", c.CustomerNo, name, c.OrgNo));
                        // Unknown marks a step with no application data, so only the customer
                        // record is written.
                        if(!currApp.Equals(BureauServer.BusinessObjects.ApplEnum.Unknown))
                            CopyData(progressContext, currApp, c, name, customerId);
                    }
                    else
                    {
                        // The errorString gets a leading space so it reads as a continuation of
                        // the log text. The failed row is queued for removal so later steps do not
                        // see it.
                        LogHandler.AddCreateOrUpdateCustomerError(currApp, c, " " + errorString);
                        duplicateCustomersIgnored.Add(c);
                    }

                    // The increment happens before the division, so the first of 4 customers
                    // reports 1/4 = 0.25. The cast to double avoids integer division, which would
                    // report 0 until the last customer.
                    progressContext.UpdateProgress(++progressCount / (double)selectedCustomerCount);
                }
            }

            // Check customers that hasn't been checked and not added to duplicate list.
            // They may have IsChecked false if they are copies of customers with identical org no.
            // Add to the list of duplicates if EMPTY org no, it will be a problem in import.
            foreach (CreateCustomerWizardArg cust in Customers)
            {
                // Catches unchecked rows holding data for this application that no saved customer
                // claimed as a duplicate. Rows with a non-empty org no are dropped without a
                // warning.
                if (!cust.IsChecked && !duplicateCustomersIgnored.Contains(cust) && cust.IsDataImported(currApp))
                {
                    if (cust.OrgNo.IsEmpty())
                        LogHandler.AddEmptyOrgNoCustomerIgnoredWarning(currApp, cust, String.Empty);
                    duplicateCustomersIgnored.Add(cust);
                }
            }
            // Removal happens only here, after both loops, so Customers is never changed while it
            // is being enumerated.
            foreach (CreateCustomerWizardArg cust in duplicateCustomersIgnored)
            {
                    Customers.Remove(cust);
            }
            // Called also after a cancel, so the step's progress display always ends.
            progressContext.Finish();
        }

            /// <summary>
            /// Shortens c.Name to its first 50 characters when it is longer than maxLength. For
            /// example, a 60-character name keeps characters 0 to 49. Only the "Name" property is
            /// handled; any other name leaves c unchanged.
            /// </summary>
            private void CheckFieldLength(CreateCustomerWizardArg c, string propertyName, int maxLength, BureauServer.BusinessObjects.ApplEnum applEnum, string displayName)
            {
                if (propertyName == "Name" && c.Name.Length > maxLength)
                {
                    string trimmedText = c.Name.SubstringSafe(0, 50);
                    c.Name = trimmedText;
                }
            }

        /// <summary>
        /// Copy all needed data for current application based on CreateCustomerWizardArg within customers.
        /// </summary>
        /// <param name="progressContext">The progress context</param>
        /// <param name="applEnum">The application area</param>
        /// <param name="c">The application data for current customer</param>
        /// <param name="name">The name of the customer</param>
        /// <param name="customerId">The customer id</param>
        private void CopyData(IProgressContext progressContext, BureauServer.BusinessObjects.ApplEnum applEnum,
                                            CreateCustomerWizardArg c, String name, String customerId)
        {
            // The destination depends on the customer number and the application. It is computed
            // once, before dispatch, so each copy method writes into the same folder. An
            // application with no case below copies nothing.
            string destPath = App.CurrentSession.DataDirectoryInfo.GetApplicationDirectory(c.CustomerNo,
                                                        applEnum);
            switch (applEnum)
            {
                // Both applications use the same single-directory copy, CopyEliconData.
                case BureauServer.BusinessObjects.ApplEnum.LonSpecial:
                case BureauServer.BusinessObjects.ApplEnum.PROGRAM_EONLINE:
                    CopyEliconData(progressContext, destPath, applEnum, c, name);
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Lon600:
                    CopyLon600Data(progressContext, destPath, applEnum, c, name, customerId);
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Anlaggning:
                    CopyAnlaggningData(progressContext, destPath, applEnum, c, name);
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Bokslut:
                case BureauServer.BusinessObjects.ApplEnum.Koncern:
                    CopyBokslutOrKoncernData(progressContext, destPath, applEnum, c, name);
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Analys:
                    CopyAnalysData(progressContext, destPath, applEnum, c, name);
                    break;
                case BureauServer.BusinessObjects.ApplEnum.Skatt:
                    CopySkattData(progressContext, destPath, applEnum, c, name);
                    break;
            }
        }

        /// <summary>
        /// Copies depth-first, subdirectories before files. A subdirectory that already exists at
        /// the destination is not merged: a warning is logged and that whole subtree is skipped.
        /// Any exception stops the copy and returns false, leaving partly copied content for
        /// CopyDirectoryRecursive to remove.
        /// </summary>
        private bool CopyDirectorySub(IProgressContext progressContext, BureauServer.BusinessObjects.ApplEnum applEnum,
            String sourceDir, String destDir)
        {
            bool ok = true;

            try
            {
                foreach (var sourceChildDir in Directory.GetDirectories(sourceDir))
                {
                    var parentSourceDir = Directory.GetParent(sourceChildDir).FullName;
                    // Cuts the parent path and its separator off the full path. For example,
                    // parent "C:\Data" (7 characters) and child "C:\Data\Arkiv" (13 characters)
                    // give start 8 and length 13-7-1 = 5, so the name is "Arkiv".
                    string dirName = sourceChildDir.SubstringSafe(parentSourceDir.Length + 1,
                                                                  sourceChildDir.Length - parentSourceDir.Length - 1);
                    string destChildDir = Path.Combine(destDir, dirName);

                    if (Directory.Exists(destChildDir))
                    {
                        // The warning is not logged for directories whose name ends in
                        // "SIE-Lager". Either way, that existing subtree is not copied.
                        if (!destChildDir.EndsWith("SIE-Lager"))
                        {
                            LogHandler.AddDirectoryOrFileExitsWarning(applEnum, sourceChildDir);
                        }
                    }
                    else
                    {
                        // The new child directory is created first, then its contents are copied.
                        // A failure in any subtree breaks out of the loop, so this level's files
                        // are not copied.
                        DirectoryUtil.CreateDirectoryIfNotExists(destChildDir);
                        ok = CopyDirectorySub(progressContext, applEnum, sourceChildDir, destChildDir);
                        if (!ok)
                            break;
                    }
                }

                if (ok)
                {
                    foreach (String filePath in Directory.GetFiles(sourceDir))
                    {
                        string fileName = Path.GetFileName(filePath);
                        progressContext.UpdateStatus(string.Format("Kopierar {0}...", fileName));
                        // The copy does not overwrite. If a file of the same name exists in
                        // destDir, it throws IOException, which the catch below turns into false.
                        File.Copy(filePath, Path.Combine(destDir, fileName));
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and not rethrown. The caller only sees false.
                Trace.ExceptionWrite("CopyDirectorySub", ex);
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Wraps CopyDirectorySub and cleans up when it fails. On failure, destDir itself is passed
        /// to RemoveDirectoriesAndFiles, so everything under the destination is removed, not only
        /// the part this call wrote.
        /// </summary>
        private bool CopyDirectoryRecursive(IProgressContext progressContext, BureauServer.BusinessObjects.ApplEnum applEnum,
                                            String sourceDir, String destDir)
        {
            bool ok = CopyDirectorySub(progressContext, applEnum, sourceDir, destDir);
            if (!ok)
            {
                progressContext.UpdateStatus("Avbryter kopieringen...");
                DirectoryUtil.RemoveDirectoriesAndFiles(destDir);
            }

            return ok;
        }

        /// <summary>
        /// Copy data from source directory to application data directory for customer
        /// </summary>
        /// <param name="progressContext">The progress context</param>
        /// <param name="destPath">Complete path to to directory where copied files shall be placed</param>
        /// <param name="applEnum">The application area</param>
        /// <param name="c">The data for current customer</param>
        /// <param name="name">The name of the customer</param>
        private void CopyEliconData(IProgressContext progressContext, String destPath,
                                    BureauServer.BusinessObjects.ApplEnum applEnum,
                                    CreateCustomerWizardArg c, String name)
        {
            // Only the first entry of c.Paths is used, because the loop breaks after one pass. An
            // empty list copies nothing and logs nothing.
            foreach (String path in c.Paths)
            {
                // Dest dir must be empty.
                int files = Directory.GetFiles(destPath).Count();
                if (files != 0)
                {
                    Trace.Write(String.Format("CopyEliconData: Data directory {0} was not empty.", destPath));
                    LogHandler.AddDataAlreadyExistsWarning(applEnum, c, String.Empty);
                }
                else
                {
                    // Error handling control of the file-copy operation.
                    if (CopyDirectoryRecursive(progressContext, applEnum, path, destPath))
                    {
                        try
                        {
                            // The source is marked by renaming its PRM.DBF to "PRM.DBF.Imported"
                            // followed by a space and a yyyy-MM-dd HHmmss timestamp (24-hour
                            // clock, no colons). The files are already copied at this point, so a
                            // failed rename is logged as a copy error but not rolled back.
                            if(RenameImportedData)
                                File.Move(Path.Combine(path, "PRM.DBF"),
                                        Path.Combine(path,
                                                        String.Format("PRM.DBF.Imported {0}",
                                                                    DateTime.Now.ToString("yyyy-MM-dd HHmmss"))));
                        }
                        catch (Exception ex)
                        {
                            Trace.ExceptionWrite("CopyEliconData" , ex);
                            LogHandler.AddCopyCustomerDataError(applEnum, c, String.Empty);
                        }
                    }
                    else
                    {
                        LogHandler.AddCopyCustomerDataError(applEnum, c, String.Empty);
                    }
                }

                break; // Only one dir for Elekt. lön.
            }
        }

        /// <summary>
        /// Copy data from source directory to application data directory for customer
        /// </summary>
        /// <param name="progressContext">The progress context</param>
        /// <param name="destPath">Complete path to to directory where copied files shall be placed</param>
        /// <param name="applEnum">The application area</param>
        /// <param name="c">The data for current customer</param>
        /// <param name="name">The name of the customer</param>
        private void CopyLon600Data(IProgressContext progressContext, String destPath,
                                    BureauServer.BusinessObjects.ApplEnum applEnum,
                                    CreateCustomerWizardArg c, String name, String customerId)
        {
            // The first dir is a database. This shall be restored via DLL/backup file using SA.
            // The second dir is the Info dir. Dest dir must be empty.
            if (!DirectoryUtil.IsEmpty(destPath))
            {
                Trace.Write("CopyLon600Data: Destination directory is not empty. No copying will occur.");
                LogHandler.AddDataAlreadyExistsWarning(applEnum, c, String.Empty);
            }
            else
            {
                try
                {
                    progressContext.UpdateStatus("Kopierar Lön-databasen...");
                    // The backup runs on the source server over an SA connection. The database
                    // name and the target path are sent as parameters rather than built into the
                    // SQL text.
                    SqlConnection sqlConnection = ServerBLL.GetSAConnection(Lon600SQLServer);
                    // Paths[0] holds the source database name, not a directory. Paths[1] is read
                    // later as the Info directory, so this application expects at least two
                    // entries.
                    string sourceDbName = c.Paths[0];

                    // The backup is named after the database. For example, database "Lon1" becomes
                    // "Lon1.dat" in Lon600DefaultBaseDataDir, a path the source server writes to.
                    string backupFilename = String.Format("{0}.dat", sourceDbName);
                    string path = Path.Combine(Lon600DefaultBaseDataDir, backupFilename);
                    // Removes any leftover file of the same name first.
                    DirectoryUtil.RemoveFile(path);

                    // WITH INIT overwrites any backup sets already in the file. COPY_ONLY keeps
                    // this backup out of the source database's normal backup sequence, so its
                    // regular backups are unaffected.
                    String sqlBackup = "BACKUP DATABASE @databaseName TO DISK=@backupPath WITH INIT, COPY_ONLY ";
                    SqlCommand cmd = new SqlCommand(sqlBackup, sqlConnection);
                    cmd.Parameters.AddWithValue("@databaseName", sourceDbName);
                    cmd.Parameters.AddWithValue("@backupPath", path);
                    cmd.ExecuteNonQuery();

                    // NOTE: The ServerDatabaseServer is used instead of Lon600SQLServer.
                    IsValidFileCached(path);

                    // Copy backup file to location reachable by SQL server.
                    // The GetStartedWizardRestoreLon600Database method will use the new db name DLL side.
                    string backupPath = Path.Combine(App.CurrentSession.DataDirectoryInfo.BureauDataDirectory, backupFilename);
                    // Overwrites any earlier copy of the same name in the bureau data directory.
                    File.Copy(path, backupPath, true);

                    // The restore runs on AppInfo.ServerDatabaseServer, not on Lon600SQLServer.
                    // The new database name is built from the saved customer's id and the current
                    // session's database name.
                    if (GetStartedWizardRestoreLon600Database(AppInfo.ServerDatabaseServer, sourceDbName, ConvertDatabase.CreateNewSalaryDatabaseName(new Guid(customerId), App.CurrentSession.DatabaseName), backupPath))
                    {
                        // The last dir in path contains the Info dir
                        if (!CopyDirectoryRecursive(progressContext, applEnum, c.Paths[1], destPath))
                        {
                            Trace.Write("CopyLon600Data: Copy of Info directory failed.");
                            LogHandler.AddCopyCustomerDataError(applEnum, c, String.Empty);
                        }
                    }
                    else
                    {
                        Trace.Write("CopyLon600Data: Restore database failed.");
                        LogHandler.AddCopyCustomerDataError(applEnum, c, "Återställning av databasen misslyckades.");
                    }
                    // Both backup files are deleted after the restore attempt, whether it
                    // succeeded or not.
                    DirectoryUtil.RemoveFile(path);
                    DirectoryUtil.RemoveFile(backupPath);
                }
                catch (Exception ex)
                {
                    // Catches any failure in the sequence above, such as connecting, the backup,
                    // the file copy or parsing the id. It is logged with the exception's message.
                    Trace.ExceptionWrite("CopyLon600Data", ex);
                    LogHandler.AddCopyCustomerDataError(applEnum, c, ex.Message);
                }
            }
        }

        /// <summary>
        /// Copy data from source directory to application data directory for customer
        /// </summary>
        /// <param name="progressContext">The progress context</param>
        /// <param name="destPath">Complete path to to directory where copied files shall be placed</param>
        /// <param name="applEnum">The application area</param>
        /// <param name="c">The data for current customer</param>
        /// <param name="name">The name of the customer</param>
        private void CopyAnlaggningData(IProgressContext progressContext, String destPath,
                                    BureauServer.BusinessObjects.ApplEnum applEnum,
                                    CreateCustomerWizardArg c, String name)
        {
            // First check if the files already exist
            foreach (String path in c.Paths)
            {
                string fileName = Path.GetFileName(path);
                string destPathFile = Path.Combine(destPath, fileName);
                if (File.Exists(destPathFile))
                {
                    Trace.Write(String.Format("CopyAnlaggningData: {0} already exists in destination directory. No copying will occur.", destPathFile));
                    LogHandler.AddDirectoryOrFileExitsWarning(applEnum, destPathFile);
                    // Returns after the first collision found. Other colliding files are not
                    // reported.
                    return;
                }
            }

            bool ok = true;
            List<string> pathsCopied = new List<string>();
            foreach (String path in c.Paths)
            {
                string fileName = Path.GetFileName(path);
                string destPathFile = Path.Combine(destPath, fileName);
                try
                {
                    progressContext.UpdateStatus(string.Format("Kopierar {0}...", fileName));
                    // The copy does not overwrite. Only files that were actually copied go into
                    // pathsCopied, so the rollback below deletes just what this call wrote.
                    File.Copy(path, destPathFile);
                    pathsCopied.Add(destPathFile);
                }
                catch (Exception ex)
                {
                    progressContext.UpdateStatus("Avbryter kopieringen...");
                    Trace.ExceptionWrite("CopyAnlaggningData",ex);
                    LogHandler.AddCopyCustomerDataError(applEnum, c, ex.Message);
                    ok = false;
                    // The copy stops at the first failing file. The files copied before it are
                    // deleted in the else branch below.
                    break;
                }
            }

            if (ok)
            {
                // Rename imported data if the copy procedure was ok.
                foreach (String path in c.Paths)
                {
                    try
                    {
                        // Only sources with the .Anl extension are renamed. For example "X.Anl"
                        // becomes "X.Anl.Imported " followed by the timestamp. Other files in
                        // Paths are copied but left as they are.
                        if (Path.GetExtension(path).StrEq(".Anl") && RenameImportedData)
                        {
                            #region exceptData
                            File.Move(path, path + String.Format(".Imported {0}",
                                                                    DateTime.Now.ToString("yyyy-MM-dd HHmmss")));
                            #endregion exceptData
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.ExceptionWrite("CopyAnlaggningData", ex);
                        LogHandler.AddCopyCustomerDataError(applEnum, c, ex.Message);
                        // Stops at the first failed rename. Later sources keep their names, and
                        // the copied files stay in place.
                        return;
                    }
                }
            }
            else
            {
                // Cleanup all copied files
                foreach (string path in pathsCopied)
                    if (File.Exists(path))
                        File.Delete(path);
            }
        }

        /// <summary>
        /// Copy data from source directory to application data directory for customer
        /// </summary>
        /// <param name="progressContext">The progress context</param>
        /// <param name="destPath">Complete path to to directory where copied files shall be placed</param>
        /// <param name="applEnum">The application area</param>
        /// <param name="c">The data for current customer</param>
        /// <param name="name">The name of the customer</param>
        private void CopyBokslutOrKoncernData(IProgressContext progressContext, String destPath,
                                    BureauServer.BusinessObjects.ApplEnum applEnum,
                                    CreateCustomerWizardArg c, String name)
        {
            // Each entry in c.Paths is a directory, and all of them are copied into the same
            // destPath. Because of that, a second directory whose subfolders already exist in
            // destPath gets warnings instead of a merge.
            bool ok = true;
            List<string> pathsCopied = new List<string>();
            foreach (String path in c.Paths)
            {
                // On failure, CopyDirectoryRecursive has already cleaned destPath. The loop stops,
                // so later directories are not copied.
                if (!CopyDirectoryRecursive(progressContext, applEnum, path, destPath))
                {
                    LogHandler.AddCopyCustomerDataError(applEnum, c, "Fel vid kopiering av filer.");
                    ok = false;
                    break;
                }
                else
                {
                    // BOLAG.BIN is deleted from the destination after every directory is copied,
                    // so a copy of it from any source never stays. For example, destPath
                    // "D:\Kund\Bokslut" gives "D:\Kund\Bokslut\BOLAG.BIN". File.Delete does not
                    // throw when the file is missing.
                    File.Delete(destPath + "\\BOLAG.BIN");
                    pathsCopied.Add(destPath);
                }
            }

            if (ok)
            {
                // Rename imported data if the copy procedure was ok.
                foreach (String path in c.Paths)
                {
                    try
                    {
                        if (RenameImportedData)
                        {
                            // Each whole source directory is renamed. For example "...\Bolag1"
                            // becomes "...\Bolag1.Imported " followed by the timestamp.
                            Directory.Move(path, path + String.Format(".Imported {0}",
                                                                    DateTime.Now.ToString("yyyy-MM-dd HHmmss")));
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.ExceptionWrite("CopyBokslutOrKoncernData", ex);
                        LogHandler.AddCopyCustomerDataError(applEnum, c, ex.Message);
                        return;
                    }
                }
            }
            else
            {
                // Cleanup all copied files
                foreach (String path in pathsCopied)
                {
                    // Every entry in pathsCopied is destPath itself. So when a later directory
                    // fails, this removes what the earlier directories merged into the
                    // destination.
                    if (Directory.Exists(path))
                    {
                        DirectoryUtil.RemoveDirectoriesAndFiles(path);
                    }
                }
            }
        }

        /// <summary>
        /// Copy data from source directory to application data directory for customer
        /// </summary>
        /// <param name="progressContext">The progress context</param>
        /// <param name="destPath">Complete path to to directory where copied files shall be placed</param>
        /// <param name="applEnum">The application area</param>
        /// <param name="c">The data for current customer</param>
        /// <param name="name">The name of the customer</param>
        private void CopyAnalysData(IProgressContext progressContext, String destPath,
                                    BureauServer.BusinessObjects.ApplEnum applEnum,
                                    CreateCustomerWizardArg c, String name)
        {
            // There shall be only one path for ANALYS.
            if (c.Paths.Count() > 1)
            {
                Trace.Write(String.Format("Multiple directories found for customer {0} - {1}.", c.CustomerNo, name));
                LogHandler.AddCopyCustomerDataError(applEnum, c, "Multipla mappar hittad för kunden.");
            }
            else
            {
                // Dest dir must be empty.
                foreach (String path in c.Paths)
                {
                    // Only top-level files count, as in CopyEliconData. A destination holding only
                    // subdirectories is treated as empty.
                    int files = Directory.GetFiles(destPath).Count();
                    if (files != 0)
                    {
                        Trace.Write(String.Format("CopyAnalysData: Data directory {0} was not empty.", destPath));
                        LogHandler.AddDataAlreadyExistsWarning(applEnum, c, String.Empty);
                    }
                    else
                    {
                        if (CopyDirectoryRecursive(progressContext, applEnum, path, destPath))
                        {
                            try
                            {
                                if (RenameImportedData)
                                {
                                    #region exceptData
                                    // The whole source directory is renamed with the ".Imported"
                                    // timestamp suffix once the copy has succeeded. A failed
                                    // rename is logged but the copied data stays.
                                    Directory.Move(path, path + String.Format(".Imported {0}",
                                                                                DateTime.Now.ToString("yyyy-MM-dd HHmmss")));
                                    #endregion exceptData
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.ExceptionWrite("CopyAnalysData", ex);
                                LogHandler.AddCopyCustomerDataError(applEnum, c, ex.Message);
                            }
                        }
                        else
                        {
                            // CopyDirectoryRecursive has already removed the partial copy, so only
                            // the error is logged.
                            LogHandler.AddCopyCustomerDataError(applEnum, c, String.Empty);
                        }
                    }
                    break;  // Only one dir for Analys.
                }            
            }
        }

        /// <summary>
        /// Returns true only when c has a spouse number, Customers holds a row whose org no matches
        /// it, and that row's Paths contain path. List.Find returns the first matching row, or null
        /// when none matches. CopySkattData uses this to skip a destination file that is already
        /// there because it is shared with the spouse.
        /// </summary>
        private bool IsSpouseFile(string path, CreateCustomerWizardArg c)
        {
            bool isSpouseFile = false;
            if (!c.SpousePNo.IsEmpty())
            {
                CreateCustomerWizardArg spouse = Customers.Find(s => DataTypes.OrgNo.Equals(c.SpousePNo, s.OrgNo));
                if (spouse != null && spouse.Paths.Contains(path))
                    isSpouseFile = true;
            }

            return isSpouseFile;
        }

        /// <summary>
        /// Copy data from source directory to application data directory for customer
        /// </summary>
        /// <param name="progressContext">The progress context</param>
        /// <param name="destPath">Complete path to to directory where copied files shall be placed</param>
        /// <param name="applEnum">The application area</param>
        /// <param name="c">The data for current customer</param>
        /// <param name="name">The name of the customer</param>
        private void CopySkattData(IProgressContext progressContext, String destPath,
                                   BureauServer.BusinessObjects.ApplEnum applEnum,
                                   CreateCustomerWizardArg c, String name)
        {
            bool ok = true;

            if (!c.SpousePNo.IsEmpty())
            {
                // The spouse is found by comparing c's spouse number with each row's org no, and
                // the first match is taken.
                CreateCustomerWizardArg spouse = Customers.Find(s => DataTypes.OrgNo.Equals(c.SpousePNo, s.OrgNo));
                // Only when the spouse is also selected for import, comes later in the list, and the
                // storage person code is 1 are this customer's files handed over to the spouse, and this customer's own
                // list is cleared. If the spouse is not selected, the files stay here so that they
                // are not lost.
                if (spouse != null && spouse.IsChecked &&
                    Customers.IndexOf(spouse) > Customers.IndexOf(c) &&
                    BureauServer.BusinessObjects.Customer.GetStoragePerson(c.OrgNo, c.SpousePNo) == 1)
                {
                    // Copy files from spouse customer to the primary customer as the files are stored together.
                    foreach (string path in c.Paths)
                    {
                        // Duplicates are skipped so the spouse's list names each shared file once.
                        // Because the spouse comes later in Customers, DoStep copies these files
                        // when it reaches the spouse. This customer's loops below then have
                        // nothing to do.
                        if (!spouse.Paths.Contains(path))
                            spouse.Paths.Add(path);
                    }

                    // Clear path list for the second customer.
                    c.Paths.Clear();
                }
            }

            // Each entry in c.Paths is a file. Source files that no longer exist are skipped
            // without a log entry.
            List<string> pathsCopied = new List<string>();
            foreach (String path in c.Paths)
            {
                string fileName = Path.GetFileName(path);
                string destPathFile = Path.Combine(destPath, fileName);
                try
                {
                    if (File.Exists(path))
                    {
                        // Copy the file, or skipp copy if it's permanent until its copied once.
                        // For instance NE10.PDF is not dependent on customer type and only need to be copied once.
                        progressContext.UpdateStatus(string.Format("Kopierar {0}...", fileName));

                        // First Check if file exist already.
                        if (File.Exists(destPathFile))
                        {
                            // A destination file that belongs to the spouse's paths is taken as
                            // the shared copy and is not copied again.
                            if (IsSpouseFile(path, c))
                                continue;

                            // On a name collision, the file gets a new name built from its last
                            // write time. For example, "NE10.PDF" becomes "NE10 yyyy-MM-dd
                            // HHmmss.PDF" in destPath. If that name is also taken, a warning is
                            // logged and the file is skipped.
                            destPathFile = String.Format("{0} {1}{2}", Path.Combine(destPath, Path.GetFileNameWithoutExtension(path)),
                                File.GetLastWriteTime(path).ToString("yyyy-MM-dd HHmmss"), Path.GetExtension(path));
                            if (File.Exists(destPathFile))
                            {
                                LogHandler.AddDirectoryOrFileExitsWarning(applEnum, destPathFile);
                                continue;
                            }
                        }

                        // The copy does not overwrite. Only files that were actually copied go
                        // into pathsCopied for the rollback below.
                        File.Copy(path, destPathFile);
                        pathsCopied.Add(destPathFile);
                    }
                }
                catch(Exception ex)
                {
                    progressContext.UpdateStatus("Avbryter kopieringen...");
                    Trace.ExceptionWrite("CopySkattData", ex);
                    LogHandler.AddCopyCustomerDataError(applEnum, c, ex.Message);
                    ok = false;
                    // The first failure stops the loop. The files already copied are deleted in
                    // the else branch.
                    break;
                }
            }

            // Every source still present is renamed, whether it was copied above or skipped
            // because its destination already existed.
            if (ok)
            {
                // Rename imported data if the copy procedure was ok.
                foreach (String path in c.Paths)
                {
                    try
                    {
                        if (File.Exists(path) && RenameImportedData)
                        {
                            File.Move(path, path + String.Format(".Imported {0}",
                                                                    DateTime.Now.ToString("yyyy-MM-dd HHmmss")));
                        }
                    }
                    catch (Exception ex)
                    {
                        progressContext.UpdateStatus("Avbryter kopieringen...");
                        Trace.ExceptionWrite("CopySkattData", ex);
                        LogHandler.AddCopyCustomerDataError(applEnum, c, ex.Message);
                        // Stops at the first failed rename. Later sources keep their names, and
                        // the copied files stay.
                        return;
                    }
                }
            }
            else
            {
                // Cleanup all copied files
                foreach (string path in pathsCopied)
                    if (File.Exists(path))
                        File.Delete(path);
            }
        }

        /// <summary>
        /// Calls to this method, including their argument expressions, are left out of builds that
        /// do not define the DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DebugSleep(int milliSeconds)
        {
            Thread.Sleep(milliSeconds);
        }

        public void ImportAdminXMLData(XDocument xmlData)
        {
            // Customers and ByraCompany are reset before validation. So a document that fails the
            // check leaves an empty list and an empty company, not the previous data.
            Customers = new List<CreateCustomerWizardArg>();
            ByraCompany = new CompanyData();
            try
            {

                // CheckXmlDocument inspects the XmlDocument property, while the parsing below
                // reads the xmlData argument.
                if (CheckXmlDocument())
                {

                    var miscData = xmlData.Root.Element("MiscData");
                    // The company record is the first MiscData Record whose Name attribute is
                    // "CompanyData". Its Name and CompanyNo values are read from RecordCol
                    // children, and a missing one becomes an empty string.
                    XElement companyRecord = miscData.Elements("Record").Where(p => p.Attribute("Name").Value.Equals("CompanyData")).First();
                    ByraCompany.Name = getValueFromElementByName(companyRecord, "RecordCol", "Name");
                    ByraCompany.CompanyNo = getValueFromElementByName(companyRecord, "RecordCol", "CompanyNo");

                    // Collects the Record elements of every Table whose Name attribute is
                    // "Customer". One record becomes one customer row.
                    var customerTable = xmlData.Root.Element("Tables")
                                               .Elements("Table").Where(p => p.Attribute("Name").Value.Equals("Customer"))
                                               .Elements("Record");
                    foreach (XElement recordCol in customerTable)
                    {
                        XmlAdminDataCustomer customer = new XmlAdminDataCustomer();
                        SetValuesToXmlDataCustomer(customer, recordCol);
                        CreateCustomerWizardArg closingDown;
                        // A null result means the record had no name and is skipped. Records whose
                        // name contains "Övningsbolaget" are also left out.
                        closingDown = CreateCustomerArgFromXmlCustomer(customer);
                        if (closingDown != null)
                        {
                            if (!closingDown.Name.Contains("Övningsbolaget"))
                            {
                                // Marks the row as imported for Unknown, the application value
                                // DoStep uses for steps without a data copy.
                                closingDown.SetIsDataImported(BureauServer.BusinessObjects.ApplEnum.Unknown, true);
                                Customers.Add(closingDown);
                            }
                            
                        }
                        
                    }

                    // Customers are sorted by org no, then by customer number, once all records
                    // are read.
                    Customers.Sort(CreateCustomerWizardArg.CompareOrgNoThenCustomerNo);
                }
            }
            catch (Exception e)
            {

                // Any exception is traced and swallowed. Customers then keeps whatever was added
                // before the failure, unsorted.
                Trace.ExceptionWrite("ImportAdminXMLData", e);
            }
        }

        /// <summary>
        /// When no digits-only customer number uses the prefix, it returns Int32.MinValue rather
        /// than null. GetNextCustomerNo passes this value by ref to
        /// CustomerDataManager.GetNextCustomerNo.
        /// </summary>
        private long? GetMaxUsedCustomerNoFromPrefix(String startCustomerNoPrefix)
        {
            long? maxUsedCustomerNo = GetMaxUsedCustomerNo(startCustomerNoPrefix);
            // If no customer no with the given prefix is found it shall be Int32.MinValue.
            if(!maxUsedCustomerNo.HasValue)
                maxUsedCustomerNo = Int32.MinValue;

            return maxUsedCustomerNo;
        }

        /// <summary>
        /// Only numbers in Customers are scanned, so server customers count only if
        /// GetDataFromDataBase loaded them. The prefix match ignores case and uses the current
        /// culture. For example, prefix "K" and numbers "K12", "k7", "KA3" and "15" give suffixes
        /// "12", "7" and "A3". Only the digits-only ones count, so the result is 12. An empty
        /// prefix matches every number.
        /// </summary>
        private long? GetMaxUsedCustomerNo(String customerNoPrefix)
        {
            long? maxUsedCustomerNo = null;
            List<String> customersWithPrefix = new List<String>();

            /* Get all existing customers with prefix... */
            foreach (CreateCustomerWizardArg arg in Customers)
            {
                // The suffix is capped at 20 characters. A 20-digit suffix is larger than long, so
                // long.Parse below throws OverflowException.
                if (!arg.CustomerNo.IsEmpty() && arg.CustomerNo.StartsWith(customerNoPrefix, true, Thread.CurrentThread.CurrentCulture))
                    customersWithPrefix.Add(arg.CustomerNo.SubstringSafe(customerNoPrefix.Length, 20));
            }

            /* ...and their highest used customer no that consists of digit only. */
            if (customersWithPrefix != null && customersWithPrefix.Count() > 0)
            {
                char[] digits = "0123456789".ToCharArray();
                // Trimming all digits leaves an empty string only when every character is a digit.
                // The Length > 0 test excludes a number that equals the prefix exactly, such as
                // "K".
                IEnumerable<long> e = from s in customersWithPrefix
                                      where s.Length > 0 && s.Trim(digits).Length == 0
                                      select long.Parse(s);

                if (e != null && e.Count() > 0)
                    maxUsedCustomerNo = (from i in e
                                   select i).Max();
            }

            return maxUsedCustomerNo;
        }

        /// <summary>
        /// Splits the bureau's start number into a prefix and an increment. It then finds the
        /// highest digits-only number already used with that prefix and lets CustomerDataManager
        /// compute the next number from these parts.
        /// </summary>
        public String GetNextCustomerNo()
        {
            String startNo = App.CurrentSession.Bureau.StartCustomerNo;
            String startCustomerNoPrefix;
            Int64 customerNoIncr;
            CustomerDataManager.GetStartCustomerNoParts(startNo, out startCustomerNoPrefix, out customerNoIncr);
            long? maxUsedCustomerNo = GetMaxUsedCustomerNoFromPrefix(startCustomerNoPrefix);

            return CustomerDataManager.GetNextCustomerNo(startNo, startCustomerNoPrefix, customerNoIncr, ref maxUsedCustomerNo);
        }

        /// <summary>
        /// Returns the value of the first subelementName child whose Name attribute equals
        /// attributeName. Any exception becomes an empty string, including no match (First throws)
        /// or a child without a Name attribute.
        /// </summary>
        private string getValueFromElementByName(XElement element, string subelementName, string attributeName)
        {
            try
            {
                return element.Elements(subelementName).Where(p => p.Attribute("Name").Value.Equals(attributeName)).First().Value;
                     
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Fills each public property of XmlAdminDataCustomer from the RecordCol whose Name
        /// attribute equals the property name. Every exception is swallowed per property. A missing
        /// column leaves the property at its default, null for strings.
        /// </summary>
        private XmlAdminDataCustomer SetValuesToXmlDataCustomer(XmlAdminDataCustomer customer, XElement element)
        {
            var attributes = Attribute.GetCustomAttributes(typeof(XmlAdminDataCustomer));
            PropertyInfo[] properties = typeof(XmlAdminDataCustomer).GetProperties();
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo propertyInfo = properties[i];
                try
                {
                    var sequence = element.Elements("RecordCol").Where(p => p.Attribute("Name").Value.Equals(propertyInfo.Name));
                    var el = sequence.First();
                    object prop = string.Empty;
                    // An empty value assigns string.Empty. That works for String properties; for
                    // DateTime, Decimal and int it throws and is swallowed, leaving the default.
                    if (el != null && !el.Value.Equals(String.Empty))
                    {
                        string text = sequence.First().Value.Trim();
                        CultureInfo info = new CultureInfo("sv-SE");
                        // Uses Swedish culture but with '.' as the decimal separator, so "1234.50"
                        // converts to the decimal 1234.50.
                        info.NumberFormat.NumberDecimalSeparator = ".";
                        prop = Convert.ChangeType(text, propertyInfo.PropertyType, info);
                    }
                    propertyInfo.SetValue(customer, prop, null);
                }
                catch (Exception)
                {
                }
            }
            return customer;
        }

        /// <summary>
        /// The property names must equal the RecordCol Name attributes exactly, because
        /// SetValuesToXmlDataCustomer matches them by reflection with a case-sensitive comparison.
        /// Only some properties are read by CreateCustomerArgFromXmlCustomer.
        /// </summary>
        private class XmlAdminDataCustomer
        {
            public String CustomerNo { get; set; }
            public String Name { get; set; }
            public String ShortName { get; set; }
            public String Address1 { get; set; }
            public String Address2 { get; set; }
            public String Address3 { get; set; }
            public String PostCode { get; set; }
            public String PostOffice { get; set; }
            public String CountryCode { get; set; }
            public String CountryName { get; set; }
            public String Telephone1 { get; set; }
            public String Telephone2 { get; set; }
            public String TeleFax { get; set; }
            public String DelName { get; set; }
            public String DelAddress1 { get; set; }
            public String DelAddress2 { get; set; }
            public String DelAddress3 { get; set; }
            public String DelPostCode { get; set; }
            public String DelPostOffice { get; set; }
            public String DelCountryCode { get; set; }
            public String DelCountryName { get; set; }
            public String DelTelephone1 { get; set; }
            public String DelTelephone2 { get; set; }
            public String DelTeleFax { get; set; }
            public String DelEANLocationNo { get; set; }
            public String Email { get; set; }
            public String Reference { get; set; }
            public String VATRegNo { get; set; }
            public String CompanyNo { get; set; }
            public String CustomerTypeCode { get; set; }
            public String CustomerTypeName { get; set; }
            public String DistrictNo { get; set; }
            public String SellerNo { get; set; }
            public String PaymentTermsCode { get; set; }
            public String DelTermsCode { get; set; }
            public String DelMethodCode { get; set; }
            public String CurrencyCode { get; set; }
            public String LanguageCode { get; set; }
            public String SortName { get; set; }
            public String BankAccount { get; set; }
            public String PostAccount { get; set; }
            public String Reminder { get; set; }
            public String ReminderCharge { get; set; }
            public String InterestInvoice { get; set; }
            public String HandlingCharge { get; set; }
            public String Rest { get; set; }
            public String Export { get; set; }
            public DateTime InvoiceDate { get; set; }
            public Decimal GLAccount { get; set; }
            public Decimal AckTurnover { get; set; }
            public Decimal AckPrivTurnover { get; set; }
            public Decimal ContributionMargin { get; set; }
            public int AvrPaymentTime { get; set; }
            public int PaymentTimeQuantity { get; set; }
            public int PrivAvrPaymentTime { get; set; }
            public int PrivPaymentTimeQuantity { get; set; }
            public int CreditLimit { get; set; }
            public String CollectionInvoice { get; set; }
            public String EANLocationNo { get; set; }
            public String RespForCustomer { get; set; }
            public String SpeditorNo { get; set; }
            public String ConstructionCustomer { get; set; }
            public String Freight { get; set; }
            public String DiscountAgreementNo { get; set; }
            public String PriceListNo { get; set; }
            public String InvoiceDiscount { get; set; }
            public String LineDiscount { get; set; }
            public String Document { get; set; }
            public String Text1 { get; set; }
            public String Text2 { get; set; }
        }

        private CreateCustomerWizardArg CreateCustomerArgFromXmlCustomer(XmlAdminDataCustomer xmlCustomer)
        {
            // The new row is given the Customers list. The duplicate check below also compares
            // against rows already added.
            CreateCustomerWizardArg arg = new CreateCustomerWizardArg(Customers);

            arg.Address = ReturnStringEmptyIfNull(xmlCustomer.Address1);
            arg.Address2 = ReturnStringEmptyIfNull(xmlCustomer.Address2);
            arg.Bankgiro = ReturnStringEmptyIfNull(xmlCustomer.BankAccount);
            arg.BoardCity = string.Empty;
            arg.CivilStatus = string.Empty;
            arg.CustomerNo = ReturnStringEmptyIfNull(xmlCustomer.CustomerNo);
            // string.Format turns null into an empty string, so when both texts are missing the
            // comment is a single space.
            arg.Comment = string.Format("{0} {1}",xmlCustomer.Text1, xmlCustomer.Text2);
            arg.Contact = ReturnStringEmptyIfNull(xmlCustomer.Reference);
            arg.CountryCode = ReturnStringEmptyIfNull(xmlCustomer.CountryCode);
            arg.CustomerStatus = string.Empty;
            arg.EAN = ReturnStringEmptyIfNull(xmlCustomer.EANLocationNo);
            arg.Email = ReturnStringEmptyIfNull(xmlCustomer.Email);
            arg.Fax = ReturnStringEmptyIfNull(xmlCustomer.TeleFax);
            arg.FiscalYear = string.Empty;
            arg.LineOfTrade = string.Empty;
            arg.Mobile = string.Empty;
            arg.Name = ReturnStringEmptyIfNull(xmlCustomer.Name);
            arg.OrgNo = ReturnStringEmptyIfNull(xmlCustomer.CompanyNo);
           
            // The type is "P" when OrgNo is a valid personal number and "A" otherwise. "P" rows
            // become ECONOMIC_PRIVATE with civil status "O".
            arg.CustomerType = !arg.OrgNo.IsEmpty() && DataTypes.OrgNo.IsValidPersonalNo(arg.OrgNo) ?
                                    "P" : "A";
            arg.Type = eCreateCustomerType.ECONOMIC;
            if (arg.CustomerType.StrEq("P"))
            {
                arg.Type = eCreateCustomerType.ECONOMIC_PRIVATE;
                arg.CivilStatus = "O"; // O = Övrigt
            }
            arg.Phone = ReturnStringEmptyIfNull(xmlCustomer.Telephone1);
            arg.Phone2 = ReturnStringEmptyIfNull(xmlCustomer.Telephone2);
            arg.Plusgiro = ReturnStringEmptyIfNull(xmlCustomer.PostAccount);
            // Post code and post office are joined with a space. When both are missing the result
            // is " ".
            arg.Postaladdress = ReturnStringEmptyIfNull(xmlCustomer.PostCode) + " " + ReturnStringEmptyIfNull(xmlCustomer.PostOffice);
            arg.Responsible = App.CurrentSession.ProgramUser.Signature;
            arg.SpousePNo = string.Empty;
            arg.VAT = ReturnStringEmptyIfNull(xmlCustomer.VATRegNo);
            arg.Web = string.Empty;
            // we use visitAdress to store Adress3 in xml string
            arg.VisitingAddress = ReturnStringEmptyIfNull(xmlCustomer.Address3);
            arg.IsChecked = true;
            // A record with neither an org no nor a name yields null, and the caller skips it.
            if (arg.OrgNo.Equals(string.Empty) && arg.Name.Equals(string.Empty))
            {
                return null;
            }
            
            if (arg.Name.Equals(string.Empty))
            {
                // An empty name is a problem in the rest of the program, so such customers are not imported.
                return null;
            }
            // A name is always present here, so this branch unchecks rows with an empty org no.
            // Such rows are never created by DoStep.
            if (arg.OrgNo.Equals(string.Empty) || arg.Name.Equals(string.Empty))
            {
                arg.IsChecked = false;

            }
            else
            {
                // Uses plain string equality. The first record with a given org no stays checked
                // and later ones are unchecked. For example, with two records sharing one org no,
                // only the first is imported and DoStep treats the second as a duplicate.
                foreach (CreateCustomerWizardArg item in Customers)
                {
                    if (item.OrgNo.Equals(arg.OrgNo))
                    {
                        arg.IsChecked = false;
                        break;
                    }
                }
                
            }
            
            return arg;
        }

        /// <summary>
        /// Rows loaded from the database start unchecked but carry their CustomerId. DoStep uses
        /// that non-empty id to pick them as the merge source for update rows. The name comes from
        /// NameForXML.
        /// </summary>
        private CreateCustomerWizardArg CreateCustomerArgFromDataBaseCustomer(Customer dataBaseCustomer)
        {
            CreateCustomerWizardArg arg = new CreateCustomerWizardArg(Customers);
            arg.Name = dataBaseCustomer.NameForXML;
            arg.OrgNo = dataBaseCustomer.OrgNo;
            arg.CustomerNo = dataBaseCustomer.CustomerNo;
            arg.Responsible = App.CurrentSession.ProgramUser.Signature;
            arg.SpousePNo = dataBaseCustomer.SpousePNo;
            arg.IsChecked = false;
            arg.CustomerId = dataBaseCustomer.CustomerId;
            return arg;
        }

        /// <summary>
        /// Appends every customer the server returns for a default selection. The list is not
        /// cleared first, so calling this twice adds the customers twice.
        /// </summary>
        public void GetDataFromDataBase()
        {
            CustomerListSelection customerListselection = new CustomerListSelection();
            List<Customer> customerList = (List<Customer>) App.BureauServerAPI.Customers.GetBOList(customerListselection,
                                                                                     null, null);
            foreach (Customer item in customerList)
            {
                CreateCustomerWizardArg closingDown = CreateCustomerArgFromDataBaseCustomer(item);
                Customers.Add(closingDown);
            }
        }

        /// <summary>
        /// Turns null into an empty string so later Equals and IsEmpty calls on the mapped fields
        /// do not hit null.
        /// </summary>
        private string ReturnStringEmptyIfNull(string input)
        {
            if (input == null)
            {
                return string.Empty;
            }
            return input;
        }

        /// <summary>
        /// Pairs an application with a list of per-customer entries. Both members are private, so
        /// only this class reads them.
        /// </summary>
        public class AppData
        {
            private BureauServer.BusinessObjects.ApplEnum Appl { get; set; }
            private List<CustomerData> CustomerDataList { get; set; }

            public AppData()
            {
                CustomerDataList = new List<Bureau.GetStartedWizard.GetStartedData.AppData.CustomerData>();
            }

            public class CustomerData
            {
                public CustomerData()
                {
                }
            }
        }

        /// <summary>
        /// Holds the bureau company's name and number, read from the XML's CompanyData record.
        /// </summary>
        public class CompanyData
        {
            public String Name { get; set; }
            public String CompanyNo { get; set; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Returns true only when XmlDocument has a MiscData element with a CompanyData record, and
        /// a Tables element whose Customer tables hold at least one Record. A null document, a
        /// missing CompanyData record (First throws) or a Record without a Name attribute is traced
        /// and gives false. A missing MiscData or Tables element gives false without an exception.
        /// </summary>
        internal bool CheckXmlDocument()
        {
            bool ok = false;
            try
            {
                var miscData = XmlDocument.Root.Element("MiscData");
                if (miscData != null)
                    {
                    if(miscData.Elements("Record").Where(p => p.Attribute("Name").Value.Equals("CompanyData")).First() != null)
                    {
                        var tables = XmlDocument.Root.Element("Tables");
                        if (tables != null)
                        {
                            var customerTable = tables.Elements("Table").Where(p => p.Attribute("Name").Value.Equals("Customer"));
                            ok = (customerTable != null && customerTable.Elements("Record").Count() > 0); 
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.ExceptionWrite("CheckXmlDocument", e);
            }

            return ok;
        }

        public void SaveLogOnDisk()
        {
            // The file name joins the machine name, a timestamp with dots between hours and
            // minutes (colons are not allowed in Windows file names), the log's result code and
            // the user's signature, ending in ".WLog". For example "PC1 yyyy-MM-dd 15.42 code
            // ABC.WLog".
            String name = Environment.MachineName + " " + DateTime.Now.ToString("yyyy-MM-dd HH.mm")
                + " " + LogHandler.GetResultCodeForLog()
                + " " + App.BureauServerAPI.SessionData.ProgramUser.Signature + ".WLog";
            // The log folder WizardLogFiles sits under the bureau data directory and is created
            // when missing.
            string path = App.CurrentSession.DataDirectoryInfo.BureauDataDirectory + "\\" + "WizardLogFiles" + "\\";
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (IOException ioe)
                {
                    // Only an IOException is handled here: it is traced and nothing is written.
                    // Other exceptions from creating the folder leave the method.
                    Trace.Write("GetstartedData(SaveLogOnDisk): " + ioe.Message);
                    return;
                }
            }

            // The StreamWriter replaces any existing file. A second save in the same minute, with
            // the same result code and signature, overwrites the first.
            StreamWriter sw = new StreamWriter(path + name);
            // The listed markers are removed from the printed log before it is written.
            sw.Write(LogHandler.PrintLog().Replace("@f", "")
                                            .Replace("@F120", "")
                                            .Replace("@F110","")
                                            .Replace("@n", ""));
            sw.Close();
        }
    }
}
