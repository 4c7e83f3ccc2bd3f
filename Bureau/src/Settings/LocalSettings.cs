using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Util.DataTypeExtension;
using Util.Diagnostics;

namespace Bureau.Settings
{
    /// <summary>
    /// Denna klass håller ordning på alla inställningar
    /// </summary>
    public class LocalSettings
    {
        /// <summary>
        /// Earlier company folder name, searched when no older user.config is found under the
        /// current company folder.
        /// </summary>
        private const string OldCompanyFolderName = "TeldaLin_AB";

        private PathSettings _pathSettings = new PathSettings();
        private LoginSettings _loginSettings = new LoginSettings();
        private ScreenSettings _screenSettings = new ScreenSettings();
        private BackupSettings _backupSettings = new BackupSettings();
        private ImportSettings _importSettings = new ImportSettings();
        private SendReceiveSettings _sendReceiveSettings = new SendReceiveSettings();
        private PrintSettings _printSettings = new PrintSettings();
        private UserInterfaceSettings _userInterfaceSettings = new UserInterfaceSettings();

        public static bool IsDirty
        {
            get
            {
                return
                   PathSettings.IsDirty ||
                   LoginSettings.IsDirty ||
                   ScreenSettings.IsDirty ||
                   BackupSettings.IsDirty ||
                   ImportSettings.IsDirty ||
                   SendReceiveSettings.IsDirty ||
                   PrintSettings.IsDirty || 
                   UserInterfaceSettings.IsDirty; 
            }
        }
        
        /// <summary>
        /// When no user.config exists it first tries to copy one from an earlier version, then
        /// upgrades and saves every settings group. A corrupt file is deleted and the whole load is
        /// tried once more.
        /// </summary>
        public LocalSettings()
        {
            bool retry = true;
            while (true)
            {
                try
                {
                    // Opening the per-user configuration can itself throw
                    // ConfigurationErrorsException when the file is corrupt; that leads to the
                    // catch below.
                    var settingsFilePath = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                    if (!File.Exists(settingsFilePath))
                    {
                        // inställningsfil saknas -> kolla om vi ska kopiera ev. från föregående version
                        bool copied = CopyPrevUserConfigIfNeeded();

                        // Gå igenom alla propertys för att hitta ApplicationSettingsBase
                        foreach (PropertyInfo propertyInfo in GetType().GetProperties().Where(p => p.PropertyType.BaseType.Equals(typeof(System.Configuration.ApplicationSettingsBase))))
                        {
                            // Hämta objektet
                            object propertyAsObject = propertyInfo.GetValue(this, null);
                            if (propertyAsObject is System.Configuration.ApplicationSettingsBase)
                            {
                                // Det är en ApplicationSettingsBase -> Uppgradera den (antag att detta endast behöver göras för de icke-systemserverade inställningarna) 
                                (propertyAsObject as System.Configuration.ApplicationSettingsBase).Upgrade();

                                (propertyAsObject as System.Configuration.ApplicationSettingsBase).Save();
                            }
                        }

                        // är usern nyskapad och vi kopierat config filen så sätter vi SeachOptimization til false
                        if (copied && this.UserInterfaceSettings.UseSeachOptimization)
                        {
                            // Search optimisation is switched off only when the copied file came
                            // from the old company folder, because CopyPrevUserConfigIfNeeded
                            // returns true only then.
                            this.UserInterfaceSettings.UseSeachOptimization = false;
                            this.UserInterfaceSettings.Save();
                        }
                    }
                }
                catch (ConfigurationErrorsException ex)
                {
                    string filename = string.Empty;

                    // Kolla om filnamnet finns i huvudexceptionen
                    if (!ex.Filename.IsEmpty())
                    {
                        filename = ex.Filename;
                    }
                    else
                    {
                        // Kolla om filnamnet finns i en eventuell inre "ConfigurationErrorsException"
                        ConfigurationErrorsException innerAsConfigurationErrorsException = ex.InnerException as ConfigurationErrorsException;
                        if (innerAsConfigurationErrorsException != null && !innerAsConfigurationErrorsException.Filename.IsEmpty())
                        {
                            filename = innerAsConfigurationErrorsException.Filename;
                        }
                    }

                    // Kolla om filnamnet finns och i så fall radera det, för att på så sätt få bort trasiga inställningar
                    if (!filename.IsEmpty() && File.Exists(filename))
                    {
                        // Removing the broken file lets the next attempt start from defaults or a
                        // copy from an earlier version.
                        File.Delete(filename);
                    }

                    // Skriv ut debuginformation om det som har hänt
                    Util.Diagnostics.Trace.ExceptionWrite(String.Format("Fel i user.config ({0})", filename), ex);

                    // Hämta settings igen, men bara en gång
                    if (retry)
                    {
                        // Limits the retry to one; after a second failure the loop breaks and the
                        // constructor goes on with whatever loaded.
                        retry = false;
                        continue;
                    }
                }

                // Hämta settings
                break;
            }           

            // Trace settings are applied after loading, so they reflect the file as it ended up
            // after any upgrade or recovery.
            Util.Diagnostics.Trace.TraceAll = LoginSettings.TraceAll;

            Util.Diagnostics.Trace.TraceCondition = LoginSettings.Trace;
        }

        /// <summary>
        /// Used when upgrading from BRANELIA Bureau 4.x to the current version
        /// When upgraded we have a new user.config.
        /// We update all setting from previus user.config here.
        /// </summary>
        public bool CopyPrevUserConfigIfNeeded()
        {
            // Returns true only when a file was copied from the old company folder; any exception
            // is traced and gives false.
            try
            {
                // ta reda på var bureaus user.config ska ligga
                var newConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);

                // ta fram sökvägen av aktuell version av Bureau
                var newCompanyFolderPath = Path.GetDirectoryName(Path.GetDirectoryName(newConfig.FilePath));

                // kolla om det i sig utesluter att det behöver kopieras?
                if (Directory.Exists(newCompanyFolderPath))
                {
                    //ingen förändring i booleanen skall ske som ska göra att  EnableSeachOptimization ingår i settings.
                    return false;
                }

                // leta efter äldre usert.config
                var bureauExeName = "Bureau.exe";
                // Three levels up from user.config: version folder, product folder, then the
                // company folder.
                var directory = new DirectoryInfo(newConfig.FilePath).Parent.Parent.Parent;  // [AppData]\Roaming\[OldCompanyFolderName]
                var oldConfigFile = FindLatestUserConfig(directory, bureauExeName);

                var oldVersionOnOldCompanyFolder = false;
                if (oldConfigFile == null && directory.Parent != null)
                {
                    // OPA-735 Not found under new company folder path - also handle the old company folder name
                    oldConfigFile = FindLatestUserConfig(new DirectoryInfo(Path.Combine(directory.Parent.FullName, OldCompanyFolderName)), bureauExeName);
                    oldVersionOnOldCompanyFolder = oldConfigFile != null;
                }

                if (oldConfigFile == null)
                {
                    return false;
                }

                // skapa en ny sökväg för att skapa  BRANELIA AB\Bureau_Online_8.0.0.0_Url__bureau_... 
                var prevVersionCompanyFolderName = Path.GetFileName(Path.GetDirectoryName(oldConfigFile.FullName));
                // The copy keeps the earlier product folder name under the current company folder,
                // where Upgrade() can then pick up the earlier version's values.
                newCompanyFolderPath = Path.Combine(newCompanyFolderPath, prevVersionCompanyFolderName);

                // ja vi kopierar aktuell och tidigare fil 
                if (!Directory.Exists(newCompanyFolderPath))
                {
                    Directory.CreateDirectory(newCompanyFolderPath);
                    newCompanyFolderPath = Path.Combine(newCompanyFolderPath, oldConfigFile.Name);
                    // Copying from the current company folder returns false, so only copies from
                    // the old company folder disable search optimisation.
                    File.Copy(oldConfigFile.FullName, newCompanyFolderPath);
                    return oldVersionOnOldCompanyFolder;
                }
            }
            catch (Exception exc)
            {
                Util.Diagnostics.Trace.ExceptionWrite("Fel i CopyPrevVersion ", exc);
            }
            return false;
        }

        /// <summary>
        /// Picks the most recently written user.config in any folder under companyFolder whose name
        /// contains the exe name; returns null if there is none or the folder does not exist.
        /// </summary>
        private static FileInfo FindLatestUserConfig(DirectoryInfo companyFolder, string exeName)
        {
            if (!companyFolder.Exists)
            {
                return null;
            }
            
            FileInfo latestConfigFile = null;
            var productFolders = companyFolder.GetDirectories("*" + exeName + "*", SearchOption.AllDirectories);
            foreach (var productFolder in productFolders)
            {
                var configFiles = productFolder.GetFiles("user.config", SearchOption.AllDirectories);
                foreach (var configFile in configFiles)
                {
                    // When write times are equal, the file found first is kept.
                    if (latestConfigFile == null || configFile.LastWriteTime > latestConfigFile.LastWriteTime)
                    {
                        latestConfigFile = configFile;
                    }
                }
            }

            return latestConfigFile;
        }

        #region Properties

        public PathSettings PathSettings
        {
            get { return _pathSettings; }
            set { _pathSettings = value; }
        }

        public LoginSettings LoginSettings
        {
            get { return _loginSettings; }
            set { _loginSettings = value; }
        }

        public ScreenSettings ScreenSettings
        {
            get { return _screenSettings; }
            set { _screenSettings = value; }
        }

        public BackupSettings BackupSettings
        {
            get { return _backupSettings; }
            set { _backupSettings = value; }
        }

        public ImportSettings ImportSettings
        {
            get { return _importSettings; }
            set { _importSettings = value; }
        }

        public SendReceiveSettings SendReceiveSettings
        {
            get { return _sendReceiveSettings; }
            set { _sendReceiveSettings = value; }
        }

        public PrintSettings PrintSettings
        {
            get { return _printSettings; }
            set { _printSettings = value; }
        }

        public UserInterfaceSettings UserInterfaceSettings
        {
            get { return _userInterfaceSettings; }
            set { _userInterfaceSettings = value; }
        }

        #endregion Properties
    }
}
