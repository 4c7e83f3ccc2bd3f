/*
 * Serves as the WPF application object and the static hub the rest of the client uses to reach the
 * active server layer, session, settings and help system. The constructor sets up tracing, adds
 * TLS protocols, registers help URL builders, loads LocalSettings, looks up the online service
 * base URL and selects the default ServerBLL singleton before any window exists, because
 * CurrentSession and IsLoggedIn read through BureauServerAPI. OnStartup then stops a second copy
 * of the same product in the same Windows session unless multi-instance arguments are given. The
 * static members handle authority checks, creating a bureau database, loading the current bureau,
 * switching to an alternate server object, status-bar text, unhandled dispatcher exceptions and
 * forced shutdown. All of these share static fields, so the selected server object is visible to
 * every caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using WPFUtil.CommonDialogs;
using WPFUtil.DBFieldSupport;
using WPFUtil.MucSupport;
using WPFUtil.PLRecalcableSupport;
using WPFUtil.QuerySaveResult;
using WPFUtil;
using WPFUtil.Enums;
using WPFUtil.Message;
using WPFUtil.WindowSupport;
using BureauServer;
using BureauServer.BusinessObjects;
using BureauServer.Database;
using static BureauServer.Database.DatabaseDefinition;
using Util.Diagnostics;
using Util.DataTypeExtension;
using Util.IO;
using Util.Object;
using Util.Assembly;
using Util.CommandLine;
using Util.SystemUtil;
using Util;
using Bureau.Settings;
using Bureau.KlientDLL;
using Bureau.UserControls;
using BureauInterop.Klient;
using Galbemex.Online.Comm;
using Trace = Util.Diagnostics.Trace;
using Debug = Util.Diagnostics.Debug;
using Guid = System.Guid;

namespace Bureau
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDBFieldApplication
    {
        /// <summary>
        /// Set to true near the end of the constructor, after settings and the service lookup have
        /// run.
        /// </summary>
        private static bool _isRunning = false;
        /// <summary>
        /// Second server object used for requests against another database. AltServerBLLObject
        /// hides it whenever check-in/out is not possible.
        /// </summary>
        private static BureauServer.ServerBLL _altServerBLLObject = null;
        /// <summary>
        /// Filled from the service directory lookup in the constructor. It stays null when that
        /// lookup throws, which is what IsServiceDirectoryOnline tests.
        /// </summary>
        private static string teldaLinUrl = null;
        private static bool _isDuringForcedShutdown = false;
        /// <summary>
        /// Tri-state cache for IsExcelInstalled: -1 means not yet probed, 0 means absent and 1
        /// means present. The registry is therefore read at most once per process.
        /// </summary>
        private static int _isExcelInstalled = -1;

        /// <summary>
        /// Assigned once in the constructor. The static helpers reach it through
        /// Application.Current.
        /// </summary>
        LocalSettings _localSettings;

        #region Static and virtual members
        public static bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }

        /// <summary>
        /// True only while the session is on the server database and a local database is allowed,
        /// so a bureau can be moved out to local.
        /// </summary>
        public static bool CheckOutPossible
        {
            get
            {
                return AppInfo.IsCheckInOutPossible &&
                    CurrentSession.ServerDatabase && // In Server database only
                    !AppInfo.StartWithoutLocal; // Local DB possible
            }
        }

        /// <summary>
        /// Mirror of CheckOutPossible: true only while working in the local database and a SQL
        /// server is allowed to receive the bureau back.
        /// </summary>
        public static bool CheckInPossible
        {
            get
            {
                return AppInfo.IsCheckInOutPossible &&
                    !CurrentSession.ServerDatabase && // In Local database only
                    !AppInfo.StartWithoutServer; // SQL server possible
            }
        }

        /// <summary>
        /// The getter returns null when check-in/out is off, even if the field holds an object. The
        /// setter always stores the value.
        /// </summary>
        public static BureauServer.ServerBLL AltServerBLLObject
        {
            get
            {
                return AppInfo.IsCheckInOutPossible
                    ? _altServerBLLObject
                    : null;
            }
            set { _altServerBLLObject = value; }
        }

        #region Visma Web Cook
        /// <summary>
        /// Defaults to true. Only the setting values "0" or "false" turn it off, and any exception
        /// while reading the configuration also yields true.
        /// </summary>
        public static bool UseExtendedMapi
        {
            get
            {
                try
                {
                    string useExtendedMapiString = ConfigurationManager.AppSettings["MiriVia.UseExtendedMapi"];
                    if (!useExtendedMapiString.IsEmpty())
                    {
                        if (useExtendedMapiString.StrEq("0") || useExtendedMapiString.StrEq("false"))
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                }
                return true;
            }
        }

        /// <summary>
        /// Raw app setting, null when the key is absent. The constructor passes it to the service
        /// directory lookup.
        /// </summary>
        public static string ServiceDirectoryBaseUrl
        {
            get { return ConfigurationManager.AppSettings["MiriVia.ServiceDirectoryBaseUrl"]; ; }
        }

        /// <summary>
        /// Never returns empty: a null or whitespace field falls back to a fixed default address.
        /// To learn whether the lookup actually produced a URL, use IsServiceDirectoryOnline
        /// instead.
        /// </summary>
        public static string TeldaLinUrl
        {
            get { return string.IsNullOrWhiteSpace(teldaLinUrl) ? @"https://www.vendor.example" : teldaLinUrl; }
            set { teldaLinUrl = value; }
        }
        /// <summary>
        /// Set to false just before the lookup and to true only when the lookup throws. If the
        /// lookup succeeds but yields an empty URL, this and IsServiceDirectoryOnline are both
        /// false.
        /// </summary>
        public static bool IsServiceDirectoryOffline
        {
            get; set;
        }
        public static bool IsServiceDirectoryOnline
        {
            get { return !string.IsNullOrWhiteSpace(teldaLinUrl); }
        }
        #endregion
        public static bool IsDuringForcedShutdown
        {
            get { return _isDuringForcedShutdown; }
            set
            {
                _isDuringForcedShutdown = value;
            }
        }

        /// <summary>
        /// Probes the registry class key once. A missing key or any registry exception counts as
        /// not installed, and the answer is then cached in _isExcelInstalled.
        /// </summary>
        public static bool IsExcelInstalled
        {
            get
            {
                if (_isExcelInstalled == -1)
                {
                    try
                    {
                        if (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Excel.Application") != null)
                        {
                            _isExcelInstalled = 1;
                        }
                        else
                        {
                            _isExcelInstalled = 0;
                        }
                    }
                    catch
                    {
                        _isExcelInstalled = 0;
                    }
                }
                return _isExcelInstalled == 1;
            }
        }
        #endregion

        #region Bureau BLL
        /// <summary>
        /// Bureau Server API with alternative database (DB requests during print).
        /// </summary>
        /// <param name="serverDatabase"></param>
        public static void InitAltBureauServerAPI(bool serverDatabase)
        {
            // Each call builds a fresh ServerBLL and replaces any earlier alternate object. The
            // next line uses the field directly, because the property getter would return null
            // when check-in/out is off.
            AltServerBLLObject = new BureauServer.ServerBLL();
            _altServerBLLObject.CreateSessionData(serverDatabase);
        }

        /// <summary>
        /// Bureau Server API with alternative database (DB requests during print). New database has no bureau.
        /// </summary>
        /// <param name="serverDatabase"></param>
        public static void InitAltBureauServerAPI(bool serverDatabase, string databaseName)
        {
            // Creates the alternate session first, then points it at the given database and loads
            // the bureau stored under Guid.Empty.
            InitAltBureauServerAPI(serverDatabase);
            _altServerBLLObject.SessionData.SetDatabaseName(databaseName);
            _altServerBLLObject.SessionData.Bureau = _altServerBLLObject.Bureaus.Get(Guid.Empty);
        }

        public static void ExitAltBureauServerAPI()
        {
            // Only drops the alternate reference. BureauServerAPI keeps whatever object it last
            // pointed at until SetBureauServerAPI is called again.
            AltServerBLLObject = null;
        }


        /// <summary>
        /// Process-wide singleton that acts as the default server object. InitBureau always reads
        /// the bureau through it.
        /// </summary>
        static BureauServer.ServerBLL ServerBLLObject
        {
            get { return Singleton<BureauServer.ServerBLL>.UniqueInstance; }
        }

        public static void InitDefaultBureauServerAPI(bool serverDatabase)
        {
            ServerBLLObject.CreateSessionData(serverDatabase);
        }

        /// <summary>
        /// Checks if the logged in user has authority to use functions/buttons or not.
        /// </summary>
        /// <param name="authorityItem"></param>
        /// <returns></returns>
        public static bool HasAuthority(ServerBLL.AuthorityItemEnum authorityItem)
        {
            if (CurrentSession.ProgramUser == null)
            {
                // If no login (user or expert), accept authority.
                // Denying would lead to a lot of exceptions within windows with no database access.
                return true;
            }
            return ServerBLL.AuthorityManager.HasAuthority((ProgramUser.AccessRightsEnum)CurrentSession.ProgramUser.AccessRights, authorityItem);
        }
        /// <summary>
        /// A plain User who is any kind of responsible person on the given customer is checked as
        /// CustomerAdm. Other rights levels, or a null customer, are checked unchanged.
        /// </summary>
        public static bool HasAuthority(ServerBLL.AuthorityItemEnum authorityItem, Customer customer)
        {
            if (CurrentSession.ProgramUser == null)
            {
                // If no login (user or expert), accept authority.
                // Denying would lead to a lot of exceptions within windows with no database access.
                return true;
            }
            ProgramUser.AccessRightsEnum accessRightsEnum = (ProgramUser.AccessRightsEnum)CurrentSession.ProgramUser.AccessRights;
            if (accessRightsEnum == ProgramUser.AccessRightsEnum.User && customer != null && customer.ProgramUserIsAnyKindOfResponsible(CurrentSession.ProgramUser.ProgramUserId))
            {
                accessRightsEnum = ProgramUser.AccessRightsEnum.CustomerAdm;
            }
            return ServerBLL.AuthorityManager.HasAuthority(accessRightsEnum, authorityItem);
        }

        /// <summary>
        /// Null until SetBureauServerAPI runs. CurrentSession, IsLoggedIn and UpdateStatusBarText
        /// dereference it, so they throw before the constructor has selected a server object.
        /// </summary>
        static BureauServer.ServerBLL _bureauServerAPI = null;
        public static BureauServer.ServerBLL BureauServerAPI
        {
            get { return _bureauServerAPI; }
            private set
            {
                _bureauServerAPI = value;
                // Keeps the static ServerBLL.ServerObject pointing at the same instance, so code
                // that reaches the server through that static sees the same session.
                BureauServer.ServerBLL.ServerObject = _bureauServerAPI; // syncronize ServerBLL objects
            }
        }

        public static void SetBureauServerAPI(bool defaultServerBLL)
        {
            // Passing false selects the alternate object, which is null when check-in/out is off.
            // BureauServerAPI is then null as well.
            BureauServerAPI = defaultServerBLL ? ServerBLLObject : AltServerBLLObject;
        }

        public static Session CurrentSession
        {
            // Follows whichever server object is active. After SetBureauServerAPI(false), it
            // returns the alternate database's session.
            get { return BureauServerAPI.SessionData; }
        }

        public static bool IsLoggedIn
        {
            // Requires both initialized session data and a program user. After
            // CreateBureauDatabase clears the user, this stays false until a login sets one.
            get { return BureauServerAPI.IsSessionDataInitialized && CurrentSession.ProgramUser != null; }
        }

        public LocalSettings LocalSettings
        {
            get { return _localSettings; }
            set { _localSettings = value; }
        }

        /// <summary>
        /// The running application object.
        /// </summary>
        public static App CurrentApp
        {
            get { return (App)Application.Current; }
        }

        static global::Bureau.Settings.ProgramUserAppSettings _programUserAppSettings = null;
        internal static global::Bureau.Settings.ProgramUserAppSettings ProgramUserAppSettings
        {
            get
            {
                // Created lazily on first access. ResetProgramUserAppSettings drops the cached
                // instance so the next access builds a new one.
                if (_programUserAppSettings == null)
                {
                    _programUserAppSettings = new global::Bureau.Settings.ProgramUserAppSettings();
                }
                return _programUserAppSettings;
            }
        }
        public static void ResetProgramUserAppSettings()
        {
            _programUserAppSettings = null;
        }

        internal static void CreateBureauDatabase(string databaseName)
        {
            // Uses the fixed bureau name "#" and an empty organisation number.
            CreateBureauDatabase(databaseName, "#", string.Empty);
        }

        /// <summary>
        /// Creates the tables first. On failure it traces, shows an error ("creating bureau
        /// failed") and returns with the session untouched. On success it rebuilds the session for
        /// the new database, stores login settings for a server database, loads the bureau and
        /// prepares the data folders.
        /// </summary>
        internal static void CreateBureauDatabase(string databaseName, string bureauName, string bureauOrgNo)
        {
            var server = BureauServerAPI;
            LoginSettings loginSettings = ((App)Application.Current).LocalSettings.LoginSettings;

            // No exception handler here! The user has to know it went wrong.

            if (!server.CreateDatabaseTables(databaseName, bureauName, bureauOrgNo))
            {
                Trace.Write("CreateDatabaseTables failed.\n\n");
                
                Message.Error("Skapa byrå misslyckades.");
                return;
            }
            Trace.Write("CreateDatabaseTables - done.\n\n");
            
            // The session is reset and the user cleared before the new name is set. Until someone
            // logs in, HasAuthority therefore grants every item and IsLoggedIn is false.
            BureauServerAPI.ResetSessionData();
            CurrentSession.ProgramUser = null;
            CurrentSession.SetDatabaseName(databaseName);
            
            // Only a server database is remembered for the next login. The signature is blanked
            // and the login type is set to Server.
            if (CurrentSession.ServerDatabase)
            {
                loginSettings.LastUsedDatabaseName = CurrentSession.DatabaseName;
                loginSettings.LastUsedSQLServerInstance = CurrentSession.DatabaseServerInstance;
                loginSettings.LastUsedSignature = string.Empty;
                loginSettings.LastLoginType = LoginSettings.LoginTypeEnum.Server;
                loginSettings.Save();
            }

            // Loads the bureau stored under Guid.Empty. initDirectory defaults to true, so lok.dat
            // is also copied into the new data directory.
            InitBureau(Guid.Empty);

            NewDatabaseHandleFolders();
        }

        /// <summary>
        /// Two independent try blocks let a failure on the common-files folder still let the
        /// template step run. Each failure raises an exception alert instead of propagating.
        /// </summary>
        public static void NewDatabaseHandleFolders()
        {
            try
            {
                string commonFiledDir = CurrentSession.DataDirectoryInfo.BureauCommonFilesDirectory;
                if (commonFiledDir.HasValue())
                {
                    DirectoryUtil.CreateDirectoryIfNotExists(commonFiledDir);
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
            try
            {
                string templateSrcDir = AppDirUtil.ApplicationDocumentTemplateDirectory;
                string templateDstDir = CurrentSession.DataDirectoryInfo.BureauDocumentTemplateDirectory;
                if (templateDstDir.HasValue())
                {
                    DirectoryUtil.CreateDirectoryIfNotExists(templateDstDir);
                    // Stays null when listing the destination throws. Both null and an empty
                    // folder lead to the template copy.
                    string[] templateFiles = null;
                    try
                    {
                        templateFiles = Directory.GetFiles(templateDstDir);
                    }
                    catch { }
                    // Templates are copied only into a folder with no files, so an existing
                    // template set is never overwritten or merged.
                    if (templateFiles == null || templateFiles.Length < 1)
                    {
                        DirectoryUtil.CopyFilesInDirectory(templateSrcDir, templateDstDir);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
            }
        }

        public static bool InitBureau(Guid bureauId)
        {
            // Convenience overload that also refreshes lok.dat in the bureau data directory.
            return InitBureau(bureauId, true);
        }

        /// <summary>
        /// Initiates the bureau (company) with the specified bureau id.
        /// </summary>
        /// <param name="bureauId">Id of the bureau to init.</param>
        public static bool InitBureau(Guid bureauId, bool initDirectory)
        {
            // Get this companies data
            while (true)
            {
                // The bureau is fetched only when none is loaded or a different id is requested.
                // If the fetch throws, the user chooses Try again, which loops with no retry
                // limit, or Cancel (button 2), which returns false and leaves the session bureau
                // unchanged.
                try
                {
                    if ((CurrentSession.Bureau == null) || !CurrentSession.Bureau.BureauId.Equals(bureauId))
                    {
                        // Get CompanyInfo (but not for an empty database)
                        CurrentSession.Bureau = App.ServerBLLObject.Bureaus.Get(bureauId);
                    }
                    break;
                }
                catch (Exception)
                {
                    if (Message.Query(
                        "Det gick inte att initiera byrån.\r\n\r\n" +
                        "Detta kan bero på att SQL-servern inte har hunnit skapa färdigt databasen.\r\n" +
                        "Om det är första gången du försöker logga in i en byrå eller om det är första försöket att checka ut från en byrå bör du försöka igen innan du kontaktar Ralverel supportavdelning.",
                        "Försök igen|Avbryt", 1, 2) == 2)
                    {
                        return false;
                    }
                }
            }

            // Fills default values only when RespiteDate1 is empty, and then overwrites
            // RespiteDate2 as well. PrepareForUpdate is called before the assignments, and Update
            // then stores them.
            if (CurrentSession.Bureau.RespiteDate1.IsEmpty())
            {
                // Set default values
                CurrentSession.Bureau.PrepareForUpdate();
                CurrentSession.Bureau.RespiteDate1 = "0518";
                CurrentSession.Bureau.RespiteDate2 = "0615";
                BureauServerAPI.Bureaus.Update(CurrentSession.Bureau);
            }

            // Skipped when initDirectory is false or the database name is blank. Otherwise the
            // program's lok.dat is copied when the data directory has none, or when the program
            // copy is newer. For example, a source written later than the target is deleted and
            // copied again, while an equal or older source leaves the target alone.
            if (initDirectory && !CurrentSession.DatabaseName.IsEmptyTrimEnd())
            {   // Copy Lok.dat if not locked by other instance
                try
                {
                    string lokdatFileName = "lok.dat";
                    string srcFilePath = Path.Combine(AppDirUtil.ProgramFileDirectory, lokdatFileName);
                    string dstFilePath = Path.Combine(CurrentSession.DataDirectoryInfo.BureauDataDirectory, lokdatFileName);
                    if (File.Exists(srcFilePath))
                    {
                        if (!File.Exists(dstFilePath))
                        {
                            File.Copy(srcFilePath, dstFilePath);
                        }
                        else if (File.GetLastWriteTime(srcFilePath) > File.GetLastWriteTime(dstFilePath))
                        {
                            // Resets the attributes so a read-only target can still be deleted
                            // before the fresh copy.
                            File.SetAttributes(dstFilePath, System.IO.FileAttributes.Normal);
                            File.Delete(dstFilePath);
                            File.Copy(srcFilePath, dstFilePath);
                        }
                    }
                    else
                    {
                        Trace.Write("InitBureau: Lok.Dat-file does not exist. " + srcFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write("InitBureau: error while checking/copying Lok.Dat");
                    Debug.ExceptionAlert(ex);
                }
            }
            return true;
        }
        #endregion

        public static MainUserControl CurrentMuc
        {
            get
            {
                // get active User control
                ApplicationMainWindow appMw = (ApplicationMainWindow)Application.Current.MainWindow;
                if (appMw == null || appMw.mucContentControl == null)
                {
                    // Returns null when there is no main window or content control yet. QuerySave
                    // treats that as nothing to save.
                    return null;
                }
                else
                {
                    return appMw.mucContentControl.GetActiveMuc();
                }
            }
        }

        /// <summary>
        /// Initialised from the login settings in the constructor. It can be changed at runtime
        /// through this setter.
        /// </summary>
        public static bool SkipRefresh
        {
            get => skipRefresh;
            set => skipRefresh = value;
        }

        private static bool skipRefresh = false;

        /// <summary>
        /// Always use this when asking the user if he wants to save when leaving a form/field to ensure that all recalcs are 
        /// performed as well. If UserInteractionDone is set to true the calling code does NOT need to pop up its own
        /// dialog window for asking the user if he's sure about wanting to do an update or not.
        /// </summary>
        public static QuerySaveResult QuerySave()
        {
            // Every exit path leaves UserInteractionDone false unless the control's own query sets
            // it.
            QuerySaveResult querySaveResult = new QuerySaveResult();
            querySaveResult.UserInteractionDone = false;

            // Called before the active control is checked, so it runs even when there is no
            // control.
            PLRecalcableHelper.SetQuerySaveDone();
            MainUserControl muc = CurrentMuc;

            if (muc == null)
            {
                querySaveResult.QuerySaveAnswer = QuerySaveAnswer.Yes;
                return querySaveResult;
            }

            // IPLRecalcable is tested first, so a control that is also a ListFormMucBase uses
            // PLQuerySave. Any other control type is answered Yes without asking.
            if (muc is IPLRecalcable)
            {
                return muc.PLQuerySave();
            }
            else if (muc is ListFormMucBase)
            {
                return (muc as ListFormMucBase).QuerySave();
            }
            else
            {
                querySaveResult.QuerySaveAnswer = QuerySaveAnswer.Yes;
                return querySaveResult;
            }
        }
        
        /// <summary>
        /// Calls to this method are kept only in builds that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        void DebugCheckExeDate()
        {
            DateTime exeFileLastDate = File.GetLastWriteTime(System.Reflection.Assembly.GetEntryAssembly().Location).Date;
        }

        public App()
        {
            try
            {
                // Tracing is configured first so that later failures in this constructor reach the
                // log. The database password is registered with AddNoLogString before anything is
                // written.
                Trace.ApplicationName = "MiriVia";
                
                Trace.AddNoLogString(AppInfo.BureauDBPassword);
                Trace.TrimOldEntries();
                Trace.WriteRaw("\r\n\r\n==================================================================\r\n");
                Trace.Write("App started " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString() +
                    ", version: " + AssemblyInfo.EntryAssemblyVersion +
                    ", path: " + System.Reflection.Assembly.GetEntryAssembly().Location + " (modif:" + File.GetLastWriteTime(System.Reflection.Assembly.GetEntryAssembly().Location).ToString() + ")");
                try
                {
                    // Records the roaming-and-local user configuration file path in a .cfp file in
                    // the trace directory. Any failure is ignored.
                    File.WriteAllText(System.IO.Path.Combine(Trace.GetTraceFileDirectory(), Trace.ApplicationName + ".cfp"), System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath);
                }
                catch
                { }
                try
                {
                    // The protocols are ORed into the existing flags, so protocols already enabled
                    // stay enabled. Tls, Tls11 and Tls12 are added together when Tls12 is missing,
                    // and Tls13 is checked separately. Exceptions are swallowed.
                    if (!(System.Net.ServicePointManager.SecurityProtocol.HasFlag(System.Net.SecurityProtocolType.Tls12)))
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                    }
                    if (!(System.Net.ServicePointManager.SecurityProtocol.HasFlag(System.Net.SecurityProtocolType.Tls13)))
                    {
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | System.Net.SecurityProtocolType.Tls13;
                    }
                }
                catch
                { }

                // Registers the help URL builders before settings are loaded. A failure here shows
                // an error but does not stop construction.
                InitHelpLocation();
                
                ((App)Application.Current).LocalSettings = new LocalSettings();
                
                // LocalSettings must exist before this line, because SkipRefresh and the later
                // trace and combo options all read it.
                SkipRefresh = ((App)Application.Current).LocalSettings.LoginSettings.SkipRefresh;

                try
                {
                    #region Visma Web Cook
                    // A failing lookup marks the service directory offline and construction
                    // continues. TeldaLinUrl then keeps its null field, so its getter returns the
                    // fixed default.
                    IsServiceDirectoryOffline = false;
                    CommHelper commHelper = new CommHelper();
                    commHelper.SetServiceDirctory(ServiceDirectoryBaseUrl, "SE");
                    TeldaLinUrl = commHelper.TeldaLinBaseUrl;
                    #endregion
                    Trace.Write("Using TeldaLinUrl: " + TeldaLinUrl);
                }
                catch (Exception ex)
                {
                    IsServiceDirectoryOffline = true;
                    Trace.ExceptionWrite("Exception during service directory call.", ex);
                    Trace.Write(string.Format("Kan inte sätta adressen till Vismas internettjänster ({0}).", ServiceDirectoryBaseUrl));
                    Debug.ExceptionAlert(ex);
                }
                
                // The performance flag comes from the user's login settings and is set before
                // PerformanceTestStart, so this measurement already follows the setting.
                Trace.WritePerformanceInfo = ((App)Application.Current).LocalSettings.LoginSettings.WritePerformanceInfo;
                int ptId = Trace.PerformanceTestStart("App()");
                IsRunning = true;
                
                // Create Bureau Server with correct settings before windows are constructed because
                // windows are using the session vars in BureauServerBLL: server/bureau/customer
                SetBureauServerAPI(true);

                // Runs after LocalSettings is created, because the conversion writes into its
                // sections.
                ConvertFromOldIniFile();

                LogMessageDialog.PrintMethodDelegate = new LogMessageDialog.PrintDelegate(PrintLogMessage);

                // With search optimization on, the combo dialog is capped at the configured result
                // count. Otherwise it gets -1.
                if (LocalSettings.UserInterfaceSettings.UseSeachOptimization)
                {
                    DBFieldComboDialog.MaxNoOfItemInCD = LocalSettings.UserInterfaceSettings.MaxNoInSeachResult;
                }
                else
                {
                    DBFieldComboDialog.MaxNoOfItemInCD = -1;
                }

                Trace.PerformanceTestStop(ptId);
                Trace.Write("App constructed.");
            }
            catch (Exception ex)
            {
                // Any exception is alerted and then rethrown, so construction of the application
                // object fails.
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        private int GetMajorIEVersionFromReg()
        {
            string svcVersion = string.Empty;
            int iSVCVersion = 0;
            try
            {
                Microsoft.Win32.RegistryKey mainKey = SystemUtility.GetLocalMachineSoftwareKey32(false).OpenSubKey(@"Microsoft\Internet Explorer\", false);
                if (mainKey != null)
                {

                    svcVersion = (string)mainKey.GetValue("svcVersion");
                    // svcVersion can be 11.0.9600.17843 for IE 11 and Version 9.0.8112.16421 for IE9
                    if (svcVersion.IsEmpty())
                    {
                        svcVersion = (string)mainKey.GetValue("Version");
                    }
                }

                if (!svcVersion.IsEmpty())
                {
                    svcVersion = svcVersion.SubstringSafe(0, svcVersion.IndexOf('.'));
                    iSVCVersion = int.Parse(svcVersion);
                }
            }
            catch { }

            return iSVCVersion;
        }

        /// <summary>
        /// A nonzero user setting wins. Otherwise the registry major version is multiplied by 1000,
        /// so 11 gives 11000 and an unreadable registry gives 0.
        /// </summary>
        private int GetFEATURE_BROWSER_EMULATION()
        {
            int result = ((App)Application.Current).LocalSettings.UserInterfaceSettings.FEATURE_BROWSER_EMULATION;
            if (result == 0)
            {
                result = GetMajorIEVersionFromReg() * 1000;
            }
            return result;
        }

        private string GetExeName()
        {
            // The file name alone, for example the exe name without its folder, is the value name
            // under the browser-emulation key.
            return Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// Reads this exe's value from the current user's browser-emulation key. It returns -1 when
        /// the key or value is missing, or when the value is not an int and the cast throws.
        /// </summary>
        private int GetIEVersion()
        {
            int result = -1;
            try
            {
                Microsoft.Win32.RegistryKey keyBF = SystemUtility.GetCurrentUserSoftwareKey32(false).OpenSubKey(@"Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", false);
                if (keyBF != null)
                {
                    try
                    {
                        result = (int)keyBF.GetValue(GetExeName());
                    }
                    catch { }
                }
            }
            catch { }

            return result;
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // With no arguments, AppInfo.CommandLineArgs is not assigned here.
            if (e.Args.Length == 0)
            {
                return; // No arguments to handle
            }

            try
            {
                // A parse failure is only traced, so CommandLineArgs keeps its previous value.
                AppInfo.CommandLineArgs = new Arguments(e.Args);
            }
            catch
            {
                Trace.Write("Exception parsing command line arguments.");
            }
        }

        /// <summary>
        /// Imports settings from the old ini file only when no database has been used yet and the
        /// ini lacks a ConvertedToBureau entry. Any exception, including one from creating a folder
        /// in GetOldIniFilePath, stops the rest of the import and is alerted without failing
        /// startup.
        /// </summary>
        private void ConvertFromOldIniFile()
        {
            try
            {
                LocalSettings localSettings = ((App)Application.Current).LocalSettings;
                if (localSettings.LoginSettings.LastUsedDatabaseName.IsEmpty() &&
                    GetOldIniFileInfo("ConvertedToBureau").IsEmpty())
                {
                    localSettings.BackupSettings.BackupPath = GetOldIniFilePath("BackupPath");
                    localSettings.BackupSettings.Save();

                    string value;
                    // Each program path pair follows the same rule: the user-path flag is true
                    // only when the label exists and has a non-empty value, and only then is the
                    // path copied.
                    localSettings.PathSettings.UserPathAdmin = BureauUtil.FileUtil.GetOldIniFileInfo("Bokf", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathAdmin) { localSettings.PathSettings.ProgramPathAdmin = value; }
                    localSettings.PathSettings.UserPathCompact = BureauUtil.FileUtil.GetOldIniFileInfo("Bokf3", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathCompact) { localSettings.PathSettings.ProgramPathCompact = value; }
                    localSettings.PathSettings.UserPathLonSpecial = BureauUtil.FileUtil.GetOldIniFileInfo("Lön", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathLonSpecial) { localSettings.PathSettings.ProgramPathLonSpecial = value; }
                    localSettings.PathSettings.UserPathLon600 = BureauUtil.FileUtil.GetOldIniFileInfo("Lön2", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathLon600) { localSettings.PathSettings.ProgramPathLon600 = value; }
                    localSettings.PathSettings.UserPathAnlaggning = BureauUtil.FileUtil.GetOldIniFileInfo("Anläggn", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathAnlaggning) { localSettings.PathSettings.ProgramPathAnlaggning = value; }
                    localSettings.PathSettings.UserPathBokslut = BureauUtil.FileUtil.GetOldIniFileInfo("Bokslut", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathBokslut) { localSettings.PathSettings.ProgramPathBokslut = value; }
                    localSettings.PathSettings.UserPathKoncern = BureauUtil.FileUtil.GetOldIniFileInfo("Koncern", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathKoncern) { localSettings.PathSettings.ProgramPathKoncern = value; }
                    localSettings.PathSettings.UserPathAnalys = BureauUtil.FileUtil.GetOldIniFileInfo("Analys", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathAnalys) { localSettings.PathSettings.ProgramPathAnalys = value; }
                    localSettings.PathSettings.UserPathRevision = BureauUtil.FileUtil.GetOldIniFileInfo("Revision", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathRevision) { localSettings.PathSettings.ProgramPathRevision = value; }
                    localSettings.PathSettings.UserPathSkatt = BureauUtil.FileUtil.GetOldIniFileInfo("Skatt", out value) && !value.IsEmpty(); ;
                    if (localSettings.PathSettings.UserPathSkatt) { localSettings.PathSettings.ProgramPathSkatt = value; }
                    localSettings.PathSettings.FileTransferPath = GetOldIniFilePath("SRU");
                    localSettings.PathSettings.Save();

                    localSettings.LoginSettings.LastUsedSQLServerInstance = GetOldIniFileInfo("LastSQLServerName");
                    localSettings.LoginSettings.LastUsedSignature = GetOldIniFileInfo("LastSignature");
                    localSettings.LoginSettings.Save();

                    localSettings.ImportSettings.LastCustomerImportFile = GetOldIniFileInfo("LastCustomerImportFile");
                    localSettings.ImportSettings.LastTextCustomerImportTemplate = GetOldIniFileInfo("LastTextCustomerImportTemplate");
                    localSettings.ImportSettings.LastXMLCustomerImportTemplate = GetOldIniFileInfo("LastXMLCustomerImportTemplate");
                    localSettings.ImportSettings.Save();

                    string strVal; int intVal;
                    // Set only when the entry exists and parses as an int. "3" stores 3, while "x"
                    // leaves the existing value.
                    if (BureauUtil.FileUtil.GetOldIniFileInfo("LastInvoiceType", out strVal) && int.TryParse(strVal, out intVal)) { localSettings.SendReceiveSettings.LastInvoiceType = intVal; }
                    localSettings.SendReceiveSettings.LastInvoiceDir = GetOldIniFilePath("LastInvoiceDir");
                    localSettings.SendReceiveSettings.Save();

                    // If OldIni-file exists, write meaningful info in case we need to go back to it.
                    BureauUtil.FileUtil.WriteToOldIniFile();
                }
            }
            catch (Exception localEx)
            {
                Debug.ExceptionAlert(localEx);
            }
        }

        /// <summary>
        /// Returns null when the label is absent. A found value is returned as-is, so it may be
        /// empty.
        /// </summary>
        string GetOldIniFileInfo(string label)
        {
            string value;
            if (!BureauUtil.FileUtil.GetOldIniFileInfo(label, out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Null passes through unchanged. Any other value is expanded to a full path, and that
        /// directory is created as a side effect.
        /// </summary>
        string GetOldIniFilePath(string label)
        {
            string value = GetOldIniFileInfo(label);
            if (value != null)
            {
                value = KlientInterop.GetFullPath(value);
                DirectoryUtil.CreateDirectoryIfNotExists(value);
            }
            return value;
        }

        private void InitHelpLocation()
        {
            try
            {
                // Registers four callbacks that build the help, search and support URLs and the
                // online version string when requested.
                HelpSupport.Init(
                    helpId => BuildHelpUrl(helpId),
                    searchString => BuildHelpSearchUrl(searchString),
                    () => BuildHelpSupportUrl(),
                    () => BureauUtil.OnlineUtil.GetOnlineVersionString(out _));
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                Message.Error("Hjälpsystemet kunde inte initieras.");
                // The fallback keeps only the version callback, so help URL requests have no
                // builder after a failure.
                HelpSupport.Init(null, null, null,
                   () => BureauUtil.OnlineUtil.GetOnlineVersionString(out _));
            }
        }

        /// <summary>
        /// helpId 0 returns an empty string. The suffix setting overrides the service default only
        /// when the key exists. The customer number is added only for non-trial licenses, and the
        /// version is URL-encoded because it goes into the query.
        /// </summary>
        static string BuildHelpUrl(int helpId)
        {
            if (helpId == 0)
            {
                return string.Empty;
            }

            FormattedService service = new FormattedService("F1", "Byrastod");
            string suffix = ConfigurationManager.AppSettings["MiriVia.ServiceDirectoryHelpSuffix"];
            if (suffix != null)
            {
                service.Suffix = suffix;
            }
            // The help, search and support builders put the same product name into Prod3, Prod2
            // and Prod1 respectively.
            service.Prod3 = @"visma-byrastod";
            service.Productcode = "KLIENT";
            service.Source = "Standalone";
            service.Lang = "sv";
            service.Country = "se";
            service.Variant = string.Empty;
            service.Version = HttpUtility.UrlEncode(AssemblyInfo.EntryAssemblyVersion); // 6.5.1897.23118
            service.Cshid = helpId.ToString();
            if (AppInfo.LicenseInfo.Trial == false)
            {
                service.CustomerNo = AppInfo.LicenseInfo.CustomerNo;
            }
            return service.GetFormattedUri();
        }

        /// <summary>
        /// Unlike BuildHelpUrl, there is no guard for empty input, so an empty search string still
        /// produces a URL with an empty Query.
        /// </summary>
        static string BuildHelpSearchUrl(string searchString)
        {
            FormattedService service = new FormattedService("Search", "Byrastod");
            string suffix = ConfigurationManager.AppSettings["MiriVia.ServiceDirectoryHelpSuffix"];
            if (suffix != null)
            {
                service.Suffix = suffix;
            }
            service.Prod2 = @"visma-byrastod";
            service.Productcode = "KLIENT";
            service.Source = "Standalone";
            service.Lang = "sv";
            service.Country = "se";
            service.Variant = string.Empty;
            service.Version = HttpUtility.UrlEncode(AssemblyInfo.EntryAssemblyVersion); // 6.5.1897.23118
            service.Query = HttpUtility.UrlEncode(searchString);
            if (AppInfo.LicenseInfo.Trial == false)
            {
                service.CustomerNo = AppInfo.LicenseInfo.CustomerNo;
            }
            return service.GetFormattedUri();
        }

        /// <summary>
        /// Sets no Productcode, unlike the help and search builders.
        /// </summary>
        static string BuildHelpSupportUrl()
        {
            FormattedService service = new FormattedService("Support", "Byrastod");
            string suffix = ConfigurationManager.AppSettings["MiriVia.ServiceDirectoryHelpSuffix"];
            if (suffix != null)
            {
                service.Suffix = suffix;
            }
            service.Prod1 = @"visma-byrastod";
            service.Source = "Standalone";
            service.Lang = "sv";
            service.Country = "se";
            service.Variant = string.Empty;
            service.Version = HttpUtility.UrlEncode(AssemblyInfo.EntryAssemblyVersion); // 6.5.1897.23118
            if (AppInfo.LicenseInfo.Trial == false)
            {
                service.CustomerNo = AppInfo.LicenseInfo.CustomerNo;
            }
            return service.GetFormattedUri();
        }

        public static bool IsMultiUser { get; set; }

        public bool AllowMultipleInstances { get; set; }
        public bool IsFirstInstance { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // IsMultiUser is forced to true on every start.
                IsMultiUser = true;
                IsFirstInstance = true;

                // Contains compares whole arguments exactly. "MultiInst" matches, but "-MultiInst"
                // or "Server=x" do not.
                AllowMultipleInstances = e.Args.Contains("MultiInst") ||
                    e.Args.Contains("multiinst") ||
                    e.Args.Contains("Multiinst") ||
                    e.Args.Contains("Server=") ||
                    e.Args.Contains("Server =");

                // Other processes with the same process name are kept only if they run in this
                // Windows session and are not this process.
                Process thisProc = Process.GetCurrentProcess();
                Process[] processes = Process.GetProcessesByName(thisProc.ProcessName);
                processes = processes.ToList().FindAll
                    (
                        (p) => p.SessionId == thisProc.SessionId
                            && p.Id != thisProc.Id
                    ).ToArray();
                // Added two restrictions:
                //   1. The user's session id must match as well
                //   2. Additionally, we do not want to detect the demo program (which can be detected by program name)
                if (processes.Length > 0)
                {
                    List<Process> determinedProcesses = new List<Process>();

                    // Determine which of the other detected processes is Bureau and not something else
                    foreach (Process p in processes)
                    {
                        try
                        {
                            // A process counts as another copy only if its first module reports
                            // the same product name as this exe. Processes whose modules cannot be
                            // read throw and are skipped.
                            if (
                                    p.Modules.Count > 0
                                    && p.Modules[0].FileVersionInfo.ProductName.StrEq(AssemblyInfo.EntryAssemblyProduct)
                                )
                            {
                                determinedProcesses.Add(p);
                            }
                        }
                        catch { }

                    }

                    processes = determinedProcesses.ToArray();
                }
                if (processes.Length > 0)
                {
                    IsFirstInstance = false;
                    // Without multi-instance permission, this copy requests shutdown, brings the
                    // other copy's window to the front and returns before base.OnStartup. The
                    // Startup event is therefore not raised.
                    if (AllowMultipleInstances == false)
                    {
                        App.Current.Shutdown(); 
                        WindowSupport.SetForegroundWindowHandle(processes[0].MainWindowHandle);
                    }
                    if (AllowMultipleInstances == false) { return; }
                }

                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                Debug.ExceptionAlert(ex);
                throw ex;
            }
        }

        public MainUserControl LookUpControl(string controlToLoad, System.Reflection.Assembly assembly)          // used mostly by library methods
        {
            // Prefixes "Bureau." to the name. CreateInstance returns null for an unknown type, and
            // the as cast also yields null for a type that is not a MainUserControl.
            return (assembly.CreateInstance("Bureau." + controlToLoad)) as MainUserControl;
        }

        /// <summary>
        /// Builds a borderless, owner-centred window sized to its content. The control is told its
        /// container before SetMuc, and UpdateLayout runs so sizes are computed before the caller
        /// shows it.
        /// </summary>
        public MucPopUpWindow BuildPopUp(Window objOwner, string windowTitle, string controlToLoad, System.Reflection.Assembly assembly)
        {
            // Build a pop up window for a given muc (leave out WindowStyle=\"ToolWindow\" to avoid autoclosing of window)
            MucPopUpWindow popUpWindow = new MucPopUpWindow();
            popUpWindow.Owner = objOwner;
            popUpWindow.SizeToContent = SizeToContent.WidthAndHeight;
            popUpWindow.ShowInTaskbar = false;
            popUpWindow.Title = windowTitle;
            popUpWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            popUpWindow.WindowStyle = WindowStyle.None;
            MainUserControl muc = LookUpControl(controlToLoad, assembly);
            muc.ContainerMucPopUpWindow = popUpWindow;
            popUpWindow.SetMuc(muc);
            popUpWindow.UpdateLayout();
            return popUpWindow;
        }

        /// <summary>
        /// Replaces every merged dictionary with the one skin, so any other dictionaries merged
        /// into the application resources are removed too.
        /// </summary>
        public void ApplySkin(Uri skinDictionaryUri)
        {
            ResourceDictionary newSkinResources = Application.LoadComponent(skinDictionaryUri) as ResourceDictionary;

            Collection<ResourceDictionary> mergedDictionaries = Resources.MergedDictionaries;
            if (mergedDictionaries.Count > 0)
            {
                mergedDictionaries.Clear();
            }
            mergedDictionaries.Add(newSkinResources);
        }

        #region IDBFieldApplication members
        /// <summary>
        /// Both DBField lookups delegate to AppDatabase with the table id and field name unchanged.
        /// </summary>
        public int? DBFieldGetTextBoxMaxInputLength(short tableId, string fieldName)
        {
            return AppDatabase.GetTextBoxMaxInputLength(tableId, fieldName);
        }

        /// <summary>
        /// Numeric0 maps to LongType, Numeric2 to DecimalType, and both date types to DateTimeType.
        /// An unknown field or any other column type gives UnknownType.
        /// </summary>
        public DataTypeEnum DBFieldGetDataTypeEnum(short dbTableId, string dbFieldName)
        {
            DbFieldDefinition dbFieldDef = DBFieldGetFieldDefinition(dbTableId, dbFieldName);
            if (dbFieldDef != null)
            {
                switch (dbFieldDef.FieldType)
                {
                    case DbFieldDefinition.Type.String:
                        return DataTypeEnum.StringType;
                    case DbFieldDefinition.Type.Int:
                        return DataTypeEnum.IntType;
                    case DbFieldDefinition.Type.Numeric0:
                        return DataTypeEnum.LongType;
                    case DbFieldDefinition.Type.Bit:
                        return DataTypeEnum.BoolType;
                    case DbFieldDefinition.Type.Numeric2:
                        return DataTypeEnum.DecimalType;
                    case DbFieldDefinition.Type.DateTime:
                        return DataTypeEnum.DateTimeType;
                    case DbFieldDefinition.Type.SmallDateTime:
                        return DataTypeEnum.DateTimeType;
                    default:
                        return DataTypeEnum.UnknownType;
                }
            }
            return DataTypeEnum.UnknownType;
        }
        /// <summary>
        /// A missing or blank setting gives true. Only the exact text "0" gives false, so "false"
        /// still yields true.
        /// </summary>
        public bool UseComboDialogFix
        {
            get
            {
                string useComboDialogFixString = System.Configuration.ConfigurationManager.AppSettings["MiriVia.UseComboDialogFix"];
                if (useComboDialogFixString.IsEmptyTrimEnd())
                {
                    return true; // No string setting means new, non vulnerable behaviour
                }
                else
                {
                    return !(useComboDialogFixString.Equals("0"));
                }
            }
        }

        public DbFieldDefinition DBFieldGetFieldDefinition(short tableId, string fieldName)
        {
            return AppDatabase.GetDbFieldDefinition(tableId, fieldName);
        }
        #endregion

        /// <summary>
        /// Exception types are tested in order, and each matched branch sets Handled so the
        /// application keeps running, except that database errors shut it down. Any other exception
        /// is traced with Handled left false, so it still counts as unhandled.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs dispUnhEx)
        {
            // This handles exceptions in final control chain, no exit
            if (dispUnhEx.Exception is WebException)
            {
                // Name-resolution failures for the help host, in the English or Swedish message
                // text, get a short trace line. Other web errors are traced with full details.
                if (dispUnhEx.Exception.Message.StartsWith("The remote name could not be resolved: 'help.vendor.example'") ||
                    dispUnhEx.Exception.Message.StartsWith("Det gick inte att matcha fjärrnamnet: 'help.vendor.example'"))
                {
                    Trace.Write("System.Net.WebException: Can't access 'help.vendor.example'.");
                }
                else
                {
                    Trace.ExceptionWrite("System.Net.WebException: ", dispUnhEx.Exception);
                }
                dispUnhEx.Handled = true;
                return;
            }
            if (dispUnhEx.Exception is AbortUserActionException)
            {
                // Avbryt knapp eller liknande i ComboDialog
                dispUnhEx.Handled = true;
                return;
            }
            // Shows that the database cannot be reached, then shuts down quietly through
            // OurForcedShutdown.
            if (dispUnhEx.Exception is System.Data.SqlClient.SqlException)
            {
                Message.Error("Programmet kan inte komma åt databasen och måste därför avslutas.");
                dispUnhEx.Handled = true;
                OurForcedShutdown();
                return;
            }
            // Shows only the exception message prefixed with a fixed text, with no stack details.
            if (dispUnhEx.Exception is UnauthorizedAccessException)
            {
                // We can not allow bureau users to gain insight in source code or other developer error info
                Message.Error("Operationen kan inte utföras. " + dispUnhEx.Exception.Message);
                dispUnhEx.Handled = true;
                return;
            }
            Trace.ExceptionWrite("Unhandled exception", dispUnhEx.Exception);
        }

        public static void OurForcedShutdown()
        {
            // The flag is set before Shutdown, so windows closing during shutdown can already see
            // it. The null check covers calls when no application object exists.
            IsDuringForcedShutdown = true;        // Setting this will shut down program with quiet windows (no "no data saved" dialogs)
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Joins help hint, version, bureau and customer text and status with tabs. For example,
        /// bureau "Ab" with no license customer number gives "Ab - kundnummer: -". Status is
        /// "Server" or the checked-out text only when check-in/out is possible. With no initialized
        /// session or no database name, only the customer number is shown.
        /// </summary>
        public static void UpdateStatusBarText()
        {
            string version = AssemblyInfo.DisplayEntryAssemblyVersion;
            string customerNumber = AppInfo.LicenseInfo.CustomerNo.IsEmpty() ? "-" : AppInfo.LicenseInfo.CustomerNo;
            string bureauName = string.Empty;
            string status = string.Empty;
            if (BureauServerAPI.IsSessionDataInitialized && !CurrentSession.DatabaseName.IsEmpty())
            {
                bureauName = CurrentSession.Bureau.Name;
                if (AppInfo.IsCheckInOutPossible)
                {
                    status = CurrentSession.ServerDatabase ? "Server" : "Utcheckad byrå";
                }
            }

            string centerText;
            if (bureauName.IsEmpty())
            {
                centerText = string.Format("Kundnummer: {0}", customerNumber);
            }
            else
            {
                centerText = string.Format("{0} - kundnummer: {1}", bureauName, customerNumber);
            }
            SetStatusBarText(string.Format("Tryck F1 för hjälp\tVersion: {0}\t{1}\t{2}", version, centerText, status));
        }

        /// <summary>
        /// Sets both status properties and returns the previous text so a caller can restore it. If
        /// the main window is not an ApplicationMainWindow, nothing changes and an empty string is
        /// returned.
        /// </summary>
        public static string SetStatusBarText(string text)
        {
            string oldText = string.Empty;
            ApplicationMainWindow appMw = Application.Current.MainWindow as ApplicationMainWindow;
            if (appMw != null)
            {
                oldText = appMw.StatusBarText;
                appMw.StatusBarText = text;
                appMw.StatBarText = text;
            }
            return oldText;
        }

        /// <summary>
        /// Installed as LogMessageDialog's print delegate in the constructor. Builds a
        /// tab-separated settings string with company name and organisation number followed by
        /// PrintDataHeader, sends it to the printer and always returns true.
        /// </summary>
        public static bool PrintLogMessage(LogMessageDialog logMessageDialog)
        {
            LogMessageDialogPrint logMessageDialogPrint = new LogMessageDialogPrint(logMessageDialog);
            StringBuilder printInfo = new StringBuilder();
            Print.AddCompanyNameAndOrgNoToSettings(ref printInfo);
            Print.StrAppendWithSep(printInfo, '\t', "PrintDataHeader=" + logMessageDialog.LogMessage.PrintDataHeader);
            logMessageDialogPrint.DoPrintObject(printInfo.ToString(), Print.OutputDeviceEnum.Printer, true, logMessageDialog.LogMessage.PrintDataHeader);
            return true;
        }


        /// <summary>
        /// Prints a log message as its header in bold, a new line, then the log text, both in Arial
        /// 11 after FixEscapeCodes.
        /// </summary>
        protected class LogMessageDialogPrint : Print
        {
            private LogMessageDialog item;

            public LogMessageDialogPrint(LogMessageDialog item)
            {
                this.item = item;
            }

            public override bool PrintData(int printInfo)
            {
                LPMLDrawText(FixEscapeCodes(item.LogMessage.Header), "Arial", 11, 0, 100, true, false, false);
                LPNewLine();
                LPMLDrawText(FixEscapeCodes(item.LogMessage.PrintLog), "Arial", 11, 0, 100, false, false, false);
                return true;
            }
        }

        /// <summary>
        /// Initialises the client library from its temp file without a connection. The local
        /// instance is null when starting without a local database. Outside the About dialog, a
        /// false userDefineRVal requests shutdown, yet the license values are still copied
        /// afterwards.
        /// </summary>
        public static void InitKlientDLLWithLicense(bool fromAboutDialog)
        {
            Alsavan.KlientDLL.KlientDLLInit klientInit = new Alsavan.KlientDLL.KlientDLLInit();
            klientInit.onlyUpdateKlientSettings = false;
            klientInit.noConnection = true;                    // Only read temp file
            klientInit.serverName = AppInfo.ServerDatabaseServer;
            klientInit.completeDatabaseName = string.Empty;
            klientInit.sqlLocalInstance = AppInfo.StartWithoutLocal ? null : AppInfo.LocalDBServerInstanceName;
            klientInit.isUserDefined = true;
            klientInit.isUserDefinedA = fromAboutDialog;

            ApplicationMainWindow.KlientDLLInstance.Init(klientInit);

            if (!fromAboutDialog && !klientInit.userDefineRVal)
            {
                Application.Current.Shutdown();         // Ok do it
            }

            AppInfo.LicenseInfo.SetValuesFromKlientDLLInit(klientInit);
        }

        /// <summary>
        /// Returns true after showing an error when the license is a limited subscription, so
        /// callers stop the requested action. Otherwise it returns false silently.
        /// </summary>
        public static bool CheckIsLimitedSubscriptionApplicationWithErrorMessage()
        {
            if (AppInfo.LicenseInfo.IsLimitedSubscriptionApplication)
            {
                Message.Error("Vald funktion är inte möjlig att utföra, eftersom detta är en begränsad programversion.");
                return true;
            }
            return false;
        }
    }
}
